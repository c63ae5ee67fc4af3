/*
 * Base of the stores that hold a raft: items of each standard type in folders named after the
 * type, and a variables file of name=value lines. The static helpers check item names and map
 * types to and from their folder names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// GetStandardTypeName turns each member into its folder name: lower case plus "s", for example
    /// Pipeline becomes "pipelines".
    /// </summary>
    public enum RaftItemType
    {
        Script,
        Module,
        Asset,
        Pipeline
    }

    public sealed class RaftItem
    {
        public RaftItem(RaftItemType type, string name, DateTime modifiedDate, string modifiedBy, long? size)
        {
            this.ItemType = type;
            this.ItemName = name;
            this.ModifiedDate = modifiedDate;
            this.ModifiedBy = modifiedBy;
            this.Size = size;
        }

        public RaftItemType ItemType { get; }
        public string ItemName { get; }
        public DateTime ModifiedDate { get; }
        public string ModifiedBy { get; }
        /// <summary>
        /// Size is null when the store does not report one.
        /// </summary>
        public long? Size { get; }
    }

    public abstract class RaftRepository : IDisposable
    {
        public virtual bool IsReadOnly => false;

        public abstract RichDescription GetDescription();
        public abstract Task<IEnumerable<RaftItem>> GetRaftItemsAsync();
        public abstract Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync();
        public abstract Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version);
        public abstract Task<ConfigurationTestResult> TestConfigurationAsync();
        public abstract Task<IEnumerable<string>> GetProjectsAsync(bool recursive);
        public abstract Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project);
        public abstract Task DeleteRaftItemAsync(RaftItemType type, string name);
        public abstract Task<bool> DeleteVariableAsync(RuntimeVariableName name);
        public abstract Task SetVariableAsync(RuntimeVariableName name, string value);

        /// <summary>
        /// The public Dispose runs the virtual Dispose(true) and suppresses finalization, so
        /// subclasses release their resources by overriding Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Rejects rooted names and names that climb out of the raft with "..".
        /// </summary>
        protected static void EnsureRelativePath(string name)
        {
            // Both '/' and '\\' split the name on every platform. So "a/../b" and "..\\b" are
            // rejected, while "a/..b" passes because only a segment of exactly ".." counts.
            if (Path.IsPathRooted(name) || Array.IndexOf(name.Split('/', '\\'), "..") >= 0)
                throw new ArgumentException("The raft item name must be a relative path inside the raft: " + name, nameof(name));
        }

        protected static string GetStandardTypeName(RaftItemType type) => type.ToString().ToLowerInvariant() + "s";

        /// <summary>
        /// The match ignores case, so "Modules" gives Module. Any name that matches no folder name
        /// gives null rather than throwing.
        /// </summary>
        protected static RaftItemType? TryParseStandardTypeName(string name)
        {
            foreach (RaftItemType type in Enum.GetValues(typeof(RaftItemType)))
            {
                if (string.Equals(GetStandardTypeName(type), name, StringComparison.OrdinalIgnoreCase))
                    return type;
            }

            return null;
        }

        /// <summary>
        /// Each line is split at its first '='. The name is trimmed, but the value is kept as is,
        /// so "a = b" gives name "a" and value " b". Lines without '=' or starting with '=' are
        /// skipped. Indexer assignment never throws on a repeated name: a later line replaces an
        /// earlier equal key.
        /// </summary>
        protected static IReadOnlyDictionary<RuntimeVariableName, string> ReadStandardVariableData(TextReader reader)
        {
            var variables = new Dictionary<RuntimeVariableName, string>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    variables[new RuntimeVariableName(line.Substring(0, separator).Trim())] = line.Substring(separator + 1);
            }

            return variables;
        }
    }
}

/*
 * Serves raft items and variables read-only from a zip archive whose folders mirror the
 * file-system raft layout. The archive is opened lazily on first access through Zip, and every
 * lookup shares it until Dispose releases it. GetEntries and GetEntry filter and match entries
 * against an optional RepositoryRoot prefix. They wrap each hit in RaftZipEntry, so callers see
 * names relative to that root. Item enumeration, item opening and project listing all read through
 * those two helpers, while every write or delete throws NotSupportedException. A project scope is
 * a separate instance on the same file whose root is a chain of projects/{name}/ folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Extensibility.RaftRepositories
{
    /// <summary>
    /// Implements a Zip file raft repository.
    /// </summary>
    [DisplayName("Zip File")]
    [Description("The raft is contained in a zip file with an internal structure that matches the file system raft. This raft type is read-only.")]
    public sealed class ZipRaftRepository : RaftRepository
    {
        /// <summary>
        /// Created in the constructor but opened only on the first read of Zip, so constructing or
        /// configuring an instance never touches the file. Dispose checks IsValueCreated so it does
        /// not open the archive just to close it.
        /// </summary>
        private Lazy<ZipArchive> zipArchive;
        private bool disposed;

        public ZipRaftRepository()
        {
            this.zipArchive = new Lazy<ZipArchive>(this.OpenZip);
        }

        [Persistent]
        [DisplayName("Zip file")]
        [Required]
        public string FileName { get; set; }

        /// <summary>
        /// Prefix such as projects/A/ that scopes every lookup to one project folder; null or empty
        /// means the whole archive. Only GetProjectScopedRaftRepositoryAsync sets it.
        /// </summary>
        private string RepositoryRoot { get; set; }

        public override bool IsReadOnly => true;

        private ZipArchive Zip => this.zipArchive.Value;

        public override RichDescription GetDescription() => new RichDescription("A read-only zip file raft stored in ", new DirectoryHilite(this.FileName));
        public override Task<IEnumerable<RaftItem>> GetRaftItemsAsync()
        {
            if (this.disposed)
                throw new ObjectDisposedException(nameof(ZipRaftRepository));

            // Items are yielded lazily, so the archive is read when the caller enumerates the
            // result, not when this task completes.
            return Task.FromResult(this.EnumerateRaftItems());
        }
        public override Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync()
        {
            if (this.disposed)
                throw new ObjectDisposedException(nameof(ZipRaftRepository));

            var entry = this.GetEntry("variables");
            if (entry != null)
            {
                // Variables come from a single entry named variables at the repository root; when
                // that entry is absent, an empty dictionary is returned instead.
                using (var reader = new StreamReader(entry.Value.Open(), PrivobexLib.UTF8Encoding))
                {
                    // ReadStandardVariableData runs before the using block ends, so the reader is
                    // disposed only after the dictionary is built.
                    return Task.FromResult(ReadStandardVariableData(reader));
                }
            }

            return Task.FromResult<IReadOnlyDictionary<RuntimeVariableName, string>>(new Dictionary<RuntimeVariableName, string>());
        }
        public override Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (fileMode != FileMode.Open || fileAccess != FileAccess.Read)
                throw new NotSupportedException();
            if (this.disposed)
                throw new ObjectDisposedException(nameof(ZipRaftRepository));

            EnsureRelativePath(name);

            // Builds a forward-slash path from the type folder and the item name; for example, if
            // the type maps to the folder scripts, the name sub\a.otter gives scripts/sub/a.otter.
            var entryName = GetStandardTypeName(type) + "/" + name.Replace('\\', '/');

            var entry = this.GetEntry(entryName);
            if (entry == null)
            {
                // Second attempt for archives that store backslash-separated names, which the
                // forward-slash lookups in GetEntry would not match exactly.
                entryName = entryName.Replace('/', '\\');
                entry = this.GetEntry(entryName);
                if (entry == null)
                    return Task.FromResult<Stream>(null);
            }

            // Copies the entry into a temporary stream sized from the entry length, so the
            // returned stream does not depend on the shared archive.
            var stream = TemporaryStream.Create(entry.Value.Length);

            try
            {
                using (var raftItem = entry.Value.Open())
                    raftItem.CopyTo(stream);

                // Rewinds the stream so the caller reads from the first byte rather than from the
                // end where CopyTo left it.
                stream.Position = 0;
            }
            catch
            {
                // The caller never receives this stream, so it would otherwise stay open. Errors
                // from Dispose are swallowed so that the original exception is the one rethrown.
                try { stream?.Dispose(); } catch { }
                throw;
            }

            return Task.FromResult<Stream>(stream);
        }
        public override Task<ConfigurationTestResult> TestConfigurationAsync()
        {
            if (!FileEx.Exists(this.FileName))
                return Task.FromResult(ConfigurationTestResult.Failure($"The file {this.FileName} does not exist."));

            try
            {
                // Opens and immediately closes a separate archive to show the file is a readable
                // zip, leaving this instance's lazily opened archive untouched.
                using (this.OpenZip())
                {
                }
            }
            catch (Exception ex)
            {
                return Task.FromResult(ConfigurationTestResult.Failure($"Could not open {this.FileName}: {ex.Message}"));
            }

            return Task.FromResult(ConfigurationTestResult.Success);

        }
        public override Task<IEnumerable<string>> GetProjectsAsync(bool recursive)
        {
            // Maps each entry path to a project name and removes duplicates, ignoring case;
            // entries outside projects/ map to null and are left out.
            return Task.FromResult(this.GetEntries()
                .Select(e => GetProjectName(e.FullName))
                .Where(n => n != null)
                .Distinct(StringComparer.OrdinalIgnoreCase)
            );

            string GetProjectName(string path)
            {
                if (string.IsNullOrEmpty(path) || (!path.StartsWith("projects/", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("projects\\", StringComparison.OrdinalIgnoreCase)))
                    return null;

                var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                var names = new List<string>(parts.Length);
                // Walks projects/name pairs from the start of the path. For example,
                // projects/A/projects/B/scripts/x splits into projects, A, projects, B, scripts,
                // x: the pairs at 0 and 2 add A and B, and scripts at 4 stops the walk. The bound
                // Length - 1 keeps i + 1 inside the array. Empty segments, such as the one after
                // a folder entry's trailing slash, are dropped, so projects/A/projects/ gives A.
                for (int i = 0; i < (parts.Length - 1); i += 2)
                {
                    if (!parts[i].Equals("projects", StringComparison.OrdinalIgnoreCase))
                        break;

                    names.Add(parts[i + 1]);
                }

                if (names.Count == 0)
                    return null;

                // A non-recursive listing reports only the top-level project, A in the example
                // above; a recursive one gives A/B.
                if (!recursive)
                    return names[0];

                return string.Join("/", names);
            }
        }
        public override Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project)
        {
            RaftRepository subRepo;
            if (string.IsNullOrEmpty(project))
            {
                // An empty project gives an unscoped repository over the whole archive, which
                // opens its own archive lazily.
                subRepo = new ZipRaftRepository
                {
                    FileName = this.FileName
                };
            }
            else
            {
                // within projects, we need to prefix the repository with projects/{project}/{rafttype}
                var projectParts = project.Split(new[] { '/', '\\' });

                // Each segment becomes a projects/{segment} pair, so A/B becomes the root
                // projects/A/projects/B/, the same layout GetProjectName walks.
                var parts = new List<string>(projectParts.Length * 2);
                foreach (var p in projectParts)
                {
                    parts.Add("projects");
                    parts.Add(p);
                }

                subRepo = new ZipRaftRepository
                {
                    FileName = this.FileName,
                    RepositoryRoot = string.Join("/", parts) + "/"
                };
            }

            return Task.FromResult<RaftRepository>(subRepo);
        }
        public override Task DeleteRaftItemAsync(RaftItemType type, string name)
        {
            throw new NotSupportedException();
        }
        public override Task<bool> DeleteVariableAsync(RuntimeVariableName name)
        {
            throw new NotSupportedException();
        }
        public override Task SetVariableAsync(RuntimeVariableName name, string value)
        {
            throw new NotSupportedException();
        }
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Set before the archive is released so the guarded public methods throw
                // ObjectDisposedException from then on. A repeated Dispose only calls the base.
                this.disposed = true;
                if (disposing && this.zipArchive.IsValueCreated)
                    this.zipArchive.Value.Dispose();
            }

            base.Dispose(disposing);
        }

        private ZipArchive OpenZip()
        {
            var fileStream = FileEx.Open(this.FileName, FileMode.Open, FileAccess.Read, FileShare.Read, FileOptions.RandomAccess);
            try
            {
                // leaveOpen is false, so disposing the archive also closes the file stream.
                return new ZipArchive(fileStream, ZipArchiveMode.Read, false);
            }
            catch
            {
                // If the file is not a valid zip, the constructor throws and the file handle would
                // otherwise stay open; the original exception is rethrown.
                try { fileStream?.Dispose(); } catch { }
                throw;
            }
        }
        private IEnumerable<RaftZipEntry> GetEntries()
        {
            foreach (var zipEntry in this.Zip.Entries)
            {
                if (!string.IsNullOrEmpty(this.RepositoryRoot))
                {
                    // Backslashes are normalized only for the prefix test. The replacement keeps
                    // the length, so the root length is still a valid offset into the unnormalized
                    // name.
                    if (zipEntry.FullName.Replace('\\', '/').StartsWith(this.RepositoryRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        // Entries outside the root are skipped, and each yielded wrapper trims the
                        // root from its name.
                        yield return new RaftZipEntry(zipEntry, this.RepositoryRoot.Length);
                    }
                }
                else
                {
                    yield return new RaftZipEntry(zipEntry, 0);
                }
            }
        }
        private RaftZipEntry? GetEntry(string entryName)
        {
            // Callers pass names relative to the root, which is prepended here. The fallback scan
            // below ignores case and compares entry names after turning backslashes into forward
            // slashes.
            var fullName = entryName;
            if (!string.IsNullOrEmpty(this.RepositoryRoot))
                fullName = this.RepositoryRoot + entryName;

            // first try exact match, then try case-insensitive match
            var zipEntry = this.Zip.GetEntry(fullName)
                ?? this.Zip.Entries.FirstOrDefault(e => e.FullName.Replace('\\', '/').Equals(fullName, StringComparison.OrdinalIgnoreCase));

            if (zipEntry != null)
                return new RaftZipEntry(zipEntry, this.RepositoryRoot?.Length ?? 0);

            return null;
        }
        /// <summary>
        /// Each item's type comes from the first path segment and its name from the rest, keeping
        /// any deeper separators.
        /// </summary>
        private IEnumerable<RaftItem> EnumerateRaftItems()
        {
            foreach (var entry in this.GetEntries())
            {
                var parts = entry.FullName.Split(new[] { '/', '\\' }, 2);
                // Entries directly at the root, such as variables, have no folder segment and are
                // skipped, as are folder entries, which have no name.
                if (parts.Length < 2 || entry.Name.Length == 0)
                    continue;

                var itemType = TryParseStandardTypeName(parts[0]);
                // Entries under folders that TryParseStandardTypeName does not recognize are
                // skipped.
                if (itemType == null)
                    continue;

                yield return new RaftItem(
                    itemType.Value,
                    parts[1],
                    entry.LastWriteTime.UtcDateTime,
                    null,
                    entry.Length
                );
            }

        }
        /// <summary>
        /// Pairs an archive entry with the length of the root prefix to strip, so FullName is
        /// relative to the scoped repository while the other members pass through unchanged.
        /// </summary>
        private readonly struct RaftZipEntry
        {
            private readonly ZipArchiveEntry zipArchiveEntry;
            private readonly int offset;

            public RaftZipEntry(ZipArchiveEntry zipArchiveEntry, int offset)
            {
                this.zipArchiveEntry = zipArchiveEntry;
                this.offset = offset;
            }

            public string FullName => this.zipArchiveEntry.FullName.Substring(this.offset);
            public string Name => this.zipArchiveEntry.Name;
            public DateTimeOffset LastWriteTime => this.zipArchiveEntry.LastWriteTime;
            public long Length => this.zipArchiveEntry.Length;

            public Stream Open()
            {
                return this.zipArchiveEntry.Open();
            }
        }
    }
}

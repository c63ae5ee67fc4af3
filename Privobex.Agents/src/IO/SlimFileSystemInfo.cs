/*
 * Serializable snapshots of files and directories that the agent sends back to its clients, the
 * path helper the agent uses, and the include masks used when listing a directory.
 */
using System;
using System.IO;

namespace Privobex.IO
{
    [Serializable]
    public abstract class SlimFileSystemInfo
    {
        protected SlimFileSystemInfo(FileSystemInfo info)
        {
            this.Name = info.Name;
            this.FullName = info.FullName;
            this.LastWriteTimeUtc = info.LastWriteTimeUtc;
            this.Attributes = info.Attributes;
        }

        public string Name { get; }
        public string FullName { get; }
        public DateTime LastWriteTimeUtc { get; }
        public FileAttributes Attributes { get; }
    }

    [Serializable]
    public sealed class SlimFileInfo : SlimFileSystemInfo
    {
        public SlimFileInfo(FileInfo info) : base(info) => this.Size = info.Length;

        public long Size { get; }
    }

    [Serializable]
    public sealed class SlimDirectoryInfo : SlimFileSystemInfo
    {
        public SlimDirectoryInfo(DirectoryInfo info) : base(info)
        {
        }
    }

    /// <summary>
    /// Wildcard masks such as *.txt; an entry is listed when its name matches any of them.
    /// </summary>
    [Serializable]
    public sealed class MaskingContext
    {
        public MaskingContext(params string[] includes) => this.Includes = includes;

        public string[] Includes { get; }
    }

    public static class PathEx
    {
        public static string Combine(params string[] paths) => Path.Combine(paths);
    }
}

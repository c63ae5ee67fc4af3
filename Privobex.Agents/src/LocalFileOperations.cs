/*
 * The file system work that FileOperationsExecuter asks an agent to do. Every method is static and
 * runs on the agent's machine, so its arguments and results travel through the method call
 * serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Privobex.Agents.Hosting;
using Privobex.IO;

namespace Privobex.Agents
{
    /// <summary>
    /// Most methods pass straight to System.IO. Their exceptions are not caught here and reach the
    /// caller as thrown.
    /// </summary>
    internal static class LocalFileOperations
    {
        public static string CombinePath(IEnumerable<string> paths) => Path.Combine(paths.ToArray());
        public static string CanonicalizePath(string path) => Path.GetFullPath(path);
        public static void CopyFile(string sourcePath, string targetPath, bool overwrite) => File.Copy(sourcePath, targetPath, overwrite);
        public static SlimDirectoryInfo GetDirectoryInfo(string path) => new SlimDirectoryInfo(new DirectoryInfo(path));
        public static SlimFileInfo GetFileInfo(string path) => new SlimFileInfo(new FileInfo(path));
        public static bool FileExists(string path) => File.Exists(path);
        public static bool DirectoryExists(string path) => Directory.Exists(path);
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public static void DeleteFile(string fileName) => File.Delete(fileName);
        /// <summary>
        /// Files are deleted in order. The first failure stops the rest, and files already deleted
        /// stay deleted.
        /// </summary>
        public static void DeleteFiles(string[] fileNames) => Array.ForEach(fileNames, File.Delete);
        /// <summary>
        /// Directories are deleted recursively, with all of their contents.
        /// </summary>
        public static void DeleteDirectory(string dirName) => Directory.Delete(dirName, true);
        public static void DeleteDirectories(string[] directoryNames) => Array.ForEach(directoryNames, DeleteDirectory);
        public static void SetAttributes(string path, FileAttributes fileAttributes) => File.SetAttributes(path, fileAttributes);
        /// <summary>
        /// File.SetLastWriteTime reads the value as local time.
        /// </summary>
        public static void SetLastWriteTime(string path, DateTime lastModified) => File.SetLastWriteTime(path, lastModified);
        public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);
        public static void MoveDirectory(string sourceDirName, string destDirName) => Directory.Move(sourceDirName, destDirName);
        public static string GetBaseWorkingDirectory() => HostedAgentProcess.GetPath();
        /// <summary>
        /// ZipFile.CreateFromDirectory throws IOException if the target file already exists.
        /// </summary>
        public static void CreateZipFile(string sourcePath, string targetFileName) => ZipFile.CreateFromDirectory(sourcePath, targetFileName);

        public static List<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext mask)
        {
            var directory = new DirectoryInfo(path);
            // With no mask every entry is listed. Each mask is enumerated separately, and grouping
            // by full name lists an entry once even when several masks match it, as a.txt under
            // both *.txt and a*.
            return (mask?.Includes ?? new[] { "*" })
                .SelectMany(directory.EnumerateFileSystemInfos)
                .GroupBy(i => i.FullName)
                .Select(g => g.First() is FileInfo file ? (SlimFileSystemInfo)new SlimFileInfo(file) : new SlimDirectoryInfo((DirectoryInfo)g.First()))
                .ToList();
        }

        public static void ClearDirectory(string path)
        {
            var directory = new DirectoryInfo(path);
            // A missing directory is left alone without error.
            if (!directory.Exists)
                return;
            // Files go first, then each subdirectory recursively. The directory itself is kept.
            foreach (var file in directory.GetFiles())
                file.Delete();
            foreach (var subdirectory in directory.GetDirectories())
                subdirectory.Delete(true);
        }

        public static void FileCopyBatch(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
        {
            // Source and target names are paired by index. The loop runs over the source names, so
            // destFileNames needs at least as many entries.
            for (int i = 0; i < sourceFileNames.Length; i++)
            {
                var target = Path.Combine(destDirName, destFileNames[i]);
                // The parent folder of each target is created, so target names may include
                // subfolders.
                if (createDirectory)
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(sourceDirName, sourceFileNames[i]), target, overwrite);
            }
        }

        public static void MoveFile(string sourceFileName, string targetFileName, bool overwrite)
        {
            // File.Move throws when the target exists, so with overwrite set the target is deleted
            // first.
            if (overwrite && File.Exists(targetFileName))
                File.Delete(targetFileName);
            File.Move(sourceFileName, targetFileName);
        }

        public static void ExtractZipFile(string sourceFileName, string targetPath, bool overwrite)
        {
            using (var zip = ZipFile.OpenRead(sourceFileName))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(targetPath, entry.FullName);
                    // Every entry gets its folder. Entries with an empty Name are directory
                    // entries, so only the folder is created for them.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(target, overwrite);
                }
            }
        }
    }
}

/*
 * Contract for file system work: path conventions such as the separator and newline, file and
 * directory queries, copying, moving and deleting, opening streams, attributes and write times,
 * and zip creation and extraction. Apart from the two properties and CombinePath, every member
 * returns a task, so callers await the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    public interface IFileOperationsExecuter
  {
    char DirectorySeparator { get; }

    string NewLine { get; }

    string CombinePath(string path1, string path2);

    Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite);

    Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path);

    Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask);

    Task<SlimFileInfo> GetFileInfoAsync(string path);

    Task<bool> FileExistsAsync(string path);

    Task<bool> DirectoryExistsAsync(string path);

    Task CreateDirectoryAsync(string path);

    /// <summary>
    /// Takes an array, so several files can be deleted in one call.
    /// </summary>
    Task DeleteFilesAsync(string[] fileNames);

    Task ClearDirectoryAsync(string path);

    Task DeleteDirectoriesAsync(string[] directoryNames);

    Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess);

    Task SetAttributesAsync(string path, FileAttributes fileAttributes);

    Task SetLastWriteTimeAsync(string path, DateTime lastModified);

    Task<FileAttributes> GetAttributesAsync(string path);

    /// <summary>
    /// Takes separate source and destination name arrays, so each file can be copied under a new
    /// name in one batch.
    /// </summary>
    Task FileCopyBatchAsync(
      string sourceDirName,
      string[] sourceFileNames,
      string destDirName,
      string[] destFileNames,
      bool overwrite,
      bool createDirectory);

    Task MoveDirectoryAsync(string sourceDirName, string destDirName);

    Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite);

    Task<string> GetBaseWorkingDirectoryAsync();

    Task CreateZipFileAsync(string sourcePath, string targetFileName);

    Task ExtractZipFileAsync(string sourceFileName, string targetPath, bool overwrite);
  }
}

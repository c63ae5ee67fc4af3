/*
 * The file, process and job contracts of the agent client. File work runs on the agent through
 * LocalFileOperations, and the agent's separators come from its status, read once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    partial class PrivobexAgentClient : IFileOperationsExecuter, IRemoteProcessExecuter, IRemoteJobExecuter
    {
        /// <summary>
        /// Cached agent status. It stays null until Status is first read, then holds the first
        /// reply for the life of the client.
        /// </summary>
        private HostedAgentStatus status;

        public PrivobexAgentClient(Uri address) : base(address)
        {
        }

        /// <summary>
        /// Each file method below hands this executer only the delegate's MethodInfo, its target
        /// (null for these static methods) and the arguments in order. The cast to a concrete Func
        /// or Action type only picks which LocalFileOperations overload is sent.
        /// </summary>
        private RemoteMethodExecuter Remote => this.As<RemoteMethodExecuter>();
        /// <summary>
        /// The first read blocks the caller on GetAgentStatusAsync. Later reads reuse the cached
        /// reply, so DirectorySeparator and NewLine cost one round trip in all.
        /// </summary>
        private HostedAgentStatus Status => this.status ?? (this.status = this.GetAgentStatusAsync().GetAwaiter().GetResult());

        /// <summary>
        /// Only the first character of DirectorySeperator is used, so any longer separator string
        /// is cut to one char.
        /// </summary>
        public char DirectorySeparator => this.Status.DirectorySeperator[0];
        public string NewLine => this.Status.NewLine;

        /// <summary>
        /// While the job runs, cancelling the token calls CancelJob with this job's id. A token
        /// that is already cancelled runs the callback at once. Disposing the registration when the
        /// inner call returns means a later cancellation sends nothing for a finished job.
        /// </summary>
        public async Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => this.CancelJob(job.JobId)))
                return await this.ExecuteJobAsync(job).ConfigureAwait(false);
        }

        /// <summary>
        /// The lookup happens wherever the executer runs the method. A variable that is not defined
        /// there comes back as null.
        /// </summary>
        public Task<string> GetEnvironmentVariableValueAsync(string name) => this.Remote.CallMethodAsync<string>((Func<string, string>)Environment.GetEnvironmentVariable, name);

        /// <summary>
        /// Both parts go to the array overload, so two-part and many-part joins follow the same
        /// rules.
        /// </summary>
        public string CombinePath(string path1, string path2) => this.CombinePath(new[] { path1, path2 });
        /// <summary>
        /// Opening without a share mode defaults to FileShare.Read.
        /// </summary>
        public Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess) => this.OpenFileAsync(path, fileMode, fileAccess, FileShare.Read);
        public Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite) => this.Remote.CallMethodAsync((Action<string, string, bool>)LocalFileOperations.CopyFile, sourcePath, targetPath, overwrite);
        public Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path) => this.Remote.CallMethodAsync<SlimDirectoryInfo>((Func<string, SlimDirectoryInfo>)LocalFileOperations.GetDirectoryInfo, path);
        /// <summary>
        /// This is awaited only to widen List to IList, because a Task&lt;List&lt;T&gt;&gt; is not
        /// a Task&lt;IList&lt;T&gt;&gt;.
        /// </summary>
        public async Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask) => await this.Remote.CallMethodAsync<List<SlimFileSystemInfo>>((Func<string, MaskingContext, List<SlimFileSystemInfo>>)LocalFileOperations.GetFileSystemInfos, path, mask).ConfigureAwait(false);
        public Task<SlimFileInfo> GetFileInfoAsync(string path) => this.Remote.CallMethodAsync<SlimFileInfo>((Func<string, SlimFileInfo>)LocalFileOperations.GetFileInfo, path);
        public Task<bool> FileExistsAsync(string path) => this.Remote.CallMethodAsync<bool>((Func<string, bool>)LocalFileOperations.FileExists, path);
        public Task<bool> DirectoryExistsAsync(string path) => this.Remote.CallMethodAsync<bool>((Func<string, bool>)LocalFileOperations.DirectoryExists, path);
        public Task CreateDirectoryAsync(string path) => this.Remote.CallMethodAsync((Action<string>)LocalFileOperations.CreateDirectory, path);
        /// <summary>
        /// The (object) cast makes the string array travel as one argument. Without it, params
        /// object[] would take the array itself as the argument list and send each file name as a
        /// separate argument.
        /// </summary>
        public Task DeleteFilesAsync(string[] fileNames) => this.Remote.CallMethodAsync((Action<string[]>)LocalFileOperations.DeleteFiles, (object)fileNames);
        public Task ClearDirectoryAsync(string path) => this.Remote.CallMethodAsync((Action<string>)LocalFileOperations.ClearDirectory, path);
        /// <summary>
        /// Same single-argument cast as DeleteFilesAsync, so the directory-name array arrives
        /// whole.
        /// </summary>
        public Task DeleteDirectoriesAsync(string[] directoryNames) => this.Remote.CallMethodAsync((Action<string[]>)LocalFileOperations.DeleteDirectories, (object)directoryNames);
        public Task SetAttributesAsync(string path, FileAttributes fileAttributes) => this.Remote.CallMethodAsync((Action<string, FileAttributes>)LocalFileOperations.SetAttributes, path, fileAttributes);
        public Task SetLastWriteTimeAsync(string path, DateTime lastModified) => this.Remote.CallMethodAsync((Action<string, DateTime>)LocalFileOperations.SetLastWriteTime, path, lastModified);
        public Task<FileAttributes> GetAttributesAsync(string path) => this.Remote.CallMethodAsync<FileAttributes>((Func<string, FileAttributes>)LocalFileOperations.GetAttributes, path);
        /// <summary>
        /// Arguments travel by position, so this order must match FileCopyBatch's parameter order
        /// exactly.
        /// </summary>
        public Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
            => this.Remote.CallMethodAsync((Action<string, string[], string, string[], bool, bool>)LocalFileOperations.FileCopyBatch, sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory);
        public Task MoveDirectoryAsync(string sourceDirName, string destDirName) => this.Remote.CallMethodAsync((Action<string, string>)LocalFileOperations.MoveDirectory, sourceDirName, destDirName);
        public Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite) => this.Remote.CallMethodAsync((Action<string, string, bool>)LocalFileOperations.MoveFile, sourceFileName, targetFileName, overwrite);
        public Task<string> GetBaseWorkingDirectoryAsync() => this.Remote.CallMethodAsync<string>((Func<string>)LocalFileOperations.GetBaseWorkingDirectory);
        public Task CreateZipFileAsync(string sourcePath, string targetFileName) => this.Remote.CallMethodAsync((Action<string, string>)LocalFileOperations.CreateZipFile, sourcePath, targetFileName);
        public Task ExtractZipFileAsync(string sourceFileName, string targetPath, bool overwrite) => this.Remote.CallMethodAsync((Action<string, string, bool>)LocalFileOperations.ExtractZipFile, sourceFileName, targetPath, overwrite);
    }
}

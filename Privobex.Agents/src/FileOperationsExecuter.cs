/*
 * Extension methods that give an IFileOperationsExecuter a file API. The first group passes each
 * call to the agent's RemoteMethodExecuter as a delegate to the matching agent method plus its
 * arguments. The helpers that follow build byte, text, line and attribute operations on top of
 * OpenFile, OpenFileAsync and the attribute getters and setters. Async text helpers without an
 * encoding use UTF-8 with no byte-order mark, and the sync ones use the StreamReader and
 * StreamWriter defaults. Line readers load the whole text first and split it lazily.
 */
#pragma warning disable 1591
namespace Privobex.Agents
{
    using Privobex.IO;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    public static class FileOperationsExecuter
    {
        public static T As<T>(this IFileOperationsExecuter agent) where T : class => ((PrivobexAgentClientBase)agent).As<T>();
        /// <summary>
        /// The delegate cast chooses which agent overload CallMethod receives. Here it is the one
        /// taking IEnumerable&lt;string&gt;, so the params array is passed as that sequence.
        /// </summary>
        public static string CombinePath(this IFileOperationsExecuter agent, params string[] paths)
            => agent.As<RemoteMethodExecuter>().CallMethod<string>((Func<IEnumerable<string>, string>)LocalFileOperations.CombinePath, (object)paths);
        public static string CanonicalizePath(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<string>((Func<string, string>)LocalFileOperations.CanonicalizePath, path);
        public static void CopyFile(this IFileOperationsExecuter agent, string sourcePath, string targetPath, bool overwrite)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string, bool>)LocalFileOperations.CopyFile, sourcePath, targetPath, overwrite);
        public static SlimDirectoryInfo GetDirectoryInfo(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<SlimDirectoryInfo>((Func<string, SlimDirectoryInfo>)LocalFileOperations.GetDirectoryInfo, path);
        /// <summary>
        /// CallMethod is asked for the concrete List&lt;SlimFileSystemInfo&gt; that the delegate
        /// returns, and the caller sees it as IList.
        /// </summary>
        public static IList<SlimFileSystemInfo> GetFileSystemInfos(this IFileOperationsExecuter agent, string path, MaskingContext mask)
            => agent.As<RemoteMethodExecuter>().CallMethod<List<SlimFileSystemInfo>>((Func<string, MaskingContext, List<SlimFileSystemInfo>>)LocalFileOperations.GetFileSystemInfos, path, mask);
        public static SlimFileInfo GetFileInfo(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<SlimFileInfo>((Func<string, SlimFileInfo>)LocalFileOperations.GetFileInfo, path);
        public static bool FileExists(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<bool>((Func<string, bool>)LocalFileOperations.FileExists, path);
        public static bool DirectoryExists(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<bool>((Func<string, bool>)LocalFileOperations.DirectoryExists, path);
        public static void CreateDirectory(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string>)LocalFileOperations.CreateDirectory, path);
        /// <summary>
        /// If CallMethod takes params object[], a bare string[] would bind as that whole argument
        /// list through array covariance. The cast to object passes the array as one argument.
        /// </summary>
        public static void DeleteFiles(this IFileOperationsExecuter agent, string[] fileNames)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string[]>)LocalFileOperations.DeleteFiles, (object)fileNames);
        public static void ClearDirectory(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string>)LocalFileOperations.ClearDirectory, path);
        /// <summary>
        /// The (object) cast keeps the directory array as a single argument, as in DeleteFiles.
        /// </summary>
        public static void DeleteDirectories(this IFileOperationsExecuter agent, string[] directoryNames)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string[]>)LocalFileOperations.DeleteDirectories, (object)directoryNames);
        /// <summary>
        /// The three-argument form returns whatever Stream the call yields; the caller owns it and
        /// must dispose it.
        /// </summary>
        public static Stream OpenFile(this IFileOperationsExecuter agent, string path, FileMode fileMode, FileAccess fileAccess)
            => agent.OpenFileAsync(path, fileMode, fileAccess).GetAwaiter().GetResult();
        public static void SetAttributes(this IFileOperationsExecuter agent, string path, FileAttributes fileAttributes)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, FileAttributes>)LocalFileOperations.SetAttributes, path, fileAttributes);
        public static void SetLastWriteTime(this IFileOperationsExecuter agent, string path, DateTime lastModified)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, DateTime>)LocalFileOperations.SetLastWriteTime, path, lastModified);
        public static FileAttributes GetAttributes(this IFileOperationsExecuter agent, string path)
            => agent.As<RemoteMethodExecuter>().CallMethod<FileAttributes>((Func<string, FileAttributes>)LocalFileOperations.GetAttributes, path);
        /// <summary>
        /// Source and destination names are passed as parallel arrays alongside their directories,
        /// together with the overwrite and create-directory flags.
        /// </summary>
        public static void FileCopyBatch(this IFileOperationsExecuter agent, string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string[], string, string[], bool, bool>)LocalFileOperations.FileCopyBatch, sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory);
        public static void MoveDirectory(this IFileOperationsExecuter agent, string sourceDirName, string destDirName)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string>)LocalFileOperations.MoveDirectory, sourceDirName, destDirName);
        public static void MoveFile(this IFileOperationsExecuter agent, string sourceFileName, string targetFileName, bool overwrite)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string, bool>)LocalFileOperations.MoveFile, sourceFileName, targetFileName, overwrite);
        public static string GetBaseWorkingDirectory(this IFileOperationsExecuter agent)
            => agent.As<RemoteMethodExecuter>().CallMethod<string>((Func<string>)LocalFileOperations.GetBaseWorkingDirectory);
        public static void CreateZipFile(this IFileOperationsExecuter agent, string sourcePath, string targetFileName)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string>)LocalFileOperations.CreateZipFile, sourcePath, targetFileName);
        public static void ExtractZipFile(this IFileOperationsExecuter agent, string sourceFileName, string targetPath, bool overwrite)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string, string, bool>)LocalFileOperations.ExtractZipFile, sourceFileName, targetPath, overwrite);
        public static void DeleteFile(this IFileOperationsExecuter agent, string fileName)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string>)LocalFileOperations.DeleteFile, fileName);
        /// <summary>
        /// Async variants use CallMethodAsync with a Task-returning delegate, so the caller awaits
        /// the agent call instead of blocking.
        /// </summary>
        public static Task DeleteFileAsync(this IFileOperationsExecuter agent, string fileName)
            => agent.As<RemoteMethodExecuter>().CallMethodAsync((Action<string>)LocalFileOperations.DeleteFile, fileName);
        public static void DeleteDirectory(this IFileOperationsExecuter agent, string dirName)
            => agent.As<RemoteMethodExecuter>().CallMethod((Action<string>)LocalFileOperations.DeleteDirectory, dirName);
        public static Task DeleteDirectoryAsync(this IFileOperationsExecuter agent, string dirName)
            => agent.As<RemoteMethodExecuter>().CallMethodAsync((Action<string>)LocalFileOperations.DeleteDirectory, dirName);
        ///<summary>Reads file into byte array</summary>
        public static byte[] ReadFileBytes(this IFileOperationsExecuter agent, string path)
        {
            // count is the number of bytes read so far and also the offset where the next read
            // writes.
            var count = 0;
            // The result is capped at 256 MiB (268,435,456 bytes), and this whole buffer is
            // allocated whatever the file size. maxBytes shrinks to the space left, so a read at
            // offset count never runs past the buffer's end.
            var maxBytes = 256 * 1024 * 1024;
            var buffer = new byte[maxBytes];
            using (var s = agent.OpenFile(path, FileMode.Open, FileAccess.Read))
            {
                int bytesRead;
                do
                {
                    // Read may return fewer bytes than requested. The loop ends when the buffer is
                    // full or Read returns 0. Example: a 10-byte file returns 10 and then 0,
                    // leaving count at 10.
                    bytesRead = s.Read(buffer, count, maxBytes);
                    count += bytesRead;
                    maxBytes -= bytesRead;
                } while ((maxBytes > 0) && (bytesRead > 0));
            }

            // Trims the result to exactly count bytes, so an empty file gives a zero-length array.
            var results = new byte[count];
            Buffer.BlockCopy(buffer, 0, results, 0, count);
            return results;
        }
        ///<summary>Reads file into byte array</summary>
        public static async Task<byte[]> ReadFileBytesAsync(this IFileOperationsExecuter agent, string path)
        {
            var count = 0;
            var maxBytes = 256 * 1024 * 1024;
            var buffer = new byte[maxBytes];
            using (var s = await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false))
            {
                int bytesRead;
                do
                {
                    // Same loop as ReadFileBytes with awaited reads, so the 256 MiB cap and the
                    // stop rule are the same.
                    bytesRead = await s.ReadAsync(buffer, count, maxBytes).ConfigureAwait(false);
                    count += bytesRead;
                    maxBytes -= bytesRead;
                } while ((maxBytes > 0) && (bytesRead > 0));
            }

            var results = new byte[count];
            Buffer.BlockCopy(buffer, 0, results, 0, count);
            return results;
        }
        ///<summary>Writes a byte array directly to a file</summary>
        public static void WriteFileBytes(this IFileOperationsExecuter agent, string path, byte[] bytes)
        {
            // FileMode.Create replaces any existing content, so afterwards the file holds exactly
            // these bytes.
            using (var stream = agent.OpenFile(path, FileMode.Create, FileAccess.Write))
                stream.Write(bytes, 0, bytes.Length);
        }
        ///<summary>Writes a byte array directly to a file</summary>
        public static async Task WriteFileBytesAsync(this IFileOperationsExecuter agent, string path, byte[] bytes)
        {
            // The stream is awaited before the using block takes ownership, and it is disposed
            // once the write completes.
            using (var stream = await agent.OpenFileAsync(path, FileMode.Create, FileAccess.Write).ConfigureAwait(false))
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }
        ///<summary>Reads file into a string</summary>
        public static string ReadAllText(this IFileOperationsExecuter agent, string path)
        {
            // With no encoding given, StreamReader detects a byte-order mark and otherwise decodes
            // UTF-8.
            using (var s = agent.OpenFile(path, FileMode.Open, FileAccess.Read))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }
        ///<summary>Reads file into a string</summary>
        public static string ReadAllText(this IFileOperationsExecuter agent, string path, Encoding encoding)
        {
            // The given encoding is used unless the file starts with a byte-order mark, which
            // StreamReader detects by default.
            using (var s = agent.OpenFile(path, FileMode.Open, FileAccess.Read))
            using (var r = new StreamReader(s, encoding))
                return r.ReadToEnd();
        }
        ///<summary>Reads file into a string</summary>
        public static Task<string> ReadAllTextAsync(this IFileOperationsExecuter agent, string path)
            => agent.ReadAllTextAsync(path, new UTF8Encoding(false));
        ///<summary>Reads file into a string</summary>
        public static async Task<string> ReadAllTextAsync(this IFileOperationsExecuter agent, string path, Encoding encoding)
        {
            // The reader owns the opened stream and closes it when the using block ends.
            using (var r = new StreamReader(await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false), encoding))
                return await r.ReadToEndAsync().ConfigureAwait(false);
        }
        ///<summary>Reads all of the lines of a file</summary>
        public static IEnumerable<string> ReadAllLines(this IFileOperationsExecuter agent, string path)
            => new LineBuffer(agent.ReadAllText(path));
        ///<summary>Reads all of the lines of a file</summary>
        public static IEnumerable<string> ReadAllLines(this IFileOperationsExecuter agent, string path, Encoding encoding)
            => new LineBuffer(agent.ReadAllText(path, encoding));
        ///<summary>Reads all of the lines of a file</summary>
        public static Task<IEnumerable<string>> ReadAllLinesAsync(this IFileOperationsExecuter agent, string path)
            => agent.ReadAllLinesAsync(path, new UTF8Encoding(false));
        ///<summary>Reads all of the lines of a file</summary>
        public static async Task<IEnumerable<string>> ReadAllLinesAsync(this IFileOperationsExecuter agent, string path, Encoding encoding)
        {
            // The whole stream is copied into memory before decoding, so the file is read in full
            // before any line is produced.
            using (var s = await agent.OpenFileAsync(path, FileMode.Open, FileAccess.Read).ConfigureAwait(false))
            using (var buffer = new MemoryStream())
            {
                await s.CopyToAsync(buffer).ConfigureAwait(false);
                // Rewinds after the copy; without it the reader would start at the end and
                // ReadToEnd would return an empty string.
                buffer.Position = 0;
                // LineBuffer keeps only the decoded string, so both streams can be disposed before
                // the caller enumerates the lines.
                using (var r = new StreamReader(buffer, encoding))
                    return new LineBuffer(r.ReadToEnd());
            }
        }
        ///<summary>Writes a string directly to file</summary>
        public static void WriteAllText(this IFileOperationsExecuter agent, string path, string contents)
        {
            // StreamWriter without an encoding writes UTF-8 with no byte-order mark. Disposing the
            // writer flushes the text and closes the stream.
            using (var stream = agent.OpenFile(path, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
                writer.Write(contents);
        }
        ///<summary>Writes a string directly to file</summary>
        public static void WriteAllText(this IFileOperationsExecuter agent, string path, string contents, Encoding encoding)
        {
            using (var stream = agent.OpenFile(path, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(stream, encoding))
                writer.Write(contents);
        }
        ///<summary>Writes a string directly to file</summary>
        public static Task WriteAllTextAsync(this IFileOperationsExecuter agent, string path, string contents)
            => agent.WriteAllTextAsync(path, contents, new UTF8Encoding(false));
        ///<summary>Writes a string directly to file</summary>
        public static async Task WriteAllTextAsync(this IFileOperationsExecuter agent, string path, string contents, Encoding encoding)
        {
            // The stream opened by the awaited call goes straight to the writer, which flushes and
            // closes it when the using block ends.
            using (var writer = new StreamWriter(await agent.OpenFileAsync(path, FileMode.Create, FileAccess.Write).ConfigureAwait(false), encoding))
                await writer.WriteAsync(contents).ConfigureAwait(false);
        }
        ///<summary>Appends a string to the end of file, or creates file if it doesn't exist.</summary>
        public static void AppendAllText(this IFileOperationsExecuter agent, string path, string contents)
        {
            // FileMode.Append starts at the end of the file and creates the file if it is missing;
            // Append also requires FileAccess.Write.
            using (var stream = agent.OpenFile(path, FileMode.Append, FileAccess.Write))
            using (var writer = new StreamWriter(stream))
                writer.Write(contents);
        }
        ///<summary>Appends a string to the end of file, or creates file if it doesn't exist.</summary>
        public static void AppendAllText(this IFileOperationsExecuter agent, string path, string contents, Encoding encoding)
        {
            using (var stream = agent.OpenFile(path, FileMode.Append, FileAccess.Write))
            using (var writer = new StreamWriter(stream, encoding))
                writer.Write(contents);
        }
        ///<summary>Appends a string to the end of file, or creates file if it doesn't exist.</summary>
        public static Task AppendAllTextAsync(this IFileOperationsExecuter agent, string path, string contents)
            => agent.AppendAllTextAsync(path, contents, new UTF8Encoding(false));
        ///<summary>Appends a string to the end of file, or creates file if it doesn't exist.</summary>
        public static async Task AppendAllTextAsync(this IFileOperationsExecuter agent, string path, string contents, Encoding encoding)
        {
            // Like the sync overload, this opens in Append mode, so the text goes after any
            // existing content.
            using (var writer = new StreamWriter(await agent.OpenFileAsync(path, FileMode.Append, FileAccess.Write).ConfigureAwait(false), encoding))
                await writer.WriteAsync(contents).ConfigureAwait(false);
        }
        ///<summary>Adds the specified FileAttributes to a file's existing file attributes.</summary>
        public static void AddAttributes(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
        {
            // Reads the attributes and writes them back in two agent calls, using OR to add flags.
            // Example: ReadOnly|Archive plus Hidden gives ReadOnly|Archive|Hidden, and flags that
            // are already set stay as they are.
            var currentAttributes = agent.GetAttributes(path);
            agent.SetAttributes(path, currentAttributes | attributes);
        }
        ///<summary>Adds the specified FileAttributes to a file's existing file attributes.</summary>
        public static async Task AddAttributesAsync(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
        {
            // The same read-then-write pair as AddAttributes, with each agent call awaited in
            // turn.
            var currentAttributes = await agent.GetAttributesAsync(path).ConfigureAwait(false);
            await agent.SetAttributesAsync(path, currentAttributes | attributes).ConfigureAwait(false);
        }
        ///<summary>Removes the specified FileAttributes from a file's existing file attributes.</summary>
        public static void RemoveAttributes(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
        {
            // AND with the complement clears only the given flags. Example: ReadOnly|Hidden minus
            // Hidden gives ReadOnly, and removing a flag that is not set changes nothing.
            var currentAttributes = agent.GetAttributes(path);
            agent.SetAttributes(path, currentAttributes & ~attributes);
        }
        ///<summary>Removes the specified FileAttributes from a file's existing file attributes.</summary>
        public static async Task RemoveAttributesAsync(this IFileOperationsExecuter agent, string path, FileAttributes attributes)
        {
            var currentAttributes = await agent.GetAttributesAsync(path).ConfigureAwait(false);
            await agent.SetAttributesAsync(path, currentAttributes & ~attributes).ConfigureAwait(false);
        }

        #region LineBuffer
        /// <summary>
        /// Keeps the whole text and splits it again on each enumeration, so the sequence can be
        /// iterated more than once, and each time gives the same lines.
        /// </summary>
        private sealed class LineBuffer : IEnumerable<string>
        {
            private readonly string text;

            public LineBuffer(string text)
            {
                this.text = text;
            }

            public IEnumerator<string> GetEnumerator()
            {
                // ReadLine accepts \n, \r and \r\n as line ends and returns no empty final line
                // after a trailing break. Example: "a\r\nb\n" yields "a" and "b", and an empty
                // string yields no lines.
                var sr = new StringReader(this.text);
                string line;
                while ((line = sr.ReadLine()) != null)
                    yield return line;
            }
            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
        #endregion
    }
}
#pragma warning restore 1591

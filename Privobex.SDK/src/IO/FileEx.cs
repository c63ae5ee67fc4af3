/*
 * File helpers of the SDK: file checks and opens with options, and a temporary stream that stays
 * in memory when small and goes to a self-deleting temp file when large.
 */
using System.IO;

namespace Privobex.IO
{
    public static class FileEx
    {
        public static bool Exists(string fileName) => File.Exists(fileName);

        public static FileStream Open(string fileName, FileMode mode, FileAccess access, FileShare share, FileOptions options)
            => new FileStream(fileName, mode, access, share, 4096, options);
    }

    public static class TemporaryStream
    {
        private const long MemoryLimit = 1024 * 1024;

        public static Stream Create(long expectedLength)
        {
            if (expectedLength <= MemoryLimit)
                return new MemoryStream((int)expectedLength);
            return new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        }
    }
}

/*
 * Extends the file contract with overloads that take a POSIX mode number for new files and
 * directories, and adds a call that changes an existing path's mode.
 */
using System.IO;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public interface ILinuxFileOperationsExecuter : IFileOperationsExecuter
  {
    Task<Stream> OpenFileAsync(
      string path,
      FileMode fileMode,
      FileAccess fileAccess,
      int posixFileMode);

    Task CreateDirectoryAsync(string path, int posixFileMode);

    Task SetFileModeAsync(string path, int posixFileMode);
  }
}

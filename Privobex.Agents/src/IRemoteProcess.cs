/*
 * Disposable handle to a started or startable process, with events for its output and exit, a
 * nullable exit code, waits that block or can be awaited, and termination.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.Agents
{
    public interface IRemoteProcess : IDisposable
  {
    event EventHandler<ProcessDataReceivedEventArgs> OutputDataReceived;

    event EventHandler<ProcessDataReceivedEventArgs> ErrorDataReceived;

    event EventHandler Exited;

    int? ExitCode { get; }

    Task WaitAsync(CancellationToken cancellationToken);

    void Wait(CancellationToken cancellationToken);

    void Start();

    void Terminate();
  }
}

/*
 * Starts a hosted agent: Privobex.Agents.Host.exe <port> [parent process id] [root folder]. The
 * agent listens on the loopback address until its parent exits or this process is ended.
 */
using System.Threading;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int result = HostedAgentProcess.Run(args, () => { });
            Thread.Sleep(Timeout.Infinite);
            return result;
        }
    }
}

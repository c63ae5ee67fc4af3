/*
 * Starts a hosted agent: Privobex.Agents.Host.exe <port> [parent process id] [root folder]. The
 * agent listens on the loopback address until its parent exits or this process is ended. An
 * assembly that the agent cannot find beside this exe, such as the one a client's job comes from,
 * is loaded from the agent's Extensions folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int result = HostedAgentProcess.Run(args, () => AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var path = Path.Combine(HostedAgentProcess.ExtensionsPath, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            });
            Thread.Sleep(Timeout.Infinite);
            return result;
        }
    }
}

/*
 * Groups the hosted process's startup values, an identifier, a parent process number and three
 * folder paths, into one private struct.
 */
namespace Privobex.Agents.Hosting
{
    partial class HostedAgentProcess
    {
        private struct InputArgs
        {
            public string MessengerId;
            public int ParentProcessId;
            public string ExtensionsPath;
            public string ExtensionsTempPath;
            public string TempPath;
        }
    }
}

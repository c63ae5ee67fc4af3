/*
 * Read-only lists of the assemblies and extensions that an agent reports.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Privobex.Agents
{
    [Undisclosed]
    public sealed class HostedAgentStatus
    {
        public IReadOnlyList<AssemblyName> Assemblies { get; }
        public IReadOnlyList<AgentExtensionInfo> Extensions { get; }
    }
}

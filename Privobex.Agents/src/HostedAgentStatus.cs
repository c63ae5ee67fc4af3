/*
 * Read-only lists of the assemblies and extensions that an agent reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privobex.Agents
{
    [Undisclosed]
    public sealed class HostedAgentStatus
    {
        /// <summary>
        /// Assemblies and Extensions have no setter, so only this class's constructor or
        /// initializers can assign them, unlike the settable properties below.
        /// </summary>
        public IReadOnlyList<AssemblyName> Assemblies { get; }
        public IReadOnlyList<AgentExtensionInfo> Extensions { get; }
        /// <summary>
        /// The whole collection can be replaced through the setter, but the IReadOnlyCollection
        /// type offers no add or remove.
        /// </summary>
        public IReadOnlyCollection<Guid> ActiveSessions { get; set; }
        public string Version { get; set; }
        public string ProcesserArchitecture { get; set; }
        public string DecimalSeparator { get; set; }
        public string DirectorySeperator { get; set; }
        public string Encoding { get; set; }
        public string NewLine { get; set; }
        public string OSVersion { get; set; }
    }
}

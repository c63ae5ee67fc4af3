/*
 * Read-only name, size and last-modified time of one agent extension.
 */
using System;

namespace Privobex.Agents
{
    [Undisclosed]
    public sealed class AgentExtensionInfo
    {
        public string Name { get; }
        public long Size { get; }
        public DateTime ModifiedTime { get; }
    }
}

using System;

namespace Privobex.Documentation
{
    /// <summary>
    /// Marks a member whose call must reach the other side when it is made through an agent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CommunicationRequiredAttribute : Attribute
    {
    }
}

using System;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Names and describes an extension assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ExtensionAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconUrl { get; set; }
    }
}

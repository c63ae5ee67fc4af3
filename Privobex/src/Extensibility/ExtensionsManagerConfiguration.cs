/*
 * Holds the settings the extension loader reads: where packages live and unpack, which versions
 * pass, and which types count as components.
 */
using System;
using System.Reflection;
using Privobex.Web;

namespace Privobex.Extensibility
{
    [UndisclosedAttribute]
    public sealed class ExtensionsManagerConfiguration
    {
        public Assembly Core { get; set; }
        public string[] RedirectedAssemblyNames { get; set; }
        public string ExtensionsPath { get; set; }
        public string ExtensionsTempPath { get; set; }
        public string FileExtension { get; set; }
        public Version MinimumExtensionVersion { get; set; }
        public Type[] ExtensibleTypes { get; set; }
        public string BuiltInExtensionsPath { get; set; }
        /// <summary>
        /// Null registers every matching component; otherwise a component is registered only when
        /// this returns true.
        /// </summary>
        public Func<ExtensionComponent, bool> ComponentFilter { get; set; }
    }
}

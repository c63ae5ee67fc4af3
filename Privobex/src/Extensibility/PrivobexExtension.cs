/*
 * Describes one loaded or failed extension package: its assembly, its load result, and the name,
 * description and icon from its extension attribute. Load registers each exported type derived
 * from a configured extensible type with the manager, applying the configuration's filter.
 * AllComponents rebuilds the component list on demand without that filter. FailedLoad keeps only
 * the load result, so such an extension lists no components.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Privobex.Extensibility
{
    public sealed class PrivobexExtension
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public Assembly Assembly { get; private set; }
        public string Path { get; private set; }
        /// <summary>
        /// Gets the URL of an icon to represent this extension.
        /// <para>Your URL should start off relative to site root, for examples: </para>
        /// <para><c>~/file.png</c> provided your manifest includes file.png at the root level</para>
        /// <para><c>~/Images/file.png</c> provided your manifest inlcudes file.png inside an Images folder</para>
        /// <para>Note: do not include relative parentheticals in your URL, such as <c>~/images/__ed/file.png</c></para>
        /// </summary>
        public string IconUrl { get; private set; }
        public ExtensionLoadResult LoadResult { get; private set; }
        public PrivobexExtensionsManager ExtensionsManager {get; internal set; }

        public IEnumerable<ExtensionComponent> AllComponents
        {
            get
            {
                // A new list is built on every read; a type assignable to two extensible types
                // appears twice, and the component filter is not applied here.
                if (this.Assembly == null || this.LoadResult.Status != ExtensionLoadStatus.Success)
                    return Enumerable.Empty<ExtensionComponent>();

                var components = new List<ExtensionComponent>();
                foreach (var t in this.Assembly.GetExportedTypes())
                {
                    foreach (var type in this.ExtensionsManager.Configuration.ExtensibleTypes)
                    {
                        if (type.IsAssignableFrom(t))
                            components.Add(ExtensionComponent.CreateFromType(t, this.ExtensionsManager.Configuration.ExtensibleTypes));
                    }
                }

                return components;
            }
        }

        /// <summary>
        /// Success prints "Name (Path)"; any other status is appended after a colon.
        /// </summary>
        public override string ToString()
        {
            if (this.LoadResult.Status == ExtensionLoadStatus.Success)
                return string.Format("{0} ({1})", this.Name, this.Path);
            else
                return string.Format("{0} ({1}): {2}", this.Name, this.Path, this.LoadResult.Status);
        }
        /// <summary>
        /// Removal goes through the owning manager, one call per component.
        /// </summary>
        internal void RemoveComponents(IEnumerable<ExtensionComponent> components)
        {
            foreach (var c in components)
            {
                this.ExtensionsManager.RemoveComponent(c);
            }
        }

        /// <summary>
        /// Each exported type is tested against every extensible type. For each match a component
        /// is created, passed through ComponentFilter when one is set, and added to the manager
        /// under that extensible type, so a type matching two extensible types is offered twice.
        /// Name, description and icon stay null when the assembly has no ExtensionAttribute.
        /// </summary>
        internal static PrivobexExtension Load(Assembly assembly, ExtensionLoadResult loadResult, PrivobexExtensionsManager manager)
        {
            var extension = new PrivobexExtension { LoadResult = loadResult };
            extension.Assembly = assembly;
            extension.ExtensionsManager = manager;
            var extensionAttr = assembly.GetCustomAttribute<ExtensionAttribute>();
            foreach (var t in assembly.GetExportedTypes())
            {
                foreach (var type in manager.Configuration.ExtensibleTypes)
                {
                    if (type.IsAssignableFrom(t))
                    {
                        var component = ExtensionComponent.CreateFromType(t, manager.Configuration.ExtensibleTypes);
                        if (manager.Configuration.ComponentFilter == null || manager.Configuration.ComponentFilter(component))
                        {
                            manager.AddComponent(component, type);
                        }
                    }
                }
            }

            if (extensionAttr != null)
            {
                extension.Description = extensionAttr.Description;
                extension.Name = extensionAttr.Name;
                extension.IconUrl = extensionAttr.IconUrl;
            }
            return extension;
        }
        /// <summary>
        /// Only the load result is kept; Assembly and ExtensionsManager stay null, so AllComponents
        /// returns an empty sequence.
        /// </summary>
        internal static PrivobexExtension FailedLoad(ExtensionLoadResult loadResult)
        {
            return new PrivobexExtension { LoadResult = loadResult };
        }
    }
}

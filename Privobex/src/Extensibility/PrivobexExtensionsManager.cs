/*
 * Keeps the extensions configuration and a lock-guarded list that pairs registered components with
 * the extensible types they were registered under.
 */
using System;
using System.Collections.Generic;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Holds the loader's configuration and the components registered by loaded extensions.
    /// </summary>
    public sealed class PrivobexExtensionsManager
    {
        private readonly List<KeyValuePair<ExtensionComponent, Type>> components = new List<KeyValuePair<ExtensionComponent, Type>>();

        public PrivobexExtensionsManager(ExtensionsManagerConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        public ExtensionsManagerConfiguration Configuration { get; }

        /// <summary>
        /// Nothing stops duplicates, so a component added for two extensible types, or twice for
        /// one, has several entries.
        /// </summary>
        internal void AddComponent(ExtensionComponent component, Type extensibleType)
        {
            lock (this.components)
                this.components.Add(new KeyValuePair<ExtensionComponent, Type>(component, extensibleType));
        }
        internal void RemoveComponent(ExtensionComponent component)
        {
            // Matching is by ComponentType, so every entry for that type is removed, whatever
            // extensible type it was paired with or which component instance was passed.
            lock (this.components)
                this.components.RemoveAll(c => c.Key.ComponentType == component.ComponentType);
        }
    }
}

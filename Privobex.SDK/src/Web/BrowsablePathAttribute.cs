/*
 * Marks a property to be edited with BrowsablePathEditor and carries the path browser type for
 * that property.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class BrowsablePathAttribute : CustomEditorAttribute
    {
        public BrowsablePathAttribute(Type pathBrowser)
            : base(typeof(Plans.ArgumentEditors.BrowsablePathEditor))
        {
            this.PathBrowserType = pathBrowser;
        }

        public Type PathBrowserType { get; }
    }
}

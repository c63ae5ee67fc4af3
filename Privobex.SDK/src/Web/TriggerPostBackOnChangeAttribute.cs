/*
 * Marker attribute with no data; the only information it carries is its presence on a property.
 */
using System;

namespace Privobex.Web
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class TriggerPostBackOnChangeAttribute : Attribute
    {
        public TriggerPostBackOnChangeAttribute()
        {
        }
    }
}

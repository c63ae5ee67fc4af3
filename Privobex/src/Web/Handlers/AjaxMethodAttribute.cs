/*
 * Marks a static method that the page calls through the URL that Ajax.GetUrl gives.
 */
using System;

namespace Privobex.Web.Handlers
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AjaxMethodAttribute : Attribute
    {
    }
}

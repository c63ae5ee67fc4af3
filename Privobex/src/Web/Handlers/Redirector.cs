using System;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Names the type that an ajax URL is routed to, in a form that Type.GetType resolves.
    /// </summary>
    internal sealed class Redirector
    {
        private readonly Type type;

        public Redirector(Type type)
        {
            this.type = type;
        }

        public String GetFriendlyTypeName()
        {
            return this.type.FullName + "," + this.type.Assembly.GetName().Name;
        }
    }
}

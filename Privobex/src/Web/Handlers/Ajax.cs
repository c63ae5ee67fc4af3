/*
 * Builds request URLs for handler methods from a delegate or MethodInfo out of the method name,
 * the declaring type's friendly name from Redirector, and the application path.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Threading.Tasks;

namespace Privobex.Web.Handlers
{
    public static class Ajax
    {
        internal const String BaseUrl = "0x44";

        public static String GetUrl(Action<HttpContext> d)
        {
            return Ajax.GetUrl(d.Method);
        }
        public static String GetUrl(Func<HttpContext, Task> d)
        {
            return Ajax.GetUrl(d.Method);
        }
        public static String GetUrl(Delegate d)
        {
            return Ajax.GetUrl(d.Method);
        }
        /// <summary>
        /// A trailing "Async" is trimmed, so SaveAsync and Save give the same URL. The result is
        /// BaseUrl, the name, a dot, the friendly type name, a slash and the request's application
        /// path, so HttpContext.Current must be set.
        /// </summary>
        public static String GetUrl(MethodInfo method)
        {
            var name = method.Name;
            if (name.EndsWith("Async"))
                name = name.Substring(0, name.Length - 5);

            return Ajax.BaseUrl + name + "." + new Redirector(method.DeclaringType).GetFriendlyTypeName() + "/" + HttpContext.Current.Request.ApplicationPath;
        }

        /// <summary>
        /// True for static methods and for any method with exactly two parameters, whatever their
        /// types.
        /// </summary>
        internal static Boolean IsActuallyStaticMethod(MethodInfo method)
        {
            return method.IsStatic || method.GetParameters().Length == 2;
        }
    }
}

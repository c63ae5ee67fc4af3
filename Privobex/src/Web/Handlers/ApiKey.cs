/*
 * An abstract base whose three bool properties and ImpersonateUser are [Persistent], so
 * SlimBinaryFormatter stores them by name for each concrete subclass it writes.
 */
using System.Web;

namespace Privobex.Web.Handlers
{
    [Serialization.SlimSerializable]
    public abstract class ApiKey 
    {
        [Serialization.Persistent]
        public bool AllowNativeApi { get; set; }
        [Serialization.Persistent]
        public string ImpersonateUser { get; set; }
        [Serialization.Persistent]
        public bool DoNotLogRequest { get; set; }
        [Serialization.Persistent]
        public bool DoNotLogResponse { get; set; }
    }
}

using System;
using System.IO;

namespace Privobex.Extensibility
{
    /// <summary>
    /// The folders the loader may shadow-copy into: those of the application domain, else the temp folder.
    /// </summary>
    internal static class HostingEnvironment
    {
        public static string[] ShadowCopyDirectories
        {
            get { return (AppDomain.CurrentDomain.SetupInformation.ShadowCopyDirectories ?? Path.GetTempPath()).Split(';'); }
        }
    }
}

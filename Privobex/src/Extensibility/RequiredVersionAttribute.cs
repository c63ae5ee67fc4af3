using System;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Specifies forward-compatibility with a SDK version
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RequiredVersionAttribute : Attribute
    {
        /// <summary>
        /// Gets the version required to be forward-compatible
        /// </summary>
        public Version MinimumVersion { get; private set; }
    }
}

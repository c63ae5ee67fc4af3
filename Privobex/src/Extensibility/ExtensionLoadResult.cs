/*
 * Records how inspecting one extension package ended: a status plus only the data that status
 * carries, each built by the factory method named for its status.
 */
using System;
using System.Reflection;

namespace Privobex.Extensibility
{
    public enum ExtensionLoadStatus
    {
        Success,
        NoCoreDll,
        MismatchedReferences,
        OutdatedCoreDll
    }

    /// <summary>
    /// The outcome of inspecting one extension package.
    /// </summary>
    public sealed class ExtensionLoadResult
    {
        /// <summary>
        /// The constructor is private so results come only from the factories, which set at most
        /// one of Assembly, MismatchedAssemblyNames and Version and leave the others null.
        /// </summary>
        private ExtensionLoadResult(string name, ExtensionLoadStatus status)
        {
            this.Name = name;
            this.Status = status;
        }

        public string Name { get; }
        public ExtensionLoadStatus Status { get; }
        /// <summary>
        /// Set only by Successful.
        /// </summary>
        public Assembly Assembly { get; private set; }
        /// <summary>
        /// Set only by MismatchedReferences, to the array that was passed in.
        /// </summary>
        public AssemblyName[] MismatchedAssemblyNames { get; private set; }
        /// <summary>
        /// Set only by OutdatedCoreDll, to the version passed in.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// NoCoreDll carries nothing beyond the name and status.
        /// </summary>
        public static ExtensionLoadResult NoCoreDll(string name) => new ExtensionLoadResult(name, ExtensionLoadStatus.NoCoreDll);
        public static ExtensionLoadResult MismatchedReferences(string name, AssemblyName[] references) => new ExtensionLoadResult(name, ExtensionLoadStatus.MismatchedReferences) { MismatchedAssemblyNames = references };
        public static ExtensionLoadResult OutdatedCoreDll(string name, Version version) => new ExtensionLoadResult(name, ExtensionLoadStatus.OutdatedCoreDll) { Version = version };
        public static ExtensionLoadResult Successful(string name, Assembly assembly) => new ExtensionLoadResult(name, ExtensionLoadStatus.Success) { Assembly = assembly };
    }
}

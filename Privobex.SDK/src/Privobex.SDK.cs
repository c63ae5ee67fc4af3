/*
 * Static facade that forwards the host's settings (base URL, product name and version, config
 * values, credentials, environments, servers, server roles and projects) to one internal
 * configuration object held in Current. The nested sealed classes are immutable records that these
 * lookups return. Current must be assigned before use, because most members dereference it
 * directly.
 */
using System;
using System.Collections.Generic;
using Privobex.Configuration;

namespace Privobex
{
    public static class SDK
    {
        public static string BaseUrl => Current.BaseUrl;
        public static string ProductName => Current.ProductName;
        public static Version ProductVersion => Current.ProductVersion;

        /// <summary>
        /// Assigned internally by the host; while it is null, any member that reads it throws
        /// NullReferenceException.
        /// </summary>
        internal static PrivobexSdkConfig Current { get; set; }

        public static string GetConfigValue(string configKey) => Current.GetConfigValue(configKey);
        public static IEnumerable<CredentialsInfo> GetCredentials() => Current.GetCredentials();
        public static IEnumerable<EnvironmentInfo> GetEnvironments() => Current.GetEnvironments();
        public static IEnumerable<ServerInfo> GetServers(bool includeInactive) => Current.GetServers(includeInactive);
        public static IEnumerable<ServerRoleInfo> GetServerRoles() => Current.GetServerRoles();
        public static IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId) => Current.GetServersInEnvironment(environmentId);
        public static IEnumerable<ServerInfo> GetServersInRole(int roleId) => Current.GetServersInRole(roleId);
        public static IEnumerable<ProjectInfo> GetProjects() => Current.GetProjects();

        /// <summary>
        /// Converts a numeric code to a value of the host's secured-task enum with Enum.ToObject.
        /// If the conversion throws, for example with ArgumentNullException when SecuredTaskType is
        /// null, the boxed int is returned instead. Callers can therefore get either an enum value
        /// or the raw code.
        /// </summary>
        internal static object GetProductSpecificSecuredTask(int code)
        {
            try
            {
                return Enum.ToObject(Current.SecuredTaskType, code);
            }
            catch
            {
                return code;
            }
        }

        /// <summary>
        /// Immutable description of one stored credential: its type name, its name, and its
        /// configuration as a single string.
        /// </summary>
        public sealed class CredentialsInfo
        {
            public CredentialsInfo(string typeName, string name, string configuration) => (this.TypeName, this.Name, this.Configuration) = (typeName, name, configuration);
            public string TypeName { get; }
            public string Name { get; }
            public string Configuration { get; }
        }
        public sealed class EnvironmentInfo
        {
            public EnvironmentInfo(int id, string name) => (this.Id, this.Name) = (id, name);
            public int Id { get; }
            public string Name { get; }
        }
        public sealed class ServerInfo
        {
            public ServerInfo(int id, string name, bool active) => (this.Id, this.Name, this.Active) = (id, name, active);
            public int Id { get; }
            public string Name { get; }
            public bool Active { get; }
        }
        public sealed class ServerRoleInfo
        {
            public ServerRoleInfo(int id, string name) => (this.Id, this.Name) = (id, name);
            public int Id { get; }
            public string Name { get; }
        }
        public sealed class ProjectInfo
        {
            public ProjectInfo(int id, string name) => (this.Id, this.Name) = (id, name);
            public int Id { get; }
            public string Name { get; }
        }
    }
}

/*
 * Stand-in for the host product's configuration store, which is not part of this code. It holds
 * the settings in memory, and MakeCurrent hands them to the SDK through SDK.Current, as the host
 * would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Configuration
{
    public sealed class PrivobexSdkConfig
    {
        public string BaseUrl { get; set; }
        public string ProductName { get; set; }
        public Version ProductVersion { get; set; }
        public Type SecuredTaskType { get; set; }
        public Dictionary<string, string> ConfigValues { get; } = new Dictionary<string, string>();
        public List<SDK.CredentialsInfo> Credentials { get; } = new List<SDK.CredentialsInfo>();
        public List<SDK.EnvironmentInfo> Environments { get; } = new List<SDK.EnvironmentInfo>();
        public List<SDK.ServerInfo> Servers { get; } = new List<SDK.ServerInfo>();
        public List<SDK.ServerRoleInfo> ServerRoles { get; } = new List<SDK.ServerRoleInfo>();
        public List<SDK.ProjectInfo> Projects { get; } = new List<SDK.ProjectInfo>();
        /// <summary>Pairs of (server id, environment id).</summary>
        public List<Tuple<int, int>> ServerEnvironments { get; } = new List<Tuple<int, int>>();
        /// <summary>Pairs of (server id, role id).</summary>
        public List<Tuple<int, int>> ServerRoleAssignments { get; } = new List<Tuple<int, int>>();

        public Dictionary<int, IUserDirectory> UserDirectories { get; } = new Dictionary<int, IUserDirectory>();

        /// <summary>The host's assignment of these settings to SDK.Current.</summary>
        public void MakeCurrent() => SDK.Current = this;
        public IUserDirectory CreateUserDirectory(int directoryId) => this.UserDirectories[directoryId];
        public string GetConfigValue(string configKey) => this.ConfigValues.TryGetValue(configKey, out var value) ? value : null;
        public IEnumerable<SDK.CredentialsInfo> GetCredentials() => this.Credentials;
        public IEnumerable<SDK.EnvironmentInfo> GetEnvironments() => this.Environments;
        public IEnumerable<SDK.ServerInfo> GetServers(bool includeInactive) => this.Servers.Where(s => includeInactive || s.Active);
        public IEnumerable<SDK.ServerRoleInfo> GetServerRoles() => this.ServerRoles;
        public IEnumerable<SDK.ServerInfo> GetServersInEnvironment(int environmentId) => this.ServersIn(this.ServerEnvironments, environmentId);
        public IEnumerable<SDK.ServerInfo> GetServersInRole(int roleId) => this.ServersIn(this.ServerRoleAssignments, roleId);
        public IEnumerable<SDK.ProjectInfo> GetProjects() => this.Projects;

        private IEnumerable<SDK.ServerInfo> ServersIn(List<Tuple<int, int>> pairs, int id)
            => this.Servers.Where(s => pairs.Any(p => p.Item1 == s.Id && p.Item2 == id));
    }
}

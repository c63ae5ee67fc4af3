/*
 * Stand-in for the host product's users and sign-in, which are not part of this code: the user
 * directory a principal picker searches, kept in memory, and the context of the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Extensibility.UserDirectories
{
    public interface IUserDirectoryPrincipal
    {
        string Name { get; }
        string DisplayName { get; }
    }

    public interface IUserDirectoryUser : IUserDirectoryPrincipal
    {
        string EmailAddress { get; }
    }

    public interface IUserDirectoryGroup : IUserDirectoryPrincipal
    {
    }

    public interface IUserDirectory
    {
        IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm);
        IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm);
        IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm);
        IUserDirectoryPrincipal TryGetPrincipal(string name);
    }

    public sealed class BasicUserInfo : IUserDirectoryUser
    {
        public BasicUserInfo(string name, string displayName, string emailAddress) => (this.Name, this.DisplayName, this.EmailAddress) = (name, displayName, emailAddress);

        public string Name { get; }
        public string DisplayName { get; }
        public string EmailAddress { get; }
    }

    public sealed class BasicGroupInfo : IUserDirectoryGroup
    {
        public BasicGroupInfo(string name, string displayName) => (this.Name, this.DisplayName) = (name, displayName);

        public string Name { get; }
        public string DisplayName { get; }
    }

    /// <summary>
    /// A directory held in memory; a search term matches any part of a name or display name.
    /// </summary>
    public sealed class InMemoryUserDirectory : IUserDirectory
    {
        public List<IUserDirectoryPrincipal> Principals { get; } = new List<IUserDirectoryPrincipal>();

        public IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm) => this.FindPrincipals(searchTerm).OfType<IUserDirectoryUser>();
        public IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm) => this.FindPrincipals(searchTerm).OfType<IUserDirectoryGroup>();

        public IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
            => this.Principals.Where(p => Contains(p.Name, searchTerm) || Contains(p.DisplayName, searchTerm)).ToList();

        public IUserDirectoryPrincipal TryGetPrincipal(string name)
            => this.Principals.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        private static bool Contains(string text, string searchTerm) => text != null && text.IndexOf(searchTerm ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

namespace Privobex.Security
{
    public sealed class UserContext
    {
        public UserContext(IUserDirectory currentUserDirectory) => this.CurrentUserDirectory = currentUserDirectory;

        public static UserContext Current { get; set; } = new UserContext(null);

        public bool IsAvailable => this.CurrentUserDirectory != null;
        public IUserDirectory CurrentUserDirectory { get; }
    }
}

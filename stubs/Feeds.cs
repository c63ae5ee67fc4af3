/*
 * Stand-in for the host product's package feeds, which are not part of this code: the identity of
 * a package and the context a package filter is asked in.
 */
namespace Privobex.Feeds
{
    public interface IPackageIdentifier
    {
        string Group { get; }
        string Name { get; }
        string Version { get; }
    }

    public interface IPackageFilterContext
    {
        string FeedName { get; }
    }
}

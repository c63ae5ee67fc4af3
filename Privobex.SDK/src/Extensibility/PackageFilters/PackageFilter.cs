/*
 * Base type for package filters: a subclass decides for each package, given a filter context,
 * whether it is included.
 */
using Privobex.Feeds;

namespace Privobex.Extensibility.PackageFilters
{
    /// <summary>
    /// Defines criteria for how a one or more packages should be filtered.
    /// </summary>
    [AppliesTo(PrivobexProduct.ProGet)]
    public abstract class PackageFilter
    {
        public abstract bool IsPackageIncluded(IPackageIdentifier package, IPackageFilterContext context);
    }
}

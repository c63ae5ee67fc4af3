/*
 * Access rules asynchronously return a PackageAccessPolicy for each package, and the internal list
 * constructor folds several policies into one. Rules write log messages through a delegate that
 * the code running them assigns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Feeds;

namespace Privobex.Extensibility.PackageAccessRules
{
    public readonly struct PackageAccessPolicy
    {
        public PackageAccessPolicy(bool canDownload)
            : this(canDownload, null)
        {
        }
        public PackageAccessPolicy(bool canDownload, string description)
        {
            this.CanDownload = canDownload;
            this.Description = description;
        }
        /// <summary>
        /// Combines policies. A null or empty list means allowed, with no description, and a single
        /// policy is copied. With several, CanDownload is true only when all allow, and
        /// descriptions are joined by spaces; for example, (true, "a") and (false, "b") give false
        /// with "a b".
        /// </summary>
        internal PackageAccessPolicy(IList<PackageAccessPolicy> policies)
        {
            if (policies == null || policies.Count == 0)
            {
                this.CanDownload = true;
                this.Description = null;
            }
            else if (policies.Count == 1)
            {
                this.Description = policies[0].Description;
                this.CanDownload = policies[0].CanDownload;
            }
            else
            {
                this.CanDownload = policies.All(p => p.CanDownload);
                this.Description = string.Join(" ", policies.Select(p => p.Description));
            }
        }

        public static PackageAccessPolicy Allowed => new PackageAccessPolicy(true);

        public bool CanDownload { get; }
        public string Description { get; }
    }

    [AppliesTo(PrivobexProduct.ProGet)]
    public abstract class PackageAccessRule : ILogSink
    {
        public abstract Task<PackageAccessPolicy> GetPackageAccessPolicyAsync(IPackageIdentifier package);

        internal Action<IMessage> WriteLogMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Messages are dropped when no delegate has been assigned.
        /// </summary>
        public void Log(IMessage message) => WriteLogMessage?.Invoke(message);
    }
}

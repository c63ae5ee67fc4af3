/*
 * Scans the extensions folder for package files and opens each as a zip archive to find its core
 * assembly. It unpacks that archive to the temp folder and loads the core assembly for inspection
 * only. Each package gets one result: no core assembly, mismatched references, outdated version,
 * or success. A package that throws anywhere is logged, gets no result, and the scan moves on.
 * Results go into a concurrent bag, so the returned array has no guaranteed order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using Privobex.Diagnostics;

namespace Privobex.Extensibility
{
    internal sealed class ExtensionsVerifier : MarshalByRefObject
    {
        public static ExtensionLoadResult[] GetAssemblyLoadResults(PrivobexExtensionsManager extensionsManager)
        {
            var configuration = extensionsManager.Configuration;
            Version minimumAllowedVersion = configuration.MinimumExtensionVersion;
            string shadowRoot = HostingEnvironment.ShadowCopyDirectories[0];

            var coreAssemblyName = configuration.Core.GetName(copiedName: false);
            // Keeps redirected names whose version is strictly below the core assembly's version.
            // The query is deferred, so it is parsed again each time it is enumerated, including
            // once per zip entry tested below.
            var sdkAssemblyNames = from ra in configuration.RedirectedAssemblyNames
                                   let name = ParseToAssemblyName(ra)
                                   where name.Version != coreAssemblyName.Version
                                   where name.Version <= coreAssemblyName.Version
                                   select name;

            var loadResults = new ConcurrentBag<ExtensionLoadResult>();
            string fileExtension = configuration.FileExtension;

            // Only files directly in the folder are scanned, and the suffix test ignores case, so
            // with an extension of ".pkg" a file named Tools.PKG still matches.
            var fileNames = from p in Directory.GetFiles(configuration.ExtensionsPath)
                            let name = Path.GetFileName(p)
                            where name.EndsWith(fileExtension, StringComparison.OrdinalIgnoreCase)
                            select name;

            foreach (string fileName in fileNames)
            {
                var info = new FileInfo(Path.Combine(configuration.ExtensionsPath, fileName));
                try
                {
                    var extensionFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    using (var zip = ZipFile.OpenRead(info.FullName))
                    {
                        // Picks the first entry ending in .eicore.dll that isn't the core assembly
                        // or a redirected one. For Sample.Tools.eicore.dll, Sample is compared
                        // with the core name, and Sample.Tools.eicore (the last four characters
                        // cut off) is compared with the redirected names.
                        var extensionCore = zip.Entries
                            .Where(e => e.Name.EndsWith(".eicore.dll", StringComparison.OrdinalIgnoreCase))
                            .Where(e => !coreAssemblyName.Name.Equals(e.Name.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                            .Where(e => !sdkAssemblyNames.Any(n => n.Name.Equals(e.Name.Substring(0, e.Name.Length - 4), StringComparison.OrdinalIgnoreCase)))
                            .Where(e => !configuration.RedirectedAssemblyNames.Any(n => n.Equals(e.Name.Substring(0, e.Name.Length - 4), StringComparison.OrdinalIgnoreCase)))
                            .FirstOrDefault();

                        if (extensionCore == null)
                        {
                            loadResults.Add(ExtensionLoadResult.NoCoreDll(Path.GetFileNameWithoutExtension(fileName)));
                        }
                        else
                        {
                            foreach (var entry in zip.Entries)
                                extensionFileNames.Add(entry.Name);
                            // If a file in the temp folder already has an entry's name, ZipFile
                            // throws IOException; the catch below logs it and this package gets no
                            // result.
                            zip.ExtractToDirectory(configuration.ExtensionsTempPath);

                            var assemblyFilePath = Path.GetFullPath(Path.Combine(configuration.ExtensionsTempPath, extensionCore.Name));
                            // Reflection-only loading reads metadata without running the
                            // assembly's code, which is enough for its references, name and
                            // version.
                            var extensionAssembly = Assembly.ReflectionOnlyLoadFrom(assemblyFilePath);

                            // A reference counts here when its simple name equals the core
                            // assembly's name, ignoring case.
                            var unsafeAssemblyNames = from ra in extensionAssembly.GetReferencedAssemblies()
                                                      where !ra.FullName.Equals(assemblyFilePath, StringComparison.OrdinalIgnoreCase)
                                                      where StringComparer.OrdinalIgnoreCase.Compare(ra.Name, coreAssemblyName.Name) == 0
                                                      select ra;

                            // References are checked before the version, so a package failing both
                            // is reported as mismatched; the version test is skipped when no
                            // minimum is configured.
                            if (unsafeAssemblyNames.Any())
                            {
                                loadResults.Add(ExtensionLoadResult.MismatchedReferences(Path.GetFileNameWithoutExtension(fileName), unsafeAssemblyNames.ToArray()));
                            }
                            else if (minimumAllowedVersion != null && extensionAssembly.GetName().Version < minimumAllowedVersion)
                            {
                                loadResults.Add(ExtensionLoadResult.OutdatedCoreDll(Path.GetFileNameWithoutExtension(fileName), extensionAssembly.GetName().Version));
                            }
                            else
                            {
                                loadResults.Add(ExtensionLoadResult.Successful(Path.GetFileNameWithoutExtension(fileName), extensionAssembly));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }

            return loadResults.ToArray();
        }

        private static AssemblyName ParseToAssemblyName(string fullTypeName)
        {
            int firstCommaIndex = fullTypeName.IndexOf(",");

            return new AssemblyName(new string(fullTypeName
                .Substring(firstCommaIndex + 1)
                .Where(c => !char.IsWhiteSpace(c))
                .ToArray()));
        }
    }
}

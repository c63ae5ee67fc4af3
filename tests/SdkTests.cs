/*
 * Tests SDK pieces with small in-file fixtures: zip raft repositories built from a temp archive,
 * package access policies and rules, package filters, ensure, collect and execute operations run
 * through the shared test agent, and host configuration made current for the static SDK facade.
 * Operations run real /bin/sh commands, either through the agent or locally, and record results in
 * a ConfigurationPersistenceContext keyed by the configuration's type name and key property. Log
 * output is observed through the MessageLogged event or a WriteLogMessage callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Configuration;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.PackageAccessRules;
using Privobex.Extensibility.PackageFilters;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Feeds;
using Privobex.Serialization;
using Xunit;

namespace Privobex.Tests
{
    public class SdkTests
    {
        /// <summary>
        /// A minimal settable identifier, so tests can build packages with only the fields that a
        /// check reads.
        /// </summary>
        private sealed class Package : IPackageIdentifier
        {
            public string Group { get; set; }
            public string Name { get; set; }
            public string Version { get; set; }
        }

        private sealed class GroupFilter : PackageFilter
        {
            /// <summary>
            /// Includes a package only when its group is exactly allowed; the context is never
            /// read, so tests pass null.
            /// </summary>
            public override bool IsPackageIncluded(IPackageIdentifier package, IPackageFilterContext context) => package.Group == "allowed";
        }

        private sealed class DenyRule : PackageAccessRule
        {
            /// <summary>
            /// Logs a warning for every package it checks, then denies only the package named bad,
            /// with the description blocked, and allows the rest.
            /// </summary>
            public override Task<PackageAccessPolicy> GetPackageAccessPolicyAsync(IPackageIdentifier package)
            {
                this.LogWarning("checked " + package.Name);
                return Task.FromResult(package.Name == "bad" ? new PackageAccessPolicy(false, "blocked") : PackageAccessPolicy.Allowed);
            }
        }

        /// <summary>
        /// Each call makes a new context on the agent shared with AgentTests, logging to the null
        /// sink, so tests watch operation output through the operation's own events.
        /// </summary>
        private static OperationContext NewContext() => new OperationContext(AgentTests.Agent, (ILogSink)Logger.Null);

        [Serializable]
        public sealed class FileConfig : PersistedConfiguration
        {
            /// <summary>
            /// This is the key property: stored statuses and configurations are looked up by the
            /// class name and this value, as in (FileConfig, path).
            /// </summary>
            [Persistent, ConfigurationKey]
            public string Name { get; set; }
            [Persistent]
            public string Text { get; set; }
        }

        [Serializable]
        public sealed class EnsureFile : EnsureOperation<FileConfig>
        {
            /// <summary>
            /// Writes Text into the file named by Name with printf through the agent's shell, then
            /// logs the exit code, which the test expects to be 0.
            /// </summary>
            public override async Task ConfigureAsync(IOperationExecutionContext context)
            {
                var exitCode = await this.ExecuteCommandLineAsync(context, new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = $"-c \"printf {this.Template.Text} > {this.Template.Name}\"" });
                this.LogInformation("exit " + exitCode);
            }

            /// <summary>
            /// Reads the file back and reports null Text when the file does not exist, so a missing
            /// file differs from the template only in Text.
            /// </summary>
            public override Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context)
                => Complete(new FileConfig { Name = this.Template.Name, Text = File.Exists(this.Template.Name) ? File.ReadAllText(this.Template.Name) : null });

            /// <summary>
            /// The two parts are expected to join with a space, so Name a.txt and Text hi give the
            /// description Ensure a.txt with hi.
            /// </summary>
            protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
                => new ExtendedRichDescription(new RichDescription("Ensure ", config["Name"]), new RichDescription("with ", config["Text"]));
        }

        [Serializable]
        public sealed class Shell : ExecuteOperation
        {
            public string Script { get; set; }
            public int ExitCode { get; private set; }

            public bool Local { get; set; }

            /// <summary>
            /// Setting Local picks the local runner, which needs the context to also be an
            /// IRemoteOperationExecutionContext or the cast throws; otherwise the command goes
            /// through the agent.
            /// </summary>
            public override async Task ExecuteAsync(IOperationExecutionContext context)
            {
                var startInfo = new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"" + this.Script + "\"" };
                this.ExitCode = this.Local
                    ? await this.ExecuteCommandLineLocalAsync((IRemoteOperationExecutionContext)context, startInfo)
                    : await this.ExecuteCommandLineAsync(context, startInfo);
            }

            /// <summary>
            /// Throwing here lets the test check that GetLogScopeName falls back to the operation
            /// type's full name.
            /// </summary>
            protected override ExtendedRichDescription GetDescription(IOperationConfiguration config) => throw new InvalidOperationException();
        }

        [Serializable]
        public sealed class PackageConfig : PersistedConfiguration
        {
            [Persistent, ConfigurationKey]
            public string Name { get; set; }
            /// <summary>
            /// Carries no Persistent attribute; the collect test round-trips it on its own through
            /// SlimBinaryFormatter.
            /// </summary>
            public CollectedUniversalPackageData Data { get; set; }
        }

        [Serializable]
        public sealed class CollectPackage : CollectOperation<PackageConfig>
        {
            /// <summary>
            /// Always returns the same configuration, keyed pkg, so the store lookup in the test
            /// uses a fixed key.
            /// </summary>
            public override Task<PackageConfig> CollectConfigAsync(IOperationCollectionContext context)
                => Complete(new PackageConfig { Name = "pkg", Data = new CollectedUniversalPackageData { Path = "/p", Cached = true, User = "u" } });

            protected override ExtendedRichDescription GetDescription(IOperationConfiguration config) => new ExtendedRichDescription(new RichDescription("Collect"));
        }

        private static string MakeRaft()
        {
            // Each call builds a new archive under the temp folder and returns its path.
            var path = Path.Combine(Path.GetTempPath(), "raft-" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Folder entries, as zip -r writes them.
                foreach (var folder in new[] { "scripts/", "projects/", "projects/P1/", "projects/P1/projects/" })
                    zip.CreateEntry(folder);
                // Files at the root are raft items and variables, while projects/P1 holds its own
                // scripts and a nested project Sub, which gives the project paths P1 and P1/Sub.
                foreach (var item in new Dictionary<string, string>
                {
                    ["scripts/a.sh"] = "echo a",
                    ["assets/x.txt"] = "x",
                    ["variables"] = "A=1\nB=two",
                    ["projects/P1/scripts/b.sh"] = "echo b",
                    ["projects/P1/projects/Sub/assets/c.txt"] = "c"
                })
                {
                    // Disposing the writer closes the entry stream before the next entry is
                    // created, which ZipArchive in create mode needs because only one entry can be
                    // open at a time.
                    using (var writer = new StreamWriter(zip.CreateEntry(item.Key).Open()))
                        writer.Write(item.Value);
                }
            }
            return path;
        }

        [Fact]
        public async Task ZipRaftServesItemsVariablesAndProjects()
        {
            using (var raft = new ZipRaftRepository { FileName = MakeRaft() })
            {
                Assert.True((await raft.TestConfigurationAsync()).IsSuccess);
                // Only the top-level scripts and assets count, so items inside projects/P1 are not
                // listed and the sorted names are a.sh and x.txt.
                Assert.Equal(new[] { "a.sh", "x.txt" }, (await raft.GetRaftItemsAsync()).Select(i => i.ItemName).OrderBy(n => n).ToArray());
                using (var stream = await raft.OpenRaftItemAsync(RaftItemType.Script, "a.sh", FileMode.Open, FileAccess.Read, null))
                    Assert.Equal("echo a", new StreamReader(stream).ReadToEnd());
                // A missing item gives null rather than an exception, a path that climbs out with
                // .. is rejected with ArgumentException, and any write mode is not supported.
                Assert.Null(await raft.OpenRaftItemAsync(RaftItemType.Script, "none.sh", FileMode.Open, FileAccess.Read, null));
                await Assert.ThrowsAsync<ArgumentException>(() => raft.OpenRaftItemAsync(RaftItemType.Script, "../a.sh", FileMode.Open, FileAccess.Read, null));
                await Assert.ThrowsAsync<NotSupportedException>(() => raft.OpenRaftItemAsync(RaftItemType.Script, "a.sh", FileMode.Create, FileAccess.Write, null));
                // Variables come from the variables entry, one Name=value per line, and the lookup
                // with lower-case b finds B=two, so names match without regard to case.
                Assert.Equal("two", (await raft.GetVariablesAsync())[new RuntimeVariableName("b")]);
                Assert.Equal(new[] { "P1" }, (await raft.GetProjectsAsync(false)).ToArray());
                // A non-recursive listing gives only P1, and a recursive listing adds the nested
                // project as P1/Sub.
                Assert.Equal(new[] { "P1", "P1/Sub" }, (await raft.GetProjectsAsync(true)).ToArray());

                // The scoped repository treats P1's own folder as its root, so it lists b.sh and
                // the sub-project Sub.
                using (var project = await raft.GetProjectScopedRaftRepositoryAsync("P1"))
                {
                    Assert.Equal(new[] { "b.sh" }, (await project.GetRaftItemsAsync()).Select(i => i.ItemName).ToArray());
                    Assert.Equal(new[] { "Sub" }, (await project.GetProjectsAsync(false)).ToArray());
                }
            }

            // A path to a missing archive fails the configuration test with a message saying the
            // file does not exist, instead of throwing.
            var missing = await new ZipRaftRepository { FileName = "/nonexistent/raft.zip" }.TestConfigurationAsync();
            Assert.False(missing.IsSuccess);
            Assert.Contains("does not exist", missing.ErrorMessage);
        }

        [Fact]
        public async Task AccessPoliciesMergeAndRulesDeny()
        {
            // Merging is expected to deny download if any input denies and to join the
            // descriptions with a space; an empty merge allows download.
            var merged = new PackageAccessPolicy(new[] { new PackageAccessPolicy(true, "open"), new PackageAccessPolicy(false, "closed") });
            Assert.False(merged.CanDownload);
            Assert.Equal("open closed", merged.Description);
            Assert.True(new PackageAccessPolicy(new PackageAccessPolicy[0]).CanDownload);

            var messages = new List<IMessage>();
            // WriteLogMessage routes the rule's log calls into the list, so the first entry is the
            // warning from checking bad.
            var rule = new DenyRule { WriteLogMessage = messages.Add };
            var denied = await rule.GetPackageAccessPolicyAsync(new Package { Name = "bad" });
            Assert.False(denied.CanDownload);
            Assert.Equal("blocked", denied.Description);
            Assert.True((await rule.GetPackageAccessPolicyAsync(new Package { Name = "good" })).CanDownload);
            Assert.Equal("checked bad", messages[0].Message);
        }

        [Fact]
        public void FiltersIncludeOnlyMatchingPackages()
        {
            var filter = new GroupFilter();
            Assert.True(filter.IsPackageIncluded(new Package { Group = "allowed" }, null));
            Assert.False(filter.IsPackageIncluded(new Package { Group = "other" }, null));
        }

        [Fact]
        public async Task EnsureOperationConfiguresThroughTheAgentAndRecordsStatus()
        {
            var target = Path.Combine(Path.GetTempPath(), "ensure-" + Guid.NewGuid().ToString("N"));
            var operation = new EnsureFile { Template = new FileConfig { Name = target, Text = "wanted" } };
            var context = NewContext();
            var messages = new List<IMessage>();
            var store = new ConfigurationPersistenceContext();

            // Before configuring, the target file does not exist, so collection yields null Text
            // and Compare reports only Text as different; Name matches because it came from the
            // template.
            var before = await operation.CollectAsync(context);
            var differences = operation.Compare(before);
            Assert.Equal(new[] { "Text" }, differences.Differences.Select(d => d.Name).ToArray());
            // Storing the status together with the differences records the key as NonConformant.
            await operation.StoreConfigurationStatusAsync(before, differences, store);
            Assert.Equal(ConfigurationStatus.NonConformant, store.Statuses[Tuple.Create("FileConfig", target)]);

            // The handler is added only now, so the single expected message is the exit code
            // logged while configuring.
            operation.MessageLogged += (s, e) => messages.Add(e);
            // Executing through IExecutingOperation is expected to run the configure step, after
            // which the collected file matches the template.
            await ((IExecutingOperation)operation).ExecuteAsync(context);
            var after = await operation.CollectAsync(context);
            Assert.True(operation.Compare(after).AreEqual);
            // The store is expected to keep the same instance under the key, not a copy.
            await ((ICollectingOperation)operation).StoreAsync(after, store);
            Assert.Same(after, store.Configurations[Tuple.Create("FileConfig", target)]);
            Assert.Equal("exit 0", messages.Single().Message);

            // The statement supplies Name and Text as strings, and these are used to build the
            // description.
            var statement = new ActionStatement("Ensure-File", new Dictionary<string, string> { ["Name"] = "a.txt", ["Text"] = "hi" });
            Assert.Equal("Ensure a.txt with hi", Operation.GetLogScopeName(typeof(EnsureFile), statement));
            Assert.Equal(typeof(Shell).FullName, Operation.GetLogScopeName(typeof(Shell), statement));
        }

        [Fact]
        public async Task CollectOperationCollectsAndStoresPackageData()
        {
            var operation = new CollectPackage();
            var store = new ConfigurationPersistenceContext();
            // Collecting through ICollectingOperation returns the base configuration type, so the
            // result is cast back to PackageConfig.
            var config = (PackageConfig)await ((ICollectingOperation)operation).CollectAsync(NewContext());
            await operation.StoreAsync(config, store);
            Assert.Same(config, store.Configurations[Tuple.Create("PackageConfig", "pkg")]);

            // A round trip through the slim binary format must keep all three fields.
            var data = (CollectedUniversalPackageData)SlimBinaryFormatter.DeserializeFromByteArray(SlimBinaryFormatter.SerializeToByteArray(config.Data));
            Assert.Equal(("/p", true, "u"), (data.Path, data.Cached, data.User));
        }

        [Fact]
        public async Task ExecuteOperationLogsOutputAndErrorsThroughTheAgentAndLocally()
        {
            // Runs the same script through the agent and then locally; both paths should report
            // exit code 4, stdout at Debug and stderr at Error.
            foreach (var local in new[] { false, true })
            {
                // The script writes one line to each stream and exits with 4.
                var operation = new Shell { Script = "echo done; echo broken >&2; exit 4", Local = local };
                var messages = new List<LogMessageEventArgs>();
                operation.MessageLogged += (s, e) => messages.Add(e);
                await operation.ExecuteAsync(NewContext());
                Assert.Equal(4, operation.ExitCode);
                Assert.Contains(messages, m => m.Level == MessageLevel.Debug && m.Message == "done");
                Assert.Contains(messages, m => m.Level == MessageLevel.Error && m.Message == "broken");
            }
        }

        [Fact]
        public void SdkSettingsComeFromTheHostConfiguration()
        {
            var config = new PrivobexSdkConfig { BaseUrl = "http://localhost/", ProductName = "Host", ProductVersion = new Version(1, 2) };
            config.ConfigValues["Key"] = "value";
            config.Servers.Add(new SDK.ServerInfo(1, "web", true));
            config.Servers.Add(new SDK.ServerInfo(2, "db", false));
            config.ServerRoleAssignments.Add(Tuple.Create(2, 7));
            // MakeCurrent installs this configuration as the one that the static SDK facade reads.
            config.MakeCurrent();

            Assert.Equal("http://localhost/", SDK.BaseUrl);
            Assert.Equal("value", SDK.GetConfigValue("Key"));
            // Server 2 is assigned role 7, so only db is in that role; GetServers(false) is
            // expected to return just web.
            Assert.Equal(new[] { "db" }, SDK.GetServersInRole(7).Select(s => s.Name).ToArray());
            Assert.Equal(new[] { "web" }, SDK.GetServers(false).Select(s => s.Name).ToArray());
            // The secured task number is expected to come back unchanged.
            Assert.Equal(5, SDK.GetProductSpecificSecuredTask(5));
        }
    }
}

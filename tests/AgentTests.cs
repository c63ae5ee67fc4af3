/*
 * Integration tests that drive a PrivobexAgentClient against a real agent host process, started
 * once and shared by every test through the lazy Agent property. Each test works in its own fresh
 * temporary folder. Many results are checked directly with the local file system and Path APIs,
 * which holds because client and host run on one machine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.IO;
using Xunit;

namespace Privobex.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Starts the host the way the README does, from its own folder, on a free loopback port with
        /// a temporary root folder and this process as its parent, and waits until it answers. The
        /// jobs' assembly goes into the root's Extensions folder.
        /// </summary>
        private static readonly Lazy<PrivobexAgentClient> agent = new Lazy<PrivobexAgentClient>(() =>
        {
            // Binding to port 0 lets the system choose a free loopback port; the listener stops at
            // once so the host can bind that port itself.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The child process inherits this environment, which is how a test later reads back
            // 'set' through the agent.
            Environment.SetEnvironmentVariable("PRIVOBEX_AGENT_TEST", "set");
            var host = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Privobex.Agents/Host/bin/Debug/net48/Privobex.Agents.Host.exe"));
            Directory.CreateDirectory(Path.Combine(AgentRoot, "Extensions"));
            // File.Copy does not overwrite, which works because AgentRoot is a new, empty folder.
            File.Copy(typeof(EchoJob).Assembly.Location, Path.Combine(AgentRoot, "Extensions", "Privobex.Tests.Jobs.dll"));
            Process.Start(new ProcessStartInfo("mono", $"\"{host}\" {port} {Process.GetCurrentProcess().Id} \"{AgentRoot}\"") { UseShellExecute = false });
            var client = new PrivobexAgentClient(new Uri("http://127.0.0.1:" + port + "/"));
            // Attempts 0 to 99 swallow the error and sleep 200 ms, so about 20 seconds pass before
            // the 101st failure escapes; Lazy then caches that exception for every later read of
            // Agent.
            for (int i = 0; ; i++)
            {
                try
                {
                    client.GetTempPathAsync().GetAwaiter().GetResult();
                    return client;
                }
                catch (Exception) when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
        });

        /// <summary>
        /// Static fields initialize in text order, so this runs after the agent field, but the lazy
        /// factory reads AgentRoot only when Agent is first used.
        /// </summary>
        private static readonly string AgentRoot = NewFolder();

        internal static PrivobexAgentClient Agent => agent.Value;

        private static string NewFolder()
        {
            // The 'N' format gives 32 hex digits without dashes, so each folder name is unique.
            var path = Path.Combine(Path.GetTempPath(), "privobex-agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public async Task MethodCallsRunOnTheAgentWithEveryArgument()
        {
            Assert.Equal(Path.Combine("a", "b", "c"), Agent.CombinePath("a", "b", "c"));
            Assert.Equal(Path.Combine("x", "y"), Agent.CombinePath("x", "y"));
            Assert.Equal("set", await Agent.GetEnvironmentVariableValueAsync("PRIVOBEX_AGENT_TEST"));
        }

        [Fact]
        public async Task StatusAndPathsComeFromTheAgent()
        {
            var status = await Agent.GetAgentStatusAsync();
            Assert.Equal(Path.DirectorySeparatorChar.ToString(), status.DirectorySeperator);
            Assert.Contains(Agent.SessionId, status.ActiveSessions);
            Assert.Equal(Environment.NewLine, Agent.NewLine);
            // Both paths are expected under the root folder passed to the host on its command
            // line.
            Assert.Equal(Path.Combine(AgentRoot, "Temp"), await Agent.GetTempPathAsync());
            Assert.Equal(AgentRoot, await Agent.GetAgentRootPathAsync());
        }

        [Fact]
        public async Task FilesAreWrittenAndReadBackThroughTheAgent()
        {
            var folder = NewFolder();
            var path = Path.Combine(folder, "a.txt");
            await Agent.WriteAllTextAsync(path, "one\n");
            Agent.AppendAllText(path, "two\n");
            // Both writes end with a newline, and ReadAllLines is expected to give two lines with
            // no empty third.
            Assert.Equal(new[] { "one", "two" }, (await Agent.ReadAllLinesAsync(path)).ToArray());

            // Larger than the first block, so the rest is read in further requests.
            var bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            // Casting i * 7 to byte wraps modulo 256, so i = 40 gives 280 and thus 24, making a
            // varied 200000-byte pattern.
            var big = Path.Combine(folder, "big.bin");
            Agent.WriteFileBytes(big, bytes);
            Assert.Equal(bytes, await Agent.ReadFileBytesAsync(big));

            // SetLength on the remote stream truncates the file, and the size is then checked
            // locally with FileInfo.
            using (var stream = await Agent.OpenFileAsync(big, FileMode.Open, FileAccess.ReadWrite))
                stream.SetLength(10);
            Assert.Equal(10, new FileInfo(big).Length);
        }

        [Fact]
        public async Task FileOperationsCopyListAndDelete()
        {
            var folder = NewFolder();
            var source = Path.Combine(folder, "s.txt");
            File.WriteAllText(source, "x");
            Agent.CopyFile(source, Path.Combine(folder, "t.txt"), false);
            await Agent.CreateDirectoryAsync(Path.Combine(folder, "sub"));
            var infos = Agent.GetFileSystemInfos(folder, new MaskingContext("*.txt"));
            Assert.Equal(new[] { "s.txt", "t.txt" }, infos.Select(i => i.Name).OrderBy(n => n).ToArray());
            // Both files hold the single byte 'x', so infos[0] has Size 1 whichever file comes
            // first.
            Assert.Equal(1, ((SlimFileInfo)infos[0]).Size);

            await Agent.DeleteFileAsync(source);
            Assert.False(Agent.FileExists(source));
            Assert.True(await Agent.FileExistsAsync(Path.Combine(folder, "t.txt")));
            // Copying a file onto itself with overwrite false must raise IOException through the
            // agent.
            Assert.Throws<IOException>(() => Agent.CopyFile(Path.Combine(folder, "t.txt"), Path.Combine(folder, "t.txt"), false));
            await Assert.ThrowsAsync<FileNotFoundException>(() => Agent.ReadAllTextAsync(Path.Combine(folder, "missing.txt")));
        }

        [Fact]
        public async Task ZipFilesAreCreatedAndExtracted()
        {
            var folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "in", "d"));
            File.WriteAllText(Path.Combine(folder, "in", "d", "f.txt"), "zip");
            var zip = Path.Combine(folder, "a.zip");
            await Agent.CreateZipFileAsync(Path.Combine(folder, "in"), zip);
            Agent.ExtractZipFile(zip, Path.Combine(folder, "out"), false);
            Assert.Equal("zip", File.ReadAllText(Path.Combine(folder, "out", "d", "f.txt")));
        }

        [Fact]
        public async Task JobsRunOnTheAgentAndSendTheirData()
        {
            var job = new EchoJob { Text = "hello" };
            Assert.Equal("HELLO", await Agent.ExecuteJobAsync(job, CancellationToken.None));
            // Received on this local job object must hold the one message from the run, both
            // through the agent and with LocalJobExecuter.
            Assert.Equal(new[] { "started hello" }, job.Received.ToArray());

            var local = new EchoJob { Text = "local" };
            Assert.Equal("LOCAL", await new LocalJobExecuter().ExecuteJobAsync(local, CancellationToken.None));
            Assert.Equal(new[] { "started local" }, local.Received.ToArray());
        }

        [Fact]
        public async Task CancellingAJobStopsItOnTheAgent()
        {
            var job = new EchoJob { Text = "wait", WaitForCancel = true };
            // The token cancels after one second; ThrowsAnyAsync also accepts derived types such
            // as TaskCanceledException.
            using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(1)))
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Agent.ExecuteJobAsync(job, cancellation.Token));
        }

        [Fact]
        public async Task ProcessesRunOnTheAgentAndReportOutputAndExitCode()
        {
            var output = new List<string>();
            var errors = new List<string>();
            using (var process = Agent.CreateProcess(new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"echo hi; echo oops >&2; exit 3\"" }))
            {
                // Handlers are attached before Start so no line is missed; each list must end with
                // exactly one line, with no extra entry at end of stream.
                process.OutputDataReceived += (s, e) => output.Add(e.Data);
                process.ErrorDataReceived += (s, e) => errors.Add(e.Data);
                process.Start();
                await process.WaitAsync(CancellationToken.None);
                Assert.Equal(3, process.ExitCode);
            }
            Assert.Equal(new[] { "hi" }, output.ToArray());
            Assert.Equal(new[] { "oops" }, errors.ToArray());
        }

        [Fact]
        public async Task WaitingOnATerminatedProcessEndsWithItsExit()
        {
            using (var process = Agent.CreateProcess(new RemoteProcessStartInfo { FileName = "/bin/sleep", Arguments = "30" }))
            {
                bool exited = false;
                process.Exited += (s, e) => exited = true;
                process.Start();
                // Terminate ends the 30-second sleep early, and the asserts below require Exited
                // to have fired and an exit code to be set.
                process.Terminate();
                await process.WaitAsync(CancellationToken.None);
                Assert.True(exited);
                Assert.NotNull(process.ExitCode);
            }
        }
    }
}

/*
 * Starts the hosted agent and shuts it down. Run reads the arguments first, then runs the caller's
 * extension setup, then starts accepting connections without waiting on it, and returns 0 right
 * away. Stop sets Stopping and sends a job cancel command to each session's operations client, one
 * session at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Commands;
using Privobex.IO;

namespace Privobex.Agents.Hosting
{
    [Undisclosed]
    public sealed partial class HostedAgentProcess
    {
        public static string ExtensionsPath { get { return PathEx.Combine(GetPath(), "Extensions"); } }
        /// <summary>
        /// Resolves to the same folder as TempPath, because both combine GetPath() with "Temp".
        /// </summary>
        public static string ExtensionsTempPath { get { return PathEx.Combine(GetPath(), "Temp"); } }
        public static string TempPath { get { return PathEx.Combine(GetPath(), "Temp"); } }

        public static int Run(string[] args, Action initializeExtensions)
        {
            GetArgs(args);
            initializeExtensions();
            AcceptConnectionsAsync();
            return 0;
        }
        internal async void Stop() => await this.StopAsync().ConfigureAwait(false);

        private async Task StopAsync()
        {
            this.Stopping = true;
            foreach (ServerSession session in this.sessions.Values)
                await session.OperationsClient.ExecuteCommandAsync(new JobCancelCommand());
        }
        private void Messenger_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Hands each message to a thread pool task, so the event handler returns without
            // waiting for the message to be handled.
            Task.Factory.StartNew(() => this.HandleMessageAsync(e), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private void RemoveSession(Guid sessionId)
        {
            ServerSession old;
            // Keeps calling TryRemove for as long as the key is still found, so the loop ends only
            // once the session is gone.
            while (this.sessions.TryGetValue(sessionId, out old))
                this.sessions.TryRemove(sessionId, out old);
        }
    }
}

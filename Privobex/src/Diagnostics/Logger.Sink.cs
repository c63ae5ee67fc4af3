/*
 * Part of Logger that holds one static sink, which passes each logged message to every messenger
 * added to it, together with the LogTemplate constructor that stores a category, details and
 * context.
 */
using System.Collections.Generic;

namespace Privobex.Diagnostics
{
    partial class Logger
    {
        private static readonly MessengerLogSink DiagnosticsLogSink = new MessengerLogSink();

        private sealed partial class LogTemplate
        {
            public LogTemplate(string category, string details = null, object context = null)
            {
                this.Category = category;
                this.Details = details;
                this.ContextData = context;
            }
        }

        /// <summary>
        /// Hands each logged message to every registered messenger.
        /// </summary>
        private sealed class MessengerLogSink : ILogSink
        {
            /// <summary>
            /// Duplicates are kept, so a messenger added twice receives each message twice.
            /// </summary>
            private readonly List<IMessenger> messengers = new List<IMessenger>();

            public void AddMessenger(IMessenger messenger)
            {
                lock (this.messengers)
                    this.messengers.Add(messenger);
            }
            public void ClearMessengers()
            {
                lock (this.messengers)
                    this.messengers.Clear();
            }
            public void Log(IMessage message)
            {
                IMessenger[] current;
                // The list is copied under the lock and the messengers are called outside it, so
                // adding or clearing messengers during a call cannot break the loop, and those
                // changes take effect only from the next message.
                lock (this.messengers)
                    current = this.messengers.ToArray();

                // A messenger that throws stops the loop, so the messengers after it do not
                // receive that message.
                foreach (var messenger in current)
                    messenger.Message(message);
            }
        }
    }
}

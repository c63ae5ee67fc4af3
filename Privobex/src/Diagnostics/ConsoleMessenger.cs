/*
 * Writes log messages to the console as one colored line per message, choosing the color from the
 * message level. Both overloads hold the same static lock while they set the color, write and
 * reset. As a result, lines written through this class from concurrent threads neither interleave
 * nor take each other's colors.
 */
using System;
using Privobex.Diagnostics;

namespace Privobex.Diagnostics
{
    /// <summary>
    /// A messenger that simply send output to the Console.
    /// </summary>
    [Undisclosed]
    public class ConsoleMessenger : IMessenger
    {
        /// <summary>
        /// Static and shared by every instance and subclass; it only orders writers that take this
        /// lock, not other console output.
        /// </summary>
        protected static readonly object ConsoleLock = new object();

        /// <summary>
        /// Sends a message to the console.
        /// </summary>
        /// <param name="message">The message data.</param>
        public virtual void Message(IMessage message)
        {
            lock(ConsoleLock)
            {
                // if both message and details are in place, return "Message: Detail", otherwise just return one.
                string content = message.Message;
                // Details follow after a colon, so message Timeout with details after 30 s at
                // Warning prints "Warning: Timeout: after 30 s".
                if (!string.IsNullOrEmpty(message.Details))
                    content += ": " + message.Details;

                // A level outside these four leaves the current console color unchanged.
                switch (message.Level)
                {
                    case MessageLevel.Debug:
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                        break;
                    case MessageLevel.Information:
                        Console.ForegroundColor = ConsoleColor.White;
                        break;
                    case MessageLevel.Warning:
                        Console.ForegroundColor = ConsoleColor.DarkYellow;
                        break;
                    case MessageLevel.Error:
                        Console.ForegroundColor = ConsoleColor.Red;
                        break;
                }

                Console.WriteLine(message.Level + ": " + content);
                // Resetting after each line keeps the color from carrying into later console
                // output.
                Console.ResetColor();
            }
        }
        public virtual void Message(MessageLevel messageLevel, string message)
        {
            lock (ConsoleLock)
            {
                switch (messageLevel)
                {
                    case MessageLevel.Debug:
                        Console.ForegroundColor = ConsoleColor.DarkGray;
                        break;
                    case MessageLevel.Information:
                        Console.ForegroundColor = ConsoleColor.White;
                        break;
                    case MessageLevel.Warning:
                        Console.ForegroundColor = ConsoleColor.DarkYellow;
                        break;
                    case MessageLevel.Error:
                        Console.ForegroundColor = ConsoleColor.Red;
                        break;
                }

                // Unlike the IMessage overload, this one has no details to append.
                Console.WriteLine("{0}: {1}", messageLevel, message);
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Initializes the messenger.
        /// </summary>
        public virtual void Initialize()
        {
        }
        /// <summary>
        /// Terminates the messenger.
        /// </summary>
        public virtual void Terminate()
        {
        }
    }
}

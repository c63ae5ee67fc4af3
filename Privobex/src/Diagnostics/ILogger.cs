using System;
using Privobex.Diagnostics;

namespace Privobex.Diagnostics
{
    /// <summary>
    /// Defines functionality for a source of diagnostic messages.
    /// </summary>
    /// <remarks>
    /// ILogger represents the origin of log messages, and is normally
    /// used during configuration of an ILogSink.
    /// </remarks>
    public interface ILogger
    {
        /// <summary>
        /// Occurs when the logger logs a message.
        /// </summary>
        event EventHandler<LogMessageEventArgs> MessageLogged;

        /// <summary>
        /// Logs a message with the specified level.
        /// </summary>
        /// <param name="logLevel">Message level.</param>
        /// <param name="message">Message to log.</param>
        void Log(MessageLevel logLevel, string message);
    }
}

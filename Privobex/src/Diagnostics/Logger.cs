/*
 * Static entry point for logging, with every call forwarded to DiagnosticsLogSink. Level shortcuts
 * wrap a string in a message of that level. CreateTemplate returns a message whose context data
 * Log(message, template) falls back on, and Null gives an ILogger that drops everything. The
 * format-string overloads turn such calls into compile errors.
 */
using System;
using System.ComponentModel;

namespace Privobex.Diagnostics
{
    /// <summary>
    /// Provides a static log to which messages can be sent
    /// and messengers can be registered to publish those messages.
    /// </summary>
    public static partial class Logger
    {
        /// <summary>
        /// An ILogger implementation that discards all messages. 
        /// This field is read-only.
        /// </summary>
        public static readonly ILogger Null = new NullLogger();

        /// <summary>
        /// Creates a message log template with the specified category.
        /// </summary>
        /// <param name="category">Category to set.</param>
        /// <returns>Created message log template.</returns>
        public static IMessage CreateTemplate(string category, object context)
        {
            // The template is later passed as the second argument to Log(message, template), which
            // reads only its ContextData.
            return new LogTemplate(category, context: context);
        }
        /// <summary>
        /// Creates a message log template with the specified category.
        /// </summary>
        /// <param name="category">Category to set.</param>
        /// <returns>Created message log template.</returns>
        public static IMessage CreateTemplate(string category)
        {
            return new LogTemplate(category);
        }
        /// <summary>
        /// Registers a message log publisher to publish all messages sent the logger.
        /// </summary>
        /// <param name="messenger">Messenger to register.</param>
        public static void AddMessenger(IMessenger messenger)
        {
            DiagnosticsLogSink.AddMessenger(messenger);
        }
        /// <summary>
        /// Clears all registered messengers.
        /// </summary>
        public static void ClearMessengers()
        {
            DiagnosticsLogSink.ClearMessengers();
        }
        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Log(IMessage message)
        {
            DiagnosticsLogSink.Log(message);
        }
        /// <summary>
        /// Logs a message using the specified template as a basis.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="template">Template base.</param>
        public static void Log(IMessage message, IMessage template)
        {
            // Copies level, message, category and details from the message and takes the context
            // data from the template only when the message has none. The template may therefore be
            // null only if the message carries its own context data.
            DiagnosticsLogSink.Log(new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData ?? template.ContextData));
        }
        /// <summary>
        /// Logs a message with the specified log level, category, event ID, and details.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="message">Message.</param>
        /// <param name="category">Log category.</param>
        /// <param name="details">Message details.</param>
        public static void Log(MessageLevel level, string message, string category = null, string details = null)
        {
            // Details is passed before category here, the reverse of this method's own parameter
            // order.
            DiagnosticsLogSink.Log(level, message, details, category);
        }
        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Debug(string message)
        {
            // The one-argument shortcuts carry no category, details or context.
            DiagnosticsLogSink.Log(MessageLevel.Debug, message);
        }
        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Information(string message)
        {
            DiagnosticsLogSink.Log(MessageLevel.Information, message);
        }
        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Warning(string message)
        {
            DiagnosticsLogSink.Log(MessageLevel.Warning, message);
        }
        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Error(string message)
        {
            DiagnosticsLogSink.Log(MessageLevel.Error, message);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void Debug(string format, params object[] args)
        {
            // Reached only through reflection or late binding, since the Obsolete error flag makes
            // any compiled call fail. Overload resolution prefers Debug(string) over this params
            // form, so Logger.Debug("ready") still compiles, while Logger.Debug("id {0}", id) is
            // rejected with the message above.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void Information(string format, params object[] args)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void Warning(string format, params object[] args)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void Error(string format, params object[] args)
        {
            throw new NotSupportedException();
        }

        [Serializable]
        private sealed partial class LogTemplate : IMessage
        {
            /// <summary>
            /// Get-only auto properties can be assigned only in a constructor, so a template's
            /// values are fixed once created; Serializable lets templates be serialized with the
            /// messages that use them.
            /// </summary>
            public string Category { get; }
            public object ContextData { get; }
            public string Details { get; }
            public MessageLevel Level { get; }
            public string Message { get; }
        }
        /// <summary>
        /// Explicit interface members keep the do-nothing methods off the class's public surface.
        /// Adding a handler to MessageLogged stores nothing, so it never fires, and Log discards
        /// its input. Null is typed ILogger, but the instance can also be cast to ILogSink.
        /// </summary>
        private sealed class NullLogger : ILogger, ILogSink
        {
            event EventHandler<LogMessageEventArgs> ILogger.MessageLogged { add { } remove { } }
            void ILogSink.Log(IMessage message) { }
            void ILogger.Log(MessageLevel logLevel, string message) { }
        }
    }
}

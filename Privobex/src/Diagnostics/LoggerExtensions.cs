/*
 * Extension methods that give any ILogger a level-named call, each forwarding to ILogger.Log with
 * a fixed level. The format-string overloads are marked Obsolete with the error flag and hidden
 * from the editor, so passing a format and arguments fails at compile time. Their bodies throw
 * NotSupportedException only if reached through reflection, and callers format the text before
 * logging it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Privobex.Diagnostics
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these one-line wrappers instead of
        /// stopping inside them.
        /// </summary>
        [DebuggerStepThrough]
        public static void LogDebug(this ILogger logger, string message)
        {
            // A null logger throws NullReferenceException here, since extension methods can be
            // called on null.
            logger.Log(MessageLevel.Debug, message);
        }
        [DebuggerStepThrough]
        public static void LogInformation(this ILogger logger, string message)
        {
            logger.Log(MessageLevel.Information, message);
        }
        [DebuggerStepThrough]
        public static void LogWarning(this ILogger logger, string message)
        {
            logger.Log(MessageLevel.Warning, message);
        }
        [DebuggerStepThrough]
        public static void LogError(this ILogger logger, string message)
        {
            logger.Log(MessageLevel.Error, message);
        }

        /// <summary>
        /// For one argument this overload is picked over the params form, so logger.LogDebug("id
        /// {0}", id) stops at compile time with the Obsolete message.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogDebug(this ILogger logger, string format, object arg0)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Two arguments bind here; three or more fall to the params overload below.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogDebug(this ILogger logger, string format, object arg0, object arg1)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// A call with only a message, logger.LogDebug("done"), still binds to LogDebug(ILogger,
        /// string), because the normal form beats this expanded params form.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogDebug(this ILogger logger, string format, params object[] args)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Same one-, two- and params-argument set as LogDebug, for the Information level.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogInformation(this ILogger logger, string format, object arg0)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogInformation(this ILogger logger, string format, object arg0, object arg1)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogInformation(this ILogger logger, string format, params object[] args)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The same set for the Warning level.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogWarning(this ILogger logger, string format, object arg0)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogWarning(this ILogger logger, string format, object arg0, object arg1)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogWarning(this ILogger logger, string format, params object[] args)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The same set for the Error level.
        /// </summary>
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogError(this ILogger logger, string format, object arg0)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogError(this ILogger logger, string format, object arg0, object arg1)
        {
            throw new NotSupportedException();
        }
        [DebuggerStepThrough, Obsolete("Use String.Format or string interpolation instead of this overload.", error: true), EditorBrowsable(EditorBrowsableState.Never)]
        public static void LogError(this ILogger logger, string format, params object[] args)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Convenience overloads for ILogSink that all narrow down to one five-argument call. That call
 * wraps the values in a LogMessageEventArgs and hands it to the sink's own Log method. Missing
 * details, category and context are passed as null.
 */
using System.Diagnostics;
using Privobex.Documentation;

namespace Privobex.Diagnostics
{
    public static class LogSink
    {
        /// <summary>
        /// Takes details before category but builds the event args as (level, message, category,
        /// details, context), so sink.LogWarning("Slow", "3 s") ends as new
        /// LogMessageEventArgs(Warning, "Slow", null, "3 s", null).
        /// </summary>
        public static void Log(this ILogSink sink, MessageLevel level, string message, string details, string category, object context)
        {
            sink.Log(new LogMessageEventArgs(level, message, category, details, context));
        }
        public static void Log(this ILogSink sink, MessageLevel level, string message, string details, string category)
        {
            sink.Log(level, message, details, category, null);
        }
        public static void Log(this ILogSink sink, MessageLevel level, string message, string details)
        {
            sink.Log(level, message, details, null, null);
        }
        public static void Log(this ILogSink sink, MessageLevel level, string message)
        {
            sink.Log(level, message, null, null, null);
        }

        /// <summary>
        /// Level-named shortcuts; the two-string forms treat the second string as details, not
        /// category.
        /// </summary>
        public static void LogDebug(this ILogSink sink, string message, string details)
        {
            sink.Log(MessageLevel.Debug, message, details);
        }
        public static void LogDebug(this ILogSink sink, string message)
        {
            sink.Log(MessageLevel.Debug, message);
        }
        public static void LogInformation(this ILogSink sink, string message, string details)
        {
            sink.Log(MessageLevel.Information, message, details);
        }
        public static void LogInformation(this ILogSink sink, string message)
        {
            sink.Log(MessageLevel.Information, message);
        }
        public static void LogWarning(this ILogSink sink, string message, string details)
        {
            sink.Log(MessageLevel.Warning, message, details);
        }
        public static void LogWarning(this ILogSink sink, string message)
        {
            sink.Log(MessageLevel.Warning, message);
        }
        public static void LogError(this ILogSink sink, string message, string details)
        {
            sink.Log(MessageLevel.Error, message, details);
        }
        public static void LogError(this ILogSink sink, string message)
        {
            sink.Log(MessageLevel.Error, message);
        }
    }
}

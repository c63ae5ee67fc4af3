using Privobex.Documentation;

namespace Privobex.Diagnostics
{
    /// <summary>
    /// Defines functionality for a destination of diangostic messages.
    /// </summary>
    /// <remarks>
    /// ILogSink represents the destination of log messages, and
    /// is normally used to write its messages to some sort of
    /// storage device, such as a database or text file.
    /// </remarks>
    public interface ILogSink
    {
        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        [CommunicationRequired]
        void Log(IMessage message);
    }
}

namespace Privobex.Diagnostics
{
    /// <summary>
    /// Publishes the messages sent to the <see cref="Logger"/>.
    /// </summary>
    public interface IMessenger
    {
        void Message(IMessage message);
    }
}

namespace Privobex.Diagnostics
{
    /// <summary>
    /// The severity of a log message, from least to most severe.
    /// </summary>
    public enum MessageLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}

/*
 * The encryption modes persistence can use: None, Default or Custom.
 */
namespace Privobex.Serialization
{
    public enum PersistenceEncryptionMode
    {
        None,
        Default,
        Custom
    }
}

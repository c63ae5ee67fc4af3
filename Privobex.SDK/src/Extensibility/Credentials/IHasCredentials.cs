/*
 * A configuration that takes some of its values from stored credentials; SetValues fills them in
 * before the configuration is used.
 */
namespace Privobex.Extensibility.Credentials
{
    public interface IHasCredentials
    {
        void SetValues();
    }
}

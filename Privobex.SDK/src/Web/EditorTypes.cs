/*
 * How an operation argument is edited, and which principals a principal picker offers.
 */
namespace Privobex.Web
{
    public enum FieldEditMode
    {
        Normal,
        Multiline,
        Password
    }

    public enum PrincipalPickerFilter
    {
        Any,
        User,
        Group
    }
}

namespace Privobex.Web.Plans
{
    /// <summary>
    /// The plan editor an argument editor works in.
    /// </summary>
    public interface IOperationEditorContext
    {
    }
}

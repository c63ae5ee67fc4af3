/*
 * Contracts of the light "simple control" model: a control that writes its own HTML, a container
 * of such controls, a control that takes part in a post, server-side validation and the client
 * resources a control needs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public interface ISimpleControl
    {
        void WriteHtml(SlimHtmlTextWriter writer);
    }

    public interface ISimpleControlContainer
    {
        IEnumerable<ISimpleControl> GetChildControls();
    }

    public interface ISimplePostControl
    {
        string Key { get; set; }
        bool IsParticipatingInPost { get; }
        void SetValue(string value);
        void ProcessValidPost();
    }

    public interface ISimpleValidator
    {
        ValidationResults Validate();
    }

    public interface ISimpleValidatorEx
    {
        string Value { get; set; }
        Func<string, ValidationResults> ServerValidate { get; set; }
    }

    public interface ISimpleValidationExpression
    {
        string FieldName { get; }
        ValidationType Type { get; }
        string Pattern { get; }
        string Message { get; }
        int? MaxLength { get; }
    }

    public interface ISimpleEventProcesser
    {
        Task ProcessRequestAsync(HttpContext context, string eventName, string eventArgument);
    }

    public interface ISimpleClientResourceConsumer
    {
        IEnumerable<ClientResource> GetClientResources();
    }

    public interface IMandatoryClientIdPolicyContainer
    {
        bool? IsIdRequired { get; }
    }

    /// <summary>
    /// The first values match ValidationDataType, which ValidatingTextBox casts to this type.
    /// </summary>
    public enum ValidationType
    {
        None,
        Integer,
        Double,
        Date,
        Currency,
        RegEx
    }

    /// <summary>
    /// The outcome of a server-side check: valid with no message, or invalid with the message to show.
    /// </summary>
    public sealed class ValidationResults
    {
        public ValidationResults()
        {
            this.IsValid = true;
        }

        public ValidationResults(string message)
        {
            this.IsValid = false;
            this.Message = message;
        }

        public static ValidationResults Successful { get; } = new ValidationResults();

        public bool IsValid { get; }
        public string Message { get; }
    }
}

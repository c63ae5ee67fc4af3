/*
 * Hidden-field control that stores one or more user or group names as a comma-separated value and
 * loads with select2. WriteHtml writes a script that passes JSON options to
 * PrincipalPicker.Initialize, including Ajax URLs for the two static handlers below.
 * FindPrincipals answers searches against the chosen user directory, and PrincipalIcon redirects
 * to a user or group icon. Both handlers throw SecurityException unless a user context is
 * available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Newtonsoft.Json;

namespace Privobex.Web
{
    public sealed class PrincipalPicker : SimpleHiddenField, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Sent to the client as an int named filter; FindPrincipals casts it back to choose users,
        /// groups or a general search.
        /// </summary>
        public PrincipalPickerFilter PrincipalTypeFilter { get; set; } = PrincipalPickerFilter.Any;
        /// <summary>
        /// Zero selects the current user's directory; any other value is passed to
        /// CreateUserDirectory.
        /// </summary>
        public int DirectoryId { get; set; }
        public bool AllowMultiple { get; set; }
        public string SelectedPrincipal
        {
            get { return AH.NullIf(this.Value, string.Empty); }
            set { this.Value = value; }
        }
        /// <summary>
        /// When set, the script selects the field by its server ID instead of its ClientID.
        /// </summary>
        [Undisclosed]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseIDInsteadOfClientIDForJQuerySelector { get; set; }

        public PrincipalPicker()
        {
        }

        public IEnumerable<string> SelectedPrincipals
        {
            // RemoveEmptyEntries turns "a,,b" into [a, b]. The setter stores an empty string when
            // given null or an empty sequence.
            get { return (this.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
            set { this.Value = string.Join(",", value ?? Enumerable.Empty<string>()); }
        }

        /// <summary>
        /// The script selects the field by ID, so the control reports that an ID is required.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return new JavascriptResource("/resources/jquery/principalpicker.js?", PrivobexLibCR.select2);
        }
        /// <summary>
        /// Wraps the ASP.NET writer so that page rendering and direct callers share the same
        /// WriteHtml path.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            using (var slimWriter = new SlimHtmlTextWriter(writer))
            {
                this.WriteHtml(slimWriter);
            }
        }
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // An invisible picker writes neither the hidden field nor the initialization script.
            if (!this.Visible)
                return;

            base.WriteHtml(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write("PrincipalPicker.Initialize(");
            // With CloseOutput false, disposing the JSON writer leaves the underlying writer open,
            // so the closing ");" and script tag can still be written.
            using (var json = new JsonTextWriter(writer) { CloseOutput = false })
            {
                json.WriteStartObject();
                json.WritePropertyName("searchUrl");
                // Ajax.GetUrl builds a URL for each static [AjaxMethod] handler from a delegate to
                // that handler.
                json.WriteValue(Ajax.GetUrl(new Func<string, int, int, object>(FindPrincipals)));
                json.WritePropertyName("principalIconUrl");
                json.WriteValue(Ajax.GetUrl(new Action<HttpContext>(PrincipalIcon)));
                json.WritePropertyName("fieldSelector");
                json.WriteValue("#" + (this.UseIDInsteadOfClientIDForJQuerySelector ? this.ID : this.ClientID));
                json.WritePropertyName("allowMultiple");
                json.WriteValue(this.AllowMultiple);
                json.WritePropertyName("directoryId");
                json.WriteValue(this.DirectoryId);
                json.WritePropertyName("filter");
                json.WriteValue((int)this.PrincipalTypeFilter);
                json.WriteEndObject();
            }
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }

        [AjaxMethod]
        private static object FindPrincipals(string filter, int principalTypes, int directoryId)
        {
            // Searches are refused with SecurityException when no user context is available.
            if (!UserContext.Current.IsAvailable)
                throw new SecurityException();

            var directory = directoryId == 0 ? UserContext.Current.CurrentUserDirectory : SDK.Current.CreateUserDirectory(directoryId);

            IEnumerable<IUserDirectoryPrincipal> results;
            var type = (PrincipalPickerFilter)principalTypes;
            // Any value other than User or Group, including Any and unknown numbers, falls through
            // to the general FindPrincipals search.
            switch (type)
            {
                case PrincipalPickerFilter.User:
                    results = directory.FindUsers(filter);
                    break;
                case PrincipalPickerFilter.Group:
                    results = directory.FindGroups(filter);
                    break;
                default:
                    results = directory.FindPrincipals(filter);
                    break;
            }

            // If no result matches the typed text by name or display name, ignoring case, the text
            // itself is put first as a BasicUserInfo. For example, filter "jdoe" with results
            // [JDoe2] becomes [jdoe, JDoe2], so a name the search did not return can still be
            // chosen.
            if (!results.Any(p => string.Equals(p.Name, filter, StringComparison.OrdinalIgnoreCase) || string.Equals(p.DisplayName, filter, StringComparison.OrdinalIgnoreCase)))
            {
                results = new[] { new BasicUserInfo(filter, filter, null) }.Concat(results);
            }

            // Each principal becomes {id: Name, text: DisplayName, type}, where type is 1 for a
            // directory user and 2 for anything else.
            return new
            {
                results = results.Select(p => new
                {
                    id = p.Name,
                    text = p.DisplayName,
                    type = p is IUserDirectoryUser ? 1 : 2
                })
            };
        }
        [AjaxMethod]
        private static void PrincipalIcon(HttpContext context)
        {
            if (!UserContext.Current.IsAvailable)
                throw new SecurityException();

            var name = context.Request.QueryString["name"];
            // A null parse result falls back to 0, which selects the current user's directory, as
            // in FindPrincipals.
            var directoryId = AH.ParseInt(context.Request.QueryString["directoryId"]) ?? 0;

            var directory = directoryId == 0 ? UserContext.Current.CurrentUserDirectory : SDK.Current.CreateUserDirectory(directoryId);
            var principal = directory.TryGetPrincipal(name);

            // Anything that is not a group gets the user icon, including a null result from
            // TryGetPrincipal.
            var url = principal is IUserDirectoryGroup ? "/resources/images/icons/principal-g.svg" : "/resources/images/icons/principal-u.svg";

            context.Response.Redirect(url);
        }
    }
}

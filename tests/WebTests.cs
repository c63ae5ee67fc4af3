/*
 * Tests the simple HTML control library through two paths. Html renders one ISimpleControl
 * straight into a string through SlimHtmlTextWriter, with no request. Post runs a real ASP.NET
 * page lifecycle: PostRequest supplies a url-encoded POST body, and ControlsPage adds the given
 * controls during Init, so they load the posted values before they render. The principal test sets
 * the static UserContext.Current. The delegator test runs on its own thread because, outside a
 * request, written scripts are tracked per thread.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Newtonsoft.Json;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Plans;
using Xunit;

namespace Privobex.Tests
{
    public class WebTests
    {
        /// <summary>
        /// Its properties are read by reflection in ArgumentEditorsBuildFormFields. The Description
        /// becomes the field's help text, the bool gives placeholder "false", and BrowsablePath
        /// gives a data-path-browser attribute naming the type.
        /// </summary>
        public sealed class Arguments
        {
            [Description("Who to greet.")]
            public string Name { get; set; }
            public bool Loud { get; set; }
            [BrowsablePath(typeof(string))]
            public string Folder { get; set; }
        }

        /// <summary>
        /// A request for a page, posting the form given.
        /// </summary>
        private sealed class PostRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The UTF-8 bytes of the form. They are returned as the entity body, and their count
            /// is sent as Content-Length.
            /// </summary>
            private readonly byte[] body;

            /// <summary>
            /// Virtual root "/", the temp folder as physical directory, and no query string. The
            /// response is written into the given output writer.
            /// </summary>
            public PostRequest(string form, TextWriter output) : base("/", Path.GetTempPath(), "page.aspx", null, output) => this.body = Encoding.UTF8.GetBytes(form);

            public override string GetHttpVerbName() => "POST";
            /// <summary>
            /// The url-encoded content type makes ASP.NET parse the body into Request.Form.
            /// Content-Length is the byte count, which matches the character count for ASCII forms
            /// such as "__EVENTTARGET=&amp;age=41". All other headers come from the base request.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
                => index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? this.body.Length.ToString() : base.GetKnownRequestHeader(index);
            public override byte[] GetPreloadedEntityBody() => this.body;
        }

        private sealed class ControlsPage : Page
        {
            private readonly Control[] controls;

            public ControlsPage(Control[] controls) => this.controls = controls;

            /// <summary>
            /// The controls are added before base.OnInit, so they are part of the tree when the
            /// page later applies posted data to them.
            /// </summary>
            protected override void OnInit(EventArgs e)
            {
                foreach (var control in this.controls)
                    this.Controls.Add(control);
                base.OnInit(e);
            }
        }

        /// <summary>
        /// As an INamingContainer it prefixes its children's IDs, turning child "token" into id
        /// "box_token" and name "box$token".
        /// </summary>
        private sealed class NamingBox : Control, INamingContainer
        {
        }

        /// <summary>
        /// Combines a script delegator with ISimpleClientResourceConsumer, so GetClientResources
        /// can report the resources needed by the controls placed beside it.
        /// </summary>
        private sealed class ConsumingDelegator : RenderClientScriptDelegator, ISimpleClientResourceConsumer
        {
        }

        /// <summary>
        /// Runs a real page request that posts the form to a page of the controls given, and
        /// returns the page's HTML.
        /// </summary>
        private static string Post(string form, params Control[] controls)
        {
            var output = new StringWriter();
            // ASP.NET treats a request as a postback when __EVENTTARGET is present, even if it is
            // empty. Without it, no posted data would be loaded.
            var context = new HttpContext(new PostRequest("__EVENTTARGET=&" + form, output));
            new ControlsPage(controls).ProcessRequest(context);
            // Flushing pushes the buffered response into the StringWriter, so the page's HTML can
            // be read from it.
            context.Response.Flush();
            return output.ToString();
        }

        private static string Html(ISimpleControl control)
        {
            var text = new StringWriter();
            control.WriteHtml(new SlimHtmlTextWriter(text, string.Empty));
            return text.ToString();
        }

        [Fact]
        public void ElementTreesRenderTagsAttributesAndEncodedText()
        {
            var div = new Div();
            // Content mixes controls and plain strings, and strings are HTML-encoded as text. The
            // virtual composite renders its children without a tag of its own, so the img sits
            // directly inside the div.
            div.Controls.Add(new A { Href = "/x?a=1&b=2", Text = "<go>" }, "1 & 2", new SimpleVirtualCompositeControl { Controls = { new Img { Src = "i.png" } } });
            Assert.Equal("<div><a href=\"/x?a=1&amp;b=2\">&lt;go&gt;</a>1 &amp; 2<img src=\"i.png\" /></div>", Html(div));
            // LiteralHtml is written raw, without encoding.
            Assert.Equal("<b>", Html(new LiteralHtml("<b>")));

            // The option whose Value matches SelectedValue gets selected="selected".
            var select = new Select { SelectedValue = "2" };
            select.Items.Add(new Option { Value = "1", Text = "one" }, new Option { Value = "2", Text = "two" });
            Assert.Equal("<select><option value=\"1\">one</option><option value=\"2\" selected=\"selected\">two</option></select>", Html(select));
        }

        [Fact]
        public void InputsReadPostedValuesAndValidate()
        {
            var input = new SimpleInput { ID = "name" };
            ((IPostBackDataHandler)input).LoadPostData("name", new NameValueCollection { ["name"] = "Ann" });
            Assert.Equal("Ann", input.Value);
            Assert.StartsWith("<input type=\"text\"", Html(input));

            var hidden = new SimpleHiddenField { ID = "h" };
            ((ISimplePostControl)hidden).SetValue("42");
            Assert.Equal("<input type=\"hidden\" id=\"h\" name=\"h\" value=\"42\" />", Html(hidden));

            var check = new SimpleCheckBox();
            ((ISimplePostControl)check).SetValue("on");
            Assert.True(check.Checked);

            var list = new SelectList { Items = { new SelectListItem { Value = "a", Text = "A" }, new SelectListItem { Value = "b", Text = "B" } } };
            ((ISimplePostControl)list).SetValue("b");
            Assert.True(list.Items[1].Selected);
            Assert.Contains("<option value=\"b\" selected=\"selected\">B</option>", Html(list));
            // Quotes in the value, the option group label and a custom attribute are all encoded
            // as &quot;. OptionGroup wraps the option in an optgroup.
            var quoted = new SelectList { Items = { new SelectListItem { Value = "x\"y", Text = "X", OptionGroup = "g\"h", Attributes = { ["title"] = "1\"2" } } } };
            Assert.Contains("<optgroup label=\"g&quot;h\"><option title=\"1&quot;2\" value=\"x&quot;y\">X</option>", Html(quoted));
            var inDiv = new Div();
            inDiv.Controls.Add(new SimpleInput { ID = "q", Value = "x\"y" });
            Assert.Contains(" value=\"x&quot;y\"", Html(inDiv));

            // Expected output: selected holds only "y" ("bad,tag" is absent), and available holds
            // only "x", because "y" is already selected.
            var tags = new TagTextBox(new[] { "x", "y" }, new[] { "y", "bad,tag" });
            Assert.Contains("data-selected=\"[&quot;y&quot;]\" data-available=\"[&quot;x&quot;]\"", Html(tags));

            var password = new PasswordTextBox();
            ((ISimplePostControl)password).SetValue("secret");
            // Only the length is checked: 6, the length of "secret".
            Assert.Equal(6, password.SecureText.Length);

            // ServerValidateIfNullOrEmpty makes the delegate run for an empty value as well. The
            // "Required." message comes from the delegate.
            var box = new ValidatingTextBox { Required = true, ServerValidateIfNullOrEmpty = true };
            ((ISimpleValidatorEx)box).ServerValidate = v => string.IsNullOrEmpty(v) ? new ValidationResults("Required.") : ValidationResults.Successful;
            ((ISimplePostControl)box).SetValue("");
            Assert.Equal("Required.", ((ISimpleValidator)box).Validate().Message);
            ((ISimplePostControl)box).SetValue("filled");
            Assert.True(((ISimpleValidator)box).Validate().IsValid);
            // The same delegate is reused on the SimpleInput through its own properties, with the
            // same empty-value rule.
            input.ServerValidateIfNullOrEmpty = true;
            input.ServerValidate = ((ISimpleValidatorEx)box).ServerValidate;
            input.Value = "";
            Assert.Equal("Required.", ((ISimpleValidator)input).Validate().Message);
        }

        [Fact]
        public void StyledTableWritesHeaderRowAndCells()
        {
            var table = new StyledTable();
            table.Rows.Add(new StyledTableHeaderRow(new StyledTableHeaderCell("Name")));
            var row = new StyledTableRow();
            row.Cells.Add(new StyledTableCell { Text = "Ann", ColumnSpan = 2 });
            table.Rows.Add(row);
            Assert.Equal(2, table.Rows.Count);
            // Line breaks in the rendered table are stripped before comparing. Note the trailing
            // space in the expected class "styled_table ".
            var html = Html(table).Replace("\r", "").Replace("\n", "");
            Assert.Equal("<table cellspacing=\"0\" class=\"styled_table \"><tr><th>Name</th></tr><tr><td colspan=\"2\">Ann</td></tr></table>", html);
        }

        [Fact]
        public void FormFieldsCloseAndInitializeTheirInputs()
        {
            // The label text precedes a __field div holding the input, which gains data-field and
            // the widget CSS classes.
            var field = Html(new SlimFormField("Name:", new SimpleInput { ID = "name" }));
            Assert.StartsWith("<div class=\"form_line__container\">Name:<div id=\"__field\"><input type=\"text\"", field);
            Assert.Contains(" name=\"name\" data-field class=\"ui-widget ui-widget-content ui-corner-all txt input\">", field);
            Assert.EndsWith("</div></div>", field);
        }

        [Fact]
        public void TextBoxesRenderInputsThatPostBack()
        {
            var age = new ValidatingTextBox { ID = "age", Required = true };
            var password = new PasswordTextBox { ID = "pass" };
            var time = new TimePicker { ID = "time" };
            // "%3a" and "+" decode to ":" and a space, so the time is posted as "1:00:00 PM". The
            // posted password is read, yet it is not echoed into the rendered value attribute.
            var html = Post("age=41&pass=secret&time=1%3a00%3a00+PM", age, password, time);
            Assert.Contains("<input type=\"text\" name=\"age\" value=\"41\" id=\"age\" style=\"\" val-req=\"true\" />", html);
            Assert.Contains("<input type=\"password\" name=\"pass\" id=\"pass\" style=\"\" />", html);
            Assert.Contains("<input type=\"text\" name=\"time\" value=\"1:00:00 PM\" data-dispformat=\"h:mm:ss tt\" id=\"time\" style=\"\" />", html);
            Assert.Equal(("41", 6, "1:00:00 PM"), (age.Text, password.SecureText.Length, time.Text));
        }

        [Fact]
        public void HiddenFieldInANamingContainerKeepsItsPostedValue()
        {
            var hidden = new SimpleHiddenField { ID = "token" };
            var box = new NamingBox { ID = "box" };
            box.Controls.Add(hidden);
            // "%24" decodes to "$", the separator in the posted name, while the rendered id uses
            // "_".
            Assert.Contains("<input type=\"hidden\" id=\"box_token\" name=\"box$token\" value=\"kept\" />", Post("box%24token=kept", box));
            Assert.Equal("kept", hidden.Value);
        }

        [Fact]
        public void ContentAddsWebFormsControlsAsControls()
        {
            var div = new Div();
            // WebForms controls such as LiteralControl are added as child controls and rendered as
            // they are.
            div.Controls.Add(new LiteralControl("<b>x</b>"), "text");
            Assert.Equal("<div><b>x</b>text</div>", Html(div));
        }

        [Fact]
        public void AttributesGivenAsContentAreSetOnTheElement()
        {
            var div = new Div();
            // Attr items become attributes of the div, not children.
            div.Controls.Add(Attr.Id("main"), Attr.Class("wide"), "text");
            Assert.Equal("<div id=\"main\" class=\"wide\">text</div>", Html(div));
        }

        [Fact]
        public void DelegatorsWriteEachScriptOncePerPageForTheControlsBesideThem()
        {
            // Outside a request the page's scripts are those of its thread, so a new thread is a new page.
            var html = Task.Factory.StartNew(() =>
            {
                var page = new Div();
                // AutoPostBack makes the list emit a change handler that calls __doPostBack with
                // its ID.
                var list = new SelectList { ID = "pick", AutoPostBack = true };
                var city = new SimpleInput { ID = "city", AutoCompleteValues = new[] { "Oslo" } };
                var scripts = new RenderClientScriptDelegator();
                var ready = new RenderJQueryDocReadyDelegator();
                page.Controls.Add(list, city, scripts, ready);
                ((ISimplePostControl)list).ProcessValidPost();
                var consuming = new ConsumingDelegator();
                // A SelectList placed beside the consuming delegator causes its resources to
                // include the AJAX processor.
                new Div().Controls.Add(consuming, new SelectList());
                Assert.Contains(BuiltInResources.AjaxProcessor, consuming.GetClientResources());
                // The page and both delegators are rendered, and each script must appear once
                // across all three outputs combined.
                return Html(page) + Html(scripts) + Html(ready);
            }, TaskCreationOptions.LongRunning).Result;

            Assert.Contains("AjaxProcessor.js", html);
            // The value attribute with no content renders as a bare word. An autocomplete source
            // switches the browser's autocomplete and autocorrect off.
            Assert.Contains("<input type=\"text\" value autocomplete=\"off\" autocorrect=\"off\" id=\"city\"", html);
            // Splitting on the text gives one more piece than it has occurrences, so the count
            // minus one must equal 1.
            foreach (var once in new[] { "jquery.min.js", "$('#pick').change(function(){__doPostBack('pick','');});", "$('#city').autocomplete({source:[\"Oslo\"]});" })
                Assert.Equal(1, html.Split(new[] { once }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ArgumentEditorsBuildFormFields()
        {
            // Builds an editor from the property's ArgumentInfo, using its EditorType or else
            // OperationArgumentEditor, through a non-public constructor taking that info.
            Func<string, OperationArgumentEditor> editor = name =>
            {
                var info = ArgumentInfo.Get(typeof(Arguments).GetProperty(name));
                return (OperationArgumentEditor)Activator.CreateInstance(info.EditorType ?? typeof(OperationArgumentEditor), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info }, null);
            };

            var name = editor("Name").GetFormField().ToString();
            Assert.Contains("Name:", name);
            Assert.Contains("<input type=\"text\" data-bind=\"planargvalue: Name\" />", name);
            Assert.Contains("Who to greet.", name);
            Assert.Contains("placeholder=\"false\"", editor("Loud").GetFormField().ToString());
            Assert.Contains("data-path-browser=\"System.String\"", editor("Folder").GetFormField().ToString());
        }

        [Fact]
        public void PrincipalPickerFindsPrincipalsInTheDirectory()
        {
            var directory = new InMemoryUserDirectory();
            directory.Principals.Add(new BasicUserInfo("alice", "Alice", null));
            directory.Principals.Add(new BasicUserInfo("alicia", "Alicia", null));
            directory.Principals.Add(new BasicGroupInfo("admins", "Admins"));
            // UserContext.Current is static, so this directory stays current after the test ends.
            UserContext.Current = new UserContext(directory);

            var find = typeof(PrincipalPicker).GetMethod("FindPrincipals", BindingFlags.Static | BindingFlags.NonPublic);
            // FindPrincipals is private and static, so it is invoked by reflection with "ali", 0
            // and 0. The typed text itself comes back first, followed by the matching users, and
            // the group "admins" is not matched.
            var found = JsonConvert.SerializeObject(find.Invoke(null, new object[] { "ali", 0, 0 }));
            Assert.Equal("{\"results\":[{\"id\":\"ali\",\"text\":\"ali\",\"type\":1},{\"id\":\"alice\",\"text\":\"Alice\",\"type\":1},{\"id\":\"alicia\",\"text\":\"Alicia\",\"type\":1}]}", found);
            // A new picker starts with no selected principals.
            Assert.Empty(new PrincipalPicker().SelectedPrincipals);
        }
    }
}

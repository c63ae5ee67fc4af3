using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Newtonsoft.Json;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Plans;
using Xunit;

namespace Privobex.Tests
{
    public class WebTests
    {
        public sealed class Arguments
        {
            [Description("Who to greet.")]
            public string Name { get; set; }
            public bool Loud { get; set; }
            [BrowsablePath(typeof(string))]
            public string Folder { get; set; }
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
            div.Controls.Add(new A { Href = "/x?a=1&b=2", Text = "<go>" }, "1 & 2", new SimpleVirtualCompositeControl { Controls = { new Img { Src = "i.png" } } });
            Assert.Equal("<div><a href=\"/x?a=1&amp;b=2\">&lt;go&gt;</a>1 &amp; 2<img src=\"i.png\" /></div>", Html(div));
            Assert.Equal("<b>", Html(new LiteralHtml("<b>")));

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

            var tags = new TagTextBox(new[] { "x", "y" }, new[] { "y", "bad,tag" });
            Assert.Contains("data-selected=\"[&quot;y&quot;]\" data-available=\"[&quot;x&quot;]\"", Html(tags));

            var password = new PasswordTextBox();
            ((ISimplePostControl)password).SetValue("secret");
            Assert.Equal(6, password.SecureText.Length);

            var box = new ValidatingTextBox { Required = true, ServerValidateIfNullOrEmpty = true };
            ((ISimpleValidatorEx)box).ServerValidate = v => string.IsNullOrEmpty(v) ? new ValidationResults("Required.") : ValidationResults.Successful;
            ((ISimplePostControl)box).SetValue("");
            Assert.Equal("Required.", ((ISimpleValidator)box).Validate().Message);
            ((ISimplePostControl)box).SetValue("filled");
            Assert.True(((ISimpleValidator)box).Validate().IsValid);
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
            var html = Html(table).Replace("\r", "").Replace("\n", "");
            Assert.Equal("<table cellspacing=\"0\" class=\"styled_table \"><tr><th>Name</th></tr><tr><td colspan=\"2\">Ann</td></tr></table>", html);
        }

        [Fact]
        public void DelegatorsWriteTheScriptsOfTheControlsBesideThem()
        {
            var page = new Div();
            var list = new SelectList { ID = "pick", AutoPostBack = true };
            var scripts = new RenderClientScriptDelegator();
            var ready = new RenderJQueryDocReadyDelegator();
            page.Controls.Add(list, scripts, ready);
            ((ISimplePostControl)list).ProcessValidPost();

            var resources = Html(scripts);
            Assert.Contains("AjaxProcessor.js", resources);
            Assert.Equal(1, resources.Split(new[] { "jquery.min.js" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("$('#pick').change(function(){__doPostBack('pick','');});", Html(ready));
        }

        [Fact]
        public void ArgumentEditorsBuildFormFields()
        {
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
            UserContext.Current = new UserContext(directory);

            var find = typeof(PrincipalPicker).GetMethod("FindPrincipals", BindingFlags.Static | BindingFlags.NonPublic);
            var found = JsonConvert.SerializeObject(find.Invoke(null, new object[] { "ali", 0, 0 }));
            Assert.Equal("{\"results\":[{\"id\":\"ali\",\"text\":\"ali\",\"type\":1},{\"id\":\"alice\",\"text\":\"Alice\",\"type\":1},{\"id\":\"alicia\",\"text\":\"Alicia\",\"type\":1}]}", found);
            Assert.Empty(new PrincipalPicker().SelectedPrincipals);
        }
    }
}

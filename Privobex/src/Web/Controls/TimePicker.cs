/*
 * A validating text box for times. Before rendering, a set TimeFromMidnight replaces Text with
 * that time in TimeFormat. The input carries the display format in a data attribute, and the
 * calendar, time-zone and picker scripts are its client resources.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls
{
    public class TimePicker : ValidatingTextBox
    {
        public TimePicker()
        {
            // The default format is 12-hour with seconds and an AM/PM designator.
            this.TimeFormat = "h:mm:ss tt";
        }

        public string TimeFormat { get; set; }
        public TimeSpan? TimeFromMidnight { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            // The span is added to today's date only so it can be formatted with the current
            // culture; under English 13:05 gives "1:05:00 PM", and 25 hours rolls into the next
            // day and shows "1:00:00 AM".
            if (this.TimeFromMidnight.HasValue)
                this.Text = DateTime.Today.Add(this.TimeFromMidnight.Value).ToString(this.TimeFormat);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Replaces the base list, so the base's PageComponent resource is not yielded here.
        /// </summary>
        public override IEnumerable<ClientResource> GetClientResources()
        {
            yield return new StyleSheet("%WebResource<IntegratedCalendar.css>%");
            yield return new Script("%WebResource<IntegratedCalendar.js>%");
            yield return new Script("%WebResource<TimeZone.js>%");
            yield return new Script("%WebResource<TimePicker.js>%");
            yield return new LoadInitScript("function () { %WebResourceScript{TimePicker.BindAllControls}% }");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Unlike the base Render, no PostRender output follows the input.
            this.WriteInput(new SlimHtmlTextWriter(writer));
        }
        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // Written before the base attributes, all inside the open input tag.
            writer.WriteAttribute("data-dispformat", this.TimeFormat);

            base.WriteHtml(writer);
        }
    }
}

/*
 * Turns a link into one that opens its target in a popup window. Initialize builds a click script
 * that calls Privobex.Misc.popupWindow with the link's address, size, scrollbar and resize
 * settings, then replaces the address with '#'.
 */
using System;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Functions like a normal link popup, but creates a popup window instead.
    /// </summary>
    public sealed class PopupHyperlink : SimpleHtml.A
    {
        public PopupHyperlink()
        {
        }
        public PopupHyperlink(string href, string text)
        {
            this.Text = text;
            this.Href = href;
        }

        /// <summary>
        /// The height of the popup window.
        /// </summary>
        public int? WindowHeight { get; set; }
        /// <summary>
        /// The width of the popup window.
        /// </summary>
        public int? WindowWidth { get; set; }
        /// <summary>
        /// Determines if the popup window will allow resizing.
        /// </summary>
        public bool Resizable { get; set; }
        /// <summary>
        /// Determines if the popup window will allow scrollbars to exist.
        /// </summary>
        public bool ScrollBars { get; set; }

        protected override void Initialize()
        {
            // Href fills both of the first two script arguments, unset width or height become 0,
            // and the booleans are lowercased into JavaScript literals. Example: Href "/a.aspx",
            // width 400, no height, ScrollBars true and Resizable false give
            // popupWindow('/a.aspx','/a.aspx',400,0,true,false);return false;
            this.Click = string.Format("Privobex.Misc.popupWindow('{0}','{1}',{2},{3},{4},{5});return false;",
                this.Href,
                this.Href,
                this.WindowWidth.HasValue ? this.WindowWidth.ToString() : "0",
                this.WindowHeight.HasValue ? this.WindowHeight.ToString() : "0",
                this.ScrollBars.ToString().ToLowerInvariant(),
                this.Resizable.ToString().ToLowerInvariant()
                );

            // After Initialize, Href reads "#". Running Initialize a second time would therefore
            // build the script from "#".
            this.Href = "#";
        }
    }
}

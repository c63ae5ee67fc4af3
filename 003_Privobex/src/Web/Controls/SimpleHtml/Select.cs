using System;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    public class Select : Element, ISimplePostControl, ISimpleControl
    {
        private string key;

        public String SelectedValue
        {
            get { return base.GetAttribute("selectedValue"); }
            set { base.AddAttribute("selectedValue", value); }
        }

        public Boolean AllowMultiple
        {
            get { return base.GetAttribute("multiple") != null; }
            set { this.AddOrRemoveAttribute("multiple", value); }
        }

        public ControlCollectionWrapper<Option> Items
        {
            get { return new ControlCollectionWrapper<Option>(this.Controls); }
        }
        
        string ISimplePostControl.Key { get { return this.key; } set { this.key = value; } }
        bool ISimplePostControl.IsParticipatingInPost
        {
            get { return this.Enabled; }
        }
        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
        }
        void ISimplePostControl.SetValue(String value)
        {
        }
        void ISimplePostControl.ProcessValidPost()
        {
        }
    }
}

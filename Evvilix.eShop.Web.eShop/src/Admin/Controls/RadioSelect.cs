/*
 * Renders a single radio button: Render passes the control ID, Name, CSS class, Value, Text,
 * checked flag and click handler straight to HtmlInput.BuildRadio and writes the returned markup.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:RadioSelect runat=server></{0}:RadioSelect>")]
    public class RadioSelect : WebControl
    {
        /// <summary>
        /// Every string field starts empty, not null, so any property the page leaves unset reaches
        /// the builder as an empty string.
        /// </summary>
        private string m_cssClass = "";
        private string m_Name = "";
        private string m_onClick = "";
        private string m_Text = "";
        private string m_Value = "";
        private bool m_IsChecked = false;

        public string cssClass
        {
            get { return m_cssClass; }
            set { m_cssClass = value; }
        }

        /// <summary>
        /// Name is held apart from ID, so several controls with different IDs can pass the same
        /// Name to the builder.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public string onClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        public bool IsChecked
        {
            get { return m_IsChecked; }
            set { m_IsChecked = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            output.Write(HtmlInput.BuildRadio(this.ID, m_Name, m_cssClass, m_Value, m_Text, m_IsChecked, m_onClick));
        }
    }
}

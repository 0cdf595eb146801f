/*
 * Renders a single checkbox as a server control: Render hands the control ID, CSS class, value and
 * checked flag to HtmlInput.BuildCheckbox and writes the returned markup unchanged.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:CheckboxSelect runat=server></{0}:CheckboxSelect>")]
    public class CheckboxSelect : WebControl
    {
        /// <summary>
        /// All string fields start empty rather than null, so the builder receives empty strings
        /// for any property the page leaves unset.
        /// </summary>
        private string m_cssClass = "";
        private string m_Name = "";
        private string m_Text = "";
        private string m_Value = "";
        private bool m_IsChecked = false;

        public string cssClass
        {
            get { return m_cssClass; }
            set { m_cssClass = value; }
        }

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


        public bool IsChecked
        {
            get { return m_IsChecked; }
            set { m_IsChecked = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The fourth and sixth arguments are always null; only the ID, class, value and
            // checked flag vary from one instance to the next.
            output.Write(HtmlInput.BuildCheckbox(this.ID, m_cssClass, m_Value, null, m_IsChecked, null));
        }
    }
}

/*
 * Renders a text field, with or without labels. When Title or Description is non-empty, the field
 * goes into a definition list after a title entry and a description entry; otherwise only the bare
 * field is written.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:TextInput runat=server></{0}:TextInput>")]
    public class TextInput : WebControl
    {
        private string m_CssClass = "TInputLrg";
        private string m_Desc = "";
        private string m_Title = "";
        private string m_Value = "";

        public string cssClass
        {
            get { return m_CssClass; }
            set { m_CssClass = value; }
        }

        [Bindable(true), Category("WizardPage"), DefaultValue("")]
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        [Bindable(true), Category("WizardPage"), DefaultValue("")]
        public string Description
        {
            get { return m_Desc; }
            set { m_Desc = value; }
        }

        [Bindable(true), Category("WizardPage"), DefaultValue("")]
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            string finalTag;

            // Title and Description must be non-null because their Length is read. Either one
            // being non-empty is enough to produce both entries, so a missing title still goes
            // through BuildDefTitle as an empty string.
            if (m_Title.Length > 0 || m_Desc.Length > 0)
            {
                finalTag = HtmlList.BuildDefTitle(m_Title);
                finalTag += HtmlList.BuildDefData(m_Desc);

                // In both branches the field's first argument is the control ID plus "_Value", so
                // an ID of Price gives Price_Value and the labelled and bare forms use the same
                // field identifier.
                string value = HtmlInput.BuildText(this.ID + "_Value", m_CssClass, m_Value);
                finalTag += HtmlList.BuildDefData(value);

                finalTag = HtmlList.BuildDefList(finalTag);
            }
            else
            {
                finalTag = HtmlInput.BuildText(this.ID + "_Value", m_CssClass, m_Value);
            }


            output.Write(finalTag);
        }
    }
}

/*
 * Renders a multi-line text field, with or without labels, using the same layout as TextInput. A
 * non-empty Title or Description wraps the field in a definition list with title and description
 * entries; otherwise the bare field is written.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:TextInput runat=server></{0}:TextInput>")]
    public class TextareaInput : WebControl
    {
        /// <summary>
        /// All three strings default to empty, and Title and Description must stay non-null because
        /// Render reads their Length.
        /// </summary>
        private string m_Desc = "";
        private string m_Title = "";
        private string m_Value = "";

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

            if (m_Title.Length > 0 || m_Desc.Length > 0)
            {
                finalTag = HtmlList.BuildDefTitle(m_Title);
                finalTag += HtmlList.BuildDefData(m_Desc);

                // In the labelled form the field is a textarea, with
                // a "_Value" name.
                string value = HtmlInput.BuildTextarea(this.ID + "_Value", "TInputLrgT", null, m_Value, null);
                finalTag += HtmlList.BuildDefData(value);

                finalTag = HtmlList.BuildDefList(finalTag);
            }
            else
            {
                // Both branches make the same call, with the fixed class TInputLrgT and null third
                // and fifth arguments; unlike TextInput, there is no property to change the class.
                finalTag = HtmlInput.BuildTextarea(this.ID + "_Value", "TInputLrgT", null, m_Value, null);
            }


            output.Write(finalTag);
        }
    }
}

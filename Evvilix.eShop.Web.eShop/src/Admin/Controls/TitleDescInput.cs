/*
 * Renders a paired title and description editor as one definition list. The first entry is a
 * label, descriptive text and a single-line field for the title. The second entry is a label,
 * descriptive text and a multi-line field for the description. Both entries are always emitted,
 * even when every label is empty.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:TitleDescInput runat=server></{0}:TitleDescInput>")]
    public class TitleDescInput : WebControl
    {
        /// <summary>
        /// The Title* fields feed the first entry and the Desc* fields feed the second. In each
        /// group, Text goes to BuildDefTitle, Desc goes to BuildDefData and Value goes to the field
        /// builder.
        /// </summary>
        private string m_DescDesc = "";
        private string m_DescText = "";
        private string m_DescValue = "";

        private string m_TitleDesc = "";
        private string m_TitleText = "";
        private string m_TitleValue = "";

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string TitleText
        {
            get { return m_TitleText; }
            set { m_TitleText = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string TitleDesc
        {
            get { return m_TitleDesc; }
            set { m_TitleDesc = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public string TitleValue
        {
            get { return m_TitleValue; }
            set { m_TitleValue = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string DescText
        {
            get { return m_DescText; }
            set { m_DescText = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string DescDesc
        {
            get { return m_DescDesc; }
            set { m_DescDesc = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string DescValue
        {
            get { return m_DescValue; }
            set { m_DescValue = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            string finalTag = HtmlList.BuildDefTitle(m_TitleText);
            finalTag += HtmlList.BuildDefData(m_TitleDesc);

            // The title field's first argument is the control ID plus "_Title", with class
            // TInputXLrg, so an ID of Product gives Product_Title.
            string value = HtmlInput.BuildText(this.ID + "_Title", "TInputXLrg", m_TitleValue);
            finalTag += HtmlList.BuildDefData(value);

            finalTag += HtmlList.BuildDefTitle(m_DescText);
            finalTag += HtmlList.BuildDefData(m_DescDesc);

            // The description field uses the ID plus "_Desc" and class TInputXLrgT, so one control
            // yields two distinct field identifiers.
            value = HtmlInput.BuildTextarea(this.ID + "_Desc", "TInputXLrgT", null, m_DescValue, null);
            finalTag += HtmlList.BuildDefData(value);

            output.Write(HtmlList.BuildDefList(finalTag));
        }
    }
}

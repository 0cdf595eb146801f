/*
 * Renders an optional heading followed by one paragraph per string. The header goes through
 * HtmlContent.BuildHeader1 only when it is non-empty, and each text goes through
 * HtmlContent.BuildParam in list order. The joined markup is written in one go, so with neither
 * value set the output is an empty string.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:Information runat=server></{0}:Information>")]
    public class Information : WebControl
    {
        /// <summary>
        /// Elements must be strings; foreach casts each one and throws InvalidCastException on any
        /// other type.
        /// </summary>
        private ArrayList m_InformationTexts;
        private string m_InformationHeader = "";

        [Bindable(true), Category("Data"), DefaultValue("")]
        public string InformationHeader
        {
            get { return m_InformationHeader; }
            set { m_InformationHeader = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public ArrayList InformationTexts
        {
            get { return m_InformationTexts; }
            set { m_InformationTexts = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            // A null header is treated the same as an empty one, and no heading is emitted.
            if (m_InformationHeader != null && m_InformationHeader.Length > 0)
            {
                result.Append(HtmlContent.BuildHeader1(m_InformationHeader));
            }

            if (m_InformationTexts != null && m_InformationTexts.Count > 0)
            {
                foreach (string paragraph in m_InformationTexts)
                {
                    result.Append(HtmlContent.BuildParam(paragraph));
                }
            }
            
            output.Write(result.ToString());
        }
    }
}

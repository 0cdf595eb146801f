/*
 * Renders one image by passing ImagePath and ImageTooltip to HtmlContent.BuildImg and writing the
 * result.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:PreviewImage runat=server></{0}:PreviewImage>")]
    public class PreviewImage : WebControl
    {
        /// <summary>
        /// Both properties default to empty strings, so an unset control still calls the builder
        /// with an empty path and tooltip.
        /// </summary>
        private string m_ImagePath = "";
        private string m_ImageTooltip = "";

        [Bindable(true), Category("WizardPage"), DefaultValue("")]
        public string ImagePath
        {
            get { return m_ImagePath; }
            set { m_ImagePath = value; }
        }
               
        [Bindable(true), Category("WizardPage"), DefaultValue("")]
        public string ImageTooltip
        {
            get { return m_ImageTooltip; }
            set { m_ImageTooltip = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The second argument is the fixed string "PreviewImage", the same for every instance;
            // the first and last arguments are null.
            output.Write(HtmlContent.BuildImg(null, "PreviewImage", m_ImagePath, m_ImageTooltip, null));
        }
    }
}

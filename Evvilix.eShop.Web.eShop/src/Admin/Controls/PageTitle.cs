/*
 * Writes the Title string through HtmlContent.BuildParam, the builder that Information uses for
 * each of its paragraphs; Title defaults to an empty string, so an unset title still reaches the
 * builder.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:PageTitle runat=server></{0}:PageTitle>")]
    public class PageTitle : WebControl
    {
        private string m_title = "";

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            output.Write(HtmlContent.BuildParam(m_title));
        }
    }
}

/*
 * Renders one Text object, along with a default culture and a click handler, through a single call
 * to eShopTextControl.BuildEShopText.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib.Configuration;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:eShopText runat=server></{0}:eShopText>")]
    public class eShopText : WebControl
    {
        /// <summary>
        /// None of the fields is initialized, so any property the page leaves unset is passed to
        /// the builder as null.
        /// </summary>
        private string m_DefaultCulture;
        private string m_onClick;
        private Text m_Text;

        [Bindable(true), Category("Data"), DefaultValue("")]
        public Text TextItem
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public string DefaultCulture
        {
            get { return m_DefaultCulture; }
            set { m_DefaultCulture = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string onClickEvent
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The control ID is passed first, ahead of the Text item, the culture and the click
            // handler.
            output.Write(eShopTextControl.BuildEShopText(this.ID, this.m_Text, this.m_DefaultCulture, this.m_onClick));
        }
    }
}

/*
 * Stores a file area, a name and two disable flags, and renders them together with the control ID
 * through one call to eShopFileControl.BuildEShopFilePicker, writing out whatever markup it
 * returns.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("Text"), ToolboxData("<{0}:eShopFilePicker runat=server></{0}:eShopFilePicker>")]
    public class eShopFilePicker : WebControl
    {
        /// <summary>
        /// No field has an initializer, so an unset FileArea or Name reaches the builder as null
        /// and both flags reach it as false.
        /// </summary>
        private string m_FileArea;
        private string m_Name;
        private bool m_DisableChange;
        private bool m_IsDisabled;

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string FileArea
        {
            get { return m_FileArea; }
            set { m_FileArea = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public bool DisableChange
        {
            get { return m_DisableChange; }
            set { m_DisableChange = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public bool IsDisabled
        {
            get { return m_IsDisabled; }
            set { m_IsDisabled = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The arguments go in the order ID, FileArea, Name, DisableChange, IsDisabled. The two
            // bool flags sit next to each other, so swapping them would still compile without any
            // error.
            output.Write(eShopFileControl.BuildEShopFilePicker(this.ID, this.m_FileArea, this.m_Name, this.m_DisableChange, this.m_IsDisabled));
        }
    }
}

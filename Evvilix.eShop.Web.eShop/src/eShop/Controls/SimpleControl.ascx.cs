/*
 * Code-behind for a simple test user control. It has a settable Text property, an empty Page_Load,
 * and designer fields for labels, the CustomFreightArticleNo and CustomFreightPrice text boxes,
 * link buttons and an UpdatePanel.
 */
namespace Evvilix.eShop.Web.eShop.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The simple test user control.
    /// </summary>
    public class SimpleControl : UserControl
    {
        public string Text { get; set; }

        /// <summary>
        /// The page_ load.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ASP.NET binds each protected field to the control with the same ID in the .ascx markup,
        /// so a rename must be made in both places.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.TextBox CustomFreightArticleNo;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.TextBox CustomFreightPrice;

        protected global::System.Web.UI.WebControls.LinkButton LinkButton1;

        protected global::System.Web.UI.WebControls.LinkButton LinkButton2;

        protected global::System.Web.UI.UpdatePanel GuidUpdatePanel;

        protected global::System.Web.UI.WebControls.Label guidLabel;

        protected global::System.Web.UI.WebControls.LinkButton guidButton;
    }
}

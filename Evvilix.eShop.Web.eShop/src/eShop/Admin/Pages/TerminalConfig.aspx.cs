/*
 * Admin page that hosts the terminal configuration control and saves its data. Saving writes the
 * current configuration to its data source file in normal format. It then sets the site's
 * CreditCardEnabled flag to whether the control finds any enabled payment method. Only when that
 * flag changes is the administrator configuration saved, and the status then asks for a commit.
 * Any exception's message is shown in the control's status label.
 */
using System;

using Evvilix.Fusion.Lib;
using Galbemex.Payment.Terminal;

namespace Evvilix.eShop.Web.eShop.Admin.Pages
{
    public class TerminalConfig : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm detailsform;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected ConfigurationControl TerminalConfigControl;
        protected System.Web.UI.WebControls.LinkButton SaveButton;

        #region Event methods

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void SaveButtonLink_Click(object sender, EventArgs e)
        {
            var con = TerminalConfigControl;
            try
            {
                TerminalContext.Current.DataSource.WriteXml(
                    TerminalContext.Current.DataSourceFile,
                    TerminalConfiguration.ConfigurationType.Normal);

                var creditCardEnabled = con.FindFirstEnabledTerminalPaymentMethod() != null;
                if (Base.Domain.Site.CreditCardEnabled != creditCardEnabled)
                {
                    Base.Domain.Site.CreditCardEnabled = creditCardEnabled;
                    Base.Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    con.SetStatusInfo("Configuration saved, commit required.");
                }
                else
                {
                    con.SetStatusInfo("Configuration saved.");
                }
            }
            catch (Exception ex)
            {
                con.SetStatusInfo(ex.Message, true);
            }
        }
        #endregion
    }
}

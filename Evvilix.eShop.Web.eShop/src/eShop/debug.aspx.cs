/*
 * Serves a diagnostics page that can clear the in-memory and persistent caches, reload
 * configuration from Fusion, restart the application, and show process history, license data,
 * server variables and HTTP headers. It can also change the client password on the Fusion server.
 * Page_Load turns away callers that are neither local nor admin. When debuglevel flags are set, it
 * performs cache and configuration actions and redirects to the home page; otherwise it fills in
 * localized labels and hides the password panel. Each link button handler writes its result as
 * HTML into the shared Label. The password change takes two steps: UpdateClientPassword_Click
 * reveals Panel1, then LinkGo_Click logs on as Administrator and sends the change request.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.Hosting;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;

using Evvilix.Fusion.Lib;

using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.eShop
{
    public class Debug : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.TextBox AdminPassword;
        protected System.Web.UI.WebControls.LinkButton ClearCache;
        protected System.Web.UI.WebControls.TextBox ClientPassword;
        protected System.Web.UI.WebControls.LinkButton Go;
        protected System.Web.UI.WebControls.LinkButton HostHeader;
        protected System.Web.UI.WebControls.LinkButton HttpHeaders;
        protected System.Web.UI.WebControls.Label Label;
        protected System.Web.UI.WebControls.Label LabelAdminPassword;
        protected System.Web.UI.WebControls.Label LabelClientPassword;
        protected System.Web.UI.WebControls.LinkButton LicenseInfo;
        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.WebControls.LinkButton ProcessInfo;
        protected System.Web.UI.WebControls.LinkButton RefreshConfiguration;
        protected System.Web.UI.WebControls.LinkButton RestartSite;
        protected System.Web.UI.WebControls.LinkButton UpdateClientPassword;
        protected System.Web.UI.HtmlControls.HtmlForm defaultForm;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Discards anything already buffered, so the top-frame script below or the page itself
            // starts from an empty response.
            Response.Clear();
            if (Request.Params["top"] == "true")
            {
                // With top=true the response is only a script that reloads debug.aspx in the
                // topmost window, leaving any frame. SuppressContent then keeps the page's own
                // markup from being sent.
                Response.Write("<html><head /><body onload=\"javascript:window.top.location.href = 'debug.aspx';\"></body></html>");
                Response.Flush();
                Response.SuppressContent = true;
                return;
            }
            // Every other path requires IsLocalOrAdmin; callers that fail it get an HTTP 403
            // instead of the page.
            if (!Request.IsLocalOrAdmin())
            {
                throw new HttpException(403, "Access denied");
            }

            bool refreshCache = false;
            // debuglevel is read as a DebugLevels bit set, with 0 passed to Convert as the
            // fallback. Each bit below is tested on its own, so several actions can run in one
            // request.
            DebugLevels flags = (DebugLevels)Context.Request.Params["debuglevel"].Convert(0);

            if ((flags & DebugLevels.ClearCache) == DebugLevels.ClearCache)
            {
                Domain.Cache.Clear();
                refreshCache = true;
            }

            if ((flags & DebugLevels.ClearPersistentCache) == DebugLevels.ClearPersistentCache)
            {
                Domain.PersistentCache.Clear();
                refreshCache = true;
            }
            // Any positive flag value publishes a ClearCacheEvent. Its argument tells subscribers
            // whether the ClearPersistentCache bit was set.
            if ((int)flags > 0)
            {
                Domain.Resolve<IEventPublisher>().Publish(new ClearCacheEvent((flags & DebugLevels.ClearPersistentCache) == DebugLevels.ClearPersistentCache));
            }

            if ((flags & DebugLevels.RefreshConfiguration) == DebugLevels.RefreshConfiguration)
            {
                // Reuses the button handler, which ignores its sender and arguments. The label
                // text it sets is never seen, because the redirect below follows.
                RefreshConfiguration_Click(null, null);
                refreshCache = true;
            }

            if (refreshCache)
            {
                // Response.Redirect with a single argument ends the response. After any cache or
                // configuration action, the label setup below never runs and the browser lands on
                // the home page.
                Response.Redirect(GetHomePage());
            }

            LabelAdminPassword.Text = GetString("debug.aspx.label_admin_password");
            LabelClientPassword.Text = GetString("debug.aspx.label_client_password");
            Go.Text = GetString("debug.aspx.link_change_password");

            // Runs on postbacks too, before click handlers, so Panel1 stays hidden unless
            // UpdateClientPassword_Click shows it in the same request.
            Panel1.Visible = false;
        }

        protected void ProcessInfo_Click(object sender, System.EventArgs e)
        {
            StringBuilder response = new StringBuilder();
            response.Append("<b>Process history</b><br><br>\r\n");

            // Asks ASP.NET for up to 10 entries of worker process history. The loop walks the
            // array from its last element to its first, so with 3 entries it prints indices 2, 1,
            // then 0.
            ProcessInfo[] coll = ProcessModelInfo.GetHistory(10);

            if (coll != null)
            {
                for (int i = coll.Length; i > 0; i--)
                {
                    response.Append(_ProcessInfoToString(coll[i - 1]));
                    response.Append("<br>\r\n");
                }
            }
            Label.Text = response.ToString();
        }

        /// <summary>
        /// Formats one process record as HTML lines. Days and hours appear only when nonzero, while
        /// minutes always do, so an age of 1 day, 0 hours and 5 minutes prints as "1 days, 5
        /// minutes".
        /// </summary>
        private string _ProcessInfoToString(ProcessInfo processInfo)
        {
            StringBuilder output = new StringBuilder();

            output.AppendFormat("<b>Age:</b> ");

            if (processInfo.Age.Days > 0)
            {
                output.AppendFormat("{0} days, ", processInfo.Age.Days);
            }
            if (processInfo.Age.Hours > 0)
            {
                output.AppendFormat("{0} hours, ", processInfo.Age.Hours);
            }
            output.AppendFormat("{0} minutes<br>", processInfo.Age.Minutes);

            // Integer division by 1024 drops any remainder: 2,097,152 becomes 2048.
            output.AppendFormat("<b>PeakMemoryUsed:</b> {0} KB<br>\r\n", processInfo.PeakMemoryUsed / 1024);
            output.AppendFormat("<b>ProcessID:</b> {0}<br>\r\n", processInfo.ProcessID);
            output.AppendFormat("<b>RequestCount:</b> {0}<br>\r\n", processInfo.RequestCount);
            output.AppendFormat("<b>ShutdownReason:</b> {0}<br>\r\n", processInfo.ShutdownReason);
            output.AppendFormat("<b>StartTime:</b> {0}<br>\r\n", processInfo.StartTime);
            output.AppendFormat("<b>Status:</b> {0}<br>\r\n", processInfo.Status);

            return output.ToString();
        }

        protected void LicenseInfo_Click(object sender, System.EventArgs e)
        {
            // License data comes from the Fusion server, so the client must be both connected and
            // authenticated; otherwise only a localized notice is shown.
            if (!(Domain.eShopClient.IsConnectedToFusion && Domain.eShopClient.IsAuthenticated))
            {
                Label.Text = GetString("debug.aspx_not_connected");
                return;
            }

            // Sends GetLicenseData to eShop.License with no body and 10000 as the timeout
            // argument. A null reply and a nonzero ErrorCode are reported separately below.
            IMessage response = Domain.eShopClient.SendRequestMessage(null, "eShop.License", "GetLicenseData", 10000);
            if (response == null)
            {
                Label.Text = GetString("debug.aspx_no_response_from_server");
                return;
            }
            if (response.Head.ErrorCode != 0)
            {
                Label.Text = response.Head.ErrorMessage;
                return;
            }

            DataTable license = (DataTable)response.Body["License"];
            DataTable modules = (DataTable)response.Body["Modules"];

            // Only the first license row is shown. When the table is missing or empty, the label
            // keeps its earlier text.
            if (license != null && license.Rows.Count > 0)
            {
                StringBuilder output = new StringBuilder();
                DataRow row = license.Rows[0];

                output.AppendFormat("<b>License number:</b> {0}<br />", row["LicenseNumber"]);
                output.AppendFormat("<b>Customer name:</b> {0}<br />", row["CustomerName"]);
                output.AppendFormat("<b>Customer number:</b> {0}<br />", row["CustomerNumber"]);
                output.AppendFormat("<b>Transactions:</b> {0} / {1}<br />", row["TransactionTotal"], row["TransactionLimit"]);
                output.AppendFormat("<br />");
                foreach (DataRow row2 in modules.Rows)
                {
                    string moduleName = (string)row2["Name"];
                    // Each module line is coloured green when Available is true and red otherwise,
                    // and shows its RealExpireDate in dd-MMM-yyyy form.
                    string moduleColor = (bool)row2["Available"] ? "green" : "red";
                    DateTime moduleExpirationDate = (DateTime)row2["RealExpireDate"];
                    output.AppendFormat("<font color=\"{2}\"><b>Module</b> {0} <b>expires on</b> {1}</font><br />", moduleName, moduleExpirationDate.ToString("dd-MMM-yyyy"), moduleColor);
                }
                Label.Text = output.ToString();
            }
        }

        /// <summary>
        /// Prefers the current site's configured home page, and falls back to main.aspx under the
        /// application path when no site is set.
        /// </summary>
        protected string GetHomePage()
        {
            if (Domain.Site != null)
            {
                return Domain.Site.HomePage;
            }
            else
            {
                return Domain.GetApplicationPath("main.aspx");
            }
        }

        /// <summary>
        /// Resources on this page are always looked up in en-GB, whatever the visitor's culture.
        /// </summary>
        protected string GetString(string resource)
        {
            return Domain.ResourceManager.GetString(resource, "en-GB");
        }

        /// <summary>
        /// Renders each key in bold, then a colon and three non-breaking spaces, then its values
        /// each followed by a space, then a line break. Key Accept with values a and b yields "a b
        /// " after the spaces. A key whose values are null shows only its name.
        /// </summary>
        private string NamesValuesToString(NameValueCollection collection)
        {
            StringBuilder response = new StringBuilder();
            for (int keyCounter = 0; keyCounter < collection.Count; keyCounter++)
            {
                response.Append("<b>");
                response.Append(collection.GetKey(keyCounter));
                response.Append(":</B>&nbsp;&nbsp;&nbsp;");
                string[] values = collection.GetValues(keyCounter);
                if (values != null)
                {
                    for (int valueCounter = 0; valueCounter < values.Length; valueCounter++)
                    {
                        response.Append(values[valueCounter]);
                        response.Append(" ");
                    }
                }
                response.Append("<br>");
            }
            return response.ToString();
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        protected void HostHeader_Click(object sender, EventArgs e)
        {
            // Lists the request's server variables, which include the host header among many
            // others.
            Label.Text = NamesValuesToString(Context.Request.ServerVariables);
        }

        protected void HttpHeaders_Click(object sender, EventArgs e)
        {
            Label.Text = NamesValuesToString(Context.Request.Headers);
        }

        protected void RestartSite_Click(object sender, EventArgs e)
        {
            // InitiateShutdown only asks ASP.NET to unload the application domain. This request
            // still completes and shows the restart message.
            HostingEnvironment.InitiateShutdown();
            Label.Text = GetString("debug.aspx.site.restarted");
        }

        protected void RefreshConfiguration_Click(object sender, EventArgs e)
        {
            // Pulls configuration from Fusion, passing true. The boolean result selects the
            // success or failure message at the end.
            bool result = Domain.eShopClient.GetConfigurationFromFusion(true);
            Main main = Domain.MainClass;
            // After the reload the current culture may no longer be supported, so it is reset to
            // the site's default culture. This step is skipped when there is no main instance or
            // no static ConfigServer.
            if (main != null && Main.ConfigServer != null)
            {
                if (!Domain.IsSupportedCulture(main.Library.CurrentCulture))
                {
                    main.SetCulture(Domain.Site.DefaultCulture);
                }
            }
            Label.Text = GetString(result ? "debug.aspx.config_refreshed" : "debug.aspx.config_not_refreshed");

        }

        protected void ClearCache_Click(object sender, EventArgs e)
        {
            // Clears both caches directly. Unlike the debuglevel path in Page_Load, it publishes
            // no ClearCacheEvent and does not redirect.
            Label.Text = string.Empty;
            Domain.Cache.Clear();
            Domain.PersistentCache.Clear();
            Label.Text += GetString("debug.aspx.cache_cleared");
        }

        /// <summary>
        /// First step of the password change: empties both password boxes and reveals Panel1, so
        /// LinkGo_Click can read them on the next postback.
        /// </summary>
        protected void UpdateClientPassword_Click(object sender, System.EventArgs e)
        {
            Label.Text = GetString("debug.aspx_change_password_inform");
            AdminPassword.Text = string.Empty;
            ClientPassword.Text = string.Empty;
            Panel1.Visible = true;
        }

        protected void LinkGo_Click(object sender, EventArgs e)
        {
            // Without a connection configuration there is no client user whose password could be
            // changed.
            if (Domain.eShopClient.ConnectionConfig == null)
            {
                Label.Text = GetString("debug.aspx_change_password_no_config");
                return;
            }

            // Ends any existing session first, so the connection below is authenticated as
            // Administrator with the typed password.
            if (Domain.eShopClient.IsConnectedToFusion && Domain.eShopClient.IsAuthenticated)
            {
                Domain.eShopClient.Logoff();
            }

            if (Domain.eShopClient.ConnectAndAuthenticate("Administrator", AdminPassword.Text.Trim()))
            {
                MessageBody request = new MessageBody();
                request["NewPassword"] = ClientPassword.Text.Trim();
                // The password is changed for the user named in the connection configuration, not
                // for Administrator.
                request["UserName"] = Domain.eShopClient.ConnectionConfig.User;

                IMessage response = Domain.eShopClient.SendRequestMessage(request, "Fusion.User", "ChangePassword", 10000);
                if (response != null && response.Head.ErrorCode == 0)
                {
                    // Success needs both a zero ErrorCode and a body "success" value equal to the
                    // string "true". Any other value counts as a failure.
                    if (response.Body["success"] as string == "true")
                    {
                        // Stores the new password in the client's configuration, then assigns the
                        // property to itself so its setter runs again with the updated object.
                        Domain.eShopClient.ConnectionConfig.PlainTextPassword = ClientPassword.Text.Trim();
                        Domain.eShopClient.ConnectionConfig = Domain.eShopClient.ConnectionConfig;
                        Label.Text = GetString("debug.aspx_change_password_success");
                        Panel1.Visible = false;
                    }
                    else
                    {
                        Label.Text = GetString("debug.aspx_change_password_failure");
                    }
                }
                else
                {
                    Label.Text = GetString("debug.aspx_change_password_error_response");
                }
            }
            else
            {
                Label.Text = GetString("debug.aspx_change_password_wrong_admin_password");
            }

            // Reached after every branch, so any session still open, such as the Administrator one
            // above, is closed whatever the result.
            if (Domain.eShopClient.IsConnectedToFusion && Domain.eShopClient.IsAuthenticated)
            {
                Domain.eShopClient.Logoff();
            }
        }
    }
}

/*
 * Shows the last unhandled application error to local or admin callers. Global.Application_Error
 * stores the exception in application state under LastApplicationError. Page_Load logs it unless
 * it is an eShopException, renders the whole inner-exception chain as HTML-encoded text, then
 * clears the stored value. The page also links to this application's trace and debug log files,
 * and offers a button that writes the in-memory configuration to a file.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Web.eShop
{
    public class ErrorForm : System.Web.UI.Page
    {
        protected HyperLink hyperLog;
        protected Label labelError;
        protected HyperLink hyperTrace;
        protected LinkButton LinkConfig;
        protected HtmlForm defaultForm;

        protected bool TopMostRequired
        {
            get
            {
                // Compared case-insensitively, so top=TRUE also counts; when it is set, Page_Load
                // fills in nothing.
                return string.Equals(Request.Params["top"], "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (TopMostRequired)
            {
                return;
            }

            if (Request.IsLocalOrAdmin())
            {
                // Log links point under Log/ followed by the ASP.NET application domain id.
                string appFolder = FileUtil.JoinPath("Log", System.Web.HttpRuntime.AppDomainAppId);
                hyperTrace.NavigateUrl = FileUtil.JoinPath(appFolder, "trace.html");
                hyperLog.NavigateUrl = FileUtil.JoinPath(appFolder, "debug.html");

                StringBuilder output = new StringBuilder();

                Exception ex = Application["LastApplicationError"] as Exception;
                if ((ex != null) && !(ex is eShopException))
                {
                    // eShopException instances are not logged here; every other exception is
                    // logged as an error before it is displayed.
                    Logging.Log(LogContent.Error, "Unhandled exception", ex);
                }

                // Walks from the outer exception to its innermost cause, one paragraph per level.
                // Every text is HTML-encoded, and newlines in the stack trace become line breaks.
                while (ex != null)
                {
                    output.Append("<p>");
                    output.Append("<b>The following error occurred</b><hr>");
                    output.AppendFormat("<b>Message: </b>{0}<br>", Server.HtmlEncode(ex.Message));
                    output.AppendFormat("<b>Type: </b>{0}<br>", Server.HtmlEncode(ex.GetType().ToString()));
                    if (ex.Source != null)
                    {
                        output.AppendFormat("<b>Source : </b>{0}<br>", Server.HtmlEncode(ex.Source));
                    }
                    if (ex.TargetSite != null)
                    {
                        output.AppendFormat("<b>Target : </b>{0}<br>", Server.HtmlEncode(ex.TargetSite.ToString()));
                    }
                    if (ex.StackTrace != null)
                    {
                        String stackTrace = Server.HtmlEncode(ex.StackTrace).Replace("\n", "<br>");
                        output.AppendFormat("<b>Stack  : </b><br>{0}<p>", stackTrace);
                    }
                    output.Append("</p>");

                    ex = ex.InnerException;
                }
                // Cleared so that a later visit does not show the same error again; application
                // state is shared by all requests of the application.
                Application["LastApplicationError"] = null;
                labelError.Text = output.ToString();
            }
        }

        protected string GetString(string resource)
        {
            // Unlike the debug page, the culture comes from the request's cookie or host.
            string currentCulture = Utility.GetCultureFromCookieOrHost(Request);
            return Domain.ResourceManager.GetString(resource, currentCulture);
        }

        protected string GetHomePage()
        {
            return Domain.GetApplicationPath("main.aspx");
        }

        protected void LinkConfig_Click(object sender, EventArgs e)
        {
            string fileName = FileUtil.JoinPath(System.AppDomain.CurrentDomain.BaseDirectory, "Config\\dumped.config");

            // Writes Domain.Configuration to Config\dumped.config under the application base
            // directory; the label then reports that path.
            new ConfigFile<eShopConfiguration>(fileName).SaveConfiguration(Domain.Configuration);

            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer xs = new XmlSerializer(typeof(eShopConfiguration));
                XmlSerializerNamespaces xns = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });

                xs.Serialize(stream, Domain.Configuration, xns);
                labelError.Text = "The in-memory configuration has been saved to: " + fileName;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}

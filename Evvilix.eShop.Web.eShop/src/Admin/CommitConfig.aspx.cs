/*
 * Applies or discards pending administrator configuration changes, choosing the step from the
 * request's "action" value once the logged-on user check has run. A commit saves the
 * configuration, reads it back, hands the result to the shop client and empties both caches. A
 * discard reads the previous configuration and saves it again. Any failure leaves a message in
 * actionError; otherwise a script is written that refreshes the top frame's product groups view
 * and calls ActionCancel.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.Sys.Lib;
using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	public class CommitConfig : System.Web.UI.Page
	{
		/// <summary>
		/// An empty string means success; the check at the end of Page_Load depends on it, so
		/// failures must always set a non-empty message.
		/// </summary>
		private string m_actionError = "";
		public string actionError { get { return m_actionError; } }
		private string m_actionInfo = "";
		public string actionInfo { get { return m_actionInfo; } }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			m_actionError = "";

			string action = Request["action"];
			// With no action, the method returns before the script is written, so the page renders
			// without it.
			if (string.IsNullOrEmpty(action))
			{
				return;
			}

			if (action == "commit")
			{

				Main tmpMain = Domain.MainClass;
				if (tmpMain != null)
				{
					if (tmpMain.Library.eShopSession.SaveAdministratorConfiguration(true))
					{
						// Saving alone is not enough: if the read-back returns null, the commit is
						// reported as failed and the client configuration and caches are left
						// unchanged.
						if (tmpMain.Library.eShopSession.GetAdministratorConfiguration(true) == null)
						{
							m_actionError = "Commit of configuration failed: refresh configuration.\nCheck the debug log for more information.";
						}
						else
						{
							Domain.eShopClient.Configuration = tmpMain.Library.eShopSession.WebAdminConfiguration;
							// The caches are cleared only after the new configuration has been
							// assigned to the client.
							Domain.PersistentCache.Clear();
							Domain.Cache.Clear();
						}
					}
					else
					{
						m_actionError = "Commit of configuration failed: save configuration.\nCheck the debug log for more information.";
					}
				}
				else
				{
					m_actionError = "Commit of configuration failed: no config object";
				}
			}

			else if (action == "discard")
			{

				Main tmpMain = Domain.MainClass;
				if (tmpMain != null)
				{
					// A discard reads with false and then saves with true; if the read returns
					// null, the save is skipped.
					if (tmpMain.Library.eShopSession.GetAdministratorConfiguration(false) != null)
					{
						if (!tmpMain.Library.eShopSession.SaveAdministratorConfiguration(true))
						{
							m_actionError = "Discard of configuration failed: save configuration.\nCheck the debug log for more information.";
						}
					}
					else
					{
						m_actionError = "Discard of configuration failed: read previous configuration.\nCheck the debug log for more information.";
					}
				}
				else
				{
					m_actionError = "Discard of configuration failed: No Config Object";
				}
			}

			// An unrecognised action also reaches this point with no error, so the script is
			// written then too.
			if (m_actionError.Length == 0)
			{
				// Drops any output buffered so far before the script is written.
				Response.Clear();
				Response.Write("<script src=\"Scripts/jquery.js\" type=\"text/javascript\"></script>");
				Response.Write("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>");
				Response.Write("<script src=\"Scripts/DPopup.js\" type=\"text/javascript\"></script>");
				Response.Write("<script language=\"javascript\">");
				Response.Write("var pact = top.document.getElementById('Page_Action');");
				Response.Write("var pdata = top.document.getElementById('Page_ActionData');");
				// Reload the product groups view so it shows the new configuration
				Response.Write("if (pact && pdata && pact.value == 'Load' && pdata.value == 'ProductGroups') {");
				Response.Write("top.PageNav.submit(); }");
				Response.Write("ActionCancel ('commitconfig');");
				Response.Write("</script>");
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

		}
		#endregion
	}
}

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evvilix.Sys.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Business;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Template;
using Evvilix.eShop.Web.Config;

namespace Evvilix.eShop.Web.eShop
{
	public class Test : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			Main mEshop = Domain.MainClass;
			if (mEshop != null)
			{
				// DateTime(0) is midnight on 1 January of year 1, so the response counts as
				// already expired and caches keep no usable copy.
				Response.Cache.SetExpires(new DateTime(0));

				Module mCurrentModule = mEshop.GetModuleForPage(Domain.GetCurrentPageName(),null);

				string scriptString = mEshop.TemplateForModule(mCurrentModule);
				if (scriptString != null)
				{
					ScriptParser sp = new ScriptParser(scriptString);
					// When parsing returns null, nothing is written and the page stays empty. The
					// same happens when there is no main class or no template.
					if (sp.ParseScript() != null)
					{
						ScriptSerialize ss = new ScriptSerialize();

						// The pre tags keep the report's line breaks and indentation as the
						// browser shows it.
						string response = "<pre>" + ss.ReportParsedScript(sp.ParsedScript) + "</pre>";
						Response.Write(response);
					}
				}
			}
		}
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			// The designer hook runs before the base init.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

		}

	}
}

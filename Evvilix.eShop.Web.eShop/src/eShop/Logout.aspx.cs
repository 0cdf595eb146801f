/*
 * Logout page that runs the logout script on the current Main instance. When there is none, it
 * runs on a new instance set to the cookie/host culture. It writes the script's output to the
 * response and always disposes the instance afterwards. Response caching is switched off so a
 * stored logout response is never reused.
 */
using System;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;

namespace Evvilix.eShop.Web.eShop
{
  public class Logout : BasePage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      Evvilix.eShop.Web.Base.Main main_class = Evvilix.eShop.Web.Base.Domain.MainClass;

	  // Expiry at DateTime zero plus no-cache stops browsers and proxies from reusing this
	  // response.
	  Response.Cache.SetExpires(new DateTime(0));
	  Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
	  Response.Cache.SetValidUntilExpires(false);

      if(main_class == null)
      {
        main_class = Main.Create();
        main_class.SetCulture(Utility.GetCultureFromCookieOrHost(Request));
      }

      // Set the request attributes before processing
      main_class.SetRequestAttributes();

      try
      {
        // Query the response and write the output to the response stream
        string response = main_class.ProcessScript("logout");
        if(String.IsNullOrEmpty(response))
        {
          Logging.LogError(Severity.Critical, "Cannot generate a response. For more information check the log file");
          return;
        }

        Response.Write(response);
      }
      finally
      {
        // Runs on success, on empty output and on exceptions alike, so the instance is released in
        // every case.
        Evvilix.Sys.Lib.Utils.Utilities.DisposeObject(main_class);
      }
    }

    #region Web Form Designer generated code
    protected override void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    

    }
    #endregion
  }
}

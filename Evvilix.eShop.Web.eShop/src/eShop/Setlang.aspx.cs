/*
 * Language switch endpoint. With a Main instance and an id query value, it sets the culture, then
 * redirects to a local return URL, else to the referrer, else to main.aspx. Without an id it goes
 * to main.aspx, and without a Main instance it goes to login.aspx.
 */
using System;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.eShop.Pages;

namespace Evvilix.eShop.Web.eShop
{
  public class Setlang : BaseContentPage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      Evvilix.eShop.Web.Base.Main mainClass = Evvilix.eShop.Web.Base.Domain.MainClass;
      if(mainClass != null)
      {
        string lang = Context.Request.QueryString["id"];
        if(lang != null)
        {
          try
          {
            mainClass.SetCulture(lang);

            string redirect_url = Context.Request.QueryString["return"];
            // A return URL is followed only when it resolves to this host over http or https.
            if(!string.IsNullOrEmpty(redirect_url) && IsLocalUrl(redirect_url))
            {
              Response.Redirect(redirect_url);
              return;
            }

            if (Request.UrlReferrer != null && !string.IsNullOrEmpty(Request.UrlReferrer.ToString()))
            {
                Response.Redirect(Request.UrlReferrer.ToString());
                return;
            }

          }
          catch(Exception ex) when (!(ex is System.Threading.ThreadAbortException))
          {
            // Response.Redirect ends the request with ThreadAbortException, which the filter lets
            // through. Other failures are logged, and the final redirect to main.aspx still runs.
            Logging.Log(LogContent.File, "Exception occurred in setlang.aspx", ex);
          }
        }
        else
        {
          Response.Redirect(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("main.aspx"));
          return;
        }
      }
      else
      {
        Response.Redirect(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("login.aspx"));
        return;
      }

      Response.Redirect(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("main.aspx"));
    }

    private bool IsLocalUrl(string url)
    {
      string trimmed = url.Trim();
      // Protocol-relative and backslash-led forms are rejected before parsing, since browsers may
      // read them as pointing at another host.
      if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\"))
        return false;

      Uri target;
      // Relative values resolve against the current request URL, so "/cart" becomes the same host
      // plus /cart and passes.
      if (!Uri.TryCreate(Request.Url, trimmed, out target))
        return false;

      return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps) &&
             string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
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

/*
 * Serves one stored file as the whole HTTP response, chosen by the query string. An encrypted
 * "src" token is checked first, then "doc", then "img", and only the first one present is used.
 * Each path yields a physical file location and a name to show the user, and an image-like name
 * without a location falls back to a blank gif. If the file exists it is sent with a MIME type and
 * a content-disposition header, otherwise the response is an empty 204.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;

using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;

namespace Evvilix.eShop.Web.eShop
{
  public class View : BasePage
  {
    private string RequestDocument
    {
      get { return Request.QueryString["doc"]; }
    }

    private string RequestSource
    {
      get { return Request.QueryString["src"]; }
    }

    private string RequestImage
    {
      get { return Request.QueryString["img"]; }
    }

    private string RequestType
    {
      get { return Request.QueryString["type"]; }
    }

    private bool RequestDownload
    {
      // Any other value, or no "method" parameter at all, means the file is sent without the
      // attachment flag.
      get { return String.Equals(Request.QueryString["method"], "download", StringComparison.OrdinalIgnoreCase); }
    }

  	protected override void Render(HtmlTextWriter writer) {
		// Rendering into TextWriter.Null keeps the page lifecycle running but stops any page
		// markup from being appended after the transmitted file.
		base.Render(new HtmlTextWriter(TextWriter.Null));
  	}

  	protected void Page_Load(object sender, EventArgs e)
    {
      // Discards anything already buffered so the file body is the only output.
      Response.Clear();

      // Get the document or the image
      string fileName = null;
      string fileLocation = null;
      if(!String.IsNullOrEmpty(RequestSource))
      {
        // A null result from Decrypt leaves both the name and the location null, which ends in the
        // 204 below.
        RijndaelStandard standard = new RijndaelStandard(Domain.eShopClient.ConnectionConfig.PlainTextPassword, 128);
        string dec = standard.Decrypt(RequestSource);
        if(dec != null)
        {
          // The decrypted text holds the server and the file separated by '|'. The server part
          // must parse as a FileServerType name, ignoring case, or nothing is served.
          string[] values = dec.Split('|');
          string server = values[0];
          string file = values[1];

          FileServerType fileServer;
          if(Enum.TryParse(server, true, out fileServer))
          {
            fileLocation = Utility.GetFile(fileServer, file);
            fileName = FileUtil.GetFileName(file, true);
          }
        }
      }
      else if (!String.IsNullOrEmpty(RequestDocument))
        fileLocation = GetDocument(RequestDocument, RequestType, ref fileName);
      else if(!String.IsNullOrEmpty(RequestImage))
        fileLocation = GetImage(RequestImage, RequestType, ref fileName);

      // This is reached when GetImage sets "empty.gif" on a miss. Matching ignores case, so
      // "logo.PNG" also gets the blank image.
      if(fileLocation == null && fileName != null)
      {
        if(fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
           fileName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
           fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
           fileName.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ||
           fileName.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
        {
          fileName = "empty.gif";
          fileLocation = Server.MapPath("~/Images/empty.gif");
        }
      }

      // If we've found the file don't forget about the caching
      if(fileLocation != null && fileName != null && FileUtil.FileExist(fileLocation))
      {
        // If the extension has no known MIME type, the response keeps its default content type.
        string mimeType = FileUtil.GetMimeTypeForExtension(FileUtil.GetFileExtension(fileName, false));
        if(mimeType != null)
          Response.ContentType = mimeType;

        if(RequestDownload)
          Response.AddHeader("content-disposition", "attachment; filename=\"" + HttpUtility.UrlEncode(fileName) + "\"");
        else
          Response.AddHeader("content-disposition", "filename=\"" + HttpUtility.UrlEncode(fileName) + "\"");
        Response.TransmitFile(fileLocation);
        // Returning here skips the 204 status below.
        return;
      }

      // No such document
      Response.StatusCode = 204;
    }

    /// <summary>
    /// An empty area defaults to "Documents". The "templates" and "web" areas are refused in any
    /// letter case, which leaves fileName unchanged and leads to a 204.
    /// </summary>
    private static string GetDocument(string document, string area, ref string fileName)
    {
      // compatibility with pre-fusion version, default to DocumentsDir when the type is not available
      if (String.IsNullOrEmpty(area))
        area = "Documents";

      if (String.Equals(area, "templates", StringComparison.OrdinalIgnoreCase) || String.Equals(area, "web", StringComparison.OrdinalIgnoreCase))
        return null;

      string retval = Utility.GetFileFromFusion(area, document, out fileName);

      // remove the client prefix from the user downloaded file name, the client prefix is added automatically during
      // the upload.
      string clientPrefix = Domain.Configuration.GeneralConfiguration.Client + '_';
      // For example, with client "C1" the prefix is "C1_", so "c1_report.pdf" becomes "report.pdf"
      // because the match ignores case.
      if (!string.IsNullOrEmpty(fileName) && fileName.StartsWith(clientPrefix, StringComparison.OrdinalIgnoreCase))
        fileName = fileName.Substring(clientPrefix.Length);
      
      return retval;
    }

    /// <summary>
    /// Uses the same area rules with "Images" as the default. On a lookup miss it sets fileName to
    /// "empty.gif", so Page_Load serves the blank image instead of a 204.
    /// </summary>
    private static string GetImage(string imageFile, string area, ref string fileName)
    {
      if (string.IsNullOrEmpty(area))
        area = "Images";

      if (String.Equals(area, "templates", StringComparison.OrdinalIgnoreCase) || String.Equals(area, "web", StringComparison.OrdinalIgnoreCase))
        return null;

      string retval = Utility.GetFileFromFusion(area, imageFile, out fileName);
      if (retval == null)
        fileName = "empty.gif";

      return retval;
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      // InitializeComponent runs before base.OnInit, so any designer wiring is in place before the
      // base page's Init handling.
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

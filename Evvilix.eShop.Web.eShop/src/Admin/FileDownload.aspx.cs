/*
 * An admin page that sends one file to the browser as a download. Page_Load checks that the user
 * is logged on. It then tries to find a file from the filearea and filename parameters, and if
 * that fails while a license parameter is present, it asks the eShop client for a license file
 * attachment. If neither succeeds, it writes a not-found page.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;

namespace Evvilix.eShop.Web.Admin
{
    public class FileDownload : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any request parameter is read, so every download path requires a
            // logged-on user.
            BuildHtmlElement.ValidateLoggedOnUser();

            string fileArea = Request.Params.Get("filearea");
            string fileName = Request.Params.Get("filename");
            string license =  Request.Params.Get("license");
            if (!string.IsNullOrEmpty(fileArea) && !string.IsNullOrEmpty(fileName))
            {
                // A null or empty path means no file was found, and control falls through to the
                // license branch.
                string filepath = Evvilix.eShop.Web.Base.Utility.GetFileFromFusion(fileArea,fileName);
                if (!string.IsNullOrEmpty(filepath))
                {
                    Response.BufferOutput = true;
                    Response.Clear();
                    // The download name comes from the resolved path, while the content type comes
                    // from the extension of the requested name.
                    string newFileName = Evvilix.Sys.Lib.Utils.FileUtil.GetFileName(filepath, true);
                    string mimeType = Evvilix.Sys.Lib.Utils.FileUtil.GetMimeTypeForExtension(Evvilix.Sys.Lib.Utils.FileUtil.GetFileExtension(fileName, false));
                    // If no MIME type is known for the extension, the response keeps its default
                    // content type.
                    if (mimeType != null)
                        Context.Response.ContentType = mimeType;
                    Response.AddHeader("content-disposition", "attachment; filename=\"" + HttpUtility.UrlEncode(newFileName) + "\"");
                    Response.TransmitFile(filepath);
                    // Returning here keeps the not-found text below out of the response.
                    return;
                }
            }
            if (!string.IsNullOrEmpty(license))
            {
                // The request has a null body and is sent with a timeout argument of 60000.
                IMessage response = ((FusionClient)Evvilix.eShop.Web.Base.Domain.eShopClient).SendRequestMessage((IMessageBody)null, "eShop.License", "GetLicenseFile", 60000);
                if (response != null && response.Body != null && response.Attachments != null && response.Attachments.AttachmentCount > 0)
                {
                    // Only the first attachment is used, and its Content is passed to TransmitFile
                    // as a path.
                    FileAttachment att = (FileAttachment)response.Attachments[0];
                    if (att != null && att.Content != null)
                    {
                        Response.BufferOutput = true;
                        Response.Clear();
                        Response.ContentType = att.ContentType.ToString();
                        Response.AddHeader("content-disposition", "attachment; filename=" + att.Name);
                        Response.TransmitFile(att.Content.ToString());
                        return;
                    }
                }
            }
            // Reached when both branches produce nothing, including when no parameters are given.
            Response.Clear();
            Response.Write("<html><body>NO FILE FOUND</body></html>");
        }

        #region Web Form 设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {    
        }
        #endregion
    }
}

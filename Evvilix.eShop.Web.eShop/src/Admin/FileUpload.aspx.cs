/*
 * Takes a file posted to this admin page, forwards it to a remote service as a message attachment,
 * and reports the result to the parent window. Page_Load reads filearea, filename, doctype,
 * newfilename and updatefilename from the request, and fills the name box and Prefix. When a file
 * was posted, it takes either the general file path (_SaveFile) or the license path
 * (_SaveLicenseFile). Both send through the shared domain client with a 60-second timeout and map
 * the reply to an UploadCode. _SubmitParent then replaces the whole response with a script that
 * hands the file name and that code back to the parent page.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Convert;

using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Admin
{
	public class FileUpload : System.Web.UI.Page
	{
        protected HtmlInputText NewFileName;
        protected HtmlInputFile UploadFile;
        protected HtmlForm popupform;


        /// <summary>
        /// Result of an upload. Its integer value reaches the parent page as the uploadcode value;
        /// for example, a failed send gives uploadcode=1.
        /// </summary>
        internal enum UploadCode
        {
            Success = 0,
            Failed = 1,
            ErrorInParams = 2
        }

        /// <summary>
        /// Request-derived settings that Page_Load fills before either save method runs. m_fileName
        /// may have been replaced by the newfilename parameter by then.
        /// </summary>
        private string m_docType;
        private string m_fileArea;
        private string m_fileName;
        private string m_prefixName;

		/// <summary>
		/// Set in Page_Load to the configured client name plus an underscore, with unsafe file-name
		/// characters removed. It is empty when configuration is missing or updatefilename converts
		/// to false.
		/// </summary>
		public string Prefix
		{
			get {return m_prefixName;}
		}

	
        /// <summary>
        /// Sends the first posted file to the Fusion.Files PutFiles service. It returns
        /// ErrorInParams before any network call when configuration, file area or file name is
        /// missing. It returns Failed when no reply arrives or the reply carries a nonzero error
        /// code, and Success otherwise.
        /// </summary>
        private UploadCode _SaveFile()
        {
            if ((Evvilix.eShop.Web.Base.Domain.Configuration == null) || (Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration == null))
            {
                return UploadCode.ErrorInParams;
            }
            if ((m_fileArea == null) || (m_fileArea.Length == 0))
            {
                return UploadCode.ErrorInParams;
            }
            if ((m_fileName == null) || (m_fileName.Length == 0))
            {
                return UploadCode.ErrorInParams;
            }

            HttpPostedFile    uploadFile;
            int               fileLength;

            // Only the first posted file is sent. Page_Load calls this only when
            // Request.Files.Count is above zero, so index 0 exists.
            uploadFile = Request.Files[0];
            fileLength = uploadFile.ContentLength;

            // The shared domain client is cast to FusionClient; the cast throws if it holds
            // another type.
            Evvilix.Fusion.Lib.FusionClient client = (Evvilix.Fusion.Lib.FusionClient)Evvilix.eShop.Web.Base.Domain.eShopClient;

            IMessage requestMsg = client.CreateRequestMessage("Fusion.Files", "PutFiles");

            // The repository comes from the general configuration that was checked for null at the
            // top of the method.
            requestMsg.Body["repository"] = Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.Repository;
           requestMsg.Body["filearea"]   = m_fileArea;

            requestMsg.Attachments = new MessageAttachments();
            // Path.GetFileName strips any directory part from the client-side file name. The name
            // to store under travels separately as the name attribute.
            StreamAttachment attach = new StreamAttachment(Path.GetFileName(uploadFile.FileName), uploadFile.InputStream, true);
            attach["name"] = m_fileName;
            // doctype is attached only when non-empty, so an absent parameter sends no attribute
            // rather than an empty one.
            if ((m_docType != null) && (m_docType.Length > 0))
            {
                 attach["doctype"] = m_docType;
            }

            String lastUpdateby;

            // lastupdateby is attached only when a web user exists and bdGetString(1301) returns a
            // non-empty string for it.
            if (Evvilix.eShop.Web.Base.Domain.MainClass.Library.WebUser != null)
            {
                lastUpdateby = Evvilix.eShop.Web.Base.Domain.MainClass.Library.WebUser.bdGetString(1301);
                if ((lastUpdateby != null) && (lastUpdateby.Length > 0))
                {
                    attach["lastupdateby"] = lastUpdateby;
                }
            }
            requestMsg.Attachments.AddAttachment(attach);

            // Blocks for up to 60000 ms, which is 60 seconds. A null result is treated as Failed
            // below.
            IMessage responseMsg = client.SendRequestMessage(requestMsg, 60000);
           

            if (responseMsg != null)
            {
                if (responseMsg.Head.ErrorCode == 0)
                {
                    // After a successful upload of a file that Utils.IsTemplate matches, the
                    // administrator configuration is saved through the session, with false passed.
                    if (Utils.IsTemplate(uploadFile.FileName))
                    {
                        Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    }
                    return UploadCode.Success;
                }
                else
                {
                    return UploadCode.Failed;
                }
            }
            else
            {
                return UploadCode.Failed;
            }
        }


        /// <summary>
        /// Sends the first posted file to the eShop.License SaveLicenseFile service with no
        /// parameter checks and no extra attributes. Each failure is logged, either with the
        /// reply's error message or with a no-response note, and returns Failed.
        /// </summary>
        private UploadCode _SaveLicenseFile()
        {
            HttpPostedFile    uploadFile;
            int fileLength;

            uploadFile = Request.Files[0];
            fileLength = uploadFile.ContentLength;

            Evvilix.Fusion.Lib.FusionClient client = (Evvilix.Fusion.Lib.FusionClient)Evvilix.eShop.Web.Base.Domain.eShopClient;

            IMessage requestMsg  = client.CreateRequestMessage("eShop.License", "SaveLicenseFile");
            requestMsg.Attachments = new MessageAttachments();
            StreamAttachment attach = new StreamAttachment(Path.GetFileName(uploadFile.FileName), uploadFile.InputStream, true);
            requestMsg.Attachments.AddAttachment(attach);

            IMessage responseMsg = client.SendRequestMessage(requestMsg, 60000);
            

            if (responseMsg != null)
            {
                if (responseMsg.Head.ErrorCode == 0)
                {
                    return UploadCode.Success;
                }
                else
                {
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Exception, "License upload failed.", responseMsg.Head.ErrorMessage);
                    return UploadCode.Failed;
                }
            }
            else
            {
                Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Exception, "License upload failed.", "No response from Application Server");
                return UploadCode.Failed;
            }
        }



        /// <summary>
        /// Ends the request with a script that reports to the parent window. If the parent has an
        /// itemselected element, that element gets the file name and the parent's PageNav form is
        /// submitted. Otherwise the parent URL gets itemselected and uploadcode replaced or
        /// appended, and is reloaded. Example: href 'x.aspx?a=1', file 'logo.gif' and Success give
        /// 'x.aspx?a=1&amp;itemselected=logo.gif&amp;uploadcode=0'.
        /// </summary>
        private void _SubmitParent(UploadCode errorCode)
        {
            System.Text.StringBuilder returnStr = new System.Text.StringBuilder();
            // The name is encoded as JavaScript string content because it is placed inside
            // single-quoted script literals below.
            string jsFileName = HttpUtility.JavaScriptStringEncode(m_fileName);

            returnStr.Append("<script language=\"javascript\">\n");
            returnStr.Append("var oSel = parent.document.getElementById('itemselected');\n");
            returnStr.Append("if (oSel) {\n");
            returnStr.Append("   oSel.value = '" + jsFileName + "';\n");
            returnStr.Append("   parent.document.PageNav.submit();\n");
            returnStr.Append("}\n");
            returnStr.Append("else {\n");
            returnStr.Append("   var href = parent.location.href;\n");
            returnStr.Append("   if (href.match(/itemselected=/))\n");
            returnStr.Append("      href = href.replace(/itemselected=[^&]*/g, 'itemselected=" + jsFileName + "');\n");
            returnStr.Append("   else\n");
            returnStr.Append("      href += '&itemselected=" + jsFileName + "';\n");
            returnStr.Append("   if (href.match(/uploadcode=/))\n");
            returnStr.Append("      href = href.replace(/uploadcode=[^&]*/g, 'uploadcode=" + (int) errorCode + "');\n");
            returnStr.Append("   else\n");
            returnStr.Append("      href += '&uploadcode=" + (int) errorCode + "';\n");
            returnStr.Append("   parent.location.href = href;\n");
            returnStr.Append("}\n");

            returnStr.Append("</script>");

            // Clear drops any output already buffered. End stops processing, so no page markup
            // follows the script and nothing after the _SubmitParent call in Page_Load runs.
            Response.Clear();
            Response.Write(returnStr.ToString());
            Response.End();
        }
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Runs before any request parameter is read or any file is handled.
            BuildHtmlElement.ValidateLoggedOnUser();

            m_fileArea = Request.Params.Get("filearea");
            m_fileName = Request.Params.Get("filename");
            m_docType  = Request.Params.Get("doctype");

            // The name box is editable only when no filename parameter was given, so a name fixed
            // by the caller cannot be changed in the form.
            if (String.IsNullOrEmpty(m_fileName))
            {
                NewFileName.Disabled = false;
            }
            else
            {
                NewFileName.Disabled = true;
            }

            // A non-empty newfilename overrides filename and becomes the name stored and shown.
            string newFileNameIfEmpty = Request.Params.Get("newfilename");
            if (!String.IsNullOrEmpty(newFileNameIfEmpty))
            {
                m_fileName = newFileNameIfEmpty;
            }

            if (m_fileName != null)
            {
                NewFileName.Value = m_fileName;
            }
            
            // This flag decides whether Prefix gets the client name or stays empty.
            bool updateFileName = Evvilix.Sys.Lib.Convert.ObjectExtension.Convert<bool>(Request.Params.Get("updatefilename"), true, null);

            if ((Evvilix.eShop.Web.Base.Domain.Configuration != null) && (Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration != null) && updateFileName )
            {
                m_prefixName = Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.Client + "_";
                // Removes the characters " / \ * ? < > | and :. For example, client 'A:B' gives
                // 'A:B_' and then 'AB_'.
                m_prefixName = System.Text.RegularExpressions.Regex.Replace(m_prefixName, "[\"/\\\\*?<>|:]", "");
            }
            else
            {
                m_prefixName = String.Empty;
            }

            // A plain page view saves nothing. With a posted file, the general path needs both
            // filearea and the final file name. Otherwise the license path runs only if license
            // converts to true. If neither applies, the page renders normally.
            if (Request.Files.Count > 0)
            {
                if (! string.IsNullOrEmpty(m_fileArea) && !string.IsNullOrEmpty(m_fileName))
                {
                    UploadCode uploadResult = _SaveFile();
                    _SubmitParent(uploadResult);
                }
                else if (Evvilix.Sys.Lib.Convert.ObjectExtension.Convert<bool>(Request.Params.Get("license")))
                {
                    UploadCode uploadResult = _SaveLicenseFile();
                    _SubmitParent(uploadResult);
                }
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

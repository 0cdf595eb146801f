/*
 * Fetches one file from the application server and shows its text inside a PRE block in lblData.
 * After the login and input checks, _BuildHtml sends a GetFiles request to Fusion.Files with the
 * file name, file area and configured repository. It then converts the first attachment to a
 * string according to its content type. No reply, a server error code or a read failure is
 * reported as an alert script in lblData.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Log;
using Evvilix.Fusion.Lib;
using System.IO;
using Evvilix.Sys;
using System.Text;


namespace Evvilix.eShop.Web.Admin
{
	public class SUP_ShowFiles : System.Web.UI.Page 
	{
		protected System.Web.UI.WebControls.Label lblData;
		
		protected void Page_Load(object sender, System.EventArgs e) 
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();

			try
			{
				_BuildHtml();
			}
			catch (Exception ex1)
			{
				lblData.Text = "Cannot load file: Error occured: " + HttpUtility.HtmlEncode(ex1.Message);
			}
		}

		private void _BuildHtml()
		{
			string strFileName = Request["filetoopen"];
			string strFileArea = Request["filearea"];
			// Both query values are required; if either is missing, control falls through to the
			// invalid-parameter message at the end.
			if ((strFileName != null) && (strFileArea != null))
			{
				IMessageBody body;
				body = new MessageBody();

				body["files"] = strFileName;
				body["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
				body["filearea"] = strFileArea;

				IMessage responseMessage = Domain.eShopClient.SendRequestMessage(body, "Fusion.Files", "GetFiles", 5000);
				// A null reply is treated as no answer from the server: the alert is shown, the
				// error is logged and nothing else is rendered.
				if(responseMessage == null)
				{
					lblData.Text += "<script>alert('No response from Application Server, maybee the connection timed out');</SCRIPT>";
					Logging.Log(LogContent.Error,"No response from Application Server, maybee the connection timed out", "FileArea: null Document: null");
					return;
				}
				else
				{
					// Any nonzero error code stops processing; code and message are
					// JavaScript-string-encoded because they sit inside a quoted alert argument.
					if(responseMessage.Head.ErrorCode != 0)
					{
						lblData.Text += "<script>alert('Error recived from Application Server, \\ncode:\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(responseMessage.Head.ErrorCode)) + "\" \\nmessage:\"" + HttpUtility.JavaScriptStringEncode(responseMessage.Head.ErrorMessage) + "\"');</SCRIPT>";
						Logging.Log(LogContent.Error,"Error recived from Application Server, \\ncode:'" + responseMessage.Head.ErrorCode + "' \\nmessage:'" + responseMessage.Head.ErrorMessage + "'", "FileArea: null Document: null");
						return;
					}
					string content = "";
					try
					{
						int i = 0;
						// Only the first attachment is read; one that is not a FileAttachment
						// leaves content empty.
						FileAttachment att = responseMessage.Attachments[i] as FileAttachment;
						if(att != null)
						{
							// Each content type carries Content in a different form: xml holds a
							// UTF-8 byte array, videofile a path string opened as a file,
							// plaintext a Stream and html a ready string; other types leave
							// content empty.
							switch (att.ContentType)
							{
									case AttachmentContentType.xml: //xml
										content = System.Text.Encoding.UTF8.GetString((byte[])att.Content);
										break;
									
									case AttachmentContentType.videofile:
										try
										{
											// The true argument lets StreamReader detect the
											// encoding from a byte order mark and otherwise use
											// the default encoding.
											using (TextReader tr = new StreamReader((string)att.Content, System.Text.Encoding.Default, true))
											{// true = detectEncoding
												content = tr.ReadToEnd();
											}
										}
										catch (Exception error)
										{
											lblData.Text += "<SCRIPT>alert('Error opening the received file. The file content is invalid\\n\\nThis occurred: " + HttpUtility.JavaScriptStringEncode(error.Message) + "');</SCRIPT>";
										}
										break;

									case AttachmentContentType.plaintext:
										using (TextReader tr = new StreamReader((Stream)att.Content, System.Text.Encoding.Default, true))
										{// true = detectEncoding
											content = tr.ReadToEnd();
										}
										break;

									case AttachmentContentType.html: //text
										content = (string)att.Content;
										break;

									default:
										break;
							}
						}
					}
					catch(Exception ex1)
					{
						lblData.Text += "<script>alert('Exception occured: " + HttpUtility.JavaScriptStringEncode(ex1.Message) + "');</script>";
					}
					// Angle brackets are escaped so the file's text shows literally instead of
					// being parsed as markup; for example <b> becomes &lt;b&gt;.
					content = content.Replace("<", "&lt;");
					content = content.Replace(">", "&gt;");

					lblData.Text = "<PRE>";
					lblData.Text += content;
					lblData.Text += "</PRE>";
					return;
				}
			}
			lblData.Text = "No valid input parameters. Cannot display file...";
		}

		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// This call is required by the Web Form Designer.
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

	}
}

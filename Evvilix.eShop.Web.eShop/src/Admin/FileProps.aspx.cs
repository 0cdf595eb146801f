/*
 * An ASP.NET admin page that shows the properties of one file in a remote file repository, lets an
 * administrator edit them, and accepts a new or replacement upload. Each request runs Initialize
 * to read the request parameters. Page_Load then acts on the "action" value: it saves either an
 * uploaded file (SaveFile) or only the metadata (SaveFileInfo). Then, except for a "new" request
 * without a file, it reloads the stored properties with LoadFileInfo. For images, LoadToCache
 * copies the content into a persistent cache to get a preview link. The whole form is then built
 * as one HTML string in one of two layouts. Status text passes between these steps through
 * m_actionInfo and m_actionError, and a later assignment replaces an earlier one.
 */
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Web.Base;
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Web Forms code-behind; all the fields below hold per-request state, filled by Initialize and
	/// the save and load helpers, then read while Page_Load renders the HTML.
	/// </summary>
	public class FileProperties : System.Web.UI.Page
	{
		/// <summary>
		/// Receives the generated script block, but only in the "fulledit" and "normaledit"
		/// layouts.
		/// </summary>
		protected System.Web.UI.WebControls.Literal cntScript;
		/// <summary>
		/// Receives the complete form markup built at the end of Page_Load.
		/// </summary>
		protected System.Web.UI.WebControls.Literal pageContent;

		/// <summary>
		/// Set in Initialize: PopupFileManager.css for the two edit modes, PopupFileSelect.css for
		/// every other view mode.
		/// </summary>
		public string CssFile { get; private set; }
		/// <summary>
		/// Page_Load searches this as a plain substring, so an extension counts as an image when it
		/// occurs anywhere in the string, e.g. ".png" is found at index 5.
		/// </summary>
		public const string ImageExtensions = ".jpg|.png|.jpeg|.gif|.bmp|.tif|.tiff";
		/// <summary>
		/// Stays empty except in the simple layout, where Page_Load sets it to "popupbody".
		/// </summary>
		public string BodyId
		{
			get { return m_bodyId; }
		}

		/// <summary>
		/// Width of the label column in the rows of the edit layouts that set an explicit width.
		/// </summary>
		private const string ColumnWidth1 = "125px";
		private string				m_bodyId = "";
		private string				m_actionError;
		private string				m_actionInfo;
		private bool				m_enImageRef = false;
		private string				m_fileArea;
		private string				m_fileName;
		private bool				m_isEditable = false;
		/// <summary>
		/// Ends up as "save", "new" or any other value, which Page_Load treats as a plain load.
		/// </summary>
		private string				m_thisAction;
		/// <summary>
		/// Path plus query string, so posting the form back keeps every query parameter of the
		/// current request.
		/// </summary>
		private string				m_thisUrl;
		/// <summary>
		/// Lowercased; "fulledit" and "normaledit" select the edit layout, anything else the simple
		/// read-only layout.
		/// </summary>
		private string				m_viewMode;
		/// <summary>
		/// Passed on to the upload popup URL in the edit layouts.
		/// </summary>
		private bool				m_updateFileName = true;

		#region Private methods
		/// <summary>
		/// Method Initialize
		/// </summary>
		private bool Initialize()
		{
			m_thisUrl		= Request.Url.PathAndQuery;
			m_thisAction	= Request.Params.Get("action");
			// A missing parameter becomes an empty string, so ToLower cannot fail and the
			// view-mode switches fall to their default branch.
			m_viewMode		= (Request.Params.Get("viewmode") ?? "").ToLower();
			m_fileArea	= Request.Params.Get("filearea");
			m_fileName	= Request.Params.Get("filename");

			// This check uses only the "filename" parameter and runs before "fname" is read. With
			// no "filename" but fname=a.jpg, the action is forced to "new" while the name becomes
			// whatever DataValidation.IsNull yields.
			if (string.IsNullOrEmpty(m_fileName))
			{
				m_thisAction = "new";
			}

			string tmpValue	= Request.Params.Get("fname");
			// The "fname" parameter is combined with the earlier name through
			// DataValidation.IsNull, after the "new" decision above, so it cannot undo that
			// choice.
			m_fileName	= DataValidation.IsNull(tmpValue, m_fileName);

			tmpValue		= Request.Params.Get("iseditable");
			m_isEditable	= DataValidation.IsEnabled(tmpValue);

			tmpValue		= Request.Params.Get("hasimgref");
			m_enImageRef	= DataValidation.IsEnabled(tmpValue);

			switch (m_viewMode)
			{
				case "fulledit" :
				case "normaledit" : 
					CssFile = "PopupFileManager.css";
					break;
				default :
					CssFile = "PopupFileSelect.css";
					break;
			}



			// The field's initial true is always replaced here by whatever
			// DataValidation.IsEnabled returns for the parameter.
			tmpValue			= Request.Params.Get("updatefilename");
			m_updateFileName	= DataValidation.IsEnabled(tmpValue);

			// Always returns true; Page_Load does not look at the result.
			return true;
		}

		/// <summary>
		/// Method LoadFileInfo
		/// </summary>
		private IMessage LoadFileInfo(string fileName)
		{
			// Each guard records its reason in m_actionError and returns null, which Page_Load
			// treats as "no details", leaving every property blank.
			if (Domain.Configuration == null || Domain.Configuration.GeneralConfiguration == null)
			{
				m_actionError = "No configuration found";
				return null;
			}

			if (string.IsNullOrEmpty(m_fileArea))
			{
				m_actionError = "No filearea specfied";
				return null;
			}

			if (string.IsNullOrEmpty(fileName))
			{
				m_actionError = "No file specified";
				return null;
			}


			// The request carries the single file name under "names"; the reply's body is expected
			// to hold a "files" DataTable.
			IMessageBody requestBody	= new MessageBody();
			requestBody["repository"]	= Domain.Configuration.GeneralConfiguration.Repository;
			requestBody["filearea"]		= m_fileArea;
			requestBody["names"]		= fileName;

			// Sends a "GetFileList" request to the "Fusion.Files" service with a timeout argument
			// of 3000; the result can be null, which Page_Load checks.
			return Domain.eShopClient.SendRequestMessage(requestBody, "Fusion.Files", "GetFileList", 3000);
		}

		/// <summary>
		/// Method SaveFileInfo
		/// </summary>
		private bool SaveFileInfo(string fileName)
		{
			// Same guards as LoadFileInfo, but the result here is false instead of null.
			if (Domain.Configuration == null || Domain.Configuration.GeneralConfiguration == null)
			{
				m_actionError = "No configuration found";
				return false;
			}

			if (string.IsNullOrEmpty(m_fileArea))
			{
				m_actionError = "No filearea specified";
				return false;
			}

			if (string.IsNullOrEmpty(fileName))
			{
				m_actionError = "No file specified";
				return false;
			}

			// A "PutFiles" request whose single ByteAttachment carries only the metadata
			// properties set below; no posted file content is read here.
			IMessage requestMessage					= Domain.eShopClient.CreateRequestMessage("Fusion.Files", "PutFiles");
			requestMessage.Body["repository"]		= Domain.Configuration.GeneralConfiguration.Repository;
			requestMessage.Body["filearea"]			= m_fileArea;

			requestMessage.Attachments				= new MessageAttachments();

			ByteAttachment attachment				= new ByteAttachment();
			attachment["name"]						= fileName;

			string value							= Request.Params.Get("enabled");
			// Status is written only in "fulledit", the only layout that renders the checkbox. A
			// browser omits an unchecked checkbox from the post, so checked gives 0 and unchecked
			// gives 1, matching the rendering, which checks the box unless the status is 1.
			if (m_viewMode == "fulledit")
			{
				if (value!= null && value == "on")
					attachment["status"]				= 0;
				else
					attachment["status"]				= 1;
			}

			value									= Request.Params.Get("doctype");
			if (value != null && m_viewMode == "fulledit")
				attachment["doctype"]				= value;

			// Only parameters present in the post are copied, so a field the current layout does
			// not render is left out of the attachment rather than sent as empty.
			value									= Request.Params.Get("title");
			if (value != null)
				attachment["title"]					= value;

			value									= Request.Params.Get("author");
			if (value != null)
				attachment["author"]				= value;

			value									= Request.Params.Get("subject");
			if (value != null)
				attachment["subjects"]				= value;

			value									= Request.Params.Get("description");
			if (value != null)
				attachment["description"]			= value;

			value									= Request.Params.Get("abstract");
			if (value != null)
				attachment["abstract"]				= value;

			value									= Request.Params.Get("docgroups");
			if (value != null)
				attachment["docgroup"]				= value;

			// Turns the free-text language list into a ";"-separated list of culture names. Each
			// defined culture matches when the text contains, case-insensitively, either its
			// display name or its name. E.g. "English; nb-NO", with cultures en-GB shown as
			// "English" and nb-NO, gives "en-GB;nb-NO". An empty text still sends an empty
			// "cultures" value.
			value									= Request.Params.Get("cultures");
			if (value != null)
			{
				string culture						= "";
				if (value.Length > 0)
				{
					foreach (Culture definedCulture in Domain.Site.Cultures)
					{
						// The display name is taken in the site's default culture, falling back to
						// GetText(null, null) when that is empty; Page_Load uses the same lookup
						// to render the list.
						string langName				= definedCulture.Text.TextValues.GetText(Domain.Site.DefaultCulture);
						if (string.IsNullOrEmpty(langName))
						{
							langName				= definedCulture.Text.TextValues.GetText(null, null);
						}

						if (value.ToLower().IndexOf(langName.ToLower()) >= 0 || value.ToLower().IndexOf(definedCulture.Name.ToLower()) >= 0)
						{
							if (culture.Length > 0)
							{
								culture			+= ";";
							}
							culture				+= definedCulture.Name;
						}
					}
				}
		
				attachment["cultures"]				= culture;
			}

			value									= Request.Params.Get("imageref");
			if (value != null)
				attachment["imageref"]				= value;

			// The last-updated-by value is sent only when a web user is present and has a
			// non-empty login ID.
			if (Domain.MainClass.Library.WebUser != null)
			{
				string user							= Domain.MainClass.Library.WebUser.bdGetString((int)Evvilix.eShop.Lib.WebUserFields.LoginID);
				if (!string.IsNullOrEmpty(user) )
					attachment["lastupdateby"]			= user;
			}

			requestMessage.Attachments.AddAttachment(attachment);

			// Sent with a timeout argument of 5000. A null reply and a non-zero error code both
			// fail, with the server's message preferred when it has one.
			IMessage resultMessage					= Domain.eShopClient.SendRequestMessage(requestMessage, 5000);
			if (resultMessage != null)
			{
				if (resultMessage.Head.ErrorCode == 0)
				{
					m_actionInfo					= "File uploaded";
				}
				else
				{
					if (resultMessage.Head.ErrorMessage.Length > 0)
					{
						m_actionError				= resultMessage.Head.ErrorMessage;
						return false;
					}
					else
					{
						m_actionError				= "Upload failed";
						return false;
					}
				}
			}
			else
			{
				m_actionError						= "Upload failed";
				return false;
			}

			// On success this replaces the "File uploaded" text set above, so the page shows
			// "Changes saved. ".
			m_actionInfo							= "Changes saved. ";
			return true;
		}

		/// <summary>
		/// Method SaveFile
		/// </summary>
		private bool SaveFile(string fileName)
		{
			if (Domain.Configuration == null || Domain.Configuration.GeneralConfiguration == null)
			{
				m_actionError = "No configuration found";
				return false;
			}

			if (string.IsNullOrEmpty(m_fileArea))
			{
				m_actionError = "No filearea specified";
				return false;
			}

			if (string.IsNullOrEmpty(fileName))
			{
				m_actionError = "No file specified";
				return false;
			}

			// Needs at least one posted file; only the first one is used, and any others are
			// ignored.
			if (Request.Files.Count == 0)
			{
				m_actionError = "No file uploaded";
				return false;
			}

			HttpPostedFile postedFile				= Request.Files[0];

			IMessage requestMessage					= Domain.eShopClient.CreateRequestMessage("Fusion.Files", "PutFiles");
			requestMessage.Body["repository"]		= Domain.Configuration.GeneralConfiguration.Repository;
			requestMessage.Body["filearea"]			= m_fileArea;

			requestMessage.Attachments				= new MessageAttachments();

			// Path.GetFileName drops any directory part the client sent with the file name, and
			// the posted input stream becomes the attachment content.
			StreamAttachment attachment				= new StreamAttachment(System.IO.Path.GetFileName(postedFile.FileName), postedFile.InputStream, true);
			// The stored name is the page's file name, not the uploaded file's own name.
			attachment["name"]						= fileName;
			// Unlike SaveFileInfo, every metadata field is always set here, each passed through
			// DataValidation.IsNull.
			attachment["title"]						= DataValidation.IsNull(Request.Params.Get("title"));
			attachment["author"]					= DataValidation.IsNull(Request.Params.Get("author"));
			attachment["subject"]					= DataValidation.IsNull(Request.Params.Get("subject"));
			attachment["description"]				= DataValidation.IsNull(Request.Params.Get("description"));
			attachment["abstract"]					= DataValidation.IsNull(Request.Params.Get("abstract"));
			attachment["documentgroup"]						= DataValidation.IsNull(Request.Params.Get("documentgroup"));
			attachment["imageref"]					= DataValidation.IsNull(Request.Params.Get("imageref"));
			requestMessage.Attachments.AddAttachment(attachment);

			IMessage resultMessage					= Domain.eShopClient.SendRequestMessage(requestMessage, 5000);
			if (resultMessage != null)
			{
				if (resultMessage.Head.ErrorCode == 0)
				{
					// After a successful upload of a file that Utils.IsTemplate accepts, the
					// administrator configuration is saved as well.
					if (Utils.IsTemplate(postedFile.FileName))
					{
						Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
					}

					m_actionInfo					= "File uploaded";
				}
				else
				{
					if (resultMessage.Head.ErrorMessage.Length > 0)
					{
						m_actionError				= resultMessage.Head.ErrorMessage;
						return false;
					}
					else
					{
						m_actionError				= "Upload failed";
						return false;
					}
				}
			}
			else
			{
				m_actionError						= "Upload failed";
				return false;
			}
			// Leaves m_actionInfo as "File uploaded"; Page_Load does not use the return value.
			return true;
		}

		/// <summary>
		/// Fetches one file's content with "GetFiles" and stores it in the persistent cache. It
		/// returns the cached file's path relative to the cache root, or null on any failure or
		/// when the reply has no attachments. Page_Load only calls it with a non-empty name.
		/// </summary>
		private string LoadToCache(string fileName)
		{
			string repository						= Domain.Configuration.GeneralConfiguration.Repository;

			IMessageBody requestMessageBody			= new MessageBody();
			requestMessageBody["repository"]		= repository;
			requestMessageBody["filearea"]			= m_fileArea;
			requestMessageBody["files"]				= fileName;

			IMessage resultMessage					= Domain.eShopClient.SendRequestMessage(requestMessageBody, "Fusion.Files", "GetFiles", 3000);
			if (resultMessage == null)
			{
				// Failures are only logged; the caller sees null and shows no preview.
				Logging.Log(LogContent.Error, "No response from Application Server.", "FileArea: Images, Image: " + fileName);
			}
			else if (resultMessage.Head.ErrorCode != 0)
			{
				Logging.Log(LogContent.Error, "No response from Application Server.", "FileArea: Images, Image: " + fileName);
			}
			else if (resultMessage.Attachments != null && resultMessage.Attachments.AttachmentCount > 0)
			{
				// Only the first attachment of the reply is used.
				FileAttachment fileAttachment		= (FileAttachment) resultMessage.Attachments[0];

				// Put file on web image cache
				PersistentCache cache				= Domain.PersistentCache;
				// The key joins repository and file name, so the same name in two repositories
				// gets separate cache entries.
				string cacheKey						= string.Format("WebImage¤{0}¤{1}", repository, fileName);
				// The entry expires 30 minutes from now, with no sliding expiration.
				string fileLink						= cache.Add(cacheKey, fileAttachment.Content as string, fileAttachment.Name, DateTime.Now.AddMinutes(30), cache.NoSlideExpiration, true);

				if (fileLink != null)
				{
					// Strips the cache root from the stored path. E.g. root "C:\cache\" and link
					// "C:\cache\img\a.jpg" give "img\a.jpg", which Page_Load turns into
					// "../img/a.jpg".
					fileLink						= fileLink.Remove(0, cache.CachePath.Length);
				}

				return fileLink;
			}

			return null;
		}
		#endregion
		
		#region Event handling
		/// <summary>
		/// Method Page_Load
		/// </summary>
		protected void Page_Load(Object sender, System.EventArgs e)
		{
			// Validate login
			BuildHtmlElement.ValidateLoggedOnUser();

			// Must run before the switch, since every field it reads is set here.
			Initialize();
			IMessage responseMessage			= null;

			switch (m_thisAction)
			{
				case "save" :
					// A save with a posted file replaces the content; without one, only the
					// metadata changes.
					if (Request.Files.Count > 0)
					{
						SaveFile(m_fileName);
					}
					else
					{
						// Only modify file
						SaveFileInfo(m_fileName);
					}
					// Reloads after the save whether or not it succeeded, so the form shows what
					// is actually stored.
					responseMessage			= LoadFileInfo(m_fileName);
					break;
				case "new" :
					// "new" needs an upload; without one nothing is loaded and the form renders
					// with empty values.
					if (Request.Files.Count > 0)
					{
						SaveFile(m_fileName);
						responseMessage			= LoadFileInfo(m_fileName);
					}
					else
					{
						m_actionError			= "No file submitted";
					}
					break;
				default :
					// Any other action, including none, only loads and shows the properties.
					responseMessage			= LoadFileInfo(m_fileName);
					break;
			}

			#region UserInfo
			// These defaults are what both layouts render when nothing could be loaded.
			string fileName							= "";
			string fileTitle						= "";
			string fileAuthor						= "";
			string fileSubject						= "";
			string fileDescription					= "";
			string fileAbstract						= "";
			string fileDocumentGroup				= "";
			string fileCultures						= "";
			string fileImageRef						= "";
			string fileSize							= "";
			string fileExtention					= "";
			string fileMime							= "";
			long fileWidth							= 0;
			long fileHeight							= 0;
			string fileCreated						= "";
			string fileCreatedBy					= "";
			string fileLastUpdate					= "";
			string fileLastUpdateBy					= "";
			string fileVersion						= "";
			long fileStatus							= 0;
			string fileDocType						= "";

			string imageLink						= "";
			if (responseMessage != null && responseMessage.Body != null)
			{
				// Only the first row of the "files" table is used.
				DataTable table						= responseMessage.Body["files"] as DataTable;
				if (table != null && table.Rows.Count > 0)
				{
					DataRow row						= table.Rows[0];

					// Each column is read only if the reply contains it; a missing column keeps
					// the default above.
					if (table.Columns.IndexOf("Name") > -1)
						fileName					= row["Name"].ToString();

					if (table.Columns.IndexOf("Title") > -1)
						fileTitle					= row["Title"].ToString();

					if (table.Columns.IndexOf("Author") > -1)
						fileAuthor					= row["Author"].ToString();

					if (table.Columns.IndexOf("Subject") > -1)
						fileSubject					= row["Subject"].ToString();

					if (table.Columns.IndexOf("Description") > -1)
						fileDescription				= row["Description"].ToString();

					if (table.Columns.IndexOf("Abstract") > -1)
						fileAbstract				= row["Abstract"].ToString();

					if (table.Columns.IndexOf("DocumentGroup") > -1)
						fileDocumentGroup			= row["DocumentGroup"].ToString();

					if (table.Columns.IndexOf("Cultures") > -1)
						fileCultures				= row["Cultures"].ToString();

					if (table.Columns.IndexOf("ImageRef") > -1)
						fileImageRef				= row["ImageRef"].ToString();

					if (table.Columns.IndexOf("Size") > -1)
						fileSize					= row["Size"].ToString();

					if (table.Columns.IndexOf("Extension") > -1)
						fileExtention				= row["Extension"].ToString();

					if (table.Columns.IndexOf("MimeType") > -1)
						fileMime					= row["MimeType"].ToString();

					if (table.Columns.IndexOf("Width") > -1)
						fileWidth					= Convert.ToInt64(row["Width"]);

					if (table.Columns.IndexOf("Height") > -1)
						fileHeight					= Convert.ToInt64(row["Height"]);

					if (table.Columns.IndexOf("Created") > -1)
						fileCreated					= row["Created"].ToString();

					if (table.Columns.IndexOf("CreatedBy") > -1)
						fileCreatedBy				= row["CreatedBy"].ToString();

					if (table.Columns.IndexOf("LastUpdate") > -1)
						fileLastUpdate				= row["LastUpdate"].ToString();

					if (table.Columns.IndexOf("LastUpdateBy") > -1)
						fileLastUpdateBy			= row["LastUpdateBy"].ToString();

					if (table.Columns.IndexOf("Version") > -1)
						fileVersion					= row["Version"].ToString();

					if (table.Columns.IndexOf("Status") > -1)
						fileStatus					= Convert.ToInt64(row["Status"]);

					if (table.Columns.IndexOf("DocumentType") > -1)
						fileDocType					= row["DocumentType"].ToString();
				}
				else
				{
					// An empty result table replaces any earlier error text with this one.
					m_actionError					= "No file found on fusion";
				}
			}

			// A file counts as an image when its MIME type contains "image/" or its extension
			// occurs in ImageExtensions; only then is a preview link fetched.
			if (fileMime.IndexOf("image/") > -1 || ImageExtensions.IndexOf(fileExtention) > -1)
			{
				if (fileName.Length > 0)
				{		
					string previewValue			= LoadToCache(fileName);
					if (!string.IsNullOrEmpty(previewValue))
					{
						// Backslashes become URL slashes, and "../" makes the link relative to the
						// folder above this page.
						previewValue			= "../" + previewValue.Replace(@"\", "/");
						imageLink				= previewValue;
					}
				}
			}
			#endregion

			#region Build Html
			StringBuilder pageBody					= new StringBuilder();			//Generate the page content

			// Build the form
			pageBody.Append("<form id=\"detailsform\" name=\"detailsform\" method=\"post\" action=\"");
			// The post-back target is the current URL, attribute-encoded because it is placed
			// inside a quoted HTML attribute.
			pageBody.Append(HttpUtility.HtmlAttributeEncode(m_thisUrl));
			pageBody.Append("\" enctype=\"multipart/form-data\">");
			// Empty when rendered; whatever value the browser posts back decides the branch of the
			// action switch on the next request.
			pageBody.Append("<input type=\"hidden\" name=\"action\" id=\"action\" value=\"\" />\n");

			switch (m_viewMode)
			{
				case "fulledit" :
				case "normaledit" :
					// Script section
					StringBuilder functionBody			= new StringBuilder();

					functionBody.Append("<script language=\"javascript\">");
					functionBody.Append("function ActionDownload() {\n");
					functionBody.Append("var url = 'FileDownload.aspx?filearea=");
					// Values are URL-encoded for the query string and then JavaScript-encoded
					// because they sit inside a single-quoted script literal.
					functionBody.Append(HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(m_fileArea)));
					functionBody.Append("&filename=");
					// The download uses the name returned by the server, while the upload below
					// uses the name from the request.
					functionBody.Append(HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(fileName)));
					functionBody.Append("';\n");
					functionBody.Append("document.location.href = url;");
					functionBody.Append("}\n");

					functionBody.Append("function ActionUpload() {\n");
					functionBody.Append("CreatePopupIFrame('fileupload', 'Upload file', 'FileUpload.aspx?filearea=");
					functionBody.Append(HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(m_fileArea)));
					functionBody.Append("&filename=");
					functionBody.Append(HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(m_fileName)));
					functionBody.Append("&updatefilename=");
					// Appending a bool writes "True" or "False".
					functionBody.Append(m_updateFileName);
					functionBody.Append("', 300, 200);\n");
					functionBody.Append("}\n");
					functionBody.Append("</script>");
				
					cntScript.Text						= functionBody.ToString();
					
					//Generate the edit content
					pageBody.Append("<table width=\"100%\" height=\"100%\">\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td class=\"fmProperties\" rowspan=\"3\" width=\"475\">\n");
					// Documet attributes
					pageBody.Append("<table width=\"100%\">\n");

					// The Enabled checkbox appears only in "fulledit" and is checked unless the
					// stored status is 1, the value SaveFileInfo writes for unchecked.
					if (m_viewMode == "fulledit")
					{
						pageBody.Append("<tr>\n");
						pageBody.Append("<td width=\"");pageBody.Append(ColumnWidth1);pageBody.Append("\">");
						pageBody.Append("Enabled");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						pageBody.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
						if (fileStatus != 1)
							pageBody.Append(" checked=\"true\"");
						pageBody.Append(" />");
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");
					}

					pageBody.Append("<tr>\n");
					pageBody.Append("<td width=\"");pageBody.Append(ColumnWidth1);pageBody.Append("\">");
					pageBody.Append("Name");
					pageBody.Append("</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(BuildControl.InputBoxRO("name", fileName));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					if (m_viewMode == "fulledit")
					{
						pageBody.Append("<tr>\n");
						pageBody.Append("<td width=\"");pageBody.Append(ColumnWidth1);pageBody.Append("\">");
						pageBody.Append("Document type");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						pageBody.Append("<select id=\"doctype\" name=\"doctype\" class=\"");
						pageBody.Append("ADInputNormal");
						pageBody.Append("\">");
						pageBody.Append("<option value=\"file\"");
						if (fileDocType == "file")
							pageBody.Append(" selected=\"true\"");
						pageBody.Append(">File</option>");
						pageBody.Append("<option value=\"text\"");
						if (fileDocType == "text")
							pageBody.Append(" selected=\"true\"");
						pageBody.Append(">Text</option>");
						pageBody.Append("</select>");
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");
					}

					pageBody.Append("<tr>\n");
					pageBody.Append("<td>");
					pageBody.Append("Title");
					pageBody.Append("</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(BuildControl.LargeTextEdit("title", fileTitle));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					pageBody.Append("<tr>\n");
					pageBody.Append("<td>");
					pageBody.Append("Author");
					pageBody.Append("</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(BuildControl.InputBox("author", fileAuthor));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>");
					pageBody.Append("Subject");
					pageBody.Append("</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(BuildControl.LargeTextEdit("subject", fileSubject));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					pageBody.Append("<tr>\n");
					pageBody.Append("<td>");
					pageBody.Append("Description");
					pageBody.Append("</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(BuildControl.LargeTextEdit3L("description", fileDescription));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					if (m_viewMode == "fulledit")
					{
						pageBody.Append("<tr>\n");
						pageBody.Append("<td>");
						pageBody.Append("Abstract");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						pageBody.Append(BuildControl.LargeTextEdit3L("abstract", fileAbstract));
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");

						pageBody.Append("<tr>\n");
						pageBody.Append("<td>");
						pageBody.Append("Document groups");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						pageBody.Append(BuildControl.DocumentGroups("docgroups", fileDocumentGroup));
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");

						pageBody.Append("<tr>\n");
						pageBody.Append("<td>");
						pageBody.Append("Languages");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						// The reverse of the mapping in SaveFileInfo: stored culture names become
						// display names where one exists. E.g. a stored "en-GB" shown as "English"
						// is listed as "English", while a culture with no display name is listed
						// by its name.
						string culture							= "";
						foreach (Culture definedCulture in Domain.Site.Cultures)
						{
							string langName						= definedCulture.Text.TextValues.GetText(Domain.Site.DefaultCulture);
							if (string.IsNullOrEmpty(langName))
							{
								langName						= definedCulture.Text.TextValues.GetText(null, null);
							}

							if (fileCultures.ToLower().IndexOf(langName.ToLower()) >= 0 || fileCultures.ToLower().IndexOf(definedCulture.Name.ToLower()) >= 0)
							{
								if (culture.Length > 0)
								{
									culture			+= ";";
								}

								if (langName.Length > 0)
								{
									culture			+= langName;
								}
								else
								{
									culture			+= definedCulture.Name;
								}
							}
						}
			
						pageBody.Append(BuildControl.Cultures("cultures", culture));
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");

						pageBody.Append("<tr>\n");
						pageBody.Append("<td>");
						pageBody.Append("Image reference");
						pageBody.Append("</td>\n");
						pageBody.Append("<td>");
						pageBody.Append(BuildControl.FileSelect("imageref", "Documents", fileImageRef, "image"));
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");
					}

					pageBody.Append("<tr>\n");
					pageBody.Append("<td>&nbsp;</td>\n");
					pageBody.Append("<td>");
					// Posts through the ActionSave script function.
					pageBody.Append(BuildControl.SaveButton("save", "Save image information", "JavaScript:ActionSave();"));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					pageBody.Append("<tr>\n");
					pageBody.Append("<td colspan=\"2\">");
					// Both the info and the error message can appear together; both are
					// HTML-encoded.
					if (!string.IsNullOrEmpty(m_actionInfo))
					{
						pageBody.Append("<span class=\"ActionInfo\">");
						pageBody.Append(HttpUtility.HtmlEncode(m_actionInfo));
						pageBody.Append("</span>");
					}
					if (!string.IsNullOrEmpty(m_actionError))
					{
						pageBody.Append("<span class=\"ActionError\">");
						pageBody.Append(HttpUtility.HtmlEncode(m_actionError));
						pageBody.Append("</span>");
					}

					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("</table>\n");
					pageBody.Append("</td>\n");
					// End Document attributes
					
					// Visualization
					double factorHeight						= 1.0;
					if (fileWidth > 250)
						factorHeight						= Convert.ToDouble(250) / Convert.ToDouble(fileWidth);

					if (fileHeight > 200 && Convert.ToDouble(200) / Convert.ToDouble(fileHeight) < factorHeight)
						factorHeight						= Convert.ToDouble(200) / Convert.ToDouble(fileHeight);

					long previewWidth						= 0;
					long previewHeight						= 0;

					// With factor 1 the original size is used unrounded.
					if (factorHeight != 1)
					{
						previewWidth						= Convert.ToInt64(Math.Round(Convert.ToDouble(fileWidth) * factorHeight, 0));
						previewHeight						= Convert.ToInt64(Math.Round(Convert.ToDouble(fileHeight) * factorHeight, 0));
					}
					else
					{
						previewWidth					= fileWidth;
						previewHeight					= fileHeight;
					}

					pageBody.Append("<td class=\"fmPreview\">\n");
					// For files that are not images imageLink stays empty, so the hidden field,
					// link and image source are empty.
					pageBody.Append("<input type=\"hidden\" id=\"PreviewPicture\" name=\"PreviewPicture\" value =\"");pageBody.Append(HttpUtility.HtmlAttributeEncode(imageLink));
					pageBody.Append("\"/>");
					pageBody.Append("<a target=\"_blank\" href=\"");pageBody.Append(HttpUtility.HtmlAttributeEncode(imageLink));pageBody.Append("\">");
					pageBody.Append("<img id=\"PreviewPic\" name=\"PreviewPic\" src=\"");
					pageBody.Append(HttpUtility.HtmlAttributeEncode(imageLink));
					pageBody.Append("\" width=\"");
					pageBody.Append(previewWidth);
					pageBody.Append("\" height=\"");
					pageBody.Append(previewHeight);
					pageBody.Append("\" />");
					pageBody.Append("</a>");
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
				
					pageBody.Append("<tr>\n");
					pageBody.Append("<td class=\"fmActions\">\n");
					pageBody.Append(BuildControl.UploadButton("upload", null, "JavaScript:ActionUpload();"));
					pageBody.Append(BuildControl.DownloadButton("download", null, "JavaScript:ActionDownload();"));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					pageBody.Append("<tr>\n");
					pageBody.Append("<td class=\"fmAttributes\">\n");
					pageBody.Append("<table width=\"100%\">\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Size</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileSize) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Extention</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileExtention) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Mime type</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileMime) + "</td>\n");
					pageBody.Append("</tr>\n");
					// The dimensions row is shown only when at least one of them is positive.
					if (fileWidth > 0 || fileHeight > 0)
					{
						pageBody.Append("<tr>\n");
						pageBody.Append("<td>Width * Height</td>\n");
						pageBody.Append("<td>" + fileWidth + " * " + fileHeight + "</td>\n");
						pageBody.Append("</tr>\n");
					}
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Created</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileCreated) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Created by</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileCreatedBy) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Last updated</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileLastUpdate) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Last updated by</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileLastUpdateBy) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr>\n");
					pageBody.Append("<td>Version</td>\n");
					pageBody.Append("<td>" + HttpUtility.HtmlEncode(fileVersion) + "</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("</table>\n");
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("</table>\n");
					break;
				// Every view mode other than the two edit modes gets this read-only layout, which
				// has no inputs and sets the body id.
				default :		// We will assume "simpleedit
					m_bodyId							= "popupbody";

					pageBody.Append("<table class=\"properties\" width=\"100%\" height=\"100%\">\n");
					pageBody.Append("<tr class=\"namerow\">\n");
					pageBody.Append("<td height=\"\">Name</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileName));
					if (fileExtention.Length > 0)
						pageBody.Append(" (" + HttpUtility.HtmlEncode(fileExtention) + ")");
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");

					// Visualization
					long bmpWidth							= fileWidth;
					long bmpHeight							= fileHeight;

					double factorWidth						= 1.0;
					// Same scaling rule as the edit layout, with a 450 by 300 box. E.g. 600 by 900
					// gives 450/600 = 0.75, but 300/900 is about 0.333 and smaller, so the preview
					// is 200 by 300.
					if (bmpWidth > 450)
						factorWidth							= Convert.ToDouble(450) / Convert.ToDouble(bmpWidth);

					if (bmpHeight > 300 && Convert.ToDouble(300) / Convert.ToDouble(bmpHeight) < factorWidth)
						factorWidth							= Convert.ToDouble(300) / Convert.ToDouble(bmpHeight);

					// Reuses previewWidth and previewHeight declared in the edit case. C# scopes
					// them to the whole switch block, but they are not assigned on this path, so
					// they must be set here before use.
					previewWidth						= 0;
					previewHeight						= 0;

					if (factorWidth != 1)
					{
						previewWidth						= Convert.ToInt64(Math.Round(Convert.ToDouble(bmpWidth) * factorWidth, 0));
						previewHeight						= Convert.ToInt64(Math.Round(Convert.ToDouble(bmpHeight) * factorWidth, 0));
					}
					else
					{
						previewWidth						= bmpWidth;
						previewHeight						= bmpHeight;
					}
				
					pageBody.Append("<tr>\n");
					pageBody.Append("<td class=\"previewrow\" colspan=\"2\" border=\"1\" height=\"300px\">");
					pageBody.Append("<input type=\"hidden\" id=\"PreviewPicture\" name=\"PreviewPicture\" value =\"");pageBody.Append(HttpUtility.HtmlAttributeEncode(imageLink));
					pageBody.Append("\"/>");
					pageBody.Append("<a target=\"_blank\" href=\"" + HttpUtility.HtmlAttributeEncode(imageLink) + "\">");
					pageBody.Append("<img id=\"PreviewPic\" name=\"PreviewPic\" src=\"");
					pageBody.Append(HttpUtility.HtmlAttributeEncode(imageLink));
					pageBody.Append("\" width=\"");
					pageBody.Append(previewWidth);
					pageBody.Append("\" height=\"");
					pageBody.Append(previewHeight);
					pageBody.Append("\" />");
					pageBody.Append("</a>");
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr class=\"normalrow\">\n");
					pageBody.Append("<td>Title</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileTitle));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr class=\"normalrow\">\n");
					pageBody.Append("<td>Size</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileSize));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					if (fileWidth > 0 || fileHeight > 0)
					{
						pageBody.Append("<tr class=\"normalrow\">\n");
						pageBody.Append("<td>Width * Height</td>\n");
						pageBody.Append("<td>");
						pageBody.Append(fileWidth);
						pageBody.Append(" * ");
						pageBody.Append(fileHeight);
						pageBody.Append("</td>\n");
						pageBody.Append("</tr>\n");
					}
					pageBody.Append("<tr class=\"normalrow\">\n");
					pageBody.Append("<td>Last updated</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileLastUpdate));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr class=\"normalrow\">\n");
					pageBody.Append("<td>Last updated by</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileLastUpdateBy));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("<tr class=\"bottomrow\">\n");
					pageBody.Append("<td>Version</td>\n");
					pageBody.Append("<td>");
					pageBody.Append(HttpUtility.HtmlEncode(fileVersion));
					pageBody.Append("</td>\n");
					pageBody.Append("</tr>\n");
					pageBody.Append("</table>\n");
					break;
			}
			// Closes the form opened before the switch; both layouts sit inside it.
			pageBody.Append("</form>");
			pageContent.Text				= pageBody.ToString();
			#endregion
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent is empty, so this override only defers to the base page's
		/// initialization.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
		///	</summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}

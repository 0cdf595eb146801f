/*
 * Lets editors load, save and upload media for memo texts through MVC actions. Every action first
 * calls VerifyEditorialAccess, which throws unless the session user is in the Editor or
 * Administrators group. Index handles uploads from CKEditor and answers with a small HTML page
 * that runs the editor's callback. LoadFile and Save both pass the MemoFile through
 * VerifyLanguages, so the JSON returned has a text for each enabled site culture. Save clears both
 * domain caches after writing, so that later reads see the new text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Async;
using System.IO;
using Evvilix.eShop.Web.Base;
using Plugin.ProductInfoEditor;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Services;
using System.Net.Mail;

namespace Plugin.ProductInfoEditor.Controllers {
	[RoutePrefix("ProductInfoEditor")]
	public class ProductInfoEditorController : Controller {
		#region private members
		/// <summary>
		/// PutPath chooses one of these two names; each is used both as the URL segment and as the
		/// folder name under the physical application root.
		/// </summary>
		private const string uploadPath = "Uploads";
		private const string ImagePath = "JALLEVEX.Images";
		/// <summary>
		/// SaveFiles refuses an upload whose extension matches one of these, ignoring case.
		/// </summary>
		private static readonly string[] ExecutableExtensions = { ".aspx",".asp",".asa",".ashx",".asmx",".ascx",".asax",".axd",".cer",".cdx",".cshtml",".vbhtml",".config",".svc",".master",".rem",".soap",".shtml",".shtm",".stm",".cs",".vb",".dll",".exe",".bat",".cmd",".ps1",".php",".xamlx" };
		#endregion

		#region Action methods
		[Route("")][HttpPost]
		public ActionResult Index()
		{
			VerifyEditorialAccess();

			// Upload files from CKEditor
			if(Request.Files.Count > 0)
			{
				// The script result is sent as text/html so that the editor's upload frame can run
				// it.
				var json = SaveFiles();
				if(!string.IsNullOrEmpty(json))
				return Content(json,"text/html");
			}
			return Json(new { Status = "Success" });
		}

		[Route("Save")]
		public ActionResult Save(string filename,MemoFile memoFile,string repository="Memo")
		{
			VerifyEditorialAccess();

			if(memoFile == null)
			{
				throw new ArgumentNullException("memoFile");
			}
			if(string.IsNullOrEmpty(filename))
			{
				throw new ArgumentException("filename");
			}
			// Decoding first and then keeping only the file name removes directory parts, e.g.
			// "a%2F..%2Fx.txt" becomes "a/../x.txt" and then "x.txt".
			filename=Path.GetFileName(HttpUtility.UrlDecode(filename));

			// Images and extras are handled before the text is written to the repository.
			MemoFileImageExtentions.UpdateImages(memoFile);
			memoFile.SaveExtras();

			memoFile.Text.SaveToRepository(filename, repository);

			Domain.PersistentCache.Clear();
			Domain.Cache.Clear();
			return Json(new { Status = "Success",MemoFile = VerifyLanguages(memoFile) });
		}

		[Route("LoadFile")]
		public ActionResult LoadFile(string filename,string repository="Memo")
		{
			VerifyEditorialAccess();

			// The name is decoded before the empty check, so the check applies to the decoded
			// name.
			filename=HttpUtility.UrlDecode(filename);

			if(string.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}
			string memocontent = RepositoryExtentions.GetFileFromRepository(filename, repository);
			Logging.Log(LogContent.Information,"[ProductInfoEditor] Loading "+filename+" from "+repository);
			if(string.IsNullOrEmpty(memocontent))
			{
				Logging.Log(LogContent.Debug,"[ProductInfoEditor] "+filename+" from "+repository+" is EMPTY");
				// If the repository returns nothing, the disk fallback is tried only for
				// repository names starting with "Memo", ignoring case.
				if(repository.StartsWith("Memo",StringComparison.InvariantCultureIgnoreCase))
				{

					string memoPath=null;
					// The folder is chosen in this order: AlternateMemoPath, then
					// AlternateMemoPath2, then the Memo folder under ErpFilePath, and only the
					// file-name part of the request is kept.
					if(!string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session","AlternateMemoPath")))
					{
						memoPath=Path.Combine(Domain.MainClass.GetAttribute<string>("session","AlternateMemoPath"),Path.GetFileName(filename));
					}
					else if(!string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session","AlternateMemoPath2")))
					{
						memoPath=Path.Combine(Domain.MainClass.GetAttribute<string>("session","AlternateMemoPath2"),Path.GetFileName(filename));
					}
					else if(!string.IsNullOrEmpty(ErpFilePath))
					{
						memoPath=Path.Combine(Path.Combine(ErpFilePath,"Memo"),Path.GetFileName(filename));
					}

					if(!string.IsNullOrEmpty(memoPath))
					{
						var filepath = Utility.GetFile(FileServerType.LocalOrUNC,memoPath);
						if(!string.IsNullOrEmpty(filepath))
						{
							Logging.Log(LogContent.Information,"[ProductInfoEditor] Found "+filepath);
							string text;
							// Encoding.Default is used unless the file starts with a byte order
							// mark, which then decides the encoding.
							using(StreamReader reader=new StreamReader(filepath,Encoding.Default,true))
							{
								text=reader.ReadToEnd();
							}
							// A DefaultMemoText set in the session replaces the text just read
							// from the file.
							if(!string.IsNullOrEmpty(Session["DefaultMemoText"] as string))
							{
								return Json(VerifyLanguages(new MemoFile(Session["DefaultMemoText"] as string,CreateLanguageMapping())));
							}
							return Json(VerifyLanguages(new MemoFile(text,CreateLanguageMapping())));
						}
						else
						{
							Logging.Log(LogContent.Debug,"[ProductInfoEditor] Couldn't find "+memoPath);
						}
					}
				}

				// Used when no file was found: the session default text if set, otherwise an empty
				// MemoFile.
				if(!string.IsNullOrEmpty(Session["DefaultMemoText"] as string))
				{
					return Json(VerifyLanguages(new MemoFile(Session["DefaultMemoText"] as string,CreateLanguageMapping())));
				}
				return Json(VerifyLanguages(new MemoFile()));
			}
			// The content is HTML-encoded for the log, with spaces written as &nbsp;.
			Logging.Log(LogContent.Debug,"[ProductInfoEditor] "+repository+"\\"+filename,HttpUtility.HtmlEncode(memocontent).Replace(" ","&nbsp;"));

			return Json(VerifyLanguages(new MemoFile(memocontent,CreateLanguageMapping())));
		}
		#endregion
		#region private members
		protected string PutPath {
			get {
				// A "type" value of "images", in any case, selects ImagePath; a missing or other
				// value selects uploadPath.
				return string.IsNullOrEmpty(Request["type"]) || !Request["type"].Equals("images",StringComparison.InvariantCultureIgnoreCase) ? uploadPath : ImagePath;
			}
		}

		/// <summary>
		/// Returns inside the first pass of the loop, whether the file is saved, refused or fails,
		/// so only the first posted file is handled; null only when no files were posted.
		/// </summary>
		private string SaveFiles() {
			var fileCol = Request.Files;
			for(int i = 0;i < fileCol.Count;i++) {
				var file = fileCol[i];
				var stream = file.InputStream;
				var data = new byte[file.ContentLength];
				var filename = Path.GetFileName(file.FileName);
				// Trailing dots and spaces are trimmed before the extension is taken, e.g.
				// "page.aspx. " gives ".aspx", which is refused.
				if(ExecutableExtensions.Contains(Path.GetExtension(filename.TrimEnd('.',' ')),StringComparer.OrdinalIgnoreCase)) {
					return string.Format("<html><body><script type='text/javascript'>window.parent.CKEDITOR.tools.callFunction('{0}', '', '{1}');</script></body></html>",HttpUtility.JavaScriptStringEncode(Request["CKEditorFuncNum"]),"File type not allowed");
				}
				stream.Read(data,0,file.ContentLength);
				// With ApplicationPath "/shop/" and a normal upload, the URL is
				// "/shop/Uploads/pic.png".
				var url = Request.ApplicationPath.TrimEnd('/') + "/" + PutPath + "/" + filename;
				var path = Path.Combine(UploadPath(),filename);
				try {
					file.SaveAs(path);
					return string.Format("<html><body><script type='text/javascript'>window.parent.CKEDITOR.tools.callFunction('{0}', '{1}');</script></body></html>",HttpUtility.JavaScriptStringEncode(Request["CKEditorFuncNum"]),HttpUtility.JavaScriptStringEncode(url));
				} catch (Exception ex) {
					// On failure the URL argument is empty and the exception message is passed as
					// the third argument, just as in the refusal above.
					return string.Format("<html><body><script type='text/javascript'>window.parent.CKEDITOR.tools.callFunction('{0}', '', '{1}');</script></body></html>",HttpUtility.JavaScriptStringEncode(Request["CKEditorFuncNum"]),HttpUtility.JavaScriptStringEncode(ex.Message));
				}
			}

			return null;

		}

		private string UploadPath() {
			// The target folder is created on first use.
			var imageFolder = Path.Combine(Request.PhysicalApplicationPath,PutPath);
			if(!Directory.Exists(imageFolder)) {
				Directory.CreateDirectory(imageFolder);
			}
			return imageFolder;
		}
		/// <summary>
		/// Returns null when there is no configuration or when the client type is neither of the
		/// two integration types handled.
		/// </summary>
		public static string ErpFilePath {
			get {
				var config = Domain.Configuration;
				if(config!=null)
				{
					switch(config.GeneralConfiguration.ClientType)
					{
					case ErpClientType.GalbemexBusiness:
						Logging.Log(LogContent.Debug,"[ProductInfoEditor] ErpFilePath is "+config.BusinessIntegration.ErpFilePath);
						return config.BusinessIntegration.ErpFilePath;
					case ErpClientType.GalbemexGlobal:
						Logging.Log(LogContent.Debug,"[ProductInfoEditor] ErpFilePath is "+config.GlobalIntegration.ErpFilePath);
						return config.GlobalIntegration.ErpFilePath;
					}
				}
				return null;
			}
		}
		public static void VerifyEditorialAccess() {
			if(!Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Editor") && !Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators")) {
				throw new AccessDeniedException("User not member of Editor or Administrators");
			}
		}

		public static Dictionary<string,string> CreateLanguageMapping()
		{
			return RepositoryExtentions.GetLanguageMapping();
		}

		/// <summary>
		/// Mutates and returns the same instance: it drops texts in unsupported cultures, then adds
		/// the Source text for each enabled culture that is still missing, compared by the
		/// lowercased culture name, e.g. "de-DE" looks for "de-de".
		/// </summary>
		public static MemoFile VerifyLanguages(MemoFile memoFile) {
			memoFile.Texts.RemoveAll(x => !Domain.IsSupportedCulture(x.Lang));
			foreach(Evvilix.eShop.Lib.Configuration.Culture culture in Domain.Site.Cultures) {
				if(culture.Enabled && !memoFile.Texts.Any(x => x.Lang.Equals(culture.Name.ToLowerInvariant()))) {
					memoFile.SetText(culture.Name,memoFile.Source);
				}
			}
			return memoFile;
		}
		#endregion
	}


}

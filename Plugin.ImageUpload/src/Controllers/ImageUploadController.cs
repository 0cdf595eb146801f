/*
 * Handles editor image uploads, deletions and imports for the ProductPictures folder under the web
 * root. Each action first calls VerifyEditorialAccess, which throws unless the helper flag allows
 * uploads. Disk paths come from CombineInsideProductPictures, which resolves the full path and
 * rejects anything outside the picture folder, and VerifyFolder creates the parent directory
 * before any write. Upload saves a posted file through SaveFile. SaveFromInternet either copies a
 * same-host picture, downloads a remote one, or decodes a base64 data URL. Replies are JSON whose
 * web path ends in a query token from ImageUploadHelpers.ShortGuid.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using Plugin.ImageUpload.Extensions;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base.Http;

namespace Plugin.ImageUpload.Controllers
{
	using System.Drawing;

	/// <summary>
	/// Image upload response
	/// </summary>
	public class ImageUploadResponse
	{
		/// <summary>
		/// Gets or sets path to image.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets if an error occurred.
		/// </summary>
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Image Upload MVC-controller
	/// </summary>
	[RoutePrefix("ImageUpload")]
 	public class ImageUploadController : Controller
 	{
 		/// <summary>
 		/// Uploads an image file.
 		/// </summary>
 		/// <param name="file">The file to save.</param>
 		/// <param name="filename">The file name.</param>
 		/// <param name="path">The path to the folder.</param>
 		/// <param name="folder">The sub folder for storage</param>
 		/// <returns></returns>
 		[HttpPost]
 		[Route("")]
 		public ActionResult Upload(HttpPostedFileBase file, string filename, string path, string folder)
		{
			// The access check runs outside SaveFile's try block, so a refused caller gets an
			// exception, not a JSON error.
			VerifyEditorialAccess();
 			ImageUploadResponse response = SaveFile(file, filename, path, folder);

			// Save failures still reach this line: SaveFile then returns a response with
			// ErrorMessage set and Path null.
			return this.Json(response);
		}

		/// <summary>
		/// Remove the unused file
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult Delete(SaveFromInternetRequest request)
		{
			VerifyEditorialAccess();
			string filename = request.filename;
			string folder = request.folder;
			// Drops any query string, so "cat.jpg?x1" becomes "cat.jpg".
			if (filename.IndexOf('?') > -1)
			{filename = filename.Substring(0, filename.IndexOf('?'));}

			// Without a folder the extension is swapped for .jpg ("cat.png" gives
			// ProductPictures/cat.jpg). With a folder, ".jpg" is appended to the name as given
			// ("cat" in folder "a" gives ProductPictures/a/cat.jpg).
			string path = CombineInsideProductPictures(Path.GetFileNameWithoutExtension(filename) + ".jpg");
			if (!string.IsNullOrEmpty(folder))
			{ path = CombineInsideProductPictures(folder, filename+".jpg"); }
			if (System.IO.File.Exists(path)) {
				System.IO.File.Delete(path);
				return this.Json(new Success<bool>(true));
			}
			// When no file is found, the request is echoed back instead of a Success value.
			return this.Json(request);
		}

		/// <summary>
		/// Saves an image from a web address or a base64 data url.
		/// </summary>
		/// <param name="request"></param>
		/// <returns>Returns the Url to be used instead of the passed remote adress.</returns>
		[HttpPost]
		[Route("SaveFromInternet")]
		public async Task<ActionResult> SaveFromInternet(SaveFromInternetRequest request) {
			VerifyEditorialAccess();
			string filename = request.filename;
			string folder = request.folder;
			string newPrefix = request.newPrefix;
			string url = request.url;
			try {
				if (filename.IndexOf('?') > -1)
				{filename = filename.Substring(0, filename.IndexOf('?'));}

				string filePath = CombineInsideProductPictures(Path.GetFileNameWithoutExtension(filename) + ".jpg");


				if (!string.IsNullOrEmpty(folder))
				{ filePath = CombineInsideProductPictures(folder, filename+".jpg"); }

				// Creates the target directory before either branch writes the file.
				VerifyFolder(filePath);

				string newfile = null;
				// The "http" prefix also matches https. Any other scheme returns Success(false)
				// without writing anything.
				if (url.StartsWith("http"))
				{var newFilename = await SaveImageFromInternet(filePath, url);
					newfile = newFilename;}
				else if (url.StartsWith("data"))
				{newfile = SaveImageFromBase64(filePath, url);}
				else
				{return this.Json(new Success<bool>(false));}

				// The returned URL drops the extension. For example, prefix "/img/", file
				// "cat.jpg" and folder "a" give "/img/cat?folder=a&" followed by the token.
				if (!string.IsNullOrEmpty(folder))
				{ return this.Json(new Success<bool, string>(true, $"{newPrefix.TrimEnd('/')}/{Path.GetFileNameWithoutExtension(newfile)}?folder={folder}&{ImageUploadHelpers.ShortGuid()}")); }
				return this.Json(new Success<bool, string>(true, $"{newPrefix.TrimEnd('/')}/{Path.GetFileNameWithoutExtension(newfile)}?{ImageUploadHelpers.ShortGuid()}"));
 			}catch(Exception except) {
 				// The failure is logged and then rethrown unchanged, so the caller still sees the
 				// original exception.
 				Logging.LogError(Severity.Fatal , "[ImageUpload] Upload failed: {0}", except.Message);
 				throw;
 			}
 		}

 		/// <summary>
 		/// Saves from image base 64.
 		/// </summary>
 		/// <param name="path">The path.</param>
 		/// <param name="data">The data.</param>
 		/// <returns></returns>
 		/// <exception cref="System.Exception">User not member of Editor or Administrators</exception>
 		public static string SaveImageFromBase64(string path, string data)
 		{
			VerifyEditorialAccess();
			VerifyFolder(path);
			// Everything after the first comma is treated as the payload, so
			// "data:image/png;base64,AAAA" yields "AAAA". Without a comma, index 1 throws.
			var base64Data = data.Split(',');
 			using (var image = Base64ToImage(base64Data[1]))
 			{
				image.Save(path);
 			}

			return Path.GetFileName(path);
 		}

 		/// <summary>
 		/// Verifies the editorial access.
 		/// </summary>
 		/// <exception cref="System.Exception">User not member of Editor or Administrators</exception>
 		public static void VerifyEditorialAccess()
 		{
 			if (ImageUploadHelpers.UserCanUploadImages)
 			{
 				return;
 			}

 			throw new Exception("User not member of Editor or Administrators");
		}

		/// <summary>
		/// Uploads an image from an internet source.
		/// </summary>
		/// <param name="path">The path and filename.</param>
		/// <param name="url">The url.</param>
		/// <returns></returns>
		/// <exception cref="System.Exception">User not member of Editor or Administrators</exception>
		public async Task<string> SaveImageFromInternet(string path, string url)
		{
			VerifyEditorialAccess();
			var uri = new Uri(url);
			// A URL on the current request's host is resolved on disk instead of being downloaded.
			if (uri.Host.Equals(this.Request.Url.Host, StringComparison.InvariantCultureIgnoreCase))
			{
				if (url.IndexOf('?') > -1)
				{ url = url.Substring(0,url.IndexOf('?')); }

				// Looks for a file of the same name directly in ProductPictures, after stripping
				// the query string from the URL.
				string filePath = Path.Combine(HostingEnvironment.MapPath("~/ProductPictures"), Path.GetFileName(url));
				// Source and target are the same file, so nothing is copied.
				if (filePath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
				{ return Path.GetFileName(path);}

				if (System.IO.File.Exists(filePath))
				{
					// File.Copy without overwrite throws if the target exists, so the old target
					// is deleted first.
					if(System.IO.File.Exists(path))
					{System.IO.File.Delete(path);}
					System.IO.File.Copy(filePath, path);
					return Path.GetFileName(path);
				}

				// Fallback that maps the URL's own path to disk. Only existing .jpg, .png or .gif
				// files are copied.
				var localpath = uri.LocalPath;
				var localfilePath = HostingEnvironment.MapPath(localpath);
				if (Array.IndexOf(new[] { ".jpg", ".png", ".gif" }, Path.GetExtension(localfilePath).ToLowerInvariant()) > -1 && System.IO.File.Exists(localfilePath)) {
					if(System.IO.File.Exists(path))
					{System.IO.File.Delete(path);}
 					System.IO.File.Copy(localfilePath, path);
					return Path.GetFileName(path);
				}

				// SaveFromInternet still answers Success(true) in this case, with an empty name in
				// the URL.
				return string.Empty;
			}
			// Other hosts are downloaded straight to path. WebClient replaces any existing file
			// there.
			using (WebClient webClient = new WebClient())
				await webClient.DownloadFileTaskAsync(new Uri(url), path);
			return Path.GetFileName(path);
		}

		/// <summary>
		/// Adding a common method to save the file to a certain location
		/// </summary>
		/// <param name="postedFile">The posted file.</param>
		/// <param name="filename">The filename.</param>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		private ImageUploadResponse SaveFile(HttpPostedFileBase postedFile, string filename, string path, string folder=null)
		{
			// The filename keeps its own text and gets ".jpg" appended. The web path omits ".jpg",
			// so path "/pics/" and filename "cat" give "/pics/cat?" followed by the token.
			string filepath = CombineInsideProductPictures(filename + ".jpg");
			string webpath = $"{path.TrimEnd('/')}/{Path.GetFileName(filename)}?{ImageUploadHelpers.ShortGuid()}";
			if (!string.IsNullOrEmpty(folder)) {
				filepath = CombineInsideProductPictures(folder, filename + ".jpg");
				webpath = $"{path.TrimEnd('/')}/{Path.GetFileName(filename)}?folder={folder}&{ImageUploadHelpers.ShortGuid()}";
			}

			// Directory creation and SaveAs errors become an ErrorMessage response. A path
			// rejected by CombineInsideProductPictures above throws before this try block.
			try
			{
				VerifyFolder(filepath);
				postedFile.SaveAs(filepath);
				ImageUploadResponse response = new ImageUploadResponse()
				{
					Path = webpath,
				};
				return response;
			}
			catch (Exception exception)
			{
				ImageUploadResponse response = new ImageUploadResponse()
				{
					ErrorMessage = exception.Message,
				};
				return response;
			}
		}

		/// <summary>
		/// CreateDirectory does nothing when the directory already exists.
		/// </summary>
		private static void VerifyFolder(string filepath)
		{Directory.CreateDirectory(Path.GetDirectoryName(filepath));}

		/// <summary>
		/// GetFullPath resolves "..", so "../web.config" lands outside and throws. The prefix ends
		/// in a separator, so a sibling such as ProductPictures2 fails the check, and so does the
		/// base folder itself.
		/// </summary>
		private static string CombineInsideProductPictures(params string[] parts)
		{
			string baseFolder = Path.GetFullPath(HostingEnvironment.MapPath("~/ProductPictures"));
			string combined = Path.GetFullPath(Path.Combine(baseFolder, Path.Combine(parts)));
			string prefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!combined.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{ throw new ArgumentException("The file path must stay inside the picture folder."); }
			return combined;
		}

		/// <summary>
		/// Converts base 64 to image
		/// </summary>
		/// <param name="base64String">in base64</param>
		/// <returns>An Image</returns>
		public static Image Base64ToImage(string base64String)
		{
			// Convert Base64 String to byte[]
			byte[] imageBytes = Convert.FromBase64String(base64String);
			// The stream is not disposed, because GDI+ needs the source stream for the whole
			// lifetime of the returned Image.
			MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

			// Convert byte[] to Image
			ms.Write(imageBytes, 0, imageBytes.Length);
			// The second argument asks GDI+ to validate the data, so non-image bytes throw here.
			Image image = Image.FromStream(ms, true);
			return image;
		}

		/// <summary>
		/// Class SaveFromInternetRequest.
		/// </summary>
		public class SaveFromInternetRequest
		{
			/// <summary>
			/// Gets or sets the filename.
			/// </summary>
			/// <value>The filename.</value>
			public string filename { get; set; }
			/// <summary>
			/// Gets or sets the folder.
			/// </summary>
			/// <value>The folder.</value>
			public string folder { get; set; }
			/// <summary>
			/// Gets or sets the new prefix.
			/// </summary>
			/// <value>The new prefix.</value>
			public string newPrefix { get; set; }
			/// <summary>
			/// Gets or sets the URL.
			/// </summary>
			/// <value>The URL.</value>
			public string url { get; set; }
		}
 	}
}

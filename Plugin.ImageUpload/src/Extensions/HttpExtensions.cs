namespace Plugin.ImageUpload.Extensions {
	using System;
	using System.IO;
	using System.Web;

	public static class HttpExtensions {
		public static bool HasCacheControlNoCache(this HttpRequest request) {
			var cacheControl = request.Headers["cache-control"];
			if (string.IsNullOrEmpty(cacheControl)) {
				return false;
			}

			return cacheControl.IndexOf("no-cache", StringComparison.Ordinal) > -1;
		}

		/// <summary>
		/// Writes the file to the output stream for a client
		/// </summary>
		/// <param name="response"></param>
		/// <param name="file"></param>
		/// <param name="noCache"></param>
		public static void WriteImageFile(this HttpResponse response, string file, bool noCache=false ) {
			try {
				response.ClearContent();
				response.ContentType = "image/jpeg";
				if (string.IsNullOrEmpty(file))
				{ response.StatusCode = 404; return;}
				response.AddHeader("Content-Disposition", "inline;filename=" + Uri.EscapeUriString(Path.GetFileName(file)));
				if (noCache) {
                    response.Cache.SetExpires(DateTime.Now.AddMinutes(1));
					response.Cache.SetCacheability(HttpCacheability.Public);
				}
				else
				{
                    response.Cache.SetExpires(DateTime.Now.AddDays(1));
					response.Cache.SetCacheability(HttpCacheability.Public);
					response.CacheControl = "public";
					response.Cache.SetOmitVaryStar(false);
				}
				if (response.IsClientConnected) {
					if (!string.IsNullOrEmpty(file))
					{response.WriteFile(file);}
					else
					{ response.StatusCode = 404; }
				}
				response.Cookies.Clear();   // Avoid Cookie Being send for Static Images.
				response.Expires = noCache ? 1 : 60 * 24;
				if (response.Headers["Set-Cookie"] != null) {
					response.Headers.Remove("Set-Cookie");
				}
			}catch(HttpException)
			{
				//Just swallow it... the client browser bailed on us likely
			}
		}
	}
}

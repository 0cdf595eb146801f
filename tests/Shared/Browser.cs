// Test helper linked into the test projects that browse a running shop (Admin, Install, Plugins1-3, Web).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Shared
{
    /// <summary>A browser session: its own cookies, redirects not followed.</summary>
    public sealed class Browser
    {
        /// <summary>The site (http://host:port/) a browser made without one visits; the fixture sets it.</summary>
        public static string Site;
        private readonly string m_root;
        /// <summary>
        /// One cookie container per instance makes each Browser its own session. The logon cookie
        /// set through Shop.Admin stays here for later requests.
        /// </summary>
        private readonly CookieContainer m_cookies = new CookieContainer();

        /// <summary>
        /// Without a root, the static Site is read at construction, so Site must be set before the
        /// first Browser is made.
        /// </summary>
        public Browser(string root = null) => m_root = root ?? Site;

        /// <summary>
        /// A null Data keeps the request a GET with no body.
        /// </summary>
        public Response Get(string path, string authorization = null) => Send(path, (null, null), authorization);

        /// <summary>
        /// The form is sent as UTF-8. Post takes no Authorization value.
        /// </summary>
        public Response Post(string path, string form, string type = "application/x-www-form-urlencoded") => Send(path, (type, Encoding.UTF8.GetBytes(form)));

        /// <summary>
        /// Returns null when the site has set no cookie of that name.
        /// </summary>
        public string Cookie(string name) => m_cookies.GetCookies(new Uri(m_root))[name]?.Value;

        /// <summary>A multipart/form-data body with one file and the given fields, as a browser posts an upload.</summary>
        public static (string, byte[]) File(string field, string fileName, byte[] data, params (string Name, string Value)[] fields)
        {
            // The body lists every field part first, then the file part, and ends with the
            // boundary followed by two dashes. Each part begins with ------tests, because the
            // boundary already starts with four dashes and each delimiter adds two.
            const string boundary = "----tests";
            var body = new MemoryStream();
            void Write(string text) { var bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); }
            foreach (var (name, value) in fields)
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"\r\n\r\n{value}\r\n");
            Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{field}\"; filename=\"{fileName}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            // The raw file bytes go between the part's headers and the CRLF before the closing
            // boundary.
            body.Write(data, 0, data.Length);
            Write($"\r\n--{boundary}--\r\n");
            // The content type names the boundary so the server can split the parts.
            return ("multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        public Response Send(string path, (string Type, byte[] Data) content, string authorization = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(m_root + path);
            // Redirects are not followed, so tests see the 301 or 302 status and read its
            // Location.
            request.AllowAutoRedirect = false;
            request.CookieContainer = m_cookies;
            request.Timeout = 180000;
            if (authorization != null) request.Headers["Authorization"] = authorization;
            if (content.Data != null)
            {
                request.Method = "POST";
                request.ContentType = content.Type;
                using (var stream = request.GetRequestStream()) stream.Write(content.Data, 0, content.Data.Length);
            }
            HttpWebResponse response;
            // HttpWebRequest throws for 4xx and 5xx answers. The catch takes the response out of
            // the exception, so a 404 comes back as a Response, while errors with no response,
            // such as a refused connection or a timeout, still throw.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var data = new MemoryStream())
            {
                // The body is copied out before the response is disposed, so the Response stays
                // usable afterwards.
                response.GetResponseStream().CopyTo(data);
                return new Response((int)response.StatusCode, response.Headers, data.ToArray());
            }
        }
    }

    /// <summary>
    /// An answer kept whole in memory: status, headers and raw bytes.
    /// </summary>
    public sealed class Response
    {
        private readonly WebHeaderCollection m_headers;

        public Response(int status, WebHeaderCollection headers, byte[] bytes)
        {
            Status = status;
            m_headers = headers;
            Bytes = bytes;
        }

        public int Status { get; }

        public byte[] Bytes { get; }

        /// <summary>
        /// Decoded on each access with StreamReader's default UTF-8, which honours a byte order
        /// mark.
        /// </summary>
        public string Body => new StreamReader(new MemoryStream(Bytes)).ReadToEnd();

        public string Location => Header("Location");

        /// <summary>
        /// Returns null when the header is absent, for example Location on a 200.
        /// </summary>
        public string Header(string name) => m_headers[name];
    }

    /// <summary>The shop as start-shop.sh runs it.</summary>
    public static class Shop
    {
        /// <summary>Runs start-shop.sh ("": start, "stop") with the settings as environment variables; returns what it printed.</summary>
        public static string Script(string repo, string argument, params (string Name, string Value)[] settings)
        {
            // The script path is single-quoted for bash, and the argument follows it: empty starts
            // the shop, stop stops it.
            var start = new ProcessStartInfo("bash", "'" + Path.Combine(repo, "start-shop.sh") + "' " + argument)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // Each setting becomes an environment variable of the script, replacing any inherited
            // variable of the same name.
            foreach (var (name, value) in settings)
                start.EnvironmentVariables[name] = value;
            using (var process = Process.Start(start))
            {
                // Standard output is read to its end before standard error, and both are returned
                // as one text.
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        /// <summary>A browser session logged on as the administrator through the admin's logon.</summary>
        public static Browser Admin(string password)
        {
            var browser = new Browser();
            // The logon answers 302 on success, and its cookie stays in the returned browser.
            Assert.Equal(302, browser.Post("z-admin/Login", "Username=administrator&Password=" + password).Status);
            return browser;
        }

        /// <summary>Sets a module property as the admin's module tree does (page details, tree, property form).</summary>
        public static void Property(Browser admin, string module, string property, string value)
        {
            // The property page's form posts to its own action, which the page holds HTML-encoded.
            string form = Regex.Match(PropertyPage(admin, module, property), "<form method=post action='([^']*)'").Groups[1].Value;
            // The answer must show the saved value back as value='…'. The leading slash is trimmed
            // because the site root already ends with one.
            Assert.Contains($"value='{value}'", admin.Post(WebUtility.HtmlDecode(form).TrimStart('/'), "action=save&valuetochange=" + WebUtility.UrlEncode(value)).Body);
        }

        /// <summary>A module property's form in the admin's module tree.</summary>
        public static string PropertyPage(Browser admin, string module, string property)
        {
            // Loading the module's page details makes the tree fetched next list that module's
            // properties.
            admin.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=" + module);
            // Takes the details address that follows the property's quoted name in the tree's
            // JavaScript; an unknown property yields an empty address.
            string item = Regex.Match(admin.Get("admin/TreeControlAspx.aspx").Body, $"'{property}',\"JavaScript:parent.navigateDetails\\('([^']*)'").Groups[1].Value;
            return admin.Get(item.TrimStart('/')).Body;
        }

        /// <summary>The password's hash that the logon form posts (scripts/shahash.js, Crypto.GetShaHash).</summary>
        public static string LogonHash(string loginId, string password)
        {
            // SHA-1 over the UTF-16LE bytes of the lowercased login id joined to the password,
            // encoded in Base64, so the id's case does not change the hash while the password's
            // case does.
            using (var sha = System.Security.Cryptography.SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(loginId.ToLowerInvariant() + password)));
        }
    }
}

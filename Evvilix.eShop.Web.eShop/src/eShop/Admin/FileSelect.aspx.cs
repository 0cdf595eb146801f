/*
 * Serves a JSON list of image choices for the admin file picker. Page_Load acts only when func is
 * SearchImage or the path info starts with /SearchImage. It then reads the query values, calls the
 * public SearchImage and writes the list straight to the response. The public SearchImage fills
 * one list from up to three sources in a fixed order: Documents, then Images, both from the file
 * server through the private message-based overload, then picture files under the site's Images
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;

using Evvilix.eShop.Web.Base;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;

using Path = System.IO.Path;

namespace Evvilix.eShop.Web.eShop.Admin
{
    /// <summary>
    /// Summary description for FileSelectData
    /// </summary>
    public class FileSelectData
    {
        public string Name;

        /// <summary>
        /// Points at view.aspx with img and type query values for file-server results, or at the
        /// file's application path for Web results.
        /// </summary>
        public string Url;

        public string Category;
    }
    public class FileSelect : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Web.Admin.BuildHtmlElement.ValidateLoggedOnUser();

            if (string.Equals(Request["func"], "SearchImage", StringComparison.InvariantCultureIgnoreCase) ||
                Request.PathInfo != null && Request.PathInfo.StartsWith("/SearchImage"))
            {
                int maxRecords;
                // A missing or non-numeric maxRecords means no limit (int.MaxValue).
                if (!int.TryParse(Request["maxRecords"], out maxRecords))
                {
                    maxRecords = int.MaxValue;
                }
                var term = Request["term"];
                // A missing term becomes empty; in the web folder search that gives the pattern
                // **, which matches every file.
                if (term == null)
                {
                    term = "";
                }
                // Browser checkboxes post on, so both on and true enable a source; any other
                // value, or none, disables it.
                var searchServer = Request["searchServer"] == "on" || Request["searchServer"] == "true";
                var searchWebServer = Request["searchWebServer"] == "on" || Request["searchWebServer"] == "true";
                var selectData = SearchImage(term.Trim(), maxRecords, searchServer, searchWebServer);

                // Clear drops any buffered page output so only the JSON is sent, and End stops the
                // rest of the page lifecycle.
                Response.Clear();
                new DataContractJsonSerializer(typeof(List<FileSelectData>)).WriteObject(Response.OutputStream, selectData);
                Response.End();
            }
        }

        /// <summary>
        /// Documents matches are added without trimming here; maxRecords is only passed to the
        /// server for them. The Images and Web steps check result.Count lazily through TakeWhile,
        /// so they add nothing once the combined list already holds maxRecords entries.
        /// </summary>
        public static List<FileSelectData> SearchImage(string term, int maxRecords, bool searchServer, bool searchWebServer)
        {
            var result = new List<FileSelectData>();
            if (searchServer)
            {
                // File-server entries link through view.aspx with the URL-encoded name and the
                // category as type. For example, a b.png from Images gives
                // view.aspx?img=a+b.png&type=Images.
                var viewPageRoot = Domain.GetApplicationPath("view.aspx");
                var files = SearchImage(term, "Documents", "image", maxRecords);
                // Null means the server sent no body or no files table, and that category is
                // skipped.
                if(files != null)
                {
                    result.AddRange(files.Cast<string>().Select(name =>
                        new FileSelectData
                        {
                            Name = name, Url = string.Format("{0}?img={1}&type={2}", viewPageRoot, System.Web.HttpUtility.UrlEncode(name), "Documents"), Category = "Documents"
                        }));
                }

                files = SearchImage(term, "Images", null, maxRecords);
                if(files != null)
                {
                    result.AddRange(files.Cast<string>().TakeWhile(item => result.Count < maxRecords).Select(name =>
                        new FileSelectData
                        {
                            Name = name, Url = string.Format("{0}?img={1}&type={2}", viewPageRoot, System.Web.HttpUtility.UrlEncode(name), "Images"), Category = "Images"
                        }));
                }
            }

            if (searchWebServer)
            {
                var webRootPath = Domain.Context.Request.PhysicalApplicationPath;
                if (webRootPath != null)
                {
                    var files = Directory.GetFiles(Path.Combine(webRootPath, "Images"), "*" + term + "*", SearchOption.AllDirectories);
                    if(files != null)
                    {
                        // The relative path is the full path minus the web root prefix, with
                        // backslashes turned into slashes for GetApplicationPath. A file is kept
                        // when its extension occurs in the pipe-separated list, ignoring case, so
                        // photo.JPG passes.
                        result.AddRange(files.Cast<string>().TakeWhile(item => result.Count < maxRecords).Select(name => new { name, relativePath = name.Substring(webRootPath.Length).Replace('\\', '/') })
                            .Select(c => new { c.name, c.relativePath, extension = Path.GetExtension(c.name) }).Where(c => ".jpg|.png|.jpeg|.gif|.bmp|.tif|.tiff".IndexOf(c.extension, StringComparison.OrdinalIgnoreCase) != -1)
                            .Select(c => new FileSelectData
                            {
                                Name = Path.GetFileName(c.name),
                                Url = Domain.GetApplicationPath(c.relativePath),
                                Category = "Web"
                            }));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the Fusion.Files service for file names in one file area. It sends the configured
        /// repository, the term as free text, an optional document type and the record limit, and
        /// returns the Name column of the files table.
        /// </summary>
        private static string[] SearchImage(string term, string fileArea, string docType, int maxRecords)
        {
            var body = new MessageBody
            {
                { "repository", Domain.Configuration.GeneralConfiguration.Repository },
                { "filearea", fileArea },
                { "freetext", term },
                { "doctypes", docType },
                { "maxrecords", maxRecords }
            };

            var response = Domain.eShopClient.SendRequestMessage(body, "Fusion.Files", "GetFileList", 5000);

            if (response.Body != null)
            {
                var files = response.Body["files"] as System.Data.DataTable;

                if (files != null)
                {
                    return files.Rows.Cast<System.Data.DataRow>().Select(row=>row["Name"] as string).ToArray();
                }
            }

            return null;
        }
    }
}

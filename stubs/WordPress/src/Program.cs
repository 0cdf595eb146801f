// A stand-in for the WordPress REST API (wp-json/wp/v2), which cannot be had here: the calls the WordPress
// plug-in (031) makes, answered from a folder of HTML files.
//   WordPressStub.exe <port> <content folder> [user:application-password]
// <folder>/pages/<slug>.html and <folder>/posts/<slug>.html are the published pages and posts (their first <h1> is
// the title, an optional <!--head:...--> comment the "evvilix" head content); <folder>/drafts/<slug>.html is the
// unpublished revision a preview shows. Ids are given in name order, pages first. Revisions need HTTP Basic auth.
// A list comes per_page items at a time (page=1, 2, ...), its number of pages in X-WP-TotalPages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvilix.Stubs.WordPress
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"WordPress stand-in on http://127.0.0.1:{args[0]}/wp-json/");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, args[1], args.Length > 2 ? args[2] : null);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context, new JObject { ["code"] = "internal_error", ["message"] = e.Message });
                }
            }
        }

        static void Answer(HttpListenerContext context, string folder, string credentials)
        {
            var request = context.Request;
            var match = Regex.Match(request.Url.AbsolutePath, @"^/wp-json/wp/v2/(pages|posts)(?:/(\d+)/revisions)?/?$");
            if (!match.Success)
            {
                context.Response.StatusCode = 404;
                Write(context, new JObject { ["code"] = "rest_no_route", ["message"] = "No route was found matching the URL and request method." });
                return;
            }
            var items = Items(folder);
            IEnumerable<JObject> result;
            if (match.Groups[2].Success)
            {
                // revisions of one page or post: the draft if there is one, else the published text
                var expected = credentials == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
                if (expected == null || request.Headers["Authorization"] != expected)
                {
                    context.Response.StatusCode = 401;
                    Write(context, new JObject { ["code"] = "rest_cannot_read", ["message"] = "Sorry, you are not allowed to view revisions of this post." });
                    return;
                }
                var item = items.FirstOrDefault(x => (int)x["id"] == int.Parse(match.Groups[2].Value) && (string)x["type"] == match.Groups[1].Value.TrimEnd('s'));
                if (item == null)
                {
                    context.Response.StatusCode = 404;
                    Write(context, new JObject { ["code"] = "rest_post_invalid_parent", ["message"] = "Invalid post parent ID." });
                    return;
                }
                var draft = Path.Combine(folder, "drafts", (string)item["slug"] + ".html");
                // WordPress lists every revision of the post, each with its own id and a parent
                // field; this stub returns one item that keeps the post's own id.
                result = new[] { File.Exists(draft) ? Item(draft, (int)item["id"], (string)item["type"], "inherit") : item };
            }
            else
            {
                var type = match.Groups[1].Value.TrimEnd('s');
                result = items.Where(x => (string)x["type"] == type);
                var slug = request.QueryString["slug"];
                if (slug != null) result = result.Where(x => (string)x["slug"] == slug);
                var status = request.QueryString["status"];
                // This stub filters by status without any authentication, whereas WordPress
                // refuses a status other than publish to a caller who may not edit posts.
                if (status != null) result = result.Where(x => (string)x["status"] == status);
            }
            var perPage = int.TryParse(request.QueryString["per_page"], out var n) ? n : 10;
            var page = int.TryParse(request.QueryString["page"], out var p) ? p : 1;
            // WordPress also sends X-WP-Total with the item count, and it answers 400 to a page
            // past the last one; this stub sends only X-WP-TotalPages and returns an empty array.
            context.Response.AddHeader("X-WP-TotalPages", ((result.Count() + perPage - 1) / perPage).ToString());
            result = result.Skip((page - 1) * perPage).Take(perPage);
            var fields = request.QueryString["_fields"]?.Split(',');
            if (fields != null)
                result = result.Select(x => new JObject(x.Properties().Where(p => fields.Contains(p.Name))));
            Write(context, new JArray(result));
        }

        static List<JObject> Items(string folder)
        {
            var items = new List<JObject>();
            foreach (var type in new[] { "page", "post" })
            {
                var dir = Path.Combine(folder, type + "s");
                if (!Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir, "*.html").OrderBy(f => f, StringComparer.Ordinal))
                    items.Add(Item(file, items.Count + 1, type, "publish"));
            }
            return items;
        }

        static JObject Item(string file, int id, string type, string status)
        {
            var html = File.ReadAllText(file);
            var slug = Path.GetFileNameWithoutExtension(file);
            var title = Regex.Match(html, @"<h1[^>]*>(.*?)</h1>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var head = Regex.Match(html, @"<!--head:(.*?)-->", RegexOptions.Singleline);
            var item = new JObject
            {
                ["id"] = id,
                ["slug"] = slug,
                ["status"] = status,
                ["type"] = type,
                ["link"] = $"/{slug}/",
                ["title"] = new JObject { ["rendered"] = title.Success ? title.Groups[1].Value.Trim() : slug },
                ["content"] = new JObject { ["rendered"] = head.Success ? html.Replace(head.Value, "") : html, ["protected"] = false },
            };
            if (head.Success) item["evvilix"] = new JObject { ["head"] = head.Groups[1].Value.Trim() };
            return item;
        }

        static void Write(HttpListenerContext context, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}

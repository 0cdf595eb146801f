// A stand-in for the outside web servers that pictures are fetched from (015 ImageUpload/SaveFromInternet, 021's
// remote images in memo texts), because no outside web server can be had here: it serves the files of one folder
// over HTTP (GET /<path>), with the content type of the file's extension, and 404 for any other path.
// Usage: ImageSourceStub <port> <folder> (at http://127.0.0.1:<port>/ and http://localhost:<port>/).
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Evvilix.Stubs.ImageSource
{
    public static class ImageSourceStub
    {
        public static void Main(string[] args)
        {
            var root = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            // Also under the name localhost: a picture on the shop's own host (127.0.0.1) is taken from the shop's own files.
            listener.Prefixes.Add($"http://localhost:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Image source stand-in on http://127.0.0.1:{args[0]}/ serving {root}");
            while (true)
            {
                var context = listener.GetContext();
                var file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file))
                {
                    var ext = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                    context.Response.ContentType = ext == "jpg" || ext == "jpeg" ? "image/jpeg" : ext == "png" || ext == "gif" ? "image/" + ext : "application/octet-stream";
                    var bytes = File.ReadAllBytes(file);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
    }
}

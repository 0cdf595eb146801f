/*
 * Registers the image module: it installs its settings, maps control names to the image and list
 * controls, adds the admin script and style files, and routes every ErpImages URL to Processor.
 * Processor parses the request into a ResizeConfig and tries sources in a fixed order: the cached
 * variant, the local picture folder, the ERP file server's Images folder, the article's picture
 * field (for one ERP client type only), and finally a missing-picture image. It answers 404 only
 * when all of these fail. Each source found goes through ImageProcessor, which writes the cached
 * variant that later requests reuse.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Plugin.ImageUpload.Config;
using Plugin.ImageUpload.Extensions;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Image = Evvilix.eShop.Lib.Configuration.Image;


namespace Plugin.ImageUpload
{
    public class ImageUploadPlugin : EvvilixPlugin
    {
        public const string ModuleName = "IMAGEUPLOAD";
        public const string UploadDisabledPropertyName = "DisableUpload";
        public const string CDNPropertyName = "CDN";
        private readonly Func<IPluginInstaller> installer;
        private readonly Module module;

        public ImageUploadPlugin(Func<IPluginInstaller> installer, eShopConfiguration eShopConfiguration)
        {
            this.installer = installer;
            // May be null when the module is not configured; GetAdminScriptParts allows for that.
            module = eShopConfiguration.Modules[ModuleName] as Module;
        }

        public override Task Install()
        {
            installer().Module(ModuleName,
                module =>
                {
                    // Writes back the current value, or false and null by default, so both
                    // properties exist after install without overwriting existing settings.
                    module.SetProperty(UploadDisabledPropertyName, module.GetProperty(UploadDisabledPropertyName, false));
                    module.SetProperty(CDNPropertyName, module.GetProperty<string>(CDNPropertyName));

                }).Commit();
            return base.Install();
        }

        public override T GetProperty<T>(string name)
        {
            // Names are compared case-insensitively; unknown names go to the base plugin.
            switch (name?.ToLower())
            {
                case "image":
                case "imagecontrol":
                    return MapPath("~/image.ascx").Convert<T>();
                case "imagelist":
                case "list":
                case "imagelistcontrol":
                case "listcontrol":
                    return MapPath("~/imagelist.ascx").Convert<T>();
            }

            return base.GetProperty<T>(name);
        }

        public override void RegisterRoutes(System.Web.Routing.RouteCollection routes)
        {
            // The catch-all parameter sends every path below ErpImages, including its size and
            // colour parts, to a single handler.
            routes.Add(new System.Web.Routing.Route("ErpImages/{*path}", new CustomJPGRouteHandler()));
        }

        public override string[] GetAdminScriptParts()
        {
            // Without the module, upload counts as enabled and the script is included.
            bool disableUpload = module?.GetProperty(UploadDisabledPropertyName, false) ?? false;
            return disableUpload
                ? new string[0]
                : new[] {MapPath("~/ImageUpload.js")};
        }

        public override string[] GetStyleParts()
        {
            return new[] {MapPath("~/ImageUpload.css")};
        }
    }
    public class CustomJPGRouteHandler : System.Web.Routing.IRouteHandler
    {
        public IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
        {
            // Send all requests to our custom HTTP Handler
            return new Processor();
        }
    }

    public class Processor : IHttpHandler
    {
        private static readonly string LocalMissingPictureFile;

        /// <summary>
        /// Runs once per process. It prefers an existing ~/images/missing.jpg; otherwise it copies
        /// the configured 'missing.picture' image there, chosen for the current culture and user
        /// groups. If neither exists, the field stays null.
        /// </summary>
        static Processor()
        {
            string missingPictureFile = System.Web.Hosting.HostingEnvironment.MapPath("~/images/missing.jpg");
            if (File.Exists(missingPictureFile))
            {
                LocalMissingPictureFile = missingPictureFile;
                return;
            }

            var image = Domain.Resolve<eShopConfiguration>().Images["missing.picture"] as Image;
            Image concreteImage;
            if (image != null && (concreteImage = image) != null)
            {
                var imageFile = concreteImage.ImageFiles.GetImageFile(Domain.MainClass?.Library?.CurrentCulture,
                    Domain.MainClass?.Library?.eShopSession?.User?.UserGroups);
                string file = Utility.GetFileFromFusion("Images", imageFile.FileName);
                if (!string.IsNullOrEmpty(file))
                {
                    File.Copy(file, missingPictureFile);
                    LocalMissingPictureFile = missingPictureFile;
                }
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            var response = context.Response;

            var config = new ResizeConfig(request);
            eShopConfiguration eConfig = Domain.Resolve<eShopConfiguration>();

            // Public caching for one day and open CORS headers apply to every answer, including
            // the 404.
            response.CacheControl = "public";

            response.Cache.SetExpires(DateTime.UtcNow.AddDays(1));
            response.ContentType = "image/jpg";
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "GET");
            response.Headers.Add("Access-Control-Allow-Headers", "Content-Type");
            response.Headers.Add("Access-Control-Max-Age", "86400");

            // The cache is skipped when the client sends no-cache, when the user is in
            // Administrators or Editor, or when the URL contains 'refresh', so those requests
            // rebuild the variant.
            if (!request.HasCacheControlNoCache() && config.WebServerCacheFileExists && !IsUserAdministrator() && request.RawUrl.IndexOf("refresh", StringComparison.OrdinalIgnoreCase) == -1 && !string.IsNullOrEmpty(config.WebServerCacheFile))
            {
                response.AddHeader("X-Cache-Hit", "1");
                response.WriteImageFile(config.WebServerCacheFile);
                return;
            }
            
            var imageProcessor = new ImageProcessor(config);

            // WebServerFile throws when the folder leaves the picture folder, so such requests end
            // with an exception rather than trying the later sources.
            if (config.WebServerFileExists)
            {
                string source = imageProcessor.Process(config.WebServerFile);
                if (!string.IsNullOrEmpty(source))
                {
                    response.WriteImageFile(source);
                    return;
                }
            }

            string erpFileServer = eConfig.GetErpFilePath();
            // Only jpg, gif and png names are fetched; the placeholder name 'missing.jpg' also
            // passes and is looked up like any other name.
            if (!string.IsNullOrEmpty(erpFileServer) && IsValidExtention(config.PictureFileName))
            {
                string filePath = Path.Combine(erpFileServer, "Images", config.PictureFileName);
                string remoteFile = Utility.GetFile(FileServerType.ErpFileServer, filePath);

                if (!string.IsNullOrEmpty(remoteFile))
                {
                    // Path.Combine returns remoteFile itself when it is rooted; otherwise the file
                    // is resolved under the application folder.
                    string physicalFilePath = Path.Combine(request.PhysicalApplicationPath, remoteFile);
                    string source = imageProcessor.Process(physicalFilePath);
                    if (!string.IsNullOrEmpty(source))
                    {
                        response.WriteImageFile(source);
                        return;
                    }
                }
            }

            // Only for this client type is the article's 'PictNo' value tried, either as a rooted
            // path or relative to the file server's Images folder.
            if (eConfig.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                string source = null;
                string pictureFile = ErpServerCommon.GetArticleValue("PictNo", config.ArticleNo) as string;
                if (!string.IsNullOrEmpty(pictureFile) && IsValidExtention(pictureFile))
                {
                    if (Path.IsPathRooted(pictureFile))
                    {
                        string picturePath = Utility.GetFile(FileServerType.ErpFileServer, pictureFile);
                        if (!string.IsNullOrEmpty(picturePath))
                        {
                            source = imageProcessor.Process(picturePath);
                        }
                    }
                    else if (!string.IsNullOrEmpty(erpFileServer))
                    {
                        string filePath = Path.Combine(erpFileServer, "Images", pictureFile);
                        string remoteFile = Utility.GetFile(FileServerType.ErpFileServer, filePath);
                        if (!string.IsNullOrEmpty(remoteFile))
                        {
                            source = imageProcessor.Process(remoteFile);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(source))
                {
                    response.WriteImageFile(source);
                    return;
                }
            }

            // The missing picture also goes through ImageProcessor, so it is sized like a real
            // picture and saved to the same cache path.
            if (!string.IsNullOrEmpty(LocalMissingPictureFile))
            {
                string source = imageProcessor.Process(LocalMissingPictureFile);
                if (!string.IsNullOrEmpty(source))
                {
                    response.WriteImageFile(source);
                    return;
                }
            }

            response.StatusCode = 404;
        }

        /// <summary>
        /// Compares the lower-cased extension, without its dot, against jpg, gif and png.
        /// </summary>
        private bool IsValidExtention(string pictureFile)
        {
            if (string.IsNullOrWhiteSpace(pictureFile))
            {
                return false;
            }

            string extention = Path.GetExtension(pictureFile).Trim('.').ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(extention))
            {
                return false;
            }

            var validExtentions = new List<string>
            {
                "jpg",
                "gif",
                "png"
            };

            return validExtentions.Contains(extention);
        }
        /// <summary>
        /// Processor keeps no per-request fields, so one instance may serve many requests.
        /// </summary>
        public bool IsReusable { get { return true; } }

        /// <summary>
        /// Uses the same group check as UserCanUploadImages, but returns false when there is no
        /// library, session or user.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            return Domain.MainClass?.Library?.eShopSession?.User != null && (Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators") || Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Editor"));
        }
    }
}

/*
 * Serves the admin theme and template editor. It lists, loads and saves template files in the
 * repository, and it reads and writes a theme's site.css, site.master and site.js. It exports a
 * theme folder as a zip and the configuration as JSON, links template files to modules, and
 * supplies autocomplete data. Theme names from the route pass through ThemePath, which resolves
 * them under ~/Themes and accepts only a direct child folder, while SaveFile reduces the name to a
 * bare file name instead. Saving a template needs a name starting with z and flags the session for
 * a configuration commit, whereas UpdateTemplateForModule saves the administrator configuration at
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using System.Web.Mvc;
using Newtonsoft.Json;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Services;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers {
    [RouteArea("ZAdmin", AreaPrefix = "z-admin")]
    [RoutePrefix("Templates")]
    [EvvilixAuthorize(new string[] { "Administrators" })]
    public class TemplatesController : AdminController {
        // Injected configuration, read only by ThemeExport and Export; the other actions read
        // Domain.Configuration instead.
        private readonly eShopConfiguration eShopConfiguration;

        public TemplatesController(eShopConfiguration eShopConfiguration) {
            this.eShopConfiguration = eShopConfiguration;
        }

        [Route("")]
        public ActionResult Index() {
            return View();
        }

        [Route("ListAvailableTemplates")]
        public ActionResult ListAvailableTemplates() {
            // Json is called without JsonRequestBehavior.AllowGet here and in the other JSON
            // actions, so MVC rejects GET requests to them and callers have to POST.
            var list = RepositoryHelpers.ListFilesFromRepository("Templates");
            return Json(list);
        }

        [Route("ListDesigns")]
        public ActionResult ListDesigns() {
            // Only folders that contain a site.master and whose name is also a configured design
            // are listed (see _availableDesigns).
            return Json(AvailableDesigns());
        }

        [Route("preview/{theme}")]
        public ActionResult Preview(string theme) {
            // Only a configured design name is put on the current user's session; an unknown name
            // is ignored and the redirect still happens, leaving the user's existing design in
            // place.
            if (Domain.Configuration.Designs.Cast<Design>().Any(x => x.Name == theme)) {
                Domain.MainClass.Library.eShopSession.User.Design = theme;
            }
            return Redirect(Domain.GetApplicationPath("main.aspx"));
        }

        [Route("export/{theme}", Name = "ThemeExport")]
        public ActionResult ThemeExport(string theme) {
            // ThemePath gives null for an empty name or one that does not resolve to a direct
            // child of ~/Themes, such as "..\x" or "Blue\img", and that ends in HttpNotFound
            // below.
            var path = ThemePath(theme);
            //make sure path exists
            if (path != null && Directory.Exists(path)) {
                var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                // The memory stream is not disposed here because the File result must still read
                // it; leaveOpen true keeps it open when disposing the archive writes the zip's
                // central directory.
                var memoryStream = new MemoryStream();
                using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true)) {
                    foreach (var file in files) {
                        // Adding 1 skips the separator after the theme folder, e.g. path
                        // "D:\site\Themes\Blue" and file "D:\site\Themes\Blue\img\a.png" give the
                        // entry name "img\a.png".
                        var relativeFileName = file.Substring(path.Length + 1);
                        //skip htx, custom will be added directly
                        if (Path.GetExtension(relativeFileName).ToLower() == ".htx") continue;
                        //skip dll's from bin, start with Evvilix
                        if (Path.GetExtension(relativeFileName).ToLower() == ".dll" && relativeFileName.StartsWith("Evvilix.")) continue;

                        // Each remaining file is copied whole into an entry that keeps its folder
                        // structure under the theme root.
                        using (var stream = zip.CreateEntry(relativeFileName).Open()) {
                            var bytes = System.IO.File.ReadAllBytes(file);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    //add custom templates
                    var files2 = new ConcurrentDictionary<string, HashSet<string>>();
                    // Groups the custom templates of this theme by file name. For each module, the
                    // first implementation whose design matches the theme (ignoring case) and that
                    // counts as custom is taken, and its file name maps to the set of modules
                    // using it, so a shared file is written once.
                    foreach (Module module in eShopConfiguration.Modules.Cast<Module>()) {
                        //search for a custom theme
                        var implementation = module.Implementations.Cast<ModuleImplementation>().FirstOrDefault(x => string.Equals(x.Design, theme, StringComparison.OrdinalIgnoreCase) && isCustomTemplate(x));
                        if (implementation != null) {
                            files2.GetOrAdd(implementation.FileName, key => new HashSet<string>()).Add(module.Name);
                        }
                    }
                    //save
                    foreach (var key in files2.Keys) {
                        // The entry is named after the modules that use the file, e.g. modules
                        // Cart and Checkout sharing one file give "htx\Cart,Checkout.htx"; HashSet
                        // enumeration order is not guaranteed, so neither is the order of names.
                        using (var stream = zip.CreateEntry(Path.Combine("htx", string.Join(",", files2[key]) + ".htx")).Open()) {
                            // The bytes come from the path that Utility.GetFileFromFusion resolves
                            // for the Templates folder and the implementation's file name.
                            var bytes = System.IO.File.ReadAllBytes(Utility.GetFileFromFusion("Templates", key));
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                //zip does not seek, so it need to be reset here
                memoryStream.Seek(0, SeekOrigin.Begin);
                // The FileStreamResult writes the stream to the response and disposes it; the
                // download is named after the route value.
                return File(memoryStream, "application/zip", theme + ".zip");
            }
            return HttpNotFound();
        }

        // basePath has trailing separators trimmed so it can equal the parent directory of the
        // combined path. "Blue" resolves to basePath\Blue, whose parent is basePath, so it is
        // accepted. "..\Web.config" has the parent of basePath as its parent, and "Blue\img" has
        // basePath\Blue, so both give null; the comparison ignores case.
        private static string ThemePath(string theme) {
            if (string.IsNullOrEmpty(theme)) return null;
            var basePath = Path.GetFullPath(HostingEnvironment.MapPath("~/Themes")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var path = Path.GetFullPath(Path.Combine(basePath, theme));
            return string.Equals(Path.GetDirectoryName(path), basePath, StringComparison.OrdinalIgnoreCase) ? path : null;
        }

        // A name starting with z or Z counts as custom; otherwise the first character must be
        // unchanged by ToUpper, which holds for capitals but also for digits and symbols. An empty
        // FileName makes the indexer throw.
        private static bool isCustomTemplate(ModuleImplementation x) {
            //User template perfixed with z
            if (x.FileName.StartsWith("z", StringComparison.OrdinalIgnoreCase)) return true;
            //Custom templates are first letter is upper caps
            return x.FileName[0].ToString() == (x.FileName[0].ToString()).ToUpper();
        }


        [Route("Export", Name = "ConfigExport")]
        public ActionResult Export() {
            // Serialises the injected configuration with its own serializer settings. The bytes
            // use Encoding.Default, the same encoding LoadTemplate uses, not the UTF-8 used for
            // theme files.
            var config = JsonConvert.SerializeObject(eShopConfiguration, eShopConfiguration.JsonSerializerSettings);
            var bytes = System.Text.Encoding.Default.GetBytes(config);
            return File(bytes, "application/json", "eShopConfiguration.json");
        }

        [Route("CheckTemplateForErrors")]
        public ActionResult CheckTemplateForErrors(string template) {
            // Returns an empty JSON object whatever template is passed.
            return Json(new {
            });
        }

        [Route("SaveTemplate")]
        [ValidateInput(false)]
        public ActionResult SaveTemplate(string filename, string content) {
            // IsReservedName rejects null, empty and any name not starting with z, ignoring case,
            // e.g. "zCart.htx" is saved and "Cart.htx" is refused.
            if (IsReservedName(filename)) {
                return Json(new {
                    success = false,
                    message = "Template name is reserved"
                }); //it has to start with z... since all other are reserved
            }
            RepositoryHelpers.SaveToRepository(content, filename, "Templates");
            // The template is written at once, but the session is only flagged, so a configuration
            // commit is still required afterwards.
            Domain.MainClass.Library.eShopSession.CommitConfigurationRequired = true;
            return Json(new {
                success = true
            });
        }

        [Route("LoadTemplate")]
        public ActionResult LoadTemplate(string filename) {
            // No name rule is applied when reading, unlike SaveTemplate, so reserved templates can
            // be loaded.
            var content = RepositoryHelpers.GetFileFromRepository(filename, "Templates");
            return Content(content, "text/plain", System.Text.Encoding.Default);
        }

        [Route("files/{theme}/{type}")]
        [HttpGet]
        public ActionResult LoadFile(string theme, string type) {
            // Each type maps to a fixed file in the theme folder (css to site.css, master to
            // site.master, js to site.js). Only a missing css file gives a 404 whose description
            // names the path; other misses and unknown types fall through to a plain 404.
            var themePath = ThemePath(theme);
            if (themePath == null) {
                return HttpNotFound();
            }
            if (type == "css") {
                var file = Path.Combine(themePath, "site.css");
                if (System.IO.File.Exists(file)) {
                    var contents = System.IO.File.ReadAllText(file, System.Text.Encoding.UTF8);
                    return Content(contents, "text/plain", System.Text.Encoding.UTF8);
                }
                return HttpNotFound(file + " does not exist.");
            }
            else if (type == "master") {
                var file = Path.Combine(themePath, "site.master");
                if (System.IO.File.Exists(file)) {
                    return Content(System.IO.File.ReadAllText(file, System.Text.Encoding.UTF8), "text/plain", System.Text.Encoding.UTF8);
                }
            }
            else if (type == "js") {
                var file = Path.Combine(themePath, "site.js");
                if (System.IO.File.Exists(file)) {
                    return Content(System.IO.File.ReadAllText(file, System.Text.Encoding.UTF8), "text/plain", System.Text.Encoding.UTF8);
                }
            }
            return HttpNotFound();
        }

        // The steps run in a fixed order. Letters directly before # are stripped, e.g. "div#main"
        // becomes "#main". Line breaks and the indentation after them are removed, joining lines
        // with no space. Other whitespace runs become one space, and single spaces around :,;{}
        // are dropped. Comments are removed last.
        public static string RemoveWhiteSpaceFromStylesheets(string body) {
            //remove maxUnderScore, secondMaxUnderScore and other ISE notations
            body = Regex.Replace(body, "[a-zA-Z]+#", "#");

            //remove tabs, spaces, newlines, etc.
            body = Regex.Replace(body, @"[\n\r]+\s*", string.Empty);

            //Format to our 'standards'
            body = Regex.Replace(body, @"\s+", " "); //whitespace to space
            // One optional space per side is enough because the previous step has already
            // collapsed runs of whitespace, e.g. "a { color : red ; }" becomes "a{color:red;}" and
            // then "a{color:red}" on the next line.
            body = Regex.Replace(body, @"\s?([:,;{}])\s?", "$1");
            body = body.Replace(";}", "}");
            // Drops the unit only from a bare zero after a space or colon, e.g. "margin:0px 0em"
            // becomes "margin:0 0", while "10px" keeps its unit because "1" precedes the 0.
            body = Regex.Replace(body, @"([\s:]0)(px|pt|%|em|rem)", "$1"); //Add rem to remove

            // Remove comments.
            body = Regex.Replace(body, @"/\*[\d\D]*?\*/", string.Empty); //remove multiline comments

            return body;
        }

        [Route("files/{theme}/{type}")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SaveFile(string theme, string type, string content) {
            // Empty content is rejected before anything touches the disk.
            if (string.IsNullOrEmpty(content)) {
                return Json(new {
                    success = false,
                    message = "Content is empty"
                });
            }
            // Only the last path segment without its extension is kept, e.g. "..\Blue" and
            // "Blue.old" both become "Blue"; that folder must then exist under ~/Themes.
            theme = Path.GetFileNameWithoutExtension(theme);
            if (!Directory.Exists(HostingEnvironment.MapPath(Path.Combine("~/Themes/", theme)))) {
                return Json(new {
                    success = false,
                    message = "Invalid theme"
                });
            }
            if (type == "css") {
                // After writing site.css, any site.min.css beside it is deleted and the bundle
                // cache is cleared; a site.master write does neither, and a site.js write only
                // clears the cache.
                System.IO.File.WriteAllText(HostingEnvironment.MapPath(Path.Combine("~/Themes/", theme, "site.css")), content, System.Text.Encoding.UTF8);
                var minFile = HostingEnvironment.MapPath(Path.Combine("~/Themes/", theme, "site.min.css"));
                if (System.IO.File.Exists(minFile)) {
                    System.IO.File.Delete(minFile);
                }
                BundleHelper.ClearBundleCache();

                return Json(new {
                    success = true
                });
            }
            else if (type == "master") {
                System.IO.File.WriteAllText(HostingEnvironment.MapPath(Path.Combine("~/Themes/", theme, "site.master")), content, System.Text.Encoding.UTF8);
                return Json(new {
                    success = true
                });
            }
            else if (type == "js") {
                System.IO.File.WriteAllText(HostingEnvironment.MapPath(Path.Combine("~/Themes/", theme, "site.js")), content, System.Text.Encoding.UTF8);
                BundleHelper.ClearBundleCache();
                return Json(new {
                    success = true
                });
            }
            // Any other type gives a 404 after the theme check, and nothing is written.
            return HttpNotFound();
        }

        [Route("PossibleModules")]
        public ActionResult PossibleModules(string filename) {
            if (string.IsNullOrEmpty(filename)) {
                return Json(new string[] { });
            }
            var possibleResult = new HashSet<string>();
            foreach (Module module in Domain.Configuration.Modules) {
                if (module == null) continue;
                if (module.Implementations == null || module.Implementations.Count == 0) continue;

                foreach (ModuleImplementation implementation in module.Implementations) {
                    if (implementation == null) continue;
                    if (string.IsNullOrEmpty(implementation.FileName)) continue;
                    if (string.IsNullOrEmpty(filename)) continue;

                    // This is a substring test: a module is added if the given name contains any
                    // of its implementation file names, ignoring case, e.g. "zCart.htx" contains
                    // "Cart.htx". The break stops after a module's first match, and the HashSet
                    // keeps each module name once.
                    if (filename.IndexOf(implementation.FileName, StringComparison.InvariantCultureIgnoreCase) > -1) {
                        possibleResult.Add(module.Name);
                        break;
                    }
                }
            }
            return Json(possibleResult);
        }

        [Route("UpdateTemplateForModule")]
        public ActionResult UpdateTemplateForModule(string template, string module, string design) {
            // If the indexer gives no Module for that name, a new Module(module, null) is stored
            // under it before the template is set, so an unknown name creates a module.
            if (!(Domain.Configuration.Modules[module] is Module m)) {
                Domain.Configuration.Modules[module] = m = new Module(module, null);
            }
            m.SetTemplate(template, design);
            // Unlike SaveTemplate, this change is persisted immediately, with false passed to the
            // save call.
            Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
            return Json(new {
                success = true
            });
        }

        [Route("AutoComplete")]
        public ActionResult AutoComplete(string prefix) {
            // Strips the "$z:text" marker and any surrounding brackets, e.g. "$z:text[TXT_CA"
            // becomes "[TXT_CA" and then "TXT_CA"; a null prefix throws here.
            prefix = prefix.Replace("$z:text", string.Empty).Trim(new char[] { '[', ']' });

            if (prefix.ToUpper().StartsWith("TXT")) {
                var output = new List<AutoCompleteResponse>();
                foreach (Text text in Domain.Configuration.Texts) {
                    // Text names are matched against the upper-cased prefix with a case-sensitive
                    // StartsWith, so "txt_ca" finds "TXT_CART" but not "Txt_Cart".
                    if (text.Name.StartsWith(prefix.ToUpper())) {
                        // The backslash before $ in the snippet makes the editor insert a literal
                        // "$z:text[...]", and docHTML shows the localized text.
                        output.Add(new AutoCompleteResponse() {
                            value = text.Name,
                            caption = text.Name,
                            meta = "Global Text",
                            type = "snippet",
                            snippet = "\\$z:text[" + text.Name + "]",
                            docHTML = text.Localized()
                        });
                    }
                }
                return Json(output);
            }

            // Any prefix not starting with TXT, ignoring case, gives a JSON null.
            return Json(null);
        }

        private static bool IsReservedName(string name) {
            if (string.IsNullOrEmpty(name)) return true;
            return !name.StartsWith("z", true, CultureInfo.InvariantCulture); //only theme contributors can save templates
        }

        // Lower-case property names are serialised as they are; name and score are never set here,
        // so they come out as null and 0.
        public class AutoCompleteResponse {
            public string caption { get; set; }
            public string value { get; set; }
            public string meta { get; set; }
            public string name { get; set; }
            public int score { get; set; }
            public string type { get; set; }
            public string snippet { get; set; }

            public string docHTML { get; set; }
        }

        // Keeps only the folder names flagged true, meaning they are also configured designs.
        public static List<string> AvailableDesigns() => _availableDesigns().Where(x => x.Value).Select(x => x.Key).ToList();

        static Dictionary<string, bool> _availableDesigns() {
            var availableDesigns = new Dictionary<string, bool>();
            var files = Directory.GetFiles(HostingEnvironment.MapPath("~/Themes"), "site.master", SearchOption.AllDirectories);
            foreach (string file in files) {
                // Removing the file name leaves the folder path with a trailing separator,
                // GetDirectoryName trims that separator, and GetFileName takes the last segment,
                // e.g. "...\Themes\Blue\site.master" becomes "Blue". The search is recursive, so
                // "...\Themes\Blue\old\site.master" yields "old".
                var design = Path.GetFileName(Path.GetDirectoryName(file.Substring(0, file.Length - Path.GetFileName(file).Length)));
                var remote = false;
                foreach (Design d in Evvilix.eShop.Web.Base.Domain.Configuration.Designs) {
                    // The match is exact and case-sensitive against the configured design names.
                    if (d.Name.Equals(design)) remote = true;
                }

                // When several folders share a name, the first one found decides its flag.
                if (!availableDesigns.ContainsKey(design)) availableDesigns.Add(design, remote);
            }
            return availableDesigns;
        }
    }

    /// <summary>
    /// Every property is rebuilt from Domain.Configuration on each read, and nothing is cached.
    /// </summary>
    public class AutoCompleteData {
        /// <summary>
        /// Module names starting with "Admin_" are left out.
        /// </summary>
        public List<string> Modules => Domain.Configuration.Modules.Cast<Module>().Select(x => x.Name).Where(x => !x.StartsWith("Admin_")).ToList();

        /// <summary>
        /// ToDictionary throws ArgumentException if two texts share a name.
        /// </summary>
        public Dictionary<string, string> GlobalTexts => Domain.Configuration.Texts.Cast<Text>().ToDictionary(x => x.Name, x => x.Localized());

        public List<string> GlobalImages => Domain.Configuration.Images.Cast<Image>().Select(x => x.Name).ToList();

        /// <summary>
        /// Each data class key maps to the lower-cased member names of its fields enum, e.g.
        /// "group" uses ProductGroupFields and the "zpider" keys use the EvvilixOrder enums.
        /// </summary>
        public Dictionary<string, string[]> DataClasses => new Dictionary<string, string[]>() {
            {
                        "article",
                         Enum.GetNames(typeof(ArticleFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "articlediscount",
                        Enum.GetNames(typeof(ArticleDiscountFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },
                        {
                        "chaincustomer",
                         Enum.GetNames(typeof(ChainCustomerFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "contact",
                         Enum.GetNames(typeof(ContactFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "culture",
                         Enum.GetNames(typeof(CultureFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "customer",
                         Enum.GetNames(typeof(CustomerFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "deliveryaddress",
                         Enum.GetNames(typeof(DeliveryAddressFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "document",
                         Enum.GetNames(typeof(DocumentFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "erpdocument",
                         Enum.GetNames(typeof(ErpDocumentFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "freight",
                         Enum.GetNames(typeof(FreightFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "menu",
                         Enum.GetNames(typeof(MenuFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "order",
                        Enum.GetNames(typeof(OrderFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "orderline",
                         Enum.GetNames(typeof(OrderLineFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "group",
                         Enum.GetNames(typeof(ProductGroupFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "quickorder",
                         Enum.GetNames(typeof(QuickOrderFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "search",
                         Enum.GetNames(typeof(SearchFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "shoppingcart",
                         Enum.GetNames(typeof(ShoppingCartFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "showelement",
                        Enum.GetNames(typeof(ShowElementFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "support",
                         Enum.GetNames(typeof(SupportFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "webuser",
                        Enum.GetNames(typeof(WebUserFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "zpiderorder",
                        Enum.GetNames(typeof(EvvilixOrderFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        },{
                        "zpiderorderline",
                         Enum.GetNames(typeof(EvvilixOrderLineFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }, {
                        "image",
                         Enum.GetNames(typeof(ImageFields))
                        .Select(x => x.ToLower())
                        .ToArray()
                        }
                    };
    }
}

/*
 * Tests the redirect, URL rewrite, spell-check, unit support and search plug-ins. Plug-ins that
 * read files through the hosting environment run inside one separate ASP.NET application domain.
 * There WebSite.Run passes the name of a private static test method to the host, which calls it by
 * reflection and hands back any exception text; the xUnit test rethrows that text as a failure.
 * Inside the host, Request installs a current HttpContext for a path. Match asks a route
 * collection which route that request hits, and Follow also runs the matched handler to read
 * status and redirect location. The spell-check and unit tests need no web context and run
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Xml.Linq;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using RAMDirectory = Lucene.Net.Store.RAMDirectory;
using Plugin.Redirect;
using Plugin.Search;
using Plugin.Spellcheker;
using Plugin.Spellcheker.Controllers;
using Plugin.UnitSupport;
using Plugin.UrlRewrite;
using Xunit;

namespace Plugins3.Tests
{
    /// <summary>
    /// An ASP.NET application domain on a scratch web root (the plug-ins read files through
    /// HostingEnvironment.MapPath, which needs one); the test methods named run inside it.
    /// </summary>
    public sealed class WebSite : MarshalByRefObject
    {
        /// <summary>
        /// Built once, on the first Run: a fresh temp root whose bin holds copies of every DLL
        /// beside the tests, since the application domain loads its assemblies from bin. All hosted
        /// tests then share this root's files and the domain's static state.
        /// </summary>
        static readonly Lazy<WebSite> Host = new Lazy<WebSite>(() =>
        {
            var root = Path.Combine(Path.GetTempPath(), "plugins3-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(root, "bin", Path.GetFileName(dll)));
            // The host is created in the new domain and only a proxy comes back, which is why
            // WebSite derives from MarshalByRefObject.
            return (WebSite)ApplicationHost.CreateApplicationHost(typeof(WebSite), "/", root);
        });

        /// <summary>
        /// Runs inside the host domain. The named method must be a static, non-public,
        /// parameterless member of PluginTests. The result is null on success or the inner
        /// exception's text, and a string crosses back to the test domain by value.
        /// </summary>
        public string Invoke(string method)
        {
            try
            {
                typeof(PluginTests).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                return null;
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.ToString();
            }
            finally
            {
                // Clears the context a test installed, so the next hosted test never starts inside
                // an old request.
                HttpContext.Current = null;
            }
        }

        public static void Run(string method)
        {
            // A non-null answer is the hosted test's exception text, rethrown here so xUnit
            // reports it.
            var error = Host.Value.Invoke(method);
            if (error != null) throw new Xunit.Sdk.XunitException(error);
        }

        /// <summary>A request for the path (relative to the application) as the current one.</summary>
        public static HttpContext Request(string path, string query = "")
        {
            // Sets and returns the context; plug-in code reading HttpContext.Current sees this
            // request until another Request call or the clearing at the end of Invoke.
            return HttpContext.Current = new HttpContext(new WorkerRequest(path, query));
        }

        /// <summary>Mono's SimpleWorkerRequest splits "a/b" into file "a" and path info "/b" and doubles the slash in the raw URL.</summary>
        sealed class WorkerRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// path keeps a leading slash added to the relative path; query is stored as given, and
            /// "" means none.
            /// </summary>
            readonly string path, query;
            public WorkerRequest(string path, string query) : base(path, query, new StringWriter()) { this.path = "/" + path; this.query = query; }
            public override string GetUriPath() => path;
            public override string GetFilePath() => path;
            public override string GetPathInfo() => "";
            /// <summary>
            /// For example ("old/page/", "utm=1") gives "/old/page/?utm=1", and an empty query
            /// gives the path alone.
            /// </summary>
            public override string GetRawUrl() => query == "" ? path : path + "?" + query;
        }
    }

    public class PluginTests
    {
        static void Write(string file, params string[] lines)
        {
            // Paths are relative to the hosted application's root, where the plug-ins look for
            // their Config files.
            var path = Path.Combine(HttpRuntime.AppDomainAppPath, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Gives null when no route matches, which several asserts rely on.
        /// </summary>
        static RouteData Match(RouteCollection routes, string path, string query = "") =>
            routes.GetRouteData(new HttpContextWrapper(WebSite.Request(path, query)));

        /// <summary>Runs the handler of the route the request matched; gives status and location.</summary>
        static string Follow(RouteCollection routes, string path, string query = "")
        {
            // The path must match a route; Follow reads the handler from the match and is never
            // used with one that fails.
            var data = Match(routes, path, query);
            var context = HttpContext.Current;
            data.RouteHandler.GetHttpHandler(new RequestContext(new HttpContextWrapper(context), data)).ProcessRequest(context);
            return context.Response.StatusCode + " " + context.Response.RedirectLocation;
        }

        [Fact]
        public void Redirect_map_sends_listed_old_addresses_on_permanently() => WebSite.Run(nameof(RedirectMap));

        static void RedirectMap()
        {
            // A comment line, an empty line and one entry; each entry splits at its first colon,
            // so the target keeps the colon after http.
            Write("Config/Redirect/urls.config", "# old site", "", "/Old/Page/:http://shop.test/new");
            // Group entries map a path to a group number; "abc" is not a number, so that entry
            // gets no route.
            Write("Config/Redirect/groups.config", "/old/boots:abc", "/old/shoes:12");
            var routes = new RouteCollection();
            // Route registration reads the config files through the hosting environment, so a
            // request must be current first.
            WebSite.Request("default.aspx");
            new Redirect().RegisterRoutes(routes);

            // Keys ignore case, outer slashes and the query; the query goes on to the target.
            Assert.Equal("301 http://shop.test/new?utm=1", Follow(routes, "old/page/", "utm=1"));
            Assert.Equal("301 http://shop.test/new", Follow(routes, "OLD/PAGE"));
            Assert.NotNull(Match(routes, "old/shoes"));
            Assert.Null(Match(routes, "old/boots"));  // a group target that is no number
            Assert.Null(Match(routes, "new/page"));

            // Clearing the cache reads the files again.
            Write("Config/Redirect/urls.config", "/new/page:https://shop.test/a:b");
            WebSite.Request("debug.aspx");
            // Handling the clear-cache event rereads both files; the old key stops matching and
            // the new one redirects.
            new RedirectClearCacheHandler().Handle(new ClearCacheEvent());
            Assert.Equal("301 https://shop.test/a:b", Follow(routes, "new/page"));
            Assert.Null(Match(routes, "old/page"));
        }

        [Fact]
        public void Classic_routes_take_group_and_article_from_the_address() => WebSite.Run(nameof(ClassicRoutes));

        static void ClassicRoutes()
        {
            var routes = new RouteCollection();
            new UrlRewriteClassicPlugin().RegisterRoutes(routes);

            // Two path segments before the group number select the products2 route, and the words
            // after the number are ignored.
            var group = Match(routes, "products/tools/hand-tools/12/hammers");
            Assert.Equal(("articlelist", "12"), ((string)group.Values["page"], (string)group.Values["gid"]));
            Assert.Same(routes["products2"], group.Route);
            // With no segment before the number, products0 matches instead.
            Assert.Same(routes["products0"], Match(routes, "products/12/hammers").Route);
            Assert.Null(Match(routes, "products/tools/abc/hammers"));   // gid must be digits

            var article = Match(routes, "details/tools/A-100/big-hammer");
            Assert.Equal(("article", "A-100"), ((string)article.Values["page"], (string)article.Values["artno"]));
            // An article number alone takes the details-artno route.
            Assert.Same(routes["details-artno"], Match(routes, "details/A-100").Route);
            // A bare "search" maps to the article list page.
            Assert.Equal("articlelist", Match(routes, "search").Values["page"]);
        }

        [Fact]
        public void Seo_routes_follow_group_titles_and_links_are_built_from_them() => WebSite.Run(nameof(SeoRoutesAndLinks));

        static void SeoRoutesAndLinks()
        {
            // An in-memory configuration: one site with en-GB as default and three cultures.
            // Culture routes are turned off, Tools is group 1 on level 0 and Hammers is group 12
            // on level 1, each with localized titles.
            var configuration = new eShopConfiguration();
            var site = new Site("Shop") { DefaultCulture = "en-GB" };
            site.Cultures.Add(new Culture("en-GB", true));
            site.Cultures.Add(new Culture("nb-NO", true));
            site.Cultures.Add(new Culture("ru-RU", true));
            configuration.Sites.Add(site);
            var module = new Evvilix.eShop.Lib.Configuration.Module("URL_SETTINGS", "").SetProperty("enableCultures", false);
            configuration.Modules.Add(module);
            var tools = new ProductGroupItem("Tools") { Id = 1, Title = new Text("title", "Tools") };
            tools.Title.TextValues.Add("nb-NO", "Utstyr");
            tools.Title.TextValues.Add("ru-RU", "Инструменты");     // no letter the paths keep: no redirect for it
            var hammers = new ProductGroupItem("Hammers") { Id = 12, Title = new Text("title", "Hammers & Mallets") };
            hammers.Title.TextValues.Add("nb-NO", "Hammere");
            configuration.ProductGroup.SetProductGroupItem(tools, 0);
            configuration.ProductGroup.SetProductGroupItem(hammers, 1);

            // The shared host's static route table is cleared first, so routes from earlier hosted
            // tests cannot match.
            RouteTable.Routes.Clear();
            new UrlRewritePlugin(configuration, null).RegisterRoutes(RouteTable.Routes);
            var routes = RouteTable.Routes;

            // Paths follow the default culture's titles: "Hammers & Mallets" becomes
            // "hammers-mallets", lowercased with the ampersand dropped and spaces joined by
            // hyphens. Here gid comes back as an int, unlike the classic routes' string.
            var list = Match(routes, "tools/hammers-mallets");
            Assert.Equal(("articlelist", 12), ((string)list.Values["page"], (int)list.Values["gid"]));
            var article = Match(routes, "tools/hammers-mallets/big-hammer/A100");
            Assert.Equal(("article", 12, "A100"), ((string)article.Values["page"], (int)article.Values["gid"], (string)article.Values["artno"]));
            Assert.Equal("A100", Match(routes, "p/A100").Values["artno"]);
            // Without culture routes, the other culture's path and the old details/ addresses redirect.
            Assert.Equal("302 /tools/hammers-mallets/A100", Follow(routes, "utstyr/hammere/A100"));
            // Old details addresses redirect with 302 to the short /p/ form, keeping the name and
            // article number.
            Assert.Equal("302 /p/big-hammer/A100", Follow(routes, "details/big-hammer/A100"));
            // The empty path matches none of these routes.
            Assert.Null(Match(routes, ""));

            WebSite.Request("default.aspx");
            var links = new UrlRewriteUrlProvider(configuration);
            // "Big Hammer, 2 kg" becomes "big-hammer-2-kg": lowercase, comma dropped, words joined
            // by hyphens, under the group's path.
            Assert.Equal("/tools/hammers-mallets/big-hammer-2-kg/A100", links.GetUri("Big Hammer, 2 kg", "A100", 12, "product", "en-GB"));
            Assert.Equal("/tools/hammers-mallets", links.GetUri("-", null, 12, "group", "en-GB"));
            // Here the group comes as "1" in the second argument with 0 in the third, and the link
            // resolves to the top group's path.
            Assert.Equal("/tools", links.GetUri("-", "1", 0, "group", "en-GB"));
        }

        [Fact]
        public void Misspelt_words_are_corrected_from_the_product_dictionary()
        {
            // Created without its constructor, which builds the dictionary from product data; the
            // fields that constructor sets are filled in by reflection instead.
            var service = (SpellCheckerService)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(SpellCheckerService));
            // The dictionary as the constructor builds it from product names and numbers (word -> count).
            var dictionary = new System.Collections.Concurrent.ConcurrentDictionary<string, int>(
                new Dictionary<string, int> { ["hammer"] = 3, ["hammers"] = 1, ["tape"] = 5, ["tale"] = 1, ["pliers"] = 2, ["a-100"] = 1 });
            Set(service, "_dictionary", dictionary);
            Set(service, "_stoppOrd", new HashSet<string> { "og", "the" });
            // The longest word here is "hammers", 7 letters; input longer than that plus 2 is
            // returned unchanged, so "hammerhammer" at 12 letters is.
            Set(service, "_maxWordLength", dictionary.Keys.Max(k => k.Length));

            // Input is lowercased first; "hamer" is one insertion away from "hammer".
            Assert.Equal("hammer", service.Correct("Hamer").Result);     // one edit, the most frequent word
            // "tace" is one edit from both "tape" (5) and "tale" (1).
            Assert.Equal("tape", service.Correct("tace").Result);        // the higher count wins among one-edit words
            Assert.Equal("pliers", service.Correct("plyres").Result);    // two edits
            Assert.Equal("og", service.Correct("OG").Result);            // stop words are known
            Assert.Equal("qqqqq", service.Correct("qqqqq").Result);      // nothing near
            Assert.Equal("hammerhammer", service.Correct("hammerhammer").Result); // longer than any word + 2

            // Each word is corrected on its own: "hamer" becomes hammer, "og" is a stop word and
            // kept, and "A-100" is lowercased to a known word. At least one word changed, so
            // changed is True.
            var result = (JsonResult)new SpellCheckController(service).Correct("hamer og A-100").Result;
            Assert.Equal("{ correctedQuery = hammer og a-100, changed = True }", result.Data.ToString());
            result = (JsonResult)new SpellCheckController(service).Correct("Hammer tape").Result;
            // When no word changes, correctedQuery is empty and changed is False; a difference in
            // case alone does not count.
            Assert.Equal("{ correctedQuery = , changed = False }", result.Data.ToString());
        }

        /// <summary>
        /// The field must be a private or protected instance field declared on the object's own
        /// runtime type.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Worked cases: 3 x 12 = 36; 24 / 12 = 2; "2,5" read as 2.5, and 2.5 x 4 = 10; factor 0
        /// leaves 7 unchanged.
        /// </summary>
        [Theory]
        [InlineData("3", "12", "1", 36)]      // method 1 multiplies by the factor
        [InlineData("24", "12", "0", 2)]      // otherwise the amount is divided by it
        [InlineData("2,5", "4", "1", 10)]     // comma decimals
        [InlineData("7", "0", "1", 7)]        // no factor: the amount as it is
        public void Amount_is_converted_by_the_units_factor(string amount, string factor, string method, decimal expected)
        {
            // Method "1" is passed as UseDivision = true, the case the data expects to multiply.
            var control = new UpdateAmount { Amount = amount, Factor = factor, UseDivision = method == "1" };
            Assert.Equal(expected, control.ComputedAmount);
        }

        [Fact]
        public void Amount_control_shows_only_while_the_base_unit_is_chosen()
        {
            // Unit type 1 is the piece with factor 1, and unit type 5 a box of factor 12 with
            // method 1.
            var units = XDocument.Parse("<root><UT UnitTypeNo='1' Name='Piece' Factor='1' UnitInSales='2'/><UT UnitTypeNo='5' Name='Box' Factor='12' Method='1' UnitInSales='1'/></root>");
            // The control is on for unit 5 and off for unit 1, and off when the chosen unit is
            // missing from the XML.
            Assert.True(new UpdateAmount { Xml = units, UnitType = "5" }.IsEnabled);
            Assert.False(new UpdateAmount { Xml = units, UnitType = "1" }.IsEnabled);
            Assert.False(new UpdateAmount { Xml = XDocument.Parse("<root/>"), UnitType = "5" }.IsEnabled);

            // ToGuid takes the first 16 bytes of the SHA-1 of the UTF-8 article number, so the
            // same number always gives the same Guid.
            var sha = new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("A100"));
            Assert.Equal(new Guid(sha.Take(16).ToArray()), UnitSupportPlugin.ToGuid("A100"));
        }

        [Fact]
        public void Search_analysis_finds_parts_of_words_and_synonyms_and_counts_facets() => WebSite.Run(nameof(SearchAnalysis));

        static void SearchAnalysis()
        {
            // One synonym line, read by the analyser from the application's Config folder, which
            // is why a request is made current next.
            Write("Config/search/synonyms.config", "spiker nails");
            WebSite.Request("default.aspx");
            // The plug-in's analyser (n-grams of 2-20 letters, synonyms from Config/search/synonyms.config).
            var analyzer = (Lucene.Net.Analysis.Analyzer)Activator.CreateInstance(typeof(SearchPlugin).Assembly.GetType("Plugin.Search.Lucene.EvvilixAnalyzer"), true);
            using (var writer = new IndexWriter(new RAMDirectory(), analyzer, IndexWriter.MaxFieldLength.UNLIMITED))
            {
                void Add(string number, string keywords, string group)
                {
                    var doc = new Document();
                    // number is indexed unanalysed, so it can be matched exactly and sorted on;
                    // keywords are analysed into n-grams and synonyms.
                    doc.Add(new Field("number", number, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("keywords", keywords, Field.Store.NO, Field.Index.ANALYZED));
                    // The group name is stored unanalysed so facets can count whole names.
                    doc.Add(new Field("prodcat1descr", group, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    // Price is ten times the number's length: A1 20, A22 30, B333 40, B4444 50.
                    doc.Add(new NumericField("price", Field.Store.YES, true).SetDoubleValue(number.Length * 10));
                    writer.AddDocument(doc);
                }
                Add("A1", "Claw Hammer steel", "Hammers");
                Add("A22", "Sledge hammer", "Hammers");
                Add("B333", "Nails 50 mm", "Fasteners");
                Add("B4444", "Screws", "Fasteners");

                using (var reader = writer.GetReader())
                using (var searcher = new IndexSearcher(reader))
                {
                    // With AND as default operator, every word of a query must match the number or
                    // the keywords.
                    var parser = new MultiFieldQueryParser(Lucene.Net.Util.Version.LUCENE_30, new[] { "number", "keywords" }, analyzer) { DefaultOperator = QueryParser.Operator.AND };
                    string[] Find(string text, Query filter = null)
                    {
                        var query = new BooleanQuery { { parser.Parse(text), Occur.MUST } };
                        if (filter != null) query.Add(filter, Occur.MUST);
                        // Sorting by number, not score, gives a fixed order to compare against.
                        return searcher.Search(query, null, 10, new Sort(new SortField("number", SortField.STRING, false))).ScoreDocs.Select(d => searcher.Doc(d.Doc).Get("number")).ToArray();
                    }
                    // Search() turns each word into a prefix ("word*"); n-grams also find inner parts.
                    Assert.Equal(new[] { "A1", "A22" }, Find("hamm*"));
                    Assert.Equal(new[] { "A22" }, Find("hamm* sled*"));
                    // "amme*" matches both hammers through inner n-grams, but "steel*" must also
                    // match, which leaves A1.
                    Assert.Equal(new[] { "A1" }, Find("amme* steel*"));
                    Assert.Equal(new[] { "B333" }, Find("spiker*"));                    // synonym of nails
                    // The inclusive range 25 to 40 keeps A22 at 30 and B333 at 40.
                    Assert.Equal(new[] { "A22", "B333" }, Find("*:*", NumericRangeQuery.NewDoubleRange("price", 25, 40, true, true)));

                    // "hamm* OR nail*" hits A1, A22 and B333, so Hammers counts 2 and Fasteners 1.
                    var facets = new SimpleFacetedSearch(reader, new[] { "prodcat1descr" }).Search(parser.Parse("hamm* OR nail*"), 10);
                    Assert.Equal(3, facets.TotalHitCount);
                    Assert.Equal(new[] { "Fasteners:1", "Hammers:2" }, facets.HitsPerFacet.Select(f => f.Name + ":" + f.HitCount).OrderBy(x => x));
                }
            }
        }
    }
}

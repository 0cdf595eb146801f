/*
 * Checks several shop plugins, each on its own: a freight SOAP client and the Matinfo template tag
 * against HTTP stubs on fixed local ports, resize addresses and the resized-picture cache, the
 * Google merchant feed's XML, the OCI punch-out mapping file, and the product-info memo format.
 * Tests share no state but the process. Each writes into a fresh temp folder from TempDir. The OCI
 * test sets the AppDomain's application path and HttpContext.Current, and clears
 * HttpContext.Current in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using System.Xml.Serialization;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Stubs.AxiaFrakt;
using Evvilix.Stubs.Matinfo;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Template;
using Evvilix.Sys.Lib.Utils;
using Plugin.AxiaFrakt.AxiaFrakt;
using Plugin.GoogleMerchantFeed.Models;
using Plugin.ImageUpload;
using Plugin.ImageUpload.Config;
using Plugin.Matinfo.Controllers;
using Plugin.OciPunchOut;
using Plugin.ProductInfoEditor;
using Xunit;
using Image = System.Drawing.Image;

namespace Plugins2.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Gives each test a folder of its own under the temp path. Nothing here deletes it.
        /// </summary>
        static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "plugins2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Consignments_come_from_the_freight_service_by_key_and_senders_reference()
        {
            // The stub answers on port 18491 from consignments.xml. Sender's reference 34092 gives
            // two consignments, the second without a track-and-trace URL, and a wrong API key
            // comes back as a SOAP fault.
            using (new AxiaFraktStub(18491, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "consignments.xml")))
            using (var client = new AxiafraktPublicSoapClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:18491/wsaxiafrakt/AxiafraktPublic.asmx")))
            {
                var result = client.getConsignments(new ConsignmentsRequest { APIKey = "axia-test-key", SendersRef = "34092" });
                Assert.Equal(new[] { "70712345678901234", "70712345678901241" }, result.Consigments.Select(c => c.ConsignmentNo));
                Assert.Equal("Bring", result.Consigments[0].Carrier);
                Assert.Equal(12.5, result.Consigments[0].Weight);
                Assert.Equal(249.0, result.Consigments[0].EstimatedPrice);
                Assert.Null(result.Consigments[1].TracknTraceURL);
                Assert.Throws<FaultException>(() => client.getConsignments(new ConsignmentsRequest { APIKey = "wrong", SendersRef = "34092" }));
            }
        }

        /// <summary>
        /// "fff" asks for a white canvas of 260x200 and picture 123.jpg. A single number gives a
        /// square: 100 becomes 100x100. 2000x1000 is scaled down keeping its ratio to 1000x500. The
        /// address with "-" and a query turns trim on but still names 8.jpg, and an address with no
        /// size gives 0x0.
        /// </summary>
        [Theory]
        [InlineData("ErpImages/fff/260x200/123", 260, 200, "White", false, "123.jpg")]
        [InlineData("ErpImages/100/55", 100, 100, null, false, "55.jpg")]
        [InlineData("ErpImages/2000x1000/7", 1000, 500, null, false, "7.jpg")]
        [InlineData("ErpImages/-/100/8?folder=x", 100, 100, null, true, "8.jpg")]
        [InlineData("ErpImages/9", 0, 0, null, false, "9.jpg")]
        public void Resize_address_gives_size_background_trim_and_picture(string url, int width, int height, string background, bool trim, string picture)
        {
            var config = new ResizeConfig(url, "/web");
            Assert.Equal(width, config.Width);
            Assert.Equal(height, config.Height);
            Assert.Equal(background != null, config.CreateCanvas);
            if (background != null)
                Assert.Equal(Color.FromKnownColor(KnownColor.White).ToArgb(), config.Background.ToArgb());
            Assert.Equal(trim, config.Trim);
            Assert.Equal(picture, config.PictureFileName);
        }

        [Fact]
        public void Resized_picture_is_cached_for_ten_hours()
        {
            var web = TempDir();
            Directory.CreateDirectory(Path.Combine(web, "ProductPictures"));
            // The source is 300x200. Resized to width 100 with its ratio kept, the height is
            // 200·100/300 = 66.7, which comes out as 66.
            using (var source = new Bitmap(300, 200))
                source.Save(Path.Combine(web, "ProductPictures", "55.jpg"), ImageFormat.Jpeg);

            var config = new ResizeConfig("ErpImages/100/55", web);
            Assert.True(config.WebServerFileExists);
            Assert.False(config.WebServerCacheFileExists);
            var cached = new ImageProcessor(config).Process(config.WebServerFile);
            using (var image = Image.FromFile(cached))
                Assert.Equal(new Size(100, 66), image.Size);
            Assert.True(config.WebServerCacheFileExists);
            // A cache file last written 11 hours ago counts as missing, so the ten-hour limit
            // decides whether a resize is done again.
            File.SetLastWriteTime(cached, DateTime.Now.AddHours(-11));
            Assert.False(config.WebServerCacheFileExists);

            // With a background color the picture is placed on a full 100x100 canvas instead of
            // keeping its 100x66 shape.
            var canvas = new ResizeConfig("ErpImages/fff/100/55", web);
            using (var image = Image.FromFile(new ImageProcessor(canvas).Process(canvas.WebServerFile)))
                Assert.Equal(new Size(100, 100), image.Size);
        }

        [Fact]
        public void Feed_is_written_as_an_atom_feed_with_google_attributes()
        {
            var feed = new Feed { Title = "Shop", Updated = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            feed.Entries.Add(new Entry
            {
                Id = "A1", Title = Plugin.GoogleMerchantFeed.GoogleMerchantFeedHandler.RemoveInvalidXmlSubstrs("Bolt\t10mm"),
                Price = "12.50 NOK", Availablity = "in stock",
                Shipping = new List<Shipping> { new Shipping { Service = "Post", Price = "99.00 NOK" } }
            });
            // Atom is the default namespace and Google's attributes take the "g" prefix. The
            // entry's title, availability and shipping are written under "g", and sale_price is
            // left out when not set.
            var ns = new XmlSerializerNamespaces();
            ns.Add("g", "http://base.google.com/ns/1.0");
            var writer = new StringWriter();
            new XmlSerializer(typeof(Feed), "http://www.w3.org/2005/Atom").Serialize(writer, feed, ns);

            XNamespace atom = "http://www.w3.org/2005/Atom", g = "http://base.google.com/ns/1.0";
            var root = XDocument.Parse(writer.ToString()).Root;
            Assert.Equal(atom + "feed", root.Name);
            Assert.Equal("Shop", root.Element(atom + "title").Value);
            var entry = root.Element(atom + "entry");
            Assert.Equal("Bolt10mm", entry.Element(g + "title").Value);
            Assert.Equal("in stock", entry.Element(g + "availability").Value);
            Assert.Equal("99.00 NOK", entry.Element(g + "shipping").Element(g + "price").Value);
            Assert.Null(entry.Element(g + "sale_price"));
        }

        [Fact]
        public void Matinfo_tag_loads_product_data_once_and_answers_its_entities()
        {
            var configuration = new eShopConfiguration();
            var module = new Module(Plugin.Matinfo.MatinfoPlugin.ModuleName, null)
                .SetProperty("api_key", "k1").SetProperty("api_url", "http://127.0.0.1:18492/v2/");
            configuration.Modules.Add(module);
            var cache = PersistentCache.Create("matinfo", TempDir());
            using (var stub = new MatinfoStub(18492, "k1", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json")))
            {
                // Calls the tag the way a template entity would. SplitKeyword's parts become left
                // and right specifiers; when it gives null, the whole specifier is the left one.
                string Entity(MatinfoHtxExtension tag, string specifier)
                {
                    var context = new ScriptRunContext();
                    var split = Utilities.SplitKeyword(specifier);
                    tag.GetEntity(new EntityItem { Name = "matinfo", Specifier = specifier, LeftSpecifier = split?[0] ?? specifier, RightSpecifier = split?[1] }, context);
                    return context.Result?.ToString();
                }

                var milk = new MatinfoHtxExtension(configuration, cache);
                Assert.Equal(ProviderRetval.Found, milk.Execute(new Hashtable { ["gtin"] = "7038010009457" }, new ScriptRunContext()));
                Assert.Equal("T", Entity(milk, "exists"));
                Assert.Equal("GRM", Entity(milk, "nutrients.fat.unit"));
                Assert.Equal("0.5", Entity(milk, "nutrients.fat"));
                Assert.Equal("Melk", Entity(milk, "allergens"));
                Assert.Equal("Tine", Entity(milk, "brand"));

                // A new tag on the same persistent cache finds the product by "epd" without asking
                // again: the stub still counts 1 request.
                var again = new MatinfoHtxExtension(configuration, cache);
                Assert.Equal(ProviderRetval.Found, again.Execute(new Hashtable { ["epd"] = "7038010009457" }, new ScriptRunContext()));
                Assert.Equal("CONTAINS", Entity(again, "allergens.am.level"));
                Assert.Equal(1, stub.Requests);

                var unknown = new MatinfoHtxExtension(configuration, cache);
                Assert.Equal(ProviderRetval.Failed, unknown.Execute(new Hashtable { ["gtin"] = "123" }, new ScriptRunContext()));
                Assert.Equal("F", Entity(unknown, "exists"));
                // The unknown GTIN costs one request and gives "F" for exists. Asking again leaves
                // the count at 2, so the failed lookup is remembered too.
                Assert.Equal(ProviderRetval.Failed, unknown.Execute(new Hashtable { ["gtin"] = "123" }, new ScriptRunContext()));
                Assert.Equal(2, stub.Requests);
            }
        }

        [Fact]
        public void Oci_mapping_file_is_read_from_the_config_folder()
        {
            var web = TempDir();
            Directory.CreateDirectory(Path.Combine(web, "Config"));
            // DESCRIPTION has no Target and gets EvvilixOrderLine. MATGROUP and the customer 1001
            // entry name theirs, Article and Static.
            File.WriteAllText(Path.Combine(web, "Config", "Plugin.PunchOut.json"), @"{
  ""OciKeyValue"": [ { ""Key"": ""NEW_ITEM-DESCRIPTION"", ""Value"": ""name"", ""MaxLength"": 70 },
                   { ""Key"": ""NEW_ITEM-MATGROUP"", ""Value"": ""UNSPSC"", ""Target"": ""Article"" } ],
  ""CustomerSpecific"": { ""1001"": [ { ""Key"": ""NEW_ITEM-VENDOR"", ""Value"": ""4711"", ""Target"": ""Static"" } ] } }");
            // A request of a web application whose root is web/ (what ASP.NET's host sets up).
            AppDomain.CurrentDomain.SetData(".appPath", web + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // OciConfig.Current finds Config/ through the current request's application root, so a
            // request rooted at web/ is built by hand.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", web + "/", "default.aspx", "", new StringWriter()));
            try
            {
                var config = OciConfig.Current;
                Assert.Equal(new[] { "NEW_ITEM-DESCRIPTION", "NEW_ITEM-MATGROUP" }, config.OciKeyValue.Select(x => x.Key));
                Assert.Equal(70, config.OciKeyValue[0].MaxLength);
                Assert.Equal(EvvilixFieldTarget.EvvilixOrderLine, config.OciKeyValue[0].Target);
                Assert.Equal(EvvilixFieldTarget.Article, config.OciKeyValue[1].Target);
                Assert.Equal(EvvilixFieldTarget.Static, config.CustomerSpecific["1001"].Single().Target);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void Memo_file_splits_language_blocks_comment_and_extras()
        {
            // The text before the first block is the comment. Block "47" is mapped to nb-no and
            // appended to that language's text on a new line. The xx-xx block holds the JSON
            // extras: title, redirect URL and no-index.
            var memo = new MemoFile("Note for editors\n<nb-NO>\n<h1>Hei</h1>\n</nb-NO>\n<en-gb>Hello</en-gb>\n<47>Ekstra</47>\n" +
                                    "<xx-xx>{\"Title\":\"Bolts\",\"RedirectUrl\":\"main.aspx\",\"NoIndex\":true}</xx-xx>",
                new Dictionary<string, string> { ["47"] = "nb-no" });
            Assert.Equal("Note for editors", memo.Comment);
            // Line ends are normalized because the joined text may use "\r\n". Language names
            // match without regard to case, and a language with no block gives "".
            Assert.Equal("<h1>Hei</h1>\nEkstra", memo.GetText("nb-no").Replace("\r", ""));
            Assert.Equal("Hello", memo.GetText("EN-GB"));
            Assert.Equal("", memo.GetText("sv-se"));
            Assert.Equal("Bolts", memo.Title);
            Assert.Equal("main.aspx", memo.RedirectUrl);
            Assert.True(memo.NoIndex);

            memo.SetText("sv-SE", "Hej");
            memo.MetaKeywords = "bolt";
            memo.SaveExtras();
            // Parsing the saved text again returns the new sv-se text and the keywords written by
            // SaveExtras, with the comment kept. Text without blocks is returned for any language.
            var again = new MemoFile(memo.Text);
            again.Text = again.Text;    // read and written back: the blocks replace the entries, not added to them
            Assert.Equal("Hej", again.GetText("sv-se"));
            Assert.Equal("bolt", again.MetaKeywords);
            Assert.Equal("Note for editors", again.Comment);
            Assert.Equal("plain text", new MemoFile("plain text").GetText("nb-no"));
        }

        [Fact]
        public void Memo_summary_and_meta_description_decode_entities_and_keep_plus_signs()
        {
            // StripHtml is reached by reflection on its type name. Both it and the page
            // description decode &amp; and leave plus signs as they are.
            var strip = typeof(MemoFile).Assembly.GetType("Plugin.ProductInfoEditor.RepositoryExtentions").GetMethod("StripHtml");
            Assert.Equal("Bolts 4+4 & nuts", strip.Invoke(null, new object[] { "<p>Bolts 4+4 &amp; nuts</p>" }));
            var page = new PageBuilderService(new eShopConfiguration());
            page.AddDescription("Bolts 4+4 &amp; nuts");
            Assert.Equal("Bolts 4+4 & nuts", page.RenderDescription());
        }
    }
}

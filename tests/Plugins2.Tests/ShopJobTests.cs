using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Plugins2.Tests
{
    /// <summary>The plug-ins' jobs in the running shop (administrator logons: no licence exists, so no other logon passes).</summary>
    [Collection("plugins2 shop")]
    public class ShopJobTests
    {
        /// <summary>
        /// The same fixture instance is handed to every test class in the collection, so the shop
        /// is started only once.
        /// </summary>
        readonly ShopFixture f;

        public ShopJobTests(ShopFixture fixture) => f = fixture;

        /// <summary>
        /// Encodes an empty bitmap of the given size as JPEG bytes; only the dimensions matter to
        /// the tests that read them back.
        /// </summary>
        static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var data = new MemoryStream())
            {
                // Saves into the MemoryStream first, so that ToArray copies the finished encoding
                // before both objects are disposed.
                bitmap.Save(data, ImageFormat.Jpeg);
                return data.ToArray();
            }
        }

        /// <summary>
        /// Decodes the bytes with GDI+ and returns their pixel size; a body that is not an image,
        /// such as an error page, makes Image.FromStream throw and the test fail.
        /// </summary>
        static Size SizeOf(byte[] picture)
        {
            using (var image = Image.FromStream(new MemoryStream(picture)))
                return image.Size;
        }

        [Fact]
        public void Installs_write_the_plugins_modules()
        {
            var admin = f.Admin();
            // Each pair names a plug-in module and one property that its install must have
            // written.
            foreach (var (module, property) in new[] { ("AXIAFRAKT", "ServiceUrl"), ("GOOGLE_MERCHANT_FEED", "ApiKey"), ("IMAGEUPLOAD", "CDN"), ("MATINFO", "api_url"), ("PUNCH_OUT", "UseCallbackPage"), ("PLANKJOP", "MonthsBack") })
            {
                // The module is loaded into the admin first, and the tree control requested next
                // must then list the property name in quotes.
                admin.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=" + module);
                Assert.Contains($"'{property}'", admin.Get("admin/TreeControlAspx.aspx").Body);
            }
            // The punch-out install also leaves a JSON configuration file under the web root's
            // Config folder.
            Assert.True(File.Exists(Path.Combine(f.WebRoot, "Config", "Plugin.PunchOut.json")));
        }

        [Fact]
        public void Consignment_control_lists_the_freight_services_consignments()
        {
            var admin = f.Admin();
            f.Template(admin, "zaxia", "<div id=\"axia\"><z:include control=$z:plugin[axiafrakt.control] SendersRef=\"34092\" Header=\"Sendinger\" /></div>");
            string page = admin.Get("main.aspx?page=zaxia").Body;
            Assert.Contains("<h3>Sendinger</h3>", page);
            Assert.Contains(">70712345678901234</a>", page);
            Assert.Contains("<td>PostNord</td>", page);
            Assert.DoesNotContain("99900000000000001", page);
        }

        [Fact]
        public void Merchant_feed_is_written_in_the_background_once_at_a_time_for_the_right_key()
        {
            var admin = f.Admin();
            // Shipping is turned on and a freight method named "Post" is enabled, so that each
            // entry gets the shipping element checked at the end.
            Shop.Property(admin, "GOOGLE_MERCHANT_FEED", "IncludeShipping", "True");
            admin.Post("admin/Details.aspx", "load=freightdetails&action=save&name=Post&enabled=on&prodno=FRAKT");
            f.Commit(admin);
            string key = f.PropertyValue(admin, "GOOGLE_MERCHANT_FEED", "ApiKey");
            // The install leaves a 20-character key, read back from the property form.
            Assert.Equal(20, key.Length);
            var visitor = new Browser();
            // A wrong key is refused with 403 before any feed is written.
            Assert.Equal(403, visitor.Get("exec-google-merchant-feed?apiKey=wrong").Status);

            string feed = Path.Combine(f.WebRoot, "google-merchant-feed.xml");
            // The first run starts on another task, and the second request follows 50 ms later
            // while that run is still busy.
            var first = Task.Run(() => new Browser().Get("exec-google-merchant-feed?apiKey=" + key).Body);
            Thread.Sleep(50);
            string second = visitor.Get("exec-google-merchant-feed?apiKey=" + key).Body;
            // Only the first word of each answer is compared, sorted, so the test passes whichever
            // request wins: one must be "OK" and the other "RUNNING".
            Assert.Equal(new[] { "OK", "RUNNING" }, new[] { first.Result, second }.Select(x => x.Split(' ')[0]).OrderBy(x => x));
            // The file is written in the background; the loop waits at most 60 × 500 ms = 30 s for
            // it to appear.
            for (int i = 0; i < 60 && !File.Exists(feed); i++) Thread.Sleep(500);

            XNamespace g = "http://base.google.com/ns/1.0";
            // The feed is Atom, and the product fields live in the g namespace declared above.
            var entries = XDocument.Load(feed).Root.Elements(XName.Get("entry", "http://www.w3.org/2005/Atom")).ToList();
            Assert.Equal(new[] { "HAM100", "SAG300", "SKR200" }, entries.Select(e => (string)e.Element(g + "id")));
            var hammer = entries[0];
            Assert.Equal("Hammer 500 g", (string)hammer.Element(g + "title"));
            Assert.Equal("250.00 NOK", (string)hammer.Element(g + "price"));
            Assert.Equal("7038010012345", (string)hammer.Element(g + "gtin"));
            Assert.Equal("Verktøy", (string)hammer.Element(g + "product_type"));
            // The link ends in the product's name slug followed by its number, and the picture
            // link points to the /ErpImages handler.
            Assert.EndsWith("/hammer-500-g/HAM100", (string)hammer.Element(g + "link"));
            Assert.EndsWith("/ErpImages/HAM100", (string)hammer.Element(g + "image_link"));
            Assert.Equal("Post", (string)hammer.Element(g + "shipping").Element(g + "service"));
            Assert.EndsWith(" NOK", (string)hammer.Element(g + "shipping").Element(g + "price"));
        }

        [Fact]
        public void Pictures_are_resized_from_the_picture_folder_then_the_erp_file_server_else_404()
        {
            var admin = f.Admin();
            // A 300×200 JPEG is uploaded as HAM100 into the picture folder behind /ErpImages.
            Assert.Contains("\"ErrorMessage\":null", admin.Send("ImageUpload", Browser.File("file", "x.jpg", Jpeg(300, 200), ("filename", "HAM100"), ("path", "/ErpImages"))).Body);
            string erp = Path.Combine(f.Work, "erp");
            Directory.CreateDirectory(Path.Combine(erp, "Images"));
            // SAG300 exists only in the ERP folder's Images subfolder, which is registered as the
            // ERP file path just below.
            File.WriteAllBytes(Path.Combine(erp, "Images", "SAG300.jpg"), Jpeg(400, 100));
            Assert.Contains("The changes are saved", admin.Post("admin/Details.aspx", "load=erpfilepath&action=save&erppath=" + WebUtility.UrlEncode(erp)).Body);
            f.Commit(admin);

            var visitor = new Browser();
            // Width 100 keeps the aspect ratio: 300×200 becomes 100 × 200·100/300 = 100×66.67,
            // shown as 100×66.
            Assert.Equal(new Size(100, 66), SizeOf(visitor.Get("ErpImages/100/HAM100").Bytes));
            var cached = visitor.Get("ErpImages/100/HAM100");
            // The same request a second time is answered from the cache, which the handler reports
            // with the header value "1".
            Assert.Equal("1", cached.Header("X-Cache-Hit"));
            // With the extra "fff" segment the result is 100×100 instead of 100×66.
            Assert.Equal(new Size(100, 100), SizeOf(visitor.Get("ErpImages/fff/100/HAM100").Bytes));
            // The handler falls back to the ERP folder when the picture folder has no file:
            // 400×100 at width 200 gives 200×50.
            Assert.Equal(new Size(200, 50), SizeOf(visitor.Get("ErpImages/200/SAG300").Bytes));
            // A picture found in neither place gives 404.
            Assert.Equal(404, visitor.Get("ErpImages/100/NOPICTURE").Status);
        }

        [Fact]
        public void Editors_save_pictures_from_files_addresses_and_data_and_delete_them()
        {
            var admin = f.Admin();
            string pictures = Path.Combine(f.WebRoot, "ProductPictures");
            File.WriteAllBytes(Path.Combine(f.Pictures, "remote.jpg"), Jpeg(120, 80));
            var saved = admin.Post("ImageUpload/SaveFromInternet", $"filename=SKR200&newPrefix=/ErpImages&url={WebUtility.UrlEncode($"http://localhost:{ShopFixture.PicturePort}/remote.jpg")}").Body;
            Assert.StartsWith("{\"Data\":\"/ErpImages/SKR200?", saved);
            Assert.Equal(new Size(120, 80), SizeOf(File.ReadAllBytes(Path.Combine(pictures, "SKR200.jpg"))));
            string data = "data:image/jpeg;base64," + System.Convert.ToBase64String(Jpeg(30, 20));
            // A data URL is decoded in the same way; with a folder it is stored as
            // ProductPictures/SKR200/01.jpg, which the list control below shows.
            Assert.Contains("\"Result\":true", admin.Post("ImageUpload/SaveFromInternet", $"filename=01&folder=SKR200&newPrefix=/ErpImages&url={WebUtility.UrlEncode(data)}").Body);
            Assert.Equal(new Size(30, 20), SizeOf(File.ReadAllBytes(Path.Combine(pictures, "SKR200", "01.jpg"))));

            // A visitor is refused; the editor deletes.
            Assert.Equal(500, new Browser().Post("ImageUpload/Delete", "filename=SKR200").Status);
            Assert.Equal("{\"Result\":true}", admin.Post("ImageUpload/Delete", "filename=SKR200").Body);
            // The deletion removes only the top-level SKR200.jpg, so the 01.jpg picture in the
            // SKR200 folder stays for the list control.
            Assert.False(File.Exists(Path.Combine(pictures, "SKR200.jpg")));

            f.Template(admin, "zimages", "<div id=\"img\"><z:include control=$z:plugin[imageupload.image] Picture=\"HAM100\" Width=\"100\" Height=\"100\" Alt=\"Hammer\" /></div>" +
                                         "<div id=\"list\"><z:include control=$z:plugin[imageupload.list] Folder=\"SKR200\" /></div>");
            string page = admin.Get("main.aspx?page=zimages").Body;
            // The image control turns Width and Height 100 into an "fff/100" address, followed by
            // a query of eight word characters.
            Assert.Matches("<img src=\"/ErpImages/fff/100/HAM100\\?\\w{8}\" alt=\"Hammer\"", page);
            // The list control links each picture at width 1000 and shows it at width 260, both
            // with the folder in the query string.
            Assert.Matches("<a href=\"/ErpImages/1000/01\\?folder=SKR200&amp;\\w{8}\"><img src=\"/ErpImages/fff/260/01\\?folder=SKR200&amp;\\w{8}\"", page);
        }

        [Fact]
        public void Matinfo_proxy_and_tag_answer_from_the_product_data_service_once()
        {
            var visitor = new Browser();
            Assert.Contains("\"brand\": \"Tine\"", visitor.Get("matinfo/7038010009457").Body);
            Assert.Contains("\"Error\":\"not_found\"", visitor.Get("matinfo/123").Body);

            var admin = f.Admin();
            // The tag loads one product by GTIN, and the following placeholders read its fields by
            // dotted path, including exists as T.
            f.Template(admin, "zmatinfo", "<div id=\"mat\"><z:matinfo gtin=\"7039010576420\" />brand=$z:matinfo[brand]; fat=$z:matinfo[nutrients.fat]; " +
                                          "sesame=$z:matinfo[allergens.as.level]; exists=$z:matinfo[exists];</div>");
            Assert.Contains("brand=Bakers fat=4.1 sesame=MAY_CONTAIN exists=T", admin.Get("main.aspx?page=zmatinfo").Body);
            int requests = f.Matinfo.Requests;
            Assert.Contains("brand=Bakers", admin.Get("main.aspx?page=zmatinfo").Body);
            Assert.Equal(requests, f.Matinfo.Requests);
            Assert.True(File.Exists(Path.Combine(f.WebRoot, "Cache", "MatInfo", "7039010576420.json")));
        }

        [Fact]
        public void Oci_login_returns_the_basket_as_oci_fields_to_the_hook_url()
        {
            // The templates and direct orders first (the buyer, an administrator, keeps the configuration of its logon; the OCI
            // logon makes it a guest, whose order step 1 needs direct orders).
            var admin = f.Admin();
            Assert.Equal(200, admin.Post("z-admin/Configuration/General", "DirectOrder=true&DefaultDeliveryDays=2").Status);
            f.Template(admin, "zoci", "<div id=\"oci\"><z:include control=$z:plugin[ocipunchout.button] /></div>");
            f.Template(admin, "zociempty", "<z:include control=$z:plugin[ocipunchout.empty] />");
            var buyer = new Browser();
            // Logging on with a HOOK_URL starts a punch-out session and redirects to main.aspx.
            var login = buyer.Get($"oci/login?Username=administrator&Password={ShopFixture.AdminPassword}&HOOK_URL={WebUtility.UrlEncode("http://buyer.example/srm/hook")}");
            Assert.EndsWith("/main.aspx", login.Location);
            buyer.Get("main.aspx?page=shoppingcart&zaction=add&artno=HAM100&amount=2");

            string button = buyer.Get("main.aspx?page=zoci").Body;
            // The button form posts to the buyer's hook URL and numbers the basket's items from 1.
            Assert.Contains("formaction=\"http://buyer.example/srm/hook\"", button);
            Assert.Contains("name='NEW_ITEM-VENDORMAT[1]' value='HAM100'", button);
            // The quantity is matched only by its start, so any number format that begins with 2
            // passes.
            Assert.Contains("name='NEW_ITEM-QUANTITY[1]' value='2", button);
            Assert.Contains("name='NEW_ITEM-LEADTIME[1]' value='1'", button);

            // The callback numbers the items from 0, and afterwards the basket is empty, as the
            // next check shows.
            string punchout = buyer.Get("oci/callback").Body;
            Assert.Contains("name='NEW_ITEM-VENDORMAT[0]' value='HAM100'", punchout);
            Assert.Contains("name='NEW_ITEM-QUANTITY[0]' value='2", punchout);
            Assert.Contains("formaction=\"http://buyer.example/srm/hook\"", punchout);
            Assert.DoesNotContain("NEW_ITEM-VENDORMAT[1]", buyer.Get("main.aspx?page=zoci").Body);

            // The empty-cart control empties the cart once in a punch-out session.
            buyer.Get("main.aspx?page=shoppingcart&zaction=add&artno=SKR200&amount=1");
            buyer.Get("main.aspx?page=zociempty");
            Assert.DoesNotContain("NEW_ITEM-VENDORMAT[1]", buyer.Get("main.aspx?page=zoci").Body);
            buyer.Get("main.aspx?page=shoppingcart&zaction=add&artno=SKR200&amount=1");
            buyer.Get("main.aspx?page=zociempty");
            Assert.Contains("name='NEW_ITEM-VENDORMAT[1]' value='SKR200'", buyer.Get("main.aspx?page=zoci").Body);
        }

        [Fact]
        public void Plankjop_lists_the_customers_purchases_and_keeps_the_users_exclude_list()
        {
            // A recent order of a customer of its own in the ERP stand-in (the seeded orders are older than 12 months).
            string today = System.DateTime.Now.ToString("yyyyMMdd");
            // Order 95001 for customer 19999 is deleted first so that a run left behind by a
            // failed test cannot block the inserts; OrdDt gets today's date as yyyyMMdd.
            ShopFixture.Run("mariadb", "--protocol=socket -uroot F0001 -e \"DELETE FROM OrdLn WHERE OrdNo = 95001; DELETE FROM Ord WHERE OrdNo = 95001; " +
                $"INSERT INTO Ord (OrdNo, CustNo, OrdDt) VALUES (95001, 19999, {today}); INSERT INTO OrdLn (OrdNo, LnNo, ProdNo, NoFin) VALUES " +
                "(95001, 1, 'SAG300', 1), (95001, 2, 'HAM100', 3), (95001, 3, 'SKR200', 2)\"");
            // The finally block removes the order again even when an assertion fails.
            try
            {
                var admin = f.Admin();
                f.Template(admin, "zplankjop", "<div id=\"filter\">$z:plugin[plankjop.filter];</div><div id=\"excluded\">$z:plugin[plankjop.excluded_filter];</div>" +
                                               "<div id=\"articles\">$z:plugin[plankjop.articles];<z:foreach alias=\"articles\" scope=\"page\">[$z:value[articles.Number];]</z:foreach></div>" +
                                               "<div id=\"excludedlist\">$z:plugin[plankjop.excluded];<z:foreach alias=\"excluded\" scope=\"page\">[$z:value[excluded.Number];]</z:foreach></div>");
                // The query string sets customer 19999, 12 months back and SKR200 to exclude; the
                // page prints the SQL fragments the plug-in built.
                string page = admin.Get("main.aspx?page=zplankjop&custno=19999&back=12&exclude=SKR200").Body;
                Assert.Contains("DATEADD(MONTH, -12, GETDATE())", page);
                Assert.Contains("Ord.CustNo = 19999", page);
                Assert.Contains("AND Prod.ProdNo NOT IN ('SKR200')", page);
                Assert.Contains("<div id=\"excluded\">Prod.ProdNo IN ('SKR200')</div>", page);
                // SKR200 is excluded, so only the other two order lines are listed.
                Assert.Contains("<div id=\"articles\">articles[HAM100][SAG300]</div>", page);
                Assert.Contains("<div id=\"excludedlist\">excluded[SKR200]</div>", page);
                // The user's exclude list is kept in exactly one file under Config/Plankjop.
                string file = Directory.GetFiles(Path.Combine(f.WebRoot, "Config", "Plankjop")).Single();
                Assert.Contains("SKR200", File.ReadAllText(file));

                page = admin.Get("main.aspx?page=zplankjop&custno=19999&back=13&unexclude=SKR200").Body;
                Assert.Contains("DATEADD(MONTH, -3, GETDATE())", page);
                // With nothing excluded, the excluded filter becomes IN (NULL), which matches no
                // product.
                Assert.Contains("<div id=\"excluded\">Prod.ProdNo IN (NULL)</div>", page);
                // After the unexclude, SKR200 is listed again and removed from the stored file.
                Assert.Contains("<div id=\"articles\">articles[HAM100][SAG300][SKR200]</div>", page);
                Assert.DoesNotContain("SKR200", File.ReadAllText(file));
            }
            finally
            {
                ShopFixture.Run("mariadb", "--protocol=socket -uroot F0001 -e \"DELETE FROM OrdLn WHERE OrdNo = 95001; DELETE FROM Ord WHERE OrdNo = 95001\"");
            }
        }

        [Fact]
        public void Editor_saves_memo_texts_with_their_pictures_to_the_fusion_file_area()
        {
            File.WriteAllBytes(Path.Combine(f.Pictures, "memo.jpg"), Jpeg(300, 200));
            var admin = f.Admin();
            string memo = "{\"filename\":\"HAM100.txt\",\"memoFile\":{\"Comment\":\"Note\",\"Title\":\"Hammer\",\"Texts\":[{\"Lang\":\"no\",\"Text\":" +
                          $"\"<p>Hei <img src=\\\"http://localhost:{ShopFixture.PicturePort}/memo.jpg\\\" width=\\\"60\\\" height=\\\"40\\\"></p>\"}}]}}}}";
            Assert.Contains("\"Status\":\"Success\"", admin.Send("ProductInfoEditor/Save", ("application/json", Encoding.UTF8.GetBytes(memo))).Body);
            // The resized picture goes into a folder named after its size, here 60x40, and must be
            // the only file there.
            string picture = Directory.GetFiles(Path.Combine(f.WebRoot, "JALLEVEX.Images", "60x40")).Single();
            Assert.Equal(new Size(60, 40), SizeOf(File.ReadAllBytes(picture)));
            Assert.Equal(".jpg", Path.GetExtension(picture));    // a JPEG stays a JPEG, by name and bytes
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(picture).Take(2));

            string loaded = admin.Post("ProductInfoEditor/LoadFile", "filename=HAM100.txt").Body;
            // Load, save, load: the text comes back under the site's language it was saved under (<no>), not as the whole file.
            string text = ((string)Newtonsoft.Json.Linq.JObject.Parse(loaded)["Texts"].Single(t => (string)t["Lang"] == "no")["Text"]).Trim();
            Assert.Matches("^<p>Hei .*/JALLEVEX.Images/60x40/" + Path.GetFileName(picture) + ".*</p>$", text);
            // The Title is found only in escaped form, so the loaded answer carries the memo file
            // as a JSON string inside its JSON.
            Assert.Contains("\\\"Title\\\": \\\"Hammer\\\"", loaded);

            // A CKEditor upload is answered with a call to the editor's callback number, 7, and
            // the file's address under /Uploads.
            Assert.Contains("callFunction('7', '/Uploads/up.jpg')", admin.Send("ProductInfoEditor?CKEditorFuncNum=7", Browser.File("upload", "up.jpg", Jpeg(10, 10))).Body);
            Assert.True(File.Exists(Path.Combine(f.WebRoot, "Uploads", "up.jpg")));
            // A visitor without a logon cannot load the memo and gets 500.
            Assert.Equal(500, new Browser().Post("ProductInfoEditor/LoadFile", "filename=HAM100.txt").Status);

            // Read-only with SetMeta, the control puts the memo's Title at the start of the page
            // title.
            f.Template(admin, "zmemo", "<div id=\"memo\"><z:include control=$z:plugin[productinfoeditor.control] RO=\"true\" SetMeta=\"true\" Filename=\"HAM100.txt\" /></div>");
            string page = admin.Get("main.aspx?page=zmemo").Body;
            Assert.Contains("<title>Hammer | ", page);
            Assert.Contains("class=\"productinfoeditor ", page);

            // Editable, it names the file and the site's languages for the editor's script.
            f.Template(admin, "zmemoedit", "<z:include control=$z:plugin[productinfoeditor.control] Filename=\"HAM100.txt\" />");
            page = admin.Get("main.aspx?page=zmemoedit").Body;
            Assert.Contains("data-pie-file=\"HAM100.txt\"", page);
            // The site's languages appear as HTML-encoded JSON inside an attribute.
            Assert.Contains("{&quot;culture&quot;:&quot;no&quot;,&quot;title&quot;:&quot;Norsk&quot;", page);
        }
    }
}

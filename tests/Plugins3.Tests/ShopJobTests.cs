/*
 * Exercises each plug-in of the shared shop fixture over HTTP, mostly through an administrator
 * session because the licence check refuses guests. Most tests save a small template through the
 * admin that wraps the value under test in an element with a known id, fetch the page, and cut
 * that element's text out with Between. Every test in the collection runs against one shop, so
 * state carries over between them. A test that needs a given "search" route plug-in calls Use
 * first, the UrlRewrite tests set ARTICLELIST's template back, and the search test restores the
 * configuration file it edits.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Plugins3.Tests
{
    /// <summary>The plug-ins' jobs in the running shop (<see cref="PluginShop"/>), as the administrator (the licence check lets no one else in).</summary>
    [Collection("plugin shop")]
    public class ShopJobTests
    {
        readonly PluginShop shop;

        public ShopJobTests(PluginShop shop) => this.shop = shop;

        /// <summary>
        /// Returns the text between the first start marker and the next end marker after it. For
        /// body "&lt;p id="hits"&gt;HAM100,&lt;/p&gt;" with markers "&lt;p id="hits"&gt;" and
        /// "&lt;/p&gt;": i is 0, the start marker is 13 characters long and the end sits at 20, so
        /// Substring(13, 7) yields "HAM100,". A missing start fails the assert with the whole body
        /// as its message. A missing end makes the length negative, and Substring throws.
        /// </summary>
        static string Between(string body, string start, string end)
        {
            int i = body.IndexOf(start);
            Assert.True(i >= 0, body);
            return body.Substring(i + start.Length, body.IndexOf(end, i + start.Length) - i - start.Length);
        }

        [Fact]
        public void Redirect_map_sends_old_addresses_on_and_is_read_again_when_the_cache_is_cleared()
        {
            // Use returns at once when Search already owns the "search" route. Otherwise it swaps
            // the plug-in and restarts the shop, since an earlier test on the shared fixture may
            // have installed another one.
            shop.Use("Search");
            var admin = shop.Admin();
            // These are two separate requests, one per tuple member. The query string x=1 is
            // expected to be carried over onto the map's absolute target.
            Assert.Equal((301, "http://example.test/new?x=1"), (admin.Get("old/page?x=1").Status, admin.Get("old/page?x=1").Location));
            var group = admin.Get("old/screws");
            // The group and article maps answer with absolute addresses on the shop's host, so
            // only the path is compared. The article path is built from the group title and the
            // article name, percent-encoded as UTF-8.
            Assert.Equal((301, "/skruer"), (group.Status, new System.Uri(group.Location).AbsolutePath));
            var article = admin.Get("old/hammer");
            Assert.Equal((301, "/verkt%C3%B8y/hammer-500-g/HAM100"), (article.Status, new System.Uri(article.Location).AbsolutePath));
            // A visitor with no logon gets a guest logon, which the licence check refuses: no article data, so the
            // address is built from the number alone (name "-").
            Assert.EndsWith("/-/HAM100", new Browser().Get("old/hammer").Location);

            // Overwrites the fixture's urls.config with a single line, which drops the /old/page
            // entry.
            shop.Write("web/Config/Redirect/urls.config", "/new/page:/main.aspx");
            // Still 404, because the map read at start stays cached until the cache is cleared.
            Assert.Equal(404, admin.Get("new/page").Status);
            admin.Get("debug.aspx?debuglevel=2");     // "Clear cache": ClearCacheEvent
            Assert.Equal(301, admin.Get("new/page").Status);
            // The reread file no longer holds /old/page, so that address is now unknown.
            Assert.Equal(404, admin.Get("old/page").Status);
        }

        [Fact]
        public void Search_index_is_built_in_the_background_and_serves_the_search_page()
        {
            shop.Use("Search");
            var admin = shop.Admin();
            // The index builds in the background after start, so a search made before it reports
            // READY could not be relied on.
            shop.WaitForIndex(admin);
            // Makes zsearch the template of ARTICLELIST, so search results and group pages print
            // just their article numbers, each followed by a comma.
            shop.Template(admin, "ARTICLELIST", "zsearch", "<p id=\"hits\"><z:foreach alias=\"article\">$z:value[article.number];,</z:foreach></p>");
            // Hits captures the variable admin, so after the restart below it uses the new session
            // assigned to admin.
            string Hits(string query) => Between(admin.Get(query).Body, "<p id=\"hits\">", "</p>");

            Assert.Equal("HAM100,", Hits("search?q=hamm"));                     // name, from its first letters
            Assert.Equal("SKR200,", Hits("search?q=4x40"));
            // Both articles starting with S match, sorted by number descending, so SKR200 comes
            // before SAG300.
            Assert.Equal("SKR200,SAG300,", Hits("search?q=s&sort=number&order=desc"));
            Assert.Equal("SKR200,", Hits("search?q=s&filter_number=SKR200"));
            Assert.Equal("SKR200,", Hits("search?q=s&filter_prodcat2descr=Skruer"));   // a facet of the install
            Assert.Equal("SKR200,", Hits("skruer"));                             // a group's address
            Assert.Contains("HAM100", Between(admin.Get("search-debug").Body, "<table", "</table>"));
            // A fresh Browser has no logon, so the debug table shows no hits.
            Assert.DoesNotContain("HAM100", new Browser().Get("search-debug").Body);   // administrators only

            // A facet whose name is not its column (so written in the saved configuration) is left out; the search answers.
            string config = Path.Combine(shop.WebRoot, $"../fusion/Users/eShop.{PluginShop.Name}.user/eShop/Config/eShop.custom.config"), saved = File.ReadAllText(config);
            // Inserts a MainGroup attribute keyed to article.MainGroupName just before the
            // ProdCat1Descr attribute.
            File.WriteAllText(config, saved.Replace("<WebAttribute Name=\"ProdCat1Descr\"", "<WebAttribute Name=\"MainGroup\" KeyAttribute=\"article.MainGroupName\" Enabled=\"true\" /><WebAttribute Name=\"ProdCat1Descr\""));
            // The Fusion server reads the configuration at start, so the edit needs a restart and
            // a new wait for the index.
            shop.Restart();
            try
            {
                shop.WaitForIndex(admin = shop.Admin());
                Assert.Equal("HAM100,", Hits("search?q=hamm"));
            }
            finally
            {
                // The file is put back even when the assertions fail, and the shop is restarted so
                // that later tests on the shared shop see the original facets.
                File.WriteAllText(config, saved);
                shop.Restart();
            }
        }

        [Fact]
        public void Sleeknote_script_is_on_every_page_once_its_id_is_set()
        {
            // 4711 is the SLEEKNOTE ID property that the fixture set.
            Assert.Contains("sleeknotecustomerscripts.sleeknote.com/4711.js", shop.Admin().Get("main.aspx").Body);
        }

        [Fact]
        public void Spellchecker_corrects_words_from_the_product_names()
        {
            // A Browser with no logon is used: the spellchecker route answers guests too, with
            // JSON giving the corrected query and whether it differs from the input.
            var answer = new Browser().Get("spellchecker?query=hamer%20skrue");
            Assert.Equal((200, "{\"correctedQuery\":\"hammer skrue\",\"changed\":true}"), (answer.Status, answer.Body));
        }

        [Fact]
        public void SqlQuery_tag_runs_queries_on_the_erp_database_in_both_forms()
        {
            var admin = shop.Admin();
            // Both forms on one page: the tag's object lives for the request, and the closing form comes second.
            shop.Template(admin, "zsql", "zsql", "<p id=\"sql\"><z:sqlquery query=\"SELECT ProdNo, SalePr FROM Prod WHERE ProdNo = @no\" @no=\"HAM100\" json=\"true\" single=\"true\"/>|"
                + "<z:sqlquery alias=\"q\" @p=\"S%\">SELECT ProdNo FROM Prod WHERE ProdNo LIKE @p ORDER BY ProdNo</z:sqlquery><z:foreach alias=\"q\">$z:value[q.ProdNo];,</z:foreach></p>");
            // The single JSON row keeps four decimals in SalePr. The LIKE query lists SAG300
            // before SKR200 because of its ORDER BY.
            Assert.Equal("{\"ProdNo\":\"HAM100\",\"SalePr\":200.0000}|SAG300,SKR200,", Between(admin.Get("main.aspx?page=zsql").Body, "<p id=\"sql\">", "</p>"));
        }

        [Fact]
        public void Trustpilot_scripts_register_the_integration_key()
        {
            string page = shop.Admin().Get("main.aspx").Body;
            // tp-key-1 is the TRUSTPILOT IntegrationKey that the fixture set.
            Assert.Contains("tp('register', 'tp-key-1')", page);
            Assert.Contains("widget.trustpilot.com/bootstrap", page);
        }

        [Fact]
        public void Trustpilot_invitation_is_written_on_the_page_that_places_the_order()
        {
            // 038's order routine publishes PlaceOrderEvent only past the licence check, which refuses every order here;
            // 019's Klarna confirmation page publishes it for the cart's order.
            shop.Use("Search");
            var admin = shop.Admin();
            // Puts two HAM100 in the admin's shopping cart, which the Klarna checkout then turns
            // into an order.
            admin.Get("main.aspx?page=shoppingcart&zaction=add&artno=HAM100&amount=2");
            // The checkout page names the Klarna order in a data-order-id attribute. Confirming
            // with that id renders the page that places the order.
            string id = Regex.Match(admin.Get("klarna/checkout").Body, "data-order-id=\"([^\"]+)\"").Groups[1].Value;
            // The invitation carries the logged-on Administrator as its name with an empty e-mail,
            // an ORDER reference number, and one product whose addresses use https on host
            // 127.0.0.1.
            Assert.Matches("tp\\('createInvitation', \\{\"recipientEmail\":\"\",\"recipientName\":\"Administrator\",\"referenceId\":\"ORDER\\d+\",\"source\":\"InvitationScript\","
                + "\"products\":\\[\\{\"sku\":\"HAM100\",\"productUrl\":\"https://127.0.0.1/verkt%C3%B8y/hammer-500-g/HAM100\","
                + "\"imageUrl\":\"https://127.0.0.1/ErpImages/HAM100\",\"name\":\"Hammer 500 g\"\\}\\]", admin.Get("klarna/confirmation?klarna_order_id=" + id).Body);
        }

        [Fact]
        public void UnitSupport_gives_the_articles_units_and_guid_to_templates()
        {
            var admin = shop.Admin();
            shop.Template(admin, "zunits", "zunits", "<z:prepare alias=\"article\" dataclass=\"article\" -SEARCHVALUE=\"HAM100\">"
                + "<p id=\"u\">$z:plugin[unitsupport.guid];|$z:plugin[unitsupport.amount];</p></z:prepare>"
                // SKR200 is counted in pieces (Stk) and boxes of 100 (Eske, its sale unit): the ERP's unit data.
                + "<z:prepare alias=\"article\" dataclass=\"article\" -SEARCHVALUE=\"SKR200\"><p id=\"units\">$z:plugin[unitsupport.units];"
                + "<z:foreach alias=\"units\">:$z:value[units.UnitTypeNo];=$z:value[units.Name];*$z:value[units.Factor];</z:foreach></p>"
                + "<z:include control=$z:plugin[unitsupport.select] Xml=$z:value[article.UnitInfo]; />"
                + "<z:include control=$z:plugin[unitsupport.amount] Number=\"SKR200\" Amount=\"300\" UnitType=\"5\" ReadOnly=\"true\" /></z:prepare>");
            string page = admin.Get("main.aspx?page=zunits").Body;
            // The first prepare block prints HAM100's guid, then the control path that
            // unitsupport.amount yields when used as an entity.
            Assert.Equal("caa286e6-daec-f2ee-f224-910c95667477|~/Plugins/Plugin.UnitSupport/UpdateAmount.ascx", Between(page, "<p id=\"u\">", "</p>"));
            // unitsupport.units prints the alias name, then each unit as :number=name*factor.
            Assert.Equal("units:1=Stk*1:5=Eske*100", Between(page, "<p id=\"units\">", "</p>"));
            // The select control marks unit 1 (Stk) as selected and gives each option its factor
            // with four decimals.
            Assert.Matches("<option value=\"1\" data-factor=\"1.0000\" data-method=\"\" selected='selected'>Stk</option>\\s*<option value=\"5\" data-factor=\"100.0000\" data-method=\"\" >Eske</option>", page);
            Assert.Matches("data-unit=\"5\">\\s*3 Eske\\s*</span>", page);   // 300 pieces are 3 boxes
        }

        [Fact]
        public void UnitSupport_page_adds_to_the_purchase_cart_in_units_and_restores_a_saved_list()
        {
            var admin = shop.Admin();
            // Empties the shopping cart so that lines left by earlier tests do not end up in the
            // purchase list saved below.
            admin.Get("main.aspx?page=shoppingcart&zaction=deleteall");
            // Lists the session's purchase cart as number:amount:unit, each entry followed by a
            // comma, and prints nothing when the cart has no lines.
            shop.Template(admin, "zpcart", "zpcart", "<p id=\"p\"><z:if $z:value[purchasecart.TotalLines]; ne \"0\"><z:foreach alias=\"purchasecart\" scope=\"session\">"
                + "$z:value[purchasecart.Number];:$z:value[purchasecart.Amount];:$z:value[purchasecart.UnitNo];,</z:foreach></z:if></p>");
            string PurchaseCart() => Between(admin.Get("main.aspx?page=zpcart").Body, "<p id=\"p\">", "</p>");

            // Amount and unit are taken as given: two of unit 5.
            admin.Get("UnitSupport?artno=SAG300&amount=2&unit=5");
            admin.Get("UnitSupport?artno=SKR200&amount=2");     // no unit given: two of its sale unit, boxes of 100
            // SKR200's two boxes are stored as 200 pieces, with its sale unit 5.
            Assert.Equal("SAG300:2:5,SKR200:200.0000:5,", PurchaseCart());

            // A purchase list (an order saved from the shopping cart) comes back into the purchase cart.
            admin.Get("main.aspx?page=shoppingcart&zaction=add&artno=HAM100&amount=3");
            admin.Post("main.aspx?page=saveaspurchase&submit=yes", "label=Units");
            // The purchase list page links each list by its listno; the one labelled Units is
            // taken.
            string list = Regex.Match(admin.Get("main.aspx?page=purchaselist").Body, "listno=(\\d+)\">Units<").Groups[1].Value;
            admin.Get("main.aspx?page=purchaselist&zaction=deleteall");
            // restore loads the saved list by number into the purchase cart. The expected cart
            // then holds only HAM100, 3 of them, at unit 0.
            admin.Get("UnitSupport?action=restore&id=" + list);
            Assert.Equal("HAM100:3.0000:0,", PurchaseCart());
        }

        [Fact]
        public void UrlRewrite_routes_follow_group_titles_and_links_are_built_from_them()
        {
            shop.Use("UrlRewrite");
            var admin = shop.Admin();
            // The search test made zsearch the ARTICLELIST template. Putting articlelist back lets
            // the group page show its article list again.
            admin.Post("z-admin/Templates/UpdateTemplateForModule", "template=articlelist&module=ARTICLELIST&design=ZeroCool");
            // Builds a product link from name, number and group 10, and a group link for group 20.
            shop.Template(admin, "zlinks", "zlinks", "<p id=\"l\"><z:url type=\"product\" name=\"Hammer 500 g\" number=\"HAM100\" gid=\"10\"/>|<z:url type=\"group\" gid=\"20\"/></p>");
            Assert.Equal("/verkt%C3%B8y/hammer-500-g/HAM100|/skruer", Between(admin.Get("main.aspx?page=zlinks").Body, "<p id=\"l\">", "</p>"));
            Assert.Contains("SKR200", admin.Get("skruer").Body);                                      // the article list of group 20
            Assert.Contains("Hammer 500 g", admin.Get("verkt%C3%B8y/hammer-500-g/HAM100").Body);     // the article
            var old = admin.Get("details/hammer-500-g/HAM100");
            // The older details address is sent on with a 302 to a /p/ address, not to the
            // group-title path.
            Assert.Equal((302, "/p/hammer-500-g/HAM100"), (old.Status, old.Location));
        }

        [Fact]
        public void UrlRewriteClassic_routes_take_group_and_article_from_the_address()
        {
            // Swaps UrlRewrite for UrlRewriteClassic and restarts the shop.
            shop.Use("UrlRewriteClassic");
            var admin = shop.Admin();
            admin.Post("z-admin/Templates/UpdateTemplateForModule", "template=articlelist&module=ARTICLELIST&design=ZeroCool");
            // The group number 20 sits in the address; that group's list holds SKR200.
            Assert.Contains("SKR200", admin.Get("products/tools/20/screws").Body);
            Assert.Contains("Hammer 500 g", admin.Get("details/tools/HAM100/hammer").Body);
            // The shortest form, with the article number alone, still finds the article.
            Assert.Contains("Hammer 500 g", admin.Get("details/HAM100").Body);
        }

        [Fact]
        public void WordPress_pages_render_through_the_template_engine_with_previews_and_cache()
        {
            shop.Use("Search");
            var admin = shop.Admin();
            // about-us comes from the WordPress stub's pages folder, which the fixture wrote.
            var page = admin.Get("about-us");
            Assert.Equal(200, page.Status);
            Assert.Contains("<title>About us", page.Body);
            Assert.Matches("Index ready: [TF]<", page.Body);                           // z: entities in WordPress content run
            // A numeric preview_id with a nonce fetches the draft instead of the published page.
            Assert.Contains("Draft text", admin.Get("about-us?preview_id=1&preview_nonce=n").Body);
            Assert.Contains("We sell tools", admin.Get("about-us?preview_id=about-us&preview_nonce=n").Body); // an id that is no number is no preview
            admin.Get("about-us?preview_id=99&preview_nonce=n");                        // a preview that fails
            Assert.Equal(200, admin.Get("about-us").Status);                             // does not hide the published page

            // wordpress.frontpage renders the page named by the WORDPRESS frontpage property,
            // which the fixture set to frontpage.
            shop.Template(admin, "zwp", "zwp", "<div id=\"wp\">$z:plugin[wordpress.frontpage];</div>");
            Assert.Contains("Front text", admin.Get("main.aspx?page=zwp").Body);

            // An address that is no page is remembered as such for a while; invalidateCache asks again.
            Assert.Equal(404, admin.Get("opening-hours").Status);
            shop.Write("wp/pages/opening-hours.html", "<h1>Opening hours</h1>", "<p>Mon-Fri</p>");
            // The stub now has the page, but the remembered miss still answers 404.
            Assert.Equal(404, admin.Get("opening-hours").Status);
            Assert.Contains("Mon-Fri", admin.Get("opening-hours?invalidateCache=1").Body);

            // With slug validation every published page counts (WordPress lists 100 a request) and an address is
            // checked by its last part, as the page is fetched.
            for (int i = 0; i < 100; i++) shop.Write($"wp/pages/p{i:D3}.html", $"<h1>Page {i}</h1>");
            Shop.Property(admin, "WORDPRESS", "use_slug_validation", "true");
            // Committing makes the shop take the new property value.
            Assert.Equal(200, admin.Get("admin/CommitConfig.aspx?action=commit").Status);
            Assert.Contains("<title>Page 99", admin.Get("p099").Body);
            // An address is checked by its last part, so the company/ prefix still shows about-us.
            Assert.Contains("We sell tools", admin.Get("company/about-us").Body);
        }
    }
}

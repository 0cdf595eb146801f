using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Business;
using Evvilix.eShop.Web.Config;
using Galbemex.Payment.Terminal;
using Xunit;

namespace Shop.Tests
{
    /// <summary>
    /// The jobs of the shop's core (036-039) as 040's pages run them, in the shop's application domain with the Fusion
    /// server, the eShop and Business adapters and the ERP's stand-in database behind. No licence exists: the
    /// administrator logs on; a customer's session is entered just behind the licence check (Visitor.LogonBehindLicenceCheck).
    /// </summary>
    [Collection("shop")]
    public class ShopJobTests
    {
        private readonly ShopFixture f;

        public ShopJobTests(ShopFixture fixture) => f = fixture;

        private static string Text(string html, string id) => Regex.Match(html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;

        private static Visitor Customer()
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("byggnord");
            return visitor;
        }

        [Fact]
        public void TheAdministratorLogsOnAndEveryOtherLogonMeetsTheLicenceCheck() => f.Run(() =>
        {
            var admin = new Visitor();
            Assert.Equal(ErrorCodes.None, admin.Logon("administrator", ShopHost.Hash("administrator", ShopHost.AdminPassword)));
            Assert.Equal(ErrorCodes.None, admin.In("main.aspx", m => Main.GetAdminLogonInfo(out _)));
            Assert.True(admin.In("main.aspx", m => Main.AdministratorMode && m.Library.eShopSession.User.IsMemberOfGroup("Administrators")));
            Assert.Equal(ErrorCodes.AccessDenied, new Visitor().Logon("byggnord", ShopHost.Hash("byggnord", "byggnord.pw")));
            // A guest (login mode 1) is no administrator either.
            Assert.Equal(ErrorCodes.AccessDenied, new Visitor().In("main.aspx", m =>
            {
                var general = Domain.Configuration.GeneralConfiguration;
                general.LoginMode = 1;
                try { return m.LogonGuest(); } finally { general.LoginMode = 0; }
            }));

            // Behind the check the session holds the web user, the ERP customer and the support data class.
            var customer = Customer();
            customer.In("main.aspx", m =>
            {
                Assert.Equal("Byggmakker Nord AS", m.Library.Customer.bdGetString(CustomerFields.Name));
                Assert.Equal("byggnord", m.GetDataClass("session", "webuser").bdGetString(WebUserFields.LoginId));
                Assert.IsType<SupportDataClass>(m.GetDataClass("session", "support"));
                Assert.Equal("en", m.Library.CurrentCulture);
            });
        });

        [Fact]
        public void DataClassesAndRoutinesComeFromTheConfigServerFirstThenTheErpServer() => f.Run(() => Customer().In("main.aspx", m =>
        {
            Assert.IsType<BusinessServer>(Main.ErpServer);
            Assert.IsType<Evvilix.eShop.Web.Erp.ErpServer>(Domain.Resolve<ErpBaseServer>("GalbemexGlobal"));
            Assert.IsType<ShoppingCartDataClass>(m.CreateDataClass("shoppingcart"));
            Assert.IsType<BusinessArticleDataClass>(m.CreateDataClass("article"));
            Assert.Null(m.CreateDataClass("nosuchthing"));
            Assert.Equal("zpiderorder", m.GetRoutineNameForPage("OrderStep2"));
            Assert.Equal("zpiderprofile", m.GetRoutineNameForPage("updatenewuser"));
            Assert.Null(m.GetRoutineNameForPage("front"));
            Assert.IsType<ProfileRoutineClass>(m.PrepareRoutineClass("userprofile"));
            Assert.IsType<OrderRoutineClass>(m.GetRoutineClassByName("zpiderorder"));
        }));

        [Fact]
        public void TheCartAddsRecalculatesSavesAndRestores() => f.Run(() =>
        {
            var visitor = Customer();
            visitor.Page("page=shoppingcart&zaction=add&artno=HAM100&amount=2");
            string cart = visitor.Page("page=shoppingcart&zaction=add&artno=SKR200&amount=3");
            // The customer's agreed price (180 less 10 %) and the bonus price of SKR200 (80 less 10 %), 25 % VAT.
            Assert.Equal(new[] { "162.0000", "72.0000" }, Regex.Matches(cart, "class=\"price\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
            // Each line is named by its article's name (not its note file, NOTENM).
            Assert.Equal(new[] { "Hammer 500 g", "Skrue 4x40 eske" }, Regex.Matches(cart, "cartline\"><td>[^<]*</td><td>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal("540.0000", Text(cart, "totalprice"));
            Assert.Equal("135.0000", Text(cart, "totalvat"));
            Assert.False(visitor.Page("page=shoppingcart&zaction=add&artno=NOSUCH&amount=1").Contains("NOSUCH"));

            // Posting 12 hammers reaches the next quantity step (170 less 10 %); the cart is saved and restored.
            cart = visitor.Page("page=shoppingcartdetails", "shoppingcart.amount[1]=12");
            Assert.Equal("2052.0000", Text(cart, "totalprice"));
            Assert.Equal("1836.0000", Text(visitor.Page("page=shoppingcart&zaction=deleteline&cartlineno=" +
                Regex.Matches(cart, "cartlineno=(\\d+)").Cast<Match>().Last().Groups[1].Value), "totalprice"));

            // A new session of the same user gets the saved cart back at logon.
            Assert.Equal("1836.0000", Text(Customer().Page("page=shoppingcart"), "totalprice"));
            Assert.DoesNotContain("cartline", visitor.Page("page=shoppingcart&zaction=deleteall"));
            Assert.DoesNotContain("cartline", Customer().Page("page=shoppingcart"));
        });

        [Fact]
        public void PurchaseListsAreSavedRestoredPutInTheCartAndDeleted() => f.Run(() =>
        {
            var visitor = Customer();
            visitor.Page("page=shoppingcart&zaction=add&artno=SAG300&amount=4");
            visitor.Page("page=saveaspurchase&submit=yes", "label=Saws");
            string lists = visitor.Page("page=purchaselist");
            string listNo = Regex.Match(lists, "listno=(\\d+)\">Saws<").Groups[1].Value;
            Assert.NotEmpty(listNo);
            Assert.Contains("<td>SAG300</td><td>", visitor.Page("page=purchaselist&listno=" + listNo));
            visitor.Page("page=shoppingcart&zaction=deleteall");
            visitor.Page("page=purchaselist&zaction=addall");
            Assert.Equal("4", Regex.Match(visitor.Page("page=shoppingcart"), "amount\\[\\d+\\]\" value=\"([^\"]*)\"").Groups[1].Value);
            visitor.Page("page=shoppingcart&zaction=deleteall");
            Assert.DoesNotContain(">Saws<", visitor.Page("page=purchaselist&zaction=deletepurchase&order=" + listNo));
        });

        [Fact]
        public void CheckoutMeetsTheLicenceCheckAndBehindItPaysByCardSavesInTheErpAndMails()
        {
            string orderNo = f.Run(() =>
            {
                string no = null;
                var visitor = Customer();
                visitor.Page("page=shoppingcart&zaction=add&artno=HAM100&amount=1");
                string step1 = visitor.Page("page=orderstep1");
                Assert.Equal(((int)CreditControlCodes.Ok).ToString(), Text(step1, "creditcontrol"));
                Assert.Equal("162.0000", Text(step1, "ordertotal"));
                string step2 = visitor.Page("page=orderstep2", "yourref=PO+17&deliveryname=Lager+Nord&deliveryaddress1=Storgata+1&deliveryzipcode=0155" +
                    "&deliverycity=Oslo&invoicecity=Bergen&customername%C2%A4orderstep1=Kari+Nordmann&contactemail%C2%A4orderstep1=kari%40byggnord.no&paymentmethod=0");
                Assert.Equal("PO 17", Text(step2, "yourref"));
                Assert.Contains("Lager Nord</span>, Storgata 1, 0155 Oslo</p>", step2);
                // No licence: the transaction is not authorised and the order stays in the shop.
                Assert.Equal("license_auth_trans_unauthorized", Text(visitor.Page("page=orderstep3", "x=1"), "error"));

                // Behind the check: the card payment goes through the terminal (request.aspx of the provider), and
                // the provider's approval comes back to step 3, which saves the order in the ERP and mails it.
                string location = visitor.In("main.aspx?page=orderstep3&terminal=req", m =>
                {
                    var order = (EvvilixOrderDataClass)m.GetDataClass("session", "zpiderorder");
                    no = order.bdGetString(EvvilixOrderFields.EvvilixOrderNo);
                    TerminalContext.Current.SelectTerminalPaymentMethod(1000);
                    TerminalContext.Current.Execute(new PaymentRequest { Amount = 202.5m, Vat = 40.5m, Currency = "NOK", InternalRef = no });
                    TerminalContext.Current.PaymentResponse = new PaymentResponse
                    {
                        TransactionStatus = TransactionStatus.Approved, Validated = true, TransactionId = "T-" + no,
                        CreditCardType = Galbemex.Payment.Terminal.CreditCardType.Visa, CreditCardVisibleNumber = "492500******0004",
                    };
                    return System.Web.HttpContext.Current.Response.RedirectLocation;
                });
                Assert.Equal("/dotnetpayment/bbs/request.aspx", location);
                // The mail's parts come from the templates through Main.ProcessScript (rendering main.aspx by
                // Server.Execute needs the ASP.NET pipeline, which xsp4 runs).
                Domain.Configuration.GeneralConfiguration.OrderConfirmationDisableUserControlIncludes = true;
                Assert.Contains("id=\"placed\"", visitor.Page("page=orderstep3&terminal=res"));
                visitor.In("main.aspx", m =>
                {
                    BaseDataClass order = m.CreateDataClass("zpiderorder");
                    order.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, no);
                    order.bdRequeryFilterCondition();
                    Assert.Equal((int)EvvilixOrderState.Sent, order.bdGetInt(EvvilixOrderFields.OrderState));
                    Assert.Equal("T-" + no, order.bdGetString(EvvilixOrderFields.CreditCardTransactionId));
                    Assert.Equal("VISA", order.bdGetString(EvvilixOrderFields.CreditCardType));
                    Assert.Equal("Bergen", order.bdGetString(EvvilixOrderFields.InvoiceCity));
                });
                ShopHost.Result = no;
            });
            string mail = f.Mail("kari@byggnord.no", orderNo);
            Assert.NotNull(mail);
            Assert.Contains("HAM100", mail);
        }

        [Fact]
        public void OrderStepsRecheckCreditControlTakeAStoredAddressAndDoNotPlaceAPlacedOrderAgain() => f.Run(() =>
        {
            var visitor = Customer();
            bool cards = visitor.In("main.aspx", m => Domain.Site.CreditCardEnabled);
            visitor.Page("page=shoppingcart&zaction=add&artno=HAM100&amount=1");
            try
            {
                // The verdict given while the session allowed cards only is given anew when the order is fetched again.
                visitor.In("main.aspx", m => { Domain.Site.CreditCardEnabled = true; m.SetAttribute("session", "OnlyCreditCardAsPayment", "1"); });
                Assert.Equal(((int)CreditControlCodes.OnlyCreditCardAsPayment).ToString(), Text(visitor.Page("page=orderstep1"), "creditcontrol"));
                visitor.In("main.aspx", m => { Domain.Site.CreditCardEnabled = cards; m.SetAttribute("session", "OnlyCreditCardAsPayment", ""); });
                Assert.Equal(((int)CreditControlCodes.Ok).ToString(), Text(visitor.Page("page=orderstep1&refresh=false"), "creditcontrol"));

                // A stored delivery address (dadr) takes the delivery address and its country, not the contact's mobile phone.
                visitor.Page("page=orderstep2", "contactmobilephone%C2%A4orderstep1=90011222");
                Assert.Contains("Byggmakker Nord UK</span>, 1 High St,", visitor.Page("page=orderstep2&dadr=2"));
                visitor.In("main.aspx", m =>
                {
                    BaseDataClass order = m.GetDataClass("session", "zpiderorder");
                    Assert.Equal("90011222|" + Rows(m, "deliveryaddress", "DeliveryCountry", ("DeliveryAddressNo", 2)),
                        order.bdGetString(EvvilixOrderFields.ContactMobilephone) + "|" + order.bdGetString(EvvilixOrderFields.DeliveryCountry));

                    // Meanwhile the order is placed elsewhere (another tab): its record is sent, the session's copy is not.
                    BaseDataClass stored = m.CreateDataClass("zpiderorder");
                    stored.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, order.bdGetInt(EvvilixOrderFields.EvvilixOrderNo));
                    stored.bdRequeryFilterCondition();
                    stored.bdSetValue((int)EvvilixOrderFields.OrderState, EvvilixOrderState.Sent);
                    stored.bdSaveRecord();
                });
                string step3 = visitor.Page("page=orderstep3", "x=1");
                Assert.Contains("id=\"placed\"", step3);
                Assert.DoesNotContain("id=\"error\"", step3);
            }
            finally
            {
                visitor.In("main.aspx", m => Domain.Site.CreditCardEnabled = cards);
                visitor.Page("page=shoppingcart&zaction=deleteall");
            }
        });

        [Fact]
        public void QuickOrderAndBonusProductsPutPricedLinesInTheCart() => f.Run(() =>
        {
            var visitor = Customer();
            Assert.Contains("name=\"quickorder.artno[4]\"", visitor.Page("page=quickorder"));
            // Two lines of one article are merged; check=false adds them without waiting for a priced preview.
            visitor.Page("page=updatequickorder&check=false", "quickorder.artno[0]=SAG300&quickorder.amount[0]=2&quickorder.artno[1]=sag300&quickorder.amount[1]=1");
            string cart = visitor.Page("page=shoppingcart");
            Assert.Equal("3", Regex.Match(cart, "amount\\[\\d+\\]\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal("405.0000", Regex.Match(cart, "class=\"price\">([^<]*)<").Groups[1].Value);

            // Bonus products: the price group 3 bonus price (70 NOK for SKR200, against 80 less 10 %).
            visitor.In("main.aspx", m => m.GetOrCreateSetDataClass("quickorder", "session", "bonusproducts").bdRequeryFilterCondition());
            visitor.Page("page=updatebonusproducts&check=false", "quickorder.artno[0]=SKR200&quickorder.amount[0]=1");
            Assert.Contains(">SKR200</td>", visitor.Page("page=shoppingcart"));
            visitor.In("main.aspx", m =>
            {
                BaseDataClass line = m.GetDataClass("session", "shoppingcart");
                line.bdFetchFirst();
                while (line.bdGetString(ShoppingCartFields.Number) != "SKR200") line.bdFetchNext();
                Assert.Equal(1, line.bdGetInt(ShoppingCartFields.BonusProductYesNo));
                ShopHost.Result = line.bdGetString(ShoppingCartFields.CustomerPrice);
            });
            visitor.Page("page=shoppingcart&zaction=deleteall");
        });

        [Fact]
        public void ProfilesAndRegistrationSaveWebUsers() => f.Run(() =>
        {
            var visitor = Customer();
            Assert.Contains("value=\"Byggmakker Nord AS\"", visitor.Page("page=userprofile"));
            visitor.Page("page=updateuserprofile", "name¤userprofile=Byggmakker+Nord+AS&phone¤userprofile=77001122&emailaddress¤userprofile=post@byggnord.no");
            Assert.Contains("value=\"77001122\"", Customer().Page("page=userprofile"));
            // The company profile (session "companyuser") takes the ERP's phone number back.
            visitor.In("main.aspx", m => m.SetDataClass("session", "companyuser", m.GetDataClass("session", "currentwebuser")));
            visitor.Page("page=updatecompanyprofile", "phone¤userprofile=77000000");
            Assert.Contains("value=\"77000000\"", Customer().Page("page=userprofile"));

            // Registration, from a guest's session, with byggnord as the shop's template user: the new user takes its
            // groups, and the ERP makes the new user a customer of its own from the template's customer.
            int template = visitor.In("main.aspx", m => m.Library.WebUser.bdGetInt(WebUserFields.WebuserNo));
            var guest = new Visitor();
            guest.LogonBehindLicenceCheck(null);
            Assert.Contains("loginid¤newuser", guest.Page("page=newuser"));
            Domain.Configuration.GeneralConfiguration.NewUserTemplate = template.ToString();
            try
            {
                guest.Page("page=updatenewuser", "name¤newuser=Ola+Nordmann&loginid¤newuser=ola&password¤newuser=Ola.pw.1&retypedpassword¤newuser=Ola.pw.1&emailaddress¤newuser=ola@byggnord.no");
            }
            finally
            {
                Domain.Configuration.GeneralConfiguration.NewUserTemplate = null;
            }
            guest.In("main.aspx", m =>
            {
                Assert.True(m.GetAttribute<bool>("session", "newsession"));
                BaseDataClass user = m.CreateDataClass("webuser");
                user.bdSetFilterCondition("LoginId", "ola");
                user.bdRequeryFilterCondition();
                Assert.Equal(ErrorCodes.None, user.bdFetchFirst());
                Assert.Equal("Customers", user.bdGetString(WebUserFields.UserGroups));
                Assert.True(user.bdGetInt(WebUserFields.CustomerNo) > 10004);
                // The saved user's number is handed back (the new-user event's listeners read it).
                Assert.Equal(user.bdGetInt(WebUserFields.WebuserNo), m.GetDataClass("session", "newuser").bdGetInt(WebUserFields.WebuserNo));
            });
            // The log-on profile checks the credentials (no licence check there) and hands them to a new session,
            // whose logon meets the licence check.
            guest.Page("page=loginprofile&submit=yes&userid=ola&pwd=" + Uri.EscapeDataString(ShopHost.Hash("ola", "Ola.pw.1")));
            Assert.Equal("ola", guest.In("main.aspx", m => m.GetAttribute<string>("session", "userid")));
            Assert.Equal(ErrorCodes.AccessDenied, new Visitor().Logon("ola", ShopHost.Hash("ola", "Ola.pw.1")));
        });

        /// <summary>The rows of a data class's field after a requery with the filters.</summary>
        internal static string Rows(Main main, string dataClass, string field, params (string, object)[] filters)
        {
            BaseDataClass data = main.CreateDataClass(dataClass);
            foreach (var (key, value) in filters)
                if (key == "sort")
                    data.bdSetSortCondition((string)value);
                else
                    data.bdSetFilterCondition(key, value);
            data.bdRequeryFilterCondition();
            var rows = new System.Collections.Generic.List<string>();
            if (data.bdFetchFirst() == ErrorCodes.None)
                do rows.Add(data[field]?.ToString()); while (data.bdFetchNext() == ErrorCodes.None);
            return string.Join(",", rows);
        }

        [Fact]
        public void ConfigurationBackedListsComeFromTheShopsConfiguration() => Assert.Equal("10,20|en,no|Pakke|Name,EmailAddress,Phone||0",
            f.Run(() => Customer().In("main.aspx", m =>
            {
                // Product groups (from the ERP at the shop's creation), cultures, freights, a module's web attributes,
                // the Documents file area (empty) and the support values.
                Domain.Configuration.Freights.Add(new Evvilix.eShop.Lib.Configuration.Freight("Pakke"));
                ShopHost.Result = string.Join("|", Rows(m, "maingroup", "Number"), Rows(m, "culture", "Name"), Rows(m, "freight", "Name"),
                    Rows(m, "attributes", "Name", ("ModuleName", "userprofile")), Rows(m, "document", "Name"), m.CreateDataClass("support")["ClientType"]);
            })));

        /// <summary>The article, customer, contact, chain customer, delivery address, discount, document, order and order
        /// line data classes and the currency of the Business ERP (037), over Business.* to the adapter (044).</summary>
        [Fact]
        public void TheBusinessServersDataClassesReadTheErp() => Assert.Equal("Sag japansk|Svensk Bygg AB|Kari Nordmann|Byggmakker Nord Filial|" +
            "Byggmakker Nord lager,Byggmakker Nord UK|10.0000,50.0000|Datablad hammer|5001,5002|HAM100,SKR200|2|,7038010012345", f.Run(() => Customer().In("main.aspx", m =>
        {
            Domain.Configuration.BusinessIntegration.DocumentGroupAccess = "1";
            ShopHost.Result = string.Join("|", Rows(m, "article", "Name", ("number", "SAG300")), Rows(m, "customer", "Name", ("number", 10004)),
                Rows(m, "contact", "Name", ("ActorNo", 1003)), Rows(m, "chaincustomer", "CustomerName", ("ActorNo", 1001)),
                Rows(m, "deliveryaddress", "DeliveryName"), Rows(m, "articlediscount", "Quantity", ("ProductNo", "HAM100"), ("CustomerNo", 10001)),
                Rows(m, "erpdocument", "Description", ("ProductNo", "HAM100")), Rows(m, "order", "OrderNumber"),
                Rows(m, "orderline", "ArticleNumber", ("OrderNumber", 5001)), Main.ErpServer.GetCurrencyInfo("EUR")?.CurrencyNumber,
                // Articles by their ArticleNo, sorted by main group and name (as plug-in 020 asks), with the EAN (013).
                Rows(m, "article", "Eancode", ("articleno", new System.Collections.Generic.List<string> { "HAM100", "SKR200" }), ("sort", "maingroupname asc, name desc")));
        })));

        [Fact]
        public void TheAttestCartIsRestoredRejectedAndMeetsTheLicenceCheckWhenAttested() => f.Run(() =>
        {
            var visitor = Customer();
            visitor.Page("page=shoppingcart&zaction=add&artno=SKR200&amount=2");
            visitor.Page("page=saveaspurchase&submit=yes", "label=Attest");
            visitor.Page("page=shoppingcart&zaction=deleteall");
            string orderNo = Regex.Match(visitor.Page("page=purchaselist"), "listno=(\\d+)\">Attest<").Groups[1].Value;
            visitor.Page("page=attestcart&order=" + orderNo);
            Assert.Equal("SKR200", visitor.In("main.aspx", m =>
            {
                BaseDataClass cart = m.GetDataClass("session", "attestcart");
                cart.bdFetchFirst();
                return cart.bdGetString(ShoppingCartFields.Number);
            }));
            visitor.Page("page=attestcart&zaction=attest");
            Assert.Equal("license_auth_trans_unauthorized", visitor.Error);
            visitor.Page("page=attestcart&zaction=reject&orderno=" + orderNo + "&attestationnote=Too+many");
            Assert.Null(visitor.Error);
            Assert.Equal("16|Too many", visitor.In("main.aspx", m =>
            {
                BaseDataClass order = m.CreateDataClass("zpiderorder");
                order.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, orderNo);
                order.bdRequeryFilterCondition();
                return order.bdGetString(EvvilixOrderFields.OrderState) + "|" + order.bdGetString(EvvilixOrderFields.AttestationNote);
            }));
        });

        [Fact]
        public void TemplatesTextsAndTheCultureFollowTheSession() => f.Run(() => Customer().In("main.aspx", m =>
        {
            Assert.Contains("Welcome, Byggmakker Nord AS.", m.ProcessScript("front"));
            Assert.Equal("Order confirmation", m.GetLanguageText("TXT_EMAIL_CONFIRMATION_SUBJECT"));
            m.SetCulture("no");
            Assert.Equal("no", m.Library.CurrentCulture);
            Assert.Equal("no", System.Web.HttpContext.Current.Response.Cookies["Evvilix.eShop.LastCulture"].Value);
            // A culture the site does not have falls back to the site's default.
            m.SetCulture("de");
            Assert.Equal("en", m.Library.CurrentCulture);
        }));
    }
}

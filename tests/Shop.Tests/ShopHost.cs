using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.Fusion.Lib;

namespace Shop.Tests
{
    /// <summary>The shop's ASP.NET application domain (web root of <see cref="ShopFixture"/>).</summary>
    public class ShopHost : MarshalByRefObject
    {
        public static string AdminPassword;

        /// <summary>The URL of the shop's site (made with the shop).</summary>
        public static Uri Site = new Uri("http://localhost/");

        public AppDomain Domain => AppDomain.CurrentDomain;

        public override object InitializeLifetimeService() => null;

        /// <summary>What a job hands back to the test (<see cref="Run"/> returns it).</summary>
        public static string Result;

        /// <summary>Runs the job here; what it throws comes back as text (not every exception type crosses domains).</summary>
        public string Run(CrossAppDomainDelegate job)
        {
            try
            {
                Result = null;
                job();
                return Result;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// The shop's client finds the test's Fusion server at the first port it tries. The administrator makes the web
        /// user of an ERP customer (password loginId + ".pw"), as the shop's user administration does.
        /// </summary>
        public void Start(int port, string adminPassword, string site, string loginId, string name, int customerNo, int actorNo, string email)
        {
            Site = new Uri(site);
            FusionClient.FusionPorts[0] = port;
            AdminPassword = adminPassword;
            Run(() => new Visitor().In("main.aspx", main =>
            {
                main.LogonUser("administrator", Hash("administrator", adminPassword));
                BaseDataClass user = main.CreateDataClass("webuser");
                user.bdInitNewRecord();
                foreach (var (field, value) in new (WebUserFields, object)[] { (WebUserFields.LoginId, loginId), (WebUserFields.Name, name),
                    (WebUserFields.CustomerNo, customerNo), (WebUserFields.ActorNo, actorNo), (WebUserFields.UserGroups, "Customers"),
                    (WebUserFields.EmailAddress, email), (WebUserFields.Password, Hash(loginId, loginId + ".pw")) })
                    user.bdSetValue((int)field, value);
                if (user.bdSaveRecord() != ErrorCodes.None)
                    throw new InvalidOperationException("The web user " + loginId + " was not saved");
            }));
        }

        /// <summary>The password's hash that the logon form posts (scripts/shahash.js).</summary>
        public static string Hash(string loginId, string password)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes(loginId.ToLowerInvariant() + password)));
        }
    }

    /// <summary>
    /// A visitor of the shop: one session; each request runs in an HttpContext of its own, handled the way 040's
    /// main.aspx handles it (BaseContentPage, MasterContent): request attributes, the page's routine class, the
    /// page's template.
    /// </summary>
    public sealed class Visitor
    {
        private readonly HttpSessionStateContainer m_session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
            new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

        public Visitor() => In("main.aspx", m => Main.Create().Library.CurrentCulture = Utility.GetCultureFromCookieOrHost(new HttpRequestWrapper(HttpContext.Current.Request)));

        /// <summary>The logon of 040's pages (BaseContentPage): Main.LogonUser, then the session's culture.</summary>
        public ErrorCodes Logon(string loginId, string password) => In("main.aspx", main =>
        {
            ErrorCodes result = main.LogonUser(loginId, password);
            if (result == ErrorCodes.None)
                main.SetCulture(main.Library.CurrentCulture);
            return result;
        });

        /// <summary>Runs work in a request to the URL (a form makes it a POST); main is the session's Main.</summary>
        public T In<T>(string url, Func<Main, T> work, string form = null)
        {
            var context = new HttpContext(new Request(url, form));
            SessionStateUtility.AddHttpSessionStateToContext(context, m_session);
            HttpContext.Current = context;
            try
            {
                return work(context.Session["evvilix.main"] as Main);
            }
            finally
            {
                (context.Items["LightInject.Web.Scope"] as IDisposable)?.Dispose();
                HttpContext.Current = null;
            }
        }

        public void In(string url, Action<Main> work, string form = null) => In<object>(url, m => { work(m); return null; }, form);

        /// <summary>main.aspx?query: the page's routine class, then its template; "empty" when the routine cancels the page.</summary>
        public string Page(string query, string form = null) => In("main.aspx?" + query, main =>
        {
            main.SetRequestAttributes();
            main.InvalidateDataFilters();
            string page = Evvilix.eShop.Web.Base.Domain.GetCurrentPageName();
            ErrorCodes code = ErrorCodes.NoError;
            string message = null;
            if (main.PrepareRoutineClass(page)?.ProcessRequest(page, ref code, ref message) == true)
                page = "empty";
            Error = main.GetAttributeStr("page", "error");
            return main.ProcessScript(page);
        }, form);

        /// <summary>The page's "error" attribute after the last Page (what the order routine tells the template).</summary>
        public string Error { get; private set; }

        /// <summary>
        /// Logs the web user (or, with a null login id, the shop's guest) on as Main.LogonUser (LogonGuest) does once
        /// eShop.WebUser/Authenticate has let the user in: that answer carries the licence check, which refuses every
        /// user but the administrator. This enters just behind it.
        /// </summary>
        public void LogonBehindLicenceCheck(string loginId) => In("main.aspx", main =>
        {
            BaseDataClass webUser = main.CreateDataClass("webuser");
            if (loginId == null)
                webUser.bdSetFilterCondition("WebuserNo", Evvilix.eShop.Web.Base.Domain.eShopClient.GuestWebUser);
            else
                webUser.bdSetFilterCondition("LoginId", loginId);
            if (webUser.bdRequeryFilterCondition() != ErrorCodes.None || webUser.bdFetchFirst() != ErrorCodes.None)
                throw new InvalidOperationException("No web user " + loginId);
            var user = new eShopUser(webUser.bdGetString(WebUserFields.LoginId), webUser.bdGetString(WebUserFields.Name), webUser.bdGetString(WebUserFields.EmailAddress),
                webUser.bdGetString(WebUserFields.Design), null, webUser.bdGetString(WebUserFields.UserGroups)?.Split(';', ','))
            {
                WebUserNo = webUser.bdGetInt(WebUserFields.WebuserNo), CustomerNo = webUser.bdGetInt(WebUserFields.CustomerNo),
                ActorNo = webUser.bdGetInt(WebUserFields.ActorNo), ContactNo = webUser.bdGetInt(WebUserFields.ContactNo),
            };
            main.Library.eShopSession = new eShopSession(Evvilix.eShop.Web.Base.Domain.eShopClient) { User = user };
            main.Library.WebUser = webUser;
            if (loginId == null)
            {
                main.Library.IsGuest = true;
                main.SetAttribute("session", "guestuser", "yes");
            }
            main.OnLogonUser();
            main.SetDataClass("session", "webuser", webUser);
            main.SetSecurityToken();
            main.SetDataClass("session", "support", main.CreateDataClass("support"));
            var logon = new LogonUserEvent();
            typeof(LogonUserEvent).GetProperty("UserId").SetValue(logon, user.UserId);
            typeof(LogonUserEvent).GetProperty("IsGuest").SetValue(logon, loginId == null);
            Evvilix.eShop.Web.Base.Domain.Resolve<IEventPublisher>().Publish(logon);
            main.SetCulture(main.Library.CurrentCulture);
        });

        /// <summary>A request as the worker (xsp4/IIS) hands it to ASP.NET; a form is posted url-encoded.</summary>
        private sealed class Request : SimpleWorkerRequest
        {
            private readonly byte[] m_body;

            public Request(string url, string form)
                : base(url.Split('?')[0], url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "", TextWriter.Null)
            {
                m_body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetServerName() => ShopHost.Site.Host;

            public override int GetLocalPort() => ShopHost.Site.Port;

            public override string GetHttpVerbName() => m_body == null ? "GET" : "POST";

            public override string GetKnownRequestHeader(int index) =>
                index == HeaderContentType && m_body != null ? "application/x-www-form-urlencoded" :
                index == HeaderContentLength && m_body != null ? m_body.Length.ToString() : base.GetKnownRequestHeader(index);

            public override byte[] GetPreloadedEntityBody() => m_body;

            public override int GetPreloadedEntityBodyLength() => m_body?.Length ?? 0;

            public override int GetTotalEntityBodyLength() => m_body?.Length ?? 0;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }
    }
}

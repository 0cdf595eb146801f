using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Evvilix.eShop.Adapter;
using Evvilix.eShop.Lib;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Licensing;
using Evvilix.Sys.Lib.Messaging;
using Xunit;

namespace eShop.Tests
{
    /// <summary>
    /// The rules behind the licence check, run in process on eShop.License's methods with the licence the check
    /// leaves in the session (no licence can be made here): module states and the yearly order quota. The
    /// once-a-day warning mails are marked as sent.
    /// </summary>
    public class LicenceRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class once per test, so each test gets its own home folder and user
        /// id, and with them its own count file.
        /// </summary>
        private readonly Session m_session = new Session();
        private readonly LicenseServices m_services = new LicenseServices(null, null);
        private readonly string m_file;

        public LicenceRulesTests()
        {
            // The file the yearly order count is kept in, under the user's home.
            m_file = Path.Combine(m_session.Homepath, "eShop", "License", "evvilix.ztrc");
            Directory.CreateDirectory(Path.GetDirectoryName(m_file));
            foreach (string mail in new[] { "License_Last_Warning", "License_Transaction_Last_Warning", "License_Transaction_Last_Error" })
                m_session.SetUserProperty(mail, DateTime.Now);
        }

        /// <summary>
        /// Invokes the non-public handler by reflection with (request, response, service, session).
        /// The pairs become the request body, and the result is the response's error code, 0 on
        /// success.
        /// </summary>
        private int Call(string method, params object[] pairs)
        {
            var response = new Message(MessageType.Response, new MessageBody(), null, null);
            typeof(LicenseServices).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(m_services, new object[] { new Message(MessageType.Request, FusionServer.Body(pairs), null, null), response, m_services, m_session });
            return response.Head.ErrorCode;
        }

        /// <summary>
        /// The count held in the session, which can differ from what the file holds.
        /// </summary>
        private int Counted => ((TransactionInfo)m_session.GetUserProperty("TransactionInfo")).Current;

        [Fact]
        public void TheCheckRefusesADisabledOrExpiredModuleAndOneTheLicenceLacks()
        {
            // The call with no moduleId reaches the unavailable module. "old" is 40 days past its
            // ExpireDate, beyond its ExpireDays of 30, and "other" is not in the licence at all.
            m_session.SetUserProperty("License", new License { Modules = new ArrayList {
                new LicenseModule { ModuleId = "3945fa57-19eb-49f9-afb4-3e3c7a8560ff", Name = "eShop", Available = false, ExpireDate = DateTime.Now.AddYears(1) },
                new LicenseModule { ModuleId = "old", Name = "Old", Available = true, ExpireDate = DateTime.Now.AddDays(-40), ExpireDays = 30 } } });
            Assert.Equal((int)eShopErrorCode.LicenseDisabled, Call("VerifyLicense"));
            Assert.Equal((int)eShopErrorCode.LicenseExpired, Call("VerifyLicense", "moduleId", "old"));
            Assert.Equal((int)eShopErrorCode.LicenseModuleNotFound, Call("VerifyLicense", "moduleId", "other"));
        }

        [Fact]
        public void OrdersAreCountedAgainstTheYearlyLimitInAFileOnlyTheUserReads()
        {
            m_session.SetUserProperty("License", new License { Transaction = new LicenseTransaction { Limit = 10 } });
            // The first order is counted and written, so the file reads 1.
            Assert.Equal(0, Call("AuthorizeTransaction"));
            Assert.Equal(1, TransactionInfo.LoadTransactionInfo(m_file, m_session.UserId).Current);
            // The file is bound to the user id, and reading it under another id throws.
            Assert.Throws<LicenseException>(() => TransactionInfo.LoadTransactionInfo(m_file, "eShop.Other"));
            // The copy in the temporary folder stands in for a lost file.
            File.Delete(m_file);
            Assert.Equal(1, TransactionInfo.LoadTransactionInfo(m_file, m_session.UserId).Current);

            // A check alone counts nothing; last year's count starts again.
            Assert.Equal(0, Call("AuthorizeTransaction", "CheckAuthorization", true));
            // The check left the session count at 1.
            Assert.Equal(1, Counted);
            // A count of 9 dated a year ago is reset, so this order makes the count 1 rather than
            // 10.
            m_session.SetUserProperty("TransactionInfo", new TransactionInfo { Current = 9, LastUpdate = DateTime.Now.AddYears(-1) });
            Assert.Equal(0, Call("AuthorizeTransaction"));
            Assert.Equal(1, Counted);
            // Past the limit the order is refused and not counted (a licence without id is not fetched anew).
            m_session.SetUserProperty("TransactionInfo", new TransactionInfo { Current = 11, LastUpdate = DateTime.Now });
            // 11 is already over the limit of 10, so the order is refused and the count stays at
            // 11.
            Assert.Equal((int)eShopErrorCode.TransactionLimitExceeded, Call("AuthorizeTransaction"));
            Assert.Equal(11, Counted);
        }

        public void Dispose()
        {
            m_services.Dispose();
            Directory.Delete(m_session.Homepath, true);
            // The copy in the temporary folder is named by the lowercase hex MD5 of the user id.
            // It is deleted as well, so runs leave no files behind.
            string mirror = Path.Combine(Path.GetTempPath(), BitConverter.ToString(System.Security.Cryptography.MD5.Create()
                .ComputeHash(System.Text.Encoding.Default.GetBytes(m_session.UserId))).Replace("-", "").ToLower());
            if (File.Exists(mirror)) File.Delete(mirror);
        }

        /// <summary>A session of one Fusion user, as the server hands it to the adapter.</summary>
        private sealed class Session : IFusionSession, IFusionUser
        {
            /// <summary>
            /// An unset property reads as null, which is what a fresh session gives the handlers.
            /// </summary>
            private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
            public string SessionId => "test";
            public string Culture { get; set; }
            public IFusionUser CurrentUser => this;
            public object this[string name] { get => GetUserProperty(name); set => SetUserProperty(name, value); }
            public ConnectionConfiguration GetConnection(string name, string type) => null;
            /// <summary>
            /// Every role check passes, and Roles names the administrator.
            /// </summary>
            public bool IsInRole(string roles) => true;
            public void AddRoles(string roles) { }
            public void RemoveRoles(string roles) { }
            public void SetUserProperty(string name, object value) => m_properties[name] = value;
            public object GetUserProperty(string name) => m_properties.TryGetValue(name, out var value) ? value : null;
            public void Dispose() { }
            /// <summary>
            /// The random suffix keeps the count file and its temporary copy apart from other runs.
            /// </summary>
            public string UserId { get; } = "eShop.Test" + Guid.NewGuid().ToString("N").Substring(0, 6);
            public string Fullname => "Test";
            public string Email => null;
            public string Roles => "eShopAdministrator";
            public string Homepath { get; } = Path.Combine(Path.GetTempPath(), "eshop-licence-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }
    }
}

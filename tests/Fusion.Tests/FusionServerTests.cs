/*
 * Exercises the Fusion server end to end through the one server and client in FusionServerFixture.
 * xUnit builds a new instance of this class for each test, so the constructor logs on as
 * Administrator before every test, even if the previous test left another user logged on.
 * Everything the tests create (users, connections, repositories, scheduled tasks) stays on the
 * shared server, so each test uses its own names. Calls reads the call log kept by the Test.System
 * service, and Eventually polls for effects that the server produces asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Mail;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using Xunit.Abstractions;
using static Tests.Shared.FusionServer;

namespace Fusion.Tests
{
    public class FusionServerTests : IClassFixture<FusionServerFixture>
    {
        private readonly FusionServerFixture f;

        public FusionServerTests(FusionServerFixture fixture)
        {
            f = fixture;
            // Logon replaces the client's session, so this restores Administrator after tests that
            // log on as other users.
            f.Admin();
        }

        /// <summary>
        /// Test.System's Calls returns a log of recorded calls as strings. A plain User is refused
        /// this method, so it needs Administrator's session.
        /// </summary>
        private string[] Calls() => (string[])f.Send("Test.System", "Calls").Body["calls"];

        /// <summary>
        /// Eventually polls every 200 ms until the condition holds or the deadline passes, then
        /// returns false. The default deadline is 15 seconds.
        /// </summary>
        private static bool Eventually(Func<bool> condition, int seconds = 15)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(200))
                if (condition()) return true;
            return false;
        }

        [Fact]
        public void HandshakeStartsWithTheServersRsaKeyAndNamesTheFusionTransporter()
        {
            // A raw TCP connection skips the client's own handshake, so the bytes the server sends
            // first can be read directly.
            using (var raw = new TcpClient("localhost", FusionClient.FusionPorts[0]))
            {
                var stream = raw.GetStream();
                var length = new byte[4];
                stream.Read(length, 0, 4);
                // The first four bytes are a big-endian length. For example, bytes 00 00 01 9C
                // give a 412-byte key.
                var key = new byte[(length[0] << 24) | (length[1] << 16) | (length[2] << 8) | length[3]];
                // A single Read may return fewer bytes than asked for, so the loop keeps reading
                // until the key is complete.
                for (int read = 0; read < key.Length;) read += stream.Read(key, read, key.Length - read);
                Assert.StartsWith("<RSAKeyValue><Modulus>", Encoding.UTF8.GetString(key));
            }
            Assert.Equal("Fusion", f.Client.DestinationFusionServer);
            Assert.True(f.Client.IsConnectedToFusion);
        }

        [Fact]
        public void LogonRefusesAWrongPasswordAndLogoffEndsTheSession()
        {
            Assert.False(f.Client.Logon("Administrator", "wrong"));
            // The failed logon leaves the AuthenticationFailed code in the latest error string and
            // the client unauthenticated.
            Assert.Contains("ErrorCode: " + (int)FusionErrorCode.AuthenticationFailed, f.Client.Errors.LatestErrorString);
            Assert.False(f.Client.IsAuthenticated);

            f.Admin();
            Assert.True(f.Client.IsAuthenticated);
            // The session id is kept from before Logoff so a later ping with it can show that the
            // server dropped the session.
            string session = f.Client.SessionId;
            f.Client.Logoff();
            Assert.False(f.Client.IsAuthenticated);

            var ping = f.Client.CreateRequestMessage("Fusion.System", "Ping");
            ping.Head.SessionId = session;
            Assert.Equal((int)FusionErrorCode.InvalidSessionId, f.Client.SendRequestMessage(ping, 10000).Head.ErrorCode);
        }

        [Fact]
        public void AnIdleSessionExpires()
        {
            var ping = f.Client.CreateRequestMessage("Fusion.System", "Ping");
            // The first ping shows the ShortSession id is valid. After five seconds and an
            // ExpiryPass request, the same id is refused as invalid.
            ping.Head.SessionId = (string)f.Send("Test.System", "ShortSession").Body["session"];
            Assert.Equal(0, f.Client.SendRequestMessage(ping, 10000).Head.ErrorCode);
            string session = ping.Head.SessionId;
            Thread.Sleep(5000);
            f.Send("Test.System", "ExpiryPass");
            ping = f.Client.CreateRequestMessage("Fusion.System", "Ping");
            ping.Head.SessionId = session;
            Assert.Equal((int)FusionErrorCode.InvalidSessionId, f.Client.SendRequestMessage(ping, 10000).Head.ErrorCode);
        }

        [Fact]
        public void RepliesMatchTheirRequestAndTheDispatchChecksRunInOrder()
        {
            var request = f.Client.CreateRequestMessage("Fusion.System", "Ping");
            var reply = f.Client.SendRequestMessage(request, 10000);
            // A reply carries its request's MessageId, which is how a reply is matched to its
            // request.
            Assert.Equal(request.Head.MessageId, reply.Head.MessageId);
            Assert.Equal(MessageType.Response, reply.Head.Type);
            Assert.Equal("Fusion.System", reply.Head.Sender.Endpoint);

            // Each request breaks exactly one thing, so each error code belongs to one check: an
            // unknown method, a null method, a null body and a null session id.
            Assert.Equal((int)FusionErrorCode.MethodNotSupported, f.Send("Fusion.System", "NoSuchMethod").Head.ErrorCode);
            Assert.Equal((int)FusionErrorCode.MissingMethod, f.Send("Fusion.System", null).Head.ErrorCode);
            var noBody = f.Client.CreateRequestMessage("Fusion.User", "SaveUser");
            noBody.Body = null;
            Assert.Equal((int)FusionErrorCode.MissingBody, f.Client.SendRequestMessage(noBody, 10000).Head.ErrorCode);
            var noSession = f.Client.CreateRequestMessage("Fusion.System", "Ping");
            noSession.Head.SessionId = null;
            Assert.Equal((int)FusionErrorCode.MissingSessionId, f.Client.SendRequestMessage(noSession, 10000).Head.ErrorCode);
        }

        [Fact]
        public void RolesGateMethodsAndAdministratorPassesAll()
        {
            // A plain User may still read directory info, but GetUsers and Test.System's Calls are
            // refused with AuthorizationFailed.
            Assert.True(f.Client.Logon("User", ""));
            Assert.Equal((int)FusionErrorCode.AuthorizationFailed, f.Send("Fusion.User", "GetUsers").Head.ErrorCode);
            Assert.Equal((int)FusionErrorCode.AuthorizationFailed, f.Send("Test.System", "Calls").Head.ErrorCode);
            Assert.NotNull(f.Client.GetDirectoryInfo(f.WorkDir));
            f.Admin();
            Assert.Equal(0, f.Send("Test.System", "Calls").Head.ErrorCode);
        }

        [Fact]
        public void UsersAreSavedChangedInvalidatedAndDeleted()
        {
            // SaveUser returns the saved user's row and creates a Users/tester.user folder under
            // the working folder.
            var saved = f.Send("Fusion.User", "SaveUser", Body("userid", "tester", "password", "secret1", "fullname", "Test Er", "roles", "User"));
            Assert.Equal(0, saved.Head.ErrorCode);
            Assert.Equal("Test Er", ((DataTable)saved.Body["users"]).Rows[0]["Fullname"]);
            Assert.True(Directory.Exists(Path.Combine(f.WorkDir, "Users", "tester.user")));
            var users = (DataTable)f.Send("Fusion.User", "GetUsers").Body["users"];
            Assert.Contains("tester", users.Rows.Cast<DataRow>().Select(r => (string)r["UserId"]));

            // The too-short password is rejected with no success value at all, while the accepted
            // one answers with the string "true".
            Assert.Null(f.Send("Fusion.User", "ChangePassword", Body("UserName", "tester", "NewPassword", "short")).Body["success"]);
            Assert.Equal("true", f.Send("Fusion.User", "ChangePassword", Body("UserName", "tester", "NewPassword", "secret22")).Body["success"]);
            // An unknown user id gives NotFound. After the invalidation, the old password fails
            // and the new one logs on.
            Assert.Equal(0, f.Send("Fusion.User", "InvalidateUser", Body("UserId", "tester")).Head.ErrorCode);
            Assert.Equal((int)FusionErrorCode.NotFound, f.Send("Fusion.User", "InvalidateUser", Body("UserId", "nobody")).Head.ErrorCode);
            Assert.False(f.Client.Logon("tester", "secret1"));
            Assert.True(f.Client.Logon("tester", "secret22"));

            // Logging on as tester replaced the session, so Administrator logs on again before
            // DeleteUser. The user is then gone from FusionUsers.config and can no longer log on.
            f.Admin();
            Assert.Equal(0, f.Send("Fusion.User", "DeleteUser", Body("userid", "tester")).Head.ErrorCode);
            Assert.False(f.Client.Logon("tester", "secret22"));
            Assert.DoesNotContain("UserId=\"tester\"", File.ReadAllText(Path.Combine(f.WorkDir, "Config", "FusionUsers.config")));
        }

        [Fact]
        public void APasswordIsStoredAsABCryptHashAndLogsOn()
        {
            f.Send("Fusion.User", "SaveUser", Body("userid", "hashed", "password", "secret1", "roles", "User"));
            // A "$2" prefix is the bcrypt hash format, so the plain password is not what the file
            // stores.
            Assert.Contains("UserId=\"hashed\" Password=\"$2", File.ReadAllText(Path.Combine(f.WorkDir, "Config", "FusionUsers.config")));
            Assert.True(f.Client.Logon("hashed", "secret1"));
        }

        [Fact]
        public void ConnectionsAreSavedAndEachLogonConnectsThemThroughTheirAdapter()
        {
            f.Send("Fusion.User", "SaveUser", Body("userid", "conn", "password", "secret1", "roles", "User"));
            // The Test adapter connects a Server of "ok". A Server of "fail", used further down,
            // makes the connection fail.
            var db = new ConnectionConfiguration { Name = "TestDb", Adapter = "Test", Type = "Database", Server = "ok", LogonId = "sa", Password = "pw" };
            db.AddSubconnection(new ConnectionConfiguration { Name = "TestSub", Adapter = "Test", Type = "Vaf", Server = "ok" });
            Assert.Equal(0, f.Send("Fusion.User", "SaveConnections", Body("userid", "conn", "connections", db)).Head.ErrorCode);
            var read = (ConnectionConfiguration[])f.Send("Fusion.User", "GetConnections", Body("userid", "conn")).Body["connections"];
            // GetConnections returns the password as it was saved, while the config file holds no
            // Password="pw".
            Assert.Equal("pw", read.Single().Password);
            Assert.Equal("TestSub", read[0].GetSubconnection(0).Name);
            string users = File.ReadAllText(Path.Combine(f.WorkDir, "Config", "FusionUsers.config"));
            Assert.Contains("Name=\"TestDb\"", users);
            Assert.DoesNotContain("Password=\"pw\"", users);

            Assert.True(f.Client.Logon("conn", "secret1"));
            // Logging on as conn connected both the parent connection and its subconnection. The
            // helper switches back to Administrator, because conn may not read the call log.
            Assert.Contains("Connect:TestDb:conn", Calls_As_Admin_After());
            Assert.Contains("Connect:TestSub:conn", Calls());

            Assert.Equal(0, f.Send("Fusion.User", "SetupConnections", Body("userid", "conn")).Head.ErrorCode);
            Assert.Contains("SetupConnection:TestDb:conn", Calls());

            f.Send("Fusion.User", "SaveConnections", Body("userid", "conn", "connections", new ConnectionConfiguration { Name = "Bad", Adapter = "Test", Server = "fail" }));
            // One failing connection makes the whole logon fail, with ExternalAdaptorFailure and
            // the connection's name as the message.
            Assert.False(f.Client.Logon("conn", "secret1"));
            Assert.Contains("ErrorCode: " + (int)FusionErrorCode.ExternalAdaptorFailure + "\nErrorMessage: Bad", f.Client.Errors.LatestErrorString);

            f.Admin();
            // Once the failing connection is deleted, conn can log on again. The final Admin call
            // leaves the client as Administrator.
            Assert.Equal(0, f.Send("Fusion.User", "DeleteConnections", Body("userid", "conn", "connections", "Bad")).Head.ErrorCode);
            Assert.True(f.Client.Logon("conn", "secret1"));
            f.Admin();
        }

        /// <summary>
        /// This helper logs on as Administrator and only then reads the call log. The logon
        /// replaces the current user's session.
        /// </summary>
        private string[] Calls_As_Admin_After()
        {
            f.Admin();
            return Calls();
        }

        [Fact]
        public void FilesGoThroughRepositoriesAndFileareas()
        {
            // SaveRepository changes the description, and GetRepositoryInfo later shows "second".
            Assert.Equal(0, f.Send("Fusion.Files", "CreateRepository", Body("repository", "repo1", "description", "first", "createdby", "test")).Head.ErrorCode);
            Assert.Equal(true, f.Send("Fusion.Files", "SaveRepository", Body("repository", "repo1", "description", "second", "createdby", "test")).Body["success"]);
            Assert.Equal(0, f.Send("Fusion.Files", "CreateFilearea", Body("repository", "repo1", "filearea", "Templates")).Head.ErrorCode);

            string source = Path.Combine(f.WorkDir, "b.txt");
            File.WriteAllText(source, "from a file");
            var attachments = new MessageAttachments();
            // One attachment is built from bytes in memory and one from a file on disk, so both
            // kinds are stored.
            attachments.AddAttachment(new ByteAttachment("a.htx", Encoding.UTF8.GetBytes("<p>template</p>")));
            attachments.AddAttachment(new FileAttachment("b.txt", source));
            Assert.Equal(0, f.Send("Fusion.Files", "PutFiles", Body("repository", "repo1", "filearea", "Templates"), attachments).Head.ErrorCode);
            // The FileAreaChanged call is recorded asynchronously after PutFiles answers, so the
            // test polls for it.
            Assert.True(Eventually(() => Calls().Any(c => c.StartsWith("FileAreaChanged:") && c.Contains("a.htx"))));

            var info = f.Send("Fusion.Files", "GetRepositoryInfo", Body("repository", "repo1"));
            Assert.Equal("second", info.Body["description"]);
            // The file area counts both files. GetFileList lists them without their extensions.
            Assert.Equal(2, ((DataTable)info.Body["fileareas"]).Rows[0]["filecount"]);
            var list = (DataTable)f.Send("Fusion.Files", "GetFileList", Body("repository", "repo1", "filearea", "Templates")).Body["files"];
            Assert.Equal(new[] { "a", "b" }, list.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));

            // The files are requested by their names without extensions. They come back under
            // their full names, with Content holding the path of a file on disk.
            var files = f.Send("Fusion.Files", "GetFiles", Body("repository", "repo1", "filearea", "Templates", "files", "a,b")).Attachments;
            Assert.Equal("<p>template</p>", File.ReadAllText((string)files["a.htx"].Content));
            Assert.Equal("from a file", File.ReadAllText((string)files["b.txt"].Content));

            Assert.Equal(0, f.Send("Fusion.Files", "DeleteFiles", Body("repository", "repo1", "filearea", "Templates", "files", "a")).Head.ErrorCode);
            list = (DataTable)f.Send("Fusion.Files", "GetFileList", Body("repository", "repo1", "filearea", "Templates")).Body["files"];
            Assert.Equal("b", list.Rows.Cast<DataRow>().Single()["Name"]);
            var all = (DataTable)f.Send("Fusion.Files", "GetAllRepositories").Body["RepositoryTable"];
            Assert.Contains("repo1", all.Rows.Cast<DataRow>().Select(r => r[0] as string));

            // A file that cannot be written is reported, not answered with success.
            attachments = new MessageAttachments();
            attachments.AddAttachment(new ByteAttachment("c.htx", Encoding.UTF8.GetBytes("c")) { ["name"] = "prices 1/2" });
            // The name "prices 1/2" contains a slash. PutFiles answers with an error code instead
            // of success.
            Assert.Equal(-1009, f.Send("Fusion.Files", "PutFiles", Body("repository", "repo1", "filearea", "Templates"), attachments).Head.ErrorCode);

            Assert.Equal(0, f.Send("Fusion.Files", "DeleteFilearea", Body("repository", "repo1", "filearea", "Templates")).Head.ErrorCode);
            Assert.Equal(0, f.Send("Fusion.Files", "DeleteRepository", Body("repository", "repo1")).Head.ErrorCode);
            // Once the repository is deleted, asking for its info gives an error code.
            Assert.Equal(-1010, f.Send("Fusion.Files", "GetRepositoryInfo", Body("repository", "repo1")).Head.ErrorCode);
        }

        [Fact]
        public void SystemAnswersVersionDirectoriesAndEdiPaths()
        {
            var version = f.Send("Fusion.System", "GetVersion");
            Assert.Equal(0, version.Head.ErrorCode);
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", (string)version.Body["FileVersion"]);
            // GetDirectoryInfo returns the folder's Name for an existing folder and null for a
            // missing one.
            Assert.Equal(Path.GetFileName(f.WorkDir), f.Client.GetDirectoryInfo(f.WorkDir)["Name"]);
            Assert.Null(f.Client.GetDirectoryInfo(Path.Combine(f.WorkDir, "missing")));
            Assert.Equal(true, f.Send("Fusion.System", "TestEdiPath", Body("erpfilepath", f.WorkDir)).Body["success"]);
            // When neither the EDI path nor the alternative path exists, both are reported, joined
            // with " or ".
            var missing = f.Send("Fusion.System", "TestEdiPath", Body("edifilepath", "/nowhere", "altedifilepath", "/nowhere2"));
            Assert.Equal(false, missing.Body["success"]);
            Assert.Equal("/nowhere or /nowhere2", missing.Body["notfound"]);
        }

        [Fact]
        public void MailIsSentThroughTheConfiguredSmtpServer()
        {
            var mail = new MailMessage("shop@example.com", "buyer@example.com", "Order 42", "Thank you");
            Assert.Equal(0, f.Send("Fusion.Mail", "SendMail", Body("Message", new SerializableMailMessage(mail))).Head.ErrorCode);
            string stored = null;
            Assert.True(Eventually(() => (stored = Directory.GetFiles(f.Smtp.Folder, "*.eml").Select(File.ReadAllText).FirstOrDefault(t => t.Contains("Order 42"))) != null));
            Assert.Contains("X-Envelope-To: buyer@example.com", stored);
            Assert.Contains("Thank you", stored);
            // A SendMail body without a Message value is answered with ErrorInParameters.
            Assert.Equal((int)FusionErrorCode.ErrorInParameters, f.Send("Fusion.Mail", "SendMail", Body("Subject", "no message")).Head.ErrorCode);
        }

        [Fact]
        public void AScheduledTaskRunsAtItsIntervalAndRecordsItsLastRun()
        {
            // Tick runs for Administrator through the Test adapter until its EndTime six seconds
            // from now. The check below needs at least two Tick:Administrator calls within
            // Eventually's 15 seconds.
            var task = new ScheduledTask("Tick", "Test", "s", 1, DateTime.Now) { EndTime = DateTime.Now.AddSeconds(6) };
            Assert.Equal(0, f.Send("Fusion.User", "SaveScheduledTask", Body("userid", "Administrator", "tasks", task)).Head.ErrorCode);
            // Every four weeks lies beyond the longest timer interval (about 24.8 days); the scheduler still starts.
            Assert.Equal(0, f.Send("Fusion.User", "SaveScheduledTask", Body("userid", "Administrator", "tasks", new ScheduledTask("Monthly", "Test", "w", 4, DateTime.Now))).Head.ErrorCode);
            Assert.Equal(0, f.Send("Fusion.System", "StartScheduler").Head.ErrorCode);
            Assert.True(Eventually(() => Calls().Count(c => c == "Tick:Administrator") >= 2));

            // After Administrator is saved again, the config file shows Tick with LastRunStatus
            // Success.
            f.Send("Fusion.User", "SaveUser", Body("userid", "Administrator"));
            string users = File.ReadAllText(Path.Combine(f.WorkDir, "Config", "FusionUsers.config"));
            Assert.Matches("<ScheduledTask [^>]*Name=\"Tick\"[^>]*LastRunStatus=\"Success\"", users);
        }

        [Fact]
        public void ConsoleKeysShowStatisticsAndClearThem()
        {
            // Press waits for the text printed after each key. S shows the message statistics, T
            // the thread counts and E the recorded requests per endpoint. C clears the records, so
            // the next E reports none.
            Assert.Contains("Total processed messages:", f.Press('S', "Total same thread processed messages:"));
            Assert.Contains("Available:", f.Press('T', "IO Threads"));
            Assert.Contains("Fusion.Authentication.Logon", f.Press('E', "Fusion.Authentication.Logon"));
            f.Press('C', "Endpoint cleared.");
            f.Press('E', "No requests recorded.");
        }
    }
}

using System;
using System.IO;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.Smtp;
using Evvilix.Sys.Lib.Messaging;
using Xunit;

namespace Fusion.Tests
{
    /// <summary>
    /// Starts the Fusion server the way its README does (mono Evvilix.Fusion.Service.exe console, in a
    /// terminal so the console keys work) in a fresh working folder holding a copy of the shipped
    /// Config/, with MailServerPort pointed at an SMTP stand-in, and connects one FusionClient to it.
    /// </summary>
    public sealed class FusionServerFixture : IDisposable
    {
        private readonly FusionServer m_server;

        public FusionServerFixture()
        {
            string work = Path.Combine(Path.GetTempPath(), "fusion-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            FusionServer.Copy(bin, work, "Config");
            Smtp = new SmtpStub(0, Path.Combine(work, "Mails"));
            m_server = new FusionServer(work, FusionServer.FusionPort(), Smtp.Port, bin);
            Assert.True(m_server.WaitForOutput("(C)EXAMPLE SOFTWARE AS", 1), Output);

            Client = new FusionClient("localhost");
            Assert.True(Client.Connect(), string.Join("\n", Client.Errors.ErrorStrings));
        }

        public string WorkDir => m_server.WorkDir;
        public SmtpStub Smtp { get; }
        public FusionClient Client { get; }

        public string Output => m_server.Output;

        public void Admin() => Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);

        public IMessage Send(string service, string method, IMessageBody body = null, IMessageAttachments attachments = null) =>
            Client.SendRequestMessage(body ?? new MessageBody(), service, method, 20000, attachments);

        /// <summary>Presses a console key and waits until the server has printed the given text after it.</summary>
        public string Press(char key, string expected)
        {
            int from = Output.Length;
            m_server.Press(key);
            Assert.True(m_server.WaitForOutput(expected, 10, from), Output.Substring(from));
            return Output.Substring(from);
        }

        public void Dispose()
        {
            Client.Disconnect();
            m_server.Dispose();
            Smtp.Dispose();
        }
    }
}

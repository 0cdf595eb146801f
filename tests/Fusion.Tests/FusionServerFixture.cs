using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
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
        private readonly Process m_server;
        private readonly StringBuilder m_output = new StringBuilder();

        public FusionServerFixture()
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "fusion-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(WorkDir, "Config"));
            foreach (var file in Directory.GetFiles(Path.Combine(bin, "Config")))
                File.Copy(file, Path.Combine(WorkDir, "Config", Path.GetFileName(file)));

            Smtp = new SmtpStub(0, Path.Combine(WorkDir, "Mails"));
            string config = Path.Combine(WorkDir, "Config", "FusionServer.config");
            // The server listens on the first Fusion port nothing else uses, and this process's client tries that one first
            // (other test assemblies may run a Fusion server at the same time).
            int port = FusionClient.FusionPorts.First(Free);
            int index = Array.IndexOf(FusionClient.FusionPorts, port);
            FusionClient.FusionPorts[index] = FusionClient.FusionPorts[0];
            FusionClient.FusionPorts[0] = port;
            string text = Regex.Replace(File.ReadAllText(config), "<MailServerPort>\\d+</MailServerPort>", "<MailServerPort>" + Smtp.Port + "</MailServerPort>");
            File.WriteAllText(config, Regex.Replace(text, "<Port>\\d+</Port>", "<Port>" + port + "</Port>"));

            var start = new ProcessStartInfo("script", "-qfc \"mono '" + Path.Combine(bin, "Evvilix.Fusion.Service.exe") + "' console\" /dev/null")
            {
                WorkingDirectory = WorkDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_server = Process.Start(start);
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            Assert.True(WaitForOutput("(C)EXAMPLE SOFTWARE AS", 60), Output);

            Client = new FusionClient("localhost");
            Assert.True(Client.Connect(), string.Join("\n", Client.Errors.ErrorStrings));
        }

        public string WorkDir { get; }
        public SmtpStub Smtp { get; }
        public FusionClient Client { get; }

        public string Output { get { lock (m_output) return m_output.ToString(); } }

        public void Admin() => Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);

        public IMessage Send(string service, string method, IMessageBody body = null, IMessageAttachments attachments = null) =>
            Client.SendRequestMessage(body ?? new MessageBody(), service, method, 20000, attachments);

        public static MessageBody Body(params object[] pairs)
        {
            var body = new MessageBody();
            for (int i = 0; i < pairs.Length; i += 2) body[(string)pairs[i]] = pairs[i + 1];
            return body;
        }

        /// <summary>Presses a console key and waits until the server has printed the given text after it.</summary>
        public string Press(char key, string expected)
        {
            int from = Output.Length;
            m_server.StandardInput.Write(key);
            m_server.StandardInput.Flush();
            Assert.True(WaitForOutput(expected, 10, from), Output.Substring(from));
            return Output.Substring(from);
        }

        public bool WaitForOutput(string text, int seconds, int from = 0)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (Output.IndexOf(text, from, StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        private static bool Free(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Client.Disconnect();
            try
            {
                m_server.StandardInput.Write('X');
                m_server.StandardInput.Flush();
                m_server.WaitForExit(15000);
            }
            finally
            {
                if (!m_server.HasExited) m_server.Kill();
                Smtp.Dispose();
                try { Directory.Delete(WorkDir, true); } catch (IOException) { }
            }
        }
    }
}

// Test helper linked into the test projects that run a Fusion server (Business, Data, eShop, Fusion, Global, Install, Shop).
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
using Evvilix.Sys.Lib.Messaging;
using Xunit;

namespace Tests.Shared
{
    /// <summary>
    /// The Fusion server as its README starts it (mono Evvilix.Fusion.Service.exe console, in a terminal so the console
    /// keys work), in a working folder holding its Config/, on the given port and (unless 0) mail server port.
    /// The working folder goes with the server.
    /// </summary>
    public sealed class FusionServer : IDisposable
    {
        private readonly Process m_server;
        private readonly StringBuilder m_output = new StringBuilder();

        /// <summary>Starts the server in bin (null: in the working folder) and waits up to 60 s until it has printed the text ready.</summary>
        public FusionServer(string workDir, int port, int mailPort = 0, string bin = null, string ready = "(C)EXAMPLE SOFTWARE AS")
        {
            WorkDir = workDir;
            string config = Path.Combine(workDir, "Config", "FusionServer.config");
            string text = Regex.Replace(File.ReadAllText(config), "<Port>\\d+</Port>", "<Port>" + port + "</Port>");
            if (mailPort != 0) text = Regex.Replace(text, "<MailServerPort>\\d+</MailServerPort>", "<MailServerPort>" + mailPort + "</MailServerPort>");
            File.WriteAllText(config, text);
            var start = new ProcessStartInfo("script", "-qfc \"mono '" + Path.Combine(bin ?? workDir, "Evvilix.Fusion.Service.exe") + "' console\" /dev/null")
            {
                WorkingDirectory = workDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_server = Process.Start(start);
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            WaitForOutput(ready, 60);
        }

        public string WorkDir { get; }

        public string Output { get { lock (m_output) return m_output.ToString(); } }

        public bool WaitForOutput(string text, int seconds, int from = 0)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (Output.IndexOf(text, from, StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        /// <summary>Presses a console key.</summary>
        public void Press(char key)
        {
            m_server.StandardInput.Write(key);
            m_server.StandardInput.Flush();
        }

        /// <summary>Stops the server with its console key X (killed when it has not ended within 15 s) and deletes the working folder.</summary>
        public void Dispose()
        {
            try
            {
                Press('X');
                m_server.WaitForExit(15000);
            }
            finally
            {
                if (!m_server.HasExited) m_server.Kill();
                try { Directory.Delete(WorkDir, true); } catch (IOException) { }
            }
        }

        /// <summary>The repository's root (the folder of Evvilix.slnx above this test's output folder).</summary>
        public static string Repo()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo);
            return repo;
        }

        /// <summary>The port itself when it is free (0: any free port), else -1.</summary>
        public static int FreePort(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            try { listener.Start(); return ((IPEndPoint)listener.LocalEndpoint).Port; }
            catch (SocketException) { return -1; }
            finally { listener.Stop(); }
        }

        /// <summary>
        /// The first (or last) of the Fusion ports that nothing uses, moved to the front of the list so that this process's
        /// clients try it first (other test assemblies may run a Fusion server at the same time).
        /// </summary>
        public static int FusionPort(bool last = false)
        {
            var ports = FusionClient.FusionPorts;
            int port = last ? ports.Last(p => FreePort(p) == p) : ports.First(p => FreePort(p) == p);
            ports[Array.IndexOf(ports, port)] = ports[0];
            return ports[0] = port;
        }

        /// <summary>Copies the folders (with all below them) from bin into the working folder.</summary>
        public static void Copy(string bin, string workDir, params string[] folders)
        {
            foreach (string folder in folders)
            {
                string from = Path.Combine(bin, folder);
                foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(Path.Combine(workDir, folder, dir.Substring(from.Length + 1)));
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(workDir, folder, file.Substring(from.Length + 1))));
                    File.Copy(file, Path.Combine(workDir, folder, file.Substring(from.Length + 1)));
                }
            }
        }

        /// <summary>
        /// The folders a shop's creation copies from, and a licence file that is no licence, so the creation's copy step
        /// runs and every licence check refuses.
        /// </summary>
        public static void NoLicence(string workDir)
        {
            Directory.CreateDirectory(Path.Combine(workDir, "eShop.adapter", "Files", "Templates"));
            Directory.CreateDirectory(Path.Combine(workDir, "eShop.adapter", "Files", "Images"));
            Directory.CreateDirectory(Path.Combine(workDir, "eShop.adapter", "License"));
            File.WriteAllText(Path.Combine(workDir, "eShop.adapter", "License", "evvilix.zlic"), "no licence");
        }

        /// <summary>Runs a bash command line; the test fails when it does.</summary>
        public static void Run(string command)
        {
            using (var process = Process.Start(new ProcessStartInfo("bash", "-c \"" + command.Replace("\"", "\\\"") + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, command + ": " + error);
            }
        }

        public static MessageBody Body(params object[] pairs)
        {
            var body = new MessageBody();
            for (int i = 0; i < pairs.Length; i += 2) body[(string)pairs[i]] = pairs[i + 1];
            return body;
        }

        public static IMessage Ok(IMessage reply)
        {
            Assert.NotNull(reply);
            Assert.True(reply.Head.ErrorCode == 0, reply.Head.ErrorCode + ": " + reply.Head.ErrorMessage);
            return reply;
        }
    }
}

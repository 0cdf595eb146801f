using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Evvilix.Fusion.Lib;

namespace Install.Tests
{
    /// <summary>
    /// The Fusion server as its README starts it (mono Evvilix.Fusion.Service.exe console, in a
    /// terminal), in a fresh working folder with a copy of the shipped Config/ and the adapters'
    /// files.
    /// </summary>
    internal sealed class FusionServer : IDisposable
    {
        private readonly Process m_server;
        private readonly StringBuilder m_output = new StringBuilder();

        public FusionServer()
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "install-fusion-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string folder in new[] { "Config", "eShop.adapter", "global.adapter" })
            {
                string from = Path.Combine(bin, folder);
                foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(WorkDir, folder, dir.Substring(from.Length + 1)));
                }
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(WorkDir, folder, file.Substring(from.Length + 1))));
                    File.Copy(file, Path.Combine(WorkDir, folder, file.Substring(from.Length + 1)));
                }
            }
            // As in eShop.Tests: the folders a shop's creation copies from, and a licence file that is
            // no licence, so the creation's copy step runs and every licence check refuses.
            Directory.CreateDirectory(Path.Combine(WorkDir, "eShop.adapter", "Files", "Templates"));
            Directory.CreateDirectory(Path.Combine(WorkDir, "eShop.adapter", "Files", "Images"));
            Directory.CreateDirectory(Path.Combine(WorkDir, "eShop.adapter", "License"));
            File.WriteAllText(Path.Combine(WorkDir, "eShop.adapter", "License", "evvilix.zlic"), "no licence");
            // A free port outside the list other test assemblies' servers use; this process's
            // clients (the wizards' too) try it first.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            FusionClient.FusionPorts[0] = port;
            string config = Path.Combine(WorkDir, "Config", "FusionServer.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<Port>\\d+</Port>", "<Port>" + port + "</Port>"));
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
            for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && Output.IndexOf("(C)EXAMPLE SOFTWARE AS", StringComparison.Ordinal) < 0;)
            {
                Thread.Sleep(100);
            }
        }

        public string WorkDir { get; }

        public string Output
        {
            get { lock (m_output) return m_output.ToString(); }
        }

        public void Dispose()
        {
            try
            {
                m_server.StandardInput.Write('X');
                m_server.StandardInput.Flush();
                m_server.WaitForExit(15000);
            }
            finally
            {
                if (!m_server.HasExited) m_server.Kill();
                Directory.Delete(WorkDir, true);
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Terminal.Tests
{
    /// <summary>
    /// The payment launcher (046) as Galbemex.Payment.Launcher/start.sh starts it in the payment site (007), under the
    /// tests' Xvfb, with trayer as the system tray (at the top, so the tray menu opens below its icon). xdg-open is a
    /// script that notes the URL.
    /// </summary>
    public class LauncherTests
    {
        [Fact]
        public void LauncherServesItsSiteUntilStop()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo);
            string dir = Path.Combine(Path.GetTempPath(), "evvilix-launcher-tests"), opened = Path.Combine(dir, "opened");
            Directory.CreateDirectory(dir);
            File.Delete(opened);
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" >> " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
            var tray = Process.Start(new ProcessStartInfo("trayer", "--edge top") { UseShellExecute = false });
            var start = new ProcessStartInfo("sh", "Galbemex.Payment.Launcher/start.sh") { WorkingDirectory = repo, UseShellExecute = false };
            start.EnvironmentVariables["NOBUILD"] = "1";
            start.EnvironmentVariables["SITE"] = Path.Combine(dir, "site");
            start.EnvironmentVariables["PATH"] = dir + ":" + start.EnvironmentVariables["PATH"];
            var launcher = Process.Start(start);
            try
            {
                for (int i = 0; i < 600 && !launcher.HasExited && !Listening(); i++) Thread.Sleep(200);
                Thread.Sleep(3000);
                Assert.False(launcher.HasExited);
                Assert.Equal("http://localhost:1520/\n", File.ReadAllText(opened));
                // The launcher's folder is the payment site: the address it opened logs on, run by ASP.NET.
                var web = new WebSession();
                web.Open("http://localhost:1520/");
                web.Submit("LoginButton", "UserName=admin", "Password=wrong");
                Assert.Contains("/Login.aspx?ReturnUrl=%2f", web.Url);
                Assert.Contains("Unknown user or wrong password", web.Html);
                web.Submit("LoginButton", "UserName=admin", "Password=admin");
                Assert.Equal("http://localhost:1520/Terminal/Default.aspx", web.Url);
                Assert.Contains("Logged in as <span id=\"ctl00_LoginName1\">admin</span>", web.Html);

                Tray(82); // Details
                Assert.NotEmpty(Xdotool("search --onlyvisible --name \"Evvilix Payment Web Administration\""));
                Tray(26); // Open in Web Browser
                Assert.Equal("http://localhost:1520/\nhttp://localhost:1520/\n", File.ReadAllText(opened));
                Tray(54); // Stop
                Assert.True(launcher.WaitForExit(20000));
                Assert.Equal(0, launcher.ExitCode);
                Thread.Sleep(1000);
                Assert.False(Listening());
            }
            finally
            {
                if (!launcher.HasExited) launcher.Kill();
                tray.Kill();
            }
        }

        private static bool Listening()
        {
            try { using (new TcpClient("127.0.0.1", 1520)) return true; } catch (SocketException) { return false; }
        }

        /// <summary>Right-clicks the tray icon and clicks the menu item at height y.</summary>
        private static void Tray(int y)
        {
            Xdotool("mousemove 13 13 click 3 sleep 1.5 mousemove 73 " + y + " click 1 sleep 1.5");
        }

        private static string Xdotool(string args)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            return output;
        }
    }
}

// A stand-in for IIS Express (iisexpress.exe), because IIS Express can't be had on Linux.
// It takes the command line the payment launcher (046) gives it (/config:"<ApplicationHost.config>"),
// reads the first site's physicalPath and ":port:" binding from that file and serves the site with
// Mono's xsp4 in this same process, so that stopping this process stops the site. The xsp4 program is the setting
// Xsp4 (or the XSP4 environment variable): stubs/Xsp4's copy, run with MONO_GAC_PREFIX as stubs/Xsp4/xsp4 sets it.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IisExpress
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string config = args.Where(a => a.StartsWith("/config:", StringComparison.OrdinalIgnoreCase))
                .Select(a => a.Substring("/config:".Length).Trim('"')).FirstOrDefault();
            if (config == null || !File.Exists(config))
            {
                Console.Error.WriteLine("iisexpress: /config:<ApplicationHost.config> is required");
                return 1;
            }

            XElement site = XDocument.Load(config).Descendants("site").First();
            string physicalPath = site.Descendants("virtualDirectory").First(v => (string)v.Attribute("path") == "/")
                .Attribute("physicalPath").Value;
            string port = ((string)site.Descendants("binding").First().Attribute("bindingInformation")).Split(':')[1];

            string xsp = Environment.GetEnvironmentVariable("XSP4") ?? ConfigurationManager.AppSettings["Xsp4"];
            Console.WriteLine("iisexpress: serving {0} on port {1} with {2}", physicalPath, port, xsp);
            return AppDomain.CurrentDomain.ExecuteAssembly(xsp, new[]
            {
                "--address", "127.0.0.1", "--port", port, "--root", physicalPath, "--nonstop"
            });
        }
    }
}

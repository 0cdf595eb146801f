using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Install.Tests
{
    /// <summary>
    /// Drives the forms as a user would: finds controls by name, clicks, pumps messages.
    /// </summary>
    internal static class Desktop
    {
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the steps on a shown wizard and closes it in any case: closing lets go of its
        /// connection to the Fusion server, which a later connection in this process needs.
        /// </summary>
        public static void Run(Form wizard, Action steps)
        {
            try
            {
                wizard.Show();
                steps();
            }
            finally
            {
                wizard.Close();
                wizard.Dispose();
            }
        }

        public static bool Pump(Func<bool> until, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static object Field(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static readonly string Sql = "127.0.0.1," + (Environment.GetEnvironmentVariable("MSSQL_PORT") ?? "1433");
        public static readonly string SaPassword = Environment.GetEnvironmentVariable("MSSQL_SA_PASSWORD") ?? "Evvilix.sa.1";

        /// <summary>
        /// Starts the SQL Server stand-in (its start.sh leaves a running one alone) and loads the
        /// given ERP seed (stubs/&lt;seed&gt;/seed.sh) when its database is missing.
        /// </summary>
        public static void UseSqlStandIn(string seed = null, string database = null)
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            }
            Run(Path.Combine(repo, "stubs", "SqlServer", "start.sh"));
            if (seed != null)
            {
                try
                {
                    using (var connection = new SqlConnection("Server=" + Sql + "; Database=" + database + "; User ID=sa; Password=" + SaPassword))
                    {
                        connection.Open();
                    }
                }
                catch (SqlException)
                {
                    Run(Path.Combine(repo, "stubs", seed, "seed.sh"));
                }
            }
        }

        private static void Run(string script)
        {
            using (Process process = Process.Start(new ProcessStartInfo("bash", "'" + script + "'") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        private static readonly string Registry = Path.Combine(Path.GetTempPath(), "install-tests-registry-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points the IIS stand-in at a fresh file and gives Mono's registry what the start
        /// command gives it: IIS 10 is installed and aspnet_regiis is the stand-in's.
        /// </summary>
        public static string UseIisStandIn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "install-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string machine = Path.Combine(Registry, "LocalMachine", "software", "microsoft");
            Directory.CreateDirectory(Path.Combine(machine, "inetstp"));
            Directory.CreateDirectory(Path.Combine(machine, ".netframework"));
            File.WriteAllText(Path.Combine(machine, "inetstp", "values.xml"), "<values><value name=\"MajorVersion\" type=\"int\">10</value></values>");
            string installRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "AspNetRegIis", "bin")) + "/";
            File.WriteAllText(Path.Combine(machine, ".netframework", "values.xml"), "<values><value name=\"InstallRoot\" type=\"string\">" + installRoot + "</value></values>");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG", Path.Combine(dir, "applicationHost.config"));
            return dir;
        }
    }
}

/*
 * Prepares and manages a local IIS web server for an installer. It turns on the IIS Windows
 * features through DISM, PkgMgr or sysocmgr, and registers ASP.NET with aspnet_regiis. It also
 * lists and creates sites, virtual directories and application pools and sets folder permissions.
 * Site operations read the IIS major version from the registry, then branch on
 * UseDirectoryServices: true uses the ADSI metabase through DirectoryEntry, false uses
 * ServerManager, and null stops with a log message. Site names are turned into numeric ids by
 * _GetWebsiteId, which enumerates every site through GetWebSites on each call. External tools run
 * synchronously, success means exit code 0, and all messages go through Log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using System.DirectoryServices;
using Microsoft.Web.Administration;
using ManagedPipelineMode = Microsoft.Web.Administration.ManagedPipelineMode;
using ProcessModelIdentityType = Microsoft.Web.Administration.ProcessModelIdentityType;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace Install.CustomActions
{
	/// <summary>
	/// Holds only the optional log session, the ADSI forcing flag and the framework version string;
	/// every IIS fact is read again from the registry or from IIS each time it is needed.
	/// </summary>
	public class WebServerTools
	{
		/// <summary>
		/// Features that EnableIIS_DISM passes to DISM in a single call, each turned into a
		/// "/FeatureName:" argument in this order.
		/// </summary>
		public static readonly string[] RequiredPackages =
			{
				"IIS-WebServerRole",
				"IIS-WebServer",
				"IIS-CommonHttpFeatures",
				"IIS-HttpErrors",
				"IIS-HttpRedirect",
				"IIS-ApplicationDevelopment",
				"IIS-NetFxExtensibility45",
				"IIS-HealthAndDiagnostics",
				"IIS-HttpLogging",
				"IIS-Security",
				"IIS-RequestFiltering",
				"IIS-Performance",
				"IIS-WebServerManagementTools",
				"IIS-StaticContent",
				"IIS-DefaultDocument",
				"IIS-DirectoryBrowsing",
				"IIS-WebSockets",
				"IIS-ApplicationInit",
				"IIS-ASPNET45",
				"IIS-ISAPIExtensions",
				"IIS-ISAPIFilter",
				"IIS-BasicAuthentication",
				"IIS-HttpCompressionStatic",
				"IIS-HttpCompressionDynamic",
				"IIS-ManagementConsole",
				"NetFx4-AdvSrvs",
				"NetFx4Extended-ASPNET45"
			};

		/// <summary>
		/// ADSI root of the web service; site enumeration and searches only run when
		/// _DirectoryExists confirms it.
		/// </summary>
		private const string WebServerPath = "IIS://Localhost/W3SVC";
		/// <summary>
		/// Only CreateApplicationPool uses this ADSI path.
		/// </summary>
		private const string AppPoolsPath = "IIS://Localhost/W3SVC/AppPools";


		/// <summary>
		/// Null when built with the parameterless constructor; Log then writes to the console
		/// instead.
		/// </summary>
		private ILogControl Session { get; set; }

		/// <summary>
		/// Checked before the IIS 7 test in UseDirectoryServices, so setting it selects ADSI even
		/// on a host running IIS 7 or later.
		/// </summary>
		internal bool ForceUseDirectoryServices { get; set; }

		/// <summary>
		/// At level 0 NetUserEnum returns an array of structures that each hold one pointer to a
		/// Unicode user name; UserInfoSimple mirrors that single-field layout.
		/// </summary>
		[DllImport("Netapi32.dll", EntryPoint = "NetUserEnum")]
		private static extern int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resumeHandle);

		/// <summary>
		/// Releases the buffer that NetUserEnum allocated; _GetWindowsUsers calls it in a finally
		/// block once entries were read.
		/// </summary>
		[DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// Sequential layout with Unicode charset lets Marshal.PtrToStructure read the single
		/// pointer field as a UTF-16 string.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct UserInfoSimple
		{
			public string UserName;
		}

		/// <summary>
		/// Three states: true means ADSI, false means ServerManager, null means no usable IIS.
		/// Example: major version 6 gives true, 8 gives false, and 8 with ForceUseDirectoryServices
		/// gives true. A missing InetStp key makes the version null, so every comparison is false
		/// and the result is null unless forced.
		/// </summary>
		internal bool? UseDirectoryServices
		{
			get
			{
				// We are running on IIS 5.x or 6
				if (IisMajorVersion >= 5 && IisMajorVersion < 7)
					return true;

				// Unit testing or something that need ADSI
				if (ForceUseDirectoryServices)
					return true;

				// IIS 7x and managed code is an option
				if (IisMajorVersion >= 7)
					return false;

				// IIS really old and no forced ADSI
				return null;
			}
		}

		/// <summary>
		/// Used in two ways: as a folder name under the framework InstallRoot to find
		/// aspnet_regiis, and, cut at its last dot, as the managed runtime version of new pools.
		/// </summary>
		public string NetFrameworkVersion { get; set; }

		public WebServerTools()
		{
			NetFrameworkVersion = "v4.0.30319";
		}

		public WebServerTools(ILogControl session)
			: this()
		{
			this.Session = session;
		}
		/// <summary>
		/// When a session is present it takes precedence; the format and arguments are handed on
		/// unchanged in both cases.
		/// </summary>
		public void Log(string format, params object[] args)
		{
			if (Session != null)
			{
				Session.Log(format, args);
			}
			else
			{
				Console.WriteLine(format, args);
			}
		}

		/// <summary>
		/// Reads MajorVersion from HKLM\Software\Microsoft\InetStp and opens the key anew on every
		/// access. It returns null when the key is absent or the value is not a 32-bit integer,
		/// because the "as int?" cast fails.
		/// </summary>
		public int? IisMajorVersion
		{
			get
			{
				var nettop = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp");
				if (nettop == null)
					return null;
				return nettop.GetValue("MajorVersion") as int?;
			}
		}
		/// <summary>
		/// Same lookup as IisMajorVersion but for MinorVersion, with the same null cases.
		/// </summary>
		public int? IisMinorVersion
		{
			get
			{
				var nettop = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp");
				if (nettop == null)
					return null;
				return nettop.GetValue("MinorVersion") as int?;
			}
		}

		/// <summary>
		/// True only when aspnet_regiis exits with code 0; a missing .NETFramework key makes
		/// ExecuteAspNetRegIis throw instead.
		/// </summary>
		public bool InstallAspNet()
		{
			return ExecuteAspNetRegIis("-ir");
		}

		/// <summary>
		/// Double quotes are stripped so the path cannot close the surrounding quotes early; null
		/// becomes an empty string. Example: W3SVC/1/ROOT/app gives the arguments -sn
		/// "W3SVC/1/ROOT/app".
		/// </summary>
		public bool UpdateIisScriptMaps(string path)
		{
			return ExecuteAspNetRegIis("-sn \"" + (path ?? string.Empty).Replace("\"", string.Empty) + "\"");
		}

		/// <summary>
		/// Builds the tool path from the InstallRoot value plus NetFrameworkVersion and prefers the
		/// Framework64 copy when it exists. It then runs the tool, waits with no timeout and
		/// returns whether the exit code was 0. It throws ApplicationException when the
		/// .NETFramework key is missing.
		/// </summary>
		public bool ExecuteAspNetRegIis(string arguments)
		{
			var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
			if (key == null)
				throw new ApplicationException(@"SOFTWARE\Microsoft\.NETFramework registry subkey missing");
			// A missing InstallRoot value yields an empty string, so the combined path becomes
			// relative to the working directory.
			var netframeworkDir = key.GetValue("InstallRoot", "").ToString();
			key.Close();

			// 64-bit search path
			var netfx = Path.Combine(netframeworkDir, this.NetFrameworkVersion + @"\aspnet_regiis.exe");
			// Example: ...\Framework\v4.0.30319\aspnet_regiis.exe becomes
			// ...\Framework64\v4.0.30319\aspnet_regiis.exe. The swap only happens when the path
			// contains "\Framework\", and the 64-bit copy is used only if that file exists.
			var netfx64 = netfx.Replace(@"\Framework\", @"\Framework64\");
			if (File.Exists(netfx64))
				netfx = netfx64;


			int exitCode;

			using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
			{
				// With UseShellExecute on, output cannot be redirected, so only the exit code
				// reports the outcome.
				proc.StartInfo = new System.Diagnostics.ProcessStartInfo
				{
					FileName = netfx,
					Arguments = arguments,
					UseShellExecute = true,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				};
				proc.Start();

				proc.WaitForExit();
				exitCode = proc.ExitCode;
			}

			if (exitCode != 0)
				Log($"{netfx} failed. Code: {exitCode}");
			else
				Log($"{netfx} completed.");

			return exitCode == 0;
		}

		/// <summary>
		/// Writes an answer file that switches on three IIS components into a temporary file and
		/// runs sysocmgr against sysoc.inf with it. It returns false without running anything when
		/// sysocmgr.exe is not in the system directory.
		/// </summary>
		public bool EnableIis6()
		{
			string sysOCmgr = System.Environment.SystemDirectory + "\\sysocmgr.exe";
			if (!File.Exists(sysOCmgr))
			{
				Log("Cannot enable IIS because '{0}' does not exists", sysOCmgr);
				return false;
			}

			// The temporary answer file is deleted in the finally block, even when starting the
			// process throws.
			var fn = Path.GetTempFileName();
			try
			{
				using (StreamWriter writer = File.CreateText(fn))
				{
					writer.WriteLine(@"[Components]");
					writer.WriteLine(@"iis_common = ON");
					writer.WriteLine(@"iis_inetmgr = ON");
					writer.WriteLine(@"iis_www = ON");
				}
				// The parent of the system directory is the Windows directory. Example:
				// C:\Windows\System32 gives C:\Windows, so the inf path becomes
				// C:\Windows\inf\sysoc.inf.
				var parent = Directory.GetParent(Environment.SystemDirectory);

				// http://technet.microsoft.com/en-us/library/cc736032(WS.10).aspx
				string args = string.Format(@"/i:{0}\inf\sysoc.inf ""/u:{1}"" /r", parent.FullName, fn);

				int standardCode;

				using (Process proc = new Process())
				{
					proc.StartInfo = new ProcessStartInfo
					{
						FileName = sysOCmgr,
						Arguments = args,
						UseShellExecute = true,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Hidden
					};

					proc.Start();
					proc.WaitForExit();

					standardCode = proc.ExitCode;
				}
				if (standardCode != 0)
					Log("{0} {1} failed. Code: {2}", sysOCmgr, args, standardCode);
				else
					Log("{0} {1} completed.", sysOCmgr, args);

				return standardCode == 0;
			}
			finally
			{
				File.Delete(fn);
			}
		}

		/// <summary>
		/// Same as the two-argument overload with the WMI compatibility features left out.
		/// </summary>
		public bool EnableIis7(bool suppressRestart)
		{
			return this.EnableIis7(suppressRestart, false);
		}
		/// <summary>
		/// Shared handler for DISM standard output and standard error, invoked on thread-pool
		/// threads. It logs only lines wrapped in square brackets that contain a percent sign.
		/// Example: "[==== 10.0% ====]" is trimmed of brackets, equals signs and spaces to "10.0%"
		/// and logged as "10.0% complete". The null-conditional checks cover the null Data sent at
		/// end of stream.
		/// </summary>
		private void OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e?.Data?.Trim()) && e.Data.Trim().StartsWith("[") && e.Data.Trim().EndsWith("]") && e.Data.IndexOf("%") > -1)
			{
				Log(e.Data.Trim('[', ']', '=', ' ') + " complete");
			}
		}

		/// <summary>
		/// Enables every entry of RequiredPackages in one online DISM run with /NoRestart,
		/// streaming progress through OutputDataReceived. Returns false and logs the full command
		/// line on a non-zero exit code.
		/// </summary>
		public bool EnableIIS_DISM()
		{
			var dism = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DISM.exe");
			string args;
			Log("Verifying and installing IIS roles and features. This may take a couple of minutes.");
			string list = string.Join(" ", RequiredPackages.Select(x => "/FeatureName:" + x));
			args = "/Online /Enable-Feature " + list + " /NoRestart";
			using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
			{
				proc.StartInfo = new System.Diagnostics.ProcessStartInfo
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					FileName = dism,
					Arguments = args,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				};
				proc.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(OutputDataReceived);
				proc.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(OutputDataReceived);
				proc.Start();
				// Reading starts only after Start. Both streams are drained asynchronously so a
				// full pipe cannot stall DISM while WaitForExit waits.
				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
				// The parameterless WaitForExit also waits for the redirected streams to reach end
				// of file, so all progress lines are logged before the exit code is read.
				proc.WaitForExit();

				var standardCode = proc.ExitCode;
				if (standardCode != 0)
				{
					Log("FAILED " + dism + " " + args + " failed. Code: " + standardCode);
					return false;
				}
				Log("Done verifying IIS roles and features.");
			}
			return true;
		}
		/// <summary>
		/// Runs PkgMgr in up to four separate groups. The WMI group runs only if the main group
		/// succeeded and the caller asked for it. The diagnostics and Windows authentication groups
		/// run only while ret is true, and their own results are discarded, so the return value
		/// reflects only the first one or two calls.
		/// </summary>
		public bool EnableIis7(bool suppressRestart, bool includeWmiCompatibility)
		{
			string[] packages =
							{ 
				"IIS-WebServerRole", 
				"IIS-WebServer", 
				"IIS-CommonHttpFeatures",
				"IIS-StaticContent", 
				"IIS-DefaultDocument",
				"IIS-DirectoryBrowsing", 
				"IIS-HttpErrors", 
				"IIS-HttpRedirect", 
				
				"IIS-ApplicationDevelopment",
				"IIS-ASPNET",
				"IIS-NetFxExtensibility", // asp net extensibility features
				"IIS-ISAPIExtensions", 
				"IIS-ISAPIFilter", 
				
				"IIS-Security", 
				"IIS-RequestFiltering", 
				"IIS-IPSecurity", 
				"IIS-Performance", 
				"IIS-HttpCompressionStatic", 
				"IIS-HttpCompressionDynamic", 
				"IIS-WebServerManagementTools", 
				"IIS-ManagementConsole", 
				"IIS-ManagementScriptingTools",
				"IIS-ManagementService",  //http://www.iis.net/ConfigReference/configSections/section[@name='system.webServer/management']

				"WAS-WindowsActivationService", 
				"WAS-ProcessModel", 
				"WAS-NetFxEnvironment", // really important for 64bit configurations 
				"WAS-ConfigurationAPI", 
			};
			// The core web server, ASP.NET and activation service features go in one PkgMgr call;
			// a non-zero exit code here skips every later group.
			var ret = this._ExecutePkgMgr(suppressRestart, packages);

			if (ret && includeWmiCompatibility)
			{

				// http://learn.iis.net/page.aspx/161/wmi-interfaces/
				// http://learn.iis.net/page.aspx/223/working-with-the-iis-objects-through-wmi-in-csjavavbnet/

				ret = this._ExecutePkgMgr(suppressRestart, new string[] 
				{
				"IIS-IIS6ManagementCompatibility", // toegevoegd voor wmi
				"IIS-Metabase", // toegevoegd voor wmi,
				"IIS-WMICompatibility",
				"IIS-LegacyScripts",
				"IIS-LegacySnapIn"
				});
			}

			// Performance display // These counters are important for monitoring the server using: perfmon.exe
			if (ret)
			{
				// The result of this call is not assigned to ret.
				this._ExecutePkgMgr(suppressRestart,
								new string[] 
											{
								"IIS-HealthAndDiagnostics", 
								"IIS-HttpLogging", 
								"IIS-LoggingLibraries", 
								"IIS-RequestMonitor", 
								"IIS-HttpTracing"
											});
			}


			if (ret)
			{
				// The result of this call is not assigned to ret either.
				this._ExecutePkgMgr(suppressRestart,
									new string[] 
								{
									"IIS-WindowsAuthentication"					
									
								});
			}
			return ret;
		}

		/// <summary>
		/// Returns one WebSiteEntry per site. The list is empty when IIS is missing or too old, or
		/// when the ADSI root cannot be reached. Bindings come back as "address:port:host" strings
		/// in both branches, so GetDefaultWebSite and _GetWebsiteId can match them the same way.
		/// </summary>
		public List<WebSiteEntry> GetWebSites()
		{
			List<WebSiteEntry> ret = new List<WebSiteEntry>();

			this.Log("Searching for web sites...");

			if (UseDirectoryServices == null)
			{
				Log("Internet Information Server is missing or is too old. Version 5.1+ is required");
			}
			else if (UseDirectoryServices.Value)
			{
				Log("Perform ADSI search");
				// IIS 6 and IIS5.1

				if (_DirectoryExists(WebServerPath))
				{
					using (DirectoryEntry directoryEntry = new DirectoryEntry(WebServerPath))
					{
						// Keeps only children whose schema class is IIsWebServer. ServerComment
						// supplies the display name and Name supplies the numeric id.
						// ServerBindings can hold one value or an array, so it is normalised to
						// object[] and null items are dropped.
						ret.AddRange(
								   from entry in directoryEntry.Children.Cast<DirectoryEntry>()
								   select new { entry, entry.Properties } into e
								   where String.Equals(e.entry.SchemaClassName, "IIsWebServer", StringComparison.OrdinalIgnoreCase)
								   select new { e.entry, e.Properties, siteName = e.entry.InvokeGet("ServerComment") as string } into e
								   select new { e.entry, e.Properties, e.siteName, siteId = e.entry.InvokeGet("Name") } into e
								   select new { e.entry, e.Properties, e.siteName, e.siteId, serverBindings = e.entry.Properties["ServerBindings"] } into e
								   select new { e.entry, e.Properties, e.siteName, e.siteId, e.serverBindings, bindingsArray = e.serverBindings.Value as object[] ?? new object[] { e.serverBindings.Value } } into e
								   select new { e.entry, e.Properties, e.siteName, e.siteId, e.serverBindings, e.bindingsArray, bindings = e.bindingsArray.Where(item => item != null).Select(item => item.ToString()) } into e
								   select new WebSiteEntry
								   {
									   // Convert.ToInt64 throws on a non-numeric Name, which ends
									   // the whole query with that exception.
									   SiteName = e.siteName,
									   SiteId = Convert.ToInt64(e.siteId),
									   SitePath = "W3SVC/" + e.siteId,
									   Bindings = e.bindings.ToList()
								   });
					}
				}
			}
			else
			{
				Log("Perform Managed search");
				// IIS7
				using (ServerManager serverManager = new ServerManager())
				{
					// Only IP/port/host bindings are kept, with a leading '*' trimmed, so a
					// wildcard binding reads ":80:" in the same form ADSI uses.
					ret.AddRange(
								from site in serverManager.Sites.Cast<Site>().Select(site => new
										{
											site = site,
											bindings = from item in site.Bindings where item.IsIPPortHostBinding select item.ToString().TrimStart('*')
										})
								select new WebSiteEntry
										 {
											 SiteName = site.site.Name,
											 SiteId = site.site.Id,
											 SitePath = "W3SVC/" + site.site.Id,
											 Bindings = site.bindings.ToList()
										 });
				}
			}

			Log("  Found " + ret.Count + " entries");
			return ret;
		}


		/// <summary>
		/// Finds applications whose name or physical folder equals the given values, ignoring case.
		/// The argument and the stored folder are both trimmed of slashes and backslashes at each
		/// end, so "C:\web\app\" matches "C:\web\app". Returns an empty list when IIS is unusable
		/// or the ADSI root cannot be reached.
		/// </summary>
		public List<WebApplicationEntry> SearchWebApplication(string name, string physicalPath)
		{
			var ret = new List<WebApplicationEntry>();

			if (!String.IsNullOrEmpty(physicalPath))
				physicalPath = physicalPath.Trim('\\', '/');


			Log("Searching for web application with name '{0}' or path '{1}' using ADSI", name, physicalPath);

			if (UseDirectoryServices == null)
			{
				Log("Internet Information Server is missing or is too old. Version 5.1+ is required");
			}
			else if (UseDirectoryServices.Value)
			{
				Log("Perform ADSI search");
				// IIS 6 and IIS5.1

				if (_DirectoryExists(WebServerPath))
				{
					using (DirectoryEntry directoryEntry = new DirectoryEntry(WebServerPath))
					{

						var apps = new List<DirectoryEntry>();

						// Selects the virtual directories directly under each IIsWebServer site.
						// The loop below adds their own virtual-directory children, so the search
						// covers the root and one level beneath it and no deeper.
						var q1 = from site in directoryEntry.Children.Cast<DirectoryEntry>()
								 where String.Equals(site.SchemaClassName, "IIsWebServer", StringComparison.OrdinalIgnoreCase)
								 from app in site.Children.Cast<DirectoryEntry>()
								 where String.Equals(app.SchemaClassName, "IIsWebVirtualDir", StringComparison.OrdinalIgnoreCase)
								 select app;

						foreach (var app in q1)
						{
							apps.Add(app);    // root app
							apps.AddRange(app.Children.Cast<DirectoryEntry>().Where(item => String.Equals(item.SchemaClassName, "IIsWebVirtualDir", StringComparison.OrdinalIgnoreCase)));
						}

						ret.AddRange(
							from app in apps.Cast<DirectoryEntry>().Select(app => new { app, appName = app.InvokeGet("Name") as string })
							select new { app, appName = String.Equals(app.appName, "ROOT", StringComparison.OrdinalIgnoreCase) ? String.Empty : app.appName } into e
							select new { e.app, e.appName, appFolder = (e.app.app.InvokeGet("Path") as string ?? String.Empty).Trim('/', '\\') } into e
							where String.Equals(e.app.appName, name, StringComparison.OrdinalIgnoreCase) || String.Equals(physicalPath, e.appFolder, StringComparison.OrdinalIgnoreCase)
							select new { e, siteId = Regex.Match(e.app.app.Path, @"(?<=W3SVC/)[^/]+", RegexOptions.IgnoreCase) } into e
							select new WebApplicationEntry()
								{
									Name = e.e.appName,
									PhysicalPath = e.e.appFolder,
									SiteId = e.siteId.Value
								}
							);
					}
				}
			}
			else
			{
				Log("Perform Managed search");
				ServerManager manager = new ServerManager();

				// Produces one row per site, application and virtual directory. Keeping only each
				// application's "/" directory makes an application appear once. The name is the
				// application path without slashes: "/" gives "" and "/shop" gives "shop".
				ret.AddRange(
					from site in manager.Sites.Cast<Site>()
					from app in site.Applications.Cast<Microsoft.Web.Administration.Application>()
					from vDir in app.VirtualDirectories.Cast<VirtualDirectory>()
					let appName = (app.Path ?? String.Empty).Trim('/')
					select new { site, app, vDir, appName } into e
					select new
					{
						e,
						appFolder = (e.vDir.PhysicalPath ?? String.Empty).Trim('/', '\\')
					}
					into e
					where e.e.vDir.Path == "/" && (String.Equals(e.e.appName, name, StringComparison.OrdinalIgnoreCase) || String.Equals(physicalPath, e.appFolder, StringComparison.OrdinalIgnoreCase))
					select new WebApplicationEntry()
						{
							Name = e.e.appName,
							PhysicalPath = e.appFolder,
							SiteId = e.e.site.Id.ToString()
						});
			}

			Log("  Found " + ret.Count + " entries");
			return ret;
		}

		/// <summary>
		/// Adds allow rules, inherited by subfolders and files, for a fixed list of web-related
		/// accounts. Accounts that do not resolve on this host are logged and skipped while the
		/// rest still apply. The modified ACL is written back once, after the loop.
		/// </summary>
		public void SetDirectoryAccessRights(string physicalPath)
		{
			var directory = new DirectoryInfo(physicalPath);

			Log("Setting web application permissions for '{0}'...", directory.FullName);
			DirectorySecurity security;
			try
			{
				security = directory.GetAccessControl();
			}
			catch (PlatformNotSupportedException)
			{
				// No NTFS access control lists on this host (Mono on Linux): the folder keeps the
				// file system's own permissions.
				Log("Access rights cannot be set on this platform; '{0}' keeps its permissions", directory.FullName);
				return;
			}
			string machineName = System.Environment.MachineName.ToUpperInvariant();
			var users = _GetWindowsUsers();


			// Names returned by NetUserEnum are bare account names, while the fallback is
			// machine-qualified. Example: machine WEB01 with no IUSR_ account listed gives
			// WEB01\IUSR_WEB01.
			var iUsrName = users.FirstOrDefault(s => s != null && s.StartsWith("IUSR_", StringComparison.OrdinalIgnoreCase)) ?? machineName + "\\IUSR_" + machineName;
			var iWamName = users.FirstOrDefault(s => s != null && s.StartsWith("IWAM_", StringComparison.OrdinalIgnoreCase)) ?? machineName + "\\IWAM_" + machineName;

			foreach (var user in new[]
						{
							new {User = @"NT AUTHORITY\NETWORK SERVICE", Rights = FileSystemRights.FullControl},
							new {User = machineName + @"\ASPNET", Rights = FileSystemRights.FullControl},
							new {User = @"BUILTIN\Users", Rights = FileSystemRights.ReadAndExecute},
							new {User = @"BUILTIN\IIS_IUSRS", Rights = FileSystemRights.ReadAndExecute},
							new {User = @"BUILTIN\IIS_WPG", Rights = FileSystemRights.ReadAndExecute},
							new {User = @"NT AUTHORITY\IUSR", Rights = FileSystemRights.ReadAndExecute},
							new {User = iUsrName, Rights = FileSystemRights.ReadAndExecute},
							new {User = iWamName, Rights = FileSystemRights.ReadAndExecute},
						})

			{
				// http://msdn.microsoft.com/en-us/library/system.security.accesscontrol.filesystemaccessrule.aspx

				try
				{
					// The rule constructor resolves the account name to a SID, which is where an
					// unknown account raises IdentityNotMappedException.
					security.AddAccessRule(
											new FileSystemAccessRule(user.User,
																	 user.Rights,
																	 InheritanceFlags.ContainerInherit |
																	 InheritanceFlags.ObjectInherit,
																	 PropagationFlags.None,
																	 AccessControlType.Allow));
					Log("Granted permission for user '{0}' ", user.User);
				}
				catch (System.Security.Principal.IdentityNotMappedException)
				{
					Log("The user '{0}' does not exists on this system", user.User);
				}
				catch (Exception e)
				{
					Log("Unable to set permission for user '{0}'. {1}", user.User, e.Message);
				}
			}
			// Until this call the added rules exist only in the in-memory security object.
			directory.SetAccessControl(security);
		}

		/// <summary>
		/// Any exception from DirectoryEntry.Exists counts as "does not exist", so callers quietly
		/// skip their ADSI branch and return their default result.
		/// </summary>
		private static bool _DirectoryExists(string path)
		{
			try
			{
				return DirectoryEntry.Exists(path);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Prefers the SysNative alias so a 32-bit process on 64-bit Windows starts the native
		/// PkgMgr, falling back to the system folder. Example: suppressRestart true with packages A
		/// and B gives "/norestart /iu:A;B".
		/// </summary>
		private bool _ExecutePkgMgr(bool suppressRestart, string[] packages)
		{
			var packageMgrPath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\SysNative\PkgMgr.exe");
			if (!File.Exists(packageMgrPath))
				packageMgrPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "PkgMgr.exe");

			string args = null;
			if (suppressRestart)
				args = "/norestart ";

			args = args + "/iu:" + String.Join(";", packages);

			using (Process proc = new Process())
			{
				proc.StartInfo = new ProcessStartInfo
				{
					UseShellExecute = true,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					FileName = packageMgrPath,
					Arguments = args,
				};
				Log("Executing PkgMgr.exe {0}", args);
				proc.Start();
				proc.WaitForExit();

				var standardCode = proc.ExitCode;

				if (standardCode != 0)
					Log("{0} failed. Code: {1}", packageMgrPath, standardCode);
				else
					Log("{0} completed.", packageMgrPath);

				return standardCode == 0;
			}
		}

		/// <summary>
		/// Creates the named pool, or reuses an existing one whose name matches ignoring case, and
		/// overwrites its identity and recycling settings. Returns false when IIS is unusable,
		/// older than 6, or the ADSI pool path cannot be reached.
		/// </summary>
		public bool CreateApplicationPool(string appPoolName)
		{
			// IIS 5
			if (UseDirectoryServices == null)
			{
				Log("Internet Information Server is missing or is too old. Version 5.1+ is required");
				return false;
			}
			// IIS 5 reaches this test through the ADSI branch of UseDirectoryServices and stops
			// here, because it has no application pools.
			if (IisMajorVersion < 6)
			{
				Log("At least version 6.0+ is required for creating application pools");
				return false;
			}

			if (UseDirectoryServices.Value)
			{
				Log("Create ApplicationPool using ADSI");
				if (_DirectoryExists(AppPoolsPath))
				{
					using (var directoryEntry = new DirectoryEntry(AppPoolsPath))
					{

						var applicationPoolEntry = directoryEntry.Children.Cast<DirectoryEntry>()
																			 .FirstOrDefault(entry => string.Equals(entry.Name, appPoolName, StringComparison.OrdinalIgnoreCase)) ??
							directoryEntry.Children.Add(appPoolName, "IIsApplicationPool");
						// NetworkService 
						applicationPoolEntry.Properties["AppPoolIdentityType"].Value = 2;
						// A restart time of 0 turns off time-based recycling, matching the
						// TimeSpan.Zero set in the managed branch.
						applicationPoolEntry.Properties["PeriodicRestartTime"].Value = 0;
						applicationPoolEntry.CommitChanges();
						Log("ApplicationPool created");
						return true;
					}
				}
			}
			else
			{
				Log("Create ApplicationPool using Managed code");
				// IIS7
				using (ServerManager serverManager = new ServerManager())
				{

					var applicationPoolEntry = serverManager.ApplicationPools.FirstOrDefault(p => String.Equals(p.Name, appPoolName, StringComparison.OrdinalIgnoreCase))
												   ?? serverManager.ApplicationPools.Add(appPoolName);

					applicationPoolEntry.AutoStart = true;
					applicationPoolEntry.ManagedPipelineMode = ManagedPipelineMode.Integrated;
					// Example: "v4.0.30319" has its last dot at index 4, giving "v4.0". A value
					// with no dot makes LastIndexOf return -1 and Substring throw.
					applicationPoolEntry.ManagedRuntimeVersion = NetFrameworkVersion.Substring(0, NetFrameworkVersion.LastIndexOf('.'));
					
					// NetworkService = 2
					applicationPoolEntry.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
					// A zero idle timeout keeps worker processes from shutting down when idle.
					applicationPoolEntry.ProcessModel.IdleTimeout = TimeSpan.Zero;
					applicationPoolEntry.Recycling.PeriodicRestart.Time = TimeSpan.Zero;

					// Adding the pool and changing its settings are saved together in this single
					// commit.
					serverManager.CommitChanges();
					Log("ApplicationPool created");
					return true;
				}
			}
			return false;

		}

		public bool AssignApplicationPoolToSite(string appPoolId, string siteId, string applicationName)
		{

			// IIS 5
			if (UseDirectoryServices == null)
			{
				Log("Internet Information Server is missing or is too old. Version 5.1+ is required");
				return false;
			}
			if (IisMajorVersion < 6)
			{
				Log("At least version 6.0+ is required for creating application pools");
				return false;
			}

			if (applicationName == null)
				applicationName = string.Empty;

			if (UseDirectoryServices.Value)
			{
				Log("Assign applicationPool using ADSI");
				// Built before the existence check, so a missing site or application sends control
				// to the final return false.
				var virtualDirectory = String.Format("IIS://Localhost/W3SVC/{0}/ROOT/{1}", siteId, applicationName).TrimEnd('/');

				if (_DirectoryExists(virtualDirectory))
				{
					using (var directoryEntry = new DirectoryEntry(virtualDirectory))
					{
						if (!String.IsNullOrEmpty(appPoolId) && IisMajorVersion >= 6)
						{
							directoryEntry.Properties["AppPoolId"][0] = appPoolId;
							directoryEntry.CommitChanges();
							return true;
						}
					}
				}
			}
			else
			{
				Log("Assign applicationPool using managed code");
				// IIS7
				using (ServerManager serverManager = new ServerManager())
				{

					// Matches the site by its id as a string and the application by its path
					// without slashes, ignoring case; an empty applicationName selects the root
					// application "/".
					var appPool = (
									from site in serverManager.Sites.Cast<Site>()
									from app in site.Applications.Cast<Microsoft.Web.Administration.Application>()
									let appPath = (app.Path ?? String.Empty).Trim('/')
									select new { site, app, appPath } into e
									where e.site.Id.ToString() == siteId && String.Equals(applicationName, e.appPath, StringComparison.OrdinalIgnoreCase)
									select e.app).FirstOrDefault();


					if (appPool != null)
					{
						// Only the pool name is stored; whether that pool exists is not checked
						// here.
						appPool.ApplicationPoolName = appPoolId;
						serverManager.CommitChanges();
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Lists the accounts of the local machine (null server name) in one call. Passing -1 as
		/// the preferred length lets the API allocate a buffer for every entry. Only entriesRead is
		/// consulted, and any exception is logged, so failures leave the list empty and callers use
		/// their fallback names.
		/// </summary>
		internal IList<string> _GetWindowsUsers()
		{
			var users = new List<string>();

			try
			{
				int entriesRead;
				int totalEntries;
				int resumeHandle;
				IntPtr bufPtr;
				NetUserEnum(null, 0, 0, out bufPtr, -1, out entriesRead, out totalEntries, out resumeHandle);
				if (entriesRead > 0)
				{
					try
					{
						IntPtr iter = bufPtr;
						for (int i = 0; i < entriesRead; i++)
						{
							var user = (UserInfoSimple)Marshal.PtrToStructure(iter, typeof(UserInfoSimple));
							// Each element is the size of one pointer, so this step moves to the
							// next structure in the array.
							iter += Marshal.SizeOf(typeof(UserInfoSimple));
							users.Add(user.UserName);
						}
					}
					finally
					{
						NetApiBufferFree(bufPtr);
					}
				}
			}
			catch (Exception e)
			{
				Log("NetUserEnum encountered an error: {0}", e.Message);
			}
			return users;
		}

		/// <summary>
		/// Resolves a site name or numeric id and returns the site's root folder. Returns "" when
		/// the site is not found and null when the folder lookup fails.
		/// </summary>
		public string GetWebSitePath(string website)
		{
			int siteId = _GetWebsiteId(website);
			// Writes to the console directly, bypassing Session.
			System.Console.WriteLine(string.Format("SiteId {0}", siteId));
			if (siteId > -1)
				return _GetSitePath(siteId, "");
			else
				return "";
		}

		/// <summary>
		/// Same resolution as GetWebSitePath, then looks up the folder of the named virtual
		/// directory or application in that site.
		/// </summary>
		public string GetVirtualDirPath(string webSite, string virtualDir)
		{
			int siteId = _GetWebsiteId(webSite);

			if (siteId > -1)
				return _GetSitePath(siteId, virtualDir);
			else
				return "";

		}

		/// <summary>
		/// Picks the first site, in GetWebSites order, that is named "Default Web Site" ignoring
		/// case or has the binding ":80:" (any address, port 80, no host header). Returns -1 when
		/// none matches. The long id is cast to int.
		/// </summary>
		public int GetDefaultWebSite()
		{
			var res = this.GetWebSites().Where(
																			site => string.Equals(site.SiteName, "Default Web Site", StringComparison.OrdinalIgnoreCase)
																			||
																			site.Bindings.Any(binding => binding == ":80:")
																		).FirstOrDefault();

			if (res == null)
				return -1;

			return (int)res.SiteId;
		}

		/// <summary>
		/// The new site's folder is pathToRoot\webSiteName, created if missing, and a port of zero
		/// or less becomes 80. Failures inside the try are rethrown as WebServerException with the
		/// original as inner exception. The id computation runs before the try, so Max on an empty
		/// site list throws InvalidOperationException unwrapped.
		/// </summary>
		public WebApplicationEntry CreateWebSite(string webSiteName, string pathToRoot, int portnr, string[] hostHeaders, string appPool = null)
		{
			// Example: existing ids 1 and 4 give 5. Only the ADSI branch uses this value;
			// ServerManager assigns its own id.
			long siteId = this.GetWebSites().Max(s => s.SiteId) + 1;

			try
			{
				if (UseDirectoryServices == true)
				{
					// A zero or negative port falls back to 80, in both branches.
					if (portnr <= 0) portnr = 80;

					pathToRoot = Path.Combine(pathToRoot, webSiteName);

					if (!System.IO.Directory.Exists(pathToRoot))
						System.IO.Directory.CreateDirectory(pathToRoot);

					DirectoryEntry objRoot = new DirectoryEntry("IIS://Localhost/W3SVC");

					// ADSI creates the site with the explicit id computed above.
					DirectoryEntry objSite = (DirectoryEntry)objRoot.Invoke("Create", new object[] { "IIsWebServer", siteId });

					objSite.Invoke("Put", new object[] { "ServerComment", webSiteName });
					objSite.Invoke("Put", new object[] { "KeyType", "IIsWebServer" });

					if (hostHeaders == null || hostHeaders.Length == 0)
					{
						// Bindings use ":port:host". Example: port 8080 with headers a.com and
						// b.com gives ":8080:a.com" and ":8080:b.com"; with no headers it is
						// ":8080:".
						objSite.Invoke("Put", new object[] { "ServerBindings", ":" + portnr + ":" });
					}
					else
					{
						var bindings = new List<object>();
						foreach (var hostHeader in hostHeaders)
						{
							bindings.Add(":" + portnr + ":" + hostHeader);
						}
						objSite.Invoke("Put", new object[] { "ServerBindings", bindings.ToArray() });
					}
					objSite.Invoke("Put", new object[] { "ServerState", 2 });
					objSite.Invoke("Put", new object[] { "FrontPageWeb", 1 });

					objSite.Invoke("Put", new object[] { "DefaultDoc", "Default.aspx,Default.htm,index.aspx,index.html" });
					objSite.Invoke("Put", new object[] { "ServerAutoStart", 1 });

					objSite.Invoke("Put", new object[] { "ServerSize", 1 });

					// SetInfo saves the site to the metabase before its Root virtual directory is
					// added under it.
					objSite.Invoke("SetInfo", new object[] { });

					DirectoryEntry objVD = objSite.Children.Add("Root", "IISWebVirtualDir");

					objVD.Properties["AppIsolated"][0] = 2;
					objVD.Properties["Path"][0] = pathToRoot;
					objVD.Properties["AccessFlags"][0] = 513;
					objVD.Properties["FrontPageWeb"][0] = 1;
					objVD.Properties["AppRoot"][0] = "/LM/W3SVC/" + siteId + "/Root";
					objVD.Properties["AppFriendlyName"][0] = "Evvilix Created Application";
					
					objVD.CommitChanges();
					objSite.CommitChanges();

					// Name is left unset, so the entry's Path resolves to "W3SVC/<id>/ROOT".
					return new WebApplicationEntry()
					{
						SiteId = siteId.ToString(),
						PhysicalPath = pathToRoot
					};
				}
				else
				{
					using (var serverManager = new ServerManager())
					{
						pathToRoot = Path.Combine(pathToRoot, webSiteName);

						System.IO.Directory.CreateDirectory(pathToRoot);

						if (portnr <= 0) portnr = 80;

						// Sites.Add gives the site a default http binding on all addresses for the
						// port. It is replaced below when host headers are supplied. The appPool
						// argument is applied only in this branch.
						var newSite = serverManager.Sites.Add(webSiteName, pathToRoot, portnr);

						if (!string.IsNullOrEmpty(appPool))
							newSite.ApplicationDefaults.ApplicationPoolName = appPool;

						if (hostHeaders != null && hostHeaders.Length > 0)
						{
							newSite.Bindings.Clear();
							foreach (var hostHeader in hostHeaders)
							{
								// ip:port:hostname
								newSite.Bindings.Add("*:" + portnr + ":" + hostHeader, "http");
							}
						}

						newSite.ServerAutoStart = true;
						serverManager.CommitChanges();

						return new WebApplicationEntry()
						{
							SiteId = newSite.Id.ToString(),
							PhysicalPath = pathToRoot
						};
					}
				}
			}
			catch (Exception ex)
			{
				throw new WebServerException(ex.Message, ex);
			}

		}
		/// <summary>
		/// Creates an application under an existing site in the folder
		/// path\&lt;webSite&gt;_&lt;virtualFolderName&gt;. Example: webSite "Shop", name "api" and
		/// path C:\web give C:\web\Shop_api. Throws WebServerException when the site cannot be
		/// resolved or creation fails.
		/// </summary>
		public WebApplicationEntry CreateVirtualDirectory(string webSite, string virtualFolderName, string path)
		{
			var iPortNr = this._GetWebsiteId(webSite);

			if (iPortNr == -1)
			{
				throw new WebServerException("Cant find wesite: (" + webSite + "), Could not create virtual dir");
			}
			try
			{
				if (UseDirectoryServices == true)
				{
					try
					{
						if (DirectoryEntry.Exists("IIS://Localhost/W3SVC/" + iPortNr + "/Root/" + virtualFolderName))
						{
							throw new WebServerException("Unable to add new directory, it already exists: " + webSite + "/" + virtualFolderName);
						}
					}
					catch { }

					path = Path.Combine(path, webSite + "_" + virtualFolderName);

					if (!System.IO.Directory.Exists(path))
						System.IO.Directory.CreateDirectory(path);

					var serverPath = new DirectoryEntry("IIS://Localhost/W3SVC/" + iPortNr);
					serverPath.RefreshCache();
					// Adding "Root/<name>" under the site entry places the new directory beneath
					// ROOT.
					DirectoryEntry newDir = serverPath.Children.Add("Root/" + virtualFolderName, "IISWebVirtualDir");

					newDir.Properties["Path"][0] = path;
					newDir.Properties["AccessScript"][0] = true;
					// The directory is committed first so that it exists in the metabase before
					// AppCreate turns it into an application.
					newDir.CommitChanges();

					newDir.Properties["AppFriendlyName"][0] = "Evvilix Default Application";
					newDir.Invoke("AppCreate", true);
					newDir.CommitChanges();

					serverPath.CommitChanges();

					return new WebApplicationEntry()
							 {
								 PhysicalPath = path,
								 SiteId = iPortNr.ToString(),
								 Name = virtualFolderName
							 };
				}
				else
				{
					using (ServerManager serverManager = new ServerManager())
					{
						// First throws when no site has this id; the catch below turns that into
						// WebServerException.
						var site = serverManager.Sites.Cast<Site>().First(x => x.Id == iPortNr);
						if (site.Applications.Any(x => x.Path == virtualFolderName))
						{
							throw new WebServerException("Virtual directory " + virtualFolderName + " already exists");
						}
						path = Path.Combine(path, webSite + "_" + virtualFolderName);

						System.IO.Directory.CreateDirectory(path);

						var application = site.Applications.Add("/" + virtualFolderName, path);
						// The new application inherits the pool of the site's root application.
						application.ApplicationPoolName = site.Applications["/"].ApplicationPoolName;

						serverManager.CommitChanges();

						return new WebApplicationEntry()
								 {
									 PhysicalPath = path,
									 SiteId = iPortNr.ToString(),
									 Name = virtualFolderName
								 };
					}

				}
			}
			catch (Exception ex)
			{
				throw new WebServerException("Unable to create the virtual directory : " + ex.Message);
			}
		}

		/// <summary>
		/// Returns the top-level virtual directory and application names of a site. The managed
		/// branch strips slashes, drops the root "" and nested paths, and removes duplicates
		/// ignoring case. Example: applications "/", "/shop" and "/shop/api" plus a root directory
		/// "/img" give "shop" and "img". ADSI returns every child name under ROOT. On any exception
		/// it returns whatever was gathered so far.
		/// </summary>
		public List<string> GetAllVirtualDirectories(string webSite)
		{
			var res = new List<string>();

			int id = this._GetWebsiteId(webSite);
			if (id > -1)
			{
				string findWebSite = "IIS://Localhost/W3SVC/" + id + "/Root";
				try
				{
					if (UseDirectoryServices == false)
					{
						using (ServerManager serverManager = new ServerManager())
						{
							var site = serverManager.Sites.Cast<Site>().First(x => x.Id == id);
							res.AddRange(site.Applications.Select(app => (app.Path ?? String.Empty).Trim('/'))
								.Concat(site.Applications["/"].VirtualDirectories.Select(v => (v.Path ?? String.Empty).Trim('/')))
								.Where(name => name.Length > 0 && !name.Contains("/"))
								.Distinct(StringComparer.OrdinalIgnoreCase));
						}
						return res;
					}
					DirectoryEntry serverPath = new DirectoryEntry(findWebSite);
					res.AddRange(serverPath.Children.Cast<DirectoryEntry>().Select(entry => entry.Name));
				}
				catch
				{
					return res;
				}
			}
			return res;
		}

		/// <summary>
		/// A numeric argument is taken as the id without checking that such a site exists. Example:
		/// " 3 " gives 3. Otherwise the exact site name is tried, then the first binding ending
		/// with the text, so "shop.com" matches ":80:shop.com". Returns -1 when nothing matches; a
		/// null argument skips the binding step.
		/// </summary>
		private int _GetWebsiteId(string webSite)
		{
			if (webSite != null)
				webSite = webSite.Trim();

			int ipNum;
			// First we try to parse, if webSite has number as name - we want that to be site id. (Often it is!)
			if (int.TryParse(webSite, out ipNum) == false)
			{
				// Indeed, it wasnt a number. So we are looking for the name of the ID in the metabase!
				var siteEntries = this.GetWebSites();
				var site = siteEntries.Where(s => string.Equals(s.SiteName, webSite, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

				if (site == null && !string.IsNullOrEmpty(webSite))
					site = siteEntries.Where(s => s.Bindings.Any(binding => binding.EndsWith(webSite, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();

				if (site != null)
					ipNum = (int)site.SiteId;
				else
					return -1;
			}


			return ipNum;
		}

		/// <summary>
		/// Returns the physical folder of a site's root or of one of its virtual directories, or
		/// null on failure after logging. Example: vDirName "shop" tries the root directory of
		/// application "/shop", then a directory "/shop" of the root application. An empty vDirName
		/// makes both lookups resolve to the site root.
		/// </summary>
		private string _GetSitePath(int webSiteId, string vDirName)
		{

			string path = null;
			string findWebSite = "IIS://Localhost/W3SVC/" + webSiteId;

			try
			{

				if (UseDirectoryServices == true)
				{
					DirectoryEntry serverPath = new DirectoryEntry(findWebSite);
					foreach (DirectoryEntry site in serverPath.Children)
					{
						if (site.SchemaClassName == "IIsWebServer")
						{
							if (Convert.ToInt32(site.Name) == webSiteId)
							{
								return site.Properties["Path"][0].ToString();

							}
						}
					}

					if (string.IsNullOrEmpty(path))
					{
						try
						{
							// With an empty vDirName the path ends in "/Root/", which addresses
							// the site's root directory.
							DirectoryEntry virtualpath = new DirectoryEntry(findWebSite + "/Root/" + vDirName);

							return virtualpath.Properties["Path"].Value.ToString();

						}
						catch (Exception ex)
						{
							this.Log("Cant find Serverpath or Virtual dir path: \n\nError occured: " + ex.Message);
						}
					}
				}
				else
				{
					using (ServerManager srv = new ServerManager())
					{
						// First throws when the id is unknown; the outer catch logs it and the
						// method returns null.
						var site = srv.Sites.Cast<Site>().First(x => x.Id == webSiteId);
						return site.Applications["/" + vDirName]?.VirtualDirectories["/"]?.PhysicalPath
							?? site.Applications["/"]?.VirtualDirectories["/" + vDirName]?.PhysicalPath;
					}
				}
			}
			catch (Exception ex)
			{
				this.Log("Cant find Serverpath or Virtual dir path: \n\nError occured: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Row produced by GetWebSites; SitePath is "W3SVC/&lt;id&gt;" and Bindings hold
		/// "address:port:host" strings.
		/// </summary>
		public class WebSiteEntry
		{
			public long SiteId { get; set; }
			public string SiteName { get; set; }
			public string SitePath { get; set; }
			public List<string> Bindings { get; set; }
		}
		/// <summary>
		/// Row produced by the search and create methods; SiteId is kept as text as found in IIS.
		/// </summary>
		public class WebApplicationEntry
		{
			public string Name { get; set; }
			public string Path
			{
				// Example: SiteId "2" and Name "shop" give "W3SVC/2/ROOT/shop", while an empty or
				// null Name gives "W3SVC/2/ROOT".
				get { return ("W3SVC/" + SiteId + "/ROOT/" + Name).TrimEnd('/'); }
			}
			public string PhysicalPath { get; set; }
			public string SiteId { get; set; }
		}
	}

}

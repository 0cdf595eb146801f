/*
 * Plugs into the Fusion host as an exported adapter. Initiate builds the list of per-area
 * services, each given the host server and this adapter, and Stop or Dispose releases them once.
 * Static helpers keep a session's Database and language map as session user properties.
 * GetDatabase also acts as a connection watchdog whose timestamp and failure count are static, so
 * they are shared by every session. It asks for an application server restart after repeated
 * failed probes. GetLanguageMappings loads mappings from a per-user config file or built-in
 * defaults, fills in country numbers from the database and caches the result in the session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;
using Evvilix.Integration.Global.Adapter.Services;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Integration.Global.Adapter
{
	/// <summary>
	/// The global adapter that wraps the Global Business DLL and the native interface to it.
	/// </summary>
	[Export(typeof(IFusionAdapter))]
    [ExportMetadata("Name","Global")]
    [ExportMetadata("Roles","GlobalReader,GlobalWriter")]
    public class GlobalAdapter : IFusionAdapter, IDisposable
	{
		/// <summary>
		/// Constructor. Initiates various properties of the class.
		/// </summary>
		public GlobalAdapter()
		{
			Name = "Global";
		}

		internal static string DefaultPath
		{
			get
			{
				return @".\global.adapter";
			}
		}

		public string AdapterKey
		{
			get
			{
				return "Evvilix.Global.Adapter";
			}
		}

        /// <summary>
        /// The watchdog runs only when both this value and ConnectionWatchdogMaxFailures are above
        /// zero; the interval is in seconds because it is applied with AddSeconds.
        /// </summary>
        internal static int ConnectionWatchdogInterval { get; set; }
        internal static int ConnectionWatchdogMaxFailures { get; set; }

        #region IFusionAdapter Members

		public string Name { get; set; }
		public IFusionServer FusionServer { get; set; }

		public bool Initiate()
		{
			// FusionServer must be set before this call, because each service is given its value
			// at this moment.
			_adapterServices = new List<AdapterService>
								   {
									   new SystemService(FusionServer, this),
									   new ArticleService(FusionServer, this),
									   new CustomerService(FusionServer, this),
									   new OrderService(FusionServer, this),
									   new ImportProfileService(FusionServer, this),
									   new DocumentService(FusionServer, this),
									   new DatabaseService(FusionServer, this)
								   };

			return true;
		}

		public void Stop()
		{
            Dispose(true);
		}

		public ICollection<TaskConfiguration> Tasks
		{
			get
			{
				return null;
			}
		}

        #endregion

		#region IDisposable Members

		public void Dispose()
		{
            Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public void ExecuteScheduledTask(string taskName)
		{
		}

		~GlobalAdapter()
		{
            Dispose(false);
		}

		/// <summary>
		/// When disposing is false the call comes from the finalizer, so the managed services are
		/// left alone; the _disposed flag turns later Stop or Dispose calls into no-ops.
		/// </summary>
		private void Dispose(bool disposing)
		{
            if (!_disposed)
            {
                if (disposing)
                {
                    // Managed objects must be disposed here:
                    Utilities.DisposeObject(_adapterServices);
                }
                _disposed = true;
            }
        }

		/// <summary>
		/// Returns the session's Database, or null if none is set. Because the timestamp and
		/// counter are static, the probe runs at most once per interval across all sessions. For
		/// example, with interval 30 and max 3, three failed probes at least 30 seconds apart
		/// request a restart, and a single success resets the count to zero.
		/// </summary>
		internal static Database GetDatabase(IFusionSession session)
		{
			Database database = session.GetUserProperty("Database") as Database;

			if (database != null && ConnectionWatchdogInterval > 0 && ConnectionWatchdogMaxFailures > 0)
			{
				// reconnect check 
				if (_connectionWatchdogLastCheckDate.AddSeconds(ConnectionWatchdogInterval) < DateTime.Now)
				{
					_connectionWatchdogLastCheckDate = DateTime.Now;

					object o = database.ExecuteScalar("SELECT Count(Build) FROM SubSystemInfo");
				    // A null result or -1 counts as a failed probe; any other result resets the
				    // failure count.
				    if (o != null && !o.Equals(-1))
					{
						_connectionWatchdogErrorsSoFar = 0;
					}
					else
						_connectionWatchdogErrorsSoFar++;
				}

				// This check runs on every call, not only when a probe ran, so once the threshold
				// is reached each call requests a restart until a probe succeeds.
				if (_connectionWatchdogErrorsSoFar >= ConnectionWatchdogMaxFailures)
				{
					ServerUtilities.RestartApplicationServer("Business.Adapter reported " + _connectionWatchdogErrorsSoFar + " unsuccessful attempts to establish a connection with database.");
				}

			}

			return database;
		}

		internal static void SetDatabase(IFusionSession session, Database database)
		{
			session.SetUserProperty("Database", database);
		}

		internal static LanguageMappings GetLanguageMappings(IFusionSession session)
		{
			LanguageMappings languageMappings = session.GetUserProperty("LanguageMap") as LanguageMappings;
			// A map cached in the session is returned as is, without touching the database.
			if (languageMappings != null)
				return languageMappings;

			// Load language map
			string mapFile = FileUtil.JoinPath(session.CurrentUser.Homepath, @"Global\Config\languagemap.config");
			if (File.Exists(mapFile))
			{
				languageMappings = new LanguageMappings();
				languageMappings.LoadFromFile(mapFile);
			}
			else
				languageMappings = new LanguageMappings(true);//Add default mappings

			// The database is needed only when building a new map; if it is missing, the exception
			// is thrown after the file was loaded and nothing is cached.
			Database database = GetDatabase(session);
			if (database == null)
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

			using (Reader reader = database.GetReader("SELECT Ctry.CountryNo, Ctry.Alfa2Code, Ctry.LanguageNo FROM [Country] Ctry"))
			{
				while (reader.Read())
				{
					string key = reader["Alfa2Code"] as string;
					int? value = reader["CountryNo"] as int?;

					// Rows with a null code or number are skipped. The trimmed Alfa2Code is
					// matched case-insensitively against IsoRegionName, so "de " with CountryNo 49
					// sets CountryCode "49" on every mapping whose IsoRegionName is "DE". Mappings
					// with no matching row keep their previous CountryCode.
					if (key != null && value != null)
					{
						string alfa2 = key.Trim();
						List<LanguageMapping> foundMappings = languageMappings.Languages.FindAll(delegate(LanguageMapping map)
						                                                                         	{
						                                                                         		return string.Equals(map.IsoRegionName, alfa2, StringComparison.OrdinalIgnoreCase);
						                                                                         	});

						foreach (LanguageMapping map in foundMappings)
						{
							map.CountryCode = value.ToString();
						}
					}
				}
			}

			session.SetUserProperty("LanguageMap", languageMappings);

			return languageMappings;
		}

        /// <summary>
        /// MinValue makes the first watchdog-enabled GetDatabase call probe immediately.
        /// </summary>
        private static DateTime _connectionWatchdogLastCheckDate = DateTime.MinValue;

        private List<AdapterService> _adapterServices;
        private static int _connectionWatchdogErrorsSoFar = 0;

        private bool _disposed;

	}
}

/*
 * Exported through MEF as an IFusionAdapter, the adapter builds seven services on Initiate, each
 * handed the server and the adapter, and disposes them on Stop or Dispose. Static helpers keep
 * per-session state in session user properties. GetDatabase returns the stored Database and, when
 * both watchdog settings are positive, runs a periodic probe query, restarting the application
 * server after enough consecutive failures. GetLanguageMappings builds a language map once per
 * session, fills its codes from the country table, and caches it.
 */
using System.ComponentModel.Composition;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Utils;
using LanguageMapping = Evvilix.Sys.Lib.Globalization.LanguageMapping;
using LanguageMappings = Evvilix.Sys.Lib.Globalization.LanguageMappings;

namespace Evvilix.Integration.Business.Adapter {
	[Export(typeof(IFusionAdapter))]
	[ExportMetadata("Name", "Business")]
	[ExportMetadata("Roles", "BusinessReader,BusinessWriter")]
	public class BusinessAdapter : IFusionAdapter, IDisposable {
		internal static string DefaultPath => ".\\business.adapter";
		#region IFusionAdapter Members
		public string AdapterKey => "Evvilix.Business.Adapter";
		public string Name { get; set; }
		private bool _disposed;
		public BusinessAdapter()
			=> Name = "Business";

		public IFusionServer FusionServer { get; set; }
		private List<AdapterService> _adapterServices;

		/// <summary>
		/// FusionServer must be set before this call, because each service receives its current
		/// value when it is constructed here.
		/// </summary>
		public bool Initiate() {
			_adapterServices = new List<AdapterService>
			{
				new SystemService(FusionServer, this),
				new ArticleService(FusionServer, this),
				new OrderService(FusionServer, this),
				new CustomerService(FusionServer, this),
				new TextService(FusionServer, this),
				new DocumentService(FusionServer, this),
				new DatabaseService(FusionServer, this)
			};

			return true;
		}

		public void Stop() {
			Dispose(true);
		}
		public ICollection<TaskConfiguration> Tasks => null;
		#endregion
		#region IDisposable Members
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		public void ExecuteScheduledTask(String taskName) {
			
		}

		~BusinessAdapter() {
			Dispose(false);
		}

		#endregion
		/// <summary>
		/// The _disposed flag ensures services are disposed only on the first call with disposing
		/// true; the finalizer path passes false and leaves the managed list alone.
		/// </summary>
		private void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					// Free other states (managed objects).
					_adapterServices.DisposeObject();
				}
			}
			_disposed = true;
		}

		/// <summary>
		/// These watchdog fields are static, so every session and adapter instance shares them;
		/// starting at MinValue makes the first enabled call probe at once.
		/// </summary>
		private static DateTime _connectionWatchdogLastCheckDate = DateTime.MinValue;

		internal static Int32 ConnectionWatchdogInterval { get; set; }
		internal static Int32 ConnectionWatchdogMaxFailures { get; set; }

		private static Int32 _connectionWatchdogErrorsSoFar;

		internal static Database GetDatabase(IFusionSession session) {
			Database db = session.GetUserProperty("Database") as Database;
			if (db != null && ConnectionWatchdogInterval > 0 && ConnectionWatchdogMaxFailures > 0) {
				// Access the database every ConnectionWatchdogInterval seconds to ensure the connection is still alive; otherwise - restart Application Server
				if (_connectionWatchdogLastCheckDate.AddSeconds(ConnectionWatchdogInterval) < DateTime.Now) {
					_connectionWatchdogLastCheckDate = DateTime.Now;
					var result = db.ExecuteScalar("SELECT count([MDt]) FROM [Mst]");
					// A null or -1 result counts as a failure; any other value resets the counter,
					// so only consecutive failures add up.
					if (null != result && !result.Equals(-1))
						_connectionWatchdogErrorsSoFar = 0;
					else
						_connectionWatchdogErrorsSoFar++;
				}
				// This runs on every call, not just after a probe, so once the count reaches the
				// maximum (three failed probes with a maximum of 3), each later call also triggers
				// a restart until a probe succeeds.
				if (_connectionWatchdogErrorsSoFar >= ConnectionWatchdogMaxFailures)
					ServerUtilities.RestartApplicationServer("Business.Adapter reported " + _connectionWatchdogErrorsSoFar + " unsuccessful attempts to establish a connection with database.");
			}
			return db;
		}

		internal static void SetDatabase(IFusionSession session, Database database) {
			session.SetUserProperty("Database", database);
		}

		internal static LanguageMappings GetLanguageMappings(IFusionSession session) {
			LanguageMappings map = session.GetUserProperty("LanguageMap") as LanguageMappings;
			if (map != null)
				return map;

			string mapsFilePath = session.CurrentUser.Homepath.JoinPath(@"Business\Config\languagemap.config");
			if (System.IO.File.Exists(mapsFilePath)) {
				map = new LanguageMappings();
				map.LoadFromFile(mapsFilePath);
			} else
				map = new LanguageMappings(true);

			// The database is required only after the map is loaded; throwing here leaves nothing
			// cached for the session.
			var db = GetDatabase(session);
			if (null == db)
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

			using (var reader = db.GetReader("SELECT CtryNo, ISO, Lang FROM [Ctry]")) {
				while (reader.Read()) {
					string ctryISO = reader["ISO"] as string;
					int? ctryLang = reader["Lang"] as int?;
					int? ctryCtryNo = reader["CtryNo"] as int?;

					// Rows without ISO or CtryNo are skipped; the ISO is trimmed and matched
					// case-insensitively, and a later row with the same ISO overwrites earlier
					// codes.
					if (ctryISO != null && ctryCtryNo != null) {
						string dbRegionName = ctryISO.Trim();
						var matchingMaps = map.Languages.FindAll(se => string.Equals(se.IsoRegionName, dbRegionName, StringComparison.OrdinalIgnoreCase));

						foreach (LanguageMapping matchingMap in matchingMaps) {
							matchingMap.CountryCode = ctryCtryNo.ToString();
							// For CtryNo 47 with Lang null or 0, both CountryCode and LanguageCode
							// become "47".
							if (ctryLang != null && ctryLang != 0) {
								matchingMap.LanguageCode = ctryLang.ToString();
							} else {
								matchingMap.LanguageCode = ctryCtryNo.ToString();
							}
						}
					}
				}
			}
			
			// Caching makes later calls for this session return at the early exit without reading
			// the file or database.
			session.SetUserProperty("LanguageMap", map);

			return map;
		}
	}

	/// <summary>
	/// Every constructor except the serialization one passes error code 4012; the params overload
	/// formats the message with string.Format first.
	/// </summary>
	[Serializable]
	public class BusinessAdapterException : FusionAdapterException {
		public BusinessAdapterException(string message)
			: base(message, 4012) { }

		public BusinessAdapterException(string message, params object[] parameters)
			: base(string.Format(message, parameters), 4012) { }

		public BusinessAdapterException(string message, Exception innerException)
			: base(message, 4012, innerException) { }

		public BusinessAdapterException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}

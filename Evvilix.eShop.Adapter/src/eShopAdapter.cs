/*
 * Plugs the eShop services into the Fusion host. The class is exported for MEF discovery as an
 * IFusionAdapter with name and role metadata. It creates its eight services when Initiate is
 * called and disposes them on Stop or Dispose. It also declares two tasks routed to
 * "eShop.WebUser" and keeps a per-session database handle in the "Database" user property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Adapter
{
	[Export(typeof(IFusionAdapter))]
	[ExportMetadata("Name", "eShop")]
	[ExportMetadata("Roles", "eShopUser,eShopAdministrator")]
	public class eShopAdapter : IFusionAdapter, IDisposable
	{
		/// <summary>
		/// Guards Dispose so that a second Stop or Dispose does not dispose the services again.
		/// </summary>
		private bool m_disposed = false;
		private ConfigurationServices m_configService = null;
		private DocumentServices m_documentService = null;
		private FileServices m_fileService = null;
		private LicenseServices m_licenseService = null;
		private OrderServices m_orderService = null;
		private ProductServices m_productService = null;
		private SystemService m_systemService = null;
		private WebUserServices m_webUserService = null;

		internal static string DefaultPath
		{
			get { return @".\eShop.adapter"; }
		}

		public string AdapterKey
		{
			get { return "Evvilix.eShop.Adapter"; }
		}

		public ICollection<TaskConfiguration> Tasks { get; private set; }

		public eShopAdapter()
		{
			this.Name = "eShop";
			this.Tasks = new List<TaskConfiguration>
			{
				new TaskConfiguration { Name = "Import_Users_From_Erp", Service = "eShop.WebUser", Method = "ImportWebUsersFromErp", Roles = "eShopAdministrator, Administrator" },
				new TaskConfiguration { Name = "Sync_Deleted_Erp_Users", Service = "eShop.WebUser", Method = "SyncDeletedErpUsers", Roles = "eShopAdministrator, Administrator" }
			};
		}

		public string Name { get; set; }
		public IFusionServer FusionServer { get; set; }

		/// <summary>
		/// FusionServer must be set before this call, because each service receives it in its
		/// constructor; ConfigurationServices registers its methods and channel subscription there.
		/// </summary>
		public bool Initiate()
		{
			m_fileService = new FileServices(this.FusionServer, this);
			m_orderService = new OrderServices(this.FusionServer, this);
			m_systemService = new SystemService(this.FusionServer, this);
			m_webUserService = new WebUserServices(this.FusionServer, this);
			m_productService = new ProductServices(this.FusionServer, this);
			m_licenseService = new LicenseServices(this.FusionServer, this);
			m_configService = new ConfigurationServices(this.FusionServer, this);
			m_documentService = new DocumentServices(this.FusionServer, this);
			return true;
		}

		/// <summary>
		/// Disposes the services like Dispose but leaves finalization enabled. The finalizer then
		/// finds m_disposed set and does nothing more.
		/// </summary>
		public void Stop()
		{
			Dispose(true);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~eShopAdapter()
		{
			Dispose(false);
		}

		/// <summary>
		/// With disposing false, as called from the finalizer, the services are not touched; only
		/// the flag is set.
		/// </summary>
		private void Dispose(bool disposing)
		{ 
			if(!m_disposed)
			{
				if(disposing)
				{
					Utilities.DisposeObject(m_configService);
					Utilities.DisposeObject(m_webUserService);
					Utilities.DisposeObject(m_orderService);
					Utilities.DisposeObject(m_systemService);
					Utilities.DisposeObject(m_fileService);
					Utilities.DisposeObject(m_productService);
					Utilities.DisposeObject(m_licenseService);
					Utilities.DisposeObject(m_documentService);

					m_configService = null;
					m_orderService = null;
					m_webUserService = null;
					m_systemService = null;
					m_fileService = null;
					m_productService = null;
					m_licenseService = null;
					m_documentService = null;
				}
				m_disposed = true;         
			}
		}

		#endregion
		
		internal static Evvilix.Sys.Lib.Data.Database GetDatabase(Evvilix.Fusion.Lib.IFusionSession session)
		{
			// Returns null when no database was stored for the session or the stored value is of
			// another type.
			return session.GetUserProperty("Database") as Evvilix.Sys.Lib.Data.Database;
		}

		internal static void SetDatabase(Evvilix.Fusion.Lib.IFusionSession session, Evvilix.Sys.Lib.Data.Database database)
		{
			session.SetUserProperty("Database", database);
		}

	}
}

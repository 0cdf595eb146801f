/*
 * Loads license data and module entries from the eShop.License service through the eShopClient,
 * once at construction and again on RefreshLicense. Each response fills the customer and
 * transaction properties and appends to Modules. CheckLicense matches a module id
 * case-insensitively against Modules and maps the entry to Unknown or LicenseRequired, Expired,
 * Available or Invalid. The assembly overloads read LicenseRequiredAttribute, fall back to the
 * assembly Guid, and treat unmarked assemblies as available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Licensing;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Base.Plugins
{
	public class LicenseService : ILicenseService
	{
		private readonly eShopClient eShopClient;

		public List<LicenseModule> Modules { get; private set; } = new List<LicenseModule>();

		public LicenseService(eShopClientAccessor eShopClient)
		{
			this.eShopClient = eShopClient.eShopClient;
			LoadLicenseDetails();
		}
		public void RefreshLicense()
		{
			// Asks the service to update its license file, then applies the returned data the same
			// way as the construction-time load.
			var answer = eShopClient.SendRequestMessage(null, "eShop.License", "UpdateLicenseFile", 15000);
			SetLicenseDetailsFromResponse(answer);
		}

		private void LoadLicenseDetails()
		{
			var message = eShopClient.SendRequestMessage(null, "eShop.License", "GetLicenseData", 5000);
			SetLicenseDetailsFromResponse(message);
			
		}

		private void SetLicenseDetailsFromResponse(IMessage answer)
		{
			// A null answer leaves every property and Modules unchanged.
			if (answer == null)
				return;

			var licenseDt = (System.Data.DataTable)answer.Body["License"];
			var moduleDt = (System.Data.DataTable)answer.Body["Modules"];
			// Only the first license row is read, and module rows are read only when that row
			// exists.
			if (licenseDt != null && licenseDt.Rows.Count > 0)
			{
				var licenseRow = licenseDt.Rows[0];
				LicenseNumber = licenseRow["LicenseNumber"].Convert(0);
				CustomerName = licenseRow["CustomerName"].Convert<string>();
				CustomerNumber = licenseRow["CustomerNumber"].Convert<string>();
				TransactionTotal = licenseRow["TransactionTotal"].Convert(0);
				TransactionLimit = licenseRow["TransactionLimit"].Convert(0);

				foreach (System.Data.DataRow row in moduleDt.Rows)
				{
					Modules.Add(new LicenseModule
					{
						Name = row["Name"].Convert<string>(),
						ModuleId = row["ModuleId"].Convert<string>(),
						Available = row["Available"].Convert(false),
						ExpireDate = row["RealExpireDate"].Convert<DateTime>()
					});
				}
			}
		}

		public int LicenseNumber { get; private set; }
		public string CustomerName { get; private set; }
		public string CustomerNumber { get; private set; }
		public int TransactionTotal { get; private set; }
		public int TransactionLimit { get; private set; }

		public LicenseStatus CheckLicense(string moduleId)
		{
			return CheckLicense(moduleId, false);
		}

		private LicenseStatus CheckLicense(string moduleId, bool required)
		{
			// The first case-insensitive match wins, so "ABC" matches an entry stored as "abc".
			var licenseModule = Modules.FirstOrDefault(x => string.Equals(moduleId, x.ModuleId, StringComparison.OrdinalIgnoreCase));

			if (licenseModule == null)
			{
				// A missing module counts as Unknown for the public string check but as
				// LicenseRequired for assembly checks.
				if (!required) return LicenseStatus.Unknown;
				return LicenseStatus.LicenseRequired;
			}

			// Expiry is tested before availability against UtcNow, so an available but expired
			// module reports Expired.
			if (licenseModule.ExpireDate < DateTime.UtcNow)
			{
				return LicenseStatus.Expired;
			}

			if (licenseModule.Available)
			{
				return LicenseStatus.Available;
			}

			return LicenseStatus.Invalid;
		}

		public LicenseStatus CheckLicense(Assembly assembly)
		{
			var attribute = assembly.GetCustomAttribute<LicenseRequiredAttribute>();
			if (attribute == null)
			{
				// Assemblies without the attribute need no license.
				return LicenseStatus.Available;
			}

			if (!string.IsNullOrEmpty(attribute.ModuleId))
			{
				return CheckLicense(attribute.ModuleId, true);
			}

			// With an empty ModuleId, the assembly's GuidAttribute value serves as the module id.
			var guid = assembly.GetCustomAttribute<GuidAttribute>();
			return CheckLicense(guid.Value, true);
		}

		public LicenseStatus CheckLicense()
		{
			// GetCallingAssembly is the assembly of the method that called this overload, so
			// plugins can check their own license.
			return CheckLicense(Assembly.GetCallingAssembly());
		}
	}
}

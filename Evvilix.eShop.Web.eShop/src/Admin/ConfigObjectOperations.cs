/*
 * Loads and saves eShopConfiguration objects from .config files under the application's Config
 * folder and caches the admin and data configurations in the ASP.NET session. GetCurrentConfig and
 * GetDataConfig follow one pattern: look up the session entry, fall back to LoadConfiguration on a
 * miss, and store the result back under the same key. Both require a current HttpContext with
 * session state.
 */
using System;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using System.Web;
namespace Evvilix.eShop.Web.Admin {

	public class ConfigObjectOperations {

		/// <summary>
		/// Each configuration uses the same string as file name and as session key, so
		/// 'eShop.Admin' is read from Config\eShop.Admin.config and cached under
		/// Session["eShop.Admin"].
		/// </summary>
		public const string AdminConfigName = "eShop.Admin";
		public const string AdminConfigToken = "eShop.Admin";
		public const string DataConfigName = "eShop.Data";
		public const string DataConfigToken = "eShop.Data";

		

		/// <summary>
		/// Get the current admin config object from session or load it from file.
		/// </summary>
		/// <returns>eShopConfiguration</returns>
		public static eShopConfiguration GetCurrentConfig () {
			
			eShopConfiguration axconfigObject = HttpContext.Current.Session[AdminConfigToken] as eShopConfiguration;

			if (axconfigObject == null) {
				axconfigObject = LoadConfiguration(AdminConfigName);
			}

			if (axconfigObject != null) {
				// Session.Add replaces an existing entry, so storing again on a cache hit is
				// harmless.
				HttpContext.Current.Session.Add(AdminConfigToken, axconfigObject);
				return axconfigObject;
			} else {
				// A failed load stores nothing, so the next call tries the file again.
				return null;
			}
		}

		public static eShopConfiguration GetDataConfig () {

			eShopConfiguration axconfigObject = HttpContext.Current.Session[DataConfigToken] as eShopConfiguration;

			if (axconfigObject == null) {
				axconfigObject = LoadConfiguration(DataConfigName);
			}

			if (axconfigObject != null) {
				HttpContext.Current.Session.Add(DataConfigToken, axconfigObject);
				return axconfigObject;
			} else {
				return null;
			}
		}


		/// <summary>
		/// Loads eShopConfiguration from the config file.
		/// </summary>
		/// <param name="configName" type="System.String">
		///     <para>
		///         Name of the config file to load without extension.
		///     </para>
		/// </param>
		/// <returns>
		///     <para>
		///         An instance of eShopConfiguration on success, or null
		///         on error.
		///     </para>
		/// </returns>
		public static eShopConfiguration LoadConfiguration (string configName) {

			eShopConfiguration returnAxConfigObject = null;

			// An empty name returns null without touching the disk; a null name throws
			// NullReferenceException here, outside the try.
			if (configName.Length > 0) {

				try {
					//--- Open Config File
					returnAxConfigObject = new ConfigFile<eShopConfiguration>(FileUtil.JoinPath(AppDomain.CurrentDomain.BaseDirectory, @"Config\" + configName + ".config")).LoadConfiguration();
				} catch  {
					// Every exception from opening or reading the file is caught and turned into
					// null, so callers cannot tell a missing file from an unreadable one.
					returnAxConfigObject = null;
				}
			}
			return returnAxConfigObject;
		}


		/// <summary>
		/// Saves eShopConfiguration to the config file.
		/// </summary>
		/// <param name="configName" type="System.String">
		///     <para>
		///         Name of the config file to save without extension.
		///     </para>
		/// </param>
		/// <param name="configObject">The configuration to save.</param>
		/// <returns>
		///     <para>
		///         False if saving failed, otherwise true.
		///     </para>
		/// </returns>
		public static bool SaveConfiguration (string configName, eShopConfiguration configObject) {

			// An empty name skips saving yet still returns true; a null name throws here.
			if (configName.Length > 0) {

				try {
					//--- Save Config File
					ConfigFile<eShopConfiguration> ashopConfigFile = new ConfigFile<eShopConfiguration>(FileUtil.JoinPath(AppDomain.CurrentDomain.BaseDirectory, @"Config\" + configName + ".config"));
					ashopConfigFile.SaveConfiguration(configObject);
				} catch {
					return false;
				}
			}


			return true;
		}


	}
}

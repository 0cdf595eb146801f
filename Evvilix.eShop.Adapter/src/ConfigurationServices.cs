/*
 * Exposes the eShop configuration as message methods of the "eShop.Configuration" service. Thin
 * handlers read flags from the request, call the synchronized static workers, and turn exceptions
 * into eShop error codes on the response. Configuration lives in three files under the current
 * user's home path: a system file, a custom file and a working copy of the custom file. It is
 * cached in session user properties: "system", "custom", and "joined", which holds the merge of
 * both. Saves refill or clear these entries, so the next read rebuilds the merged view. Changed
 * .htx templates reported on the file-area channel are collected per session and folded into the
 * configuration's modules before a save or a working-copy load.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Template;
using System.IO;
using System.Globalization;

namespace Evvilix.eShop.Adapter
{
    /// <summary>
    /// Role checks are made in the static workers, not in the handlers. Other adapter code calling
    /// the internal GetConfiguration or GetSystemConfiguration therefore passes through the same
    /// eShopAdministrator/Administrator guard.
    /// </summary>
    public class ConfigurationServices : AdapterService
    {
        #region Constructors and Destructor

		/// <summary>
		/// Each registered name maps to the private handler of the same name; the anonymous
		/// delegates only forward their four arguments.
		/// </summary>
		public ConfigurationServices(IFusionServer server, eShopAdapter parent)
			: base("eShop.Configuration", server)
		{
			this.AddMethod("GetConfiguration", null, null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetConfiguration(request, response, adapterService, session);
				}, true);

            this.AddMethod("SaveConfiguration", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					SaveConfiguration(request, response, adapterService, session);
				});

            this.AddMethod("GetCustomerConfiguration", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					this.GetCustomerConfiguration(request, response, adapterService, session);
				});

            this.AddMethod("GetSystemConfiguration", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					this.GetSystemConfiguration(request, response, adapterService, session);
				});

            this.AddMethod("SaveSystemConfiguration", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					this.SaveSystemConfiguration(request, response, adapterService, session);
				});
			
            this.AddMethod("FileAreaChanged", "eShopAdministrator", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					FileAreaChanged(request, response, adapterService, session);
				});

			// Pairs with the FileAreaChanged registration above, which records edited templates
			// for the session that receives the notification.
			this.MyEndpoint.SubscribeToChannel("@FileAreaChanged");
        }
		
        #endregion		
		
        /// <summary>
        /// ErrorCode 0 is set only after the configuration has been stored under "config". When
        /// loading throws, the code set by eShopError.SetError stays in place.
        /// </summary>
        private void GetSystemConfiguration(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            try
            {
                response.Body["config"] = GetSystemConfiguration(session);
                response.Head.ErrorCode = 0;
            }
            catch (UnauthorizedAccessException uax)
            {
                string e = eShopError.SetError(response, eShopErrorCode.AccessDenied, "System Configuration");
                Logging.Log(LogContent.AllErrors, e, uax);
            }
            catch (Exception ex)
            {
                string e = eShopError.SetError(response, eShopErrorCode.LoadFailure, "System Configuration");
                Logging.Log(LogContent.AllErrors, e, ex);
            }
        }

        private void SaveSystemConfiguration(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Anything other than an eShopConfiguration under "config", including a missing key,
            // is answered with a Failure error naming "config". Nothing is written in that case.
            eShopConfiguration config = request.Body["config"] as eShopConfiguration;
            if (config == null)
            {
                string e = eShopError.SetError(response, eShopErrorCode.Failure, "config");
                Logging.Log(LogContent.Error, e);
                return;
            }

            try
            {
                // The whole object becomes the new system file; unlike custom saves, nothing is
                // subtracted from it first.
                SaveSystemConfiguration(session, config);
                response.Head.ErrorCode = 0;
            }
            catch (UnauthorizedAccessException uax)
            {
                string e = eShopError.SetError(response, eShopErrorCode.AccessDenied, "System Configuration");
                Logging.Log(LogContent.AllErrors, e, uax);
            }
            catch (Exception ex)
            {
                string e = eShopError.SetError(response, eShopErrorCode.SaveFailure, "System Configuration");
                Logging.Log(LogContent.AllErrors, e, ex);
            }
        }

        private void GetCustomerConfiguration(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Without a response there is nothing to answer, so the handler returns before loading
            // anything.
            if (response == null)
            {
                return;
            }

            // Defaults to false when the request has no body. That selects the saved custom part,
            // which may come from the "custom" cache, rather than the working copy.
            bool working = false;
            if (request.Body != null)
            {
                working = request.Body.Get<bool>("working", false);
            }

            try
            {
                // Only the custom part is returned, as written by _SaveConfiguration. When no
                // custom file exists, an empty eShopConfiguration is returned instead.
                response.Body["config"] = GetCustomerConfiguration(session, working);
                response.Head.ErrorCode = 0;
            }
            catch (UnauthorizedAccessException uax)
            {
                string e = eShopError.SetError(response, eShopErrorCode.AccessDenied, "Custom Configuration");
                Logging.Log(LogContent.AllErrors, e, uax);
            }
            catch (Exception ex)
            {
                string e = eShopError.SetError(response, eShopErrorCode.LoadFailure, "Custom Configuration");
                Logging.Log(LogContent.AllErrors, e, ex);
            }
        }

        private void SaveConfiguration(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (response == null)
            {
                return;
            }

            eShopConfiguration config = request.Body["config"] as eShopConfiguration;
            if (config == null)
            {
                string e = eShopError.SetError(response, eShopErrorCode.Failure, "config");
                Logging.Log(LogContent.AllErrors, e);
                return;
            }

            try
            {
                // true writes working.eshop.custom.config. The published file, its backup, the
                // caches and the ERP sync are then left untouched.
                bool working = request.Body.Get<bool>("working", false);

				// Runs before the save, so module includes found in changed templates are part of
				// what gets written. "ChangedByServer" tells the client that the stored
				// configuration differs from the one it sent.
				bool changedByServer = _PostTemplateChanges(session, config); //Tests if modules have changed based on html templates that have changed
                _SaveConfiguration(session, config, working);

				response.Body["ChangedByServer"] = changedByServer;
                response.Head.ErrorCode = 0;
            }
            catch (UnauthorizedAccessException uax)
            {
                string e = eShopError.SetError(response, eShopErrorCode.AccessDenied, "Custom Configuration");
                Logging.Log(LogContent.AllErrors, e, uax);
            }
            catch (Exception ex)
            {
                string e = eShopError.SetError(response, eShopErrorCode.SaveFailure, "Custom Configuration");
                Logging.Log(LogContent.AllErrors, e, ex);
            }
        }

        /// <summary>
        /// Returns the merged system-plus-custom configuration.
        /// </summary>
        private void GetConfiguration(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            bool working = false;
            bool reload = false;
            if (request.Body != null)
            {
                working = request.Body.Get<bool>("working", false);
                reload = request.Body.Get<bool>("reload", false);
            }

            // Dropping "custom" and "joined" forces both to be re-read from disk. The "system"
            // cache is kept.
            if (reload)
            {
                session.SetUserProperty("custom", null);
                session.SetUserProperty("joined", null);
            }

            try
            {
                response.Body["config"] = GetConfiguration(session, working);
                // "configType" is set to "working" only when the working copy was requested and
                // that file exists. Otherwise the merge used the published custom file and the key
                // is absent.
                if (working && File.Exists(string.Format(@"{0}\eShop\Config\working.eshop.custom.config", session.CurrentUser.Homepath)))
                {
                    response.Body["configType"] = "working";
                }

                response.Head.ErrorCode = 0;
            }
            catch (UnauthorizedAccessException uax)
            {
                string e = eShopError.SetError(response, eShopErrorCode.AccessDenied, "Configuration");
                Logging.Log(LogContent.AllErrors, e, uax);
            }
            catch (Exception ex)
            {
                string e = eShopError.SetError(response, eShopErrorCode.LoadFailure, "Configuration");
                Logging.Log(LogContent.AllErrors, e, ex);
            }
        }

		/// <summary>
		/// Only the file names are kept here. The templates themselves are read later, when
		/// _PostTemplateChanges runs during a save or a working-copy load.
		/// </summary>
		private void FileAreaChanged(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			//Remember changed files because we must check if configuration is affected
			ICollection files = request.Body["Files"] as ICollection;
			if (files != null)
			{
				// The list is created once per session and registered before it is filled; later
				// notifications append to the same list.
				ArrayList changedTemplates = session.GetUserProperty("ChangedTemplates") as ArrayList;
				if (changedTemplates == null)
				{
					changedTemplates = new ArrayList();
					session.SetUserProperty("ChangedTemplates", changedTemplates);
				}

				foreach (string fileName in files)
				{
					// A name counts only if it is longer than four characters and ends in ".htx"
					// in any letter case: "Index.HTX" is kept, while ".htx" alone and "index.html"
					// are not. ArrayList.IndexOf uses string equality, which is case-sensitive, so
					// "a.htx" and "A.htx" are both recorded.
					if (fileName != null && fileName.Length > 4 && string.Compare(fileName, fileName.Length - 4, ".htx", 0, 4, true, CultureInfo.InvariantCulture) == 0
						&& changedTemplates.IndexOf(fileName) == -1)
					{
						changedTemplates.Add(fileName);
					}
				}
			}
		}

		//Get custom part of the configuration
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static eShopConfiguration GetCustomerConfiguration(IFusionSession session, bool working)
        {
            // Synchronized on a static method locks the ConfigurationServices type, so the five
            // synchronized workers exclude one another across all sessions. The lock is reentrant,
            // which lets GetConfiguration and _SaveConfiguration call the other workers. With no
            // session or no current user, the method returns null without any role check.
            eShopConfiguration config = null;
            if (session != null && session.CurrentUser != null)
            {
                if (!session.IsInRole("eShopAdministrator") && !session.IsInRole("Administrator"))
                {
				    throw new UnauthorizedAccessException(eShopError.Get(eShopErrorCode.AccessDenied, null, "Custom Configuration"));
                }

                // The "custom" cache holds only the published custom part, so a working request
                // bypasses it. A working result is also never stored there (see the guard below).
                if (!working)
                {
                    config = session.GetUserProperty("custom") as eShopConfiguration;
                }

                if (config == null)
                {
                    string fileName = null;
                    string workingCustomFileName = string.Format(@"{0}\eShop\Config\working.eshop.custom.config", session.CurrentUser.Homepath);
                    string customFileName = string.Format(@"{0}\eShop\Config\eShop.custom.config", session.CurrentUser.Homepath);
                    // A working request prefers the working file and falls back to
                    // eShop.custom.config. A non-working request looks only at
                    // eShop.custom.config.
                    if (working && FileUtil.FileExist(workingCustomFileName))
                    {
                        fileName = workingCustomFileName;
                    }
                    else if (FileUtil.FileExist(customFileName))
                    {
                        fileName = customFileName;
                    }
                    else //No custom setttings file - return empty configuration
                    {
                        // The empty result is not cached, so a custom file created later is picked
                        // up on the next call.
                        return (new eShopConfiguration());
                    }

                    ConfigFile<eShopConfiguration> configFile = new ConfigFile<eShopConfiguration>(fileName);
                    config = configFile.LoadConfiguration();

                    // A file that exists but does not load raises LoadFailure with the path and
                    // the loader's error text, rather than falling back to another file.
                    if (config == null)
                    {
                        throw new ApplicationException(eShopError.Get(eShopErrorCode.LoadFailure, null, fileName + ". " + configFile.Error));
                    }

                    if (!working)
                    {
                        session.SetUserProperty("custom", config);
                    }
                }
            }

            return config;
        }

        //Save Configuration
        [MethodImpl(MethodImplOptions.Synchronized)]
		private static void _SaveConfiguration(IFusionSession session, eShopConfiguration config, bool working)
        {
            // Without a session or current user, nothing is saved and the method returns normally.
            if (session != null && session.CurrentUser != null)
            {
                if (!session.IsInRole("eShopAdministrator") && !session.IsInRole("Administrator"))
                {
				    throw new UnauthorizedAccessException(eShopError.Get(eShopErrorCode.AccessDenied, null, "Custom Configuration"));
                }
				
				//Get the system configuration and subtract it from the new configuration, before saving
				//This ensures that some system settings are saved in the custom settings because they are different from the system settings
                eShopConfiguration systemConfig = GetSystemConfiguration(session);

                if (systemConfig == null)
				{
				    throw new ApplicationException(eShopError.Get(eShopErrorCode.SystemConfigurationMissing, null));
				}

                // customConfig is what goes to disk and into the "custom" cache. The full config
                // is still used below for the import-profile comparison and the restriction flag.
                eShopConfiguration customConfig = config.Diff(systemConfig);

                string path = session.CurrentUser.Homepath + @"\eShop\Config";
                string workingFilePath = path + @"\working.eshop.custom.config";
                string filePath = path + @"\eShop.custom.config";
				ConfigFile<eShopConfiguration> configFile;

                if (working)
                {
                    configFile = new ConfigFile<eShopConfiguration>(workingFilePath);
                }
                else
                {
                    configFile = new ConfigFile<eShopConfiguration>(filePath);
                    FileInfo eshopFileInfo = new FileInfo(configFile.ConfigurationFile);
                    // A backup is made only for the published file and only if it already exists.
                    // Working saves overwrite in place.
                    if (eshopFileInfo.Exists)
                    {
                        //Make backup
                        string archivePath = path + @"\Archive";
                        // The time stamp has a resolution of one second. Of two saves within the same
                        // second, the second one's backup replaces the first one's.
                        string backupFileName = archivePath + @"\" + DateTime.Now.ToString("yy.MM.dd-HH.mm.ss") + "-eShop.custom.config";
                        // A failure creating the Archive folder or copying the file aborts the
                        // save before the configuration file is touched.
                        try
                        {
                            Directory.CreateDirectory(archivePath);
                            eshopFileInfo.CopyTo(backupFileName, true);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException("Backup of previous configuration failed", ex);
                        }
                    }
                }

                // The old settings are read before the file is written and before the cache
                // entries are replaced below, or the old import profiles would be lost for the
                // comparison.
                eShopConfiguration oldConfig = working ? null : GetConfiguration(session, false);

                if (configFile.SaveConfiguration(customConfig))
                {
                    if (!working)
                    {
                        //Delete working configuration if new configuration is saved
                        FileUtil.DeleteFile(workingFilePath);

                        // The cache now holds the custom part just written. "joined" is cleared,
                        // so the next GetConfiguration rebuilds the merge from "system" and this
                        // part.
                        session.SetUserProperty("custom", customConfig);
                        session.SetUserProperty("joined", null);

                        // Old profiles come from the merged configuration read before the write;
                        // new ones come from the full config sent by the caller. The comparison
                        // runs only when both collections exist.
                        ImportProfileCollection oldImportProfiles = oldConfig.ImportProfiles;
                        ImportProfileCollection newImportProfiles = config.ImportProfiles;
                        if (oldImportProfiles != null && newImportProfiles != null)
                        {
                            //Have the import profiles changed? Then sync to ERP
                            bool refreshErp = (oldImportProfiles.Count != newImportProfiles.Count);
                            // refreshErp becomes true on a count change, on an ImportProfileNo
                            // missing from the old list, or on a renamed profile. Example: old {1
                            // "Retail", 2 "B2B"} and new {1 "Retail", 3 "B2B"} have equal counts,
                            // but number 3 is not found, so a sync is sent. A reordered list alone
                            // sends nothing.
                            foreach (ImportProfile newImportProfile in newImportProfiles)
                            {
                                bool found = false;
                                foreach (ImportProfile oldImportProfile in oldImportProfiles)
                                {
                                    if (oldImportProfile.ImportProfileNo == newImportProfile.ImportProfileNo)
                                    {
                                        if (oldImportProfile.Name != newImportProfile.Name)
                                        {
                                            refreshErp = true;
                                        }
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found) // Matching import-profile has been added
                                {
                                    refreshErp = true;
                                }
                            }

                            if (refreshErp)
                            {
                                // A temporary endpoint with a fresh GUID address sends one Task
                                // message named "SyncErpImportProfile" to "eShop.WebUser",
                                // carrying the caller's session id. The endpoint is disposed in
                                // finally, whether or not sending throws.
                                Endpoint eshopEndpoint = new Endpoint(Guid.NewGuid().ToString());
                                try
                                {
                                    IMessage refreshMessage = new Message(MessageType.Task, new MessageBody(),
                                        eshopEndpoint.Address, new Address("eShop.WebUser"), "SyncErpImportProfile", session.SessionId);

                                    // Restriction is requested if either the global or the
                                    // business integration section asks for it.
                                    refreshMessage.Body["RestrictImportProfiles"] = (config.GlobalIntegration.RestrictImportProfiles || config.BusinessIntegration.RestrictImportProfiles);

                                    eshopEndpoint.SendMessage(refreshMessage);
                                }
                                finally
                                {
                                    if (eshopEndpoint != null)
                                    {
                                        ((IDisposable)eshopEndpoint).Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // After a failed write both caches are dropped, so the next read goes back to
                    // disk. The error names the target file and the loader's error text.
                    session.SetUserProperty("custom", null);
                    session.SetUserProperty("joined", null);
                    throw new ApplicationException(eShopError.Get(eShopErrorCode.SaveFailure, null, configFile.ConfigurationFile + ". " + configFile.Error));
                }
            }
        }

		//Get System configuration - only admin users
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static eShopConfiguration GetSystemConfiguration(IFusionSession session)
        {
            // There is no fallback for the system part: eShop.system.config must load. The result
            // stays cached in "system" until SaveSystemConfiguration replaces or clears it; a
            // "reload" request does not clear it. _SaveConfiguration depends on it to compute the
            // custom part.
            eShopConfiguration config = null;
            if (session != null && session.CurrentUser != null)
            {
                if (!session.IsInRole("eShopAdministrator") && !session.IsInRole("Administrator"))
                {
				    throw new UnauthorizedAccessException(eShopError.Get(eShopErrorCode.AccessDenied, null, "System Configuration"));
                }

                config = session.GetUserProperty("system") as eShopConfiguration;

                if (config == null)
                {
                    string fileName = string.Format(@"{0}\eShop\Config\eShop.system.config", session.CurrentUser.Homepath);

                    ConfigFile<eShopConfiguration> configFile = new ConfigFile<eShopConfiguration>(fileName);
                    config = configFile.LoadConfiguration();

                    if (config == null)
                    {
                        throw new ApplicationException(eShopError.Get(eShopErrorCode.LoadFailure, null, fileName + ". " + configFile.Error));
                    }

                    session.SetUserProperty("system", config);
                }
            }

            return config;
        }

        //Save System configuration
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SaveSystemConfiguration(IFusionSession session, eShopConfiguration config)
        {
            if (session != null && session.CurrentUser != null)
            {
                if (!session.IsInRole("eShopAdministrator") && !session.IsInRole("Administrator"))
                {
				    throw new UnauthorizedAccessException(eShopError.Get(eShopErrorCode.AccessDenied, null, "System Configuration"));
                }

                // On success the saved object becomes the "system" cache and "joined" is cleared,
                // so merged views pick up the change. On failure both are cleared and the error
                // carries the path.
                string fileName = session.CurrentUser.Homepath + @"\eShop\Config\eShop.system.config";

                ConfigFile<eShopConfiguration> configFile = new ConfigFile<eShopConfiguration>(fileName);
                if (configFile.SaveConfiguration(config))
                {
                    session.SetUserProperty("system", config);
                    session.SetUserProperty("joined", null);
                }
                else
                {
                    session.SetUserProperty("system", null);
                    session.SetUserProperty("joined", null);
                    throw new ApplicationException(eShopError.Get(eShopErrorCode.SaveFailure, null, fileName + ". " + configFile.Error));
                }
            }
        }

        //Final configuration based on system and custom - customer can still be anonymous
        [MethodImpl(MethodImplOptions.Synchronized)]
		internal static eShopConfiguration GetConfiguration(IFusionSession session, bool working)
        {
            // Non-working requests reuse "joined". Working requests rebuild from the system part
            // and the working custom part every time.
            eShopConfiguration config = null;
            if (session != null && session.CurrentUser != null)
            {
                if (!session.IsInRole("eShopAdministrator") && !session.IsInRole("Administrator"))
                {
				    throw new UnauthorizedAccessException(eShopError.Get(eShopErrorCode.AccessDenied, null, "Configuration"));
                }

                if (!working)
                {
                    config = session.GetUserProperty("joined") as eShopConfiguration;
                }

                if (config == null)
                {
                    eShopConfiguration globalConfig = GetSystemConfiguration(session);
                    eShopConfiguration customConfig = GetCustomerConfiguration(session, working);

                    if (customConfig != null && globalConfig != null)
                    {
                        // The merge is applied to globalConfig.Clone(), not to globalConfig
                        // itself, which is the object held in the "system" cache.
                        config = globalConfig.Clone();
                        config.Join(customConfig);
                    }
                    else
                    {
                        config = globalConfig;
                    }

                    if (config == null)
                    {
                        return null;
                    }

                    //Fix mapping between Groups in erp and shoppingportal. If not configured in configuration use internal numbering (not output)
                    foreach (ProductGroupItem item in config.ProductGroup.ProductGroupItems)
                    {
                        // An ErpId of -1 means no mapping is configured, so the ERP number is
                        // derived from the internal id by subtracting the level's offset. Example:
                        // an intermediate group with Id 1005 and IntermediateGroupAdd 1000 gets
                        // ErpId 5; a group of any other non-sub level with Id 7 gets 7. Because
                        // this runs before caching, a cached "joined" already holds the filled
                        // ids.
                        if (item.ErpId == -1)
                        {
                            if (item.GlobalLevel == ProductGroupLevel.Intermediate)
                            {
                                item.ErpId = (item.Id - config.ProductGroup.IntermediateGroupAdd);
                            }
                            else if (item.GlobalLevel == ProductGroupLevel.Sub)
                            {
                                item.ErpId = (item.Id - config.ProductGroup.SubGroupAdd);
                            }
                            else
                            {
                                item.ErpId = item.Id;
                            }
                        }
                    }

                    // A working result is never cached. Pending template changes are folded into
                    // it instead, and if any module matched, the custom part is written to the
                    // working file at once so the next working load sees it.
                    if (!working)
                    {
                        session.SetUserProperty("joined", config);
                    }
                    else
                    {
						ICollection changedTemplates = session.GetUserProperty("ChangedTemplates") as ICollection;
						if (changedTemplates != null && changedTemplates.Count > 0) 
						{
							//Working configuration means merge, but html templates can have changed
							if (_PostTemplateChanges(session, config))
							{
								//Save working configuration because we changed it after html changes
								_SaveConfiguration(session, config, true);
							}
						}
                    }
                }
            }

            return config;
        }

		//If html templates have changed then test for changes in configuration too
		private static bool _PostTemplateChanges(IFusionSession session, eShopConfiguration config)
		{
			// Returns true if at least one changed template matched a configured HTML module.
			bool changedByServer = false;

			ArrayList changedTemplates = session.GetUserProperty("ChangedTemplates") as ArrayList;
			if (changedTemplates != null)
			{
				// The loop runs over a copy of the list, so matched names can be removed from the
				// session list during iteration. Unmatched names, and ones that fail to read or
				// parse, stay in the list for a later attempt.
				string[] templates = (string[])changedTemplates.ToArray(typeof(string));
				foreach (string template in templates)
				{
					try
					{
						if (_UpdateConfigModules(config, template))
						{
							changedTemplates.Remove(template);
							changedByServer = true;
						}
					}
					catch (Exception ex)
					{
						// Read and parse errors are only written to the console; the caller still
						// receives the overall result.
						Console.WriteLine("Cannot read/parse template " + template);
						Console.WriteLine(ex.Message);
					}
				}
			}

			return changedByServer;
		}

		//Check that configured modules are in sync with actual templates
		private static bool _UpdateConfigModules(eShopConfiguration config, string templateFile)
		{
			// The template's file name without extension is compared case-insensitively with the
			// FileName of HtmlModule implementations: "Basket.htx" matches a FileName of "basket".
			string uriPath = System.IO.Path.GetFileNameWithoutExtension(templateFile); //Filename is uri
			string template = null;

			// The reader detects the encoding from a byte order mark. A missing file leaves
			// template null.
			if (FileUtil.FileExist(templateFile))
			{
				using (StreamReader sr = new StreamReader(templateFile, true))
				{
					template = sr.ReadToEnd();
				}
			}
            
			ArrayList modules = null;

			// A module is collected at most once, even when several of its implementations match.
			foreach (Module module in config.Modules)
			{
				foreach (ModuleImplementation implementation in module.Implementations)
				{
					if (implementation.Type == ImplementationType.HtmlModule && string.Compare(implementation.FileName, uriPath, true, CultureInfo.InvariantCulture) == 0)
					{
						//Match implementation.FileName with templateFile (without extension) (Implementation uri)
						if (modules == null)
						{
							modules = new ArrayList();
						}
						modules.Add(module);
						break; //Only add module once
					}
				}
			}

			if (modules == null || modules.Count == 0)
			{
				return false; //Special case where implementation.FileName uri doesnt have any associated modules - we dont update those
			}

			// For a non-null parse result, each include tag with a "module" attribute is added to
			// every matched module that does not already list it, compared case-insensitively.
			// Entries are only added, never removed. The method returns true once any module
			// matched, whether or not an include was added.
			ScriptParser scriptParser = new ScriptParser(template);
			if (scriptParser.ParseScript() != null)
			{
				//Check if anything need to be added to configurations modules based on changed file (just check if include modules have been added in the file)
				ParsedScript script = scriptParser.ParsedScript;
				foreach (Module module in modules)
				{
					foreach (ScriptItem item in script.ScriptItems)
					{
						IncludeTagItem includeTag = item as IncludeTagItem;
						if (includeTag != null)
						{
							string includeModuleName = includeTag.Attributes["module"] as string;
							if (includeModuleName != null)
							{
								bool found = false;
								foreach (IncludeModule includeModule in module.IncludeModules)
								{
									if (string.Compare(includeModule.Module, includeModuleName, true, CultureInfo.InvariantCulture) == 0)
									{
										found = true;
										break; //Break out includeModules in implementation
									}
								}

								if (!found)
								{
									// The new entry carries only the module name; its second
									// argument is null.
									IncludeModule newIncludeModule = new IncludeModule(includeModuleName, null);
									module.IncludeModules.Add(newIncludeModule); //Add new include module
									Console.WriteLine("Added include module: " + includeTag.Name + " - " + includeModuleName);
								}
							}
						}
					}
				}
			}
			//This means that an include has been removed manually, we just leave it as is in the config

			return true;
		}

    }
}

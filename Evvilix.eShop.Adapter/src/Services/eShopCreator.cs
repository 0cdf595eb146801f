/*
 * Sets up or upgrades one eShop client by checking the request parameters and then sending a chain
 * of messages to the user, file, authentication, system and product services, along with local
 * folder copies and database work. FetchParameters must run first, because it fills almost every
 * field that later steps read. ExistsUser or CreateUser must run before any folder, config or
 * database step, since only they set the client, config, license and model paths from the user's
 * home path. Each step returns false after putting an error into the caller's response. The
 * created flags record what Cleanup must undo, and Report collects the text that SaveReport writes
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Admin;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Adapter.Services
{
    /// <summary>
    /// Holds all state for one setup or upgrade run. Paths, cached tables and created flags are set
    /// during the run and never reset, so each client needs its own instance.
    /// </summary>
    internal class eShopCreator
    {
        /// <summary>
        /// Taken from the name parameter, or built from the ERP company. It feeds the repository
        /// name, the user id, the default database name and owner, and the site name.
        /// </summary>
        public string ClientName;
        /// <summary>
        /// Most branches compare against the exact strings Global and Business. Any other non-empty
        /// value passes FetchParameters but leaves the ERP-specific settings, roles and company
        /// unset.
        /// </summary>
        public string ErpSystem;

        /// <summary>
        /// Always eShop.{ClientName}, the same text as _repository. It names the service user in
        /// every user-service request, and ExistsUser matches it without regard to case.
        /// </summary>
        public string UserId;
        private string _adapterHomePath;
        private string _businessCompany;
        private string _businessDbLogin;
        private string _businessDbName;
        private string _businessDbOwner;
        private string _businessDbProvider;
        private string _businessDbServer;
        /// <summary>
        /// Set only when this run made the folder itself. Cleanup then deletes the folder; a folder
        /// that already existed is never removed.
        /// </summary>
        private bool _clientFolderCreated;
        /// <summary>
        /// Set only by ExistsUser or CreateUser, to the user's home path plus \eShop. It stays null
        /// until then, so folder, config, database and report steps depend on one of them running
        /// first.
        /// </summary>
        private string _clientPath;
        private string _configPath;
        private bool _databaseCreated;

        /// <summary>
        /// Resolved only in the Business branch. It falls back to the shared connection password,
        /// or to an empty string, so the saved Business connection never gets a null password.
        /// </summary>
        private string _dbBusinessPassword;
        private string _dbConnectionLogin;
        private string _dbConnectionName;
        private string _dbConnectionPassword;
        private string _dbConnectionServer;
        /// <summary>
        /// Filled by ImportProductGroups and copied into the custom config by CreateEshopConfig.
        /// The import must therefore come before config creation, or the config gets a null product
        /// group.
        /// </summary>
        private ProductGroup _erpProductGroup;
        /// <summary>
        /// Loaded once by ExistsFilearea through GetRepositoryInfo and not refreshed. File areas
        /// created or deleted later in the same run are not seen in it.
        /// </summary>
        private DataTable _fileareaTable;
        private string _globalCompany;
        private string _globalDbLogin;
        private string _globalDbName;
        private string _globalDbOwner;
        private string _globalDbPassword;
        private string _globalDbProvider;
        private string _globalDbServer;
        private string _globalLogin;
        private string _globalPassword;
        private string _globalServer;
        private string _licensePath;
        private string _modelpath;
        private Address _myAddress;
        private Endpoint _myEndpoint;
        /// <summary>
        /// eShop.{ClientName}. It is the repository name sent to the file service and is also
        /// returned to the caller.
        /// </summary>
        private string _repository;
        private bool _repositoryCreated;
        /// <summary>
        /// A relative path, so it resolves against the process's working directory.
        /// CreateRepository uses it for the existence check and Cleanup uses it for deletion.
        /// </summary>
        private string _repositoryPath;
        /// <summary>
        /// The caller's session, used for service requests up to logon. Requests made after
        /// LogonNewUser use _userSessionId instead.
        /// </summary>
        private string _sessionId;
        private string _url;
        private bool _userCreated;
        private string _userPassword;
        /// <summary>
        /// Session of the newly created user, set by LogonNewUser. StartScheduler,
        /// ImportProductGroups and ExportProfilesToErp send with it, so they must follow a
        /// successful logon.
        /// </summary>
        private string _userSessionId;
        /// <summary>
        /// User list cached by ExistsUser on first use. If loading fails it stays null, so the next
        /// ExistsUser call tries again.
        /// </summary>
        private DataTable _usersTable;
        private string _evvilixDbLogin;
        private string _evvilixDbName;
        private string _evvilixDbPassword;
        private string _evvilixDbProvider;
        private string _evvilixDbServer;
        /// <summary>
        /// Owner of the client database, derived from ClientName unless zpiderowner is given. The
        /// same value is used to create, drop and connect to the database and becomes the login of
        /// the eShopDatabase connection.
        /// </summary>
        private string _evvilixOwner;
        /// <summary>
        /// Either supplied or generated in FetchParameters. UpgradeDatabase may overwrite it with
        /// the password stored in the existing eShopDatabase connection.
        /// </summary>
        private string _evvilixOwnerPassword;

        public string FullName { get; private set; }

        public string AdminEmail { get; private set; }

        public string EvvilixStoreEmail { get; private set; }

        public string EvvilixStoreName { get; private set; }

        public string EvvilixAdminPassword { get; private set; }

        /// <summary>
        /// Reads and checks the request, applies defaults and derives names. It returns false with
        /// the error already set on response at the first missing required value. Order matters
        /// because later defaults read earlier ones. dbconnectionserver defaults the zpider server,
        /// and that in turn defaults the Global and Business servers. The client name must exist
        /// before the database name, owner, repository and user id are built from it. The client
        /// and repository are written into response here, even though later steps can still fail.
        /// </summary>
        public bool FetchParameters(IMessage request, IMessage response, Endpoint myendpoint, Address myaddress,
            string adapterhomepath)
        {
            _myEndpoint = myendpoint;
            _myAddress = myaddress;
            _adapterHomePath = adapterhomepath;

            // The as operator gives null for a missing or non-string value, so these five values
            // are optional at this point. They are only used later by CreateEshopConfig and
            // CreateDatabase.
            FullName = request.Body["fullname"] as string;
            AdminEmail = request.Body["email"] as string;
            EvvilixStoreEmail = request.Body["storeemail"] as string;
            EvvilixStoreName = request.Body["storename"] as string;
            EvvilixAdminPassword = request.Body["adminpassword"] as string;

            // The direct cast throws if the body holds a non-string value. A null or empty value
            // is reported as a missing input parameter naming erp.
            ErpSystem = (string)request.Body["erp"];
            if (string.IsNullOrEmpty(ErpSystem))
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.MissingInputParameter, "erp");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Required. CreateEshopConfig later splits it on commas, so several site addresses can
            // come in one value, and CreateUser stores it whole in the eShop connection.
            _url = (string)request.Body["url"];
            if (string.IsNullOrEmpty(_url))
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.MissingInputParameter, "url");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Defaults to localhost and becomes the fallback for the zpider, Global and Business
            // database servers, so it has to be read before them.
            _dbConnectionServer = (string)request.Body["dbconnectionserver"];
            if (string.IsNullOrEmpty(_dbConnectionServer))
            {
                _dbConnectionServer = "localhost";
            }

            // These three may stay null. They only serve as fallbacks for the Global and Business
            // settings below.
            _dbConnectionName = (string)request.Body["dbconnectionname"];
            _dbConnectionPassword = (string)request.Body["dbconnectionpassword"];
            _dbConnectionLogin = (string)request.Body["dbconnectionlogin"];

            _evvilixDbServer = (string)request.Body["zpiderdbserver"];
            if (string.IsNullOrEmpty(_evvilixDbServer))
            {
                _evvilixDbServer = _dbConnectionServer;
            }

            // An empty value defaults to MSSQL. Any other value, including lower-case mssql,
            // fails, because the comparison is case-sensitive.
            _evvilixDbProvider = (string)request.Body["zpiderdbprovider"];
            if (string.IsNullOrEmpty(_evvilixDbProvider))
            {
                _evvilixDbProvider = "MSSQL";
            }
            else
            {
                if (_evvilixDbProvider != "MSSQL")
                {
                    var msg = FusionTexts.SetError(response, FusionErrorCode.InvalidDatabaseProvider,
                        $"The zpiderdbprovider {_evvilixDbProvider}");
                    Console.WriteLine(msg);
                    Logging.Log(LogContent.Error, msg);
                    return false;
                }
            }


            // Used as SaLogin by Admin when the database is created, upgraded or dropped.
            _evvilixDbLogin = (string)request.Body["zpiderdblogin"];
            if (string.IsNullOrEmpty(_evvilixDbLogin))
            {
                _evvilixDbLogin = "sa";
            }

            // May remain null. It is passed unchanged to Admin in the create, upgrade and drop
            // paths.
            _evvilixDbPassword = (string)request.Body["zpiderdbpassword"];

            // A missing owner password is generated, so the owner always has one. SaveDbConnection
            // stores it in the eShopDatabase connection, which is where UpgradeDatabase finds it
            // again.
            _evvilixOwnerPassword = (string)request.Body["zpiderownerpassword"];
            if (string.IsNullOrEmpty(_evvilixOwnerPassword))
            {
                // Generate a random password
                _evvilixOwnerPassword = RandomPassword.Generate(20);
            }

            // Get global db-parameters and authentication parameters
            if (ErpSystem == "Global")
            {
                // Global branch. The server defaults to localhost, while company and login are
                // required and fail with MissingOptionalParameters.
                _globalServer = (string)request.Body["globalserver"];
                if (string.IsNullOrEmpty(_globalServer))
                {
                    _globalServer = "localhost"; // Default server for Global users
                }

                _globalCompany = (string)request.Body["globalcompany"];
                if (string.IsNullOrEmpty(_globalCompany))
                {
                    var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters, "globalcompany");
                    Console.WriteLine(msg);
                    Logging.Log(LogContent.Error, msg);
                    return false;
                }

                _globalLogin = (string)request.Body["globallogin"];
                if (string.IsNullOrEmpty(_globalLogin))
                {
                    var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters, "globallogin");
                    Console.WriteLine(msg);
                    Logging.Log(LogContent.Error, msg);
                    return false;
                }

                // May stay null. It is stored unchanged in the Vaf connection by
                // SaveGlobalConnections.
                _globalPassword = (string)request.Body["globalpassword"];

                _globalDbServer = (string)request.Body["globaldbserver"];
                if (string.IsNullOrEmpty(_globalDbServer))
                {
                    _globalDbServer = _dbConnectionServer;
                }

                // Falls back to dbconnectionname and fails only when both are empty.
                _globalDbName = (string)request.Body["globaldbname"];
                if (string.IsNullOrEmpty(_globalDbName))
                {
                    _globalDbName = _dbConnectionName;
                    if (string.IsNullOrEmpty(_globalDbName))
                    {
                        // Return message (Error) dbconnectionname or globaldbname was not provided.
                        var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters,
                            "dbconnectionname or globaldbname");
                        Console.WriteLine(msg);
                        Logging.Log(LogContent.Error, msg);
                        return false;
                    }
                }

                // Defaults to the already checked zpider provider, so it is MSSQL unless given
                // otherwise.
                _globalDbProvider = (string)request.Body["globaldbprovider"];
                if (string.IsNullOrEmpty(_globalDbProvider))
                {
                    _globalDbProvider = _evvilixDbProvider;
                }

                // The owner defaults to the Global company and is then reduced to letters, digits
                // and underscores.
                _globalDbOwner = (string)request.Body["globaldbowner"];
                if (string.IsNullOrEmpty(_globalDbOwner))
                {
                    _globalDbOwner = _globalCompany;
                }

                // Removes every character outside A-Z, a-z, 0-9 and underscore. For example, Shop
                // 1-A becomes Shop1A.
                _globalDbOwner = Regex.Replace(_globalDbOwner, "[^A-Za-z0-9_]", "");

                // Falls back to dbconnectionlogin; the call fails only when both are empty.
                _globalDbLogin = (string)request.Body["globaldblogin"];
                if (string.IsNullOrEmpty(_globalDbLogin))
                {
                    _globalDbLogin = _dbConnectionLogin;
                    if (string.IsNullOrEmpty(_globalDbLogin))
                    {
                        // Return message (Error) dbconnectionlogin or globallogin was not provided.
                        var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters,
                            "dbconnectionlogin or globallogin");
                        Console.WriteLine(msg);
                        Logging.Log(LogContent.Error, msg);
                        return false;
                    }
                }

                // May end up null when neither globaldbpassword nor dbconnectionpassword is given.
                _globalDbPassword = (string)request.Body["globaldbpassword"];
                if (string.IsNullOrEmpty(_globalDbPassword))
                {
                    _globalDbPassword = _dbConnectionPassword;
                }
            }
            else
            {
                // Business branch. Its server, name and login each fall back to the shared
                // dbconnection values, while provider, company and owner get fixed or derived
                // defaults.
                if (ErpSystem == "Business")
                {
                    _businessDbServer = (string)request.Body["businessdbserver"];
                    if (string.IsNullOrEmpty(_businessDbServer))
                    {
                        _businessDbServer = _dbConnectionServer;
                        if (_dbConnectionServer == null || _dbConnectionServer.Length == 0)
                        {
                            // Return message (Error) dbconnectionserver or businessdbserver was not provided.
                            var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters,
                                "dbconnectionserver or businessdbserver");
                            Console.WriteLine(msg);
                            Logging.Log(LogContent.Error, msg);
                            return false;
                        }
                    }

                    // Falls back to dbconnectionname and fails only when both are empty.
                    _businessDbName = (string)request.Body["businessdbname"];
                    if (string.IsNullOrEmpty(_businessDbName))
                    {
                        _businessDbName = _dbConnectionName;
                        if (string.IsNullOrEmpty(_dbConnectionName))
                        {
                            // Return message (Error) businessdbname or dbconnectionname was not provided.
                            var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters,
                                "businessdbname or dbconnectionname");
                            Console.WriteLine(msg);
                            Logging.Log(LogContent.Error, msg);
                            return false;
                        }
                    }

                    _businessDbProvider = (string)request.Body["businessdbprovider"];
                    if (string.IsNullOrEmpty(_businessDbProvider))
                    {
                        _businessDbProvider = "MSSQL";
                    }

                    // Company defaults to the database name, and ClientName may be derived from it
                    // below.
                    _businessCompany = (string)request.Body["businesscompany"];
                    if (string.IsNullOrEmpty(_businessCompany))
                    {
                        _businessCompany = _businessDbName;
                    }

                    // Defaults to the dbo schema owner.
                    _businessDbOwner = (string)request.Body["businessdbowner"];
                    if (string.IsNullOrEmpty(_businessDbOwner))
                    {
                        _businessDbOwner = "dbo";
                    }

                    // Falls back to dbconnectionlogin and fails only when both are empty.
                    _businessDbLogin = (string)request.Body["businessdblogin"];
                    if (string.IsNullOrEmpty(_businessDbLogin))
                    {
                        _businessDbLogin = _dbConnectionLogin;
                        if (string.IsNullOrEmpty(_businessDbLogin))
                        {
                            // Return message (Error) businessdblogin was not provided.
                            var msg = FusionTexts.SetError(response, FusionErrorCode.MissingOptionalParameters,
                                "businessdblogin");
                            Console.WriteLine(msg);
                            Logging.Log(LogContent.Error, msg);
                            return false;
                        }
                    }

                    // The request key is businesspassword, not businessdbpassword.
                    _dbBusinessPassword = (string)request.Body["businesspassword"];
                    if (string.IsNullOrEmpty(_dbBusinessPassword))
                    {
                        _dbBusinessPassword = _dbConnectionPassword ?? "";
                    }
                }
            }

            // By default the user name is the client name
            ClientName = (string)request.Body["name"];
            if (string.IsNullOrEmpty(ClientName))
            {
                if (ErpSystem == "Business")
                {
                    ClientName = $"Z{_businessCompany}";
                }
                else
                {
                    if (ErpSystem == "Global")
                    {
                        ClientName = $"Z{_globalCompany}";
                    }
                }

                ClientName = Regex.Replace(ClientName, "[^A-Za-z0-9_]", "_");
            }

            // The client name becomes part of folder names, so it must be a single valid file name.
            if (ClientName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                var msg = eShopError.SetError(response, eShopErrorCode.CreateEshopNotPerformed,
                    $"Invalid client name {ClientName}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // As the client name becomes part of the database-name, it cannot be longer than the maximum length of a database-name.
            if (ClientName.Length > 50)
            {
                // Truncation happens after the file-name check, so a 60-character name keeps only
                // its first 50 characters. Two names that share those 50 characters get the same
                // repository path, and CreateRepository reports the second as already in use.
                ClientName = ClientName.Substring(0, 50);
            }

            // Written here so the caller sees the final, possibly shortened name.
            response.Body["client"] = ClientName; // Return in the response

            // The database name defaults to the client name.
            _evvilixDbName = (string)request.Body["zpiderdbname"];
            if (string.IsNullOrEmpty(_evvilixDbName))
            {
                _evvilixDbName = $"{ClientName}";
            }

            // Owner default: a client name that already starts with upper-case Z is used as is,
            // otherwise a lower-case z is prepended. ZShop stays ZShop and Shop becomes zShop. The
            // test is case-sensitive, so zShop becomes zzShop.
            _evvilixOwner = (string)request.Body["zpiderowner"];
            if (string.IsNullOrEmpty(_evvilixOwner))
            {
                if (ClientName.StartsWith("Z"))
                {
                    _evvilixOwner = ClientName;
                }
                else
                {
                    _evvilixOwner = "z" + ClientName;
                }
            }

            _repository = $"eShop.{ClientName}";
            response.Body["repository"] = _repository; // Return in the response

            // Relative folder under Docs whose presence CreateRepository treats as an existing
            // repository.
            _repositoryPath = $".\\Docs\\eShop.{ClientName}.repository";

            // Kept for all service requests made before the new user logs on.
            _sessionId = request.Head.SessionId;

            UserId = $"eShop.{ClientName}";

            return true;
        }

        /// <summary>
        /// Creates the client, Config and License folders and copies the model config, system
        /// config and license file into them from the adapter home. It refuses to run when the
        /// client folder already exists, so an existing client is never overwritten.
        /// _clientFolderCreated is set right after the first directory is made, so Cleanup removes
        /// the folder even if a later step here fails. It needs the paths set by ExistsUser or
        /// CreateUser.
        /// </summary>
        public bool CreateClientFolder(IMessage response)
        {
            if (Directory.Exists(_clientPath))
            {
                // The ClientName is already in use.
                var msg = eShopError.SetError(response, eShopErrorCode.NameAlreadyInUse, $"client {ClientName}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }


            try
            {
                Directory.CreateDirectory(_clientPath);
                _clientFolderCreated = true;
            }
            catch (Exception ex)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, $"ClientPath : {ex.Message}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            try
            {
                // Config and License sit inside the client folder. A failure from here on leaves a
                // partial folder, which Cleanup deletes because the flag is already set.
                Directory.CreateDirectory(_configPath);
            }
            catch (Exception ex)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, $"ClientPath : {ex.Message}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            try
            {
                Directory.CreateDirectory(_licensePath);
            }
            catch (Exception ex)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, $"LicensePath : {ex.Message}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy database.model.config from eShop-Adapter to ClientPath.
            var path = $"{_adapterHomePath}\\Config\\eShop.database.model.config";
            try
            {
                // The copy overwrites any existing file. CreateDatabase, UpgradeDatabase and
                // Cleanup load the model from this copy, not from the adapter home.
                File.Copy(path, _modelpath, true);
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy eshop.database.model.config)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy system.config from eShop-Adapter to ClientPath
            path = $"{_adapterHomePath}\\Config\\eShop.system.config";
            // CreateEshopConfig later loads this copy as the base for the client's custom config.
            var pathTo = $"{_configPath}\\eShop.system.config";
            try
            {
                File.Copy(path, pathTo, true);
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy eshop.system.config)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy evvilix.zlic from eShop-Adapter to ClientPath
            path = $"{_adapterHomePath}\\License\\evvilix.zlic";
            // The license is copied unconditionally here, unlike in UpgradeClientFolder.
            pathTo = $"{_licensePath}\\evvilix.zlic";
            try
            {
                File.Copy(path, pathTo, true);
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy evvilix.zlic)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Upgrade counterpart to CreateClientFolder: it does not require a new folder and always
        /// refreshes the model and system configs. It copies the license only when the client has
        /// none, so the client's own license file is kept. CreateDirectory on an existing License
        /// folder does nothing, so it runs every time.
        /// </summary>
        public bool UpgradeClientFolder(IMessage response)
        {
            try
            {
                Directory.CreateDirectory(_licensePath);
            }
            catch (Exception ex)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, $"LicensePath : {ex.Message}");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy database.model.config from eShop-Adapter to ClientPath.
            var path = $"{_adapterHomePath}\\Config\\eShop.database.model.config";
            try
            {
                File.Copy(path, _modelpath, true);
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy eshop.database.model.config)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy system.config from eShop-Adapter to ClientPath
            path = $"{_adapterHomePath}\\Config\\eShop.system.config";
            var pathTo = $"{_configPath}\\eShop.system.config";
            try
            {
                File.Copy(path, pathTo, true);
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy eshop.system.config)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Copy evvilix.zlic from eShop-Adapter to ClientPath
            path = $"{_adapterHomePath}\\License\\evvilix.zlic";
            pathTo = $"{_licensePath}\\evvilix.zlic";
            try
            {
                // An existing license is left in place; only a missing one is filled from the
                // adapter home.
                if (!File.Exists(pathTo))
                {
                    File.Copy(path, pathTo, true);
                }
            }
            catch
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "ClientPath (could not copy evvilix.zlic)");
                Console.WriteLine(msg);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Meaningful only after _clientPath has been set by ExistsUser or CreateUser.
        /// </summary>
        public bool ExistsClientFolder()
        {
            return Directory.Exists(_clientPath);
        }

        /// <summary>
        /// Collects progress text from the user, task, database and template steps. Most steps use
        /// Append without a line break, and SaveReport writes the whole buffer at once.
        /// </summary>
        public readonly StringBuilder Report = new StringBuilder();

        #region Repository

        /// <summary>
        /// Checks the local repository folder first, then asks the file service to create the
        /// repository with a description and creator, waiting up to 5000 ms. Only a reply with
        /// error code 0 sets _repositoryCreated, which tells Cleanup to delete _repositoryPath. A
        /// missing reply and a service error both become RepositoryCreationFailed, and the
        /// service's own message is not copied.
        /// </summary>
        public bool CreateRepository(IMessage response, string createdBy)
        {
            // Check if the repository already exists. No need to bother Fusion if we can't create the repository dir.
            if (Directory.Exists(_repositoryPath))
            {
                var msg = eShopError.SetError(response, eShopErrorCode.NameAlreadyInUse,
                    $"client {ClientName} repository");
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            // Tell the Fusion.Files-Adapter to create a new local repository
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "CreateRepository"}
            };
            // The repository name is eShop.{ClientName}, matching the folder name checked above
            // apart from its .repository suffix.
            request.Body["repository"] = _repository;
            request.Body["description"] = $"The eShop repository for the {ClientName} client.";
            request.Body["createdby"] = createdBy;

            // A null reply is handled as a failure, the same way as a non-zero error code.
            IMessage resp = _myEndpoint.SendMessage(request, 5000);
            if ((resp == null) || (resp.Head.ErrorCode != 0))
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.RepositoryCreationFailed);
                Logging.Log(LogContent.Error, msg);
                return false;
            }

            _repositoryCreated = true;
            return true;
        }

        /// <summary>
        /// Checks only the local folder; the file service is not asked.
        /// </summary>
        public bool ExistsRepository()
        {
            return Directory.Exists(_repositoryPath);
        }

        /// <summary>
        /// Asks the file service to create a named area in this client's repository, forwarding
        /// keepversions and keepdeleted as booleans. Unlike CreateRepository, a service error is
        /// copied into response unchanged, and only a missing reply becomes
        /// RepositoryCreationFailed. The cached file-area table is not updated.
        /// </summary>
        public bool CreateFilearea(IMessage response, string fileareaName, bool keepversions, bool keepdeleted)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "CreateFilearea"}
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = fileareaName;
            request.Body["keepversions"] = keepversions;
            request.Body["keepdeleted"] = keepdeleted;

            IMessage resp = _myEndpoint.SendMessage(request, 5000);
            if ((resp == null) || (resp.Head.ErrorCode != 0))
            {
                if (resp != null)
                {
                    response.Head.ErrorCode = resp.Head.ErrorCode;
                    response.Head.ErrorMessage = resp.Head.ErrorMessage;
                }
                else
                {
                    var msg = FusionTexts.SetError(response, FusionErrorCode.RepositoryCreationFailed);
                    Logging.Log(LogContent.Error, msg);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        ///     Get the repository list and get the file areas of the current repository.
        /// </summary>
        public bool GetRepositoryInfo()
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "GetRepositoryInfo"}
            };
            request.Body["repository"] = _repository;

            // The reply's error code is not checked. Success depends only on a fileareas DataTable
            // being present, and that table becomes the cache used by ExistsFilearea.
            IMessage response = _myEndpoint.SendMessage(request, 5000);
            if (response != null)
            {
                var files = response.Body["fileareas"] as DataTable;
                if (files != null)
                {
                    _fileareaTable = files;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region User

        /// <summary>
        ///     Sends a GetUserList to the Fusion.User-service
        /// </summary>
        private bool GetUserList()
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "GetUsers"}
            };

            // As with GetRepositoryInfo, success depends only on a users DataTable being present
            // in the reply, not on its error code.
            IMessage response = _myEndpoint.SendMessage(request, 5000);
            if (response != null)
            {
                var userList = response.Body["users"] as DataTable;
                if (userList != null)
                {
                    _usersTable = userList;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up UserId in the user list, loading it once. On a match it also sets _clientPath
        /// and the config, license and model paths from that row's Homepath, so upgrade flows call
        /// it before any folder or database step.
        /// </summary>
        public bool ExistsUser()
        {
            if (_usersTable == null)
            {
                GetUserList();
            }

            if (_usersTable != null)
            {
                foreach (DataRow row in _usersTable.Rows)
                {
                    // Case-insensitive, culture-invariant comparison, so ESHOP.ZSHOP matches
                    // eShop.ZShop.
                    if (string.Compare((string)row["UserId"], UserId, true, CultureInfo.InvariantCulture) == 0)
                    {
                        // For a home path H the paths become H\eShop, H\eShop\Config,
                        // H\eShop\License and H\eShop\Config\eShop.database.model.config.
                        // CreateUser builds the same layout.
                        _clientPath = $"{row["Homepath"] as string}\\eShop";

                        _configPath = $"{_clientPath}\\Config";
                        _licensePath = $"{_clientPath}\\License";
                        _modelpath = $"{_configPath}\\eShop.database.model.config";

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the user service to invalidate UserId. Returns true only when a reply arrives with
        /// error code 0, and writes no error anywhere.
        /// </summary>
        public bool InvalidateUser()
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "InvalidateUser"}
            };
            request.Body["userid"] = UserId;

            IMessage response = _myEndpoint.SendMessage(request, 5000);
            return response != null && response.Head.ErrorCode == 0;
        }

        /// <summary>
        /// Returns the user's connections under the given parent. It returns null when there is no
        /// reply or no connections collection; the reply's error code is not checked.
        /// </summary>
        private ICollection GetConnections(string parent)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "GetConnections"}
            };
            request.Body["userid"] = UserId;
            request.Body["parent"] = parent;

            IMessage response = _myEndpoint.SendMessage(request, 5000);
            if (response != null)
            {
                var list = response.Body["connections"] as ICollection;
                if (list != null)
                {
                    return list;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the name column, ignoring case, against the cached file-area table, loading it
        /// on first use. If loading fails the area is reported as absent, the same result as a real
        /// absence.
        /// </summary>
        public bool ExistsFilearea(string filearea)
        {
            if (_fileareaTable == null)
            {
                if (!GetRepositoryInfo())
                {
                    return false;
                }
            }

            return _fileareaTable != null &&
                   _fileareaTable.Rows.Cast<DataRow>().Any(row =>
                       string.Equals(row["name"] as string, filearea, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Waits up to 300000 ms, five minutes, much longer than the other file-service calls. The
        /// cached _fileareaTable is not changed, so a later ExistsFilearea in the same run can
        /// still find the deleted name.
        /// </summary>
        public bool DeleteFilearea(string filearea)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "DeleteFilearea"}
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = filearea;

            IMessage response = _myEndpoint.SendMessage(request, 300000);
            return response != null && response.Head.ErrorCode == 0;
        }

        /// <summary>
        /// Creates the service user with a newly generated password, ERP-specific roles and two
        /// root connections, one to this adapter and one to the ERP system. On success it sets
        /// _userCreated for Cleanup and takes the client paths from the first row of the returned
        /// users table, which the folder and database steps need. The password is kept in
        /// _userPassword for LogonNewUser.
        /// </summary>
        public bool CreateUser(IMessage response)
        {
            // Set up the super usesr
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "SaveUser"}
            };


            _userPassword = RandomPassword.Generate(20);

            request.Body["userid"] = UserId;
            request.Body["password"] = _userPassword;
            // Roles are set only for exactly Global or Business; for any other ERP value no roles
            // key is sent.
            if (ErpSystem == "Global")
            {
                request.Body["roles"] = "eShopAdministrator,DocsWriter,GlobalReader,GlobalWriter";
            }
            else
            {
                if (ErpSystem == "Business")
                {
                    request.Body["roles"] = "eShopAdministrator,DocsWriter,BusinessReader,BusinessWriter";
                }
            }

            // The credentials go into the caller's response before the save is attempted, so they
            // are present even when the save then fails.
            if (response != null)
            {
                response.Body["userid"] = UserId;
                response.Body["password"] = _userPassword;
            }

            // Add Root connections with url to this eShop client
            var eShopCon = new ConnectionConfiguration
            {
                Name = "eShop",
                Type = "eShop",
                Description = "The root connection to the eShop Adapter itself",
                Adapter = "eShop",
                Company = ClientName
            };
            // The full url value is stored, including every comma-separated part.
            eShopCon.Props["url"] = new Property("url", _url);

            var server = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            eShopCon.Props["versionno"] = new Property("versionno",
                $"v.{server.FileMajorPart}.{server.FileMinorPart}.{server.FileBuildPart}");

            // Name, Type and Adapter all equal the ERP value. UpgradeUser later picks the eShop
            // connection by its Type, so the two root connections stay apart.
            var erpcon = new ConnectionConfiguration
            {
                Name = ErpSystem,
                Type = ErpSystem,
                Description = "The root connection to the Erp system",
                Adapter = ErpSystem
            };
            if (ErpSystem == "Business")
            {
                erpcon.Company = _businessCompany;
            }
            else
            {
                if (ErpSystem == "Global")
                {
                    erpcon.Company = _globalCompany;
                }
            }

            // Both root connections go in one object array with the SaveUser request, so user and
            // connections are created together.
            request.Body["connections"] = new object[] {eShopCon, erpcon};

            IMessage myresponse = _myEndpoint.SendMessage(request, 5000);
            if ((myresponse == null) || (myresponse.Head.ErrorCode != 0))
            {
                if (myresponse != null)
                {
                    response.Head.ErrorCode = myresponse.Head.ErrorCode;
                    response.Head.ErrorMessage = myresponse.Head.ErrorMessage;
                    Logging.Log(LogContent.Error, "Error in Create Fusion User - timed out");
                    Report.Append("Error in Create Fusion User - timed out");
                }
                else
                {
                    var msg = FusionTexts.SetError(response, FusionErrorCode.IOException,
                        "Fusion User");
                    Logging.Log(LogContent.Error, msg);
                    Report.Append("Error in Create Fusion User: " + msg);
                }

                return false;
            }

            _userCreated = true;
            Report.Append($"Fusion User {UserId} created");

            // Only the first returned row is used. When the reply has no users table or no rows,
            // _clientPath keeps its previous value, which may be null.
            var users = myresponse.Body["users"] as DataTable;
            if (users != null)
            {
                if (users.Rows.Count > 0)
                {
                    _clientPath = $"{users.Rows[0]["Homepath"]}\\eShop";

                    _configPath = $"{_clientPath}\\Config";
                    _licensePath = $"{_clientPath}\\License";
                    _modelpath = $"{_configPath}\\eShop.database.model.config";
                }
            }

            return true;
        }


        /// <summary>
        /// Resets the existing user's password through ChangePassword and returns the new
        /// credentials. As a best-effort second step, it fetches the user's connections with the
        /// passed session, finds the eShop connection and saves it again with the current version
        /// number. Errors in that second step are swallowed, so the method returns true once the
        /// password change succeeded. A password-change error is copied into response, and a
        /// missing reply is reported as TimedOutError.
        /// </summary>
        public bool UpgradeUser(IMessage response, IFusionSession session)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "ChangePassword"}
            };

            _userPassword = RandomPassword.Generate(20);

            // This request uses the UserName and NewPassword keys, not the userid key used by
            // other user-service calls.
            request.Body["UserName"] = UserId;
            request.Body["NewPassword"] = _userPassword;

            IMessage myresponse = _myEndpoint.SendMessage(request, 5000);
            if (myresponse != null)
            {
                if (myresponse.Head.ErrorCode == 0)
                {
                    response.Body["userid"] = UserId;
                    response.Body["password"] = _userPassword;

                    // Update version number in connection, but it should not create problem if it fails
                    ConnectionConfiguration con = null;
                    try
                    {
                        // Get connections
                        var request2 = new Message(MessageType.Request, new MessageBody(),
                            _myAddress,
                            new Address("Fusion.User"))
                        {
                            Head = { SessionId = session.SessionId, Method = "GetConnections" }
                        };
                        var rb = new MessageBody();
                        rb["userid"] = UserId;
                        request2.Body = rb;

                        var resp2 = _myEndpoint.SendMessage(request2, 2000);
                        if (resp2 != null)
                        {
                            if (resp2.Head.ErrorCode == 0)
                            {
                                var cons = resp2.Body["connections"] as ICollection;
                                if (cons != null)
                                {
                                    // If several connections have type eShop, the last one in the
                                    // collection is kept.
                                    foreach (ConnectionConfiguration conHold in cons)
                                    {
                                        if ((conHold.Type != "Business") && (conHold.Type != "Global") &&
                                            (conHold.Type == "eShop"))
                                        {
                                            con = conHold;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Don't return here - just continue to update with new password
                    }

                    if (con != null)
                    {
                        try
                        {
                            //Update connection
                            var server = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                            // Same version format as in CreateUser. The fetched connection object
                            // is changed and then sent back as it is.
                            con.Props["versionno"] = new Property("versionno",
                                $"v.{server.FileMajorPart}.{server.FileMinorPart}.{server.FileBuildPart}");

                            Message request1 = new Message(MessageType.Request,
                                new MessageBody(),
                                _myAddress,
                                new Address("Fusion.User")) { Head = { SessionId = _sessionId, Method = "SaveConnections" } };
                            request1.Body["userid"] = UserId;
                            request1.Body["connections"] = con;
                            // An empty parent is sent here, while SaveConnection callers pass
                            // eShop, Business or Global.
                            request1.Body["parent"] = "";

                            IMessage resp = _myEndpoint.SendMessage(request1, 5000);
                            if ((resp != null) && (resp.Head.ErrorCode == 0))
                            {
                                response.Body["userid"] = UserId;
                                response.Body["password"] = _userPassword;
                            }
                        }
                        catch
                        {
                            // Don't change anything - we have successfully updated the user so it is ok.
                        }
                    }

                    return true;
                }

                response.Head.ErrorCode = myresponse.Head.ErrorCode;
                response.Head.ErrorMessage = myresponse.Head.ErrorMessage;

                return false;
            }

            // Error - no response
            string message2 = FusionTexts.SetError(response, FusionErrorCode.TimedOutError,
                "No response from Upgrade eShop user.");
            Logging.Log(LogContent.Error, message2);
            return false;
        }

        #endregion

        #region Database

        /// <summary>
        /// Asks the user service to set up connections for the given user id, which may differ from
        /// UserId. SameThread is set and the wait is 60000 ms. A missing reply is always passed to
        /// FusionTexts.SetError as TimedOutError, while a service error is copied only when a
        /// response object was given.
        /// </summary>
        public bool SetupConnections(IMessage response, string userid)
        {
            // Use the new created user
            Message request2 = new Message(MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")) { Head = { SessionId = _sessionId, Method = "SetupConnections" } };
            request2.Body["userid"] = userid;
            // Set on this request and on the scheduled-task request; both also wait a full minute.
            request2.Head.SameThread = true;
            var resp = _myEndpoint.SendMessage(request2, 60000);
            if (resp == null)
            {
                var message = FusionTexts.SetError(response, FusionErrorCode.TimedOutError, "Could not setup connections.");
                Logging.Log(LogContent.Error, message);
                return false;
            }

            if (resp.Head.ErrorCode != 0)
            {
                if (response != null)
                {
                    response.Head.ErrorCode = resp.Head.ErrorCode;
                    response.Head.ErrorMessage = resp.Head.ErrorMessage;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the eShop user the adapter's scheduled tasks (see eShopAdapter.Tasks), run once a
        /// day; a task that exists already is replaced.
        /// </summary>
        public bool AddScheduledTasks(IMessage response)
        {
            // Both tasks use type d with interval 1 and start values of today at 02:00 and 03:00,
            // taken from DateTime.Today. This puts the user import an hour before the sync of
            // deleted users.
            var tasks = new List<ScheduledTask>
            {
                new ScheduledTask("Import_Users_From_Erp", "eShop", "d", 1, DateTime.Today.AddHours(2)),
                new ScheduledTask("Sync_Deleted_Erp_Users", "eShop", "d", 1, DateTime.Today.AddHours(3))
            };
            Message request = new Message(MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")) { Head = { SessionId = _sessionId, Method = "SaveScheduledTask" } };
            request.Body["userid"] = UserId;
            // The whole list goes in one SaveScheduledTask request, so both tasks are saved or
            // reported together.
            request.Body["tasks"] = tasks;
            request.Head.SameThread = true;
            var resp = _myEndpoint.SendMessage(request, 60000);
            if (resp == null)
            {
                var message = FusionTexts.SetError(response, FusionErrorCode.TimedOutError, "Could not save the scheduled tasks.");
                Logging.Log(LogContent.Error, message);
                return false;
            }

            if (resp.Head.ErrorCode != 0)
            {
                if (response != null)
                {
                    response.Head.ErrorCode = resp.Head.ErrorCode;
                    response.Head.ErrorMessage = resp.Head.ErrorMessage;
                }

                return false;
            }

            // Written only after the service accepted both tasks.
            Report.AppendLine("Scheduled tasks Import_Users_From_Erp and Sync_Deleted_Erp_Users added.");
            return true;
        }

        /// <summary>
        /// Builds the client database from the copied model config. Admin creates it using the
        /// zpider login and the owner; a direct connection as the owner then runs the DefaultData
        /// batch and replaces the password of WebUserNo 1 with a hash of the adminpassword value.
        /// Only AdminException is caught here; other exceptions reach the caller. _databaseCreated
        /// is set only after the last step, and that flag is what makes Cleanup drop the database.
        /// </summary>
        public bool CreateDatabase(IMessage response)
        {
            // Load the database model configuration.
            var model = Model.LoadConfiguration(_modelpath);
            if (model == null)
            {
                var message1 = FusionTexts.SetError(response, FusionErrorCode.CouldNotLoadFile, _modelpath);
                Logging.Log(LogContent.Error, message1);
                return false;
            }

            // Fallback chain for the owner: the model's owner first, then a fixed name.
            if (string.IsNullOrEmpty(_evvilixOwner))
            {
                _evvilixOwner = model.Owner;
            }

            if (string.IsNullOrEmpty(_evvilixOwner))
            {
                _evvilixOwner = "evvilix";
            }

            try
            {
                var admin = new Admin(model, _evvilixDbServer, _evvilixDbName, _evvilixDbPassword, _evvilixOwnerPassword)
                {
                    SaLogin = _evvilixDbLogin,
                    Owner = _evvilixOwner
                };
                admin.CreateDatabase();
                
            }
            catch (AdminException ex)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "Database");
                Logging.Log(LogContent.Error, msg, ex);
                return false;
            }

            // Load default data and change the password on the administrator.
            var db = new Database(model, _evvilixDbServer, _evvilixDbName, _evvilixOwner, _evvilixOwnerPassword,
                DatabaseProvider.MSSql) {PoolingEnabled = false};
            db.ExecuteDataBatch("DefaultData");
            // The hash is built from the fixed user name administrator and the adminpassword
            // value. It is stored through the Pwd parameter rather than pasted into the SQL text.
            var hash = Crypto.GeneratePasswordHash("administrator", EvvilixAdminPassword);
            db.ExecuteNonQuery("UPDATE WebUser SET [Password] = @Pwd WHERE WebUserNo = 1", "Pwd", hash);
            Report.Append(
                $"Database {_evvilixDbName} created on server {_evvilixDbServer}, user: {_evvilixOwner}");
            _databaseCreated = true;
            return true;
        }

        /// <summary>
        /// Finds the user's eShopDatabase connection under parent eShop and upgrades that database,
        /// so server, name and owner come from the stored connection rather than from the request.
        /// After Admin upgrades the schema, it reruns DefaultData and HashOldPasswords. Only the
        /// first matching connection is processed, and no match is reported as
        /// CouldNotFindConnection.
        /// </summary>
        public bool UpgradeDatabase(IMessage response)
        {
            // Load the database model configuration.
            var model = Model.LoadConfiguration(_modelpath);
            if (model == null)
            {
                var message1 = FusionTexts.SetError(response, FusionErrorCode.CouldNotLoadFile, _modelpath);
                Logging.Log(LogContent.Error, message1);
                return false;
            }

            // Fetch the user to make sure we use the correct user/password
            var connList = GetConnections("eShop");
            if (connList == null)
            {
                var message1 = FusionTexts.SetError(response, FusionErrorCode.CouldNotFindConnection,
                    "eShop connections");
                Logging.Log(LogContent.Error, message1);
                return false;
            }

            foreach (ConnectionConfiguration con in connList)
            {
                if (con.Type == "Database" && con.Name == "eShopDatabase")
                {
                    try
                    {
                        // The password is reconciled both ways: a stored password replaces
                        // _evvilixOwnerPassword, and an empty one is filled from it for this run
                        // only. The filled-in password is not saved back to the user service here.
                        if (string.IsNullOrEmpty(con.Password))
                        {
                            con.Password = _evvilixOwnerPassword;
                        }
                        else
                        {
                            _evvilixOwnerPassword = con.Password;
                        }

                        // Uses the stored connection's server, source and owner but the zpider
                        // login and password from the request.
                        var admin = new Admin(model, con.Server, con.Source, _evvilixDbPassword, con.Password)
                        {
                            SaLogin = _evvilixDbLogin,
                            Owner = con.Owner
                        };
                        admin.CreateOrUpgradeDatabase();
                    }
                    catch (AdminException adminEx)
                    {
                        var message1 = FusionTexts.SetError(response, FusionErrorCode.IOException, "Database");
                        Logging.Log(LogContent.Error, message1, adminEx);
                        return false;
                    }

                    // Unlike CreateDatabase, pooling is left at its default and the administrator
                    // password is not reset.
                    var db = new Database(model, con.Server, con.Source, con.Owner, con.Password,
                        DatabaseProvider.MSSql);
                    db.ExecuteDataBatch("DefaultData");

                    // A failed hashing step fails the upgrade, even though the schema and default
                    // data have already been applied.
                    if (!HashOldPasswords(db))
                    {
                        return false;
                    }

                    Report.Append(
                        $"Database {con.Source} upgraded on server {con.Server}, user: {con.Owner}");
                    return true;
                }
            }

            string message = FusionTexts.SetError(response, FusionErrorCode.CouldNotFindConnection,
                "Evvilix Database Connection for eShop Fusion User");
            Logging.Log(LogContent.Error, message);
            return false;
        }

        /// <summary>
        /// Saves the eShopDatabase connection under parent eShop, with the owner as login and the
        /// generated or supplied owner password. UpgradeDatabase later looks up exactly this name
        /// and type.
        /// </summary>
        public bool SaveDbConnection(IMessage response)
        {
            var dbCon = new ConnectionConfiguration("eShopDatabase", "Database", "eShop", _evvilixOwner)
            {
                Description = "Database connection for the eShop database.",
                Company = ClientName,
                Owner = _evvilixOwner,
                LogonId = _evvilixOwner,
                Password = _evvilixOwnerPassword,
                Server = _evvilixDbServer,
                Source = _evvilixDbName,
                Provider = _evvilixDbProvider
            };

            return SaveConnection(response, dbCon, "eShop");
        }

        /// <summary>
        /// Saves the BusinessDatabase connection from the values resolved in the Business branch of
        /// FetchParameters. For any other ERP these values are all null.
        /// </summary>
        public bool SaveBusinessDbConnection(IMessage response)
        {
            var dbCon1 = new ConnectionConfiguration("BusinessDatabase", "Database", "Business", _businessDbLogin)
            {
                Description = "Database connection for the Business database",
                Server = _businessDbServer,
                Company = _businessCompany,
                Password = _dbBusinessPassword,
                Source = _businessDbName,
                Owner = _businessDbOwner,
                LogonId = _businessDbLogin,
                Provider = _businessDbProvider
            };

            return SaveConnection(response, dbCon1, "Business");
        }

        #endregion

        #region Fileareas

        /// <summary>
        ///     Fills the Templates-filearea with all templates from the adapter's Files\Templates folder
        /// </summary>
        public bool FillTemplatesFilearea(IMessage response, bool ignoreExisting)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "PutFiles"}
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = "Templates";
            // The ignoreexisting flag applies to the whole request, not to single files.
            request.Body["ignoreexisting"] = ignoreExisting;
            request.Attachments = new MessageAttachments();

            // Fetch all files from global Files\Templates folder
            var templateInitpath = $"{_adapterHomePath}\\Files\\Templates";
            // Takes only *.htx files from the top folder, without subfolders. Directory.GetFiles
            // throws if the folder is missing, and that exception leaves this method. Each
            // attachment is tagged as last updated by eShopSetup, which UpgradeTemplatesFilearea
            // later uses to tell untouched templates from edited ones.
            var tmpFiles = Directory.GetFiles(templateInitpath, "*.htx");
            foreach (var htx in tmpFiles)
            {
                var name = Path.GetFileNameWithoutExtension(htx);
                var attmnt = new FileAttachment(name + ".htx", htx);
                attmnt["lastupdateby"] = "eShopSetup";
                request.Attachments.AddAttachment(attmnt);
            }

            IMessage response1 = _myEndpoint.SendMessage(request, 30000);
            // Error details are copied only when both the caller's response and a reply exist.
            if ((response1 == null) || (response1.Head.ErrorCode != 0))
            {
                if (response != null && response1 != null)
                {
                    response.Head.ErrorCode = response1.Head.ErrorCode;
                    response.Head.ErrorMessage = response1.Head.ErrorMessage;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends every adapter template to the Templates area again, with informchannel set to
        /// false. Files in the fixed list and any name starting with sys. replace the existing
        /// copy. All others carry updateiflastupdateby eShopSetup, so the file service can skip
        /// templates that someone else has changed. Templates the service reports as ignored are
        /// listed in Report.
        /// </summary>
        public bool UpgradeTemplatesFilearea(IMessage response)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = { SessionId = _sessionId, Method = "PutFiles" }
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = "Templates";
            request.Body["informchannel"] = false;
            request.Attachments = new MessageAttachments();

            // Fetch all files from global Files\Templates folder
            var templateInitpath = $"{_adapterHomePath}\\Files\\Templates";
            var tmpFiles = Directory.GetFiles(templateInitpath, "*.htx");
            foreach (var htx in tmpFiles)
            {
                var name = Path.GetFileNameWithoutExtension(htx);
                var attmnt = new FileAttachment(name + ".htx", htx);
                attmnt["lastupdateby"] = "eShopSetup";


                // Overwrite all files related to the eShop if they not have been changed at the customer
                if (name == "accessdenied" ||
                    name == "addmenuentry" ||
                    name == "addtocart" ||
                    name == "datalines" ||
                    name == "menulistsub" ||
                    name == "simpletable" ||
                    name == "simpletable_110" ||
                    name == "singleform" ||
                    name == "singleform_110" ||
                    name.Equals("weberrors_110", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("sys.", StringComparison.OrdinalIgnoreCase))
                {
                    attmnt["ignoreexisting"] = false;
                }
                else
                {
                    attmnt["updateiflastupdateby"] = "eShopSetup";
                }

                request.Attachments.AddAttachment(attmnt);
            }

            IMessage response1 = _myEndpoint.SendMessage(request, 30000);
            if ((response1 == null) || (response1.Head.ErrorCode != 0))
            {
                if (response != null && response1 != null)
                {
                    response.Head.ErrorCode = response1.Head.ErrorCode;
                    response.Head.ErrorMessage = response1.Head.ErrorMessage;
                }

                return false;
            }

            // The ignored collection is read only after a successful reply; each name is written
            // on its own line.
            if (response1.Body != null)
            {
                var ignores = response1.Body["ignored"] as ICollection;
                if (ignores != null)
                {
                    Report.Append("Templates that were are not updated:\n");
                    foreach (string ignored in ignores)
                    {
                        Report.Append(ignored);
                        Report.Append("\n");
                    }

                    Report.Append("\n");
                }
            }

            return true;
        }


        /// <summary>
        ///     Fills the Images-filearea with all images from the adapter's Files\Images folder
        /// </summary>
        public bool FillImagesFilearea(IMessage response)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "PutFiles"}
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = "Images";
            request.Attachments = new MessageAttachments();

            // Fetch all files from global Files\Images folder
            var imgInitpath = $"{_adapterHomePath}\\Files\\Images";
            // The *.* pattern takes every file in the top folder only. Names keep their extension
            // and are tagged as last updated by Administrator, not eShopSetup, and no
            // ignoreexisting flag is sent.
            var tmpFiles = Directory.GetFiles(imgInitpath, "*.*");
            foreach (var img in tmpFiles)
            {
                var name = Path.GetFileName(img);
                var attmnt = new FileAttachment(name, img);
                attmnt["lastupdateby"] = "Administrator";
                request.Attachments.AddAttachment(attmnt);
            }

            IMessage response1 = _myEndpoint.SendMessage(request, 30000);
            if ((response1 == null) || (response1.Head.ErrorCode != 0))
            {
                if (response != null && response1 != null)
                {
                    response.Head.ErrorCode = response1.Head.ErrorCode;
                    response.Head.ErrorMessage = response1.Head.ErrorMessage;
                }

                return false;
            }

            return true;
        }

        #endregion

        #region Extra services

        // Save the database connection and the Vaf connection for the Global client
        public bool SaveGlobalConnections(IMessage response)
        {
            // Uses the Global database login as both the constructor logon and LogonId, and the
            // owner already cleaned in FetchParameters.
            var dbCon = new ConnectionConfiguration("GlobalDatabase", "Database", "Global", _globalDbLogin)
            {
                Server = _globalDbServer,
                Source = _globalDbName,
                Provider = _globalDbProvider,
                Owner = _globalDbOwner,
                LogonId = _globalDbLogin,
                Company = _globalCompany,
                Description = "Database connection for the Global client - created by eShop.",
                Password = _globalDbPassword
            };

            // The Vaf connection carries the Global server, login and password but no database
            // fields.
            var webCon = new ConnectionConfiguration("GlobalServer", "Vaf", "Global", _globalLogin)
            {
                Server = _globalServer,
                Company = _globalCompany,
                Password = _globalPassword,
                Description = "Vaf connection for the Global client - created by eShop."
            };
            // Both connections go in one object array under parent Global.
            var cons = new object[] {dbCon, webCon};

            return SaveConnection(response, cons, "Global");
        }


        /// <summary>
        /// Shared sender for a single connection or an array; con is placed in the body as given. A
        /// service error is copied into response, and a missing reply is reported as TimedOutError.
        /// </summary>
        private bool SaveConnection(IMessage response, object con, string parent)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.User")
            )
            {
                Head = {SessionId = _sessionId, Method = "SaveConnections"}
            };
            request.Body["userid"] = UserId;
            request.Body["connections"] = con;
            request.Body["parent"] = parent;

            IMessage response1 = _myEndpoint.SendMessage(request, 5000);
            if ((response1 == null) || (response1.Head.ErrorCode != 0))
            {
                if (response1 != null)
                {
                    response.Head.ErrorCode = response1.Head.ErrorCode;
                    response.Head.ErrorMessage = response1.Head.ErrorMessage;
                }
                else
                {
                    string msg = FusionTexts.SetError(response, FusionErrorCode.TimedOutError,
                        "add connections to user");
                    Logging.Log(LogContent.Error, msg);
                }

                return false;
            }

            return true;
        }

        #endregion

        #region eShop

        /// <summary>
        /// Builds a fresh custom configuration from the system config copied into the client's
        /// Config folder. It adds one site named after the client, with one Url per comma-separated
        /// part of url. General settings come from the system config and are then overridden with
        /// client, repository, ERP type and e-mail values, plus the imported product group and an
        /// optional title text. The result is saved as eShop.custom.config next to the system
        /// config.
        /// </summary>
        public bool CreateEshopConfig(IMessage response)
        {
            var eShopConf = new eShopConfiguration();

            // Load system.config
            string sysConfFileName = $"{_configPath}\\eShop.system.config";
            var systemConfig = new ConfigFile<eShopConfiguration>(sysConfFileName);
            var sysConfig = systemConfig.LoadConfiguration();
            if (sysConfig != null)
            {
                var site = new Site(ClientName);
                site.Name = ClientName;
                site.Description = EvvilixStoreName;
                // A url of x,y gives two Url entries, x and y. Parts are not trimmed, so x, y
                // keeps a leading space on the second.
                var urls = _url.Split(',');
                foreach (var url in urls)
                {
                    site.Urls.Add(new Url(url));
                }

                eShopConf.Sites.Add(site);


                // Starts from the system config's general section when it has one, otherwise from
                // a new default section.
                eShopConf.GeneralConfiguration = sysConfig.GeneralConfiguration ?? new GeneralConfiguration();
                eShopConf.GeneralConfiguration.Client = ClientName;
                eShopConf.GeneralConfiguration.Repository = _repository;
                if (ErpSystem == "Business")
                {
                    eShopConf.GeneralConfiguration.ClientType = ErpClientType.GalbemexBusiness;
                }
                else
                {
                    if (ErpSystem == "Global")
                    {
                        eShopConf.GeneralConfiguration.ClientType = ErpClientType.GalbemexGlobal;
                    }
                }

                // Set the Product Group
                eShopConf.ProductGroup = _erpProductGroup;

                // The title text is added only when a store name was given.
                if (!string.IsNullOrEmpty(EvvilixStoreName))
                {
                    eShopConf.Texts["TXT_EVVILIX_TITLE"] = new Text { Name = "TXT_EVVILIX_TITLE", TextValues = new TextValueCollection { new TextValue(EvvilixStoreName) } };
                }

                eShopConf.GeneralConfiguration.AdminEmail = AdminEmail;
                // The store e-mail is used as both the sender address and the order-copy address.
                eShopConf.GeneralConfiguration.SenderEmail = EvvilixStoreEmail;
                eShopConf.GeneralConfiguration.OrderCopyEmail = EvvilixStoreEmail;
                eShopConf.GeneralConfiguration.SenderName = EvvilixStoreName;

                // Save to custom.config

                var customFileName = $"{_configPath}\\eShop.custom.config";
                var customConfig = new ConfigFile<eShopConfiguration>(customFileName);
                if (customConfig.SaveConfiguration(eShopConf))
                {
                    return true;
                }
            }

            // Something did not work
            if (response != null)
            {
                var msg = FusionTexts.SetError(response, FusionErrorCode.IOException, "eShop.custom.config");
                Logging.Log(LogContent.Error, msg);
            }

            return false;
        }


        /// <summary>
        /// Logs on as the new user with the password set by CreateUser or UpgradeUser and keeps the
        /// returned session id in _userSessionId. It must follow one of those calls, since only
        /// they set _userPassword.
        /// </summary>
        public bool LogonNewUser(IMessage response)
        {
            var loginBody = new MessageBody
            {
                {"User", UserId},
                {"Password", _userPassword}
            };


            IMessage request = new Message(
                MessageType.Request,
                loginBody,
                _myAddress,
                new Address("Fusion.Authentication")
            );
            request.Head.Method = "Logon";

            var resp2 = _myEndpoint.SendMessage(request, 30000);
            if (resp2 != null)
            {
                if (resp2.Head.ErrorCode == 0)
                {
                    _userSessionId = resp2.Head.SessionId;
                    return true;
                }

                // A rejection from the authentication service is written into response under
                // CreateEshopNotPerformed, with the service's code and message in the text.
                string message2 =
                    $"Could not logon new eShop user in CreateEshop: #{resp2.Head.ErrorCode} : {resp2.Head.ErrorMessage}";
                string message1 = eShopError.SetError(response, eShopErrorCode.CreateEshopNotPerformed, message2);
            }
            else
            {
                // Error - no response
                string message = eShopError.SetError(response, eShopErrorCode.CreateEshopNotPerformed,
                    "Could not logon new eShop User in CreateEshop - timed out");
                Logging.Log(LogContent.Error, message);
            }

            return false;
        }

        /// <summary>
        /// Sends StartScheduler to the system service with the new user's session, using no timeout
        /// argument, and always returns true without looking at any reply.
        /// </summary>
        public bool StartScheduler()
        {
            IMessage request = new Message(MessageType.Request, new MessageBody(), _myAddress,
                new Address("Fusion.System"), "StartScheduler", _userSessionId);

            _myEndpoint.SendMessage(request);
            return true;
        }

        /// <summary>
        /// Asks the product service, as the new user, for the ERP's product groups and keeps the
        /// result for CreateEshopConfig. Unlike elsewhere, the ERP name is compared without regard
        /// to case, so business also matches. Any other value returns false without setting an
        /// error. A successful reply without a ProductGroup still returns true and leaves the field
        /// null.
        /// </summary>
        public bool ImportProductGroups(IMessage response)
        {
            IMessage request = new Message(MessageType.Request, new MessageBody(), _myAddress,
                new Address("eShop.Product"), "GetProductGroups", _userSessionId);
            if (string.Compare(ErpSystem, "Business", true, CultureInfo.InvariantCulture) == 0)
            {
                request.Body["ErpSystem"] = ErpClientType.GalbemexBusiness;
            }
            else
            {
                if (string.Compare(ErpSystem, "Global", true, CultureInfo.InvariantCulture) == 0)
                {
                    request.Body["ErpSystem"] = ErpClientType.GalbemexGlobal;
                }
                else
                {
                    return false;
                }
            }

            var response1 = _myEndpoint.SendMessage(request, 30000);
            if (response1 != null)
            {
                if (response1.Head.ErrorCode == 0)
                {
                    _erpProductGroup = response1.Body["ProductGroup"] as ProductGroup;
                    return true;
                }

                string message1 =
                    $"Could not retrieve ProductGroups: Error #{response1.Head.ErrorCode} : {response1.Head.ErrorMessage}";
                var retmsg = eShopError.SetError(response, eShopErrorCode.CreateEshopNotPerformed,
                    message1);
                Logging.Log(LogContent.Error, retmsg);
            }
            else
            {
                var retmsg = FusionTexts.SetError(response, FusionErrorCode.TimedOutError,
                    "Fetching ProductGroups");
                Logging.Log(LogContent.Error, retmsg);
            }

            return false;
        }

        #region Synchronization

        /// <summary>
        /// Recursively attaches the files in path\folder that match filemask and tags each with
        /// docgroup, which grows by each subfolder name. Each attachment name gets a running
        /// counter prefix, so equal file names from different folders stay distinct. It returns the
        /// next counter value so numbering carries on across folders. Example: start 1 with a.jpg
        /// in the folder and b.jpg in subfolder S gives 1_a.jpg in docgroup G and 2_b.jpg in G\S,
        /// returning 3.
        /// </summary>
        private static int FetchFolderFiles(IMessage msg, string path, string folder, bool includeSubfolders,
            string filemask, string docgroup, int cnt)
        {
            string[] files;

            // Cope with the top folder may be invalid
            var dirName = $"{path}\\{folder}";
            // A missing or unreadable folder yields no files instead of an exception, and its
            // subfolder listing is still attempted.
            try
            {
                files = Directory.GetFiles(dirName, filemask);
            }
            catch
            {
                files = null;
            }

            if (files != null)
            {
                foreach (var file in files)
                {
                    var fn = Path.GetFileName(file);
                    var filename = $"{cnt++}_{fn}";
                    var images = new FileAttachment(filename, file);
                    images["docgroup"] = docgroup;
                    msg.Attachments.AddAttachment(images);
                }
            }

            // Add subfolders
            if (includeSubfolders)
            {
                string[] subDirs;
                try
                {
                    // Subfolders are listed with *.*, and the recursion always passes true, so
                    // every level below is included.
                    subDirs = Directory.GetDirectories(dirName, "*.*");
                }
                catch
                {
                    subDirs = null;
                }

                if (subDirs != null)
                {
                    foreach (var subdir in subDirs)
                    {
                        var foldername = Path.GetFileName(subdir);
                        cnt = FetchFolderFiles(msg, dirName, foldername, true,
                            filemask,
                            docgroup + "\\" + foldername, cnt);
                    }
                }
            }

            return cnt;
        }

        /// <summary>
        /// Sends all matching files from path\folder, optionally including subfolders, in one
        /// PutFiles request with a 120000 ms wait; start sets the first counter prefix. The final
        /// counter is discarded, so a caller sending several folders must track the numbering
        /// itself. A missing reply is reported with the UnknownErrorInSFolderSync code.
        /// </summary>
        public bool FillFilearea(IMessage response, string filareaname, string path, string folder, string docgroup,
            bool includeSubfolders, string filemask, int start)
        {
            Message request = new Message(
                MessageType.Request,
                new MessageBody(),
                _myAddress,
                new Address("Fusion.Files")
            )
            {
                Head = {SessionId = _sessionId, Method = "PutFiles"}
            };
            request.Body["repository"] = _repository;
            request.Body["filearea"] = filareaname;
            request.Attachments = new MessageAttachments();

            FetchFolderFiles(request, path, folder, includeSubfolders, filemask, docgroup, start);
            IMessage response1 = _myEndpoint.SendMessage(request, 120000);
            if ((response1 == null) || (response1.Head.ErrorCode != 0))
            {
                if (response != null)
                {
                    response.Head.ErrorCode = response1 == null ? (int)eShopErrorCode.UnknownErrorInSFolderSync : response1.Head.ErrorCode;
                    response.Head.ErrorMessage = response1?.Head.ErrorMessage;
                }

                return false;
            }

            return true;
        }

        #endregion

        public bool ExportProfilesToErp(IMessage response)
        {
            // Sent under the new user's session, so LogonNewUser must have succeeded first.
            IMessage request = new Message(MessageType.Request, new MessageBody(), _myAddress,
                new Address("eShop.WebUser"), "SyncErpImportProfile", _userSessionId);

            _myEndpoint.SendMessage(request); // no response expected
            // Always true; the result of the sync is not seen here.
            return true;
        }

        /// <summary>
        /// Writes Report to Reports\Setup plus the day-month-two-digit-year date and .txt under the
        /// client folder, creating the folder if needed. File.CreateText overwrites, so a second
        /// run on the same day replaces that day's report. Requires _clientPath to be set.
        /// </summary>
        public void SaveReport()
        {
            Directory.CreateDirectory($"{_clientPath}\\Reports");
            var path = $"{_clientPath}\\Reports\\Setup {DateTime.Now.ToString("dd-MM-yy",
                DateTimeFormatInfo.InvariantInfo)}.txt";
            using (var sw = File.CreateText(path))
            {
                sw.WriteLine(Report.ToString());
            }
        }

        /// <summary>
        /// Undoes what this run created, in the order database, user, client folder, repository.
        /// Each step is guarded by its created flag and is attempted even if an earlier one failed.
        /// voksen starts true and becomes false on any caught failure or when DropDatabase returns
        /// false. Its final value sets rollback to complete or uncomplete in response.
        /// </summary>
        public void Cleanup(IMessage response)
        {
            var voksen = true;
            if (_databaseCreated)
            {
                try
                {
                    // If the model cannot be loaded, no drop is attempted and voksen is left
                    // unchanged.
                    var model = Model.LoadConfiguration(_modelpath);
                    if (model != null)
                    {
                        // Uses the same server, name, logins and owner as CreateDatabase.
                        var admin = new Admin(model, _evvilixDbServer, _evvilixDbName, _evvilixDbPassword,
                            _evvilixOwnerPassword)
                        {
                            SaLogin = _evvilixDbLogin,
                            Owner = _evvilixOwner
                        };
                        voksen = admin.DropDatabase();
                    }
                }
                catch (AdminException ex)
                {
                    var msg = $"Can't DROP database: {ex.Message}";
                    Logging.Log(LogContent.Error, msg, ex);
                    voksen = false;
                }
                catch (Exception ex)
                {
                    var msg = $"Can't DROP database: {ex.Message}";
                    Logging.Log(LogContent.Error, msg, ex);
                    voksen = false;
                }
            }

            if (_userCreated)
            {
                try
                {
                    // Sent as a notification without a timeout argument, so only an exception
                    // thrown while sending counts as a failure.
                    Message request = new Message(
                        MessageType.Notification,
                        new MessageBody(),
                        _myAddress,
                        new Address("Fusion.User")
                    )
                    {
                        Head = {SessionId = _sessionId, Method = "DeleteUser"}
                    };
                    request.Body["userid"] = UserId;
                    _myEndpoint.SendMessage(request);
                }
                catch (Exception ex)
                {
                    var msg = $"Can't DROP database user: {ex.Message}";
                    Logging.Log(LogContent.Error, msg);
                    voksen = false;
                }
            }

            if (_clientFolderCreated)
            {
                try
                {
                    // Deletes the whole client folder with everything in it, including copied
                    // configs and reports.
                    Directory.Delete(_clientPath, true);
                }
                catch (Exception ex)
                {
                    var msg = $"Can't DROP client folder: {ex.Message}";
                    Logging.Log(LogContent.Error, msg);
                    voksen = false;
                }
            }

            if (_repositoryCreated)
            {
                // Delete repository
                try
                {
                    // Deletes the local repository folder directly instead of asking the file
                    // service.
                    Directory.Delete(_repositoryPath, true);
                }
                catch (Exception ex)
                {
                    var msg = $"Cant DROP repository: {ex.Message}";
                    Logging.Log(LogContent.Error, msg);
                    voksen = false;
                }
            }

            if (voksen)
            {
                Logging.Log(LogContent.Information, "Rollback complete, all installations on Evvilix Application Server are reversed");
                response.Body["rollback"] = "complete";
            }
            else
            {
                Logging.Log(LogContent.Information, "Rollback incomplete.");
                response.Body["rollback"] = "uncomplete";
            }
        }

        #region 2.6.5.6 hashing

        /// <summary>
        /// Hash all user passwords
        /// </summary>
        public bool HashOldPasswords(Database database)
        {
            var fi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            var base256storeVer = "2.6.5.6";
            var serverConfigVer = fi.FileVersion;

            // Only hash when the running server is on build 2.6.5.6 or later
            var myver = new Version(serverConfigVer);
            var basever = new Version(base256storeVer);
            if (myver >= basever)
            {
                IMessage request = new Message(
                    MessageType.Request,
                    new MessageBody(),
                    _myAddress,
                    new Address("eShop.WebUser"),
                    "HashAllUsersPasswords",
                    _sessionId);

                // The Database object itself is placed in the message body, with a wait of up to
                // 120000 ms.
                request.Body["database"] = database;
                // this might take a while - 2 minutes
                IMessage response1 = _myEndpoint.SendMessage(request, 120000);
                if ((response1 == null) || (response1.Head.ErrorCode != 0))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #endregion
    }
}

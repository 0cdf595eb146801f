/*
 * Handles the Global.System adapter calls that open and prepare a session's connections, and
 * serves two small lookups. Connect and SetupConnection branch on the connection type. Database
 * connections go through _GetDatabase, which picks a data model file from the database build
 * number, and Connect stores the result per session with GlobalAdapter.SetDatabase. Vaf
 * connections keep a connected ComServer under the session user property VafConnection, which the
 * order save reads later. GetCountryInfo and GetCreditControl need that stored database and throw
 * when it is missing. Connection fields reach _GetDatabase by being written into the request body
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Admin;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Integration.Global.Adapter
{
    public class SystemService : AdapterService
    {
        public SystemService(IFusionServer server, GlobalAdapter parent) : base("Global.System", server)
        {
            base.AddMethod("Connect", (string)null, typeof(IMessageBody), (request, response, adapterService, session) => Connect(request, response, adapterService, session), false);
            this.AddMethod("GetCountryInfo", (string)null, typeof(IMessageBody), new AdapterMethod(GetCountryInfo), true);
            this.AddMethod("SetupConnection", "Administrator, GlobalWriter", typeof(IMessageBody), (request, response, adapterService, session) => SetupConnection(request, response, adapterService, session), true);
            this.AddMethod("CheckConnection", (string)null, typeof(IMessageBody), (request, response, adapterService, session) => CheckConnection(request, response, adapterService, session), false);
            this.AddMethod("GetCreditControl", "GlobalReader", typeof(IMessageBody), new AdapterMethod(GetCreditControl), true);
        }

        /// <summary>
        /// Connects one resource per call, chosen by connection.Type. The response error code is 3
        /// when the resource is ready and 2 when it is not, and an unknown type leaves the code
        /// unset.
        /// </summary>
        private static void Connect(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            ConnectionConfiguration connection = request.Body["Connection"] as ConnectionConfiguration;
            if (connection == null)
            {
                throw new ParameterNullException("Connection", typeof(ConnectionConfiguration).ToString());
            }
            // A database already stored for the session is reused. Only when none exists is a new
            // one built from the request and saved, so later calls skip the build check.
            if (connection.Type == "Database")
            {
                Database aDatabase = GlobalAdapter.GetDatabase(session);
                if (aDatabase == null)
                {
                    // _GetDatabase reads its settings from the request body, so the connection
                    // fields are copied there first. The model folder is the user's home path plus
                    // Global.
                    request.Body["ModelFolder"] = FileUtil.JoinPath(session.CurrentUser.Homepath, "Global");
                    request.Body["Server"] = connection.Server;
                    request.Body["Source"] = connection.Source;
                    request.Body["Owner"] = connection.Owner;
                    request.Body["LoginId"] = connection.LogonId;
                    request.Body["Password"] = connection.Password;
                    request.Body["Provider"] = connection.Provider;
                    request.Body["IntegratedSecurity"] = connection.IntegratedSecurity;
                    aDatabase = _GetDatabase(request, response);
                    GlobalAdapter.SetDatabase(session, aDatabase);
                }
                // The returned mappings are not kept here.
                GlobalAdapter.GetLanguageMappings(session);
                // The company row fills four session values. If the query gives no reader or no
                // row, the code is 2 and those session values are not written.
                Reader reader = aDatabase.GetReader("qry_Company_Information");
                if (reader != null && reader.Read())
                {
                    try
                    {
                        session["CompanyInfo_Name"] = reader["Name"].Convert<string>();
                        session["CompanyInfo_CurrencyCode"] = reader["CurrencyCode"].Convert<string>();
                        session["CompanyInfo_CurrencyNo"] = reader["LocalCurrency"].Convert<int>();
                        session["CompanyInfo_OnlyGrossInvoicing"] = reader["OnlyGrossInvoicingYesNo"].Convert<int>();
                        response.Head.ErrorCode = 3;
                        return;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                response.Head.ErrorCode = 2;
                return;
            }
            if (connection.Type == "Global")
            {
                // Stores the company and, when present, the two watchdog settings. Each Convert
                // call passes the current value as its fallback argument. The settings are static
                // members of GlobalAdapter, so a change is not limited to this session.
                session["GlobalCompany"] = connection.Company;
                if (connection.Props != null)
                {
                    Property watchdogInterval = ((SmartCollection)connection.Props)["ConnectionWatchdogInterval"] as Property;
                    Property watchdogMaxFailures = ((SmartCollection)connection.Props)["ConnectionWatchdogMaxFailures"] as Property;
                    if (watchdogInterval != null)
                    {
                        GlobalAdapter.ConnectionWatchdogInterval = watchdogInterval.Value.Convert<int>(GlobalAdapter.ConnectionWatchdogInterval);
                    }
                    if (watchdogMaxFailures != null)
                    {
                        GlobalAdapter.ConnectionWatchdogMaxFailures = watchdogMaxFailures.Value.Convert<int>(GlobalAdapter.ConnectionWatchdogMaxFailures);
                    }
                }
                response.Head.ErrorCode = 3;
                return;
            }
            if (connection.Type == "Vaf")
            {
                // An existing VafConnection is kept and reported as 3 without connecting again.
                if (session.GetUserProperty("VafConnection") == null)
                {
                    try
                    {
                        string server = connection.Server;
                        string company = connection.Company;
                        string logonId = null;
                        string password = null;
                        // With integrated security the logon id and password stay null, and the
                        // current Windows identity is only logged.
                        if (!connection.IntegratedSecurity)
                        {
                            logonId = connection.LogonId;
                            password = connection.Password;
                        }
                        else
                        {
                            System.Security.Principal.WindowsIdentity currentWindowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                            Logging.Log(LogContent.Trace, $"Integrated authentication enabled. Connecting as {currentWindowsIdentity.Name}");
                        }
                        // The session property is set only after Connect returns, so a failed
                        // connect stores nothing and the next Connect call tries again.
                        Evvilix.Fusion.Lib.Utils.ComServer comServer = new Evvilix.Fusion.Lib.Utils.ComServer(server, company, logonId, password);
                        try
                        {
                            comServer.Connect();
                            response.Head.ErrorCode = 3;
                            session.SetUserProperty("VafConnection", comServer);
                            return;
                        }
                        catch (Exception exception)
                        {
                            response.Head.ErrorMessage = ErrorMessages.LogonGlobalServerFailed;
                            response.Head.ErrorCode = 2;
                            Logging.Log(LogContent.Error, exception.Message, exception);
                            return;
                        }
                    }
                    catch (Exception exception2)
                    {
                        // This outer catch handles failures before the connect attempt, such as
                        // building the ComServer or reading the Windows identity, and logs them
                        // with a general message.
                        Logging.Log(LogContent.Error, ErrorMessages.LogonGlobalError, exception2);
                        response.Head.ErrorCode = 2;
                        return;
                    }
                }
                response.Head.ErrorCode = 3;
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the SystemService type, so only one
        /// SetupConnection runs at a time across all sessions. This keeps concurrent database
        /// upgrades and config file copies apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SetupConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            ConnectionConfiguration connection = request.Body["Connection"] as ConnectionConfiguration;
            if (connection == null)
            {
                throw new ParameterNullException("Connection", typeof(ConnectionConfiguration).ToString());
            }
            // Builds a fresh database that is not stored in the session, then upgrades tables and
            // system data. The logon id is used as the sa login, and the password as both the sa
            // and owner password. A DatabaseConnectionException from _GetDatabase is not caught
            // here and leaves the call.
            if (connection.Type == "Database")
            {
                request.Body["ModelFolder"] = FileUtil.JoinPath(session.CurrentUser.Homepath, "Global");
                request.Body["Server"] = connection.Server;
                request.Body["Source"] = connection.Source;
                request.Body["Owner"] = connection.Owner;
                request.Body["LoginId"] = connection.LogonId;
                request.Body["Password"] = connection.Password;
                request.Body["Provider"] = connection.Provider;
                request.Body["IntegratedSecurity"] = connection.IntegratedSecurity;
                Database database = _GetDatabase(request, response);
                Admin admin = new Admin(database.Model, connection.Server, connection.Source, null, null)
                {
                    Provider = connection.Provider,
                    Owner = connection.Owner,
                    SaLogin = connection.LogonId,
                    SaPassword = connection.Password,
                    OwnerPassword = connection.Password
                };
                try
                {
                    admin.CreateOrUpgradeDatabase(CreateOptions.UpgradeTables | CreateOptions.UpgradeSystemData);
                }
                catch (AdminException exception)
                {
                    // An upgrade failure returns code 2 with the admin message and skips the
                    // success code below.
                    response.Head.ErrorMessage = exception.Message;
                    response.Head.ErrorCode = 2;
                    Logging.Log(LogContent.Error, exception.Message, exception);
                    return;
                }
                response.Head.ErrorCode = 3;
            }
            // Vaf needs no setup and reports 3 at once.
            if (connection.Type == "Vaf")
            {
                response.Head.ErrorCode = 3;
                return;
            }
            if (connection.Type == "Global")
            {
                // Copies every file from the default Config folder into the user's Global\Config
                // folder. If that folder cannot be created, the code is 2 and nothing is copied.
                string text = FileUtil.JoinPath(session.CurrentUser.Homepath, "Global\\Config");
                if (!FileUtil.CreateDirectory(text))
                {
                    response.Head.ErrorCode = 2;
                    response.Head.ErrorMessage = string.Format(ErrorMessages.UnableToCreateDirectory, text);
                    Logging.Log(LogContent.Error, response.Head.ErrorMessage);
                }
                else
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(GlobalAdapter.DefaultPath + "\\Config");
                    FileInfo[] files = directoryInfo.GetFiles("*.*");
                    foreach (FileInfo fileInfo in files)
                    {
                        string fullName = fileInfo.FullName;
                        string path = text + "\\" + fileInfo.Name;
                        try
                        {
                            // An existing model config file is left in place, and the shipped copy
                            // goes into a _Versions subfolder named after this assembly's file
                            // version. Any other existing file is renamed to .bak, replacing an
                            // older .bak, before the new copy is written.
                            if (System.IO.File.Exists(path))
                            {
                                if (fileInfo.Name.ToLower().Contains("model.config"))
                                {
                                    // File.Copy here does not overwrite. If the version folder
                                    // already holds the file, the copy throws and the failure is
                                    // only logged.
                                    string text2 = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), "_Versions", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)?.FileVersion);
                                    Directory.CreateDirectory(text2);
                                    System.IO.File.Copy(fullName, System.IO.Path.Combine(text2, fileInfo.Name));
                                }
                                else
                                {
                                    string text3 = path + ".bak";
                                    if (System.IO.File.Exists(text3))
                                    {
                                        System.IO.File.Delete(text3);
                                    }
                                    System.IO.File.Move(path, text3);
                                    System.IO.File.Copy(fullName, path);
                                }
                            }
                            else
                            {
                                System.IO.File.Copy(fullName, path);
                            }
                        }
                        catch (Exception exception2)
                        {
                            // A failed file is logged and the loop moves on, so code 3 is still
                            // set when some copies fail.
                            Logging.Log(LogContent.Error, "Failed to copy the file: " + fullName + " to " + path, exception2);
                        }
                    }

                    response.Head.ErrorCode = 3;
                }
            }
        }

        /// <summary>
        /// Looks up the country number for a two-letter ISO code from the request, using the
        /// session database. A null reader throws with the database's last error, and any reader
        /// that was returned is closed.
        /// </summary>
        private static void GetCountryInfo(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = GlobalAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            string value = request.Body["CountryTwoLetterISO"] as string;
            Reader reader = database.GetReader("qry_CountryByISOName", "@CountryISO", value);
            if (reader != null)
            {
                try
                {
                    reader.Read();
                    response.Body["CountryNo"] = reader["CountryNo"].Convert<int>();
                    response.Head.ErrorCode = 0;
                    return;
                }
                finally
                {
                    reader.Close();
                }
            }
            throw new QueryExecutionException(database.LastError);
        }

        /// <summary>
        /// Reads the credit values of one customer into the response and sets no error code. A
        /// missing reader and a missing row both throw the same credit control error, after any
        /// open reader is closed.
        /// </summary>
        private static void GetCreditControl(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = GlobalAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            int customerNo = request.Body["CustomerNo"].Convert<int>();
            Reader reader = database.GetReader("qry_Customer_Credit_Control", "@CustomerNo", customerNo);
            if (reader != null && reader.Read())
            {
                try
                {
                    response.Body["CustomerOrderBalance"] = reader["OrderBalance"].Convert<decimal>();
                    response.Body["CustomerReceivable"] = reader["CustomerReceivable"].Convert<decimal>();
                    response.Body["CustomerCreditLimit"] = reader["CreditLimit"].Convert<decimal>();
                    response.Body["CustomerCreditBlock"] = reader["CreditBlock"].Convert<bool>();
                    return;
                }
                finally
                {
                    reader.Close();
                }
            }
            reader?.Close();
            throw new QueryExecutionException(ErrorMessages.UnableToReadCreditControlInfo);
        }

        /// <summary>
        /// Builds a database from the request fields only to test it, then disposes it. A failure
        /// comes out as an exception from _GetDatabase, and no error code is set.
        /// </summary>
        private static void CheckConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Utilities.DisposeObject(_GetDatabase(request, response));
        }

        /// <summary>
        /// Opens a database from the request fields and reads the newest build from SubSystemInfo.
        /// It then picks the matching model config from the model folder and writes the version
        /// numbers to the database and the response. It throws DatabaseConnectionException when the
        /// build cannot be read, is too old, or the model fails to load.
        /// </summary>
        private static Database _GetDatabase(IMessage request, IMessage response)
        {
            string text = request.Body["ModelFolder"] as string;
            string server = request.Body["Server"] as string;
            string source = request.Body["Source"] as string;
            string owner = request.Body["Owner"] as string;
            string networkId = request.Body["LoginId"] as string;
            string password = request.Body["Password"] as string;
            string value = request.Body["Provider"] as string;
            // A missing IntegratedSecurity value counts as false.
            bool @bool = request.Body.Get<bool>("IntegratedSecurity", false);
            DatabaseProvider provider;
            // A missing or unknown provider name falls back to DatabaseProvider.None, because any
            // Enum.Parse failure is caught.
            try
            {
                provider = (DatabaseProvider)Enum.Parse(typeof(DatabaseProvider), value, ignoreCase: true);
            }
            catch
            {
                provider = DatabaseProvider.None;
            }

            // Integrated security uses the constructor without login and password, so the
            // request's credentials are ignored in that case. The new Model is replaced by the
            // loaded one once the build is known.
            Database database = @bool ? new Database(new Model(), server, source, owner, provider) : new Database(new Model(), server, source, owner, networkId, password, provider);
            // Without a model folder in the request, the adapter's default path is used.
            if (text == null)
            {
                text = GlobalAdapter.DefaultPath;
            }
            try
            {
                // Only the first row, the most recent by SystemDate, decides the version.
                Reader reader = database.GetReader("SELECT Build FROM SubSystemInfo ORDER BY SystemDate DESC");
                if (reader != null && reader.Read())
                {
                    int num = 0;
                    string path;
                    try
                    {
                        string text2 = reader["Build"] as string;
                        if (text2 != null)
                        {
                            // The build number is the text before the first dot. A null build
                            // leaves it 0, which is below 319 and throws.
                            int num2 = text2.IndexOf('.');
                            num = text2.Substring(0, num2).Convert<int>();
                        }
                        // Example: build 725.3 gives 725, which selects the 7.20 model. Builds 319
                        // to 328 select the 3.20 model, and 329 up to 719 select the 7.00 model.
                        if (num >= 750)
                        {
                            path = "Config\\global.7.50.database.model.config";
                        }
                        else if (num >= 720)
                        {
                            path = "Config\\global.7.20.database.model.config";
                        }
                        else if (num >= 329)
                        {
                            path = "Config\\global.7.00.database.model.config";
                        }
                        else
                        {
                            if (num < 319)
                            {
                                throw new DatabaseConnectionException(string.Format(ErrorMessages.InvalidDatabaseVersionDate, text2), 2);
                            }
                            path = "Config\\global.3.20.database.model.config";
                        }

                        // Major is the hundreds and minor the remainder. Example: 329 gives
                        // MajorVersion 3 and MinorVersion 29, even though it loads the 7.00 model.
                        database.MajorVersion = num / 100;
                        database.MinorVersion = num % 100;
                    }
                    finally
                    {
                        reader.Close();
                    }
                    response.Body["MajorVersion"] = database.MajorVersion;
                    response.Body["MinorVersion"] = database.MinorVersion;
                    // The chosen path is relative to the model folder, so that folder must hold a
                    // Config subfolder with these files.
                    path = FileUtil.JoinPath(text, path);
                    Model model = Model.LoadConfiguration(path);

                    if (model == null)
                    {
                        throw new DatabaseConnectionException(string.Format(ErrorMessages.UnableToLoadDataModel, path), 2);
                    }
                    database.Model = model;
                }
                else
                {
                    throw new DatabaseConnectionException(string.Format(ErrorMessages.UnableToConnectToDatabase), 2);
                }
            }
            catch (DatabaseConnectionException)
            {
                // Only a DatabaseConnectionException disposes the database before rethrowing.
                // Other exception types leave this method without this disposal.
                Utilities.DisposeObject(database);
                throw;
            }
            return database;
        }
    }
}

/*
 * Connects a session to the business database or business system, prepares a business
 * installation, checks a connection and reads credit-control data, all as handlers registered on
 * the "Business.System" adapter service. Connect and SetupConnection copy the fields of a
 * ConnectionConfiguration into the request body, and _GetDatabase reads those same keys back to
 * open a Database. _GetDatabase also works out the version from the Mst table and loads the data
 * model. The session's Database, stored through BusinessAdapter.SetDatabase, is the state that
 * GetCreditControl later reads.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Diagnostics;
using Evvilix.Fusion.Lib;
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
using Galbemex.BusinessServices.Client;
using Evvilix.eShop.Lib;


namespace Evvilix.Integration.Business.Adapter
{
    public class SystemService : AdapterService
    {
        /// <summary>
        /// Registers the four handlers with their role names. CheckConnection is the one registered
        /// with a null role.
        /// </summary>
        public SystemService(IFusionServer server, BusinessAdapter parent)
            : base("Business.System", server)
        {
            AddMethod("Connect", "BusinessWriter", typeof(IMessageBody), delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                Connect(request, response, adapterService, session);
            }, false);

            AddMethod("SetupConnection", "BusinessWriter", typeof(IMessageBody), delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                SetupConnection(request, response, adapterService, session);
            }, false);

            AddMethod("CheckConnection", null, typeof(IMessageBody), delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                CheckConnection(request, response, adapterService, session);
            }, false);

            AddMethod("GetCreditControl", "BusinessReader", typeof(IMessageBody), delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetCreditControl(request, response, adapterService, session);
            }, true);
        }

        private static void Connect(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // A missing key and a body entry of another type both end up here as null and are
            // rejected before anything else runs.
            ConnectionConfiguration connection = request.Body["Connection"] as ConnectionConfiguration;
            if (connection == null)
            {
                throw new ParameterNullException("Connection", typeof(ConnectionConfiguration));
            }
            // Only the "Database" and "Business" types set an error code; any other type returns
            // without touching the response.
            if (connection.Type == "Database")
            {
                string path = FileUtil.JoinPath(session.CurrentUser.Homepath, "Business");
                // An existing session database is reused, so a repeated Connect does not open a
                // second connection or reload the model.
                Database database = BusinessAdapter.GetDatabase(session);
                if (database == null)
                {
                    // _GetDatabase reads only request body keys, so the configuration values are
                    // copied into the request before the call.
                    request.Body["ModelFolder"] = path;
                    request.Body["Server"] = connection.Server;
                    request.Body["Source"] = connection.Source;
                    request.Body["Owner"] = connection.Owner;
                    request.Body["LoginId"] = connection.LogonId;
                    request.Body["Password"] = connection.Password;
                    request.Body["Provider"] = connection.Provider;
                    request.Body["IntegratedSecurity"] = connection.IntegratedSecurity;
                    database = _GetDatabase(request, response);
                    // Stored only after _GetDatabase succeeds; a failed connection throws first
                    // and leaves the session without a database.
                    BusinessAdapter.SetDatabase(session, database);
                }
                BusinessAdapter.GetLanguageMappings(session);
                response.Head.ErrorCode = 3;
                return;
            }
            else
            {
                if (connection.Type == "Business")
                {
                    // The company is kept in the session under "BusinessCompany" for later calls
                    // of the same session.
                    session["BusinessCompany"] = connection.Company;
                    SmartCollection props = connection.Props;
                    if (props != null)
                    {
                        Property property = props["ConnectionWatchdogInterval"] as Property;
                        Property property2 = props["ConnectionWatchdogMaxFailures"] as Property;
                        if (property != null)
                        {
                            // The current interval is passed as the fallback, so a value that
                            // cannot be converted to int leaves the setting unchanged; the
                            // settings are static and so shared by all sessions.
                            BusinessAdapter.ConnectionWatchdogInterval = ObjectExtension.Convert<int>(property.Value, BusinessAdapter.ConnectionWatchdogInterval, null);
                        }

                        if (property2 != null)
                        {
                            BusinessAdapter.ConnectionWatchdogMaxFailures = ObjectExtension.Convert<int>(property2.Value, BusinessAdapter.ConnectionWatchdogMaxFailures, null);
                        }
                    }
                    response.Head.ErrorCode = 3;
                    return;
                }
            }
        }

        /// <summary>
        /// Handler for Admin.OnUpdatingObject; returning false skips the object, true lets the
        /// update go ahead.
        /// </summary>
        private static bool OnUpdatingDatabaseObject(object sender, DatabaseEventArgs ae)
        {
            if (ae != null)
            {
                // ignore w_GetProductPrice_custom
                if (ae.DatabaseObjectType == DatabaseObjectType.StoredProcedure)
                {
                    // The cast runs only for stored procedures, and only the one named below is
                    // matched, ignoring case.
                    StoredProcedure storedProcedure = (StoredProcedure)ae.DatabaseObject;
                    if (storedProcedure != null && String.Equals(storedProcedure.Name, "w_GetProductPrice_custom", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so only one SetupConnection runs at a
        /// time across all sessions.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SetupConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            ConnectionConfiguration connection = request.Body["Connection"] as ConnectionConfiguration;
            if (connection == null)
            {
                throw new ParameterNullException("Connection", typeof(ConnectionConfiguration));
            }
            if (connection.Type == "Database")
            {
                // Same body keys as in Connect, so _GetDatabase opens the connection and also
                // fills the version fields of the response.
                request.Body["ModelFolder"] = FileUtil.JoinPath(session.CurrentUser.Homepath, "Business");
                request.Body["Server"] = connection.Server;
                request.Body["Source"] = connection.Source;
                request.Body["Owner"] = connection.Owner;
                request.Body["LoginId"] = connection.LogonId;
                request.Body["Password"] = connection.Password;
                request.Body["Provider"] = connection.Provider;
                request.Body["IntegratedSecurity"] = connection.IntegratedSecurity;
                Database database = _GetDatabase(request, response);
                // The connection password serves as the SA password and the owner password alike.
                Admin admin = new Admin(database.Model, connection.Server, connection.Source, null, null);
                admin.Provider = connection.Provider;
                admin.Owner = connection.Owner;
                admin.SaLogin = connection.LogonId;
                admin.SaPassword = connection.Password;
                admin.OwnerPassword = connection.Password;
                // Wired before CreateOrUpgradeDatabase so each object being updated passes through
                // the filter above.
                admin.OnUpdatingObject += new Admin.DatabaseStartOperationHandler(OnUpdatingDatabaseObject);
                try
                {
                    // Only stored procedures and views are brought to their latest form by these
                    // options.
                    admin.CreateOrUpgradeDatabase(CreateOptions.EnsureLatestStoredProcedures | CreateOptions.EnsureLatestViews);
                }
                catch (AdminException ex)
                {
                    // Admin failures are returned to the caller as error code 2 with the message;
                    // any other exception is logged and rethrown below.
                    response.Head.ErrorMessage = ex.Message;
                    response.Head.ErrorCode = 2;
                    Logging.Log(LogContent.Error, ex.Message, ex);
                    return;
                }
                catch(Exception ex)
                {
                    Logging.Log(LogContent.Error, ex.Message, ex);
                    throw;
                }

                // Error code 3 is set on both success paths of this method and of Connect.
                response.Head.ErrorCode = 3;
                return;
            }
            else
            {
                if (connection.Type == "Business")
                {
                    // The per-user config folder lies under the user's home path; if it cannot be
                    // created, nothing is copied and error code 2 is returned.
                    string text = FileUtil.JoinPath(session.CurrentUser.Homepath, "Business\\Config");
                    if (!FileUtil.CreateDirectory(text))
                    {
                        response.Head.ErrorCode = 2;
                        response.Head.ErrorMessage = "Unable to create the following directory: " + text;
                        Logging.Log(LogContent.Error, response.Head.ErrorMessage);
                        return;
                    }
                    // Each file in the adapter's default Config folder is copied into the user's
                    // folder.
                    DirectoryInfo directoryInfo = new DirectoryInfo(BusinessAdapter.DefaultPath + "\\Config");
                    FileInfo[] files = directoryInfo.GetFiles("*.*");
                    foreach (FileInfo fileInfo in files)
                    {
                        string fullName = fileInfo.FullName;
                        string text2 = text + "\\" + fileInfo.Name;
                        try
                        {
                            // An existing target is never simply overwritten: model config files
                            // keep the user's copy, and other files are backed up first.
                            if (File.Exists(text2))
                            {
                                // For a file whose name contains "model.config", ignoring case,
                                // the shipped copy goes into _Versions under the executing
                                // assembly's file version, and the user's file stays in place.
                                if (fileInfo.Name.ToLower().Contains("model.config"))
                                {
                                    string text3 = Path.Combine(Path.GetDirectoryName(text2), "_Versions", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)?.FileVersion);
                                    Directory.CreateDirectory(text3);
                                    string text4 = Path.Combine(text3, fileInfo.Name);
                                    if (File.Exists(text4))
                                    {
                                        File.Delete(text4);
                                    }

                                    File.Copy(fullName, text4);
                                }
                                else
                                {
                                    // Any older .bak is deleted first so File.Move does not fail
                                    // on an existing target.
                                    string text5 = text2 + ".bak";
                                    if (File.Exists(text5))
                                    {
                                        File.Delete(text5);
                                    }
                                    File.Move(text2, text5);
                                    File.Copy(fullName, text2);
                                }
                            }
                            else
                            {
                                File.Copy(fullName, text2);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged and the loop goes on with the next,
                            // so the method still ends with error code 3.
                            Logging.Log(LogContent.Error, "Failed to copy the file: " + fullName + " to " + text2, ex);
                        }
                    }

                    response.Head.ErrorCode = 3;
                    return;
                }
            }
        }

        private static void CheckConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Opening and at once disposing the database proves the connection works, and
            // _GetDatabase has already written the version fields into the response.
            Utilities.DisposeObject(_GetDatabase(request, response));
        }

        private static void GetCreditControl(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            // int.MinValue is the fallback when CrCtrl is null or cannot be converted, and it is
            // rejected on the next line.
            int num = ObjectExtension.Convert<int>(database.ExecuteScalar("SELECT CrCtrl FROM FrmData"), int.MinValue, null);
            if (num == -2147483648)
            {
                throw new QueryExecutionException(ErrorMessages.UnableToReadCreditControlInfo);
            }
            // Each flag checks two bits, and the lower bit wins when both are set. For CrCtrl 74
            // (64 + 8 + 2), CreditDeniedFlag is 2 because bit 1 is clear and bit 2 is set;
            // CreditLimitFlag is 1 from bit 8; OverdueInvoicesFlag is 1 from bit 64. Bits 4 and 32
            // are not read.
            response.Body["CreditDeniedFlag"] = (num & 1) == 1 ? 1 : ((num & 2) == 2 ? 2 : 0);
            response.Body["CreditLimitFlag"] = (num & 8) == 8 ? 1 : ((num & 0x10) == 16 ? 2 : 0);
            response.Body["OverdueInvoicesFlag"] = (num & 0x40) == 64 ? 1 : ((num & 0x80) == 128 ? 2 : 0);

            // A missing or unconvertible CustomerNo is queried as customer 0.
            int customerNo = ObjectExtension.Convert<int>(request.Body["CustomerNo"], 0, null);
            using (Reader reader = database.GetReader("qry_Customer_Credit_Control", "@CustomerNo", customerNo))
            {
                // Only the first row is read; a null reader or an empty result falls through to
                // the exception after the using block has disposed the reader.
                if (reader != null && reader.Read())
                {
                    try
                    {
                        response.Body["CustomerOrderBalance"] = ObjectExtension.Convert<decimal>(reader["OrderBalance"], default(decimal), null);
                        response.Body["CustomerReceivable"] = ObjectExtension.Convert<decimal>(reader["CustomerReceivable"], default(decimal), null);
                        response.Body["CustomerCreditLimit"] = ObjectExtension.Convert<decimal>(reader["CreditLimit"], default(decimal), null);
                        response.Body["CustomerCreditBlock"] = ObjectExtension.Convert<bool>(reader["CreditBlock"], false, null);
                    }
                    finally
                    {
                        reader.Close();
                    }
                    return;
                }
            }
            throw new QueryExecutionException(ErrorMessages.UnableToReadCreditControlInfo);
        }

        private static Database _GetDatabase(IMessage request, IMessage response)
        {
            // Every connection value comes from the request body, so CheckConnection can be called
            // with these keys directly, without a ConnectionConfiguration.
            string text = request.Body["ModelFolder"] as string;
            string text2 = request.Body["Server"] as string;
            string text3 = request.Body["Source"] as string;
            string text4 = request.Body["Owner"] as string;
            string text5 = request.Body["LoginId"] as string;
            string text6 = request.Body["Password"] as string;
            string value = request.Body["Provider"] as string;
            bool integratedSecurity = request.Body.Get("IntegratedSecurity", false);
            object obj = null;
            try
            {
                // Provider names are parsed ignoring case; an empty, missing or unknown name is
                // swallowed and becomes DatabaseProvider.Microsoft below.
                if (!string.IsNullOrEmpty(value))
                {
                    obj = Enum.Parse(typeof(DatabaseProvider), value, true);
                }
            }
            catch
            {

            }
            if (obj == null)
            {
                obj = DatabaseProvider.Microsoft;
            }

            // With integrated security the constructor without login and password is used, so
            // LoginId and Password are ignored.
            Database database = integratedSecurity ? new Database(new Model(), text2, text3, text4, (DatabaseProvider)obj) : new Database(new Model(), text2, text3, text4, text5, text6, (DatabaseProvider)obj);
            // The model folder defaults to the adapter's default path when the request names none.
            if (text == null)
            {
                text = BusinessAdapter.DefaultPath;
            }
            try
            {
                // Anything other than an int from this query, including null, is treated as a
                // failed connection.
                object obj2 = database.ExecuteScalar("SELECT [MDt] FROM [Mst] WHERE PK=1");
                if (!(obj2 is int))
                {
                    throw new DatabaseConnectionException(string.Format(ErrorMessages.UnableToConnectToDatabase, new object[0]), 2);
                }
                int? num = obj2 as int?;

                // The model file name is built from this fixed "4.60", whatever version is
                // detected below.
                string text7 = "4.60";
                int? num2 = num;
                // Thresholds are checked from highest to lowest, and the first one the value
                // reaches sets the version. For example, 20120000 is below 20161018 but at least
                // 20101006, so the version becomes 5.30. A value below 20030404 is rejected.
                if (num2.GetValueOrDefault() >= 20190312 && num2 != null)
                {
                    database.MajorVersion = 14;
                    database.MinorVersion = 1;
                }
                else
                {
                    num2 = num;
                    if (num2.GetValueOrDefault() >= 20161018 && num2 != null)
                    {
                        database.MajorVersion = 11;
                        database.MinorVersion = 10;
                    }
                    else
                    {
                        num2 = num;
                        if (num2.GetValueOrDefault() >= 20101006 && num2 != null)
                        {
                            database.MajorVersion = 5;
                            database.MinorVersion = 30;
                        }
                        else
                        {
                            num2 = num;
                            if (num2.GetValueOrDefault() >= 20080521 && num2 != null)
                            {
                                database.MajorVersion = 5;
                                database.MinorVersion = 21;
                            }
                            else
                            {
                                num2 = num;
                                if (num2.GetValueOrDefault() >= 20071112 && num2 != null)
                                {
                                    database.MajorVersion = 5;
                                    database.MinorVersion = 20;
                                }
                                else
                                {
                                    num2 = num;
                                    if (num2.GetValueOrDefault() >= 20070221 && num2 != null)
                                    {
                                        database.MajorVersion = 5;
                                        database.MinorVersion = 10;
                                    }
                                    else
                                    {
                                        num2 = num;
                                        if (num2.GetValueOrDefault() >= 20051227 && num2 != null)
                                        {
                                            database.MajorVersion = 5;
                                            database.MinorVersion = 0;
                                        }
                                        else
                                        {
                                            num2 = num;
                                            if (num2.GetValueOrDefault() >= 20050402 && num2 != null)
                                            {
                                                database.MajorVersion = 4;
                                                database.MinorVersion = 60;
                                            }
                                            else
                                            {
                                                num2 = num;
                                                if (num2.GetValueOrDefault() >= 20040129 && num2 != null)
                                                {
                                                    database.MajorVersion = 4;
                                                    database.MinorVersion = 50;
                                                }
                                                else
                                                {
                                                    num2 = num;
                                                    if (num2.GetValueOrDefault() >= 20030404 && num2 != null)
                                                    {
                                                        database.MajorVersion = 4;
                                                        database.MinorVersion = 40;
                                                    }
                                                    else
                                                    {
                                                        throw new DatabaseConnectionException(string.Format(ErrorMessages.InvalidDatabaseVersionDate, num), 2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The raw value and the derived version are returned together so the caller can
                // see both.
                response.Body["VersionDate"] = num;
                response.Body["MajorVersion"] = database.MajorVersion;
                response.Body["MinorVersion"] = database.MinorVersion;
                try
                {
                    // The company name is looked up with Source minus its first character as
                    // FrmNo.
                    response.Body["CompanyName"] = database.ExecuteScalar("SELECT Nm FROM vbsys..Frm WHERE FrmNo = @F", new object[]
                    {
                        "F",
                        text3.Substring(1)
                    });
                }
                catch (Exception ex)
                {
                    // Any failure of this lookup, including a Source too short for Substring(1),
                    // is only logged, and CompanyName is then missing from the response.
                    Logging.Log(LogContent.Error, "Unable to get frm name from vbsys for " + text3, ex.ToString());
                }
                string relativePath = string.Format("Config\\business.{0}.database.model.config", text7);
                // A null result from LoadConfiguration is turned into a
                // DatabaseConnectionException, so the cleanup below also covers a missing model.
                Model model = Model.LoadConfiguration(FileUtil.JoinPath(text, relativePath));
                if (model == null)
                {
                    throw new DatabaseConnectionException(string.Format(ErrorMessages.UnableToLoadDataModel, relativePath), 2);
                }
                database.Model = model;
            }
            catch (DatabaseConnectionException)
            {
                // On any DatabaseConnectionException the partly set up database is disposed before
                // rethrowing, so the caller never receives it.
                Utilities.DisposeObject(database);
                throw;
            }
            return database;
        }
    }
}

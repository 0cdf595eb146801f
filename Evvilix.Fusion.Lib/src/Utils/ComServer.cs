/*
 * Wraps a remote COM server object that must be logged on to before use. Connect creates a
 * "Global_Srv.GlobalServerComponent" on the given machine and fetches an encryption key. It then
 * tries logon with each supported password encryption scheme in turn until one returns Success.
 * CreateComponent connects lazily under the shared lock and asks the logged-on server for a
 * business component by id, dropping the connection when none comes back. The static SetValue and
 * GetErrorMessage work on such components, coercing a value to the field type before choosing a
 * typed update call. TestConnection builds a temporary instance, while GetCompanies logs on with
 * its own short-lived server object; Dispose and the finalizer both end in Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Lib.Utils
{
    public class ComServer : IDisposable
    {
        /// <summary>
        /// Prefixed to the CryptoServices ciphertext in EncryptPassword; it is not passed as a key.
        /// </summary>
        private const string GLOBAL_ENCRYPTION_GUID = "6C783FE0-B7D2-11DD-8B01-CB9755D89593";
        private const string GLOBAL_API_KEY = "YOUR-API-KEY";
        /// <summary>
        /// Order matters: Any stops at the first scheme whose logon returns Success, so CAPICOM is
        /// tried only after CryptoServices fails.
        /// </summary>
        private static readonly string[] _supportedEncryptionAlgorithms = { "CryptoServices", "CAPICOM" };
        /// <summary>
        /// Guards _comServer. Connect, Disconnect and CreateComponent all take it, and because
        /// Monitor locks are reentrant, CreateComponent can call Connect and Disconnect while
        /// holding it.
        /// </summary>
        private readonly object m_connectLock = new object();
        private readonly string _company;
        private readonly string _loginId;
        private readonly string _machine;
        private readonly string _password;
        /// <summary>
        /// Null means not connected. Connect sets it, and a failed logon clears it again, so a
        /// non-null value means a successful logon.
        /// </summary>
        private dynamic _comServer;
        private bool _disposed;

        public ComServer(string machine, string company, string loginId, string password)
        {
            _machine = machine;
            _company = company;
            _loginId = loginId;
            _password = password;
        }

        /// <summary>
        /// Returns null when the id is not positive, when the server yields no component, or on any
        /// exception. Exceptions from Connect, including ComServerException, are logged here and
        /// not rethrown.
        /// </summary>
        public dynamic CreateComponent(int componentId)
        {
            lock (m_connectLock)
            {
                Exception lastException = null;
                if (componentId > 0)
                {
                    try
                    {
                        Connect();
                        if (_comServer != null)
                        {
                            dynamic component = _comServer.bcBusinessComponent(componentId);
                            if (component == null)
                            {
                                // The second call is made only to log its result; that result is
                                // never returned, and control falls through to Disconnect.
                                dynamic retryComponent = _comServer.bcBusinessComponent(componentId);
                                Logging.Log(LogContent.Error, "CreateComponent failed with error " + retryComponent.ToString());
                            }
                            else
                            {
                                return component;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lastException = ex;
                        Logging.Log(LogContent.Error, "CreateComponent: Unable to establish component for id= " + componentId, lastException);
                    }
                    // Reached after a null component or a caught exception, so the session is
                    // dropped and the next call logs on again from scratch.
                    Disconnect();
                }
                return null;
            }
        }

        public void Disconnect()
        {
            lock (m_connectLock)
            {
                Utilities.DisposeObject(_comServer);
                // Clearing the field lets a later Connect create a new server object instead of
                // returning early.
                _comServer = null;
            }
        }

        /// <summary>
        /// Returns at once while connected. Otherwise it throws ComServerException on an STA
        /// thread, when the server object cannot be created, or when every algorithm's logon fails.
        /// </summary>
        public void Connect()
        {
            lock (m_connectLock)
            {
                if (_comServer != null)
                {
                    return;
                }

                // A thread whose apartment is still Unknown is switched to MTA. An already set STA
                // apartment is not changed; the call is refused instead.
                if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.Unknown)
                {
                    System.Threading.Thread.CurrentThread.SetApartmentState(System.Threading.ApartmentState.MTA);
                }
                else if (System.Threading.Thread.CurrentThread.GetApartmentState() ==
                         System.Threading.ApartmentState.STA)
                {
                    throw new ComServerException("Thread apartment state is STA (MTA is required)");
                }

                // Starts as ComServerError so the finally block disconnects when creation or the
                // key fetch throws before any logon is attempted.
                var result = VafReturnCodes.ComServerError;
                try
                {
                    _comServer = Utilities.CreateServerComponent("Global_Srv.GlobalServerComponent", _machine);
                    dynamic encryptionKey = _comServer.bcGetEncryptionKey();
                    // Collects the tried names, each with a leading space, e.g. " CryptoServices
                    // CAPICOM" after both fail, for the error message.
                    string usedAlgorithm = null;
                    bool logonSuccessful = _supportedEncryptionAlgorithms.Any(algorithm =>
                    {
                        usedAlgorithm += " " + algorithm;
                        dynamic encryptedPassword = EncryptPassword(algorithm, _password, encryptionKey);
                        // The lambda captures result, so after Any it holds the return code of the
                        // last attempt.
                        result = (VafReturnCodes)_comServer.bcLogon(_company, _loginId, encryptedPassword, GLOBAL_API_KEY);
                        return result == VafReturnCodes.Success;
                    });
                    if (!logonSuccessful)
                    {
                        throw new ComServerException(
                            $"Logon to COM Server failed. Server return code: {result}. Encryption algorithm:{usedAlgorithm}");
                    }
                }
                catch (ComServerException)
                {
                    // Own exceptions are rethrown unchanged so the general handler below does not
                    // wrap them a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ComServerException("Cannot create the server component.", ex);
                }
                finally
                {
                    // Disconnect nulls _comServer, so the early return at the top of Connect
                    // cannot mistake a failed session for a live one.
                    if (result != VafReturnCodes.Success)
                    {
                        Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// objectId is converted to int with 0 as the fallback, and 0 yields Failure without
        /// touching the component; a null component throws instead.
        /// </summary>
        public static VafReturnCodes SetValue(dynamic component, object objectId, Type fieldType, object value)
        {
            if (component == null)
            {
                throw new ComServerException("Cannot save the value because the provided component is null or not an object");
            }
            int oid = ObjectExtension.Convert<int>(objectId, 0);
            if (oid == 0)
            {
                return VafReturnCodes.Failure;
            }

            try
            {
                if (value == null || value == DBNull.Value)
                {
                    value = fieldType.GetBaseValue();
                }
                else if (fieldType != null && fieldType != value.GetType())
                {
                    // An empty string for an int field maps to 0 explicitly, because
                    // Convert.ChangeType throws a FormatException on "".
                    if (fieldType == typeof(int) && value.GetType() == typeof(string) &&
                        string.IsNullOrEmpty(value as string))
                    {
                        value = 0;
                    }
                    else
                    {
                        // Invariant culture makes parsing independent of machine locale, e.g.
                        // "1.5" becomes 1.5 for a double field everywhere.
                        value = System.Convert.ChangeType(value, fieldType, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Warning, $"Unable to convert for {objectId} from '{value}' ({value?.GetType()}) to {fieldType}. {ex.Message}", ex.ToString());
                // A failed conversion is logged and replaced by the field type's base value, and
                // the write still goes ahead.
                value = fieldType.GetBaseValue();
            }
            int resultOfPreRoutine;

            VafReturnCodes result;
            //Error 2269 and 2313 will be updated in base as a string
            if (fieldType == typeof(string))
            {
                if (oid == 2269 || oid == 2313)
                {
                    // For these two ids the return code comes from bcPostRoutine's out parameter.
                    // Other strings use bcUpdateStr's return value.
                    component.bcSetValueFromStr(oid, ((string)value));
                    component.bcPostRoutine(oid, out resultOfPreRoutine);
                    result = ((VafReturnCodes)resultOfPreRoutine);
                }
                else
                {
                    result = ((VafReturnCodes)component.bcUpdateStr(oid, (string)value));
                }
            }
            else if (fieldType == typeof(double) || fieldType == typeof(float))
            {
                // Float and double fields share the double update; an unconvertible value becomes
                // 0.
                result = ((VafReturnCodes)component.bcUpdateDouble(oid, ObjectExtension.Convert<double>(value, 0d)));
            }
            else if (fieldType == typeof(int) || fieldType == typeof(short))
            {
                // Short and int fields share the int update; ToInt32 widens the short value.
                result = ((VafReturnCodes)component.bcUpdateInt(oid, System.Convert.ToInt32(value)));
            }
            else if (fieldType == typeof(DateTime))
            {
                // The return of the timestamp call is not read, so a DateTime write reports
                // Success unless it throws.
                component.bcSetTimeStamp(oid, (DateTime)value);
                result = VafReturnCodes.Success;
            }
            else
            {
                // Any other field type, such as bool or decimal, gets Failure without a component
                // call.
                Logging.Log(LogContent.Warning,
                    $"Can't set value {value} ({value?.GetType()}) to {fieldType}. It's not supported.");
                result = VafReturnCodes.Failure;
            }
            return result;
        }

        /// <summary>
        /// Lookup failures never throw. A null component gives a fixed text, and an exception or a
        /// null message both give an empty string.
        /// </summary>
        public static string GetErrorMessage(dynamic component, VafReturnCodes returnCode)
        {
            if (component == null)
            {
                return "The component is null or not an object";
            }
            string result;
            try
            {
                result = component.bcGetMessageText((int)returnCode);
            }
            catch
            {
                result = null;
            }
            return result ?? string.Empty;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ComServer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both the Dispose and finalizer paths disconnect; _disposed turns repeated calls into
        /// no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Disconnect();
                _disposed = true;
            }
        }

        private static string EncryptPassword(string encryptionAlgorithm, string plainTextPassword, string encriptionKey)
        {
            // The match is case-insensitive, so "cryptoservices" takes the GUID-prefixed
            // CredentialEncryption branch; any other name goes to RubCrypt.
            string encryptedPassword = string.Equals(encryptionAlgorithm, "CryptoServices", StringComparison.OrdinalIgnoreCase)
                ? GLOBAL_ENCRYPTION_GUID + CredentialEncryption.Encrypt(plainTextPassword, encriptionKey)
                : RubCrypt.Encrypt(plainTextPassword, encriptionKey);
            return encryptedPassword;
        }

        /// <summary>
        /// Exceptions from Connect reach the caller, and the using block still disposes the
        /// instance. Failures of the two lookups are only appended to WarningMessage with no
        /// separator, which stays null when both succeed.
        /// </summary>
        public static ConnectionTestResult TestConnection(string machine, string company, string loginId,
            string password)
        {
            string dbNameAndTableOwner = null;
            string sqlServerName = null;
            string warningMessage = null;

            using (var dataProvider = new ComServer(machine, company, loginId, password))
            {
                dataProvider.Connect();
                try
                {
                    dataProvider._comServer.bcGetConnectionUserAndDatabase(out dbNameAndTableOwner);
                }
                catch (Exception exception)
                {
                    warningMessage += exception.Message;
                }
                try
                {
                    dataProvider._comServer.bcGetSQLServerName(company, out sqlServerName);
                }
                catch (Exception exception)
                {
                    warningMessage += exception.Message;
                }
                dataProvider.Disconnect();
            }
            return new ConnectionTestResult
            {
                DbNameAndTableOwner = dbNameAndTableOwner,
                SqlServerName = sqlServerName,
                WarningMessage = warningMessage
            };
        }

        /// <summary>
        /// Carries the values that TestConnection collects from the server's out parameters.
        /// </summary>
        public struct ConnectionTestResult
        {
            public string DbNameAndTableOwner { get; set; }
            public string SqlServerName { get; set; }
            public string WarningMessage { get; set; }
        }

        /// <summary>
        /// Returns pairs keyed by company name with the id as value. Logon and listing happen in
        /// one bcGetAvailableDataConnections call, without an instance or the lock.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetCompanies(string server, string login, string password)
        {
            object[] clientIds = null;
            object[] clientNames = null;
            dynamic comServer = null;
            try
            {
                comServer = Utilities.CreateServerComponent("Global_Srv.GlobalServerComponent", server);
                dynamic encryptionKey = comServer.bcGetEncryptionKey();
                VafReturnCodes result = VafReturnCodes.ComServerError;
                string usedAlgorithm = null;
                bool logonSuccessful = _supportedEncryptionAlgorithms.Any(algorithm =>
                {
                    usedAlgorithm += " " + algorithm;
                    dynamic encryptedPassword = EncryptPassword(algorithm, password, encryptionKey);
                    result = (VafReturnCodes)comServer.bcGetAvailableDataConnections(login, encryptedPassword, out clientIds,
                        out clientNames);
                    return result == VafReturnCodes.Success;
                });
                if (!logonSuccessful)
                {
                    throw new ComServerException(
                        $"Logon to COM Server failed. Server return code: {result}. Encryption algorithm:{usedAlgorithm}");
                }
            }
            catch (ComServerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ComServerException(
                    "Cannot create the server component. Make sure that you are connecting to the right server.", ex);
            }
            finally
            {
                // The server object is disposed whether or not logon succeeded; the arrays were
                // already filled through the out parameters.
                Utilities.DisposeObject(comServer);
            }

            var result2 = new List<KeyValuePair<string, string>>();
            if (clientNames != null && clientIds != null)
            {
                // The loop stops at the shorter array, so surplus entries are dropped. Non-string
                // names and null ids become empty strings.
                for (int i = 0; i < clientNames.Length && i < clientIds.Length; i++)
                {
                    string name = clientNames[i] as string ?? string.Empty;
                    string id = clientIds[i] != null ? clientIds[i].ToString() : string.Empty;
                    result2.Add(new KeyValuePair<string, string>(name, id));
                }
            }
            return result2;
        }
    }
}

/*
 * Exposes a set of administrative request handlers under the service name "Fusion.System": listing
 * network machines and SQL Server instances, reporting the server's file version, describing a
 * directory, checking folder paths, starting the task scheduler, listing companies, and trying out
 * database or global-server credentials. The constructor registers each private static handler by
 * name, and the base service dispatches incoming requests to them. Every handler takes the
 * request, the response to fill, the service and the caller's session. Most handlers check the
 * session for the "Administrator" role before they check parameters, report role and parameter
 * problems through the response head, and report the outcome of a connection test in the response
 * body. The private helpers that start with an underscore do the actual SQL Server work and signal
 * failure only by throwing ApplicationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Sql;
using System.Diagnostics;
using System.Reflection;
using System.Data;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Principal;
using System.DirectoryServices;
using System.Data.SqlClient;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;

namespace Evvilix.Fusion.Server 
{
    /// <summary>
    /// Service that groups the system-level methods; the name given to the base constructor is the
    /// service name clients address.
    /// </summary>
    public class SystemService : AdapterService
    {
        /// <summary>
        /// Handlers are registered once at construction, so a method can be called only if its name
        /// is added here.
        /// </summary>
        public SystemService(IFusionServer server)
            : base("Fusion.System", server)
        {
            // The registered string is the name a client must send, and it can differ from the C#
            // method name, as it does here for GetMachines.
            AddMethod("GetMashines", (request, response, adapterService, session) => GetMachines(request, response, adapterService, session));
            AddMethod("GetSqlServers", (request, response, adapterService, session) => GetSqlServers(request, response, adapterService, session));
            AddMethod("GetDirectoryInfo", (request, response, adapterService, session) => GetDirectoryInfo(request, response, adapterService, session));
            AddMethod("TestDbConnection", (request, response, adapterService, session) => TestDbConnection(request, response, adapterService, session));
            AddMethod("TestGlobalConnection", (request, response, adapterService, session) => TestGlobalConnection(request, response, adapterService, session));
            AddMethod("TestDbAdminConnection", (request, response, adapterService, session) => TestDbAdminConnection(request, response, adapterService, session));
            AddMethod("TestEdiPath", (request, response, adapterService, session) => TestEdiPath(request, response, adapterService, session));
            AddMethod("GetVersion", (request, response, adapterService, session) => GetVersion(request, response, adapterService, session));
            AddMethod("StartScheduler", (request, response, adapterService, session) => StartScheduler(request, response, adapterService, session));
            AddMethod("FindGlobalCompanies", (request, response, adapterService, session) => FindGlobalCompanies(request, response, adapterService, session));
        }

        /// <summary>
        /// Checks run in a fixed order: role, body, GlobalServer, Login, Password. The first
        /// failure stops the chain with its own code from -34000 up to -34004, none of which are
        /// members of FusionErrorCode. A call with no body from a non-administrator therefore gets
        /// -34000, not -34001.
        /// </summary>
        private static void FindGlobalCompanies(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // The role check comes before the body check, so a non-administrator is refused even
            // with a valid body.
            if (!session.IsInRole("Administrator"))
            {
                response.Head.ErrorCode = -34000;
                response.Head.ErrorMessage = "Loged on user is NOT administrator";
            }
            else if (request?.Body == null)
            {
                response.Head.ErrorCode = -34001;
                response.Head.ErrorMessage = "Error with body, no body was supplied";
            }
            else 
            {
                // The "as string" cast turns a missing or non-string value into null, which the
                // IsNullOrEmpty test below rejects like an empty string.
                var globalServer = request.Body["GlobalServer"] as string;

                if (string.IsNullOrEmpty(globalServer))
                {
                    response.Head.ErrorCode = -34002;
                    response.Head.ErrorMessage = "Error with 'GlobalServer' parameter";
                }
                else
                {
                    var login = request.Body["Login"] as string;

                    if (string.IsNullOrEmpty(login))
                    {
                        response.Head.ErrorCode = -34003;
                        response.Head.ErrorMessage = "Error with 'Login' paramter";
                    }
                    else
                    {
                        // An empty password is refused here, unlike the connection tests further
                        // down, which accept an empty password.
                        var password = request.Body["Password"] as string;

                        if (string.IsNullOrEmpty(password))
                        {
                            response.Head.ErrorCode = -34004;
                            response.Head.ErrorMessage = "Error with 'Password' paramter";
                        }
                        else
                        {
                            try
                            {
                                // The result is enumerated as key/value pairs: keys become the
                                // company names and values the client ids.
                                var companies = ComServer.GetCompanies(globalServer, login, password);

                                // Both arrays are built from the same result in enumeration order,
                                // so a client pairs Companies[i] with ClientIds[i] by index.
                                response.Body["Companies"] = companies.Select(item => item.Key).ToArray();
                                response.Body["ClientIds"] = companies.Select(item => item.Value).ToArray();
                            }
                            catch (Exception e)
                            {
                                // Any failure from the lookup gets code -34005. The inner
                                // exception's message is appended straight after the outer one,
                                // with no separator.
                                response.Head.ErrorCode = -34005;
                                response.Head.ErrorMessage = e.Message;
                                if (e.InnerException != null)
                                {
                                    response.Head.ErrorMessage += e.InnerException.Message;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports the file version of the entry assembly, meaning the hosting executable and not
        /// this library, and needs no role or parameters.
        /// </summary>
        private static void GetVersion(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var assemblyLoc = Assembly.GetEntryAssembly().Location;
            var version2 = FileVersionInfo.GetVersionInfo(assemblyLoc);

            response.Body["FileVersion"] = version2.FileVersion.ToString();
            response.Body["Major"] = version2.FileMajorPart;
            response.Body["Minor"] = version2.FileMinorPart;
            response.Body["Build"] = version2.FileBuildPart;
            // FileVersionInfo calls the fourth version component the private part; it is sent
            // under the key "Revision".
            response.Body["Revision"] = version2.FilePrivatePart;
        }

        /// <summary>
        /// Verifies that a SQL login on a server may create databases, by connecting to "master"
        /// through _TestDbAdminConnection. Refusals by role or parameters go to the head (-1007
        /// NotAdministrator, -1008 ErrorInParameters). The outcome of the test itself always goes
        /// to the body as "success" and "error", and in that case the head code is left as it was.
        /// </summary>
        private static void TestDbAdminConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (session.IsInRole("Administrator"))
            {
                if (request != null)
                {
                    if (request.Body != null)
                    {
                        try
                        {
                            // A null field value makes ToString throw, so a missing field ends in
                            // the outer catch and returns -1008 instead of failing the call.
                            string dbserver = request.Body["dbserver"].ToString();
                            string dblogin = request.Body["dblogin"].ToString();
                            string dbpassword = request.Body["dbpassword"].ToString();

                            // Only the server and login must be non-empty; an empty password is
                            // passed on as is, for example for a login that has no password.
                            if ((dbserver.Length == 0) || (dblogin.Length == 0))
                            {
                                response.Head.ErrorCode = -1008;
                                response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                            }
                            else
                            {
                                // The body is replaced instead of written into, so no field from
                                // the request's body is echoed back in the reply.
                                response.Body = new MessageBody();

                                try
                                {
                                    _TestDbAdminConnection(dbserver, dblogin, dbpassword);

                                    response.Body["success"] = true;
                                    response.Body["error"] = "";
                                }
                                catch (Exception e)
                                {
                                    response.Body["success"] = false;
                                    // Only the outer exception message reaches the client. For a
                                    // wrapped failure that is the wrapper's text, such as "Unable
                                    // to determine if the user has enough privilege", without the
                                    // driver's detail.
                                    response.Body["error"] = e.Message;
                                }
                            }
                        }
                        catch
                        {
                            response.Head.ErrorCode = -1008;
                            response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                        }
                    }
                    else
                    {
                        response.Head.ErrorCode = -1008;
                        response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                    }
                }
                else
                {
                    response.Head.ErrorCode = -1008;
                    response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                }
            }
            else
            {
                response.Head.ErrorCode = -1007;
                response.Head.ErrorMessage = "Not administrator, no access";
                Logging.LogError(Severity.Error, "Not administrator, sender is {0}", request.Head.Sender.Endpoint);
            }
        }

        /// <summary>
        /// Tests credentials against a global server through ComServer.TestConnection. It uses the
        /// same role, null and parameter checks and the same error codes as TestDbAdminConnection,
        /// but builds a separate body and assigns it only after the test has finished.
        /// </summary>
        private static void TestGlobalConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (session.IsInRole("Administrator"))
            {
                if (request != null)
                {
                    if (request.Body != null)
                    {
                        try
                        {
                            // The keys here are lower case ("globalserver" and so on), unlike the
                            // mixed-case keys that FindGlobalCompanies reads.
                            var globalServer = request.Body["globalserver"].ToString();
                            var globalCompany = request.Body["globalcompany"].ToString();
                            var globalLogin = request.Body["globallogin"].ToString();
                            var globalPassword = request.Body["globalpassword"].ToString();

                            // Server, company and login must be non-empty; the password may be
                            // empty.
                            if ((globalServer.Length == 0) || (globalCompany.Length == 0) || (globalLogin.Length == 0))
                            {
                                response.Head.ErrorCode = -1008;
                                response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                            }
                            else
                            {
                                var body = new MessageBody();

                                try
                                {
                                    var res = ComServer.TestConnection(globalServer, globalCompany, globalLogin, globalPassword);
                                      
                                    body["success"] = true;
                                    body["dbnameandowner"] = res.DbNameAndTableOwner;
                                    body["sqlservername"] = res.SqlServerName;
                                    // On success "error" carries the warning text from the test
                                    // result, so a successful reply can still have a non-empty
                                    // error field.
                                    body["error"] = res.WarningMessage;
                                }
                                catch (Exception e)
                                {
                                    body["success"] = false;
                                    body["error"] = e.Message;
                                }

                                // Assigned after both branches so the reply body holds either the
                                // full success set or just success=false and the message.
                                response.Body = body;
                            }
                        }
                        catch
                        {
                            response.Head.ErrorCode = -1008;
                            response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                        }
                    }
                    else
                    {
                        response.Head.ErrorCode = -1008;
                        response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                    }
                }
                else
                {
                    response.Head.ErrorCode = -1008;
                    response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                }
            }
            else
            {
                response.Head.ErrorCode = -1007;
                response.Head.ErrorMessage = "Not administrator, no access";
                Logging.LogError(Severity.Error, "Not administrator, sender is {0}", request.Head.Sender.Endpoint);
            }
        }

        /// <summary>
        /// Tests a login against a named database through _TestDbConnection. The checks and codes
        /// are the same as in TestDbAdminConnection, except that the database name is also
        /// required.
        /// </summary>
        private static void TestDbConnection(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (session.IsInRole("Administrator"))
            {
                if (request != null)
                {
                    if (request.Body != null)
                    {
                        try
                        {
                            string dbserver = request.Body["dbserver"].ToString();
                            string dbname = request.Body["dbname"].ToString();
                            string dblogin = request.Body["dblogin"].ToString();
                            string dbpassword = request.Body["dbpassword"].ToString();

                            // The database name is required here because the connection opens that
                            // catalogue directly, while the admin test always uses "master".
                            if ((dbserver.Length == 0) || (dbname.Length == 0) || (dblogin.Length == 0))
                            {
                                response.Head.ErrorCode = -1008;
                                response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                            }
                            else
                            {
                                response.Body = new MessageBody();

                                try
                                {
                                    _TestDbConnection(dbserver, dbname, dblogin, dbpassword);

                                    response.Body["success"] = true;
                                    response.Body["error"] = "";
                                }
                                catch (Exception e)
                                {
                                    response.Body["success"] = false;
                                    response.Body["error"] = e.Message;
                                }
                            }
                        }
                        catch
                        {
                            response.Head.ErrorCode = -1008;
                            response.Head.ErrorMessage = "Error in parameters, request cannot be handled";
                        }
                    }
                    else
                    {
                        response.Head.ErrorCode = -1008;
                        response.Head.ErrorMessage = "Error in parameters, request cannot be handled";
                    }
                }
                else
                {
                    response.Head.ErrorCode = -1008;
                    response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                }
            }
            else
            {
                response.Head.ErrorCode = -1007;
                response.Head.ErrorMessage = "Not administrator, no access";
                Logging.LogError(Severity.Error, "Not administrator, sender is {0}", request.Head.Sender.Endpoint);
            }
        }
        /// <summary>
        /// Returns the domain or workgroup computers as the string array "AllComputers", with this
        /// machine placed first. Example: the list ["ALPHA", "(local)", "BETA"] on host "BETA"
        /// gives ["BETA", "ALPHA"]. A null request leaves the response untouched.
        /// </summary>
        private static void GetMachines(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (request != null)
            {
                if (session.IsInRole("Administrator"))
                {
                    var theAllComputers = GetComputers();

                    var thisServer = Dns.GetHostName();

                    // The entry "(local)" or a case-insensitive match with the host name counts as
                    // finding this machine in the list.
                    var thisMachine = theAllComputers.Any(server => server == "(local)" || string.Equals(server, thisServer, StringComparison.OrdinalIgnoreCase));

                    var computers = new ArrayList();

                    // This machine goes in under its DNS host name, so "(local)" is never sent to
                    // the client.
                    if (thisMachine)
                    {
                        computers.Add(thisServer);
                    }

                    foreach (var computer in theAllComputers)
                    {
                        // The loop skips "(local)" and the host name so that the machine added
                        // above does not appear a second time.
                        if (computer != "(local)" && computer != thisServer)
                        {
                            computers.Add(computer);
                        }
                    }

                    var body = new MessageBody();

                    // The ArrayList is turned into a typed string[] so that the body holds a plain
                    // string array instead of an object array.
                    body["AllComputers"] = computers.ToArray(typeof(string));

                    response.Body = body;
                }
                else
                {
                    response.Head.ErrorCode = -1007;
                    response.Head.ErrorMessage = "Not administrator, no access";
                    Logging.LogError(Severity.Error, "Not administrator, sender is {0}", request.Head.Sender.Endpoint);
                }
            }
        }

        /// <summary>
        /// Lists the SQL Server instances that SqlDataSourceEnumerator can see from this host as a
        /// sorted string array "SqlServers". When none are found, the array is empty and not
        /// missing.
        /// </summary>
        private static void GetSqlServers(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (request != null)
            {
                if (session.IsInRole("Administrator"))
                {
                    var body = new MessageBody();

                    var sqlSourceEnumerator = SqlDataSourceEnumerator.Instance;

                    var dataTable = sqlSourceEnumerator.GetDataSources();

                    var sqlServers = new List<string>();

                    if (dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // The enumerator's table has one row per instance; a default instance
                            // has an empty or DBNull InstanceName, which the cast turns into null.
                            var serverName = row["ServerName"] as string;
                            var instanceName = row["InstanceName"] as string;

                            if (!string.IsNullOrEmpty(instanceName))
                            {
                                // A named instance is written in the usual SERVER\INSTANCE form,
                                // for example ServerName "DB1" with InstanceName "SQLEXPRESS"
                                // gives "DB1\SQLEXPRESS", while a default instance stays "DB1".
                                sqlServers.Add(serverName + "\\" + instanceName);
                            }
                            else
                            {
                                sqlServers.Add(serverName);
                            }
                        }
                    }

                    // Sorting uses the default culture-aware string comparison, so the order does
                    // not depend on the order in which servers answered discovery.
                    sqlServers.Sort();
                    body["SqlServers"] = sqlServers.ToArray();

                    response.Body = body;
                }
                else
                {
                    response.Head.ErrorCode = -1007;
                    response.Head.ErrorMessage = "Not administrator, no access";
                    Logging.LogError(Severity.Error, "Not administrator, sender is {0}", request.Head.Sender.Endpoint);
                }
            }
        }

        /// <summary>
        /// Describes one directory as a case-insensitive dictionary under "DirectoryInfo". Unlike
        /// the handlers above, it does not check the session role, and it reports errors through
        /// response.SetError.
        /// </summary>
        private static void GetDirectoryInfo(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // A missing or non-string "directory" value gives null and the error TagNotFound,
            // which is an alias of ErrorInParameters (-1008).
            string directoryName = request.Body["directory"] as string;

            if (directoryName == null)
            {
                response.SetError(FusionErrorCode.TagNotFound, "directory");
                return;
            }

            // Constructing DirectoryInfo can throw on a malformed path; such failures are caught
            // below and reported like a missing directory.
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);

                if (!directoryInfo.Exists)
                {
                    // DirectoryDoesNotExist is an alias of NotFound (-1015), so a missing folder
                    // and an unreadable path both give that code.
                    response.SetError(FusionErrorCode.DirectoryDoesNotExist, "Directory " + directoryName + " does not exist.");
                    return;
                }

                // A case-insensitive table lets callers read "name" or "Name" with the same
                // result; 10 is only its starting capacity.
                IDictionary dirInfo = CollectionsUtil.CreateCaseInsensitiveHashtable(10);

                dirInfo["Name"] = directoryInfo.Name;
                dirInfo["FullName"] = directoryInfo.FullName;
                dirInfo["Attributes"] = directoryInfo.Attributes;
                dirInfo["CreationTime"] = directoryInfo.CreationTime;
                dirInfo["LastAccessTime"] = directoryInfo.LastAccessTime;
                dirInfo["LastWriteTime"] = directoryInfo.LastWriteTime;

                response.Body["DirectoryInfo"] = dirInfo;
                // The code is set to 0 (OK) explicitly, so a successful reply always carries a
                // zero error code.
                response.Head.ErrorCode = 0;
            }
            catch (Exception ex)
            {
                // The client gets only the directory name; the exception itself goes to the log.
                response.SetError(FusionErrorCode.DirectoryDoesNotExist, "Couldn't open the following directory: " + directoryName);
                Logging.Log(LogContent.Error, "The following exception occurred while opening " + directoryName, ex);
            }
        }

        /// <summary>
        /// Starts the task processor's scheduler and leaves the response as it is, so the reply
        /// carries whatever head and body the dispatcher gave it.
        /// </summary>
        private static void StartScheduler(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            TaskProcessor.StartScheduler();
        }

        /// <summary>
        /// Checks that configured folders exist. If "erpfilepath" is given it must exist; otherwise
        /// the reply is "notfound" plus success=false. With no EDI paths at all, success depends
        /// only on the ERP path. Otherwise success needs either "edifilepath" or "altedifilepath"
        /// to exist.
        /// </summary>
        private static void TestEdiPath(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (request != null)
            {

                if (request.Body != null)
                {
                    try
                    {
                        // Every path is read with "as string", so a missing or non-string value is
                        // null and counts as not supplied.
                        string erpFilePath = request.Body["erpfilepath"] as string;                        
                        string ediFilePath = request.Body["edifilepath"] as string;
                        string altEdiFilePath = request.Body["altedifilepath"] as string;
                        bool erpPathFound = false;
                        if (erpFilePath != null)
                        {
                            try
                            {
                                // A path that does not exist ends the call at once with its own
                                // "notfound" value, before any EDI path is looked at.
                                if (Directory.Exists(erpFilePath))
                                {
                                    response.Body["success"] = true;
                                    erpPathFound = true;
                                }
                                else
                                {
                                    response.Body["notfound"] = erpFilePath;
                                    response.Body["success"] = false;
                                    return;
                                }
                            }
                            catch
                            {
                                // An exception while checking the ERP path sets success=false but
                                // does not return, so the EDI checks below still run and set
                                // success again.
                                response.Body["success"] = false;
                            }
                        }

                        //In case this is a global client record we do not need Edi or AltEdi to be valid
                        if (ediFilePath == null && altEdiFilePath == null)
                        {
                            // Example: with all three paths null, erpPathFound stays false and the
                            // reply is success=false with this explanatory "notfound" text.
                            if (!erpPathFound)
                            {
                                response.Body["notfound"] = "EdiFilePath=null and AltEdiFilePath=null (meaning global client) and ErpFilePath is also null....";
                            }
                            response.Body["success"] = erpPathFound;
                            return;
                        }

                        // Directory.Exists returns false for null, so when only one EDI path is
                        // supplied the other simply fails its test and does not throw.
                        if (Directory.Exists(ediFilePath))
                        {
                            response.Body["success"] = true;
                            return;
                        }

                        if (Directory.Exists(altEdiFilePath))
                        {
                            response.Body["success"] = true;
                            return;
                        }

                        // Example: edifilepath "X" missing and altedifilepath null gives notfound
                        // "X or " with success=false.
                        response.Body["notfound"] = ediFilePath + " or " + altEdiFilePath;
                        response.Body["success"] = false;
                    }
                    catch
                    {
                        response.Head.ErrorCode = -1008;
                        response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                    }
                }
                else
                {
                    response.Head.ErrorCode = -1008;
                    response.Head.ErrorMessage = "Error in paramteres, request cannot be handled";
                }
            }
            else
            {
                response.Head.ErrorCode = -1007;
                response.Head.ErrorMessage = "Not administrator, no access";
            }
        }

        /// <summary>
        /// Opens a connection to the given database with SQL authentication and runs a trivial
        /// query on sysobjects, which proves that the login can both log in and read that
        /// catalogue. It returns normally on success and otherwise throws ApplicationException.
        /// </summary>
        private static void _TestDbConnection(string dbserver, string dbname, string dblogin, string dbpassword)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = dbserver,
                InitialCatalog = dbname,
                UserID = dblogin,
                Password = dbpassword
            };

            using (var connection = new SqlConnection(builder.ToString()))
            {
                try
                {
                    connection.Open();

                    // Open either succeeds or throws; this state check turns any other result into
                    // an explicit ApplicationException naming the server.
                    if (connection.State == ConnectionState.Open)
                    {
                        using (var command = new SqlCommand("select count(*) from sysobjects", connection))
                        {
                            command.ExecuteScalar();
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Could not establish a SQL connection with " + builder.DataSource);
                    }
                }
                catch (ApplicationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Driver and network errors are wrapped with a short message; the caller sends
                    // only this outer message to the client.
                    throw new ApplicationException("Connection failed.", ex);
                }
                finally
                {
                    // Closes the connection explicitly before the using block disposes of it; the
                    // state check avoids closing one that never opened.
                    if ((connection != null) && (connection.State != ConnectionState.Closed))
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Checks on "master" whether a login may set up databases. Membership of sysadmin is
        /// enough. Otherwise the login must be in dbcreator and also in securityadmin. Each refusal
        /// throws ApplicationException with its own reason, which the caller puts in the reply's
        /// "error".
        /// </summary>
        private static void _TestDbAdminConnection(string dbserver, string dblogin, string dbpassword)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = dbserver,
                InitialCatalog = "master",
                UserID = dblogin,
                Password = dbpassword
            };

            using (var connection = new SqlConnection(builder.ToString()))
            {
                try
                {
                    connection.Open();

                    if (connection.State != ConnectionState.Open)
                    {
                        throw new ApplicationException("Could not establish a SQL connection with " + builder.DataSource);
                    }

                    // IS_SRVROLEMEMBER returns 1 for a member, 0 for a non-member and NULL for an
                    // unknown role or login. NULL is treated as an error, not as "not a member".
                    using (var command = new SqlCommand("select IS_SRVROLEMEMBER('sysadmin')", connection))
                    {
                        var value = command.ExecuteScalar();

                        if ((value == null) || (value is DBNull))
                        {
                            throw new ApplicationException("Invalid user or role; 'sysadmin' role required");                            
                        }

                        // Any non-zero result means sysadmin, which covers every check below, so
                        // the method returns early.
                        if (int.Parse(value.ToString()) != 0)
                        {
                            return;
                        }
                    }

                    // If the user does not belong to the 'sysadmin' role
                    // He can still create the database in the system if it belongs
                    // To the 'dbcreator' role
                    using (var command = new SqlCommand("select IS_SRVROLEMEMBER('dbcreator')", connection))
                    {
                        var value = command.ExecuteScalar();

                        if ((value == null) || (value is DBNull))
                        {
                            throw new ApplicationException("Invalid user or role; 'dbcreator' role required");
                        }

                        // Example: sysadmin 0 and dbcreator 0 stops here with "Not enough
                        // privilege to create tables.", and the securityadmin query never runs.
                        if (int.Parse(value.ToString()) != 1)
                        {
                            throw new ApplicationException("Not enough privilege to create tables.");
                        }
                    }

                    // If the user is a member of the 'securityadmin' role it can also add user accounts:
                    using (var command = new SqlCommand("select IS_SRVROLEMEMBER('securityadmin')", connection))
                    {
                        var value = command.ExecuteScalar();

                        if ((value == null) || (value is DBNull))
                        {
                            throw new ApplicationException("Invalid user or role; 'securityadmin' role required");
                        }

                        // Example: sysadmin 0, dbcreator 1 and securityadmin 0 ends here with "Not
                        // enough privilege to create users."; falling through with 1 means
                        // success.
                        if (int.Parse(value.ToString()) == 0)
                        {
                            throw new ApplicationException("Not enough privilege to create users.");
                        }
                    }
                }
                catch (ApplicationException)
                {
                    // Rethrown unchanged so the specific role messages above reach the client
                    // instead of the generic wrapper below.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Unable to determine if the user has enough privilege", ex);
                }
            }
        }

        
        /// <summary>
        /// Gets list of all servers visible in current domain.
        /// If current machine is not member of domain - workgroup is used as current domain name.
        /// </summary>
        /// <returns>List of all servers visible in current domain.</returns>
        public static List<string> GetComputers()
        {
            // The domain is taken from the name of the process's Windows identity rather than from
            // the environment.
            string domainName = null;

            WindowsIdentity window = WindowsIdentity.GetCurrent();

            if (window != null)
            {
                string userName = window.Name;

                // Windows account names take the form DOMAIN\account, so the text before the first
                // backslash is the domain. For example "CORP\svc" gives "CORP".
                int slashPos = userName.IndexOf(@"\", StringComparison.InvariantCultureIgnoreCase);

                // Detect domain name by extracting user name
                // Environment.UserDomainName is bogus
                if (slashPos > -1)
                {
                    domainName = userName.Substring(0, slashPos);
                }

                // If DomainName is empty - user logged in with local computer account
                // and the machine is NOT member of any domain but rather a member of workgroup.

                if (string.IsNullOrEmpty(domainName))
                {
                    // A name with no backslash, or an empty prefix, falls back to "Workgroup" as
                    // the container to browse.
                    domainName = "Workgroup";
                }
            }

            using (DirectoryEntry root = new DirectoryEntry(string.Format(@"WinNT://{0}", domainName)))
            {
                // The schema filter keeps only child entries of class "computer", dropping users,
                // groups and other objects.
                root.Children.SchemaFilter.Add("computer");

                // Names are copied into a list before the root entry is disposed of, so the result
                // stays valid after the directory connection is closed.
                return root.Children.Cast<DirectoryEntry>().Select(entry => entry.Name).ToList();
            }
        }
    }
}

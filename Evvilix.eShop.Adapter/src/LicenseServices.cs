/*
 * Exposes license and order-quota operations as messaging methods under the "eShop.License"
 * service, each handler writing its result or error code into the response message. A license is
 * loaded lazily from a file under the current user's home path, then cached in the session as the
 * "License" user property. It can be replaced by an uploaded attachment or by a copy downloaded
 * from the license server, and writing a new file clears that cache so the next read reloads from
 * disk. A per-user transaction counter, also cached in the session, is checked against the license
 * limit on each authorization. Administrators are mailed quota and expiry warnings, at most once a
 * day per session and kind.
 */
using System;
using System.IO;
using System.Text;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Lib;
using System.Data;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Licensing;
using Evvilix.eShop.Lib.Configuration;
using System.Net.Mail;
using System.Net;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

namespace Evvilix.eShop.Adapter
{
    /// <summary>
    /// Adapter service whose handlers share state only through session user properties and the
    /// license and transaction files in the user's home path.
    /// </summary>
    public class LicenseServices : AdapterService
    {
        /// <summary>
        /// Only records that Dispose ran; this class holds no resources of its own.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Registers seven request names, and each delegate forwards to the instance method of the
        /// same name. The name passed to the base constructor is the address other services use to
        /// reach these methods.
        /// </summary>
        public LicenseServices(IFusionServer server, eShopAdapter parent)
            : base("eShop.License", server)
        {
            AddMethod("VerifyLicense", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.VerifyLicense(request, response, adapterService, session);
            }, true);
            AddMethod("GetLicenseData", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.GetLicenseData(request, response, adapterService, session);
            }, true);
            AddMethod("UpdateLicenseFile", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.UpdateLicenseFile(request, response, adapterService, session);
            }, true);
            AddMethod("SaveLicenseFile", null, typeof(IMessageBody), delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.SaveLicenseFile(request, response, adapterService, session);
            }, true);
            AddMethod("GetLicenseFile", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.GetLicenseFile(request, response, adapterService, session);
            }, true);
            AddMethod("AuthorizeTransaction", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.AuthorizeTransaction(request, response, adapterService, session);
            }, true);
            AddMethod("GetShortLicenseData", null, null, delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                this.GetShortLicenseData(request, response, adapterService, session);
            }, true);
        }

        /// <summary>
        /// Sets the flag on the first call only, and the finally block passes every call on to the
        /// base class, even when the flag is already set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this._disposed == false)
                {
                    this._disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Returns the stored license file unchanged as a file attachment, read from the same path
        /// GetLicense loads. If the file is absent, the response gets a LicenseFileNotFound error
        /// carrying the full path that was checked.
        /// </summary>
        internal void GetLicenseFile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            string filename = FileUtil.JoinPath(session.CurrentUser.Homepath, LicenseFilePath);
            FileInfo fi = new FileInfo(filename);
            if (fi.Exists)
            {
                FileAttachment fa = new FileAttachment(fi.Name, fi.FullName);
                response.Attachments = new MessageAttachments();
                response.Attachments.AddAttachment(fa);
            }
            else
            {
                string errMessage = eShopError.SetError(response, eShopErrorCode.LicenseFileNotFound, filename);
                Logging.Log(LogContent.Error, errMessage);
            }
        }

        /// <summary>
        /// Builds two tables from the session's cached license: "License" with one row, and
        /// "Modules" with one row per module. Both go into the response body, and ErrorCode is set
        /// to 0.
        /// </summary>
        internal void GetLicenseData(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            try
            {
                Evvilix.Sys.Lib.Licensing.License license = GetLicense(session);

                // The row is added to the table before its cells are set, so the values are
                // written straight into the table's row.
                DataTable tbl = new DataTable("License");
                tbl.Columns.Add("CustomerName", typeof(string));
                tbl.Columns.Add("CustomerNumber", typeof(string));
                tbl.Columns.Add("LicenseNumber", typeof(string));
                tbl.Columns.Add("TransactionLimit", typeof(int));
                tbl.Columns.Add("TransactionTotal", typeof(int));
                DataRow row = tbl.NewRow();
                tbl.Rows.Add(row);

                row["CustomerName"] = license.Customer.Name;
                row["CustomerNumber"] = license.Customer.Number;
                row["LicenseNumber"] = license.LicenseNumber;
                row["TransactionLimit"] = license.Transaction.Limit;
                // Int.MaxValue marks an unlimited license, so no counter is read and the total is
                // reported as 0.
                if (license.Transaction.Limit == int.MaxValue)
                {
                    row["TransactionTotal"] = 0;
                }
                else
                {
                    // A counter that can't be read doesn't fail the whole call: TransactionTotal
                    // becomes -1, so a client can tell "unknown" apart from a real count.
                    try
                    {
                        row["TransactionTotal"] = GetTransactionInfo(session).Current;
                    }
                    catch (Exception exTI)
                    {
                        row["TransactionTotal"] = -1;
                        Logging.Log(LogContent.Error, "GetTransactionInfo() failed", exTI);
                    }
                }


                DataTable tblM = new DataTable("Modules");
                tblM.Columns.Add("Name", typeof(string));
                tblM.Columns.Add("ModuleId", typeof(string));
                tblM.Columns.Add("Available", typeof(bool));
                tblM.Columns.Add("ExpireDays", typeof(int));
                tblM.Columns.Add("ExpireDate", typeof(DateTime));
                tblM.Columns.Add("RealExpireDate", typeof(DateTime));
                foreach (LicenseModule lm in license.Modules)
                {
                    row = tblM.NewRow();
                    tblM.Rows.Add(row);

                    row["Name"] = lm.Name;
                    row["ModuleId"] = lm.ModuleId;
                    row["Available"] = lm.Available;
                    row["ExpireDate"] = lm.ExpireDate;
                    row["ExpireDays"] = lm.ExpireDays;
                    row["RealExpireDate"] = lm.RealExpireDate;
                }
                response.Body["License"] = tbl;
                response.Body["Modules"] = tblM;
                response.Head.ErrorCode = 0;
            }
            catch (LicenseException exLe)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFormatError, LicenseFilePath);
                Logging.Log(LogContent.Error, message, exLe);
            }
            catch (Exception exE)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFileNotFound, LicenseFilePath);
                Logging.Log(LogContent.Error, message, exE);
            }
        }


        /// <summary>
        /// Returns only the license number and customer fields as plain body values. A license with
        /// no customer gives null for both customer fields instead of failing.
        /// </summary>
        internal void GetShortLicenseData(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            try
            {
                Evvilix.Sys.Lib.Licensing.License license = GetLicense(session);
                response.Body["LicenseNumber"] = license.LicenseNumber;
                if (license.Customer != null)
                {
                    response.Body["CustomerName"] = license.Customer.Name;
                    response.Body["CustomerNumber"] = license.Customer.Number;
                }
                else
                {
                    response.Body["CustomerName"] = null;
                    response.Body["CustomerNumber"] = null;

                }
                response.Head.ErrorCode = 0;
            }
            catch (LicenseException exLe)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFormatError, LicenseFilePath);
                Logging.Log(LogContent.Error, message, exLe);
            }
            catch (Exception exE)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFileNotFound, LicenseFilePath);
                Logging.Log(LogContent.Error, message, exE);
            }
        }

        /// <summary>
        /// Loads the license once per session. Later calls return the object stored under "License"
        /// until InvalidateAndWriteNewLicense sets that property to null. Loading checks the file
        /// against LicensePublicParameters, and any load exception reaches the caller.
        /// </summary>
        internal static Evvilix.Sys.Lib.Licensing.License GetLicense(IFusionSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "The session cannot be null");
            }
            Evvilix.Sys.Lib.Licensing.License license = (Evvilix.Sys.Lib.Licensing.License)session.GetUserProperty("License");
            if (license == null)
            {
                string filename = FileUtil.JoinPath(session.CurrentUser.Homepath, LicenseFilePath);
                license = new Evvilix.Sys.Lib.Licensing.License();
                license.LoadLicenseFile(filename, LicensePublicParameters);
                session.SetUserProperty("License", license);
            }
            return license;
        }

        /// <summary>
        /// The Synchronized attribute locks on this instance, so this method never overlaps
        /// SaveLicenseFile or AuthorizeTransaction on the same service object. GetLicense runs
        /// before the try block, so a load failure here is not turned into a response error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void UpdateLicenseFile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Evvilix.Sys.Lib.Licensing.License license = GetLicense(session);
            // An online update needs the LicenseId to build the request, so a license without one
            // gets a GeneralUpdateLicenseError and nothing is downloaded.
            if (string.IsNullOrEmpty(license.LicenseId))
            {
                string message = eShopError.SetError(response, eShopErrorCode.GeneralUpdateLicenseError, "LicenseId is missing. Probably old license format.");
                Logging.Log(LogContent.Warning, message);
                return;
            }
            try
            {
                // UpdateLicense clears the cached license when it writes the new file.
                // GetLicenseData then reloads from disk and fills the response with the updated
                // values.
                UpdateLicense(response, session, license);
                GetLicenseData(request, response, adapterService, session);
            }
            catch (Exception exU)
            {
                string message = eShopError.SetError(response, eShopErrorCode.GeneralUpdateLicenseError, "Unable to update license. " + exU.Message);
                Logging.Log(LogContent.Warning, message);
            }
            
        }

        /// <summary>
        /// Downloads a fresh license for currentLicense.LicenseId, verifies it, and writes it
        /// through InvalidateAndWriteNewLicense. It returns the parsed new license, or
        /// currentLicense unchanged when there is no LicenseId or any step throws, so callers
        /// always get a usable object back.
        /// </summary>
        private static Evvilix.Sys.Lib.Licensing.License UpdateLicense(IMessage response, IFusionSession session, Evvilix.Sys.Lib.Licensing.License currentLicense)
        {
            
            if (string.IsNullOrEmpty(currentLicense?.LicenseId))
            {
                return currentLicense;
            }
            try
            {
                // The current order count goes with the request. It stays -1 when the counter
                // can't be read, and that failure is ignored so the update still goes ahead.
                int transCount = -1;

                try
                {
                    var ti = GetTransactionInfo(session);
                    transCount = ti.Current;
                }
                catch (Exception)
                {

                }

                // The LicenseId and count are put into the request URL as query parts. For
                // example, a count of 812 becomes currentTransactionCount=812.
                string downloadUrl = string.Format("https://license.evvilix.example/api/license/{0}?currentTransactionCount={1}", currentLicense.LicenseId, transCount);
                Evvilix.Sys.Lib.Licensing.License newLicense = new Evvilix.Sys.Lib.Licensing.License();
                using (WebClient client = new WebClient())
                {
                    var ass = Assembly.GetEntryAssembly();
                    string path = ass.Location;

                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);

                    // The User-Agent carries the entry assembly's file major and minor version
                    // plus the trimmed user id, full name and e-mail. Line breaks are replaced by
                    // spaces, because a header value must stay on one line.
                    string userAgentData = string.Format("Evvilix/{0}.{1} ({2};{3};{4})", info.FileMajorPart, info.FileMinorPart, session.CurrentUser.UserId?.Trim(), session.CurrentUser.Fullname?.Trim(), session.CurrentUser.Email?.Trim()).Replace(Environment.NewLine, " ").Trim();
                    client.Headers[HttpRequestHeader.UserAgent] = userAgentData;


                    // LoadLicense parses and checks the downloaded text before it is written, so
                    // text that fails to load throws and is never saved to disk.
                    var license = client.DownloadString(downloadUrl);
                    newLicense.LoadLicense(license, LicensePublicParameters);
                    InvalidateAndWriteNewLicense(response, session, license);
                    return newLicense;
                }

            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "Unable to update license from evvilix.example", ex.ToString());
                return currentLicense;
            }
        }

        /// <summary>
        /// Locks on this instance like the other file-writing handlers, so two uploads can't
        /// interleave their temp-file moves.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void SaveLicenseFile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            string base64Data = null;
            Evvilix.Sys.Lib.Licensing.License license = new Evvilix.Sys.Lib.Licensing.License();
            // Only the first attachment is read. It may hold the license text as bytes, decoded
            // with the attachment's own Encoding, or as a path to a file whose text is read.
            if (request.Attachments != null && request.Attachments.AttachmentCount > 0)
            {
                IAttachment attachment = request.Attachments[0];
                if (attachment.ContentType == AttachmentContentType.Binary)
                {
                    base64Data = ((ByteAttachment)attachment).Encoding.GetString((byte[])attachment.Content);
                }
                else if (attachment.ContentType == AttachmentContentType.FilePath)
                {
                    // Passing true lets StreamReader pick the encoding from a byte order mark, if
                    // the file has one.
                    using (StreamReader sr = new StreamReader((string)attachment.Content, true))
                    {
                        base64Data = sr.ReadToEnd();
                    }
                }
            }
            // If there is no attachment, the type is unsupported, or the text is empty, the call
            // ends with LicenseFileNotFound and nothing on disk changes.
            if (string.IsNullOrEmpty(base64Data))
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFileNotFound, "attachment missing");
                Logging.Log(LogContent.Warning, message);
                return;
            }
            // The upload is parsed against the public key before anything is written, so text that
            // fails to load leaves the existing license file in place.
            try
            {
                license.LoadLicense(base64Data, LicensePublicParameters);
            }
            catch (Exception ex)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFormatError, "Base64LicenseData");
                Logging.Log(LogContent.Error, message, ex);
                return;
            }

            InvalidateAndWriteNewLicense(response, session, base64Data);
        }

        /// <summary>
        /// Replaces the license file with the given text and clears the session caches that depend
        /// on it. On success it sets ErrorCode to 0; on any I/O failure it sets FileSaveFailed
        /// instead.
        /// </summary>
        private static void InvalidateAndWriteNewLicense(IMessage response, IFusionSession session, string license)
        {
            try
            {
                string newFilename = FileUtil.JoinPath(session.CurrentUser.Homepath, LicenseFilePath);
                string tempFilename = FileUtil.JoinPath(session.CurrentUser.Homepath, LicenseFilePath + ".tmp");
                // The full text is written to a ".tmp" sibling first, so a failed write leaves the
                // current license file untouched.
                using (StreamWriter sw = new StreamWriter(tempFilename, false, Encoding.UTF8))
                {
                    sw.Write(license);
                }

                // The old file is moved to a name in the system temp folder, made unique with a
                // GUID, before it is deleted. This frees the target name even if the delete fails,
                // and a failed delete is only logged.
                if (File.Exists(newFilename))
                {
                    string delFilename = Path.Combine(Path.GetTempPath(), string.Format("{0}.deleteme", Guid.NewGuid()));
                    File.Move(newFilename, delFilename);
                    try
                    {
                        File.Delete(delFilename);
                    }
                    catch (Exception exFd)
                    {
                        Logging.Log(LogContent.Error, "Unable to delete temporary old license.", exFd);
                    }
                }
                // Moves the temp file onto the now-free license path. An exception here is
                // reported as FileSaveFailed by the outer catch.
                File.Move(tempFilename, newFilename);

                // Clearing "License" makes the next GetLicense reload from disk. Clearing
                // "License_Last_Warning" lets VerifyLicense warn again at once about the new
                // license.
                session.SetUserProperty("License", null);
                session.SetUserProperty("License_Last_Warning", null);
                response.Head.ErrorCode = 0;
            }
            catch (Exception e)
            {
                string message = eShopError.SetError(response, eShopErrorCode.FileSaveFailed, LicenseFilePath);
                Logging.Log(LogContent.Error, message, e);
            }
        }

        /// <summary>
        /// Checks one module of the license and sets ErrorCode and ErrorMessage. The finally block
        /// then uses any message, as a warning or an error, to try an online update and mail the
        /// administrator at most once a day.
        /// </summary>
        internal void VerifyLicense(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            string moduleId = null;
            if (request.Body != null)
            {
                moduleId = request.Body["moduleId"] as string;
            }
            // A request with no body, or without a string "moduleId", checks this fixed module id
            // instead.
            if (moduleId == null)
            {
                moduleId = "3945fa57-19eb-49f9-afb4-3e3c7a8560ff";
            }

            try
            {
                Evvilix.Sys.Lib.Licensing.License license = GetLicense(session);
                // Only the first module whose id matches is checked; the return inside the loop
                // ends the search.
                foreach (LicenseModule lm in license.Modules)
                {
                    if (lm != null && lm.ModuleId == moduleId)
                    {
                        if (lm.Available == false)
                        {
                            response.Head.ErrorCode = (int)eShopErrorCode.LicenseDisabled;
                            response.Head.ErrorMessage = "License for module '" + lm.Name + "' is disabled.";
                            Logging.Log(LogContent.Error, response.Head.ErrorMessage);
                        }
                        else if (DateTime.Now > lm.ExpireDate.AddDays(lm.ExpireDays))
                        {
                            response.Head.ErrorCode = (int)eShopErrorCode.LicenseExpired;
                            response.Head.ErrorMessage = "License for module '" + lm.Name + "' have expired.";
                            Logging.Log(LogContent.Error, response.Head.ErrorMessage);
                        }
                        else if (DateTime.Now > lm.ExpireDate.AddDays(lm.ExpireDays - 30))
                        {
                            response.Head.ErrorCode = 0;
                            response.Head.ErrorMessage = "License for module '" + lm.Name + "' will expire on " + lm.ExpireDate.AddDays(lm.ExpireDays);
                            Logging.Log(LogContent.Error, response.Head.ErrorMessage);
                        }
                        else
                        {
                            response.Head.ErrorCode = 0;
                        }
                        return;
                    }
                }
                // Reached only when no module has the id; a matching module always returns from
                // inside the loop.
                response.Head.ErrorCode = (int)eShopErrorCode.LicenseModuleNotFound;
                response.Head.ErrorMessage = "License module not found. Module id '" + moduleId + "'.";
                Logging.Log(LogContent.Error, response.Head.ErrorMessage);
            }
            catch (Exception e)
            {
                response.Head.ErrorCode = (int)eShopErrorCode.GeneralLicenseError;
                response.Head.ErrorMessage = "The license for '" + session.CurrentUser.Fullname + "' is missing or invalid.";
                Logging.Log(LogContent.Error, response.Head.ErrorMessage, e);
            }
            finally
            {
                // Every outcome except a clean pass leaves an ErrorMessage: disabled, expired,
                // near expiry, not found or load failure. A clean pass leaves it unset, so no
                // update or mail happens.
                if (response.Head.ErrorMessage != null)
                {
                    // The last warning time is kept per session. If it was never set,
                    // DateTime.MinValue makes the one-day check pass.
                    DateTime lastWarning = (DateTime?)session.GetUserProperty("License_Last_Warning") ?? DateTime.MinValue;
                    if (lastWarning.AddDays(1) < DateTime.Now)
                    {
                        try
                        {
                            // The online update is retried here. If the downloaded license has the
                            // module available and outside its 30-day window, the message is
                            // replaced by a renewal note and ErrorCode becomes 0.
                            var upgradedLicense = UpdateLicense(response, session, GetLicense(session));
                            if (upgradedLicense != null)
                            {
                                LicenseModule lm = upgradedLicense.Modules.Cast<LicenseModule>().FirstOrDefault(x => x.ModuleId == moduleId && x.Available);
                                if (lm != null && lm.Available == true)
                                {
                                    if (DateTime.Now < lm.ExpireDate.AddDays(lm.ExpireDays - 30))
                                    {
                                        response.Head.ErrorMessage = string.Format("License for {0} was updated with new expiry {1:dd.MM.yyyy}. ", upgradedLicense.Customer?.Name, lm?.RealExpireDate) + "Thank you for using Evvilix eShop.";
                                        response.Head.ErrorCode = 0;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // Mail is still sent when the renewal succeeded, with the current message
                        // as the subject and no body text. The timestamp is set even if the update
                        // threw, so the next attempt waits a day.
                        SendMail(session, response.Head.ErrorMessage, null);
                        session.SetUserProperty("License_Last_Warning", DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Locks on this instance, so reading, incrementing and saving the counter is not
        /// interleaved between concurrent calls on the same service object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void AuthorizeTransaction(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Evvilix.Sys.Lib.Licensing.License license;
            try
            {
                license = GetLicense(session);
            }
            catch (LicenseException exL)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFormatError, LicenseFilePath);
                Logging.Log(LogContent.Error, message, exL);
                return;
            }
            catch (Exception e)
            {
                string message = eShopError.SetError(response, eShopErrorCode.LicenseFileNotFound, LicenseFilePath);
                Logging.Log(LogContent.Error, message, e);
                return;
            }

            // An unlimited license authorizes at once, without reading or counting transactions.
            if (license.Transaction.Limit == int.MaxValue)
            {
                response.Head.ErrorCode = (int)eShopErrorCode.Success;
                return;
            }
            TransactionInfo transactionInfo;
            try
            {
                transactionInfo = GetTransactionInfo(session);
            }
            catch (Exception e)
            {
                eShopError.SetError(response, eShopErrorCode.TransactionInfoFormatError);
                Logging.Log(LogContent.Error, response.Head.ErrorMessage, e);
                return;
            }

            // A transaction is refused only if both the cached limit and a freshly downloaded
            // limit are below the count. UpdateLicense runs only when the first test fails. With
            // Limit 100, a call at Current 100 still passes and raises the count to 101; the next
            // call is refused.
            if (license.Transaction.Limit < transactionInfo.Current && UpdateLicense(response, session, license).Transaction.Limit < transactionInfo.Current)
            {
                eShopError.SetError(response, eShopErrorCode.TransactionLimitExceeded, license.Transaction.Limit);
                Logging.Log(LogContent.Error, response.Head.ErrorMessage);

                // The over-limit mail is throttled with its own session timestamp, separate from
                // the 80% warning below.
                DateTime lastWarning = (DateTime?)session.GetUserProperty("License_Transaction_Last_Error") ?? DateTime.MinValue;
                if (lastWarning.AddDays(1) < DateTime.Now)
                {
                    string msg = string.Format("You have reached your limit for the maximum number of orders in Galbemex Evvilix eShop.<br />Your limit is {0} orders per year. You currently have used all orders. <br /><br />Contact your Galbemex dealer if you need to increase your order limit.", license.Transaction.Limit);
                    SendMail(session, "Error: You have reached your limit for the maximum number of orders in Galbemex Evvilix eShop", msg);
                    session.SetUserProperty("License_Transaction_Last_Error", DateTime.Now);
                }
            }
            else
            {
                try
                {
                    // A body flag "CheckAuthorization" set to true only checks the quota without
                    // counting the transaction. A null request always counts.
                    if (request == null || request.Body.Get<bool>("CheckAuthorization", false) == false)
                    {
                        transactionInfo.Current++;
                        SaveTransactionInfo(session, transactionInfo);
                    }
                }
                catch (Exception e)
                {
                    eShopError.SetError(response, eShopErrorCode.TransactionInfoFormatError);
                    Logging.Log(LogContent.Error, response.Head.ErrorMessage, e);
                }
                // Warns from 80% of the limit upward. For example, with Limit 1000, a count of 800
                // or more triggers the mail, at most once a day per session.
                if (transactionInfo.Current >= license.Transaction.Limit * 0.8)
                {
                    DateTime lastWarning = (DateTime?)session.GetUserProperty("License_Transaction_Last_Warning") ?? DateTime.MinValue;
                    if (lastWarning.AddDays(1) < DateTime.Now)
                    {
                        // Tries an online update before warning, but the message still quotes the
                        // limit of the license loaded at the start of this call.
                        UpdateLicense(response, session, license);
                        string message = string.Format("You are about to reach your limit for the maximum number of orders in Galbemex Evvilix eShop.<br />Your limit is {0} orders per year. You currently have used {1} orders. <br /><br />Contact your Galbemex dealer if you need to increase your order limit.", license.Transaction.Limit, transactionInfo.Current);
                        SendMail(session, "Warning: You are about to reach your limit for the maximum number of orders in Galbemex Evvilix eShop", message);
                        session.SetUserProperty("License_Transaction_Last_Warning", DateTime.Now);
                    }
                }
            }
        }



        /// <summary>
        /// Returns the counter cached in the session as "TransactionInfo", loading it from the
        /// user's transaction file on first use. Load errors reach the caller.
        /// </summary>
        private static TransactionInfo GetTransactionInfo(IFusionSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "The session cannot be null");
            }
            TransactionInfo transactionInfo = (TransactionInfo)session.GetUserProperty("TransactionInfo");
            if (transactionInfo == null)
            {
                string filename = FileUtil.JoinPath(session.CurrentUser.Homepath, TransactionFilePath);
                transactionInfo = TransactionInfo.LoadTransactionInfo(filename, session.CurrentUser.UserId);
                session.SetUserProperty("TransactionInfo", transactionInfo);
            }
            // Year 1 is DateTime's default, so a counter never updated is left alone. Any earlier
            // year resets the count to 0 in memory: a LastUpdate in the previous year gives
            // Current 0 at the first read in a new year.
            if (transactionInfo.LastUpdate.Year > 1)
            {
                if (transactionInfo.LastUpdate.Year < DateTime.Now.Year)
                {
                    transactionInfo.Current = 0;
                }
            }

            return transactionInfo;
        }

        /// <summary>
        /// Writes the counter to disk at most once a minute per session. Calls within that minute
        /// only refresh nothing, so their increments stay on the in-memory object until a later
        /// save.
        /// </summary>
        private static void SaveTransactionInfo(IFusionSession session, TransactionInfo transactionInfo)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "The session cannot be null");
            }
            if (transactionInfo == null)
            {
                throw new ArgumentNullException("transactionInfo", "The transaction info cannot be null");
            }
            object backupDate = session.GetUserProperty("TransactionInfo_BackupDate");
            // "TransactionInfo_BackupDate" holds the earliest time of the next write and is set
            // one minute ahead after each save. An unset value allows an immediate write.
            if (backupDate == null || ((DateTime)backupDate) < DateTime.Now)
            {
                string filename = FileUtil.JoinPath(session.CurrentUser.Homepath, TransactionFilePath);
                transactionInfo.SaveTransactionInfo(filename, session.CurrentUser.UserId);
                session.SetUserProperty("TransactionInfo", transactionInfo);
                session.SetUserProperty("TransactionInfo_BackupDate", DateTime.Now.AddMinutes(1));
            }
        }

        /// <summary>
        /// Builds an HTML mail and sends it as a "SendMail" request to the "Fusion.Mail" service,
        /// not over SMTP directly. If no configuration is found, nothing is sent.
        /// </summary>
        private void SendMail(IFusionSession session, string subject, string message)
        {
            eShopConfiguration eShopConfiguration = ConfigurationServices.GetConfiguration(session, false);
            if (eShopConfiguration != null)
            {
                System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage();
                mm.From = new System.Net.Mail.MailAddress(eShopConfiguration.GeneralConfiguration.SenderEmail, eShopConfiguration.GeneralConfiguration.SenderName);
                // The admin address is added only when configured. Otherwise the mail may have no
                // To recipient and only the Bcc copies.
                if (string.IsNullOrEmpty(eShopConfiguration.GeneralConfiguration.AdminEmail) == false)
                {
                    mm.To.Add(eShopConfiguration.GeneralConfiguration.AdminEmail);
                }

                try
                {
                    // Copy addresses may be separated by spaces, commas or semicolons. A bad
                    // address stops adding the remaining copies and logs a warning, but the mail
                    // is still sent.
                    if (string.IsNullOrEmpty(eShopConfiguration.GeneralConfiguration.OrderCopyEmail) == false)
                    {
                        foreach (var OCP in eShopConfiguration.GeneralConfiguration.OrderCopyEmail.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mm.Bcc.Add(OCP);
                        }
                    }
                }
                catch (Exception)
                {
                    Logging.Log(LogContent.Warning, "Unable to add OrderCopyEmail to Evvilix mail", eShopConfiguration.GeneralConfiguration.OrderCopyEmail);
                }


                mm.Subject = subject;
                mm.IsBodyHtml = true;
                mm.BodyEncoding = System.Text.Encoding.UTF8;
                // The first placeholder takes the message text, and a null message formats as
                // empty. The second takes the current user's full name.
                mm.Body = string.Format(@"<html><head><meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" /></head><body><div align=""left"">
	<font face=""Arial"" size=""2"">{0}</font></div><div>
	<font face=""Arial"" size=""2"">&nbsp;</font></div><table cellspacing=""0"" cellpadding=""0"" width=""100%"" border=""0"">
	<tbody>
	<tr>
		<td width=""100%"" colspan=""2"">
			<hr style=""MARGIN-BOTTOM: -5px"" noshade="""" size=""3"" />
		</td>
	</tr>
	<tr>
		<td style=""PADDING-LEFT: 10px"" width=""852"" colspan=""2"">
			<p><font face=""Arial,Helvetica,Geneva,Swiss,SunSans-Regular"" size=""2"">
			<b>This is an automatically generated message from Evvilix Application Server ({1} client).</b></font></p>
		</td>
	</tr>
	<tr>
		<td style=""PADDING-LEFT: 10px"" width=""100%"" colspan=""2""><font size=""1"">&nbsp;</font></td>
	</tr>
	<tr>
		<td style=""PADDING-LEFT: 10px"" width=""100%"" colspan=""2"">
		<font face=""Arial,Helvetica,Geneva,Swiss,SunSans-Regular"" size=""1"">This 
		communication is intended for the person(s) named above only. It contains 
		information that is confidential and legally privileged. If received in 
		error, please delete this e-mail and notify the sender.</font></td>
	</tr>
	<tr>
		<td width=""100%"" colspan=""2"">
			<hr style=""MARGIN-TOP: -5px; MARGIN-BOTTOM: 0px"" noshade="""" size=""3"" />
		</td>
	</tr></tbody></table></body></html>", message, session.CurrentUser.Fullname);
                MessageBody msgBody = new MessageBody();

                // The request carries the session id and this service's address as sender. The
                // MailMessage object itself goes in the body under "Message".
                Message msg = new Message(MessageType.Request, msgBody, this.MyAddress, new Address("Fusion.Mail"), "SendMail", session.SessionId);
                msgBody["Message"] = mm;
                this.MyEndpoint.SendMessage(msg);
            }
        }

        /// <summary>
        /// Relative to the current user's home path, and used both for reading and for replacing
        /// the license file.
        /// </summary>
        private const string LicenseFilePath = @"eShop\License\evvilix.zlic";
        /// <summary>
        /// Public key parameters passed to every license load call, so each license read from disk,
        /// uploaded or downloaded is checked against them.
        /// </summary>
        private const string LicensePublicParameters = @"<RSAKeyValue><Modulus>sYCHk17Ecz9RW0XPt41OFF80ZhD0vGP4uR1kODrt02HMyd6wBjjz6jmTq/Wg1vZU6Pk+YGpMFCMTUODR1clGTEjU9Tc8bsOVZBo7niJFFUObmZAUO4xZS9z9cLJEYtN0dnsCld+JhM0CIG4xNm5xdI29/8cJTN7V1eZMj3N3Jqex+AyTw2XmR6GSEgi/TT1tBvddhayvRxo+h0WRdrT3DJqdCkzq02AC4bBMwN+4ll5hUByJ5hBIu+F8hVeTwwd8BN87aAuG3/a9GytmChrLX1HnOrE+aLDht1iv/keK5n56Fqf+xRQt+b5oBTAveaP/t79B1Zcqbe2zYBfWmuHiQw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Relative to the current user's home path; holds the per-user transaction counter read by
        /// GetTransactionInfo and written by SaveTransactionInfo.
        /// </summary>
        private const string TransactionFilePath = @"eShop\License\evvilix.ztrc";
    }
}

/*
 * Lists documents by asking a file service for the files that match the current filter, then
 * exposes each file's fields through a browse table. bdRequeryFilterCondition turns filter entries
 * into request fields and limits the request to document groups that the session user's groups may
 * see. It also defaults the cultures to the current culture and its parents, and replaces
 * BrowseTable with the returned file table. bdGetValue reads that table, splitting the stored
 * original file name into an area and a file name and HTML-decoding memo fields.
 */
namespace Evvilix.eShop.Web.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.Fusion.Lib;
    using Evvilix.Sys.Lib.Messaging;
    using Evvilix.Sys.Lib.Utils;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Log;

    using Evvilix.eShop.Web.Base;

    public class DocumentDataClass : BaseTableDataClass
    {
        public DocumentDataClass(BaseServer baseserver, ComponentID compID) : base(baseserver, compID)
        {
        } // End constructor


        public override Type KeywordEnum
        {
            get
            {
                return typeof(DocumentFields);
            }
        } // End KeywordEnum


        public override int GetObjectIdFromKeyword(string keyword)
        {
            // Parsing ignores case and accepts numeric text; a keyword that matches no
            // DocumentFields member gives 0.
            if (Enum.TryParse(keyword, true, out DocumentFields id))
            {
                return (int)id;                
            }

            return 0;
        } // End of method GetObjectIdFromKeyword


        public override ErrorCodes bdRequeryFilterCondition()
        {
            // The base result is returned at the end, but each early return below replaces it with
            // AccessDenied.
            ErrorCodes errorCode = base.bdRequeryFilterCondition();

            IMessageBody requestBody = new MessageBody();

            string documentGroupName = null;
            string cultures = null;
            // Unlisted keys are ignored, and a value that is not a string becomes null; document
            // group and cultures are held back because they are reworked before being sent.
            foreach (KeyValuePair<string, object> field in FilterTable)
            {
                switch (field.Key)
                {
                    case "documentgroup":
                        documentGroupName = field.Value as string;
                        break;
                    case "name":
                        requestBody["names"] = field.Value as string;
                        break;
                    case "cultures":
                        cultures = field.Value as string;
                        break;
                    case "documenttype":
                        requestBody["doctypes"] = field.Value as string;
                        break;
                    case "extension":
                        requestBody["extensions"] = field.Value as string;
                        break;
                    case "subject":
                        requestBody["subjects"] = field.Value as string;
                        break;
                    case "search":
                        requestBody["freetext"] = field.Value as string;
                        break;
                }
            }

            // Group access is judged against the user groups of the current session's user.
            string[] allowedUserGroups = MainClass.Library.eShopSession.User.UserGroups;

            IEnumerable<string> docGroupNames;
            if (string.IsNullOrEmpty(documentGroupName))
            {
                // With no group filter, every document group that the user's groups may see is
                // requested.
                docGroupNames = Domain.Configuration.DocumentGroups.GetDocumentGroupNames(allowedUserGroups);
            }
            else
            {
                string[] docGroupNamesArray = Utilities.GetArray(documentGroupName);
                DocumentGroupCollection docGroups = Domain.Configuration.DocumentGroups;
                // Each requested name is looked up in the configured groups, and names with no
                // group, or with a group not available to the user's groups, are dropped; asking
                // for two groups when one is restricted leaves only the other.
                docGroupNames = docGroupNamesArray.Select(name => new { name, group = (DocumentGroup)((SmartCollection)docGroups)[name] })
                                                  .Where(p => p.group != null && p.group.UserGroups.IsAvailableForGroup(allowedUserGroups))
                                                  .Select(p => p.name);
            }

            // The query is lazy, so Count and the later Join each rerun the lookups; if no group
            // is left, the call ends with AccessDenied before any request is sent.
            if (docGroupNames == null || docGroupNames.Count() == 0)
            {
                return ErrorCodes.AccessDenied;
            }

            // The group names are sent joined by semicolons.
            requestBody["docgroups"] = string.Join(";", docGroupNames);

            if (cultures == null)
            {
                List<string> cultureNames = new List<string>();

                System.Globalization.CultureInfo culture = MainClass.Library.CultureInfo;
                // The loop walks up the current culture's parent chain and stops at the invariant
                // culture, which is its own parent and is not added; sv-SE gives "sv-SE;sv".
                while (culture != culture.Parent)
                {
                    cultureNames.Add(culture.Name);
                    culture = culture.Parent;
                }

                cultures = string.Join(";", cultureNames);
            }

            requestBody["cultures"] = cultures;
            requestBody["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
            requestBody["filearea"] = "documents";
            requestBody["status"] = 0;

            // The client is cast to FusionClient, which throws InvalidCastException if it is
            // another type; a missing reply is reported as AccessDenied.
            IMessage responseMessage = ((FusionClient)Domain.eShopClient).SendRequestMessage(requestBody, "Fusion.Files", "GetFileList", 3000);
            if (responseMessage == null)
            {
                return ErrorCodes.AccessDenied;
            }

            // Any error code other than NoError is logged with the reply's error message and
            // reported as AccessDenied.
            if (responseMessage.Head.ErrorCode != (int)ErrorCodes.NoError)
            {
                Logging.Log(LogContent.Exception, "Error in response. ErrorCode: " + responseMessage.Head.ErrorCode, responseMessage.Head.ErrorMessage);
                return ErrorCodes.AccessDenied;
            }

            // Fill Browsetable from responsemessage
            if (responseMessage.Body != null)
            {
                DataTable dataTable = responseMessage.Body["files"] as System.Data.DataTable;
                if (dataTable != null)
                {
                    BrowseTable = new BrowseDataTable(dataTable);
                    // The computed column joins name and extension, so Name "manual" and Extension
                    // "pdf" read as "manual.pdf".
                    BrowseTable.Columns.Add("FileName", typeof(string), "Name + '.' + Extension");

                    // Set culture in table after loading data. If not it is assumed that text are in same culture format.
                    BrowseTable.Culture = MainClass.Library.CultureInfo;
                    BrowseTable.AcceptChanges();
                }
            }
            else
            {
                // Without a body the table is dropped, and bdGetValue then returns null for every
                // field.
                BrowseTable = null;
            }

            return errorCode;
        } // End of method bdRequeryFilterCondition


        /// <summary>
        /// Get value of a document table field
        /// </summary>
        /// <param name="objectId">Document table field</param>
        /// <returns>Field value</returns>
        public override object bdGetValue(int objectId)
        {
            if (BrowseTable != null)
            {
                switch (objectId)
                {
                    // OriginalFileName holds either "area:name" or a bare name; "images:logo.png"
                    // gives the area "images", and "logo.png" gives "documents", the same file
                    // area the request names.
                    case (int)DocumentFields.DocumentArea:
                        string files = BrowseTable.GetValue(DocumentFields.OriginalFileName) as string;
                        if (files != null)
                        {
                            string[] fileParts = files.Split(new char[] { ':' });
                            if (fileParts.Length > 1)
                            {
                                return fileParts[0];
                            }

                            if (fileParts.Length > 0)
                            {
                                return "documents";
                            }
                        }

                        // Split always returns at least one part, so null is returned only when
                        // the stored value is not a string.
                        return null;
                    case (int)DocumentFields.FileName:
                        string fileName = BrowseTable.GetValue(DocumentFields.OriginalFileName) as string;
                        if (fileName != null)
                        {
                            // For "images:logo.png" this returns "logo.png", and a bare name is
                            // returned whole; with more colons, as in "a:b:c", only "b" is
                            // returned.
                            string[] fileNameParts = fileName.Split(new char[] { ':' });
                            if (fileNameParts.Length > 1)
                            {
                                return fileNameParts[1];
                            }

                            if (fileNameParts.Length > 0)
                            {
                                return fileNameParts[0];
                            }
                        }

                        return null;
                    case (int)DocumentFields.Contents:
                    case (int)DocumentFields.Preamble:
                    case (int)DocumentFields.NotificationText:
                    case (int)DocumentFields.Comment:
                        // Memo fields are HTML-decoded and then passed, together with the current
                        // culture, to GetMemoText; a value that is not a string is passed on as
                        // null.
                        return Utility.GetMemoText(HttpUtility.HtmlDecode(BrowseTable.GetValue((DocumentFields)objectId) as string), Domain.MainClass.Library.CurrentCulture);
                }

                // Every other field is returned as the table holds it.
                return BrowseTable.GetValue((DocumentFields)objectId);
            }

            // Without a table, every field reads as null.
            return null;
        } // End of method bdGetValue        
    }
}

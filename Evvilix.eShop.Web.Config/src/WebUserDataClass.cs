/*
 * Wraps the table of web shop users for the web layer. Rows are loaded, checked and saved through
 * request messages to the eShop.WebUser server service, and fields are addressed by integer IDs
 * from WebUserFields. Form posts arrive in bdPostValue, are validated against the module's web
 * attributes and are written with a per-field error code. CheckLoginId and CheckPasswords then
 * enforce the password rules and replace a new password with its hash before bdSaveRecord sends
 * the changed row. Reads go through bdGetValue, which copies Password into RetypedPassword once
 * per row and fetches order-attester data on demand; keywords outside WebUserFields are read from
 * the ERP side. When SharedDataClass is set, the overridden fetch, requery, post, set, new-record
 * and save methods return at once or with InvalidSyncLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// WebUserDataClass class
    /// </summary>
    public class WebUserDataClass : BaseTableDataClass
    {
        /// <summary>
        /// Mask that the string indexer returns in place of a non-empty Password or
        /// RetypedPassword. bdPostValue treats a posted value that equals a leading part of this
        /// mask as unchanged, so a form that sends the mask back does not overwrite the stored
        /// value.
        /// </summary>
        private const string DisplayPassword = "••••••••••";
        private               bool _disposed;
        /// <summary>
        /// Parent user that WebUserParent loads on first use. This object owns it and disposes it
        /// in Dispose.
        /// </summary>
        private               WebUserDataClass m_webUserParent;
        /// <summary>
        /// Set once _LoadAdditionalData has run for the current row. bdFetchFirst, bdFetchNext and
        /// bdInitNewRecord clear it, so each new row gets its own copy.
        /// </summary>
        private               bool _additionalDataLoaded;

        public WebUserDataClass(BaseServer baseserver, ComponentID compId)
            : base(baseserver, compId)
        {
        }

        internal string Address
        {
            // Null when no browse table is loaded. bdSetValue ignores writes to this field.
            get { return BrowseTable != null ? BrowseTable.GetValue(WebUserFields.Address) as string : null; }
        }

		public override Type KeywordEnum => typeof(WebUserFields);

        public override int GetObjectIdFromKeyword(string keyword)
        {
            WebUserFields fieldValue;
            // Matching ignores case. A keyword that names no WebUserFields member maps to 0, which
            // the indexer treats as "not a local column".
            return Enum.TryParse(keyword, true, out fieldValue) ? (int) fieldValue : 0;
        }

        /// <summary>
        /// A positive parent number marks a contact and zero marks a customer. A negative number
        /// makes both properties false.
        /// </summary>
        public bool IsContact => bdGetInt((int) WebUserFields.ParentWebuserNo) > 0;

        public bool IsCustomer => bdGetInt((int) WebUserFields.ParentWebuserNo) == 0;

        public WebUserDataClass WebUserParent
        {
            get
            {
                // The first call with a positive parent number creates a separate "webuser" data
                // class, filters it on that number and caches it in m_webUserParent. Null is
                // returned when there is no parent or when the fetch does not return NoError.
                int parentNo = bdGetInt((int) WebUserFields.ParentWebuserNo);
                if (m_webUserParent != null || parentNo <= 0) return m_webUserParent;

                m_webUserParent = (WebUserDataClass) MainClass.CreateDataClass("webuser");
                m_webUserParent.bdSetFilterCondition(WebUserFields.WebuserNo, parentNo);
                m_webUserParent.bdRequeryFilterCondition();
                return m_webUserParent.bdFetchFirst() != ErrorCodes.NoError ? null : m_webUserParent;
            }
        }

        /// <summary>
        /// Reading this can trigger the server fetch in WebUserParent.
        /// </summary>
        public bool HasParent => WebUserParent != null;

        /// <summary>
        /// The user groups of the current user.
        /// </summary>
        public ICollection<string> UserGroups
            => BrowseTable != null
                ? Utilities.GetArray(BrowseTable.GetValue(WebUserFields.UserGroups) as string)
                : null;

        #region Methods

        /// <summary>
        /// Shared data classes skip disposal entirely, including the base call. _disposed makes
        /// repeated calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed && !SharedDataClass)
            {
                if (disposing)
                {
                    Utilities.DisposeObject(m_webUserParent);
                }

                base.Dispose(disposing);
                _disposed = true;
            }
        }

        /// <summary>
        /// Gets or sets the value of a specific object.
        /// </summary>
        /// <param name="keyword">The string keyword of the desired object</param>
        /// <returns>The value of the specific object, cast as a generic object</returns>
        public override object this[string keyword]
        {
            get
            {
                // Two kinds of keyword are read through _GetValueFromErp instead of the local
                // table: those that are not WebUserFields names, and names whose value is zero or
                // below.
                if (!Enum.TryParse(keyword, true, out WebUserFields webUserField))
                {
                    return _GetValueFromErp(keyword);
                }

                var columnName = (int) webUserField;

                if (columnName <= 0)
                    return _GetValueFromErp(keyword);
                
                // The read goes through bdGetValue, so Title and DepartmentNumber are redirected
                // and attester fields are fetched on demand. A stored password of any length comes
                // back as the fixed mask; an empty or null one comes back unchanged.
                object value = bdGetValue(columnName);
                if ((columnName == (int) WebUserFields.Password ||
                     columnName == (int) WebUserFields.RetypedPassword) && value != null &&
                    ((string) value).Length > 0)
                {
                    return DisplayPassword;
                }

                return value;
            }
            set
            {
                // Writes are dropped silently for shared data classes.
                if (SharedDataClass)
                    return;

                base[keyword] = value;
            }
        }

        /// <summary>
        /// Requeries the filter condition
        /// </summary>
        /// <returns>ErrorCodes value</returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            if (SharedDataClass)
                return ErrorCodes.InvalidSyncLevel;

            // The base requery runs first, and any error from it is returned before the server
            // request is built.
            ErrorCodes rtn = base.bdRequeryFilterCondition();

            if (rtn != ErrorCodes.NoError) return rtn;

            var conditions = new FilterElements();
            foreach (KeyValuePair<string, object> item in FilterTable)
            {
                switch (item.Key)
                {
                    case "emailaddress":
                        conditions.Add(new FilterCondition(
                            nameof(WebUserFields.Address), FieldCompareOperatorValues.Like,
                            string.Format("%Email=\"{0}\"%", item.Value)));
                        break;
                    case "filter":
                        conditions.Add(new FilterExpression((string) item.Value));
                        break;
                    default:
                        conditions.Add(new FilterCondition(item.Key, item.Value));
                        break;
                }
            }

            // The sort order is appended after all filter conditions.
            if (HasSortOrder())
            {
                conditions.Add(new SortCondition(SortOrder));
            }

            IMessageBody body = new MessageBody();
            body["Conditions"] = conditions;
            // The server's GetUserList request receives the whole condition list in a Conditions
            // entry.
            return ExecuteDataRequest(body, "eShop.WebUser", "GetUserList", 120000);
        }

        /// <summary>
        /// Moves to the first data row in the browse table.
        /// Requeries data if necessary.
        /// IBaseDataClass
        /// </summary>
        /// <returns>ErrorCodes value</returns>
        public override ErrorCodes bdFetchFirst()
        {
            if (SharedDataClass)
                return ErrorCodes.InvalidSyncLevel;

            // Reset so that the first bdGetValue on the new row copies Password into
            // RetypedPassword again.
            _additionalDataLoaded = false;
            return base.bdFetchFirst();
        }

        /// <summary>
        /// Moves to the next data row in the browse table.
        /// If the current row is the last allready fetched row,
        /// io BaseIoComponent is called to fetch more data.
        /// IBaseDataClass
        /// </summary>
        /// <returns>ErrorCodes value</returns>
        public override ErrorCodes bdFetchNext()
        {
            if (SharedDataClass)
                return ErrorCodes.InvalidSyncLevel;

            // Same reset as in bdFetchFirst, for the next row.
            _additionalDataLoaded = false;
            return base.bdFetchNext();
        }


        /// <summary>
        /// Post a web value from form on a webpage.
        /// </summary>
        /// <param name="key">The form key</param>
        /// <param name="keyValue">The data posted</param>
        /// <param name="moduleName">The name of the module</param>
        public override void bdPostValue(string key, string keyValue, string moduleName)
        {
            if (SharedDataClass)
                return;

            // statusValue starts as the raw text and is replaced by the converted value only when
            // a web attribute validates it.
            object statusValue = keyValue;
            // Stays NotFound unless the module exists and has a web attribute for this key that
            // the session user's groups can see. A NotFound post is dropped by the check below,
            // and nothing is written.
            int statusCode = (int) ErrorCodes.NotFound;

            if (moduleName != null)
            {
                var module = Domain.Configuration.Modules[moduleName] as Evvilix.eShop.Lib.Configuration.Module;
                if (module != null)
                {
                    var webAttribute = module.WebAttributes.GetAttribute(key, MainClass.Library.eShopSession.User.UserGroups);
                    if (webAttribute != null)
                    {
                        statusCode = (int) Utility.ValidateFieldValue(webAttribute, keyValue, out statusValue);
                    }
                }
            }

            if (statusCode == (int) ErrorCodes.NotFound) return;

            // Keys are matched in lower case. For most keys the field error is recorded first and
            // the validated value is written next. loginid and emailaddress write first, then run
            // extra checks before recording the error.
            switch (key.ToLower())
            {
                // Both keys write Name. GetFieldError maps "companyname" back to the Name error,
                // so either form field can show it.
                case "name":
                case "companyname":
                    SetFieldError((int) WebUserFields.Name, statusCode);
                    bdSetValue((int) WebUserFields.Name, statusValue);
                    return;
                case "culture":
                    SetFieldError((int) WebUserFields.Culture, statusCode);
                    bdSetValue((int) WebUserFields.Culture, statusValue);
                    return;
                case "loginid":
                    bdSetValue((int) WebUserFields.LoginID, statusValue);
                    // The extra checks run only when attribute validation passed. The posted text
                    // must satisfy Utility.IsPasswordValid, and then the server is asked whether
                    // the login ID is already in use. Any failure replaces statusCode before it is
                    // recorded.
                    if (statusCode == (int) ErrorCodes.NoError)
                    {
                        if (!Utility.IsPasswordValid(keyValue))
                            statusCode = (int) ErrorCodes.InvalidValue;
                        else
                        {
                            if (!_IsLoginIdUnique())
                                statusCode = (int) ErrorCodes.UniqueKeyViolation;
                        }
                    }

                    SetFieldError((int) WebUserFields.LoginID, statusCode);
                    return;

                case "password":
                    // Examples: posting "•••" (a prefix of the mask) leaves the stored password
                    // alone, posting "" clears it, and posting "secret1" or any text longer than
                    // the mask writes it.
                    if (keyValue.Length == 0 || string.Compare(keyValue, 0, DisplayPassword, 0, keyValue.Length) != 0)
                    {
                        SetFieldError((int) WebUserFields.Password, statusCode);
                        bdSetValue((int) WebUserFields.Password, statusValue);
                    }

                    return;
                case "retypedpassword":
                    if (keyValue.Length == 0 || string.Compare(keyValue, 0, DisplayPassword, 0, keyValue.Length) != 0)
                    {
                        SetFieldError((int) WebUserFields.RetypedPassword, statusCode);
                        bdSetValue((int) WebUserFields.RetypedPassword, statusValue);
                    }

                    return;
                // bdSetValue redirects Title to Name, so this post ends up in the Name column
                // while its error is recorded under Title.
                case "title":
                    SetFieldError((int) WebUserFields.Title, statusCode);
                    bdSetValue((int) WebUserFields.Title, statusValue);
                    return;
                case "address1":
                    SetFieldError((int) WebUserFields.Address1, statusCode);
                    bdSetValue((int) WebUserFields.Address1, statusValue);
                    return;
                case "address2":
                    SetFieldError((int) WebUserFields.Address2, statusCode);
                    bdSetValue((int) WebUserFields.Address2, statusValue);
                    return;
                case "address3":
                    SetFieldError((int) WebUserFields.Address3, statusCode);
                    bdSetValue((int) WebUserFields.Address3, statusValue);
                    return;
                case "address4":
                    SetFieldError((int) WebUserFields.Address4, statusCode);
                    bdSetValue((int) WebUserFields.Address4, statusValue);
                    return;
                case "region":
                    SetFieldError((int) WebUserFields.Region, statusCode);
                    bdSetValue((int) WebUserFields.Region, statusValue);
                    return;
                case "zipcode":
                    SetFieldError((int) WebUserFields.ZipCode, statusCode);
                    bdSetValue((int) WebUserFields.ZipCode, statusValue);
                    return;
                case "place":
                    SetFieldError((int) WebUserFields.Place, statusCode);
                    bdSetValue((int) WebUserFields.Place, statusValue);
                    return;
                case "country":
                    SetFieldError((int) WebUserFields.Country, statusCode);
                    bdSetValue((int) WebUserFields.Country, statusValue);
                    return;
                case "phone":
                    SetFieldError((int) WebUserFields.Phone, statusCode);
                    bdSetValue((int) WebUserFields.Phone, statusValue);
                    return;
                case "fax":
                    SetFieldError((int) WebUserFields.Fax, statusCode);
                    bdSetValue((int) WebUserFields.Fax, statusValue);
                    return;
                case "mobilephone":
                    SetFieldError((int) WebUserFields.MobilePhone, statusCode);
                    bdSetValue((int) WebUserFields.MobilePhone, statusValue);
                    return;
                case "emailaddress":
                    bdSetValue((int) WebUserFields.EmailAddress, statusValue);
                    if (statusCode == (int) ErrorCodes.NoError)
                    {
                        // The syntax check applies only to a non-empty posted address. An empty
                        // address that passed validation skips it and goes straight to the
                        // uniqueness check.
                        if ((statusValue != null && keyValue.Length > 0) && (!Utility.IsEmailSyntaxValid(keyValue)))
                            statusCode = (int) ErrorCodes.InvalidEmailAddress;
                        else
                        {
                            if (!_IsEmailUnique())
                            {
                                statusCode = (int) ErrorCodes.UniqueKeyViolation;
                            }
                        }
                    }

                    SetFieldError((int) WebUserFields.EmailAddress, statusCode);
                    return;
                case "homepage":
                    SetFieldError((int) WebUserFields.Homepage, statusCode);
                    bdSetValue((int) WebUserFields.Homepage, statusValue);
                    return;
                case "islockedyesno":
                    SetFieldError((int) WebUserFields.IsLockedYesNo, statusCode);
                    bdSetValue((int) WebUserFields.IsLockedYesNo, statusValue);
                    return;
                case "companynumber":
                    SetFieldError((int) WebUserFields.CompanyNo, statusCode);
                    bdSetValue((int) WebUserFields.CompanyNo, statusValue);
                    return;
                case "attestordersyesno":
                    SetFieldError((int) WebUserFields.AttestOrdersYesNo, statusCode);
                    bdSetValue((int) WebUserFields.AttestOrdersYesNo, statusValue);
                    return;
                case "attestconfirmationyesno":
                    SetFieldError((int) WebUserFields.AttestConfirmationYesNo, statusCode);
                    bdSetValue((int) WebUserFields.AttestConfirmationYesNo, statusValue);
                    return;
                case "guestmodeyesno":
                    SetFieldError((int) WebUserFields.GuestModeYesNo, statusCode);
                    bdSetValue((int) WebUserFields.GuestModeYesNo, statusValue);
                    return;
                case "purchaselimit":
                    SetFieldError((int) WebUserFields.PurchaseLimit, statusCode);
                    bdSetValue((int) WebUserFields.PurchaseLimit, statusValue);
                    return;
                case "attestationlimit":
                    SetFieldError((int) WebUserFields.AttestationLimit, statusCode);
                    bdSetValue((int) WebUserFields.AttestationLimit, statusValue);
                    return;
            }

            // Keys that have a web attribute but no case above are written straight to the browse
            // table by name.
            BrowseTable.SetValue(key, statusValue, true);
        }

        /// <summary>
        /// Returns the error field associated with (for TableMaintenance) a DataTable Column name.
        /// </summary>
        public override int GetFieldError(object field)
        {
            // bdPostValue stores company-name errors under Name, so they are looked up there.
            string str = field != null ? field.ToString().ToLower() : null;
            if (str == "companyname")
            {
                return base.GetFieldError("name");
            }

            return base.GetFieldError(field);
        }

        public override object bdGetValue(int objectId)
        {
            // Runs on every read but does its work only once per row, because of
            // _additionalDataLoaded.
            _LoadAdditionalData();
            switch (objectId)
            {
                case (int) WebUserFields.AttesterName:
                case (int) WebUserFields.AttesterNo:
                case (int) WebUserFields.AttesterEmail:
                case (int) WebUserFields.RequireAttestation:
                    // Attester fields are loaded from the server on first read; see
                    // _LoadOrderAttesterInfo.
                    _LoadOrderAttesterInfo();
                    return  BrowseTable.GetValue((WebUserFields) objectId);
                case (int) WebUserFields.Title:
                    // Title has no column of its own here: it reads and writes the Name column.
                    return BrowseTable.GetValue(WebUserFields.Name);
                // No web user column holds a department: the Global ERP's server reads the user's customer number under it.
                case (int) WebUserFields.DepartmentNumber:
                    return BrowseTable.GetValue(WebUserFields.CustomerNo);
                default:
                    return BrowseTable.GetValue((WebUserFields) objectId);
            }
        }

        public override void bdSetValue(int objectId, object value)
        {
            if (SharedDataClass)
                return;

            // Address cannot be written through this method; such writes are dropped.
            if (objectId == (int) WebUserFields.Address)
                return;

            if (objectId == (int) WebUserFields.Title)
                BrowseTable.SetValue(WebUserFields.Name, value);
            else
                BrowseTable.SetValue((WebUserFields) objectId, value);
        }

        public override ErrorCodes bdInitNewRecord()
        {
            if (SharedDataClass)
                return ErrorCodes.InvalidSyncLevel;

            _additionalDataLoaded = false;
            // The return value of base.bdInitNewRecord is ignored. Success is judged only by
            // whether a browse table exists afterwards.
            base.bdInitNewRecord();

            // Base class has not executed server request, so we do it here.
            if (BrowseTable == null)
                ExecuteDataRequest(null, "eShop.WebUser", "GetUserTable", 10000);

            if (BrowseTable != null)
            {
                // The new row gets Country from the language mapping for the current culture name,
                // and Culture set to that name. RetypedPassword is then aligned with the default
                // Password, so both start equal.
                BrowseTable.AddNewRow();
                BrowseTable.SetValue(WebUserFields.Country,
                    Domain.LanguageMappings.FindByLanguageIsoCode(MainClass.Library.CultureInfo.Name));
                BrowseTable.SetValue(WebUserFields.Culture, MainClass.Library.CultureInfo.Name);
                _LoadAdditionalData();
                return ErrorCodes.NoError;
            }

            // Returned when even the GetUserTable request left no browse table.
            return ErrorCodes.IllegalDataRequest;
        }

        public override ErrorCodes bdSaveRecord()
        {
            if (SharedDataClass)
                return ErrorCodes.InvalidSyncLevel;

            if (BrowseTable != null)
            {
                // An empty login ID is filled before saving: the e-mail address is used when
                // present, otherwise _GenerateLoginId builds one. Because loginId is null or empty
                // here, the generated ID is just the output of RandomPassword.Generate(20).
                string loginId = BrowseTable.GetValue(WebUserFields.LoginID) as string;
                if (string.IsNullOrEmpty(loginId))
                {
                    if (!string.IsNullOrEmpty(BrowseTable.GetValue(WebUserFields.EmailAddress) as string))
                        BrowseTable.SetValue(WebUserFields.LoginID, BrowseTable.GetValue(WebUserFields.EmailAddress));
                    else
                        BrowseTable.SetValue(WebUserFields.LoginID, _GenerateLoginId(loginId));
                }

                // The save request is sent only when GetChangedColumns returns non-null. Otherwise
                // the method reports success without contacting the server.
                if (BrowseTable.GetChangedColumns() != null)
                {
                    // The serialization mode is set before the table is put into the message body.
                    BrowseTable.SerializationMode = Evvilix.Sys.Lib.Collection.DataSerializationMode.XmlSerialization;
                    MessageBody body = new MessageBody();
                    body.Add("Data", BrowseTable);
                    // Domain.eShopClient.NewUserTemplate is sent along as InheritFromWebUser.
                    body.Add("InheritFromWebUser", Domain.eShopClient.NewUserTemplate);
                    IMessage message = Domain.eShopClient.SendRequestMessage(body,
                        "eShop.WebUser", "SaveUser", 20000);
                    // No reply is reported as a server timeout with ComponentIoError. An error
                    // reply is logged and also sets ErrorValue to ServerTimeout, but it returns
                    // IllegalDataRequest.
                    if (message == null)
                    {
                        ErrorValue = (int) DataError.ServerTimeout;
                        return ErrorCodes.ComponentIoError;
                    }

                    if (message.Head.ErrorCode != (int) ErrorCodes.NoError)
                    {
                        Logging.Log(LogContent.Business, "Error in response. ErrorCode: " + message.Head.ErrorCode,
                            message.Head.ErrorMessage);
                        ErrorValue = (int) DataError.ServerTimeout;
                        return ErrorCodes.IllegalDataRequest;
                    }
                    // The number returned by the server is written back into the row.
                    if (message.Body?["WebUserNo"] != null)
                        BrowseTable.SetValue(WebUserFields.WebuserNo, message.Body["WebUserNo"], true);
                }
            }

            ErrorValue = (int) DataError.NoError;
            return ErrorCodes.NoError;
        }

        /// <summary>
        /// Returns a SelectList content.
        /// </summary>
        public override ErrorCodes GetSelectList(int fieldId, IDictionary filter, IDictionary selectlist)
        {
            // Only Country has a select list. It starts with an empty entry, then adds one entry
            // per language mapping, keyed by ISO region name with the English country name as
            // text. Mappings that share a region name overwrite each other. Every other field gets
            // InvalidFieldName.
            if (fieldId == (int) WebUserFields.Country)
            {
                selectlist[string.Empty] = string.Empty;
                Domain.LanguageMappings.Languages.ForEach(mapping =>
                {
                    selectlist[mapping.IsoRegionName] = mapping.CountryEnglishName;
                });
                return ErrorCodes.NoError;
            }

            return ErrorCodes.InvalidFieldName;
        }

        public bool CheckPasswords()
        {
            bool passwordValid = true;
            // Nothing is checked unless one of the two password columns changed in this row.
            if (BrowseTable.IsColumnChanged(WebUserFields.Password) ||
                BrowseTable.IsColumnChanged(WebUserFields.RetypedPassword))
            {
                var loginPassword = BrowseTable.GetValue(WebUserFields.Password) as string;
                var verifyPassword = BrowseTable.GetValue(WebUserFields.RetypedPassword) as string;
                // A mismatch and an invalid non-empty password are both reported on the Password
                // field. Two empty values pass.
                if (loginPassword != verifyPassword)
                {
                    SetFieldError((int) WebUserFields.Password, (int) ErrorCodes.FieldValueMismatch);
                    passwordValid = false;
                }
                else if (!string.IsNullOrEmpty(loginPassword) && !Utility.IsPasswordValid(loginPassword))
                {
                    SetFieldError((int) WebUserFields.Password, (int) ErrorCodes.InvalidValue);
                    passwordValid = false;
                }
                
                // Restore old password in the data row if the user did not enter valid match
                if (!passwordValid)
                {
                    string oldPassword;
                    // Rows loaded from the server have an Original version to restore from; a new
                    // row falls back to the column default. Both columns get the same value, so
                    // they match again.
                    if (BrowseTable.Current.HasVersion(DataRowVersion.Original))
                        oldPassword =
                            BrowseTable.Current[nameof(WebUserFields.Password), DataRowVersion.Original] as
                                string;
                    else
                        oldPassword = BrowseTable.Columns[nameof(WebUserFields.Password)].DefaultValue as string;

                    BrowseTable.SetValue(WebUserFields.Password, oldPassword);
                    BrowseTable.SetValue(WebUserFields.RetypedPassword, oldPassword);
                }
                // hash password before save
                else if (BrowseTable.IsColumnChanged(WebUserFields.Password))
                {
                    // The stored value is the SHA hash of the lower-cased login ID followed by the
                    // plain password. For example, login "Ann" with password "pw1" hashes the
                    // string "annpw1". The hash uses whatever login ID is present at this point,
                    // so LoginID must be set before this runs.
                    var userLoginPassword = BrowseTable.GetValue(WebUserFields.LoginID) as string;
                    string shaHash = Crypto.GetShaHash((string.IsNullOrEmpty(userLoginPassword)
                                                           ? string.Empty
                                                           : userLoginPassword.ToLowerInvariant()) + loginPassword);
                    // Writing the hash into both columns keeps them equal.
                    BrowseTable.SetValue(WebUserFields.Password, shaHash);
                    BrowseTable.SetValue(WebUserFields.RetypedPassword, shaHash);
                }
            }

            return passwordValid;
        }

        public bool CheckLoginId()
        {
            // The stored password hash is built from the login ID (see CheckPasswords), so a new
            // login ID is accepted only together with a new password in the same edit. The error
            // is shown on the Password field.
            if (BrowseTable.IsColumnChanged(WebUserFields.LoginID) &&
                !BrowseTable.IsColumnChanged(WebUserFields.Password))
            {
                SetFieldError((int) WebUserFields.Password, (int) ErrorCodes.PasswordNeededForChangingLoginId);
                return false;
            }

            return true;
        }

        #endregion

        #region Private

        private bool _IsLoginIdUnique()
        {
            // Only a changed login ID is checked. A NoError reply from VerifyLoginId is read as
            // "already in use"; no reply, or an error reply, counts as unique.
            if (BrowseTable.IsColumnChanged(WebUserFields.LoginID))
            {
                IMessageBody body = new MessageBody();
                body["LoginId"] = BrowseTable.GetValue(WebUserFields.LoginID);
                IMessage message = Domain.eShopClient.SendRequestMessage(body,
                    "eShop.WebUser", "VerifyLoginId", 5000);
                if (message != null && message.Head.ErrorCode == (int) ErrorCodes.NoError)
                {
                    return false;
                }
            }

            return true;
        }

        private bool _IsEmailUnique()
        {
            // Same rule as _IsLoginIdUnique, using the VerifyEmailAddress request.
            if (BrowseTable.IsColumnChanged(WebUserFields.EmailAddress))
            {
                IMessageBody body = new MessageBody();
                body["EmailAddress"] = BrowseTable.GetValue(WebUserFields.EmailAddress);
                IMessage message = Domain.eShopClient.SendRequestMessage(body,
                    "eShop.WebUser", "VerifyEmailAddress", 5000);
                if (message != null && message.Head.ErrorCode == (int)ErrorCodes.NoError)
                {
                    return false;
                }
            }

            return true;
        }

        private static string _GenerateLoginId(string userName)
        {
            // Keeps at most five word characters of the name and fills up with random characters,
            // asking for 20 minus the kept count. For example, "jo.doe!" becomes "jodoe" plus
            // RandomPassword.Generate(15).
            var result = userName != null ? Regex.Replace(userName, @"[^\w]", "") : "";
            var numOfUserNameChars = result.Length > 5 ? 5 : result.Length;
            result = result.Substring(0, numOfUserNameChars);
            result += RandomPassword.Generate(20 - numOfUserNameChars);
            return result;
        }

        private void _LoadAdditionalData()
        {
            // Copies Password into RetypedPassword for a freshly loaded row unless RetypedPassword
            // was already changed. Both columns then start equal, and CheckPasswords compares like
            // with like.
            if (_additionalDataLoaded || BrowseTable == null) return;

            if (!BrowseTable.IsColumnChanged(WebUserFields.RetypedPassword))
            {
                string pwd = BrowseTable.GetValue(WebUserFields.Password) as string;
                BrowseTable.SetValue(WebUserFields.RetypedPassword, pwd);
            }

            _additionalDataLoaded = true;
        }

        private void _LoadOrderAttesterInfo()
        {
            // With order attestation switched off, RequireAttestation is set to false and the
            // attester fields are left as they are.
            if (Domain.Configuration.GeneralConfiguration.OrderAttestation)
            {
                // Only load data on request
                if (BrowseTable.GetValue(WebUserFields.RequireAttestation) == null)
                {
                    // A null RequireAttestation means "not yet loaded". On no reply or an error
                    // reply, the problem is logged and the fields stay null, so the next read
                    // tries again.
                    IMessageBody body = new MessageBody();
                    body["WebUserNo"] = BrowseTable.GetValue(WebUserFields.WebuserNo);
                    IMessage message = Domain.eShopClient.SendRequestMessage(body,
                        "eShop.WebUser", "GetOrderAttester", 10000);
                    if (message == null)
                    {
                        Logging.Log(LogContent.Business, "Timeout: No response from server for the invoked method",
                            "GetOrderAttester", Severity.Error);
                        return;
                    }

                    if (message.Head.ErrorCode != (int) ErrorCodes.NoError)
                    {
                        Logging.Log(LogContent.Business, "Error: The invoked method returned with error",
                            "Code: " + message.Head.ErrorCode + "\nMessage: " + message.Head.ErrorMessage,
                            Severity.Error);
                        return;
                    }

                    // The server entries Email and Name map to AttesterEmail and AttesterName.
                    BrowseTable.SetValue(WebUserFields.RequireAttestation, message.Body["RequireAttestation"], true);
                    BrowseTable.SetValue(WebUserFields.AttesterNo, message.Body["AttesterNo"], true);
                    BrowseTable.SetValue(WebUserFields.AttesterEmail, message.Body["Email"], true);
                    BrowseTable.SetValue(WebUserFields.AttesterName, message.Body["Name"], true);
                }
            }
            else
                BrowseTable.SetValue(WebUserFields.RequireAttestation, false, true);
        }

        private object _GetValueFromErp(string columnName)
        {
            // A locally changed value is returned as it is. Otherwise, including when the column
            // is not in the table yet, the value is asked from the ERP layer and stored in the
            // table.
            if (BrowseTable.IndexOf(columnName) == -1 || !BrowseTable.IsColumnChanged(columnName))
            {
                // Customers are looked up by payer number and contacts by contact number, with the
                // other number passed as 0.
                object value = IsCustomer
                    ? ErpServerCommon.GetActorValue(columnName, bdGetInt((int)WebUserFields.PayerNo), 0)
                    : ErpServerCommon.GetActorValue(columnName, 0, bdGetInt((int)WebUserFields.ContactNo));
                BrowseTable.SetValue(columnName, value, true);
                return value;
            }

            return BrowseTable.GetValue(columnName);
        }

        #endregion
    }
}

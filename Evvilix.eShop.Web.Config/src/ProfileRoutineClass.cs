/*
 * Handles the profile pages: each page name is dispatched to a routine that posts form values into
 * a session-scoped web-user data class, fills in ownership and template fields, and saves it. It
 * also logs users in, either by a signed chain-customer id or by user name and password. Guests
 * are kept off the profile-editing pages before any routine runs. A successful registration or
 * login writes the newsession, userid and pwd session attributes, and a guest's cart is stored as
 * XML for the next request. Whether a save happens depends on the data class's ErrorValue after
 * posting, which the PostFormValuesToDataClass override extends with password and login-id checks.
 */
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Config
{
    public class ProfileRoutineClass: BaseRoutineClass
    {

        public ProfileRoutineClass(BaseServer aServer): base(aServer) { }

        /// <summary>
        /// The base handler always runs first. Only loginprofile and updatenewuser ever assign
        /// bProcessed, so every other page returns false, even when errorCode was set.
        /// UpdateNewUser only returns 0, so updatenewuser also yields false; its real outcome is
        /// left in the newuser data class's ErrorValue.
        /// </summary>
        public override bool ProcessRequest(string pageName, ref ErrorCodes errorCode, ref string errorMessage)
        {
            base.ProcessRequest(pageName, ref errorCode, ref errorMessage);
            
            // A guest asking for a protected page gets true with no routine run and errorCode left
            // as the base set it.
            if (!_IsPageAccessGranted(pageName))
            {
                return true;
            }

            bool bProcessed = false;

            switch (pageName)
            {
                case "updateuserprofile":
                    errorCode = UpdateUserProfile();
                    break;

                case "updatenewcontactprofile":
                    // Nothing is returned here; success or failure is left in the newcontactuser
                    // data class's ErrorValue.
                    UpdateNewContactProfile();
                    break;

                case "updatecompanyprofile":
                    errorCode = UpdateCompanyProfile(pageName);
                    break;

                case "updatecontactprofile":
                    errorCode = UpdateContactProfile();
                    break;

                case "removecontactprofile":
                    errorCode = RemoveContactProfile();
                    break;

                case "loginprofile":
                    // True only when LoginProfile has already issued a redirect to main.aspx.
                    bProcessed = LoginProfile();
                    break;

                case "updatenewuser":
                    var err = UpdateNewUser();                
                    bProcessed = err != 0;
                    break;                                        
            }

            return bProcessed;
        }

        /// <summary>
        /// Registers a new web user from the posted form, using a template user for groups, design
        /// and customer number. Failures are reported by setting newUser.ErrorValue to 3, not
        /// through the return value.
        /// </summary>
        private ErrorCodes UpdateNewUser()
        {
            // The current session user (possibly a guest) is the default template and the source
            // of parent and original-user numbers.
            var webUser = (WebUserDataClass)MainClass.Library.WebUser;
            var newUser = (WebUserDataClass)MainClass.GetDataClass("session", "newuser");
            if (newUser == null)
            {
                Logging.LogError(Severity.Error, "UpdateNewUser: There is no dataclass 'newuser' in scope 'session'");
                return ErrorCodes.DataClassNull;
            }

            // The override also runs CheckPasswords and CheckLoginId. A non-zero ErrorValue
            // afterwards skips all the remaining work.
            PostFormValuesToDataClass(newUser);
            if(newUser.ErrorValue == 0)
            {
                var template = (WebUserDataClass) webUser;

                // A configured value of 0 means no template user, so the current user's number is
                // used. Example: config gives 0 and the current user is 42, so templateUserNo is
                // 42 and no query is made.
                int templateUserNo = Domain.eShopClient.NewUserTemplate.Convert(0);
                if (templateUserNo == 0)
                {
                    templateUserNo = webUser.bdGetInt((int)WebUserFields.WebuserNo);
                }

                ErrorCodes err = ErrorCodes.NoError;
                // The template record is queried only when it is a different user. Otherwise
                // template stays the current user and err stays NoError.
                if(templateUserNo != webUser.bdGetInt((int)WebUserFields.WebuserNo))
                {
                    template = (WebUserDataClass) MainClass.PrepareDataClassForTable("webuser");
                    template.bdResetFilterCondition();
                    template.bdSetFilterCondition(WebUserFields.WebuserNo, templateUserNo);
                    // Requery then fetch-first. An error from either step, including no matching
                    // row, skips the setup and ends with ErrorValue 3.
                    err = template.bdRequeryFilterCondition();
                    if(err == ErrorCodes.NoError)
                    {
                        err = template.bdFetchFirst();
                    }
                }

                //Setup the template
                if (err == ErrorCodes.NoError)
                {
                    var parentNo = 0;
                    var origUserNo = 0;
                    // When customers are not created, the new user is placed under the current
                    // user's parent, or under the current user if it has none. ParentWebuserNo
                    // gets that user's company number and OriginalWebUserNo its web-user number.
                    // Otherwise both stay 0.
                    if(!Domain.Configuration.GeneralConfiguration.CreateCustomerYesNo)
                    {
                        var baseUser = webUser.WebUserParent ?? webUser;
                        parentNo = baseUser.bdGetInt((int)WebUserFields.CompanyNo);
                        origUserNo = baseUser.bdGetInt((int)WebUserFields.WebuserNo);
                    }
                    newUser.bdSetValue((int)WebUserFields.ParentWebuserNo, parentNo);
                    newUser.bdSetValue((int)WebUserFields.OriginalWebUserNo, origUserNo);
                    
                    // These assignments come after posting, so they overwrite anything the form
                    // supplied for the user number and the contact and disabled flags.
                    newUser.bdSetValue((int)WebUserFields.WebuserNo, 0);
                    newUser.bdSetValue((int)WebUserFields.ContactUserYesNo, 0);
                    newUser.bdSetValue((int)WebUserFields.IsDisabledYesNo, 0);
                    
                    //Copy settings from template
                    newUser.bdSetValue((int)WebUserFields.UserGroups, template.bdGetValue((int)WebUserFields.UserGroups));
                    newUser.bdSetValue((int)WebUserFields.Design, template.bdGetValue((int)WebUserFields.Design));
                    // The Business ERP makes the new user's customer (from the template's, handed on by the eShop
                    // adapter) and refuses a customer number that comes without its actor.
                    if (Domain.Configuration.GeneralConfiguration.ClientType != ErpClientType.GalbemexBusiness)
                        newUser.bdSetValue((int)WebUserFields.CustomerNo, template.bdGetString((int)WebUserFields.CustomerNo));

                    // The import profile comes from the client configuration, not from the
                    // template.
                    newUser.bdSetValue((int)WebUserFields.ImportProfile, Domain.eShopClient.NewUserImportProfile);

                    // Handlers receive the unsaved user. ErrorValue is checked again right after
                    // publishing, so a non-zero value at that point prevents the save.
                    Domain.Resolve<IEventPublisher>().Publish(new NewUserBeforeSaveEvent(newUser));
                    if (newUser.ErrorValue == 0 && newUser.bdSaveRecord() == ErrorCodes.NoError)
                    {
                        //Have to set and leave these so that login happens correctly
                        MainClass.SetSecurityToken();
                        // The login ID and password are read back from the saved record and put
                        // into the session. The login that follows uses these values.
                        string newUserName = newUser.bdGetString((int)WebUserFields.LoginID);
                        string newPassword = newUser.bdGetString((int)WebUserFields.Password);

                        MainClass.SetAttribute("session", "newsession", true);
                        MainClass.SetAttribute("session", "userid", newUserName);
                        MainClass.SetAttribute("session", "pwd", newPassword);

                        // Only a guest's cart is serialised. It is stored under the ShoppingCart
                        // key in TransferableAttributes.
                        if (MainClass.Library.IsGuest)
                        {
                            ShoppingCartDataClass shoppingCart = GetShoppingCart();
                            MainClass.Library.TransferableAttributes["ShoppingCart"] = shoppingCart.GetCartXml();
                        }

                        // NewUserEvent is published only after a successful save. ErrorValue is
                        // then reset to 0 to signal success to the page.
                        Domain.Resolve<IEventPublisher>().Publish(new NewUserEvent(newUser));
                        newUser.ErrorValue = 0;
                    }
                    else
                    {
                        // Reached when a before-save handler left a non-zero ErrorValue or when
                        // bdSaveRecord failed.
                        newUser.ErrorValue = 3;
                    }
                }
                else
                {
                    // Reached when the template user could not be queried or fetched.
                    newUser.ErrorValue = 3;
                }
            }        
            return 0;
        }

        private bool LoginProfile()
        {
            //This page supports two methods of logging in: verifying the current session derived from a chain customer id and signature or by
            //supplying userid and password. The first one is uused by other eShops to make the current userid aware of the chain customer id' usage
            //on another eShops.
            string customer = MainClass.GetAttribute<string>("request", "cust");
            // The chain-customer path runs only when the request carries a cust value. Each
            // failure is logged and execution falls through to the form-login check below.
            if (!string.IsNullOrEmpty(customer))
            {
                string signature = MainClass.GetAttribute<string>("request", "hash");

                // The session chaincustomer data class is filtered by the customer key. Only the
                // first row fetched decides whether the link exists.
                BaseDataClass dc = MainClass.GetDataClass("session", "chaincustomer");
                dc.bdSetFilterCondition(ChainCustomerFields.CustomerChainKeyField, customer);
                dc.bdRequeryFilterCondition();
                if (dc.bdFetchNext() == ErrorCodes.NoError) //Is this userid even linkaed to the chain customer id?
                {
                    // The hash value must match the customer id concatenated with this session's
                    // security token, using SHA-256.
                    if (Crypto.VerifyHash(customer + MainClass.SecurityToken, DigestAlgorithm.Sha256, signature)) //Is the signature correct?
                    {
                        // The first web user whose chain key equals the customer id becomes the
                        // logged-in user.
                        WebUserDataClass user = (WebUserDataClass)MainClass.PrepareDataClassForTable("webuser");
                        user.bdResetFilterCondition();
                        user.bdSetFilterCondition(WebUserFields.CustomerChainKey, customer);
                        if (user.bdRequeryFilterCondition() == ErrorCodes.NoError && user.bdFetchFirst() == ErrorCodes.NoError)
                        {
                            string userName = user.bdGetString((int)WebUserFields.LoginID);
                            string password = user.bdGetString((int)WebUserFields.Password);

                            // Same session attributes as the form login, plus ischaincustomer. The
                            // redirect is issued before returning true.
                            MainClass.SetAttribute("session", "newsession", true);
                            MainClass.SetAttribute("session", "userid", userName);
                            MainClass.SetAttribute("session", "pwd", password);
                            MainClass.SetAttribute("session", "ischaincustomer", true);
                            Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx"));
                            return true;
                        }
                        else
                        {
                            Logging.Log(LogContent.Warning, "Cannot preform login. No such customer in eShop database. Customer: " + customer);
                        }
                    }
                    else
                    {
                        Logging.Log(LogContent.Warning, "Cannot preform login due to signature mismatch. Customer: " + customer);
                    }
                }
                else
                {
                    Logging.Log(LogContent.Warning, "Cannot preform login. Current user is not linked to this customer. Customer: " + customer);
                }
            }

            // A form login is attempted only when submit is exactly "yes". The credentials go to
            // the eShop.WebUser CanAuthenticate request, with the security token as salt and a
            // 3000 timeout argument.
            if (MainClass.GetAttribute<string>("request", "submit") == "yes")
            {
                string userName = MainClass.GetAttribute<string>("request", "userid");
                string password = MainClass.GetAttribute<string>("request", "pwd");

                var msgBody = new MessageBody();
                msgBody["UserName"] = userName;
                msgBody["Password"] = password;
                msgBody["Salt"] = MainClass.SecurityToken;
                IMessage msg = Domain.eShopClient.SendRequestMessage(msgBody, "eShop.WebUser", "CanAuthenticate", 3000);

                // No reply, or a reply with a non-zero error code, counts as a failed login. The
                // method then returns false and keeps the current security token.
                if (msg != null && msg.Head.ErrorCode == 0)
                {
                    MainClass.SetAttribute("session", "newsession", true);
                    MainClass.SetAttribute("session", "userid", userName);
                    MainClass.SetAttribute("session", "pwd", password);

                    if (MainClass.Library.IsGuest)
                    {
                        ShoppingCartDataClass shoppingCart = GetShoppingCart();
                        MainClass.Library.TransferableAttributes["ShoppingCart"] = shoppingCart.GetCartXml();
                    }

                    Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx"));
                    return true;
                }
            }            
            else
            {
                //No attempt to login has been made so assume that the security token is should be newly created again
                MainClass.SetSecurityToken();
            }

            // False means no redirect was issued: either no login was attempted or every attempt
            // failed.
            return false;
        }

        /// <summary>
        /// Removes a contact by setting IsDisabledYesNo to 1 and saving; the record is not deleted.
        /// It acts only when the request's userno is positive and equals the number of the session
        /// contactuser. A missing userno, 0, or no session data class changes nothing and returns
        /// NoError.
        /// </summary>
        private ErrorCodes RemoveContactProfile()
        {
            ErrorCodes err = ErrorCodes.NoError;
            WebUserDataClass thisUser = (WebUserDataClass)MainClass.GetDataClass("session", "contactuser");

            int userNo = MainClass.GetAttribute<int>("request", "userno");
            if (userNo > 0 && thisUser != null)
            {
                if (thisUser.bdGetInt((int)WebUserFields.WebuserNo) == userNo)
                {
                    thisUser.bdSetValue((int)WebUserFields.IsDisabledYesNo, 1);
                    err = thisUser.bdSaveRecord();
                }
                else
                {
                    // A mismatched number sets ErrorValue to 1 but still returns NoError.
                    thisUser.ErrorValue = 1;
                }
            }
            return err;
        }

        /// <summary>
        /// Saves posted changes only when the request userno is positive and matches the session
        /// contactuser. In every other case, and when posting sets ErrorValue, NoError is returned
        /// without saving.
        /// </summary>
        private ErrorCodes UpdateContactProfile()
        {
            ErrorCodes err = ErrorCodes.NoError;

            int userNo = MainClass.GetAttribute<int>("request", "userno");
            if (userNo > 0)
            {
                WebUserDataClass thisUser = (WebUserDataClass)MainClass.GetDataClass("session", "contactuser");
                if (thisUser != null && thisUser.bdGetInt((int)WebUserFields.WebuserNo) == userNo)
                {
                    PostFormValuesToDataClass(thisUser);
                    if (thisUser.ErrorValue == 0)
                    {
                        err = thisUser.bdSaveRecord();
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// pageName is used only in the log text. A missing companyuser data class is logged, and
        /// NoError is still returned.
        /// </summary>
        private ErrorCodes UpdateCompanyProfile(string pageName)
        {
            ErrorCodes err = ErrorCodes.NoError;

            WebUserDataClass dataClass = (WebUserDataClass)MainClass.GetDataClass("session", "companyuser");
            if (dataClass != null)
            {
                PostFormValuesToDataClass(dataClass);
                if (dataClass.ErrorValue == 0)
                {
                    err = dataClass.bdSaveRecord();
                }
            }
            else
            {
                Logging.Log(LogContent.Error, "ProfileRoutineClass.ProcessRequest(" + pageName + "): Fatal error! Company dataclass is null", Severity.Error);
            }

            return err;
        }

        /// <summary>
        /// Creates a contact owned by the current user's parent, or by the current user if it has
        /// no parent. The result is reported only through newContact.ErrorValue: 0 when the save
        /// succeeds, 3 when it fails.
        /// </summary>
        private void UpdateNewContactProfile()
        {
            WebUserDataClass webUser = (WebUserDataClass)MainClass.Library.WebUser;

            WebUserDataClass newContact = (WebUserDataClass)MainClass.GetDataClass("session", "newcontactuser");
            if (newContact == null)
            {
                Logging.LogError(Severity.Error, "updatenewcontactprofile: There is no dataclass 'newcontactuser' in scope 'session'");
                return;
            }
            
            PostFormValuesToDataClass(newContact);
            if(newContact.ErrorValue == 0)
            {
                if(webUser.HasParent)
                {
                    webUser = webUser.WebUserParent;
                }

                // These run after posting, so the form cannot set ownership, the user number, or
                // the contact and disabled flags.
                newContact.bdSetValue((int)WebUserFields.ParentWebuserNo, webUser.bdGetInt((int)WebUserFields.CompanyNo));
                newContact.bdSetValue((int)WebUserFields.OriginalWebUserNo, webUser.bdGetInt((int)WebUserFields.WebuserNo));

                newContact.bdSetValue((int)WebUserFields.WebuserNo, 0);
                newContact.bdSetValue((int)WebUserFields.ContactUserYesNo, 0);
                newContact.bdSetValue((int)WebUserFields.IsDisabledYesNo, 0);

                ImportProfile profile = null;
                // The owner's NewContactProfile id selects an import profile. An id of 0 or less,
                // or an id with no profile found, falls back to copying groups, design and import
                // profile from the owner.
                int ipId = webUser.bdGetInt((int)WebUserFields.NewContactProfile);
                if(ipId > 0) profile = Domain.Configuration.ImportProfiles.GetProfile(ipId);
                if (profile != null)
                {
                    // Groups are joined with semicolons; for example, a list of A and B becomes
                    // "A;B". A null list is stored as null.
                    string usergroups = profile.UserGroups != null ? string.Join(";", profile.UserGroups) : null;
                    newContact.bdSetValue((int)WebUserFields.UserGroups, usergroups);
                    newContact.bdSetValue((int)WebUserFields.Design, profile.Design);
                    newContact.bdSetValue((int)WebUserFields.ImportProfile, ipId);                
                }
                else
                {
                     newContact.bdSetValue((int)WebUserFields.UserGroups, webUser.bdGetValue((int)WebUserFields.UserGroups));
                     newContact.bdSetValue((int)WebUserFields.Design, webUser.bdGetValue((int)WebUserFields.Design));
                     newContact.bdSetValue((int)WebUserFields.ImportProfile, webUser.bdGetValue((int)WebUserFields.ImportProfile));
                }

                // Customer number and country are inherited from the owner only when the form left
                // them empty.
                if (string.IsNullOrEmpty(newContact.bdGetString((int)WebUserFields.CustomerNo)))
                {
                    newContact.bdSetValue((int)WebUserFields.CustomerNo, webUser.bdGetValue((int)WebUserFields.CustomerNo));
                }
                if (string.IsNullOrEmpty(newContact.bdGetString((int)WebUserFields.Country)))
                {
                    newContact.bdSetValue((int)WebUserFields.Country, webUser.bdGetValue((int)WebUserFields.Country));
                }

                if (newContact.bdSaveRecord() == ErrorCodes.NoError)
                    newContact.ErrorValue = 0;
                else
                    newContact.ErrorValue = 3;
            }
        }

        /// <summary>
        /// Saves the session currentwebuser only when its WebuserNo equals the logged-in user's.
        /// This keeps a data class that belongs to another user from being written. If the class is
        /// missing or the numbers differ, NoError is returned.
        /// </summary>
        private ErrorCodes UpdateUserProfile()
        {
            ErrorCodes err = ErrorCodes.NoError;
            WebUserDataClass thisUser = (WebUserDataClass)MainClass.Library.WebUser;
            WebUserDataClass dataClass = (WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser");
            if (dataClass != null)
            {
                int userNo = thisUser.bdGetInt((int)WebUserFields.WebuserNo);
                if (dataClass.bdGetInt((int)WebUserFields.WebuserNo) == userNo)
                {
                    PostFormValuesToDataClass(dataClass);
                    if (dataClass.ErrorValue == 0)
                    {
                        err = dataClass.bdSaveRecord();
                    }
                }
            }
            return err;
        }

        public ShoppingCartDataClass GetShoppingCart()
        {
            // Returns the session-scoped shopping cart data class, fetched through
            // GetOrCreateSetDataClass.
            return (ShoppingCartDataClass)MainClass.GetOrCreateSetDataClass("shoppingcart", "session", "shoppingcart");
        }

        /// <summary>
        /// Only guests are restricted. The listed profile pages are denied to them, and every other
        /// page, including loginprofile and updatenewuser, is allowed.
        /// </summary>
        private bool _IsPageAccessGranted(string page)
        {
            if (MainClass.Library.IsGuest)
            {
                if (page == "companyprofile" || page == "userprofile" || page == "contactprofile" || page == "newcontactprofile" || page == "removecontactprofile" || page == "updatecontactprofile" || page == "updatecompanyprofile" || page == "updateuserprofile" || page == "updatenewcontactprofile")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null data class is ignored. The extra password and login-id checks run only when the
        /// runtime type is exactly WebUserDataClass, not a subclass. They run after the base
        /// posting, so they see the posted values.
        /// </summary>
        public override void PostFormValuesToDataClass(BaseDataClass dataClass)
        {
            if (dataClass != null)
            {
                base.PostFormValuesToDataClass(dataClass);

                if (dataClass.GetType() == typeof(WebUserDataClass))
                {
                    ((WebUserDataClass)dataClass).CheckPasswords();
                    ((WebUserDataClass)dataClass).CheckLoginId();
                }
            }
        }
    }
}

/*
 * Signs a customer or actor in from a link that carries one of three proofs: a SHA-256 hash of the
 * identifier plus SecurityToken, a Rijndael-encrypted identifier keyed on values from the web
 * user's record and then Base32-encoded, or a SHA-256 of the customer number and a per-customer
 * secret. The Create methods produce the first two tokens and the Login methods check them. Every
 * successful path ends in LogonUser or LogonWithActorNo. These load the web user, set session
 * attributes, record the seller's web user number in Session["SellerWebuserNo"] and redirect.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Cryptography;
using System.Web;
using Evvilix.eShop.Web.eShop;
using Evvilix.Sys.Lib.Log;


namespace Plugin.AgentLogin {
    public class LoginFunctions {
			/// <summary>
			/// The hash input is the identifier followed directly by SecurityToken, with no
			/// separator. LoginWithHash rebuilds the same string inline, so the two formats must
			/// change together.
			/// </summary>
			public static string CreateTempHashValue(Main mainClass, string customerNo) {
				return String.Format("{0}{1}", customerNo, mainClass.SecurityToken);
			}
			public static string CreateLoginHash(Main mainClass, string customerNo) {
				// No login for eShop customer 0
				if (String.IsNullOrEmpty(customerNo) || customerNo.Equals("0")) {
					// A null, empty or "0" number gets an empty hash, so no login link is produced
					// for it.
					return String.Empty;
				}
				return Crypto.ComputeHash(CreateTempHashValue(mainClass, (string)customerNo), DigestAlgorithm.SHA256);
			}

		/// <summary>
		/// Builds the symmetric key for permanent links from the configured plain-text password and
		/// the first matching web user's number, key and password, joined by dashes. A link
		/// therefore stops decrypting once any of these values changes.
		/// </summary>
		private static string CreatePermanentPwd(Main mainClass, string customerNo)
		{
			WebUserDataClass webUser = (WebUserDataClass)mainClass.CreateDataClass("webuser");
			webUser.bdResetFilterCondition();
			webUser.bdSetFilterCondition(WebUserFields.CustomerNo, customerNo);
			webUser.bdRequeryFilterCondition();
			webUser.bdFetchFirst();
			return String.Format("{0}-{1}-{2}-{3}", Domain.eShopClient.ConnectionConfig.PlainTextPassword, webUser.bdGetString((long)WebUserFields.WebUserNo), webUser.bdGetString((long)WebUserFields.WebUserKey), webUser.bdGetString((long)WebUserFields.Password));
		}
		/// <summary>
		/// Same key layout as CreatePermanentPwd, but the web user is looked up by actor number.
		/// </summary>
		private static string CreatePermanentPwdForActor(Main mainClass, string actorNo) {
            WebUserDataClass webUser = (WebUserDataClass)mainClass.CreateDataClass("webuser");
            webUser.bdResetFilterCondition();
            webUser.bdSetFilterCondition(WebUserFields.ActorNo, actorNo);
            webUser.bdRequeryFilterCondition();
            webUser.bdFetchFirst();
            return String.Format("{0}-{1}-{2}-{3}", Domain.eShopClient.ConnectionConfig.PlainTextPassword, webUser.bdGetString((long)WebUserFields.WebUserNo), webUser.bdGetString((long)WebUserFields.WebUserKey), webUser.bdGetString((long)WebUserFields.Password));
        }
		public static string CreatePermanentHash(Main mainClass, string customerNo, string actorNo=null)
		{
            // A non-null actorNo takes precedence: the key and the encrypted text then both come
            // from the actor, and customerNo is not used.
            string pwd = actorNo != null ? CreatePermanentPwdForActor(mainClass, actorNo) : CreatePermanentPwd(mainClass, customerNo);
            string encrypted = (new RijndaelStandard(pwd, 128)).Encrypt(actorNo ?? customerNo);
            // The encrypted string is Base32-encoded over its UTF-8 bytes, so the result holds
            // only ValidChars symbols. LoginWithPermanent and LoginWithPermanentActNo undo these
            // steps in reverse order.
            string b32 = Base32.ToBase32String(Encoding.UTF8.GetBytes(encrypted));
            return b32;
		}

		/// <summary>
		/// Checks hash against SHA-256 of the URL-decoded identifier plus SecurityToken, then logs
		/// on by actor or customer number as isActorNo says. A mismatch is logged and redirects to
		/// logout.
		/// </summary>
		public static void LoginWithHash(Main mainClass, string customerIdentifier, string hash, string returnUrl = null, bool isActorNo=false)
		{
			if (String.IsNullOrEmpty(customerIdentifier) || String.IsNullOrEmpty(hash)) {
				Domain.Context.Response.Redirect(Domain.GetApplicationPath("logout.aspx?hashlogin=failed-empty"));
				return;
			}
			string decodedIdentifier = HttpUtility.UrlDecode(customerIdentifier);
			if (!String.IsNullOrEmpty(decodedIdentifier))
			{
				string _hash = hash;
				string hashString = String.Format("{0}{1}", decodedIdentifier, mainClass.SecurityToken);
				if (Crypto.VerifyHash(hashString, DigestAlgorithm.SHA256, _hash))
				{
                    if (isActorNo) {
                        LogonWithActorNo(mainClass, decodedIdentifier, returnUrl);
                    }
                    else
                    {
                        LogonUser(mainClass, decodedIdentifier, returnUrl);
                    }
                } else {
                    Logging.Log(LogContent.Security, "Cannot preform login due to signature mismatch. Customer: " + decodedIdentifier);
                    Domain.Context.Response.Redirect(Domain.GetApplicationPath("logout.aspx?hashlogin=failed-mismatch"));
                }
			}
		}
		/// <summary>
		/// The key is built from the customerno parameter, but the customer actually logged on is
		/// the decrypted value, which must be neither empty nor "0".
		/// </summary>
		public static void LoginWithPermanent(Main mainClass, string customerno, string encrypted, string returnUrl = null)
		{
			string pwd = CreatePermanentPwd(mainClass, customerno);
            var s = Base32.FromBase32String(encrypted);
			string enc = Encoding.UTF8.GetString(s);
            string customerNo = new RijndaelStandard(pwd, 128).Decrypt(enc);
			if (!String.IsNullOrEmpty(customerNo) && !customerNo.Equals("0")) {
				LogonUser(mainClass, customerNo, returnUrl);
			}
		}
        /// <summary>
        /// Actor counterpart of LoginWithPermanent. Here a failed or "0" decryption is logged as
        /// critical and redirects to logout.
        /// </summary>
        public static void LoginWithPermanentActNo(Main mainClass, string actorNo, string encrypted, string returnUrl = null) {
            string pwd = CreatePermanentPwdForActor(mainClass, actorNo);
            var s = Base32.FromBase32String(encrypted);
            string enc = Encoding.UTF8.GetString(s);
            string actNo = new RijndaelStandard(pwd, 128).Decrypt(enc);
            if (!String.IsNullOrEmpty(actNo) && !actNo.Equals("0")) {
                LogonWithActorNo(mainClass, actNo, returnUrl);
                return;
            }
            Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Application, "Login failed. Identitfier is " + actNo + ".", null, Severity.Critical);
            HttpContext.Current.Response.Redirect("/logout.aspx?login-failed");
        }

        /// <summary>
        /// Signs in the first web user with this actor number by putting its login ID and password
        /// in session attributes. It then redirects to the URL-decoded returnUrl, or to main.aspx
        /// when returnUrl is empty. An unknown actor redirects to main.aspx with an error flag.
        /// </summary>
        public static void LogonWithActorNo(Main mainClass, string actorno, string returnUrl=null) {
            WebUserDataClass cust = (WebUserDataClass)mainClass.PrepareDataClassForTable("webuser");
            cust.bdResetFilterCondition();
            cust.bdSetFilterCondition(WebUserFields.ActorNo, actorno);
            // Both the requery and the fetch must return NoErrors, or the user counts as not
            // found.
            if ((cust.bdRequeryFilterCondition() == ErrorCodes.NoErrors) && (cust.bdFetchFirst() == ErrorCodes.NoErrors)) {
                string userid = cust.bdGetString((long)WebUserFields.LoginID);
                string pwd = cust.bdGetString((long)WebUserFields.Password);
                mainClass.SetAttribute("session", "newsession", true);
                mainClass.SetAttribute("session", "userid", userid);
                mainClass.SetAttribute("session", "pwd", pwd);
                mainClass.SetAttribute("session", "ischaincustomer", true);
                // The seller is the session's existing seller if one is set, otherwise the web
                // user who was current before this login. The number goes into the ASP.NET session
                // because the redirect ends this request; AgentLoginEventListener reads it on the
                // next page load.
                var seller = mainClass.GetDataClass("session", "seller");
                if (seller != null) {
                    HttpContext.Current.Session["SellerWebuserNo"] = seller.bdGetInt((long)WebUserFields.WebUserNo);
                }
                else {
                    HttpContext.Current.Session["SellerWebuserNo"] = mainClass.Library.WebUser.bdGetInt((long)WebUserFields.WebUserNo);
                }
                if (!String.IsNullOrEmpty(returnUrl))
                {
                    Domain.Context.Response.Redirect(Domain.GetApplicationPath(HttpUtility.UrlDecode(returnUrl)));
                    return;
                }
                Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx"));
                return;
            }
            Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx?cannot-find-webuser-by-actno"));
            Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Application, "Cannot perform login. No such customer in eShop dataDomain. Actor no: " + actorno, null, Severity.Critical);
        }
		/// <summary>
		/// Same flow as LogonWithActorNo, but the web user is found by customer number and a failed
		/// match writes a security log entry.
		/// </summary>
		public static void LogonUser(Main mainClass, string custNo, string returnUrl = null)
		{
			WebUserDataClass cust = (WebUserDataClass)mainClass.PrepareDataClassForTable("webuser");
			cust.bdResetFilterCondition();
			cust.bdSetFilterCondition(WebUserFields.CustomerNo, custNo);
			if ((cust.bdRequeryFilterCondition() == ErrorCodes.NoErrors) && (cust.bdFetchFirst() == ErrorCodes.NoErrors)) {
				string userid = cust.bdGetString((long)WebUserFields.LoginID);
				string pwd = cust.bdGetString((long)WebUserFields.Password);
				mainClass.SetAttribute("session", "newsession", true);
				mainClass.SetAttribute("session", "userid", userid);
				mainClass.SetAttribute("session", "pwd", pwd);
				mainClass.SetAttribute("session", "ischaincustomer", true);
				var seller = mainClass.GetDataClass("session", "seller");
                if (seller != null) {
                    HttpContext.Current.Session["SellerWebuserNo"] = seller.bdGetInt((long)WebUserFields.WebUserNo);
                }
                else {
                    HttpContext.Current.Session["SellerWebuserNo"] = mainClass.Library.WebUser.bdGetInt((long)WebUserFields.WebUserNo);
                }
                if (!String.IsNullOrEmpty(returnUrl))
                {
                    Domain.Context.Response.Redirect(Domain.GetApplicationPath(HttpUtility.UrlDecode(returnUrl)));
                    return;
                }
				Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx"));
				return;
			}
			Domain.Context.Response.Redirect(Domain.GetApplicationPath("main.aspx?cannot-find-webuser"));
			Logging.Log(LogContent.Security, "Cannot perform login. No such customer in eShop dataDomain. Customer: " + custNo);
		}

      /// <summary>
      /// Returns the digest as 64 lowercase hex characters, two per byte.
      /// </summary>
      public static string GetHashSha256(string text)
      {
          byte[] bytes = Encoding.UTF8.GetBytes(text);
          SHA256Managed hashstring = new SHA256Managed();
          byte[] hash = hashstring.ComputeHash(bytes);
          string hashString = string.Empty;
          foreach (byte x in hash)
          {
              hashString += String.Format("{0:x2}", x);
          }

          return hashString;
      }

      /// <summary>
      /// Logs custno on when hmac equals SHA-256 of "custno:secret" upper-cased, where secret comes
      /// from the customer row. A missing secret or a mismatch redirects to logout.
      /// </summary>
      public static void LoginWithHmac(Main mainClass, string custno, string hmac, string url = "main.aspx")
      {
          BaseDataClass cust = mainClass.CreateDataClass("customer");
          cust.bdSetFilterCondition(CustomerFields.CustomerNo, custno);
          cust.bdRequeryFilterCondition();
          if (cust.bdFetchFirst() != ErrorCodes.NoErrors || cust.Count == 0)
              Domain.Context.Response.Redirect(Domain.GetApplicationPath(String.Format("logout.aspx")));

          // A null or DBNull column formats as an empty string and takes the missing-secret
          // branch.
          string secret = String.Format("{0}", cust["secret"]);
          if (!string.IsNullOrEmpty(secret))
          {
              // Example: custno "1001" with secret "abc" hashes the text "1001:ABC", so the case
              // of the stored secret does not affect the result.
              string inHashString = String.Format("{0}:{1}", custno, secret).ToUpperInvariant();
              string hashString = GetHashSha256(inHashString);

              // An optional 0x prefix is stripped. The comparison below also ignores case, so
              // upper- or lower-case hex is accepted.
              hmac = hmac.ToLowerInvariant();
              if (hmac.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                  hmac = hmac.Substring(2);

              if (hashString.Equals(hmac, StringComparison.InvariantCultureIgnoreCase))
              {
                  // url is null when the page has no returnurl, and LogonUser then falls back to
                  // main.aspx.
                  LogonUser(mainClass, custno, url);
              }
              else
              {
                  Logging.LogError(Severity.Critical, "HashLogin HMAC: Hash did not match. CustNo: {0}, Provided: {1}", custno, hmac);
                  Domain.Context.Response.Redirect(Domain.GetApplicationPath("logout.aspx?wrong-hash"));
              }
              
          }
          else
              Domain.Context.Response.Redirect(Domain.GetApplicationPath("logout.aspx?missing-secret"));
      }
  }
}

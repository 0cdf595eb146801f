/*
 * Exposes the shop adapter's web user functions as named message methods. These list, save and
 * check web users, log them in, send logon mails, and keep the shop's WebUser table in line with a
 * connected ERP of either the Global or the Business client type. Each handler takes the shop
 * database or configuration from the session, reads values from the request body and reports
 * through the response head's error code and message. ERP work goes out as messages to customer,
 * contact, text and import profile endpoints, most with SameThread set and a timeout. The imports
 * keep their run counter and LastUpdate watermarks in session user properties between calls, and
 * pass new credentials to ForgottenPassword for mailing after a successful save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Globalization;

namespace Evvilix.eShop.Adapter
{
	/// <summary>
	/// Sealed adapter service registered under the eShop.WebUser address. It keeps no fields of its
	/// own: its state lives in the database, the configuration and session user properties.
	/// ForgottenPassword is the only member that takes the instance lock.
	/// </summary>
	public sealed class WebUserServices : AdapterService
	{
		/// <summary>
		/// Registers each handler with AddMethod under the name a caller sends. The admin-facing
		/// ones pass eShopAdministrator as the second argument and the rest pass null. The third
		/// argument names the body type, which is null where the handler reads nothing typed. The
		/// parent adapter argument is never read here.
		/// </summary>
		public WebUserServices(IFusionServer server, eShopAdapter parent) : base("eShop.WebUser", server)
		{
			#region WebUser Stuff
			
			base.AddMethod("GetUserList", "eShopAdministrator", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                                	{
			                                                                                    this.GetUserList(request, response, adapterService, session);
			                                                                                }, true);

			// GetUserTable is registered without a body type because it reads nothing from the
			// request.
			base.AddMethod("GetUserTable", null, null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                           	{
			                                           		WebUserServices.GetUserTable(request, response, adapterService, session);
			                                           	}, true);


			base.AddMethod("SaveUser", "eShopAdministrator", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                        	{
			                                                                            this.SaveUser(request, response, adapterService, session);
			                                                                        }, true);

			base.AddMethod("VerifyLoginId", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                            	{
			                                                            		WebUserServices.VerifyLoginId(request, response, adapterService, session);
			                                                            	}, true);

			base.AddMethod("VerifyEmailAddress", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                 	{
			                                                                 		WebUserServices.VerifyEmailAddress(request, response, adapterService, session);
			                                                                 	}, true);

			base.AddMethod("Authenticate", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                           	{
			                                                           		this.Authenticate(request, response, adapterService, session);
			                                                           	}, true);

			base.AddMethod("CanAuthenticate", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                              	{
			                                                              		WebUserServices.CanAuthenticate(request, response, adapterService, session);
			                                                              	}, true);

			base.AddMethod("GetOrderAttester", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                               	{
			                                                               		this.GetOrderAttester(request, response, adapterService, session);
			                                                               	}, true);

			base.AddMethod("ForgottenPassword", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                	{
			                                                                		// The three keys are cleared before dispatch, so a
			                                                                		// caller of the exposed method always takes the
			                                                                		// e-mail lookup path in ForgottenPassword and cannot
			                                                                		// choose the name, login or password that end up in
			                                                                		// the mail. The import methods call
			                                                                		// ForgottenPassword directly and so keep the values
			                                                                		// they set.
			                                                                		request.Body["LoginID"] = null;
			                                                                		request.Body["Password"] = null;
			                                                                		request.Body["Name"] = null;
			                                                                		this.ForgottenPassword(request, response, adapterService, session);
			                                                                	});

			// The import and deleted-user sync are registered without a body type. The import
			// still reads its FullImportExecutionCycles option straight from the request body.
			base.AddMethod("ImportWebUsersFromErp", "eShopAdministrator", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                    	{
			                                                                    		this.ImportWebUsersFromErp(request, response, adapterService, session);
			                                                                    	});

			base.AddMethod("SyncDeletedErpUsers", "eShopAdministrator", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                  	{
			                                                                  		this.SyncDeletedErpUsers(request, response, adapterService, session);
			                                                                  	});

			base.AddMethod("SyncErpImportProfile", "eShopAdministrator", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                                   	{
			                                                                                        this.SyncErpImportProfile(request, response, adapterService, session);
			                                                                                    });

			base.AddMethod("GetAdminLogonInfo", "eShopAdministrator", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
			                                                                	{
			                                                                		WebUserServices.GetAdminLogonInfo(request, response, adapterService, session);
			                                                                	}, false);

			// Unlike the other handlers, HashAllUsersPasswords takes its Database object from the
			// request body rather than from the session.
			base.AddMethod("HashAllUsersPasswords", "eShopAdministrator", typeof (IMessageBody), (request, response, adapterService, session) => this.HashAllUsersPasswords(request, response, adapterService, session));
			
			#endregion
		    base.AddMethod("IsUserEnabled", "eShopAdministrator", typeof (IMessageBody), (request, response, adapterService, session) => this.IsUserEnabled(request, response, adapterService, session), true);
		}

	    /// <summary>
	    /// Answers OK only when a WebUser row with the given WebUserNo has an IsLockedYesNo value
	    /// whose text is exactly 0. A missing row, a NULL value or any other value gives
	    /// NoSuchValueInType, so the caller cannot tell an unknown user from a locked one.
	    /// </summary>
	    private void IsUserEnabled(IMessage request, IMessage response, AdapterService adapterService,
	        IFusionSession session)
	    {
	        var database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
                Logging.Log(LogContent.Errors, errorString);
                return;
            }

            var id = request.Body.Get<string>("WebUserNo");

            var dbResult = database.ExecuteScalar("SELECT IsLockedYesNo FROM WebUser WHERE WebUserNo = @WebUserNo", "@WebUserNo", id);

            // Both null and DBNull count as no answer. The value is compared as text, so a numeric
            // 0 and a string "0" both pass.
            if (dbResult != null && dbResult != DBNull.Value && dbResult.ToString().Equals("0"))
            {
                response.Head.ErrorCode = (int)eShopErrorCode.OK;
                return;
            }
            
            response.Head.ErrorCode = (int)eShopErrorCode.NoSuchValueInType;
	    }

	    /// <summary>
	    /// Returns a page of WebUser rows as a BrowseDataTable. The optional Conditions become a
	    /// WHERE clause with bound values through QueryBuilder, and StartRecord and MaxRecords,
	    /// either of which may be absent, are passed to GetDataTable to cut the page. Each row's
	    /// packed Address value is then spread over extra editable columns, the reverse of the
	    /// packing SaveUser does before writing.
	    /// </summary>
	    internal void GetUserList(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}
			// Both values are cast to nullable ints, so a missing or null entry gives null. A
			// boxed value of another numeric type, such as a long, would throw on this cast.
			int? startRecord = (int?)request.Body["StartRecord"];
			int? maxRecords = (int?)request.Body["MaxRecords"];
			FilterElements filters = request.Body["Conditions"] as FilterElements;
			QueryBuilder queryBuilder = new QueryBuilder("SELECT * FROM WebUser");
			// AddConditions extends the query text and returns the values to bind, so the text is
			// read only after this call.
			var list = queryBuilder.AddConditions(filters);
			Reader reader = database.GetReader(queryBuilder.ToString(), list.ToArray());
			if (reader != null)
			{
				BrowseDataTable browseDataTable = new BrowseDataTable(reader.GetDataTable("WebUser", startRecord, maxRecords));
				if (browseDataTable.SourceTable != null)
				{
					// The extra columns exist only in this table and not in WebUser. SaveUser
					// reads the same columns back and packs them into Address.
					DataColumnCollection columns = browseDataTable.Columns;
					columns.Add(new DataColumn(WebUserFields.Address1.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Address2.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Address3.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Address4.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Country.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.ZipCode.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.StateRegion.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Place.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Phone.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.Fax.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.HomePage.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.MobilePhone.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.EmailAddress.ToString(), typeof (string)));
					columns.Add(new DataColumn(WebUserFields.AddressType.ToString(), typeof (string)));
					// The web shop's user data class primes this verify column with the stored password.
					columns.Add(new DataColumn(WebUserFields.RetypedPassword.ToString(), typeof (string)));
					// Rows for which CreateWebUserAddress yields null keep the new columns empty.
					// AddressType is always set to an empty string.
					while (browseDataTable.FetchNext())
					{
						WebUserAddress webUserAddress = WebUserAddress.CreateWebUserAddress(browseDataTable.GetValue(WebUserFields.Address) as string);
						if (webUserAddress != null)
						{
							browseDataTable.SetValue(WebUserFields.Address1, webUserAddress.Address1);
							browseDataTable.SetValue(WebUserFields.Address2, webUserAddress.Address2);
							browseDataTable.SetValue(WebUserFields.Address3, webUserAddress.Address3);
							browseDataTable.SetValue(WebUserFields.Address4, webUserAddress.Address4);
							browseDataTable.SetValue(WebUserFields.Country, webUserAddress.Country);
							browseDataTable.SetValue(WebUserFields.ZipCode, webUserAddress.ZipCode);
							browseDataTable.SetValue(WebUserFields.Place, webUserAddress.Place);
							browseDataTable.SetValue(WebUserFields.StateRegion, webUserAddress.StateRegion);
							browseDataTable.SetValue(WebUserFields.Phone, webUserAddress.Phone);
							browseDataTable.SetValue(WebUserFields.Fax, webUserAddress.Fax);
							browseDataTable.SetValue(WebUserFields.HomePage, webUserAddress.HomePage);
							browseDataTable.SetValue(WebUserFields.MobilePhone, webUserAddress.MobilePhone);
							browseDataTable.SetValue(WebUserFields.EmailAddress, webUserAddress.Email);
							browseDataTable.SetValue(WebUserFields.AddressType, String.Empty);
						}
					}
				}
				// The table is returned with OK even when SourceTable was null. Only a null reader
				// counts as a failure, reported as SavingError with the database's last error
				// message when there is one.
				response.Body["Data"] = browseDataTable;
				response.Head.ErrorCode = (int)eShopErrorCode.OK;
				return;
			}
			response.Head.ErrorCode = (int)eShopErrorCode.SavingError;
			if (database.LastError != null)
			{
				response.Head.ErrorMessage = database.LastError.Message;
			}
		}

	    /// <summary>
	    /// Hands out an empty WebUser table with the same extra address columns GetUserList adds,
	    /// so a client can fill in a new user for SaveUser. It refuses with NoDBTableDef when the
	    /// database model has no WebUser table.
	    /// </summary>
	    private static void GetUserTable(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}
			TableDef table = database.Model.GetTable("WebUser");
			if (table == null)
			{
				string errorString2 = eShopError.SetError(response, eShopErrorCode.NoDBTableDef, new object[]
				{
					"WebUser"
				});
				Logging.Log(LogContent.Errors, errorString2);
				return;
			}
			response.Body["Data"] = WebUserServices.GetEmptyUserTable(database);
			response.Head.ErrorCode = (int)eShopErrorCode.OK;
		}

		/// <summary>
		/// Looks up, through the qry_Order_Attester query, the user who must approve orders placed
		/// by the given web user. Any returned row means attestation is required, and the reply
		/// then carries that row's WebUserNo as AttesterNo. When its Address parses, the reply also
		/// carries the attester's name and e-mail. With no row the reply holds AttesterNo 0 and
		/// RequireAttestation false, and no error code is set either way.
		/// </summary>
		internal void GetOrderAttester(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}
			if (!request.Body.ContainsKey("WebUserNo"))
			{
				eShopError.SetError(response, eShopErrorCode.MissingRequiredValue, new object[]
				{
					"WebUserNo"
				});
				return;
			}
			int attesterNo = 0;
			bool requireAttestation = false;
			// ContainsKey was checked above, but the value must also be a boxed int: a value of
			// any other type throws on this cast.
			Reader reader = database.GetReader("qry_Order_Attester", new object[]
			{
				"@WebUserNo",
				(int)request.Body["WebUserNo"]
			});
			if (reader != null && reader.Read())
			{
				try
				{
					requireAttestation = true;
					attesterNo = reader["WebUserNo"].Convert(0);
					var address = reader["Address"].Convert<string>();
				    var webUserAddress = WebUserAddress.CreateWebUserAddress(address);
					if (webUserAddress != null)
					{
						response.Body["Name"] = webUserAddress.Name;
						response.Body["Email"] = webUserAddress.Email;
					}
				}
				finally
				{
					reader.Close();
				}
			}
			response.Body["AttesterNo"] = attesterNo;
			response.Body["RequireAttestation"] = requireAttestation;
		}

		/// <summary>
		/// Sets workingconfig to true only when a custom working config file exists under the
		/// current user's home path. When the file is absent, the key is left out instead of being
		/// set to false.
		/// </summary>
		private static void GetAdminLogonInfo(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			string configPath = string.Format("{0}\\eShop\\Config\\working.eshop.custom.config", session.CurrentUser.Homepath);
			if (File.Exists(configPath))
			{
				response.Body["workingconfig"] = "true";
			}
		}

		/// <summary>
		/// Builds and sends a logon or password mail. Synchronized locks this service instance, so
		/// concurrent calls, including those from the imports, run one at a time. With no LoginID,
		/// the user is found by e-mail among enabled rows, and the name, login id, groups and, if
		/// none was given, the culture come from that row. When GeneratePassword is true, a new
		/// random password is stored as a hash and mailed. Otherwise the password is whatever the
		/// body held, which is null on the exposed path.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void ForgottenPassword(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			string password = request.Body["Password"] as string;
			string name = request.Body["Name"] as string;
			string loginId = request.Body["LoginID"] as string;
			string culture = request.Body["Culture"] as string;
			string email = request.Body["Email"] as string;
			bool generatePassword = false;
			if (request.Body.ContainsKey("GeneratePassword"))
			{
				// Any value whose text does not parse as a boolean leaves generatePassword false.
				// The imports send false.ToString(), which is False.
				bool.TryParse(request.Body["GeneratePassword"].ToString(), out generatePassword);
			}
			string userGroupsText = null;
			if (email == null)
			{
				eShopError.SetError(response, eShopErrorCode.MissingRequiredValue, new object[]
				{
					"Email"
				});
				return;
			}
			// UserGroups arrives either as a string array or as one delimited string, which is the
			// form the imports pass. The string form is turned into an array later by
			// Utilities.GetArray, once the database row may have replaced it.
			string[] userGroups = request.Body["UserGroups"] as string[];
			if (userGroups == null)
			{
				userGroupsText = (request.Body["UserGroups"] as string);
			}
			if (loginId == null)
			{
				Database database = eShopAdapter.GetDatabase(session);
				if (database == null)
				{
					string errorText = eShopError.Get(eShopErrorCode.NoDatabaseConnection, null, new object[0]);
					Logging.Log(LogContent.Errors, errorText);
					if (response != null)
					{
						response.Head.ErrorCode = (int)eShopErrorCode.NoDatabaseConnection;
						response.Head.ErrorMessage = errorText;
					}
					return;
				}
				Reader reader = database.GetReader("WebUser", new object[]
				{
					"@filter",
					"Address LIKE @EmailAddress AND IsDisabledYesNo=0",
					"@EmailAddress",
					string.Format("%Email=\"{0}\"%", email.Trim())
				});
				if (reader != null && reader.Read())
				{
					try
					{
						name = (reader[WebUserFields.Name] as string);
						loginId = (reader[WebUserFields.LoginId] as string);
						userGroupsText = (reader[WebUserFields.UserGroups] as string);
						int webUserNo = reader[WebUserFields.WebUserNo].Convert(0);
						if (culture == null)
						{
							culture = (reader[WebUserFields.Culture] as string);
						}
						if (generatePassword)
						{
							// The new password is hashed with the login id and written before the
							// mail is built. The plain value is kept only in memory for the
							// template.
							password = RandomPassword.Generate();
							string passwordHash = Crypto.GeneratePasswordHash(loginId, password);
							database.ExecuteNonQuery("UPDATE WebUser SET Password = @Pwd WHERE WebUserNo = @WebUserNo", new object[]
							{
								"@Pwd",
								passwordHash,
								"@WebUserNo",
								webUserNo
							});
						}
					}
					finally
					{
						reader.Close();
					}
				}
				else
				{
					// An unknown or disabled address is logged at debug level and answered with
					// NoWebUserMatch when there is a response, and no mail is sent.
					string notFoundText = "The user with e-mail address " + email + " does not exists or is disabled";
					Logging.Log(LogContent.Debug, notFoundText);
					if (response != null)
					{
						response.Head.ErrorCode = (int)eShopErrorCode.NoWebUserMatch;
						response.Head.ErrorMessage = notFoundText;
					}
					return;
				}
			}
			if (userGroups == null && !string.IsNullOrEmpty(userGroupsText))
			{
				userGroups = Utilities.GetArray(userGroupsText);
			}
			// The configuration supplies the template, the texts and the sender, so without it
			// nothing can be sent.
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			if (configuration.Sites != null)
			{
				// The culture falls back to the first site that has a DefaultCulture when the
				// requested one is empty or known to no site. For example, a culture that is
				// neither a site default nor an enabled culture of any site is replaced by that
				// first site's default.
				Site site = configuration.Sites.Cast<Site>().FirstOrDefault((Site s) => !string.IsNullOrEmpty(s.DefaultCulture));
				if (site != null && (String.IsNullOrEmpty(culture) || !IsValidCulture(culture, configuration)))
				{
					culture = site.DefaultCulture;
				}
			}
			StringBuilder stringBuilder = new StringBuilder();
			string template = configuration.GeneralConfiguration.MailUserPasswordTemplate;
			// The pattern splits the template into tokens: %TXT_key% picks a translated text,
			// %word% names a value, and any other single character is copied as is. Because the
			// TXT_ branch is tried first, %TXT_HELLO% is always read as a text key. A lone percent
			// sign that starts no token is copied as fill.
			MatchCollection matchCollection = Regex.Matches(template, "%(?<texts>TXT_[\\w-]+)%|%(?<columns>[\\w-]+)%|(?<fill>[\\s\\S])", RegexOptions.IgnoreCase);
			foreach (Match match in matchCollection)
			{
				if (match.Groups["columns"].Success)
				{
					string columnName = match.Groups["columns"].Value;
					// Name, the login id under three accepted spellings, and Password are compared
					// without case, so %name% and %NAME% both insert the name.
					if (String.Compare(columnName, "Name", true, CultureInfo.InvariantCulture) == 0)
					{
						stringBuilder.Append(name);
					}
					else if (
						String.Compare(columnName, "LogonId", true, CultureInfo.InvariantCulture) == 0 ||
						String.Compare(columnName, "LoginId", true, CultureInfo.InvariantCulture) == 0 ||
						String.Compare(columnName, "UserName", true, CultureInfo.InvariantCulture) == 0)
					{
						stringBuilder.Append(loginId);
					}
					else if (String.Compare(columnName, "Password", true, CultureInfo.InvariantCulture) == 0)
					{
						stringBuilder.Append(password);
					}
					else
					{
						// Unknown names are written without their percent signs, so %Foo% in a
						// template yields Foo.
						stringBuilder.Append(columnName);
					}
				}
				else if (match.Groups["texts"].Success)
				{
					string textKey = match.Groups["texts"].Value;
					// Texts are looked up for the culture and the user's groups. When none is
					// found, the key itself is written without percent signs, so the gap shows in
					// the mail.
					var generalNoun = configuration.Texts.GetText(textKey, culture, userGroups);
					stringBuilder.Append(generalNoun ?? textKey);
				}
				else
				{
					stringBuilder.Append(match.Groups["fill"].Value);
				}
			}
			MailMessage message = new MailMessage();
			// The recipient is the given or looked-up e-mail, with the user's name as display
			// name. MailAddress throws on a malformed address, and the imports wrap their calls to
			// this method in a try for that reason.
			message.To.Add(new MailAddress(
				email, 
				name));
			message.From = new MailAddress(
				configuration.GeneralConfiguration.SenderEmail, 
				configuration.GeneralConfiguration.SenderName);
			message.Subject = configuration.Texts.GetText("TXT_FORGOTTEN_EMAIL_SUBJECT", culture);
			message.IsBodyHtml = configuration.GeneralConfiguration.HtmlPart;
			message.Body = stringBuilder.ToString();
			message.BodyEncoding = Encoding.UTF8;
			IMessageBody messageBody = new MessageBody();
			// The mail is not sent from here. A Send message carrying the MailMessage goes to the
			// Fusion.Mail endpoint under the request's session, and the return value of
			// SendMessage is ignored.
			IMessage mailRequest = new Message
				(
				MessageType.Send, 
				messageBody, 
				base.MyAddress, 
				new Address("Fusion.Mail"), 
				"SendMail",
				request.Head.SessionId);
			messageBody["Message"] = message;
			base.MyEndpoint.SendMessage(mailRequest);
		}

		/// <summary>
		/// True when some site has the culture as its DefaultCulture, compared without case, or
		/// lists it as an enabled culture. A site default does not also need to be in the enabled
		/// list.
		/// </summary>
		private static bool IsValidCulture(string strCulture, eShopConfiguration config)
		{
			return config.Sites.Cast<Site>().Any(
				s =>
				String.Equals(s.DefaultCulture, strCulture, StringComparison.OrdinalIgnoreCase) ||
				s.Cultures.Cast<Culture>().Any(c => 
					String.Equals(c.Name, strCulture, StringComparison.OrdinalIgnoreCase) &&
					c.Enabled));
		}

		/// <summary>
		/// Saves the first row of the posted table to WebUser and, for new users or users tied to a
		/// customer, to the ERP, inside one transaction. The steps are: pack the address columns
		/// into Address, hash the password if it differs from the stored one, write the shop row,
		/// call the ERP save, then write again so the numbers the ERP returned are stored. A
		/// failure returns SavingError with a message whose number, (1) to (3), tells which step
		/// failed.
		/// </summary>
		private void SaveUser(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
                Logging.Log(LogContent.Errors, eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]));
				return;
			}
			// GetDatabaseCopy returns a separate Database object that the using block disposes on
			// every return path. BeginTransaction and EndTransaction below act on that copy.
			using (database = database.GetDatabaseCopy())
			{
				eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
				if (configuration == null)
				{
					eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
					return;
				}
				int inheritFromWebUser = request.Body["InheritFromWebUser"].Convert(0);
				BrowseDataTable data = request.Body["Data"] as BrowseDataTable;
				// A request without Data returns with no error code set. An empty table skips
				// straight to OK.
				if (data == null)
				{
					return;
				}
				if (data.FetchFirst())
				{
					// A WebUserNo of zero or less marks a new user. The value must be a boxed int,
					// since it is cast directly.
					var insertUserRow = (int)data.GetValue(WebUserFields.WebUserNo) <= 0;
					WebUserAddress webUserAddress = new WebUserAddress
					{
						Name = (data.GetValue(WebUserFields.Name) as string),
						Address1 = (data.GetValue(WebUserFields.Address1) as string),
						Address2 = (data.GetValue(WebUserFields.Address2) as string),
						Address3 = (data.GetValue(WebUserFields.Address3) as string),
						Address4 = (data.GetValue(WebUserFields.Address4) as string),
						Country = (data.GetValue(WebUserFields.Country) as string),
						ZipCode = (data.GetValue(WebUserFields.ZipCode) as string),
						Culture = (data.GetValue(WebUserFields.Culture) as string),
						StateRegion = (data.GetValue(WebUserFields.StateRegion) as string),
						Place = (data.GetValue(WebUserFields.Place) as string),
						Phone = (data.GetValue(WebUserFields.Phone) as string),
						Fax = (data.GetValue(WebUserFields.Fax) as string),
						HomePage = (data.GetValue(WebUserFields.HomePage) as string),
						MobilePhone = (data.GetValue(WebUserFields.MobilePhone) as string),
						Email = (data.GetValue(WebUserFields.EmailAddress) as string)
					};
					// Address holds all address fields as one XML value, built by
					// WebUserAddress.GetXml from the editable columns that GetUserList spread out.
					data.SetValue(WebUserFields.Address, webUserAddress.GetXml());
					bool passwordChanged = true;
					string webUserNo = data.GetValue(WebUserFields.WebUserNo).ToString();
					string password = data.GetValue(WebUserFields.Password) as string;
					using (Reader reader = database.GetReader("WebUser", new object[]
					{
						"@filter",
						"WebUserNo = " + webUserNo
					}))
					{
						// For a new user no row matches, so passwordChanged stays true and the
						// entered password is hashed. For an edited user, a Password column that
						// still holds the hash GetUserList returned compares equal and is left
						// alone. A newly typed value differs and is hashed with
						// GeneratePasswordHash before writing.
						if (reader != null && reader.Read())
						{
							string storedPassword = reader[WebUserFields.Password] as string;
							passwordChanged = (password != storedPassword);
						}
					}
					if (passwordChanged)
					{
						password = Crypto.GeneratePasswordHash(password);
						data.SetValue(WebUserFields.Password, password);
					}
					bool saved = false;
					// If no transaction can be opened, nothing has been written yet, so the method
					// returns without touching either database.
					if (!database.BeginTransaction())
					{
						response.Head.ErrorCode = (int)eShopErrorCode.SavingError;
						response.Head.ErrorMessage = "Could not create a SQL transaction.";
						return;
					}
					try
					{
						Writer writer = database.GetWriter(data.Current);
						var customerNo = data.GetValue(WebUserFields.CustomerNo).Convert(0);
						// A user without its own customer number takes the parent web user's
						// CustomerNo. For example, ParentWebUserNo 12 whose row has CustomerNo 500
						// gives CustomerNo 500 here. A missing parent row converts to 0.
						if (customerNo == 0)
						{
							int parentWebUserNo = data.GetValue(WebUserFields.ParentWebUserNo).Convert(0);
							if (parentWebUserNo > 0)
							{
								int parentCustomerNo = database.ExecuteScalar("SELECT CustomerNo FROM WebUser WHERE WebUserNo = @ParentUser", new object[]
								{
									"@ParentUser",
									parentWebUserNo
								}).Convert(0);
								data.SetValue(WebUserFields.CustomerNo, parentCustomerNo);
							}
						}
						if (!insertUserRow)
						{
							// Changing ImportProfile on an existing user sets ForceUpdate. The
							// next ERP import then re-applies the profile's design, groups and
							// credential rules to this row and clears the flag.
							if (data.IsColumnChanged(WebUserFields.ImportProfile))
							{
								data.SetValue(WebUserFields.ForceUpdate, 1);
							}
							saved = writer.Update();
						}
						else
						{
							saved = writer.Insert();
						}
						if (!saved)
						{
							response.Head.ErrorCode = (int)eShopErrorCode.SavingError;
							response.Head.ErrorMessage = "Error saving user in eShop database. (1)";
							return;
						}
						// AcceptChanges resets the row state after the shop write, so the values
						// set by the ERP save are the only pending changes when writer.Save runs.
						data.Current.AcceptChanges();
						// The ERP receives the user when it is new or already linked to a
						// customer, so an existing user with CustomerNo 0 stays shop-only. With a
						// client type other than the two handled, saved keeps the true from the
						// shop write.
						if (insertUserRow || (int)data.GetValue(WebUserFields.CustomerNo) > 0)
						{
							if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
							{
								saved = _SaveUserInGlobal(session, data.Current);
							}
							else if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
							{
								saved = _SaveUserInBusiness(session, data.Current, inheritFromWebUser);
							}
						}
						
						if (!saved)
						{
							response.Head.ErrorCode = (int)eShopErrorCode.SavingError;
							response.Head.ErrorMessage = "Error saving user in ERP database. (2)";
							return;
						}
						// This second write stores the InErpYesNo, CustomerNo, ContactNo and
						// ActorNo values the ERP save set. It runs even when no ERP call was made.
						saved = writer.Save();
						if (!saved)
						{
							response.Head.ErrorCode = (int)eShopErrorCode.SavingError;
							response.Head.ErrorMessage = "Error saving user in eShop database. (3)";
							return;
						}
					}
					finally
					{
						// EndTransaction receives saved, the result of the last step that
						// completed. The early returns after a failed step all pass false.
						database.EndTransaction(saved);
					}
					// The saved user's number (a new user's is made here) goes back to the shop's web user data class.
					response.Body["WebUserNo"] = data.GetValue(WebUserFields.WebUserNo);
				}
				
				response.Head.ErrorCode = (int)eShopErrorCode.OK;
			}
		}

		/// <summary>
		/// Sends the row's whole table to the Global customer endpoint: a top-level user
		/// (ParentWebUserNo 0) is saved as a customer, and a child user as a contact. On an OK
		/// reply the returned number goes into the row and ActorNo is derived from it. For example,
		/// CustomerNo 1234 gives ActorNo 1000001234, while a contact's ActorNo equals its
		/// ContactNo, the same numbering the Global import uses. A null row, or a null or failed
		/// reply, returns false.
		/// </summary>
		private bool _SaveUserInGlobal(IFusionSession session, DataRow row)
		{
			if (row != null)
			{
				int parentWebUserNo = row.GetValue(WebUserFields.ParentWebUserNo).Convert(0);
				IMessageBody messageBody = new MessageBody();
				messageBody["Data"] = row.Table;
				if (parentWebUserNo == 0)
				{
					IMessage message = new Message(MessageType.Request, messageBody, base.MyAddress, new Address("Global.Customer"), "SaveCustomer", session.SessionId);
					message.Head.SameThread = true;
					// The call waits with a timeout argument of 10000 and reads CustomerNo from
					// the reply as a boxed int.
					IMessage reply = base.MyEndpoint.SendMessage(message, 10000);
					if (reply != null && reply.Head.ErrorCode == 0 && reply.Body != null)
					{
						int customerNo = (int)reply.Body["CustomerNo"];
						row.SetValue(WebUserFields.InErpYesNo, 1, true);
						row.SetValue(WebUserFields.CustomerNo, customerNo, true);
						row.SetValue(WebUserFields.ActorNo, (customerNo + 1000000000), true);
						return true;
					}
				}
				else
				{
					IMessage message = new Message(MessageType.Request, messageBody, base.MyAddress, new Address("Global.Customer"), "SaveContact", session.SessionId);
					message.Head.SameThread = true;
					IMessage reply = base.MyEndpoint.SendMessage(message, 10000);
					if (reply != null && reply.Head.ErrorCode == 0 && reply.Body != null)
					{
						int contactNo = (int)reply.Body["ContactNo"];
						row.SetValue(WebUserFields.InErpYesNo, 1, true);
						row.SetValue(WebUserFields.ContactNo, contactNo, true);
						row.SetValue(WebUserFields.ActorNo, contactNo, true);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Business counterpart of _SaveUserInGlobal: customers and contacts are saved through
		/// Business.Customer with a fixed UserId. The customer reply supplies both ActorNo and
		/// CustomerNo. The contact reply supplies one ActorNo that becomes both ContactNo and
		/// ActorNo.
		/// </summary>
		private bool _SaveUserInBusiness(IFusionSession session, DataRow row, int inheritFromWebUser)
		{
			if (row != null)
			{
				int webUserNo = row.GetValue(WebUserFields.WebUserNo).Convert(0);
				int parentWebUserNo = row.GetValue(WebUserFields.ParentWebUserNo).Convert(0);
				IMessageBody messageBody = new MessageBody();
				messageBody["Data"] = row.Table;
				messageBody["UserId"] = "evvilix";
				if (parentWebUserNo == 0)
				{
					// A new top-level user can name another web user as template. That user's
					// CustomerNo is then sent as InheritCustomer, unless the template is this same
					// user. A template with no row converts to 0.
					if (inheritFromWebUser > 0 && inheritFromWebUser != webUserNo)
					{
						Database database = eShopAdapter.GetDatabase(session);
						object templateCustomerNo = database.ExecuteScalar("SELECT CustomerNo FROM WebUser WHERE WebUserNo = @TemplateUser", new object[]
						{
							"@TemplateUser",
							inheritFromWebUser
						});
						messageBody["InheritCustomer"] = templateCustomerNo.Convert(0);
					}
					IMessage message = new Message(MessageType.Request, messageBody, base.MyAddress, new Address("Business.Customer"), "SaveCustomer", session.SessionId);
					message.Head.SameThread = true;
					IMessage reply = base.MyEndpoint.SendMessage(message, 10000);
					if (reply != null && reply.Head.ErrorCode == 0 && reply.Body != null)
					{
						int actorNo = (int)reply.Body["ActorNo"];
						int customerNo = (int)reply.Body["CustomerNo"];
						row.SetValue(WebUserFields.InErpYesNo, 1, true);
						row.SetValue(WebUserFields.ActorNo, actorNo, true);
						row.SetValue(WebUserFields.CustomerNo, customerNo, true);
						return true;
					}
				}
				else
				{
					// CustomerNo is zeroed only while SaveContact is sent and is then put back.
					// Because the message carries this same table, the endpoint sees 0. For
					// example, a value of 500 becomes 0 during the call and 500 again after it,
					// whether the reply succeeded or not.
					object value = row.GetValue("CustomerNo");
					row.SetValue("CustomerNo", 0, true);
					IMessage message = new Message(MessageType.Request, messageBody, base.MyAddress, new Address("Business.Customer"), "SaveContact", session.SessionId);
					message.Head.SameThread = true;
					IMessage reply = base.MyEndpoint.SendMessage(message, 10000);
					row.SetValue("CustomerNo", value);
					if (reply != null && reply.Head.ErrorCode == 0 && reply.Body != null)
					{
						int actorNo = (int)reply.Body["ActorNo"];
						row.SetValue(WebUserFields.InErpYesNo, 1, true);
						row.SetValue(WebUserFields.ContactNo, actorNo, true);
						row.SetValue(WebUserFields.ActorNo, actorNo, true);
						return true;
					}
				}
			}
			return false;
		}

	    /// <summary>
	    /// Answers OK when some WebUser row has exactly this LoginId, whatever its lock or disable
	    /// flags, and NoWebUserMatch otherwise.
	    /// </summary>
	    private static void VerifyLoginId(IMessage request, IMessage response, AdapterService adapterService,
	        IFusionSession session)
	    {
            var database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
                Logging.Log(LogContent.Errors, errorString);
                return;
            }

            var loginId = request.Body.Get<string>("LoginId");

            var dbResult = database.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE LoginId = @LoginId", "@LoginId", loginId);

            if (dbResult != null && dbResult != DBNull.Value)
            {
                response.Head.ErrorCode = (int)eShopErrorCode.OK;
                return;
            }

            response.Head.ErrorCode = (int)eShopErrorCode.NoWebUserMatch;
        }

		private static void VerifyEmailAddress(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}

			var email = request.Body.Get<string>("EmailAddress");
			var likeString = String.Format(@"%Email=""{0}""%", email);

			var dbResult = database.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE Address LIKE @Email", "@Email", likeString);

            if (dbResult != null && dbResult != DBNull.Value)
			{
				response.Head.ErrorCode = (int)eShopErrorCode.OK;
				return;
			}

		    response.Head.ErrorCode = (int) eShopErrorCode.NoWebUserMatch;
		}

		/// <summary>
		/// Logs a user in and returns an eShopUser in User. The qryAuthenticateUser query receives
		/// both the guest WebUserNo and the login id. When GuestWebUser is present, the password
		/// check and the login stamp are skipped entirely. For a normal user, a verified password
		/// updates LastLoginDate, and a stored value that is not a BCrypt hash is replaced by a
		/// fresh hash of the password just given, so older entries are upgraded on the first
		/// successful login.
		/// </summary>
		private void Authenticate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}
			string userName = request.Body["UserName"] as string;
			string clientPassword = request.Body["Password"] as string;
			string salt = request.Body["Salt"] as string;
			// GuestWebUser is kept as the raw body value, and any non-null value of any type
			// selects the guest path.
			var guestWebUser = request.Body["GuestWebUser"];
		    var isChainCustomer = false;
            if (request.Body.ContainsKey("IsChainCustomer"))
			{
				// IsChainCustomer is accepted as anything whose text parses as a boolean, and a
				// text that does not parse leaves it false.
				bool.TryParse(request.Body["IsChainCustomer"].ToString(), out isChainCustomer);
			}
			Reader reader = database.GetReader("qryAuthenticateUser", new object[]
			{
				"@WebUserNo",
				guestWebUser,
				"@LoginId",
				userName
			});
			if (reader != null && reader.Read())
			{
				eShopUser user;
				try
				{
					if (guestWebUser == null)
					{
					    var serverPassword = reader[WebUserFields.Password] as string;

						// The isChainCustomer flag is handed to VerifyHash unchanged. On a wrong
						// password the method returns with InvalidPassword and no User, and the
						// finally block still closes the reader.
						if (!Crypto.VerifyHash(clientPassword,serverPassword, isChainCustomer))
						{
							string errorString2 = eShopError.SetError(response, eShopErrorCode.InvalidPassword, new object[0]);
							Logging.Log(LogContent.Errors, errorString2);
							return;
						}
					    var webUserNo = reader[WebUserFields.WebUserNo].Convert(0);
						database.ExecuteNonQuery("UPDATE WebUser SET LastLoginDate = @Now WHERE WebUserNo = @WebUserNo", "@Now", DateTime.Now, "@WebUserNo", webUserNo);

                        // The rehash runs only after a successful verification, so only a password
                        // that matched is turned into the new stored hash.
                        if (!Crypto.IsBCryptHash(serverPassword))
                        {
                            var hash = Crypto.GeneratePasswordHash(clientPassword);
                            database.ExecuteNonQuery("UPDATE WebUser SET Password = @Pwd WHERE WebUserNo = @WebUserNo", "@Pwd", hash, "@WebUserNo", webUserNo);
                        }
					}
					
					var webUserAddress =
					    WebUserAddress.CreateWebUserAddress(reader[WebUserFields.Address] as string);
					var userGroups = Utilities.GetArray(reader[WebUserFields.UserGroups] as string);
					var design = reader[WebUserFields.Design] as string;
					var loginId = reader[WebUserFields.LoginId] as string;
					var email = webUserAddress != null ? webUserAddress.Email : null;
					var name = reader[WebUserFields.Name] as string;

					// LockForErp is passed to eShopUser as text, so the ERP lock flag reaches the
					// user object unconverted apart from string conversion.
					var lockForErp = reader[WebUserFields.LockForErp].Convert<string>();

					user = new eShopUser(loginId, name, email, design, lockForErp, userGroups)
					{
						CustomerNo = reader[WebUserFields.CustomerNo].Convert(0),
						ActorNo = reader[WebUserFields.ActorNo].Convert(0),
						WebUserNo = reader[WebUserFields.WebUserNo].Convert(0),
						ContactNo = reader[WebUserFields.ContactNo].Convert(0)
					};
					response.Body["User"] = user;
				}
				finally
				{
					reader.Close();
				}
				// Only users outside the Administrators group need a valid license. A reply with a
				// non-OK code turns the login into LicenseExpiredEShopClosed, although User has
				// already been put in the body. A null reply lets the login through.
				if (!user.IsMemberOfGroup("Administrators"))
				{
					Message message = new Message(MessageType.Request, null, base.MyAddress, new Address("eShop.License"))
					{
						Head = 
						{
							SessionId = session.SessionId, 
							Method = "VerifyLicense", 
							SameThread = true
						}
					};
					IMessage reply = base.MyEndpoint.SendMessage(message, 5000);
					if (reply != null && reply.Head.ErrorCode != (int)eShopErrorCode.OK)
					{
						response.Head.ErrorCode = (int)eShopErrorCode.LicenseExpiredEShopClosed;
						response.Head.ErrorMessage = reply.Head.ErrorMessage;
						return;
					}
				}
				// The reply also tells the caller whether the ERP supports import profiles,
				// through a second round trip in _SupportImportProfile.
				response.Body["SupportImportProfile"] = this._SupportImportProfile(session);
				return;
			}
			if (reader != null)
			{
				reader.Close();
			}
			// No matching row, or no reader at all, gives InvalidUserName.
			eShopError.SetError(response, eShopErrorCode.InvalidUserName, new object[0]);
		}

	    /// <summary>
	    /// Checks credentials without logging in or returning a user. It tries, in order, a guest
	    /// WebUserNo, then a user name with password, then a customer number, and answers
	    /// MissingCredentials when none is given. Every check requires a user that is neither
	    /// locked nor disabled, and success returns without setting any error.
	    /// </summary>
	    private static void CanAuthenticate(IMessage request, IMessage response, AdapterService adapterService,
	        IFusionSession session)
	    {
            var database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
                Logging.Log(LogContent.Errors, errorString);
                return;
            }

            if (request.Body["GuestWebUser"] != null)
            {
                // The configuration is loaded only to fail with NoConfigurationType when it is
                // missing, and its values are not used. A guest row must also have ImportProfile
                // equal to 99.
                var configuration = ConfigurationServices.GetConfiguration(session, false);
                if (configuration == null)
                {
                    eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
                    return;
                }
                var dbResult = database.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE WebUserNo = @WebUserNo AND IsLockedYesNo = 0 AND IsDisabledYesNo = 0 AND ImportProfile = 99", "@WebUserNo", request.Body["GuestWebUser"]);

                if (dbResult == null || dbResult == DBNull.Value)
                {
                    eShopError.SetError(response, eShopErrorCode.InvalidUserName, new object[0]);
                }
                return;
            }
            
            var userName = request.Body["UserName"] as string;

            if (!String.IsNullOrEmpty(userName))
            {
                // The direct cast requires Password to be a string or null.
                var password = (string)request.Body["Password"];

                var dbResult = database.ExecuteScalar("SELECT Password FROM WebUser WHERE LoginId = @LoginId AND IsLockedYesNo = 0 AND IsDisabledYesNo = 0", "@LoginId", userName);

                // Only a missing row counts as an unknown user. A NULL stored password arrives as
                // DBNull, becomes null through the as cast, and is passed to VerifyHash. The chain
                // customer flag is always false here.
                if (dbResult == null)
                {
                    eShopError.SetError(response, eShopErrorCode.InvalidUserName, new object[0]);
                    return;
                }

                var serverPassword = dbResult as string;

                if (!Crypto.VerifyHash(password, serverPassword, false))
                {
                    eShopError.SetError(response, eShopErrorCode.InvalidPassword, new object[0]);
                }

                return;
            }

            var customer = request.Body["CustomerNo"];

            if (customer != null)
            {
                var customerNo = customer.Convert(0);

                // A customer number of zero or less, or one with no active user, gives
                // InvalidUserName.
                if (customerNo > 0)
                {
                    var dbCustomerResult = database.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE CustomerNo = @Customer AND IsLockedYesNo = 0 AND IsDisabledYesNo = 0", "@Customer", customerNo);
                    if (dbCustomerResult != null && dbCustomerResult != DBNull.Value)
                    {
                        return;
                    }
                }

                eShopError.SetError(response, eShopErrorCode.InvalidUserName, new object[0]);
                return;
            }
            eShopError.SetError(response, eShopErrorCode.MissingCredentials, new object[0]);
        }

		/// <summary>
		/// Pushes the configured import profiles to the ERP as names keyed by profile number, using
		/// the routine for the configured client type; other client types do nothing. When the
		/// request has no Profiles, the configuration's own list is used. A false result from
		/// either routine, meaning no profile collection or no ERP list, becomes NoSuchValueInType
		/// with a short message naming the routine.
		/// </summary>
		private void SyncErpImportProfile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			if (!request.Body.ContainsKey("Profiles"))
			{
				request.Body["Profiles"] = configuration.ImportProfiles;
			}
			if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
			{
				if (!this.SyncBusinessImportProfile(request, session))
				{
					eShopError.SetError(response, eShopErrorCode.NoSuchValueInType, new object[]
					{
						"SyncBusinessImportProfile failed"
					});
					return;
				}
			}
			else if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal && 
				!this.SyncGlobalImportProfile(request, session))
			{
				eShopError.SetError(response, eShopErrorCode.NoSuchValueInType, new object[]
				{
					"SyncGlobalImportProfile failed"
				});
			}
		}

		/// <summary>
		/// Business import profiles are stored as ERP texts of one fixed text type, with the text
		/// number equal to the profile number. Each configured profile renames its existing texts
		/// or adds a new one, and all changes go out in one SaveTexts call. Unless
		/// RestrictImportProfiles is true, the leftover texts that this adapter created are then
		/// deleted, and customers holding them are told through ProfileUpdate to set their profile
		/// to 0. Returns false only when there is no profile collection or the texts could not be
		/// fetched.
		/// </summary>
		private bool SyncBusinessImportProfile(IMessage request, IFusionSession session)
		{
			ICollection profiles = request.Body["Profiles"] as ICollection;
			if (profiles != null)
			{
				IMessage message = new Message(
					MessageType.Request, 
					new MessageBody(), 
					base.MyAddress, 
					new Address("Business.Texts"), 
					"GetTexts", 
					session.SessionId);
				message.Body["params"] = new string[]
				{
					"TxtTp",
					"181"
				};
				message.Head.SameThread = true;
				message = base.MyEndpoint.SendMessage(message, 5000);
				DataTable texts = null;
				if (message != null && message.Head.ErrorCode == 0)
				{
					texts = (message.Body["Data"] as DataTable);
				}
				if (texts != null)
				{
					// Clone copies only the schema, so changedTexts starts empty and collects the
					// renamed and new rows.
					DataTable changedTexts = texts.Clone();
					foreach (ImportProfile importProfile in profiles)
					{
						// Matched rows are copied into changedTexts and then deleted from texts,
						// and AcceptChanges drops them. At the end, texts holds only rows for
						// which no configured profile exists. For example, ERP texts 1, 2 and 5
						// with profiles 1, 2 and 3 leave text 5 in texts, and send 1 and 2 renamed
						// plus a new 3.
						DataRow[] rows = texts.Select("TxtNo=" + importProfile.ImportProfileNo);
						if (rows != null && rows.Length != 0)
						{
							for (int i = 0; i < rows.Length; i++)
							{
								DataRow dataRow = rows[i];
								dataRow.SetValue("Txt", importProfile.Name);
								changedTexts.ImportRow(dataRow);
								dataRow.Delete();
							}
							texts.AcceptChanges();
						}
						else
						{
							// New texts get fixed language and type values and the adapter's
							// changer name in ChUsr. The clean-up below uses that name to tell the
							// adapter's own texts from others.
							DataRow newRow = changedTexts.NewRow();
							changedTexts.Rows.Add(newRow);
							newRow.SetValue("Lang", (short)-32768);
							newRow.SetValue("TxtTp", 181);
							newRow.SetValue("Txt", importProfile.Name);
							newRow.SetValue("TxtNo", importProfile.ImportProfileNo);
							newRow.SetValue("ChUsr", "evvilix");
						}
					}
					if (changedTexts.Rows.Count > 0)
					{
						message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Business.Texts"), 
							"SaveTexts", 
							session.SessionId);
						message.Head.SameThread = true;
						message.Body["Data"] = changedTexts;
						// The reply to SaveTexts is not checked, and the method goes on to report
						// success.
						base.MyEndpoint.SendMessage(message, 5000);
					}
					// With RestrictImportProfiles set, leftover texts are kept. The value must be
					// a boxed bool.
					if (request.Body.ContainsKey("RestrictImportProfiles") && (bool)request.Body["RestrictImportProfiles"])
					{
						return true;
					}
					ArrayList removedProfiles = new ArrayList();
					// Leftover rows written by anyone else are deleted from the local table only,
					// so they survive in the ERP. The adapter's own leftovers stay in the table
					// for DeleteTexts, and their numbers are collected. For example, leftovers 5
					// (adapter) and 7 (other) give DeleteTexts for 5 and a ProfileUpdate with
					// profiles [5] and Value 0.
					for (int j = 0; j < texts.Rows.Count; j++)
					{
						DataRow textRow = texts.Rows[j];
						string changedBy = textRow.GetValue("ChUsr").Convert<string>();
						if (changedBy != "evvilix")
						{
							textRow.Delete();
						}
						else
						{
							removedProfiles.Add(textRow.GetValue("TxtNo").Convert(0));
						}
					}
					texts.AcceptChanges();
					if (texts.Rows.Count > 0)
					{
						message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Business.Texts"), 
							"DeleteTexts", 
							session.SessionId);
						message.Body["Data"] = texts;
						message.Head.SameThread = true;
						base.MyEndpoint.SendMessage(message, 5000);
						// ProfileUpdate is sent as a Send message, and its result is not used.
						message = new Message(
							MessageType.Send, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Business.Customer"), 
							"ProfileUpdate", 
							session.SessionId);
						message.Body["Profiles"] = removedProfiles;
						message.Body["Value"] = 0;
						message.Head.SameThread = true;
						base.MyEndpoint.SendMessage(message, 5000);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Global counterpart of SyncBusinessImportProfile, working on the ERP's own import profile
		/// list keyed by the column that holds the shop's profile number. It differs in two ways:
		/// only the first matching ERP row per profile is renamed, and every leftover ERP profile
		/// is deleted, whoever created it.
		/// </summary>
		private bool SyncGlobalImportProfile(IMessage request, IFusionSession session)
		{
			ICollection profiles = request.Body["Profiles"] as ICollection;
			if (profiles != null)
			{
				IMessage message = new Message(
					MessageType.Request, 
					new MessageBody(), 
					base.MyAddress, 
					new Address("Global.ImportProfile"), 
					"GetImportProfiles", 
					session.SessionId);
				message.Head.SameThread = true;
				message = base.MyEndpoint.SendMessage(message, 5000);
				DataTable erpProfiles = null;
				if (message != null && message.Head.ErrorCode == 0)
				{
					erpProfiles = (message.Body["Data"] as DataTable);
				}
				if (erpProfiles != null)
				{
					DataTable changedProfiles = erpProfiles.Clone();
					foreach (ImportProfile importProfile in profiles)
					{
						// Only the first matching row is renamed and removed from erpProfiles.
						// With several rows for one number, the rest stay and are deleted below
						// unless RestrictImportProfiles is set.
						DataRow[] rows = erpProfiles.Select("EvvilixImportProfileNo=" + importProfile.ImportProfileNo);
						if (rows != null && rows.Length != 0)
						{
							rows[0].SetValue("Name", importProfile.Name);
							changedProfiles.ImportRow(rows[0]);
							rows[0].Delete();
							erpProfiles.AcceptChanges();
						}
						else
						{
							DataRow dataRow = changedProfiles.NewRow();
							dataRow.SetValue("EvvilixImportProfileNo", importProfile.ImportProfileNo);
							dataRow.SetValue("Name", importProfile.Name);
							changedProfiles.Rows.Add(dataRow);
						}
					}
					if (changedProfiles.Rows.Count > 0)
					{
						message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Global.ImportProfile"), 
							"SaveImportProfiles", 
							session.SessionId);
						message.Body["Data"] = changedProfiles;
						message.Head.SameThread = true;
						base.MyEndpoint.SendMessage(message, 5000);
					}
					if (request.Body.ContainsKey("RestrictImportProfiles") && (bool)request.Body["RestrictImportProfiles"])
					{
						return true;
					}
					// Every remaining row is both sent to DeleteImportProfiles and listed in
					// ProfileUpdate, so customers holding those profile numbers are reset to 0.
					ArrayList removedProfiles = new ArrayList();
					foreach (DataRow profileRow in erpProfiles.Rows)
					{
						int profileNo = profileRow.GetValue("EvvilixImportProfileNo").Convert(0);
						removedProfiles.Add(profileNo);
					}
					if (erpProfiles.Rows.Count > 0)
					{
						message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Global.ImportProfile"), 
							"DeleteImportProfiles", 
							session.SessionId);
						message.Body["Data"] = erpProfiles;
						message.Head.SameThread = true;
						base.MyEndpoint.SendMessage(message, 5000);
						message = new Message(
							MessageType.Send, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Global.Customer"), 
							"ProfileUpdate", 
							session.SessionId);
						message.Body["Profiles"] = removedProfiles;
						message.Body["Value"] = 0;
						message.Head.SameThread = true;
						base.MyEndpoint.SendMessage(message, 5000);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes or disables shop users whose ERP customer or contact no longer exists. It works
		/// on a database copy and uses the routine for the configured client type.
		/// </summary>
		private void SyncDeletedErpUsers(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				if (response != null)
				{
					Logging.Log(LogContent.Errors, eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]));
				}
				return;
			}
			using (database = database.GetDatabaseCopy())
			{
				eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
				if (configuration == null)
				{
					eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				}
				else
				{
					if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
					{
						this.SyncDeletedGlobalUsers(database, response, session);
					}
					else if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
					{
						this.SyncDeletedBusinessUsers(database, response, session);
					}
				}
			}
		}

		/// <summary>
		/// Two passes over active users already in the ERP. Top-level users (ParentWebUserNo 0) are
		/// checked with VerifyCustomer, and a reply whose Exists is false removes the user together
		/// with its child users. Child users are removed when their parent row is gone, or when
		/// VerifyContact says the contact does not exist. A null reply, or a missing Exists value,
		/// keeps the user.
		/// </summary>
		private void SyncDeletedGlobalUsers(Database db, IMessage response, IFusionSession session)
		{
			string sessionId = session.SessionId;
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			// WithImportProfile is sent only when the Global customer endpoint answers
			// SupportImportProfile with OK. The Business routine always sends it.
			bool supportImportProfile = this._SupportImportProfile(session);
			IDataReader webUserReader = db.GetReader("WebUser", new object[]
			{
				"@filter",
				"ParentWebUserNo = 0 AND IsDisabledYesNo = 0 AND InErpYesNo > 0"
			});
			if (webUserReader != null)
			{
				try
				{
					int customerNoOrdinal = webUserReader.GetOrdinal("CustomerNo");
					int webUserNoOrdinal = webUserReader.GetOrdinal("WebUserNo");
					while (webUserReader.Read())
					{
						int customerNo = webUserReader.GetValue(customerNoOrdinal).Convert(0);
						int webUserNo = webUserReader.GetValue(webUserNoOrdinal).Convert(0);
						IMessage message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Global.Customer"), 
							"VerifyCustomer", 
							sessionId);
						message.Head.SameThread = true;
						message.Body["CustomerNo"] = customerNo;
						if (supportImportProfile)
						{
							message.Body["WithImportProfile"] = true;
						}
						IMessage reply = base.MyEndpoint.SendMessage(message, 3000);
						if (reply != null)
						{
							object exists = reply.Body["Exists"];
							if (exists != null && exists.Equals(false))
							{
								// Deleting by WebUserNo or ParentWebUserNo removes the customer's
								// user and all its contact users at once. For example, customer
								// user 10 with contacts 11 and 12 gives one DELETE that hits three
								// rows. A result of 0 or less leads to the UPDATE below, which
								// disables the same rows and resets their ImportProfile to 0.
								int deleted = db.ExecuteNonQuery("DELETE FROM WebUser WHERE WebUserNo = @WebUserNo OR ParentWebUserNo = @WebUserNo", new object[]
								{
									"@WebUserNo",
									webUserNo
								});
								if (deleted <= 0)
								{
									db.ExecuteNonQuery("UPDATE WebUser SET IsDisabledYesNo = 1, ImportProfile = 0 WHERE WebUserNo = @WebUserNo OR ParentWebUserNo = @WebUserNo", new object[]
									{
										"@WebUserNo",
										webUserNo
									});
								}
							}
						}
					}
				}
				finally
				{
					webUserReader.Close();
					webUserReader.Dispose();
				}
			}
			// The second pass runs after the first, so contacts of customers deleted there are
			// already gone. Contacts whose parent was only disabled keep their rows and are
			// checked here.
			IDataReader dataReader = db.GetReader("WebUser", new object[]
			{
				"@filter",
				"ParentWebUserNo > 0 AND IsDisabledYesNo = 0 AND InErpYesNo > 0"
			});
			if (dataReader != null)
			{
				try
				{
					int contactNoOrdinal = dataReader.GetOrdinal("ContactNo");
					int webUserNoOrdinal2 = dataReader.GetOrdinal("WebUserNo");
					int parentWebUserNoOrdinal = dataReader.GetOrdinal("ParentWebUserNo");
					while (dataReader.Read())
					{
						int contactNo = dataReader.GetValue(contactNoOrdinal).Convert(0);
						int webUserNo = dataReader.GetValue(webUserNoOrdinal2).Convert(0);
						int parentWebUserNo = dataReader.GetValue(parentWebUserNoOrdinal).Convert(0);
						bool delete = false;
						// ExecuteScalar returns null when no parent row exists, and that marks the
						// contact for removal without asking the ERP.
						object parent = db.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE WebUserNo = " + parentWebUserNo, new object[0]);
						if (parent == null)
						{
							delete = true;
						}
						if (!delete)
						{
							IMessage message = new Message(
								MessageType.Request, 
								new MessageBody(), 
								base.MyAddress, 
								new Address("Global.Customer"), 
								"VerifyContact", 
								sessionId);
							message.Head.SameThread = true;
							message.Body["ContactNo"] = contactNo;
							if (supportImportProfile)
							{
								message.Body["WithImportProfile"] = true;
							}
							IMessage reply = base.MyEndpoint.SendMessage(message, 3000);
							if (reply != null)
							{
								object exists = reply.Body["Exists"];
								if (exists != null && exists.Equals(false))
								{
									delete = true;
								}
							}
						}
						if (delete)
						{
							int deleted = db.ExecuteNonQuery("DELETE FROM WebUser WHERE WebUserNo = @WebUserNo", new object[]
							{
								"@WebUserNo",
								webUserNo
							});
							if (deleted <= 0)
							{
								db.ExecuteNonQuery("UPDATE WebUser SET IsDisabledYesNo = 1, ImportProfile = 0 WHERE WebUserNo = @WebUserNo", new object[]
								{
									"@WebUserNo",
									webUserNo
								});
							}
						}
					}
				}
				finally
				{
					dataReader.Close();
				}
			}
		}

		/// <summary>
		/// Same two passes against the Business customer endpoint. WithImportProfile is always
		/// sent, and VerifyContact also gets AllowCustomer false.
		/// </summary>
		private void SyncDeletedBusinessUsers(Database db, IMessage response, IFusionSession session)
		{
			string sessionId = session.SessionId;
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			IDataReader webUserReader = db.GetReader("WebUser", new object[]
			{
				"@filter",
				"ParentWebUserNo = 0 AND IsDisabledYesNo = 0 AND InErpYesNo > 0"
			});
			if (webUserReader != null)
			{
				try
				{
					int customerNoOrdinal = webUserReader.GetOrdinal("CustomerNo");
					int webUserNoOrdinal = webUserReader.GetOrdinal("WebUserNo");
					while (webUserReader.Read())
					{
						int customerNo = webUserReader.GetValue(customerNoOrdinal).Convert(0);
						int webUserNo = webUserReader.GetValue(webUserNoOrdinal).Convert(0);
						IMessage message = new Message(
							MessageType.Request, 
							new MessageBody(), 
							base.MyAddress, 
							new Address("Business.Customer"), 
							"VerifyCustomer", 
							sessionId);
						message.Body["CustomerNo"] = customerNo;
						message.Body["WithImportProfile"] = true;
						message.Head.SameThread = true;
						IMessage reply = base.MyEndpoint.SendMessage(message, 3000);
						if (reply != null)
						{
							object exists = reply.Body["Exists"];
							if (exists != null && exists.Equals(false))
							{
								int deleted = db.ExecuteNonQuery("DELETE FROM WebUser WHERE WebUserNo = @WebUserNo OR ParentWebUserNo = @WebUserNo", new object[]
								{
									"@WebUserNo",
									webUserNo
								});
								if (deleted <= 0)
								{
									db.ExecuteNonQuery("UPDATE WebUser SET IsDisabledYesNo = 1, ImportProfile = 0 WHERE WebUserNo = @WebUserNo OR ParentWebUserNo = @WebUserNo", new object[]
									{
										"@WebUserNo",
										webUserNo
									});
								}
							}
						}
					}
				}
				finally
				{
					webUserReader.Close();
				}
			}
			IDataReader dataReader = db.GetReader("WebUser", new object[]
			{
				"@filter",
				"ParentWebUserNo > 0 AND IsDisabledYesNo = 0 AND InErpYesNo > 0"
			});
			if (dataReader != null)
			{
				try
				{
					int contactNoOrdinal = dataReader.GetOrdinal("ContactNo");
					int webUserNoOrdinal2 = dataReader.GetOrdinal("WebUserNo");
					int parentWebUserNoOrdinal = dataReader.GetOrdinal("ParentWebUserNo");
					while (dataReader.Read())
					{
						int contactNo = dataReader.GetValue(contactNoOrdinal).Convert(0);
						int webUserNo = dataReader.GetValue(webUserNoOrdinal2).Convert(0);
						int parentWebUserNo = dataReader.GetValue(parentWebUserNoOrdinal).Convert(0);
						bool delete = false;
						object parent = db.ExecuteScalar("SELECT WebUserNo FROM WebUser WHERE WebUserNo = " + parentWebUserNo, new object[0]);
						if (parent == null)
						{
							delete = true;
						}
						if (!delete)
						{
							IMessage message = new Message(
								MessageType.Request, 
								new MessageBody(), 
								base.MyAddress, 
								new Address("Business.Customer"), 
								"VerifyContact", 
								sessionId);
							message.Body["ContactNo"] = contactNo;
							message.Body["AllowCustomer"] = false;
							message.Body["WithImportProfile"] = true;
							message.Head.SameThread = true;
							IMessage reply = base.MyEndpoint.SendMessage(message, 3000);
							if (reply != null)
							{
								object exists = reply.Body["Exists"];
								if (exists != null && exists.Equals(false))
								{
									delete = true;
								}
							}
						}
						if (delete)
						{
							int deleted = db.ExecuteNonQuery("DELETE FROM WebUser WHERE WebUserNo = @WebUserNo", new object[]
							{
								"@WebUserNo",
								webUserNo
							});
							if (deleted <= 0)
							{
								db.ExecuteNonQuery("UPDATE WebUser SET IsDisabledYesNo = 1, ImportProfile = 0 WHERE WebUserNo = @WebUserNo", new object[]
								{
									"@WebUserNo",
									webUserNo
								});
							}
						}
					}
					return;
				}
				finally
				{
					dataReader.Close();
				}
			}
		}

		/// <summary>
		/// Entry point of the ERP user import. It dispatches on client type and leaves other types
		/// untouched. Problems with single users go only to the log, and the response gets an error
		/// only when there is no database or configuration.
		/// </summary>
		private void ImportWebUsersFromErp(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = eShopAdapter.GetDatabase(session);
			if (database == null)
			{
				if (response != null)
				{
					string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
					Logging.Log(LogContent.Errors, errorString);
				}
				return;
			}
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
			{
				this.ImportWebUsersFromGlobal(database, request, response, session);
				return;
			}
			if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
			{
				this.ImportWebUsersFromBusiness(database, request, response, session);
			}
		}

		/// <summary>
		/// Imports Global customers as top-level web users, then Global contacts as child users.
		/// Each pass asks the ERP for rows with a usable import profile that changed after a stored
		/// LastUpdate watermark. It matches each row to a WebUser row, fills that row from the ERP,
		/// applies the import profile when an update is forced, and saves only when something
		/// changed. The watermark moves to the newest LastUpdate seen and is stored in the session
		/// after each pass, so the next run fetches only later changes.
		/// </summary>
		private void ImportWebUsersFromGlobal(Database db, IMessage request, IMessage response, IFusionSession session)
		{
			IDataReader customerReader = null;
			IDataReader contactReader = null;
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			List<int> updatedCustomers = new List<int>();
			Writer writer = db.GetWriter("WebUser");
			DateTime epoch = new DateTime(1970, 1, 1);
			// Every FullImportExecutionCycles-th run ignores the watermarks and reads from the
			// 1970 epoch. For example, with 10, stored counts 0, 10 and 20 give full runs, and
			// since the count is stored already increased, run 0 is the very first. Without the
			// value, which converts to -1, every run is incremental.
			int executionCycle = session.GetUserProperty("ImportWebUsersFromErp_CurrentExecutionCycle").Convert(0);
			bool fullImport = false;
			int fullImportCycles = request.Body["FullImportExecutionCycles"].Convert<int>(-1);
			if (fullImportCycles > 0)
			{
				fullImport = (executionCycle % fullImportCycles == 0);
			}
			session.SetUserProperty("ImportWebUsersFromErp_CurrentExecutionCycle", ++executionCycle);
			// The watermark is read from the session's CustomerLastUpdate, and a session without
			// one starts at the epoch, which amounts to a full read.
			DateTime dateTime = fullImport ? epoch : session.GetUserProperty("CustomerLastUpdate").Convert(epoch);
			IMessage message = new Message(
				MessageType.Request, 
				new MessageBody(), 
				base.MyAddress, 
				new Address("Global.Customer"), 
				"GetCustomer", 
				session.SessionId);
			message.Head.SameThread = true;
			message.Body["ReturnReader"] = true;
			// An ERP profile of -1 is always accepted. Otherwise RestrictImportProfiles limits the
			// query to the configured profile numbers, and without it any positive profile
			// qualifies. Both variants add LastUpdate after the watermark.
			if (configuration.GlobalIntegration.RestrictImportProfiles)
			{
				List<int> profiles = (from ImportProfile x in configuration.ImportProfiles
									  select x.ImportProfileNo).ToList<int>();
			    message.Body["Conditions"] = new FilterElements
			    {
			        new FilterElements
			        {
			            new FilterCondition(FilterPredicates.And, "ImportProfile", -1),
			            new FilterCondition(FilterPredicates.Or, "ImportProfile", profiles)
			        },
			        new FilterCondition("LastUpdate", ">", dateTime)
			    };
			}
			else
			{
			    message.Body["Conditions"] = new FilterElements
			    {
			        new FilterElements
			        {
			            new FilterCondition(FilterPredicates.And, "ImportProfile", -1),
			            new FilterCondition(FilterPredicates.Or, "ImportProfile", ">", 0)
			        },
			        new FilterCondition("LastUpdate", ">", dateTime)
			    };
			}
			// ReturnReader asks for an open DataReader instead of a table, and it is closed in the
			// finally below. With no reply or no reader, the customer pass is skipped and its
			// watermark is kept.
			IMessage reply = base.MyEndpoint.SendMessage(message, 60000);
			if (reply != null)
			{
				customerReader = (reply.Body["DataReader"] as IDataReader);
			}
			if (customerReader != null)
			{
				try
				{
					// One BrowseDataTable is reused for every ERP row. Each iteration imports or
					// adds exactly one row, and RemoveCurrent at the end of the iteration takes it
					// out again.
					BrowseDataTable emptyUserTable = WebUserServices.GetEmptyUserTable(db);
					while (customerReader.Read())
					{
						int webUserNo = 0;
						int customerNo = customerReader["CustomerNo"].Convert(0);
						string name = customerReader["Name"].Convert("");
						int forceUpdate;
						string design;
						string userGroups;
						bool isNewUser;
						string password = null;
						string loginId = null;
						ImportProfile importProfile = null;
						string logText = null;
						// The customer's own web user is the row with this CustomerNo and no
						// ContactNo. Contact users of the same customer share the CustomerNo but
						// carry a ContactNo.
						Reader reader = db.GetReader("WebUser", new object[]
						{
							"@filter",
							"CustomerNo = " + customerNo + " AND (ContactNo = 0 OR ContactNo IS NULL)"
						});
						if (reader != null)
						{
							try
							{
								if (reader.Read())
								{
									// ImportRow copies the stored values and AcceptChanges marks
									// them unchanged. Later SetValue calls are therefore measured
									// against what is already in WebUser.
									emptyUserTable.ImportRow(reader);
									emptyUserTable.AcceptChanges();
									// A ForceUpdate above zero, as set by SaveUser when the
									// profile changed in the shop, makes this run re-apply the
									// profile. The casts require the stored values to be boxed
									// ints.
									forceUpdate = (int)emptyUserTable.GetValue(WebUserFields.ForceUpdate);
									webUserNo = (int)emptyUserTable.GetValue(WebUserFields.WebUserNo);
									userGroups = (emptyUserTable.GetValue(WebUserFields.UserGroups) as string);
									design = (emptyUserTable.GetValue(WebUserFields.Design) as string);
									loginId = (emptyUserTable.GetValue(WebUserFields.LoginId) as string);
									password = (emptyUserTable.GetValue(WebUserFields.Password) as string);
									if (forceUpdate > 0)
									{
										logText += "WebUser-Run-Yes ";
									}
									isNewUser = false;
								}
								else
								{
									// A customer without a web user starts a fresh row, with
									// update forced and the default design and user groups.
									emptyUserTable.AddNewRow();
									forceUpdate = 1;
									isNewUser = true;
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									logText += "NewUser-Run-Yes ";
								}
							}
							finally
							{
								reader.Close();
							}
							// Each row's LastUpdate can raise the watermark, and a missing value
							// converts to the current watermark and leaves it unchanged. For
							// example, rows at times T2 and T5 after a watermark T1 leave T5 to be
							// stored after the loop.
							DateTime lastUpdate = customerReader["LastUpdate"].Convert(dateTime);
							if (dateTime < lastUpdate)
							{
								dateTime = lastUpdate;
							}
							// An ERP profile below zero means keep the shop's profile. For
							// example, ERP -1 with shop 3 gives 3 and no forced update, while ERP
							// 4 with shop 3 gives 4 and forces one.
							int erpProfileNo = customerReader["ImportProfile"].Convert(0);
							int webProfileNo = emptyUserTable.GetValue("ImportProfile").Convert(0);
							if (erpProfileNo < 0)
							{
								erpProfileNo = webProfileNo;
							}
							if (erpProfileNo > 0 && configuration != null)
							{
								// GetProfile may find no profile for the number. The user is then
								// locked for the ERP below, and no credentials come from a
								// profile.
								importProfile = configuration.ImportProfiles.GetProfile(erpProfileNo);
							}
							if (erpProfileNo != webProfileNo)
							{
								forceUpdate = 1;
								logText += "ErpProfile<>WebProfile-Run-Yes ";
							}
							// These ERP-owned values are written for every row read, whether or
							// not an update is forced. ActorNo follows the numbering of
							// _SaveUserInGlobal, customer number plus 1000000000, so 1234 gives
							// 1000001234.
							emptyUserTable.SetValue(WebUserFields.WebUserNo, webUserNo);
							emptyUserTable.SetValue(WebUserFields.CustomerNo, customerNo);
							emptyUserTable.SetValue(WebUserFields.ContactNo, 0);
							emptyUserTable.SetValue(WebUserFields.SupplierNo, 0);
							emptyUserTable.SetValue(WebUserFields.EmployeeNo, 0);
							emptyUserTable.SetValue(WebUserFields.InErpYesNo, 1);
							emptyUserTable.SetValue(WebUserFields.ActorNo, customerNo + 1000000000);
							emptyUserTable.SetValue(WebUserFields.Name, customerReader["Name"]);
							emptyUserTable.SetValue(WebUserFields.CompanyNo, customerReader["CompanyNo"]);
							emptyUserTable.SetValue(WebUserFields.ParentActorNo, 0);
							emptyUserTable.SetValue(WebUserFields.ParentCustomerNo, 0);
							emptyUserTable.SetValue(WebUserFields.ParentWebUserNo, 0);
							emptyUserTable.SetValue(WebUserFields.ImportProfile, erpProfileNo);
							// ForceUpdate is cleared in the row now, so a successful save ends the
							// forced state.
							emptyUserTable.SetValue(WebUserFields.ForceUpdate, 0);
							WebUserAddress webUserAddress = new WebUserAddress
							{
								Name = customerReader["Name"].Convert<string>(null),
								Address1 = customerReader["Address1"].Convert<string>(null),
								Address2 = customerReader["Address2"].Convert<string>(null),
								Address3 = customerReader["Address3"].Convert<string>(null),
								ZipCode = customerReader["ZipCode"].Convert<string>(null),
								Place = customerReader["City"].Convert<string>(null),
								Phone = customerReader["Phone"].Convert<string>(null),
								HomePage = customerReader["WWWAddress"].Convert<string>(null),
								Country = customerReader["CountryCode"].Convert<string>(null),
								Email = customerReader["Email"].Convert<string>(null)
							};
							emptyUserTable.SetValue(WebUserFields.Address, webUserAddress.GetXml());
							// The culture comes from the country code through the default language
							// mappings. An unknown country writes an empty culture.
							var languageMapping = LanguageMappings.Default.FindByCountryIsoCode(webUserAddress.Country);
							var cultureName = languageMapping != null ? languageMapping.IsoCultureName : string.Empty;
							emptyUserTable.SetValue(WebUserFields.Culture, cultureName);
							IMessage mailMessage = null;
							if (forceUpdate > 0)
							{
								// executionCycle was increased above, so for any stored count of
								// zero or more every forced customer is added here. The contact
								// pass then also reads that customer's contacts, even when the
								// contacts themselves did not change.
								if (executionCycle > 0)
								{
									updatedCustomers.Add(customerNo);
								}
								bool generateLoginId = false;
								bool overrideCredentials = true;
								emptyUserTable.SetValue(WebUserFields.GuestWebUser, 0);
								// LockForErp becomes 1 when there is no matching import profile,
								// or when the profile requires an e-mail and the ERP has none.
								// Otherwise it becomes 0.
								if (webUserAddress.Email == null && importProfile != null && importProfile.EmailMandatory)
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 1);
								}
								else if (importProfile == null)
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 1);
								}
								else
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 0);
								}
								// Credentials are replaced for new users, and for existing ones
								// only when the profile does not say UseCurrentCredentials. The
								// login id is generated, the customer number or the e-mail. The
								// password is none, a random one from Generate(4, 6), or the ERP's
								// own Password column. A design or user groups set in the profile
								// replace the stored ones even when credentials are kept.
								if (importProfile != null)
								{
									overrideCredentials = !importProfile.UseCurrentCredentials;
									if (isNewUser || overrideCredentials)
									{
										if (importProfile.LogonIdType == LogonIdType.GenerateLogonId)
										{
											generateLoginId = true;
										}
										else if (importProfile.LogonIdType == LogonIdType.UseCustomerNo)
										{
											loginId = customerNo.ToString();
										}
										else if (importProfile.LogonIdType == LogonIdType.UseEmail)
										{
											loginId = webUserAddress.Email;
										}
										if (importProfile.PasswordType == PasswordType.BlankPassword)
										{
											password = null;
										}
										else if (importProfile.PasswordType == PasswordType.GeneratePassword)
										{
											password = RandomPassword.Generate(4, 6);
										}
										else if (importProfile.PasswordType == PasswordType.UseErpPassword)
										{
											password = customerReader["Password"].Convert<string>(null);
										}
									}
									if (!string.IsNullOrEmpty(importProfile.Design))
									{
										design = importProfile.Design;
									}
									if (!String.IsNullOrEmpty(importProfile.UserGroupsAsString))
									{
										userGroups = importProfile.UserGroupsAsString;
									}
								}
								else if (importProfile == null && isNewUser)
								{
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									loginId = customerNo.ToString();
									password = null;
									logText += "No-Profile-New-User ";
								}
								emptyUserTable.SetValue(WebUserFields.UserGroups, userGroups);
								emptyUserTable.SetValue(WebUserFields.Design, design);
								if (isNewUser || overrideCredentials)
								{
									logText += "NewUser-Or-OverrideCredentials ";
									// An empty login id falls back to one generated from the name,
									// for instance under UseEmail when the ERP has no e-mail.
									if (generateLoginId || String.IsNullOrEmpty(loginId))
									{
										loginId = _GenerateLoginId(name);
									}
									emptyUserTable.SetValue(WebUserFields.LoginId, loginId);
									// The password is hashed with the login id before storing, and
									// the plain value is kept only for the logon mail.
									string passwordHash = Crypto.GeneratePasswordHash(loginId, password);
									emptyUserTable.SetValue(WebUserFields.Password, passwordHash);
									// The mail is only prepared here and is sent after a
									// successful save, so a user whose save fails never receives
									// credentials that were not stored.
									if (importProfile != null && importProfile.SendLogonInfo && webUserAddress.Email != null)
									{
										IMessage logonInfoMessage = new Message(
											MessageType.Send, 
											new MessageBody(), 
											base.MyAddress, 
											base.MyAddress, 
											"ForgottenPassword", 
											session.SessionId);
										logonInfoMessage.Body["Email"] = webUserAddress.Email;
										logonInfoMessage.Body["LoginID"] = loginId;
										logonInfoMessage.Body["Password"] = password;
										logonInfoMessage.Body["Name"] = name;
										logonInfoMessage.Body["Culture"] = cultureName;
										logonInfoMessage.Body["UserGroups"] = userGroups;
										// GeneratePassword is False, so ForgottenPassword mails
										// this password instead of making a new one, and the
										// non-null LoginID skips its e-mail lookup.
										logonInfoMessage.Body["GeneratePassword"] = false.ToString();
										mailMessage = logonInfoMessage;
									}
								}
								Logging.Log(LogContent.Debug, string.Format("User: {0}, Web profile: {1}, Erp profile: {2}, Customer#: {3} {4}", name, webProfileNo, erpProfileNo, customerNo, logText));
							}
							// Nothing is written when no column changed, so ERP rows that match
							// the shop cost no write. A failed save is logged, with duplicate keys
							// told apart, and the loop continues with the next row.
							if (emptyUserTable.GetChangedColumns() != null)
							{
								writer.Row = emptyUserTable.Current;
								if (!writer.Save())
								{
									if(db.LastError.IsDuplicateKey())
									{
										Logging.Log(LogContent.Errors, string.Format("Duplicate key '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
									else
									{
										Logging.Log(LogContent.Errors, string.Format("Unable to save '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
								}
								else if (mailMessage != null)
								{
									try
									{
										// ForgottenPassword is called directly with a null
										// response and this service, so the exposed handler that
										// clears LoginID, Password and Name is bypassed. An
										// exception here is only logged and does not undo the
										// save.
										ForgottenPassword(mailMessage, null, this, session);
										logText += "Mail-Sent ";
									}
									catch (Exception ex)
									{
										Logging.Log(LogContent.Errors, "Unable to send e-mail to user with customer # " + customerNo, ex);
									}
								}
							}
							emptyUserTable.RemoveCurrent();
						}
					}
					// The watermark is stored only after the whole reader has been read. An
					// exception in the loop leaves the old watermark, so the same rows come again
					// on the next run.
					session.SetUserProperty("CustomerLastUpdate", dateTime);
				}
				finally
				{
					customerReader.Close();
				}
			}
			// The contact pass keeps its own watermark in ContactLastUpdate, and a full run resets
			// it to the epoch as well.
			dateTime = (fullImport ? epoch : session.GetUserProperty("ContactLastUpdate").Convert(epoch));
			var profileConditions = new FilterElements
			{
			    new FilterCondition(FilterPredicates.And, "ImportProfile", -1),
			    new FilterCondition(FilterPredicates.Or, "ImportProfile", ">", 0)
			};
			if (configuration.GlobalIntegration.RestrictImportProfiles)
			{
				var profiles = (from ImportProfile x in configuration.ImportProfiles
								select x.ImportProfileNo).ToList<int>();
			    profileConditions = new FilterElements
			    {
			        new FilterCondition(FilterPredicates.And, "ImportProfile", -1),
			        new FilterCondition(FilterPredicates.Or, "ImportProfile", profiles)
			    };
			}
			// Contacts qualify when they changed after the watermark, or when they belong to a
			// customer whose update was forced in the customer pass.
			var updateConditions = new FilterElements
			{
			    new FilterCondition(FilterPredicates.And, "LastUpdate", ">", dateTime)
			};
			if (updatedCustomers.Count > 0)
			{
				updateConditions.Add(new FilterCondition(FilterPredicates.Or, "CustomerNo", updatedCustomers));
			}
			message = new Message(
				MessageType.Request, 
				new MessageBody(), 
				base.MyAddress, 
				new Address("Global.Customer"), 
				"GetContact", 
				session.SessionId);
			message.Body["ReturnReader"] = true;
			message.Body["Conditions"] = new FilterElements
			{
			    profileConditions,
			    updateConditions
			};
			message.Head.SameThread = true;
			// The contact query waits with the same timeout argument of 60000 as the customer
			// query.
			reply = base.MyEndpoint.SendMessage(message, 60000);
			if (reply != null)
			{
				contactReader = (reply.Body["DataReader"] as IDataReader);
			}
			if (contactReader == null)
			{
				return;
			}
			try
			{
				BrowseDataTable emptyUserTable2 = WebUserServices.GetEmptyUserTable(db);
				while (contactReader.Read())
				{
					int webUserNo = 0;
					int forceUpdate;
					int parentActorNo;
					int parentCustomerNo;
					int parentWebUserNo;
					int customerNo = contactReader["CustomerNo"].Convert<int>(0);
					int contactNo = contactReader["ContactNo"].Convert<int>(0);
					string name = contactReader["Name"].Convert(string.Empty);
					string userGroups;
					string design;
					bool isNewUser;
					string password = null;
					string loginId = null;
					ImportProfile importProfile = null;
					string logText = null;
					Reader parentReader = db.GetReader("WebUser", new object[]
					{
						"@filter",
						"CustomerNo = " + customerNo + " AND (ContactNo = 0 OR ContactNo IS NULL)"
					});
					// A contact is imported only when its customer already has a top-level web
					// user, whose ActorNo and WebUserNo become the contact user's parent values.
					// Otherwise the contact is skipped, and nothing about it is written.
					if (parentReader != null && parentReader.Read())
					{
						try
						{
							parentCustomerNo = customerNo;
							parentActorNo = parentReader[WebUserFields.ActorNo].Convert(0);
							parentWebUserNo = parentReader[WebUserFields.WebUserNo].Convert(0);
						}
						finally
						{
							parentReader.Close();
						}
						// The contact's own web user is found by its customer and contact numbers
						// together.
						IDataReader contactUserReader = db.GetReader("WebUser", new object[]
						{
							"@filter",
							"CustomerNo = " + customerNo + " AND ContactNo = " + contactNo
						});
						if (contactUserReader != null)
						{
							try
							{
								if (contactUserReader.Read())
								{
									emptyUserTable2.ImportRow(contactUserReader);
									emptyUserTable2.AcceptChanges();
									forceUpdate = (int)emptyUserTable2.GetValue(WebUserFields.ForceUpdate);
									webUserNo = (int)emptyUserTable2.GetValue(WebUserFields.WebUserNo);
									userGroups = (emptyUserTable2.GetValue(WebUserFields.UserGroups) as string);
									design = (emptyUserTable2.GetValue(WebUserFields.Design) as string);
									loginId = (emptyUserTable2.GetValue(WebUserFields.LoginId) as string);
									password = (emptyUserTable2.GetValue(WebUserFields.Password) as string);
									isNewUser = false;
									if (forceUpdate > 0)
									{
										logText += "WebUser-Run-Yes ";
									}
								}
								else
								{
									emptyUserTable2.AddNewRow();
									forceUpdate = 1;
									isNewUser = true;
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									logText += "NewUser-Run-Yes ";
								}
							}
							finally
							{
								contactUserReader.Close();
							}
							DateTime lastUpdate = contactReader["LastUpdate"].Convert(dateTime);
							if (dateTime < lastUpdate)
							{
								dateTime = lastUpdate;
							}
							int erpProfileNo = contactReader["ImportProfile"].Convert(0);
							int webProfileNo = emptyUserTable2.GetValue("ImportProfile").Convert(0);
							if (erpProfileNo < 0)
							{
								erpProfileNo = webProfileNo;
							}
							// Here the profile mismatch is checked before the profile is looked
							// up, which is the reverse of the customer pass; both orders give the
							// same result.
							if (erpProfileNo != webProfileNo)
							{
								forceUpdate = 1;
								logText += "ErpProfile<>WebProfile-Run-Yes ";
							}
							if (erpProfileNo > 0 && configuration != null)
							{
								importProfile = configuration.ImportProfiles.GetProfile(erpProfileNo);
							}
							emptyUserTable2.SetValue(WebUserFields.WebUserNo, webUserNo);
							emptyUserTable2.SetValue(WebUserFields.CustomerNo, customerNo);
							emptyUserTable2.SetValue(WebUserFields.ContactNo, contactNo);
							// Contacts take SupplierNo, EmployeeNo and an initial LockForErp from
							// the ERP row, and their ActorNo equals the contact number. When an
							// update is forced, the profile rules below overwrite LockForErp.
							emptyUserTable2.SetValue(WebUserFields.SupplierNo, contactReader["SupplierNo"]);
							emptyUserTable2.SetValue(WebUserFields.EmployeeNo, contactReader["EmployeeNo"]);
							emptyUserTable2.SetValue(WebUserFields.InErpYesNo, 1);
							emptyUserTable2.SetValue(WebUserFields.LockForErp, contactReader["InActiveYesNo"]);
							emptyUserTable2.SetValue(WebUserFields.ActorNo, contactNo);
							emptyUserTable2.SetValue(WebUserFields.Name, name);
							emptyUserTable2.SetValue(WebUserFields.Title, contactReader["Title"]);
							emptyUserTable2.SetValue(WebUserFields.ParentActorNo, parentActorNo);
							emptyUserTable2.SetValue(WebUserFields.ParentCustomerNo, parentCustomerNo);
							emptyUserTable2.SetValue(WebUserFields.ParentWebUserNo, parentWebUserNo);
							emptyUserTable2.SetValue(WebUserFields.ImportProfile, erpProfileNo);
							emptyUserTable2.SetValue(WebUserFields.ForceUpdate, 0);
							WebUserAddress webUserAddress2 = new WebUserAddress
							{
								Name = contactReader["Name"].Convert<string>(null),
								Address1 = contactReader["Address1"].Convert<string>(null),
								Address2 = contactReader["Address2"].Convert<string>(null),
								Address3 = contactReader["Address3"].Convert<string>(null),
								ZipCode = contactReader["ZipCode"].Convert<string>(null),
								Place = contactReader["City"].Convert<string>(null),
								Phone = contactReader["InternalTelephone"].Convert<string>(null),
								MobilePhone = contactReader["MobilePhone"].Convert<string>(null),
								Email = contactReader["Email"].Convert<string>(null),
								Country = contactReader["CountryCode"].Convert<string>(null)
							};
							emptyUserTable2.SetValue(WebUserFields.Address, webUserAddress2.GetXml());
							string countryCode = contactReader["CountryCode"].Convert<string>(null);
							var languageMapping = LanguageMappings.Default.FindByCountryIsoCode(countryCode);
							string cultureName = (languageMapping != null) ? languageMapping.IsoCultureName : string.Empty;
							// The culture is derived from the contact's own country code, not the
							// customer's.
							emptyUserTable2.SetValue(WebUserFields.Culture, cultureName);
							IMessage mailMessage = null;
							if (forceUpdate > 0)
							{
								emptyUserTable2.SetValue(WebUserFields.GuestWebUser, 0);
								if (webUserAddress2.Email == null && importProfile != null && importProfile.EmailMandatory)
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 1);
								}
								else if (importProfile == null)
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 1);
								}
								else
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 0);
								}
								bool generateLoginId = false;
								bool overrideCredentials = true;
								if (importProfile != null)
								{
									overrideCredentials = !importProfile.UseCurrentCredentials;
									if (isNewUser || overrideCredentials)
									{
										// For contacts, UseCustomerNo generates a login id as
										// well, since the customer number can already be the
										// parent user's login id.
										if (importProfile.LogonIdType == LogonIdType.GenerateLogonId || 
											importProfile.LogonIdType == LogonIdType.UseCustomerNo)
										{
											generateLoginId = true;
										}
										else if (importProfile.LogonIdType == LogonIdType.UseEmail)
										{
											loginId = webUserAddress2.Email;
										}
										if (importProfile.PasswordType == PasswordType.BlankPassword)
										{
											password = null;
										}
										else if (importProfile.PasswordType == PasswordType.GeneratePassword)
										{
											password = RandomPassword.Generate(4, 6);
										}
										else if (importProfile.PasswordType == PasswordType.UseErpPassword)
										{
											password = contactReader["Password"].Convert<string>(null);
										}
									}
									if (!string.IsNullOrEmpty(importProfile.Design))
									{
										design = importProfile.Design;
									}
									if (!string.IsNullOrEmpty(importProfile.UserGroupsAsString))
									{
										userGroups = importProfile.UserGroupsAsString;
									}
									// Only contact users receive the profile's AttestOrders
									// setting, as 1 or 0.
									emptyUserTable2.SetValue(WebUserFields.AttestOrders, importProfile.AttestOrders ? 1 : 0);
								}
								else if (importProfile == null && isNewUser)
								{
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									password = null;
									// A new contact without a profile always gets a generated
									// login id instead of the customer number.
									generateLoginId = true;
									logText += "No-Profile-New-User ";
								}
								emptyUserTable2.SetValue(WebUserFields.UserGroups, userGroups);
								emptyUserTable2.SetValue(WebUserFields.Design, design);
								if (isNewUser || overrideCredentials)
								{
									logText += "NewUser-Or-OverrideCredentials ";
									if (generateLoginId || String.IsNullOrEmpty(loginId))
									{
										loginId = _GenerateLoginId(name);
									}
									emptyUserTable2.SetValue(WebUserFields.LoginId, loginId);
									var passwordHash = Crypto.GeneratePasswordHash(loginId, password);
									emptyUserTable2.SetValue(WebUserFields.Password, passwordHash);
									if (importProfile != null && importProfile.SendLogonInfo && webUserAddress2.Email != null)
									{
										IMessage logonInfoMessage = new Message(
											MessageType.Send, 
											new MessageBody(), 
											base.MyAddress, 
											base.MyAddress, 
											"ForgottenPassword", 
											session.SessionId);
										logonInfoMessage.Body["Email"] = webUserAddress2.Email;
										logonInfoMessage.Body["LoginID"] = loginId;
										logonInfoMessage.Body["Password"] = password;
										logonInfoMessage.Body["Name"] = name;
										logonInfoMessage.Body["Culture"] = cultureName;
										logonInfoMessage.Body["UserGroups"] = userGroups;
										logonInfoMessage.Body["GeneratePassword"] = false.ToString();
										mailMessage = logonInfoMessage;
									}
								}
								Logging.Log(LogContent.Debug, string.Format("User: {0}, Web profile: {1}, Erp profile: {2}, Contact#: {3} {4}", name, webProfileNo, erpProfileNo, contactNo, logText));
							}
							// The save and mail steps match the customer pass, with the contact's
							// own culture in the mail.
							if (emptyUserTable2.GetChangedColumns() != null)
							{
								writer.Row = emptyUserTable2.Current;
								if (!writer.Save())
								{
									if (db.LastError.IsDuplicateKey())
									{
										Logging.Log(LogContent.Errors, string.Format("Duplicate key '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
									else
									{
										Logging.Log(LogContent.Errors, string.Format("Unable to save '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
								}
								else if (mailMessage != null)
								{
									try
									{
										ForgottenPassword(mailMessage, null, this, session);
										logText += "Mail-Sent ";
									}
									catch (Exception ex)
									{
										Logging.Log(LogContent.Errors, "Unable to send e-mail to user with customer # " + customerNo, ex);
									}
								}
							}
							emptyUserTable2.RemoveCurrent();
						}
					}
				}
				// ContactLastUpdate is stored only when the contact reader was read to the end.
				session.SetUserProperty("ContactLastUpdate", dateTime);
			}
			finally
			{
				contactReader.Close();
			}
		}

		/// <summary>
		/// Business version of the same two-pass import. Customers are matched by ActorNo instead
		/// of the customer number, and the ERP filters them by positive customer number, positive
		/// profile and LckSt 0. They also take SupplierNo, EmployeeNo, Title and ParentActorNo from
		/// the ERP. Languages come from the LanguageMappings object in the reply, and
		/// UseErpPassword gives no password here.
		/// </summary>
		private void ImportWebUsersFromBusiness(Database db, IMessage request, IMessage response, IFusionSession session)
		{
			IDataReader customerReader = null;
			IDataReader contactReader = null;
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration == null)
			{
				eShopError.SetError(response, eShopErrorCode.NoConfigurationType, new object[0]);
				return;
			}
			List<int> updatedActors = new List<int>();
			Writer writer = db.GetWriter("WebUser");
			DateTime epoch = new DateTime(1970, 1, 1);
			// It uses the same session keys as the Global import, so the run counter and both
			// watermarks are shared within a session, whichever client type runs.
			int executionCycle = session.GetUserProperty("ImportWebUsersFromErp_CurrentExecutionCycle").Convert(0);
			bool fullImport = false;
			int fullImportCycles = request.Body["FullImportExecutionCycles"].Convert<int>(-1);
			if (fullImportCycles > 0)
			{
				fullImport = (executionCycle % fullImportCycles == 0);
			}
			session.SetUserProperty("ImportWebUsersFromErp_CurrentExecutionCycle", ++executionCycle);
			DateTime dateTime = fullImport ? epoch : session.GetUserProperty("CustomerLastUpdate").Convert(epoch);
			IMessage message = new Message(
				MessageType.Request,
				new MessageBody(),
				base.MyAddress,
				new Address("Business.Customer"),
				"GetCustomer",
				session.SessionId);
			message.Body["ReturnReader"] = true;
			message.Body["Conditions"] = new FilterElements
			{
			    new FilterCondition("CustomerNo", ">", 0),
			    new FilterCondition("ImportProfile", ">", 0),
			    new FilterCondition("LckSt", "=", 0),
			    new FilterCondition("LastUpdate", ">", dateTime)
			};
			message.Head.SameThread = true;
			// The default mappings are replaced by those the reply carries, and LanguageNo values
			// from the ERP are looked up through them.
			var languageMappings = LanguageMappings.Default;
			IMessage reply = base.MyEndpoint.SendMessage(message, 120000);
			if (reply != null)
			{
				customerReader = (reply.Body["DataReader"] as IDataReader);
				languageMappings = reply.Body["LanguageMappings"] as LanguageMappings;
			}
			if (customerReader != null)
			{
				try
				{
					BrowseDataTable emptyUserTable = WebUserServices.GetEmptyUserTable(db);
					while (customerReader.Read())
					{
						int forceUpdate;
						int webUserNo = 0;
						int customerNo = customerReader["CustomerNo"].Convert(0);
						// A missing ActorNo converts to -1, and that value is both the lookup key
						// for the web user and the ActorNo written back.
						int actorNo = customerReader["ActorNo"].Convert(-1);
						string name = customerReader["Name"].Convert("");
						string userGroups;
						string design;
						bool isNewUser;
						string password = null;
						string loginId = null;
						ImportProfile importProfile = null;
						string logText = null;
						// Business customers are matched by ActorNo alone. A CustomerNo change in
						// the ERP therefore updates the same web user instead of creating a new
						// one.
						Reader reader = db.GetReader("WebUser", new object[]
						{
							"@filter",
							"ActorNo = " + actorNo
						});
						if (reader != null)
						{
							try
							{
								if (reader.Read())
								{
									emptyUserTable.ImportRow(reader);
									emptyUserTable.AcceptChanges();
									forceUpdate = (int)emptyUserTable.GetValue(WebUserFields.ForceUpdate);
									webUserNo = (int)emptyUserTable.GetValue(WebUserFields.WebUserNo);
									userGroups = (emptyUserTable.GetValue(WebUserFields.UserGroups) as string);
									design = (emptyUserTable.GetValue(WebUserFields.Design) as string);
									loginId = (emptyUserTable.GetValue(WebUserFields.LoginId) as string);
									password = (emptyUserTable.GetValue(WebUserFields.Password) as string);
									if (forceUpdate > 0)
									{
										logText += "WebUser-Run-Yes ";
									}
									isNewUser = false;
								}
								else
								{
									emptyUserTable.AddNewRow();
									forceUpdate = 1;
									isNewUser = true;
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									logText += "NewUser-Run-Yes ";
								}
							}
							finally
							{
								reader.Close();
							}
							DateTime lastUpdate = customerReader["LastUpdate"].Convert(dateTime);
							if (dateTime < lastUpdate)
							{
								dateTime = lastUpdate;
							}
							int erpProfileNo = customerReader["ImportProfile"].Convert(0);
							int webProfileNo = emptyUserTable.GetValue("ImportProfile").Convert(0);
							if (erpProfileNo < 0)
							{
								erpProfileNo = webProfileNo;
							}
							if (erpProfileNo > 0 && configuration != null)
							{
								importProfile = configuration.ImportProfiles.GetProfile(erpProfileNo);
							}
							if (erpProfileNo != webProfileNo)
							{
								forceUpdate = 1;
								logText += "ErpProfile<>WebProfile-Run-Yes ";
							}
							emptyUserTable.SetValue(WebUserFields.WebUserNo, webUserNo);
							emptyUserTable.SetValue(WebUserFields.CustomerNo, customerNo);
							emptyUserTable.SetValue(WebUserFields.ContactNo, 0);
							emptyUserTable.SetValue(WebUserFields.SupplierNo, customerReader["SupplierNo"]);
							emptyUserTable.SetValue(WebUserFields.EmployeeNo, customerReader["EmployeeNo"]);
							emptyUserTable.SetValue(WebUserFields.InErpYesNo, 1);
							emptyUserTable.SetValue(WebUserFields.ActorNo, actorNo);
							emptyUserTable.SetValue(WebUserFields.Name, customerReader["Name"]);
							emptyUserTable.SetValue(WebUserFields.CompanyNo, customerReader["CompanyNo"]);
							emptyUserTable.SetValue(WebUserFields.Title, customerReader["Title"]);
							// ParentActorNo comes from the ERP row here, while the Global import
							// always writes 0.
							emptyUserTable.SetValue(WebUserFields.ParentActorNo, customerReader["ParentActorNo"]);
							emptyUserTable.SetValue(WebUserFields.ParentCustomerNo, 0);
							emptyUserTable.SetValue(WebUserFields.ParentWebUserNo, 0);
							emptyUserTable.SetValue(WebUserFields.ImportProfile, erpProfileNo);
							emptyUserTable.SetValue(WebUserFields.ForceUpdate, 0);
							WebUserAddress webUserAddress = new WebUserAddress
							{
								Name = customerReader["Name"].Convert<string>(null),
								Address1 = customerReader["Address1"].Convert<string>(null),
								Address2 = customerReader["Address2"].Convert<string>(null),
								Address3 = customerReader["Address3"].Convert<string>(null),
								Address4 = customerReader["Address4"].Convert<string>(null),
								ZipCode = customerReader["ZipCode"].Convert<string>(null),
								Place = customerReader["City"].Convert<string>(null),
								Phone = customerReader["Phone"].Convert<string>(null),
								Fax = customerReader["Fax"].Convert<string>(null),
								MobilePhone = customerReader["MobilePhone"].Convert<string>(null),
								HomePage = customerReader["WWWAddress"].Convert<string>(null),
								Country = customerReader["CountryCode"].Convert<string>(null),
								Email = customerReader["Email"].Convert<string>(null)
							};
							emptyUserTable.SetValue(WebUserFields.Address, webUserAddress.GetXml());
							// The culture is changed only when the language number maps to a
							// non-empty ISO name, and otherwise the stored culture stays.
							string languageIsoByLanguageCode = languageMappings.GetLanguageIsoByLanguageCode(customerReader["LanguageNo"]);
							if (!String.IsNullOrEmpty(languageIsoByLanguageCode))
							{
								emptyUserTable.SetValue(WebUserFields.Culture, languageIsoByLanguageCode);
							}
							IMessage mailMessage = null;
							if (forceUpdate > 0)
							{
								if (executionCycle > 0)
								{
									// Forced customers are collected by ActorNo, and the contact
									// query adds them as ParentActorNo values.
									updatedActors.Add(actorNo);
								}
								bool generateLoginId = false;
								bool overrideCredentials = true;
								emptyUserTable.SetValue(WebUserFields.GuestWebUser, 0);
								if (webUserAddress.Email == null && importProfile != null && importProfile.EmailMandatory)
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 1);
								}
								else if (importProfile == null)
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 1);
								}
								else
								{
									emptyUserTable.SetValue(WebUserFields.LockForErp, 0);
								}
								if (importProfile != null)
								{
									overrideCredentials = !importProfile.UseCurrentCredentials;
									if (isNewUser || overrideCredentials)
									{
										if (importProfile.LogonIdType == LogonIdType.GenerateLogonId)
										{
											generateLoginId = true;
										}
										else if (importProfile.LogonIdType == LogonIdType.UseCustomerNo)
										{
											loginId = customerNo.ToString();
										}
										else if (importProfile.LogonIdType == LogonIdType.UseEmail)
										{
											loginId = webUserAddress.Email;
										}
										if (importProfile.PasswordType == PasswordType.BlankPassword)
										{
											password = null;
										}
										else if (importProfile.PasswordType == PasswordType.GeneratePassword)
										{
											password = RandomPassword.Generate(4, 6);
										}
										else if (importProfile.PasswordType == PasswordType.UseErpPassword)
										{
											// UseErpPassword gives no password in the Business
											// import, the same result as BlankPassword.
											password = null;
										}
									}
									if (!string.IsNullOrEmpty(importProfile.Design))
									{
										design = importProfile.Design;
									}
									if (!String.IsNullOrEmpty(importProfile.UserGroupsAsString))
									{
										userGroups = importProfile.UserGroupsAsString;
									}
								}
								else if (importProfile == null & isNewUser)
								{
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									loginId = customerNo.ToString();
									password = null;
									logText += "No-Profile-New-User ";
								}
								emptyUserTable.SetValue(WebUserFields.UserGroups, userGroups);
								emptyUserTable.SetValue(WebUserFields.Design, design);
								if (isNewUser || overrideCredentials)
								{
									logText += "NewUser-Or-OverrideCredentials ";
									if (generateLoginId || String.IsNullOrEmpty(loginId))
									{
										loginId = _GenerateLoginId(name);
									}
									emptyUserTable.SetValue(WebUserFields.LoginId, loginId);
									string passwordHash = Crypto.GeneratePasswordHash(loginId, password);
									emptyUserTable.SetValue(WebUserFields.Password, passwordHash);
									if (importProfile != null && importProfile.SendLogonInfo && webUserAddress.Email != null)
									{
										IMessage logonInfoMessage = new Message(
											MessageType.Send, 
											new MessageBody(), 
											base.MyAddress, 
											base.MyAddress, 
											"ForgottenPassword", 
											session.SessionId);
										logonInfoMessage.Body["Email"] = webUserAddress.Email;
										logonInfoMessage.Body["LoginID"] = loginId;
										logonInfoMessage.Body["Password"] = password;
										logonInfoMessage.Body["Name"] = name;
										logonInfoMessage.Body["Culture"] = languageIsoByLanguageCode;
										logonInfoMessage.Body["UserGroups"] = userGroups;
										logonInfoMessage.Body["GeneratePassword"] = false.ToString();
										mailMessage = logonInfoMessage;
									}
								}
								Logging.Log(LogContent.Debug, string.Format("User: {0}, Web profile: {1}, Erp profile: {2}, Actor#: {3} {4}", name, webProfileNo, erpProfileNo, actorNo, logText));
							}
							if (emptyUserTable.GetChangedColumns() != null)
							{
								writer.Row = emptyUserTable.Current;
								if (!writer.Save())
								{
									if (db.LastError.IsDuplicateKey())
									{
										Logging.Log(LogContent.Errors, string.Format("Duplicate key '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
									else
									{
										Logging.Log(LogContent.Errors, string.Format("Unable to save '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
								}
								else if (mailMessage != null)
								{
									try
									{
										ForgottenPassword(mailMessage, null, this, session);
										logText += "Mail-Sent ";
									}
									catch (Exception ex)
									{
										Logging.Log(LogContent.Errors, "Unable to send e-mail to user with customer # " + customerNo, ex);
									}
								}
							}
							emptyUserTable.RemoveCurrent();
						}
					}
					session.SetUserProperty("CustomerLastUpdate", dateTime);
				}
				finally
				{
					customerReader.Close();
				}
			}
			// The contact pass reads ContactLastUpdate, or the epoch on a full run.
			dateTime = (fullImport ? epoch : session.GetUserProperty("ContactLastUpdate").Convert(epoch));
		    var conditions = new FilterElements
		    {
		        new FilterCondition(FilterPredicates.And, "LastUpdate", ">", dateTime)
		    };
			if (updatedActors.Count > 0)
			{
				// Contacts whose parent actor was forced in the customer pass are added to those
				// changed after the watermark.
				conditions.Add(new FilterCondition(FilterPredicates.Or, "ParentActorNo", updatedActors));
			}
			message = new Message(
				MessageType.Request, 
				new MessageBody(), 
				base.MyAddress, 
				new Address("Business.Customer"), 
				"GetContact", 
				session.SessionId);
			// AllowCustomer false and a ParentActorNo above zero keep the customers themselves out
			// of the contact query.
			message.Body["AllowCustomer"] = false;
			message.Body["ReturnReader"] = true;
			message.Body["Conditions"] = new FilterElements
			{
			    new FilterCondition("ParentActorNo", ">", 0),
			    new FilterCondition("ImportProfile", ">", 0),
			    new FilterCondition("LckSt", "=", 0),
			    conditions
			};
			message.Head.SameThread = true;
			reply = base.MyEndpoint.SendMessage(message, 120000);
			if (reply != null)
			{
				contactReader = (reply.Body["DataReader"] as IDataReader);
			}
			if (contactReader == null)
			{
				return;
			}
			try
			{
				BrowseDataTable emptyUserTable2 = WebUserServices.GetEmptyUserTable(db);
				while (contactReader.Read())
				{
					int forceUpdate;
					int webUserNo = 0;
					int parentActorNo;
					int parentCustomerNo;
					int parentWebUserNo;
					int customerNo = contactReader["CustomerNo"].Convert(0);
					int actorNo = contactReader["ActorNo"].Convert(0);
					string name = contactReader["Name"].Convert("");
					string userGroups;
					string design;
					bool isNewUser;
					string password = null;
					string loginId = null;
					ImportProfile importProfile = null;
					string logText = null;
					Reader parentReader = db.GetReader("WebUser", new object[]
					{
						"@filter",
						"CustomerNo = " + customerNo + " AND (ContactNo = 0 OR ContactNo IS NULL)"
					});
					if (parentReader != null && parentReader.Read())
					{
						try
						{
							parentCustomerNo = customerNo;
							parentActorNo = parentReader[WebUserFields.ActorNo].Convert(0);
							parentWebUserNo = parentReader[WebUserFields.WebUserNo].Convert(0);
						}
						finally
						{
							parentReader.Close();
						}
						// Business contact users are found by ActorNo alone, and the contact's
						// ActorNo is also stored as its ContactNo.
						IDataReader contactUserReader = db.GetReader("WebUser", new object[]
						{
							"@filter",
							"ActorNo = " + actorNo
						});
						if (contactUserReader != null)
						{
							try
							{
								if (contactUserReader != null && contactUserReader.Read())
								{
									emptyUserTable2.ImportRow(contactUserReader);
									emptyUserTable2.AcceptChanges();
									forceUpdate = (int)emptyUserTable2.GetValue(WebUserFields.ForceUpdate);
									webUserNo = (int)emptyUserTable2.GetValue(WebUserFields.WebUserNo);
									userGroups = (emptyUserTable2.GetValue(WebUserFields.UserGroups) as string);
									design = (emptyUserTable2.GetValue(WebUserFields.Design) as string);
									loginId = (emptyUserTable2.GetValue(WebUserFields.LoginId) as string);
									password = (emptyUserTable2.GetValue(WebUserFields.Password) as string);
									isNewUser = false;
									if (forceUpdate > 0)
									{
										logText += "WebUser-Run-Yes ";
									}
								}
								else
								{
									emptyUserTable2.AddNewRow();
									forceUpdate = 1;
									isNewUser = true;
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									logText += "NewUser-Run-Yes ";
								}
							}
							finally
							{
								contactUserReader.Close();
							}
							DateTime lastUpdate = contactReader["LastUpdate"].Convert(dateTime);
							if (dateTime < lastUpdate)
							{
								dateTime = lastUpdate;
							}
							int erpProfileNo = contactReader["ImportProfile"].Convert(0);
							int webProfileNo = emptyUserTable2.GetValue("ImportProfile").Convert(0);
							if (erpProfileNo < 0)
							{
								erpProfileNo = webProfileNo;
							}
							if (erpProfileNo != webProfileNo)
							{
								forceUpdate = 1;
								logText += "ErpProfile<>WebProfile-Run-Yes ";
							}
							if (erpProfileNo > 0 && configuration != null)
							{
								importProfile = configuration.ImportProfiles.GetProfile(erpProfileNo);
							}
							emptyUserTable2.SetValue(WebUserFields.WebUserNo, webUserNo);
							emptyUserTable2.SetValue(WebUserFields.CustomerNo, customerNo);
							emptyUserTable2.SetValue(WebUserFields.ContactNo, actorNo);
							emptyUserTable2.SetValue(WebUserFields.SupplierNo, contactReader["SupplierNo"]);
							emptyUserTable2.SetValue(WebUserFields.EmployeeNo, contactReader["EmployeeNo"]);
							emptyUserTable2.SetValue(WebUserFields.InErpYesNo, 1);
							emptyUserTable2.SetValue(WebUserFields.ActorNo, actorNo);
							emptyUserTable2.SetValue(WebUserFields.Name, name);
							emptyUserTable2.SetValue(WebUserFields.Title, contactReader["Title"]);
							emptyUserTable2.SetValue(WebUserFields.ParentActorNo, parentActorNo);
							emptyUserTable2.SetValue(WebUserFields.ParentCustomerNo, parentCustomerNo);
							emptyUserTable2.SetValue(WebUserFields.ParentWebUserNo, parentWebUserNo);
							emptyUserTable2.SetValue(WebUserFields.ImportProfile, erpProfileNo);
							emptyUserTable2.SetValue(WebUserFields.ForceUpdate, 0);
							WebUserAddress webUserAddress2 = new WebUserAddress
							{
								Name = contactReader["Name"].Convert<string>(null),
								Address1 = contactReader["Address1"].Convert<string>(null),
								Address2 = contactReader["Address2"].Convert<string>(null),
								Address3 = contactReader["Address3"].Convert<string>(null),
								Address4 = contactReader["Address4"].Convert<string>(null),
								ZipCode = contactReader["ZipCode"].Convert<string>(null),
								Place = contactReader["City"].Convert<string>(null),
								Phone = contactReader["Phone"].Convert<string>(null),
								Fax = contactReader["Fax"].Convert<string>(null),
								MobilePhone = contactReader["MobilePhone"].Convert<string>(null),
								Email = contactReader["Email"].Convert<string>(null),
								HomePage = contactReader["WWWAddress"].Convert<string>(null),
								Country = contactReader["CountryCode"].Convert<string>(null)
							};
							emptyUserTable2.SetValue(WebUserFields.Address, webUserAddress2.GetXml());
							string languageIsoByLanguageCode = languageMappings.GetLanguageIsoByLanguageCode(contactReader["LanguageNo"]);
							if (!String.IsNullOrEmpty(languageIsoByLanguageCode))
							{
								emptyUserTable2.SetValue(WebUserFields.Culture, languageIsoByLanguageCode);
							}
							IMessage mailMessage = null;
							if (forceUpdate > 0)
							{
								emptyUserTable2.SetValue(WebUserFields.GuestWebUser, 0);
								if (webUserAddress2.Email == null && importProfile != null && importProfile.EmailMandatory)
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 1);
								}
								else if (importProfile == null)
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 1);
								}
								else
								{
									emptyUserTable2.SetValue(WebUserFields.LockForErp, 0);
								}
								bool generateLoginId = false;
								bool overrideCredentials = true;
								if (importProfile != null)
								{
									overrideCredentials = !importProfile.UseCurrentCredentials;
									if (isNewUser || overrideCredentials)
									{
										if (importProfile.LogonIdType == LogonIdType.GenerateLogonId)
										{
											generateLoginId = true;
										}
										else if (importProfile.LogonIdType == LogonIdType.UseCustomerNo)
										{
											// UseCustomerNo also generates a login id for
											// contacts, as in the Global contact pass.
											generateLoginId = true;
										}
										else if (importProfile.LogonIdType == LogonIdType.UseEmail)
										{
											loginId = webUserAddress2.Email;
										}
										if (importProfile.PasswordType == PasswordType.BlankPassword)
										{
											password = null;
										}
										else if (importProfile.PasswordType == PasswordType.GeneratePassword)
										{
											password = RandomPassword.Generate(4, 6);
										}
										else if (importProfile.PasswordType == PasswordType.UseErpPassword)
										{
											password = null;
										}
									}
									if (!string.IsNullOrEmpty(importProfile.Design))
									{
										design = importProfile.Design;
									}
									if (!String.IsNullOrEmpty(importProfile.UserGroupsAsString))
									{
										userGroups = importProfile.UserGroupsAsString;
									}
									// The profile's AttestOrders setting is written only for
									// contact users, never for the customer user.
									emptyUserTable2.SetValue(WebUserFields.AttestOrders, importProfile.AttestOrders ? 1 : 0);
								}
								else if (importProfile == null & isNewUser)
								{
									design = "Evvilix_200";
									userGroups = "eShopUsers,Evvilix_200";
									password = null;
									generateLoginId = true;
									logText += "No-Profile-New-User ";
								}
								emptyUserTable2.SetValue(WebUserFields.UserGroups, userGroups);
								emptyUserTable2.SetValue(WebUserFields.Design, design);
								if (isNewUser || overrideCredentials)
								{
									logText += "NewUser-Or-OverrideCredentials ";
									if (generateLoginId || String.IsNullOrEmpty(loginId))
									{
										loginId = _GenerateLoginId(name);
									}
									emptyUserTable2.SetValue(WebUserFields.LoginId, loginId);
									var passwordHash = Crypto.GeneratePasswordHash(loginId, password);
									emptyUserTable2.SetValue(WebUserFields.Password, passwordHash);
									if (importProfile != null && importProfile.SendLogonInfo && webUserAddress2.Email != null)
									{
										IMessage logonInfoMessage = new Message(
											MessageType.Send, 
											new MessageBody(), 
											base.MyAddress, 
											base.MyAddress, 
											"ForgottenPassword", 
											session.SessionId);
										logonInfoMessage.Body["Email"] = webUserAddress2.Email;
										logonInfoMessage.Body["LoginID"] = loginId;
										logonInfoMessage.Body["Password"] = password;
										logonInfoMessage.Body["Name"] = name;
										logonInfoMessage.Body["Culture"] = languageIsoByLanguageCode;
										logonInfoMessage.Body["UserGroups"] = userGroups;
										logonInfoMessage.Body["GeneratePassword"] = false.ToString();
										mailMessage = logonInfoMessage;
									}
								}
								Logging.Log(LogContent.Debug, string.Format("User: {0}, Web profile: {1}, Erp profile: {2}, Actor#: {3} {4}", name, webProfileNo, erpProfileNo, actorNo, logText));
							}
							if (emptyUserTable2.GetChangedColumns() != null)
							{
								writer.Row = emptyUserTable2.Current;
								if (!writer.Save())
								{
									if (db.LastError.IsDuplicateKey())
									{
										Logging.Log(LogContent.Errors, string.Format("Duplicate key '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
									else
									{
										Logging.Log(LogContent.Errors, string.Format("Unable to save '{0}', user: {1}, customer: {2}", loginId, name, customerNo), db.LastError != null ? db.LastError.ToString() : null);
									}
								}
								else if (mailMessage != null)
								{
									try
									{
										ForgottenPassword(mailMessage, null, this, session);
										logText += "Mail-Sent ";
									}
									catch (Exception ex)
									{
										Logging.Log(LogContent.Errors, "Unable to send e-mail to user with customer # " + customerNo, ex);
									}
								}
							}
							emptyUserTable2.RemoveCurrent();
						}
					}
				}
				session.SetUserProperty("ContactLastUpdate", dateTime);
			}
			finally
			{
				contactReader.Close();
			}
		}

		/// <summary>
		/// Builds a login id from up to five word characters of the name, followed by
		/// RandomPassword.Generate(20 - prefix length). For example, the name A-B C strips to ABC,
		/// a prefix length of 3, so Generate(17) is appended. A null or symbol-only name gives an
		/// empty prefix and Generate(20). Uniqueness rests on the random part, and a clash shows up
		/// as a duplicate-key save error in the import.
		/// </summary>
		private static string _GenerateLoginId(string userName)
		{
			string cleanName = Regex.Replace(userName ?? "", @"[^\w]", "");
			int prefixLength = Math.Min(5, cleanName.Length);
			string loginId = cleanName.Substring(0, prefixLength) + RandomPassword.Generate(20-prefixLength);
			return loginId;
		}

		/// <summary>
		/// Creates a table from the database model's WebUser definition plus the same extra address
		/// and retype columns GetUserList adds. Rows imported from WebUser and rows built from ERP
		/// values therefore share one layout in the imports.
		/// </summary>
		private static BrowseDataTable GetEmptyUserTable(Database db)
		{
			DataTable dataTable = db.CreateDataTable("WebUser");
			DataColumnCollection columns = dataTable.Columns;
			columns.Add(new DataColumn(WebUserFields.Address1.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Address2.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Address3.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Address4.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Country.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.ZipCode.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.StateRegion.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Place.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Phone.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.Fax.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.HomePage.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.MobilePhone.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.EmailAddress.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.AddressType.ToString(), typeof (string)));
			columns.Add(new DataColumn(WebUserFields.RetypedPassword.ToString(), typeof (string)));
			return new BrowseDataTable(dataTable);
		}

		/// <summary>
		/// Asks the ERP customer endpoint of the configured client type whether import profiles are
		/// supported. Only an OK reply counts as yes. Anything else, including a missing
		/// configuration or another client type, counts as no.
		/// </summary>
		private bool _SupportImportProfile(IFusionSession session)
		{
			eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
			if (configuration != null)
			{
				if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
				{
					IMessage message = new Message(
						MessageType.Request, 
						new MessageBody(), 
						base.MyAddress, 
						new Address("Business.Customer"), 
						"SupportImportProfile", 
						session.SessionId);
					message.Head.SameThread = true;
					IMessage reply = base.MyEndpoint.SendMessage(message, 5000);
					return reply != null && reply.Head.ErrorCode == 0;
				}
				if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
				{
					IMessage message = new Message(
						MessageType.Request, 
						new MessageBody(), 
						base.MyAddress, 
						new Address("Global.Customer"), 
						"SupportImportProfile", 
						session.SessionId);
					message.Head.SameThread = true;
					IMessage reply = base.MyEndpoint.SendMessage(message, 5000);
					return reply != null && reply.Head.ErrorCode == 0;
				}
			}
			return false;
		}

		/// <summary>
		/// Re-hashes the stored passwords of all users, using the Database object passed in the
		/// request body. Each value is hashed together with its login id, but written back only
		/// when the stored value was shorter than 16 characters. Longer values change only in the
		/// in-memory table. For example, a stored six-character password is hashed and updated,
		/// while a 60-character value is skipped.
		/// </summary>
		void HashAllUsersPasswords(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = request.Body["database"] as Database;
			if (database == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoDatabaseConnection, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}
			var query = new QueryBuilder("SELECT * FROM WebUser");

			var webUserReader = database.GetReader(query.ToString());
			if (webUserReader == null)
			{
				string errorString = eShopError.SetError(response, eShopErrorCode.NoRows, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
				return;
			}

			try
			{
			    // The whole WebUser table is loaded into memory before any row is updated.
			    var emptyUserTable = new BrowseDataTable(webUserReader.GetDataTable("WebUser"));
				while (emptyUserTable.FetchNext())
				{

					string loginId = emptyUserTable.GetValue(WebUserFields.LoginId) as string;
					string oldPassword = emptyUserTable.GetValue(WebUserFields.Password) as string;
					string newPassword = Crypto.GeneratePasswordHash(loginId, oldPassword);
					emptyUserTable.SetValue(WebUserFields.Password, newPassword);
					var oldPasswordLength = String.IsNullOrEmpty(oldPassword) ? 0 : oldPassword.Length;
					var verifyHash = oldPasswordLength < 16;
					if (!verifyHash) continue;
					// A writer is made for each row, and the result of Update is not checked.
					var writer = database.GetWriter(emptyUserTable.Current);
					writer.Update();
				}
			}
			catch (Exception ex)
			{
				// Any exception stops the loop, is traced and logged, and sets NoSuchValueInType.
				// Rows updated before it keep their new hashes.
				Trace.WriteLine("Exception caught:"+ex);
				string errorString = eShopError.SetError(response, eShopErrorCode.NoSuchValueInType, new object[0]);
				Logging.Log(LogContent.Errors, errorString);
			}
			finally
			{
				webUserReader.Close();
			}
		}
	}
}

/*
 * Validates and enriches new customer registrations using the CreditSafe API and, for Norway, the
 * public business register. Before the user is saved, the company number is reduced to digits,
 * rejected if another customer already has it, and looked up so the company name can be filled in
 * from the service. After the user is created, the webuser record is reloaded, the company's
 * credit report is fetched, and a rating text and a credit limit are stored. When the report, its
 * values or the threshold check fail, or an error is thrown, the limit falls back to 1. Each
 * lookup first calls GetRestClient, which authenticates and returns a client carrying the bearer
 * token.
 */
using System;
using System.Text.RegularExpressions;

using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Module = Evvilix.eShop.Lib.Configuration.Module;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Log;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Evvilix.eShop.Lib.Configuration;
using RestSharp.Authenticators;
using Newtonsoft.Json.Linq;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.CreditSafe
{
    /// <summary>
    /// Handles two events: one that validates the number before the new user is saved, and one that
    /// runs the credit check after the user exists.
    /// </summary>
    public class CreditSafeBeforeSaveCustomerListener : 
        IEventListener<NewUserEvent>,
        IEventListener<NewUserBeforeSaveEvent>
    {
        public int Priority => 0;
        public void Handle(NewUserBeforeSaveEvent evvilixEvent)
        {
            var newUser = evvilixEvent.NewUser;
            // Removes every non-digit, so "912 345-678" becomes "912345678".
            string orgNumber = Regex.Replace(newUser.bdGetString((int)WebUserFields.CompanyNo), @"[^\d]", string.Empty).Trim();
            // With no digits at all, nothing is checked and the user is saved as entered.
            if (String.IsNullOrEmpty(orgNumber)) return;
            // The digits-only form is written back so that it is the value stored and compared
            // against other customers.
            newUser.bdSetValue((int)WebUserFields.CompanyNo, orgNumber);

            var otherCompany = Domain.MainClass.CreateDataClass("customer");
            otherCompany.bdSetFilterCondition("CompanyNo", orgNumber);
            // A match needs a successful query and fetch, and the first customer's CompanyNo must
            // equal the digits-only number exactly.
            if (otherCompany.bdRequeryFilterCondition() == ErrorCodes.SUCCESS && otherCompany.bdFetchFirst() == ErrorCodes.SUCCESS && otherCompany["CompanyNo"] as string == orgNumber)
            {
                // We have another company with same company number (Orgnummer)
                newUser.SetFieldError(WebUserFields.CompanyNo, (int)FieldErrorCodes.AlreadyExist);
                return;
            }

            // Without credentials the remote lookup is skipped and the number is accepted as is.
            if (String.IsNullOrEmpty(Module.GetProperty<string>("username"))
                || String.IsNullOrEmpty(Module.GetProperty<string>("password"))) return;

            var client = GetRestClient();
            // If authentication fails, the user is saved without a remote check and with no field
            // error.
            if (client == null) return;
            
            var company = FindCompany(client, orgNumber);
            // Null means the company was not found or its status is not "active".
            if (company == null)
            {
                newUser.SetFieldError(WebUserFields.CompanyNo, (int)FieldErrorCodes.InputFormat);
                return;
            }

            // Any name the user typed is replaced by the name from the service.
            newUser.bdSetValue((int)WebUserFields.CompanyName, company.Value<string>("name"));
        }

        /// <summary>
        /// Runs after creation and reloads the record by WebUserNo, so it sees the normalised
        /// number saved by the before-save handler.
        /// </summary>
        public void Handle(NewUserEvent evvilixEvent)
        {
            try
            {

                if (String.IsNullOrEmpty(Module.GetProperty<string>("username"))
                    || String.IsNullOrEmpty(Module.GetProperty<string>("password"))) return;

                if (evvilixEvent.NewUser != null)
                {
                    // IQN clients use fixed field names. Other clients take the rating field from
                    // the module setting, which may be empty, and then no rating text is stored.
                    string creditLimitField = Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.IQN
                        ? "CrLmt"
                        : "CreditLimit";
                    string creditEval = Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.IQN ?
                        "CrEval" : Module.GetProperty<string>("creditEvalField");

                    var user = Domain.MainClass.CreateDataClass("webuser");
                    // The return codes of the query and fetch are not checked.
                    user.bdSetFilterCondition(WebUserFields.WebUserNo, evvilixEvent.NewUser.bdGetString((int)WebUserFields.WebUserNo));
                    user.bdRequeryFilterCondition();
                    user.bdFetchFirst();
                    try
                    {
                        string companyNumber = Regex.Replace(user.bdGetString((int)WebUserFields.CompanyNo), @"[^\d]", string.Empty).Trim();
                        if (string.IsNullOrEmpty(companyNumber))
                        {
                            // With no company number, a limit of 1 is saved only when
                            // self-registration credit control is on. Otherwise the record is left
                            // untouched.
                            if (Domain.Configuration.GeneralConfiguration.CreditControlFlags.HasFlag(CreditControl.SELF_REGISTRATION))
                            {
                                user.bdSetValue(creditLimitField, (double)1);
                                user.bdSaveRecord();
                            }

                            return;
                        }

                        var client = GetRestClient();
                        // Returning here also skips the fallback limit below, so nothing is
                        // written.
                        if (client == null) return;
                        var company = FindCompany(client, companyNumber);
                        if (company == null)
                        {
                            // The error is set on the reloaded record, and this path does not save
                            // it.
                            user.SetFieldError(WebUserFields.CompanyNo, (int)FieldErrorCodes.InputFormat);
                            return;
                        }

                        // The name and number are persisted only by one of the later bdSaveRecord
                        // calls.
                        user.bdSetValue((int)WebUserFields.CompanyName, company.Value<string>("name"));
                        user.bdSetValue((int)WebUserFields.CompanyNo, companyNumber);

                        var report = GetCompanyReport(client, company.Value<string>("id"));
                        if (report != null)
                        {
                            // Each step uses ?., so a missing level anywhere in the path gives
                            // null instead of throwing.
                            string creditLimitValue = report
                                .Value<JObject>("report")?
                                .Value<JObject>("creditScore")?
                                .Value<JObject>("currentCreditRating")?
                                .Value<JObject>("creditLimit")?
                                .Value<string>("value");

                            string creditRatingLetter = report
                                .Value<JObject>("report")?
                                .Value<JObject>("creditScore")?
                                .Value<JObject>("currentCreditRating")?
                                .Value<JObject>("providerValue")?
                                .Value<string>("value");

                            string creditRatingNumber = report
                                .Value<JObject>("report")?
                                .Value<JObject>("creditScore")?
                                .Value<JObject>("currentCreditRating")?
                                .Value<string>("commonValue");

                            string creditRatingText = report
                                .Value<JObject>("report")?
                                .Value<JObject>("creditScore")?
                                .Value<JObject>("currentCreditRating")?
                                .Value<string>("providerDescription");

                            // With commonValue "71", providerValue "A" and description "Low risk",
                            // the stored text is "71 (A) Low risk".
                            if (!String.IsNullOrEmpty(creditEval) && !String.IsNullOrEmpty(creditRatingNumber)
                                && !String.IsNullOrEmpty(creditRatingText))
                            {
                                user.bdSetValue(creditEval, 
                                    (creditRatingNumber + " (" + creditRatingLetter + ") " + creditRatingText));
                            }

                            // The limit is applied only when it parses as a double, providerValue
                            // parses as an int, and that int is at least the "treshold" setting.
                            // With threshold 50, a providerValue of "45" or "A" falls through to
                            // the limit of 1.
                            if (double.TryParse(creditLimitValue, out double creditLimit)
                                && int.TryParse(creditRatingLetter, out int creditEvalValue)
                                && creditEvalValue >= Module.GetProperty<int>("treshold"))
                            {
                                user.bdSetValue(creditLimitField, creditLimit);
                                user.bdSaveRecord();
                                // Returning skips the fallback limit below.
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // After the exception is logged, execution continues to the fallback
                        // limit.
                        Logging.Log(LogContent.WARN, "Unable to process credit check.", ex.ToString());
                    }

                    // Reached when the report is missing, a value does not parse, the rating is
                    // below the threshold, or an exception is thrown. This save also stores the
                    // name and number set above.
                    user.bdSetValue(creditLimitField, (double)1);
                    user.bdSaveRecord();
                }
            }
            catch (Exception ex)
            {
                // Catches errors from reading configuration or reloading the user; in that case
                // nothing is saved.
                Logging.Log(LogContent.WARN, "Unable to process credit check.", ex.ToString());
            }
        }

        /// <summary>
        /// Requests companies/{id} with the "language" setting (default "no"), and returns the
        /// parsed body or null when the request is not successful.
        /// </summary>
        private JObject GetCompanyReport(RestClient client, string creditSafeCompanyId)
        {
            var request = new RestRequest("companies/" + creditSafeCompanyId + "?language=" + Module.GetProperty("language", "no"));

            var response = client.Execute<JObject>(request);
            if (response.IsSuccessful)
            {
                return response.Data;
            }
            
            return null;
        }

        /// <summary>
        /// Searches CreditSafe first, then the register fallback. Whichever result is found must
        /// have status "active", otherwise null is returned.
        /// </summary>
        private JObject FindCompany(RestClient client, string companyNumber)
        {
            var company = FindCompanyInCreditSafe(client, companyNumber);
            if (company == null)
            {
                // The match is exact, so a setting such as "no,se" disables the register fallback.
                if (string.Equals("no", Module.GetProperty("countries", "no")))
                {
                    // Has not been found in CreditSafe.  Try Brreg, in case the company number is
                    // part of an underenhet and not the overordnet
                    company = FindDepartmentInBrreg(client, companyNumber);
                }
            }

            // A company found through the register is the parent's CreditSafe record, so it is the
            // parent's status that is checked here.
            if (company?.Value<string>("status") == "active")
            {
                return company;
            }

            return null;
        }

        private JObject FindDepartmentInBrreg(RestClient client, string departmentCompanyNumber)
        {
            // The number is appended directly to the base address, so a configured address must
            // end with "/".
            var request = new RestRequest(Module.GetProperty(CreditSafePlugin.REGISTER_URL, "https://data.brreg.no/enhetsregisteret/api/underenheter/") + departmentCompanyNumber);

            var response = client.Execute<JObject>(request);
            var department = response.Data;
            // The comparison guards against a response that describes a different organisation
            // number.
            if (department != null && string.Equals(department.Value<string>("organisasjonsnummer"), departmentCompanyNumber))
            {
                // Find the overordnet
                var overordnetCompanyNumber = department.Value<string>("overordnetEnhet");

                // Try to find comppany in CreditSafe
                var company = FindCompanyInCreditSafe(client, overordnetCompanyNumber);
                // Only the name is taken from the sub-unit; every other field stays the parent's.
                if (company != null)
                    company["name"] = department.Value<string>("navn");
                return company;
            }

            return null;
        }

        /// <summary>
        /// Searches by registration number within the configured countries. When several companies
        /// match, only the first in the array is returned.
        /// </summary>
        private JObject FindCompanyInCreditSafe(RestClient client, string companyNumber)
        {
            var request = new RestRequest("companies");
            request.AddQueryParameter("countries", Module.GetProperty("countries", "no"));
            request.AddQueryParameter("regNo", companyNumber?.Trim());

            var response = client.Execute<JObject>(request);
            if (response.IsSuccessful && response.Data.Value<int>("totalSize") > 0)
            {
                return response.Data.Value<JArray>("companies").First as JObject;
            }
            return null;
        }

        /// <summary>
        /// Looked up on every access, so changes to the settings take effect without a restart.
        /// </summary>
        private Module Module => Domain.Configuration.Modules[CreditSafePlugin.MODULE_NAME] as Module;

        /// <summary>
        /// Authenticates again on every call and builds a new client each time. Returns null when
        /// credentials are missing, the request is not successful, or an exception is thrown, which
        /// is logged as an error.
        /// </summary>
        private RestClient GetRestClient()
        {
            string username = Module.GetProperty<string>("username"),
                password = Module.GetProperty<string>("password");
            try 
            {
                if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password)) return null;


                var client = new RestClient(Module.GetProperty(CreditSafePlugin.API_URL, "https://connect.creditsafe.com/v1/"));
                // Uses the Json.NET serializer so that responses can be read as JObject.
                client.UseSerializer<JsonNetSerializer>();
                var request = new RestRequest("authenticate", RestSharp.Method.POST);

                request.AddJsonBody(new { username, password });

                var response = client.Execute<JObject>(request);
                if (response.IsSuccessful)
                {
                    var token = response.Data.Value<string>("token");
                    // Every later request on this client sends "Authorization: Bearer" with the
                    // token.
                    client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(token, "Bearer");
                    return client;
                }

                return null;

            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.ERROR, ex.Message, ex.ToString());
                return null;
            }
        }
    }
}

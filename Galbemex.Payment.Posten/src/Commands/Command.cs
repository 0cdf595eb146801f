/*
 * Base for the gateway's commands: it builds a form-encoded request, sends it and checks the
 * reply. The subclasses fill in request fields and override IsRequestOk to compute the request
 * MAC. They then call the protected Execute(currency), which picks a merchant by currency and
 * validates the request. It then posts the request, or in disconnected test mode takes a canned
 * reply from config, loads the reply into the response parameters and verifies it with
 * IsResponseOk. The per-client config section is looked up from CommandParameters.Client on every
 * access, so Client must be set before any config-dependent member runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Galbemex.Payment.Base;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Posten.Parameters;

namespace Galbemex.Payment.Posten.Commands
{
    public class Command : Galbemex.Payment.Command
    {
        /// <summary>
        /// Caller-supplied settings: its Client value names both the config section and the client
        /// entry used by every lookup, and its Trace flag gates the trace output.
        /// </summary>
        internal CParams CommandParameters;

        #region Members and accessors
        /// <summary>
        /// Request fields: Merchant_id is filled in by Execute from the merchant matched to the
        /// currency, and MAC is set by the subclass override of IsRequestOk.
        /// </summary>
        protected Parameter ReqParamMerchantMerchantId = new Parameter("Merchant_id");
        protected Parameter ReqParamVersion = new Galbemex.Payment.Posten.Parameters.Version();
        protected Parameter ReqParamCustomerRefno = new Parameter("Customer_refno");
        protected Parameter ReqParamTransactionId = new Parameter("Transaction_id");
        protected Parameter ReqParamResponseUrl = new Galbemex.Payment.Posten.Parameters.ResponseUrl();
        protected Parameter ReqParamRequestType = new Galbemex.Payment.Posten.Parameters.RequestType();
        protected Parameter ReqParamMac = new Parameter("MAC");

        /// <summary>
        /// Response fields, filled from the reply by SetResponseParameters; MerchantId and Version
        /// are compared with their request counterparts in IsResponseOk.
        /// </summary>
        protected Parameter ResParamMerchantId = new Parameter("Merchant_id");
        protected Parameter ResParamVersion = new Galbemex.Payment.Posten.Parameters.Version();
        protected Parameter ResParamCustomerRefno = new Parameter("Customer_refno");
        protected Parameter ResParamTransactionId = new Parameter("Transaction_id");
        protected Parameter ResParamStatus = new Parameter("Status");
        protected Parameter ResParamStatusCode = new Parameter("Status_code");

        /// <summary>
        /// Every response field from here to Credit_amount feeds the checksum in IsResponseOk, so
        /// adding or reordering one changes the expected MAC.
        /// </summary>
        protected Parameter ResParamAuthcode = new Parameter("AuthCode", false);
        protected Parameter ResParam3Dsec = new Parameter("3DSec", false);
        protected Parameter ResParamBatchId = new Parameter("Batch_id", false);
        protected Parameter ResParamCreditStatusCode = new Parameter("Credit_status_code", false);
        protected Parameter ResParamCurrency = new Parameter("Currency", false);
        protected Parameter ResParamPaymentMethod = new Parameter("Payment_method", false);
        protected Parameter ResParamCardNum = new Parameter("Card_num", false);
        protected Parameter ResParamExpireDate = new Parameter("Exp_date", false);
        protected Parameter ResParamCardType = new Parameter("Card_type", false);
        protected Parameter ResParamRiskScore = new Parameter("Risk_score", false);
        protected Parameter ResParamIssuingBank = new Parameter("Issuing_bank", false);
        protected Parameter ResParamIpCountry = new Parameter("Ip_country", false);
        protected Parameter ResParamIssuingCountry = new Parameter("Issuing_country", false);
        protected Parameter ResParamAuthorizedAmount = new Parameter("Authorized_amount", false);
        protected Parameter ResParamFeeAmount = new Parameter("Fee_amount", false);
        protected Parameter ResParamCreditAmount = new Parameter("Credit_amount", false);
        protected Parameter ResParamMac = new Parameter("MAC");

        /// <summary>
        /// Read from the response, so it only holds a value after Execute has loaded a reply.
        /// </summary>
        public string TransactionId { get { return ResParamTransactionId.Value; } }
        #endregion

        #region Constructors and destructors
        public Command(CParams parameters, string genericName, string name) : base(genericName, name)
        {
            CommandParameters = parameters;
            // Both values go through the Version and ResponseUrl setters, which normalise what is
            // configured; reading PaymentConfig here means CommandParameters.Client must already
            // be set.
            ReqParamVersion.Value = PaymentConfig.ApiVersion.Value;
            ReqParamResponseUrl.Value = PaymentConfig.ResponseUrl.Value;

            AddRequestParameter(ReqParamMerchantMerchantId);
            AddRequestParameter(ReqParamVersion);
            AddRequestParameter(ReqParamCustomerRefno);
            AddRequestParameter(ReqParamTransactionId);
            AddRequestParameter(ReqParamResponseUrl);
            AddRequestParameter(ReqParamRequestType);
            AddRequestParameter(ReqParamMac);

            AddResponseParameter(ResParamMerchantId);
            AddResponseParameter(ResParamVersion);
            AddResponseParameter(ResParamCustomerRefno);
            AddResponseParameter(ResParamTransactionId);
            AddResponseParameter(ResParamStatus);
            AddResponseParameter(ResParamStatusCode);
            AddResponseParameter(ResParamCreditStatusCode);
            AddResponseParameter(ResParamAuthcode);
            AddResponseParameter(ResParam3Dsec);
            AddResponseParameter(ResParamBatchId);
            AddResponseParameter(ResParamCurrency);
            AddResponseParameter(ResParamPaymentMethod);
            AddResponseParameter(ResParamCardNum);
            AddResponseParameter(ResParamExpireDate);
            AddResponseParameter(ResParamCardType);
            AddResponseParameter(ResParamRiskScore);
            AddResponseParameter(ResParamIssuingBank);
            AddResponseParameter(ResParamIpCountry);
            AddResponseParameter(ResParamIssuingCountry);
            AddResponseParameter(ResParamAuthorizedAmount);
            AddResponseParameter(ResParamFeeAmount);
            AddResponseParameter(ResParamCreditAmount);
            AddResponseParameter(ResParamMac);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null here; none of the subclasses in this provider override it.
        /// </summary>
        public override string Result()
        {
            return null;
        }

        public override bool IsResponseOk()
        {
            // Each check below runs whatever the earlier results were and marks its own parameter
            // with Failed, so one call reports every mismatch rather than only the first.
            bool baseResponse = base.IsResponseOk();

            // The reply must echo the merchant id that Execute put into the request.
            if (!ResParamMerchantId.Value.Equals(ReqParamMerchantMerchantId.Value))
            {
                ResParamMerchantId.Failed();
                baseResponse = false;
            }

            if (ResParamVersion.Value != ReqParamVersion.Value)
            {
                ResParamVersion.Failed();
                baseResponse = false;
            }

            // Any status other than "A" counts as failure, which also makes Execute throw
            // ResponseException.
            if (ResParamStatus.Value != "A")
            {
                ResParamStatus.Failed();
                baseResponse = false;
            }

            // A missing MAC fails at once; otherwise the MAC is recomputed from the 22 response
            // fields and the client's secret word in this fixed order, then compared without
            // regard to case.
            if (string.IsNullOrEmpty(ResParamMac.Value))
            {
                ResParamMac.Failed();
                baseResponse = false;
            }
            else
            {
                string myMac = Utilities.ComputeMd5CheckSum(
                    ResParamMerchantId.Value,
                    ResParamVersion.Value,
                    ResParamCustomerRefno.Value,
                    ResParamTransactionId.Value,
                    ResParamStatus.Value,
                    ResParamStatusCode.Value,
                    ResParamCreditStatusCode.Value,
                    ResParamAuthcode.Value,
                    ResParam3Dsec.Value,
                    ResParamBatchId.Value,
                    ResParamCurrency.Value,
                    ResParamPaymentMethod.Value,
                    ResParamCardNum.Value,
                    ResParamExpireDate.Value,
                    ResParamCardType.Value,
                    ResParamRiskScore.Value,
                    ResParamIssuingBank.Value,
                    ResParamIpCountry.Value,
                    ResParamIssuingCountry.Value,
                    ResParamAuthorizedAmount.Value,
                    ResParamFeeAmount.Value,
                    ResParamCreditAmount.Value,
                    PaymentConfig.SecretWord.Value
                );

                if (!ResParamMac.Value.Equals(myMac, StringComparison.OrdinalIgnoreCase))
                {
                    ResParamMac.Failed();
                    baseResponse = false;
                }
            }

            return baseResponse;
        }

        /// <summary>
        /// Resolved anew on every access from the singleton Config by client name; throws
        /// ParameterException when no client is assigned.
        /// </summary>
        internal ConfigSection PaymentConfig
        {
            get
            {
                if (string.IsNullOrEmpty(CommandParameters.Client))
                    throw new ParameterException("Auriga.Commands.Base.PaymentConfig: The client identifier has not been assigned to this command");

                return Posten.Config.GetConfig().GetSection(CommandParameters.Client);
            }
        }

        /// <summary>
        /// Client entry found with the same client name and the same guard as PaymentConfig;
        /// Execute reads its TestMode and Disconnected flags.
        /// </summary>
        internal Client ClientConfig
        {
            get
            {
                if (string.IsNullOrEmpty(CommandParameters.Client))
                    throw new ParameterException("Auriga.Commands.Base.ClientConfig: The client identifier has not been assigned to this command");

                return Utilities.GetClient(CommandParameters.Client);
            }
        }

        /// <summary>
        /// Shared send path for every command. The currency chooses the merchant: with merchants
        /// configured for two currencies, the request carries the Merchant_id of the one that
        /// matches. If none matches, ConfigException is thrown before anything is sent.
        /// </summary>
        protected void Execute(string currency)
        {
            MerchantCollection merchants = PaymentConfig.Merchants;
            Merchant merchant = Utilities.GetMerchant(currency, merchants);
            if (null == merchant)
                throw new ConfigException(string.Format("The command '{0}' is trying to use a configuration that is not ok\r\n", GenericName));
            
            ReqParamMerchantMerchantId.Value = merchant.Id;

            // IsRequestOk runs only after the merchant id is set, because the overrides fold
            // Merchant_id into the request MAC.
            if (!IsRequestOk())
                throw new RequestException(string.Format("The command '{0}' is trying to send a request that is not ok\r\n{1}", GenericName, ToString()));

            // When TestMode and Disconnected are both set, the network is skipped and the
            // configured Debug string is parsed as the reply; that reply still has to pass
            // IsResponseOk.
            if (ClientConfig.TestMode && ClientConfig.Disconnected)
                SetResponseParameters(PaymentConfig.Debug.Value);
            else
            {
                string url = PaymentConfig.FollowupUrl.Value;

                // Rewrites the prefixes of the configured follow-up URL to their test or live
                // form; neither test prefix contains the live one, so a URL already in the wanted
                // form passes through unchanged.
                if (ClientConfig.TestMode)
                {
                    url = url.Replace("https://pbv", "https://test.pbv");
                    url = url.Replace("https://epayment", "https://test-epayment");
                }
                else
                {
                    url = url.Replace("https://test.pbv", "https://pbv");
                    url = url.Replace("https://test-epayment", "https://epayment");
                }

                SetResponseParameters(ExecutePost(url, RequestParameters));
            }

            // A reply that fails any check throws, with the command's ToString output attached.
            if (!IsResponseOk())
                throw new ResponseException(string.Format("The command '{0}' has received a response that is not ok\r\n{1}", GenericName, ToString()));

            Trace.WriteLineIf(CommandParameters.Trace, string.Format("\r\n{0}\r\nCommand executed\r\n{1}", DateTime.Now, this));
        }

        /// <summary>
        /// Posts the parameters form-encoded as UTF-8 and returns the query string from the reply's
        /// Location header; any failure, including a missing header, is wrapped in ExecuteException
        /// together with the URI.
        /// </summary>
        private static string ExecutePost(string uri, IEnumerable<Parameter> parameters)
        {
            string result = string.Empty;

            try
            {
                string postData = Utilities.GetEncodedParameters(parameters);

                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(uri);
                httpWReq.Method = "POST";
                httpWReq.ContentType = "application/x-www-form-urlencoded";
                // Redirects are not followed because the result is read from the Location header
                // of the redirect reply itself.
                httpWReq.AllowAutoRedirect = false;
                httpWReq.ContentLength = postData.Length;

                using (Stream stream = httpWReq.GetRequestStream())
                {
                    byte[] data = Encoding.UTF8.GetBytes(postData);
                    stream.Write(data, 0, data.Length);
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWReq.GetResponse())
                {
                    string s = httpResponse.GetResponseHeader("Location");

                    // Keeps everything after the first '?'; with no '?', IndexOf gives -1 and the
                    // whole header value is returned.
                    result = s.Substring(s.IndexOf('?') + 1);
                }
            }
            catch (Exception ex)
            {
                throw new ExecuteException(string.Format("Executing HTTP POST request '{0}' failed", uri), ex);
            }

            return result;
        }
        #endregion

    }
}

/*
 * Captures a payment in two round trips on the same command: a Query first, then, unless the
 * payment is already settled for the same amount, a Confirm or SplitAuth that carries the amount.
 * Both trips go through the base Execute, so each must pass IsResponseOk. A query reply whose
 * status is not "A" therefore throws before any capture is attempted.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Interfaces;
using Galbemex.Payment.Posten.Parameters;

namespace Galbemex.Payment.Posten.Commands
{
    internal class Sale : Command, ISale
    {
        #region Members and accessors
        /// <summary>
        /// Amount and Delivery_date are registered only in Execute, after the query has run, so the
        /// query request does not carry them.
        /// </summary>
        protected Parameter ReqParamAmount = new Parameter("Amount");
        protected Parameter ReqParamDeliveryDate = new Parameter("Delivery_date", false);
        #endregion

        #region Constructors and destructors

        public Sale(CParams parameters)
            : base(parameters, "Sale", RequestType.Confirm) { }
        #endregion

        #region Methods
        /// <summary>
        /// The MAC is recomputed on each send, so the query and the capture each get a MAC over
        /// their own request type and amount.
        /// </summary>
        public override bool IsRequestOk()
        {
            //Merchant_id+Version+Customer_refno+Transaction_id+Amount+Response_URL+Request_type+Delivery_date+Client_secret
            ReqParamMac.Value = Payment.Base.Utilities.ComputeMd5CheckSum(
                ReqParamMerchantMerchantId.Value,
                ReqParamVersion.Value,
                ReqParamCustomerRefno.Value,
                ReqParamTransactionId.Value,
                ReqParamAmount.Value,
                ReqParamResponseUrl.Value,
                ReqParamRequestType.Value,
                ReqParamDeliveryDate.Value,
                PaymentConfig.SecretWord.Value);

            return base.IsRequestOk();
        }

        public void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId)
        {
            // The amount is kept in minor units as a string so it can be compared directly with
            // Authorized_amount; for example, 25.00 becomes "2500".
            string strAmount = Decimal.Round(100 * amount, 0).ToString(CultureInfo.InvariantCulture);
            ReqParamTransactionId.Value = transactionId;
            ReqParamCustomerRefno.Value = internalRef.GetParameterOrDefault("CARTID");

            // determine if this is already a paid payment, in that case bail
            ReqParamRequestType.Value = RequestType.Query;
            Execute(currency);

            // The capture is skipped only when the status is "A", the status code is "0", the
            // credit status code is "4" and the authorised amount equals this amount; an
            // authorised "2000" against "2500" goes on to capture.
            bool status = ResParamStatus.Value == "A" && ResParamStatusCode.Value == "0";
            bool state = ResParamCreditStatusCode.Value == "4";
            if (status && state && ResParamAuthorizedAmount.Value == strAmount)
            {
                Trace.WriteLineIf(CommandParameters.Trace, String.Format("\r\n{0}\r\nQuery command executed\r\n{1}", DateTime.Now, this));
                Trace.WriteLineIf(CommandParameters.Trace, String.Format("\r\n{0}\r\nPayment already in Paid state.", DateTime.Now));
                return;
            }
            // The payment method returned by the query decides the capture type; only Confirm also
            // sends a delivery date, formatted as yyyyMMdd from the local clock.
            if (ResParamPaymentMethod.Value == "KORTSSDK")
            {
                ReqParamRequestType.Value = RequestType.SplitAuth;
            }
            else
            {
                ReqParamRequestType.Value = RequestType.Confirm;
                AddRequestParameter(ReqParamDeliveryDate);
                ReqParamDeliveryDate.Value = DateTime.Now.ToString("yyyyMMdd");
            }

            AddRequestParameter(ReqParamAmount);
            ReqParamAmount.Value = strAmount;

            Execute(currency);
        }
        #endregion
    }
}

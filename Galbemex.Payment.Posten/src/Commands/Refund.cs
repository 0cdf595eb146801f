/*
 * Sends a credit for an earlier transaction. Execute fills in the amount in minor units, the cart
 * reference and the transaction id. The base Execute then picks the merchant by currency, and
 * IsRequestOk signs the request just before it is sent.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Interfaces;

namespace Galbemex.Payment.Posten.Commands
{
    internal class Refund : Command, IRefund
    {
        #region Members and accessors
        protected Parameter ReqParamAmount = new Parameter("Amount");
        protected Parameter ReqParamVat = new Parameter("VAT");
        #endregion

        #region Constructors and destructors
        public Refund(CParams cParams)
            : base(cParams, "Refund", "Credit")
        {
            AddRequestParameter(ReqParamAmount);
            AddRequestParameter(ReqParamVat);

            // Request_type is fixed to Credit for the whole life of this command.
            ReqParamRequestType.Value = Posten.Parameters.RequestType.Credit;
        }
        #endregion

        #region Methods
        public override bool IsRequestOk()
        {
            // MAC inputs in order: merchant, version, customer ref, transaction id, amount, VAT,
            // response URL and request type, then the secret word; this runs after the base
            // Execute has set the merchant id.
            ReqParamMac.Value = Payment.Base.Utilities.ComputeMd5CheckSum(
                ReqParamMerchantMerchantId.Value,
                ReqParamVersion.Value,
                ReqParamCustomerRefno.Value,
                ReqParamTransactionId.Value,
                ReqParamAmount.Value,
                ReqParamVat.Value,
                ReqParamResponseUrl.Value,
                ReqParamRequestType.Value,
                PaymentConfig.SecretWord.Value);

            return base.IsRequestOk();
        }

        public void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId)
        {
            // The amount is multiplied by 100 and rounded to a whole number with banker's
            // rounding, so 12.345 gives 1234.5 and then "1234".
            ReqParamAmount.Value = Decimal.Round(100 * amount, 0).ToString(CultureInfo.InvariantCulture);
            ReqParamCustomerRefno.Value = internalRef.GetParameterOrDefault("CARTID");
            ReqParamTransactionId.Value = transactionId;
            // VAT is always sent as zero.
            ReqParamVat.Value = "0";

            Execute(currency);
        }
        #endregion
    }
}

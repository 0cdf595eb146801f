/*
 * Cancels an authorisation with an Annul request; Execute takes an amount, but only the cart
 * reference, the transaction id and the currency are used.
 */
using System.ComponentModel.Composition;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Interfaces;
using Galbemex.Payment.Posten.Parameters;
namespace Galbemex.Payment.Posten.Commands
{
    internal class VoidAuthorize : Command, IVoidAuthorize
    {
        #region Constructors and destructors
        public VoidAuthorize(CParams cParams)
            : base(cParams, "VoidAuthorize", RequestType.Annul)
        {
            ReqParamRequestType.Value = RequestType.Annul;
        }
        #endregion

        #region Methods
        public override bool IsRequestOk()
        {
            // The MAC covers merchant, version, customer ref, transaction id, response URL and
            // request type, then the secret word; no amount is included.
            ReqParamMac.Value = Payment.Base.Utilities.ComputeMd5CheckSum(
                ReqParamMerchantMerchantId.Value,
                ReqParamVersion.Value,
                ReqParamCustomerRefno.Value,
                ReqParamTransactionId.Value,
                ReqParamResponseUrl.Value,
                ReqParamRequestType.Value,
                PaymentConfig.SecretWord.Value);

            return base.IsRequestOk();
        }

        public void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId)
        {
            ReqParamCustomerRefno.Value = internalRef.GetParameterOrDefault("CARTID");
            ReqParamTransactionId.Value = transactionId;

            Execute(currency);
        }
        #endregion
    }
}

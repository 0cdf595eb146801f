/*
 * Two commands built on the Netaxept Process operation. Sale sends CAPTURE, and VoidAuthorize
 * sends ANNUL for the authorize, refund and sale void interfaces. Each Execute fills request
 * parameters from its arguments, picks a merchant by currency and validates the request. It then
 * either loads a canned response from the debug setting, when the client is both in test mode and
 * disconnected, or calls the service and copies the reply into the response parameters. Service
 * faults and other errors become ExecuteException, and the response is validated on every path
 * that does not throw. Before capturing, Sale queries the transaction and skips the capture when
 * it is already fully captured and has no credit.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Galbemex.Payment.Interfaces;

namespace Galbemex.Payment.Bbs.Commands
{
  using Service = Galbemex.Payment.Bbs.No.Bbs.Service;

  internal class Sale : Base.Command, ISale
	{

    protected Parameter ReqParamAmount;
    protected Parameter ReqParamCurrency;
    protected Parameter ReqParamReconRef;
    protected Parameter ReqParamDescription;

    public Sale(CParams cParams) : base(cParams, "Sale", "Capture")
    {
      AddRequestParameter(ReqParamAmount = new Parameter("Amount"));
      AddRequestParameter(ReqParamCurrency = new Parameter("Currency"));
      AddRequestParameter(ReqParamReconRef = new Parameter("ReconRef"));
      AddRequestParameter(ReqParamDescription = new Parameter("Description"));
    }

    public void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId)
    {
      ReqParamTransactionId.Value = transactionId;
      ReqParamCurrency.Value = currency;
      // Converts to minor units using banker's rounding: 12.345 becomes 1234.500 and rounds to
      // "1234", while 12.35 becomes "1235". InvariantCulture keeps the text free of
      // culture-specific separators.
      ReqParamAmount.Value = Decimal.Round(100 * amount, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
      var reconRef = internalRef.GetParameterOrDefault("KID", "CARTID");
      // When the internal reference yields nothing, ReconRef falls back to the transaction id,
      // while Description keeps the empty value.
      ReqParamReconRef.Value = !String.IsNullOrEmpty(reconRef) ? reconRef : transactionId;
      ReqParamDescription.Value = reconRef;
      // A missing merchant for the currency stops the command with ConfigException before any
      // validation or service call.
      var merchant = Galbemex.Payment.Base.Utilities.GetMerchant(currency, PaymentConfig.Merchants);
      if (merchant == null)
      {
        throw new Galbemex.Payment.Exceptions.ConfigException(String.Format("The command '{0}' is trying to use a configuration that is not ok\r\n", GenericName));
      }
      ReqParamMerchantId.Value = merchant.Id;

      // Runs only after every request parameter, including MerchantId, has been assigned.
      if (!IsRequestOk())
			{
        throw new Galbemex.Payment.Exceptions.RequestException(String.Format("The command '{0}' is trying to send a request that is not ok\r\n{1}", GenericName, ToString()));
			}

      // Both flags are needed to skip the service; test mode alone still calls the test endpoint.
      if (ClientConfig.TestMode && ClientConfig.Disconnected)
      {
        SetResponseParameters(PaymentConfig.Debug.Value);
      }
      else
      {
        try
        {
          // The configured password is passed as the token. A result that is not a PaymentInfo
          // makes the cast throw, and the general catch below wraps that.
          var queryResponse = (Service.PaymentInfo)ServiceClient.Query(ReqParamMerchantId.Value, PaymentConfig.Password.Value, new Service.QueryRequest { TransactionId = ReqParamTransactionId.Value });

          var amountCaptured = queryResponse.Summary.AmountCaptured == queryResponse.OrderInformation.Amount;
          // This is an exact text match, so only a credited amount of "0" counts as nothing
          // credited.
          var amountCredited = queryResponse.Summary.AmountCredited == "0";

          // For an already captured transaction a local OK response is built instead of capturing
          // again, so a repeated Sale succeeds. ResponseSource "LOCAL" marks that the reply did
          // not come from the service.
          if (amountCaptured && amountCredited)
          {
            ResParamAuthorizationId.Value = queryResponse.Summary.AuthorizationId;
            ResParamOperation.Value = "CAPTURE";
            ResParamResponseCode.Value = "OK";
            ResParamResponseSource.Value = "LOCAL";
            ResParamResponseText.Value = "Transaction already settled";
            Trace.WriteLineIf(CommandParameters.Trace, string.Format("\r\n{0}\r\nQuery command executed\r\n{1}", DateTime.Now, ToString()));
            Trace.WriteLineIf(CommandParameters.Trace, string.Format("\r\n{0}\r\nPayment already in Paid state.", DateTime.Now));
          }
          else
          {
            // Reached when the captured amount differs from the order amount or something has been
            // credited. Capture is sent with the amount in minor units and the recon reference.
            var response = ServiceClient.Process(ReqParamMerchantId.Value, PaymentConfig.Password.Value, new Service.ProcessRequest
            {
              Operation = "CAPTURE",
              Description = ReqParamDescription.Value,
              TransactionAmount = ReqParamAmount.Value,
              TransactionId = ReqParamTransactionId.Value,
              TransactionReconRef = ReqParamReconRef.Value
           });

            ResParamAuthorizationId.Value = response.AuthorizationId;
            ResParamOperation.Value = response.Operation;
            ResParamResponseCode.Value = response.ResponseCode;
            ResParamResponseSource.Value = response.ResponseSource;
            ResParamResponseText.Value = response.ResponseText;
          }
				}
				catch (FaultException<Service.BBSException> ex)
				{
					// The service's code, source and text are copied into the response parameters
					// before throwing, so ToString in the message and any caller holding the
					// command can see them. This catch must come before the plain FaultException
					// and Exception catches, which would otherwise take these faults.
					var result = ex.Detail.Result;
          ResParamResponseCode.Value = result.ResponseCode;
          ResParamResponseSource.Value = result.ResponseSource;
          ResParamResponseText.Value = result.ResponseText;
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed on BBS side.\r\n{1}\r\nCode: {2}, Source: {3}, Message: {4}", GenericName, ToString(), result.ResponseCode, result.ResponseSource, result.ResponseText), ex);
        }
        catch (FaultException ex)
        {
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed on BBS side.\r\n{1}", GenericName, ToString()), ex);
        }
        catch (Exception ex)
        {
          // Covers anything else, such as transport errors or the cast above, with the cause kept
          // as the inner exception.
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed.\r\n{1}", GenericName, ToString()), ex);
        }
      }

      // Checked on the canned, local and service paths alike.
      if (!IsResponseOk())
			{
        throw new Galbemex.Payment.Exceptions.ResponseException(String.Format("The command '{0}' has received a response that is not ok\r\n{1}", GenericName, ToString()));
			}
      Trace.WriteLineIf(CommandParameters.Trace, String.Format("\r\n{0}\r\nCommand executed\r\n{1}", DateTime.Now, ToString()));

    }

	}

	/// <summary>
	/// One implementation serves the authorize, refund and sale void interfaces, and each of them
	/// sends ANNUL.
	/// </summary>
	internal class VoidAuthorize : Base.Command, IVoidAuthorize, IVoidRefund, IVoidSale
	{

    protected Parameter ReqParamAmount;
    protected Parameter ReqParamCurrency;
    protected Parameter ReqParamDescription;

    public VoidAuthorize(CParams cParams) : base(cParams, "VoidAuthorize", "ANNUL")
    {
      AddRequestParameter(ReqParamAmount = new Parameter("Amount"));
      AddRequestParameter(ReqParamCurrency = new Parameter("Currency"));
      AddRequestParameter(ReqParamDescription = new Parameter("Description"));
    }

    public void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId)
    {
      ReqParamCurrency.Value = currency;
      ReqParamTransactionId.Value = transactionId;
      ReqParamAmount.Value = Decimal.Round(100 * amount, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
      // No ReconRef is sent for ANNUL, so the internal reference is used only as the description.
      ReqParamDescription.Value = internalRef.GetParameterOrDefault("KID", "CARTID");
      var merchant = Galbemex.Payment.Base.Utilities.GetMerchant(currency, PaymentConfig.Merchants);
      if (merchant == null)
      {
        throw new Galbemex.Payment.Exceptions.ConfigException(String.Format("The command '{0}' is trying to use a configuration that is not ok\r\n", GenericName));
      }
      ReqParamMerchantId.Value = merchant.Id;

      if (!IsRequestOk())
			{
        throw new Galbemex.Payment.Exceptions.RequestException(String.Format("The command '{0}' is trying to send a request that is not ok\r\n{1}", GenericName, ToString()));
			}

      if (ClientConfig.TestMode && ClientConfig.Disconnected)
      {
        SetResponseParameters(PaymentConfig.Debug.Value);
      }
      else
      {
        try
				{
					// Unlike Sale, no query is made first; ANNUL is sent directly with the amount
					// in minor units.
					var response = ServiceClient.Process(ReqParamMerchantId.Value, PaymentConfig.Password.Value, new Service.ProcessRequest
					{
						Operation = "ANNUL",
						Description = ReqParamDescription.Value,
						TransactionAmount = ReqParamAmount.Value,
						TransactionId = ReqParamTransactionId.Value
					});

					ResParamAuthorizationId.Value = response.AuthorizationId;
					ResParamOperation.Value = response.Operation;
					ResParamResponseCode.Value = response.ResponseCode;
					ResParamResponseSource.Value = response.ResponseSource;
					ResParamResponseText.Value = response.ResponseText;
				}
				catch (FaultException<Service.BBSException> ex)
				{
					// Handled the same way as in Sale: the fault's result fields are stored on the
					// command before ExecuteException is thrown.
					var result = ex.Detail.Result;
          ResParamResponseCode.Value = result.ResponseCode;
          ResParamResponseSource.Value = result.ResponseSource;
          ResParamResponseText.Value = result.ResponseText;
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed on BBS side.\r\n{1}\r\nCode: {2}, Source: {3}, Message: {4}", GenericName, ToString(), result.ResponseCode, result.ResponseSource, result.ResponseText), ex);
        }
        catch (FaultException ex)
				{
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed on BBS side.\r\n{1}", GenericName, ToString()), ex);
        }
        catch (Exception ex)
				{
          throw new Galbemex.Payment.Exceptions.ExecuteException(String.Format("The command '{0}' has failed.\r\n{1}", GenericName, ToString()), ex);
        }
      }

      if (!IsResponseOk())
			{
        throw new Galbemex.Payment.Exceptions.ResponseException(String.Format("The command '{0}' has received a response that is not ok\r\n{1}", GenericName, ToString()));
			}
      Trace.WriteLineIf(CommandParameters.Trace, String.Format("\r\n{0}\r\nCommand executed\r\n{1}", DateTime.Now, ToString()));

    }

	}

}

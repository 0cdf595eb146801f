/*
 * Base class for payment commands that call the Netaxept SOAP service. The constructor registers
 * the merchant and transaction request parameters and the shared response parameters, and
 * subclasses fill these in before and after each call. PaymentConfig and ClientConfig both look up
 * settings by the client identifier held in CommandParameters, and both throw when that identifier
 * is empty. ServiceClient builds a proxy from an endpoint address that each instance computes once
 * and a binding that all instances share.
 */
using System;
using System.ServiceModel;
using Galbemex.Payment.Bbs.No.Bbs.Service;

namespace Galbemex.Payment.Bbs.Commands.Base
{
  public class Command : Payment.Command
  {
    /// <summary>
    /// Endpoint used when the configured followup URL is empty; the test-mode rewrite below is
    /// applied to it too.
    /// </summary>
    private const string BBS_TERMINAL_URI_V2 = "https://epayment.bbs.no/Netaxept.svc";

    internal CParams CommandParameters;

    protected Parameter ReqParamMerchantId;
    protected Parameter ReqParamTransactionId;

    protected Parameter ResParamAuthorizationId;
    protected Parameter ResParamResponseCode;
    protected Parameter ResParamResponseSource;
    protected Parameter ResParamResponseText;
    protected Parameter ResParamOperation;

    public Command(CParams parameters, string genericName, string name) : base(genericName, name)
    {
      CommandParameters = parameters;

      AddRequestParameter(ReqParamMerchantId = new Parameter("MerchantId"));
      AddRequestParameter(ReqParamTransactionId = new Parameter("TransactionId"));

      AddResponseParameter(ResParamAuthorizationId = new Parameter("AuthorizationId", false));
      AddResponseParameter(ResParamOperation = new Parameter("Operation"));
      AddResponseParameter(ResParamResponseCode = new Parameter("ResponseCode"));
      AddResponseParameter(ResParamResponseSource = new Parameter("ResponseSource", false));
      AddResponseParameter(ResParamResponseText = new Parameter("ResponseText", false));
    }

    public string TransactionId
    {
      get
      {
        return ReqParamTransactionId.Value;
      }
    }

    /// <summary>
    /// Looked up again on every access, and throws ParameterException when the client identifier is
    /// null or empty.
    /// </summary>
    internal Galbemex.Payment.Bbs.ConfigSection PaymentConfig
    {
      get
      {
        if(String.IsNullOrEmpty(CommandParameters.Client))
        {
          throw new Payment.Exceptions.ParameterException("Bbs.Commands.Base.PaymentConfig: The client identifier has not been assigned to this command");
        }
        return Galbemex.Payment.Bbs.Config.GetConfig().GetSection(CommandParameters.Client);
      }
    }

    /// <summary>
    /// Looked up again on every access, and guarded the same way as PaymentConfig.
    /// </summary>
    internal Payment.Base.Client ClientConfig
    {
      get
      {
        if (String.IsNullOrEmpty(CommandParameters.Client))
        {
          throw new Payment.Exceptions.ParameterException("Bbs.Commands.Base.ClientConfig: The client identifier has not been assigned to this command");
        }

        return Payment.Base.Utilities.GetClient(CommandParameters.Client);
      }
    }

    /// <summary>
    /// The binding is static and shared by every command and client. The endpoint address is
    /// resolved per command from its own client's test-mode and followup URL settings.
    /// </summary>
    EndpointAddress _endpointAddress;
    /// <summary>
    /// Static, so it is created on the first ServiceClient access by any command and reused by
    /// every instance after that.
    /// </summary>
    static BasicHttpBinding _endpointBinding;

    public NetaxeptClient ServiceClient
    {
      get
      {
        // The address is cached for this instance only, so config changes made after the first
        // access are not seen by this command.
        if (_endpointAddress == null)
        {
          var postUri = PaymentConfig.FollowupUrl.Value;
          postUri = String.IsNullOrEmpty(postUri) ? BBS_TERMINAL_URI_V2 : postUri.Replace("/Service.svc", "/Netaxept.svc");
          postUri = ClientConfig.TestMode ? postUri.Replace("https://epayment.bbs", "https://epayment-test.bbs") : postUri.Replace("https://epayment-test.bbs", "https://epayment.bbs");
          _endpointAddress = new EndpointAddress(postUri);
        }
        if (_endpointBinding == null)
        {
          _endpointBinding = new BasicHttpBinding
          {
            UseDefaultWebProxy = true,
            BypassProxyOnLocal = false,
            TransferMode = TransferMode.Buffered,

            Security =
            {
              Mode = BasicHttpSecurityMode.Transport,
              Transport =
              {
                ClientCredentialType = HttpClientCredentialType.None,
                ProxyCredentialType = HttpProxyCredentialType.None,
                Realm = String.Empty
              },
              Message =
              {
                ClientCredentialType = BasicHttpMessageCredentialType.UserName,
                AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default
              }
            }
          };
        }
        // A new proxy is returned on each access, so two reads in one Execute give two separate
        // client instances.
        return new Payment.Bbs.No.Bbs.Service.NetaxeptClient(_endpointBinding, _endpointAddress);

      }
    }

    /// <summary>
    /// Returns null for every command that does not override it.
    /// </summary>
    public override string Result()
    {
      return null;
    }

}

}

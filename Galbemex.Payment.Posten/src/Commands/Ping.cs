/*
 * Checks connectivity by running a zero-amount Sale for the first configured merchant's currency,
 * then returns the current local time as a string.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Galbemex.Payment.Exceptions;
using Galbemex.Payment.Interfaces;
namespace Galbemex.Payment.Posten.Commands
{
    internal class Ping : Command, IPing
    {
        #region Constructors and destructors
        public Ping(CParams parameters)
            : base(parameters, "Ping", "ping")
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// This command sends no request of its own, so there is nothing to validate.
        /// </summary>
        public override bool IsRequestOk()
        {
            return true;
        }

        public string Execute()
        {
            try
            {
                // At least one merchant is needed, because its currency drives the probe sale.
                if (PaymentConfig.Merchants.Count < 1)
                    throw new ConfigException("The command 'ping' is trying to use a configuration that is not ok\r\n");

                string currency = PaymentConfig.Merchants[0].Currency;

                Sale saleCommand = new Sale(CommandParameters);
                // A ResponseException means the gateway answered but its reply failed the checks,
                // which still counts as reachable; any other failure is rethrown as
                // ExecuteException.
                saleCommand.Execute(0M, currency, new InternalRef("_PING_"), "_PING_");
            }
            catch (ResponseException)
            {
            }
            catch (Exception ex)
            {
                throw new ExecuteException("The command 'ping' has failed\r\n", ex);
            }

            Trace.WriteLineIf(CommandParameters.Trace, string.Format("\r\n{0}\r\nCommand executed\r\n{1}", DateTime.Now, this));

            return DateTime.Now.ToString();
        }
        #endregion
    }
}

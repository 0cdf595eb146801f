/*
 * Delegate types for voiding the transaction held in a terminal context and for checking a context
 * against an HTTP request.
 */
using System.Web;

namespace Galbemex.Payment.Terminal.Context
{
    /// <summary>
    /// Void transaction delegate
    /// </summary>
    public delegate PaymentResponse VoidTransactionHandler(TerminalContext terminalContext);

    public delegate bool ContextValidatorHandler(HttpContext httpContext, TerminalContext terminalContext);
}

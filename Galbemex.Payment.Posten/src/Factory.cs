/*
 * Exported to MEF under the name Posten as a payment Factory, so the host can pick this provider
 * by that name; each method returns a new command bound to the given parameters.
 */
using System.ComponentModel.Composition;
using Galbemex.Payment.Interfaces;

namespace Galbemex.Payment.Posten
{
    [Export("Posten", typeof(Galbemex.Payment.Factory))]
    public class Factory : Galbemex.Payment.Factory
    {
        public override IPing CreatePing(CParams cParams)
        {
            return new Posten.Commands.Ping(cParams);
        }

        public override IRefund CreateRefund(CParams cParams)
        {
            return new Posten.Commands.Refund(cParams);
        }

        public override ISale CreateSale(CParams cParams)
        {
            return new Posten.Commands.Sale(cParams);
        }

        public override IVoidAuthorize CreateVoidAuthorize(CParams cParams)
        {
            return new Posten.Commands.VoidAuthorize(cParams);
        }
    }
}

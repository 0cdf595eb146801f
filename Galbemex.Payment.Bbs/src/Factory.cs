using System.ComponentModel.Composition;
using Galbemex.Payment.Interfaces;

namespace Galbemex.Payment.Bbs
{
    /// <summary>
    /// Exported under the contract name "Bbs" so the payment platform can pick this factory by
    /// provider name through MEF. One ANNUL command serves the three void commands.
    /// </summary>
    [Export("Bbs", typeof(Galbemex.Payment.Factory))]
    public class Factory : Galbemex.Payment.Factory
    {
        public override ISale CreateSale(CParams cParams)
        {
            return new Bbs.Commands.Sale(cParams);
        }

        public override IVoidAuthorize CreateVoidAuthorize(CParams cParams)
        {
            return new Bbs.Commands.VoidAuthorize(cParams);
        }

        public override IVoidRefund CreateVoidRefund(CParams cParams)
        {
            return new Bbs.Commands.VoidAuthorize(cParams);
        }

        public override IVoidSale CreateVoidSale(CParams cParams)
        {
            return new Bbs.Commands.VoidAuthorize(cParams);
        }
    }
}

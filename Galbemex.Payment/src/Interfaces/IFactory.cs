/*
 * Creates every payment operation object from the same CParams, with one method per operation, so
 * callers choose an implementation through one factory.
 */
namespace Galbemex.Payment.Interfaces
{
    public interface IFactory
    {
        IPing CreatePing(CParams cParams);
        IAuthorize CreateAuthorize(CParams cParams);
        IRefund CreateRefund(CParams cParams);
        ISale CreateSale(CParams cParams);
        IVoidAuthorize CreateVoidAuthorize(CParams cParams);
        IVoidRefund CreateVoidRefund(CParams cParams);
        IVoidSale CreateVoidSale(CParams cParams);
    }
}

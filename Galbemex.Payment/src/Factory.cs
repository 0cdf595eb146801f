/*
 * Base for provider factories: every Create* method returns null unless a derived factory
 * overrides it, and Manager finds a derived factory by contract name.
 */
namespace Galbemex.Payment
{
  using Interfaces;

  public abstract class Factory : IFactory
  {
    public virtual IPing CreatePing(CParams cParams) { return null; }
    public virtual IAuthorize CreateAuthorize(CParams cParams) { return null; }
    public virtual IRefund CreateRefund(CParams cParams) { return null; }
    public virtual ISale CreateSale(CParams cParams) { return null; }
    public virtual IVoidAuthorize CreateVoidAuthorize(CParams cParams) { return null; }
    public virtual IVoidRefund CreateVoidRefund(CParams cParams) { return null; }
    public virtual IVoidSale CreateVoidSale(CParams cParams) { return null; }
  }
}

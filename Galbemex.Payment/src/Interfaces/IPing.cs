/*
 * Declares a ping that returns its outcome directly as a string, with no separate Result call.
 */
namespace Galbemex.Payment.Interfaces
{
    public interface IPing
    {
        string Execute();
    }
}

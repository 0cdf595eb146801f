namespace Evvilix.Payment.Interfaces
{
    public interface IPing
    {
        string Execute();
    }
}

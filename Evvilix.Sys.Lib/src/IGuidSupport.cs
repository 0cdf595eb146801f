/*
 * Exposes a string Guid and looks an object up by such a Guid.
 */
namespace Evvilix.Sys.Lib
{
    public interface IGuidSupport
    {
        string Guid { get; set; }

        object GetObjectByGuid(string guid);
    }
}

using System.Runtime.Serialization.Formatters.Binary;

namespace Evvilix.Sys.Lib.Collection
{
}

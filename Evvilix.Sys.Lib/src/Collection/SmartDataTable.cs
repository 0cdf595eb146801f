using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Data;

namespace Evvilix.Sys.Lib.Collection
{
}

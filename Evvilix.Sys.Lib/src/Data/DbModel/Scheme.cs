using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace Evvilix.Sys.Lib.Data.DbModel
{
}

using Evvilix.Sys.Lib.Exceptions;
using Evvilix.Sys.Lib.Data.DbModel;

namespace Evvilix.Sys.Lib.Collection
{
}

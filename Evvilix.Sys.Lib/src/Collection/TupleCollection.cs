using Evvilix.Sys.Lib.Data.DbModel;

namespace Evvilix.Sys.Lib.Collection
{
}

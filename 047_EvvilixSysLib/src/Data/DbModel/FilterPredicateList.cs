using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Constants;

namespace Evvilix.Sys.Lib.Data.DbModel
{
}

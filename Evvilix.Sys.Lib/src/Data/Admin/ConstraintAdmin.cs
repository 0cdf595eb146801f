using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data.DbModel;

namespace Evvilix.Sys.Lib.Data.Admin
{
}

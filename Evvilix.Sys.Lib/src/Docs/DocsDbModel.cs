using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Docs
{
}

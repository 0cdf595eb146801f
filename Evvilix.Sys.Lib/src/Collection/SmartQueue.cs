using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Collection
{
}

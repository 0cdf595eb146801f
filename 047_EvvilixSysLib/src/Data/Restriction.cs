using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Language;

namespace Evvilix.Sys.Lib.Data
{
}

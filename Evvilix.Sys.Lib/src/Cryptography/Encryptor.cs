using System.Security.Cryptography;

namespace Evvilix.Sys.Lib.Cryptography
{
}

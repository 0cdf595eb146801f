using System.Security.Cryptography;
using Evvilix.Sys.Lib.Exceptions;

namespace Evvilix.Sys.Lib.Cryptography
{
}

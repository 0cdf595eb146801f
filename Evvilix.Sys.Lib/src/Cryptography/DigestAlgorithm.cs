/*
 * Names the selectable hash algorithms; Sha1 and Sha256 are aliases of SHA1 and SHA256.
 */
using System;
using System.Security.Cryptography;

namespace Evvilix.Sys.Lib.Cryptography
{
    [Serializable]
    public enum DigestAlgorithm
    {
        SHA1, 
        SHA256, 
        SHA384, 
        SHA512, 
        MD5,
        Sha1 = SHA1,
        Sha256 = SHA256
    }
}

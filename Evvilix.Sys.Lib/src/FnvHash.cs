/*
 * Computes the 32-bit FNV-1a hash of a string's UTF-16 characters, and a null string gives 0.
 */
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib
{
    #region Simple hashing algorithm

    internal sealed class FnvHash
    {
        static internal uint ComputeStringHash(string s)
        {
            uint num = 0;
            if (s != null)
            {
                num = 2166136261U;
                for (int i = 0; i < s.Length; i++)
                {
                    // The multiplication wraps modulo 2^32 unless the project turns on overflow
                    // checking.
                    num = ((uint) s[i] ^ num)*16777619;
                }
            }
            return num;
        }
    }
    #endregion
}

// A stand-in for the util part of Lucene.Net 3.0.3, which NuGet here does not serve.
extern alias L48;
using System.Linq;
using U48 = L48::Lucene.Net.Util;

namespace Lucene.Net.Util
{
    /// <summary>The index format the query parser is told to follow; only 3.0 exists here (4.8 does the work).</summary>
    public enum Version { LUCENE_30 }

    public static class NumericUtils
    {
        /// <summary>
        /// Decodes a double from its prefix-coded term text (shift char, then 7 bits per char), as the
        /// served 4.8 codes it in bytes.
        /// </summary>
        public static double PrefixCodedToDouble(string val) =>
            U48.NumericUtils.SortableInt64ToDouble(U48.NumericUtils.PrefixCodedToInt64(new U48.BytesRef(val.Select(c => checked((byte)c)).ToArray())));
    }
}

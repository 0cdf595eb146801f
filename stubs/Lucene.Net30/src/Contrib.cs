// A stand-in for SimpleFacetedSearch of Lucene.Net.Contrib 3.0.3 and for SpellChecker.Net, which NuGet here does
// not serve: facet counts and dictionary words read with the served Lucene.Net 4.8.
extern alias L48;
using System;
using System.Collections.Generic;
using System.Linq;
using I48 = L48::Lucene.Net.Index;
using S48 = L48::Lucene.Net.Search;
using U48 = L48::Lucene.Net.Util;

namespace Lucene.Net.Search
{
    /// <summary>
    /// Counts, for each value (term) of a field, how many documents that match a query hold it.
    /// </summary>
    public sealed class SimpleFacetedSearch
    {
        readonly Index.IndexReader reader;
        readonly string field;
        // each value of the field with the set of documents that hold it
        readonly List<KeyValuePair<string, U48.FixedBitSet>> values = new List<KeyValuePair<string, U48.FixedBitSet>>();

        public SimpleFacetedSearch(Index.IndexReader reader, string[] groupByFields)
        {
            // Exactly one field is accepted here; the contrib class also groups by several fields.
            if (groupByFields == null || groupByFields.Length != 1) throw new NotSupportedException("one field to group by");
            this.reader = reader;
            field = groupByFields[0];
            var inner = reader.Inner;
            var terms = I48.MultiFields.GetTerms(inner, field);
            if (terms == null) return;
            var liveDocs = I48.MultiFields.GetLiveDocs(inner);
            var termsEnum = terms.GetEnumerator();
            I48.DocsEnum docs = null;
            while (termsEnum.MoveNext())
            {
                var bits = new U48.FixedBitSet(inner.MaxDoc);
                docs = termsEnum.Docs(liveDocs, docs, I48.DocsFlags.NONE);
                int doc;
                while ((doc = docs.NextDoc()) != S48.DocIdSetIterator.NO_MORE_DOCS) bits.Set(doc);
                values.Add(new KeyValuePair<string, U48.FixedBitSet>(termsEnum.Term.Utf8ToString(), bits));
            }
        }

        /// <summary>
        /// maxDocPerGroup is ignored and only counts are kept; the contrib class also returns up to
        /// that many documents for each value.
        /// </summary>
        public Hits Search(Query query, int maxDocPerGroup)
        {
            var matches = new U48.FixedBitSet(Math.Max(1, reader.Inner.MaxDoc));
            new S48.IndexSearcher(reader.Inner).Search(query.Inner, new BitSetCollector(matches));
            return new Hits
            {
                TotalHitCount = matches.Cardinality,
                HitsPerFacet = values.Select(v => new HitsPerFacet(new FacetName(v.Key), U48.FixedBitSet.IntersectionCount(matches, v.Value))).ToArray()
            };
        }

        public sealed class Hits
        {
            public long TotalHitCount { get; internal set; }
            public HitsPerFacet[] HitsPerFacet { get; internal set; }
        }

        public sealed class HitsPerFacet
        {
            internal HitsPerFacet(FacetName name, long hitCount)
            {
                Name = name;
                HitCount = hitCount;
            }

            public FacetName Name { get; }
            public long HitCount { get; }
        }

        public sealed class FacetName
        {
            readonly string value;
            internal FacetName(string value) { this.value = value; }
            public override string ToString() => value;
        }

        sealed class BitSetCollector : S48.ICollector
        {
            readonly U48.FixedBitSet bits;
            int docBase;

            public BitSetCollector(U48.FixedBitSet bits) { this.bits = bits; }

            public void Collect(int doc) => bits.Set(docBase + doc);
            public void SetNextReader(I48.AtomicReaderContext context) => docBase = context.DocBase;
            public void SetScorer(S48.Scorer scorer) { }
            public bool AcceptsDocsOutOfOrder => true;
        }
    }
}

namespace SpellChecker.Net.Search.Spell
{
    /// <summary>The words (terms) of one field of an index.</summary>
    public sealed class LuceneDictionary
    {
        readonly Lucene.Net.Index.IndexReader reader;
        readonly string field;

        public LuceneDictionary(Lucene.Net.Index.IndexReader reader, string field)
        {
            this.reader = reader;
            this.field = field;
        }

        internal IEnumerable<string> GetWords()
        {
            var terms = I48.MultiFields.GetTerms(reader.Inner, field);
            if (terms == null) yield break;
            var termsEnum = terms.GetEnumerator();
            while (termsEnum.MoveNext()) yield return termsEnum.Term.Utf8ToString();
        }
    }

    /// <summary>
    /// Suggests the dictionary words closest to a word by edit distance (at most half the longer word's length).
    /// </summary>
    public sealed class SpellChecker : IDisposable
    {
        readonly HashSet<string> words = new HashSet<string>();

        /// <summary>
        /// The spell index directory is ignored and the words are kept only in memory;
        /// SpellChecker.Net writes them into that directory as an index.
        /// </summary>
        public SpellChecker(Lucene.Net.Store.Directory spellIndex) { }

        public void IndexDictionary(LuceneDictionary dict)
        {
            foreach (var word in dict.GetWords()) words.Add(word);
        }

        public string[] SuggestSimilar(string word, int numSug) =>
            words.Where(w => w != word)
                 .Select(w => new { w, d = Distance(word, w) })
                 .Where(x => x.d <= Math.Max(word.Length, x.w.Length) / 2)
                 .OrderBy(x => x.d).ThenBy(x => x.w, StringComparer.Ordinal)
                 .Take(numSug).Select(x => x.w).ToArray();

        static int Distance(string a, string b)
        {
            var row = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                int diagonal = row[0];
                row[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int above = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[b.Length];
        }

        public void Dispose() { }
    }
}

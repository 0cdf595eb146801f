// A stand-in for the search part of Lucene.Net 3.0.3, which NuGet here does not serve: each query of the 3.0.3
// shape holds the served Lucene.Net 4.8 query it stands for; the searcher is 4.8's.
extern alias L48;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using S48 = L48::Lucene.Net.Search;

namespace Lucene.Net.Search
{
    public enum Occur { MUST, SHOULD, MUST_NOT }

    public abstract class Query
    {
        internal abstract S48.Query Inner { get; }

        public override string ToString() => Inner.ToString();

        internal static S48.Occur ToL48(Occur occur) =>
            occur == Occur.MUST ? S48.Occur.MUST : occur == Occur.SHOULD ? S48.Occur.SHOULD : S48.Occur.MUST_NOT;
    }

    /// <summary>A query built by 4.8 (parser, numeric range).</summary>
    sealed class WrappedQuery : Query
    {
        readonly S48.Query inner;
        public WrappedQuery(S48.Query inner) { this.inner = inner; }
        internal override S48.Query Inner => inner;
    }

    public sealed class TermQuery : Query
    {
        readonly S48.TermQuery inner;
        public TermQuery(Index.Term term) { inner = new S48.TermQuery(term.ToL48()); }
        internal override S48.Query Inner => inner;
    }

    public sealed class TermRangeQuery : Query
    {
        readonly S48.TermRangeQuery inner;

        /// <summary>A null bound leaves that end open.</summary>
        public TermRangeQuery(string field, string lowerTerm, string upperTerm, bool includeLower, bool includeUpper)
        {
            inner = S48.TermRangeQuery.NewStringRange(field, lowerTerm, upperTerm, includeLower, includeUpper);
        }

        internal override S48.Query Inner => inner;
    }

    public static class NumericRangeQuery
    {
        /// <summary>Matches the values of a numeric (double) field between min and max; a null bound is open.</summary>
        public static Query NewDoubleRange(string field, double? min, double? max, bool minInclusive, bool maxInclusive) =>
            new WrappedQuery(S48.NumericRangeQuery.NewDoubleRange(field, min, max, minInclusive, maxInclusive));
    }

    public sealed class BooleanClause
    {
        public BooleanClause(Query query, Occur occur)
        {
            Query = query;
            Occur = occur;
        }

        public Query Query { get; }
        public Occur Occur { get; }
    }

    public sealed class BooleanQuery : Query, IEnumerable<BooleanClause>
    {
        readonly S48.BooleanQuery inner = new S48.BooleanQuery();
        readonly List<BooleanClause> clauses = new List<BooleanClause>();

        internal override S48.Query Inner => inner;

        public void Add(Query query, Occur occur)
        {
            clauses.Add(new BooleanClause(query, occur));
            inner.Add(query.Inner, ToL48(occur));
        }

        public IEnumerator<BooleanClause> GetEnumerator() => clauses.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Restricts a search to a set of documents; the plug-in passes none.</summary>
    public abstract class Filter
    {
    }

    public sealed class SortField
    {
        public const int SCORE = 0, DOC = 1, STRING = 3, INT = 4, FLOAT = 5, LONG = 6, DOUBLE = 7;

        internal readonly S48.SortField Inner;

        public SortField(string field, int type, bool reverse)
        {
            S48.SortFieldType t;
            switch (type)
            {
                case STRING: t = S48.SortFieldType.STRING; break;
                case INT: t = S48.SortFieldType.INT32; break;
                case FLOAT: t = S48.SortFieldType.SINGLE; break;
                case LONG: t = S48.SortFieldType.INT64; break;
                case DOUBLE: t = S48.SortFieldType.DOUBLE; break;
                case DOC: t = S48.SortFieldType.DOC; break;
                // Any other code sorts by score in this stub, unlike Lucene.Net 3.0.3, which also
                // defines SHORT, BYTE, CUSTOM and STRING_VAL sort types.
                default: t = S48.SortFieldType.SCORE; break;
            }
            Inner = new S48.SortField(field, t, reverse);
        }
    }

    public sealed class Sort
    {
        public static readonly Sort RELEVANCE = new Sort(S48.Sort.RELEVANCE);

        internal readonly S48.Sort Inner;

        Sort(S48.Sort inner) { Inner = inner; }

        public Sort(params SortField[] fields) : this(new S48.Sort(fields.Select(f => f.Inner).ToArray())) { }
    }

    public class ScoreDoc
    {
        public ScoreDoc(int doc, float score)
        {
            Doc = doc;
            Score = score;
        }

        public int Doc { get; }
        public float Score { get; }
    }

    public class TopDocs
    {
        internal TopDocs(S48.TopDocs inner)
        {
            TotalHits = inner.TotalHits;
            ScoreDocs = inner.ScoreDocs.Select(d => new ScoreDoc(d.Doc, d.Score)).ToArray();
        }

        public int TotalHits { get; }
        public ScoreDoc[] ScoreDocs { get; }
    }

    public sealed class IndexSearcher : IDisposable
    {
        readonly S48.IndexSearcher inner;

        public IndexSearcher(Index.IndexReader reader) { inner = new S48.IndexSearcher(reader.Inner); }

        public TopDocs Search(Query query, Filter filter, int n)
        {
            // A non-null filter throws in this stub, whereas Lucene.Net 3.0.3 restricts the hits
            // to the filtered documents.
            if (filter != null) throw new NotSupportedException("filters");
            return new TopDocs(inner.Search(query.Inner, n));
        }

        public TopDocs Search(Query query, Filter filter, int n, Sort sort)
        {
            if (filter != null) throw new NotSupportedException("filters");
            return new TopDocs(inner.Search(query.Inner, n, sort.Inner));
        }

        public Documents.Document Doc(int i) => new Documents.Document(inner.Doc(i));

        public void Dispose() { }
    }
}

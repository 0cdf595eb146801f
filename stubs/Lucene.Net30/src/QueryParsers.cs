// A stand-in for the query parser of Lucene.Net 3.0.3, which NuGet here does not serve: the classic query
// parser of the served Lucene.Net 4.8.
extern alias L48;
using System;
using Q48 = L48::Lucene.Net.QueryParsers.Classic;
using LuceneVersion = L48::Lucene.Net.Util.LuceneVersion;

namespace Lucene.Net.QueryParsers
{
    public class ParseException : Exception
    {
        public ParseException(string message, Exception inner) : base(message, inner) { }
    }

    public abstract class QueryParser
    {
        public enum Operator { OR, AND }

        readonly Q48.QueryParser inner;

        internal QueryParser(Q48.QueryParser inner) { this.inner = inner; }

        public Operator DefaultOperator
        {
            get => inner.DefaultOperator == Q48.Operator.AND ? Operator.AND : Operator.OR;
            set => inner.DefaultOperator = value == Operator.AND ? Q48.Operator.AND : Q48.Operator.OR;
        }

        public int PhraseSlop
        {
            get => inner.PhraseSlop;
            set => inner.PhraseSlop = value;
        }

        public Search.Query Parse(string query)
        {
            try
            {
                return new Search.WrappedQuery(inner.Parse(query));
            }
            catch (Q48.ParseException e)
            {
                throw new ParseException(e.Message, e);
            }
        }

        /// <summary>Escapes the characters the query syntax gives a meaning to.</summary>
        public static string Escape(string s) => Q48.QueryParserBase.Escape(s);
    }

    public sealed class MultiFieldQueryParser : QueryParser
    {
        /// <summary>
        /// matchVersion is ignored; the parser always follows LUCENE_48.
        /// </summary>
        public MultiFieldQueryParser(Util.Version matchVersion, string[] fields, Analysis.Analyzer analyzer)
            : base(new Q48.MultiFieldQueryParser(LuceneVersion.LUCENE_48, fields, analyzer.Inner)) { }
    }
}

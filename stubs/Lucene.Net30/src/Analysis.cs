// A stand-in for the analysis part of Lucene.Net 3.0.3 and Lucene.Net.Contrib 3.0.3 (NGram), which NuGet here
// does not serve: each stream of the 3.0.3 shape wraps a served Lucene.Net 4.8 stream; a filter written on the
// 3.0.3 shape (IncrementToken + attributes) is run inside the 4.8 chain through an adapter.
extern alias L48;
using System;
using System.IO;
using A48 = L48::Lucene.Net.Analysis;
using LuceneVersion = L48::Lucene.Net.Util.LuceneVersion;

namespace Lucene.Net.Analysis
{
    public abstract class Analyzer : IDisposable
    {
        A48.Analyzer inner;

        public abstract TokenStream TokenStream(string fieldName, TextReader reader);

        internal A48.Analyzer Inner => inner ??= new Bridge(this);

        public void Dispose() => inner?.Dispose();

        /// <summary>The 4.8 analyzer that builds each field's chain with TokenStream(field, reader).</summary>
        sealed class Bridge : A48.Analyzer
        {
            readonly Analyzer owner;

            public Bridge(Analyzer owner) : base(new NoReuse()) { this.owner = owner; }

            protected override A48.TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
            {
                var sink = owner.TokenStream(fieldName, reader);
                var head = sink;
                while (head is TokenFilter filter) head = filter.input;
                return new A48.TokenStreamComponents((A48.Tokenizer)head.Inner, sink.Inner);
            }
        }

        /// <summary>A 3.0.3 analyzer builds a new chain for every stream.</summary>
        sealed class NoReuse : A48.ReuseStrategy
        {
            public override A48.TokenStreamComponents GetReusableComponents(A48.Analyzer analyzer, string fieldName) => null;
            public override void SetReusableComponents(A48.Analyzer analyzer, string fieldName, A48.TokenStreamComponents components) { }
        }
    }

    public abstract class TokenStream : IDisposable
    {
        internal abstract A48.TokenStream Inner { get; }

        public abstract bool IncrementToken();

        /// <summary>Called when the chain is reset for a new value; the wrapped 4.8 streams reset themselves.</summary>
        public virtual void Reset() { }

        public T AddAttribute<T>() where T : class
        {
            if (typeof(T) == typeof(Tokenattributes.ITermAttribute))
                return (T)(object)new Tokenattributes.TermAttribute(Inner.AddAttribute<L48::Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>());
            if (typeof(T) == typeof(Tokenattributes.IPositionIncrementAttribute))
                return (T)(object)new Tokenattributes.PositionIncrementAttribute(Inner.AddAttribute<L48::Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute>());
            // Only these two attribute types are served; any other throws here, while Lucene.Net
            // 3.0.3 adds any attribute asked for.
            throw new NotSupportedException(typeof(T).Name);
        }

        public void Dispose() => Inner.Dispose();
    }

    public abstract class Tokenizer : TokenStream
    {
        readonly A48.Tokenizer inner;

        /// <summary>
        /// Only the tokenizers of this stub can be built, each over a 4.8 tokenizer; Lucene.Net
        /// 3.0.3 lets any subclass be built over a reader.
        /// </summary>
        internal Tokenizer(A48.Tokenizer inner) { this.inner = inner; }

        internal override A48.TokenStream Inner => inner;

        public override bool IncrementToken() => inner.IncrementToken();
    }

    public sealed class WhitespaceTokenizer : Tokenizer
    {
        public WhitespaceTokenizer(TextReader reader)
            : base(new L48::Lucene.Net.Analysis.Core.WhitespaceTokenizer(LuceneVersion.LUCENE_48, reader)) { }
    }

    public abstract class TokenFilter : TokenStream
    {
        protected internal readonly TokenStream input;
        readonly bool wrapped;
        A48.TokenStream inner;

        protected TokenFilter(TokenStream input) { this.input = input; }

        internal TokenFilter(TokenStream input, A48.TokenStream inner)
        {
            this.input = input;
            this.inner = inner;
            wrapped = true;
        }

        internal override A48.TokenStream Inner => inner ??= new Adapter(this, input.Inner);

        /// <summary>A wrapped 4.8 filter does its own work; a filter written here overrides this.</summary>
        public override bool IncrementToken() => wrapped ? inner.IncrementToken() : input.IncrementToken();

        /// <summary>Runs a filter written on the 3.0.3 shape inside the 4.8 chain (attributes are shared along it).</summary>
        sealed class Adapter : A48.TokenFilter
        {
            readonly TokenFilter owner;

            public Adapter(TokenFilter owner, A48.TokenStream input) : base(input) { this.owner = owner; }

            public override bool IncrementToken() => owner.IncrementToken();

            public override void Reset()
            {
                base.Reset();
                owner.Reset();
            }
        }
    }

    public sealed class LowerCaseFilter : TokenFilter
    {
        public LowerCaseFilter(TokenStream input)
            : base(input, new L48::Lucene.Net.Analysis.Core.LowerCaseFilter(LuceneVersion.LUCENE_48, input.Inner)) { }
    }
}

namespace Lucene.Net.Analysis.NGram
{
    public sealed class NGramTokenFilter : TokenFilter
    {
        public NGramTokenFilter(TokenStream input, int minGram, int maxGram)
            : base(input, new L48::Lucene.Net.Analysis.NGram.NGramTokenFilter(LuceneVersion.LUCENE_48, input.Inner, minGram, maxGram)) { }
    }
}

namespace Lucene.Net.Analysis.Tokenattributes
{
    public interface ITermAttribute
    {
        string Term { get; }
        void SetTermBuffer(string buffer);
    }

    public interface IPositionIncrementAttribute
    {
        int PositionIncrement { get; set; }
    }

    sealed class TermAttribute : ITermAttribute
    {
        readonly L48::Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute inner;
        public TermAttribute(L48::Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute inner) { this.inner = inner; }
        public string Term => inner.ToString();
        public void SetTermBuffer(string buffer) => inner.SetEmpty().Append(buffer);
    }

    sealed class PositionIncrementAttribute : IPositionIncrementAttribute
    {
        readonly L48::Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute inner;
        public PositionIncrementAttribute(L48::Lucene.Net.Analysis.TokenAttributes.IPositionIncrementAttribute inner) { this.inner = inner; }
        public int PositionIncrement { get => inner.PositionIncrement; set => inner.PositionIncrement = value; }
    }
}

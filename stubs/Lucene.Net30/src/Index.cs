// A stand-in for the index part of Lucene.Net 3.0.3, which NuGet here does not serve: the writer and the
// near-real-time readers of the served Lucene.Net 4.8.
extern alias L48;
using System;
using I48 = L48::Lucene.Net.Index;
using LuceneVersion = L48::Lucene.Net.Util.LuceneVersion;

namespace Lucene.Net.Index
{
    public sealed class Term
    {
        public Term(string field, string text)
        {
            Field = field;
            Text = text;
        }

        public string Field { get; }
        public string Text { get; }

        internal I48.Term ToL48() => new I48.Term(Field, Text);

        public override string ToString() => Field + ":" + Text;
    }

    public sealed class IndexWriter : IDisposable
    {
        /// <summary>3.0.3 cut long fields to a number of terms; 4.8 never cuts, which is UNLIMITED.</summary>
        public sealed class MaxFieldLength
        {
            public static readonly MaxFieldLength UNLIMITED = new MaxFieldLength();
            MaxFieldLength() { }
        }

        readonly I48.IndexWriter inner;

        public IndexWriter(Store.Directory directory, Analysis.Analyzer analyzer, MaxFieldLength maxFieldLength)
        {
            inner = new I48.IndexWriter(directory.Inner, new I48.IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer.Inner));
        }

        public static bool IsLocked(Store.Directory directory) => I48.IndexWriter.IsLocked(directory.Inner);

        public static void Unlock(Store.Directory directory) => I48.IndexWriter.Unlock(directory.Inner);

        /// <summary>A reader that sees every change made so far, committed or not.</summary>
        public IndexReader GetReader() => new IndexReader(I48.DirectoryReader.Open(inner, true));

        public void AddDocument(Documents.Document doc) => inner.AddDocument(doc.Inner);

        public void DeleteDocuments(Search.Query query) => inner.DeleteDocuments(query.Inner);

        public void DeleteAll() => inner.DeleteAll();

        /// <summary>Merges the index into one segment and commits it.</summary>
        public void Optimize()
        {
            inner.ForceMerge(1);
            inner.Commit();
        }

        public long RamSizeInBytes() => inner.RamSizeInBytes();

        public void Dispose() => inner.Dispose();
    }

    public sealed class IndexReader : IDisposable
    {
        internal readonly I48.DirectoryReader Inner;
        readonly L48::Lucene.Net.Util.IBits liveDocs;

        internal IndexReader(I48.DirectoryReader inner)
        {
            Inner = inner;
            liveDocs = I48.MultiFields.GetLiveDocs(inner);
        }

        public int MaxDoc => Inner.MaxDoc;

        public bool IsDeleted(int n) => liveDocs != null && !liveDocs.Get(n);

        public Documents.Document Document(int n) => new Documents.Document(Inner.Document(n));

        public void Dispose() => Inner.Dispose();
    }
}

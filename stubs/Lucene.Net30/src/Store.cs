// A stand-in for the store part of Lucene.Net 3.0.3, which NuGet here does not serve: the directories of the
// served Lucene.Net 4.8.
extern alias L48;
using System;
using System.IO;
using S48 = L48::Lucene.Net.Store;

namespace Lucene.Net.Store
{
    public abstract class Directory : IDisposable
    {
        internal readonly S48.Directory Inner;

        internal Directory(S48.Directory inner) { Inner = inner; }

        public void Dispose() => Inner.Dispose();
    }

    public sealed class FSDirectory : Directory
    {
        FSDirectory(S48.Directory inner) : base(inner) { }

        public static FSDirectory Open(DirectoryInfo path) => new FSDirectory(S48.FSDirectory.Open(path));
    }

    public sealed class RAMDirectory : Directory
    {
        public RAMDirectory() : base(new S48.RAMDirectory()) { }
    }
}

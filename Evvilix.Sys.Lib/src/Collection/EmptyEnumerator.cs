/*
 * An enumerator over nothing: MoveNext always returns false and Current is always null.
 */
using System.Collections;

namespace Evvilix.Sys.Lib.Collection
{
    public class EmptyEnumerator : IEnumerator
    {
        public void Reset()
        {
        }

        public object Current => null;

        public bool MoveNext()
        {
            return false;
        }
    }
}

/*
 * Emits each token from the wrapped stream unchanged, then on the following calls emits that
 * token's synonyms one at a time before reading the next input token. Each synonym gets position
 * increment 0, so it sits at the same position as the word it came from. The pending stack is the
 * only state carried between calls, and Reset empties it.
 */
using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Tokenattributes;

namespace Plugin.Search.Lucene.Synonyms
{
    /// <summary>
    /// Passes each token on and then adds the other words of its synonym group at the same position
    /// (position increment 0), so a search for any word of a group finds the others.
    /// </summary>
    public sealed class SynonymFilter : TokenFilter
    {
        private readonly ISynonymEngine engine;
        /// <summary>
        /// Synonyms of the last input token that are still to be emitted. Because this is a stack,
        /// they come out in reverse of the order the engine returned them.
        /// </summary>
        private readonly Stack<string> pending = new Stack<string>();
        private readonly ITermAttribute termAttribute;
        private readonly IPositionIncrementAttribute positionIncrementAttribute;

        public SynonymFilter(TokenStream input, ISynonymEngine engine) : base(input)
        {
            this.engine = engine;
            termAttribute = AddAttribute<ITermAttribute>();
            positionIncrementAttribute = AddAttribute<IPositionIncrementAttribute>();
        }

        public override bool IncrementToken()
        {
            // Pending synonyms go out before any new input is read. Only the term text and the
            // increment are overwritten, so other attributes such as offsets keep the original
            // token's values.
            if (pending.Count > 0)
            {
                termAttribute.SetTermBuffer(pending.Pop());
                positionIncrementAttribute.PositionIncrement = 0;
                return true;
            }

            if (!input.IncrementToken())
            {
                return false;
            }

            var term = termAttribute.Term;
            var synonyms = engine.GetSynonyms(term);
            if (synonyms != null)
            {
                foreach (var synonym in synonyms)
                {
                    // Blank entries and the term itself are skipped, so no word is repeated at its
                    // own position.
                    if (!string.IsNullOrEmpty(synonym) && synonym != term)
                    {
                        pending.Push(synonym);
                    }
                }
            }
            return true;
        }

        public override void Reset()
        {
            // Clearing drops synonyms left from an earlier pass, so they are not emitted at the
            // start of the reused stream.
            base.Reset();
            pending.Clear();
        }
    }
}

/*
 * Loads synonym groups from a text file, one group per line, and answers a lookup by returning the
 * whole group that contains the word.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Plugin.Search.Lucene.Synonyms
{
    public interface ISynonymEngine
    {
        IEnumerable<string> GetSynonyms(string word);
    }


    public class FileSynonymEngine : ISynonymEngine
    {
        private List<ReadOnlyCollection<string>> SynonymGroups = new List<ReadOnlyCollection<string>>();

        public FileSynonymEngine(string xmlSynonymFilePath)
        {
            // If the file does not exist, no groups are loaded and every lookup returns null.
            if (!File.Exists(xmlSynonymFilePath))
            {
                return;
            }

            var lines = File.ReadAllLines(xmlSynonymFilePath);
            foreach (var line in lines)
            {
                var values = new List<string>();
                // Back-to-back separators, such as ", ", produce empty entries, and these are kept
                // in the group.
                var groups = line.Split(new char[] { ' ', ',', '\t', ';' });
                foreach (var val in groups)
                {
                    values.Add(val.Trim());
                }
                SynonymGroups.Add(new ReadOnlyCollection<string>(values));
            }

        }

        /// <summary>
        /// Returns the first group that holds an exact, case-sensitive match, including the word
        /// itself, or null if no group matches.
        /// </summary>
        public IEnumerable<string> GetSynonyms(string word)
        {
            foreach (var list in SynonymGroups)
            {
                if (list.Contains(word))
                {
                    return list;
                }
            }
            return null;
        }
    }
}

/*
 * Builds the analysis chain for any field. Text is split on whitespace, lowercased and cut into
 * n-grams. Synonym expansion is added whenever a synonyms config file exists under the site root.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.NGram;
using Plugin.Search.Lucene.Synonyms;
using System.IO;
using System.Web.Hosting;

namespace Plugin.Search.Lucene
{

    internal class EvvilixAnalyzer : Analyzer
    {
        private TokenFilter ApplySynonymFilter(TokenFilter source)
        {
            string pathFileSynonyms = HostingEnvironment.MapPath("~/Config/search/synonyms.config");
            // The file is checked on every TokenStream call, so no synonym engine is cached here.
            if (File.Exists(pathFileSynonyms))
            {
                return new SynonymFilter(source, new FileSynonymEngine(pathFileSynonyms));
            }
            return source;
        }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            var tokenizer = new WhitespaceTokenizer(reader);
            TokenFilter filter = new LowerCaseFilter(tokenizer);
            // Each token becomes all its substrings of 2 to 20 characters. For example, "shoe"
            // gives sh, ho, oe, sho, hoe and shoe.
            filter = new NGramTokenFilter(filter, 2, 20);
            filter = ApplySynonymFilter(filter);
            return filter;
        }
    }
}

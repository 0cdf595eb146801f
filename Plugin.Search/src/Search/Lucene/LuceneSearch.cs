/*
 * Keeps a file-backed Lucene index of ERP articles and answers searches, group lookups, facet
 * counts and spelling suggestions from it. Start queues a background loop that, with a 30-minute
 * wait between runs, pages in all articles, optionally adds customer prices and memo texts,
 * rewrites one document per article number and deletes documents left from earlier runs. Searches
 * read through a reader taken from the shared IndexWriter. Until one full update has finished,
 * Ready is false and searches fall back to an article data class query. Query-string keys starting
 * with "filter_" become extra required clauses on each Lucene search.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using SpellChecker.Net.Search.Spell;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.Search.Lucene
{
    /// <summary>
    /// Holds one IndexWriter for its lifetime; the lock object and the version counter are static
    /// and so shared with any other instance.
    /// </summary>
    public class LuceneSearch : IDisposable
    {
        /// <summary>
        /// Length of the "filter_" prefix that AddFiltersFromRequest strips from query-string keys
        /// to get the index field name, e.g. "filter_color" gives "color".
        /// </summary>
        private const int FilterNumberOfChars = 7;
        /// <summary>
        /// The same analyzer is given to the IndexWriter and to the MultiFieldQueryParser, so
        /// analyzed fields such as keywords, memo and number_a are tokenized the same way at index
        /// and query time.
        /// </summary>
        private readonly Analyzer _analyzer = new EvvilixAnalyzer();

        /// <summary>
        /// Root folder for the index; CreateTempDirectory places the actual index in a numbered
        /// subfolder below it.
        /// </summary>
        private readonly string _luceneDir = HostingEnvironment.MapPath("~/lucene_index");

        /// <summary>
        /// The "ADV_SEARCH" configuration module, read for the filter, memoIndex and customerNo
        /// properties; it is null when the cast fails, and Filter and MemoIndex then fall back to
        /// null and false.
        /// </summary>
        private readonly Module module;

        /// <summary>
        /// Static, so it is shared by every instance; each full update increments it and stamps it
        /// on every document it writes, and article documents carrying another value are deleted at
        /// the end of that update.
        /// </summary>
        private static int _luceneVersion;

        /// <summary>
        /// Null when the constructor failed to open a directory or writer; _search throws a
        /// descriptive exception in that case.
        /// </summary>
        private readonly IndexWriter _indexWriter;
        private readonly eShopClient eShopClient;
        private readonly eShopConfiguration eShopConfiguration;

        /// <summary>
        /// Regular expression pattern for finding Html tags
        /// </summary>
        private const string HtmlTagPattern = "<.*?>";


        /// <summary>
        /// Resolves the client, the search module and the writer; a failure while creating the
        /// directory or writer is logged rather than thrown, leaving _indexWriter null.
        /// </summary>
        public LuceneSearch(eShopClientAccessor client, eShopConfiguration eShopConfiguration)
        {
            eShopClient = client.eShopClient;
            this.eShopConfiguration = eShopConfiguration;

            module = this.eShopConfiguration.Modules["ADV_SEARCH"] as Module;

            try
            {
                // Each instance takes the first numbered subfolder under lucene_index that can be
                // created and opened, see CreateTempDirectory.
                var fsDir = CreateTempDirectory();
                // MaxFieldLength.UNLIMITED keeps every token of long fields such as memo instead
                // of truncating them.
                _indexWriter = new IndexWriter(fsDir, _analyzer, IndexWriter.MaxFieldLength.UNLIMITED);

            }
            catch (Exception e)
            {
                Logging.LogError(Severity.Error, "Lucene::ctor - " + e.Message);
            }
        }
        /// <summary>
        /// Value set when we finish the first run update
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Same setup as the public constructor, but the client and configuration come from the
        /// Domain resolver instead of being passed in.
        /// </summary>
        private LuceneSearch()
        {
            eShopClient = Domain.Resolve<eShopClientAccessor>().eShopClient;
            eShopConfiguration = Domain.Configuration;
            module = eShopConfiguration.Modules["ADV_SEARCH"] as Module;

            try
            {
                var fsDir = CreateTempDirectory();
                _indexWriter = new IndexWriter(fsDir, _analyzer, IndexWriter.MaxFieldLength.UNLIMITED);

            }
            catch (Exception e)
            {
                Logging.LogError(Severity.Error, "Lucene::ctor - " + e.Message);
            }
        }

        /// <summary>
        /// Static lock, so concurrent Start calls on any instance are serialized while the previous
        /// update is cancelled and a new one queued.
        /// </summary>
        private static readonly object Startlock = new object();

        /// <summary>
        /// Filter expression from the search module; GetAllProducts sends it as the article
        /// request's conditions and the fallback queries pass it to bdSetFilterCondition. Null when
        /// the module is missing.
        /// </summary>
        public string Filter => module?.GetProperty<string>("filter");

        public bool IsFirstRun { get; set; }

        /// <summary>
        /// Set after each return from UpdateCompleteLuceneIndexFromEvvilix in RunUpdate, and logged
        /// at the start of the next run.
        /// </summary>
        public DateTimeOffset LastUpdate { get; private set; }

        /// <summary>
        /// Module property "memoIndex", false by default; when true, each article's memo text is
        /// looked up during indexing and added as the analyzed "memo" field.
        /// </summary>
        public bool MemoIndex => module?.GetProperty("memoIndex", false) ?? false;
        /// <summary>
        /// Assigned inside the queued background work item, linked to the host's shutdown token;
        /// Start and Stop cancel it to end the running update loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Sends one request message and returns the "Data" table of the reply, or null when there
        /// is no reply, the reply carries a non-zero error code or the body has no DataTable under
        /// "Data". Paging values are written into the body only when given.
        /// </summary>
        public DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout, int? startRecord = null, int? maxRecords = null)
        {
            if (body == null)
            {
                // A null body is replaced so the paging keys below can still be set.
                body = new MessageBody();
            }

            if (startRecord != null)
            {
                body["StartRecord"] = startRecord.Value;
            }
            if (maxRecords != null)
            {
                body["MaxRecords"] = maxRecords.Value;
            }

            // The reply is disposed when the method leaves; only the DataTable reference taken
            // from its body is returned.
            using (var msg = eShopClient.SendRequestMessage(body, service, method, timeout))
            {
                if (msg == null)
                {
                    Logging.Log(LogContent.Software, "No response from " + service + "." + method);
                    return null;
                }
                else if (msg.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Software, "Error received from " + service + "." + method + ", error code: " + msg.Head.ErrorCode, msg.Head.ErrorMessage);
                    return null;
                }
                else
                {
                    return msg.Body?["Data"] as DataTable;
                }
            }
        }

        /// <summary>
        /// Reads every live document through a reader obtained from the writer, so documents
        /// written by a running update are included as well.
        /// </summary>
        public LuceneArticleDataClass GetAllIndexRecords()
        {
            // validate search index
            using (var reader = _indexWriter.GetReader())
            {
                var docs = new List<Document>();
                for (int i = 0; i < reader.MaxDoc; i++)
                {
                    // MaxDoc also counts slots of deleted documents; those are skipped so replaced
                    // or removed articles do not appear twice.
                    if (reader.IsDeleted(i)) continue;
                    var doc = reader.Document(i);
                    docs.Add(doc);
                }

                return _mapLuceneToDataList(docs);
            }
        }

        /// <summary>
        /// Pages through all articles 5000 at a time and merges the pages into one table; any
        /// exception is logged and null is returned. For 12,000 articles the pages hold 5000, 5000
        /// and 2000 rows and the short last page ends the loop; for exactly 10,000 a third, empty
        /// page ends it.
        /// </summary>
        public DataTable GetAllProducts()
        {
            int startingIndex = 0;
            int maxRecords = 5000;
            try
            {
                DataTable merged = null;
                while (true)
                {
                    MessageBody body = new MessageBody();
                    if (!string.IsNullOrEmpty(Filter))
                    {
                        // The module filter is attached as conditions to every page request, so
                        // paging runs over the filtered set.
                        body["Conditions"] = new FilterElements(new FilterExpression(Filter));
                        Logging.Log(LogContent.Response, "LuceneSearch::GetAllProducts Using filter " + Filter);
                    }

                    body["StartRecord"] = startingIndex;
                    body["MaxRecords"] = maxRecords;
                    var data = ExecuteGetArticles(body);
                    if (merged == null)
                    {
                        // The first page's Clone gives the merged table the same columns and no
                        // rows; a null page makes this line throw, which the catch turns into a
                        // null result.
                        merged = data.Clone();
                    }
                    foreach (DataRow row in data.Rows)
                    {
                        merged.ImportRow(row);
                    }

                    Logging.Log(LogContent.Response, $"LuceneSearch::GetAllProducts Fetched {startingIndex}-{startingIndex + data.Rows.Count}");
                    // The next start record advances by the rows actually received, not by
                    // maxRecords.
                    startingIndex += data.Rows.Count;
                    if (data.Rows.Count < maxRecords)
                    {
                        break;
                    }
                }

                return merged;
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Exception, "LuceneSearch::GetAllProducts Error " + ex.Message, ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Chooses the Business or Global article service by the configured client type; both calls
        /// wait up to 120000 ms, two minutes.
        /// </summary>
        private DataTable ExecuteGetArticles(MessageBody msg)
        {
            if (eShopClient.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                return ExecuteDataRequest(msg, "Business.Article", "GetArticles", 120000);
            }
            else
            {
                return ExecuteDataRequest(msg, "Global.Article", "GetArticles", 120000);
            }
        }

        /// <summary>
        /// Turns free text into a prefix query and runs it with facets and request filters; empty
        /// input returns an empty result, and before the first full index build the search goes to
        /// the article data class instead.
        /// </summary>
        public BaseDataClass Search(string input, string fieldName = "", string sortfield = null, bool reverse = false, int limit = 1000, bool applyFilterToFacets = true)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new LuceneArticleDataClass();
            }

            if (!Ready)
            {
                // Fallback while the index is not built: the data class receives the search value,
                // the optional search field, the filter and the sort, and its count is copied to
                // PageControl only when both requery calls report NoErrors, otherwise the count
                // stays 0.
                var resultInReady = Domain.MainClass.CreateDataClass("article");
                resultInReady.SetProperty("SearchValue", input);

                if (!string.IsNullOrEmpty(fieldName))
                {
                    resultInReady.SetProperty("SearchField", fieldName);
                }

                if (!string.IsNullOrEmpty(Filter))
                {
                    resultInReady.bdSetFilterCondition("filter", Filter);
                }

                if (!string.IsNullOrEmpty(sortfield))
                {
                    resultInReady.bdSetSortCondition(sortfield, reverse ? "desc" : "asc");
                }

                resultInReady.bdRequeryFilterCondition();
                resultInReady.InitPageControl();
                resultInReady.PageControl.Count = 0;
                if (resultInReady.bdRequeryFilterCondition() == ErrorCodes.NoErrors && resultInReady.bdRequerySortCondition() == ErrorCodes.NoErrors)
                {
                    resultInReady.PageControl.Count = resultInReady.Count;
                }
                resultInReady.bdFetchFirst();

                return resultInReady;
            }

            // Only non-group searches are rewritten. Input is lowercased, parentheses are escaped
            // for the query parser, and each space-separated word gets a trailing "*", e.g. "Red
            // (Shirt)" becomes "red* \(shirt\)*". Repeated spaces give empty items, which are
            // dropped.
            if (!string.Equals(fieldName, "groupnumber", StringComparison.InvariantCulture))
            {
                var terms = input.ToLower().Replace("(", "\\(").Replace(")", "\\)").Trim().Split(' ').Where(x => !string.IsNullOrEmpty(x)).Select(x => x.Trim() + "*");
                input = string.Join(" ", terms);
            }

            var result = _searchWithFacets(input, fieldName, sortfield, reverse, limit, applyFilterToFacets);

            return result;
        }

        /// <summary>
        /// Exact lookup on the not-analyzed groupnumber field, combined with request filters;
        /// before the index is ready the same group filter and sort are applied to the article data
        /// class instead.
        /// </summary>
        public BaseDataClass SearchByGroupNumber(int groupNumber, string sortfield = null, bool reverse = false, int limit = 1000, bool applyFilterToFacets = true)
        {
            if (!Ready)
            {
                var dataClass = Domain.MainClass.CreateDataClass("article");
                dataClass.bdSetFilterCondition(ArticleFields.GroupNumber, groupNumber);
                if (!string.IsNullOrEmpty(sortfield))
                {
                    dataClass.bdSetSortCondition(sortfield, reverse ? "desc" : "asc");
                }
                if (!string.IsNullOrWhiteSpace(Filter))
                {
                    dataClass.bdSetFilterCondition("filter", Filter);
                }

                dataClass.bdRequeryFilterCondition();
                dataClass.InitPageControl();
                dataClass.PageControl.Count = 0;
                if (dataClass.bdRequeryFilterCondition() == ErrorCodes.NoErrors && dataClass.bdRequerySortCondition() == ErrorCodes.NoErrors)
                {
                    dataClass.PageControl.Count = dataClass.Count;
                }
                dataClass.bdFetchFirst();

                return dataClass;
            }

            // groupnumber terms are written as plain integer text, so groupNumber.ToString() must
            // match them exactly, e.g. 1004 matches the term "1004".
            var termQuery = new TermQuery(new Term("groupnumber", groupNumber.ToString()));
            var query = AddFiltersFromRequest(termQuery);

            // The sort field is lowercased to match the lowercased field names the indexer writes.
            var sort = CreateSortTerm(sortfield?.ToLowerInvariant(), reverse);

            var result = _search(query, sort, limit);
            // Facets are computed from the bare group query and from the filtered one, see
            // AddFacetsToResult.
            AddFacetsToResult(termQuery, query, applyFilterToFacets, result);

            return result;
        }


        /// <summary>
        /// Builds a fresh in-memory spelling index from the "name" field on every call, then
        /// replaces each space-separated word with its single best suggestion or keeps the word
        /// when there is none.
        /// </summary>
        public string SpellCheck(string sentence)
        {
            using (var indexReader = _indexWriter.GetReader())
            {
                // Create a mock Directory containing just the words in the 'name' field of the index
            
                using (var spellDirectory = new RAMDirectory())
                { 
                    using (var spellChecker = new global::SpellChecker.Net.Search.Spell.SpellChecker(spellDirectory))
                    {
                        List<string> suggestions = new List<string>();
                        spellChecker.IndexDictionary(new LuceneDictionary(indexReader, "name"));

                        foreach (var word in sentence.Split(' '))
                        {
                            // Only the copy sent to the checker is trimmed; the untrimmed word is
                            // what gets kept when no suggestion exists.
                            var checkword = word.Trim(' ', '\n');
                            string[] similarWords = spellChecker.SuggestSimilar(checkword, 1);
                            if (similarWords.Length > 0)
                            {
                                suggestions.AddRange(similarWords);
                            }
                            else
                            {
                                suggestions.Add(word);
                            }
                        }

                        return string.Join(" ", suggestions);
                    }
                }
            }
        }


        /// <summary>
        /// Cancels any running update and queues a new one on the hosting environment; the queued
        /// item links its own token to the host's shutdown token, so either Stop or application
        /// shutdown ends it.
        /// </summary>
        public void Start()
        {
            lock (Startlock)
            {
                CancellationTokenSource?.Cancel();

                HostingEnvironment.QueueBackgroundWorkItem(async ct =>
                {
                    CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    await RunUpdate(CancellationTokenSource.Token);
                });
                Logging.Log(LogContent.Response, "LuceneSearch::Start");
            }
        }

        /// <summary>
        /// Only signals cancellation; it does not wait for RunUpdate to finish.
        /// </summary>
        public void Stop()
        {
            Logging.Log(LogContent.Important, "LuceneSearch::Stop Stopping");
            CancellationTokenSource?.Cancel();
            Logging.Log(LogContent.Important, "LuceneSearch::Stop Stopped");
        }

        #region " Private Functions "

        /// <summary>
        /// Wraps stored documents in the article data class used for search results.
        /// </summary>
        private LuceneArticleDataClass _mapLuceneToDataList(IEnumerable<Document> hits)
        {
            return new LuceneArticleDataClass(hits);
        }

        /// <summary>
        /// Loads the stored document of each hit by its document id; null hits give the data class
        /// a null sequence.
        /// </summary>
        private LuceneArticleDataClass _mapLuceneToDataList(IEnumerable<ScoreDoc> hits,
            IndexSearcher searcher)
        {
             return new LuceneArticleDataClass(hits == null ? null : hits.Select(hit => searcher.Doc(hit.Doc)));
        }

        /// <summary>
        /// Runs one query with an optional sort and a hit limit; a null query returns an empty
        /// result and a missing writer throws. The reader and searcher are disposed when the method
        /// returns.
        /// </summary>
        private LuceneArticleDataClass _search(Query query, Sort sort = null, int limit = 5000)
        {
            if (query == null)
            {
                return new LuceneArticleDataClass();
            }
            if (_indexWriter == null)
            {
                throw new Exception("indexWriter is null. Is this initialized?");
            }

            using (var reader = _indexWriter.GetReader())
            {
                using (var searcher = new IndexSearcher(reader))
                {
                    // Passes a null filter; with no sort the hits come in score order.
                    TopDocs topDocs = sort != null ? searcher.Search(query, null, limit, sort) : searcher.Search(query, null, limit);
                    ScoreDoc[] hits = topDocs?.ScoreDocs;
                    LuceneArticleDataClass results = _mapLuceneToDataList(hits, searcher);
                    return results;
                }
            }
        }

        /// <summary>
        /// Parses free text across every enabled field of the ARTICLE, ARTICLE_INFO and ARTICLELIST
        /// modules plus memo, number, name and keywords, requiring all terms, then adds request
        /// filters, sort and facets.
        /// </summary>
        private LuceneArticleDataClass _searchWithFacets(string searchQuery, string searchField = "", string sortfield = null, bool reverse = false, int limit = 1000, bool applyFilterToFacets = true)
        {
            // validation
            var fields = GetWebAttributeFields("ARTICLE", "ARTICLE_INFO", "ARTICLELIST");
            // "memo" is added unconditionally; it only holds content when MemoIndex was on during
            // indexing.
            fields.Add("memo");
            if (!fields.Contains("number"))
            {
                fields.Add("number");
            }
            if (!fields.Contains("name"))
            {
                fields.Add("name");
            }
            if (!fields.Contains("keywords"))
            {
                fields.Add("keywords");
            }

            // The parser uses Lucene 3.0 syntax; PhraseSlop 3 lets quoted phrases match with up to
            // three position moves between their words.
            var parser = new MultiFieldQueryParser(global::Lucene.Net.Util.Version.LUCENE_30, fields.ToArray(), _analyzer) { DefaultOperator = QueryParser.Operator.AND, PhraseSlop = 3 };

            Query query;
            // A groupnumber search skips the parser and matches the searchQuery text exactly, as
            // SearchByGroupNumber does.
            if (string.Equals(searchField, "groupnumber", StringComparison.InvariantCulture))
            {
                query = new TermQuery(new Term("groupnumber", searchQuery));
                Logging.LogWarning("LuceneSearch::_searchWithFacets using generic search for fetching group is not recommended.");

            }
            else
            {
                // Diacritics are removed before parsing, matching the stripped copy of each
                // attribute that the indexer adds to "keywords".
                query = ParseQuery(RemoveDiacritics(searchQuery), parser);
                Logging.LogInfo($"Query: {query}");
            }

            var filteredQuery = AddFiltersFromRequest(query);

            var sort = CreateSortTerm(sortfield?.ToLowerInvariant(), reverse);

            var result = _search(filteredQuery, sort, limit);
            AddFacetsToResult(query, filteredQuery, applyFilterToFacets, result);
            Logging.Log(LogContent.Important, $"Lucene::_searchWithFacets({searchQuery}, {searchField}, {sortfield}, reverse: {reverse}, limit: {limit})");
            return result;
        }

        /// <summary>
        /// Fills results.Facets for each enabled ADV_SEARCH_FACETS attribute. With
        /// applyFiltersToQuery, facet values and counts both come from the filtered query.
        /// Otherwise the values come from the unfiltered query and their counts from the filtered
        /// one, so options excluded by a filter still show with a count of 0.
        /// </summary>
        private void AddFacetsToResult(Query query, Query queryWithFilter, bool applyFiltersToQuery, LuceneArticleDataClass results)
        {
            var facets = GetWebAttributes("ADV_SEARCH_FACETS");

            if (applyFiltersToQuery)
            {
                var fcet = facets.Select(x => FindFacets(GetKeyAttribute(x).ToLower(), queryWithFilter, x.SortOrder));
                // Keeps money and number facets even though FindFacets gives them no values; other
                // facets are kept only when at least one value was found, and null results from
                // unconfigured fields are dropped.
                results.Facets = fcet.Where(x => x?.FormatType == FormatType.Money || x?.FormatType == FormatType.Number || x?.Values != null && x.Values.Count > 0).ToArray();
            }
            else
            {
                // The Select is lazy; both FindFacets calls for each facet run when ToArray below
                // enumerates it.
                IEnumerable<FacetSearchResult> facetResults = facets.Select(x =>
                                                              {
                                                                  //Find values for facet
                                                                  var result = FindFacets(GetKeyAttribute(x).ToLower(), query, x.SortOrder);

                                                                  //find values
                                                                  var searchResult = FindFacets(GetKeyAttribute(x).ToLower(), queryWithFilter, x.SortOrder);
                                                                  if (searchResult?.Values == null)
                                                                      return result;

                                                                  // Example: unfiltered values red (10) and blue (5),
                                                                  // filtered values red (3); the result lists red with
                                                                  // 3 and blue with 0 in the unfiltered order, and
                                                                  // takes its total hit count from the filtered
                                                                  // search.
                                                                  result.TotalHitCount = searchResult.TotalHitCount;
                                                                  //ensure an sort order
                                                                  var valueDictionary = searchResult.Values.Where(v => v.Value != null).ToDictionary(key => key.Value, value => value.HitCount);
                                                                  foreach (var value in result.Values)
                                                                  {
                                                                      long outValue;
                                                                      if (valueDictionary.TryGetValue(value.Value, out outValue))
                                                                      {
                                                                          value.HitCount = outValue;
                                                                      }
                                                                      else
                                                                      {
                                                                          value.HitCount = 0;
                                                                      }
                                                                  }

                                                                  return result;
                                                              });
                
                //Finally sorts values so empty facets gets removed
                results.Facets = facetResults.Where(x => x?.FormatType == FormatType.Money || x?.FormatType == FormatType.Number || x?.Values != null && x.Values.Count > 0).ToArray();
            }
        }

        /// <summary>
        /// Wraps the query as the required first clause of a BooleanQuery and adds one required
        /// clause per non-empty "filter_" key in the current request's query string, so
        /// HttpContext.Current must be set. Keys ending in "_s" start a range whose end is read
        /// from the matching "_e" key; other keys become exact term matches. A failure on one key
        /// is logged and that key is skipped.
        /// </summary>
        private Query AddFiltersFromRequest(Query query)
        {
            var booleanQuery = new BooleanQuery { { query, Occur.MUST } }; //Main Query

            var request = HttpContext.Current.Request.QueryString;
            var facets = GetWebAttributes("ADV_SEARCH_FACETS");

            //Looks through all keys prefixed with "filter" in query string. 
            foreach (var key in request.AllKeys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;

                try
                {
                    // Only keys starting with "filter_" and having a non-empty value are handled;
                    // a key such as "page" is ignored.
                    if (key.StartsWith("filter_") && !string.IsNullOrEmpty(request[key]))
                    {
                        if (key.EndsWith("_s"))
                        {
                            // For "filter_price_s", 14 characters, the end key is "filter_price_e"
                            // and termKey is Substring(7, 14 - 2 - 7) = "price".
                            var endkey = key.Substring(0, key.Length - 2) + "_e";
                            var start = request[key];
                            var end = request.AllKeys.Contains(endkey) ? request[endkey] : null;
                            var termKey = key.Substring(FilterNumberOfChars, key.Length - 2 - FilterNumberOfChars);

                            double outStart;
                            var isStartNumeric = double.TryParse(start, out outStart);
                            double outEnd;
                            // A missing end key gives null, which fails to parse; that side of the
                            // range is then left open by passing null below.
                            var isEndNumeric = double.TryParse(end, out outEnd);

                            var isRangeQuery = facets.FirstOrDefault(x => GetKeyAttribute(x) == termKey);
                            // When neither bound parses as a number, no clause is added for this
                            // key.
                            if (isStartNumeric || isEndNumeric)
                            {
                                //Range operator on numeric fields
                                if (isRangeQuery != null && (isRangeQuery.FormatType == FormatType.Money || isRangeQuery.FormatType == FormatType.Number) || termKey == "price" || termKey == "grossprice")
                                {
                                    var fieldName = termKey;
                                    // NumericRangeQuery matches the NumericField encoding the
                                    // indexer uses for price, grossprice and number or money
                                    // attributes; both bounds are inclusive, so start 100 and end
                                    // 200 match 100 and 200.
                                    var rangeQuery = NumericRangeQuery.NewDoubleRange(fieldName, isStartNumeric ? (double?)outStart : null, isEndNumeric ? (double?)outEnd : null, true, true);
                                    booleanQuery.Add(rangeQuery, Occur.MUST);
                                    Logging.Log(LogContent.Important, "LuceneSearch::AddFiltersFromRequest Added term for " + key + ".", rangeQuery);
                                }
                                else
                                {
                                    //strings but with range. 
                                    var rangeQuery = new TermRangeQuery(termKey, start, end, true, true);
                                    // Reached only when a bound parses as a number but the facet
                                    // is not numeric; the raw strings are then compared as
                                    // inclusive term bounds.
                                    booleanQuery.Add(rangeQuery, Occur.MUST);
                                    Logging.Log(LogContent.Important, "LuceneSearch::AddFiltersFromRequest Added term for " + key + ".", rangeQuery);
                                }
                            }
                        }
                        else if (!key.EndsWith("_e"))
                        {
                            // Keys ending in "_e" never reach this branch; they are read by their
                            // "_s" partner.
                            var groupKey = key;
                            if (groupKey.Contains("["))
                            {
                                // For "filter_color[0]" the group key is "filter_color", and the
                                // value is read from that key rather than from the bracketed one.
                                groupKey = groupKey.Substring(0, groupKey.IndexOf('['));
                            }
                            var value = request[groupKey];
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                // "red|blue" on filter_color becomes a nested query of two
                                // optional terms on field "color", which is required as a whole,
                                // so either value matches.
                                if (value.IndexOf('|') > -1)
                                {
                                    //Multiple values. Valid options
                                    var multiQuery = new BooleanQuery();
                                    foreach (var val in value.Split('|'))
                                    {
                                        // Values are matched exactly and case-sensitively against
                                        // not-analyzed terms, without trimming.
                                        multiQuery.Add(new TermQuery(new Term(groupKey.Substring(FilterNumberOfChars), val)), Occur.SHOULD);
                                    }

                                    booleanQuery.Add(multiQuery, Occur.MUST);
                                }
                                else
                                {
                                    var termQuery = new TermQuery(new Term(groupKey.Substring(FilterNumberOfChars), value));
                                    booleanQuery.Add(termQuery, Occur.MUST);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Log(LogContent.Exception, e.Message, e.ToString(), Severity.Error, new StackFrame(0));
                }
            }

            return booleanQuery;
        }

        /// <summary>
        /// Removes every document from the index through the writer; any exception is swallowed.
        /// </summary>
        private void ClearLuceneIndex()
        {
            try
            {
                _indexWriter.DeleteAll();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns relevance order when no field is given. Any field name containing "price" is
        /// sorted as double, others as string, e.g. "grossprice" sorts numerically and "name"
        /// alphabetically; reverse flips the order.
        /// </summary>
        private static Sort CreateSortTerm(string sortfield, bool reverse)
        {
            var sort = Sort.RELEVANCE;
            var sortType = SortField.STRING;
            if (sortfield?.ToLower().Contains("price") == true)
            {
                sortType = SortField.DOUBLE;
            }

            if (!string.IsNullOrEmpty(sortfield))
            {
                sort = new Sort(new SortField(sortfield, sortType, reverse));
            }

            return sort;
        }

        /// <summary>
        /// Tries subfolders 0, 1, 2 and so on below the index root until one can be created and
        /// opened; any exception moves on to the next number. A leftover lock is released and a
        /// remaining write.lock file deleted so the new IndexWriter can open the folder. The loop
        /// only ends by returning.
        /// </summary>
        private FSDirectory CreateTempDirectory()
        {
            int i = 0;
            while (true)
            {
                try
                {
                    string name = Path.Combine(_luceneDir, i.ToString());

                    {
                        DirectoryInfo dirInfo = System.IO.Directory.CreateDirectory(name);

                        var dir = FSDirectory.Open(dirInfo);
                        if (IndexWriter.IsLocked(dir))
                        {
                            IndexWriter.Unlock(dir);
                        }

                        string lockFilePath = Path.Combine(name, "write.lock");
                        if (File.Exists(lockFilePath))
                            File.Delete(lockFilePath);

                        return dir;
                    }
                }
                catch (Exception)
                {
                    //Supress and loop again.
                }

                // Only reached after an exception, because every path through the try block
                // returns.
                i++;
            }
        }

        /// <summary>
        /// Builds one facet entry for a field from the ADV_SEARCH_FACETS attribute with that key;
        /// returns null when no attribute matches. Money and number facets return without values or
        /// counts and are filtered through numeric ranges in AddFiltersFromRequest instead. Errors
        /// are logged and returned inside the result with an empty value list.
        /// </summary>
        private FacetSearchResult FindFacets(string field, Query query, int argSortOrder)
        {
            try
            {
                using (var reader = _indexWriter.GetReader())
                {
                    // The faceted searcher is built over a new reader for this single field on
                    // every call.
                    var searcher = new SimpleFacetedSearch(reader, new[] { field });

                    ////Databinding from configuration
                    var module = eShopConfiguration.Modules["ADV_SEARCH_FACETS"] as Module;
                    WebAttribute wa;
                    if ((wa = module?.WebAttributes[field] as WebAttribute) == null)
                        return null;

                    if (wa.FormatType == FormatType.Money || wa.FormatType == FormatType.Number)
                    {
                        return new FacetSearchResult
                        {
                            Field = field,
                            Name = wa.Name,
                            FormatType = wa.FormatType,
                            SortOrder = argSortOrder
                        };
                    }

                    // Facet names that are blank after ToString are dropped, and only values with
                    // a positive hit count are kept.
                    var hits = searcher.Search(query, 10);

                    return new FacetSearchResult
                    {
                        Field = field,
                        Name = wa.Name,
                        TotalHitCount = hits.TotalHitCount,
                        FormatType = wa.FormatType,
                        SortOrder = argSortOrder,
                        Values = hits.HitsPerFacet.Where(x => x.HitCount > 0 && !string.IsNullOrWhiteSpace(x.Name?.ToString())).Select(x => new FacetSearchResultValue
                        {
                            Value = x.Name.ToString(),
                            HitCount = x.HitCount
                        }).Where(x => x.HitCount > 0).ToList()
                    };
                }
            }
            catch (Exception e)
            {
                Logging.LogError(Severity.Error, "Lucene::FindFacets - " + field + " - " + e.Message);
                return new FacetSearchResult() { Field = field, Error = e.Message, Values = new List<FacetSearchResultValue>() };
            }
        }

        /// <summary>
        /// Returns the stored value of the first hit when the query is sorted by the field as
        /// float, ascending or, with reverse, descending; null when nothing matches.
        /// </summary>
        private static string GetFieldMinMax(string field, Query query, IndexSearcher searcher, bool reverse)
        {
            var sort = new Sort(new SortField(field, SortField.FLOAT, reverse));
            var topDocs = searcher.Search(query, null, 1, sort);
            var maxScore = topDocs.ScoreDocs.FirstOrDefault();
            if (maxScore == null)
                return null;

            var doc = searcher.Doc(maxScore.Doc);
            var value = doc.Get(field);
            return value;
        }

        /// <summary>
        /// Returns the part after the first dot of KeyAttribute, e.g. "Article.Color" gives "Color"
        /// and "A.B.C" gives "B"; without a dot the key is returned whole, and an empty key falls
        /// back to Name.
        /// </summary>
        public string GetKeyAttribute(WebAttribute webAttribute)
        {
            if (string.IsNullOrEmpty(webAttribute.KeyAttribute))
            {
                return webAttribute.Name;
            }
            return webAttribute.KeyAttribute.IndexOf('.') > -1 ? webAttribute.KeyAttribute.Split('.')[1] : webAttribute.KeyAttribute;
        }

        /// <summary>
        /// Collects index field names of enabled attributes in the given modules with the same dot
        /// rule as GetKeyAttribute but no fallback to Name; missing modules are skipped and
        /// duplicates are kept.
        /// </summary>
        private List<string> GetWebAttributeFields(params string[] fields)
        {
            var facetFields = new List<string>();

            foreach (var field in fields)
            {
                Module module = eShopConfiguration.Modules[field] as Module;
                if (module != null)
                {
                    foreach (WebAttribute webAttribute in module.WebAttributes)
                    {
                        if (webAttribute.Enabled)
                        {
                            facetFields.Add(webAttribute.KeyAttribute.IndexOf('.') > -1 ? webAttribute.KeyAttribute.Split('.')[1] : webAttribute.KeyAttribute);
                        }
                    }
                }
            }

            return facetFields;
        }

        /// <summary>
        /// Returns enabled attributes of the named modules in module and attribute order; missing
        /// modules and modules with no attributes are skipped.
        /// </summary>
        public List<WebAttribute> GetWebAttributes(params string[] modules)
        {
            var list = new List<WebAttribute>();

            foreach (var module1 in modules)
            {
                var module = eShopConfiguration.Modules[module1] as Module;
                if (module?.WebAttributes == null || module.WebAttributes.Count == 0)
                    continue;

                foreach (WebAttribute webAttribute in module.WebAttributes)
                {
                    if (webAttribute.Enabled)
                    {
                        list.Add(webAttribute);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Gives replacement characters for Å, Æ and Ø in either case; Æ becomes the two letters
        /// "ae". Returns false with a null result for every other character.
        /// </summary>
        private static bool IsConvertableChar(char c,
            out char[] result)
        {
            switch (c)
            {
                case 'Å':
                case 'å':
                    //Let the search stack handle the conversion from UTF8 to 7 bit Ascii
                    result = new char[] { 'a' };
                    break;

                case 'Æ':
                case 'æ':

                    result = new char[] { 'a', 'e' };
                    break;
                case 'Ø':
                case 'ø':
                    result = new char[] { 'o' };
                    break;
                default:
                    result = null;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the trimmed text; on a syntax error it retries once with all special characters
        /// escaped, and an error from that second parse propagates.
        /// </summary>
        private Query ParseQuery(string searchQuery, QueryParser parser)
        {
            try
            {
                return parser.Parse(searchQuery.Trim());
            }
            catch (ParseException)
            {
                return parser.Parse(QueryParser.Escape(searchQuery.Trim()));
            }
        }

        /// <summary>
        /// Decomposes the text with FormD, drops combining marks, maps the characters handled by
        /// IsConvertableChar, then recomposes. For example "café" becomes "cafe", and "Ærø" becomes
        /// "aero" because Æ and Ø have no decomposition and go through the switch.
        /// </summary>
        private static string RemoveDiacritics(string stIn)
        {
            string stFormD = stIn.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            foreach (char ch in stFormD)
            {
                char[] result;
                if (IsConvertableChar(ch, out result))
                {
                    sb.Append(result);
                }
                else if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }

            return (sb.ToString().Normalize(NormalizationForm.FormC));
        }

        /// <summary>
        /// Waits in 10-second steps until a client exists, then runs a full index update, records
        /// LastUpdate and waits 30 minutes, repeating until cancelled. Errors from one update are
        /// logged and the loop continues; a cancelled delay throws, which the outer catch logs as
        /// an error and which ends the loop.
        /// </summary>
        private async Task RunUpdate(CancellationToken cancellationToken)
        {
            try
            {
                while (eShopClient == null && !cancellationToken.IsCancellationRequested)
                {
                    Logging.Log(LogContent.Important, "LuceneSearch:UpdateCompleteLuceneIndexFromEvvilix Not ready yet. Retrying in 10 seconds.");
                    await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                }

                while (!cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        Logging.Log(LogContent.Important, "LuceneSearch::RunUpdate Started", $"Previous update was at {LastUpdate}");
                        UpdateCompleteLuceneIndexFromEvvilix(cancellationToken);
                        // Set even when the update returned early or logged its own failure, since
                        // UpdateCompleteLuceneIndexFromEvvilix catches its exceptions itself.
                        LastUpdate = DateTime.Now;
                    }
                    catch (Exception exception)
                    {
                        Logging.Log(LogContent.Exception, "LuceneSearch::RunUpdate Error " + (exception.InnerException?.Message ?? exception.Message), exception.InnerException?.ToString() ?? exception.ToString());
                    }

                    Logging.Log(LogContent.Important, "LuceneSearch::RunUpdate Done");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    await Task.Delay(TimeSpan.FromMinutes(30), cancellationToken);
                }
            }
            catch (Exception e)
            {
                Logging.LogError(Severity.Error, "Lucene::Error " + e.Message);
            }
        }

        /// <summary>
        /// The result has the form prefix + "." + internalServiceName; a client type name shorter
        /// than eight characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string _GetErpService(eShopConfiguration configuration, string internalServiceName)
        {
            // Drops the "Galbemex" prefix of the client type name to get the ERP service prefix,
            // e.g. GalbemexGlobal gives "Global".
            var erpClientType = configuration.GeneralConfiguration.ClientType.ToString().Substring(8);
            return erpClientType + '.' + internalServiceName;
        }

        /// <summary>
        /// Asks the ERP for prices of all given articles in one GetPrice request with a 600000 ms,
        /// ten-minute, timeout and returns the "PriceList" dictionary from the reply; null input or
        /// no reply gives null.
        /// </summary>
        public static Dictionary<string, ArticlePrice> GetAgreedPrice(eShopClient client, eShopConfiguration configuration, Dictionary<string, ArticlePrice> input)
        {
            if (input != null)
            {
                var message = new MessageBody
                {
                    ["PriceList"] = input,
                    ["Method"] = PriceCalculationMethod.Price
                };
                var response = client.SendRequestMessage(message, _GetErpService(configuration, "Article"), "GetPrice", 600000);
                return response?.Body["PriceList"] as Dictionary<string, ArticlePrice>;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the index from a complete article fetch. Every article with a number is deleted
        /// and re-added under the new version stamp, then all article documents with another stamp
        /// are deleted and the index optimized, which removes articles missing from this fetch.
        /// Ready becomes true only when this whole pass finishes; a cancelled run or a failed fetch
        /// returns before the cleanup and leaves Ready unchanged.
        /// </summary>
        private void UpdateCompleteLuceneIndexFromEvvilix(CancellationToken cancellationToken = default)
        {
            var buildWatch = Stopwatch.StartNew();
            try
            {
                // Incremented before the fetch, so a run that fails or returns early still uses up
                // a version number.
                _luceneVersion++;
                var isCometClient = eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness;
                using (var allProducts = GetAllProducts())
                {
                    if (allProducts == null)
                        return;

                    // totalCount and articleCount hold the same row count; rows without a number
                    // still count in it, so the logged percentage can stop below 100.
                    var totalCount = allProducts.Rows.Count;
                    Logging.Log(LogContent.Important, $"Updating {totalCount} articles.");
                    IsFirstRun = true;
                    allProducts.CaseSensitive = false;

                    // Attributes from five modules decide which columns are copied into the index;
                    // an attribute enabled in several of these modules appears once per module.
                    var fields = GetWebAttributes("ARTICLE", "ARTICLE_INFO", "ARTICLELIST", "ADV_SEARCH_FACETS", "ADV_SEARCH");

                    //log these webattributes as a string
                    Logging.Log(LogContent.Important, "Lucene.net Fields: " + string.Join(",", fields.Select(x => $"{x.Name} {GetKeyAttribute(x)} ({x.FormatType}, {(x.Sortable == true ? "sortable" : "")})")));

                    //get product group items
                    var productGroupItems = eShopConfiguration.ProductGroup.GetAllProductGroupItems().Where(x => x.Enabled).ToList();
                    // productGroupIds holds the Id of each enabled group and is checked below
                    // before a category value is looked up.
                    var productGroupIds = productGroupItems.Select(x => x.Id).ToList();
                    var articleCount = allProducts.Rows.Count;
                    int articleIndex = 0;
                    int lastPercentLogged = 0;
                    Dictionary<string, ArticlePrice> agreedPrices = null;
                    // A positive customerNo turns on per-customer pricing; otherwise both price
                    // fields are set to 0 for every article.
                    var customerNo = module.GetProperty("customerNo", 0);
                    if (customerNo > 0)
                    {
                        var priceMatchTimer = Stopwatch.StartNew();

                        // One price request entry per numbered row, keyed by article number; a
                        // repeated article number makes ToDictionary throw, which the outer catch
                        // logs and which ends the whole run.
                        var fetchPrices =
                        allProducts.Rows.Cast<DataRow>()
                            .Where(x => !string.IsNullOrEmpty(x["Number"].Convert<string>()))
                            .ToDictionary(x => x["Number"].Convert<string>(), x => new ArticlePrice(x["Number"].Convert<string>(), customerNo, 1));
                        agreedPrices = GetAgreedPrice(eShopClient, eShopClient.Configuration, fetchPrices);
                        priceMatchTimer.Stop();
                        Logging.LogInfo($"Lucene.net: Took {priceMatchTimer.Elapsed.TotalSeconds}s to fetch prices for {agreedPrices?.Keys.Count ?? 0} products.");
                    }
                    foreach (DataRow dataRow in allProducts.Rows)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        try
                        {
                            var number = dataRow["number"]?.ToString();
                            if (string.IsNullOrEmpty(number))
                            {
                                continue;
                            }

                            articleIndex++;
                            // Progress is logged at each multiple of 20 percent, once each: with
                            // 250 articles, article 50 gives 20 and is logged, article 51 also
                            // gives 20 and is not.
                            var percentDone = (int)((double)articleIndex / articleCount * 100);
                            if (percentDone > lastPercentLogged && percentDone % 20 == 0)
                            {
                                lastPercentLogged = percentDone;
                                Logging.LogInfo("Index update at {0}%. Current article is {1}. Current time spent: {2}s", percentDone, number, buildWatch.Elapsed.TotalSeconds);
                            }

                            // remove the document from the index (if exists) so that it can be added again
                            var term = new TermQuery(new Term("number", number));
                            // Deleting by the exact, not-analyzed number term before adding keeps
                            // one document per article number within a run.
                            _indexWriter.DeleteDocuments(term);

                            Document doc = new Document();

                            //fields for querying
                            doc.Add(new Field("number", number, Field.Store.YES, Field.Index.NOT_ANALYZED));
                            // Two analyzed, unstored copies of the number let queries on number_a
                            // or number_n match its tokens; the stored "number" field stays exact
                            // for deletion and lookup.
                            doc.Add(new Field("number_a", number, Field.Store.NO, Field.Index.ANALYZED));
                            doc.Add(new Field("number_n", number, Field.Store.NO, Field.Index.ANALYZED));

                            doc.Add(new Field("type", "article", Field.Store.YES, Field.Index.NOT_ANALYZED));
                            // The version stamp is indexed but not stored; the cleanup after the
                            // loop matches on it.
                            doc.Add(new Field("lucene_version", _luceneVersion.ToString(), Field.Store.NO, Field.Index.NOT_ANALYZED));

                            // Both price fields are indexed as stored numeric doubles, and set to
                            // 0 when no agreed price exists for this number.
                            var numericPrice = new NumericField("price", Field.Store.YES, true);
                            var numericGrossPrice = new NumericField("grossprice", Field.Store.YES, true);
                            ArticlePrice articlePrice;
                            if (customerNo > 0 && agreedPrices != null && agreedPrices.TryGetValue(number, out articlePrice))
                            {
                                numericPrice = numericPrice.SetDoubleValue(Convert.ToDouble(articlePrice.CustomerPrice));
                                numericGrossPrice = numericGrossPrice.SetDoubleValue(Convert.ToDouble(articlePrice.CustomerGrossPrice));
                            }
                            else
                            {
                                numericPrice = numericPrice.SetDoubleValue(Convert.ToDouble(0));
                                numericGrossPrice = numericGrossPrice.SetDoubleValue(Convert.ToDouble(0));
                            }

                            doc.Add(numericPrice);
                            doc.Add(numericGrossPrice);

                            // fields for display

                            //Each kategori
                            if (isCometClient)
                            {
                                // Reads category columns PrCatNo, PrCatNo2 up to PrCatNo6; for i
                                // equal to 1 the column has no suffix.
                                for (int i = 1; i <= 6; i++)
                                {
                                    try
                                    {
                                        var vbKeyColumn = $"PrCatNo{i}";
                                        if (i == 1)
                                            vbKeyColumn = "PrCatNo";
                                        // The cast throws for DBNull or non-integer values; the
                                        // catch below logs it and moves on to the next category
                                        // column.
                                        var catVal = (int)dataRow[vbKeyColumn];
                                        // Values of 0 or below and values not in the enabled group
                                        // list are skipped.
                                        if (catVal <= 0 || !productGroupIds.Contains(catVal))
                                        {
                                            continue;
                                        }

                                        var productGroupItem = productGroupItems.FirstOrDefault(x => x.ErpId == catVal);
                                        int count = 5; //Try five times.
                                        // Walks from the matched group up through its parents,
                                        // adding a group{Level} name field and a groupnumber field
                                        // for each, for at most five levels. For a level-3 group
                                        // this adds group3, group2 and group1 and stops when the
                                        // parent has level 0.
                                        while (productGroupItem != null && productGroupItem.Level > 0 && productGroupItem.Id > 0)
                                        {
                                            cancellationToken.ThrowIfCancellationRequested();
                                            var name = productGroupItem.Title?.Localized() ?? productGroupItem.Name ?? productGroupItem.ErpId.ToString();
                                            doc.Add(new Field($"group{productGroupItem.Level}", name, Field.Store.YES, Field.Index.NOT_ANALYZED));
                                            doc.Add(new Field($"groupnumber", productGroupItem.ErpId.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                            productGroupItem = productGroupItem.Parent;
                                            count--;
                                            if (productGroupItem == null || productGroupItem.Level <= 0 || count <= 0)
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.Log(LogContent.Exception, $"Search Unable to add vb group {i}", ex);
                                    }
                                }
                            }
                            else
                            {
                                //i910/other
                                try
                                {
                                    // Group numbers come from MainGroupNo, InterGroupNo and
                                    // SubGroupNo, with the intermediate and sub numbers shifted by
                                    // the configured offsets; for example InterGroupNo 4 with an
                                    // offset of 1000 is indexed as "1004". Zero values are left
                                    // out.
                                    var mainGroup = (int)dataRow["MainGroupNo"];
                                    var interGroup = (int)dataRow["InterGroupNo"] > 0 ? (int)dataRow["InterGroupNo"] + eShopConfiguration.ProductGroup.IntermediateGroupAdd : 0;
                                    var subGroup = (int)dataRow["SubGroupNo"] > 0 ? (int)dataRow["SubGroupNo"] + eShopConfiguration.ProductGroup.SubGroupAdd : 0; //returns 0 if not subgroup, so we need to leave out
                                    if (subGroup > 0)
                                        doc.Add(new Field("groupnumber", subGroup.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                    if (interGroup > 0)
                                        doc.Add(new Field("groupnumber", interGroup.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                    if (mainGroup > 0)
                                        doc.Add(new Field("groupnumber", mainGroup.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                }
                                catch (Exception e)
                                {
                                    Logging.Log(LogContent.Important, "Group " + e.ToString());
                                }
                            }

                            //add the rest of the attributes.
                            foreach (var attribute in fields)
                            {
                                // Each attribute's key, lowercased, becomes the field name.
                                string field = GetKeyAttribute(attribute)?.ToLower();
                                if (string.IsNullOrEmpty(field) || string.Equals(@"groupnumber", field, StringComparison.OrdinalIgnoreCase))
                                {
                                    //we skip field because it's handled by productcategories (where this concept is better understood)
                                    continue;
                                }

                                // The column is found by a trimmed, case-insensitive name match,
                                // so key "color" matches a column named "Color".
                                var attributeName = allProducts.Columns.Cast<DataColumn>().FirstOrDefault(x => string.Equals(x.ColumnName.Trim(), field?.Trim(), StringComparison.OrdinalIgnoreCase))?.ColumnName;
                                if (attributeName == null)
                                {
                                    //This is the key of the webattribute. It does not exist in the current dataset. 
                                    continue;
                                }

                                if (attribute.FormatType == FormatType.Number || attribute.FormatType == FormatType.Money)
                                {
                                    // Number and money attributes become stored numeric double
                                    // fields, converted with 0d as the default, so
                                    // NumericRangeQuery filters can match them.
                                    var numericField = new NumericField(field, Field.Store.YES, true).SetDoubleValue(dataRow[attributeName].Convert(0d));
                                    doc.Add(numericField);
                                }
                                else if (attribute.FormatType == FormatType.DefaultDate || attribute.FormatType == FormatType.FullDate)
                                {
                                    //Date
                                    var date = Convert.ToDateTime(dataRow[attributeName]);
                                    // Dates in 1970 or earlier are not indexed; later dates are
                                    // stored as DateTools strings at minute resolution for
                                    // FullDate and day resolution, yyyyMMdd, otherwise.
                                    if (date.Year > 1970)
                                    {
                                        var value = DateTools.DateToString(date, attribute.FormatType == FormatType.FullDate ? DateTools.Resolution.MINUTE : DateTools.Resolution.DAY);
                                        doc.Add(new Field(field, value, Field.Store.YES, Field.Index.NOT_ANALYZED));
                                    }
                                }
                                else if (string.Equals(field, "colors", StringComparison.OrdinalIgnoreCase) || string.Equals(field, "sizes", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Colors and sizes hold comma-separated lists; each trimmed,
                                    // non-blank item becomes its own unstored term, so "Red, Blue"
                                    // can be filtered by "Red" or by "Blue".
                                    var valuesOriginal = dataRow[attributeName]?.ToString();
                                    if (!string.IsNullOrWhiteSpace(valuesOriginal))
                                    {
                                        //csv
                                        var values = valuesOriginal.Split(',');
                                        Logging.Log(LogContent.Important, $"LuceneSearch::UpdateIndex CSV-field {field}. Value {dataRow[attributeName]}.");
                                        foreach (var value in values)
                                        {
                                            if (string.IsNullOrWhiteSpace(value))
                                                continue;
                                            doc.Add(new Field(field, value.Trim(), Field.Store.NO, Field.Index.NOT_ANALYZED));
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other format is stored and indexed as one exact,
                                    // not-analyzed term.
                                    doc.Add(new Field(field, dataRow[attributeName]?.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                                }

                                // Unless the attribute type is xml, its value is also added twice
                                // to the analyzed "keywords" field, once as is and once without
                                // diacritics, so free-text searches match either spelling.
                                if (!string.Equals(attribute.WebAttributeType, "xml", StringComparison.OrdinalIgnoreCase))
                                {
                                    doc.Add(new Field("keywords", dataRow[attributeName]?.ToString(), Field.Store.NO, Field.Index.ANALYZED));
                                    doc.Add(new Field("keywords", RemoveDiacritics(dataRow[attributeName]?.ToString()), Field.Store.NO, Field.Index.ANALYZED));
                                }
                            }

                            //if memoIndex is true, the product is indexed with the raw "memo"
                            if (MemoIndex)
                            {
                                try
                                {
                                    // Memo lookup needs an ERP file path; without one no has-memo
                                    // field is added.
                                    string erpPath = eShopConfiguration.GetErpFilePath();
                                    if (!string.IsNullOrEmpty(erpPath))
                                    {
                                        // The memo is looked up in order: memo/{number}.txt under
                                        // the ERP path through GetFile, the "Memo" file area by
                                        // article number through GetFusionFile, and for business
                                        // clients the file named in the noteNm column, first by
                                        // its name without extension and then as a path. The first
                                        // non-empty text is used.
                                        string memo = null;
                                        if (string.IsNullOrEmpty(memo))
                                        {
                                            string path = Path.Combine(erpPath, "memo", number + ".txt");
                                            var fileName = GetFile(path);
                                            if (!string.IsNullOrEmpty(fileName))
                                            {
                                                // HTML tags and entities are removed from the memo
                                                // text before it is indexed.
                                                memo = StripHtml(File.ReadAllText(fileName, Encoding.Default));
                                                Logging.Log(LogContent.Important, "LuceneSearch::UpdateCompleteLuceneIndexFromEvvilix - [" + number + "] Path = " + path + ".", HttpUtility.HtmlEncode(memo));
                                            }
                                        }

                                        if (string.IsNullOrEmpty(memo))
                                        {
                                            var fileName = GetFusionFile("Memo", number);
                                            if (!string.IsNullOrEmpty(fileName))
                                            {
                                                memo = StripHtml(File.ReadAllText(fileName, Encoding.Default));
                                                Logging.Log(LogContent.Important, "LuceneSearch::UpdateCompleteLuceneIndexFromEvvilix - [" + number + "] Path = Memo/" + number + ".", HttpUtility.HtmlEncode(memo));
                                            }
                                        }

                                        if (isCometClient && string.IsNullOrEmpty(memo))
                                        {
                                            var vbMemo = dataRow["noteNm"]?.ToString()?.Trim();
                                            if (!string.IsNullOrEmpty(vbMemo))
                                            {
                                                var vbMemoNameWithoutExt = Path.GetFileNameWithoutExtension(vbMemo);
                                                if (!string.IsNullOrEmpty(vbMemoNameWithoutExt))
                                                {
                                                    var fileName = GetFusionFile("Memo", vbMemoNameWithoutExt);
                                                    if (!string.IsNullOrEmpty(fileName))
                                                    {
                                                        memo = StripHtml(File.ReadAllText(fileName, Encoding.Default));
                                                    }
                                                }

                                                if (string.IsNullOrEmpty(memo))
                                                {
                                                    // A rooted noteNm is used as given; a relative one
                                                    // is looked up under the ERP memo folder.
                                                    string path = Path.IsPathRooted(vbMemo) ? vbMemo : Path.Combine(erpPath, "memo", vbMemo);
                                                    var fileName = GetFile(path);
                                                    if (!string.IsNullOrEmpty(fileName))
                                                    {
                                                        memo = StripHtml(File.ReadAllText(fileName, Encoding.Default));
                                                    }
                                                }
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(memo))
                                        {
                                            // The memo text is indexed but not stored; has-memo is
                                            // stored but not indexed, so it can only be read back
                                            // from a result document.
                                            doc.Add(new Field("memo", memo, Field.Store.NO, Field.Index.ANALYZED));
                                            doc.Add(new Field("has-memo", "1", Field.Store.YES, Field.Index.NO));
                                        }
                                        else
                                        {
                                            doc.Add(new Field("has-memo", "0", Field.Store.YES, Field.Index.NO));
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logging.Log(LogContent.Exception, $"Unable to index memo for {number}", e);
                                    // On failure the exception text is stored with the document,
                                    // which is still added below.
                                    doc.Add(new Field("memo-error", e.ToString(), Field.Store.YES, Field.Index.NO));
                                }
                            }
                            // A failure anywhere in this row is logged by the catch below and the
                            // loop goes on with the next row.
                            _indexWriter.AddDocument(doc);
                        }
                        catch (Exception e)
                        {
                            Logging.Log(LogContent.Exception, "Could not index product", e);
                        }
                    }
                }

                // Deletes every article document whose version stamp differs from this run's, that
                // is, each article not re-added now.
                var query = new BooleanQuery { { new TermQuery(new Term("type", "article")), Occur.MUST }, { new TermQuery(new Term("lucene_version", _luceneVersion.ToString())), Occur.MUST_NOT } };
                _indexWriter.DeleteDocuments(query);
                // Merges the index segments after the bulk delete and re-add.
                _indexWriter.Optimize();
                Ready = true;
            }
            catch (Exception e)
            {
                Logging.Log(LogContent.Exception, "LuceneSearch::UpdateCompleteLuceneIndexFromEvvilix failed. " + e.Message, e.ToString());
            }
            finally
            {
                // RamSizeInBytes divided by 1024 gives kilobytes, e.g. 2,097,152 bytes are logged
                // as 2048 kb. Runs after early returns too.
                var ramSize = _indexWriter.RamSizeInBytes() / 1024;
                Logging.LogInfo("LuceneSearch::UpdateCompleteLuceneIndexFromEvvilix Done after {0} seconds. Using {1} kb of memory", buildWatch.Elapsed.TotalSeconds, ramSize);
            }
        }

        /// <summary>
        /// Strips HTML from input string
        /// </summary>
        /// <param name="inputString">input string</param>
        /// <returns>a string free of Html tags</returns>
        /// <remarks>http://www.dotnetperls.com/remove-html-tags</remarks>
        public static string StripHtml(string inputString)
        {
            // Null or empty input gives an empty string.
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            // Any '&' triggers HTML decoding, so entities such as &amp; become their characters.
            if (inputString.IndexOf('&') > -1)
            {
                //string contains HTML encoded characters
                inputString = HttpUtility.HtmlDecode(inputString);
            }

            // "<br>" becomes a space before the other tags are removed without one, so "a<br>b"
            // gives "a b" while "a<p>b" gives "ab". Decoding first means encoded tags such as
            // "&lt;b&gt;" are removed as well.
            inputString = inputString.Replace("<br>", " ");
            inputString = Regex.Replace(inputString, HtmlTagPattern, string.Empty).Trim();
            inputString = inputString.Replace(Environment.NewLine, " ");
            // Collapses any run of whitespace, including tabs and other line breaks, to one space;
            // e.g. "one \r\n\t two" becomes "one two".
            inputString = Regex.Replace(inputString, @"\s+", " ");
            return inputString;
        }

        /// <summary>
        /// Requests one path from the eShop.Files service with a 10000 ms timeout and returns the
        /// Content of the first attachment when it is a string. No reply or an error code is
        /// logged; those cases and a reply without attachments give null.
        /// </summary>
        public string GetFile(string path)
        {
            var body = new MessageBody();
            body["Files"] = path;

            var msg = eShopClient.SendRequestMessage(body, "eShop.Files", "GetFiles", 10000);
            if (msg == null)
            {
                Logging.Log(LogContent.Response, string.Format("Couldn't retrieve the file: " + path), "No response from Application Server");
            }
            else if (msg.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Software, string.Format("Couldn't retrieve the file: " + path), string.Format("Fusion returned with Code: {0}, Message: {1}", msg.Head.ErrorCode, msg.Head.ErrorMessage));
            }
            else if (msg.Attachments != null && msg.Attachments.AttachmentCount > 0)
            {
                var fileAtt = (FileAttachment)msg.Attachments[0];
                var result = fileAtt.Content as string;

                return result;
            }

            return null;
        }

        /// <summary>
        /// Works like GetFile but addresses the repository from the client configuration, a file
        /// area and a document name.
        /// </summary>
        public string GetFusionFile(string fileArea, string documentName)
        {
            IMessageBody body = new MessageBody();
            var repos = eShopClient.Configuration.GeneralConfiguration.Repository;
            body["repository"] = repos;
            body["filearea"] = fileArea; //"Memo";
            body["files"] = documentName;

            IMessage response = eShopClient.SendRequestMessage(body, "Fusion.Files", "GetFiles", 10000);
            if (response == null)
            {
                Logging.Log(LogContent.Software, string.Format("Couldn't retrieve the file from Repository: {0}, FileArea: {1}, Document: {2}", repos, fileArea, documentName), "No response from Application Server");
            }
            else if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Software, string.Format("Couldn't retrieve the file from Repository: {0}, FileArea: {1}, Document: {2}.", repos, fileArea, documentName), string.Format("Fusion returned with Code: {0}, Message: {1}", response.Head.ErrorCode, response.Head.ErrorMessage));
            }
            else if (response.Attachments != null && response.Attachments.AttachmentCount > 0)
            {
                var fileAtt = (FileAttachment)response.Attachments[0];
                var result = fileAtt.Content as string;


                return result;
            }

            return null;
        }


        #endregion " Private Functions "

        /// <summary>
        /// Disposing only cancels the update loop through Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}

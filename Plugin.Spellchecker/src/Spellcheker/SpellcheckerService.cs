/*
 * Builds a word-frequency dictionary from the product catalogue in the constructor and corrects
 * single words against it by edit distance. The constructor fetches all articles through
 * ExecuteDataRequest and splits each row's Name and Number into tokens. It keeps lowercase tokens
 * longer than two characters that are not in the two built-in word lists. Correct returns known
 * words as they are; otherwise it looks for dictionary words one edit away, then two edits away,
 * and picks the one with the highest count. Edits produces the one-edit variants by running Edit
 * once per EditType on the thread pool and merging the results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.Spellcheker
{
    public interface ISpellCheckerService
    {
        Task<string> Correct(string word);
    }

    public class SpellCheckerService : ISpellCheckerService
    {
        /// <summary>
        /// Each list holds one word per line. The constructor merges both lists and lowercases each
        /// entry; the words are then kept out of the dictionary and also accepted as already
        /// correct.
        /// </summary>
        public const string StoppOrdNorske = "\r\nå\r\nalle\r\nandre\r\nat\r\nav\r\nbåde\r\nbåe\r\nbare\r\nbegge\r\nble\r\nblei\r\nbli\r\nblir\r\nblitt\r\nbort\r\nbra\r\nbruke\r\nda\r\ndå\r\nde\r\ndeg\r\ndei\r\ndeim\r\ndeira\r\ndeires\r\ndem\r\nden\r\ndenne\r\nder\r\ndere\r\nderes\r\ndet\r\ndette\r\ndi\r\ndin\r\ndisse\r\ndit\r\nditt\r\ndu\r\ndykk\r\ndykkar\r\neg\r\nein\r\neit\r\neitt\r\neller\r\nelles\r\nen\r\nene\r\neneste\r\nenhver\r\nenn\r\ner\r\net\r\nett\r\netter\r\nfå\r\nfor\r\nfør\r\nfordi\r\nforsøke\r\nførst\r\nfra\r\nfram\r\ngå\r\ngjorde\r\ngjøre\r\ngod\r\nha\r\nhadde\r\nhan\r\nhans\r\nhar\r\nhennar\r\nhenne\r\nhennes\r\nher\r\nhit\r\nhjå\r\nho\r\nhoe\r\nhonom\r\nhoss\r\nhossen\r\nhun\r\nhva\r\nhvem\r\nhver\r\nhvilke\r\nhvilken\r\nhvis\r\nhvor\r\nhvordan\r\nhvorfor\r\ni\r\nikke\r\nikkje\r\ningen\r\ningi\r\ninkje\r\ninn\r\ninnen\r\ninni\r\nja\r\njeg\r\nkan\r\nkom\r\nkorleis\r\nkorso\r\nkun\r\nkunne\r\nkva\r\nkvar\r\nkvarhelst\r\nkven\r\nkvi\r\nkvifor\r\nlage\r\nlang\r\nlik\r\nlike\r\nmå\r\nman\r\nmange\r\nmåte\r\nme\r\nmed\r\nmedan\r\nmeg\r\nmeget\r\nmellom\r\nmen\r\nmens\r\nmer\r\nmest\r\nmi\r\nmin\r\nmine\r\nmitt\r\nmot\r\nmye\r\nmykje\r\nnå\r\nnår\r\nned\r\nnei\r\nno\r\nnoe\r\nnoen\r\nnoka\r\nnoko\r\nnokon\r\nnokor\r\nnokre\r\nny\r\nog\r\nogså\r\nom\r\nopp\r\noss\r\nover\r\npå\r\nrett\r\nriktig\r\nså\r\nsamme\r\nsånn\r\nseg\r\nselv\r\nsi\r\nsia\r\nsidan\r\nsiden\r\nsin\r\nsine\r\nsist\r\nsitt\r\nsjøl\r\nskal\r\nskulle\r\nslik\r\nslutt\r\nso\r\nsom\r\nsomme\r\nsomt\r\nstart\r\nstille\r\ntid\r\ntil\r\ntilbake\r\num\r\nunder\r\nupp\r\nut\r\nuten\r\nvære\r\nvært\r\nvar\r\nvår\r\nvart\r\nvarte\r\nved\r\nverdi\r\nvere\r\nverte\r\nvi\r\nvil\r\nville\r\nvite\r\nvore\r\nvors\r\nvort\r\n";

        public const string StoppOrdEngelsk = "a\r\nabout\r\nabove\r\nacross\r\nafter\r\nagain\r\nagainst\r\nall\r\nalmost\r\nalone\r\nalong\r\nalready\r\nalso\r\nalthough\r\nalways\r\namong\r\nan\r\nand\r\nanother\r\nany\r\nanybody\r\nanyone\r\nanything\r\nanywhere\r\nare\r\narea\r\nareas\r\naround\r\nas\r\nask\r\nasked\r\nasking\r\nasks\r\nat\r\naway\r\nb\r\nback\r\nbacked\r\nbacking\r\nbacks\r\nbe\r\nbecame\r\nbecause\r\nbecome\r\nbecomes\r\nbeen\r\nbefore\r\nbegan\r\nbehind\r\nbeing\r\nbeings\r\nbest\r\nbetter\r\nbetween\r\nbig\r\nboth\r\nbut\r\nby\r\nc\r\ncame\r\ncan\r\ncannot\r\ncase\r\ncases\r\ncertain\r\ncertainly\r\nclear\r\nclearly\r\ncome\r\ncould\r\nd\r\ndid\r\ndiffer\r\ndifferent\r\ndifferently\r\ndo\r\ndoes\r\ndone\r\ndown\r\ndown\r\ndowned\r\ndowning\r\ndowns\r\nduring\r\ne\r\neach\r\nearly\r\neither\r\nend\r\nended\r\nending\r\nends\r\nenough\r\neven\r\nevenly\r\never\r\nevery\r\neverybody\r\neveryone\r\neverything\r\neverywhere\r\nf\r\nface\r\nfaces\r\nfact\r\nfacts\r\nfar\r\nfelt\r\nfew\r\nfind\r\nfinds\r\nfirst\r\nfor\r\nfour\r\nfrom\r\nfull\r\nfully\r\nfurther\r\nfurthered\r\nfurthering\r\nfurthers\r\ng\r\ngave\r\ngeneral\r\ngenerally\r\nget\r\ngets\r\ngive\r\ngiven\r\ngives\r\ngo\r\ngoing\r\ngood\r\ngoods\r\ngot\r\ngreat\r\ngreater\r\ngreatest\r\ngroup\r\ngrouped\r\ngrouping\r\ngroups\r\nh\r\nhad\r\nhas\r\nhave\r\nhaving\r\nhe\r\nher\r\nhere\r\nherself\r\nhigh\r\nhigh\r\nhigh\r\nhigher\r\nhighest\r\nhim\r\nhimself\r\nhis\r\nhow\r\nhowever\r\ni\r\nif\r\nimportant\r\nin\r\ninterest\r\ninterested\r\ninteresting\r\ninterests\r\ninto\r\nis\r\nit\r\nits\r\nitself\r\nj\r\njust\r\nk\r\nkeep\r\nkeeps\r\nkind\r\nknew\r\nknow\r\nknown\r\nknows\r\nl\r\nlarge\r\nlargely\r\nlast\r\nlater\r\nlatest\r\nleast\r\nless\r\nlet\r\nlets\r\nlike\r\nlikely\r\nlong\r\nlonger\r\nlongest\r\nm\r\nmade\r\nmake\r\nmaking\r\nman\r\nmany\r\nmay\r\nme\r\nmember\r\nmembers\r\nmen\r\nmight\r\nmore\r\nmost\r\nmostly\r\nmr\r\nmrs\r\nmuch\r\nmust\r\nmy\r\nmyself\r\nn\r\nnecessary\r\nneed\r\nneeded\r\nneeding\r\nneeds\r\nnever\r\nnew\r\nnew\r\nnewer\r\nnewest\r\nnext\r\nno\r\nnobody\r\nnon\r\nnoone\r\nnot\r\nnothing\r\nnow\r\nnowhere\r\nnumber\r\nnumbers\r\no\r\nof\r\noff\r\noften\r\nold\r\nolder\r\noldest\r\non\r\nonce\r\none\r\nonly\r\nopen\r\nopened\r\nopening\r\nopens\r\nor\r\norder\r\nordered\r\nordering\r\norders\r\nother\r\nothers\r\nour\r\nout\r\nover\r\np\r\npart\r\nparted\r\nparting\r\nparts\r\nper\r\nperhaps\r\nplace\r\nplaces\r\npoint\r\npointed\r\npointing\r\npoints\r\npossible\r\npresent\r\npresented\r\npresenting\r\npresents\r\nproblem\r\nproblems\r\nput\r\nputs\r\nq\r\nquite\r\nr\r\nrather\r\nreally\r\nright\r\nright\r\nroom\r\nrooms\r\ns\r\nsaid\r\nsame\r\nsaw\r\nsay\r\nsays\r\nsecond\r\nseconds\r\nsee\r\nseem\r\nseemed\r\nseeming\r\nseems\r\nsees\r\nseveral\r\nshall\r\nshe\r\nshould\r\nshow\r\nshowed\r\nshowing\r\nshows\r\nside\r\nsides\r\nsince\r\nsmall\r\nsmaller\r\nsmallest\r\nso\r\nsome\r\nsomebody\r\nsomeone\r\nsomething\r\nsomewhere\r\nstate\r\nstates\r\nstill\r\nstill\r\nsuch\r\nsure\r\nt\r\ntake\r\ntaken\r\nthan\r\nthat\r\nthe\r\ntheir\r\nthem\r\nthen\r\nthere\r\ntherefore\r\nthese\r\nthey\r\nthing\r\nthings\r\nthink\r\nthinks\r\nthis\r\nthose\r\nthough\r\nthought\r\nthoughts\r\nthree\r\nthrough\r\nthus\r\nto\r\ntoday\r\ntogether\r\ntoo\r\ntook\r\ntoward\r\nturn\r\nturned\r\nturning\r\nturns\r\ntwo\r\nu\r\nunder\r\nuntil\r\nup\r\nupon\r\nus\r\nuse\r\nused\r\nuses\r\nv\r\nvery\r\nw\r\nwant\r\nwanted\r\nwanting\r\nwants\r\nwas\r\nway\r\nways\r\nwe\r\nwell\r\nwells\r\nwent\r\nwere\r\nwhat\r\nwhen\r\nwhere\r\nwhether\r\nwhich\r\nwhile\r\nwho\r\nwhole\r\nwhose\r\nwhy\r\nwill\r\nwith\r\nwithin\r\nwithout\r\nwork\r\nworked\r\nworking\r\nworks\r\nwould\r\nx\r\ny\r\nyear\r\nyears\r\nyet\r\nyou\r\nyoung\r\nyounger\r\nyoungest\r\nyour\r\nyours\r\nz";
        /// <summary>
        /// Used by replaces and inserts: 26 Latin letters, six accented letters and ten digits, 42
        /// characters in all. A word of n characters therefore yields up to 84n such variants.
        /// </summary>
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyzæøåöäü0123456789";
        /// <summary>
        /// Matches when the string holds at least one non-whitespace character; after Trim this
        /// rejects only empty tokens.
        /// </summary>
        private static readonly Regex WordRegex = new Regex(@"[\S]+", RegexOptions.Compiled);
        private readonly eShopClient eShopClient;
        /// <summary>
        /// Maps each lowercase word to the number of distinct raw tokens that lowercased to it. For
        /// example, "Drill" and "drill" in the catalogue give drill a count of 2. Correct ranks
        /// candidates by this count.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _dictionary = new ConcurrentDictionary<string, int>();
        private readonly HashSet<string> _stoppOrd = new HashSet<string>();
        /// <summary>
        /// Length of the longest dictionary word, or 0 when the dictionary is empty; Correct uses
        /// it to skip words and edits that cannot reach any entry.
        /// </summary>
        private readonly int _maxWordLength;

        /// <summary>
        /// Runs the catalogue request synchronously, so creating the service waits for it. If the
        /// request fails or returns no rows, the dictionary stays empty, and Correct then returns
        /// every word lowercased but otherwise unchanged.
        /// </summary>
        public SpellCheckerService(eShopClientAccessor eShopClientAccessor)
        {
            eShopClient = eShopClientAccessor.eShopClient;
            // Empty entries are dropped, so the leading line break of the first list and the
            // joining Environment.NewLine add no empty word.
            foreach (var w in (StoppOrdNorske + Environment.NewLine + StoppOrdEngelsk).Split(new[] { Environment.NewLine, " " }, StringSplitOptions.RemoveEmptyEntries))
            {
                _stoppOrd.Add(w.ToLower());
            }
            var articles = GetAllProducts();
            // Collecting tokens in a set first means each exact spelling counts once, however many
            // products contain it.
            var dic = new HashSet<string>();
            if (articles != null && articles.Rows.Count > 0)
            {
                foreach (var row in articles.Rows.OfType<DataRow>())
                {
                    // Name and Number are joined with a space and split on single spaces, so the
                    // words of a name and the article number all become tokens.
                    foreach (var item in $"{row["Name"].Convert<string>()} {row["Number"].Convert<string>()}".Split(' '))
                    {
                        dic.Add(item);
                    }
                }
            }

            foreach (var word in dic)
            {
                var tmp = word.Trim().ToLowerInvariant();
                if (WordRegex.IsMatch(tmp))
                {
                    // Tokens of one or two characters and listed words are left out, so they never
                    // become correction targets.
                    if (tmp.Length > 2 && !_stoppOrd.Contains(tmp))
                    {
                        // TryGetValue leaves count at 0 for a new word, so the first occurrence
                        // stores 1.
                        _dictionary.TryGetValue(tmp, out var count);
                        _dictionary[tmp] = count + 1;
                    }
                }
            }

            // DefaultIfEmpty keeps Max from throwing when no token passed the filters.
            _maxWordLength = _dictionary.Keys.Select(k => k.Length).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// Returns the article table or null. Any exception is logged and turned into null, so the
        /// constructor still completes.
        /// </summary>
        private DataTable GetAllProducts()
        {
            try
            {
                var body = new MessageBody();
                // The client type selects which service name receives GetArticles; both calls send
                // an empty body with a timeout value of 120,000.
                if (eShopClient.Configuration.GeneralConfiguration.ClientType == Evvilix.eShop.Lib.Configuration.ErpClientType.GalbemexBusiness)
                {
                    return ExecuteDataRequest(
                        body,
                        "Business.Article",
                        "GetArticles",
                        120 * 1000);
                }

                return ExecuteDataRequest(
                    body,
                    "Global.Article",
                    "GetArticles",
                    120 * 1000);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "Spellchecker Error " + ex.Message, ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Sends one request and returns the DataTable stored under the response body's Data key.
        /// It returns null when there is no response, when the header carries a nonzero error code,
        /// or when Data is missing or not a DataTable.
        /// </summary>
        public DataTable ExecuteDataRequest(
            IMessageBody body,
            string service,
            string method,
            int timeout,
            int? startRecord = null,
            int? maxRecords = null)
        {
            // A null body is replaced so the optional paging keys below can still be set.
            if (body == null)
            {
                body = new MessageBody();
            }
            if (startRecord.HasValue)
            {
                body["StartRecord"] = startRecord.Value;
            }
            if (maxRecords.HasValue)
            {
                body["MaxRecords"] = maxRecords.Value;
            }

            // The response is disposed when the block ends, so the table is read out before
            // returning.
            using (var response = eShopClient.SendRequestMessage(body, service, method, timeout))
            {
                if (response == null)
                {
                    Logging.Log(LogContent.Warning, "No response from " + service + "." + method);
                    return null;
                }
                if (response.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Warning, "Error received from " + service + "." + method + ", error code: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                    return null;
                }
                return response.Body?["Data"] as DataTable;
            }
        }

        /// <summary>
        /// Selects which one-edit transformation Edit applies to every split of a word.
        /// </summary>
        private enum EditType
        {
            Deletes,
            Transposes,
            Replaces,
            Inserts
        }

        /// <summary>
        /// Listed words count as correct even though they are not in _dictionary. The word must
        /// already be lowercase, since both sets hold lowercase entries.
        /// </summary>
        private bool IsKnownWord(string word)
        {
            return _stoppOrd.Contains(word) || _dictionary.TryGetValue(word, out _);
        }

        /// <summary>
        /// Returns null, empty or whitespace input unchanged and every other word lowercased. The
        /// result is either the word itself or the highest-count dictionary word one edit away, or
        /// failing that two edits away. For example, if only "drill" is stored, "drll" becomes
        /// "drill" through an insert.
        /// </summary>
        public async Task<string> Correct(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
            {
                return word;
            }

            // Lowercasing first matches the lowercase keys and listed words, and it also means the
            // returned word is lowercase even when nothing is corrected.
            word = word.ToLowerInvariant();

            if (IsKnownWord(word))
            {
                return word;
            }

            // A word more than two characters longer than every dictionary word has no candidate within two edits.
            if (word.Length > _maxWordLength + 2)
            {
                return word;
            }

            // The list can repeat a string produced by more than one edit type; the ContainsKey
            // check below absorbs these repeats.
            var edits = await Edits(word);
            var candidates = new Dictionary<string, int>();

            foreach (var item in edits)
                if (_dictionary.TryGetValue(item, out var value))
                    if (!candidates.ContainsKey(item))
                        candidates.Add(item, value);

            // Highest count wins; among equal counts, the order in which candidates are enumerated
            // decides.
            if (candidates.Count > 0)
                return candidates.OrderByDescending(x => x.Value).First().Key;

            // Candidates is still empty here, so only words two edits away are collected. Edits
            // longer than _maxWordLength + 1 are skipped, because one more edit shortens a word by
            // at most one character. Every remaining edit is expanded concurrently; for a
            // five-letter word that is up to 5 + 4 + 210 + 210 = 429 Edits calls.
            foreach (var item in (await Task.WhenAll(edits.Where(e => e.Length <= _maxWordLength + 1).Select(item => Edits(item)))).SelectMany(x => x))
                if (_dictionary.TryGetValue(item, out var value))
                    if (!candidates.ContainsKey(item))
                        candidates.Add(item, value);

            // With no candidate at either distance, the lowercased word is returned.
            return candidates.Count > 0 ? candidates.OrderByDescending(x => x.Value).First().Key : word;
        }

        /// <summary>
        /// Runs on the thread pool and returns the distinct strings that one edit type yields over
        /// all splits. Item1 is the prefix before the edit position and Item2 is the rest of the
        /// word.
        /// </summary>
        private Task<HashSet<string>> Edit(Tuple<string, string>[] splits, EditType editType)
        {
            return Task.Run(() =>
            {
                var result = new HashSet<string>();
                foreach (var split in splits)
                {
                    // Every edit acts at the start of the suffix, so an empty suffix yields
                    // nothing.
                    if (string.IsNullOrEmpty(split.Item2)) { continue; }
                    switch (editType)
                    {
                        case EditType.Deletes:
                            // For "cat" split as ("c","at"), this gives "ct".
                            result.Add(split.Item1 + split.Item2.Substring(1));
                            break;

                        case EditType.Transposes:
                            // Needs two characters after the split point; for "cat" split as
                            // ("c","at"), this gives "cta".
                            if (split.Item2.Length > 1)
                            {
                                result.Add(split.Item1 + split.Item2[1].ToString() + split.Item2[0].ToString() + split.Item2.Substring(2));
                            }
                            break;

                        case EditType.Replaces:
                            // Replacing with every alphabet character also reproduces the word
                            // itself when the replaced character is among them.
                            foreach (var item in Alphabet)
                            {
                                result.Add(split.Item1 + item.ToString() + split.Item2.Substring(1));
                            }
                            break;

                        case EditType.Inserts:
                            // Each character is placed in front of the suffix, so for a split at i
                            // the new character lands at position i.
                            foreach (var item in Alphabet)
                            {
                                result.Add(split.Item1 + item.ToString() + split.Item2);
                            }
                            break;

                        default:
                            break;
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Splits take prefix lengths 0 to Length - 1, so every suffix holds at least one character
        /// and inserts go before an existing character, never after the last one. An empty word
        /// yields no splits and an empty list.
        /// </summary>
        private async Task<List<string>> Edits(string word)
        {
            var splits = Enumerable.Range(0, word.Length).Select(i => new Tuple<string, string>(word.Substring(0, i), word.Substring(i))).ToArray();

            var tasks = new[]
            {
                Edit(splits, EditType.Deletes),
                Edit(splits, EditType.Transposes),
                Edit(splits, EditType.Replaces),
                Edit(splits, EditType.Inserts)
            };

            // The four edit types run in parallel. Their sets are concatenated in Deletes,
            // Transposes, Replaces, Inserts order without removing repeats across types, so for
            // "cat" the list holds at most 3 + 2 + 126 + 126 = 257 strings.
            var results = await Task.WhenAll(tasks);
            return results.SelectMany(x => x).ToList();
        }
    }
}

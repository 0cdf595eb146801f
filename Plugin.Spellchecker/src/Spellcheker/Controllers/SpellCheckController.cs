/*
 * Serves GET requests on the spellchecker route and answers with JSON holding the corrected query
 * and whether it differs from the input. The query is split on single spaces, and each word is
 * corrected in turn through the injected ISpellCheckerService.
 */
using System;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Plugin.Spellcheker.Controllers
{
    public class SpellCheckController : Controller
    {
        private readonly ISpellCheckerService spellCheckerService;

        public SpellCheckController(ISpellCheckerService spellCheckerService)
        {
            this.spellCheckerService = spellCheckerService;
        }

        [Route("spellchecker")]
        public async Task<ActionResult> Correct(string query)
        {
            var builder = new System.Text.StringBuilder();
            foreach (var word in query.Split(' '))
            {
                builder.AppendFormat("{0} ", await spellCheckerService.Correct(word));
            }

            var correctedQuery = builder.ToString().Trim();
            // The service lowercases words, so this comparison ignores case. A change of case
            // alone, such as "Drill" becoming "drill", does not count as a change, and
            // correctedQuery is sent as null.
            var changed = !string.Equals(query, correctedQuery, System.StringComparison.OrdinalIgnoreCase);

            return Json(new { correctedQuery = changed ? correctedQuery : null, changed }, JsonRequestBehavior.AllowGet);
        }
    }
}

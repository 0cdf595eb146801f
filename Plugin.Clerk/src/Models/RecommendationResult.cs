/*
 * Parsed recommendations response. With status "ok", result lists article numbers; otherwise type
 * and message describe the failure and are logged.
 */
using System.Collections.Generic;

namespace Plugin.Clerk.Models
{
    public class RecommendationResult
    {
        public string status { get; set; }
        public List<string> result { get; set; }

        public string type { get; set; }

        public string message { get; set; }
    }
}

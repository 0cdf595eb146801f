/*
 * Data sent to Trustpilot's createInvitation call; property names become the JSON keys unchanged
 * when serialized.
 */
using System.Collections.Generic;

namespace Plugin.Trustpilot
{
    public class TrustpilotInvitation
    {
        public string recipientEmail { get; set; }
        public string recipientName { get; set; }
        public string referenceId { get; set; }
        public string source { get; set; }
        /// <summary>
        /// Starts as an empty list, so an invitation with no matched articles serializes with an
        /// empty products array instead of null.
        /// </summary>
        public List<Product> products { get; set; } = new List<Product>();
    }
}

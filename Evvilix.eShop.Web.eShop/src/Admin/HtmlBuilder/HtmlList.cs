/*
 * Builds ordered, unordered and definition list markup as strings. Array overloads wrap each entry
 * with the matching item builder, join the results and hand the combined markup to a string
 * overload. The string overload then calls a full overload with null id, class and extra
 * attributes. The ordered, unordered and item builders fall back to a self-closing tag when their
 * content is null or empty. The definition-list builders return an empty string instead, so blank
 * titles and entries disappear, and a definition list with nothing left is not emitted at all.
 */
using System.Text;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// Holds only static builders and no instance state, so its methods can be called in any order.
    /// </summary>
    public class HtmlList
    {
        /// <summary>
        /// Each array entry is wrapped by BuildListItem before the joined text becomes the ol
        /// content; a null entry becomes an empty, self-closing li.
        /// </summary>
        public static string BuildOrderedList(string[] listItems)
        {
            var sb = new StringBuilder();
            foreach (var listItem in listItems)
            {
                sb.Append(BuildListItem(listItem));
            }

            return BuildOrderedList(sb.ToString());
        }

        public static string BuildOrderedList(string innerContent)
        {
            return BuildOrderedList(null, null, innerContent, null);
        }

        /// <summary>
        /// With items ["a","b"] the content is the two li elements, and the result is "&lt;ol", the
        /// attribute text, "&gt;", both items, then "&lt;/ol&gt;"; an empty array gives empty
        /// content and a self-closing ol.
        /// </summary>
        public static string BuildOrderedList(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<ol");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</ol>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same as the array form of BuildOrderedList, but the joined li elements are wrapped in
        /// ul.
        /// </summary>
        public static string BuildUnorderedList(string[] listItems)
        {
            var sb = new StringBuilder();
            foreach (var listItem in listItems)
            {
                sb.Append(BuildListItem(listItem));
            }

            return BuildUnorderedList(sb.ToString());
        }

        /// <summary>
        /// Shortcut with null id, class and extra attributes around ready-made item markup.
        /// </summary>
        public static string BuildUnorderedList(string innerContent)
        {
            return BuildUnorderedList(null, null, innerContent, null);
        }

        /// <summary>
        /// Same shape as the full ordered-list builder with the ul tag name; null or empty content
        /// gives a self-closing ul.
        /// </summary>
        public static string BuildUnorderedList(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<ul");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</ul>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Item without id, class or extra attributes.
        /// </summary>
        public static string BuildListItem(string innerContent)
        {
            return BuildListItem(null, null, innerContent, null);
        }

        /// <summary>
        /// Empty content produces a self-closing li rather than an empty pair of tags.
        /// </summary>
        public static string BuildListItem(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<li");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</li>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds the title first, then one dd per entry; the builders below drop a null or empty
        /// title and null or empty entries. For title "" and entries ["", "x"], only the dd for x
        /// remains.
        /// </summary>
        public static string BuildDefList(string listTitle, string[] listItems)
        {
            var sb = new StringBuilder();
            sb.Append(BuildDefTitle(listTitle));
            foreach (var listItem in listItems)
            {
                sb.Append(BuildDefData(listItem));
            }

            return BuildDefList(sb.ToString());
        }

        /// <summary>
        /// Shortcut with null id, class and extra attributes around ready-made dt/dd markup.
        /// </summary>
        public static string BuildDefList(string innerContent)
        {
            return BuildDefList(null, null, innerContent, null);
        }

        /// <summary>
        /// Unlike the other list builders, null or empty content returns an empty string instead of
        /// a tag, so a definition list with nothing usable produces no markup.
        /// </summary>
        public static string BuildDefList(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { return ""; }
            if (innerContent.Length == 0) { return ""; }

            var sb = new StringBuilder();
            sb.Append("<dl");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</dl>");

            return sb.ToString();
        }

        public static string BuildDefTitle(string innerContent)
        {
            return BuildDefTitle(null, null, innerContent, null);
        }

        /// <summary>
        /// Returns an empty string for null or empty content, which is how BuildDefList drops a
        /// missing title.
        /// </summary>
        public static string BuildDefTitle(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { return ""; }
            if (innerContent.Length == 0) { return ""; }

            var sb = new StringBuilder();
            sb.Append("<dt");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</dt>");

            return sb.ToString();
        }

        public static string BuildDefData(string innerContent)
        {
            return BuildDefData(null, null, innerContent, null);
        }

        /// <summary>
        /// Returns an empty string for null or empty content, so blank entries leave no dd in the
        /// list.
        /// </summary>
        public static string BuildDefData(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { return ""; }
            if (innerContent.Length == 0) { return ""; }

            var sb = new StringBuilder();
            sb.Append("<dd");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</dd>");

            return sb.ToString();
        }
    }
}

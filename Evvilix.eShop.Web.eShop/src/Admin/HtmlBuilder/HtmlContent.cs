/*
 * Builds HTML markup strings for anchors, paragraphs, images and h1 to h5 headings by appending
 * pieces to a StringBuilder. Each element has a short overload that passes null for id, class and
 * extra attributes to a full overload. The full overload opens the tag and appends id, class and
 * any element-specific attributes. It then adds the extra name/value pairs through HtmlTag and
 * closes the tag. Non-empty content goes between an opening and a closing tag, while null or empty
 * content produces a self-closing form. Content is appended exactly as given, with no encoding in
 * this class.
 */
using System.Text;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// 提供基本的HTML内容建構類別
    /// </summary>
    public class HtmlContent
    {
        /// <summary>
        /// Shortcut for a plain link: id, class and extra attributes are all passed as null, so
        /// only href and the content shape the result.
        /// </summary>
        public static string BuildAnchor(string href, string innerContent)
        {
            return BuildAnchor(null, null, href, innerContent, null);
        }

        /// <summary>
        /// Attributes are appended in a fixed order: id, class, href, then the extra pairs, so the
        /// same inputs always give the same text. For example, href "/a" with content "Home" gives
        /// "&lt;a", the attribute text HtmlTag returns for each pair, then "&gt;Home&lt;/a&gt;".
        /// </summary>
        public static string BuildAnchor(string Id, string cssClass, string href, string innerContent, string[,] extraProperties)
        {
            // Null content is turned into an empty string so the Length test below cannot fail;
            // null and empty content then both take the self-closing branch.
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<a");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("href", href));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            // Only non-empty content gets a separate closing tag; empty content ends the tag with
            // " />" instead.
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</a>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }
        /// <summary>
        /// Shortcut for a p element with content only; id, class and extra attributes are passed as
        /// null.
        /// </summary>
        public static string BuildParam(string innerContent)
        {
            return BuildParam(null, null, innerContent, null);
        }

        /// <summary>
        /// Same shape as the full BuildAnchor without href: id, class and extra attributes, then
        /// either the content followed by &lt;/p&gt;, or a self-closing end.
        /// </summary>
        public static string BuildParam(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<p");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</p>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut that sets only src and title on an img element.
        /// </summary>
        public static string BuildImg(string src, string imgTitle)
        {
            return BuildImg(null, null, src, imgTitle, null);
        }

        /// <summary>
        /// An img never gets content, so the tag always closes with " /&gt;" after src, title and
        /// the extra attributes.
        /// </summary>
        public static string BuildImg(string Id, string cssClass, string src, string imgTitle, string[,] extraProperties)
        {
            // An empty src returns an empty string instead of a tag, so an image with no source
            // adds nothing to the surrounding markup.
            if (src.Length == 0) { return ""; }

            var sb = new StringBuilder();
            sb.Append("<img");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("src", src));
            sb.Append(HtmlTag.BuildTagProperty("title", imgTitle));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(" />");

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut for an h1 with content only; the other parts are null.
        /// </summary>
        public static string BuildHeader1(string innerContent)
        {
            return BuildHeader1(null, null, innerContent, null);
        }

        /// <summary>
        /// The heading builders for h1 to h5 share one pattern and differ only in the tag name
        /// written at the start and at the end, so keeping them alike needs the same edit in each
        /// of the five.
        /// </summary>
        public static string BuildHeader1(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<h1");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            // With content "Orders" and nothing else, the result is "<h1", the attribute text
            // HtmlTag returns for the null values, then ">Orders</h1>"; an empty title gives a
            // self-closing h1.
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</h1>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut for an h2 with content only.
        /// </summary>
        public static string BuildHeader2(string innerContent)
        {
            return BuildHeader2(null, null, innerContent, null);
        }

        /// <summary>
        /// Same pattern as BuildHeader1 with the h2 tag name.
        /// </summary>
        public static string BuildHeader2(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<h2");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</h2>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut for an h3 with content only.
        /// </summary>
        public static string BuildHeader3(string innerContent)
        {
            return BuildHeader3(null, null, innerContent, null);
        }

        /// <summary>
        /// Same pattern as BuildHeader1 with the h3 tag name.
        /// </summary>
        public static string BuildHeader3(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<h3");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</h3>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut for an h4 with content only.
        /// </summary>
        public static string BuildHeader4(string innerContent)
        {
            return BuildHeader4(null, null, innerContent, null);
        }

        /// <summary>
        /// Same pattern as BuildHeader1 with the h4 tag name.
        /// </summary>
        public static string BuildHeader4(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<h4");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</h4>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shortcut for an h5 with content only.
        /// </summary>
        public static string BuildHeader5(string innerContent)
        {
            return BuildHeader5(null, null, innerContent, null);
        }

        /// <summary>
        /// Same pattern as BuildHeader1 with the h5 tag name; null content is treated as empty and
        /// gives a self-closing h5.
        /// </summary>
        public static string BuildHeader5(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<h5");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</h5>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }
    }
}

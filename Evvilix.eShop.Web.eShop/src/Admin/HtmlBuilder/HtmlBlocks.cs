/*
 * Builds single HTML container elements as strings: div, span, blockquote, fieldset and legend.
 * Each tag has a short overload taking only content, which forwards null id, class and extra
 * properties to a full overload. The full overload writes the opening tag and asks HtmlTag for the
 * id, class and extra attribute text in that order. It then appends the content and the closing
 * tag. Content is inserted as given, so callers can nest the output of other builders, and any
 * text that needs escaping must be encoded before it is passed in.
 */
using System.Text;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class HtmlBlocks
    {
        /// <summary>
        /// Build a div with innerContent, without properties
        /// </summary>
        /// <param name="innerContent">The content of the div</param>
        /// <returns></returns>
        public static string BuildDiv(string innerContent)
        {
            // Passes null for every attribute, so what appears in the tag depends on how
            // HtmlTag.BuildTagProperty and BuildTagProperties handle null.
            return BuildDiv(null, null, innerContent, null);
        }

        /// <summary>
        /// Build a parameterized div
        /// </summary>
        /// <param name="Id">The id</param>
        /// <param name="cssClass">The css class</param>
        /// <param name="innerContent">The content of the div</param>
        /// <param name="extraProperties">extra properties</param>
        /// <returns></returns>
        public static string BuildDiv(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            // Null content becomes empty, so the result is still an open and close pair such as
            // "<div></div>" plus whatever attributes HtmlTag writes.
            if (innerContent == null) innerContent = "";

            StringBuilder rsInpt = new StringBuilder();
            // The tag name is written without its closing bracket so the attribute text returned
            // by HtmlTag can follow directly.
            rsInpt.Append("<div");
            rsInpt.Append(HtmlTag.BuildTagProperty("id", Id));
            rsInpt.Append(HtmlTag.BuildTagProperty("class", cssClass));
            // extraProperties is a two-column array of name and value rows, the same shape the
            // other builders pass as extra attributes.
            rsInpt.Append(HtmlTag.BuildTagProperties(extraProperties));
            rsInpt.Append(">");

            // Appended without encoding, so nested markup from other builders passes through
            // intact.
            rsInpt.Append(innerContent);

            rsInpt.Append("</div>");
            return rsInpt.ToString();
        }

        /// <summary>
        /// Build a span with innerContent, without properties
        /// </summary>
        /// <param name="innerContent">The content of the span</param>
        /// <returns></returns>
        public static string BuildSpan(string innerContent)
        {
            // Same forwarding as BuildDiv, giving a span with no attributes of its own.
            return BuildSpan(null, null, innerContent, null);
        }

        /// <summary>
        /// Build a parameterized span
        /// </summary>
        /// <param name="Id">The id</param>
        /// <param name="cssClass">The css class</param>
        /// <param name="innerContent">The content of the span</param>
        /// <param name="extraProperties">extra properties</param>
        /// <returns></returns>
        public static string BuildSpan(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) innerContent = "";

            StringBuilder rsInpt = new StringBuilder();
            rsInpt.Append("<span");
            // Attributes are always written in a fixed order: id, then class, then the extra rows.
            rsInpt.Append(HtmlTag.BuildTagProperty("id", Id));
            rsInpt.Append(HtmlTag.BuildTagProperty("class", cssClass));
            rsInpt.Append(HtmlTag.BuildTagProperties(extraProperties));
            rsInpt.Append(">");

            rsInpt.Append(innerContent);

            rsInpt.Append("</span>");
            return rsInpt.ToString();
        }

        /// <summary>
        /// Build a blockquote with innerContent, without properties
        /// </summary>
        /// <param name="innerContent">The content of the blockquote</param>
        /// <returns></returns>
        public static string BuildBlockquote(string innerContent)
        {
            // Forwards null attributes to the full blockquote overload.
            return BuildBlockquote(null, null, innerContent, null);
        }

        /// <summary>
        /// Build a parameterized blockquote
        /// </summary>
        /// <param name="Id">The id</param>
        /// <param name="cssClass">The css class</param>
        /// <param name="innerContent">The content of the blockquote</param>
        /// <param name="extraProperties">extra properties</param>
        /// <returns></returns>
        public static string BuildBlockquote(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            // A null quote body yields an empty blockquote element rather than an exception.
            if (innerContent == null) innerContent = "";

            StringBuilder rsInpt = new StringBuilder();
            rsInpt.Append("<blockquote");
            rsInpt.Append(HtmlTag.BuildTagProperty("id", Id));
            rsInpt.Append(HtmlTag.BuildTagProperty("class", cssClass));
            rsInpt.Append(HtmlTag.BuildTagProperties(extraProperties));
            rsInpt.Append(">");

            rsInpt.Append(innerContent);

            rsInpt.Append("</blockquote>");
            return rsInpt.ToString();
        }

        /// <summary>
        /// Build a fieldset with innerContent, without properties
        /// </summary>
        /// <param name="innerContent">The content of the fieldset</param>
        /// <returns></returns>
        public static string BuildFieldset(string innerContent)
        {
            // Forwards null attributes; a legend, if wanted, has to be built separately and
            // included in innerContent.
            return BuildFieldset(null, null, innerContent, null);
        }

        /// <summary>
        /// Build a parameterized fieldset
        /// </summary>
        /// <param name="Id">The id</param>
        /// <param name="cssClass">The css class</param>
        /// <param name="innerContent">The content of the fieldset</param>
        /// <param name="extraProperties">extra properties</param>
        /// <returns></returns>
        public static string BuildFieldset(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) innerContent = "";

            StringBuilder rsInpt = new StringBuilder();
            // A legend from BuildLegend can be placed first in innerContent, since the content is
            // copied unchanged.
            rsInpt.Append("<fieldset");
            rsInpt.Append(HtmlTag.BuildTagProperty("id", Id));
            rsInpt.Append(HtmlTag.BuildTagProperty("class", cssClass));
            rsInpt.Append(HtmlTag.BuildTagProperties(extraProperties));
            rsInpt.Append(">");

            rsInpt.Append(innerContent);

            rsInpt.Append("</fieldset>");
            return rsInpt.ToString();
        }

        /// <summary>
        /// Build a legend with innerContent, without properties
        /// </summary>
        /// <param name="innerContent">The content of the legend</param>
        /// <returns></returns>
        public static string BuildLegend(string innerContent)
        {
            // Forwards null attributes to the full legend overload.
            return BuildLegend(null, null, innerContent, null);
        }

        /// <summary>
        /// Build a parameterized legend
        /// </summary>
        /// <param name="Id">The id</param>
        /// <param name="cssClass">The css class</param>
        /// <param name="innerContent">The content of the legend</param>
        /// <param name="extraProperties">extra properties</param>
        /// <returns></returns>
        public static string BuildLegend(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) innerContent = "";

            StringBuilder rsInpt = new StringBuilder();
            rsInpt.Append("<legend");
            rsInpt.Append(HtmlTag.BuildTagProperty("id", Id));
            rsInpt.Append(HtmlTag.BuildTagProperty("class", cssClass));
            rsInpt.Append(HtmlTag.BuildTagProperties(extraProperties));
            rsInpt.Append(">");

            // Legend text is inserted raw, like the content of every other block here.
            rsInpt.Append(innerContent);

            rsInpt.Append("</legend>");
            return rsInpt.ToString();
        }
    }
}

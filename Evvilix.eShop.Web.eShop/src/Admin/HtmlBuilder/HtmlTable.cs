/*
 * Builds HTML table markup as strings. BuildTable, BuildTR, BuildTH and BuildTD each wrap their
 * inner content in one element, so one call's output can be passed as another's innerContent to
 * nest rows and cells. Every builder opens the tag, adds id and class through
 * HtmlTag.BuildTagProperty and any further name/value pairs through HtmlTag.BuildTagProperties,
 * then closes the tag. Attributes with a null or empty value are dropped there. The colSpan and
 * rowSpan helpers only turn their optional span and size values into a name/value array and then
 * hand off to the full BuildTD overload.
 */
using System.Text;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// Holds no state; each static method builds and returns a new string.
    /// </summary>
    public class HtmlTable
    {

        /// <summary>
        /// Short form with no id, class or extra attributes: BuildTable("&lt;tr&gt;&lt;/tr&gt;")
        /// yields &lt;table&gt;&lt;tr&gt;&lt;/tr&gt;&lt;/table&gt;.
        /// </summary>
        public static string BuildTable(string innerContent)
        {
            return BuildTable(null, null, innerContent, null);
        }

        /// <summary>
        /// Null innerContent gives an empty element such as &lt;table&gt;&lt;/table&gt;. The
        /// content is appended verbatim, so it can hold nested markup, while only attribute values
        /// pass through HtmlAttributeEncode in HtmlTag.
        /// </summary>
        public static string BuildTable(string Id, string cssClass, string innerContent, string[,] extraProperties = null)
        {
            if (innerContent == null)
            {
                innerContent = "";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("<table");
            // Each attribute fragment already carries its leading space, or is empty when the
            // value is null or empty, so no separators are added here.
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// Row without attributes; concatenated BuildTD or BuildTH strings go in as innerContent.
        /// </summary>
        public static string BuildTR(string innerContent)
        {
            return BuildTR(null, null, innerContent, null);
        }

        /// <summary>
        /// Same shape as BuildTable with a tr tag: id, class and extra pairs in that order, then
        /// the unchanged content.
        /// </summary>
        public static string BuildTR(string Id, string cssClass, string innerContent, string[,] extraProperties = null)
        {
            if (innerContent == null)
            {
                innerContent = "";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("<tr");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</tr>");

            return sb.ToString();
        }

        /// <summary>
        /// Header cell without id, class or extra attributes.
        /// </summary>
        public static string BuildTH(string innerContent)
        {
            return BuildTH(null, null, innerContent, null);
        }

        /// <summary>
        /// Unlike the table and row overloads, extraProperties has no default here, so callers must
        /// pass it, even if only as null.
        /// </summary>
        public static string BuildTH(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null)
            {
                innerContent = "";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("<th");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</th>");

            return sb.ToString();
        }

        /// <summary>
        /// innerContent defaults to null, so BuildTD() gives an empty &lt;td&gt;&lt;/td&gt;.
        /// </summary>
        public static string BuildTD(string innerContent = null)
        {
            return BuildTD(null, null, innerContent, null);
        }

        /// <summary>
        /// tdWidth and tdHeight are optional here, so BuildTDcolSpan("x", "2") gives &lt;td
        /// colspan="2"&gt;x&lt;/td&gt;.
        /// </summary>
        public static string BuildTDcolSpan(string innerContent, string colSpan, string tdWidth = null, string tdHeight = null)
        {
            return BuildTDcolSpan(null, null, innerContent, colSpan, tdWidth, tdHeight);
        }
        /// <summary>
        /// Unlike the colSpan short form, width and height must be supplied, though null is
        /// accepted and then omitted.
        /// </summary>
        public static string BuildTDrowSpan(string innerContent, string rowSpan, string tdWidth, string tdHeight)
        {
            return BuildTDrowSpan(null, null, innerContent, rowSpan, tdWidth, tdHeight);
        }

        /// <summary>
        /// Null colSpan, width or height is first turned into an empty string so the checks below
        /// can use Length. Each of the eight empty/non-empty combinations then picks an array
        /// holding just the non-empty values, in the order colspan, width, height.
        /// </summary>
        public static string BuildTDcolSpan(string Id, string cssClass, string innerContent, string colSpan, string tdWidth, string tdHeight)
        {
            if (colSpan == null)
            {
                colSpan = "";
            }
            if (tdWidth == null)
            {
                tdWidth = "";
            }
            if (tdHeight == null)
            {
                tdHeight = "";
            }

            string[,] extraProperties;
            // Example: colSpan "2", width null and height "40" fails this test and the width tests
            // and lands in the colspan-plus-height branch, producing <td colspan="2" height="40">.
            if (((colSpan.Length > 0) && (tdWidth.Length > 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[3, 2];
                extraProperties[0, 0] = "colspan";
                extraProperties[0, 1] = colSpan;
                extraProperties[1, 0] = "width";
                extraProperties[1, 1] = tdWidth;
                extraProperties[2, 0] = "height";
                extraProperties[2, 1] = tdHeight;
            }
            else if (((colSpan.Length == 0) && (tdWidth.Length > 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "width";
                extraProperties[0, 1] = tdWidth;
                extraProperties[1, 0] = "height";
                extraProperties[1, 1] = tdHeight;
            }
            else if (((colSpan.Length == 0) && (tdWidth.Length > 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "width";
                extraProperties[0, 1] = tdWidth;
            }
            else if (((colSpan.Length == 0) && (tdWidth.Length == 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "height";
                extraProperties[0, 1] = tdHeight;
            }
            else if (((colSpan.Length > 0) && (tdWidth.Length > 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "colspan";
                extraProperties[0, 1] = colSpan;
                extraProperties[1, 0] = "width";
                extraProperties[1, 1] = tdWidth;
            }
            else if (((colSpan.Length > 0) && (tdWidth.Length == 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "colspan";
                extraProperties[0, 1] = colSpan;
                extraProperties[1, 0] = "height";
                extraProperties[1, 1] = tdHeight;
            }
            else if (((colSpan.Length > 0) && (tdWidth.Length == 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "colspan";
                extraProperties[0, 1] = colSpan;
            }
            else
            {
                // All three empty: no extra attributes, so the cell carries only id and class.
                extraProperties = null;
            }

            // Every branch ends in the full BuildTD overload, so cells differ only in the
            // attribute array.
            return BuildTD(Id, cssClass, innerContent, extraProperties);
        }

        /// <summary>
        /// Mirrors BuildTDcolSpan with a rowSpan attribute in place of colspan; the same
        /// null-to-empty step and eight-way choice apply.
        /// </summary>
        public static string BuildTDrowSpan(string Id, string cssClass, string innerContent, string rowSpan, string tdWidth, string tdHeight)
        {
            if (rowSpan == null)
            {
                rowSpan = "";
            }
            if (tdWidth == null)
            {
                tdWidth = "";
            }
            if (tdHeight == null)
            {
                tdHeight = "";
            }

            string[,] extraProperties;
            if (((rowSpan.Length > 0) && (tdWidth.Length > 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[3, 2];
                extraProperties[0, 0] = "rowSpan";
                extraProperties[0, 1] = rowSpan;
                extraProperties[1, 0] = "width";
                extraProperties[1, 1] = tdWidth;
                extraProperties[2, 0] = "height";
                extraProperties[2, 1] = tdHeight;
            }
            else if (((rowSpan.Length == 0) && (tdWidth.Length > 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "width";
                extraProperties[0, 1] = tdWidth;
                extraProperties[1, 0] = "height";
                extraProperties[1, 1] = tdHeight;
            }
            else if (((rowSpan.Length == 0) && (tdWidth.Length > 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "width";
                extraProperties[0, 1] = tdWidth;
            }
            else if (((rowSpan.Length == 0) && (tdWidth.Length == 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "height";
                extraProperties[0, 1] = tdHeight;
            }
            else if (((rowSpan.Length > 0) && (tdWidth.Length > 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "rowSpan";
                extraProperties[0, 1] = rowSpan;
                extraProperties[1, 0] = "width";
                extraProperties[1, 1] = tdWidth;
            }
            else if (((rowSpan.Length > 0) && (tdWidth.Length == 0) && (tdHeight.Length > 0)))
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "rowSpan";
                extraProperties[0, 1] = rowSpan;
                extraProperties[1, 0] = "height";
                extraProperties[1, 1] = tdHeight;
            }
            else if (((rowSpan.Length > 0) && (tdWidth.Length == 0) && (tdHeight.Length == 0)))
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "rowSpan";
                extraProperties[0, 1] = rowSpan;
            }
            else
            {
                extraProperties = null;
            }

            return BuildTD(Id, cssClass, innerContent, extraProperties);
        }
        /// <summary>
        /// Final step for every cell builder in this class. Null innerContent gives
        /// &lt;td&gt;&lt;/td&gt;, with any id, class and extra pairs placed between the tag name
        /// and the closing bracket.
        /// </summary>
        public static string BuildTD(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null)
            {
                innerContent = "";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("<td");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            sb.Append(innerContent);
            sb.Append("</td>");

            return sb.ToString();
        }

    }
}

/*
 * Turns attribute names and values into markup fragments: BuildTagProperty formats one pair with a
 * leading space and an attribute-encoded value, and BuildTagProperties applies it to each row of a
 * two-column array.
 */
using System.Text;
using System.Web;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class HtmlTag
    {
        public static string BuildTagProperty(string propName, string propValue)
        {
            if (propName == null)
            {
                propName = "";
            }
            if (propValue == null)
            {
                propValue = "";
            }

            // A pair is written only when both name and value are non-empty; otherwise the empty
            // result lets callers append unconditionally.
            if ((propName.Length > 0) && (propValue.Length > 0))
            {
                return (" " + propName + "=\"" + HttpUtility.HtmlAttributeEncode(propValue) + "\"");
            }
            else
            {
                return "";
            }
        }

        public static string BuildTagProperties(string[,] propNameValue)
        {
            StringBuilder sb = new StringBuilder();

            if (propNameValue != null)
            {
                if (propNameValue.Length > 0)
                {
                    for (int i = propNameValue.GetLowerBound(0); i <= propNameValue.GetUpperBound(0); i += 1)
                    {
                        // A row with a null name or value throws on Length and is skipped by the
                        // empty catch, as is every row when the array has fewer than two columns.
                        try
                        {
                            if ((propNameValue[i, 0].Length > 0) && (propNameValue[i, 1].Length > 0))
                            {
                                sb.Append(BuildTagProperty(propNameValue[i, 0], propNameValue[i, 1]));
                            }
                        }
                        catch { }
                    }
                }
            }

            return sb.ToString();
        }
    }
}

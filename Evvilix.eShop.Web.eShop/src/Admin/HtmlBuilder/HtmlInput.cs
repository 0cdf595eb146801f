/*
 * Builds form-control markup as strings: labels, inputs of several types, textareas, selects and
 * options. Typed helpers for buttons, checkboxes, hidden fields, radios, submits and text boxes
 * each forward to one of two BuildInput overloads with a fixed type. Some of these helpers first
 * turn convenience parameters such as onClick or isChecked into a two-column name/value array. The
 * six-argument BuildInput reuses the id as the name and HTML-attribute-encodes the value itself.
 * The seven-argument BuildInput takes a separate name and passes the value through HtmlTag. Select
 * builders can take an array of option values, which BuildOptions turns into option elements,
 * marking those equal to the selected value.
 */
using System.Text;
using System.Web;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// 提供基本的HTML欄位建構類別
    /// </summary>
    public class HtmlInput
    {
        /// <summary>
        /// Label shortcut without id or class; for, accesskey and title are passed on to the
        /// overload that builds the attribute array.
        /// </summary>
        public static string BuildLabel(string innerContent, string forElement, string accessKey, string titleText)
        {
            return BuildLabel(null, null, innerContent, forElement, accessKey, titleText);
        }

        /// <summary>
        /// Packs the three label attributes into the rows of a 3x2 array, with the name in column 0
        /// and the value in column 1, the layout every array in this class uses for
        /// HtmlTag.BuildTagProperties. The rows are added even when their values are null, and what
        /// then reaches the markup depends on HtmlTag.
        /// </summary>
        public static string BuildLabel(string Id, string cssClass, string innerContent, string forElement, string accessKey, string titleText)
        {
            var extraProperties = new string[3, 2];
            extraProperties[0, 0] = "for";
            extraProperties[0, 1] = forElement;
            extraProperties[1, 0] = "accesskey";
            extraProperties[1, 1] = accessKey;
            extraProperties[2, 0] = "title";
            extraProperties[2, 1] = titleText;

            return BuildLabel(Id, cssClass, innerContent, extraProperties);
        }

        /// <summary>
        /// Null content becomes empty and yields a self-closing label; otherwise the content is
        /// placed unchanged between &lt;label ...&gt; and &lt;/label&gt;.
        /// </summary>
        public static string BuildLabel(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<label");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</label>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Wraps onClick as the single extra attribute and passes null content, so the button
        /// always comes out as a self-closing input of type button.
        /// </summary>
        public static string BuildButton(string Id, string cssClass, string inputValue, string onClick)
        {
            var extraProperties = new string[1, 2];
            extraProperties[0, 0] = "onclick";
            extraProperties[0, 1] = onClick;

            return BuildButton(Id, cssClass, inputValue, null, extraProperties);
        }
        /// <summary>
        /// Fixes the input type to button and forwards everything else unchanged to the
        /// six-argument BuildInput, which also uses Id as the name.
        /// </summary>
        public static string BuildButton(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "button", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Checkbox with no content and no extra attributes; the two nulls select the overload that
        /// takes an array.
        /// </summary>
        public static string BuildCheckbox(string Id, string cssClass, string inputValue)
        {
            return BuildCheckbox(Id, cssClass, inputValue, null, null);
        }

        /// <summary>
        /// Turns isChecked and onClick into the smallest array that covers them: two rows when both
        /// are present, one row when only one is, and null when neither is. For example, isChecked
        /// true with onClick null gives a single checked=checked row. A null onClick is first made
        /// empty so the Length tests can run.
        /// </summary>
        public static string BuildCheckbox(string Id, string cssClass, string inputValue, string innerContent, bool isChecked, string onClick)
        {
            if (onClick == null) { onClick = ""; }

            string[,] extraProperties;
            if (isChecked && onClick.Length > 0)
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
                extraProperties[1, 0] = "onclick";
                extraProperties[1, 1] = onClick;
            }
            else if (isChecked)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
            }
            else if(onClick.Length > 0)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "onclick";
                extraProperties[0, 1] = onClick;
            }
            else
            {
                extraProperties = null;
            }

            return BuildCheckbox(Id, cssClass, inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Every checkbox overload ends here, with the type fixed to checkbox and the name taken
        /// from Id.
        /// </summary>
        public static string BuildCheckbox(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "checkbox", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Hidden field with only id, class and value; content and extra attributes are null.
        /// </summary>
        public static string BuildHidden(string Id, string cssClass, string inputValue)
        {
            return BuildHidden(Id, cssClass, inputValue, null, null);
        }

        /// <summary>
        /// Forwards with the type fixed to hidden; because the six-argument BuildInput is used, the
        /// field's name equals its id.
        /// </summary>
        public static string BuildHidden(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "hidden", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Radio with no content and no extra attributes; its name will be taken from Id.
        /// </summary>
        public static string BuildRadio(string Id, string cssClass, string inputValue)
        {
            return BuildRadio(Id, cssClass, inputValue, null, null);
        }

        /// <summary>
        /// Keeps a separate Name, so radios with different ids can share one group name; content
        /// and onClick are passed as null.
        /// </summary>
        public static string BuildRadio(string Id, string Name, string cssClass, string inputValue, bool isChecked)
        {
            return BuildRadio(Id, Name, cssClass, inputValue, null, isChecked, null);
        }

        /// <summary>
        /// Name-less variant taking isChecked and onClick, forwarded with null content.
        /// </summary>
        public static string BuildRadio(string Id, string cssClass, string inputValue, bool isChecked, string onClick)
        {
            return BuildRadio(Id, cssClass, inputValue, null, isChecked, onClick);
        }

        /// <summary>
        /// Builds the same checked/onclick array as the checkbox overload and then calls the
        /// name-less array overload, so the radio's name will be its id.
        /// </summary>
        public static string BuildRadio(string Id, string cssClass, string inputValue, string innerContent, bool isChecked, string onClick)
        {
            if (onClick == null) { onClick = ""; }

            string[,] extraProperties;
            if (isChecked && onClick.Length > 0)
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
                extraProperties[1, 0] = "onclick";
                extraProperties[1, 1] = onClick;
            }
            else if (isChecked)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
            }
            else if (onClick.Length > 0)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "onclick";
                extraProperties[0, 1] = onClick;
            }
            else
            {
                extraProperties = null;
            }

            return BuildRadio(Id, cssClass, inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Same array logic as the other bool overload, but keeps Name and ends in the
        /// seven-argument BuildInput. With isChecked true and onClick "pick()", the array gets two
        /// rows: checked=checked, then onclick=pick().
        /// </summary>
        public static string BuildRadio(string Id, string Name, string cssClass, string inputValue, string innerContent, bool isChecked, string onClick)
        {
            if (onClick == null) { onClick = ""; }

            string[,] extraProperties;
            if (isChecked && onClick.Length > 0)
            {
                extraProperties = new string[2, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
                extraProperties[1, 0] = "onclick";
                extraProperties[1, 1] = onClick;
            }
            else if (isChecked)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "checked";
                extraProperties[0, 1] = "checked";
            }
            else if (onClick.Length > 0)
            {
                extraProperties = new string[1, 2];
                extraProperties[0, 0] = "onclick";
                extraProperties[0, 1] = onClick;
            }
            else
            {
                extraProperties = null;
            }

            return BuildRadio(Id, Name, cssClass, inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Type fixed to radio; the name comes from Id.
        /// </summary>
        public static string BuildRadio(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "radio", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Type fixed to radio with an explicit Name, routed to the seven-argument BuildInput.
        /// </summary>
        public static string BuildRadio(string Id, string Name, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, Name, cssClass, "radio", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Like BuildButton, wraps onClick as the only extra attribute and produces a self-closing
        /// submit input.
        /// </summary>
        public static string BuildSubmit(string Id, string cssClass, string inputValue, string onClick)
        {
            var extraProperties = new string[1, 2];
            extraProperties[0, 0] = "onclick";
            extraProperties[0, 1] = onClick;

            return BuildSubmit(Id, cssClass, inputValue, null, extraProperties);
        }

        /// <summary>
        /// Forwards with the type fixed to submit; the name equals Id.
        /// </summary>
        public static string BuildSubmit(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "submit", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Text box with id, class and value only; its name will be Id.
        /// </summary>
        public static string BuildText(string Id, string cssClass, string inputValue)
        {
            return BuildText(Id, cssClass, inputValue, null, null);
        }

        /// <summary>
        /// Text box with a separate Name and no content or extra attributes.
        /// </summary>
        public static string BuildText(string Id, string Name, string cssClass, string inputValue)
        {
            return BuildText(Id, Name, cssClass, inputValue, null, null);
        }

        /// <summary>
        /// Forwards with the type fixed to text through the six-argument BuildInput.
        /// </summary>
        public static string BuildText(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, cssClass, "text", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Forwards with the type fixed to text through the seven-argument BuildInput, keeping Name
        /// apart from Id.
        /// </summary>
        public static string BuildText(string Id, string Name, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            return BuildInput(Id, Name, cssClass, "text", inputValue, innerContent, extraProperties);
        }

        /// <summary>
        /// Writes attributes in the order id, name, class, type, value, then extras. Id supplies
        /// both id and name, so two fields built with the same id also share a name.
        /// </summary>
        public static string BuildInput(string Id, string cssClass, string inputType, string inputValue, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) {innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<input");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("name", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("type", inputType));
            // The value attribute is written here directly rather than through HtmlTag, after
            // HttpUtility.HtmlAttributeEncode, so it is present in every result; a value of a"b,
            // for example, is written with the quote encoded as &quot;.
            sb.Append(" value=\"" + HttpUtility.HtmlAttributeEncode(inputValue) + "\"");
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            // Non-empty content puts the input in open/close form ending with </input>; otherwise
            // the tag closes with " />".
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</input>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Seven-argument form: Name is written separately from Id, and the value goes through
        /// HtmlTag.BuildTagProperty instead of being encoded here, so its output depends on that
        /// helper.
        /// </summary>
        public static string BuildInput(string Id, string Name, string cssClass, string inputType, string inputValue, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<input");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("name", Name));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("type", inputType));
            sb.Append(HtmlTag.BuildTagProperty("value", inputValue));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            if (innerContent.Length > 0)
            {
                sb.Append(">");
                sb.Append(innerContent);
                sb.Append("</input>");
            }
            else
            {
                sb.Append(" />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Passes the raw value as the value attribute and its HTML-encoded form as the content, so
        /// text such as &lt;b&gt; shows in the box as literal characters.
        /// </summary>
        public static string BuildTextarea(string Id, string cssClass, string inputValue)
        {
            return BuildTextarea(Id, cssClass, inputValue, HttpUtility.HtmlEncode(inputValue), null);
        }

        /// <summary>
        /// A textarea always gets both tags, even with no content, because the closing tag is
        /// appended outside the Length test; the name again equals Id.
        /// </summary>
        public static string BuildTextarea(string Id, string cssClass, string inputValue, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<textarea");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("name", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("value", inputValue));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            if (innerContent.Length > 0)
            {
                sb.Append(innerContent);
            }
            sb.Append("</textarea>");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the option markup from the values first, then wraps it in a select whose name
        /// equals its id.
        /// </summary>
        public static string BuildSelect(string Id, string cssClass, string[] optionValues, string selectedOption)
        {
            var innerContent = BuildOptions(optionValues, selectedOption);

            return BuildSelect(Id, cssClass, innerContent, null);
        }

        /// <summary>
        /// Variant with a size and extra attributes; it passes Id twice, so the six-argument select
        /// uses Id as both id and name.
        /// </summary>
        public static string BuildSelect(string Id, string cssClass, string[] optionValues, int size, string selectedOption, string[,] extraProperties)
        {
            var innerContent = BuildOptions(optionValues, selectedOption);

            return BuildSelect(Id, Id, cssClass, innerContent, size, extraProperties);
        }

        /// <summary>
        /// Like the textarea, the select always has an opening and a closing tag; empty content
        /// gives an empty select rather than a self-closing tag.
        /// </summary>
        public static string BuildSelect(string Id, string cssClass, string innerContent, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<select");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("name", Id));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));           
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            if (innerContent.Length > 0)
            {
                sb.Append(innerContent);
            }
            sb.Append("</select>");

            return sb.ToString();
        }

        /// <summary>
        /// Adds a size attribute from the integer, between class and the extra attributes; a size
        /// of 5, for example, becomes the text "5".
        /// </summary>
        public static string BuildSelect(string Id, string Name, string cssClass, string innerContent, int size, string[,] extraProperties)
        {
            if (innerContent == null) { innerContent = ""; }

            var sb = new StringBuilder();
            sb.Append("<select");
            sb.Append(HtmlTag.BuildTagProperty("id", Id));
            sb.Append(HtmlTag.BuildTagProperty("name", Name));
            sb.Append(HtmlTag.BuildTagProperty("class", cssClass));
            sb.Append(HtmlTag.BuildTagProperty("size", size.ToString()));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            if (innerContent.Length > 0)
            {
                sb.Append(innerContent);
            }
            sb.Append("</select>");

            return sb.ToString();
        }

        /// <summary>
        /// Null or empty input gives an empty string, which the select builders then wrap as an
        /// empty select.
        /// </summary>
        public static string BuildOptions(string[] inputValues, string selectedValue)
        {
            if (inputValues == null || inputValues.Length == 0)
            {
                return "";
            }

            var sb = new StringBuilder();
            foreach (var listItem in inputValues)
            {
                // Uses ordinary string equality, which is case-sensitive. Every item equal to
                // selectedValue is marked, so for ["A","B","A"] with "A", both A options get
                // selected.
                if (listItem == selectedValue)
                {
                    sb.Append(BuildOption(listItem, "selected"));
                }
                else
                {
                    sb.Append(BuildOption(listItem, null));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Option whose visible text defaults to its value, with no extra attributes.
        /// </summary>
        public static string BuildOption(string inputValue, string inputSelected)
        {
            return BuildOption(inputValue, inputSelected, null, null);
        }

        /// <summary>
        /// Null or empty content is replaced by inputValue, so an option without a label shows its
        /// value; value "10" with content "" yields "&gt;10&lt;/option&gt;". inputSelected is
        /// passed straight through as the value of the selected attribute, and BuildOptions
        /// supplies either "selected" or null.
        /// </summary>
        public static string BuildOption(string inputValue, string inputSelected, string innerContent, string[,] extraProperties = null)
        {
            if (innerContent == null) { innerContent = inputValue; }
            if (innerContent.Length == 0) { innerContent = inputValue; }

            var sb = new StringBuilder();
            sb.Append("<option");
            sb.Append(HtmlTag.BuildTagProperty("value", inputValue));
            sb.Append(HtmlTag.BuildTagProperty("selected", inputSelected));
            sb.Append(HtmlTag.BuildTagProperties(extraProperties));
            sb.Append(">");
            if (innerContent.Length > 0)
            {
                sb.Append(innerContent);
            }
            sb.Append("</option>");

            return sb.ToString();
        }
    }
}

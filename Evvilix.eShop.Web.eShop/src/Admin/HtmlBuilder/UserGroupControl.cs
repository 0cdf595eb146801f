/*
 * Builds the markup for choosing user groups: a hidden field that holds the groups as one
 * semicolon-separated string, a disabled text box that shows the same text, and a button that
 * opens a popup page in an iframe. Before any markup is built, the group collection is also stored
 * in session state under "popup_usergroup".
 */
using System.Web;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class UserGroupControl
    {
        public static string BuildUserGroupControl(string Id, UserGroupNameCollection values, string onChangeEvent)
        {
            // A null Id or a null collection returns an empty string and skips the session write.
            if (Id == null)
                return "";
            if (values == null)
                return @"";
            HttpContext.Current.Session["popup_usergroup"] = values;

            string output;
            string strText = "";
            // An empty collection shows "(All Users)". Otherwise the names are joined with ";" and
            // the trailing separator is cut, so {"A","B"} becomes "A;B".
            if (values.Count == 0)
            {
                strText = "(All Users)";
            }
            else
            {
                foreach (string gro in values)
                {
                    strText = strText + gro + ";";
                }
                if (strText.Length > 0)
                {
                    strText = strText.Substring(0, strText.Length - 1);
                }
            }
            // Browsers do not submit disabled inputs, so this hidden field is the one that carries
            // the value back with the form.
            output = "<input type='hidden' name='" + Id + "' value='" + HttpUtility.HtmlEncode(strText) + "'>";

            output = output + "<input class='TInputMedL' type='text' name='" + Id + "_dis" + "' value='" + HttpUtility.HtmlEncode(strText) +
                     "' onChange='" + onChangeEvent + "' disabled='disabled'>";


            // This builds a JavaScript expression, not a plain URL: a quoted path followed by +
            // and the hidden field's value. The popup therefore receives the groups as they stand
            // when the button is clicked.
            string url = "'" +
                         Domain.GetApplicationPath("/admin/PopupUserControl.aspx?ElementID=" + Id + "&popupid=" +
                                                   Id + "usergrouppopup&usergroupsstring=' + document.getElementById('" + Id + "').value");
            string evt = "javascript:CreatePopupIFrame('" + Id + "usergrouppopup', 'Select Usergroups', " + url +
                         ", " + "400" + ", " + "340);";
            output = output + HtmlInput.BuildButton(Id + "_Btn", "ButtonInput", "Change ...", evt);

            return output;
        }
    }
}

/*
 * Renders a language list text box and a Change button that opens PopupLanguage.aspx in an iframe
 * popup named after Id, passing the text box's current contents as selectedlanguages.
 */
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class eShopLanguageControl
    {
        public static string BuildEShopLanguage(string Id, string values, string onChangeEvent)
        {
            //Validate
            if (Id == null) return "";
            if (values == null) values = "";

            // Write HTML Control
            string cHTML;
            string[,] oExtraAttributes;

            //Add Language Text Box
            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                oExtraAttributes = new string[1, 2];
                oExtraAttributes[0, 0] = "onchange";
                oExtraAttributes[0, 1] = onChangeEvent;
            }
            else
            {
                oExtraAttributes = null;
            }
            cHTML = HtmlInput.BuildText(Id, "TInputMedL", values, null, oExtraAttributes);

            //Add Change Button
            string Url = "'" + Domain.GetApplicationPath("/admin/pages/PopupLanguage.aspx?ElementID=" + Id + "&popupid=" + Id + "languagepopup&selectedlanguages=' + document.getElementById('" + Id + "').value");
            // Url ends with a closing quote and a script concatenation, so the address is
            // completed in the browser with the box's value at click time rather than the value
            // rendered here, provided GetApplicationPath returns that tail unchanged.
            string Script = "javascript:CreatePopupIFrame('" + Id + "languagepopup', 'Select Languages', " + Url + ", 400, 300);";
            cHTML += HtmlInput.BuildButton(Id + "_Btn", "ButtonInput", "Change ...", Script);

            return cHTML;
        }
    }
}

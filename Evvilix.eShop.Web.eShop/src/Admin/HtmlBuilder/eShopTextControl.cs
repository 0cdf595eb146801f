/*
 * Edits the default-culture value of a Text item. BuildEShopText stores the item in the session
 * under "eShopTextColl_" plus ID, shows the decoded text in a textarea named ID_Text, and adds a
 * Translate button that opens eShopTextItem.aspx with that session key. After a post,
 * SaveEShopText reads ID_Text back and writes it, HTML-encoded, into the matching TextValue. Both
 * methods must use the same ID, and values stay encoded in storage and are decoded only for
 * display.
 */
using System.Web;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class eShopTextControl
    {
        /// <summary>
        /// Save Changes on eShopTextControl screen to TextItem
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="textItem"></param>
        /// <returns></returns>
        public static bool SaveEShopText(string ID, Text textItem)
        {
            //Validate
            if (textItem == null) return false;
            
            //Load Text from Form
            string Text = HttpContext.Current.Request.Params.Get(ID + "_Text");

            //Update Text Item
            if (textItem != null && Text != null)
            {
                // Reached only when the ID_Text field exists; a missing field skips to return true
                // with nothing changed. Request.Params also searches the query string, cookies and
                // server variables, not only the posted form.
                string DefaultCulture = null;
                if (Domain.Site != null)
                    DefaultCulture = Domain.Site.DefaultCulture;

                bool FoundCulture = false;
                bool FoundValues = false;

                // Only a value with no user group whose culture equals the default culture, or
                // where both are null, is updated, and the loop stops at the first match. Example:
                // default "en-GB" with ungrouped values for "de-DE" and "en-GB" updates only the
                // second.
                foreach (TextValue oValue in textItem.TextValues)
                {
                    FoundValues = true;
                    if (DefaultCulture == null && oValue.Culture == null && oValue.UserGroup == null)
                    {
                        FoundCulture = true;
                    }
                    else if (DefaultCulture != null && oValue.Culture != null && oValue.Culture == DefaultCulture && oValue.UserGroup == null)
                    {
                        FoundCulture = true;
                    }

                    if (FoundCulture)
                    {
                        oValue.Value = HttpContext.Current.Server.HtmlEncode(Text);
                        break;
                    }
                }
                // An empty collection gets one new value for the default culture with no user
                // group.
                if (!FoundValues)
                {
                    textItem.TextValues.Add(new TextValue(DefaultCulture, null, HttpContext.Current.Server.HtmlEncode(Text)));
                    return true;
                }
                else if (!FoundCulture)
                {
                    // Values existed but none matched, so nothing was written and false reports
                    // it.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Display Text Item Control
        /// ForDefault Culture
        /// </summary>
        /// <param name="ID">Unique Id for this page</param>
        /// <param name="textItem">Reference to textItem Value</param>
        /// <returns></returns>
        public static string BuildEShopText(string ID, Text textItem)
        {
            return BuildEShopText(ID, textItem, null, null);
        }

        /// <summary>
        /// Display Text Item Control
        /// </summary>
        /// <param name="ID">Unique Id for this page</param>
        /// <param name="textItem">Reference to textItem Value</param>
        /// <param name="DefaultCulture">Default Culture to Display for Edit</param>
        /// <returns></returns>
        public static string BuildEShopText(string ID, Text textItem, string DefaultCulture, string onChangeEvent)
        {

            //Validate
            if (ID == null) return "";
            if (textItem == null) return "";

            //Store text item on session
            string TextToken = "eShopTextColl_" + ID;
            // Keyed only by ID, so another control with the same ID in the session replaces this
            // item.
            HttpContext.Current.Session[TextToken] = textItem;

            //Load Text from Culture
            //Get Text to Display
            string Text = "";
            // Falls back to GetText(null) when there is no site or the default-culture text is
            // empty.
            if(Domain.Site != null)
                Text = HttpContext.Current.Server.HtmlDecode(textItem.TextValues.GetText(Domain.Site.DefaultCulture));

            //If Text not found go with default
            if (Text == null || Text.Length == 0)
                Text = HttpContext.Current.Server.HtmlDecode(textItem.TextValues.GetText(null));

            //Init Html
            string Title = textItem.Name;
            if (Title == null) Title = "";

            //Write HTML Control
            string cHtml;
            string[,] oExtraAttributes;

            //Text Box
            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                oExtraAttributes = new string[1,2];
                oExtraAttributes[0, 0] = "onchange";
                oExtraAttributes[0, 1] = onChangeEvent;
            }
            else
            {
                oExtraAttributes = null;
            }
            // The textarea is named ID_Text, the field SaveEShopText reads on post.
            cHtml = HtmlInput.BuildTextarea(ID + "_Text", "TInputMedL", null, Text, oExtraAttributes);

            //Add Button

            string Login = Domain.GetApplicationPath("/admin/eShopTextItem.aspx?PopupID=textitempopup&ElementID=" + ID + "_Text&TextItemToken=" + TextToken);

            // The ElementID sent to the popup is ID_Text, so the popup is pointed at the textarea
            // rather than the base ID.
            string cPopupScript = "javascript:CreatePopupIFrame ('textitempopup', '" + HttpUtility.JavaScriptStringEncode(Title) + " - TextItem', '" + Login + "', 610, 370)";
            cHtml += HtmlInput.BuildButton(ID + "_Btn", "ButtonInput", "Translate ...", cPopupScript);

            return cHtml;
        }


    }
}

/*
 * Renders an image field as a text box holding the image's file name, plus an edit link that opens
 * PopupImage.aspx in an iframe popup. Before rendering, it stores the Image object in the session
 * under "eShopImageColl_" plus ID and passes that key in the popup address as sessionToken, so the
 * popup page can locate the same object.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using System.Web;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class eShopImageControl
    {
        /// <summary>
        /// Display Image Item Control
        /// ForDefault Culture
        /// </summary>
        /// <param name="ID">Unique Id for this page</param>
        /// <param name="oItem">Reference to Image Value</param>
        /// <returns></returns>
        public static string BuildControl(string ID, Image oItem)
        {
            // Forwards with a null culture and no change handler.
            return BuildControl(ID, oItem, null,null);
        }

        /// <summary>
        /// Display Image Item Control
        /// </summary>
        /// <param name="ID">Unique Id for this page</param>
        /// <param name="oItem">Reference to Image Value</param>
        /// <param name="DefaultCulture">Default Culture to Display for Edit</param>
        /// <returns></returns>
        public static string BuildControl(string ID, Image oItem, string DefaultCulture, string onChangeEvent)
        {
            //Validate
            if (ID == null) return "";
            if (oItem == null) return "";

            //Store image collection on session
            string ImageToken = "eShopImageColl_" + ID;
            // The session slot is keyed only by ID, so two controls with the same ID in one
            // session overwrite each other's image.
            HttpContext.Current.Session[ImageToken] = oItem;

            //Load Image File from Culture
            string ImageFile = "";
            // The site's default culture is tried first; when there is no site, or that lookup
            // yields an empty name, the culture-neutral file from GetImageFile(null) is used.
            if (Domain.Site != null)
                ImageFile = HttpContext.Current.Server.HtmlDecode(oItem.ImageFiles.GetImageFile(Domain.Site.DefaultCulture).FileName);

            //If Image File not found go with default
            if (ImageFile == null || ImageFile.Length == 0)
                ImageFile = HttpContext.Current.Server.HtmlDecode(oItem.ImageFiles.GetImageFile(null).FileName);

            //Init Html
            string Title = oItem.Name;
            if (Title == null) Title = "";
            if (ImageFile == null) ImageFile = "";

            //Text Box
            string cHtml = "<input type=\"text\" class=\"ADInputEdit\" id=\"" + ID + "\" name=\"" + ID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(ImageFile) + "\"";
            // Only the file name above is attribute-encoded; ID and a non-empty onChangeEvent are
            // written as given.
            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                cHtml += " onchange=\"" + onChangeEvent + "\"";
            }
            cHtml += " />\n";

            //Add Button to Edit
            string Login = Domain.GetApplicationPath("/Admin/Pages/PopupImage.aspx?PopupID=imagepopup&ElementID=" + ID + "&sessionToken=" + ImageToken);

            // The title is encoded as a JavaScript string for the script, and the finished script
            // is attribute-encoded again for the href.
            string cPopupScript = "javascript:CreatePopupIFrame ('imagepopup', '" + HttpUtility.JavaScriptStringEncode(Title) + " - Image', '" + Login + "', 610, 370)";
            cHtml += "<a id=\"" + ID + "_Btn\" class=\"EditButton\" title=\"Click to edit\" href=\""+HttpUtility.HtmlAttributeEncode(cPopupScript)+"\">&nbsp;</a>\n";

            return cHtml;
        }
    }
}

/*
 * Renders a file-name picker for admin forms: two hidden fields carrying the change lock and a
 * cache reference, a text box holding the file name, and a Browse button. The button calls the
 * client function OpenFileSelect with the file area and the text box id. The shorter overloads
 * fill in false, false, null and null in turn and end in the seven-argument version. All element
 * ids derive from ID: ID_DisableChange, ID_CacheRef, ID_Name and ID_Btn.
 */
namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// Functions for Admin Area of Site
    /// </summary>
    public class eShopFileControl
    {

        public static string BuildEShopFilePicker(string ID, string FileArea, string Name)
        {
            return BuildEShopFilePicker(ID, FileArea, Name, false, false);
        }

        public static string BuildEShopFilePicker(string ID, string FileArea, string Name, bool DisableChange)
        {
            return BuildEShopFilePicker(ID, FileArea, Name, DisableChange, false);
        }
        
        public static string BuildEShopFilePicker(string ID, string FileArea, string Name, bool DisableChange, bool IsDisabled)
        {
            return BuildEShopFilePicker(ID, FileArea, Name, DisableChange, IsDisabled, null);
        }

        public static string BuildEShopFilePicker(string ID, string FileArea, string Name, bool DisableChange, bool IsDisabled, string onChangeEvent)
        {
            return BuildEShopFilePicker(ID, FileArea, Name, DisableChange, IsDisabled, onChangeEvent, null);
        }

        public static string BuildEShopFilePicker(string ID, string FileArea, string Name, bool DisableChange, bool IsDisabled, string onChangeEvent, string CacheRef)
        {
            //Validate
            if (ID == null) return "";
            // A null ID returns empty output; the other nulls become empty strings so the length
            // tests and concatenations below never see null.
            if (FileArea == null) FileArea = "";
            if (Name == null) Name = "";
            if (onChangeEvent == null) onChangeEvent = "";
            if (CacheRef == null) CacheRef = "";

            
            //Enable or Disable Name Change
            string sHTML;
            if (DisableChange)
            {
                // The lock state is posted back as the text "true" or "false" in this hidden
                // field.
                sHTML = HtmlInput.BuildHidden(ID + "_DisableChange", null, "true");
            }
            else
            {
                sHTML = HtmlInput.BuildHidden(ID + "_DisableChange", null, "false");
            }

            //Write CacheRef
            sHTML += HtmlInput.BuildHidden(ID + "_CacheRef", null, CacheRef);

            //Build FileName Text Box
            string[,] oExtraAttributes;
            // Because | binds tighter than && in C#, this reads as (locked or disabled) and an
            // onchange handler is present. A lock with an empty Name leaves the box editable, so a
            // first name can still be entered: DisableChange true with Name "" and no handler
            // falls through to the final null branch.
            if ((DisableChange && Name.Length > 0) | IsDisabled && onChangeEvent.Length > 0)
            {
                oExtraAttributes = new string[2,2];
                oExtraAttributes[0, 0] = "disabled";
                oExtraAttributes[0, 1] = "true";
                oExtraAttributes[1, 0] = "onchange";
                oExtraAttributes[1, 1] = onChangeEvent;
            }
            else if ((DisableChange && Name.Length > 0) | IsDisabled)
            {
                oExtraAttributes = new string[1, 2];
                oExtraAttributes[0, 0] = "disabled";
                oExtraAttributes[0, 1] = "true";
            }
            else if (onChangeEvent.Length > 0)
            {
                oExtraAttributes = new string[1, 2];
                oExtraAttributes[0, 0] = "onchange";
                oExtraAttributes[0, 1] = onChangeEvent;
            }
            else
            {
                oExtraAttributes = null;
            }
            // The four branches above give disabled plus onchange, disabled only, onchange only,
            // or no extra attributes.
            sHTML += HtmlInput.BuildText(ID + "_Name", "TInputMedL", Name, null, oExtraAttributes);
            
            //Build Choose File Button
            if (IsDisabled)
            {
                // When disabled, the click script goes into the attribute array and null is passed
                // as the script argument; otherwise the script is passed directly in the call
                // below.
                oExtraAttributes = new string[2, 2];
                oExtraAttributes[0, 0] = "disabled";
                oExtraAttributes[0, 1] = "true";
                oExtraAttributes[1, 0] = "onclick";
                // With FileArea "Images" and ID "Logo" the call is OpenFileSelect ('Images',
                // 'Logo_Name').
                oExtraAttributes[1, 1] = "javascript:OpenFileSelect ('" + FileArea + "', '" + ID + "_Name');";
                sHTML += HtmlInput.BuildButton(ID + "_Btn", "ButtonInput", "Browse ...", null, oExtraAttributes);
            }
            else
            {
                sHTML += HtmlInput.BuildButton(ID + "_Btn", "ButtonInput", "Browse ...", "javascript:OpenFileSelect ('" + FileArea + "', '" + ID + "_Name');");
            }
            return sHTML;
        }
    }
}

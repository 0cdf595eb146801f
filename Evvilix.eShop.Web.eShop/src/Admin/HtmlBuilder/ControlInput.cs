/*
 * Builds definition-list fragments for admin configuration forms: each panel method writes its
 * label as one dd through HtmlList.BuildDefData, then adds a second dd holding an input or
 * textarea built by BuildTextInputDD or BuildTextAreaDD. Each input id is the caller's Id plus a
 * fixed suffix for that panel. A true IsDisabled flag becomes a single disabled attribute row
 * handed to HtmlInput. BuildColorPicker stands apart: it returns a preview table, a code text box
 * and an image button whose client handlers all receive the same base ID. Every method is static
 * and keeps no state between calls.
 */
using System.Web.UI;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// Functions for Admin Area of Site
    /// </summary>
    public class ControlInput
	{
        
        /// <summary>
        /// Build html for Display panel of name/description datalist
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Title"></param>
        /// <param name="TitleLabel"></param>
        /// <param name="TitleValue"></param>
        /// <param name="TitleIsDisabled"></param>
        /// <param name="DescLabel"></param>
        /// <param name="DescValue"></param>
        /// <param name="DescIsDisabled"></param>
        /// <returns></returns>
        public static string BuildTitleDescDL(string Id, string Title, string TitleLabel, string TitleValue, bool TitleIsDisabled, string DescLabel, string DescValue, bool DescIsDisabled)
        {
            return "";
        }

        /// <summary>
        /// Build html for Description panel of configuration form
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="DescLabel"></param>
        /// <param name="DescValue"></param>
        /// <param name="IsDisabled"></param>
        /// <returns></returns>
        public static string BuildDescDD(string Id, string DescLabel, string DescValue, bool IsDisabled)
        {
            //init to blank
            System.Text.StringBuilder stmpHtml = new System.Text.StringBuilder();

            //Add Description
            if (DescLabel != null && DescLabel.Length > 0)
            {
                // A null or empty label writes no label dd at all, so the output is then only the
                // textarea dd.
                stmpHtml.Append(HtmlList.BuildDefData(DescLabel));
            }
            // The textarea id is Id plus "_Desc", so Id "Shop" gives the field "Shop_Desc";
            // changing the suffix changes the posted field name.
            stmpHtml.Append(BuildTextAreaDD(Id + "_Desc", "ConfigInput500T", DescValue, IsDisabled));

            return stmpHtml.ToString();
        }

        /// <summary>
        /// Build html for Name panel of configuration form
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="TitleLabel"></param>
        /// <param name="TitleValue"></param>
        /// <param name="IsDisabled"></param>
        /// <returns></returns>
        public static string BuildTitleDD(string Id, string TitleLabel, string TitleValue, bool IsDisabled)
        {
            //init to blank
            System.Text.StringBuilder stmpHtml = new System.Text.StringBuilder();

            //Add Title
            if (TitleLabel != null && TitleLabel.Length > 0)
            {
                stmpHtml.Append(HtmlList.BuildDefData(TitleLabel));
            }
            // Uses the "_Title" suffix and the ConfigInput500 class, so Id "Shop" yields
            // "Shop_Title".
            stmpHtml.Append(BuildTextInputDD(Id + "_Title", "ConfigInput500", TitleValue, IsDisabled));

            return stmpHtml.ToString();
        }

        /// <summary>
        /// Build html for Name panel of configuration form
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="NameLabel"></param>
        /// <param name="NameValue"></param>
        /// <param name="IsDisabled"></param>
        /// <returns></returns>
        public static string BuildNameDD(string Id, string NameLabel, string NameValue, bool IsDisabled)
        {
            //init to blank
            System.Text.StringBuilder stmpHtml = new System.Text.StringBuilder();

            //Add Name
            if (NameLabel != null && NameLabel.Length > 0)
            {
                stmpHtml.Append(HtmlList.BuildDefData(NameLabel));
            }
            // Same layout as BuildTitleDD but with the "_Name" suffix, so a form using both panels
            // with one Id still gets two distinct field ids.
            stmpHtml.Append(BuildTextInputDD(Id + "_Name", "ConfigInput500", NameValue, IsDisabled));

            return stmpHtml.ToString();
        }

        /// <summary>
        /// Build html for Value panel of configuration form
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ValueLabel"></param>
        /// <param name="ValueValue"></param>
        /// <param name="IsDisabled"></param>
        /// <returns></returns>
        public static string BuildValueDD(string Id, string ValueLabel, string ValueValue, bool IsDisabled)
        {
            //init to blank
            System.Text.StringBuilder stmpHtml = new System.Text.StringBuilder();

            //Add Value
            if (ValueLabel != null && ValueLabel.Length > 0)
            {
                stmpHtml.Append(HtmlList.BuildDefData(ValueLabel));
            }
            // Only the value panel uses the narrower ConfigInput250 class; its id suffix is
            // "_Value".
            stmpHtml.Append(BuildTextInputDD(Id + "_Value", "ConfigInput250", ValueValue, IsDisabled));

            return stmpHtml.ToString();
        }

        /// <summary>
        /// Build a text area input html defination term
        /// </summary>
        /// <returns></returns>
        public static string BuildTextAreaDD(string Id, string cssClass, string Value, bool IsDisabled)
        {
            //Extra Attributes
            string[,] oExtraAttributes = null;
            // When the field is enabled the attributes stay null rather than an empty array, so
            // HtmlInput receives no extra attributes.
            if (IsDisabled)
            {
                oExtraAttributes = new string[1, 2];
                oExtraAttributes[0, 0] = "disabled";
                oExtraAttributes[0, 1] = "true";
            }
            // BuildTextarea takes the value as its fourth argument with null third, the reverse of
            // the BuildText call below; keep this order when editing either call.
            return HtmlList.BuildDefData(HtmlInput.BuildTextarea(Id, cssClass, null, Value, oExtraAttributes));
        }


        /// <summary>
        /// Build a text input html defination term
        /// </summary>
        /// <returns></returns>
        public static string BuildTextInputDD(string Id, string cssClass, string Value, bool IsDisabled)
        {
            //Extra Attributes
            string[,] oExtraAttributes = null;
            if (IsDisabled)
            {
                oExtraAttributes = new string[1, 2];
                oExtraAttributes[0, 0] = "disabled";
                oExtraAttributes[0, 1] = "true";
            }
            // Here Value goes third and null fourth; the input is wrapped in its own dd, so
            // callers receive a complete dd fragment.
            return HtmlList.BuildDefData(HtmlInput.BuildText(Id, cssClass, Value, null, oExtraAttributes));
        }

        /// <summary>
        /// Build a simple ColorPicker control
        /// </summary>
        /// <returns></returns>
        public static string BuildColorPicker(string ID, string ColorCode, string ChangeScript)
        {
            // A null ID returns an empty string because every element id and both script calls
            // depend on it; a null color or script becomes an empty string so the concatenations
            // below work.
            if (ID == null) return "";
            if (ColorCode == null) ColorCode = "";
            if (ChangeScript == null) ChangeScript = "";

            System.Text.StringBuilder stmpHTML = new System.Text.StringBuilder();

            // ColorPreview
            string sHTML = HtmlTable.BuildTD();
            // The preview is a table with one row holding one cell from BuildTD.
            sHTML = HtmlTable.BuildTR(null, null, sHTML);
            string[,] oExtraAttributes = null; ;
            // With an empty color code no style attribute is written, so the preview keeps
            // whatever background its class gives.
            if (ColorCode.Length > 0)
            {
                oExtraAttributes = new string[1,2];
                oExtraAttributes[0, 0] = "style";
                // Example: ColorCode "#FF0000" gives the style "background-color:#FF0000;".
                oExtraAttributes[0, 1] = "background-color:" + ColorCode + ";";
            }
            stmpHTML.Append(HtmlTable.BuildTable(ID + "_ColorPreview", "ColorPickerPreview", sHTML, oExtraAttributes));

            // ColorCode Text box
            oExtraAttributes = new string[1, 2];
            oExtraAttributes[0, 0] = "onchange";
            // UpdateColorPicker runs before the caller's ChangeScript and both share one onchange
            // value, so ChangeScript must be a plain sequence of statements. Example: ID "Bg" with
            // ChangeScript "Save();" gives "javascript:UpdateColorPicker('Bg');Save();".
            oExtraAttributes[0, 1] = "javascript:UpdateColorPicker('" + ID + "');" + ChangeScript;
            stmpHTML.Append(HtmlInput.BuildText(ID + "_ColorCode", "ColorPickerCode", ColorCode, null, oExtraAttributes));

            // ColorPicker Button
            oExtraAttributes = new string[1,2];
            oExtraAttributes[0, 0] = "onclick";
            // The image has no id and reaches the picker only through the ID passed to
            // OpenColorPicker, so keep that base ID in step with the ID_ColorPreview and
            // ID_ColorCode element ids.
            oExtraAttributes[0, 1] = "javascript:OpenColorPicker('" + ID + "');";
            stmpHTML.Append(HtmlContent.BuildImg(null, "ColorPickerButton", "Images/ColorPicker.gif", null, oExtraAttributes));

            return stmpHTML.ToString();
        }


    }
}

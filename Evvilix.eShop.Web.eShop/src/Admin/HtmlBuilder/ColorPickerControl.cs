/*
 * Builds an admin colour picker as HTML: a preview table ID_ColorPreview, tinted only when a code
 * is given, a text box ID_ColorCode whose change runs UpdateColorPicker(ID) and then ChangeScript,
 * and a button that calls OpenColorPicker(ID).
 */
namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
	public class ColorPickerControl
	{
		public static string BuildColorPicker(string ID, string ColorCode, string ChangeScript)
		{
			// No ID means no element names can be formed, so nothing is rendered.
			if(ID==null) return "";
			if(ColorCode==null) ColorCode="";
			if(ChangeScript==null) ChangeScript="";

			string	strResult =
				HtmlTable.BuildTable(ID+"_ColorPreview", "ColorPickerPreview", 
				HtmlTable.BuildTR(null, null, 
				HtmlTable.BuildTD(null, null, null, null), null), 
				ColorCode.Length>0?new string[1,2]{{"style", "background-color:"+ColorCode+";"}}:null) +
			HtmlInput.BuildInput(ID+"_ColorCode", "ColorPickerCode", "text", ColorCode, null, new string[1,2]{{"onchange", "javascript:UpdateColorPicker('"+ID+"');"+ChangeScript}})+
			HtmlContent.BuildAnchor(null, "ColorSelectButton", "javascript:OpenColorPicker('"+ID+"');", "&nbsp;", null);

			return strResult;
		}
	}
}

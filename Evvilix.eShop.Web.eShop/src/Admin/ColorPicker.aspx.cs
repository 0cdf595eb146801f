/*
 * Produces the client script for a colour picker frame. Hovering a colour previews it in the
 * swatch and shows its text, and leaving resets the swatch. A click writes the colour into the
 * parent document's "<ElementID>_ColorCode" input, fires that input's onchange, and calls
 * ActionCancel with 'colorselect'. ElementID is passed through JavaScriptStringEncode before being
 * placed inside single-quoted script literals.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Web.Admin.Controls;
using System.Text;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Summary description for ColorPicker.
	/// </summary>
	public class ColorPicker : System.Web.UI.Page
	{
		# region Web Form Controls

		/// <summary>
		/// Receives the generated script block as its raw text.
		/// </summary>
		protected System.Web.UI.WebControls.Literal cntScript;

		protected ColorPickerTable ColorPickerTable;
		protected ColorPickerStatus ColorPickerStatus;

		# endregion

		/*=================================================],
		|	Event Methods										|
		|===================================================*/
		#region Event Methods
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Get parameters from page
			string ElementId = HttpUtility.JavaScriptStringEncode(Request.Params.Get("ElementID"));

			// Build script code for control
			StringBuilder script = new StringBuilder();
			script.Append("<script language=\"javascript\">");
			script.Append("function doMouseOver(color) {");
			// An empty colour value is ignored by the hover and click handlers alike.
			script.Append("if (color != '') {");
			script.Append("document.getElementById('ColorPickerColor').style.backgroundColor = color;");
			script.Append("document.getElementById('ColorPickerColorHex').innerHTML = color;");
			script.Append("}}");
			script.Append("function doMouseOut() {");
			// Restores the swatch to the fixed background '#dbd8d1' and clears the shown code.
			script.Append("document.getElementById('ColorPickerColor').style.backgroundColor = '#dbd8d1';");
			script.Append("document.getElementById('ColorPickerColorHex').innerHTML = '';");
			script.Append("}");
			script.Append("function doClick(color) {");
			script.Append("if (color != '') {");
			script.Append("parent.document.getElementById('");
			// ElementID "Header" targets the element "Header_ColorCode" in the parent document.
			script.Append(ElementId);
			script.Append("_ColorCode').value = color;");
			script.Append("parent.document.getElementById('");
			script.Append(ElementId);
			// Calls the handler directly, because setting a value from script does not raise a
			// change event in the browser.
			script.Append("_ColorCode').onchange();");
			script.Append("ActionCancel ('colorselect');");
			script.Append("}}");
			script.Append("</script>");

			// The whole block is rendered on every request.
			cntScript.Text = script.ToString();
		}

		#endregion


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}

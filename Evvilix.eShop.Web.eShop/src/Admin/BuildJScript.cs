/*
 * Builds JavaScript source as C# strings for the admin pages. Some methods return a complete
 * script element ready to write into a response; others return only a function definition, which
 * still has to be placed inside a script element, for example through ScriptBlock. The generated
 * functions read a select or input by id, lowercase its value, and then show, hide, enable or fill
 * other elements by id, so the page must contain every id the script names. String arguments are
 * copied into the script text as given. Every method is static, and the class cannot be
 * instantiated.
 */
using System;
using System.Text;

namespace Evvilix.eShop.Web.Admin {


	/// <summary>
	/// Static methods which return script blocks for rendering as script blocks.
	/// </summary>
	public sealed class BuildJScript {

		/// <summary>
		/// Private class-constructor to prevent instantation of this class.
		/// </summary>
		private BuildJScript () { }

		/// <summary>
		/// Display script.
		/// </summary>
		/// <param name="script"></param>
		/// <returns>String</returns>
		public static string ScriptBlock(string script) {
			// The argument is placed between the opening and closing tags unchanged, so
			// "alert(1);" becomes <script language="JavaScript">alert(1);</script>. A null script
			// gives an empty element, because StringBuilder.Append ignores null.
			StringBuilder sb = new StringBuilder();
			sb.Append("<script language=\"JavaScript\">");
			sb.Append(script);
			sb.Append("</script>");
			return sb.ToString();
		}

		/// <summary>
		/// Display script reloading the parent list.
		/// </summary>
		/// <param name="itemId"></param>
		/// <returns>String</returns>
		public static string ReloadParentList(string itemId) {
			// With itemId "42" the result is <script language="JavaScript">parent.ReloadList
			// ('42');</script>.
			StringBuilder sb = new StringBuilder();
			sb.Append("<script language=\"JavaScript\">");
			// The call goes to the parent window, so the page must run inside a frame whose parent
			// defines ReloadList; otherwise the browser raises a script error when the block runs.
			sb.Append("parent.ReloadList ('" + itemId + "');");
			sb.Append("</script>");
			return sb.ToString();
		}


		/// <summary>
		/// Change displayed link panels in popup.
		/// </summary>
		/// <returns>String</returns>
		public static string LinkPopupChangeType () {
			// Only the ChangeLinkType definition is produced, with no script tags and no call, so
			// the caller must wrap it and invoke it itself.
			StringBuilder sbReturn = new StringBuilder();

			sbReturn.Append("function ChangeLinkType () {\n");

			// Lowercasing lets option values such as 'Document' or 'URL' hit the lowercase case
			// labels below.
			sbReturn.Append("var linkType = document.getElementById('linktype').value.toLowerCase();\n");
			sbReturn.Append("switch (linkType) {\n");

			// Every case sets all seven rows, so the row of the previously chosen type is hidden
			// again and the result never depends on which rows were visible before.
			sbReturn.Append("case 'document':\n");
			// Each getElementById must find its element; a missing id returns null, and the style
			// assignment then throws and stops the rest of the function.
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			// 'documentcontent' shows the same trlinkdocument row as 'document'.
			sbReturn.Append("case 'documentcontent':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("case 'documentgroup':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			// 'productgroup' shows only trlinkproductgroup, while 'product' below shows
			// trlinkproductnumber.
			sbReturn.Append("case 'productgroup':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='table-row';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("case 'product':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='table-row';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("case 'function':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("case 'page':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("case 'url':\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			// Any other value, including an empty one, shows the trlinkurl row exactly as the
			// 'url' case does.
			sbReturn.Append("default:\n");
			sbReturn.Append("document.getElementById('trlinkdocument').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkdocgroup').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkfunction').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkpage').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('trlinkurl').style.display = 'table-row';\n");
			sbReturn.Append("document.getElementById('trlinkproductnumber').style.display='none';\n");
			sbReturn.Append("document.getElementById('trlinkproductgroup').style.display='none';\n");
			sbReturn.Append("break;\n");

			sbReturn.Append("}\n}\n");

			return sbReturn.ToString();
		}



		/// <summary>
		/// Change displayed panels depending on format type.
		/// </summary>
		/// <returns></returns>
		public static string WebAttributeDetailsChangeFormatType () {
			// Produces only the ChangeFormatType definition, which enables the 'decimals' field
			// for 'emptyforzero', 'money' and 'number' and disables it for every other value. A
			// disabled form control is not submitted with its form, so the server receives no
			// decimals value while a date or general format is selected.
			StringBuilder sbReturn = new StringBuilder();
			sbReturn.Append("function ChangeFormatType () {\n");
			sbReturn.Append("var formatType = document.getElementById('formattype').value.toLowerCase();\n");
			sbReturn.Append("switch (formatType) {\n");
			sbReturn.Append("case 'defaultdate':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = true;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("case 'emptyforzero':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = false;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("case 'fulldate':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = true;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("case 'general':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = true;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("case 'money':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = false;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("case 'number':\n");
			sbReturn.Append("document.getElementById('decimals').disabled = false;\n");
			sbReturn.Append("break;\n");
			// The default also disables decimals, so an unknown or empty format value behaves like
			// 'general'.
			sbReturn.Append("default :\n");
			sbReturn.Append("document.getElementById('decimals').disabled = true;\n");
			sbReturn.Append("break;\n");
			sbReturn.Append("}\n}\n");

			return sbReturn.ToString();
		}


		/// <summary>
		/// Change displayed panels depending on type.
		/// </summary>
		/// <returns></returns>
		public static string WebAttributeDetailsChangeType () {
			// Produces only the ChangeAttributeType definition, which sorts the value of
			// 'webattrtype' into three groups and sets the display of five rows to match; every
			// branch writes every row.
			StringBuilder sbReturn = new StringBuilder();
			sbReturn.Append("function ChangeAttributeType () {\n");
			sbReturn.Append("var attributeType = document.getElementById('webattrtype').value.toLowerCase();\n");
			// 'edit' and 'textbox' show all five rows, including the mandatory flag and the length
			// limits.
			sbReturn.Append("if (attributeType == 'edit' || attributeType == 'textbox') {\n");
			sbReturn.Append("document.getElementById('rowMandatory').style.display = 'block';\n");
			sbReturn.Append("document.getElementById('rowMinInputLength').style.display = 'block';\n");
			sbReturn.Append("document.getElementById('rowMaxInputLength').style.display = 'block';\n");
			sbReturn.Append("document.getElementById('rowInputLength').style.display = 'block';\n");
			sbReturn.Append("document.getElementById('rowTextLength').style.display = 'block';\n");
			sbReturn.Append("}\n");
			// 'text' keeps only rowTextLength visible and hides the mandatory and input-length
			// rows.
			sbReturn.Append("else if (attributeType == 'text') {\n");
			sbReturn.Append("document.getElementById('rowMandatory').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowMinInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowMaxInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowTextLength').style.display = 'block';\n");
			sbReturn.Append("}\n");
			// Every other type hides all five rows.
			sbReturn.Append("else {\n");
			sbReturn.Append("document.getElementById('rowMandatory').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowMinInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowMaxInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowInputLength').style.display = 'none';\n");
			sbReturn.Append("document.getElementById('rowTextLength').style.display = 'none';\n");
			sbReturn.Append("}\n");
			sbReturn.Append("}\n");

			return sbReturn.ToString();
		}


		/// <summary>
		/// Built Web Attribute Key with class.
		/// </summary>
		/// <returns></returns>
		public static string WebAttributeDetailsChangeClass () {
			// Produces only ChangeAttributeClass, which rebuilds the key from the current class
			// and name fields.
			StringBuilder sbReturn = new StringBuilder();
			sbReturn.Append("function ChangeAttributeClass () {\n");
			sbReturn.Append("var attributeClass = document.getElementById('keyclass').value.toLowerCase();\n");
			sbReturn.Append("var attributeName = document.getElementById('name').value.toLowerCase();\n");
			// Both parts are lowercased before joining, so class 'Product' and name 'Color' give
			// 'product.color'; any value typed into keyattribute is overwritten on each call.
			sbReturn.Append("document.getElementById('keyattribute').value = attributeClass + '.' + attributeName;\n");
			sbReturn.Append("}\n");
			return sbReturn.ToString();
		}


		/// <summary>
		/// Refresh the menu tree control after saving a new GUID.
		/// </summary>
		/// <param name="strGuid"></param>
		public static string RefreshMenuTreeControl(string strGuid)
		{
			// Returns a complete script element that points the parent's 'menu' frame at its own
			// URL with a new opentreeguid query value, which reloads that frame.
			StringBuilder sb = new StringBuilder();
			sb.Append("<script>");
			sb.Append("var newUrl = parent.frames['menu'].location.href;\n");
			// Any earlier '?opentreeguid' part is cut off first so the parameter is not appended
			// twice: 'tree.aspx?opentreeguid=a1' becomes 'tree.aspx' and then
			// 'tree.aspx?opentreeguid=b2' for strGuid 'b2'.
			sb.Append("var index = newUrl.indexOf('?opentreeguid');\n");
			sb.Append("if(index>-1)\n");
			sb.Append("{\n");
			sb.Append("  newUrl=newUrl.substring(0,index);\n");
			sb.Append("}\n");
			// strGuid is copied into the single-quoted literal as given.
			sb.Append("newUrl= newUrl + '?opentreeguid=" + strGuid + "';\n");
			// Assigning location.href navigates the frame, so the menu page is requested again
			// with the new parameter.
			sb.Append("parent.frames['menu'].location.href=newUrl;\n");
			sb.Append("</script>");
			return sb.ToString();
		}


	}



}

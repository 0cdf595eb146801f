/*
 * Edits one Style selected in the tree control and renders its formatting as a post-back form. On
 * action save, posted fields are copied into the style's StyleFormat, which is created if missing.
 * Select values are turned into enums by their position in the option arrays, and then the
 * administrator configuration is saved. The form is then built from the style's current values, so
 * a save shows the new values straight away. The same arrays supply both the option lists and the
 * index-to-enum mapping, so their order matters.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Style = Evvilix.eShop.Lib.Configuration.Style;

namespace Evvilix.eShop.Web.Admin
{
	public class StyleItem : System.Web.UI.UserControl
	{

		#region Control declarations
		protected System.Web.UI.WebControls.Label lblData;
		#endregion
		#region Local variables


        /// <summary>
        /// Font and weight options are stored as the chosen strings themselves. No enum conversion
        /// applies to them.
        /// </summary>
        private readonly string[] ArrFontTypes = { "Times new Roman", "Courier", "Arial", "sans-serif" };
        private readonly string[] ArrFontWeight = { "Normal", "Bold", "Bolder", "Lighter", "100", "200", "300", "400", "500", "600", "700", "800", "900" };
		/// <summary>
		/// For the four arrays from here on, the matched position is cast to an enum, so each
		/// entry's index must equal the enum's numeric value. The current value is marked selected
		/// when the enum's name equals the entry, ignoring case. Index 0 is also the fallback when
		/// no entry matches.
		/// </summary>
		private readonly string[] ArrTextAlignment = { "None","Left","Center","Right","Justify" };
		private readonly string[] ArrTextDecorations ={"None","Underline","Overline","LineThrough","Blink"};
		private readonly string[] ArrTextStyle = {"None","Normal","Italic","Oblique"};
		private readonly string[] ArrVerticalAlignment = {"None","Auto","Baseline","Sub","Super","Top","TextTop","Middle","Bottom","TextBottom"};

        /// <summary>
        /// The query string is cut at the first occurrence of this text. That occurrence and
        /// everything after it are dropped.
        /// </summary>
        private string QUERYSTRING_REMOVE = "&removefromstyleitem=tull";

		#endregion


		protected void Page_Load(object sender, System.EventArgs e)
		{			
			// Both checks run before the try block, so any exception they throw is not turned into
			// the lblData message.
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();
            
			try
			{
				BuildStyleItem();
			}
			catch (Exception ex)
			{
				lblData.Text = "Cant load object, this occured: " + ex.Message;
			}
		}

		protected void BuildStyleItem()
		{
			TreeControl tc = (TreeControl)LoadControl("TreeControl.ascx");
			object o = tc.GetClickedObject();
			if(o != null)
			{
				// For example, "load=s&openTree=a&removefromstyleitem=tull&x=1" becomes
				// "load=s&openTree=a" and is then prefixed with the request path.
				string qs = Request.QueryString.ToString();
                int pos = qs.IndexOf(QUERYSTRING_REMOVE);
                if (pos > -1)
                {
                    qs = qs.Substring(0, pos);
                }

				qs = Request.Path + "?" + qs;

				string action = Request["action"];
				string message = "";
				// The cast throws when the selected tree node is not a Style, and Page_Load
				// reports that.
				Style s = (Style)o;

				//check and execut "action" if any is defined
				if(action != null && action == "save")
				{
					string selectable = Request.Form["selectable"];
					string fontname = Request.Form["font"];
					string fontsize = Request.Form["fontsize"];
					string weight = Request.Form["weight"];
					string border = Request.Form["border"];
					string color = Request.Form["color_ColorCode"];
					string backgroundcolor = Request.Form["backcolor_ColorCode"];
					string textDecoration = Request.Form["textdecoration"];
					string textStyle = Request.Form["textstyle"];
					string textAlignment = Request.Form["textalignment"];
					string verticalAlignment = Request.Form["verticalalignment"];

					// A checked checkbox posts "on" and an unchecked one posts nothing. A missing
					// value therefore means false, and the comparison ignores case.
					if(selectable != null && selectable.ToUpper() == "ON")
						s.Selectable = true;
					else
						s.Selectable = false;
					
					// A StyleFormat is created on the first save so the assignments below have a
					// target.
					if(s.StyleFormat == null)
						s.StyleFormat = new StyleFormat();

					s.StyleFormat.Font = fontname;
					s.StyleFormat.FontSize = fontsize;
					s.StyleFormat.Weight = weight;

					try
					{
						// int.Parse throws on a missing or non-numeric value. The empty catch then
						// leaves the previous Border unchanged.
						s.StyleFormat.Border = int.Parse(border);
					}
					catch {}

					s.StyleFormat.Color = color;
					s.StyleFormat.BackgroundColor = backgroundcolor;
					
					//save textdecoration
					int i;
					int index;
					i = 0;
					// This finds the posted text's position in the array and casts it. For
					// example, "Overline" is index 2. A missing or unknown value leaves i at 0,
					// the "None" entry.
					for(index = 0;index < ArrTextDecorations.Length;index++)
					{
						if(ArrTextDecorations[index] == textDecoration)
						{
							i = index;
							break;
						}
					}
					s.StyleFormat.TextDecorations = (TextDecorations)i;

					//save textStyle
					i = 0;
					// Same lookup for text style. For example, "Italic" maps to 2, and no match
					// maps to 0.
					for(index = 0;index < ArrTextStyle.Length;index++)
					{
						if(ArrTextStyle[index] == textStyle)
						{
							i = index;
							break;
						}
					}
					s.StyleFormat.TextStyle = (TextStyle)i;

					//save textAlignment
					i = 0;
					// Same lookup for horizontal alignment. For example, "Center" maps to 2.
					for(index = 0;index < ArrTextAlignment.Length;index++)
					{
						if(ArrTextAlignment[index] == textAlignment)
						{
							i = index;
							break;
						}
					}
					s.StyleFormat.TextAlignment = (TextAlignment)i;

					//save verticalAlignment
					i = 0;
					// Same lookup for vertical alignment. For example, "Top" maps to 5.
					for(index = 0;index < ArrVerticalAlignment.Length;index++)
					{
						if(ArrVerticalAlignment[index] == verticalAlignment)
						{
							i = index;
							break;
						}
					}
					s.StyleFormat.VerticalAlignment = (VerticalAlignment)i;
					message = "The data has been saved!!!";

					// The changes are persisted only at the end of the save branch, after every
					// field has been assigned.
					Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
				}

				lblData.Text = "</form>";

				//get url-query-string and remove old action from it and add new action
				string load = Request["load"];
				string type = Request["type"];
				string openTree = Request["openTree"];
				// The form posts back with load, type and openTree plus the hidden action=save
				// added below.
				string sUrl = Request.Path + "?load=" + HttpUtility.UrlEncode(load) + "&type=" + HttpUtility.UrlEncode(type) + "&openTree=" + HttpUtility.UrlEncode(openTree);

				lblData.Text += "<FORM METHOD='post' ACTION='" + HttpUtility.HtmlAttributeEncode(sUrl) + "'>";
				lblData.Text += "<input type='hidden' name='action' value='save'>";
				lblData.Text += "<TABLE BORDER='0' height='100%' width='100%'>";
				lblData.Text += "<TR><TD height='20' width='150'>Name:</TD><TD><b>"+s.Name + "</b></TD>";
				lblData.Text += "<TD bgcolor='#DDDDDD' rowspan='12' width='5'>&nbsp;</TD>";
				lblData.Text += "<TD rowspan='12' width='200' valign='top'>" + message + "</TD>";
				lblData.Text += "</TR>";
				
				lblData.Text += "<TR><TD height='20'>Selectable:</TD><TD><INPUT TYPE='checkbox' name='selectable' ";
				if(s.Selectable)
					lblData.Text += "checked='checked'>";
				else
					lblData.Text += ">";
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				
				lblData.Text += "<TR><TD height='20'>Font</TD><TD><SELECT name='font'  style='width:160;'>";
				foreach(string strfont in ArrFontTypes)
				{
					// When StyleFormat is null or its font is not in the list, no option is
					// marked. The browser then shows the first option, which is what a later save
					// stores.
					if(s.StyleFormat != null && s.StyleFormat.Font == strfont)
					{
						lblData.Text += "<OPTION VALUE='"+strfont+"' selected>"+strfont+"</OPTION>";
					}
					else
					{
						lblData.Text += "<OPTION VALUE='"+strfont+"'>"+strfont+"</OPTION>";
					}
				}
				lblData.Text += "</SELECT></TD></TR>";

                if (s.StyleFormat != null)
                {
                    // Only the free-text FontSize is attribute-encoded. When StyleFormat is
                    // missing, the box renders empty.
                    lblData.Text += "<TR><TD height='20'>FontSize:</TD><TD><INPUT type='text' name='fontsize'  style='width:160;' value='" + HttpUtility.HtmlAttributeEncode(s.StyleFormat.FontSize) + "'></TD></TR>";
                }
                else
                {
                    lblData.Text += "<TR><TD height='20'>FontSize:</TD><TD><INPUT type='text' name='fontsize' style='width:160;'></TD></TR>";
                }
				
				lblData.Text += "<TR><TD height='20'>Weight:</TD><TD><SELECT name='weight'  style='width:160;'>";
				foreach(string strWeight in ArrFontWeight)
				{
					if(s.StyleFormat != null && s.StyleFormat.Weight == strWeight)
					{
						lblData.Text += "<OPTION VALUE='"+strWeight+"' selected>"+strWeight+"</OPTION>";
					}
					else
					{
						lblData.Text += "<OPTION VALUE='"+strWeight+"'>"+strWeight+"</OPTION>";
					}
				}
				lblData.Text += "</SELECT></TD></TR>";

                if (s.StyleFormat != null)
                {
                    // The stored Border integer is rendered as is, so an unparsable entry on save
                    // shows the old value again.
                    lblData.Text += "<TR><TD height='20'>Border:</TD><TD><INPUT type='text' name='border'  style='width:160;' value='" + s.StyleFormat.Border + "'></TD></TR>";
                }
                else
                {
                    lblData.Text += "<TR><TD height='20'>Border:</TD><TD><INPUT type='text' name='border'  style='width:160;'></TD></TR>";
                }

                

				lblData.Text += "<TR><TD height='20'>Color:</TD>";
				lblData.Text += "<TD>";
				string colorCode = "";
				if(s.StyleFormat != null)
				{
					colorCode = s.StyleFormat.Color;
				}

				// The save branch reads color_ColorCode and backcolor_ColorCode. "color" and
				// "backcolor" are the prefixes passed to the two pickers.
				lblData.Text += ColorPickerControl.BuildColorPicker("color",colorCode, null);

				lblData.Text += "</TD></TR>";

				lblData.Text += "<TR><TD height='20'><nobr>Background Color:</nobr></TD>";
				colorCode = "";
				if(s.StyleFormat != null)
				{
					colorCode = s.StyleFormat.BackgroundColor;
				}

				lblData.Text += "<TD>"+
					ColorPickerControl.BuildColorPicker("backcolor",colorCode, null) +
					"</TD></TR>";

				lblData.Text += "<TR><TD height='20'>TextDecoration:</TD><TD><SELECT name='textdecoration'  style='width:160;'>";
				foreach(string decoration in ArrTextDecorations)
				{
					if(s.StyleFormat != null )
					{
						// The enum name is compared case-insensitively with the entry. continue
						// stops the same entry from also being written as an unselected option.
						if(s.StyleFormat.TextDecorations.ToString().ToUpper() == decoration.ToUpper())
						{
							lblData.Text += "<OPTION VALUE='"+decoration+"' selected>"+decoration+"</OPTION>";
							continue;
						}
					}

					lblData.Text += "<OPTION VALUE='"+decoration+"'>"+decoration+"</OPTION>";
				}
				lblData.Text += "</SELECT></TD></TR>";

				lblData.Text += "<TR><TD height='20'>TextStyle:</TD><TD><SELECT name='textstyle'  style='width:160;'>";
				foreach(string textstyle in ArrTextStyle)
				{
					if(s.StyleFormat != null )
					{
						if(s.StyleFormat.TextStyle.ToString().ToUpper() == textstyle.ToUpper())
						{
							lblData.Text += "<OPTION VALUE='"+textstyle+"' selected>"+textstyle+"</OPTION>";
							continue;
						}
					}

					lblData.Text += "<OPTION VALUE='"+textstyle+"'>"+textstyle+"</OPTION>";
				}
				lblData.Text += "</SELECT></TD></TR>";

				lblData.Text += "<TR><TD height='20'>TextAlignment:</TD><TD><SELECT name='textalignment'  style='width:160;'>";
				foreach(string alignment in ArrTextAlignment)
				{
					if(s.StyleFormat != null )
					{
						if(s.StyleFormat.TextAlignment.ToString().ToUpper() == alignment.ToUpper())
						{
							lblData.Text += "<OPTION VALUE='"+alignment+"' selected>"+alignment+"</OPTION>";
							continue;
						}
					}

					lblData.Text += "<OPTION VALUE='"+alignment+"'>"+alignment+"</OPTION>";
				}
				lblData.Text += "</SELECT></TD></TR>";
				
				lblData.Text += "<TR><TD height='20'>VerticalAlignment:</TD><TD><SELECT name='verticalalignment'  style='width:160;'>";
				foreach(string valignment in ArrVerticalAlignment)
				{
					if(s.StyleFormat != null )
					{
						if(s.StyleFormat.VerticalAlignment.ToString().ToUpper() == valignment.ToUpper())
						{
							lblData.Text += "<OPTION VALUE='"+valignment+"' selected>"+valignment+"</OPTION>";
							continue;
						}
					}
					
					lblData.Text += "<OPTION VALUE='"+valignment+"'>"+valignment+"</OPTION>";
				}
				lblData.Text += "</SELECT></TD></TR>";

				lblData.Text += "<TR><TD height='*' colspan='2'>&nbsp;</TD>";

				lblData.Text += "<TR><TD colspan='4' height='33' align='right' valign='bottom'><input type='submit' value= ' Save ' style='width:84;height:33'><input type='reset' value=' Cancel ' style='width:84;height:33'>";
				
				lblData.Text += "</TABLE></form>";


			}
		}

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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion
	}
}

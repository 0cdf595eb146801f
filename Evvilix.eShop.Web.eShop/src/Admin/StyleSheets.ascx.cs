/*
 * Lists every StyleSheet in the collection the tree reports as clicked, one row each. Each row
 * shows the name, the file name and all style names, with selectable styles in bold. Nothing is
 * changed or saved, and any failure, including a cast error for a wrong node type, becomes the
 * message in lblPropertiesList.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Style = Evvilix.eShop.Lib.Configuration.Style;

namespace Evvilix.eShop.Web.Admin
{
	public class StyleSheets : System.Web.UI.UserControl
	{

		#region Control declarations
		protected System.Web.UI.WebControls.Label lblPropertiesList;
		#endregion


		protected void Page_Load(object sender, System.EventArgs e)
		{
			// These checks run before the try block, so their exceptions bypass the message below.
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();
            
			try
			{
				BuildStyleSheets();
			}
			catch (Exception ex)
			{
				lblPropertiesList.Text = "Cannot load data, this occured: " + ex.Message;
			}
		}

		protected void BuildStyleSheets()
		{
			TreeControl tc = (TreeControl)LoadControl("TreeControl.ascx");
			object o = tc.GetClickedObject();
			if(o != null)
			{
				// The cast throws when the tree selection is not a StyleSheetCollection.
				StyleSheetCollection ssc = (StyleSheetCollection)o;

				lblPropertiesList.Text = "<TABLE BORDER='0' width='100%' height='100%'>";
				lblPropertiesList.Text += "<TR><TD height='20'><B>Name</B></TD>";
				lblPropertiesList.Text += "<TD><B>FileName</B></TD>";
				lblPropertiesList.Text += "<TD><B>Styles (Bold = selectable)</B></TD></TR>";

				foreach(StyleSheet ss in ssc)
				{
					lblPropertiesList.Text += "<TR><TD height='20'>"+ss.Name + "&nbsp;</TD>";
					lblPropertiesList.Text += "<TD>"+ss.FileName +"</TD>";
					lblPropertiesList.Text += "<TD>";
					// Styles are written in collection order, separated by non-breaking spaces.
					foreach(Style s in ss.Styles)
					{
						if(s.Selectable)
							lblPropertiesList.Text += "<B>"+s.Name+"</B>&nbsp;";
						else
							lblPropertiesList.Text += s.Name+"&nbsp;";
					}
					lblPropertiesList.Text += "</TD></TR>";
				}

				lblPropertiesList.Text += "<TR><TD height='*'>&nbsp;</TD></TR>";
				lblPropertiesList.Text += "</TABLE>";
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

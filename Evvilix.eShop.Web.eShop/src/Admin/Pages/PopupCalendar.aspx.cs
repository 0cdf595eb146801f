using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Evvilix.eShop.Web.Admin.Pages
{
	/// <summary>
	/// Summary description for PopupCalendar.
	/// </summary>
	public partial class PopupCalendar : System.Web.UI.Page
	{
		/// <summary>
		/// Hooked up on every load, postbacks included, so each render of the calendar gets the
		/// links.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			DatePicker.DayRender += new DayRenderEventHandler(DatePicker_DayRender);
		}

		/// <summary>
		/// Swaps each day cell's text for a link that passes the date to a client-side SetDate
		/// function instead of posting back.
		/// </summary>
		private void DatePicker_DayRender(object sender, DayRenderEventArgs e)
		{
			// Declare a temp. Hyperlink
			HyperLink objHyp = new HyperLink();
      
			// Link the day text to a script call that passes the selected date
			LiteralControl litC = (LiteralControl)e.Cell.Controls[0];
			objHyp.Text = litC.Text;
			// ToShortDateString follows the server's current culture, so SetDate gets a date
			// format that can change with that culture.
			objHyp.NavigateUrl = "javascript:SetDate('" + e.Day.Date.ToShortDateString() + "');";

			// Clear the cell and add the HyperLink
			e.Cell.Controls.Clear();
			e.Cell.Controls.Add(objHyp);
		}

        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Calendar DatePicker;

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

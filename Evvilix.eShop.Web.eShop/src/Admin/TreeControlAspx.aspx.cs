using System;

namespace Evvilix.eShop.Web.Admin
{

	/// <summary>
	/// Page that hosts the navigation tree user control in TreeDataControl.
	/// </summary>
	public class TreeControlAspx : System.Web.UI.Page 
	{
		protected System.Web.UI.WebControls.Label lblData;
		protected System.Web.UI.WebControls.PlaceHolder TreeDataControl;
		protected void Page_Load(object sender, System.EventArgs e) 
		{
			// The checks run outside the try block, so their exceptions are not turned into the
			// label message.
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();
			try
			{
				// A cast mismatch or a missing .ascx throws, and the catch shows the error instead
				// of the tree.
				Evvilix.eShop.Web.Admin.TreeControl TreeControlUserControl = (Evvilix.eShop.Web.Admin.TreeControl) this.LoadControl("Pages/TreeControl.ascx");
				TreeDataControl.Controls.Add(TreeControlUserControl);
			}
			catch (Exception ex1)
			{
				// The message is HTML-encoded because the label renders its text as raw markup.
				lblData.Text = "7788:Error occured: " + System.Web.HttpUtility.HtmlEncode(ex1.Message);
			}

		}

		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// This call is required by the Web Form Designer.
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

	}
}

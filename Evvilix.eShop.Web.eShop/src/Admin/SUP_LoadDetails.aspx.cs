/*
 * Admin detail page that picks one user control by the "type" request value and places it in the
 * MainDataUserControl placeholder. Page_Load first runs the login and input checks, then records
 * the request path, query string and openTree value in session state, then loads the matching
 * .ascx and adds it. Any load or cast error is shown in lblData instead.
 */
namespace Evvilix.eShop.Web.Admin
{
	public class SUP_LoadDetails : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Label lblData;
		protected System.Web.UI.WebControls.PlaceHolder MainDataUserControl;
		protected void Page_Load(object sender, System.EventArgs e) {
			// Both checks run outside the try block, so an exception from them is not turned into
			// the lblData message below.
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();
			try {
				string strCurrentURL = this.Request.Path;
				// The session values are written before the switch, so they are stored even when
				// the type selects no control or loading fails.
				Session["RequestPath"] = strCurrentURL;
				Session["QueryString"] = this.Request.QueryString.ToString();
				Session["openTree"] = this.Request["openTree"];

				// A null or unknown type, or one whose case only breaks, leaves the placeholder
				// empty and the page renders without a detail control; for example type=Menu
				// reaches the break directly.
				switch (this.Request["type"]) {
					case "Webattributes":
				case "Menu":
				case "MenuItem":
				case "Text":
						break;
				case "Texts":
					// The cast must match the class behind the .ascx file; a mismatch throws
					// InvalidCastException, which the catch below reports.
					Evvilix.eShop.Web.Admin.SUP_Texts SUP_TextsUserControl = (Evvilix.eShop.Web.Admin.SUP_Texts) this.LoadControl("Pages/SUP_Texts.ascx");
					MainDataUserControl.Controls.Add(SUP_TextsUserControl);
						break;
				case "Webattribute":
						break;
				case "Property":
						Evvilix.eShop.Web.Admin.PropertiesDetails PropDetailsUserControl = (Evvilix.eShop.Web.Admin.PropertiesDetails) this.LoadControl("Pages/PropertiesDetails.ascx");
						MainDataUserControl.Controls.Add(PropDetailsUserControl);
						break;
					case "Properties":
						Evvilix.eShop.Web.Admin.Property PropUserControl = (Evvilix.eShop.Web.Admin.Property) this.LoadControl("Pages/Property.ascx");
						MainDataUserControl.Controls.Add(PropUserControl);
						break;
				case "Stylesheets":
					Evvilix.eShop.Web.Admin.StyleSheets StyleSheetsUserControl = (Evvilix.eShop.Web.Admin.StyleSheets) this.LoadControl("Pages/StyleSheets.ascx");
					MainDataUserControl.Controls.Add(StyleSheetsUserControl);

						break;
				case "Stylesheet":
					Evvilix.eShop.Web.Admin.StyleSheetDetails StyleSheetDetailsUserControl = (Evvilix.eShop.Web.Admin.StyleSheetDetails) this.LoadControl("Pages/StyleSheetDetails.ascx");
					MainDataUserControl.Controls.Add(StyleSheetDetailsUserControl);

						break;
				case "Style":
							//Style details				
					Evvilix.eShop.Web.Admin.StyleItem StyleItemUserControl = (Evvilix.eShop.Web.Admin.StyleItem) this.LoadControl("Pages/StyleItem.ascx");
					MainDataUserControl.Controls.Add(StyleItemUserControl);

						break;
				case "Module":
						break;
				case "Templates":
					Evvilix.eShop.Web.Admin.ModuleImplementations ModuleImplementationsUserControl = (Evvilix.eShop.Web.Admin.ModuleImplementations) this.LoadControl("Pages/ModuleImplementations.ascx");
					MainDataUserControl.Controls.Add(ModuleImplementationsUserControl);

						break;
				case "Template":
						Evvilix.eShop.Web.Admin.ModuleImplementationDetails DetailsUserControl = (Evvilix.eShop.Web.Admin.ModuleImplementationDetails) this.LoadControl("Pages/ModuleImplementationDetails.ascx");
					MainDataUserControl.Controls.Add(DetailsUserControl);
						break;
				case "Images":
					Evvilix.eShop.Web.Admin.SUP_Images SUP_ImagesUserControl = (Evvilix.eShop.Web.Admin.SUP_Images) this.LoadControl("Pages/SUP_Images.ascx");
					MainDataUserControl.Controls.Add(SUP_ImagesUserControl);

						break;
				case "Image":
						break;

				}
			}

			catch (System.Exception ex1) {
				// The message is HTML-encoded because lblData renders its text as markup.
				lblData.Text = "Cannot load ascx. This occured: " + System.Web.HttpUtility.HtmlEncode(ex1.Message);

			}

		}

		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		/// This call is required by the Web Form Designer.
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
		}
		#endregion
	}
}

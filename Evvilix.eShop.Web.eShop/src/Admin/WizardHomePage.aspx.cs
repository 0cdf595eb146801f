/*
 * Two-step admin wizard for the home page promo area that keeps its working state in a
 * WizardDataHomepage object stored in session under "WizardData_Homepage". On the first request
 * the object is seeded from the "MAIN_PROMO" module and the show-window settings. Every request
 * then merges the fields posted by the step named in "wizardstep", stores the object back in
 * session, and applies "wizardaction": back and next move between steps, finish writes the state
 * into the configuration and saves it, and cancel discards it. Finally the HTML for the current
 * step is built into bodyContent, with a form that posts back to this page.
 */
using System;
using System.Web.UI;
using System.Text;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Xml;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	public class WizardHomePage : System.Web.UI.Page
	{
		#region Private fields

		/// <summary>
		/// Used as both the id and the name of the generated form.
		/// </summary>
		private string FORM_NAME = "wizardinput";
		/// <summary>
		/// Upper bound for "next" and the step count passed to the header and footer builders.
		/// </summary>
		private int TOTAL_STEPS = 2;
		private string TXT_INFO1 = "<b>Select the layout of the homepage</b>";
		private string TXT_INFO2 = "<b>Select the content of the homepage</b><br />The available area are 568*499 pixels, all elements are centered in their cells.<br />";
		private string TXT_STEP1 = "Home Page Layout";
		private string TXT_STEP2 = "Home Page Content";
		private string TXT_TITLE = "Home Page Wizard";
		#endregion

		#region Public properties
		/// <summary>
		/// Fixed title, independent of the current step.
		/// </summary>
		public string PageTitle
		{
			get {return TXT_TITLE;}
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();


			string s1 = "";
			string s2 = "";
			string s3 = "";
			string s4 = "";
			int intStep = 0;
			string urlAction = "";
			string urlData = "";

			// Get the data from session
			WizardDataHomepage data = Session["WizardData_Homepage"] as WizardDataHomepage;
			// No session state yet: start from the stored configuration so the wizard opens on the
			// current settings.
			if (data == null)
			{
				data = new WizardDataHomepage();
				data.EnableShowWindow = Domain.Configuration.ShowWindowConfiguration.Enabled;
				Module cm = Domain.Configuration.Modules["MAIN_PROMO"] as Module;
				if (cm != null)
				{
					Evvilix.Sys.Lib.Xml.Property cp = cm.Props["pagetype"] as Evvilix.Sys.Lib.Xml.Property;
					Image wi1 = cm.Images["Main.Promo1"] as Image;
					Image wi2 = cm.Images["Main.Promo2"] as Image;
					Image wi3 = cm.Images["Main.Promo3"] as Image;
					Text wi4 = cm.Texts["TXT_PROMO"] as Text;
					// The numeric pagetype picks the layout: 1 TxtImg, 2 ImgImg, 3 ImgTxtImg, 4
					// ImgImgImg. The image slots read here mirror those written on finish, so
					// Promo1 is the bottom image for layout 1 but the first top image for the
					// others; keep both mappings in step.
					if (cp != null)
					{
						if (cp.Value.ToString() == "1")
						{
							data.Layout = "TxtImg";
							data.Text = eShopConfig.TextGetEshopDefaultText(wi4, true);
							if (wi1 != null && wi1.DefaultImage != null)
								data.ImageBName = wi1.DefaultImage.FileName;
						}
						else if (cp.Value.ToString() == "2")
						{
							data.Layout = "ImgImg";
							if (wi1 != null && wi1.DefaultImage != null)
								data.ImageT1Name = wi1.DefaultImage.FileName;
							if (wi2 != null && wi2.DefaultImage != null)
								data.ImageBName = wi2.DefaultImage.FileName;
						}
						else if (cp.Value.ToString() == "3")
						{
							data.Layout = "ImgTxtImg";
							if (wi1 != null && wi1.DefaultImage != null)
								data.ImageT1Name = wi1.DefaultImage.FileName;
							data.Text = eShopConfig.TextGetEshopDefaultText(wi4, true);
							if (wi2 != null && wi2.DefaultImage != null)
								data.ImageBName = wi2.DefaultImage.FileName;
						}
						else if (cp.Value.ToString() == "4")
						{
							data.Layout = "ImgImgImg";
							if (wi1 != null && wi1.DefaultImage != null)
								data.ImageT1Name = wi1.DefaultImage.FileName;
							if (wi2 != null && wi2.DefaultImage != null)
								data.ImageT2Name = wi2.DefaultImage.FileName;
							if (wi3 != null && wi3.DefaultImage != null)
								data.ImageBName = wi3.DefaultImage.FileName;
						}

						// Column and row counts are read only when a pagetype property exists.
						data.NumberOfColumns = Domain.Configuration.ShowWindowConfiguration.NumberOfColumns;
						data.NumberOfRows = Domain.Configuration.ShowWindowConfiguration.NumberOfRows;
					}
				} 
			}

			// Fill the local variables
			s1 = this.Request.Path;
			urlAction = this.Request.Params.Get("wizardaction");
			// Convert.ToInt32 returns 0 for a missing parameter, so a first visit processes no
			// posted data and the empty-action case below moves it to step 1.
			intStep = Convert.ToInt32(this.Request.Params.Get("wizardstep"));

			// Process the posted (if any) form data
			if (intStep == 1)
			{
				// Step 1
				urlData = this.Request.Params.Get("hplayout");
				if (urlData != null && urlData.Length>0)
					data.Layout = urlData;
				// An HTML checkbox is sent as "on" only when ticked and is omitted otherwise, so
				// posting step 1 without it turns the show window off.
				urlData = this.Request.Params.Get("useshowwindow");
				if (urlData != null && urlData.Length > 0 && urlData=="on")
				{
					data.EnableShowWindow = true;
				}
				else
				{
					data.EnableShowWindow = false;
				}
			}
			else if (intStep == 2)
			{
				// Empty or missing step-2 fields keep the values already held in session.
				urlData = this.Request.Params.Get("texttop");
				if (urlData != null && urlData.Length > 0)
					data.Text = urlData;

				urlData = this.Request.Params.Get("imagebottom");
				if (urlData != null && urlData.Length>0)
					data.ImageBName = urlData;

				urlData = this.Request.Params.Get("imagetop1");
				if (urlData != null && urlData.Length>0)
					data.ImageT1Name = urlData;

				urlData = this.Request.Params.Get("imagetop2");
				if (urlData != null && urlData.Length>0)
					data.ImageT2Name = urlData;

				urlData = this.Request.Params.Get("numberofcolumns");
				if (urlData != null && urlData.Length>0)
				{
					// A non-numeric count is ignored and the previous value stays.
					try
					{
						data.NumberOfColumns = Int32.Parse(urlData);
					}
					catch{}
				}

				urlData = this.Request.Params.Get("numberofrows");
				if (urlData != null && urlData.Length>0)
				{
					try
					{
						data.NumberOfRows = Int32.Parse(urlData);
					}
					catch {} 
				}
			}

			// Save data to session
			this.Session["WizardData_Homepage"] = data;

			// Process the posted (if any) urlAction and set the next intStep
			switch (urlAction)
			{
				// The step here is the one whose form was just posted: wizardstep=1 with "next"
				// renders step 2, "back" on step 1 stays at 1, and "next" on step 2 stays at 2.
				// Any other action leaves the step unchanged.
				case null:
				case "":
					if (intStep < 1)
						intStep = 1;
					break;
				case "back":
					if (intStep > 1)
						intStep--;
					break;
				case "next":
					if (intStep < this.TOTAL_STEPS)
						intStep++;
					break;
				// Finish writes the merged session data back, and the fields posted with this
				// request were already applied above, so they are included.
				case "finish":
					// If the module is missing, nothing is written or saved, but the session state
					// is still cleared.
					Module oHPM = Domain.Configuration.Modules["MAIN_PROMO"] as Module;
					if (oHPM != null)
					{
						// Each layout branch sets pagetype to its number and creates any missing
						// property, text, image or ImageFile before assigning, so a fresh
						// configuration gets the entries it needs. A layout outside the four names
						// only updates the show-window settings.
						if (data.Layout == "TxtImg")
						{
							Evvilix.Sys.Lib.Xml.Property oP = oHPM.Props["pagetype"] as Evvilix.Sys.Lib.Xml.Property;
							if (oP == null)
							{
								oP = new Evvilix.Sys.Lib.Xml.Property("pagetype", 1);
								oHPM.Props.Add(oP);
							}
							else
								oP.Value = 1;
							Text oText = oHPM.Texts["TXT_PROMO"] as Text;
							if (oText == null)
							{
								oText = new Text("TXT_PROMO");
								oHPM.Texts.Add(oText);
							}
							eShopConfig.TextSetEshopDefaultText(oText, data.Text, true);
							Image oI1 = oHPM.Images["Main.Promo1"] as Image;
							if (oI1 == null)
							{
								oI1 = new Image("Main.Promo1");
								oHPM.Images.Add(oI1);
							}
							if (oI1.DefaultImage == null)
								oI1.DefaultImage = new ImageFile();
							oI1.DefaultImage.FileName = data.ImageBName;
						}
						else if (data.Layout == "ImgImg")
						{
							Evvilix.Sys.Lib.Xml.Property oP = oHPM.Props["pagetype"] as Evvilix.Sys.Lib.Xml.Property;
							if (oP == null)
							{
								oP = new Evvilix.Sys.Lib.Xml.Property("pagetype", 2);
								oHPM.Props.Add(oP);
							}
							else
								oP.Value = 2;
							Image oI1 = oHPM.Images["Main.Promo1"] as Image;
							if (oI1 == null)
							{
								oI1 = new Image("Main.Promo1");
								oHPM.Images.Add(oI1);
							}
							if (oI1.DefaultImage == null)
								oI1.DefaultImage = new ImageFile();
							oI1.DefaultImage.FileName = data.ImageT1Name;
							Image oI2 = oHPM.Images["Main.Promo2"] as Image;
							if (oI2 == null)
							{
								oI2 = new Image("Main.Promo2");
								oHPM.Images.Add(oI2);
							}
							if (oI2.DefaultImage == null)
								oI2.DefaultImage = new ImageFile();
							oI2.DefaultImage.FileName = data.ImageBName;
						} 
						else if (data.Layout == "ImgTxtImg")
						{
							Evvilix.Sys.Lib.Xml.Property oP = oHPM.Props["pagetype"] as Evvilix.Sys.Lib.Xml.Property;
							if (oP == null)
							{
								oP = new Evvilix.Sys.Lib.Xml.Property("pagetype", 3);
								oHPM.Props.Add(oP);
							}
							else
								oP.Value = 3;
							Image oI1 = oHPM.Images["Main.Promo1"] as Image;
							if (oI1 == null)
							{
								oI1 = new Image("Main.Promo1");
								oHPM.Images.Add(oI1);
							}
							if (oI1.DefaultImage == null)
								oI1.DefaultImage = new ImageFile();
							oI1.DefaultImage.FileName = data.ImageT1Name;
							Text oText = oHPM.Texts["TXT_PROMO"] as Text;
							if (oText == null)
							{
								oText = new Text("TXT_PROMO");
								oHPM.Texts.Add(oText);
							}
							eShopConfig.TextSetEshopDefaultText(oText, data.Text, true);
							Image oI2 = oHPM.Images["Main.Promo2"] as Image;
							if (oI2 == null)
							{
								oI2 = new Image("Main.Promo2");
								oHPM.Images.Add(oI2);
							}
							if (oI2.DefaultImage == null)
								oI2.DefaultImage = new ImageFile();
							oI2.DefaultImage.FileName = data.ImageBName;
						} 
						else if (data.Layout == "ImgImgImg")
						{
							Evvilix.Sys.Lib.Xml.Property oP = oHPM.Props["pagetype"] as Evvilix.Sys.Lib.Xml.Property;
							if (oP == null)
							{
								oP = new Evvilix.Sys.Lib.Xml.Property("pagetype", 4);
								oHPM.Props.Add(oP);
							}
							else
								oP.Value = 4;
							Image oI1 = oHPM.Images["Main.Promo1"] as Image;
							if (oI1 == null)
							{
								oI1 = new Image("Main.Promo1");
								oHPM.Images.Add(oI1);
							}
							if (oI1.DefaultImage == null)
								oI1.DefaultImage = new ImageFile();
							oI1.DefaultImage.FileName = data.ImageT1Name;
							Image oI2 = oHPM.Images["Main.Promo2"] as Image;
							if (oI2 == null)
							{
								oI2 = new Image("Main.Promo2");
								oHPM.Images.Add(oI2);
							}
							if (oI2.DefaultImage == null)
								oI2.DefaultImage = new ImageFile();
							oI2.DefaultImage.FileName = data.ImageT2Name;
							Image oI3 = oHPM.Images["Main.Promo3"] as Image;
							if (oI3 == null)
							{
								oI3 = new Image("Main.Promo3");
								oHPM.Images.Add(oI3);
							}
							if (oI3.DefaultImage == null)
								oI3.DefaultImage = new ImageFile();
							oI3.DefaultImage.FileName = data.ImageBName;

						}
						// Show-window settings are stored for every layout, then the whole
						// administrator configuration is saved.
						Domain.Configuration.ShowWindowConfiguration.Enabled = data.EnableShowWindow;
						Domain.Configuration.ShowWindowConfiguration.NumberOfColumns = data.NumberOfColumns;
						Domain.Configuration.ShowWindowConfiguration.NumberOfRows = data.NumberOfRows;
						Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
					}
					// Clearing the session entry makes the next visit reseed from the saved
					// configuration.
					this.Session["WizardData_Homepage"] = null;
					HtmlBlock.CloseHtmlWindow();
					break;
				case "cancel":
					// Cancel drops the edits without touching the configuration.
					this.Session["WizardData_Homepage"] = null;
					HtmlBlock.CloseHtmlWindow();
					break;
			}


			// Fill the local text variables based on intStep
			switch(intStep)
			{
				// A step outside 1 and 2 leaves the step name and info text empty.
				case 1:
					s2 = TXT_STEP1;
					s3 = TXT_INFO1;
					break;
				case 2:
					s2 = TXT_STEP2;
					s3 = TXT_INFO2;
					break;
			}


			// Build the content
			StringBuilder sbCNT = new StringBuilder();

			sbCNT.Append("<div id\"wrapper\">\n");

			sbCNT.Append(HtmlBlock.Wiz_BuildHeaderArea(intStep, s2, TOTAL_STEPS));
			sbCNT.Append(HtmlBlock.Wiz_BuildInfoArea(s3));

			// The form posts to Request.Path, which has no query string, so step and action have
			// to be posted with the form rather than kept in the URL.
			sbCNT.Append("<form id=\"");
			sbCNT.Append(FORM_NAME);
			sbCNT.Append("\" name=\"");
			sbCNT.Append(FORM_NAME);
			sbCNT.Append("\" method=\"post\" action=\"");
			sbCNT.Append(s1);
			sbCNT.Append("\">\n");

			// Insert form fields based on intStep
			switch(intStep)
			{
				case 1:
					sbCNT.Append(HtmlBlock.WizHP_BuildPgSelectLayout(data.Layout, data.EnableShowWindow));
					break;
				case 2:
					// With the show window enabled, step 2 shows its settings instead of the text
					// and image inputs built by WizHP_BuildPgInput.
					if (data.EnableShowWindow)
					{
						sbCNT.Append(HtmlBlock.WizHP_BuildShowWindow(data));
					}
					else
					{
						sbCNT.Append( HtmlBlock.WizHP_BuildPgInput(data));
					}
					break;
			}
			sbCNT.Append(HtmlBlock.Wiz_BuildErrorArea(s4));
			sbCNT.Append(HtmlBlock.Wiz_BuildFooterArea(intStep, TOTAL_STEPS));
			sbCNT.Append("</form>");

			sbCNT.Append("</div>\n");

			// Insert the content
			this.bodyContent.Text = sbCNT.ToString();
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

		/// <summary>
		/// Receives the full generated HTML at the end of Page_Load.
		/// </summary>
		protected System.Web.UI.WebControls.Literal bodyContent;

	}
}

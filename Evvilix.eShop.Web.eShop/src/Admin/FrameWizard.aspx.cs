/*
 * A multi-step admin wizard collects frame layout, logo and colour settings across postbacks and,
 * on Finish, writes the colours to the AdminCustom stylesheet and the logo to the BANNER module.
 * Page_Load runs a fixed pipeline. InitializeData loads the shop configuration, the wizard's
 * module and the session-held FrameInfoData. CollectData overlays request values on that data, and
 * ProcessData moves between steps or saves and closes. BuildPage then renders the step title,
 * progress, navigation buttons and the current step's user control. The FrameInfoData object lives
 * in the session under c_AdminData between requests and is dropped on Cancel or on a successful
 * Finish.
 */
using System;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Summary description for FrameWizard.
	/// </summary>
	public partial class FrameWizard : System.Web.UI.Page
	{
		/// <summary>
		/// Stays empty unless InitCurrentModule finds the wizard module and reads its WebPage_Title
		/// text.
		/// </summary>
		public string WebPageTitle
		{
			get { return m_WebPageTitle; }
		}

		private void InitializeData()
		{
			// Each step runs only when the previous one returned true, so a missing configuration
			// skips the module lookup that dereferences m_ThisConfig.
			bool flag = InitCurrentConfig();

			if (flag)
			{
				flag = InitCurrentModule();
			}

			if (flag)
			{
				flag = InitCurrentData();
			}
		}

		private bool InitCurrentConfig()
		{
			m_ThisConfig = Evvilix.eShop.Web.Base.Domain.Configuration;
			if (m_ThisConfig != null)
			{
				return true;
			}

			return false;
		}

		private bool InitCurrentModule()
		{
			m_ThisModule = (Evvilix.eShop.Lib.Configuration.Module) m_ThisConfig.Modules[c_AdminModule];

			if (m_ThisModule != null)
			{
				m_WebPageTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "WebPage_Title");
				return true;
			}

			return false;
		}

		private bool InitCurrentData()
		{
			// A null session entry means a new wizard run; otherwise the object from the previous
			// request is reused, so edits accumulate across steps.
			m_ThisData = (Evvilix.eShop.Web.Admin.DataClasses.FrameInfoData) Session[c_AdminData];

			if (m_ThisData == null)
			{
				// Marking the run as "Clear" makes CollectData ignore the request and PageNavigate
				// start at page 1, so a new run shows only the defaults.
				this.m_PageAction = "Clear";

				m_ThisData = new Evvilix.eShop.Web.Admin.DataClasses.FrameInfoData();

				InitFillData();

				// Stored before any request values are read, so later postbacks modify this same
				// instance.
				Session[c_AdminData] = m_ThisData;
			}

			return true;
		}

		//
		// Initialize Data Object with Defaults
		//
		private bool InitFillData()
		{
			// The four table colours default to empty, and ProcessSave never writes them.
			m_ThisData.WizardAction = "new";
			m_ThisData.FrameLayout = "top"; // left, right
			m_ThisData.LogoPicture = "Images/Logo.jpg";
			m_ThisData.LogoBgColor = "#072E52";
			m_ThisData.LogoColor = "#FFFFFF";
			m_ThisData.MainBgColor = "#EBEAE6";
			m_ThisData.MainColor = "#000000";
			m_ThisData.Box1BgColor = "#072E52";
			m_ThisData.Box1Color = "#FFFFFF";
			m_ThisData.Box2BgColor = "#9CABBA";
			m_ThisData.Box2Color = "#FFFFFF";
			m_ThisData.TableHeaderBgColor = "";
			m_ThisData.TableHeaderColor = "";
			m_ThisData.TableRowBgColor = "";
			m_ThisData.TableRowColor = "";

			return true;
		}

		private void CollectData()
		{
			bool flag = true;

			// On a fresh run the request is not read at all, so page_action stays "Clear" for this
			// request.
			if (m_PageAction == "Clear")
			{
				flag = false;
			}

			if (flag)
			{
				flag = CollectNavigation();
			}

			if (flag)
			{
				flag = CollectPageData();
			}
		}

		private bool CollectNavigation()
		{
			string tempValue;

			//collect changed or requested page

			tempValue = Request.Params.Get("page_action");
			// Only non-empty parameters overwrite; an absent page_action leaves m_PageAction as
			// "", which PageNavigate treats as the initial page.
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_PageAction = tempValue;
			}

			tempValue = Request.Params.Get("page_actiondata");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_PageActionData = tempValue;
			}

			// With no page_actiondata posted the id defaults to 1; a non-numeric value makes
			// Convert.ToInt32 throw.
			if (m_PageActionData.Length == 0)
			{
				m_PageActionData = "1";
			}

			// Example: page_actiondata=2 with page_action=Next gives m_PageID 2 here, then
			// PageNavigate raises it to 3.
			m_PageID = Convert.ToInt32(m_PageActionData);

			return true;
		}

		private bool CollectPageData()
		{
			string tempValue;

			// Every field follows the same rule: a posted non-empty value replaces the session
			// value, so fields from steps not shown keep earlier values, and an empty post cannot
			// clear one.
			tempValue = Request.Params.Get("FrameWiz_Action");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.WizardAction = tempValue;
			}

			tempValue = Request.Params.Get("Layout_MainFrame");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.FrameLayout = tempValue;
			}

			tempValue = Request.Params.Get("Frame_Logo_Bc_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.LogoBgColor = tempValue;
			}

			tempValue = Request.Params.Get("Frame_Logo_Tc_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.LogoColor = tempValue;
			}

			tempValue = Request.Params.Get("Frame_Logo_Logo");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.LogoPicture = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_MainBgColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.MainBgColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_MainColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.MainColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_BoxFrame1BgColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.Box1BgColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_BoxFrame1Color_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.Box1Color = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_BoxFrame2BgColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.Box2BgColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_BoxFrame2Color_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.Box2Color = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_THBgColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.TableHeaderBgColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_THColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.TableHeaderColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_TRBgColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.TableRowBgColor = tempValue;
			}

			tempValue = Request.Params.Get("FrameWiz_TRColor_ColorCode");
			if ((tempValue != null) && (tempValue.Length > 0))
			{
				m_ThisData.TableRowColor = tempValue;
			}

			return true;
		}

		private void VerifyData()
		{
			VerifyFinalData();
		}

		private bool VerifyFinalData()
		{
			bool flag = true;

			return flag;
		}

		private void ProcessData()
		{
			if (UpdateConfigData())
			{
				PageNavigate();
			}
			return;
		}

		private bool UpdateConfigData()
		{
			bool flag = true;

			return flag;
		}

		private bool PageNavigate()
		{
			// "", "Clear", "Back" and "Next" fall through to the page computation below. Finish
			// and Cancel redirect, and any other action returns early with m_CurrentPage still "",
			// so no step content is loaded.
			switch (m_PageAction)
			{

				// initial page
				case "":
				case "Clear":
					break;

				// previous page
				case "Back":
					break;

				// next page
				case "Next":
					break;

				// finish and proceed to next URL
				case "Finish":
					// If the save fails, the session data is kept and no redirect happens, so the
					// page renders again without step content.
					if (ProcessSave())
					{
						Session[c_AdminData] = null;
						// Redirecting with endResponse true ends the request, so Page_Load never
						// reaches BuildPage.
						Response.Redirect("PopUpClose.aspx", true);
					}
					return true;

				// quit processing and proceed to cancel URL
				case "Cancel":
					Session[c_AdminData] = null;
					Response.Redirect("PopUpClose.aspx", true);
					return true;

				default:
					return true;
			}

			//
			// Determine Next/New Current Module and Page from Menu Structure
			//

			Evvilix.eShop.Lib.Configuration.MenuItem tempMenuItemCurrent = null;
			Evvilix.eShop.Lib.Configuration.Module tempModuleCurrent = null;
			Evvilix.eShop.Lib.Configuration.Menu tempMenu = null;

			m_CurrentPage = "";

			if (m_ThisModule != null)
			{
				tempMenu = (Evvilix.eShop.Lib.Configuration.Menu) m_ThisModule.Menus["WizardPages"];
			}

			// Example: page_actiondata=3 with Back gives m_PageID 2; Clear always resets to 1
			// whatever was posted.
			if (m_PageAction == "Clear")
			{
				m_PageID = 1;
			}

			if (m_PageAction == "Back")
			{
				--m_PageID;
			}

			if (m_PageAction == "Next")
			{
				++m_PageID;
			}

			if (tempMenu != null)
			{
				tempMenuItemCurrent = tempMenu.GetMenuItem(m_PageID);
			}

			if (tempMenuItemCurrent != null)
			{
				// The menu item's link URL is used as a module name, which is then looked up in
				// the configuration's modules.
				m_CurrentModule = tempMenuItemCurrent.Link.Url;
			}

			if ((m_CurrentModule != null) && (m_CurrentModule.Length > 0))
			{
				tempModuleCurrent = (Evvilix.eShop.Lib.Configuration.Module) m_ThisConfig.Modules[m_CurrentModule];
			}

			if (tempModuleCurrent != null)
			{
				// The implementation returned for two null arguments supplies the file name used
				// as the user control path in BuildPageContent.
				m_CurrentPage = tempModuleCurrent.Implementations.GetImplementation(null, null).FileName;
			}

			if (m_CurrentPage == null)
			{
				m_CurrentPage = "";
			}

			return true;
		}

		private bool ProcessSave()
		{
			// The main and box colours go into the site's AdminCustom stylesheet, under the style
			// names the Colours details page (Details.aspx) reads and writes.
			StyleSheet style = Domain.Site.StyleSheets["AdminCustom"] as StyleSheet;
			// A site without the AdminCustom stylesheet gets a new one, so the colours always have
			// somewhere to go.
			if (style == null)
			{
				style = new StyleSheet("AdminCustom");
				Domain.Site.StyleSheets.Add(style);
			}
			// The last argument chooses BackgroundColor (true) or text Color (false); see
			// SetCustomColor for how empty or invalid values are handled.
			SetCustomColor(style, "BODY", m_ThisData.MainBgColor, true);
			SetCustomColor(style, "BODY, SPAN, A, DIV", m_ThisData.MainColor, false);
			SetCustomColor(style, ".boxbackground_dark", m_ThisData.Box1BgColor, true);
			SetCustomColor(style, ".boxheading_dark", m_ThisData.Box1Color, false);
			SetCustomColor(style, ".boxbackground_light", m_ThisData.Box2BgColor, true);
			SetCustomColor(style, ".boxheading_light", m_ThisData.Box2Color, false);

			// The logo is kept where the company information wizard keeps it: the BANNER module's
			// logo image. The layout and the table and logo colours have no setting in the shop.
			Module banner = m_ThisConfig.Modules["BANNER"] as Module;
			// The logo path changes only when the BANNER module, its banner_110.logo image and an
			// image file all exist; otherwise it is silently left as it was.
			if (banner != null && m_ThisData.LogoPicture.Length > 0)
			{
				Image logo = banner.Images["banner_110.logo"] as Image;
				ImageFile logoFile = logo == null ? null : logo.ImageFiles.GetImageFile(null, null);
				if (logoFile != null)
				{
					logoFile.FileName = m_ThisData.LogoPicture;
				}
			}

			// Save administrator config
			Main main = Domain.MainClass;
			// Without a main class, nothing is persisted, yet true is still returned and the
			// wizard closes.
			if (main != null)
			{
				try
				{
					// Any exception makes ProcessSave return false, which keeps the session data
					// and skips the closing redirect.
					main.Library.eShopSession.SaveAdministratorConfiguration(false);
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		// Sets a colour (or a background colour) of a style of the stylesheet, as the Colours details page does.
		private static void SetCustomColor(StyleSheet style, string name, string color, bool background)
		{
			// An empty colour, or one that Details.IsCssColorValue rejects, leaves the existing
			// style untouched.
			if (string.IsNullOrEmpty(color) || !Details.IsCssColorValue(color))
			{
				return;
			}
			// The style and its StyleFormat are created on demand, and the style is always set to
			// non-selectable.
			Style attribute = style.Styles[name] as Style;
			if (attribute == null)
			{
				attribute = new Style(name);
				style.Styles.Add(attribute);
			}
			if (attribute.StyleFormat == null)
			{
				attribute.StyleFormat = new StyleFormat();
			}
			attribute.Selectable = false;
			if (background)
			{
				attribute.StyleFormat.BackgroundColor = color;
			}
			else
			{
				attribute.StyleFormat.Color = color;
			}
		}

		private void BuildPage()
		{
			// The step content is loaded only after the frame controls have been filled.
			if (BuildPageFrame())
			{
				BuildPageContent();
			}
			return;
		}

		private bool BuildPageFrame()
		{
			// local variables
			Evvilix.eShop.Lib.Configuration.Menu tempMenu = null;
			Evvilix.eShop.Lib.Configuration.MenuItem tempMenuItemRoot = null;
			int tempPageTotal = 0, tempPageNumber = 0;
			string tempStepTitle = "";

			//
			//	x of y and the STAGE TITLE
			//
			tempMenu = (Evvilix.eShop.Lib.Configuration.Menu) m_ThisModule.Menus["WizardPages"];
			if (tempMenu != null)
			{
				tempMenuItemRoot = tempMenu.RootItem;
			}

			if (tempMenuItemRoot != null)
			{
				// The step number is the item's position among its siblings, and the total is the
				// root's child count. Example: with four wizard pages and m_PageID pointing at the
				// third, the header reads step 3 of 4.
				Evvilix.eShop.Lib.Configuration.MenuItem tempMenuItemCurrent = tempMenu.GetMenuItem(m_PageID);
				tempPageTotal = tempMenuItemRoot.ChildCount;
				tempPageNumber = tempMenuItemCurrent.SiblingPosition;

				tempStepTitle = tempMenuItemCurrent.Text.TextValues.GetText((string) null);
				if (tempStepTitle == null)
				{
					tempStepTitle = "";
				}
			}

			WizardStepTitle.PageTotal = tempPageTotal;
			WizardStepTitle.PageNumber = tempPageNumber;
			WizardStepTitle.StepText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_StepPosition");
			WizardStepTitle.StepTitle = tempStepTitle;

			//
			//	Progress Table
			//
			ProgressTable.PageNumber = tempPageNumber;
			ProgressTable.PageTotal = tempPageTotal;

			//
			// BACK, NEXT, CLOSE and FINISH
			//
			PageNavWizard.BackText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_BackButton");
			PageNavWizard.NextText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_NextButton");
			PageNavWizard.FinishText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_FinishButton");
			PageNavWizard.CloseText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CloseButton");
			PageNavWizard.PageId = m_PageID.ToString();

			// Without the WizardPages menu both numbers stay 0, so IsLastPage is true and
			// IsFirstPage is false.
			if (tempPageNumber == 1)
			{
				PageNavWizard.IsFirstPage = true;
			}
			else
			{
				PageNavWizard.IsFirstPage = false;
			}

			if (tempPageNumber == tempPageTotal)
			{
				PageNavWizard.IsLastPage = true;
			}
			else
			{
				PageNavWizard.IsLastPage = false;
			}

			return true;
		}

		private bool BuildPageContent()
		{
			// Cleared first so that only the current step's control sits in the placeholder.
			PageContent.Controls.Clear();

			if (m_CurrentPage.Length > 0)
			{
				try
				{
					// Any failure to load the control, or to cast it to UserControl, leaves the
					// placeholder empty; the false result is ignored by BuildPage.
					System.Web.UI.UserControl tempPageContent = (System.Web.UI.UserControl) Page.LoadControl(m_CurrentPage);
					PageContent.Controls.Add(tempPageContent);
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The logged-on check runs before any session or configuration work.
			BuildHtmlElement.ValidateLoggedOnUser();

			// The order matters: data must exist before request values are copied onto it, and
			// PageNavigate must set m_CurrentPage before BuildPage loads it.
			InitializeData();
			CollectData();
			VerifyData();
			ProcessData();
			BuildPage();

			return;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}
		#endregion

		//
		// THIS PAGE DATA
		//

		private string m_CurrentModule = "";
		private string m_CurrentPage = "";

		private string m_PageAction = ""; // what to do with this page/action
		private string m_PageActionData = ""; // additional data for the action

		private string m_WebPageTitle = "";

		/// <summary>
		/// Session key under which the FrameInfoData object survives between requests.
		/// </summary>
		private const string c_AdminData = "Admin_FrameInfoData";
		/// <summary>
		/// Configuration module holding the wizard's texts and its WizardPages menu.
		/// </summary>
		private const string c_AdminModule = "Admin_FrameWizard";

		/// <summary>
		/// The 1-based wizard page id, taken from page_actiondata and then shifted by PageNavigate.
		/// </summary>
		private int m_PageID;

		private Evvilix.eShop.Lib.Configuration.eShopConfiguration m_ThisConfig;
		private Evvilix.eShop.Web.Admin.DataClasses.FrameInfoData m_ThisData;
		private Evvilix.eShop.Lib.Configuration.Module m_ThisModule;
	}
}

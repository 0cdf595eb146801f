/*
 * Shows and saves the details of one module implementation picked in the admin template tree: its
 * template file, culture, design and description. Page_Load validates the logged-on user and the
 * request parameters, then builds the panel, and any exception becomes an error line in lblData.
 * The build loads the tree control and takes its clicked object as a ModuleImplementation. When
 * the request carries action=save, it copies the posted fields into that object, saves the
 * administrator configuration, rebuilds the tree and asks the parent frame to reload the tree
 * page. It then writes a self-posting HTML form into lblData whose hidden action field makes the
 * next submit a save.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web.UI.HtmlControls;

using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;			// Library components
using Evvilix.eShop.Lib.Configuration;	// to use the eShop Configuration

using Evvilix.Sys.Lib;			// General Classes
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	///		Summary description for ModuleImplementationDetails.
	/// </summary>
	public class ModuleImplementationDetails : System.Web.UI.UserControl
	  {
		/// <summary>
		/// Display labels meaning no restriction. A posted culture or design equal to one of these,
		/// or to the other sentinel texts checked below, is stored as null.
		/// </summary>
		private const string ALL_CULTURES = "All cultures";
		private const string ALL_DESIGNS = "All designs";
		private const string QUERYSTRING_REMOVE = "&MID=remove";
		protected System.Web.UI.WebControls.Label lblData;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();

			// Exceptions from the build, including a failed cast or save, are shown as message
			// text instead of escaping the page.
			try
			  {
				BuildModuleImplementationDetails();
			}
			catch (Exception ex)
			  {
				lblData.Text = "Error occured: " + ex.Message;
			}
		}

		/// <summary>
		/// This sub builds details for the ModuleImplementation.
		/// </summary>
		public void BuildModuleImplementationDetails()
		{
			TreeControl tv = (TreeControl)this.LoadControl("TreeControl.ascx");
			string openTree = Request["openTree"];

			if (openTree != null)
			  {
				try
				  {
					// Used only as a check, since the result is discarded. A numeric value such as
					// "12" skips _OpenTree, while "abc" or an out-of-range value like
					// "99999999999999999999" throws, is caught here, and so the tree is opened.
					long.Parse(openTree);
				}
				catch
				  {
					tv.ResponseWrite = false;
					tv._OpenTree();
				}
			}

			object obj = tv.GetClickedObject();
			// With no clicked object nothing is written to lblData.
			if (obj != null)
			  {
				ModuleImplementation mi = (ModuleImplementation)obj;

				// We could have clicked on a Culture/Design MI
				// So check if we need to do anything

				string allowSave = "";
				string action = Request["action"];
				if (action != null && action == "save")
				  {
					string fileName = Request["filename"];
					string culture = Request["culture"];
					string design = Request["design"];
					string description = Request["description"];

					mi.FileName = fileName;
					// Three spellings mean all cultures; for example, "all" and "(All Languages)"
					// both set Culture to null. Any other value, including an empty string, is
					// stored as given.
					if (culture == ALL_CULTURES || culture == "all" || culture == "(All Languages)")
						mi.Culture = null;
					else
						mi.Culture = culture;

					if (design == ALL_DESIGNS || design == "(Default Design)")
						mi.Design = null;
					else
						mi.Design = design;

					mi.Description = description;
					Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);

					// We need to redraw the tree here now
					tv.ResponseWrite = false;
					// The tree is rebuilt after the save so it reflects the new file name, culture
					// and design.
					tv._BuildTree(true);

					// openTree is URL-encoded into the tree page path. The resulting path is then
					// JavaScript-string-encoded because it sits inside a quoted script argument.
					string s = Domain.GetApplicationPath("/admin/TreeControlAspx.aspx?openTree=" + HttpUtility.UrlEncode(openTree));
					allowSave = "<script>parent.navigateMenu('" + HttpUtility.JavaScriptStringEncode(s) + "');</script>";
					allowSave += "<span class=\"ActionInfo\">The changes are saved.</span>";
				}

				// This uses = rather than +=, so it resets the label. The leading closing tag ends
				// any form already open before the details form starts.
				lblData.Text = "</FORM>";

				string load = Request["load"];
				string type = Request["type"];
				// The form posts back to the same path and carries load, type and openTree
				// forward, so the save request sees the same values as this one.
				string action2 = Request.Path + "?load=" + HttpUtility.UrlEncode(load) + "&type=" + HttpUtility.UrlEncode(type) + "&openTree=" + HttpUtility.UrlEncode(openTree);

				lblData.Text += "<FORM id='detailsform' name='detailsform' METHOD='post' ACTION='" + HttpUtility.HtmlAttributeEncode(action2) + "'>";
				lblData.Text += "<input type='hidden' name='action' id='action' value='save'>";

				lblData.Text += "<TABLE BORDER='0' width='100%' height='100%'>";
				// Null and empty are treated alike. FileName "a.htm" with neither culture nor
				// design gives "a.htm-()", while Culture "de" and no design gives "a.htm-(de^)".
				if ((mi.Culture == null || (mi.Culture != null && mi.Culture == "")) && (mi.Design == null || (mi.Design != null && mi.Design == "")))
				  {
					lblData.Text += "<TR><TD colspan='4' height='20'><b>Template - " + HttpUtility.HtmlEncode(mi.FileName) + "-()</b></td></tr>";
				}
				else
				  {
					lblData.Text += "<TR><TD colspan='4' height='20'><b>Template - " + HttpUtility.HtmlEncode(mi.FileName) + "-(" + HttpUtility.HtmlEncode(mi.Culture) + "^" + HttpUtility.HtmlEncode(mi.Design) + ")</b></td></tr>";
				}
				lblData.Text += "<TR>";
				lblData.Text += "<TD height='20' width='100'>Template file:</TD>";
				lblData.Text += "<TD height='20'>";
				lblData.Text += BuildControl.FileSelect("filename", "Templates", mi.FileName);
				string href_viewFile = Domain.GetApplicationPath("/admin/SUP_ShowFiles.aspx");
				lblData.Text += "<a id=\"filename_ViewBtn\" class=\"PreviewButton\" title=\"Click here to view the file\" href=\"JavaScript:";
				// The file name is read from the select when the link is clicked, so the viewer
				// opens the currently chosen file rather than the saved one.
				lblData.Text += "OpenNewWindow('" + href_viewFile + "?filetoopen=' + document.detailsform.filename.value + '&filearea=Templates');";
				lblData.Text += "\">&nbsp;</a>";
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				lblData.Text += "<TR>";
				lblData.Text += "<TD height='20' width='100'>Language:</TD>";
				lblData.Text += "<TD height='20'>";
				lblData.Text += BuildControl.CulturesEnabledSelect("culture", mi.Culture);
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				lblData.Text += "<TR>";
				lblData.Text += "<TD height='20' width='100'>Design:</TD>";
				lblData.Text += "<TD height='20'>";
				lblData.Text += BuildControl.DesignSelect("design", mi.Design);
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				lblData.Text += "<TR>";
				lblData.Text += "<TD height='20' width='100'>Description:</TD>";
				lblData.Text += "<TD height='20'>";
				lblData.Text += BuildControl.LargeTextEdit3L("description", mi.Description);
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				lblData.Text += "<TR>";
				lblData.Text += "<TD height='20'>&nbsp;</TD>";
				lblData.Text += "<TD height='20'>";
				lblData.Text += BuildControl.SaveButton("save", "Save template", "JavaScript:ActionSave();");
				lblData.Text += "</TD>";
				lblData.Text += "</TR>";
				// allowSave is filled only after a save in this request, so the confirmation and
				// the parent-frame script appear just then.
				if (allowSave != null && allowSave.Length > 0)
				  {
					lblData.Text += "<TR>";
					lblData.Text += "<TD height='20' colspan='4'>" + allowSave + "</TD></TR>";
				}
				lblData.Text += "<TR><TD height='*'>&nbsp;</TD></TR>";
				lblData.Text += "</TABLE>";
				lblData.Text += "</FORM>";
			}
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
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

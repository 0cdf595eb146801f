/*
 * Serves one configuration dialog page whose content is chosen by the "load" parameter. Page_Load
 * reads load, action, popupid and elementid into fields and calls one Run...Popup method, which
 * fills the cntBody, cntButtons, cntButtonsL and cntScript literals and the title, table class,
 * onload and OK-button values exposed through the public properties. Most editors work in two
 * phases. When action is "save" they apply the posted values, usually persist them with
 * SaveAdministratorConfiguration, then replace the whole response with a short script that writes
 * the result into the parent element named by elementid and closes the popup by its id. Otherwise
 * they render the form, and the image and text editors carry a posted row count so that an
 * "addnew" postback can redraw unsaved rows.
 */
namespace Evvilix.eShop.Web.Admin
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Configuration;
    using System.Text;
    using System.Web;
    using System.Web.Security;
    
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using Evvilix.eShop.Lib.Configuration;
	using Evvilix.Sys.Lib.Messaging;
	using Evvilix.Fusion.Lib;

    /// <summary>
    /// Popup page on the configuration
    /// </summary>
	public class Popup : System.Web.UI.Page
    {

		#region declarations

		/// <summary>
		/// Body content
		/// </summary>
		protected Literal cntBody;

		/// <summary>
		/// Button content
		/// </summary>
		protected Literal cntButtons;

		/// <summary>
		/// Left button content
		/// </summary>
		protected Literal cntButtonsL;

		/// <summary>
		/// Script content
		/// </summary>
		protected Literal cntScript;
		
		/// <summary>
		/// Which mode to display the dialog in
		/// </summary>
		private string m_action = "";

		/// <summary>
		/// Action error text
		/// </summary>
		private string m_actionError = "";

		/// <summary>
		/// Action information text
		/// </summary>
		private string m_actionInfo = "";

		/// <summary>
		/// Element on the host document to update
		/// </summary>
		private string m_elementId = "";

		/// <summary>
		/// Popup to load
		/// </summary>
		private string m_loadPopup = "";

		/// <summary>
		/// On load text
		/// </summary>
		private string m_onLoad = "";

		/// <summary>
		/// Popup identifier
		/// </summary>
		private string m_popupId = "";

		/// <summary>
		/// Popup table class name
		/// </summary>
		private string m_popupTableClass = "";

		/// <summary>
		/// Popup title
		/// </summary>
		private string m_popupTitle = "";

		#endregion
		
		#region properties

        /// <summary>
        /// Title
        /// </summary>
        public string popupTitle
        {
            get { return m_popupTitle; }
        }

        /// <summary>
        /// Popup ID
        /// </summary>
        public string popupId
        {
            // Comes from the popupid parameter and is also passed to ActionCancel or ActionClose
            // in every save script, so the client can close the right popup.
            get { return m_popupId; }
        }

        /// <summary>
        /// Popup table class name
        /// </summary>
        public string popupTableClass
        {
            // Set by each editor: popupframelrg for the image and text editors and popupframenml
            // for the others. RunNoPopup leaves it empty.
            get { return m_popupTableClass; }
        }

        /// <summary>
        /// Action info
        /// </summary>
        public string actionInfo
        {
            // Set only when a save finds a "new" row whose language and user group already exist.
            // In that case the page redraws instead of closing.
            get { return m_actionInfo; }
        }

        /// <summary>
        /// Action error
        /// </summary>
        public string actionError
        {
            get { return m_actionError; }
        }

        /// <summary>
        /// On load function
        /// </summary>
        public string onLoad
        {
            // Holds a complete onload attribute rather than a bare function name. Only
            // RunLinkPopup sets it, so for every other popup it stays empty.
            get { return m_onLoad; }
        }

		/// <summary>
		/// Set to true by RunNoPopup and by the image and text editors when their target object is
		/// not found. Nothing sets it back to false, so the default false means the OK button is
		/// shown.
		/// </summary>
		private bool m_noOKBtn;
		/// <summary>
		/// Is the OK button disabled.
		/// </summary>
		public bool noOKBtn
		{
			get {return m_noOKBtn;}
		}
		#endregion
		
		#region methods
		
		#region RunNoPopup

		/// <summary>
		/// Run popup to handle error when no popup exists.
		/// </summary>
		private void RunNoPopup()
		{
			// Used both for an unknown load value and for a request with no load value at all. It
			// sets only the OK flag, title and body and leaves the table class empty.
			m_noOKBtn = true;
			m_popupTitle = "No such popup";
			cntBody.Text = "<tr>\n<td>The specified popup does not exist, or no popup is specified</td>\n</tr>\n";
		}

		#endregion
		
		#region RunCulturePopup
		
		/// <summary>
		/// Edits which site cultures are enabled. mode defaults to "enabled" and is lower-cased. In
		/// "system" mode every site culture is offered and a save rewrites each culture's Enabled
		/// flag and persists the result. In "enabled" mode only enabled cultures are offered, and a
		/// save only reports the chosen labels back to the parent without touching the
		/// configuration. Any other mode leaves both list arrays null.
		/// </summary>
		private void RunCulturePopup()
		{
			string sSelected;
			string sMode = Request.Params.Get("mode");
			if ((sMode == null) || (sMode.Length == 0))
			{
				sMode = "enabled";
			}
			sMode = sMode.ToLower();
			// selected is used only in enabled mode, where it supplies the preselected items,
			// ';'-separated.
			string sActive = Request.Params.Get("selected");

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "Languages";

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if (m_action == "save")
			{
				// retrieve value
				sSelected = Request.Params.Get("cultures_RValues");
				// A missing posted value is treated as an empty selection, so in system mode every
				// culture ends up disabled.
				if (sSelected == null)
					sSelected = "";

				// remove selection from all configured cultures for 
				// the CMS system
				if (sMode == "system")
				{
					Evvilix.eShop.Lib.Configuration.Culture oCulture;
					// Every culture is reset to disabled first and then re-enabled only if its
					// label is among the posted items, so any culture left out of the selection
					// ends up disabled.
					foreach(object c in Evvilix.eShop.Web.Base.Domain.Site.Cultures)
					{
						// presets to not enabled
						oCulture = (Evvilix.eShop.Lib.Configuration.Culture)c;
						oCulture.Enabled = false;

						// format the selected string
						string SelectedTextValue = 
							(oCulture.Text != null) ? oCulture.Text.TextValues.GetText(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture, null) : null;

						// Retrieve default text value instead as this is used in selection list.
						if (((SelectedTextValue == null) || (SelectedTextValue.Length == 0)) && (oCulture.Text != null))
						{
							SelectedTextValue = oCulture.Text.TextValues.GetText(null, null);
						}

						// No text, go back to culture name
						if ((SelectedTextValue == null) || (SelectedTextValue.Length == 0))
						{
							// The label is derived with the same three-step fallback as in the
							// listing below: default-culture text, then default text, then the
							// culture name. The posted values are these labels, not culture names,
							// so changing one derivation without the other would stop cultures
							// from matching on save.
							SelectedTextValue = oCulture.Name;
						}

						// mark enabled if selected
						if (Array.Exists(sSelected.Split(';'), sItem => string.Equals(sItem, SelectedTextValue, StringComparison.OrdinalIgnoreCase)))
						{
							oCulture.Enabled = true;
						}

					}
					// Persisted once, after all flags have been updated. Unlike the image, text
					// and link editors, this call is not wrapped in a try/catch.
					Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
				}

				// build clientside javascript
				sb = new StringBuilder();
				// The script becomes the whole response. It writes the selection into the parent
				// element with id elementid and into its "_display" companion, fires the
				// companion's onchange, and then closes the popup through ActionCancel. Every
				// inserted value is JavaScript-string encoded because it sits inside single
				// quotes.
				sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>\n");
				sb.Append("<script language=\"JavaScript\">\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(sSelected)); 
				sb.Append("';\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("_display');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(sSelected)); 
				sb.Append("';\n");
				// onchange is invoked directly because setting value from script does not raise
				// the change event. The element is enabled for the call and disabled again
				// afterwards, and the empty catch absorbs the error thrown when no handler is
				// assigned.
				sb.Append("try {");
				sb.Append("oElement.disabled = false;");
				sb.Append("oElement.onchange();");						
				sb.Append("oElement.disabled = true;");						
				sb.Append("}\n");
				sb.Append("catch (ex) {}\n");
				sb.Append("}\n");
				sb.Append("ActionCancel ('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
				sb.Append("');\n");
				// This brace closes the outer if (oElement) block, so ActionCancel runs only when
				// the parent element with id elementid exists.
				sb.Append("}\n</script>");

				// Response.End stops page processing by raising ThreadAbortException, so the list
				// rendering below never runs after a save.
				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();
			}

			/////////////////////////////////////////////////////////////////
			// Create the html select vs. selected list
			/////////////////////////////////////////////////////////////////
			sb = new StringBuilder();
			sb.Append("<tr>\n");
			sb.Append("<td colspan=\"2\" width=\"*\">");

			// Both arrays stay null for any mode other than system or enabled.
			string[] allArray = null;
			string[] selectedArray = null;
			if (sMode == "system")
			{
				// format as global text
				string sAll = "";
				string sEnabledList = "";
				foreach (Evvilix.eShop.Lib.Configuration.Culture oCulture in Evvilix.eShop.Web.Base.Domain.Site.Cultures)
				{
					// Labels are joined with ';' and split again below. A label that itself
					// contains ';' would therefore appear as two list entries.
					if (sAll.Length > 0)
						sAll += ";";

					// format the selected string
					string SelectedTextValue = null;
					if (oCulture.Text != null)
					{
						SelectedTextValue = 
							oCulture.Text.TextValues.GetText(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture, null);

						// Retrieve default text value instead as this is used in selection list.
						if ((SelectedTextValue == null) || (SelectedTextValue.Length == 0))
						{
							SelectedTextValue = oCulture.Text.TextValues.GetText(null, null);
						}
					}

					// No text, go back to culture name
					if ((SelectedTextValue == null) || (SelectedTextValue.Length == 0))
					{
						// += on a null string yields just the name, because string concatenation
						// treats null as empty.
						SelectedTextValue += oCulture.Name;
					}
					sAll += SelectedTextValue;

					// separate list for enabled cultures
					if (oCulture.Enabled)
					{
						if (sEnabledList.Length > 0)
							sEnabledList += ";";
						sEnabledList += SelectedTextValue;
					}
				}

				// Splitting an empty string gives one empty element, so with no enabled cultures
				// selectedArray is { "" } rather than an empty array.
				allArray = sAll.Split(';');
				selectedArray = sEnabledList.Split(';');

			}
			else if (sMode == "enabled")
			{
				// format as global text
				string sAll = "";
				foreach (Evvilix.eShop.Lib.Configuration.Culture oCulture in Evvilix.eShop.Web.Base.Domain.Site.Cultures)
				{
					// Only enabled cultures
					if (oCulture.Enabled == false)
						continue;

					if (sAll.Length > 0)
						sAll += ";";

					// format the selected string
					string SelectedTextValue = null;
					if (oCulture.Text != null)
					{
						SelectedTextValue = 
							oCulture.Text.TextValues.GetText(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture, null);

						// Retrieve default text value instead as this is used in selection list.
						if ((SelectedTextValue == null) || (SelectedTextValue.Length == 0))
						{
							SelectedTextValue = oCulture.Text.TextValues.GetText(null, null);
						}
					}

					// No text, go back to culture name
					if ((SelectedTextValue == null) || (SelectedTextValue.Length == 0))
					{
						SelectedTextValue += oCulture.Name;
					}
					sAll += SelectedTextValue;
				}

				allArray = sAll.Split(';');
				// Here the preselection comes straight from the selected request parameter instead
				// of from the cultures' Enabled flags.
				selectedArray = sActive.Split(';');
			}

			// The list box is named "cultures", and the save branch reads the same name with the
			// suffix _RValues.
			sb.Append(
				BuildControl.DualListBoxDef("cultures", allArray, selectedArray)
				);

			sb.Append("</td>\n</tr>\n");
			cntBody.Text = sb.ToString();
		}

		#endregion
		
		#region RunDocumentGroupsPopup
		
		/// <summary>
		/// Picks document groups by name for a field on the parent page. A save only reports the
		/// chosen names back and never changes or persists the configuration.
		/// </summary>
		private void RunDocumentGroupsPopup()
		{
			// retrieve search parameters
			string sSelected = Request.Params.Get("selected");

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "Document Groups";

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if (m_action == "save")
			{
				// retrieve value
				sSelected = Request.Params.Get("docgroups_RValues");
				// A missing posted value becomes an empty string, so the parent field is cleared
				// rather than receiving null.
				if (sSelected == null)
					sSelected = "";

				// build clientside javascript
				sb = new StringBuilder();
				sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>\n");
				sb.Append("<script language=\"JavaScript\">\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(sSelected)); 
				sb.Append("';\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("_display');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(sSelected)); 
				// Unlike the culture script, nothing fires onchange here. This brace closes the
				// inner if, and the one before </script> closes the outer if, so ActionCancel runs
				// only when the main element exists.
				sb.Append("';\n}\n");

				sb.Append("ActionCancel ('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
				sb.Append("');\n");
				sb.Append("}\n</script>");

				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();
			}

			/////////////////////////////////////////////////////////////////
			// Create the html select vs. selected list
			/////////////////////////////////////////////////////////////////
			sb = new StringBuilder();
			sb.Append("<tr>\n");
			sb.Append("<td colspan=\"2\" width=\"*\">");

			StringBuilder sDocGroups = new StringBuilder();
			// Group names are joined with ';' and then split, giving one entry per group. With no
			// groups at all, allArray is { "" }.
			foreach (DocumentGroup dgDocGroup in Evvilix.eShop.Web.Base.Domain.Configuration.DocumentGroups)
			{
				if (sDocGroups.Length > 0)
					sDocGroups.Append(";");
				sDocGroups.Append(dgDocGroup.Name);
			}

			string[] allArray = sDocGroups.ToString().Split(';');
			// The current selection comes from the selected request parameter, ';'-separated, and
			// is passed as the preselected side of the list box.
			string[] selectedArray = sSelected.Split(';');

			sb.Append(
				BuildControl.DualListBoxDef("docgroups", allArray, selectedArray)
				);

			sb.Append("</td>\n</tr>\n");
			cntBody.Text = sb.ToString();
		}

		#endregion
		
		#region RunFileEditPopup
		
		/// <summary>
		/// Sets only the title and table class and renders an empty body.
		/// </summary>
		private void RunFileEditPopup()
		{
            Request.Params.Get("filearea");
            Request.Params.Get("filename");

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "File Edit";

			StringBuilder sb = null;

			sb = new StringBuilder();

			cntBody.Text = sb.ToString();
		}

		#endregion
		
		#region RunFileSelectPopup
		
		/// <summary>
		/// Lets the user pick a file from a file area through the Fusion.Files service. It always
		/// emits the ActionLoad and ActionNew client functions into cntScript. On save it writes
		/// either a CKEditor callback or an update of the parent field and ends the response.
		/// Otherwise it queries the file list, filtered by file area, free text and document types,
		/// and renders a search box, a select list and an iframe showing the chosen file's
		/// properties.
		/// </summary>
		private void RunFileSelectPopup()
		{
            Request.Params.Get("imageguid");

			string sFileArea = Request.Params.Get("filearea");
			string sSelected = Request.Params.Get("itemselected");
			string sDocTypes = Request.Params.Get("doctypes");
			if (string.IsNullOrEmpty(sSelected))
			{
				// itemselected takes precedence. filename is used only when itemselected is
				// missing or empty.
				sSelected = Request.Params.Get("filename");
			}

			// retrieve search parameters
			string sFreeText = Request.Params.Get("FusionFileSearch");

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "Fusion Files";

			StringBuilder sb = null;
			IMessageBody oRequest = null;
			IMessage oResponse = null;


			/////////////////////////////////////////////////////////////////
			// Create javascript for IFrame generation
			/////////////////////////////////////////////////////////////////
			sb = new StringBuilder();
			sb.Append("<script language=\"javascript\">");
			// onChange of selection list
			sb.Append("function ActionLoad() {\n");
			// ActionLoad runs when the list selection changes and points the SCDetails iframe at
			// FileProperties.aspx. The file area is fixed when the page is rendered, and the
			// filename is taken from the list's value at run time.
			sb.Append("var oSelectList = document.getElementById('");
			sb.Append("FusionFileList');\n");
			sb.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
			sb.Append("var oFrame = document.getElementById('SCDetails');\n");
			sb.Append("if (oFrame) {\n");
			sb.Append("oFrame.src = 'FileProperties.aspx?viewmode=select&filearea=");
			sb.Append(HttpUtility.JavaScriptStringEncode(sFileArea));
			sb.Append("&filename=' + ");
			sb.Append("oSelectList.value;\n");
			sb.Append("}\n}\n}\n");
			// Create new file.
			sb.Append("function ActionNew() {\n");
			// ActionNew opens an upload popup for the same file area through CreatePopupIFrame,
			// passing 300 and 200 as its size arguments.
			sb.Append("CreatePopupIFrame('fileupload', 'Upload file', '");
			sb.Append("FileUpload.aspx?filearea=");
			sb.Append(HttpUtility.JavaScriptStringEncode(sFileArea));

			// Document type
			if (sDocTypes != null && sDocTypes.Length > 0)
			{
				// Only the first document type is passed to the upload page. For "pdf,doc;xls" the
				// URL gets &doctype=pdf, while the full string is still sent as the file-list
				// filter below.
				string[] docType = sDocTypes.Split(new char[] { ',', ';' });
				sb.Append("&doctype=");
				sb.Append(HttpUtility.JavaScriptStringEncode(docType[0]));
			}

			sb.Append("', 300, 200);\n");
			sb.Append("}\n");
			sb.Append("</script>");

			// The script is assigned before the save check, so it is set on every request,
			// although a save then clears the response.
			cntScript.Text = sb.ToString();

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if (m_action == "save")
			{
				// retrieve value
				string sSelectedFile = Request.Params.Get("FusionFileList");

				// The Request indexer searches the query string, form, cookies and server
				// variables, like Params. A non-empty value selects the editor callback path
				// instead of updating the parent field.
				string ckEditorFunc = Request["CKEditorFuncNum"];

				// build clientside javascript
				sb = new StringBuilder();

				sb.AppendLine("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>");
				sb.AppendLine("<script type=\"text/javascript\">");

				// Use Popup.js method to insert file into ckEditor instead of directly accessing
				// it in the oOpener window object incase document is being edited in another site
				// on an iframe, in which case the ckEditor is a different domain and JavaScript
				// wouldn't have access to it (cross-site scripting error).
				if (!string.IsNullOrEmpty(ckEditorFunc))
				{
					// The URL handed to the editor points at view.aspx, with the file name and
					// file area URL-encoded as query values. For a file "a b.png" in area "Images"
					// this gives ...view.aspx?img=a+b.png&type=Images.
					string thumbnailSrc = string.Format("{0}?img={1}&type={2}",
						Evvilix.eShop.Web.Base.Domain.GetApplicationPath("view.aspx"),
						HttpUtility.UrlEncode(sSelectedFile),
						HttpUtility.UrlEncode(sFileArea));

					int iFuncNum;
					// A non-numeric value leaves iFuncNum at 0, because TryParse sets its out
					// value to zero on failure.
					int.TryParse(ckEditorFunc, out iFuncNum);

					// cef_FunctionNumber, URL to select etc.
					sb.AppendFormat("ActionClose('{0}', {1}, '{2}', '{3}');",
						HttpUtility.JavaScriptStringEncode(m_popupId), iFuncNum,
						HttpUtility.JavaScriptStringEncode(thumbnailSrc),
						HttpUtility.JavaScriptStringEncode(sSelectedFile));
				}
				else
				{
					// build clientside javascript
					sb.AppendFormat("var oElement = parent.document.getElementById('{0}');\n", HttpUtility.JavaScriptStringEncode(m_elementId));
					// Each assignment is guarded on its own, and ActionClose is called with only
					// the popup id whether or not the elements exist.
					sb.AppendFormat("if (oElement) oElement.value = '{0}'; \n", HttpUtility.JavaScriptStringEncode(sSelectedFile));
					sb.AppendFormat("var dElement = parent.document.getElementById('{0}_display');\n", HttpUtility.JavaScriptStringEncode(m_elementId));
					sb.AppendFormat("if (dElement) dElement.value = '{0}'\n", HttpUtility.JavaScriptStringEncode(sSelectedFile));
					sb.AppendFormat("ActionClose('{0}');", HttpUtility.JavaScriptStringEncode(m_popupId));
				}
				sb.AppendLine("</script>");

				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();
			}

			/////////////////////////////////////////////////////////////////
			// Read available Fusion files for selected file area
			/////////////////////////////////////////////////////////////////
			string[] aoFilenames = null;
			// The request always names the configured repository. filearea, freetext and doctypes
			// are added only when they are non-empty.
			oRequest = new MessageBody();
			oRequest["repository"] = Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.Repository;
			if (!string.IsNullOrEmpty(sFileArea))
			{
				oRequest["filearea"] = sFileArea;
			}
			if (!string.IsNullOrEmpty(sFreeText))
			{
				oRequest["freetext"] = sFreeText;
			}

			if (!string.IsNullOrEmpty(sDocTypes))
			{
				oRequest["doctypes"] = sDocTypes;
			}
			// The cast requires eShopClient to be a FusionClient, and throws InvalidCastException
			// otherwise.
			oResponse = ((FusionClient)Evvilix.eShop.Web.Base.Domain.eShopClient).SendRequestMessage(
					oRequest, "Fusion.Files", "GetFileList", 5000);

			if (oResponse.Body != null)
			{
				// as DataTable gives null when the files entry is missing or has another type. In
				// that case, and when there are no rows, aoFilenames stays null.
				System.Data.DataTable dtFiles = oResponse.Body["files"] as DataTable;
				if (dtFiles != null && dtFiles.Rows.Count > 0)
				{
					// Sort by file name
					dtFiles.DefaultView.Sort = "Name asc";
					if (dtFiles.Rows.Count > 0)
					{
						// loop through collection
						aoFilenames = new string[dtFiles.Rows.Count];
						// Rows are read through DefaultView, so the names come out in ascending
						// Name order rather than in table order.
						for (int i = 0; i < dtFiles.DefaultView.Count; i++)
						{
							DataRowView oRow = dtFiles.DefaultView[i];
							aoFilenames[i] = oRow["Name"].ToString();
						}
					}
				}
			}

			/////////////////////////////////////////////////////////////////
			// Create the content for the page. We'll have to pass the actual 
			// content in a seperate IFrame including parameters.
			// Tricky part here is to set first image as the actual displayed item
			/////////////////////////////////////////////////////////////////
			sSelected = SelectListArray.GetSelectedItem(aoFilenames, sSelected);

			// sSelected has just been replaced by SelectListArray.GetSelectedItem. The same value
			// then preselects the list and builds the initial iframe URL, so the details frame
			// matches the highlighted entry.
			sb = new StringBuilder();
			sb.Append("<tr>\n");
			sb.Append("<td width=\"185px\">");
			// FusionFileSearch names both this search box and the posted free-text filter read at
			// the start of the method, so a search postback re-queries with the typed text.
			sb.Append(BuildControl.ScSearch("FusionFileSearch", sFreeText));
			sb.Append("\n");
			sb.Append(
				BuildControl.SCSelectList(
					"FusionFileList",
					aoFilenames, 
					sSelected,
					"JavaScript:ActionLoad();"
				));
			sb.Append("\n");
			sb.Append("</td>\n<td width=\"*\">");

			// Add Iframe for format display
			string sCurrentURL = "FileProperties.aspx?viewmode=select"
				+ "&filearea="
				+ sFileArea
				+ "&filename="
				+ sSelected
				;
			// The initial src repeats the URL that ActionLoad builds on the client, so the frame
			// shows the preselected file before any change event fires.
			sb.Append("<iframe id=\"SCDetails\" name=\"SCDetails\" width=\"100%\" height=\"100%\" class=\"SCDetails\"");
			sb.Append(" frameborder=\"0\" marginheight=\"0\" marginwidth=\"0\" src=\"");
			sb.Append(HttpUtility.HtmlAttributeEncode(sCurrentURL));
			sb.Append("\"></iframe>");
			sb.Append("</td>\n</tr>\n");

			cntBody.Text = sb.ToString();

			// create button
			cntButtonsL.Text = BuildControl.NewButton("FusionFileNew", "New file", "NewButtonSml", "JavaScript:ActionNew();", false);
		}

		#endregion

		#region RunImageFilesPopup
		
		/// <summary>
		/// Edits the image files of one configuration Image, one row per language and user-group
		/// pair. Rows are posted as row{i}id, row{i}value and row{i}delete, plus row{i}lng and
		/// row{i}ug for new rows, with the row count in rownumber. A save updates, removes or adds
		/// ImageFile entries and persists them, then either reports the default file to the parent
		/// or redraws with a duplicate notice. "addnew" redraws the posted rows plus one empty row.
		/// </summary>
		private void RunImageFilesPopup()
		{
			// retrieve search parameters
			string sImageGuid = Request.Params.Get("imageguid");

			int iNoRows = 0;  
			string sNoRows = Request.Params.Get("rownumber");
			if ((sNoRows != null) && (sNoRows.Length > 0))
			{
				try
				{
					// A rownumber that is not a valid int falls back to 0, so the save loop then
					// processes no rows.
					iNoRows = Convert.ToInt32(sNoRows);
				}
				catch
				{
					iNoRows = 0;
				}
			}

			// retrieve current dictionary item
			Evvilix.eShop.Lib.Configuration.Image oImage = null;
			if ((sImageGuid != null) && (sImageGuid.Length > 0))
			{
				try
				{
					// Any lookup failure, including an object that is not an Image
					// (InvalidCastException), is treated as not found.
					oImage = (Evvilix.eShop.Lib.Configuration.Image)Evvilix.eShop.Web.Base.Domain.Configuration.GetObjectByGuid(sImageGuid);
				}
				catch
				{
					oImage = null;
				}
			}

			// dummy value
			m_popupTableClass = "popupframelrg";
			m_popupTitle = "Image Files";

			// no okay button if no object property was found
			if (oImage == null)
				m_noOKBtn = true;

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if (oImage != null)
			{
				if (m_action == "save")
				{
					int i = 0;
					string sFieldId;
					string sLanguage;
					string sGroup;
					string sValue;
					string sDelete;
					bool bNew;
					bool bFound;
					bool bUpdatedDuplicate = false;
					// Rows are numbered from 1 because i is incremented before use. For rownumber
					// 3 the loop reads row1 to row3.
					while (i < iNoRows)
					{
						i++;

						// is this a new item, or is it an existing item row (id = language)
						bNew = false;
						bFound = false;
						sFieldId = Request.Params.Get("row" + i + "id");
						sLanguage = null;
						sGroup = null;
						// A row id is either "new", for a row added in this dialog, or
						// "culture;group" as written into the hidden field when an existing entry
						// is listed. For example, "X;" is a culture X that applies to all groups.
						if ((sFieldId != null) && (sFieldId == "new"))
						{
							sLanguage = Request.Params.Get("row" + i + "lng");
							sGroup = Request.Params.Get("row" + i + "ug");
							bNew = true;
						}
						else if ((sFieldId != null) && (sFieldId.IndexOf(';') > -1))
						{
							string[] aIDs = sFieldId.Split(';');
							sLanguage = aIDs[0];
							sGroup = aIDs[1];
						}

						// strip empty values to create uniform results
						if ((sLanguage.Length == 0) || (sLanguage.ToLower() == "all")) 
							sLanguage = null;
						// Both an empty part and "all" in any case become null, which is how
						// unrestricted entries store their Culture and UserGroup, so the
						// comparisons below can test for null.
						if ((sGroup.Length == 0) || (sGroup.ToLower() == "all")) 
							sGroup = null;

						// retrieve value and delete flag
						sValue = Request.Params.Get("row" + i + "value");
						sDelete = Request.Params.Get("row" + i + "delete");

						// find among dictionary items
						Evvilix.eShop.Lib.Configuration.ImageFile oImageFile;
						foreach (Evvilix.eShop.Lib.Configuration.ImageFile file in oImage.ImageFiles)
						{
							// An entry matches only when both its culture and its user group equal
							// the row's, with null matching only null. The four branches spell out
							// the null and non-null combinations.
							bool bCultureMatch = false;
							if ((sLanguage == null) && (file.Culture == null) &&
								(sGroup == null) && (file.UserGroup == null))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage == null) && (file.Culture == null) &&
								(sGroup != null) && (file.UserGroup != null) && (file.UserGroup == sGroup))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage != null) && (file.Culture != null) && (file.Culture == sLanguage) &&
								(sGroup == null) && (file.UserGroup == null))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage != null) && (file.Culture != null) && (file.Culture == sLanguage) &&
								(sGroup != null) && (file.UserGroup != null) && (file.UserGroup == sGroup))
							{
								bCultureMatch = true;
							}

							if (bCultureMatch)
							{
								// An empty value or a ticked delete box removes an existing entry.
								// For a "new" row the matching entry is left alone. The break
								// right after means the loop never continues enumerating a
								// collection it has just changed.
								if ((sValue == null) || (sValue.Length == 0) || ((sDelete != null) && (sDelete == "true")))
								{
									// Only delete if existing, if new, do nothing.
									if (bNew == false)
									{
										oImage.ImageFiles.Remove(file);
									}
								}
								else 
								{
									// A new row whose language and group already exist is not
									// applied. The existing entry keeps its file, and the flag
									// triggers the duplicate notice instead of closing.
									if (bNew)
									{
										bUpdatedDuplicate = true;
									}
									else 
									{
										file.FileName = sValue;
									}
								}
								bFound = true;
								break;
							}
						}

						// new entry, add now
						if ((bFound == false) && (sValue != null) && (sValue.Length > 0) && ((sDelete == null) || (sDelete != "true")))
						{
							// A row that matched no entry and has a non-empty value not marked for
							// deletion becomes a new ImageFile with the row's culture and group,
							// either of which may be null.
							oImageFile = new ImageFile(sValue);
							oImageFile.Culture = sLanguage;
							oImageFile.UserGroup = sGroup;

							oImage.ImageFiles.Add(oImageFile);
						}
					}

					// save configuration
					Evvilix.eShop.Web.Base.Main oMain = Evvilix.eShop.Web.Base.Domain.MainClass;
					// Because exceptions are swallowed, the closing script below is written
					// whether or not persisting succeeded.
					if (oMain != null)
					{
						try
						{
							oMain.Library.eShopSession.SaveAdministratorConfiguration(false);
						}
						catch
						{
							// ignore unobtrusively
						}
					}

					// no client side javascript if duplicate value was updated.
					if (bUpdatedDuplicate)
					{
						// With a duplicate the response is not ended. Since the action is still
						// "save", the page falls through and redraws the rows from the updated
						// collection with this message set.
						m_actionInfo = "One or more duplicate values detected and removed.";
					}
					else 
					{
						// format file for edit field
						string FirstRowValue = "";
						// The parent is shown the file GetImageFile returns for the site's default
						// culture with no group, then the one for (null, null). If neither exists,
						// the value stays empty.
						if (Evvilix.eShop.Web.Base.Domain.Site != null && Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture != null)
						{
							Evvilix.eShop.Lib.Configuration.ImageFile ofile = 
								oImage.ImageFiles.GetImageFile(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture, null);
							if (ofile != null)
							{
								FirstRowValue = ofile.FileName;
							}
						}

						if ((FirstRowValue == null) || (FirstRowValue.Length == 0))
						{
							Evvilix.eShop.Lib.Configuration.ImageFile ofile = 
								oImage.ImageFiles.GetImageFile(null, null);
							if (ofile != null)
							{
								FirstRowValue = ofile.FileName;
							}
						}

						// build clientside javascript
						sb = new StringBuilder();
						sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>");
						sb.Append("<script language=\"JavaScript\">");

						sb.Append("var oElement = parent.document.getElementById('"); 
						sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
						sb.Append("');\n");
						sb.Append("if (oElement) {");
						// This editor sets innerText on the parent element rather than value.
						sb.Append("oElement.innerText = '"); 

						// Write out value if any
						/* javascript not very tolerant to return characters */
						FirstRowValue = FirstRowValue.Replace(Environment.NewLine, "\n");
						// JavaScriptStringEncode escapes quotes, backslashes and the newlines left
						// by the replacement above, so a multi-line value becomes a single quoted
						// literal containing \n escapes.
						FirstRowValue = HttpUtility.JavaScriptStringEncode(FirstRowValue);

						sb.Append(FirstRowValue); 
						sb.Append("';\n");
						sb.Append("ActionCancel ('");
						sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
						sb.Append("');\n");
						sb.Append("}\n</script>");

						Response.Clear();
						Response.Write(sb.ToString());
						Response.End();
					}
				}
				else if (m_action == "addnew")
				{
					// addnew only raises the row count. The redraw below then draws rownumber+1
					// rows from the posted values, and the last one has no posted id, so it
					// appears as an editable new row.
					iNoRows++;
				}
			}

			/////////////////////////////////////////////////////////////////
			// Build list of available culture dictionaries
			/////////////////////////////////////////////////////////////////
			if (oImage != null)
			{
				sb = new StringBuilder();
				sb.Append("<tr height=\"20px\">\n");
				sb.Append("<td colspan=\"2\">\n");
				sb.Append("<table class=\"TableHeader\"><tr>");
				sb.Append("<th height=\"20px\" width=\"110px\" class=\"TableHeader\">Language</th>");
				sb.Append("<th height=\"20px\" width=\"110px\" class=\"TableHeader\">User Group</th>");
				sb.Append("<th height=\"20px\" width=\"285px\" class=\"TableHeader\">Image</th>");
				sb.Append("<th height=\"20px\" width=\"*\" class=\"TableHeader\">Delete</th>");
				sb.Append("</tr></table>");
				sb.Append("</td>\n</tr>\n");

				sb.Append("<tr height=\"275px\" valign=\"top\">\n");
				sb.Append("<td colspan=\"2\">\n");
				sb.Append("<div class=\"TableRows\">\n");
				sb.Append("<table class=\"TableRows\"><tr>");

				// The available cultures
				if ((m_action == null) || (m_action.Length == 0) || (m_action == "save"))
				{
					// Rows are drawn from the stored entries on first display and after a save
					// that hit a duplicate. Any other action, such as addnew, redraws the posted
					// rows instead so that unsaved edits survive.
					int i = 0;
					foreach (Evvilix.eShop.Lib.Configuration.ImageFile file in oImage.ImageFiles)
					{
						// Language, either culture, both, or missing culture
						Evvilix.eShop.Lib.Configuration.Culture oCulture = null;
						bool bEnabled = false;
						// Entries without a culture are always listed. An entry for a culture is
						// listed only if that culture exists and is enabled, so entries for
						// disabled cultures are hidden but kept.
						if ((file.Culture == null) || (file.Culture.Length == 0))
						{
							bEnabled = true;
						}
						else
						{
							oCulture = (Evvilix.eShop.Lib.Configuration.Culture)
								Evvilix.eShop.Web.Base.Domain.Site.Cultures[file.Culture];
							if ((oCulture != null) && (oCulture.Enabled))
							{
								bEnabled = true;
							}
						}

						if (bEnabled)
						{
							// Increase row count
							i++;

							// FieldValue becomes the hidden row id "culture;group", with an empty
							// part for null, so ";" stands for an entry with neither. The save
							// loop splits it back into language and group.
							string FieldValue = "";

							// Default rows
							sb.Append("<tr height=\"25\">");

							// Language
							sb.Append("<td width=\"110px\">");
							if (file.Culture == null)
							{
								sb.Append("(All Languages)");
							}
							else
							{
								if (oCulture.Text != null)
								{
									sb.Append(oCulture.Text.TextValues.DefaultText);
								}
								else 
								{
									sb.Append(file.Culture);
								}
								FieldValue += file.Culture;
							}
							sb.Append("</td>\n");
							FieldValue += ";";

							// Group
							sb.Append("<td width=\"110px\">");
							if (file.UserGroup == null)
							{
								sb.Append("(All User groups)");
							}
							else
							{
								sb.Append(file.UserGroup);
								FieldValue += file.UserGroup;
							}
							sb.Append("</td>\n");

							// Value
							sb.Append("<td width=\"285px\">\n");
							sb.Append(
								BuildControl.FileSelect(
									"row"+i+"value",
									"Images",
									file.FileName
								));
							// Row numbers count only the listed entries, so row{i} does not refer
							// to a position in ImageFiles. A save matches rows to entries by
							// culture and group instead.
							sb.Append("<input type=\"hidden\" name=\"row");
							sb.Append(i);
							sb.Append("id\" value=\"");
							sb.Append(FieldValue);
							sb.Append("\" />\n");
							sb.Append("</td>\n");

							// Delete
							sb.Append("<td width=\"*\">");
							sb.Append("<input type=\"checkbox\" name=\"row");
							sb.Append(i);
							sb.Append("delete\" value=\"true\" />");
							sb.Append("</td>\n");

							sb.Append("</tr>\n");
						}
					}

					// The posted row count is the number of listed rows, not of all entries, so
					// entries hidden for disabled cultures are never read or changed by a save.
					iNoRows = i;
				}
				else 
				{
					// Redraw from posted values. Rows with no id or the id "new" get editable
					// culture and user-group selectors, while existing rows show the fixed culture
					// and group taken from their id.
					int i = 1;
					while (i <= iNoRows)
					{
						// The available cultures
						string FieldValue;
						FieldValue = Request.Params.Get("row"+i+"id");

						// Default rows
						sb.Append("<tr height=\"25\">");

						// Language
						sb.Append("<td width=\"110px\">\n");
						if ((FieldValue == null) || (FieldValue.Length == 0) || (FieldValue == "new"))
						{
							string sLNG = Request.Params.Get("row"+i+"lng");
							sb.Append(
								BuildControl.CulturesEnabledSelect(
									"row"+i+"lng",
									sLNG,
									"ADInputShort"
								));
						}
						else if (FieldValue.IndexOf(';') >= 0)
						{
							string sLNG;
							// For an id "X;Y" the language part is "X". An empty part means the
							// row applies to all languages.
							sLNG = FieldValue.Split(';')[0];
							if (sLNG.Length == 0)
							{
								sb.Append("(All Languages)");
							}
							else
							{
								Evvilix.eShop.Lib.Configuration.Culture oCulture = (Evvilix.eShop.Lib.Configuration.Culture)
									Evvilix.eShop.Web.Base.Domain.Site.Cultures[sLNG];

								if ((oCulture != null) && (oCulture.Text != null))
								{
									sb.Append(oCulture.Text.TextValues.DefaultText);
								}
								else
								{
									sb.Append(HttpUtility.HtmlEncode(sLNG));
								}
							}
						}
						sb.Append("</td>\n");

						// Group
						sb.Append("<td width=\"110px\">\n");
						if ((FieldValue == null) || (FieldValue.Length == 0) || (FieldValue == "new"))
						{
							string sUG = Request.Params.Get("row"+i+"ug");
							sb.Append(
								BuildControl.UserGroupsEnabledSelect(
									"row"+i+"ug",
									sUG,
									"ADInputShort"
								));
						}
						else if (FieldValue.IndexOf(';') >= 0)
						{
							if (FieldValue.Split(';')[1].Length == 0)
							{
								sb.Append("(All User groups)");
							}
							else
							{
								sb.Append(HttpUtility.HtmlEncode(FieldValue.Split(';')[1]));
							}
						}
						sb.Append("</td>\n");

						// Value
						sb.Append("<td width=\"285px\">\n");
						string sRowValue = Request.Params.Get("row"+i+"value");
						if (sRowValue == null) sRowValue = "";
						sb.Append(
							BuildControl.FileSelect(
								"row"+i+"value",
								"Images",
								sRowValue
							));
						sb.Append("<input type=\"hidden\" name=\"row");
						sb.Append(i);
						sb.Append("id\" value=\"");
						// Default to New, if missing
						if ((FieldValue == null) || (FieldValue.Length == 0))
							FieldValue = "new";
						// A row with no posted id, such as the one added by addnew, is written
						// back as "new" so the next save treats it as an addition.
						sb.Append(HttpUtility.HtmlAttributeEncode(FieldValue));
						sb.Append("\" />\n");
						sb.Append("</td>\n");

						// Delete
						sb.Append("<td width=\"*\">\n");
						sb.Append("<input type=\"checkbox\" name=\"row");
						sb.Append(i);
						sb.Append("delete\" value=\"true\"");
						// FieldValue is reused for the posted delete flag, so a ticked box stays
						// ticked across redraws.
						FieldValue = Request.Params.Get("row"+i+"delete");
						if ((FieldValue != null) && (FieldValue == "true"))
						{
							sb.Append(" checked=\"checked\"");
						}
						sb.Append(" />\n");
						sb.Append("</td>\n");

						sb.Append("</tr>\n");

						i++;
					}
				}
				sb.Append("</tr></table>");

				sb.Append("</div>");
				// rownumber carries the drawn row count to the next post, which is how the save
				// loop knows how many rowN fields to read.
				sb.Append("<input type=\"hidden\" name=\"rownumber\" value=\"");
				sb.Append(iNoRows);
				sb.Append("\" />\n");
				sb.Append("</td>\n</tr>\n");
				cntBody.Text = sb.ToString();
			}
			else
			{
				cntBody.Text = "The specified image object was not found.";
			}

			// create buttons
			sb = new StringBuilder();
			if (oImage != null)
			{
				sb.Append("<a class=\"InsertButton\" title=\"Add new image file\" href=\"JavaScript:ActionAddNew();\">Add</a>");
			}
			else
			{
				sb.Append("<a class=\"InsertButtonDisabled\" title=\"Add new image file\">Add</a>");
			}
			cntButtons.Text = sb.ToString();

		}

		#endregion
		
		#region RunLinkPopup
		
		/// <summary>
		/// Edits one configuration Link: its name, target, type and a type-specific Url. On save,
		/// the posted linktype decides which input supplies Url. Otherwise it renders one row per
		/// type, with only the URL row visible at first, and wires ChangeLinkType, from
		/// BuildJScript.LinkPopupChangeType, to both the body onload and the type select's change
		/// event.
		/// </summary>
		private void RunLinkPopup()
		{
			// retrieve search parameters
			string sLinkGuid = Request.Params.Get("linkguid");

			// retrieve current dictionary item
			Evvilix.eShop.Lib.Configuration.Link oLink = null;
			m_onLoad = "onload='ChangeLinkType();'";
			// With no linkguid, oLink stays null and the dialog shows the not-found text without
			// an OK button.
			if (!string.IsNullOrEmpty(sLinkGuid))
			{
				try
				{
					// as gives null for an object that is not a Link, which counts as not found.
					// Only an exception from the lookup itself falls back to a new, empty Link.
					oLink = Evvilix.eShop.Web.Base.Domain.Configuration.GetObjectByGuid(sLinkGuid) as Evvilix.eShop.Lib.Configuration.Link;
				}
				catch
				{
					oLink = new Link();
				}
			}

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "Link";

			// no okay button if no object property was found
			if (oLink != null)
			{
				cntScript.Text = BuildJScript.ScriptBlock(BuildJScript.LinkPopupChangeType());
			}
			else 
				m_noOKBtn = true;

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if ((oLink != null) && (m_action == "save"))
			{
				oLink.Name = Request.Params.Get("linkname");
				oLink.Target = Request.Params.Get("linktarget");
				string sLinkType = Request.Params.Get("linktype");
				if (!string.IsNullOrEmpty(sLinkType))
				{
					// The parse ignores case. A value that names no LinkType throws
					// ArgumentException, which is not caught. When linktype is empty, LinkType and
					// Url keep their stored values, although Name and Target have already been
					// overwritten.
					oLink.LinkType = (LinkType)Enum.Parse(typeof(LinkType), sLinkType, true);
					// Every type stores its target in the same Url property. Only the input
					// belonging to the chosen type is read, and the other type inputs are ignored.
					switch(oLink.LinkType)
					{
						case LinkType.Document: 
							oLink.Url = Request.Params.Get("linkdocument");
							break;

						case LinkType.DocumentGroup: 
							oLink.Url = Request.Params.Get("linkdocgroup");
							break;

						case LinkType.ProductGroup: 
							oLink.Url = Request.Params.Get("linkproductgroup");
							break;

						case LinkType.Product: 
							oLink.Url = Request.Params.Get("linkproductnumber");
							break;

						case LinkType.Function: 
							oLink.Url = Request.Params.Get("linkfunction");
							break;

						case LinkType.Page: 
							oLink.Url = Request.Params.Get("linkpage");
							break;

						case LinkType.Url: 
							oLink.Url = Request.Params.Get("linkurl");
							break;
					}
				}

				// save configuration
				Evvilix.eShop.Web.Base.Main oMain = Evvilix.eShop.Web.Base.Domain.MainClass;
				if (oMain != null)
				{
					try
					{
						oMain.Library.eShopSession.SaveAdministratorConfiguration(false);
					}
					catch
					{
						// ignore unobtrusively
					}
				}

				// build clientside javascript
				sb = new StringBuilder();
				sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>");
				sb.Append("<script language=\"JavaScript\">");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("');\n");
				sb.Append("if (oElement) {");
				sb.Append("oElement.value = '"); 
				// The parent field receives the link's name, not its URL.
				sb.Append(HttpUtility.JavaScriptStringEncode(oLink.Name)); 
				sb.Append("';\n");
				sb.Append("ActionCancel ('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
				sb.Append("');\n");
				sb.Append("}\n</script>");

				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();

			}

			/////////////////////////////////////////////////////////////////
			// Build list of available link properties
			/////////////////////////////////////////////////////////////////

			if (oLink != null)
			{
				/////////////////////////////////////////////////////////////
				// Add field details
				/////////////////////////////////////////////////////////////
				sb = new StringBuilder();

				// name
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td width=\"125px\">Name</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.InputBox("linkname", oLink.Name));
				sb.Append("</td>\n</tr>\n");

				// link type
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td width=\"100px\">Type</td>\n");
				sb.Append("<td width=\"*\">");
				// The type select calls ChangeLinkType on change, so the visible input row follows
				// the chosen type.
				sb.Append(
					BuildControl.LinkTypeSelect("linktype", oLink.LinkType.ToString(),
					"Javascript:ChangeLinkType();")
					);
				sb.Append("</td>\n</tr>\n");

				// document
				sb.Append("<tr id=\"trlinkdocument\" height=\"25px\" style=\"{display:none;}\">\n");
				// Each type row has the id trlink<type> and starts hidden. Every type input is
				// prefilled with the same Url, so the stored value is shown whichever type is
				// active.
				sb.Append("<td width=\"100px\">Document</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.FileSelect("linkdocument", "Documents", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// document group
				sb.Append("<tr id=\"trlinkdocgroup\" height=\"25px\" style=\"{display:none;}\">\n");
				sb.Append("<td width=\"100px\">Document Group</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.DocGroupSelect("linkdocgroup", oLink.Url));
				sb.Append("</td>\n</tr>\n");
				
				// product group
				sb.Append("<tr id=\"trlinkproductgroup\" height=\"25px\" style=\"{display:none;}\">\n");
				sb.Append("<td width=\"100px\">Product group</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.ProductGroupSelect("linkproductgroup", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// product num
				sb.Append("<tr id=\"trlinkproductnumber\" height=\"25px\" style=\"{display:none;}\">\n");
				sb.Append("<td width=\"100px\">Product number</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.InputBox("linkproductnumber", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// function
				sb.Append("<tr id=\"trlinkfunction\" height=\"25px\" style=\"{display:none;}\">\n");
				sb.Append("<td width=\"100px\">Function</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.InputBox("linkfunction", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// page
				sb.Append("<tr id=\"trlinkpage\" height=\"25px\" style=\"{display:none;}\">\n");
				sb.Append("<td width=\"100px\">Page</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.PageSelect("linkpage", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// url
				sb.Append("<tr id=\"trlinkurl\" height=\"25px\">\n");
				sb.Append("<td width=\"100px\">Url</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(BuildControl.InputBox("linkurl", oLink.Url));
				sb.Append("</td>\n</tr>\n");

				// target
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td width=\"100px\">Target</td>\n");
				sb.Append("<td width=\"*\">");
				sb.Append(
					BuildControl.LinkTargetSelect("linktarget", oLink.Target)
					);
				sb.Append("</td>\n</tr>\n");


				cntBody.Text = sb.ToString();
			}
			else
			{
				cntBody.Text = "The specified link object was not found";
			}
		}

		#endregion
		
		#region RunTextValuesPopup
		
		/// <summary>
		/// Applies the same row protocol as the image editor to the TextValues of one configuration
		/// Text. Rows are keyed by culture and user group and processed by the same match, delete,
		/// duplicate and add rules. The value cell is a LargeTextEdit with HTML-encoded content,
		/// and new entries are added through TextValues.Add.
		/// </summary>
		private void RunTextValuesPopup()
		{
			// retrieve search parameters
			string sTextGuid = Request.Params.Get("textguid");

			int iNoRows = 0;  
			string sNoRows = Request.Params.Get("rownumber");
			if ((sNoRows != null) && (sNoRows.Length > 0))
			{
				try
				{
					iNoRows = Convert.ToInt32(sNoRows);
				}
				catch
				{
					iNoRows = 0;
				}
			}

			// retrieve current dictionary item
			Evvilix.eShop.Lib.Configuration.Text oText = null;
			if ((sTextGuid != null) && (sTextGuid.Length > 0))
			{
				try
				{
					// Any lookup failure, including an object of another type
					// (InvalidCastException), leaves oText null and so shows the not-found text.
					oText = (Evvilix.eShop.Lib.Configuration.Text)Evvilix.eShop.Web.Base.Domain.Configuration.GetObjectByGuid(sTextGuid);
				}
				catch
				{
					oText = null;
				}
			}

			// dummy value
			m_popupTableClass = "popupframelrg";
			m_popupTitle = "Text Values";

			// no okay button if no object property was found
			if (oText == null)
				m_noOKBtn = true;

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			if (oText != null)
			{
				if (m_action == "save")
				{
					int i = 0;
					string sFieldId;
					string sLanguage;
					string sGroup;
					string sValue;
					string sDelete;
					bool bNew;
					bool bFound;
					bool bUpdatedDuplicate = false;
					// Rows are read as row1 to rownumber. For each, the id gives the culture and
					// group, or "new" takes them from the row's lng and ug selectors.
					while (i < iNoRows)
					{
						i++;

						// is this a new item, or is it an existing item row (id = language)
						bNew = false;
						bFound = false;
						sFieldId = Request.Params.Get("row" + i + "id");
						sLanguage = null;
						sGroup = null;
						if ((sFieldId != null) && (sFieldId == "new"))
						{
							sLanguage = Request.Params.Get("row" + i + "lng");
							sGroup = Request.Params.Get("row" + i + "ug");
							bNew = true;
						}
						else if ((sFieldId != null) && (sFieldId.IndexOf(';') > -1))
						{
							string[] aIDs = sFieldId.Split(';');
							sLanguage = aIDs[0];
							sGroup = aIDs[1];
						}

						// strip empty values to create uniform results
						if ((sLanguage.Length == 0) || (sLanguage.ToLower() == "all")) 
							sLanguage = null;
						if ((sGroup.Length == 0) || (sGroup.ToLower() == "all")) 
							sGroup = null;

						// retrieve value and delete flag
						sValue = Request.Params.Get("row" + i + "value");
						sDelete = Request.Params.Get("row" + i + "delete");

						// find among dictionary items
						foreach (Evvilix.eShop.Lib.Configuration.TextValue value in oText.TextValues)
						{
							bool bCultureMatch = false;
							if ((sLanguage == null) && (value.Culture == null) &&
								(sGroup == null) && (value.UserGroup == null))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage == null) && (value.Culture == null) &&
								(sGroup != null) && (value.UserGroup != null) && (value.UserGroup == sGroup))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage != null) && (value.Culture != null) && (value.Culture == sLanguage) &&
								(sGroup == null) && (value.UserGroup == null))
							{
								bCultureMatch = true;
							}
							else if ((sLanguage != null) && (value.Culture != null) && (value.Culture == sLanguage) &&
								(sGroup != null) && (value.UserGroup != null) && (value.UserGroup == sGroup))
							{
								bCultureMatch = true;
							}

							if (bCultureMatch)
							{
								if ((sValue == null) || (sValue.Length == 0) || ((sDelete != null) && (sDelete == "true")))
								{
									// Only delete if existing, if new, do nothing.
									if (bNew == false)
									{
										// Removal is followed by break, so the enumeration of
										// TextValues does not continue after the collection has
										// changed.
										oText.TextValues.Remove(value);
									}
								}
								else 
								{
									if (bNew)
									{
										bUpdatedDuplicate = true;
									}
									else 
									{
										value.Value = sValue;
									}
								}
								bFound = true;
								break;
							}
						}

						// new entry, add now
						if ((bFound == false) && (sValue != null) && (sValue.Length > 0) && ((sDelete == null) || (sDelete != "true")))
						{
							// New values go through TextValues.Add with the row's culture and
							// group, either of which may be null for "all".
							oText.TextValues.Add(sLanguage, sGroup, sValue);
						}
					}

					// save configuration
					Evvilix.eShop.Web.Base.Main oMain = Evvilix.eShop.Web.Base.Domain.MainClass;
					if (oMain != null)
					{
						try
						{
							oMain.Library.eShopSession.SaveAdministratorConfiguration(false);
						}
						catch
						{
							// ignore unobtrusively
						}
					}

					// no client side javascript if duplicate value was updated.
					if (bUpdatedDuplicate)
					{
						m_actionInfo = "One or more duplicate values detected and removed.";
					}
					else 
					{
						// format text for edit field
						string FirstRowValue = "";
						// The parent is shown the text for the site's default culture, falling
						// back to GetText(null, null) when that is null or empty.
						if ((Evvilix.eShop.Web.Base.Domain.Site != null)
							&& (Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture != null))
						{
							FirstRowValue = oText.TextValues.GetText(
								Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture, null
								);
						}
						if ((FirstRowValue == null) || (FirstRowValue.Length == 0))
						{
							FirstRowValue = oText.TextValues.GetText(null, null);
						}

						// build clientside javascript
						sb = new StringBuilder();
						sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>");
						sb.Append("<script language=\"JavaScript\">");

						sb.Append("var oElement = parent.document.getElementById('"); 
						sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
						sb.Append("');\n");
						sb.Append("if (oElement) {");
						sb.Append("oElement.innerText = '"); 
						
						// Write out value if any
						/* javascript not very tolerant to return characters */
						if (FirstRowValue != null)
						{
							FirstRowValue = FirstRowValue.Replace(Environment.NewLine, "\n");
							FirstRowValue = HttpUtility.JavaScriptStringEncode(FirstRowValue);
							sb.Append(FirstRowValue);
						}

						// When no text is found, the quotes close at once and the parent element's
						// innerText becomes empty.
						sb.Append("';\n");
						sb.Append("ActionCancel ('");
						sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
						sb.Append("');\n");
						sb.Append("}\n</script>");

						Response.Clear();
						Response.Write(sb.ToString());
						Response.End();
					}
				}
				else if (m_action == "addnew")
				{
					iNoRows++;
				}
			}

			/////////////////////////////////////////////////////////////////
			// Build list of available culture dictionaries
			/////////////////////////////////////////////////////////////////
			if (oText != null)
			{
				sb = new StringBuilder();
				sb.Append("<tr height=\"20px\">\n");
				sb.Append("<td colspan=\"2\">\n");
				sb.Append("<table class=\"TableHeader\"><tr>");
				sb.Append("<th height=\"20px\" width=\"110px\" class=\"TableHeader\">Language</th>");
				sb.Append("<th height=\"20px\" width=\"110px\" class=\"TableHeader\">User Group</th>");
				sb.Append("<th height=\"20px\" width=\"285px\" class=\"TableHeader\">Text</th>");
				sb.Append("<th height=\"20px\" width=\"*\" class=\"TableHeader\">Delete</th>");
				sb.Append("</tr></table>");
				sb.Append("</td>\n</tr>\n");

				sb.Append("<tr height=\"275px\" valign=\"top\">\n");
				sb.Append("<td colspan=\"2\">\n");
				sb.Append("<div class=\"TableRows\">\n");
				sb.Append("<table class=\"TableRows\"><tr>");

				// The available cultures
				if ((m_action == null) || (m_action.Length == 0) || (m_action == "save"))
				{
					int i = 0;
					foreach (Evvilix.eShop.Lib.Configuration.TextValue value in oText.TextValues)
					{
						// Language, either culture, both, or missing culture
						bool bEnabled = false;
						if ((value.Culture == null) || (value.Culture.Length == 0))
						{
							bEnabled = true;
						}
						else
						{
							Evvilix.eShop.Lib.Configuration.Culture oCulture = (Evvilix.eShop.Lib.Configuration.Culture)
								Evvilix.eShop.Web.Base.Domain.Site.Cultures[value.Culture];
							if ((oCulture != null) && (oCulture.Enabled))
							{
								bEnabled = true;
							}
						}

						if (bEnabled)
						{
							// Increase row count
							i++;

							// Default rows
							string FieldValue = "";
							sb.Append("<tr height=\"25\">");

							// Language
							sb.Append("<td width=\"110px\">");
							if (value.Culture == null)
							{
								sb.Append("(All Languages)");
							}
							else
							{
								Evvilix.eShop.Lib.Configuration.Culture oCulture = (Evvilix.eShop.Lib.Configuration.Culture)
									Evvilix.eShop.Web.Base.Domain.Site.Cultures[value.Culture];
								if (oCulture.Text != null)
								{
									sb.Append(oCulture.Text.TextValues.DefaultText);
								}
								else 
								{
									sb.Append(value.Culture);
								}
								FieldValue += value.Culture;
							}
							sb.Append("</td>\n");
							FieldValue += ";";

							// Group
							sb.Append("<td width=\"110px\">");
							if (value.UserGroup == null)
							{
								sb.Append("(All User groups)");
							}
							else
							{
								sb.Append(value.UserGroup);
								FieldValue += value.UserGroup;
							}
							sb.Append("</td>\n");

							// Value
							sb.Append("<td width=\"285px\">\n");
							// Values are passed to LargeTextEdit HTML-encoded, both from storage
							// here and from posted values on redraw, so markup in a text is shown
							// as typed.
							sb.Append(
								BuildControl.LargeTextEdit(
									"row"+i+"value",
									HttpUtility.HtmlEncode(value.Value)
									));
							sb.Append("<input type=\"hidden\" name=\"row");
							sb.Append(i);
							sb.Append("id\" value=\"");
							sb.Append(FieldValue);
							sb.Append("\" />\n");
							sb.Append("</td>\n");

							// Delete
							sb.Append("<td width=\"*\">");
							sb.Append("<input type=\"checkbox\" name=\"row");
							sb.Append(i);
							sb.Append("delete\" value=\"true\" />");
							sb.Append("</td>\n");

							sb.Append("</tr>\n");
						}
					}

					// As in the image editor, the posted count covers only the listed rows, so
					// values for disabled cultures are never processed.
					iNoRows = i;
				}
				else 
				{
					// Redraw from posted values, used for addnew. The extra row has no id and
					// therefore gets culture and group selectors.
					int i = 1;
					while (i <= iNoRows)
					{
						// The available cultures
						string FieldValue;
						FieldValue = Request.Params.Get("row"+i+"id");

						// Default rows
						sb.Append("<tr height=\"25\">");

						// Language
						sb.Append("<td width=\"110px\">\n");
						if ((FieldValue == null) || (FieldValue.Length == 0) || (FieldValue == "new"))
						{
							string sLNG = Request.Params.Get("row"+i+"lng");
							sb.Append(
								BuildControl.CulturesEnabledSelect(
									"row"+i+"lng",
									sLNG,
									"ADInputShort"
								));
						}
						else if (FieldValue.IndexOf(';') >= 0)
						{
							string sLNG;
							sLNG = FieldValue.Split(';')[0];
							if (sLNG.Length == 0)
							{
								sb.Append("(All Languages)");
							}
							else
							{
								Evvilix.eShop.Lib.Configuration.Culture oCulture = (Evvilix.eShop.Lib.Configuration.Culture)
									Evvilix.eShop.Web.Base.Domain.Site.Cultures[sLNG];

								if ((oCulture != null) && (oCulture.Text != null))
								{
									sb.Append(oCulture.Text.TextValues.DefaultText);
								}
								else
								{
									sb.Append(HttpUtility.HtmlEncode(sLNG));
								}
							}
						}
						sb.Append("</td>\n");

						// Group
						sb.Append("<td width=\"110px\">\n");
						if ((FieldValue == null) || (FieldValue.Length == 0) || (FieldValue == "new"))
						{
							string sUG = Request.Params.Get("row"+i+"ug");
							sb.Append(
								BuildControl.UserGroupsEnabledSelect(
									"row"+i+"ug",
									sUG,
									"ADInputShort"
								));
						}
						else if (FieldValue.IndexOf(';') >= 0)
						{
							if (FieldValue.Split(';')[1].Length == 0)
							{
								sb.Append("(All User groups)");
							}
							else
							{
								sb.Append(HttpUtility.HtmlEncode(FieldValue.Split(';')[1]));
							}
						}
						sb.Append("</td>\n");

						// Value
						sb.Append("<td width=\"285px\">\n");
						string sRowValue = Request.Params.Get("row"+i+"value");
						if (sRowValue == null) sRowValue = "";
						sb.Append(
							BuildControl.LargeTextEdit(
								"row"+i+"value",
								HttpUtility.HtmlEncode(sRowValue)
								));
						sb.Append("<input type=\"hidden\" name=\"row");
						sb.Append(i);
						sb.Append("id\" value=\"");
						// Default to New, if missing
						if ((FieldValue == null) || (FieldValue.Length == 0))
							FieldValue = "new";
						// A missing id is written back as "new" so the added row is treated as an
						// insertion on the next save.
						sb.Append(HttpUtility.HtmlAttributeEncode(FieldValue));
						sb.Append("\" />\n");
						sb.Append("</td>\n");

						// Delete
						sb.Append("<td width=\"*\">\n");
						sb.Append("<input type=\"checkbox\" name=\"row");
						sb.Append(i);
						sb.Append("delete\" value=\"true\"");
						FieldValue = Request.Params.Get("row"+i+"delete");
						if ((FieldValue != null) && (FieldValue == "true"))
						{
							sb.Append(" checked=\"checked\"");
						}
						sb.Append(" />\n");
						sb.Append("</td>\n");

						sb.Append("</tr>\n");

						i++;
					}
				}
				sb.Append("</tr></table>");

				sb.Append("</div>");
				sb.Append("<input type=\"hidden\" name=\"rownumber\" value=\"");
				sb.Append(iNoRows);
				sb.Append("\" />\n");
				sb.Append("</td>\n</tr>\n");
				cntBody.Text = sb.ToString();
			}
			else
			{
				cntBody.Text = "The specified text object was not found";
			}

			// create buttons
			sb = new StringBuilder();
			if (oText != null)
			{
				sb.Append("<a class=\"InsertButton\" title=\"Add new text value\" href=\"JavaScript:ActionAddNew();\">Add</a>");
			}
			else
			{
				sb.Append("<a class=\"InsertButtonDisabled\" title=\"Add new text value\">Add</a>");
			}
			cntButtons.Text = sb.ToString();

		}

		#endregion
		
		#region RunUserGroupsPopup
		
		/// <summary>
		/// Edits a user-group collection found by ugcolguid or, failing that, a temporary one
		/// seeded from the usergroups parameter. Outside usermode the dialog offers All Users, No
		/// Users or a chosen set, stored as an empty separated string, the "(No Users)" marker or
		/// the chosen names, and then saves the configuration. In usermode it shows only the list
		/// and reports the selection back without saving.
		/// </summary>
		private void RunUserGroupsPopup()
		{
			// retrieve search parameters
			string sUGColGuid = Request.Params.Get("ugcolguid");
			string sMode = Request.Params.Get("mode");

			// retrieve current dictionary item
			UserGroupNameCollection oCollection = null;
			if ((sUGColGuid != null) && (sUGColGuid.Length > 0))
			{
				try
				{
					oCollection = (UserGroupNameCollection)Evvilix.eShop.Web.Base.Domain.Configuration.GetObjectByGuid(sUGColGuid);
				}
				catch
				{
					oCollection = null;
				}
			}

			// If no collection was found, there might be a user defined list
			if (oCollection == null)
			{
				// When the guid is absent or the lookup fails, a fresh collection filled from the
				// ';'- or ','-separated usergroups parameter is edited instead.
				oCollection = new UserGroupNameCollection();
				
				// Look for a parameter
				string sUList = Request.Params.Get("usergroups");
				if ((sUList != null) && (sUList.Length > 0))
				{
					oCollection.SeparatedString = sUList;
				}
			}

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "User Groups";

			// no okay button if no object property was found
			if (oCollection != null)
				cntScript.Text = "";
			else
				m_noOKBtn = true;

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////
			string sValue = "";
			if ((oCollection != null) && (m_action == "save"))
			{
				if (sMode != "usermode")
				{
					// usergrouptype is the radio group rendered below. "none" stores the marker.
					// "specify" stores the posted names, or the marker when none were chosen.
					// Anything else, or a missing value, clears the list, and the parent is shown
					// "(All Users)".
					string sPermission = Request.Params.Get("usergrouptype");
					if (sPermission != null)
					{
						if (sPermission == "none")
						{
							oCollection.SeparatedString = "(No Users)";
							sValue = "(No Users)";
						}
						else if (sPermission == "specify")
						{
							string sUserGroups = Request.Params.Get("usergroups_RValues");
							if ((sUserGroups != null) && (sUserGroups.Length > 0))
							{
								oCollection.SeparatedString = sUserGroups;
								sValue = sUserGroups;
							}
							else
							{
								oCollection.SeparatedString = "(No Users)";
								sValue = "(No Users)";
							}
						}
						else
						{
							// any user
							oCollection.SeparatedString = "";
							sValue = "(All Users)";
						}
					}
					else
					{
						// any user
						oCollection.SeparatedString = "";
						sValue = "(All Users)";
					}

					// save configuration
					Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
				}
				else
				{
					// In usermode the posted names are returned unchanged and nothing is saved. A
					// missing value leaves sValue null, and appending null to a StringBuilder adds
					// nothing.
					sValue = Request.Params.Get("usergroups_RValues");
				}

				// prepare for clientside
				if (sValue != null)
				{
					// Encoded once here, because sValue is inserted without further encoding in
					// two places below.
					sValue = HttpUtility.JavaScriptStringEncode(sValue);
				}

				// build clientside javascript
				sb = new StringBuilder();
				sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>\n");
				sb.Append("<script language=\"JavaScript\">\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(sValue); 
				sb.Append("';\n");
				sb.Append("var oElement = parent.document.getElementById('"); 
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId)); 
				sb.Append("_display');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '"); 
				sb.Append(sValue); 
				sb.Append("';\n}\n");

				sb.Append("ActionCancel ('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
				sb.Append("');\n");
				sb.Append("}\n</script>");

				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();

			}

			/////////////////////////////////////////////////////////////////
			// Build list of available user groups
			/////////////////////////////////////////////////////////////////
			if ((oCollection != null) && (sMode != "usermode"))
			{
				/////////////////////////////////////////////////////////////
				// Add field details
				/////////////////////////////////////////////////////////////
				sb = new StringBuilder();

				// everyone 
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td colspan=\"2\" width=\"*\">");
				sb.Append("<input type=\"radio\" id='ugtype_all' name=\"usergrouptype\" value=\"all\"");
				sb.Append(" onclick=\"JavaScript:DLB_Disable('usergroups');DLB_AddAll('usergroups');\"");
				// Which radio starts checked follows the stored form: an empty collection means
				// all users, one containing "(No Users)" means none, and anything else means a
				// chosen set.
				if (oCollection.Count == 0)
				{
					sb.Append(" checked=\"true\"");
				}
				sb.Append(">All Users\n");
				sb.Append("</td>\n</tr>\n");

				// No one
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td colspan=\"2\" width=\"*\">");
				sb.Append("<input type=\"radio\" id='ugtype_none' name=\"usergrouptype\" value=\"none\"");
				sb.Append(" onclick=\"JavaScript:DLB_Disable('usergroups');DLB_RemoveAll('usergroups');\"");
				if (oCollection.Contains("(No Users)"))
				{
					sb.Append(" checked=\"true\"");
				}
				sb.Append(">No Users\n");
				sb.Append("</td>\n</tr>\n");

				// specific users
				sb.Append("<tr height=\"25px\">\n");
				sb.Append("<td colspan=\"2\" width=\"*\">");
				sb.Append("<input type=\"radio\" id='ugtype_specify' name=\"usergrouptype\" value=\"specify\"");
				sb.Append(" onclick=\"JavaScript:DLB_Enable('usergroups');\"");
				if ((oCollection.Count > 0) && ((oCollection.Contains("(No Users)") == false)))
				{
					sb.Append(" checked=\"true\"");
				}
				sb.Append(">Select User Groups\n");
				sb.Append("</td>\n</tr>\n");

				// user group list
				sb.Append("<tr>\n");
				sb.Append("<td colspan=\"2\" width=\"*\">");

				// Group names are HTML-decoded for the list box. The i < Count check keeps writes
				// inside the array, which is sized from the same Count.
				string[] aUserGroups = new string[Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups.Count];
				int i = 0;
				foreach (Evvilix.eShop.Lib.Configuration.UserGroup group in Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups)
				{
					if (i < Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups.Count)
					{
						aUserGroups[i] = Server.HtmlDecode(group.Name);
						i++;
					}
				}

				string[] saStatic = null;
				// For a chosen set, the stored names split on ';' or ',' are passed as the
				// selection. For all users, every group goes only into the second argument with
				// null as the first. For no users, every group goes into the first argument with
				// no selection.
				if ((oCollection.Count > 0) && ((oCollection.Contains("(No Users)") == false)))
				{
					saStatic = 
						oCollection.SeparatedString.Split(new char[] { ';', ',' });
					sb.Append(
						BuildControl.DualListBoxDef("usergroups", aUserGroups, saStatic)
						);
				}
				else if (oCollection.Count == 0)
				{
					sb.Append(
						BuildControl.DualListBoxDef("usergroups", null, aUserGroups)
						);
				}
				else
				{
					sb.Append(
						BuildControl.DualListBoxDef("usergroups", aUserGroups, null)
						);
				}
			
				sb.Append("</td>\n</tr>\n");

				if ((oCollection.Count == 0) || (oCollection.Contains("(No Users)")))
				{
					// The list starts disabled unless specific groups are chosen. The radio
					// buttons' onclick handlers enable or disable it afterwards.
					sb.Append("<script language=\"javascript\">DLB_Disable('usergroups')</script>");
				}

				cntBody.Text = sb.ToString();
			}
			else if (sMode == "usermode")			
			{
				sb = new StringBuilder();

				// user group list
				sb.Append("<tr>\n");
				sb.Append("<td colspan=\"2\" width=\"*\">");

				string[] aUserGroups = new string[Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups.Count];
				int i = 0;
				foreach (Evvilix.eShop.Lib.Configuration.UserGroup group in Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups)
				{
					if (i < Evvilix.eShop.Web.Base.Domain.Configuration.UserGroups.Count)
					{
						aUserGroups[i] = Server.HtmlDecode(group.Name);
						i++;
					}
				}
				{
					string[] saStatic = null;
					// In usermode the current selection comes from the collection's separated
					// string, split on ';' or ','. When that string is null, no items are
					// preselected.
					if (oCollection.SeparatedString != null)
					{
						saStatic = 
							oCollection.SeparatedString.Split(new char[] { ';', ',' });
					}
					sb.Append(
						BuildControl.DualListBoxDef("usergroups", aUserGroups, saStatic)
						);
			
					sb.Append("</td>\n</tr>\n");

					cntBody.Text = sb.ToString();
				}
			}
			else
			{
				cntBody.Text = "The specified user group object was not found";
			}
		}

		#endregion

		#region RunShowInCategoryPopup

		/// <summary>
		/// Chooses product groups to show something in, stored as group ids in a
		/// ShowCategoryCollection, with id "0" standing for the first page. Entries are displayed
		/// as "name (id=N)", and on save the id is parsed back out of each selected label, so the
		/// display format and the parsing must stay in step.
		/// </summary>
		private void RunShowInCategoryPopup()
		{
			string sUGColGuid = Request.Params.Get("ugcolguid");

			Evvilix.eShop.Lib.Configuration.ShowCategoryCollection oCollection = null;
			if (!string.IsNullOrEmpty(sUGColGuid))
			{
				try
				{
					oCollection = Evvilix.eShop.Web.Base.Domain.Configuration.GetObjectByGuid(sUGColGuid)
						as Evvilix.eShop.Lib.Configuration.ShowCategoryCollection;
				}
				catch
				{
					oCollection = null;
				}
			}

			// If no collection was found, there might be a user defined list
			if (oCollection == null)
			{
				oCollection = new Evvilix.eShop.Lib.Configuration.ShowCategoryCollection();

				// Look for a parameter
				string sUList = Request.Params.Get("showincategory");
				if (!string.IsNullOrEmpty(sUList))
				{
					// Without a stored collection, the showincategory parameter is read as a
					// ';'-separated list of ids.
					foreach (string category in sUList.Split(';'))
					{
						oCollection.Add(category);
					}
				}
			}

			// dummy value
			m_popupTableClass = "popupframenml";
			m_popupTitle = "Show in Category.";

			cntScript.Text = "";

			StringBuilder sb = null;

			/////////////////////////////////////////////////////////////////
			// Are we saving updated values?
			/////////////////////////////////////////////////////////////////

			if (m_action == "save")
			{
                // A missing showincategory_RValues leaves the collection unchanged but still saves
                // it. An empty value clears it.
                string sShowIn = Request.Params.Get("showincategory_RValues");
                if (sShowIn != null)
                {
                    if (sShowIn.Length > 0)
                    {
                        oCollection.Clear();
                        foreach (string selectedFullText in sShowIn.Split(new char[] { ';', ',' }))
                        {
                            // The id is everything after "(id=" with ')' removed: "Shoes (id=12)"
                            // gives "12". IndexOf > 0 requires text before the marker, which
                            // "First Page(id=0)" has, so the first page is stored as "0". Because
                            // labels are also split on ',', a name containing a comma breaks into
                            // pieces, and only the piece holding "(id=" adds an id.
                            if (selectedFullText.IndexOf("(id=") > 0)
                            {
                                string id = selectedFullText.Substring(selectedFullText.IndexOf("(id=") + 4);
                                id = id.Replace(")", "");
                                oCollection.Add(id);
                            }
                        }
                    }
                    else
                    {
                        oCollection.Clear();
                    }
                }

                // save configuration
                Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);

				// build clientside javascript
				sb = new StringBuilder();
				sb.Append("<script src=\"Scripts/Popup.js\" type=\"text/javascript\"></script>\n");
				sb.Append("<script language=\"JavaScript\">\n");
				sb.Append("var oElement = parent.document.getElementById('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId));
				sb.Append("');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '");
				// The parent field receives the raw selected labels, not the parsed ids.
				sb.Append(HttpUtility.JavaScriptStringEncode(sShowIn));
				sb.Append("';\n");
				sb.Append("var oElement = parent.document.getElementById('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_elementId));
				sb.Append("_display');\n");
				sb.Append("if (oElement) {\n");
				sb.Append("oElement.value = '");
				sb.Append(HttpUtility.JavaScriptStringEncode(sShowIn));
				sb.Append("';\n}\n");

				sb.Append("ActionCancel ('");
				sb.Append(HttpUtility.JavaScriptStringEncode(m_popupId));
				sb.Append("');\n");
				sb.Append("}\n</script>");

				Response.Clear();
				Response.Write(sb.ToString());
				Response.End();

			}

			/////////////////////////////////////////////////////////////
			// Add field details
			/////////////////////////////////////////////////////////////
			sb = new StringBuilder();

			sb.Append("<tr>\n");
			sb.Append("<td colspan=\"2\" width=\"*\">");

			// Create lists
			ArrayList allCategoryList = new ArrayList();
			ArrayList selectedCategoryList = new ArrayList();

			foreach (Evvilix.eShop.Lib.Configuration.ProductGroupItem group in
				Evvilix.eShop.Web.Base.Domain.Configuration.ProductGroup.GetAllProductGroupItems())
			{
				// Each product group is labelled with its default-culture title, falling back to
				// Name, followed by " (id=N)". A group with no title text collection at all is
				// listed only when its Id is positive.
				int i = group.Id;
				string sId = i.ToString();
				string sName = null;
				if (group.Title != null && group.Title.TextValues != null)
				{
					if (group.Title.TextValues.GetText(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture) != null)
					{
						sName = group.Title.TextValues.GetText(Evvilix.eShop.Web.Base.Domain.Site.DefaultCulture) + " (id=" + sId + ")";
					}
					else
					{
						sName = group.Name + " (id=" + sId + ")";
					}
				}
				else if (group.Id > 0)
				{
					sName = group.Name + " (id=" + sId + ")";
				}

				if (sName != null)
				{
					if (oCollection.Contains(sId))
					{
						// Double quotes are removed from every label, so a posted label can differ
						// from the title. The "(id=" part that the save parses is unaffected.
						selectedCategoryList.Add(sName?.Replace("\"", ""));
					}
					allCategoryList.Add(sName?.Replace("\"", ""));
				}
			}

			// Both lists are sorted alphabetically before the first-page entry is inserted at
			// index 0, so it always comes first regardless of sorting.
			allCategoryList.Sort();
			selectedCategoryList.Sort();

			if (oCollection.Contains("0"))
			{
				selectedCategoryList.Insert(0, "First Page(id=0)");
			}
			allCategoryList.Insert(0, "First Page(id=0)");

			// With nothing selected, null is passed instead of an empty array.
			if (selectedCategoryList.Count > 0)
			{
				sb.Append(
					BuildControl.DualListBoxDef("showincategory",
						allCategoryList.ToArray(typeof(string)) as string[],
						selectedCategoryList.ToArray(typeof(string)) as string[])
					);
			}
			else
			{
				sb.Append(
					BuildControl.DualListBoxDef("showincategory",
						allCategoryList.ToArray(typeof(string)) as string[], null)
					);
			}

			sb.Append("</td>\n</tr>\n");

			cntBody.Text = sb.ToString();

		}

		#endregion
		
		#endregion
		
		/// <summary>
		/// Entry point
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
        {
            // Called first, before any parameter is read or any popup is built.
            BuildHtmlElement.ValidateLoggedOnUser();

			// retrieve search parameters
			string s = Request.Params.Get("load");
			// Fields keep their empty defaults when a parameter is missing or empty, so an
			// m_action of "" means a first display rather than a save.
			if (!string.IsNullOrEmpty(s))
			{
				m_loadPopup = s;
			}

			// mode of page
			s = Request.Params.Get("action");
			if (!string.IsNullOrEmpty(s))
			{
				m_action = s;
			}

			// popup id
			s = Request.Params.Get("popupid");
			if (!string.IsNullOrEmpty(s))
			{
				m_popupId = s;
			}

			// element id
			s = Request.Params.Get("elementid");
			if (!string.IsNullOrEmpty(s))
			{
				m_elementId = s;
			}

			// load proper popup
			if (m_loadPopup.Length > 0)
			{
				// The load value is matched case-insensitively through ToLower, and each case
				// returns at once, so exactly one popup builder runs per request.
				switch(m_loadPopup.ToLower())
				{
					case "culture": 
						RunCulturePopup(); 
						return;

					case "docgroups": 
						RunDocumentGroupsPopup();
						return;

					case "fileselect":
						RunFileSelectPopup();
						return;

					case "imagefiles":
						RunImageFilesPopup();
						return;

					case "linkedit":
						RunLinkPopup();
						return;

					case "textvalues": 
						RunTextValuesPopup();
						return;

					case "usergroups": 
						RunUserGroupsPopup();
						return;

					case "showincategory":
						RunShowInCategoryPopup();
						return;

					default:
						RunNoPopup();
						return;
				}
			}

			// not found, just remove window
			RunNoPopup();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit and sets the page ID to ConfigPage.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
			this.ID = "ConfigPage";
		}
		#endregion
   }
}

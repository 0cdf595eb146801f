/*
 * Renders one admin selection panel. The panel can be a list of configuration objects, a file list
 * from the file service, a user list or a product group tree. Page_Load copies request parameters
 * into the m_ fields and dispatches on the list name to one Run method. That method writes client
 * script into cntScript and the title and description into cntTitle and cntDesc. It may first
 * delete, or import, before building the list markup for cntSelect. The Run methods share state
 * through m_itemGuid, m_itemSelected and m_loadDetails. Page_Load reads these afterwards to build
 * the details URL that detailsUrl exposes, unless the method has already set m_detailsUrl.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Web.UI;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Messaging;

using Evvilix.eShop;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.Pages
{
    /// <summary>
    /// User control whose state lives only for one request. The fields start as empty strings, so
    /// the Length checks throughout never see null unless a parameter value is assigned.
    /// </summary>
    public class SelectControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Value of the scaction parameter. The generated ActionDelete and ActionImport scripts
        /// post "delete" and "import", and these are the only values the Run methods act on.
        /// </summary>
        private String m_action = "";
        /// <summary>
        /// Only RunUsers sets this, when the user list request gets no response or an error code.
        /// RunUsers then renders it in an ActionError span under the list.
        /// </summary>
        private String m_actionError = "";
        /// <summary>
        /// RunFileManager sets this because file details use FileProperties.aspx. For every other
        /// list, Page_Load fills it after dispatch with a Details.aspx URL.
        /// </summary>
        private String m_detailsUrl = "";
        private String m_infoPopup = "";
        /// <summary>
        /// Guid of the chosen configuration object. It comes from the itemguid parameter, from a
        /// lookup of m_itemSelected, or from the posted SCSelectList value. After listing, the
        /// result of SelectListArray.GetSelectedItem replaces it.
        /// </summary>
        private String m_itemGuid = "";
        /// <summary>
        /// Meaning depends on the list. It is a collection key in the configuration-object lists, a
        /// file name in RunFileManager and a login id in RunUsers. In RunProductGroups it is
        /// compared against an item Id written as a string.
        /// </summary>
        private String m_itemSelected = "";
        /// <summary>
        /// Key passed as load= to Details.aspx, both in the generated ActionLoad/ActionNew script
        /// and in the fallback details URL. Each Run method sets it before emitting its script,
        /// because the script embeds it.
        /// </summary>
        private String m_loadDetails = "";
        /// <summary>
        /// Name of the list to show. Page_Load fills it from Page_ActionData when Page_Action is
        /// load, and the load parameter overrides that when both are present.
        /// </summary>
        private String m_loadSelectList = "";
        /// <summary>
        /// Free-text filter from the searchcriteria parameter. Empty means every item is listed.
        /// Object lists match it case-insensitively in memory, while files and users pass it to the
        /// server request.
        /// </summary>
        private String m_searchCriteria = "";

    /// <summary>
    /// Read this only after Page_Load has run; before that it is still empty.
    /// </summary>
    public string detailsUrl
    {
        get { return m_detailsUrl; }
    }
    public string infoPopup
    {
        get { return m_infoPopup; }
    }
    protected System.Web.UI.WebControls.Literal cntDesc;
    /// <summary>
    /// Receives the whole script block generated by the active Run method, so only one set of
    /// ActionLoad/ActionNew/ActionDelete functions exists per render.
    /// </summary>
    protected System.Web.UI.WebControls.Literal cntScript;
    /// <summary>
    /// Receives the search box, list or tree, buttons and any status text built by the active Run
    /// method.
    /// </summary>
    protected System.Web.UI.WebControls.Literal cntSelect;
    protected System.Web.UI.WebControls.Label cntTitle;
    /// <summary>
    /// The help image is appended with +=, so any markup the .ascx already put in this literal
    /// stays in front of it.
    /// </summary>
    protected System.Web.UI.WebControls.Literal litHelpButton;

    /// <summary>
    /// Fallback for an empty or unrecognised list name. It sets only the description, leaving
    /// title, script and list empty and m_loadDetails empty, so the fallback details URL carries an
    /// empty load value.
    /// </summary>
    private void RunNoSelectList() {
      cntDesc.Text = "The specified select list does not exist, or no select list is specified";
		}

    /// <summary>
    /// Lists the configured designs. RunDocGroups, RunGlobalImages, RunGlobalTexts, RunFreights,
    /// RunUserGroups and RunSearches follow the same order. First resolve the selected guid, then
    /// emit script, then handle a pending delete, then build the filtered name/guid list, and last
    /// render search box, list and buttons. The delete comes before listing so a removed design is
    /// already gone from the list in the same response.
    /// </summary>
    private void RunDesigns() {
      // An explicit itemguid wins. Only when it is absent is the itemselected key used as an
      // indexer into the designs collection to obtain the guid.
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        Design design = Domain.Configuration.Designs[m_itemSelected] as Design;
        m_itemGuid = design.Guid;
      }
      // The generated ActionLoad sends oSelectList.value as itemguid, so the value posted back
      // under SCSelectList (for example by ActionDelete's form submit) is treated as a guid as
      // well.
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "designdetails";
      // The help menu item is looked up under the name "Designs" in the admin menu.
      litHelpButton.Text += _GetHelpMenuUrl("Designs");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      // ActionLoad points the SCDetails frame at Details.aspx with the chosen list value as
      // itemguid, and does nothing when nothing is selected. ActionNew loads the same page with
      // action=new. ActionDelete writes "delete" into the hidden scaction field and submits the
      // PageNav form, so the next request arrives with scaction=delete and the posted SCSelectList
      // value. With m_loadDetails "designdetails", ActionLoad sets src to
      // 'Details.aspx?load=designdetails&itemguid=' plus the selected value.
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Runs only when a delete was posted and a guid is known. Any exception from the guid lookup
      // is treated as "not found". The Contains check ensures the object really is one of the
      // designs before it is removed. The administrator configuration is then saved, with argument
      // false, so the removal persists.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        Design item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Design;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.Designs.Contains(item)) {
          Domain.Configuration.Designs.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      // Builds a pipe-separated string of name¤guid pairs. For example, designs Main (guid A) and
      // Dark (guid B) with no criteria give "Main¤A|Dark¤B". With criteria, a name is taken when
      // its lower-cased form contains the lower-cased criteria, so "DARK" matches Dark.
      if (Domain.Configuration != null
					&& Domain.Configuration.Designs.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (Design design2 in Domain.Configuration.Designs) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (design2.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(design2.Name);
              items2.Append("¤");
              items2.Append(design2.Guid);
            }
          }
          else {
            items2.Append(design2.Name);
            items2.Append("¤");
            items2.Append(design2.Guid);
          }
        }
        // With no configuration or no designs, items stays null, and null is what GetSelectedItem
        // and SCSelectList receive.
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      // Whatever GetSelectedItem returns becomes the guid that Page_Load later puts into the
      // fallback details URL.
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Designs";
      cntDesc.Text = "Administer the designs for the eShop.";

      output = new StringBuilder();
      // The search box takes the name searchcriteria, which Page_Load reads back, and it is
      // prefilled with the current criteria so the filter survives postbacks.
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      // The list ID SCSelectList is the name the generated script looks up and the name read back
      // as a posted value above. Choosing an entry runs ActionLoad.
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New design", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "New design", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }

    /// <summary>
    /// Lists document groups with the same steps as RunDesigns. Details load under docgroupdetails
    /// and help is looked up as "DocumentGroups".
    /// </summary>
    private void RunDocGroups() {
      // An explicit itemguid wins. Otherwise the itemselected key is looked up in DocumentGroups
      // to get its guid.
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        DocumentGroup item = Domain.Configuration.DocumentGroups[m_itemSelected] as DocumentGroup;
        m_itemGuid = item.Guid;
      }

      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "docgroupdetails";
      litHelpButton.Text += _GetHelpMenuUrl("DocumentGroups");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Deletes only a DocumentGroup that belongs to the DocumentGroups collection. Lookup
      // failures count as not found, and the configuration is saved after a removal.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        DocumentGroup item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as DocumentGroup;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.DocumentGroups.Contains(item)) {
          Domain.Configuration.DocumentGroups.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      // Produces name¤guid entries joined by "|", matched against the criteria case-insensitively,
      // exactly as in RunDesigns.
      if (Domain.Configuration != null
					&& Domain.Configuration.DocumentGroups.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (DocumentGroup item in Domain.Configuration.DocumentGroups) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Document groups";
      cntDesc.Text = "Administer the document groups for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New document group", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "New document group", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }
    /// <summary>
    /// Lists files from a file area through the Fusion.Files service instead of the configuration.
    /// Entries are bare file names, and the chosen name is kept in m_itemSelected rather than
    /// m_itemGuid. docTypes may be null or a list split on ';' or ','. autoUpdateFileName is passed
    /// along as updatefilename to both the properties and upload pages. The method sets
    /// m_detailsUrl itself, so Page_Load's Details.aspx fallback is skipped for file areas.
    /// </summary>
    private void RunFileManager(String fileArea, String docTypes, bool autoUpdateFileName) {
      // Because m_detailsUrl is set below, this load key does not reach the details URL. The
      // generated script uses FileProperties.aspx instead of Details.aspx.
      m_loadDetails = "templatemanager";
      StringBuilder output = null;
      IMessageBody body = null;
      IMessage response = null;

      // Help key by area and types, for the combinations Page_Load passes: Documents with
      // "file;text" gives Documents, Documents with "image" gives ImageRefs, Images gives
      // ImageFiles and Templates gives TemplateFiles. Any other combination looks up an empty
      // name. docTypes is only dereferenced in the documents branch, where every caller passes a
      // non-null value.
      String help = "";
      if (fileArea.Equals("documents", StringComparison.OrdinalIgnoreCase)) {
        if (docTypes.Equals("file;text", StringComparison.OrdinalIgnoreCase)) {
          help = "Documents";
        }
        else
        if (docTypes.Equals("image", StringComparison.OrdinalIgnoreCase)) {
          help = "ImageRefs";
        }
      }
      else
      if (fileArea.Equals("images", StringComparison.OrdinalIgnoreCase)) {
        help = "ImageFiles";
      }
      else
      if (fileArea.Equals("templates", StringComparison.OrdinalIgnoreCase)) {
        help = "TemplateFiles";
      }
      litHelpButton.Text += _GetHelpMenuUrl(help);

      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'FileProperties.aspx?viewmode=");
      // Documents that are not image references open in fulledit mode; everything else opens in
      // normaledit. For example, ("Documents", "file;text") gives fulledit, while ("Documents",
      // "image") and ("Images", null) give normaledit.
      if (fileArea.Equals("documents", StringComparison.OrdinalIgnoreCase)
      && docTypes != null && docTypes != "image") {
        output.Append("fulledit");
      }
      else {
        output.Append("normaledit");
      }
      // bool.ToString yields "True" or "False", so the URL carries updatefilename=True or
      // updatefilename=False.
      output.AppendFormat("&updatefilename={0}", autoUpdateFileName.ToString());
      output.Append("&filearea=");
      output.Append(fileArea);
      output.Append("&filename=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      // ActionNew calls the page's CreatePopupIFrame with an upload URL for this file area and the
      // sizes 300 and 200, instead of loading the details frame.
      output.Append("CreatePopupIFrame('fileupload', 'Upload file', 'FileUpload.aspx?filearea=");
      output.Append(fileArea);
      if (!string.IsNullOrEmpty(docTypes)) {
        // Only the first document type is sent to the upload page. "file;text" sends "file", and
        // "image" sends "image".
        var docType = docTypes.Split(new char[] { ',', ';' })[0];
        output.Append("&doctype=");
        output.Append(docType);
      }

      output.AppendFormat("&updatefilename={0}", autoUpdateFileName.ToString());
      output.Append("', 300, 200);\n");
      output.Append("}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");
      cntScript.Text = output.ToString();

      // Deletion here uses the posted SCSelectList value, which is a file name, not m_itemGuid.
      // The DeleteFiles request has a 3000 timeout and its response is not checked. The file list
      // is requested again below, so a deleted file drops out of the same response.
      if (m_action != null && m_action == "delete") {
        String filename = Request.Params.Get("SCSelectList");
        if (filename != null && filename.Length > 0) {
          body = new MessageBody();
          body["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
          body["filearea"] = fileArea;
          body["files"] = filename;
          response = Domain.eShopClient.SendRequestMessage(body, "Fusion.Files",
            "DeleteFiles", 3000);
        }
      }

      {
        string[] items = null;

        // Only the repository is always sent. The file area, free text and document types are
        // added only when non-empty, so filtering by search text happens in the service rather
        // than in this loop.
        body = new MessageBody();
        body["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
        if (fileArea != null && fileArea.Length > 0) {
          body["filearea"] = fileArea;
        }
        if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
          body["freetext"] = m_searchCriteria;
        }
        if (docTypes != null && docTypes.Length > 0) {
          body["doctypes"] = docTypes;
        }
        response = Domain.eShopClient.SendRequestMessage(body,
          "Fusion.Files", "GetFileList", 3000);
        // Reads the "files" table from the response, and any null along the way leaves items null.
        // Names are copied through DefaultView after sorting on Name ascending, so the array is in
        // sorted order. Rows "b.txt" and "a.txt" become ["a.txt", "b.txt"]. No row filter is set,
        // so the view count equals the row count used to size the array.
        if (response != null && response.Body != null) {
          DataTable table = response.Body["files"] as DataTable;
          if (table != null && table.Rows.Count > 0) {
            table.DefaultView.Sort = "Name asc";
            if (table != null && table.Rows.Count > 0) {
              items = new String[table.Rows.Count];
              for (int i = 0; i < table.DefaultView.Count; i++) {
                DataRowView row = table.DefaultView[i];
                items[i] = row["Name"].ToString();
              }
            }
          }
        }

        // For files the selection is a file name, so the result of GetSelectedItem is kept in
        // m_itemSelected.
        m_itemSelected = SelectListArray.GetSelectedItem(items, m_itemSelected);
        m_detailsUrl = "FileProperties.aspx?viewmode=";
        // Mirrors the viewmode choice in the script, but compares the area with == and so is
        // case-sensitive. Callers pass exactly "Documents", so both choices agree.
        if (fileArea == "Documents" && docTypes != null && docTypes != "image") {
          m_detailsUrl += "fulledit";
        }
        else {
          m_detailsUrl += "normaledit";
        }
        // File area and name are URL-encoded, so names with spaces or & stay one query value. This
        // URL omits updatefilename, unlike the script version.
        m_detailsUrl += "&filearea=" +
          HttpUtility.UrlEncode(fileArea) + "&filename=" + HttpUtility.UrlEncode(m_itemSelected);

        cntTitle.Text = "File manager - " + fileArea;
        cntDesc.Text = "Administer the files for the " + fileArea + " filearea.";

        output = new StringBuilder();
        output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
        output.Append("\n");
        // Posted back with an empty value, which Page_Load ignores because it only copies
        // non-empty parameters.
        output.Append("<input type=\"hidden\" id=\"itemselected\" name=\"itemselected\" value=\"\" />");
        output.Append(BuildControl.SCSelectList("SCSelectList", items,
        m_itemSelected, "JavaScript:ActionLoad();"));
        output.Append("\n");
        output.Append(BuildControl.NewButton("SCNewItem",
          "New file", "JavaScript:ActionNew();"));
        output.Append(BuildControl.DeleteButton("SCDeleteItem",
          "Delete file", "JavaScript:ActionDelete();"));
        cntSelect.Text = output.ToString();
      }
    }
    /// <summary>
    /// Lists global images with the same steps as RunDesigns. Details load under imagedetails and
    /// help is looked up as "GlobalImages".
    /// </summary>
    private void RunGlobalImages() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the Images
        // collection.
        Image item = Domain.Configuration.Images[m_itemSelected] as Image;
        m_itemGuid = item.Guid;
      }

      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "imagedetails";
      litHelpButton.Text += _GetHelpMenuUrl("GlobalImages");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");


      cntScript.Text = output.ToString();

      // Deletes only an Image that belongs to the configuration's Images collection, then saves
      // the configuration.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        Image item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Image;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.Images.Contains(item)) {
          Domain.Configuration.Images.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      // Name¤guid entries joined by "|", filtered case-insensitively by the search criteria.
      if (Domain.Configuration != null
					&& Domain.Configuration.Images.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (Image item in Domain.Configuration.Images) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Global images";
      cntDesc.Text = "Administer the global images for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New image", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "Delete image", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }
    /// <summary>
    /// Lists global texts with the same steps as RunDesigns. Details load under textdetails and
    /// help is looked up as "GlobalTexts".
    /// </summary>
    private void RunGlobalTexts() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the Texts
        // collection.
        Text item = Domain.Configuration.Texts[m_itemSelected] as Text;
        m_itemGuid = item.Guid;
      }
        
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "textdetails";
      litHelpButton.Text += _GetHelpMenuUrl("GlobalTexts");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Deletes only a Text that belongs to the Texts collection, then saves the configuration.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        Text item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Text;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.Texts.Contains(item)) {
          Domain.Configuration.Texts.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      if (Domain.Configuration != null
					&& Domain.Configuration.Texts.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (Text item in Domain.Configuration.Texts) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Global texts";
      cntDesc.Text = "Administer the global texts for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New text", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "New text", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }
    /// <summary>
    /// Lists freight options with the same steps as RunDesigns. Page_Load reaches it for both
    /// "freights" and "freightinfo", and help is looked up as "FreightInfo".
    /// </summary>
    private void RunFreights() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the Freights
        // collection.
        Freight item = Domain.Configuration.Freights[m_itemSelected] as Freight;
        m_itemGuid = item.Guid;
      }
        
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "freightdetails";
      litHelpButton.Text += _GetHelpMenuUrl("FreightInfo");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Deletes only a Freight that belongs to the Freights collection, then saves the
      // configuration.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        Freight item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Freight;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.Freights.Contains(item)) {
          Domain.Configuration.Freights.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      if (Domain.Configuration != null
					&& Domain.Configuration.Freights.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (Freight item in Domain.Configuration.Freights) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Freight options";
      cntDesc.Text = "Administer the freight options for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New freight", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "New freight", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }
    /// <summary>
    /// Lists import profiles like RunDesigns, but with no delete handling, so a posted
    /// scaction=delete changes nothing here. Only the New button is rendered.
    /// </summary>
    private void RunImportProfiles() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the
        // ImportProfiles collection.
        ImportProfile item = Domain.Configuration.ImportProfiles[m_itemSelected] as ImportProfile;
        m_itemGuid = item.Guid;
      }
        
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "importprofiledetails";
      litHelpButton.Text += _GetHelpMenuUrl("ImportProfiles");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Name¤guid entries joined by "|", filtered case-insensitively by the search criteria.
      if (Domain.Configuration != null
					  && Domain.Configuration.ImportProfiles.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (ImportProfile item in Domain.Configuration.ImportProfiles) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);
        
      cntTitle.Text = "Import profiles";
      cntDesc.Text = "Administer the import profiles for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New import profile", "JavaScript:ActionNew();"));
      cntSelect.Text = output.ToString();
    }
    /// <summary>
    /// Shows the configured product group hierarchy as a script-built tree instead of a select
    /// list. It offers an import from the ERP system in place of New and Delete. Tree nodes call
    /// ActionLoad with their guid directly.
    /// </summary>
    private void RunProductGroups() {
      // A non-empty guid parameter overrides any itemguid that Page_Load stored.
      String value = Request.Params.Get("guid");
      if (value != null && value.Length > 0) {
        m_itemGuid = value;
      }

      m_loadDetails = "productgroupdetails";
      litHelpButton.Text += _GetHelpMenuUrl("ProductGroups");

      List<ProductGroupItem> items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      // Unlike the list pages, ActionLoad takes the guid as an argument, because tree links pass
      // it in.
      output.Append("function ActionLoad(guid) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + guid;\n");
      output.Append("}\n}\n");
      // Posts scaction=import through the hidden scaction field and the PageNav form, which the
      // branch below handles.
      output.Append("function ActionImport() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'import';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Sends the ERP client type and the current product group to eShop.Product GetProductGroups
      // with a 25000 timeout. Only a response with error code 0 replaces the configured
      // ProductGroup and saves the configuration. A null or failed response leaves it unchanged
      // without any message.
      if (m_action != null && m_action == "import") { 
        //Read product groups from Erp
        IMessage requestProductGroup = Domain.eShopClient.CreateRequestMessage("eShop.Product",
          "GetProductGroups");
        requestProductGroup.Body["ErpSystem"] = Domain.Configuration.GeneralConfiguration.ClientType;
        requestProductGroup.Body["ProductGroup"] = Domain.Configuration.ProductGroup;
        IMessage responseProductGroup = Domain.eShopClient.SendRequestMessage(requestProductGroup, 25000);
        if (responseProductGroup != null
          && responseProductGroup.Head.ErrorCode == 0) {
          Domain.Configuration.ProductGroup = responseProductGroup.Body["ProductGroup"] as ProductGroup;
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      // The hierarchy is flattened into one list and ordered with ProductGroupItemComparer before
      // nodes are emitted.
      ProductGroup group = Domain.Configuration.ProductGroup;
      if (group != null) {
        items = group.GetAllProductGroupItems();
        items.Sort(new ProductGroupItemComparer());
      }
        
      cntTitle.Text = "Product groups";
      cntDesc.Text = "Administer the product groups for the eShop.";

      output = new StringBuilder();
      // When items exist, emits the tree stylesheet and script, then JavaScript that builds an
      // EvvilixTree named zm. Node 0 with parent -1 is the root, and each item is added with its
      // Id, its Pid as parent, its title and an ActionLoad link.
      output.Append("<div id=\"ProductGroupList\" class=\"TreeList\">\n");
      if (items != null
					&& items.Count > 0) {
        int selectedId = 0;
        output.Append("<link href=\"Styles/zpidertree.css\" type=\"text/css\" rel=\"stylesheet\">");
        output.Append("<script src=\"Scripts/zpidertree.js\" type=\"text/javascript\"></script>");
        output.Append("<script language=\"JavaScript\">\n");
        output.Append("var zm = new EvvilixTree('zm');\n");
        output.Append("//The root tree node\n");
        output.Append("zm.add(0,-1,'','','root');\n");
        foreach (ProductGroupItem item in items) {
          // Id 0 is skipped because 0 is already used for the root node.
          if (item.Id != 0
          ) {
            // Only the first matching item is selected. With no itemguid and no itemselected, the
            // first non-root item in sorted order is selected, and its guid is stored so the
            // fallback details URL opens it. Otherwise an item matches on guid or on its Id as a
            // string; for example, itemselected "12" selects the item with Id 12.
            if (selectedId == 0) {
              if (m_itemGuid.Length == 0 && m_itemSelected.Length == 0) {
                m_itemGuid = item.Guid;
                selectedId = item.Id;
              }
              else
              if (item.Guid == m_itemGuid
              || item.Id.ToString() == m_itemSelected) {
                selectedId = item.Id;
              }
            }
            // The title falls back from the localized Title text for the current culture, to Name,
            // to an empty string.
            String title = "";
            if (item.Title != null)
              title = item.Title.TextValues
                .GetText(Domain.MainClass.Library.CurrentCulture, null);
            if (String.IsNullOrEmpty(title))
              title = item.Name;
            if (title == null)
              title = "";
            // The title is written inside single-quoted JavaScript strings, so apostrophes are
            // replaced; "Men's" becomes "Men&rsquo;s".
            title = title.Replace("'", "&rsquo;");
            output.Append("zm.add(");
            output.Append(item.Id);
            output.Append(", ");
            output.Append(item.Pid);
            output.Append(", '");
            output.Append(title);
            output.Append("',\"JavaScript:ActionLoad('");
            output.Append(item.Guid);
            output.Append("');\",'");
            output.Append(title);
            output.Append("');\n");
          }
        }
        output.Append("document.write(zm);\n");
        // selectedId stays 0, the root id, when nothing matched, and then no openTo call is
        // emitted.
        if (selectedId > 0) {
          output.Append("zm.openTo(");
          output.Append(selectedId);
          output.Append(");");
        };
        output.Append("</script>\n");
      }
      else {
        output.Append("No product groups is loaded, try import from ERP.");
      }
      output.Append("</div>\n");
      // The import button is rendered whether or not any groups are loaded, so an empty tree can
      // be filled from the ERP system.
      output.Append(BuildControl.TestButton("Import", "Import",
          "Import Product Groups from ERP system",
          null, "JavaScript:ActionImport();", false));
      cntSelect.Text = output.ToString();
    }

    /// <summary>
    /// Lists web users fetched from the eShop.WebUser service. The selection is a login id kept in
    /// m_itemSelected, and details load with itemselected rather than itemguid. The page has no New
    /// or Delete actions.
    /// </summary>
    private void RunUsers() {
      // An explicit itemselected wins. Otherwise the posted list value, a login id, is used.
      if (m_itemSelected.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (value != null && value.Length > 0) {
          m_itemSelected = value;
        }
      }

      m_loadDetails = "userdetails";
      litHelpButton.Text += _GetHelpMenuUrl("Users");

      String[] items = null;
      int items_count = 0;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      // Users are identified by login id, so the selected value is sent as itemselected.
      output.Append("&itemselected=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      {
        // With criteria, one OR group matches Name, LoginId, the Email attribute inside Address,
        // Design or UserGroups by LIKE. For "ann" the Address pattern is %Email="%ann%"%. Disabled
        // users are always excluded, and results are sorted by Name.
        FilterElements filter = new FilterElements();
        if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
          FilterElements filter2 = new FilterElements(
            new FilterCondition("Name", "LIKE", "%" + m_searchCriteria + "%"),
            new FilterCondition(FilterPredicates.OrElse, "LoginId", "LIKE", "%" + m_searchCriteria + "%"),
            new FilterCondition(FilterPredicates.OrElse, "Address", "LIKE", "%Email=\"%" + m_searchCriteria + "%\"%"),
            new FilterCondition(FilterPredicates.OrElse, "Design", "LIKE", "%" + m_searchCriteria + "%"),
            new FilterCondition(FilterPredicates.OrElse, "UserGroups", "LIKE", "%" + m_searchCriteria + "%")
            );
          filter.Add(filter2);
        }
        filter.Add(new FilterCondition("IsDisabledYesNo", 0));
        filter.Add(new SortCondition("Name"));
        MessageBody body2 = new MessageBody();
        body2["Conditions"] = filter;
        body2["StartRecord"] = 0;
        // At most 1000 records are requested, with a 120000 timeout. The 1000 limit pairs with the
        // count message below.
        body2["MaxRecords"] = 1000;
        IMessage response = Domain.eShopClient.SendRequestMessage(body2, "eShop.WebUser", "GetUserList", 120000);
        // A missing response and a non-zero error code both produce the same visible message. Only
        // the error code case is also logged with the server's error message.
        if (response == null) {
          m_actionError = "No response from server";
        }
        else
        if (response.Head.ErrorCode != 0) {
          Logging.Log(LogContent.Error, "Error in response. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
          m_actionError = "No response from server";
        }
        if (response != null
        && response.Body != null) {
          BrowseDataTable usersTable = response.Body["Data"] as BrowseDataTable;
          if (usersTable != null) {
            usersTable.Culture = Domain.MainClass.Library.CultureInfo;
            usersTable.AcceptChanges();
            StringBuilder items2 = new StringBuilder();
            // The count is the number of rows returned, so it can never exceed MaxRecords.
            items_count = usersTable.Rows.Count;
            // Walks the rows with FetchFirst and FetchNext. Each entry is the HTML-encoded name,
            // then ¤, then the login id, or just the login id when the name is empty, and a pipe
            // follows every entry. Rows (ann, "Ann Lee") and (bob, "") give "Ann Lee¤ann|bob|"
            // before trimming.
            if (usersTable.FetchFirst()) {
              do {
                String loginId = usersTable.GetValue((Enum)WebUserFields.LoginId).ToString();
                String name = usersTable.GetValue((Enum)WebUserFields.Name) as String;
                if (name == null || name.Length == 0) {
                  items2.Append(loginId);
                }
                else {
                  items2.Append(HttpUtility.HtmlEncode(name) + "¤" + loginId);
                }
                items2.Append("|");
              }
              while (usersTable.FetchNext());
              // Reached only after at least one row was fetched, so at least one pipe exists. The
              // trailing pipe is dropped, which leaves "Ann Lee¤ann|bob".
              items2.Length = items2.Length - 1;
              items = SelectListArray.CreateArrayFromString(items2.ToString());
            }
          }
        }
      }
        
      m_itemSelected = SelectListArray.GetSelectedItem(items, m_itemSelected);

      cntTitle.Text = "Users";
      cntDesc.Text = "Administer the users for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemSelected, "JavaScript:ActionLoad();"));
      output.Append("\n");
      // Exactly 1000 rows means the server limit may have cut the list, so the message asks for
      // narrower criteria instead of showing a count.
      if (items_count < 1000) {
        output.Append("Number of users: ");
        output.Append(items_count);
        output.Append("\n");
      }
      else {
        output.Append("The first 1000 users is displayed. <br /> Please narrow the search criteria.\n");
      }
      if (m_actionError.Length > 0) {
        output.Append("<span class=\"ActionError\">");
        output.Append(m_actionError);
        output.Append("</span>");
      }

      cntSelect.Text = output.ToString();
    }

    /// <summary>
    /// Lists user groups with the same steps as RunDesigns, but only a New button is rendered. The
    /// delete branch still acts on a posted scaction=delete. Details load under usergroupdetails
    /// and help is looked up as "Usergroups".
    /// </summary>
    private void RunUserGroups() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the UserGroups
        // collection.
        UserGroup item = Domain.Configuration.UserGroups[m_itemSelected] as UserGroup;
        m_itemGuid = item.Guid;
      }
        
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "usergroupdetails";
      litHelpButton.Text += _GetHelpMenuUrl("Usergroups");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      // Deletes only a UserGroup that belongs to the UserGroups collection, then saves the
      // configuration.
      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        UserGroup item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as UserGroup;
        } catch {
          item = null;
        }
        if (item != null
          && Domain.Configuration.UserGroups.Contains(item)) {
          Domain.Configuration.UserGroups.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      if (Domain.Configuration != null
					&& Domain.Configuration.UserGroups.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (UserGroup item in Domain.Configuration.UserGroups) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "User groups";
      cntDesc.Text = "Administer the user groups for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New user groups", "JavaScript:ActionNew();"));
      cntSelect.Text = output.ToString();
    }

    /// <summary>
    /// Lists saved searches with the same steps as RunDesigns. Searches marked ReadOnly are never
    /// removed by the delete branch.
    /// </summary>
    private void RunSearches() {
      if (m_itemGuid.Length == 0 && m_itemSelected.Length > 0) {
        // An explicit itemguid wins. Otherwise the itemselected key is looked up in the Searches
        // collection.
        Search item = Domain.Configuration.Searches[m_itemSelected] as Search;
        m_itemGuid = item.Guid;
      }
        
      if (m_itemGuid.Length == 0) {
        String value = Request.Params.Get("SCSelectList");
        if (!String.IsNullOrEmpty(value))
          m_itemGuid = value;
      }

      m_loadDetails = "searchdetails";
      litHelpButton.Text += _GetHelpMenuUrl("Searches");

      String[] items = null;
      StringBuilder output = null;
      output = new StringBuilder();
      output.Append("<script language=\"javascript\">");
      output.Append("function ActionLoad() {\n");
      output.Append("var oSelectList = document.getElementById('SCSelectList');\n");
      output.Append("if (oSelectList && oSelectList.selectedIndex >= 0) {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&itemguid=' + ");
      output.Append("oSelectList.value;\n");
      output.Append("}\n}\n}\n");
      output.Append("function ActionNew() {\n");
      output.Append("var oFrame = document.getElementById('SCDetails');\n");
      output.Append("if (oFrame) {\n");
      output.Append("oFrame.src = 'Details.aspx?load=");
      output.Append(m_loadDetails);
      output.Append("&action=new';\n");
      output.Append("}\n}\n");
      output.Append("function ActionDelete() {\n");
      output.Append("var oAction = document.getElementById('scaction');\n");
      output.Append("var oForm = document.getElementById('PageNav');\n");
      output.Append("if (oAction && oForm) {\n");
      output.Append("oAction.value = 'delete';\n");
      output.Append("oForm.submit();\n");
      output.Append("}\n}\n");
      output.Append("</script>");

      cntScript.Text = output.ToString();

      if (m_action != null && m_action == "delete" && m_itemGuid != null && m_itemGuid.Length > 0) {
        Search item = null;
        try {
          item = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Search;
        } catch {
          item = null;
        }
        // The extra ReadOnly check means a delete posted for a read-only search is ignored, and
        // the list is rendered unchanged.
        if (item != null
          && Domain.Configuration.Searches.Contains(item)
          && !item.ReadOnly) {
          Domain.Configuration.Searches.Remove(item);
          Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
      }
      if (Domain.Configuration != null
					&& Domain.Configuration.Searches.Count > 0) {
        StringBuilder items2 = new StringBuilder();
        foreach (Search item in Domain.Configuration.Searches) {
          if (items2.Length > 0)
            items2.Append("|");
          if (m_searchCriteria != null && m_searchCriteria.Length > 0) {
            if (item.Name.ToLower().IndexOf(m_searchCriteria.ToLower()) >= 0) {
              items2.Append(item.Name);
              items2.Append("¤");
              items2.Append(item.Guid);
            }
          }
          else {
            items2.Append(item.Name);
            items2.Append("¤");
            items2.Append(item.Guid);
          }
        }
        if (items2.Length > 0) {
          items = SelectListArray.CreateArrayFromString(items2.ToString());
        }
      }
      m_itemGuid = SelectListArray.GetSelectedItem(items, m_itemGuid);

      cntTitle.Text = "Search properties";
      cntDesc.Text = "Administer the search properties for the eShop.";

      output = new StringBuilder();
      output.Append(BuildControl.ScSearch("searchcriteria", m_searchCriteria));
      output.Append("\n");
      output.Append(BuildControl.SCSelectList("SCSelectList", items,
      m_itemGuid, "JavaScript:ActionLoad();"));
      output.Append("\n");
      output.Append(BuildControl.NewButton("SCNewItem",
        "New freight", "JavaScript:ActionNew();"));
      output.Append(BuildControl.DeleteButton("SCDeleteItem",
        "New freight", "JavaScript:ActionDelete();"));
      cntSelect.Text = output.ToString();
    }

    /// <summary>
    /// Builds the help image tag whose click calls ToggleInfoPopup with the HelpMenuUrl of the
    /// named item in the AdminMenu of module Admin_MainPage. If the configuration, module, menu,
    /// item or URL is missing, the tag is still returned and the call becomes ToggleInfoPopup('').
    /// </summary>
    private string _GetHelpMenuUrl(string MenuItemName) {
      string helpButtonUrl = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" " +
      "onclick=\"JavaScript:ToggleInfoPopup('";

      MenuItem item = null;
      if (Domain.Configuration != null
        && Domain.Configuration.Modules != null) {
        Module module = Domain.Configuration.Modules["Admin_MainPage"] as Module;
        Menu menu = null;
        if (module != null) {
          menu = module.Menus["AdminMenu"] as Menu;
          if (menu != null) {
            item = menu.GetMenuItem(MenuItemName, null);
          }
        }
      }
      if (item != null && item.HelpMenuUrl != null) {
        helpButtonUrl += item.HelpMenuUrl;
      }
      helpButtonUrl += "');\" title=\"Click here for help\" />";

      return helpButtonUrl;
    }

    /// <summary>
    /// Entry point for each request: read parameters, run exactly one list builder, then fill in
    /// the details URL if the builder did not.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e) {
      // User validation runs before any parameter is read or any list, delete or import request is
      // made.
      BuildHtmlElement.ValidateLoggedOnUser();
      // Page_Action=load with Page_ActionData names the list. The load parameter read next takes
      // precedence when both are given.
      String value = Request.Params.Get("Page_Action");
      if (value != null && value.ToLower() == "load") {
        value = Request.Params.Get("Page_ActionData");
        if (value != null && value.Length > 0) {
          m_loadSelectList = value;
        }
      }
      value = Request.Params.Get("load");
      if (value != null && value.Length > 0) {
        m_loadSelectList = value;
      }

      // Each parameter is copied only when non-empty, so absent values keep the empty-string
      // defaults that the Run methods test with Length.
      value = Request.Params.Get("scaction");
      if (value != null && value.Length > 0) {
        m_action = value;
      }

      value = Request.Params.Get("itemguid");
      if (value != null && value.Length > 0) {
        m_itemGuid = value;
      }

      value = Request.Params.Get("itemselected");
      if (value != null && value.Length > 0) {
        m_itemSelected = value;
      }

      value = Request.Params.Get("searchcriteria");
      if (value != null && value.Length > 0) {
        m_searchCriteria = value;
      }

      if (m_loadSelectList.Length > 0) {
        // Dispatch is case-insensitive. The three file lists share RunFileManager with different
        // area, type and filename-update arguments, and any unknown name falls through to
        // RunNoSelectList.
        switch (m_loadSelectList.ToLower()) {
          case "designs":
            RunDesigns();
            break;

          case "documents":
            RunFileManager("Documents", "file;text", false);
            break;

          case "documentgroups":
            RunDocGroups();
            break;

          case "freights":
          case "freightinfo":
            RunFreights();
            break;

          case "globalimages":
            RunGlobalImages();
            break;

          case "globaltexts":
            RunGlobalTexts();
            break;

          case "imagefiles":
            RunFileManager("Images", null, true);
            break;

          case "imagerefs":
            RunFileManager("Documents", "image", false);
            break;

          case "importprofiles":
            RunImportProfiles();
            break;

          case "productgroups":
            RunProductGroups();
            break;

          case "templatefiles":
            RunFileManager("Templates", null, true);
            break;

          case "users":
            RunUsers();
            break;

          case "usergroups":
            RunUserGroups();
            break;

          case "searches":
            RunSearches();
            break;

          default:
            RunNoSelectList();
            break;
        }
      }
      else {
        RunNoSelectList();
      }

      // Only RunFileManager sets m_detailsUrl, so every other path gets a Details.aspx URL with
      // all three values encoded. For RunDesigns with guid G and no itemselected, this gives
      // "Details.aspx?load=designdetails&itemguid=G&itemselected=".
      if (m_detailsUrl.Length == 0) {
        m_detailsUrl = "Details.aspx?load=" + HttpUtility.UrlEncode(m_loadDetails)
        + "&itemguid=" + HttpUtility.UrlEncode(m_itemGuid)
        + "&itemselected=" + HttpUtility.UrlEncode(m_itemSelected);
      }
    }

    /// <summary>
    /// InitializeComponent runs before the base OnInit, so anything it wires up is in place before
    /// the standard Init handling.
    /// </summary>
    protected override void OnInit(EventArgs e) {
      InitializeComponent();
      base.OnInit(e);
    }

    private void InitializeComponent() {

    }
  }
}

/*
 * Renders the admin screen that lists, adds and removes the template implementations of the
 * collection picked in the admin tree. Page_Load checks the user and the request parameters, then
 * calls BuildModuleImplementations, which reads the clicked collection from a TreeControl. The
 * method acts on the request's action value: delete removes an entry, add shows the input form,
 * and savenew validates and stores a new entry. It then writes the listing table. All output is
 * built as raw HTML in lblData.Text, and changes are persisted through
 * SaveAdministratorConfiguration.
 */
namespace Evvilix.eShop.Web.Admin
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using Evvilix.eShop.Lib;
    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base;

    public class ModuleImplementations : UserControl
    {
        /// <summary>
        /// Sentinel option values for the culture and design dropdowns; when posted back they are
        /// turned into null, meaning the entry applies to every culture or design.
        /// </summary>
        private const string ALL_CULTURES = "All cultures";
        private const string ALL_DESIGNS = "All designs";
        private const string QUERYSTRING_REMOVE = "&MI=Remove";
        /// <summary>
        /// Receives all generated HTML; BuildModuleImplementations resets its text first and then
        /// only appends.
        /// </summary>
        protected Label lblData;

        /// <summary>
        /// The two validation calls run outside the try block. Anything they throw is not turned
        /// into the inline error message below.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Validate Logged on User
            BuildHtmlElement.ValidateLoggedOnUser();

            //Validate input parameter(s)
            BuildHtmlElement.ValidateInputParamters();
            // Any exception while building, such as a bad cast of the clicked object or a failing
            // Replace, ends the rendering. The label then shows only the error text.
            try
            {
                BuildModuleImplementations();
            }
            catch (Exception exc)
            {
                String sTempValue = "Cant build page, Error occured: " + exc.Message;
                lblData.Text = sTempValue;
            }
        }

        /// <summary>
        /// Nothing is rendered unless the tree reports a clicked object. The whole request is
        /// handled in one pass: apply the action, build the optional input form, list the current
        /// entries, and finally append the status message.
        /// </summary>
        public void BuildModuleImplementations()
        {
            // The tree control is loaded only to ask which object is selected. It is not added to
            // the page's control tree.
            TreeControl treeControl = (TreeControl) LoadControl("TreeControl.ascx");
            object clickedObject = treeControl.GetClickedObject();
            if (clickedObject != null)
            {
                // openTree, load and type are carried into every form action and link below, so
                // the page keeps its tree context across posts.
                string sOpenTree = Page.Request["openTree"];
                string sTempValue = "";
                string sLoad = Page.Request["load"];
                string sType = Page.Request["type"];

                // Example: with load=M, type=T and openTree=X, sUrl is the current path followed
                // by ?load=M&type=T&openTree=X.
                string sUrl = Page.Request.Path + "?load=" + sLoad + "&type=" + sType + "&openTree=" + sOpenTree;
                bool bShowCategories = true;
                // Direct cast: if the clicked object is not a ModuleImplementationCollection, this
                // throws and Page_Load shows the error message.
                ModuleImplementationCollection moduleImplementationCollection = (ModuleImplementationCollection) clickedObject;
                // Starts fresh output with a closing FORM tag ahead of the forms written below.
                lblData.Text = "</FORM>";
                string sAction = Page.Request["action"];
                // Delete matches on file name, culture and design together, so entries that share
                // a file name but differ in culture or design are kept apart.
                if (sAction != null && sAction == "delete")
                {
                    //REMOVE ACTION
                    string sFileName = Page.Request["filename"];
                    string sCulture = Page.Request["culture"];
                    string sDesign = Page.Request["design"];
                    // The Remove links write a null culture or design as an empty query value.
                    // Turning empty values back into null here lets them match entries stored with
                    // null.
                    if (sDesign == "")
                    {
                        sDesign = null;
                    }
                    if (sCulture == "")
                    {
                        sCulture = null;
                    }

                    if (sFileName != null)
                    {
                        ModuleImplementation objToRemove = null;

                        // Empty Culture and Design values on stored entries are normalised to null
                        // in place, so the comparison below treats empty and null alike. This
                        // normalisation also changes the entries themselves.
                        foreach (ModuleImplementation moduleImplementation in moduleImplementationCollection)
                        {
                            if (moduleImplementation.Culture == "")
                            {
                                moduleImplementation.Culture = null;
                            }
                            if (moduleImplementation.Design == "")
                            {
                                moduleImplementation.Design = null;
                            }
                            // Example: the link for file a.ascx with culture en and no design
                            // sends design as empty, which becomes null here. It matches only the
                            // entry a.ascx/en/null, and the loop stops at the first match.
                            if (moduleImplementation.FileName == sFileName && moduleImplementation.Design == sDesign && moduleImplementation.Culture == sCulture)
                            {
                                objToRemove = moduleImplementation;
                                break;
                            }
                        }

                        // On success, the entry is removed, the parent frame is pointed back at
                        // the tree page with the same openTree so the tree reloads, and the
                        // configuration is saved.
                        if (objToRemove != null)
                        {
                            moduleImplementationCollection.Remove(objToRemove);
                            string sTreeUrl = Domain.GetApplicationPath("/admin/TreeControlAspx.aspx?openTree=" + sOpenTree);
                            sTempValue = "<script>parent.navigateMenu('" + HttpUtility.JavaScriptStringEncode(sTreeUrl) + "');</script>";
                            sTempValue = sTempValue + "The element was deleted!";
                            Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                        }
                        else
                        {
                            // No matching entry leaves the collection and the saved configuration
                            // untouched.
                            sTempValue = "Element was not found. Could not delete";
                        }
                    }
                }
                else if ((sAction != null && sAction == "add") || sAction == "savenew")
                {
                    // Stays false for plain add and for a failed savenew. In both cases the input
                    // form is rendered, and for savenew it is pre-filled with the posted file,
                    // culture and design.
                    bool bWasSaved = false;
                    string sFileName = Page.Request["filename"];
                    string sDesign = Page.Request["design"];
                    string sCulture = Page.Request["culture"];
                    string sDescription = Page.Request["Description"];
                    // Choosing the All cultures or All designs option stores null, which is how
                    // entries that apply to every culture or design are represented.
                    if (string.Equals(sCulture, ALL_CULTURES))
                    {
                        sCulture = null;
                    }
                    if (string.Equals(sDesign, ALL_DESIGNS))
                    {
                        sDesign = null;
                    }
                    // Plain add only shows the blank form. Only savenew validates and stores.
                    if (sAction == "savenew")
                    {
                        if (sFileName != null && sFileName.Length > 0)
                        {
                            // Validate (unique in Culure and Design)
                            bool isUnique = true;
                            // Uniqueness covers only the Culture and Design pair, whatever the
                            // file name. Example: if an entry with culture en and no design
                            // exists, a new entry with a different file but the same en/null pair
                            // is refused.
                            foreach (ModuleImplementation impl in moduleImplementationCollection)
                            {
                                if (impl.Culture == sCulture && impl.Design == sDesign)
                                {
                                    isUnique = false;
                                    break;
                                }
                            }

                            if (isUnique)
                            {
                                // The description is taken as posted and may be null if the field
                                // was not sent.
                                ModuleImplementation impl = new ModuleImplementation();
                                impl.Design = sDesign;
                                impl.Culture = sCulture;
                                impl.Description = sDescription;
                                impl.FileName = sFileName;
                                moduleImplementationCollection.Add(impl);
                                sTempValue = "New element is added";
                                // The tree is rebuilt with ResponseWrite cleared, and the script
                                // written below then sends the parent frame to the tree page.
                                treeControl.ResponseWrite = false;
                                treeControl._BuildTree(true);
                                string sTreeUrl = Domain.GetApplicationPath("/admin/TreeControlAspx.aspx?openTree=" + sOpenTree);
                                sTempValue = "<script>parent.navigateMenu('" + HttpUtility.JavaScriptStringEncode(sTreeUrl) + "');</script>";
                                sTempValue = sTempValue + "<span class=\"ActionInfo\">The changes are saved.</span>";
                                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                                bWasSaved = true;
                            }
                            else
                            {
                                sTempValue = "Error saving values, the values are not unique (Culture, Design).";
                            }
                        }
                        else
                        {
                            sTempValue = "Error saving values, the filename is not given.";
                        }
                    }

                    // Hiding the Templates heading avoids a second heading, since the input form
                    // already prints one.
                    if (!bWasSaved)
                    {
                        bShowCategories = false;

                        // The form posts back to sUrl with action savenew, so a submit runs the
                        // validation branch above.
                        lblData.Text += "<FORM name='saveform' id='saveform' METHOD='post' ACTION='" + HttpUtility.HtmlEncode(sUrl) + "'>";
                        lblData.Text += "<input type='hidden' name='action' id='action' value='savenew'>";
                        lblData.Text += "<TABLE BORDER='0'>";
                        lblData.Text += "<TR><TD><B>Templates</B></TD></TR>";
                        lblData.Text += "<TR><TD>TemplateFile:</TD>";
                        lblData.Text += "<TD>";
                        lblData.Text += BuildControl.FileSelect("filename", "Templates", sFileName);
                        lblData.Text += "</TD></TR>";
                        lblData.Text += "<TR><TD>Language:</TD>";
                        lblData.Text += "<TD>";
                        lblData.Text += "<select name='culture' style='width:180'>";
                        // The sentinel option comes first and carries no selected mark, so it is
                        // the default when the posted culture matches no enabled culture.
                        lblData.Text += "<option value='" + ALL_CULTURES + "'>(" + ALL_CULTURES + ")</option>";
                        eShopConfiguration configuration = Domain.Configuration;
                        if (configuration != null)
                        {
                            Site site = Domain.Site;
                            if (site != null)
                            {
                                foreach (Culture culture in site.Cultures)
                                {
                                    if (culture.Enabled)
                                    {
                                        // Only enabled cultures of the current site are offered,
                                        // and the posted culture is pre-selected when it matches
                                        // one by name.
                                        lblData.Text += "<option value='" + culture.Name + "'";
                                        if (sCulture == culture.Name)
                                        {
                                            lblData.Text += " selected";
                                        }
                                        lblData.Text += ">" + culture.Name + "</option>";
                                    }
                                }
                            }
                        }
                        lblData.Text += "</select>";
                        lblData.Text += "</TD></TR>";
                        lblData.Text += "<TR><TD>Design:</TD>";
                        lblData.Text += "<TD>";
                        lblData.Text += "<SELECT NAME='design' style='width:180'>";
                        // Designs come from the whole configuration, not from the site, and every
                        // design is listed.
                        lblData.Text += "<option value='" + ALL_DESIGNS + "'>(" + ALL_DESIGNS + ")</OPTION>";
                        if (configuration != null)
                        {
                            foreach (Design design in configuration.Designs)
                            {
                                lblData.Text += "<option value='" + design.Name + "'";
                                if (sDesign == design.Name)
                                {
                                    lblData.Text += " selected";
                                }
                                lblData.Text += ">" + design.Name + "</option>";
                            }
                        }
                        lblData.Text += "</SELECT>";
                        lblData.Text += "</TD></TR>";
                        lblData.Text += "<TR><TD>Description:</TD>";
                        lblData.Text += "<TD>";
                        lblData.Text += "<textarea name='description' style='width:180;height:80'></textarea>";
                        lblData.Text += "</TD></TR>";
                        lblData.Text += "<TR>";
                        // Cancel rewrites the hidden action to cancel before submitting. No branch
                        // handles cancel, so the page just shows the listing again with the Add
                        // new button.
                        lblData.Text += "<TD colspan='2' align='right' height='20'><input class='ButtonInput' type='submit' value=' Save ' style='height:33;width:84'><input class='ButtonInput' type='button' onclick='document.saveform.action.value=\"cancel\";document.saveform.submit();' value=' Cancel ' style='height:33;width:84'></TD>";
                        lblData.Text += "</TR>";
                        lblData.Text += "</TABLE>";
                        lblData.Text += "</FORM>";
                    }
                }

                lblData.Text += "<table border='0'>";
                if (bShowCategories)
                {
                    lblData.Text += "<TR><TD><B>Templates</B></TD></TR>";
                }

                // While the add form is shown, the Add new button is left out. After a savenew
                // attempt it is shown again.
                if (sAction != "add")
                {
                    lblData.Text += "<FORM  name='form' id='form' METHOD='post' ACTION='" + HttpUtility.HtmlEncode(sUrl) + "'><TR>";
                    lblData.Text += "<TD colspan='6' align='right' height='20'>";
                    lblData.Text = lblData.Text ?? "";
                    lblData.Text += "<input type='hidden' name='action' id='action' value='add'>";
                    lblData.Text += "<input type='button' class='ButtonInput' onclick='JavaScript:document.form.submit();' value=' Add new '></TD>";
                    lblData.Text += "</TD>";
                    lblData.Text += "</TR></form>";
                }

                lblData.Text += "<TR bgcolor='#dddddd'><TD><B>Template file</B></TD>";
                lblData.Text += "<TD><B>Language<B></TD>";
                lblData.Text += "<TD><B>Design<B></TD>";
                lblData.Text += "<TD><B>Description<B></TD>";
                lblData.Text += "<TD><B>Remove template</B></TD>";
                lblData.Text += "</TR>";
                // Each row gets an edit link that reopens the tree at that template and a Remove
                // link that calls this page with action delete.
                foreach (ModuleImplementation Entry in moduleImplementationCollection)
                {
                    string sEditUrl = "";
                    // Example: file a.ascx, culture en, no design gives Templates:a.ascx-(en^),
                    // and an entry with neither value gives Templates:a.ascx-(). Replace needs a
                    // non-empty openTree and swaps every occurrence of it in sUrl.
                    if (Entry.Culture != null || Entry.Design != null)
                    {
                        sEditUrl = sUrl.Replace(sOpenTree, "Templates:" + Entry.FileName + "-(" + Entry.Culture + "^" + Entry.Design + ")");
                    }
                    else
                    {
                        sEditUrl = sUrl.Replace(sOpenTree, "Templates:" + Entry.FileName + "-()");
                    }
                    // This acts on the whole URL, so every occurrence of Templates in it becomes
                    // Template.
                    sEditUrl = sEditUrl.Replace("Templates", "Template");
                    lblData.Text += "<TR><TD><A HREF='" + HttpUtility.HtmlEncode(sEditUrl) + "'>" + HttpUtility.HtmlEncode(Entry.FileName) + "</A></TD>";
                    lblData.Text += "<TD>" + HttpUtility.HtmlEncode(Entry.Culture) + "</TD>";
                    lblData.Text += "<TD>" + HttpUtility.HtmlEncode(Entry.Design) + "</TD>";
                    lblData.Text += "<TD>" + HttpUtility.HtmlEncode(Entry.Description) + "</TD>";
                    // Null culture or design becomes an empty query value here. The delete branch
                    // maps that back to null.
                    lblData.Text += "<TD><a href='" + HttpUtility.HtmlEncode(sUrl + "&action=delete&filename=" + Entry.FileName + "&culture=" + Entry.Culture + "&design=" + Entry.Design) + "'>Remove</A></TD>";
                    lblData.Text += "</TR>";
                }
                lblData.Text += "</TABLE>";
                // The message is written without encoding, because after a save or delete it
                // carries the navigation script.
                if (sTempValue != null && sTempValue.Length > 0)
                {
                    lblData.Text = lblData.Text + "<P>" + sTempValue + "</P>";
                }
            }
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Designer wiring: InitializeComponent runs before the base OnInit.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        #endregion
    }
}

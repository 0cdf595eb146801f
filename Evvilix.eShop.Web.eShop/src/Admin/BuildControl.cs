/*
 * Builds HTML markup as strings for an administration web site: select lists, anchor-styled
 * buttons, text inputs, a two-list picker and popup-backed editors. Every method creates its own
 * StringBuilder, appends tags and attributes in a fixed order and returns the result, so calls
 * share nothing except the constants and the configuration read through Domain. Short overloads
 * fill in null or false and forward to the longest overload, which does the work. Option lists
 * come from Domain.Configuration, Domain.Site or enum names, and an option is marked selected only
 * when it matches the given value. Popup editors keep their value in a hidden input that the form
 * posts, and SaveTextValues reads a posted field back into a Text object.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;

using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    /// Static helper methods for generating HTML elements used in the WebAdministration site.
    /// </summary>
    public static class BuildControl
    {

        #region CSS Classes

        /// <summary>
        /// Button classes come in pairs: a plain class and one ending in Disabled. The generators
        /// pick the Disabled one when isDisabled is true, and for the named buttons only when the
        /// caller passes no cssClass of its own.
        /// </summary>
        public const string class_ButtonBrowse = "BrowseButton";

        public const string class_ButtonBrowseDisabled = "BrowseButtonDisabled";

        public const string class_ButtonCancel = "CancelButton";

        public const string class_ButtonCancelDisabled = "CancelButtonDisabled";

        /// <summary>
        /// ButtonControl and its Disabled partner style the small arrow anchors of the dual list
        /// box; DLBAddButton and its siblings choose between them from isDisabled alone.
        /// </summary>
        public const string class_ButtonControl = "ButtonControl";

        public const string class_ButtonControlDisabled = "ButtonControlDisabled";

        public const string class_ButtonDelete = "DeleteButton";

        public const string class_ButtonDeleteDisabled = "DeleteButtonDisabled";

        public const string class_ButtonDownload = "DownloadButton";

        public const string class_ButtonDownloadDisabled = "DownloadButtonDisabled";

        /// <summary>
        /// EditButton and its Disabled partner style the edit anchors beside the popup-backed
        /// fields (Cultures, DocumentGroups, ImageFiles, Link, TextValues, UserGroups,
        /// ShowInCategory) and beside the large text areas.
        /// </summary>
        public const string class_ButtonEdit = "EditButton";

        public const string class_ButtonEditDisabled = "EditButtonDisabled";

        public const string class_ButtonEmail = "EmailButton";

        public const string class_ButtonEmailDisabled = "EmailButtonDisabled";

        public const string class_ButtonInsert = "InsertButton";

        public const string class_ButtonInsertDisabled = "InsertButtonDisabled";

        public const string class_ButtonNew = "NewButton";

        public const string class_ButtonNewDisabled = "NewButtonDisabled";

        public const string class_ButtonOK = "OKButton";

        public const string class_ButtonOKDisabled = "OKButtonDisabled";

        public const string class_ButtonSave = "SaveButton";

        public const string class_ButtonSaveDisabled = "SaveButtonDisabled";

        /// <summary>
        /// SearchControl uses this pair for its search anchor. When disabled, the anchor gets the
        /// Disabled class and no href.
        /// </summary>
        public const string class_ButtonSearch = "SearchButton";

        public const string class_ButtonSearchDisabled = "SearchButtonDisabled";

        public const string class_ButtonTest = "TestButton";

        public const string class_ButtonTestDisabled = "TestButtonDisabled";

        public const string class_ButtonUpload = "UploadButton";

        public const string class_ButtonUploadDisabled = "UploadButtonDisabled";

        /// <summary>
        /// Default class for nearly every select, input and textarea here. Overloads that take a
        /// cssClass fall back to it when given null, and InputBox and SearchControl also fall back
        /// when given an empty string.
        /// </summary>
        public const string class_InputNormal = "ADInputNormal";

        /// <summary>
        /// LargeTextEdit3L uses this class for its three-line textarea.
        /// </summary>
        public const string class_InputNormal3L = "ADInputNormal3L";

        public const string class_InputShort = "ADInputShort";

        /// <summary>
        /// SCSearchCriteria is the class ScSearch passes to SearchControl, and SCSelectList is the
        /// class the SCSelectList methods pass to ItemList.
        /// </summary>
        public const string class_SCSearchCriteria = "SCSearchCriteria";

        public const string class_SCSelectList = "SCSelectList";

        /// <summary>
        /// The error_ and info_ constants are fixed English status texts worded for save, delete
        /// and lookup outcomes.
        /// </summary>
        public const string error_DisplayNoObject = "No object found with the specified id.";

        public const string error_DuplicateFound = "One or more duplicate values detected and removed.";

        public const string error_SaveConfigFailed = "Save failed, could not save the configuration.";

        public const string error_SaveNameExists = "Save failed, an object with this name already exists.";

        public const string error_SaveNoObject = "Save failed, no object found.";

        public const string error_ValidateEmail = "Save failed, the email is invalid.";

        public const string error_ValidateName = "Save failed, the name contains restricted characters.";

        public const string info_ObjectDeleted = "The object is deleted.";

        public const string info_ObjectSaved = "The changes are saved.";

        /// <summary>
        /// Labels for the catch-all options. CulturesEnabledSelect and UserGroupsEnabledSelect
        /// write these as the text of an option whose value is all, and DesignSelect writes
        /// text_DefaultDesign for an option with an empty value.
        /// </summary>
        public const string text_AllCultures = "(All Languages)";
        public const string text_AllUserGroups = "(All User groups)";
        public const string text_DefaultDesign = "(Default Design)";
        /// <summary>
        /// The tooltip_ texts go into title attributes: ButtonBrowse from FileSelect, ButtonEdit
        /// from the popup editors and text areas, and ButtonSearch and InputSearch from
        /// SearchControl.
        /// </summary>
        public const string tooltip_ButtonBrowse = "Click here to browse for a file";

        public const string tooltip_ButtonEdit = "Click here to edit";

        public const string tooltip_ButtonSearch = "Click here to search";

        public const string tooltip_InputSearch = "Enter search criteria";

        #endregion

        #region Control HTML methods

        /// <summary>Generates the HTML for a Select element containing all the key attribute classes in the configuration.</summary><param name="id">The id to assign to the element.</param><param name="selectedItem">The selected one of the defined classes.</param>
        public static string ClassSelect(string id, string selectedItem)
        {
            // Passing null for the handler makes the longer overload leave out the onchange
            // attribute altogether.
            return ClassSelect(id, selectedItem, null);
        }

        /// <summary>Generates the HTML for a Select element containing all the key attribute classes in the configuration.</summary><param name="id">The id to assign to the element.</param><param name="selectedItem">The selected one of the defined classes.</param><param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string ClassSelect(string id, string selectedItem, string onChangeEvent)
        {
            // Collects the distinct ClassId values of all configured key attributes. The list is
            // seeded with an empty entry, so it always starts with a blank option, even when no
            // key attributes exist.
            ArrayList keyAttributeClasses = new ArrayList();
            KeyAttribute keyAttribute;
            string keyAttributeClassId;

            // The blank entry comes first. A selectedItem of "" selects it, while null selects
            // nothing, because String.Compare treats null as smaller than any string, the empty
            // string included.
            keyAttributeClasses.Add(string.Empty);
            foreach (var attribute in Domain.Configuration.KeyAttributes)
            {
                keyAttribute = (KeyAttribute)attribute;
                // ArrayList.Contains uses Equals, so only exact matches count as duplicates. For
                // example, "Size" and "size" both stay in the list, and because the check below
                // ignores case, a selectedItem of "SIZE" marks both options selected.
                if (!keyAttributeClasses.Contains(keyAttribute.ClassId))
                    keyAttributeClasses.Add(keyAttribute.ClassId);
            }

            StringBuilder builder = new StringBuilder();

            // Unlike the other select builders, this one closes each attribute's quote at once
            // through AppendFormat. The id fills both id and name, so the posted field name equals
            // the element id.
            builder.AppendFormat("<select id=\"{0}\" name=\"{0}\" class=\"{1}\"", id, class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
                builder.AppendFormat(" onchange=\"{0}\"", onChangeEvent);

            builder.Append(">\n");
            foreach (string keyClass in keyAttributeClasses)
            {
                // The third argument true makes the comparison ignore case, so selectedItem
                // "color" selects an option "Color". The other builders in this class compare with
                // ==, which is case sensitive.
                if (String.Compare(keyClass, selectedItem, true) == 0)
                    builder.AppendFormat("<option value=\"{0}\" selected=\"true\">{0}</option>\n", keyClass);
                else
                    builder.AppendFormat("<option value=\"{0}\">{0}</option>\n", keyClass);
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the cultures that are active in the current Site.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Culture to select from the list.</param>
        public static string CulturesEnabledSelect(string Id, string selectedItem)
        {
            // Defaults: class_InputNormal, no onchange handler, and the "all" option shown.
            return CulturesEnabledSelect(Id, selectedItem, null, null, false);
        }


        /// <summary>Generates the HTML for a Select element containing all the cultures that are active in the current Site.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Culture to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string CulturesEnabledSelect(string Id, string selectedItem, string onChangeEvent)
        {
            // Keeps the default class and the "all" option and only adds the handler.
            return CulturesEnabledSelect(Id, selectedItem, null, onChangeEvent, false); ;
        }


        /// <summary>Generates the HTML for a Select element containing all the cultures that are active in the current Site.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Culture to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string CulturesEnabledSelect(string Id, string selectedItem, string cssClass, string onChangeEvent)
        {
            return CulturesEnabledSelect(Id, selectedItem, cssClass, onChangeEvent, false);
        }

        /// <summary>Generates the HTML for a Select element containing all the cultures that are active in the current Site.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Culture to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="hideAllLang"></param>
        public static string CulturesEnabledSelect(string Id, string selectedItem, string cssClass, string onChangeEvent, bool hideAllLang)
        {
            // A null or empty selectedItem marks no culture option. The browser then shows the
            // first option, which is the "all" entry unless hideAllLang is true.
            if (selectedItem == null)
                selectedItem = "";
            if (cssClass == null)
                cssClass = class_InputNormal;


            StringBuilder builder = new StringBuilder();
            // Attributes are written open-ended. Each optional attribute starts by closing the
            // quote of the one before, for example "\" onchange=\"", and the final "\">" closes
            // whichever came last. For Id "lang" with no handler the tag becomes <select id="lang"
            // name="lang" class="ADInputNormal">.
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // The "all" option has the value all and never carries a selected attribute. It shows
            // as chosen only when no culture matches selectedItem, since browsers default a select
            // to its first option.
            if (!hideAllLang)
            {
                builder.Append("<option value=\"all\">");
                builder.Append(text_AllCultures);
                builder.Append("</option>\n");
            }

            foreach (Culture oculture in Domain.Site.Cultures)
            {
                // Disabled cultures are left out entirely, so a selectedItem that names a disabled
                // culture leaves no option selected.
                if (oculture.Enabled)
                {
                    // The display text falls back in three steps: first the text for the site's
                    // default culture, then the text stored without a culture (both looked up with
                    // a null second argument), then the culture Name. A culture named sv-SE with
                    // no texts at all therefore reads sv-SE.
                    string ctext = oculture.Text.TextValues.GetText(Domain.Site.DefaultCulture, null);
                    if (ctext == null || ctext.Length == 0)
                        ctext = oculture.Text.TextValues.GetText(null, null);
                    if (ctext == null || ctext.Length == 0)
                        ctext = oculture.Name;

                    builder.Append("<option value=\"");
                    builder.Append(oculture.Name);
                    builder.Append("\"");
                    // Exact, case-sensitive match on Name: "SV-SE" does not select "sv-SE".
                    if (selectedItem == oculture.Name)
                        builder.Append(" selected=\"true\"");
                    builder.Append(">");
                    builder.Append(ctext);
                    builder.Append("</option>\n");
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the designs in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Design to select from the list.</param>
        public static string DesignSelect(string Id, string selectedItem)
        {
            // Forwards with the default class and no handler.
            return DesignSelect(Id, selectedItem, null, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the designs in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Design to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string DesignSelect(string Id, string selectedItem, string onChangeEvent)
        {
            return DesignSelect(Id, selectedItem, null, onChangeEvent); ;
        }


        /// <summary>Generates the HTML for a Select element containing all the designs in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The Design to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string DesignSelect(string Id, string selectedItem, string cssClass, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";
            // Only null falls back to the default class. An empty string is written as given and
            // leaves the class attribute empty.
            if (cssClass == null)
                cssClass = class_InputNormal;


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // The first option has an empty value and the label text_DefaultDesign, so choosing it
            // posts an empty string. It never carries selected, so it shows as chosen whenever
            // selectedItem matches no design Name.
            builder.Append("<option value=\"\">");
            builder.Append(text_DefaultDesign);
            builder.Append("</option>\n");


            // Designs are listed in the order Domain.Configuration.Designs enumerates them, each
            // with its Name as both value and text. The loop variable named site holds a Design.
            foreach (Design site in Domain.Configuration.Designs)
            {
                builder.Append("<option value=\"");
                builder.Append(site.Name);
                builder.Append("\"");
                if (selectedItem == site.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(site.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the ProductGroup in the configuration .</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The ProductGroup Id to select from the list.</param>
        public static string ProductGroupSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler. This method always uses class_InputNormal.
            return ProductGroupSelect(Id, selectedItem, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the ProductGroup in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The ProductGroup Id to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string ProductGroupSelect(string Id, string selectedItem, string onChangeEvent)
        {
            // With null turned into "", no product group option is marked, and the leading blank
            // option shows as chosen.
            if (selectedItem == null)
                selectedItem = "";

            var builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);


            // String.IsNullOrEmpty performs the same test the sibling methods spell out as a null
            // check plus Length > 0.
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // A blank option with an empty value leads the list, so the user can choose no product
            // group.
            builder.Append("<option value=\"\">");
            builder.Append("</option>\n");

            // Takes every product group item from the configuration, whatever its place in the
            // group tree.
            var allProductGroupItems = Domain.Configuration.ProductGroup.GetAllProductGroupItems();

            // The items are sorted with ProductGroupTitleComparer before rendering, so the option
            // order follows that comparer rather than the stored order. Sort rearranges the list
            // object that GetAllProductGroupItems returned.
            allProductGroupItems.Sort(new ProductGroupTitleComparer());

            foreach (var pg in allProductGroupItems)
            {
                // Only items with a positive Id get an option. An Id of 0 or below is skipped.
                if (pg.Id > 0)
                {
                    builder.AppendFormat("<option value=\"{0}\"", pg.Id);

                    // Selection compares against the decimal text of Id, so selectedItem must be
                    // written exactly as Id.ToString() produces it: "12" selects Id 12, but "012"
                    // does not.
                    if (selectedItem == pg.Id.ToString())
                        builder.Append(" selected=\"true\"");

                    builder.Append(">");
                    string pgName = null;
                    // The title in the site's default culture is used only when Title, its
                    // TextValues and Domain.Site are all present and the lookup returns non-null.
                    // The && chain checks each step before the next one is read.
                    if (pg.Title != null && pg.Title.TextValues != null
                        && Domain.Site != null &&
                        pg.Title.TextValues.GetText(Domain.Site.DefaultCulture) != null)
                    {
                        // The Id goes in parentheses with no space, so a group with Id 12 and
                        // title Shoes shows as Shoes(12).
                        pgName = pg.Title.TextValues.GetText(Domain.Site.DefaultCulture) + "(" + pg.Id + ")";
                    }

                    // pgName is still null only when one of the guards above failed. In that case
                    // the Name is used the same way: a group named shoes with Id 12 reads
                    // shoes(12).
                    if (string.IsNullOrEmpty(pgName))
                    {
                        pgName = pg.Name + "(" + pg.Id + ")";
                    }

                    builder.Append(pgName);
                    builder.Append("</option>\n");
                }
            }

            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the DocumentGroups in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The DocumentGroup to select from the list.</param>
        public static string DocGroupSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return DocGroupSelect(Id, selectedItem, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the DocumentGroups in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The DocumentGroup to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string DocGroupSelect(string Id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // An empty first option comes first, then one option per document group in
            // configuration order, with Name as both value and text.
            builder.Append("<option value=\"\">");
            builder.Append("</option>\n");

            foreach (DocumentGroup documentGroup in Domain.Configuration.DocumentGroups)
            {

                builder.Append("<option value=\"");
                builder.Append(documentGroup.Name);
                builder.Append("\"");
                // Exact, case-sensitive comparison of selectedItem with the group Name.
                if (selectedItem == documentGroup.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(documentGroup.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the format types.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The FormatType to select from the list.</param>
        public static string FormatTypeSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return FormatTypeSelect(Id, selectedItem, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the format types.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The FormatType to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string FormatTypeSelect(string Id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");
            // The options come from the names of the FormatType enum rather than from
            // configuration, so adding an enum member adds an option.
            String[] names = Enum.GetNames(typeof(FormatType));

            if (names != null && names.Length > 0)
            {
                // Array.Sort on strings uses the default culture-sensitive comparer, so the
                // options appear alphabetically rather than in declaration order.
                Array.Sort(names);
                foreach (String name in names)
                {
                    // The member named Undefined is never offered. There is no blank option
                    // either, so when nothing matches, the first sorted name shows as chosen.
                    if (name == "Undefined")
                        continue;
                    builder.Append("<option value=\"");
                    builder.Append(name);
                    builder.Append("\"");
                    if (selectedItem == name)
                        builder.Append(" selected=\"true\"");
                    builder.Append(">");
                    builder.Append(name);
                    builder.Append("</option>\n");
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the import profiles in the configuration.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The importprofile to select from the list.</param>
        /// <param name="isDisabled"></param>
        public static string ImportProfileSelect(string Id, string selectedItem, bool isDisabled)
        {
            // Uses the default class and no handler; isDisabled passes through unchanged.
            return ImportProfileSelect(Id, selectedItem, null, null, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the import profiles in the configuration.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The importprofile to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string ImportProfileSelect(string Id, string selectedItem, string onChangeEvent, bool isDisabled)
        {
            // Uses the default class and keeps the handler.
            return ImportProfileSelect(Id, selectedItem, null, onChangeEvent, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the import profiles in the configuration.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItem">The importprofile to select from the list.</param>
        /// <param name="cssClass"></param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string ImportProfileSelect(string id, string selectedItem, string cssClass, string onChangeEvent, bool isDisabled)
        {
            if (selectedItem == null)
                selectedItem = "";


            // Only null falls back to class_InputNormal. An empty string is written as given.
            if (cssClass == null)
                cssClass = class_InputNormal;

            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            // A disabled select is not submitted with its form, so when isDisabled is true the
            // post carries no value under this id.
            if (isDisabled)
                builder.Append("\" disabled=\"true");

            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            builder.Append("<option value=\"\">");
            builder.Append("</option>\n");

            // Each option uses ImportProfileNo as its value and Name as its text, so the posted
            // value is the number, not the name.
            foreach (ImportProfile importprofile in Domain.Configuration.ImportProfiles)
            {
                builder.Append("<option value=\"");
                builder.Append(importprofile.ImportProfileNo);
                builder.Append("\"");
                // The match goes through ImportProfileNo.ToString(), so selectedItem must be
                // exactly that text.
                if (selectedItem == importprofile.ImportProfileNo.ToString())
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(importprofile.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing the specified items.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="items">A String array with the items to include in the list.</param>
        /// <param name="selectedItem">The item to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onSelect">The name of the javascript function to call when the item is selected in the list.</param>
        public static string ItemList(string Id, string[] items, string selectedItem, string cssClass, string onSelect)
        {
            // Forwards with no double-click handler, the "¤" split turned on and the list enabled.
            return ItemList(Id, items, selectedItem, cssClass, onSelect, null, false, false);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing the specified items.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="items">A String array with the items to include in the list.</param>
        /// <param name="selectedItem">The item to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onSelect">The name of the javascript function to call when the item is selected in the list.</param>
        /// <param name="noSeparator"></param>
        public static string ItemList(string Id, string[] items, string selectedItem, string cssClass, string onSelect, bool noSeparator)
        {
            // noSeparator true turns off the "¤" split, so every item is used whole as both value
            // and text.
            return ItemList(Id, items, selectedItem, cssClass, onSelect, null, noSeparator, false);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing the specified items.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="items">A String array with the items to include in the list.</param>
        /// <param name="selectedItem">The item to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onSelect">The name of the javascript function to call when the item is selected in the list.</param>
        /// <param name="noSeparator"></param>
        /// <param name="isDisabled"></param>
        public static string ItemList(string Id, string[] items, string selectedItem, string cssClass, string onSelect, bool noSeparator, bool isDisabled)
        {
            return ItemList(Id, items, selectedItem, cssClass, onSelect, null, noSeparator, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing the specified items.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="items">A String array with the items to include in the list.</param>
        /// <param name="selectedItem">The item to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onSelect">The name of the javascript function to call when the item is selected in the list.</param>
        /// <param name="onDblClick">The name of the javascript function to call when the item is double clicked in the list.</param>
        /// <param name="noSeparator"></param>
        /// <param name="isDisabled"></param>
        private static string ItemList(string Id, string[] items, string selectedItem, string cssClass, string onSelect, string onDblClick, bool noSeparator, bool isDisabled)
        {
            // With selectedItem "" nothing is selected, because empty items are skipped below and
            // never become options.
            if (selectedItem == null)
                selectedItem = "";

            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            // cssClass is written as given. This method has no default class, so a null value
            // appends nothing and leaves the class attribute empty.
            builder.Append(cssClass);

            // The one onSelect handler is bound to both onclick and onchange.
            if (onSelect != null && onSelect.Length > 0)
            {
                builder.Append("\" onclick=\"");
                builder.Append(onSelect);
                builder.Append("\" onchange=\"");
                builder.Append(onSelect);
            }

            // Only DualListBox passes onDblClick. It uses it so that double-clicking an item moves
            // it to the other list.
            if (onDblClick != null && onDblClick.Length > 0)
            {
                builder.Append("\" ondblclick=\"");
                builder.Append(onDblClick);
            }

            if (isDisabled)
                builder.Append("\" disabled=\"true");

            // size 2 renders a list box that shows two rows instead of a drop-down. ScGeneric uses
            // size 1 for a drop-down.
            builder.Append("\" size=\"2\">\n");

            if (items != null && items.Length > 0)
            {
                String id;
                String text;
                String[] fields;
                // Walks the array by its bounds. GetLowerBound(0) is 0 for an ordinary C# array,
                // so this covers every element.
                for (int i = items.GetLowerBound(0); i <= items.GetUpperBound(0); i++)
                {
                    // Null and empty entries produce no option. DualListBox relies on this after
                    // blanking out entries it moved to the other side.
                    if (items[i] != null && items[i].Length > 0)
                    {
                        // IndexOf > 0 requires at least one character before the separator, so an
                        // item that starts with it is used whole. For "Red¤7" the option gets
                        // value 7 and text Red; any third field is ignored.
                        if (!noSeparator && items[i].IndexOf("¤") > 0)
                        {
                            fields = items[i].Split('¤');
                            id = fields[1];
                            text = fields[0];
                        }
                        else
                        {
                            id = items[i];
                            text = items[i];
                        }

                        builder.Append("<option value=\"");
                        builder.Append(id);
                        // The selected match is on the value part, so for "Red¤7" selectedItem
                        // must be "7".
                        if (selectedItem == id)
                            builder.Append("\" selected=\"true");
                        builder.Append("\">");
                        builder.Append(text);
                        builder.Append("</option>\n");
                    }
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the link targets in the configuration.</summary>
        /// <param name="Id">The id to assign to the element.</param>
        /// <param name="selectedItem">The LinkTarget to select from the list.</param>
        public static string LinkTargetSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return LinkTargetSelect(Id, selectedItem, null);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the link targets in the configuration.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The LinkTarget to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string LinkTargetSelect(string Id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";

            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // Each entry of LinkTargets is cast to LinkTarget. There is no blank option, so when
            // nothing matches, the first target shows as chosen.
            foreach (var sourceUnit in Domain.Configuration.LinkTargets)
            {
                var linkTarget = (LinkTarget)sourceUnit;
                builder.Append("<option value=\"");
                builder.Append(linkTarget.Name);
                builder.Append("\"");
                if (selectedItem == linkTarget.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(linkTarget.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the link types.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItem">The LinkType to select from the list.</param>
        public static string LinkTypeSelect(string id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return LinkTypeSelect(id, selectedItem, null);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the link types.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItem">The LinkType to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string LinkTypeSelect(string id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // Options come from LinkType's member names, sorted with the culture-sensitive string
            // comparer.
            String[] names = Enum.GetNames(typeof(LinkType));

            Array.Sort(names);
            foreach (String name in names)
            {
                // Wizard and Undefined are LinkType names that are never offered; every other
                // member appears.
                if (name == "Wizard")
                    continue;
                if (name == "Undefined")
                    continue;
                builder.Append("<option value=\"");
                builder.Append(name);
                builder.Append("\"");
                if (selectedItem == name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all LogonIdType.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItem">The LogonIdType to select from the list.</param>
        public static string LogonIdTypeSelect(string id, string selectedItem)
        {
            // The public entry point. The overload that takes a handler is private and is called
            // only from here, so this select never gets an onchange attribute.
            return LogonIdTypeSelect(id, selectedItem, null);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all LogonIdType.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItem">The LogonIdType to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        private static string LogonIdTypeSelect(string id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // Same pattern as FormatTypeSelect: LogonIdType names sorted alphabetically, without
            // Undefined and without a blank option.
            String[] names = Enum.GetNames(typeof(LogonIdType));

            if (names != null && names.Length > 0)
            {
                Array.Sort(names);
                foreach (var t in names)
                {
                    if (t == "Undefined")
                        continue;
                    builder.Append("<option value=\"");
                    builder.Append(t);
                    builder.Append("\"");
                    if (selectedItem == t)
                        builder.Append(" selected=\"true\"");
                    builder.Append(">");
                    builder.Append(t);
                    builder.Append("</option>\n");
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the menu positions.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The MenuPosition to select from the list.</param>
        /// <param name="isDisabled"></param>
        public static string MenuPositionSelect(string Id, string selectedItem, bool isDisabled)
        {
            // Uses the default class and no handler; isDisabled passes through.
            return MenuPositionSelect(Id, selectedItem, null, null, isDisabled);
        }


        /// <summary>Generates the HTML for a Select element containing all the menu positions.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The MenuPosition to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string MenuPositionSelect(string Id, string selectedItem, string onChangeEvent, bool isDisabled)
        {
            // Uses the default class and keeps the handler.
            return MenuPositionSelect(Id, selectedItem, null, onChangeEvent, isDisabled);
        }


        /// <summary>Generates the HTML for a Select element containing all the menu positions.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The MenuPosition to select from the list.</param>
        /// <param name="cssClass"></param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string MenuPositionSelect(string Id, string selectedItem, string cssClass, string onChangeEvent, bool isDisabled)
        {
            if (selectedItem == null)
                selectedItem = "";


            if (cssClass == null)
                cssClass = class_InputNormal;

            StringBuilder builder = new StringBuilder();
            // The positions are a fixed list written here and not sorted. Each string is both
            // value and text, so a stored value must match one of them letter for letter, as
            // spelled here.
            String[] positions = new String[] { "Horisontal", "Vertical", "HorisontalTopLeft", "HorisontalTopRight", "VerticalTopLeft", "VerticalTopRight", "VerticalBottomLeft", "VerticalBottomRight" };

            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }

            // disabled is written after onchange. The closing "\">" below ends whichever attribute
            // came last.
            if (isDisabled)
                builder.Append("\" disabled=\"true");

            builder.Append("\">\n");

            foreach (string position in positions)
            {
                builder.Append("<option value=\"");
                builder.Append(position);
                builder.Append("\"");
                if (selectedItem == position)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(position);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the pages in the configuration for the current Site.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The Page to select from the list.</param>
        public static string PageSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return PageSelect(Id, selectedItem, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the pages in the configuration for the current Site.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The Page to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string PageSelect(string Id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            builder.Append("<option value=\"\">");
            builder.Append("</option>\n");
            // After an empty option, lists the pages of the current Domain.Site, with Name as both
            // value and text. The loop variable named site holds a Page.
            foreach (Page site in Domain.Site.Pages)
            {
                builder.Append("<option value=\"");
                builder.Append(site.Name);
                builder.Append("\"");
                if (selectedItem == site.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(site.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the password types.
        /// </summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The PasswordType to select from the list.</param>
        public static string PasswordTypeSelect(string Id, string selectedItem)
        {
            // Forwards with no onchange handler.
            return PasswordTypeSelect(Id, selectedItem, null);
        }


        /// <summary>Generate the HTML for a Select element containing all the Password types.</summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="selectedItem">The PasswordType to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string PasswordTypeSelect(string Id, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // PasswordType names sorted alphabetically, without Undefined and without a blank
            // option, so the first sorted name shows when nothing matches.
            String[] names = Enum.GetNames(typeof(PasswordType));
            if (names != null && names.Length > 0)
            {
                Array.Sort(names);
                foreach (String name in names)
                {
                    if (name == "Undefined")
                        continue;
                    builder.Append("<option value=\"");
                    builder.Append(name);
                    builder.Append("\"");
                    if (selectedItem == name)
                        builder.Append(" selected=\"true\"");
                    builder.Append(">");
                    builder.Append(name);
                    builder.Append("</option>\n");
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the styles for the module 
        /// and the current site as well as the configuration.
        /// </summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="oModule">The module to use for the list of styles.</param>
        /// <param name="selectedItem">The Style to select from the list.</param>
        public static string StyleSelect(string Id, Module oModule, string selectedItem)
        {
            // Forwards with no onchange handler. oModule may be null.
            return StyleSelect(Id, oModule, selectedItem, null);
        }


        /// <summary>
        /// Generates the HTML for a Select element containing all the styles for the module 
        /// and the current site as well as the configuration.
        /// </summary>
        /// <param name="Id">The id for the element.</param>
        /// <param name="oModule">The module to use for the list of styles.</param>
        /// <param name="selectedItem">The Style to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string StyleSelect(string Id, Module oModule, string selectedItem, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // Gathers selectable styles from three levels into one collection: configuration style
            // sheets first, then the current site's, then the module's. Only the later two levels
            // check ContainsKey by Name, so a name already gathered keeps its first entry.
            // Example: configuration has Title, the site has Title and Body, and the module has
            // Body and Note; the list is Title from configuration, Body from the site and Note
            // from the module.
            StyleCollection allStyles = new StyleCollection();
            foreach (var curstyles in Domain.Configuration.StyleSheets)
            {
                foreach (Style curstyle in ((StyleSheet)curstyles).Styles)
                {
                    // Styles whose Selectable is false never appear, at any level.
                    if (curstyle.Selectable)
                        allStyles.Add(curstyle);
                }
            }

            foreach (var curstyles in Domain.Site.StyleSheets)
            {
                foreach (Style curstyle in ((StyleSheet)curstyles).Styles)
                {
                    if (curstyle.Selectable)
                    {
                        if (!allStyles.ContainsKey(curstyle.Name))
                            allStyles.Add(curstyle);
                    }
                }
            }

            // oModule may be null, in which case only configuration and site styles are listed.
            if (oModule != null)
            {
                foreach (var curstyles in oModule.StyleSheets)
                {
                    foreach (Style curstyle in ((StyleSheet)curstyles).Styles)
                    {
                        if (curstyle.Selectable)
                        {
                            if (!allStyles.ContainsKey(curstyle.Name))
                                allStyles.Add(curstyle);
                        }
                    }
                }
            }

            // The empty option lets the user pick no style, and choosing it posts an empty string.
            builder.Append("<option value=\"\">");
            builder.Append("</option>\n");

            // Options follow the order in which StyleCollection enumerates its items, each with
            // Name as both value and text.
            foreach (Style style in allStyles)
            {
                builder.Append("<option value=\"");
                builder.Append(style.Name);
                builder.Append("\"");
                if (selectedItem == style.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(style.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Select element containing all the enabled user groups in the configuration.</summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The UserGroup to select from the list.</param>
        public static string UserGroupsEnabledSelect(string Id, string selectedItem)
        {
            // Defaults: class_InputNormal and no handler.
            return UserGroupsEnabledSelect(Id, selectedItem, null, null);
        }


        /// <summary>Generates the HTML for a Select element containing all the enabled user groups in the configuration.</summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The UserGroup to select from the list.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string UserGroupsEnabledSelect(string Id, string selectedItem, string onChangeEvent)
        {
            return UserGroupsEnabledSelect(Id, selectedItem, null, onChangeEvent); ;
        }


        /// <summary>Generates the HTML for a Select element containing all the enabled user groups in the configuration.</summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="selectedItem">The UserGroup to select from the list.</param>
        /// <param name="cssClass">The css class to assign to the element.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        public static string UserGroupsEnabledSelect(string Id, string selectedItem, string cssClass, string onChangeEvent)
        {
            if (selectedItem == null)
                selectedItem = "";

            // Only null falls back to class_InputNormal. An empty string is written as given.
            if (cssClass == null)
                cssClass = class_InputNormal;


            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">\n");

            // A leading option with the value all and the text text_AllUserGroups. It never
            // carries selected, so it shows as chosen when selectedItem matches no enabled group.
            builder.Append("<option value=\"all\">");
            builder.Append(text_AllUserGroups);
            builder.Append("</option>\n");

            foreach (var sourceUnit in Domain.Configuration.UserGroups)
            {
                var usergroup = (UserGroup)sourceUnit;
                // Disabled user groups are skipped, so a selectedItem that names one leaves the
                // "all" option showing.
                if (usergroup.Enabled)
                {
                    builder.Append("<option value=\"");
                    builder.Append(usergroup.Name);
                    builder.Append("\"");
                    if (selectedItem == usergroup.Name)
                        builder.Append(" selected=\"true\"");
                    builder.Append(">");
                    builder.Append(usergroup.Name);
                    builder.Append("</option>\n");
                }
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Select of all configured web attribute types, using the default class, no handler and
        /// enabled.
        /// </summary>
        public static string WebAttributeTypeSelect(string id, string selectedItem)
        {
            return WebAttributeTypeSelect(id, selectedItem, null, null, false);
        }


        /// <summary>
        /// Same select; isDisabled alone is passed through.
        /// </summary>
        public static string WebAttributeTypeSelect(string id, string selectedItem, bool isDisabled)
        {
            return WebAttributeTypeSelect(id, selectedItem, null, null, isDisabled);
        }


        /// <summary>
        /// Same select with an onchange handler and enabled.
        /// </summary>
        public static string WebAttributeTypeSelect(string id, string selectedItem, string onChangeEvent)
        {
            return WebAttributeTypeSelect(id, selectedItem, null, onChangeEvent, false);
        }


        public static string WebAttributeTypeSelect(string id, string selectedItem, string cssClass, string onChangeEvent, bool isDisabled)
        {
            if (selectedItem == null)
                selectedItem = "";


            // Only null falls back to class_InputNormal.
            if (cssClass == null)
                cssClass = class_InputNormal;

            StringBuilder builder = new StringBuilder();
            builder.Append("<select id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);

            if (onChangeEvent != null && onChangeEvent.Length > 0)
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }

            if (isDisabled)
                builder.Append("\" disabled=\"true");

            builder.Append("\">\n");

            // No blank option. Every configured web attribute type is listed by Name in
            // configuration order, so when nothing matches, the first type shows as chosen.
            foreach (WebAttributeType webAttributeType in Domain.Configuration.WebAttributeTypes)
            {
                builder.Append("<option value=\"");
                builder.Append(webAttributeType.Name);
                builder.Append("\"");
                if (selectedItem == webAttributeType.Name)
                    builder.Append(" selected=\"true\"");
                builder.Append(">");
                builder.Append(webAttributeType.Name);
                builder.Append("</option>\n");
            }
            builder.Append("</select>\n");
            return builder.ToString();
        }

        #endregion



        #region Button HTML methods
        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for cancel button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the cancel button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string CancelButton(string id, string toolTip, string onClick)
        {
            // Forwards with the default label Cancel and a class chosen for an enabled button.
            return CancelButton(id, null, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for cancel button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the cancel button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string CancelButton(string id, string toolTip, string onClick, bool isDisabled)
        {
            // Keeps the default label and class; the class follows isDisabled.
            return CancelButton(id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for cancel button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the cancel button.</param>
        /// <param name="cssClass">The css class to use for the cancel button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string CancelButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // A caller's cssClass is passed through and replaces the Cancel class pair.
            return CancelButton(Id, null, toolTip, cssClass, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for cancel button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="text">The text to use as the button text.</param>
        /// <param name="toolTip">The text to use as tool tip for the cancel button.</param>
        /// <param name="cssClass">The css class to use for the cancel button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        private static string CancelButton(string id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // A null or empty id yields an empty string, so no anchor is rendered at all.
            if (id == null || id.Length == 0) return "";

            // The label defaults to Cancel. toolTip has no default, and StringBuilder appends
            // nothing for a null string, which leaves title empty.
            if (text == null || text.Length == 0) text = "Cancel";
            // An explicit cssClass wins even when isDisabled is true. Only a missing class is
            // replaced by CancelButton or CancelButtonDisabled.
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonCancelDisabled;
                else cssClass = class_ButtonCancel;
            }


            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // href is written only for an enabled button with a non-empty onClick, so a disabled
            // button is an anchor without href and does not navigate. onClick becomes the href
            // value itself, so it must be a URL such as "JavaScript:DoCancel();" rather than a
            // bare function name.
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            // For id c1, toolTip Close and onClick "JavaScript:Close();" the result is <a id="c1"
            // class="CancelButton" title="Close" href="JavaScript:Close();">Cancel</a> followed by
            // a newline.
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");

            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Delete button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Delete button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string DeleteButton(string Id, string toolTip, string onClick)
        {
            // Forwards with the default label Delete and a class chosen for an enabled button.
            return DeleteButton(Id, null, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Delete button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Delete button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string DeleteButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return DeleteButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Delete button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Delete button.</param>
        /// <param name="cssClass">The css class to use for the Delete button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string DeleteButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // A caller's cssClass is passed through and replaces the Delete class pair.
            return DeleteButton(Id, null, toolTip, cssClass, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Delete button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="text">The text to use for the Delete button.</param>
        /// <param name="toolTip">The text to use as tool tip for the Delete button.</param>
        /// <param name="cssClass">The css class to use for the Delete button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string DeleteButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // Same layout as CancelButton, with the label Delete and the Delete class pair. This
            // six-argument overload is public, so callers can set their own label.
            if (Id == null || Id.Length == 0) return "";

            if (text == null || text.Length == 0) text = "Delete";
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonDeleteDisabled;
                else cssClass = class_ButtonDelete;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // When isDisabled is true the href is left out even if onClick is given, so the anchor
            // cannot trigger the delete action.
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Anchor-styled download button; the six-argument overload fills in the label Download and
        /// the tooltip Download file.
        /// </summary>
        public static string DownloadButton(string Id, string toolTip, string onClick)
        {
            return DownloadButton(Id, null, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Same button with isDisabled passed through.
        /// </summary>
        public static string DownloadButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return DownloadButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string DownloadButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            return DownloadButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string DownloadButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (Id == null || Id.Length == 0) return "";

            if (text == null || text.Length == 0) text = "Download";
            // Unlike Cancel and Delete, an empty toolTip gets a default text here.
            if (toolTip == null || toolTip.Length == 0) toolTip = "Download file";
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonDownloadDisabled;
                else cssClass = class_ButtonDownload;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // href only for an enabled button with a non-empty onClick, used as the href value
            // itself.
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Anchor-styled email button; the six-argument overload fills in the label Email and the
        /// tooltip Send Email.
        /// </summary>
        public static string EmailButton(string Id, string toolTip, string onClick)
        {
            return EmailButton(Id, null, toolTip, null, onClick, false);
        }


        public static string EmailButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return EmailButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string EmailButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            return EmailButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string EmailButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (Id == null || Id.Length == 0) return "";

            if (text == null || text.Length == 0) text = "Email";
            if (toolTip == null || toolTip.Length == 0) toolTip = "Send Email";
            // The class follows isDisabled only when no cssClass is given.
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonEmailDisabled;
                else cssClass = class_ButtonEmail;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for insert button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the insert button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string InsertButton(string Id, string toolTip, string onClick)
        {
            // Forwards with no cssClass, enabled.
            return InsertButton(Id, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for insert button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the insert button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string InsertButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return InsertButton(Id, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for insert button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the insert button.</param>
        /// <param name="cssClass">The css class to use for the insert button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string InsertButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // The label is fixed as Add, and this button has no text parameter. The class falls
            // back to the Insert pair only when none is given.
            if (Id == null || Id.Length == 0) return "";

            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonInsertDisabled;
                else cssClass = class_ButtonInsert;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // Disabled or without onClick, the anchor has no href.
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            // Closes the last open attribute and writes the fixed label Add in one step.
            builder.Append("\">Add</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for new button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the new button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string NewButton(string Id, string toolTip, string onClick)
        {
            // Forwards with no cssClass, enabled.
            return NewButton(Id, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for new button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the new button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string NewButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return NewButton(Id, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for new button.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the new button.</param>
        /// <param name="cssClass">The css class to use for the new button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string NewButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // Like InsertButton, but with the fixed label New and the New class pair.
            if (Id == null || Id.Length == 0) return "";

            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonNewDisabled;
                else cssClass = class_ButtonNew;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            // Closes the last open attribute and writes the fixed label New.
            builder.Append("\">New</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Save button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Save button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string SaveButton(string id, string toolTip, string onClick)
        {
            // Forwards with the defaults filled in by the six-argument overload: label Save,
            // tooltip Save object.
            return SaveButton(id, null, toolTip, null, onClick, false);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Save button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Save button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string SaveButton(string id, string toolTip, string onClick, bool isDisabled)
        {
            return SaveButton(id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Save button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="toolTip">The text to use as tool tip for the Save button.</param>
        /// <param name="cssClass">The css class to use for the Save button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string SaveButton(string id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            return SaveButton(id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Anchor element with display text used for Save button.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="text">The text to use for the Save button.</param>
        /// <param name="toolTip">The text to use as tool tip for the Save button.</param>
        /// <param name="cssClass">The css class to use for the Save button.</param>
        /// <param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string SaveButton(string id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // Same rules as the other buttons, written with String.IsNullOrEmpty: no id gives no
            // markup, the label and tooltip default to Save and Save object, and the class follows
            // isDisabled when none is given.
            if (String.IsNullOrEmpty(id)) return "";

            if (String.IsNullOrEmpty(text)) text = "Save";
            if (String.IsNullOrEmpty(toolTip)) toolTip = "Save object";
            if (String.IsNullOrEmpty(cssClass))
                cssClass = isDisabled ? class_ButtonSaveDisabled : class_ButtonSave;


            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // An enabled Save with an onClick gets it as its href; a disabled one gets no href.
            if (!String.IsNullOrEmpty(onClick) && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for test button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the test button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string TestButton(string Id, string toolTip, string onClick)
        {
            // Forwards with the label and tooltip both defaulting to Test.
            return TestButton(Id, null, toolTip, null, onClick, false);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for test button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the test button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string TestButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return TestButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for test button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the test button.</param><param name="cssClass">The css class to use for the test button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string TestButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            return TestButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for test button.</summary><param name="Id">The id of the element.</param><param name="text">The text to use for the test button.</param><param name="toolTip">The text to use as tool tip for the test button.</param><param name="cssClass">The css class to use for the test button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string TestButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (Id == null || Id.Length == 0) return "";

            if (text == null || text.Length == 0) text = "Test";
            // Both the label and the tooltip default to Test.
            if (toolTip == null || toolTip.Length == 0) toolTip = "Test";
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonTestDisabled;
                else cssClass = class_ButtonTest;
            }


            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for OK button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the OK button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        public static string OKButton(string Id, string toolTip, string onClick)
        {
            // Forwards with the default label OK, enabled.
            return OKButton(Id, null, toolTip, null, onClick, false);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for OK button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the OK button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string OKButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return OKButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for OK button.</summary><param name="Id">The id of the element.</param><param name="toolTip">The text to use as tool tip for the OK button.</param><param name="cssClass">The css class to use for the OK button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string OKButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // This overload passes cssClass through, so a caller's class replaces the OK class
            // pair.
            return OKButton(Id, null, toolTip, cssClass, onClick, isDisabled);
        }


        /// <summary>Generates the HTML for a Anchor element with display text used for OK button.</summary><param name="Id">The id of the element.</param><param name="text">The text to use for the OK button.</param><param name="toolTip">The text to use as tool tip for the OK button.</param><param name="cssClass">The css class to use for the OK button.</param><param name="onClick">The name of the javascript function to call when the input is clicked.</param>
        /// <param name="isDisabled"></param>
        public static string OKButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            // The label defaults to OK. There is no tooltip default, so a null toolTip leaves
            // title empty.
            if (text == null || text.Length == 0) text = "OK";
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonOKDisabled;
                else cssClass = class_ButtonOK;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);
            // Disabled or without onClick, the anchor has no href.
            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Anchor-styled upload button; the six-argument overload fills in the label Upload and the
        /// tooltip Upload file.
        /// </summary>
        public static string UploadButton(string Id, string toolTip, string onClick)
        {
            return UploadButton(Id, null, toolTip, null, onClick, false);
        }


        public static string UploadButton(string Id, string toolTip, string onClick, bool isDisabled)
        {
            return UploadButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string UploadButton(string Id, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            return UploadButton(Id, null, toolTip, null, onClick, isDisabled);
        }


        public static string UploadButton(string Id, string text, string toolTip, string cssClass, string onClick, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (Id == null || Id.Length == 0) return "";

            if (text == null || text.Length == 0) text = "Upload";
            // An empty toolTip becomes Upload file.
            if (toolTip == null || toolTip.Length == 0) toolTip = "Upload file";
            if (cssClass == null || cssClass.Length == 0)
            {
                if (isDisabled) cssClass = class_ButtonUploadDisabled;
                else cssClass = class_ButtonUpload;
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            builder.Append(toolTip);

            if (onClick != null && onClick.Length > 0 && !isDisabled)
            {
                builder.Append("\" href=\"");
                builder.Append(onClick);
            }

            builder.Append("\">");
            builder.Append(text);
            builder.Append("</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Arrow anchor for the dual list box. The anchor id is the box Id plus a suffix (_Add
        /// here), and the href calls a script function with the box Id, which ties each arrow to
        /// the lists DualListBox names after that Id. isDisabled chooses the CSS class; the href is
        /// written in both cases.
        /// </summary>
        public static string DLBAddButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_Add\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Add");
            builder.Append("\" href=\"JavaScript:DLB_Add('");
            builder.Append(Id);
            // &gt; renders as >, pointing from the left list toward the right one.
            builder.Append("');\">&gt;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Suffix _AddAll, calls DLB_AddAll with the box Id and shows &gt;&gt;.
        /// </summary>
        public static string DLBAddAllButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";


            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_AddAll\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Add all");
            builder.Append("\" href=\"JavaScript:DLB_AddAll('");
            builder.Append(Id);
            builder.Append("');\">&gt;&gt;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Suffix _Remove, calls DLB_Remove with the box Id and shows &lt;.
        /// </summary>
        public static string DLBRemoveButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_Remove\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Remove");
            builder.Append("\" href=\"JavaScript:DLB_Remove('");
            builder.Append(Id);
            builder.Append("');\">&lt;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Suffix _RemoveAll, calls DLB_RemoveAll with the box Id and shows &lt;&lt;.
        /// </summary>
        public static string DLBRemoveAllButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_RemoveAll\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Remove all");
            builder.Append("\" href=\"JavaScript:DLB_RemoveAll('");
            builder.Append(Id);
            builder.Append("');\">&lt;&lt;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Suffix _RMUp, calls DLB_RMoveUp with the box Id and shows an up arrow through
        /// &amp;uarr;.
        /// </summary>
        public static string DLBMoveUpButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_RMUp\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Move selected up");
            builder.Append("\" href=\"JavaScript:DLB_RMoveUp('");
            builder.Append(Id);
            builder.Append("');\">&uarr;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Suffix _RMDown, calls DLB_RMoveDown with the box Id and shows a down arrow through
        /// &amp;darr;.
        /// </summary>
        public static string DLBMoveDownButton(string Id, bool isDisabled)
        {
            if (Id == null || Id.Length == 0) return "";

            string cssClass;
            if (isDisabled) cssClass = class_ButtonControlDisabled;
            else cssClass = class_ButtonControl;

            StringBuilder builder = new StringBuilder();
            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_RMDown\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"Move selected down");
            builder.Append("\" href=\"JavaScript:DLB_RMoveDown('");
            builder.Append(Id);
            builder.Append("');\">&darr;</a>\n");
            return builder.ToString();
        }

        #endregion

        #region DualListBox


        /// <summary>
        /// Generates the HTML for a dual list box.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="itemsAll">A String[] with all items included in the left hand list.</param>
        /// <param name="itemsSelected">A String[] with the items included in the right hand list.</param>
        public static string DualListBoxDef(string Id, String[] itemsAll, String[] itemsSelected)
        {
            // Defaults: no move buttons, the titles Available and Selected, enabled.
            return DualListBox(Id, itemsAll, itemsSelected, true, true, false, null, null, false);
        }


        /// <summary>
        /// Generates the HTML for a dual list box.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="itemsAll">A String[] with all items included in the left hand list.</param>
        /// <param name="itemsSelected">A String[] with the items included in the right hand list.</param>
        /// <param name="isDisabled"></param>
        public static string DualListBoxDef(string Id, String[] itemsAll, String[] itemsSelected, bool isDisabled)
        {
            // Same defaults with isDisabled passed through to both lists and all arrows.
            return DualListBox(Id, itemsAll, itemsSelected, true, true, false, null, null, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a dual list box.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="itemsAll">A String[] with all items included in the left hand list.</param>
        /// <param name="itemsSelected">A String[] with the items included in the right hand list.</param>
        /// <param name="displayAllButtons"></param>
        /// <param name="displayMoveButtons"></param>
        public static string DualListBox(string Id, String[] itemsAll, String[] itemsSelected, bool displayAllButtons, bool displayMoveButtons)
        {
            // Uses the default titles and enabled lists; displayMoveButtons decides whether the up
            // and down arrows appear.
            return DualListBox(Id, itemsAll, itemsSelected, true, displayAllButtons, displayMoveButtons, null, null, false);
        }

        /// <summary>
        /// Generates the HTML for a dual list box.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="itemsAll">A String[] with all items included in the left hand list.</param>
        /// <param name="itemsSelected">A String[] with the items included in the right hand list.</param>
        /// <param name="enableMultiSelect"></param>
        /// <param name="displayAllButtons"></param>
        /// <param name="displayMoveButtons"></param>
        /// <param name="titleLeft">The text to display as title for the left hand list.</param>
        /// <param name="titleRight">The text to display as title for the right hand list.</param>
        /// <param name="isDisabled"></param>
        public static string DualListBox(string Id, String[] itemsAll, String[] itemsSelected, bool enableMultiSelect, bool displayAllButtons, bool displayMoveButtons, string titleLeft, string titleRight, bool isDisabled)
        {
            // Without an Id there is nothing to name the lists and hidden fields after, so an
            // empty string is returned.
            if (Id == null || Id.Length == 0)
                return "";

            // Empty arrays are treated as null, so the steps below only need to check for null.
            if (itemsAll != null && itemsAll.Length == 0)
                itemsAll = null;
            if (itemsSelected != null && itemsSelected.Length == 0)
                itemsSelected = null;

            if (titleLeft == null || titleLeft.Length == 0)
                titleLeft = "Available";
            if (titleRight == null || titleRight.Length == 0)
                titleRight = "Selected";

            StringBuilder builder = new StringBuilder();

            // Removes the overlap from the left list. Each selected item blanks out the first
            // equal entry in itemsAll, and a selected item missing from itemsAll is blanked out
            // itself. Both arrays are changed in place, so the caller's arrays come back altered.
            // Example: itemsAll {A,B,C} and itemsSelected {B,X} become {A,null,C} and {B,null}.
            if (itemsAll != null && itemsSelected != null)
            {
                bool found;
                for (int i = 0; i < itemsSelected.Length; i++)
                {
                    found = false;
                    for (int j = 0; j < itemsAll.Length; j++)
                    {
                        // Strings are compared with ==, which is exact and case sensitive, and
                        // break stops at the first match, so duplicates pair off one to one.
                        // itemsAll {A,A} with itemsSelected {A} leaves one A on the left, while
                        // itemsSelected {A,A} with itemsAll {A} drops the second A.
                        if (itemsSelected[i] == itemsAll[j])
                        {
                            itemsAll[j] = null;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        itemsSelected[i] = null;
                }
            }

            // Builds the semicolon-joined contents of each list for the hidden inputs, skipping
            // the null and empty entries left by the step above. In the example above the left
            // value is A;C and the right value is B.
            StringBuilder sbLValues = new StringBuilder();
            StringBuilder sbRValues = new StringBuilder();

            if (itemsAll != null)
            {
                for (int i = 0; i < itemsAll.Length; i++)
                {
                    if (itemsAll[i] != null && itemsAll[i].Length > 0)
                    {
                        // The separator is added only before the second and later values, so there
                        // is no leading or trailing semicolon.
                        if (sbLValues.Length > 0)
                            sbLValues.Append(";");
                        sbLValues.Append(itemsAll[i]);
                    }
                }
            }
            if (itemsSelected != null)
            {
                for (int i = 0; i < itemsSelected.Length; i++)
                {
                    if (itemsSelected[i] != null && itemsSelected[i].Length > 0)
                    {
                        if (sbRValues.Length > 0)
                            sbRValues.Append(";");
                        sbRValues.Append(itemsSelected[i]);
                    }
                }
            }


            // Each rendering writes its own script tag for Scripts/DualListBox.js, a path relative
            // to the current page.
            builder.Append("<script src=\"Scripts/DualListBox.js\"");
            builder.Append(" type=\"text/javascript\"></script>\n");


            // The table id is Id plus _Frame. The title row holds the two titles, each spanning
            // two of the four columns below.
            builder.Append("<table id=\"");
            builder.Append(Id);
            builder.Append("_Frame\" class=\"DualSelectFrame\">\n");

            // Every dual list box writes its title row with the same fixed id, DualSelectTitle.
            builder.Append("<tr id=\"DualSelectTitle\">\n");

            builder.Append("<td colspan=\"2\">");
            builder.Append(titleLeft);
            builder.Append("</td>\n");

            builder.Append("<td colspan=\"2\">");
            builder.Append(titleRight);
            builder.Append("</td>\n");

            builder.Append("</tr>\n");


            builder.Append("<tr>\n");

            builder.Append("<td>");
            // The left list is an ItemList with id Id_LItems, class DualSelectList and no
            // selection, and double-clicking an item calls DLB_Add for this box. Passing false for
            // noSeparator means items written as text¤value are split for display here as well.
            builder.Append(ItemList(Id + "_LItems", itemsAll, null, "DualSelectList", null, "JavaScript:DLB_Add('" + Id + "');", false, isDisabled));
            // A select posts only its selected option, so the whole left list travels as a
            // semicolon-joined string in the hidden input Id_LValues.
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(Id);
            builder.Append("_LValues");
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("_LValues");
            builder.Append("\" value=\"");
            builder.Append(sbLValues.ToString());
            builder.Append("\" />");
            builder.Append("</td>\n");

            // Middle column: the four add and remove arrows, disabled together with the lists.
            builder.Append("<td>");
            builder.Append(DLBAddButton(Id, isDisabled));
            builder.Append(DLBAddAllButton(Id, isDisabled));
            builder.Append(DLBRemoveButton(Id, isDisabled));
            builder.Append(DLBRemoveAllButton(Id, isDisabled));
            builder.Append("</td>\n");

            builder.Append("<td>");
            // The right list mirrors the left one: its id is Id_RItems, double-click calls
            // DLB_Remove, and the hidden Id_RValues holds its items.
            builder.Append(ItemList(Id + "_RItems", itemsSelected, null, "DualSelectList", null, "JavaScript:DLB_Remove('" + Id + "');", false, isDisabled));
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(Id);
            builder.Append("_RValues");
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("_RValues");
            builder.Append("\" value=\"");
            builder.Append(sbRValues.ToString());
            builder.Append("\" />");
            builder.Append("</td>\n");

            builder.Append("<td>");
            // The up and down arrows appear only when displayMoveButtons is true. The cell is
            // written either way, so the row always has four columns to match the title row.
            if (displayMoveButtons)
            {
                builder.Append(DLBMoveUpButton(Id, isDisabled));
                builder.Append(DLBMoveDownButton(Id, isDisabled));
            }
            builder.Append("</td>\n");

            builder.Append("</tr>");
            builder.Append("</table>");

            return builder.ToString();
        }

        #endregion

        #region InputBox

        /// <summary>
        /// Disables the box only when text has content, so an empty value stays editable. A
        /// disabled input is not posted with the form, so a filled read-only box sends nothing back
        /// under this id.
        /// </summary>
        public static string InputBoxRO(string Id, string text)
        {
            if (!String.IsNullOrEmpty(text))
                return InputBox(Id, text, null, null, true);
            return InputBox(Id, text, null, null, false);
        }


        /// <summary>
        /// Same read-only rule, with a tooltip added as the title.
        /// </summary>
        public static string InputBoxRO(string Id, string text, string toolTip)
        {
            if (!String.IsNullOrEmpty(text))
                return InputBox(Id, text, toolTip, null, true);
            return InputBox(Id, text, toolTip, null, false);
        }


        /// <summary>
        /// Editable box with the default class and no tooltip.
        /// </summary>
        public static string InputBox(string Id, string text)
        {
            return InputBox(Id, text, null, null, false);
        }


        /// <summary>
        /// Box with the default class and no tooltip; isDisabled passes through.
        /// </summary>
        public static string InputBox(string Id, string text, bool isDisabled)
        {
            return InputBox(Id, text, null, null, isDisabled);
        }


        /// <summary>
        /// Editable box with the default class and a tooltip.
        /// </summary>
        public static string InputBox(string id, string text, string toolTip)
        {
            return InputBox(id, text, toolTip, null, false);
        }


        public static string InputBox(string id, string text, string toolTip, string cssClass, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (String.IsNullOrEmpty(id)) return "";

            if (String.IsNullOrEmpty(cssClass))
                cssClass = class_InputNormal;

            StringBuilder builder = new StringBuilder();
            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" value=\"");
            // HtmlAttributeEncode escapes quotes, ampersands and less-than signs, so any text fits
            // inside the double-quoted attribute. The text He said "hi" is written as He said
            // &quot;hi&quot;.
            builder.Append(HttpUtility.HtmlAttributeEncode(text));
            if (isDisabled)
                builder.Append("\" disabled=\"true");
            // The title is left out altogether when no toolTip is given, and it is encoded the
            // same way when present.
            if (!String.IsNullOrEmpty(toolTip))
            {
                builder.Append("\" title=\"");
                builder.Append(HttpUtility.HtmlAttributeEncode(toolTip));
            }
            builder.Append("\">\n");
            return builder.ToString();
        }


        #endregion


        #region SearchControl

        /// <summary>
        /// Search box with the default class, enabled.
        /// </summary>
        public static string SearchControl(string Id, string searchCriteria)
        {
            return SearchControl(Id, searchCriteria, null, false);
        }


        /// <summary>
        /// Search box with a caller's class, enabled.
        /// </summary>
        public static string SearchControl(string Id, string searchCriteria, string cssClass)
        {
            return SearchControl(Id, searchCriteria, cssClass, false);
        }


        public static string SearchControl(string id, string searchCriteria, string cssClass, bool isDisabled)
        {
            // No id, no markup: the method returns an empty string.
            if (String.IsNullOrEmpty(id)) return "";

            if (String.IsNullOrEmpty(cssClass))
                cssClass = class_InputNormal;

            StringBuilder builder = new StringBuilder();
            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(cssClass);
            builder.Append("\" title=\"");
            // The input always carries tooltip_InputSearch as its title.
            builder.Append(tooltip_InputSearch);
            builder.Append("\" value=\"");
            builder.Append(HttpUtility.HtmlAttributeEncode(searchCriteria));
            if (isDisabled)
                builder.Append("\" disabled=\"true");
            // onkeyup calls ActionSearchOnEnter on every key release. Neither that function nor
            // ActionSearch is defined in the markup written here.
            builder.Append("\" onkeyup=\"JavaScript:ActionSearchOnEnter();\">\n");
            builder.Append("<a class=\"");
            // The search anchor follows the input's state. Disabled, it gets the Disabled class, a
            // disabled attribute and no href; enabled, it gets an href that calls ActionSearch.
            // Its content is a non-breaking space, so its look comes from the CSS class.
            if (isDisabled)
            {
                builder.Append(class_ButtonSearchDisabled);
                builder.Append("\" disabled=\"true");
            }
            else
            {
                builder.Append(class_ButtonSearch);
                builder.Append("\" href=\"JavaScript:ActionSearch();");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonSearch);
            builder.Append("\">&nbsp;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// The same control with the SCSearchCriteria class, always enabled.
        /// </summary>
        public static string ScSearch(string id, string searchCriteria)
        {
            return SearchControl(id, searchCriteria, class_SCSearchCriteria, false);
        }

        #endregion

        public static string SCSelectList(string Id, string[] items, string selectedItem, string onSelect)
        {
            // An ItemList list box with the SCSelectList class and the "¤" split turned on.
            // onSelect is bound to both onclick and onchange.
            return ItemList(Id, items, selectedItem, class_SCSelectList, onSelect, false);
        }


        public static string SCSelectList(string Id, string[] items, string selectedItem, string onSelect, bool noSeparator)
        {
            // Same list; noSeparator true uses every item whole as both value and text.
            return ItemList(Id, items, selectedItem, class_SCSelectList, onSelect, noSeparator);
        }


        /// <summary>
        /// Generates the HTML for a Select element.
        /// </summary>
        public static string ScGeneric(string id, ICollection items, string selectedItem, string onSelect, bool isDisabled)
        {
            // Uses class_InputNormal. The private overload takes the class as an argument.
            return ScGeneric(id, class_InputNormal, items, selectedItem, onSelect, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Select element.
        /// </summary>
        private static string ScGeneric(string id, string cssClass, ICollection items, string selectedItem, string onSelect, bool isDisabled)
        {
            StringBuilder builder = new StringBuilder();

            // Here each attribute is closed as it is written, and AppendFormat places id in both
            // id and name.
            builder.AppendFormat("<select id=\"{0}\" name=\"{0}\" class=\"{1}\"", id, cssClass);
            if (!String.IsNullOrEmpty(onSelect))
            {
                builder.AppendFormat(" onclick=\"{0}\" onchange=\"{0}\"", onSelect);
            }

            if (isDisabled)
                builder.Append(" disabled=\"true\"");

            // size 1 renders a drop-down.
            builder.Append(" size=\"1\">\n");

            // A null collection gives an empty select.
            if (items != null)
            {
                foreach (object item in items)
                {
                    string value;
                    string text;
                    // A DictionaryEntry, which is what enumerating a Hashtable or other
                    // non-generic IDictionary yields, gives its Key as the option value and its
                    // Value as the text. Any other item is used for both. Each part is passed
                    // through Convert<string>.
                    if (item is DictionaryEntry)
                    {
                        value = ((DictionaryEntry)item).Key.Convert<string>();
                        text = ((DictionaryEntry)item).Value.Convert<string>();
                    }
                    else
                    {
                        value = item.Convert<string>();
                        text = item.Convert<string>();
                    }

                    builder.AppendFormat("<option value=\"{0}\"", value);
                    // Selection compares the converted value with ==, so the match is exact and
                    // case sensitive.
                    if (selectedItem == value)
                        builder.Append(" selected=\"true\"");
                    // The display text is HTML-encoded, so a text such as A&B shows literally
                    // rather than being parsed as markup.
                    builder.AppendFormat(">{0}</option>\n", HttpUtility.HtmlEncode(text));
                }
            }

            builder.Append("</select>\n");

            return builder.ToString();
        }


        #region Object HTML methods

        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the language string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedLanguages">The selected languages.</param>
        public static string Cultures(string id, string selectedLanguages)
        {
            // Language field with no handler, enabled, limited to site languages (no mode=system
            // in the popup URL).
            return Cultures(id, selectedLanguages, null, false, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the language string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedLanguages">The selected languages.</param>
        /// <param name="isDisabled"></param>
        public static string Cultures(string id, string selectedLanguages, bool isDisabled)
        {
            // Same field; isDisabled passes through.
            return Cultures(id, selectedLanguages, null, isDisabled, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the language string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedLanguages">The selected languages.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string Cultures(string id, string selectedLanguages, string onChangeEvent, bool isDisabled)
        {
            return Cultures(id, selectedLanguages, onChangeEvent, isDisabled, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the language string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedLanguages">The selected languages.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        /// <param name="allLanguages"></param>
        public static string Cultures(string id, string selectedLanguages, string onChangeEvent, bool isDisabled, bool allLanguages)
        {
            // Only a null id stops rendering. An empty id still writes the markup.
            if (id == null) return "";

            string text = null;
            string id_frame = null;
            // The selected languages string becomes the value of both the hidden input and the
            // display box below.
            text = selectedLanguages;

            // id_frame is always null at this point, so the popup title is always Languages.
            if (id_frame == null) id_frame = "Languages";

            StringBuilder builder = new StringBuilder();

            // Writes a script that defines CultureOpen(). The function name is fixed, so when two
            // of these controls share a page, the definition that loads last decides which element
            // id the function reads.
            builder.Append("<script language=\"JavaScript\">\n");
            builder.Append("function CultureOpen () {\n");
            // The function looks up the hidden input when it runs, so the popup receives the
            // current value even if a script changed it after the page loaded.
            builder.Append("var oLang = document.getElementById('" + id + "');\n");

            // The URL is relative to the current page:
            // Popup.aspx?load=culture&popupid=CulturePopup&elementid=<id>, plus &mode=system when
            // allLanguages is true, ending with &selected= so the hidden value can be appended.
            // For id lang and value en;sv the URL ends elementid=lang&selected=en;sv.
            builder.Append("var url = '");
            builder.Append("Popup.aspx?load=culture");
            builder.Append("&popupid=CulturePopup");
            builder.Append("&elementid=");
            builder.Append(id);
            if (allLanguages)
            {
                builder.Append("&mode=system");
            }
            builder.Append("&selected=';\n");

            builder.Append("if (oLang) {\n");
            builder.Append("url += oLang.value;");
            builder.Append("}\n");

            // CreatePopupIFrame receives the popup id, the window title, the URL and a 700 by 500
            // size. The function is not defined in this markup.
            builder.Append("CreatePopupIFrame ('CulturePopup', '");
            builder.Append(id_frame);
            builder.Append("', url, 700, 500);\n");

            builder.Append("}\n</script>");

            // The hidden input under the plain id carries the value the form posts, because the
            // visible box below is disabled and disabled inputs are not submitted.
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" value=\"");
            builder.Append(text);
            builder.Append("\" />\n");

            // The visible box uses id plus _display and only shows the value. Its onchange
            // attribute is written only when a handler is given.
            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("_display\" name=\"");
            builder.Append(id);
            builder.Append("_display\" class=\"");
            builder.Append(class_InputNormal);
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // When disabled, the edit anchor gets the EditDisabled class and no href, so
            // CultureOpen cannot be started from it. The hidden input still posts the current
            // value.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:CultureOpen ();");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the document groups string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItems">The selected document groups.</param>
        public static string DocumentGroups(string id, string selectedItems)
        {
            // Document group field with no handler, enabled.
            return DocumentGroups(id, selectedItems, null, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the document groups string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItems">The selected document groups.</param>
        /// <param name="isDisabled"></param>
        public static string DocumentGroups(string id, string selectedItems, bool isDisabled)
        {
            // Same field; isDisabled passes through.
            return DocumentGroups(id, selectedItems, null, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the document groups string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="selectedItems">The selected document groups.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        private static string DocumentGroups(string id, string selectedItems, string onChangeEvent, bool isDisabled)
        {
            // Only a null id stops rendering.
            if (id == null) return "";

            string text = null;
            // The popup title is fixed as Document Groups.
            string id_frame = "Document Groups";
            text = selectedItems;


            StringBuilder builder = new StringBuilder();

            builder.Append("<script language=\"JavaScript\">\n");
            // Defines DocGroupOpen(), built like CultureOpen but with load=docgroups and popupid
            // DocGroupPopup. The fixed function name means the last one written on a page is the
            // one that runs.
            builder.Append("function DocGroupOpen () {\n");
            builder.Append("var oLang = document.getElementById('" + id + "');\n");

            builder.Append("var url = '");
            builder.Append("Popup.aspx?load=docgroups");
            builder.Append("&popupid=DocGroupPopup");
            builder.Append("&elementid=");
            builder.Append(id);
            // The URL ends with &selected=, and the script appends the hidden input's current
            // value when the function runs.
            builder.Append("&selected=';\n");

            builder.Append("if (oLang) {\n");
            builder.Append("url += oLang.value;");
            builder.Append("}\n");

            builder.Append("CreatePopupIFrame ('DocGroupPopup', '");
            builder.Append(id_frame);
            builder.Append("', url, 700, 500);\n");

            builder.Append("}\n</script>");

            // As in Cultures, a hidden input under the id posts the value, and a disabled _display
            // box shows it.
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" value=\"");
            builder.Append(text);
            builder.Append("\" />\n");

            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("_display\" name=\"");
            builder.Append(id);
            builder.Append("_display\" class=\"");
            builder.Append(class_InputNormal);
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            // This edit anchor also gets a name attribute, id plus _Btn.
            builder.Append("_Btn\" name=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // Disabled: EditDisabled class and no href. Enabled: the href calls DocGroupOpen.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:DocGroupOpen ();");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }


        public static string FileSelect(string id, string fileArea, string fileName)
        {
            // File picker with no doc type filter.
            return FileSelect(id, fileArea, fileName, null, null);
        }


        public static string FileSelect(string id, string fileArea, string fileName, string docTypes)
        {
            // File picker that passes docTypes to the popup.
            return FileSelect(id, fileArea, fileName, null, docTypes);
        }


        private static string FileSelect(string id, string fileArea, string fileName, string onChangeEvent, string docTypes)
        {
            // Nothing is rendered without an id or a file area. docTypes defaults to "", so the
            // script call below always gets three arguments.
            if (id == null) return "";

            if (string.IsNullOrEmpty(fileArea)) return "";

            if (docTypes == null) docTypes = "";

            StringBuilder builder = new StringBuilder();

            builder.Append("<script language=\"JavaScript\">\n");
            // FileSelectOpen takes the element id, file area and doc types as arguments rather
            // than building them in, so several file pickers on one page can share the function
            // even though each rendering writes it again.
            builder.Append("function FileSelectOpen (id, filearea, doctypes) {\n");
            builder.Append("var oFileSel = document.getElementById(id);\n");

            builder.Append("var url = '");
            builder.Append("Popup.aspx?load=fileselect");
            builder.Append("&popupid=FileSelectPopup");
            // The URL is assembled in the browser. For id img, file area media and doc types jpg
            // it becomes
            // Popup.aspx?load=fileselect&popupid=FileSelectPopup&elementid=img&filearea=media&doctypes=jpg&filename=,
            // followed by the hidden input's current value.
            builder.Append("&elementid=' + id + '&filearea=' + filearea + '&doctypes=' + doctypes + '");
            builder.Append("&filename=';");

            builder.Append("if (oFileSel) {\n");
            builder.Append("url += oFileSel.value;");
            builder.Append("}\n");

            // Popup title File Select, 700 by 500.
            builder.Append("CreatePopupIFrame ('FileSelectPopup', '");
            builder.Append("File Select");
            builder.Append("', url, 700, 500);\n");

            builder.Append("}\n</script>");

            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" value=\"");
            // fileName is attribute-encoded in both the hidden and the display input. The browser
            // decodes the attribute, so the posted value is the plain file name.
            builder.Append(HttpUtility.HtmlAttributeEncode(fileName));
            builder.Append("\" />\n");

            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("_display\" name=\"");
            builder.Append(id);
            builder.Append("_display\" class=\"");
            builder.Append(class_InputNormal);
            builder.Append("\" value=\"");
            builder.Append(HttpUtility.HtmlAttributeEncode(fileName));
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" name=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // The browse anchor has no disabled form: it always links to FileSelectOpen, with the
            // three values quoted as JavaScript string literals.
            builder.Append(class_ButtonBrowse);
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonBrowse);
            builder.Append("\" href=\"JavaScript:FileSelectOpen ('" + id + "', '" + fileArea + "', '" + docTypes + "');\">&nbsp;</a>\n");

            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the image file.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Image object to edit.</param>
        public static string ImageFiles(string id, Image oItem)
        {
            // Image field with the site's default culture, no handler, enabled.
            return ImageFiles(id, oItem, null, null, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the image file.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Image object to edit.</param>
        /// <param name="isDisabled"></param>
        public static string ImageFiles(string id, Image oItem, bool isDisabled)
        {
            // Same field; isDisabled passes through.
            return ImageFiles(id, oItem, null, null, isDisabled);
        }
        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the image file.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Image object to edit.</param>
        /// <param name="defaultCulture">The culture of the image file to display.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string ImageFiles(string id, Image oItem, string defaultCulture, string onChangeEvent, bool isDisabled)
        {
            // Only a null id stops rendering.
            if (id == null) return "";

            string text = null;
            string id_frame = null;
            bool defaultCultures = false;
            // Chooses which file name to show. If defaultCulture is given, that culture's file is
            // used. If not, and a current site exists, the site's default culture file is used; if
            // that culture has no file, text becomes "" and defaultCultures blocks the neutral
            // fallback. Otherwise, when the chosen name is empty, the file stored with a null
            // culture is shown.
            if (oItem != null)
            {
                // The null-conditional ?. makes a null ImageFiles compare as not greater than
                // zero, so the whole block is skipped.
                if (oItem.ImageFiles?.Count > 0)
                {
                    if (!String.IsNullOrEmpty(defaultCulture))
                    {
                        // FileName is HTML-decoded here and attribute-encoded again below, so each
                        // character is escaped once. A stored name a&amp;b.png is written as
                        // a&amp;b.png in the markup and shows as a&b.png.
                        text = HttpContext.Current.Server.HtmlDecode(oItem.ImageFiles.GetImageFile(defaultCulture, null).FileName);
                    }
                    else if (Domain.Site != null)
                    {
                        if (oItem.ImageFiles != null && oItem.ImageFiles.GetImageFile(Domain.Site.DefaultCulture, null) != null)
                        {
                            text = HttpContext.Current.Server.HtmlDecode(oItem.ImageFiles.GetImageFile(Domain.Site.DefaultCulture, null).FileName);
                        }
                        else
                        {
                            // Example: the site default is en and files exist only for sv and for
                            // no culture. The text stays "" and the culture-less file is not
                            // shown, because defaultCultures is now true.
                            text = "";
                            defaultCultures = true;
                        }
                    }

                    // Reached without a site, when the given culture's name was empty, or when the
                    // site default file had an empty name; the culture-less file then supplies the
                    // text.
                    if (!defaultCultures && String.IsNullOrEmpty(text))
                    {
                        text = HttpContext.Current.Server.HtmlDecode(oItem.ImageFiles.GetImageFile(null, null).FileName);
                    }
                }
            }

            // text is still null when there is no item or no files, and it becomes "" so the value
            // attribute is empty.
            if (text == null) text = "";

            // The item Name titles the popup, with a fixed fallback when there is no item.
            if (oItem != null)
            {
                id_frame = oItem.Name;
            }
            if (id_frame == null) id_frame = "Image";

            text = HttpUtility.HtmlAttributeEncode(text);

            // The popup URL is built on the server through Domain.GetApplicationPath, with
            // elementid set to id and imageguid set to the item's Guid, or left empty when there
            // is no item.
            string url = Domain.GetApplicationPath("/admin/Popup.aspx?load=ImageFiles&popupid=ImageFilesPopup&elementid=" + id + "&imageguid=");
            if (oItem != null)
            {
                url += oItem.Guid;
            }

            // Only one input is written and it is always disabled, so the form posts nothing under
            // this id.
            var builder = new StringBuilder();
            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            if (isDisabled)
            {
                builder.Append(class_InputNormal);
            }
            else
            {
                builder.Append(class_InputNormal);
            }
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" name=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // An enabled anchor opens ImageFilesPopup, titled "<name> - ImageFiles", at 740 by 540
            // with the URL above. A disabled one gets the EditDisabled class and no href.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:CreatePopupIFrame ('");
                builder.Append("ImageFilesPopup");
                builder.Append("', '");
                builder.Append(id_frame);
                builder.Append(" - ImageFiles', '");
                builder.Append(url);
                builder.Append("', 740, 540);");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a TextArea element with a button that opens a pop up editor.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="largeText">The text to edit.</param>
        public static string LargeTextEdit(string Id, string largeText)
        {
            // Uses the default popup title Edit the text.
            return LargeTextEdit(Id, largeText, "Edit the text");
        }


        /// <summary>
        /// Generates the HTML for a TextArea element with a button that opens a pop up editor.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="largeText">The text to edit.</param>
        /// <param name="title">The title of the pop up window.</param>
        public static string LargeTextEdit(string id, string largeText, string title)
        {
            // A textarea named id holds the text, so it is posted with the form. The edit anchor
            // beside it calls CreatePopupTextarea.
            var builder = new StringBuilder();
            builder.Append("<textarea id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            builder.Append(class_InputNormal);
            // The text sits between newlines. HTML parsers drop a newline right after the opening
            // textarea tag, but the one before the closing tag becomes part of the value the
            // browser shows and posts.
            builder.Append("\">\n");
            // largeText goes in as given. A null value appends nothing and leaves the area holding
            // only the trailing newline.
            builder.Append(largeText);
            builder.Append("\n</textarea>\n");
            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            builder.Append(class_ButtonEdit);
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\" href=\"");

            // CreatePopupTextarea receives the fixed popup id largetextpopup, the title, the
            // textarea id and the full application path with a trailing slash, each inside single
            // quotes.
            builder.AppendFormat("javascript:CreatePopupTextarea('largetextpopup', '{0}', '{1}', '{2}');", title, id, Domain.FullApplicationPath + "/");

            builder.Append("\">&nbsp;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a three line TextArea element with a button that opens a pop up editor.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="largeText">The text to edit.</param>
        public static string LargeTextEdit3L(string Id, string largeText)
        {
            // Uses the default popup title Edit the text.
            return LargeTextEdit3L(Id, largeText, "Edit the text");
        }


        /// <summary>
        /// Generates the HTML for a three line TextArea element with a button that opens a pop up editor.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="largeText">The text to edit.</param>
        /// <param name="title">The title of the pop up window.</param>
        public static string LargeTextEdit3L(string id, string largeText, string title)
        {
            var builder = new StringBuilder();
            builder.Append("<textarea id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            // Differs from LargeTextEdit only in the ADInputNormal3L class and in writing no
            // newlines around the text, so the textarea's value matches largeText exactly.
            builder.Append(class_InputNormal3L);
            builder.Append("\">");
            builder.Append(largeText);
            builder.Append("</textarea>\n");
            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            builder.Append(class_ButtonEdit);
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\" href=\"");

            builder.AppendFormat("javascript:CreatePopupTextarea('largetextpopup', '{0}', '{1}', '{2}');", title, id, Domain.FullApplicationPath + "/");

            builder.Append("\">&nbsp;</a>\n");
            return builder.ToString();
        }


        public static string Link(string Id, Link oItem)
        {
            // Link field with no handler, enabled.
            return Link(Id, oItem, null, false);
        }


        public static string Link(string Id, Link oItem, bool isDisabled)
        {
            // Same field; isDisabled passes through.
            return Link(Id, oItem, null, isDisabled);
        }


        public static string Link(string Id, Link oItem, string onChangeEvent, bool isDisabled)
        {
            // Only a null Id stops rendering.
            if (Id == null) return "";

            string text = null;
            string id_frame = null;

            if (oItem != null)
            {
                // The box shows the link's Name, attribute-encoded below. With no item it is
                // empty.
                text = oItem.Name;
            }
            if (text == null) text = "";

            if (oItem != null)
            {
                id_frame = oItem.Name;
            }
            if (id_frame == null) id_frame = "Image";

            text = HttpUtility.HtmlAttributeEncode(text);

            // The popup URL comes from Domain.GetApplicationPath, with load=LinkEdit, elementid
            // set to Id and linkguid set to the item's Guid, or empty when there is no item.
            string url = Domain.GetApplicationPath("/admin/Popup.aspx?load=LinkEdit&popupid=LinkEditPopup&elementid=" + Id + "&linkguid=");
            if (oItem != null)
            {
                url += oItem.Guid;
            }

            var builder = new StringBuilder();

            builder.Append("<input type=\"text\" id=\"");
            builder.Append(Id);
            builder.Append("\" name=\"");
            builder.Append(Id);
            builder.Append("\" class=\"");
            if (isDisabled)
            {
                builder.Append(class_InputNormal);
            }
            else
            {
                builder.Append(class_InputNormal);
            }
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            // The text box is always disabled, so the form posts nothing from it under Id.
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(Id);
            builder.Append("_Btn\" class=\"");
            // Enabled: the anchor opens LinkEditPopup, titled "<name> - Link", at 700 by 500.
            // Disabled: EditDisabled class and no href.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:CreatePopupIFrame ('");
                builder.Append("LinkEditPopup");
                builder.Append("', '");
                builder.Append(id_frame);
                builder.Append(" - Link', '");
                builder.Append(url);
                builder.Append("', 700, 500);");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");
            return builder.ToString();
        }


        /// <summary>
        /// Generates the HTML for a TextArea element that allows the user to edit all texts.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Text object to edit.</param>
        public static string TextValues(string id, Text oItem)
        {
            // Text editor using the site's default culture, no handler, enabled.
            return TextValues(id, oItem, null, null, false);
        }


        /// <summary>
        /// Generates the HTML for a TextArea element that allows the user to edit all texts.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Text object to edit.</param>
        public static string TextValues(string id, Text oItem, bool isDisabled)
        {
            // Same editor; isDisabled passes through.
            return TextValues(id, oItem, null, null, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a TextArea element that allows the user to edit all texts.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Text object to edit.</param>
        public static string TextValues(string id, Text oItem, string defaultCulture, string onChangeEvent, bool isDisabled)
        {
            // Only a null id stops rendering.
            if (id == null) return "";

            string text = null;
            string title = null;

            // Picks the text to show: the given defaultCulture if any, otherwise the site's
            // default culture when a site exists. If that yields null or "", the text stored
            // without a culture is used. Example: texts {en: "", none: "Hello"} with site default
            // en show Hello.
            if (oItem != null)
            {
                // oItem.TextValues.Count is read directly, so every Text passed here must have a
                // TextValues collection.
                if (oItem.TextValues.Count > 0)
                {
                    if (!String.IsNullOrEmpty(defaultCulture))
                    {
                        text = oItem.TextValues.GetText(defaultCulture);
                    }
                    else if (Domain.Site != null)
                    {
                        text = oItem.TextValues.GetText(Domain.Site.DefaultCulture);
                    }

                    if (String.IsNullOrEmpty(text))
                    {
                        text = oItem.TextValues.GetText(null);
                    }
                }
            }
            // HtmlEncode makes the stored text appear literally inside the textarea, so a text
            // such as <b> shows as typed instead of being parsed.
            text = text == null ? String.Empty : HttpUtility.HtmlEncode(text);

            if (oItem != null)
            {
                title = oItem.Name;
            }
            if (title == null) title = "Text";
            // The popup URL has load=TextValues, elementid set to id and textguid set to the
            // item's Guid, or empty with no item.
            string url = Domain.GetApplicationPath("/admin/Popup.aspx?load=TextValues&popupid=TextValuesPopup&elementid=" + id + "&textguid=");
            if (oItem != null)
            {
                url += oItem.Guid;
            }

            // Unlike the other popup editors, this one writes a textarea under the plain id. Its
            // content is posted, so SaveTextValues can read it back under the same id.
            var builder = new StringBuilder();
            builder.Append("<textarea id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" class=\"");
            if (isDisabled)
            {
                builder.Append(class_InputNormal);
                builder.Append("\" disabled='true'");
            }
            else
            {
                builder.Append(class_InputNormal);
            }
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\">");
            builder.Append(text);
            builder.Append("</textarea>\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
                builder.Append("\" disabled='true'");
            }
            else
            {
                builder.Append(class_ButtonEdit);
            }
            // The edit anchor calls CreatePopupIFrame for TextValuesPopup, titled with the item
            // Name (or Text when there is no item), at 740 by 540.
            builder.Append("\" href=\"JavaScript:CreatePopupIFrame ('");
            builder.Append("TextValuesPopup");
            builder.Append("', '");
            builder.Append(title);
            builder.Append("', '");
            builder.Append(url);
            builder.Append("', 740, 540);");
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }


        /// <summary>
        /// Saves the object that are associated with the control element in the HTML page.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The Text object to edit.</param>
        public static bool SaveTextValues(string id, Text oItem, string defaultCulture = null, bool htmlEncode = true)
        {
            // Returns false without changing anything when id is null. It also returns false when
            // oItem is null.
            if (id == null) return false;

            // Request.Params merges query string, form, cookies and server variables. A field
            // missing from all of them gives null, which becomes "" below. This reads the textarea
            // that TextValues writes under the same id.
            string text = HttpContext.Current.Request.Params.Get(id);

            if (oItem != null)
            {
                // With no culture given, the site's default culture is used. With no site, it
                // stays null.
                if (String.IsNullOrEmpty(defaultCulture) && Domain.Site != null)
                {
                    defaultCulture = Domain.Site.DefaultCulture;
                }
                TextValue defaultText = null;
                TextValue altText = null;
                // Looks for two entries that apply to no particular user group: altText has no
                // culture, and defaultText has the chosen culture. When several match, the last
                // one wins. When defaultCulture is null, the first branch catches every
                // culture-less entry, so defaultText stays null and altText is the one updated.
                foreach (TextValue textValue in oItem.TextValues)
                {
                    if (textValue.Culture == null && textValue.UserGroup == null)
                    {
                        altText = textValue;
                    }
                    else if (textValue.Culture == defaultCulture && textValue.UserGroup == null)
                    {
                        defaultText = textValue;
                    }
                }
                if (text == null) text = "";

                // With htmlEncode true, the posted text passes through DataValidation.HtmlEscape
                // before it is stored.
                if (htmlEncode)
                {
                    text = DataValidation.HtmlEscape(text);
                }

                // The culture-specific entry is written first, then the culture-less one, and a
                // new entry for defaultCulture with no user group is created only when the text is
                // non-empty. Example: entries {none: "Hi"}, site default en, posted Hello: there
                // is no en entry, so the culture-less one becomes Hello.
                if (defaultText != null)
                {
                    defaultText.Value = text;
                }
                else if (altText != null)
                {
                    altText.Value = text;
                }
                else if (text.Length > 0)
                {
                    oItem.TextValues.Add(new TextValue(defaultCulture, null, text));
                }
                // True once oItem was handled, even when an empty post added nothing.
                return true;
            }
            return false;
        }
        #endregion

        #region Objetcs with values no split




        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the user groups string.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="oItem">The UserGroupNameCollection object to edit.</param>
        public static string UserGroups(string Id, UserGroupNameCollection oItem)
        {
            // Defaults: no handler, enabled, no run mode.
            return UserGroups(Id, oItem, null, false, null);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the user groups string.
        /// </summary>
        /// <param name="Id">The id of the element.</param>
        /// <param name="oItem">The UserGroupNameCollection object to edit.</param>
        /// <param name="isDisabled"></param>
        public static string UserGroups(string Id, UserGroupNameCollection oItem, bool isDisabled)
        {
            // No handler and no run mode; isDisabled passes through.
            return UserGroups(Id, oItem, null, isDisabled, null);
        }
        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the user groups string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The UserGroupNameCollection object to edit.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string UserGroups(string id, UserGroupNameCollection oItem, string onChangeEvent, bool isDisabled)
        {
            // No run mode, so the (All Users) and (No Users) placeholders apply.
            return UserGroups(id, oItem, onChangeEvent, isDisabled, null);
        }
        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the user groups string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The UserGroupNameCollection object to edit.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        /// <param name="runMode">mode</param>
        public static string UserGroups(string id, UserGroupNameCollection oItem, string onChangeEvent, bool isDisabled, string runMode)
        {
            // Only a null id stops rendering.
            if (id == null) return "";

            string text = null;
            string id_frame = null;
            // Display text rules: an empty collection means (All Users) unless runMode is
            // usermode. A non-empty one is filtered to names that exist in the configuration or
            // equal (No Users). Anything that ends up empty becomes (No Users), again except in
            // usermode, where it stays empty.
            if (oItem != null)
            {
                if (oItem.Count == 0 && runMode != "usermode")
                {
                    text = "(All Users)";
                }
                else if (oItem.Count > 0)
                {
                    text = "";
                    // Configured group names are HTML-decoded and joined with semicolons,
                    // including a leading and a trailing one, so a search for ";name;" matches
                    // whole names only. Example: groups Staff and VIP give ";Staff;VIP;". A
                    // collection {VIP, Old} yields VIP, while {Old} yields "" and then (No Users).
                    string website_usergroups = ";";
                    foreach (var sourceUnit in Domain.Configuration.UserGroups)
                    {
                        var userGroup = (UserGroup)sourceUnit;
                        website_usergroups += HttpContext.Current.Server.HtmlDecode(userGroup.Name) + ";";
                    }
                    foreach (string usergroup in oItem)
                    {
                        // The literal (No Users) passes the filter even though it is not a
                        // configured group. The match is exact and case sensitive.
                        if (website_usergroups.IndexOf(";" + usergroup + ";") > -1 || usergroup == "(No Users)")
                        {
                            if (text.Length > 0) text += ";";
                            text += usergroup;
                        }
                    }

                }
            }
            if (String.IsNullOrEmpty(text) && runMode != "usermode")
            {
                text = "(No Users)";
            }

            if (id_frame == null) id_frame = "User Groups";

            StringBuilder builder = new StringBuilder();

            // Defines UserGroupOpen(). Like CultureOpen, it reads the hidden input when it runs
            // and appends that value after &usergroups=.
            builder.Append("<script language=\"JavaScript\">\n");
            builder.Append("function UserGroupOpen () {\n");
            builder.Append("var oUGCol = document.getElementById('" + id + "');\n");

            builder.Append("var url = '");
            // This URL starts from Domain.GetApplicationPath("/admin/") instead of being relative.
            // It then adds load=usergroups, popupid, elementid, mode when runMode is set, and
            // ugcolguid with the collection's Guid, or nothing when there is no collection.
            builder.Append(Domain.GetApplicationPath("/admin/"));
            builder.Append("Popup.aspx?load=usergroups");
            builder.Append("&popupid=UserGroupsPopup");
            builder.Append("&elementid=");
            builder.Append(id);
            if (!String.IsNullOrEmpty(runMode))
            {
                builder.Append("&mode=");
                builder.Append(runMode);
            }
            builder.Append("&ugcolguid=");
            if (oItem != null)
            {
                builder.Append(oItem.Guid);
            }
            builder.Append("&usergroups=';\n");

            builder.Append("if (oUGCol) {\n");
            builder.Append("url += oUGCol.value;");
            builder.Append("}\n");

            builder.Append("CreatePopupIFrame ('UserGroupsPopup', '");
            builder.Append(id_frame);
            builder.Append("', url, 700, 500);\n");

            builder.Append("}\n</script>");

            // The hidden input posts the semicolon-joined names, and the disabled _display box
            // shows the same text.
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" value=\"");
            builder.Append(text);
            builder.Append("\" />\n");

            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("_display\" name=\"");
            builder.Append(id);
            builder.Append("_display\" class=\"");
            builder.Append(class_InputNormal);
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // Disabled: EditDisabled class and no href. Enabled: the href calls UserGroupOpen.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:UserGroupOpen ();");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }

        #endregion

        #region Objetcs with values split

        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the categories string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The ShowCategoryCollection object to edit.</param>
        public static string ShowInCategory(string id, ShowCategoryCollection oItem)
        {
            // Category field with no handler, enabled.
            return ShowInCategory(id, oItem, null, false);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the categories string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The ShowCategoryCollection object to edit.</param>
        /// <param name="isDisabled"></param>
        public static string ShowInCategory(string id, ShowCategoryCollection oItem, bool isDisabled)
        {
            // Same field; isDisabled passes through.
            return ShowInCategory(id, oItem, null, isDisabled);
        }


        /// <summary>
        /// Generates the HTML for a Input element that allows the user to edit the categories string.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="oItem">The ShowCategoryCollection object to edit.</param>
        /// <param name="onChangeEvent">The name of the javascript function to call when the onchange event is fired.</param>
        /// <param name="isDisabled"></param>
        public static string ShowInCategory(string id, ShowCategoryCollection oItem, string onChangeEvent, bool isDisabled)
        {
            // Only a null id stops rendering.
            if (id == null)
                return "";

            string text = "";
            string id_frame = null;
            // display_text gathers every product group Id as ";id;" tokens, starting with a bare
            // semicolon, so membership tests match whole ids only. Ids 3 and 7 give ";3;7;", and a
            // search for ";3;" does not hit 13.
            string display_text = ";";

            foreach (var sourceUnit in Domain.Configuration.ProductGroup.GetAllProductGroupItems())
            {
                // Each item is cast to ProductGroupItem. Unlike ProductGroupSelect, this includes
                // Ids of zero or below.
                var pg = (ProductGroupItem)sourceUnit;
                // The Id's decimal text goes through HtmlDecode, which leaves digits unchanged.
                display_text += HttpContext.Current.Server.HtmlDecode(pg.Id.ToString()) + ";";
            }


            if (oItem != null)
            {

                // Keeps only entries whose text equals an existing product group Id, in the
                // collection's order. Example: with ";3;7;" and oItem {7, 9} the text is 7. A null
                // oItem or no matches give an empty string, with no placeholder.
                foreach (string showIncategory in oItem)
                {
                    if (display_text.IndexOf(";" + showIncategory + ";") > -1)
                    {
                        if (text.Length > 0) text += ";";
                        text += showIncategory;
                    }
                }
            }

            if (id_frame == null) id_frame = "Show in Category";

            StringBuilder builder = new StringBuilder();

            // Defines ShowInCategoryOpen(), built like UserGroupOpen: an application-rooted URL
            // with load=showincategory, elementid, ugcolguid carrying the collection's Guid, and
            // the hidden value appended after &showincategory=.
            builder.Append("<script language=\"JavaScript\">\n");
            builder.Append("function ShowInCategoryOpen () {\n");
            builder.Append("var oUGCol = document.getElementById('" + id + "');\n");

            builder.Append("var url = '");
            builder.Append(Domain.GetApplicationPath("/admin/"));
            builder.Append("Popup.aspx?load=showincategory");
            builder.Append("&popupid=ShowInCategoryPopup");
            builder.Append("&elementid=");
            builder.Append(id);
            builder.Append("&ugcolguid=");
            if (oItem != null)
            {
                builder.Append(oItem.Guid);
            }
            builder.Append("&showincategory=';\n");

            builder.Append("if (oUGCol) {\n");
            builder.Append("url += oUGCol.value;");
            builder.Append("}\n");

            builder.Append("CreatePopupIFrame ('ShowInCategoryPopup', '");
            builder.Append(id_frame);
            builder.Append("', url, 700, 500);\n");

            builder.Append("}\n</script>");

            // The hidden input posts the filtered id list, and the disabled _display box shows it.
            builder.Append("<input type=\"hidden\" id=\"");
            builder.Append(id);
            builder.Append("\" name=\"");
            builder.Append(id);
            builder.Append("\" value=\"");
            builder.Append(text);
            builder.Append("\" />\n");

            builder.Append("<input type=\"text\" id=\"");
            builder.Append(id);
            builder.Append("_display\" name=\"");
            builder.Append(id);
            builder.Append("_display\" class=\"");
            builder.Append(class_InputNormal);
            builder.Append("\" value=\"");
            builder.Append(text);
            if (!String.IsNullOrEmpty(onChangeEvent))
            {
                builder.Append("\" onchange=\"");
                builder.Append(onChangeEvent);
            }
            builder.Append("\" disabled=\"true\" />\n");

            builder.Append("<a id=\"");
            builder.Append(id);
            builder.Append("_Btn\" class=\"");
            // Disabled: EditDisabled class and no href. Enabled: the href calls
            // ShowInCategoryOpen.
            if (isDisabled)
            {
                builder.Append(class_ButtonEditDisabled);
            }
            else
            {
                builder.Append(class_ButtonEdit);
                builder.Append("\" href=\"JavaScript:ShowInCategoryOpen ();");
            }
            builder.Append("\" title=\"");
            builder.Append(tooltip_ButtonEdit);
            builder.Append("\">&nbsp;</a>\n");

            return builder.ToString();
        }
        #endregion
    }
}

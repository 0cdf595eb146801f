/*
 * Renders admin-screen HTML fragments as strings and guards admin pages against unauthorised or
 * malformed requests. The two guard methods write a redirect or alert script straight into the
 * current response and end it, so the rest of the page never runs. The collection screens first
 * apply the posted "action" value to the image-file or text-value collection they are given (save
 * edits, add a row, delete by position) and then append an editing table to the caller's
 * StringBuilder. A single request therefore both changes and redisplays the collection. The detail
 * builders do the same for one Text or Image, saving through the session's administrator
 * configuration before rendering.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Text;

using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Xml;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    /// Stateless static helpers. Every method reads HttpContext.Current, so each one may only be
    /// called while a request is being processed.
    /// </summary>
    public class BuildHtmlElement
    {
        /// <summary>
        /// Layout shared by both detail forms. The label column is fixed at 125px, the value column
        /// takes "*", ordinary rows are 20px high and the Save row is 35px.
        /// </summary>
        private const string c_DetailCol1Width = "125px";
        private const string c_DetailCol2Width = "*";
        private const string c_DetailRowHeight = "20px";
        private const string c_DetailRowBHeight = "35px";

        /// <summary>
        /// Does nothing when WebSecurity.ValidateLoggedOnUser passes. Otherwise it replaces the
        /// page with a login redirect and stops the response.
        /// </summary>
        public static void ValidateLoggedOnUser()
        {
            HttpResponse oResponse = HttpContext.Current.Response;

            if (!WebSecurity.ValidateLoggedOnUser())
            {
                // No-cache and an expiry in the past keep the browser from reusing this redirect
                // response, or an earlier page, from its cache.
                oResponse.Cache.SetCacheability(HttpCacheability.NoCache);
                oResponse.Cache.SetExpires(DateTime.MinValue);

                // The script redirects to the login page. When there is an opener window, that
                // window is redirected and this one closes. When the page sits in frames, the
                // topmost window is redirected. Otherwise the current document is redirected.
                oResponse.Write("<script type=\"text/javascript\">\n");
                oResponse.Write("if (typeof(window.opener) != 'undefined') {\n");
                oResponse.Write("  window.opener.location.href='../login.aspx';\n");
                oResponse.Write("  window.close(); }\n");
                oResponse.Write("else if (top.frames.length!=0)\n");
                oResponse.Write("  top.location.href='../login.aspx';\n");
                oResponse.Write("else\n");
                oResponse.Write("  document.location.href='../login.aspx';\n");
                oResponse.Write("</script>\n");
                // Fallback for clients that ignore the script: a meta refresh to the login page
                // after 600 seconds.
                oResponse.Write("<meta http_equiv='refresh' content='600;../login.aspx' />");
                // Ending the response here stops the calling page from rendering any admin content
                // after the redirect.
                oResponse.End();
            }
        }

        /// <summary>
        /// Exempt keys are given as one ';'-separated string. For example, "text;body" exempts the
        /// keys "text" and "body". A null string becomes an empty exemption list.
        /// </summary>
        public static void ValidateInputParamters(string exceptions)
        {
            if (exceptions != null)
            {
                ValidateInputParamters(exceptions.Split(';'));
            }
            else
            {
                ValidateInputParamters(new string[0]);
            }
        }
        /// <summary>
        /// Passing "" is not the same as passing null. Splitting "" gives a one-element array
        /// holding the empty string, so only a key named "" is exempt.
        /// </summary>
        public static void ValidateInputParamters()
        {
            ValidateInputParamters("");
        }
        /// <summary>
        /// Checks query string, form and cookie values, except those whose keys appear in
        /// exceptions. If any checked value is rejected, the request is aborted.
        /// </summary>
        public static void ValidateInputParamters(string[] exceptions)
        {
            HttpRequest oRequest = HttpContext.Current.Request;
            HttpResponse oResponse = HttpContext.Current.Response;

            // WebSecurity.ValidateInParamters returns true when it finds a disallowed character,
            // so true here means the request is rejected.
            if (WebSecurity.ValidateInParamters(oRequest, exceptions))
            {
                // The rejection script shows an alert and sends the browser back one page in its
                // history.
                StringBuilder oSB = new StringBuilder();
                oSB.Append("<script type=\"text/javascript\">");
                oSB.Append("alert('Invalid paramters, prosessing aborted');");
                oSB.Append("history.back();");
                oSB.Append("</script>");
                oResponse.Write(oSB.ToString());
                // Ending the response keeps the calling page from processing the rejected input.
                oResponse.End();
            }
        }

        /// <summary>
        /// Applies the posted action to imgFColl in place, then appends a table with one row per
        /// image file. Each row has a file picker and a delete link, plus an add-new row when
        /// requested. The caller must persist the changed collection itself, and the caller's page
        /// must contain a form named "form" with an "action" field, because the generated links and
        /// scripts write to it.
        /// </summary>
        public static void ImageFileCollectionScreen(
            StringBuilder ss,
            ImageFileCollection imgFColl,
            string saveAction)
        {
            HttpRequest oRequest = HttpContext.Current.Request;

            // With no collection, only the text "No-images" is appended. No table, buttons or form
            // fields are produced, and no action is applied.
            if (imgFColl == null)
            {
                ss.Append("No-images");
                return;
            }

            // These display labels double as posted option values. The save step turns them back
            // into null, which means the entry applies to every culture or user group.
            string sAllCultures = "(All cultures)";
            string sAllUserGroups = "(All usergroups)";

            // The posted "action" decides what happens: a match with saveAction commits edits,
            // "delete_<n>" removes the n-th row, and "Imagecontrol_addnew" shows an empty row for
            // a new file.
            string nextAction = oRequest["action"];

            ImageFileCollection fColl = imgFColl;
            if (nextAction == saveAction)
            {
                ArrayList toBeDeleted = new ArrayList();
                foreach (ImageFile oImageFile in fColl)
                {
                    // Each existing file's field is keyed by its current file name. For example,
                    // "logo.png" is read from "imageFile_logo.png_Name". That field's value
                    // becomes the new file name.
                    string sNewFilename = oRequest["imageFile_"
                            + oImageFile.FileName + "_Name"];
                    if (sNewFilename != null)
                    {
                        oImageFile.FileName = sNewFilename;
                    }
                    else
                    {
                        // A file with no posted field is dropped. A row missing from the submitted
                        // form therefore deletes that image file on save.
                        toBeDeleted.Add(oImageFile);
                    }
                }
                // Removals are collected first and applied after the loop, so the collection is
                // not changed while it is being enumerated.
                foreach (ImageFile oRemoveItem in toBeDeleted)
                {
                    fColl.Remove(oRemoveItem);
                }

                string sNewCulture = oRequest["ImageFilenew_Culture"];
                string sNewUserGroup = oRequest["ImageFilenew_UserGroup"];
                string sNewValue = oRequest["NewimageFile_Name"];
                // A new file is added only when a non-empty name was posted. Saving without
                // choosing a file adds nothing.
                if (sNewValue != null && sNewValue != "")
                {
                    ImageFile oNewTextValue = new ImageFile(sNewValue);
                    // The "(All cultures)" and "(All usergroups)" choices are stored as null
                    // rather than as the label text.
                    if (sNewCulture == sAllCultures)
                    {
                        sNewCulture = null;
                    }
                    if (sNewUserGroup == sAllUserGroups)
                    {
                        sNewUserGroup = null;
                    }
                    oNewTextValue.Culture = sNewCulture;
                    oNewTextValue.UserGroup = sNewUserGroup;
                    fColl.Add(oNewTextValue);
                }
            }
            else if (nextAction != null && nextAction.IndexOf("delete_") > -1)
            {
                ArrayList toBeDeleted = new ArrayList();
                string sDeleteNumbers = nextAction.Substring("delete_".Length);
                int iCounter = 0;
                foreach (TextValue oImageFile in fColl)
                {
                    // The comparison is a string match against the counter. A suffix such as "02"
                    // or "x" matches no row and nothing is deleted.
                    if (sDeleteNumbers == iCounter.ToString())
                    {
                        toBeDeleted.Add(oImageFile);
                    }
                    iCounter++;
                }
                foreach (TextValue oRemoveItem in toBeDeleted)
                {
                    fColl.Remove(oRemoveItem);
                }
            }

            ss.Append("<fieldset>");
            ss.Append("<table border='0'>");

            // The "New Image" button is hidden while the add-new row is already shown, so only one
            // new row appears at a time.
            if (nextAction == null
                    || (nextAction != null
                            && nextAction != "Imagecontrol_addnew"))
            {
                ss.Append("<TR>");
                ss.Append("<TD colspan='3'>");
                ss.Append(
                        "<input type='button' class='ButtonInput' value='New Image' onClick='action.value=\"Imagecontrol_addnew\";submit();'>");
                ss.Append("</TD>");
                ss.Append("</TR>");
            }

            ss.Append("<TR bgcolor='#dddddd'>");
            ss.Append("<TD><B>Culture:</B></TD>");
            ss.Append("<TD><B>UserGroup:</B></TD>");
            ss.Append("<TD><B>FileName:</B></TD>");
            ss.Append("<TD><B>Delete:</B></TD>");
            ss.Append("</TR>");
            // This counter runs in the same order as the delete branch's counter. That is what
            // makes "delete_<n>" point at the row it was rendered on.
            int iListCounter = 0;
            foreach (ImageFile texts in fColl)
            {
                ss.Append("<TR>");
                ss.Append("<TD>");
                // A null or empty culture is shown with the "(All cultures)" label, which matches
                // how the save step stores that choice.
                if (texts.Culture != null && texts.Culture != "")
                {
                    ss.Append(texts.Culture);
                }
                else
                {
                    ss.Append("<nobr>" + sAllCultures + "</nobr>");
                }
                ss.Append("</TD>");
                ss.Append("<TD>");
                if (texts.UserGroup != null && texts.UserGroup != "")
                {
                    ss.Append(texts.UserGroup);
                }
                else
                {
                    ss.Append("<nobr>" + sAllUserGroups
                            + "</nobr>");
                }
                ss.Append("</TD>");
                ss.Append("<TD>");
                // The picker name is "imageFile_" plus the file name, which is the prefix the save
                // branch looks up with "_Name" appended.
                ss.Append(eShopFileControl.BuildEShopFilePicker(
                        "imageFile_" + texts.FileName,
                        "Images", texts.FileName));
                ss.Append("</TD>");
                ss.Append("<TD>");
                // The Delete link writes "delete_<row>" into the page form's action field and
                // submits the form. The next request then runs the delete branch above.
                ss.Append(
                        "<a href='JavaScript:document.form.action.value=\"delete_"
                                + iListCounter
                                + "\";document.form.submit();'>Delete</A>");
                ss.Append("</TD>");
                ss.Append("</TR>");
                iListCounter++;
            }

            // The add-new row gets a culture selector, a user-group selector and a file picker.
            // Each selector's first option is the "all" label, which the save branch turns into
            // null.
            if (nextAction != null && nextAction == "Imagecontrol_addnew")
            {
                ss.Append("<TR>");
                ss.Append("<TD>");
                ss.Append(
                        "<select name='ImageFilenew_Culture'>");
                ss.Append("<option value='" + sAllCultures
                        + "'>" + sAllCultures
                        + "</option>");
                // Only enabled cultures of the current site are offered. If there is no
                // configuration or site, only the "all" option remains.
                if (Domain.Configuration != null
                        && Domain.Site != null)
                {
                    foreach (Culture value in Domain.Site.Cultures)
                    {
                        if (value.Enabled)
                        {
                            ss.Append("<option value='"
                                    + value.Name
                                    + "'");
                            ss.Append(">" + value.Name
                                    + "</option>");
                        }
                    }
                }
                ss.Append("</select>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                ss.Append("<select name='ImageFilenew_UserGroup'>");
                ss.Append("<option value='" + sAllUserGroups
                        + "'>" + sAllUserGroups
                        + "</option>");
                int index = 0;
                foreach (UserGroup group in Domain.Configuration.UserGroups)
                {
                    if (index < Domain.Configuration.UserGroups.Count)
                    {
                        ss.Append("<option value='"
                                + group.Name + "'>" + group.Name
                                + "</option>");
                        index++;
                    }
                }
                ss.Append("</select>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                // The picker is named "NewimageFile", and the save branch reads
                // "NewimageFile_Name". These two names must stay in step.
                ss.Append(eShopFileControl.BuildEShopFilePicker(
                        "NewimageFile", "Images", ""));
                ss.Append(
                        "<SCRIPT LANGUAGE=\"JavaScript\">\n");
                // A script copies every posted value back into the page form so that edits typed
                // before pressing "New Image" survive the round trip. The "action" field is
                // skipped so it keeps its rendered value. Names and values are
                // JavaScript-string-encoded before being placed inside the quoted literals.
                foreach (string requestControl in oRequest.Form)
                {
                    if (requestControl != "action")
                    {
                        ss.Append("document.form['"
                                + HttpUtility.JavaScriptStringEncode(requestControl) + "'].value='"
                                + HttpUtility.JavaScriptStringEncode(oRequest.Form[requestControl])
                                + "'; \n");
                    }
                }
                ss.Append("</SCRIPT>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                ss.Append("</TD>");
                ss.Append("</TR>");
            }

            ss.Append("</table>");
            ss.Append("</fieldset>");
        }

        /// <summary>
        /// Same flow as ImageFileCollectionScreen, but for text values. The main difference is that
        /// existing rows are keyed by their position instead of their content, and the "Add new"
        /// button comes after the rows.
        /// </summary>
        public static void TextValueCollectionScreen(
            StringBuilder ss,
            TextValueCollection txtVColl,
            string saveAction)
        {
            HttpRequest oRequest = HttpContext.Current.Request;

            // With no collection, only "No-Text" is appended and nothing is applied or rendered.
            if (txtVColl == null)
            {
                ss.Append("No-Text");
                return;
            }

            string sAllCultures = "(All cultures)";
            string sAllUserGroups = "(All usergroups)";

            string nextAction = oRequest["action"];
            TextValueCollection fColl = txtVColl;
            if (nextAction == saveAction)
            {
                ArrayList toBeDeleted = new ArrayList();
                int iCounter = 0;
                foreach (TextValue oTextValue in fColl)
                {
                    // Rows are matched by position. The first value is read from
                    // "TextValues_0_Name", the second from "TextValues_1_Name", and so on. The
                    // collection's order must therefore be the same when the form is rendered and
                    // when it is posted back.
                    string sNewText = oRequest["TextValues_"
                            + iCounter + "_Name"];
                    if (sNewText != null)
                    {
                        oTextValue.Value = sNewText;
                    }
                    else
                    {
                        // An empty field still posts an empty string and keeps its row. Only a
                        // field that is absent from the post removes the value.
                        toBeDeleted.Add(oTextValue);
                    }
                    iCounter++;
                }
                foreach (TextValue oRemoveItem in toBeDeleted)
                {
                    fColl.Remove(oRemoveItem);
                }

                string sNewCulture = oRequest["TextValuesnew_Culture"];
                string sNewUserGroup = oRequest["TextValuesnew_UserGroup"];
                string sNewValue = oRequest["TextValuesnew_Value"];
                // A new text value is added only when "TextValuesnew_Value" is non-empty. The
                // culture and user group chosen with it are mapped from the "all" labels to null.
                if (sNewValue != null && sNewValue != "")
                {
                    TextValue oNewTextValue = new TextValue(sNewValue);
                    if (sNewCulture == sAllCultures)
                    {
                        sNewCulture = null;
                    }
                    oNewTextValue.Culture = sNewCulture;
                    if (sNewUserGroup == sAllUserGroups)
                    {
                        sNewUserGroup = null;
                    }
                    oNewTextValue.UserGroup = sNewUserGroup;
                    fColl.Add(oNewTextValue);
                }
            }
            else if (nextAction != null && nextAction.IndexOf("delete_") > -1)
            {
                ArrayList toBeDeleted = new ArrayList();
                string sDeleteNumbers = nextAction.Substring("delete_".Length);
                int iCounter = 0;
                foreach (TextValue oTextValue in fColl)
                {
                    if (sDeleteNumbers == iCounter.ToString())
                    {
                        toBeDeleted.Add(oTextValue);
                    }
                    iCounter++;
                }
                foreach (TextValue oRemoveItem in toBeDeleted)
                {
                    fColl.Remove(oRemoveItem);
                }
            }

            ss.Append("<fieldset>");

            ss.Append("<table border='0'>");

            ss.Append("<TR bgcolor='#dddddd'>");
            ss.Append("<TD><B>Culture:</B></TD>");
            ss.Append("<TD><B>UserGroup:</B></TD>");
            ss.Append("<TD><B>Value:</B></TD>");
            ss.Append("<TD><B>Delete:</B></TD>");
            ss.Append("</TR>");
            int iListCounter = 0;
            foreach (TextValue texts in fColl)
            {
                ss.Append("<TR>");
                ss.Append("<TD>");
                if (texts.Culture != null && texts.Culture != "")
                {
                    ss.Append(texts.Culture);
                }
                else
                {
                    ss.Append("<nobr>" + sAllCultures + "</nobr>");
                }
                ss.Append("</TD>");
                ss.Append("<TD>");
                if (texts.UserGroup != null && texts.UserGroup != "")
                {
                    ss.Append(texts.UserGroup);
                }
                else
                {
                    ss.Append("<nobr>" + sAllUserGroups
                            + "</nobr>");
                }
                ss.Append("</TD>");
                ss.Append("<TD>");
                // The input is named with the same row counter the save branch uses, and its value
                // is the current text.
                ss.Append("<input type='text' name='TextValues_"
                        + iListCounter
                        + "_Name' value='" + texts.Value
                        + "'>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                ss.Append(
                        "<a href='JavaScript:document.form.action.value=\"delete_"
                                + iListCounter
                                + "\";document.form.submit();'>Delete</A>");
                ss.Append("</TD>");
                ss.Append("</TR>");
                iListCounter++;
            }

            // The add-new row appears only for the "TextvaluesControl_addnew" action, which the
            // "Add new" button below sets.
            if (nextAction != null && nextAction == "TextvaluesControl_addnew")
            {
                ss.Append("<TR>");
                ss.Append("<TD>");
                ss.Append(
                        "<select name='TextValuesnew_Culture'>");
                ss.Append("<option value='" + sAllCultures
                        + "'>" + sAllCultures + "</option>");
                // Cultures are listed only when both the configuration and the current site exist,
                // and only enabled ones are offered.
                if (Domain.Configuration != null)
                {
                    Site site = Domain.Site;
                    if (site != null)
                    {
                        foreach (Culture value in site.Cultures)
                        {
                            if (value.Enabled)
                            {
                                ss.Append("<option value='"
                                        + value.Name
                                        + "'");
                                ss.Append(">" + value.Name
                                        + "</option>");
                            }
                        }
                    }
                }
                ss.Append("</select>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                ss.Append(
                        "<select name='TextValuesnew_UserGroup'>");
                ss.Append("<option value='" + sAllUserGroups
                        + "'>" + sAllUserGroups
                        + "</option>");
                int index = 0;
                foreach (UserGroup group in Domain.Configuration.UserGroups)
                {
                    if (index < Domain.Configuration.UserGroups.Count)
                    {
                        ss.Append("<option value='"
                                + group.Name + "'>" + group.Name
                                + "</option>");
                        index++;
                    }
                }
                ss.Append("</select>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                // The new value is a plain text input rather than a file picker. Its name is the
                // one the save branch checks.
                ss.Append(
                        "<input type='text' name='TextValuesnew_Value'>");
                ss.Append(
                        "<SCRIPT LANGUAGE=\"JavaScript\">\n");
                // The posted form values are replayed into the page form, except "action", so that
                // unsaved edits survive the request that opened the add-new row.
                foreach (string requestControl in oRequest.Form)
                {
                    if (requestControl != "action")
                    {
                        ss.Append("document.form['"
                                + HttpUtility.JavaScriptStringEncode(requestControl) + "'].value='"
                                + HttpUtility.JavaScriptStringEncode(oRequest.Form[requestControl])
                                + "'; \n");
                    }
                }
                ss.Append("</SCRIPT>");
                ss.Append("</TD>");
                ss.Append("<TD>");
                ss.Append("</TD>");
                ss.Append("</TR>");
            }
            // The "Add new" button is shown on every request except the one that is already
            // showing the add-new row.
            if (nextAction == null
                    || nextAction != null
                    && nextAction != "TextvaluesControl_addnew")
            {
                ss.Append("<TR>");
                ss.Append("<TD colspan='3'>");
                ss.Append(
                        "<input type='button' class='ButtonInput' value='Add new' onClick='action.value=\"TextvaluesControl_addnew\";submit();'>");
                ss.Append("</TD>");
                ss.Append("</TR>");
            }

            ss.Append("</table>");
            ss.Append("</fieldset>");
        }

        /// <summary>
        /// Overload without a delete link. It passes null delete text and a null delete event, so
        /// no Delete anchor is rendered.
        /// </summary>
        public static string BuildSelectControl(
                    string[] itemsCollection,
                    string itemSelected,
                    string itemOnClickEvent,
                    string newText,
                    string newOnClickEvent,
                    bool IncludeSearchBlock)
        {
            return BuildSelectControl(itemsCollection, itemSelected,
                    itemOnClickEvent, newText, newOnClickEvent, null, null,
                    IncludeSearchBlock);
        }

        /// <summary>
        /// Builds a standalone form named "selector" that posts back to the current page. The form
        /// holds an optional search box, a five-row select list and optional New and Delete links.
        /// The markup is returned as a string rather than written to the response.
        /// </summary>
        public static string BuildSelectControl(
                    string[] itemsCollection,
                    string itemSelected,
                    string itemOnClickEvent,
                    string newText,
                    string newOnClickEvent,
                    string deleteText,
                    string deleteOnClickEvent,
                    bool IncludeSearchBlock)
        {
            HttpRequest oRequest = HttpContext.Current.Request;
            // Posting to the request's own path sends searches and selections back to the page
            // that built the control.
            string sPath = oRequest.Path;
            string sSearchCriteria = oRequest.Params.Get("searchcriteria");
            StringBuilder oSB = new StringBuilder();

            oSB.Append("<form name=\"selector\" method=\"post\" action=\"");
            oSB.Append(sPath);
            oSB.Append("\">\n");
            // Page_Action, Page_ActionData and load are carried forward as hidden fields only when
            // present in the request. Their values are attribute-encoded, so the page keeps its
            // state across a search post.
            string sTemp = oRequest.Params.Get("Page_Action");
            if (sTemp != null) {
                oSB.Append("<input type=\"hidden\" name=\"Page_Action\" value=\"" + HttpUtility.HtmlAttributeEncode(sTemp) + "\" />\n");
            }
            sTemp = oRequest.Params.Get("Page_ActionData");
            if (sTemp != null) {
                oSB.Append("<input type=\"hidden\" name=\"Page_ActionData\" value=\"" + HttpUtility.HtmlAttributeEncode(sTemp) + "\" />\n");
            }
            sTemp = oRequest.Params.Get("load");
            if (sTemp != null) {
                oSB.Append("<input type=\"hidden\" name=\"load\" value=\"" + HttpUtility.HtmlAttributeEncode(sTemp) + "\" />\n");
            }
            // The selector form always posts action=search, no matter how it is submitted.
            oSB.Append("<input type=\"hidden\" name=\"action\" value=\"search\" />\n");
            if (IncludeSearchBlock) {
                oSB.Append("<input type=\"text\" id=\"SCSearchCriteria\" name=\"searchcriteria\" title=\"Enter search criteria\" class=\"SCSearchCriteria\" value=\"");
                // The previous search criteria are echoed back attribute-encoded. A missing value
                // gives an empty attribute.
                oSB.Append(HttpUtility.HtmlAttributeEncode(sSearchCriteria));
                oSB.Append("\" />\n");
                oSB.Append("<a id=\"SCSearchButton\" class=\"SearchButton\" title=\"Click to search\" href=\"javascript:ActionSearchOld();\" >&nbsp;</a>\n");
            }
            oSB.Append("<select id=\"SCSelectList\" name=\"selectitem\" size=\"5\" class=\"SCSelectList\"");
            if (itemOnClickEvent != null && itemOnClickEvent.Length > 0) {
                if (itemOnClickEvent.ToLower().IndexOf("javascript:") == -1) {
                    itemOnClickEvent = "JavaScript:" + itemOnClickEvent;
                }
                oSB.Append("\" onclick=\"");
                oSB.Append(itemOnClickEvent);
                oSB.Append("\" onchange=\"");
                oSB.Append(itemOnClickEvent);
            } else {
                oSB.Append("\" onclick=\"JavaScript:ActionLoad();");
                oSB.Append("\" onchange=\"");
                oSB.Append(itemOnClickEvent);
            }
            oSB.Append(itemOnClickEvent);
            oSB.Append("\" onchange=\"");
            if (itemOnClickEvent.ToLower().IndexOf("javascript:") == -1) {
                oSB.Append("JavaScript:");
            }
            oSB.Append(itemOnClickEvent);
            oSB.Append("\");\">\n");
            // Null, empty and zero-length entries are skipped. The loop uses the array's own
            // bounds, so every element is visited.
            if (itemsCollection != null && itemsCollection.Length > 0) {
                for (int i = itemsCollection.GetLowerBound(0); i <= itemsCollection
                        .GetUpperBound(0); i++) {
                    if (itemsCollection[i] != null
                            && itemsCollection[i].Length > 0) {
                        string sValue;
                        string sName;
                        // An entry "Name;Value" is split into the option text and the option
                        // value. For example, "Red;r" gives value "r" and text "Red". A semicolon
                        // at position 0 does not count, so ";x" is used whole as both value and
                        // text.
                        if (itemsCollection[i].IndexOf(";") > 0) {
                            string[] valueAndName = itemsCollection[i].Split(';');
                            sValue = valueAndName[1];
                            sName = valueAndName[0];
                        } else {
                            sValue = itemsCollection[i];
                            sName = itemsCollection[i];
                        }

                        oSB.Append("<option value=\"");
                        oSB.Append(sValue);
                        oSB.Append("\"");
                        // Only an exact, case-sensitive match between itemSelected and the option
                        // value marks the option as selected.
                        if (itemSelected != null && itemSelected == sValue) {
                            oSB.Append(" selected=\"selected\"");
                        }
                        oSB.Append(">");
                        oSB.Append(sName);
                        oSB.Append("</option>\n");
                    }
                }
            }
            oSB.Append("</select>\n");
            // When newText is given, newOnClickEvent must also be non-null, because it is
            // lowercased to look for a "javascript:" prefix. Without such a prefix, "JavaScript:"
            // is added in front. The text becomes the link's title.
            if (newText != null) {
                oSB.Append("<a id=\"SCNewItem\" class=\"NewButton\" title=\"");
                oSB.Append(newText);
                oSB.Append("\" href=\"");
                if (newOnClickEvent.ToLower().IndexOf("javascript:") == -1) {
                    oSB.Append("JavaScript:");
                }
                oSB.Append(newOnClickEvent);
                oSB.Append("\" >New</a>\n");
            }
            // The Delete link follows the same rule: a non-null deleteText needs a non-null
            // deleteOnClickEvent, which gets the same prefix handling.
            if (deleteText != null) {
                oSB.Append("<a id=\"SCDeleteItem\" class=\"DeleteButton\" title=\"");
                oSB.Append(deleteText);
                oSB.Append("\" href=\"");
                if (deleteOnClickEvent.ToLower().IndexOf("javascript:") == -1) {
                    oSB.Append("JavaScript:");
                }
                oSB.Append(deleteOnClickEvent);
                oSB.Append("\" >Delete</a>\n");
            }
            oSB.Append("</form>\n");
            return oSB.ToString();
        }

        /// <summary>
        /// Applies a posted save to oText, then returns a form that edits its name, description,
        /// style, link and text values. A confirmation message is shown in the last row after a
        /// save. Changes to oText stay in memory until SaveAdministratorConfiguration is called.
        /// </summary>
        public static string BuildTextDetailsHtml(
               Lib.Configuration.Text oText,
               string thisFile)
        {
            HttpRequest oRequest = HttpContext.Current.Request;

            string sMessage = "";
            // A save happens only when the request's "action" is exactly "save". This is the
            // default value of the hidden field this form renders.
            if (oRequest["action"] == "save") {
                string sNewValue = oRequest.Params.Get("name");
                // The name can be set only once, while it is still empty. After that, a posted
                // name is ignored.
                if (sNewValue != null && sNewValue.Length > 0
                        && oText.Name.Length == 0) {
                    oText.Name = sNewValue;
                }
                sNewValue = oRequest.Params.Get("description");
                // Description and style change only when a non-empty value is posted, so a field
                // cannot be cleared through this form.
                if (sNewValue != null && sNewValue.Length > 0) {
                    oText.Description = sNewValue;
                }
                sNewValue = oRequest.Params.Get("style");
                if (sNewValue != null && sNewValue.Length > 0) {
                    oText.Style = sNewValue;
                }

                // The configuration is saved before the form is built, so the form shows the
                // values that were just saved.
                Domain.MainClass.Library.eShopSession
                        .SaveAdministratorConfiguration(false);
                sMessage = "The changes is saved.";
            }

            StringBuilder ss = new StringBuilder();
            // The form posts back to thisFile. The hidden "action" defaults to "save", and the
            // inline editors also set it when they submit.
            ss.Append("<form name='form' id='form' method='post' action='"
                    + thisFile + "'>\n");
            ss.Append("<input type='hidden' name='action' id='action' value='save' />\n");
            ss.Append("<table border='0' width='100%' height='100%'>\n");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Name");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // Once a name exists, it is shown in a disabled input. Browsers do not post disabled
            // inputs, so a hidden "name" input carries the value instead.
            if (oText.Name.Length > 0)
            {
                ss.Append("<input type='hidden' name='name' value='" + oText.Name + "' />");
                ss.Append("<input type='text' class='ADInputNormal' name='namedis' disabled='disabled' value='" + oText.Name + "' />");
            }
            else
            {
                ss.Append("<input type='text' class='ADInputNormal' name='name' value='" + oText.Name + "' />");
            }
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Description");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append(BuildControl.LargeTextEdit3L("description", oText.Description, "Description"));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Style");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append(BuildControl.StyleSelect("style", null, oText.Style));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Link");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // A missing Link is replaced by an empty one before rendering, which changes oText
            // even on requests that are not saves. This happens after the save above, so the new
            // Link is only written by a later save.
            if (oText.Link == null) {
                oText.Link = new Lib.Configuration.Link();
            }
            ss.Append(BuildControl.Link("link", oText.Link));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Text Values");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // The text-values editor receives the whole Text object. Its add, edit and delete
            // actions travel through this form's "action" field.
            ss.Append(BuildControl.TextValues("textvalues", oText));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowBHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("&nbsp;");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowBHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append("<a id=\"SaveItem\" class=\"SaveButton\" title=\"Save Image\" href=\"JavaScript:ActionSave();\">Save</a>");
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='*' width='" + c_DetailCol1Width + "'>");
            ss.Append("&nbsp;");
            ss.Append("</td>\n");
            ss.Append("<td height='*' width='" + c_DetailCol2Width + "'>");
            // The message is empty unless a save happened on this request.
            ss.Append(sMessage);
            ss.Append("</td>");
            ss.Append("</tr>");
            ss.Append("</table>");
            ss.Append("</form>");
            return ss.ToString();
        }

        /// <summary>
        /// Same save-then-render flow as BuildTextDetailsHtml, applied to an Image. The only
        /// difference is that the Text Values row is replaced by an editor for the image's files.
        /// </summary>
        public static string BuildImageDetailsHtml(
               Lib.Configuration.Image oImage,
               string thisFile)
        {
          HttpRequest oRequest = HttpContext.Current.Request;

            string sMessage = "";
            // The save is triggered only by action "save". The actions posted by the image-file
            // editor go to that editor and do not save here.
            if (oRequest["action"] == "save") {
                string sNewValue = oRequest.Params.Get("name");
                // As with texts, the name can be set only while it is empty, and description and
                // style change only when a non-empty value is posted.
                if (sNewValue != null && sNewValue.Length > 0
                        && oImage.Name.Length == 0) {
                    oImage.Name = sNewValue;
                }
                sNewValue = oRequest.Params.Get("description");
                if (sNewValue != null && sNewValue.Length > 0) {
                    oImage.Description = sNewValue;
                }
                sNewValue = oRequest.Params.Get("style");
                if (sNewValue != null && sNewValue.Length > 0) {
                    oImage.Style = sNewValue;
                }

                // The configuration is saved before rendering, and the confirmation text then
                // appears in the bottom row.
                Domain.MainClass.Library.eShopSession
                        .SaveAdministratorConfiguration(false);
                sMessage = "The changes is saved.";
            }


            StringBuilder ss = new StringBuilder();
            ss.Append("<form name='form' id='form' method='post' action='"+ thisFile + "'>\n");
            ss.Append("<input type='hidden' name='action' id='action' value='save' />\n");
            ss.Append("<table border='0' width='100%' height='100%'>\n");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Name");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // A set name is locked in a disabled input, and a hidden field keeps posting it.
            if (oImage.Name.Length > 0)
            {
                ss.Append("<input type='hidden' name='name' value='" + oImage.Name + "' />");
                ss.Append("<input type='text' class='ADInputNormal' name='namedis' disabled='disabled' value='" + oImage.Name + "' />");
            }
            else
            {
                ss.Append("<input type='text' class='ADInputNormal' name='name' value='" + oImage.Name + "' />");
            }
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Description");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append(BuildControl.LargeTextEdit3L("description",
                    oImage.Description, "Description")
                    );
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Style");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append(BuildControl.StyleSelect("style", null, oImage.Style));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Link");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // An empty Link is created on demand so the link editor always gets an object. It is
            // only persisted by a later save.
            if (oImage.Link == null) {
                oImage.Link = new Lib.Configuration.Link();
            }
            ss.Append(BuildControl.Link("link", oImage.Link));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("Image");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowHeight + "' width='" + c_DetailCol2Width + "'>");
            // The image-files editor is given the whole Image, and its posted edits arrive through
            // this same form.
            ss.Append(BuildControl.ImageFiles("imagefiles",
                    oImage));
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='" + c_DetailRowBHeight + "' width='" + c_DetailCol1Width + "'>");
            ss.Append("&nbsp;");
            ss.Append("</td>\n");
            ss.Append("<td height='" + c_DetailRowBHeight + "' width='" + c_DetailCol2Width + "'>");
            ss.Append("<a id=\"SaveItem\" class=\"SaveButton\" title=\"Save Image\" href=\"JavaScript:ActionSave();\">Save</a>");
            ss.Append("</td>");
            ss.Append("</tr>");

            ss.Append("<tr>\n");
            ss.Append("<td height='*' width='" + c_DetailCol1Width + "'>");
            ss.Append("&nbsp;");
            ss.Append("</td>\n");
            ss.Append("<td height='*' width='" + c_DetailCol2Width + "'>");
            ss.Append(sMessage);
            ss.Append("</td>");
            ss.Append("</tr>");
            ss.Append("</table>");
            ss.Append("</form>");
            return ss.ToString();
        }
    }
}

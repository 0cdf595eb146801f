/*
 * Builds the administration details form for one kind of configuration object and applies the
 * changes posted back from it. Page_Load reads the load, action, itemguid and itemselected request
 * values into fields. It then dispatches, ignoring case, on load to one Run method, falling back
 * to RunNoDetails for an empty or unknown value. Most Run methods resolve their object by guid and
 * then by name, apply posted fields when action is save or another command, and persist through
 * SaveAdministratorConfiguration. They then write table rows into cntBody and any script into
 * cntScript. Titles, table class and result messages travel back through private fields exposed by
 * read-only properties.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Xml;
using Evvilix.eShop.Web.Erp;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;


namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    /// One page instance serves every details form. Which form runs depends only on the load
    /// parameter, and all per-request state lives in the private fields below, which start at their
    /// initial values each time the page object is created.
    /// </summary>
    public class Details : System.Web.UI.Page
    {
        #region Page controls

        /// <summary>
        /// Receives the HTML table rows of the chosen form. Each Run method assigns it near its
        /// end, and some leave it unassigned when they return early or find nothing to show.
        /// </summary>
        protected System.Web.UI.WebControls.Literal cntBody;
        /// <summary>
        /// Receives the script block a form needs for its client-side behaviour, such as preview
        /// updates, test submission or confirmation popups. Forms without script never set it.
        /// </summary>
        protected System.Web.UI.WebControls.Literal cntScript;

        #endregion


        #region Properties of the page

        /// <summary>
        /// Returns the load value as posted. Only the dispatch in Page_Load lower-cases it, so the
        /// casing here is whatever the request carried, or empty when none was sent.
        /// </summary>
        public string loadDetails
        {
            get { return m_loadDetails; }
        }
        /// <summary>
        /// Guid from the itemguid parameter. Most forms try it first with
        /// Domain.Configuration.GetObjectByGuid and cast the result to the type they expect, so a
        /// guid of another type counts as not found.
        /// </summary>
        public string itemGuid
        {
            get { return m_itemGuid; }
        }
        /// <summary>
        /// Name from the itemselected parameter. Several forms use it as a key into a named
        /// collection when the guid lookup gives nothing, and the user form uses it as the login ID
        /// filter.
        /// </summary>
        public string itemSelected
        {
            get { return m_itemSelected; }
        }
        /// <summary>
        /// Heading set by whichever Run method handled the request; RunNoDetails sets a fixed
        /// not-found heading.
        /// </summary>
        public string detailsTitle
        {
            get { return m_detailsTitle; }
        }
        /// <summary>
        /// CSS class for the details table. Most forms set detailsframe, the web attribute list
        /// sets Listframe, and RunNoDetails leaves it empty.
        /// </summary>
        public string detailsTableClass
        {
            get { return m_detailsTableClass; }
        }
        /// <summary>
        /// Success text from the last action. The menu, menu item and web attribute list forms
        /// append script from BuildJScript.RefreshMenuTreeControl to it, so it can contain markup
        /// as well as words.
        /// </summary>
        public string actionInfo
        {
            get { return m_actionInfo; }
        }
        /// <summary>
        /// Error text. Several forms append to it with +=, so more than one message can build up
        /// during one request, and a non-empty value is what most forms check to skip persistence.
        /// </summary>
        public string actionError
        {
            get { return m_actionError; }
        }

        #endregion


        #region Private member variables

        /// <summary>
        /// True when this request creates or prepares a new object. Forms pass it to control
        /// builders through a trailing true flag, and the document group form uses it to choose an
        /// editable name box with focus script over a locked one.
        /// </summary>
        private bool m_newObject;
        /// <summary>
        /// Stays empty unless Page_Load copies a non-empty load parameter, and that empty value is
        /// what sends the request to RunNoDetails.
        /// </summary>
        private string m_loadDetails = "";
        /// <summary>
        /// Guid and name start empty rather than null, yet most forms still check for null and
        /// length before using them.
        /// </summary>
        private string m_itemGuid = "";
        private string m_itemSelected = "";
        private string m_detailsTitle = "";
        private string m_detailsTableClass = "";
        /// <summary>
        /// Command from the action parameter. Save, new, test, sendemail and the list commands
        /// change what a form does, while an empty value means the form is only shown.
        /// </summary>
        private string m_action = "";
        /// <summary>
        /// Starts empty so that Length checks and appending with += work in every form without null
        /// checks.
        /// </summary>
        private string m_actionError = "";
        /// <summary>
        /// Also starts empty. RunMenuItemDetails resets it to null before saving, which still works
        /// because string concatenation with += treats null as an empty string.
        /// </summary>
        private string m_actionInfo = "";

        /// <summary>
        /// Several forms assign it 200px or 160px before drawing their rows, so the width belongs
        /// to this request's form rather than being a constant.
        /// </summary>
        private string c_detailsCol1Width = "125px"; // Used to set the width of the first (name) column
        private string c_detailsCol2Width = "*";    // Used to set the width of the second (value) column
        /// <summary>
        /// Also fills the height of every form's final button row through AppendFormat.
        /// </summary>
        private string c_detailsRowHeight = "20px"; // Used to set the row height for all details

        #endregion


        #region RunNoDetails
        /// <summary>
        /// Used for an empty or unrecognised load value. It sets only the title and a single table
        /// row, leaving the table class and messages at their empty defaults.
        /// </summary>
        private void RunNoDetails()
        {
            m_detailsTitle = "No such details form";
            cntBody.Text = "<tr>\n<td>The specified details form does not exist, or no details form is specified</td>\n</tr>\n";
        }
        #endregion

        #region RunColorDetails

        // A color value is written into a style declaration, so it must not contain characters that end the declaration or the element
        internal static bool IsCssColorValue(string value)
        {
            // Null passes so unset stored values are allowed through, and the empty string passes
            // too; the save branch adds its own non-empty check. Example: #6D8CB1 passes, while a
            // value containing a semicolon or a closing brace is rejected and then replaced by a
            // default or ignored.
            return value == null || value.IndexOfAny(new char[] { ';', '{', '}', '<', '>', '"', '\'', '\\', '\r', '\n' }) < 0;
        }

        // Runs the form for color configuration
        private void RunColorDetails()
        {
            // Holds each posted color in turn during a save, before the check decides whether it
            // replaces the stored value.
            string value;
            // The six locals hold the main background, main text, box type 1 background and text,
            // and box type 2 background and text colors. They start at defaults that the
            // ResetColors script below also uses, apart from the letter case of white.
            string detailValue = "#eeeeee";
            string mc_detailValue = "#000000";
            string b1c_detailValue = "#6D8CB1";
            string b1f_detailValue = "#ffffff";
            string b2c_detailValue = "#9CABBA";
            string b2f_detailValue = "#ffffff";
            {
                // Loads the current colors from the AdminCustom style sheet when it exists. A
                // missing selector, or a style with no StyleFormat, keeps the default for that
                // color.
                StyleSheet style = Domain.Site.StyleSheets["AdminCustom"] as StyleSheet;
                Style attribute;
                if (style != null)
                {
                    // Main background lives on the BODY selector. The key has to match the
                    // selector text exactly as the save branch writes it, or the stored color is
                    // never found.
                    attribute = style.Styles["BODY"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            detailValue = attribute.StyleFormat.BackgroundColor;
                        }
                    }
                    // Main text color is kept on the combined selector string, so lookup and save
                    // must use the same spacing and commas.
                    attribute = style.Styles["BODY, SPAN, A, DIV"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            mc_detailValue = attribute.StyleFormat.Color;
                        }
                    }
                    // Box type 1 uses the _dark selectors and box type 2 the _light selectors.
                    // Each is split into a background selector and a heading selector that carries
                    // the text color.
                    attribute = style.Styles[".boxbackground_dark"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            b1c_detailValue = attribute.StyleFormat.BackgroundColor;
                        }
                    }
                    attribute = style.Styles[".boxheading_dark"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            b1f_detailValue = attribute.StyleFormat.Color;
                        }
                    }
                    attribute = style.Styles[".boxbackground_light"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            b2c_detailValue = attribute.StyleFormat.BackgroundColor;
                        }
                    }
                    attribute = style.Styles[".boxheading_light"] as Style;
                    if (attribute != null)
                    {
                        if (attribute.StyleFormat != null)
                        {
                            b2f_detailValue = attribute.StyleFormat.Color;
                        }
                    }
                }
            }
            // Stored values are checked again before they are spliced into the inline style block
            // further down. A failing value falls back to its default instead of stopping the
            // form.
            if (!IsCssColorValue(detailValue))
            {
                detailValue = "#eeeeee";
            }
            if (!IsCssColorValue(mc_detailValue))
            {
                mc_detailValue = "#000000";
            }
            if (!IsCssColorValue(b1c_detailValue))
            {
                b1c_detailValue = "#6D8CB1";
            }
            if (!IsCssColorValue(b1f_detailValue))
            {
                b1f_detailValue = "#ffffff";
            }
            if (!IsCssColorValue(b2c_detailValue))
            {
                b2c_detailValue = "#9CABBA";
            }
            if (!IsCssColorValue(b2f_detailValue))
            {
                b2f_detailValue = "#ffffff";
            }
            // Sets the frame class and heading before any output, so they apply whether or not the
            // save branch runs.
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Color Setup";
            // The script defines one update function per picker. Each reads its _ColorCode input
            // and repaints preview elements by id, so every id used here must exist in the preview
            // table built below.
            StringBuilder htmlString = new StringBuilder();
            htmlString.Append("<script language=\"javascript\">\n");
            // Main background sets the border color on every preview cell and fills the top strip,
            // the banner and the middle cell.
            htmlString.Append("function UpdateMainBC () {\n");
            htmlString.Append("var color = document.getElementById('MainBc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cptdmaintop').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmaintop').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainbanner').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainbanner').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainl1').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainl2').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainl3').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainm1').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainm1').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainr1').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cptdmainr2').style.borderColor = color;\n");
            htmlString.Append("}\n");
            // Main text color only affects the top strip and the middle cell, the two places with
            // visible text in the main area.
            htmlString.Append("function UpdateMainFC () {\n");
            htmlString.Append("var color = document.getElementById('MainFc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cptdmaintop').style.color = color;\n");
            htmlString.Append("document.getElementById('cptdmainm1').style.color = color;\n");
            htmlString.Append("}\n");
            // Box type 1 covers three preview boxes, a, b and c; its background changes their
            // borders and title bars, and its text color changes the titles.
            htmlString.Append("function UpdateBox1BC () {\n");
            htmlString.Append("var color = document.getElementById('Box1Bc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cpbox1a').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cpbox1atitle').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cpbox1b').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cpbox1btitle').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cpbox1c').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cpbox1ctitle').style.backgroundColor = color;\n");
            htmlString.Append("}\n");
            htmlString.Append("function UpdateBox1FC () {\n");
            htmlString.Append("var color = document.getElementById('Box1Fc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cpbox1atitle').style.color = color;\n");
            htmlString.Append("document.getElementById('cpbox1btitle').style.color = color;\n");
            htmlString.Append("document.getElementById('cpbox1ctitle').style.color = color;\n");
            htmlString.Append("}\n");
            // Box type 2 covers the two boxes a and b in the same way.
            htmlString.Append("function UpdateBox2BC () {\n");
            htmlString.Append("var color = document.getElementById('Box2Bc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cpbox2a').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cpbox2atitle').style.backgroundColor = color;\n");
            htmlString.Append("document.getElementById('cpbox2b').style.borderColor = color;\n");
            htmlString.Append("document.getElementById('cpbox2btitle').style.backgroundColor = color;\n");
            htmlString.Append("}\n");
            htmlString.Append("function UpdateBox2FC () {\n");
            htmlString.Append("var color = document.getElementById('Box2Fc_ColorCode').value;\n");
            htmlString.Append("document.getElementById('cpbox2atitle').style.color = color;\n");
            htmlString.Append("document.getElementById('cpbox2btitle').style.color = color;\n");
            htmlString.Append("}\n");
            // ResetColors writes the defaults into all six inputs and then calls each input's
            // onchange handler, so the preview is repainted as if the user had picked the colors.
            // Nothing is stored until the form is saved.
            htmlString.Append("function ResetColors () {\n");
            htmlString.Append("var color = document.getElementById('MainBc_ColorCode').value = '#eeeeee';\n");
            htmlString.Append("var color = document.getElementById('MainBc_ColorCode').onchange();\n");
            htmlString.Append("var color = document.getElementById('MainFc_ColorCode').value = '#000000';\n");
            htmlString.Append("var color = document.getElementById('MainFc_ColorCode').onchange();\n");
            htmlString.Append("var color = document.getElementById('Box1Bc_ColorCode').value = '#6D8CB1';\n");
            htmlString.Append("var color = document.getElementById('Box1Bc_ColorCode').onchange();\n");
            htmlString.Append("var color = document.getElementById('Box1Fc_ColorCode').value = '#FFFFFF';\n");
            htmlString.Append("var color = document.getElementById('Box1Fc_ColorCode').onchange();\n");
            htmlString.Append("var color = document.getElementById('Box2Bc_ColorCode').value = '#9CABBA';\n");
            htmlString.Append("var color = document.getElementById('Box2Bc_ColorCode').onchange();\n");
            htmlString.Append("var color = document.getElementById('Box2Fc_ColorCode').value = '#FFFFFF';\n");
            htmlString.Append("var color = document.getElementById('Box2Fc_ColorCode').onchange();\n");
            htmlString.Append("}\n");
            htmlString.Append("</script>");
            // Script goes to its own literal so it stays separate from the table rows placed in
            // cntBody.
            cntScript.Text = htmlString.ToString();
            // On save every posted color is handled on its own; a rejected value leaves that color
            // unchanged without adding an error.
            if (m_action == "save")
            {
                // The style sheet is created and registered on the first save, so later loads find
                // it under the same name.
                StyleSheet style = Domain.Site.StyleSheets["AdminCustom"] as StyleSheet;
                if (style == null)
                {
                    style = new StyleSheet("AdminCustom");
                    Domain.Site.StyleSheets.Add(style);
                }
                // A color is stored only when it is present, non-empty and passes IsCssColorValue.
                // Example: posting #336699 for MainBc_ColorCode sets the BODY background, while a
                // value with a quote or brace is dropped silently and the previous value stays.
                value = Request.Params.Get("MainBc_ColorCode");
                if (!string.IsNullOrEmpty(value) && IsCssColorValue(value))
                {
                    // Style and StyleFormat are created on demand, so a new sheet ends up with
                    // exactly one Style for each color that was saved.
                    Style attribute = style.Styles["BODY"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style("BODY");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    // Every style this form writes is given Selectable false, including one that
                    // existed before with a different setting.
                    attribute.Selectable = false;
                    // The local is updated too, so the preview and picker drawn after the save
                    // show the posted value instead of the one read at the start.
                    detailValue = value;
                    attribute.StyleFormat.BackgroundColor = detailValue;
                }
                value = Request.Params.Get("MainFc_ColorCode");
                // Same rule written with an explicit null and length test, which is equivalent to
                // string.IsNullOrEmpty.
                if (value != null && value.Length > 0 && IsCssColorValue(value))
                {
                    Style attribute = style.Styles["BODY, SPAN, A, DIV"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style("BODY, SPAN, A, DIV");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    attribute.Selectable = false;
                    mc_detailValue = value;
                    attribute.StyleFormat.Color = mc_detailValue;
                }
                // Box type 1 background and heading text follow the same create-on-demand pattern
                // on the _dark selectors.
                value = Request.Params.Get("Box1Bc_ColorCode");
                if (!string.IsNullOrEmpty(value) && IsCssColorValue(value))
                {
                    Style attribute = style.Styles[".boxbackground_dark"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style(".boxbackground_dark");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    attribute.Selectable = false;
                    b1c_detailValue = value;
                    attribute.StyleFormat.BackgroundColor = b1c_detailValue;
                }
                value = Request.Params.Get("Box1Fc_ColorCode");
                if (!string.IsNullOrEmpty(value) && IsCssColorValue(value))
                {
                    Style attribute = style.Styles[".boxheading_dark"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style(".boxheading_dark");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    attribute.Selectable = false;
                    b1f_detailValue = value;
                    attribute.StyleFormat.Color = b1f_detailValue;
                }
                // Box type 2 colors go to the _light selectors with the same rules.
                value = Request.Params.Get("Box2Bc_ColorCode");
                if (value != null && value.Length > 0 && IsCssColorValue(value))
                {
                    Style attribute = style.Styles[".boxbackground_light"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style(".boxbackground_light");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    attribute.Selectable = false;
                    b2c_detailValue = value;
                    attribute.StyleFormat.BackgroundColor = b2c_detailValue;
                }
                value = Request.Params.Get("Box2Fc_ColorCode");
                if (value != null && value.Length > 0 && IsCssColorValue(value))
                {
                    Style attribute = style.Styles[".boxheading_light"] as Style;
                    if (attribute == null)
                    {
                        attribute = new Style(".boxheading_light");
                        style.Styles.Add(attribute);
                    }
                    if (attribute.StyleFormat == null)
                    {
                        attribute.StyleFormat = new StyleFormat();
                    }
                    attribute.Selectable = false;
                    b2f_detailValue = value;
                    attribute.StyleFormat.Color = b2f_detailValue;
                }
                // One persistence call covers all six colors. The saved message is shown even when
                // every posted value was rejected and nothing changed.
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved.";
            }
            // The body is a single row holding a nested table: two columns carry the pickers, and
            // a third cell spanning 11 rows holds the preview. The 11 rows are three section
            // titles, six picker rows and two spacer rows.
            htmlString = new StringBuilder();
            htmlString.Append("<tr>\n");
            htmlString.Append("<td colspan=\"2\">");
            htmlString.Append(@"<table>");
            htmlString.Append(@"<tr><td colspan=""2""><span class=""ColorAreaTitle"">Main colors</span>");
            htmlString.Append(@"</td>");
            htmlString.Append(@"<td rowspan=""11"">");
            // Inline CSS for the preview. The colors are inserted into the declarations as plain
            // text, which is why every value was checked for characters that end a declaration or
            // the element.
            htmlString.Append(@"<style>");
            htmlString.Append(@"#cptblmain {border-collapse : collapse;}");
            htmlString.Append(@".cpmaintd {border: solid 2px ");
            htmlString.Append(detailValue);
            htmlString.Append(@";}");
            htmlString.Append(@"#cptdmaintop {border: solid 2px ");
            htmlString.Append(detailValue);
            htmlString.Append(@"; height:19px; background:");
            htmlString.Append(detailValue);
            htmlString.Append(@"; color:");
            htmlString.Append(mc_detailValue);
            htmlString.Append(@"; ");
            htmlString.Append(@"font-family: Arial; font-size: 9px; font-weight: normal; font-style: normal; ");
            htmlString.Append(@"vertical-align : bottom;} ");
            htmlString.Append(@"#cptdmainbanner {border: solid 1px ");
            htmlString.Append(detailValue);
            htmlString.Append(@"; height:24px; ");
            htmlString.Append(@"background:");
            htmlString.Append(detailValue);
            htmlString.Append(@" url(../Images/cpBanner.jpg) no-repeat;} ");
            htmlString.Append(@"#cptdmainl1 {height:30px; width:151px;} ");
            htmlString.Append(@"#cptdmainm1 {width:340px; background:");
            htmlString.Append(detailValue);
            htmlString.Append(@";} ");
            htmlString.Append(@"#cptdmainr1 {height:192; width:105px;} ");
            htmlString.Append(@"#cptdmainl2 {height:168px;} ");
            htmlString.Append(@"#cptdmainl3 {height:83px;} ");
            // The box classes draw a 3px border in the background color and a title bar in the
            // matching text color, so the preview mirrors the dark and light box selectors edited
            // here.
            htmlString.Append(@".cpbox1 {border-collapse : collapse; border: solid 3px ");
            htmlString.Append(b1c_detailValue);
            htmlString.Append(@"; height:100%; width:100%;} ");
            htmlString.Append(@".cpbox1title {border:0; height:20px; background:");
            htmlString.Append(b1c_detailValue);
            htmlString.Append(@"; color:");
            htmlString.Append(b1f_detailValue);
            htmlString.Append(@"; font-family: Arial; font-size: 11px; ");
            htmlString.Append(@"font-weight: bold; font-style: normal; vertical-align : bottom;} ");
            htmlString.Append(@".cpbox2 {border-collapse : collapse; border: solid 3px ");
            htmlString.Append(b2c_detailValue);
            htmlString.Append(@"; height:100%; width:100%;} ");
            htmlString.Append(@".cpbox2title {border:0; height:20px; background:");
            htmlString.Append(b2c_detailValue);
            htmlString.Append(@"; color:");
            htmlString.Append(b2f_detailValue);
            htmlString.Append(@"; font-family: Arial; font-size: 11px; ");
            htmlString.Append(@"font-weight: bold; font-style: normal; vertical-align : bottom;} ");
            htmlString.Append(@"#cptdbox1b {background: #FFFFFF url(../Images/cpBox1B.jpg) no-repeat;} ");
            htmlString.Append(@"#cptdbox1c {background: #FFFFFF url(../Images/cpBox1C.jpg) no-repeat;} ");
            htmlString.Append(@"#cptdbox2a {background: #FFFFFF url(../Images/cpBox2A.jpg) no-repeat;} ");
            htmlString.Append(@"#cptdbox2b {background: #FFFFFF url(../Images/cpBox2B.jpg) no-repeat;} ");
            htmlString.Append(@"#cptdmainm1 {vertical-align : top; text-align: center; color:");
            htmlString.Append(mc_detailValue);
            htmlString.Append(@"} ");
            htmlString.Append("</style>\n");
            // Preview layout: a top strip and a banner across three columns, then a left column
            // with box 1a, box 2a and box 1b, a middle cell spanning three rows, and a right
            // column with box 1c spanning two rows above box 2b.
            htmlString.Append("<table id=\"cptblmain\" cellpadding=\"0\" cellspacing=\"0\">");
            htmlString.Append("<tr><td id=\"cptdmaintop\" class=\"cpmaintd\" colspan=\"3\">");
            htmlString.Append("E-mail: mail@yourcompany.com | Phone: 00 00 00 00 | About YourCompany</td></tr>");
            htmlString.Append("<tr><td id=\"cptdmainbanner\" class=\"cpmaintd\" colspan=\"3\">&nbsp;</td></tr>");
            htmlString.Append("<tr><td id=\"cptdmainl1\" class=\"cpmaintd\">");
            htmlString.Append("<table id=\"cpbox1a\" class=\"cpbox1\">");
            htmlString.Append("<tr><td id=\"cpbox1atitle\" class=\"cpbox1title\">Search product</td></tr>");
            htmlString.Append("<tr><td>&nbsp;</td></tr>");
            htmlString.Append("</table></td>");
            htmlString.Append("<td id=\"cptdmainm1\" class=\"cpmaintd\" rowspan=\"3\"><b>Welcome to Galbemex Evvilix eShop</b><br />");
            htmlString.Append("(You may change the layout and content of the front page using the Administrator)</td>");
            htmlString.Append("<td id=\"cptdmainr1\" class=\"cpmaintd\" rowspan=\"2\">");
            htmlString.Append("<table id=\"cpbox1c\" class=\"cpbox1\">");
            htmlString.Append("<tr><td id=\"cpbox1ctitle\" class=\"cpbox1title\">Shopping List</td></tr>");
            htmlString.Append("<tr><td id=\"cptdbox1c\">&nbsp;</td></tr>");
            htmlString.Append("</table></td></tr>");
            htmlString.Append("<tr><td id=\"cptdmainl2\" class=\"cpmaintd\">");
            htmlString.Append("<table id=\"cpbox2a\" class=\"cpbox2\">");
            htmlString.Append("<tr><td id=\"cpbox2atitle\" class=\"cpbox2title\">Products and services</td></tr>");
            htmlString.Append("<tr><td id=\"cptdbox2a\">&nbsp;</td></tr>");
            htmlString.Append("</table></td></tr>");
            htmlString.Append("<tr><td id=\"cptdmainl3\" class=\"cpmaintd\">");
            htmlString.Append("<table id=\"cpbox1b\" class=\"cpbox1\">");
            htmlString.Append("<tr><td id=\"cpbox1btitle\" class=\"cpbox1title\">Shopping Cart</td></tr>");
            htmlString.Append("<tr><td id=\"cptdbox1b\">&nbsp;</td></tr>");
            htmlString.Append("</table></td>");
            htmlString.Append("<td id=\"cptdmainr2\" class=\"cpmaintd\">");
            htmlString.Append("<table id=\"cpbox2b\" class=\"cpbox2\">");
            htmlString.Append("<tr><td id=\"cpbox2btitle\" class=\"cpbox2title\">Information</td></tr>");
            htmlString.Append("<tr><td id=\"cptdbox2b\">&nbsp;</td></tr>");
            htmlString.Append("</table></td></tr>");
            htmlString.Append("</table>");
            htmlString.Append("</td></tr>");
            // Each picker gets a name prefix and its current color. The prefix must match the
            // _ColorCode names read by the update scripts and by the save branch, and the last
            // argument names the update function for that color.
            htmlString.Append("<tr><td width=\"125px\">Background color</td><td width=\"200px\">");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("MainBc", detailValue, "UpdateMainBC();"));
            htmlString.Append("</td></tr>");
            htmlString.Append("<tr><td>Text color</td><td>");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("MainFc", mc_detailValue, "UpdateMainFC();"));
            htmlString.Append("</td></tr>");
            htmlString.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");
            htmlString.Append("<tr><td colspan=\"2\"><span class=\"ColorAreaTitle\">Box type 1 colors</span></td></tr>");
            htmlString.Append("<tr><td>Background color</td><td>");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("Box1Bc", b1c_detailValue, "UpdateBox1BC();"));
            htmlString.Append("</td></tr>");
            htmlString.Append("<tr><td>Text color</td><td>");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("Box1Fc", b1f_detailValue, "UpdateBox1FC();"));
            htmlString.Append("</td></tr>");
            htmlString.Append("<tr><td colspan=\"2\">&nbsp;</td></tr>");
            htmlString.Append("<tr><td colspan=\"2\"><span class=\"ColorAreaTitle\">Box type 2 colors</span></td></tr>");
            htmlString.Append("<tr><td>Background color</td><td>");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("Box2Bc", b2c_detailValue, "UpdateBox2BC();"));
            htmlString.Append("</td></tr>");
            htmlString.Append("<tr><td>Text color</td><td>");
            htmlString.Append(HtmlBuilder.ColorPickerControl.BuildColorPicker("Box2Fc", b2f_detailValue, "UpdateBox2FC();"));
            htmlString.Append("</td></tr></table>");
            htmlString.Append("</td>");
            htmlString.Append("</tr>");
            // Final row holds the Reset button, which only rewrites the inputs in the browser
            // through ResetColors, and the Save design button, which calls ActionSave.
            htmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
            htmlString.Append(BuildControl.TestButton("resetcolors", "Reset", "Reset colors to system default", "ResetButton", "JavaScript:ResetColors();", false));
            htmlString.Append(BuildControl.SaveButton("SaveButton", "Save design", "JavaScript:ActionSave();"));
            htmlString.Append("</td></tr>");
            cntBody.Text = htmlString.ToString();
        }
        #endregion


        #region RunDesignDetails
        /// <summary>
        /// Display the design details page
        /// </summary>
        private void RunDesignDetails()
        {
            // Receives each posted field in turn during a save.
            string value;
            // Resolves the design by guid first and then by name from itemselected; a lookup that
            // throws is treated as not found.
            Design design = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    design = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Design;
                }
                catch
                {
                    design = null;
                }
            }
            // The name lookup runs only if the guid gave nothing, which also covers a guid
            // belonging to an object of another type, since the as cast then yields null.
            if (design == null && m_itemSelected != null && m_itemSelected.Length > 0)
            {
                try
                {
                    design = Domain.Configuration.Designs[m_itemSelected] as Design;
                }
                catch
                {
                    design = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Design";
            // Save creates a design only when none was resolved and a name was posted; for an
            // existing design the posted name is ignored.
            if (m_action == "save")
            {
                bool newDesign = false;
                value = Request.Params.Get("name");
                if (design == null && value != null && value.Length > 0)
                {
                    m_newObject = true;
                    // The raw name is validated, then stored HTML-encoded. Contains is asked with
                    // the new object, so duplicates are judged by whatever equality the collection
                    // applies to designs.
                    if (DataValidation.IsName(value))
                    {
                        design = new Design(Server.HtmlEncode(value));
                        if (Domain.Configuration.Designs.Contains(design))
                        {
                            // On a duplicate the name is cleared, so the rendered name box comes
                            // back empty while the error explains why.
                            design.Name = "";
                            m_actionError = "A design with this name already exists.";
                        }
                        else
                        {
                            // Only a unique, valid name is added, and newDesign records that for
                            // the reload step below.
                            Domain.Configuration.Designs.Add(design);
                            newDesign = true;
                        }
                    }
                    else
                    {
                        // A rejected name still produces a Design that is never added, so the form
                        // can be drawn again with the posted name next to the error.
                        m_actionError = "Save failed, the name contains restricted characters.";
                        design = new Design(value);
                    }
                }
                // Description and persistence run only when no error was set; a duplicate or
                // rejected name stops here with its message.
                if (design != null && m_actionError.Length == 0)
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        // Descriptions are stored encoded and decoded again when the edit box is
                        // filled, so the text round-trips.
                        design.Description = Server.HtmlEncode(value);
                    }
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                    // For a new design the page output is replaced by the script from
                    // ReloadParentList for its guid. Response.End ends the request by throwing
                    // ThreadAbortException, so no form is drawn.
                    if (newDesign)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(design.Guid));
                        Response.End();
                    }
                }
                else if (design == null)
                {
                    m_actionError = "No design to save.";
                }
            }
            else if (m_action == "new")
            {
                // New only builds a blank design in memory; nothing is added until a save posts a
                // name.
                design = new Design();
                design.Name = "";
                m_newObject = true;
            }
            if (design != null)
            {
                // Each row is a label cell and a value cell sized by c_detailsRowHeight and the
                // two column width fields. The final row holds the save button under an empty
                // label cell.
                StringBuilder htmlString = new StringBuilder();
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Name");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The name is always shown through InputBoxRO, decoded from its stored encoded
                // form, for new and existing designs alike.
                htmlString.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(design.Name)));
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Description");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                htmlString.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(design.Description), "Description"));
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                htmlString.Append(BuildControl.SaveButton("SaveButton", "Save design", "JavaScript:ActionSave();"));
                htmlString.Append("</td></tr>");
                cntBody.Text = htmlString.ToString();
            }
            else
            {
                cntBody.Text = "No design specified, or the specified design does not exist";
            }
        }
        #endregion


        #region RunDocGroupDetails
        /// <summary>
        /// Document group form: same lookup and creation rules as the design form, plus a title
        /// with per-culture texts, an icon image and user groups.
        /// </summary>
        private void RunDocGroupDetails()
        {
            string value;
            DocumentGroup document = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    document = Domain.Configuration.GetObjectByGuid(m_itemGuid) as DocumentGroup;
                }
                catch
                {
                    document = null;
                }
            }
            if (document == null && m_itemSelected != null && m_itemSelected.Length > 0)
            {
                try
                {
                    document = Domain.Configuration.DocumentGroups[m_itemSelected] as DocumentGroup;
                }
                catch
                {
                    document = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Document Group";
            if (m_action == "save")
            {
                bool newDocument = false;
                value = Request.Params.Get("name");
                // A group is created only when none was resolved and a name was posted. The
                // duplicate case keeps the posted name, unlike the design form.
                if (document == null && value != null && value.Length > 0)
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        document = new DocumentGroup(Server.HtmlEncode(value));
                        if (Domain.Configuration.DocumentGroups.Contains(document))
                        {
                            m_actionError = "A document group with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.DocumentGroups.Add(document);
                            newDocument = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        document = new DocumentGroup(value);
                    }
                }
                // Posted description and title values are applied even when an error is set, and
                // only persistence is skipped. For a duplicate or rejected name the object is a
                // detached DocumentGroup, so those values are dropped at the end of the request.
                if (document != null)
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        document.Description = Server.HtmlEncode(value);
                    }
                    // A missing Title gets a new Text named Title before it is passed to
                    // SaveTextValues with the textvalues prefix.
                    if (document.Title == null)
                    {
                        document.Title = new Text("Title");
                    }
                    BuildControl.SaveTextValues("textvalues", document.Title);
                    if (m_actionError.Length == 0)
                    {
                        Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                        m_actionInfo = "The changes are saved.";
                    }
                    // newDocument is only true after the group was added, so the reload script is
                    // sent only for a group created in this request.
                    if (newDocument)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(document.Guid));
                        Response.End();
                    }
                }
                else
                {
                    m_actionError = "No document group to save.";
                }
            }
            else if (m_action == "new")
            {
                // New prepares a blank, unsaved group and sets m_newObject, so the editable name
                // box is rendered.
                document = new DocumentGroup();
                document.Name = "";
                m_newObject = true;
            }
            if (document != null)
            {
                StringBuilder htmlString = new StringBuilder();
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Name");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // New groups get an editable name box and an inline script that focuses it in the
                // form named detailsform. Existing groups pass true as the last argument, the
                // variant the trailing comment marks as not editable.
                if (m_newObject)
                {
                    htmlString.Append(BuildControl.InputBox("name", Server.HtmlDecode(document.Name)));
                    htmlString.Append("<script>document.detailsform.name.focus();</script>");
                }
                else
                {
                    htmlString.Append(BuildControl.InputBox("name", document.Name, null, null, true));  // Do not allow edit of key fields
                }
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Title");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // New objects pass the possibly null Title with a true flag. Existing ones get a
                // Title created on demand so the control has an object to render, a change held
                // only in memory until a later save.
                if (m_newObject)
                {
                    htmlString.Append(BuildControl.TextValues("textvalues", document.Title, true));
                }
                else
                {
                    if (document.Title == null)
                    {
                        document.Title = new Text();
                        document.Title.Name = "Title";
                    }
                    htmlString.Append(BuildControl.TextValues("textvalues", document.Title));
                }
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Description");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                htmlString.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(document.Description), "Description"));
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("Icon image");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Icon image follows the same rule, with a blank Image named IconImage created
                // when none exists.
                if (m_newObject)
                {
                    htmlString.Append(BuildControl.ImageFiles("imagefiles", document.IconImage, true));
                }
                else
                {
                    if (document.IconImage == null)
                    {
                        document.IconImage = new Image();
                        document.IconImage.Name = "IconImage";
                    }
                    htmlString.Append(BuildControl.ImageFiles("imagefiles", document.IconImage));
                }
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.Append("<tr>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                htmlString.Append("User groups");
                htmlString.Append("</td>\n");
                htmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    htmlString.Append(BuildControl.UserGroups("usergroups", document.UserGroups, true));
                }
                else
                {
                    htmlString.Append(BuildControl.UserGroups("usergroups", document.UserGroups));
                }
                htmlString.Append("</td>");
                htmlString.Append("</tr>");
                htmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                htmlString.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                htmlString.Append("</td></tr>");
                cntBody.Text = htmlString.ToString();
            }
            else
            {
                cntBody.Text = "No design specified, or the specified design does not exist";
            }
        }
        #endregion


        #region RunERPFilePath
        /// <summary>
        /// Stores and tests file paths for ERP integration. The fields shown and saved depend on
        /// the configured client type: the Business type uses an ERP path and two EDI paths, the
        /// Global type an ERP path and a document prefix.
        /// </summary>
        private void RunERPFilePath()
        {
            // These hold paths posted with the test action so the redrawn form shows what was
            // tested. They stay null otherwise, and null makes each row fall back to the stored
            // configuration.
            string pathToTest = null;
            string ediPathToTest = null;
            string ediAltPathToTest = null;
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "ERP File Path";
            StringBuilder html = new StringBuilder();
            // ActionTest sets the hidden action field to test and submits the form, bringing the
            // request back to the test branch. It depends on elements with the ids action and
            // detailsform being present in the page.
            html.Append("<script language=\"javascript\">\n");
            html.Append("function ActionTest () {\n");
            html.Append("var oAction = document.getElementById('action');\n");
            html.Append("var oForm = document.getElementById('detailsform');\n");
            html.Append("if (oAction && oForm) {\n");
            html.Append("oAction.value = 'test';\n");
            html.Append("oForm.submit();\n");
            html.Append("}\n}\n");
            html.Append("</script>");
            cntScript.Text = html.ToString();
            // Other client types store nothing here but still persist and report the changes as
            // saved.
            if (m_action == "save")
            {
                if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
                {
                    string outputData = Request.Params.Get("erppath");
                    // A null value means the field was not posted and the stored path stays; an
                    // empty string is stored and clears it.
                    if (outputData != null)
                    {
                        Domain.Configuration.BusinessIntegration.ErpFilePath = outputData;
                    }
                    outputData = Request.Params.Get("edipath0");
                    if (outputData != null)
                    {
                        Domain.Configuration.BusinessIntegration.EdiPath0 = outputData;
                    }
                    outputData = Request.Params.Get("edipath1");
                    if (outputData != null)
                    {
                        Domain.Configuration.BusinessIntegration.EdiPath1 = outputData;
                    }
                }
                else if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
                {
                    string outputData = Request.Params.Get("erppath");
                    if (outputData != null)
                    {
                        Domain.Configuration.GlobalIntegration.ErpFilePath = outputData;
                    }
                    outputData = Request.Params.Get("erpdocumentprefix");
                    if (outputData != null)
                    {
                        Domain.Configuration.GlobalIntegration.ArticleDocumentPrefix = outputData;
                    }
                }
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved. ";
            }
            else if (m_action == "test")
            {
                // Testing sends only the non-empty paths to the application server and stores
                // nothing. Example: with only an ERP path filled in, the message carries a single
                // erpfilepath entry.
                MessageBody testData = new MessageBody();
                pathToTest = Request["erppath"];
                if (!string.IsNullOrEmpty(pathToTest))
                {
                    testData["erpfilepath"] = pathToTest;
                }
                ediPathToTest = Request["edipath0"];
                if (!string.IsNullOrEmpty(ediPathToTest))
                {
                    testData["edifilepath"] = ediPathToTest;
                }
                ediAltPathToTest = Request["edipath1"];
                if (!string.IsNullOrEmpty(ediAltPathToTest))
                {
                    testData["altedifilepath"] = ediAltPathToTest;
                }
                // A null response is reported as a communication failure, and a non-zero error
                // code reports the server's code and message. All messages are appended to any
                // existing error text.
                IMessage resp = Domain.eShopClient.SendRequestMessage(testData, "Fusion.System", "TestEdiPath", 5000);
                if (resp != null)
                {
                    if (resp.Head.ErrorCode == 0)
                    {
                        try
                        {
                            // The body must carry a boolean success value; if it is missing or not
                            // a bool, the cast throws and the catch adds a generic error. When
                            // success is false, the notfound value is appended after an HTML line
                            // break.
                            if ((bool)resp.Body["success"])
                            {
                                m_actionInfo = "The specified filepaths exists";
                            }
                            else
                            {
                                m_actionError += "The following file paths were not found: <br />";
                                m_actionError += resp.Body["notfound"];
                            }
                        }
                        catch (Exception)
                        {
                            m_actionError += "Exception occured in reciving the answer from Fusion. ";
                        }
                    }
                    else
                    {
                        m_actionError += "Error recived from Application Server: " + resp.Head.ErrorCode + " " + resp.Head.ErrorMessage;
                    }
                }
                else
                {
                    m_actionError += "Error in communication with Application Server: Please try again later..";
                }
            }
            // The label column is widened to 200px for this form only.
            html = new StringBuilder();
            c_detailsCol1Width = "200px";
            if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("ERP file path");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // After a test the tested value is shown; otherwise, including after a save, the
                // stored value is.
                if (pathToTest == null)
                {
                    pathToTest = Domain.Configuration.BusinessIntegration.ErpFilePath;
                }
                html.Append(BuildControl.InputBox("erppath", pathToTest));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("EDI path");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (ediPathToTest == null)
                {
                    ediPathToTest = Domain.Configuration.BusinessIntegration.EdiPath0;
                }
                html.Append(BuildControl.InputBox("edipath0", ediPathToTest));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("EDI alternate path");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (ediAltPathToTest == null)
                {
                    ediAltPathToTest = Domain.Configuration.BusinessIntegration.EdiPath1;
                }
                html.Append(BuildControl.InputBox("edipath1", ediAltPathToTest));
                html.Append("</td>");
                html.Append("</tr>");
            }
            else if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
            {
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("ERP file path");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (pathToTest == null)
                {
                    pathToTest = Domain.Configuration.GlobalIntegration.ErpFilePath;
                }
                html.Append(BuildControl.InputBox("erppath", pathToTest));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Article's documents prefix:");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The prefix row always shows the stored value, even after a test.
                html.Append(BuildControl.InputBox("erpdocumentprefix", Domain.Configuration.GlobalIntegration.ArticleDocumentPrefix));
                html.Append("</td>");
                html.Append("</tr>");
            }
            html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
            // Check posts the test action through ActionTest; Save calls ActionSave.
            html.Append(BuildControl.TestButton("testpath", "Check", "Check if the path exists", null, "JavaScript:ActionTest();", false));
            html.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
            html.Append("</td></tr>");
            cntBody.Text = html.ToString();
        }
        #endregion


        #region RunFreightDetails
        /// <summary>
        /// Freight form: same lookup and creation rules as the other named objects. Numeric fields
        /// are validated one by one and their errors gathered before anything is persisted.
        /// </summary>
        private void RunFreightDetails()
        {
            string value;
            Freight freight = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    freight = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Freight;
                }
                catch
                {
                    freight = null;
                }
            }
            if (freight == null && m_itemSelected != null && m_itemSelected.Length > 0)
            {
                try
                {
                    freight = Domain.Configuration.Freights[m_itemSelected] as Freight;
                }
                catch
                {
                    freight = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Freight";
            StringBuilder html = null;
            if (m_action == "save")
            {
                bool newFreight = false;
                value = Request.Params.Get("name");
                // Unlike the design form, the name is kept as posted rather than HTML-encoded.
                if (freight == null && !string.IsNullOrEmpty(value))
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        freight = new Freight(value);
                        // Duplicates are judged by the collection's Contains. On a duplicate the
                        // object is not added, and the error then blocks the field updates below.
                        if (Domain.Configuration.Freights.Contains(freight))
                        {
                            m_actionError = "A freight with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.Freights.Add(freight);
                            newFreight = true;
                        }
                    }
                    else
                    {
                        // A rejected name yields a freight that is never added and serves only to
                        // redraw the form.
                        m_actionError = "Save failed, the name contains restricted characters.";
                        freight = new Freight(value);
                    }
                }
                // Field updates run only when no name error was set; each later field can still
                // add its own error.
                if (freight != null && m_actionError.Length == 0)
                {
                    // Browsers post a checkbox only when it is checked, so absence and any value
                    // other than on both disable the freight.
                    value = Request.Params.Get("enabled");
                    if (value != null && value == "on")
                    {
                        freight.Enabled = true;
                    }
                    else
                    {
                        freight.Enabled = false;
                    }
                    value = Request.Params.Get("prodno");
                    // A product number is taken only when non-empty and accepted by IsHtmlSafe;
                    // anything else leaves the stored number without an error.
                    if (!string.IsNullOrEmpty(value) && DataValidation.IsHtmlSafe(value))
                    {
                        if (!DataValidation.IsHtmlSafe(value))
                        {
                            m_actionError += "The product number cannot contain the characters < >. ";
                        }
                        else
                        {
                            freight.ProductNo = value;
                        }
                    }
                    // Numeric fields share one rule: a value IsDouble accepts is converted and
                    // stored, an empty string resets to 0, an absent field keeps the old value,
                    // and anything else adds an error. Example: weightfrom=12 stores 12,
                    // weightfrom= stores 0, and weightfrom=abc adds an error and blocks
                    // persistence.
                    value = Request.Params.Get("weightfrom");
                    if (value != null)
                    {
                        if (DataValidation.IsDouble(value))
                        {
                            freight.WeightFrom = Convert.ToDouble(value);
                        }
                        else if (value.Length == 0)
                        {
                            freight.WeightFrom = 0;
                        }
                        else
                        {
                            m_actionError += "The weight from field must be a number. ";
                        }
                    }
                    value = Request.Params.Get("weightto");
                    if (value != null)
                    {
                        if (DataValidation.IsDouble(value))
                        {
                            freight.WeightTo = Convert.ToDouble(value);
                        }
                        else if (value.Length == 0)
                        {
                            freight.WeightTo = 0;
                        }
                        else
                        {
                            m_actionError += "The weight to field must be a number. ";
                        }
                    }
                    // The two prices are read independently with the same rule.
                    value = Request.Params.Get("priceexvat");
                    if (value != null)
                    {
                        if (DataValidation.IsDouble(value))
                        {
                            freight.PriceExVat = Convert.ToDouble(value);
                        }
                        else if (value.Length == 0)
                        {
                            freight.PriceExVat = 0;
                        }
                        else
                        {
                            m_actionError += "The price ex vat field must be a number. ";
                        }
                    }
                    value = Request.Params.Get("priceinclvat");
                    if (value != null)
                    {
                        if (DataValidation.IsDouble(value))
                        {
                            freight.PriceIncVat = Convert.ToDouble(value);
                        }
                        else if (value.Length == 0)
                        {
                            freight.PriceIncVat = 0;
                        }
                        else
                        {
                            m_actionError += "The price incl vat field must be a number. ";
                        }
                    }
                    // The delivery method must pass IsInt32 but is stored as the posted string; an
                    // empty or absent value leaves it unchanged.
                    value = Request.Params.Get("delmethod");
                    if (value != null && value.Length > 0)
                    {
                        if (!DataValidation.IsInt32(value))
                        {
                            m_actionError += "The delivery method must be a number. ";
                        }
                        else
                        {
                            freight.DeliveryMethod = value;
                        }
                    }
                    // Sort order must pass IsInt32 before int.Parse runs, so the parse only sees
                    // validated text; an empty or absent field keeps the old order.
                    value = Request.Params.Get("sortorder");
                    if (value != null && value.Length > 0)
                    {
                        if (!DataValidation.IsInt32(value))
                        {
                            m_actionError += "The sort order must be a number. ";
                        }
                        else
                        {
                            freight.SortOrder = int.Parse(value);
                        }
                    }
                    value = Request.Params.Get("shippingmethod");
                    if (!string.IsNullOrEmpty(value) && DataValidation.IsHtmlSafe(value))
                    {
                        if (!DataValidation.IsHtmlSafe(value))
                        {
                            m_actionError += "The shipping method cannot contain the characters < >. ";
                        }
                        else
                        {
                            freight.ShippingMethod = value;
                        }
                    }
                    // A missing Title is created before it is passed to SaveTextValues with the
                    // title prefix.
                    if (freight.Title == null)
                    {
                        freight.Title = new Text("Title");
                    }
                    BuildControl.SaveTextValues("title", freight.Title);
                    // Persistence and the reload script need every field to have passed. Values
                    // accepted before a later failure are already written to the in-memory
                    // freight, and a newly created freight stays in the collection while the form
                    // is redrawn with the errors.
                    if (m_actionError.Length == 0)
                    {
                        Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                        m_actionInfo = "The changes are saved.";
                        if (newFreight)
                        {
                            Response.Clear();
                            Response.Write(BuildJScript.ReloadParentList(freight.Guid));
                            Response.End();
                        }
                    }
                }
                else if (freight == null)
                {
                    m_actionError = "Save failed, no object found.";
                }
            }
            else if (m_action == "new")
            {
                // New prepares a blank freight in memory and sets m_newObject, which changes how
                // the name, title and user groups controls are drawn.
                freight = new Freight();
                freight.Name = "";
                m_newObject = true;
            }
            if (freight != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Enabled");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The checkbox posts on when checked, the exact value the save branch tests for.
                html.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
                if (freight.Enabled)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)    // Do not allow edit of key fields
                {
                    // A new freight shows an empty name box; an existing one shows its stored
                    // name, decoded.
                    html.Append(BuildControl.InputBoxRO("name", ""));
                }
                else
                {
                    html.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(freight.Name)));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Title");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.TextValues("title", freight.Title, true));
                }
                else
                {
                    if (freight.Title == null)
                    {
                        freight.Title = new Text("Title");
                    }
                    html.Append(BuildControl.TextValues("title", freight.Title));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Product number");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("prodno", freight.ProductNo));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Shipping method");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("shippingmethod", freight.ShippingMethod));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Weight from");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Numeric fields are written back with ToString, so a value of 0 shows as 0 rather
                // than an empty box.
                html.Append(BuildControl.InputBox("weightfrom", freight.WeightFrom.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Weight to");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("weightto", freight.WeightTo.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Price exclusive VAT");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("priceexvat", freight.PriceExVat.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Price inclusive VAT");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("priceinclvat", freight.PriceIncVat.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Delivery method");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("delmethod", freight.DeliveryMethod));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("User groups");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.UserGroups("usergroups", freight.UserGroups, true));
                }
                else
                {
                    html.Append(BuildControl.UserGroups("usergroups", freight.UserGroups));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Sort order");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Sort order is drawn as its number and read back through the IsInt32 check on
                // save.
                html.Append(BuildControl.InputBox("sortorder", freight.SortOrder.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No freight specified, or the specified freight does not exist";
            }
        }
        #endregion


        #region RunImageDetails
        /// <summary>
        /// Image form: resolves by guid and then by name, and saves description, style and sort
        /// order. It returns early with a message when no image results.
        /// </summary>
        private void RunImageDetails()
        {
            string value;
            Image image = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    image = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Image;
                }
                catch
                {
                    image = null;
                }
            }
            if (image == null && !string.IsNullOrEmpty(m_itemSelected))
            {
                try
                {
                    image = Domain.Configuration.Images[m_itemSelected] as Image;
                }
                catch
                {
                    image = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Image";
            StringBuilder html = null;
            if (m_action == "save")
            {
                bool newImage = false;
                value = Request.Params.Get("name");
                // Creation needs a posted name while nothing was resolved; the name is encoded
                // before the duplicate check and the add.
                if (image == null && value != null && value.Length > 0)
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        image = new Image(Server.HtmlEncode(value));
                        if (Domain.Configuration.Images.Contains(image))
                        {
                            m_actionError = "An image with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.Images.Add(image);
                            newImage = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        image = new Image(value);
                    }
                }
                if (image != null && string.IsNullOrEmpty(m_actionError))
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        image.Description = Server.HtmlEncode(value);
                    }

                    // Style only changes when a non-empty value is posted, so it cannot be cleared
                    // from this form.
                    value = Request.Params.Get("style");
                    if (!string.IsNullOrEmpty(value))
                    {
                        image.Style = value;
                    }

                    // Sort order uses TryParse; text that is not a whole number is ignored without
                    // an error.
                    value = Request.Params.Get("sortOrder");
                    int sortOrder;
                    if (!string.IsNullOrEmpty(value) && int.TryParse(value, out sortOrder))
                    {
                        image.SortOrder = sortOrder;
                    }

                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                    // Only a newly added image replaces the response with the parent list reload
                    // script; edits to an existing image fall through to the redrawn form.
                    if (newImage)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(image.Guid));
                        Response.End();
                    }
                }
                else if (image == null)
                {
                    m_actionError = "No image to save.";
                }
            }
            else if (m_action == "new")
            {
                image = new Image();
                image.Name = "";
                m_newObject = true;
            }
            // The early return keeps the drawing code below free of null checks.
            if (image == null)
            {
                cntBody.Text = "No image specified, or the specified image does not exist";
                return;
            }
            html = new StringBuilder();
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Name");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(image.Name)));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Description");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(image.Description), "Description"));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Style");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.StyleSelect("style", null, image.Style));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Sort");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.InputBox("sortOrder", image.SortOrder.ToString()));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Link");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            // A missing Link is created for new and existing images alike before the link control
            // is drawn.
            if (image.Link == null)
            {
                image.Link = new Link();
            }
            if (m_newObject)
            {
                html.Append(BuildControl.Link("link", image.Link, true));
            }
            else
            {
                html.Append(BuildControl.Link("link", image.Link));
            }
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Image");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            if (m_newObject)
            {
                // The image itself is passed to the file control, unlike the forms that pass a
                // nested icon or group image.
                html.Append(BuildControl.ImageFiles("imagefiles", image, true));
            }
            else
            {
                html.Append(BuildControl.ImageFiles("imagefiles", image));
            }
            html.Append("</td>");
            html.Append("</tr>");
            html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
            html.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
            html.Append("</td></tr>");
            cntBody.Text = html.ToString();
        }
        #endregion


        #region RunImportProfileDetails
        /// <summary>
        /// Load and display import profile details
        /// </summary>
        private void RunImportProfileDetails()
        {
            // Receives each posted field in turn.
            string value;
            ImportProfile importProfile = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    importProfile = Domain.Configuration.GetObjectByGuid(m_itemGuid) as ImportProfile;
                }
                catch
                {
                    importProfile = null;
                }
            }
            if (importProfile == null && !string.IsNullOrEmpty(m_itemSelected))
            {
                try
                {
                    importProfile = Domain.Configuration.ImportProfiles[m_itemSelected] as ImportProfile;
                }
                catch
                {
                    importProfile = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Import Profile";
            StringBuilder html = null;
            if (m_action == "save")
            {
                value = Request.Params.Get("name");
                bool newImportProfile = false;
                // Created only when none was resolved and a name was posted. The ImportProfile is
                // built empty and given the encoded name afterwards.
                if (importProfile == null && value != null && value.Length > 0)
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        importProfile = new ImportProfile();
                        importProfile.Name = Server.HtmlEncode(value);
                        if (Domain.Configuration.ImportProfiles.Contains(importProfile))
                        {
                            m_actionError = "An import profile with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.ImportProfiles.Add(importProfile);
                            newImportProfile = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        importProfile = new ImportProfile();
                        importProfile.Name = value;
                    }
                }
                // Posted fields are applied and the configuration is persisted even when the name
                // step set an error, so the page can show both the saved message and the error.
                // For a duplicate or rejected name the fields land on a detached profile.
                if (importProfile != null)
                {
                    // The number comes from the hidden number field drawn below and changes only
                    // when it is a valid integer.
                    value = Request.Params.Get("number");
                    if (!string.IsNullOrEmpty(value) && DataValidation.IsInt32(value))
                    {
                        importProfile.ImportProfileNo = Convert.ToInt32(value);
                    }
                    // Email mandatory needs the value on, while send logon info and use current
                    // credentials below accept any non-empty value.
                    value = Request.Params.Get("emailmandatory");
                    if (value != null && value == "on")
                    {
                        importProfile.EmailMandatory = true;
                    }
                    else
                    {
                        importProfile.EmailMandatory = false;
                    }
                    value = Request.Params.Get("sendlogoninfo");
                    if (!string.IsNullOrEmpty(value))
                    {
                        importProfile.SendLogonInfo = true;
                    }
                    else
                    {
                        importProfile.SendLogonInfo = false;
                    }
                    value = Request.Params.Get("logonidtype");
                    LogonIdType logonIdType;
                    // Enum names are parsed ignoring case, and an unknown or empty value keeps the
                    // current logon ID type. Password type follows the same rule.
                    if (!string.IsNullOrEmpty(value) && Enum.TryParse<LogonIdType>(value, true, out logonIdType))
                    {
                        importProfile.LogonIdType = logonIdType;
                    }
                    value = Request.Params.Get("passwordtype");
                    PasswordType passwordType;
                    if (!string.IsNullOrEmpty(value) && Enum.TryParse<PasswordType>(value, true, out passwordType))
                    {
                        importProfile.PasswordType = passwordType;
                    }
                    // Design and user groups store an empty posted string as is; only an absent
                    // field leaves them unchanged.
                    value = Request.Params.Get("design");
                    if (value != null)
                    {
                        importProfile.Design = value;
                    }
                    value = Request.Params.Get("usergroups");
                    if (value != null)
                    {
                        importProfile.UserGroupsAsString = value;
                    }
                    value = Request.Params.Get("usecurrentcredentials");
                    if (!string.IsNullOrEmpty(value))
                    {
                        importProfile.UseCurrentCredentials = true;
                    }
                    else
                    {
                        importProfile.UseCurrentCredentials = false;
                    }
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                    // The reload runs only for a profile added in this request; otherwise the form
                    // is redrawn with the saved message.
                    if (newImportProfile)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(importProfile.Guid));
                        Response.End();
                    }
                }
                else
                {
                    m_actionError = "Save failed, no object found.";
                }
            }
            else if (m_action == "new")
            {
                // New profiles get the next free number starting at 1000: each existing number at
                // or above the running value moves it to that number plus one. Example: numbers
                // 1000 and 1004 give 1005 in either order; no profiles, or only numbers below
                // 1000, give 1000.
                int valTmp = 1000;
                foreach (ImportProfile ip in Domain.Configuration.ImportProfiles)
                {
                    if (ip.ImportProfileNo >= valTmp)
                    {
                        valTmp = ip.ImportProfileNo + 1;
                    }
                }
                importProfile = new ImportProfile();
                importProfile.Name = "";
                importProfile.ImportProfileNo = valTmp;
                // A new profile starts with a fixed design name and an empty name.
                importProfile.Design = "ZeroCool";
                m_newObject = true;
            }
            if (importProfile != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The name is shown as stored, without decoding, unlike the design and image
                // forms.
                html.Append(BuildControl.InputBoxRO("name", importProfile.Name));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Number");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The hidden field named number carries the value the save branch reads, while
                // numberdis only displays it with the trailing true flag.
                html.Append("<input type='hidden' name='number' id='number' value='");
                html.Append(importProfile.ImportProfileNo);
                html.Append("' />\n");
                html.Append(BuildControl.InputBox("numberdis", importProfile.ImportProfileNo.ToString(), true));   // Do not allow edit of key fields
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Design");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Design select shows the stored design name and posts under design.
                html.Append(BuildControl.DesignSelect("design", importProfile.Design));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("User groups");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The user groups control uses the overload with a usermode argument, as the user
                // form does.
                html.Append(BuildControl.UserGroups("usergroups", importProfile.UserGroups, null, false, "usermode"));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Logon ID type");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Enum values are drawn by name through ToString, the same form the save branch
                // parses back.
                html.Append(BuildControl.LogonIdTypeSelect("logonidtype", importProfile.LogonIdType.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Password type");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.PasswordTypeSelect("passwordtype", importProfile.PasswordType.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Email mandatory");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Each checkbox posts on when checked, which satisfies every rule in the save
                // branch.
                html.Append("<input type=\"checkbox\" id=\"emailmandatory\" name=\"emailmandatory\" value=\"on\"");
                if (importProfile.EmailMandatory)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Send logon info");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append("<input type=\"checkbox\" id=\"sendlogoninfo\" name=\"sendlogoninfo\" value=\"on\"");
                if (importProfile.SendLogonInfo)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Use current credentials");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append("<input type=\"checkbox\" id=\"usecurrentcredentials\" name=\"usecurrentcredentials\" value=\"on\"");
                if (importProfile.UseCurrentCredentials)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No import profile specified, or the specified import profile does not exist";
            }
        }
        #endregion


        #region RunIncludeModuleDetails

        /// <summary>
        /// Display the include module details
        /// </summary>
        private void RunIncludeModuleDetails()
        {
            // Read-only list: only a guid resolves the collection, and no action changes anything.
            IncludeModuleCollection moduleList = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    moduleList = Domain.Configuration.GetObjectByGuid(m_itemGuid) as IncludeModuleCollection;
                }
                catch
                {
                    moduleList = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Include Modules";
            StringBuilder html = null;

            if (moduleList != null)
            {
                html = new StringBuilder();
                html.Append("<TABLE border='0' width='100%'>");
                html.Append("<TR BGCOLOR='#dddddd'>");
                html.Append("<TD width='200'><B>Name:</B></TD>");
                html.Append("<TD><B>Template file:</B></TD>");
                html.Append("</TR>");
                // Each row links the module name to the module details form when the module
                // exists. The second column shows the file of the implementation chosen for the
                // site default culture and the current user's design. Example: FileName header and
                // Type ascx show header.ascx.
                foreach (IncludeModule incMod in moduleList)
                {
                    html.Append("<TR>");
                    html.Append("<TD>");
                    string tmpModule = incMod.Module;
                    // The module is looked up by the include module's Module name; an unknown name
                    // leaves imod null, and both cells fall back to plain text.
                    Module imod = (Module)Domain.Configuration.Modules[tmpModule];
                    if (imod != null)
                    {
                        html.Append("<a href='Details.aspx?load=moduledetails&itemguid=" + imod.Guid + "'>" + tmpModule + "</A>");
                    }
                    else
                    {
                        html.Append(incMod.Module);
                    }
                    html.Append("</TD>");
                    html.Append("<TD>");
                    if (imod != null)
                    {
                        if (imod.Implementations != null)
                        {
                            // GetBestImplementation decides which implementation fits; a null
                            // result and a null Implementations collection both give a not-found
                            // message.
                            ModuleImplementation mimp = imod.Implementations.GetBestImplementation(Domain.Site.DefaultCulture, Domain.MainClass.Library.eShopSession.User.Design);
                            if (mimp != null)
                            {
                                html.Append(mimp.FileName + "." + mimp.Type);
                            }
                            else
                            {
                                html.Append("Module implementation not found");
                            }
                        }
                        else
                        {
                            html.Append("Module implementation not found.");
                        }
                    }
                    else
                    {
                        html.Append("Module not found");
                    }
                    html.Append("</TD>");
                    html.Append("</TR>");
                }
                html.Append("</table>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No include modules specified, or the specified include modules does not exist";
            }
        }
        #endregion


        #region RunMenuDetails
        /// <summary>
        /// Menu form: handles save, new, adding one child item, and deleting or moving children of
        /// the root item. Up, down and delete change memory only, while save persists.
        /// </summary>
        private void RunMenuDetails()
        {
            string value;
            Menu objMenu = null;
            // Menus are resolved by guid only; itemselected is not used here.
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    objMenu = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Menu;
                }
                catch
                {
                    objMenu = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Menu";
            StringBuilder html = null;
            // Runs on every request for an existing menu, before the action branches: a posted
            // description overwrites the stored one, and the root's children are renumbered.
            if (objMenu != null)
            {
                value = Request.Params.Get("description");
                if (value != null)
                {
                    objMenu.Description = value;
                }
                if (objMenu.RootItem != null)
                {
                    // Check Children
                    if (objMenu.RootItem.Children != null)
                    {
                        // Reorder all to ensure the sort orders are in sync
                        ArrayList sortedChildrens = new ArrayList(objMenu.RootItem.Children);
                        // Children are sorted with MenuItemComparer and renumbered 0, 1, 2 and so
                        // on, so each child's SortOrder then equals its index in that order, which
                        // the up and down branches rely on. Example: three children with sort
                        // orders 4, 9 and 12 end as 0, 1 and 2 if the comparer keeps that order.
                        sortedChildrens.Sort(new MenuItemComparer());
                        for (int i = 0; i < sortedChildrens.Count; i++)
                        {
                            MenuItem mI = sortedChildrens[i] as MenuItem;
                            if (mI != null)
                            {
                                mI.SortOrder = i;
                                // With any action present, each child's Enabled comes from the
                                // checkbox named after it, and a missing box disables the child.
                                // Up, down, delete and the add button all submit the whole form,
                                // so they update these flags too.
                                if (!string.IsNullOrEmpty(m_action))
                                {
                                    value = Request.Params.Get(mI.Name);
                                    if (value == "on")
                                    {
                                        mI.Enabled = true;
                                    }
                                    else
                                    {
                                        mI.Enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (m_action == "save")
            {
                // Falls back to namehd, the hidden copy of the name drawn beside the name box,
                // when no name field is posted.
                value = Request.Params.Get("name");
                if (value == null)
                {
                    value = Request.Params.Get("namehd");
                }
                // A menu is built from the posted name only when none was resolved.
                if (objMenu == null && !string.IsNullOrEmpty(value))
                {
                    objMenu = new Menu();
                    objMenu.Name = value;
                }
                if (objMenu != null)
                {
                    // An menu item added
                    value = Request.Params.Get("newChildName");
                    // These come from the blank row drawn when the action was newChild; the item
                    // is added only if its name is non-empty.
                    string tmpNewChildEnabled = Request.Params.Get("newChildEnabled");
                    string tmpNewChildText = Request.Params.Get("newChildText");
                    if (!string.IsNullOrEmpty(value))
                    {
                        MenuItem mItm = new MenuItem(value);

                        // The add row's checkbox has no value attribute, so browsers post on when
                        // it is checked.
                        if (tmpNewChildEnabled != null && tmpNewChildEnabled == "on")
                        {
                            mItm.Enabled = true;
                        }
                        else
                        {
                            mItm.Enabled = false;
                        }
                        // The posted text becomes the default text of the item's Text; Text and
                        // its TextValues are created when missing.
                        if (!string.IsNullOrEmpty(tmpNewChildText))
                        {
                            if (mItm.Text == null)
                            {
                                mItm.Text = new Text();
                            }
                            if (mItm.Text.TextValues == null)
                            {
                                mItm.Text.TextValues = new TextValueCollection();
                            }
                            mItm.Text.TextValues.DefaultText = tmpNewChildText;
                        }
                        // The new item is placed under the root item.
                        objMenu.SetMenuItem(mItm, objMenu.RootItem);
                    }

                    // Save persists the whole configuration, including the child renumbering and
                    // Enabled flags applied earlier in this request.
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";

                    // Update the parent tree control also.
                    m_actionInfo += BuildJScript.RefreshMenuTreeControl(objMenu.Guid);
                }
                else
                {
                    m_actionError = "No menu to save.";
                }

            }
            else if (m_action == "new")
            {
                objMenu = new Menu();
                objMenu.Name = "";
            }
            else if (m_action == "deletechildren")
            {
                // Looks up the item under the root by the guid the delete link placed in
                // childrentohandle and removes it from the menu.
                string delToHandle = Request.Params.Get("childrentohandle");

                if (!string.IsNullOrEmpty(delToHandle))
                {
                    MenuItem menuItem = objMenu.RootItem.GetObjectByGuid(delToHandle) as MenuItem;
                    if (menuItem != null)
                    {
                        objMenu.RemoveMenuItem(menuItem);
                    }
                }
            }
            else if (m_action == "downchildren")
            {
                // Moving down swaps sort orders with the next child in sorted order. Example:
                // children at 0, 1 and 2; moving index 1 down gives it 2 and the former index 2
                // gets 1. The last child cannot move down.
                if (objMenu.RootItem != null)
                {
                    // Check Children
                    if (objMenu.RootItem.Children != null)
                    {
                        ArrayList sortedChildrens = new ArrayList(objMenu.RootItem.Children);
                        sortedChildrens.Sort(new MenuItemComparer());
                        string childToHandle = Request.Params.Get("childrentohandle");
                        if (!string.IsNullOrEmpty(childToHandle))
                        {
                            for (int i = 0; i < sortedChildrens.Count; i++)
                            {
                                MenuItem tmp = sortedChildrens[i] as MenuItem;
                                if (tmp.Guid == childToHandle && i < objMenu.RootItem.Children.Length - 1)
                                {
                                    tmp.SortOrder = i + 1;
                                    ((MenuItem)sortedChildrens[i + 1]).SortOrder = i;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (m_action == "upchildren")
            {
                // Moving up is the mirror case: the child takes the previous index and its
                // neighbour takes the child's. The first child cannot move up.
                if (objMenu.RootItem != null)
                {
                    // Check Children
                    if (objMenu.RootItem.Children != null)
                    {
                        ArrayList sortedChildrens = new ArrayList(objMenu.RootItem.Children);
                        sortedChildrens.Sort(new MenuItemComparer());
                        string childToHandle = Request.Params.Get("childrentohandle");
                        if (!string.IsNullOrEmpty(childToHandle))
                        {
                            for (int i = 0; i < sortedChildrens.Count; i++)
                            {
                                MenuItem tmp = sortedChildrens[i] as MenuItem;
                                if (tmp.Guid == childToHandle && i > 0)
                                {
                                    tmp.SortOrder = i - 1;
                                    ((MenuItem)sortedChildrens[i - 1]).SortOrder = i;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (objMenu != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The hidden namehd field keeps the name available to the save branch's fallback.
                html.Append("<input type='hidden' name='namehd' id='namehd' value='" + objMenu.Name + "'>");
                html.Append(BuildControl.InputBoxRO("name", objMenu.Name));    // Non-modifyable in the UI
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Position");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The position select gets true when the menu has a name and false for a blank new
                // menu.
                if (objMenu.Name.Length > 0)
                {
                    html.Append(BuildControl.MenuPositionSelect("position", objMenu.Position, true));
                }
                else
                {
                    html.Append(BuildControl.MenuPositionSelect("position", objMenu.Position, false));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Description");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The menu description is drawn and stored without HTML encoding, unlike the
                // design form.
                html.Append(BuildControl.LargeTextEdit3L("description", objMenu.Description, "Description"));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("User groups");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    html.Append(BuildControl.UserGroups("usergroups", objMenu.UserGroups, true));
                }
                else
                {
                    html.Append(BuildControl.UserGroups("usergroups", objMenu.UserGroups));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Menu items:");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (objMenu.RootItem != null && objMenu.RootItem.Children != null)
                {
                    ArrayList sortedChildrens = new ArrayList(objMenu.RootItem.Children);
                    sortedChildrens.Sort(new MenuItemComparer());
                    html.Append("<div id='MenuChildrens'>");
                    html.Append("<TABLE BORDER='0' WIDTH='100%'>");
                    html.Append("<TR><TD colspan='7' align='right'>");
                    // The add button sets action to newChild and submits. That request only draws
                    // an empty input row above the list, and the next save adds the item.
                    html.Append(BuildControl.InsertButton("addChildBtn", null, "JavaScript:document.detailsform.action.value='newChild';document.detailsform.submit();"));
                    html.Append("</TD></TR>");
                    html.Append("<TR bgcolor='#dddddd'><TD><B>Name:</B></TD><TD><B>Enabled:</B></TD><TD><B>Text:</B></TD><TD><B>Up</B></TD><TD><B>Down</B></TD><TD><B>Delete</B></TD></TR>");
                    html.Append("<input type='hidden' name='childrentohandle' id='childrentohandle' value=''>");
                    if (m_action == "newChild")
                    {
                        html.Append("<TR>");
                        html.Append("<TD>\n");
                        html.Append(BuildControl.InputBox("newChildName", "", null, "ADInputShort", false) + "\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("<input type='checkbox' name='newChildEnabled' id='newChildEnabled'");
                        html.Append(" checked");
                        html.Append(">\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append(BuildControl.InputBox("newChildText", "", null, "ADInputShort", false) + "\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("</TD>\n\n");
                        html.Append("</TR>");
                    }
                    foreach (MenuItem mChild in sortedChildrens)
                    {
                        html.Append("<TR>");
                        html.Append("<TD>\n");
                        // Each name links back to this page with load=menuitemdetails and the
                        // child's guid.
                        html.Append("<a href='Details.aspx?load=menuitemdetails&itemguid=" + mChild.Guid + "'>" + mChild.Name + "</A>\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        // Each child's checkbox is named after the child, which is how the
                        // renumbering loop finds it on the next post. It has no value attribute,
                        // so a checked box posts on.
                        html.Append("<input type='checkbox' name='" + mChild.Name + "'");
                        if (mChild.Enabled)
                        {
                            html.Append(" checked");
                        }
                        html.Append(">\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        if (mChild.Text != null)
                        {
                            // Shows the text for the site default culture, falling back to GetText
                            // with both arguments null when that is empty.
                            string textValue = mChild.Text.TextValues.GetText(Domain.Site.DefaultCulture, null);
                            if (string.IsNullOrEmpty(textValue))
                            {
                                textValue = mChild.Text.TextValues.GetText(null, null);
                            }
                            html.Append(textValue + "\n");
                        }
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        // Up, down and delete links put the child's guid into childrentohandle,
                        // set the matching action and submit the form.
                        html.Append("<A HREF='JavaScript:document.detailsform.childrentohandle.value=\"" + mChild.Guid + "\";document.detailsform.action.value=\"upchildren\";document.detailsform.submit();'>up</A>\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("<A HREF='JavaScript:document.detailsform.childrentohandle.value=\"" + mChild.Guid + "\";document.detailsform.action.value=\"downchildren\";document.detailsform.submit();'>down</A>\n");
                        html.Append("</TD>\n\n");
                        html.Append("<TD>\n");
                        html.Append("<A HREF='JavaScript:document.detailsform.childrentohandle.value=\"" + mChild.Guid + "\";document.detailsform.action.value=\"deletechildren\";document.detailsform.submit();'>delete</A>\n");
                        html.Append("</TD>\n\n");
                        html.Append("</TR>");
                    }
                    html.Append("</TABLE>");
                    html.Append("</div>");
                }
                else
                {
                    html.Append("No menuitems registred for this menu");
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save menu", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No menu specified, or the specified menu does not exist";
            }
        }
        #endregion


        #region RunMenuItemDetails
        /// <summary>
        /// Menu item form: resolved by guid only. Save updates its fields, may move it under
        /// another parent in the same menu, and persists.
        /// </summary>
        private void RunMenuItemDetails()
        {
            string value;
            MenuItem menuItem = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    menuItem = Domain.Configuration.GetObjectByGuid(m_itemGuid) as MenuItem;
                }
                catch
                {
                    menuItem = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Menu Item";
            // Cleared to null so that any parent-change script comes before the saved message when
            // += appends to it.
            m_actionInfo = null;
            StringBuilder html = null;
            if (m_action == "save")
            {
                value = Request.Params.Get("name");
                // A new item is built from the posted name and enabled, but the checkbox below
                // then sets Enabled again from the post.
                if (menuItem == null && !string.IsNullOrEmpty(value))
                {
                    menuItem = new MenuItem(value);
                    menuItem.Enabled = true;
                }
                if (menuItem != null)
                {
                    value = Request.Params.Get("enabled");
                    menuItem.Enabled = (value != null && value == "on") ? true : false;

                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        menuItem.Description = value;
                    }

                    // Sort order only changes when it parses as an int; other text is ignored.
                    value = Request.Params.Get("sortorder");
                    if (!string.IsNullOrEmpty(value))
                    {
                        int i = 0;
                        if (int.TryParse(value, out i))
                        {
                            menuItem.SortOrder = i;
                        }
                    }

                    // Style cannot be cleared here, since an empty post leaves it.
                    value = Request.Params.Get("style");
                    if (!string.IsNullOrEmpty(value))
                    {
                        menuItem.Style = value;
                    }

                    value = Request.Params.Get("parentitem");
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Check if we actually have a new parentitem
                        MenuItem curParent = menuItem.Menu[value];
                        // The posted parent is looked up by name in the item's menu; a name that
                        // is not found maps to the root item.
                        if (curParent == null)
                        {
                            curParent = menuItem.Menu.RootItem;
                        }
                        // A real parent change adds the tree refresh script, so the parent tree
                        // shows the new position.
                        if (menuItem.Parent != curParent)
                        {
                            m_actionInfo += BuildJScript.RefreshMenuTreeControl(menuItem.Guid);
                        }
                        menuItem.Parent = curParent;
                    }

                    if (menuItem.Text == null)
                    {
                        menuItem.Text = new Text("Text");
                    }
                    // Texts are passed to SaveTextValues with the text prefix, after a missing
                    // Text is created.
                    BuildControl.SaveTextValues("text", menuItem.Text);

                    // Persists after the text values are saved, so titles and texts are stored
                    // together with the other fields.
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo += "The changes are saved.";
                }
                else
                {
                    m_actionError = "Save failed, no object found.";
                }

            }
            else if (m_action == "new")
            {
                menuItem = new MenuItem();
                menuItem.Name = "";
            }
            if (menuItem != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Enabled");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
                if (menuItem.Enabled)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // The name is shown through InputBoxRO; for an existing item the posted name is
                // never applied.
                html.Append(BuildControl.InputBoxRO("name", menuItem.Name));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Text");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    html.Append(BuildControl.TextValues("text", menuItem.Text, true));
                }
                else
                {
                    if (menuItem.Text == null)
                    {
                        menuItem.Text = new Text();
                        menuItem.Text.Name = "Text";
                    }
                    html.Append(BuildControl.TextValues("text", menuItem.Text));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Description");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.LargeTextEdit3L("description", menuItem.Description, "Description"));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Style");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.StyleSelect("style", null, menuItem.Style));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Link");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    html.Append(BuildControl.Link("link", menuItem.Link, true));
                }
                else
                {
                    if (menuItem.Link == null)
                    {
                        menuItem.Link = new Link();
                    }
                    html.Append(BuildControl.Link("link", menuItem.Link));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Image");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    html.Append(BuildControl.ImageFiles("imagefiles", menuItem.Image, true));
                }
                else
                {
                    if (menuItem.Image == null)
                    {
                        menuItem.Image = new Image();
                        menuItem.Image.Name = "";
                    }
                    html.Append(BuildControl.ImageFiles("imagefiles", menuItem.Image));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("User groups");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    html.Append(BuildControl.UserGroups("usergroups", menuItem.UserGroups, true));
                }
                else
                {
                    html.Append(BuildControl.UserGroups("usergroups", menuItem.UserGroups));
                }
                html.Append("</td>");
                html.Append("</tr>");
                // Parent choices: the root appears as an empty entry, the item itself is left out,
                // and the other items are listed by name and sorted. Example: a menu with root, A,
                // C and B, editing C, gives an empty entry, A and B.
                ArrayList menuItems = new ArrayList();
                foreach (MenuItem miInMenu in menuItem.Menu.MenuItems)
                {
                    if (miInMenu == menuItem.Menu.RootItem)
                    {
                        menuItems.Add(String.Empty);
                    }
                    else
                    {
                        if (miInMenu != menuItem)
                        {
                            menuItems.Add(miInMenu.Name);
                        }
                    }
                }
                menuItems.Sort();
                string selectedMenuItem = string.Empty;
                // The selection stays empty when the parent is the root or not set, which selects
                // the root's empty entry.
                if ((menuItem.Parent != null) && (menuItem.Menu.RootItem != menuItem.Parent))
                {
                    selectedMenuItem = menuItem.Parent.Name;
                }
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Parent menu");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // ScGeneric draws the parent list from the sorted names with the current parent
                // selected.
                html.Append(BuildControl.ScGeneric("parentitem", menuItems, selectedMenuItem, null, false));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Sort order");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("sortorder", menuItem.SortOrder.ToString()));
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save menu item", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No menu item specified, or the specified menu item does not exist";
            }
        }
        #endregion


        #region RunModuleDetails

        /// <summary>
        /// Module form: resolved by guid only; save stores the name of a new module and the
        /// description.
        /// </summary>
        private void RunModuleDetails()
        {
            string value;
            Module moduleDef = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    moduleDef = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Module;
                }
                catch
                {
                    moduleDef = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Module";
            if (m_action == "save")
            {
                value = Request.Params.Get("name");
                // A posted name creates a module only when none was resolved.
                if (moduleDef == null && value != null && value.Length > 0)
                {
                    moduleDef = new Module();
                    moduleDef.Name = value;
                }
                if (moduleDef != null)
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        moduleDef.Description = value;
                    }
                    // Persists and reports saved; the posted name is not applied to an existing
                    // module.
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                }
                else
                {
                    m_actionError = "No module to save.";
                }
            }
            else if (m_action == "new")
            {
                moduleDef = new Module();
                moduleDef.Name = "";
            }
            if (moduleDef != null)
            {
                StringBuilder html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBoxRO("name", moduleDef.Name));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Page template");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append("<input type=\"checkbox\" id=\"istemplate\" name=\"istemplate\" value=\"on\"");
                if (moduleDef.IsTemplate)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Description");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.LargeTextEdit3L("description", moduleDef.Description, "Description"));
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save module", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No menu specified, or the specified menu does not exist";
            }
        }
        #endregion


        #region RunProductGroupDetails
        /// <summary>
        /// Product group form: edits an existing item found by guid, with script that switches the
        /// alternate icon controls on and off.
        /// </summary>
        private void RunProductGroupDetails()
        {
            ProductGroupItem productGroupItem = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    productGroupItem = Domain.Configuration.GetObjectByGuid(m_itemGuid) as ProductGroupItem;
                }
                catch
                {
                }
            }
            // With no match a blank item is used, so the form always renders; a save then writes
            // to that detached object.
            if (productGroupItem == null)
            {
                productGroupItem = new ProductGroupItem();
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Product Group";
            StringBuilder html = new StringBuilder();
            // ToggleIconImage disables the alternate icon button and label when usestdicon is
            // checked. Otherwise it restores the button and points it at an image popup for the
            // icon image's guid.
            html.Append("<script language=\"javascript\">\n");
            html.Append("function ToggleIconImage () {\n");
            html.Append("var status = document.getElementById('usestdicon').checked;\n");
            html.Append("var oButton = document.getElementById('alticonimg_Btn');\n");
            html.Append("var oText = document.getElementById('alticonlbl');\n");
            html.Append("if (status) {\n");
            html.Append("oButton.className = 'EditButtonDisabled';");
            html.Append("oButton.href = 'JavaScript:NoAction();';");
            html.Append("oText.disabled = true;");
            html.Append("}\n else {\n");
            html.Append("oButton.className = 'EditButton';");
            html.Append("oButton.href = \"JavaScript:CreatePopupIFrame ('ImageFilesPopup', 'IconImage - ImageFiles', 'Popup.aspx?load=ImageFiles&popupid=ImageFilesPopup&elementid=alticonimg&imageguid=");
            // The icon image must exist before its guid is written into the popup URL, so one
            // named IconImage is created here when needed.
            if (productGroupItem.IconImage == null)
            {
                productGroupItem.IconImage = new Image();
                productGroupItem.IconImage.Name = "IconImage";
            }
            html.Append(productGroupItem.IconImage.Guid);
            html.Append("', 740, 540);\";");
            html.Append("oText.disabled = false;");
            html.Append("}\n}\n");
            html.Append("function NoAction () {\n");
            html.Append("}\n");
            html.Append("</script>\n");
            cntScript.Text = html.ToString();
            if (m_action == "save" && m_actionError.Length == 0)
            {
                // Enabled and use standard icon follow the on checkbox rule; memo is assigned as
                // posted, so an absent field stores null.
                string value = Request.Params.Get("enabled");
                if (value != null && value == "on")
                {
                    productGroupItem.Enabled = true;
                }
                else
                {
                    productGroupItem.Enabled = false;
                }
                value = Request.Params.Get("memo");
                productGroupItem.Memo = value;
                value = Request.Params.Get("usestdicon");
                if (value != null && value == "on")
                {
                    productGroupItem.UseStandardIcon = true;
                }
                else
                {
                    productGroupItem.UseStandardIcon = false;
                }
                value = Request.Params.Get("sortorder");
                // Sort order changes only for a valid integer.
                if (!string.IsNullOrEmpty(value) && DataValidation.IsInt32(value))
                {
                    productGroupItem.SortOrder = Convert.ToInt32(value);
                }
                if (productGroupItem.Title == null)
                {
                    productGroupItem.Title = new Text("Title");
                }
                // Titles are saved with extra null and false arguments, unlike the other forms.
                BuildControl.SaveTextValues("title", productGroupItem.Title, null, false);
                // Calls SetUserGroupsRecursively with the item's current UserGroupsAsString.
                productGroupItem.SetUserGroupsRecursively(productGroupItem.UserGroupsAsString);
                // Persists whichever item was used, including the blank one used when the guid
                // matched nothing.
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved.";
            }
            html = new StringBuilder();
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Enabled");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
            if (productGroupItem.Enabled)
            {
                html.Append(" checked=\"true\"");
            }
            html.Append(">");
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Id");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.InputBox("id", productGroupItem.Id.ToString(), true)); // Do not allow edit of key fields
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Name");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.InputBoxRO("name", productGroupItem.Name));    // Do not allow edit of key fields
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Title");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            if (m_newObject) // Renders a set of textarea elements for entering texts valid for different cultures
            {
                html.Append(BuildControl.TextValues("title", productGroupItem.Title, true));
            }
            else
            {
                if (productGroupItem.Title == null)
                {
                    productGroupItem.Title = new Text("Title");
                }
                html.Append(BuildControl.TextValues("title", productGroupItem.Title));
            }
            html.Append("</td>");
            html.Append("</tr>");
            // Group image and memo rows are drawn only when
            // BusinessIntegration.UseBusinessProductGroup is off.
            if (!Domain.Configuration.BusinessIntegration.UseBusinessProductGroup)
            {
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Group image");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.ImageFiles("image", productGroupItem.GroupImage, true));
                }
                else
                {
                    if (productGroupItem.GroupImage == null)
                    {
                        productGroupItem.GroupImage = new Image();
                        productGroupItem.GroupImage.Name = "IconImage";
                    }
                    html.Append(BuildControl.ImageFiles("image", productGroupItem.GroupImage));
                }
                html.Append("</td>");
                html.Append("</tr>");
            }
            if (!Domain.Configuration.BusinessIntegration.UseBusinessProductGroup)
            {
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Memo");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.LargeTextEdit3L("memo", productGroupItem.Memo, "Description"));
                html.Append("</td>");
                html.Append("</tr>");
            }
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Sort order");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append(BuildControl.InputBox("sortorder", productGroupItem.SortOrder.ToString()));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("User groups");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append((m_action == "new") ? BuildControl.UserGroups("usergroups", productGroupItem.UserGroups, true) : BuildControl.UserGroups("usergroups", productGroupItem.UserGroups));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Use standard icon");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            html.Append("<input type=\"checkbox\" id=\"usestdicon\" name=\"usestdicon\" value=\"on\"");
            html.Append(" onclick=\"JavaScript:ToggleIconImage();\"");
            if (productGroupItem.UseStandardIcon)
            {
                html.Append(" checked=\"true\"");
            }
            html.Append(">");
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            // The label starts disabled when the standard icon is in use, matching what
            // ToggleIconImage would set after a click.
            html.Append("<span id=\"alticonlbl");
            if (productGroupItem.UseStandardIcon)
            {
                html.Append(@""" disabled=""true");
            }
            html.Append(@""">Icon image</span>");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            // The alternate icon control gets the true flag while the standard icon is in use.
            html.Append(productGroupItem.UseStandardIcon ? BuildControl.ImageFiles("alticonimg", productGroupItem.IconImage, true) : BuildControl.ImageFiles("alticonimg", productGroupItem.IconImage));
            html.Append("</td>");
            html.Append("</tr>");
            html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
            html.Append(BuildControl.SaveButton("SaveButton", "Save product group", "JavaScript:ActionSave();"));
            html.Append("</td></tr>");
            cntBody.Text = html.ToString();
        }
        #endregion


        #region RunSiteLanguages
        /// <summary>
        /// Site languages form: enables cultures and picks the default one from a posted list of
        /// display names.
        /// </summary>
        private void RunSiteLanguages()
        {
            string value;
            // Builds a semicolon-separated list of enabled cultures, each named by its text for
            // the default culture, else its fallback text, else its culture name. Example: enabled
            // cultures with texts English and Norsk give English;Norsk.
            string cultures = "";
            if (Domain.Site.Cultures.Count > 0)
            {
                foreach (Culture culture in Domain.Site.Cultures)
                {
                    if (culture.Enabled)
                    {
                        if (cultures.Length > 0)
                        {
                            cultures += ";";
                        }
                        value = culture.Text.TextValues.GetText(Domain.Site.DefaultCulture, null);
                        if (value == null || value.Length == 0)
                        {
                            value = culture.Text.TextValues.GetText(null, null);
                        }
                        if (value == null || value.Length == 0)
                        {
                            value = culture.Name;
                        }
                        cultures += value;
                    }
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Site languages";
            if (m_action == "save")
            {
                // Enabling is a substring match on the lower-cased list: every culture is first
                // disabled, then enabled again when its display text or its name occurs anywhere
                // in the posted string. Example: a posted list containing english enables a
                // culture whose text is English.
                value = Request.Params.Get("cultures").ToLower();
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (Culture culture in Domain.Site.Cultures)
                    {
                        culture.Enabled = false;
                        string cultureText = culture.Text.TextValues.GetText(Domain.Site.DefaultCulture, null);
                        if (string.IsNullOrEmpty(cultureText))
                        {
                            cultureText = culture.Text.TextValues.GetText(null, null);
                        }
                        if (value.ToLower().IndexOf(cultureText.ToLower()) >= 0 || value.ToLower().IndexOf(culture.Name.ToLower()) >= 0)
                        {
                            culture.Enabled = true;
                        }
                    }
                }
                value = Request.Params.Get("defculture");
                if (value != null && value.Length > 0)
                {
                    foreach (Culture culture in Domain.Site.Cultures)
                    {
                        string cultureText = culture.Text.TextValues.GetText(Domain.Site.DefaultCulture, null);
                        if (cultureText == null || cultureText.Length == 0)
                        {
                            cultureText = culture.Text.TextValues.GetText(null, null);
                        }
                        // The same substring test picks the default. The loop does not stop at a
                        // match, so the last matching culture in the collection wins.
                        if (value.ToLower().IndexOf(cultureText.ToLower()) >= 0 || value.ToLower().IndexOf(culture.Name.ToLower()) >= 0)
                        {
                            Domain.Site.DefaultCulture = culture.Name;
                        }
                    }
                }
                // One persistence call covers the enabled flags and the default culture.
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved.";
            }
            StringBuilder html = new StringBuilder();
            c_detailsCol1Width = "200px";
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Enabled languages");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            // Changing the enabled list passes its value to SelectListRepopulate for the
            // defculture list.
            string onChange = "JavaScript:SelectListRepopulate ('defculture', document.getElementById('cultures').value);";
            // The Cultures control is given the semicolon list built at the top, the onChange
            // script and two flags.
            html.Append(BuildControl.Cultures("cultures", cultures, onChange, false, true));
            html.Append("</td>");
            html.Append("</tr>");
            html.Append("<tr>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
            html.Append("Default language");
            html.Append("</td>\n");
            html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
            // The default language select shows the site default culture.
            html.Append(BuildControl.CulturesEnabledSelect("defculture", Domain.Site.DefaultCulture, null, null, true));
            html.Append("</td>");
            html.Append("</tr>");
            html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
            html.Append(BuildControl.SaveButton("SaveButton", "Save site languages", "JavaScript:ActionSave();"));
            html.Append("</td></tr>");
            cntBody.Text = html.ToString();
        }
        #endregion


        #region RunTextDetails
        /// <summary>
        /// Text form: resolves by guid then name, saves description, style, text values and link,
        /// and reloads the parent list for a new text.
        /// </summary>
        private void RunTextDetails()
        {
            string value;
            Text text = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    text = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Text;
                }
                catch
                {
                    text = null;
                }
            }
            if (text == null && !string.IsNullOrEmpty(m_itemSelected))
            {
                try
                {
                    text = Domain.Configuration.Texts[m_itemSelected] as Text;
                }
                catch
                {
                    text = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Text";
            StringBuilder html = null;
            if (m_action == "save")
            {
                bool newText = false;
                value = Request.Params.Get("name");
                if (text == null && !string.IsNullOrEmpty(value))
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        text = new Text(Server.HtmlEncode(value));
                        if (Domain.Configuration.Texts.Contains(text))
                        {
                            text.Name = "";
                            m_actionError = "A design with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.Texts.Add(text);
                            newText = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        text = new Text(value);
                    }
                }
                if (text != null && m_actionError.Length == 0)
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        text.Description = Server.HtmlEncode(value);
                    }

                    value = Request.Params.Get("style");
                    if (!string.IsNullOrEmpty(value))
                    {
                        text.Style = value;
                    }
                    // The whole Text is passed to SaveTextValues, since the object edited here is
                    // itself a Text.
                    BuildControl.SaveTextValues("textvalues", text);
                    // The display branch creates an empty Link for existing texts so the control
                    // has something to draw. Here a Link with nothing in it is dropped again, so
                    // saving an unchanged form keeps no empty link.
                    if (Link.IsNullOrEmpty(text.Link))
                    {
                        text.Link = null;
                    }
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                    // A new text ends the request with the parent list reload script, as the other
                    // named-object forms do.
                    if (newText)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(text.Guid));
                        Response.End();
                    }
                }
                else if (text == null)
                {
                    m_actionError = "No text to save.";
                }
            }
            else if (m_action == "new")
            {
                // A new Text is left without a name set, unlike the forms that set an empty name.
                text = new Text();
                m_newObject = true;
            }
            if (text != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(text.Name)));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Description");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(text.Description), "Description"));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Style");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.StyleSelect("style", null, text.Style));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Link");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.Link("link", text.Link, true));
                }
                else
                {
                    if (text.Link == null)
                    {
                        text.Link = new Link();
                    }
                    html.Append(BuildControl.Link("link", text.Link));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Texts");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.TextValues("textvalues", text, true));
                }
                else
                {
                    html.Append(BuildControl.TextValues("textvalues", text));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save text", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No image specified, or the specified image does not exist";
            }
        }
        #endregion


        #region RunUserDetails

        /// <summary>
        /// User form: edits a web user record found by login ID, can save it, and can ask the
        /// application server to send the user an email with a new password.
        /// </summary>
        private void RunUserDetails()
        {
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "User";
            string value;
            StringBuilder html = null;
            {
                html = new StringBuilder();
                html.Append("<script language=\"javascript\">\n");
                // SendEmail shows a confirmation popup. Its Yes handler closes it, sets the action
                // to sendemail and submits, and No only closes it.
                html.Append("function SendEmailYes () {\n");
                html.Append("CloseDPopUp('sendemailyesno');");
                html.Append("var oAction = document.getElementById('action');\n");
                html.Append("var oForm = document.getElementById('detailsform');\n");
                html.Append("if (oAction && oForm) {\n");
                html.Append("oAction.value = 'sendemail';\n");
                html.Append("oForm.submit();\n");
                html.Append("}\n}\n");
                html.Append("function SendEmailNo () {\n");
                html.Append("CloseDPopUp('sendemailyesno');");
                html.Append("}\n");
                html.Append("function SendEmail () {\n");
                html.Append("CreatePopupConfirm('sendemailyesno', 'Send Email', 'Do you want to send an email with a new password to the user?', "); 
                html.Append("'SendEmailYes ();','SendEmailNo ();');");
                html.Append("}\n");
                html.Append("</script>");
                cntScript.Text = html.ToString();
                // The data class is disposed in the finally block, whether the form is drawn,
                // skipped or left by the early return.
                WebUserDataClass dataClass = Domain.MainClass.CreateDataClass("webuser") as WebUserDataClass;
                try
                {
                    // With no itemselected, no matching record or a query error, cntBody is left
                    // unassigned.
                    if (!string.IsNullOrEmpty(m_itemSelected))
                    {
                        dataClass.bdSetFilterCondition(WebUserFields.LoginID, m_itemSelected);
                        if (dataClass.bdRequeryFilterCondition() == ErrorCodes.NoError)
                        {
                            if (dataClass.Count > 0)
                            {
                                dataClass.bdFetchFirst();
                                // Both save and sendemail apply the posted fields, so confirming
                                // the email also saves whatever is in the form.
                                if (m_action == "save" || m_action == "sendemail")
                                {
                                    //--User enabled
                                    value = Request.Params.Get("enabled");
                                    // The stored flag is inverted: a checked Enabled box writes 0
                                    // to IsDisabledYesNo, and an unchecked or absent one writes 1.
                                    if (value != null && value == "on")
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.IsDisabledYesNo, 0);
                                    }
                                    else
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.IsDisabledYesNo, 1);
                                    }
                                    //--User name
                                    value = Request.Params.Get("username");
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.Name, value);
                                    }
                                    //--User password
                                    bool newPassword = false;
                                    value = Request.Params.Get("password");
                                    // The password box is filled with eight asterisks. Posting
                                    // that placeholder unchanged keeps the stored password, while
                                    // any other value, including empty, replaces it.
                                    if (value != null && value != "********")
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.Password, value);
                                        newPassword = true;
                                    }
                                    //--User logon id
                                    value = Request.Params.Get("logonid");
                                    // A changed login ID is accepted only together with a new
                                    // password. Example: a new login ID with the asterisk
                                    // placeholder still in the password box adds an error, keeps
                                    // the old ID and blocks the record save.
                                    if (value != null && value.Length > 0)
                                    {
                                        bool newLogonId = dataClass.bdGetString((int)WebUserFields.LoginID) != value;
                                        if (newPassword || !newLogonId)
                                        {
                                            dataClass.bdSetValue((int)WebUserFields.LoginID, value);
                                        }
                                        else
                                        {
                                            m_actionError += "If Login ID is changed, password must also be updated";
                                        }
                                    }
                                    //--User import profile
                                    value = Request.Params.Get("importprofile");
                                    if (value != null && DataValidation.IsInt32(value))
                                    {
                                        // The import profile number is stored only when the field
                                        // is a valid integer; absent or invalid input leaves it.
                                        int importProfNo = Convert.ToInt32(value);
                                        dataClass.bdSetValue((int)WebUserFields.ImportProfile, importProfNo);
                                    }
                                    //--Email
                                    value = Request.Params.Get("email");
                                    // An empty address clears the email, a syntactically valid one
                                    // replaces it, and an invalid or absent field adds an error.
                                    if (value != null && (value.Length == 0 || Utility.IsEmailSyntaxValid(value)))
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.EmailAddress, value);
                                    }
                                    else
                                    {
                                        m_actionError += "Error in eMail address";
                                    }
                                    //Design
                                    value = Request.Params.Get("design");
                                    if (value != null)
                                    {
                                        // Design and user groups are written whenever the field is
                                        // posted, even as an empty string.
                                        dataClass.bdSetValue((int)WebUserFields.Design, value);
                                    }
                                    //Usergroups
                                    value = Request.Params.Get("usergroups");
                                    if (value != null)
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.UserGroups, value);
                                    }
                                    //New contact import profile
                                    value = Request.Params.Get("newcontactimportprofile");
                                    // An empty or absent selection stores 0 for the new contact
                                    // import profile.
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.NewContactProfile, 0);
                                    }
                                    else
                                    {
                                        dataClass.bdSetValue((int)WebUserFields.NewContactProfile, value);
                                    }
                                    //Save User if no error
                                    if (m_actionError.Length == 0)
                                    {
                                        // bdSaveRecord is called only when no error was collected,
                                        // and its result decides between the saved text and
                                        // ErrorValue.
                                        if (dataClass.bdSaveRecord() == ErrorCodes.NoError)
                                        {
                                            m_actionInfo += "User saved. ";
                                        }
                                        else
                                        {
                                            m_actionError += "Error saving user. " + dataClass.ErrorValue;
                                        }
                                    }
                                    //Send En-mail to user
                                    if (m_action == "sendemail")
                                    {
                                        // The email needs an address on the record. The message
                                        // carries name, email, password, user groups and the
                                        // culture, with GeneratePassword set to True and LoginID
                                        // null.
                                        if (!string.IsNullOrEmpty(dataClass.bdGetString((int)WebUserFields.EmailAddress)))
                                        {
                                            MessageBody msgBody = new MessageBody();
                                            msgBody["Name"] = dataClass.bdGetString((int)WebUserFields.Name);
                                            msgBody["Email"] = dataClass.bdGetString((int)WebUserFields.EmailAddress);
                                            msgBody["Password"] = dataClass.bdGetString((int)WebUserFields.Password);
                                            msgBody["UserGroups"] = dataClass.UserGroups;
                                            msgBody["GeneratePassword"] = true.ToString();
                                            msgBody["LoginID"] = null;
                                            // Add Culture value. Should not be null so if the culture is not set it will be set to the default webshop culture
                                            string cultureValue = dataClass.bdGetString((int)WebUserFields.Culture);
                                            if (string.IsNullOrEmpty(cultureValue))
                                            {
                                                cultureValue = Domain.Site.DefaultCulture;
                                            }
                                            msgBody["Culture"] = cultureValue;
                                            // The request goes to the ForgottenPassword handler; a
                                            // null response is reported as a sending error.
                                            var resp = Domain.eShopClient.SendRequestMessage(msgBody, "eShop.WebUser", "ForgottenPassword", 5000);
                                            if (resp == null)
                                            {
                                                m_actionError += "Error sending email. ";
                                            }
                                            else
                                            {
                                                if (resp.Head.ErrorCode == 0)
                                                {
                                                    // Success replaces m_actionInfo, so an earlier User
                                                    // saved message is not shown.
                                                    m_actionInfo = "An email has been sent to the user. ";
                                                }
                                                else if (resp.Head.ErrorCode != 0)
                                                {
                                                    m_actionError += "Error sending email: " + resp.Head.ErrorCode + ", " + resp.Head.ErrorMessage + ". ";
                                                    Logging.Log(LogContent.Exceptions, "Error in response. ErrorCode: " + resp.Head.ErrorCode, resp.Head.ErrorMessage);
                                                    // On an error response the method logs and returns
                                                    // before the form is drawn, leaving cntBody
                                                    // unassigned; the finally block still disposes the
                                                    // data class.
                                                    return;
                                                }

                                            }
                                        }
                                        else
                                        {
                                            m_actionError += "Cannot send email without an email address. ";
                                        }
                                    }
                                }
                                c_detailsCol1Width = "160px";
                                html = new StringBuilder();
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Enabled");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                html.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
                                if (dataClass.bdGetInt((int)WebUserFields.IsDisabledYesNo) == 0)
                                {
                                    html.Append(" checked=\"true\"");
                                }
                                html.Append(">");
                                html.Append("</td>");
                                html.Append("</tr>");
                                // For a contact with a parent record, a Company row links to the
                                // parent's details using its login ID as itemselected, with the
                                // parent's name HTML-encoded.
                                if (dataClass.IsContact && dataClass.HasParent)
                                {
                                    object guid = dataClass.WebUserParent.bdGetValue((int)WebUserFields.LoginID);
                                    object name = dataClass.WebUserParent.bdGetValue((int)WebUserFields.Name);
                                    html.Append("<tr>\n");
                                    html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                    html.Append("Company");
                                    html.Append("</td>\n");
                                    html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                    html.Append("<a href='Details.aspx?load=userdetails&amp;itemselected=" + guid + "'>" + Server.HtmlEncode(Convert.ToString(name)) + "</a>");
                                    html.Append("</td>");
                                    html.Append("</tr>");
                                }
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Name");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                html.Append(BuildControl.InputBox("username", dataClass.bdGetString((int)WebUserFields.Name)));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Login ID");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                // The Login ID box starts with the stored ID, which the save
                                // branch compares against to detect a change.
                                html.Append(BuildControl.InputBox("logonid", dataClass.bdGetString((int)WebUserFields.LoginID)));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Password");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                html.Append("<input type='password' class='");
                                html.Append("ADInputNormal");
                                // The stored password is never written into the page; the
                                // placeholder is what the save branch recognises as unchanged.
                                html.Append("' name='password' value='********' id='pwdControl'/>\n");
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Email");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                html.Append(BuildControl.InputBox("email", dataClass.bdGetString((int)WebUserFields.EmailAddress)));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Import profile");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                // The import profile select gets the session's
                                // ImportProfileSupported flag as its third argument.
                                html.Append(BuildControl.ImportProfileSelect("importprofile", dataClass.bdGetInt((int)WebUserFields.ImportProfile).ToString(), Domain.MainClass.Library.eShopSession.ImportProfileSupported));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("Design");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                html.Append(BuildControl.DesignSelect("design", dataClass.bdGetString((int)WebUserFields.Design)));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("User groups");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                // Copies the user's groups into a name collection. An exception
                                // during the copy is swallowed and leaves whatever was added so
                                // far.
                                UserGroupNameCollection ugnc = new UserGroupNameCollection();
                                try
                                {
                                    foreach (string userGroup in dataClass.UserGroups)
                                    {
                                        ugnc.Add(userGroup);
                                    }
                                }
                                catch
                                {
                                }
                                // When LoginMode equals 1 and the user shown is the guest web
                                // user, a jQuery click handler asks for confirmation when the
                                // Enabled box is cleared.
                                if (Domain.Configuration.GeneralConfiguration.LoginMode == 1)
                                {
                                    if (Request.Params.Get("itemselected").Equals(Domain.eShopClient.GuestWebUser))
                                    {
                                        html.Append("<script>\n");
                                        html.Append("var showPopup = $('#enabled')\n$('#enabled').click(function() { if(!showPopup.is(':checked')){ CreatePopupConfirm('warning', 'Warning', 'By disabling the Guest Web User only customers registered in your ERP platform will be able to login. Are you sure you want to disable the Guest Web User?', 'ActionYes ()', 'ActionNo ()');} });\n");
                                        html.Append("</script>\n");
                                    }
                                }
                                html.Append(BuildControl.UserGroups("usergroups", ugnc, null, false, "usermode"));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.Append("<tr>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                                html.Append("New contact import profile");
                                html.Append("</td>\n");
                                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                                // The new contact import profile select shows the stored number
                                // and passes false as its third argument.
                                html.Append(BuildControl.ImportProfileSelect("newcontactimportprofile", dataClass.bdGetInt((int)WebUserFields.NewContactProfile).ToString(), false));
                                html.Append("</td>");
                                html.Append("</tr>");
                                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                                // The email button runs SendEmail, which asks before posting the
                                // sendemail action.
                                html.Append(BuildControl.EmailButton("sendemail", "Send email with password", "JavaScript:SendEmail();"));
                                html.Append(BuildControl.SaveButton("SaveButton", "Save user", "JavaScript:ActionSave();"));
                                html.Append("</td></tr>");
                                cntBody.Text = html.ToString();
                            }
                        }
                    }
                }
                finally
                {
                    if (dataClass != null)
                    {
                        ((IDisposable)dataClass).Dispose();
                    }
                }
            }
        }
        #endregion


        #region RunUserGroupDetails
        /// <summary>
        /// User group form: like the design form, with the extra rule that the name must pass both
        /// IsName and IsHtmlSafe.
        /// </summary>
        private void RunUserGroupDetails()
        {
            UserGroup userGroup = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    userGroup = Domain.Configuration.GetObjectByGuid(m_itemGuid) as UserGroup;
                }
                catch
                {
                    userGroup = null;
                }
            }
            if (userGroup == null && m_itemSelected != null && m_itemSelected.Length > 0)
            {
                try
                {
                    userGroup = Domain.Configuration.UserGroups[m_itemSelected] as UserGroup;
                }
                catch
                {
                    userGroup = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "User Groups";
            StringBuilder html = null;
            if (m_action == "save")
            {
                bool newUserGroup = false;
                string value = Request.Params.Get("name");
                if (userGroup == null && !string.IsNullOrEmpty(value))
                {
                    m_newObject = true;
                    // Both checks must pass; a duplicate clears the name, so the redrawn box is
                    // empty.
                    if (DataValidation.IsName(value) && DataValidation.IsHtmlSafe(value))
                    {
                        userGroup = new UserGroup(Server.HtmlEncode(value));
                        if (Domain.Configuration.UserGroups.Contains(userGroup))
                        {
                            userGroup.Name = "";
                            m_actionError = "A user group with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.UserGroups.Add(userGroup);
                            newUserGroup = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        userGroup = new UserGroup(value);
                    }
                }

                if (userGroup != null && m_actionError.Length == 0)
                {
                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        userGroup.Description = Server.HtmlEncode(value);
                    }
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                    // A new group ends the response with the reload script for its guid; editing
                    // an existing group redraws the form with the saved message.
                    if (newUserGroup)
                    {
                        Response.Clear();
                        Response.Write(BuildJScript.ReloadParentList(userGroup.Guid));
                        Response.End();
                    }
                }
                else if (userGroup == null)
                {
                    m_actionError = "No user group to save.";
                }
            }
            else if (m_action == "new")
            {
                userGroup = new UserGroup();
                userGroup.Name = "";
                m_newObject = true;
            }
            if (userGroup != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(userGroup.Name)));
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Description");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(userGroup.Description), "Description"));
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save user group", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No user group specified, or the specified user group does not exist";
            }
        }
        #endregion


        #region RunVBusinessConfigDetails
        /// <summary>
        /// Edits the Business integration settings held in
        /// Domain.Configuration.BusinessIntegration.
        /// </summary>
        private void RunVBusinessConfigDetails()
        {
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Web Attribute";
            if (m_action == "save")
            {
                string shoppingchartid = Request.Params.Get("shoppingchartid");
                string ordersellerinfofield = Request.Params.Get("ordersellerinfofield");
                string orderbuyerinfofield = Request.Params.Get("orderbuyerinfofield");
                string orderlinesellerinfofield = Request.Params.Get("orderlinesellerinfofield");
                string orderlinebuyerinfofield = Request.Params.Get("orderlinebuyerinfofield");
                string orderdepartmentcolumn = Request.Params.Get("orderdepartmentcolumn");
                string orderprojectcolumn = Request.Params.Get("orderprojectcolumn");
                string campainfield = Request.Params.Get("campainfield");
                string ordertype = Request.Params.Get("ordertype");
                string erpdocumentgroups = Request.Params.Get("erpdocumentgroups");
                string webserviceurl = Request.Params.Get("webserviceurl");
                string deliveryphonefield = Request.Params.Get("deliveryphonefield");
                string deliveryemailfield = Request.Params.Get("deliveryemailfield");
                // OrderType must parse as an int. int.Parse throws on null and on non-numeric
                // text, so an absent or bad value sets badConvert and blocks the whole save.
                int ottValue = 0;
                bool badConvert = false;
                try
                {
                    ottValue = int.Parse(ordertype);
                }
                catch
                {
                    badConvert = true;
                }
                string excludeStockNo = Request.Params.Get("excludestockno");
                string joindelalt = Request.Params.Get("inkludedeliveryoption");
                bool joinDelAlt = false;
                // The three checkboxes follow the on rule; their inputs have no value attribute,
                // so browsers post on when checked.
                if (joindelalt != null && joindelalt == "on")
                {
                    joinDelAlt = true;
                }
                string usebusinessprodgroup = Request.Params.Get("usebusinessprodgroup");
                // Use business product group also decides, in the product group form, whether the
                // group image and memo rows are shown.
                bool useBusinessProductGroup = (usebusinessprodgroup != null && usebusinessprodgroup == "on");
                string usedocumentordercopy = Request.Params.Get("usedocumentordercopy");
                bool useDocumentOrderCopy = (usedocumentordercopy != null && usedocumentordercopy == "on");

                if (badConvert)
                {
                    m_actionError = "Cannot convert OrderType to integer. No values are saved to Application Server";
                }
                else
                {
                    // String settings are assigned exactly as posted, so a field missing from the
                    // post sets its setting to null rather than keeping the old value.
                    Domain.Configuration.BusinessIntegration.ShoppingCartIdColumn = shoppingchartid;
                    Domain.Configuration.BusinessIntegration.OrderSellerInfoColumn = ordersellerinfofield;
                    Domain.Configuration.BusinessIntegration.OrderBuyerInfoColumn = orderbuyerinfofield;
                    Domain.Configuration.BusinessIntegration.OrderLineSellerInfoColumn = orderlinesellerinfofield;
                    Domain.Configuration.BusinessIntegration.OrderLineBuyerInfoColumn = orderlinebuyerinfofield;
                    Domain.Configuration.BusinessIntegration.OrderDepartmentColumn = orderdepartmentcolumn;
                    Domain.Configuration.BusinessIntegration.OrderProjectColumn = orderprojectcolumn;
                    Domain.Configuration.BusinessIntegration.CampaignColumn = campainfield;
                    Domain.Configuration.BusinessIntegration.OrderType = ottValue;
                    Domain.Configuration.BusinessIntegration.ExcludeStockNo = excludeStockNo;
                    Domain.Configuration.BusinessIntegration.JoinDelAlt = joinDelAlt;
                    Domain.Configuration.BusinessIntegration.UseBusinessProductGroup = useBusinessProductGroup;
                    Domain.Configuration.BusinessIntegration.UseDocumentOrderCopy = useDocumentOrderCopy;
                    Domain.Configuration.BusinessIntegration.DocumentGroupAccess = erpdocumentgroups;
                    Domain.Configuration.BusinessIntegration.ServiceUrl = webserviceurl;
                    Domain.Configuration.BusinessIntegration.DeliveryPhoneColumn = deliveryphonefield;
                    Domain.Configuration.BusinessIntegration.DeliveryEmailColumn = deliveryemailfield;
                    // Persists only when OrderType parsed, so the form's values are never partly
                    // stored.
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                }
            }
            {
                // The rows are drawn from the current configuration, which after a successful save
                // already holds the posted values.
                StringBuilder attribHtmlString = new StringBuilder();
                attribHtmlString.Append("<table border='0' width='100%'>");
                c_detailsCol1Width = "200px";
                //--Shopping chart id
                attribHtmlString.Append("<tr>\n");
                // Each row shows the current setting in a box whose name matches the field read by
                // the save branch.
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Shopping cart id:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("shoppingchartid", Domain.Configuration.BusinessIntegration.ShoppingCartIdColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order seller info field
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Order seller infofield:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("ordersellerinfofield", Domain.Configuration.BusinessIntegration.OrderSellerInfoColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order buyer info field
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Order buyer infofield:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("orderbuyerinfofield", Domain.Configuration.BusinessIntegration.OrderBuyerInfoColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order line seller info field
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Orderline seller infofield:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("orderlinesellerinfofield", Domain.Configuration.BusinessIntegration.OrderLineSellerInfoColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order line buyer info field
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Orderline buyer infofield:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("orderlinebuyerinfofield", Domain.Configuration.BusinessIntegration.OrderLineBuyerInfoColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order department column
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Order department column:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("orderdepartmentcolumn", Domain.Configuration.BusinessIntegration.OrderDepartmentColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order project column
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Order project column:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("orderprojectcolumn", Domain.Configuration.BusinessIntegration.OrderProjectColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Campain field
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Campaign field:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("campainfield", Domain.Configuration.BusinessIntegration.CampaignColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Delivery phone column
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Delivery phone field:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("deliveryphonefield", Domain.Configuration.BusinessIntegration.DeliveryPhoneColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Delivery email column
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Delivery email field:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("deliveryemailfield", Domain.Configuration.BusinessIntegration.DeliveryEmailColumn));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Order Type
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Order type:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Order type is drawn as its integer value.
                attribHtmlString.Append(BuildControl.InputBox("ordertype", Domain.Configuration.BusinessIntegration.OrderType.ToString()));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Exclude stock no
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Exclude stockno:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("excludestockno", Domain.Configuration.BusinessIntegration.ExcludeStockNo));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Document group access
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Document group access:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("erpdocumentgroups", Domain.Configuration.BusinessIntegration.DocumentGroupAccess));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Web service url
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Business web service URL:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("webserviceurl", Domain.Configuration.BusinessIntegration.ServiceUrl));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Include delivery options
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Include delivery options:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type='checkbox' name='inkludedeliveryoption'");
                if (Domain.Configuration.BusinessIntegration.JoinDelAlt)
                {
                    attribHtmlString.Append(" checked");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Use business product group
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Use Business product group files:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type='checkbox' name='usebusinessprodgroup' id='usebusinessprodgroup'");
                if (Domain.Configuration.BusinessIntegration.UseBusinessProductGroup)
                {
                    attribHtmlString.Append(" checked");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Use document order copy
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Use document order copy for history:");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type='checkbox' name='usedocumentordercopy' id='usedocumentordercopy'");
                if (Domain.Configuration.BusinessIntegration.UseDocumentOrderCopy)
                {
                    attribHtmlString.Append(" checked");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                //--Save button
                attribHtmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                attribHtmlString.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                attribHtmlString.Append("</td></tr>");
                cntBody.Text = attribHtmlString.ToString();
            }
        }
        #endregion


        #region RunWebAttributeDetails
        /// <summary>
        /// Web attribute details screen.
        /// the page was created by breaking out from RunWebAttributeList.
        /// </summary>
        private void RunWebAttributeDetails()
        {
            // Web attribute form: resolved by guid only. Save updates a long list of fields, and
            // the page is split into a left table of main settings and a right table of length
            // settings.
            WebAttribute webAttribute = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    webAttribute = Domain.Configuration.GetObjectByGuid(m_itemGuid) as WebAttribute;
                }
                catch
                {
                    webAttribute = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Web Attribute";

            // The format type and type change scripts are always emitted; the class change script
            // is added later only when the class select is drawn.
            cntScript.Text = BuildJScript.ScriptBlock(BuildJScript.WebAttributeDetailsChangeFormatType());
            cntScript.Text += BuildJScript.ScriptBlock(BuildJScript.WebAttributeDetailsChangeType());
            if (m_action == "save")
            {
                string value;
                value = Request.Params.Get("name");
                if (webAttribute != null)
                {
                    value = Request.Params.Get("enabled");
                    // Enabled, mandatory and sortable compare with on directly, which also works
                    // for a null value.
                    webAttribute.Enabled = (value == "on");

                    value = Request.Params.Get("description");
                    if (value != null)
                    {
                        // Description, default value and placeholder are stored encoded and
                        // decoded when drawn.
                        webAttribute.Description = Server.HtmlEncode(value);
                    }

                    if (webAttribute.Title == null)
                    {
                        webAttribute.Title = new Text("Title");
                    }
                    BuildControl.SaveTextValues("title", webAttribute.Title);

                    value = Request.Params.Get("defvalue");
                    if (value != null)
                    {
                        webAttribute.DefaultValue = Server.HtmlEncode(value);
                    }

                    value = Request.Params.Get("placeholdertxt");
                    if (value != null)
                    {
                        webAttribute.PlaceholderText = Server.HtmlEncode(value);
                    }

                    value = Request.Params.Get("webattrtype");
                    if (value != null)
                    {
                        webAttribute.WebAttributeType = value;
                    }

                    // Mandatory
                    value = Request.Params.Get("mandatory");
                    webAttribute.Mandatory = (value == "on");

                    value = Request.Params.Get("formattype");
                    FormatType formatType;
                    // Format type is parsed ignoring case; an unknown value keeps the current one.
                    if (value != null && Enum.TryParse<FormatType>(value, true, out formatType))
                    {
                        webAttribute.FormatType = formatType;
                    }

                    value = Request.Params.Get("decimals");
                    if (value != null && DataValidation.IsInt32(value))
                    {
                        webAttribute.Decimals = Convert.ToInt32(value);
                    }

                    value = Request.Params.Get("headerstyle");
                    if (value != null)
                    {
                        webAttribute.HeaderStyle = value;
                    }

                    value = Request.Params.Get("contentstyle");
                    if (value != null)
                    {
                        webAttribute.ContentStyle = value;
                    }

                    // The four length fields are converted through the Convert<int> extension with
                    // 0 as its argument, and are drawn empty when not above 0.
                    value = Request.Params.Get("mininputlength");
                    if (value != null)
                    {
                        webAttribute.MinInputLength = value.Convert<int>(0);
                    }

                    value = Request.Params.Get("maxinputlength");
                    if (value != null)
                    {
                        webAttribute.MaxInputLength = value.Convert<int>(0);
                    }

                    value = Request.Params.Get("inputlength");
                    if (value != null)
                    {
                        webAttribute.InputLength = value.Convert<int>(0);
                    }

                    value = Request.Params.Get("textlength");
                    if (value != null)
                    {
                        webAttribute.TextLength = value.Convert<int>(0);
                    }

                    value = Request.Params.Get("keyclass");
                    if (value != null)
                    {
                        // The key attribute becomes the posted class, a dot and the attribute
                        // name. Example: class Order and name Ref give Order.Ref. The keyclass
                        // select is only drawn while no class part exists.
                        webAttribute.KeyAttribute = value + "." + webAttribute.Name;
                    }

                    value = Request.Params.Get("sortable");
                    // Sortable is nullable: checked sets true, and unchecked sets false only when
                    // it already had a value, so an attribute that never had one stays null.
                    if (value == "on")
                    {
                        webAttribute.Sortable = true;
                    }
                    else if (webAttribute.Sortable.HasValue)
                    {
                        webAttribute.Sortable = false;
                    }

                    value = Request.Params.Get("sortfields");
                    if (value != null)
                    {
                        // An empty sort field list is stored as null.
                        webAttribute.SortFields = string.IsNullOrEmpty(value) ? null : value;
                    }

                    // Persists every field set above in one call.
                    Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                    m_actionInfo = "The changes are saved.";
                }
                else
                {
                    m_actionError = "No web attribute to save.";
                }
            }
            else if (m_action == "new")
            {
                // New builds an unsaved attribute for display only.
                webAttribute = new WebAttribute();
            }

            if (webAttribute != null)
            {
                StringBuilder attribHtmlString = new StringBuilder();
                // EDIT and TEXTBOX types, in any case, show every length row, while an empty or
                // TEXT type shows only the text length row. These flags set only the initial
                // display.
                bool text_Num = string.Compare(webAttribute.WebAttributeType, "EDIT", true) == 0 || string.Compare(webAttribute.WebAttributeType, "TEXTBOX", true) == 0;
                bool textarea = string.IsNullOrEmpty(webAttribute.WebAttributeType) || string.Compare(webAttribute.WebAttributeType, "TEXT", true) == 0;
                attribHtmlString.Append("<tr><td width=\"65%\"><table>\n");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Enabled");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
                if (webAttribute.Enabled)
                {
                    attribHtmlString.Append(" checked=\"true\"");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Name");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBoxRO("name", webAttribute.Name));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                // The class select is drawn only when SplitKeyword gives nothing or an empty first
                // part for the key attribute.
                String[] filterObj = Utilities.SplitKeyword(webAttribute.KeyAttribute);
                if (filterObj == null || string.IsNullOrEmpty(filterObj[0]))
                {
                    attribHtmlString.Append("<tr>\n");
                    attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                    attribHtmlString.Append("Class");
                    attribHtmlString.Append("</td>\n");
                    attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                    attribHtmlString.Append(BuildControl.ClassSelect("keyclass", null, "JavaScript:ChangeAttributeClass();"));
                    attribHtmlString.Append("</td>");
                    attribHtmlString.Append("</tr>");
                    cntScript.Text += BuildJScript.ScriptBlock(BuildJScript.WebAttributeDetailsChangeClass());
                }
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Title");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")// Renders a set of textarea elements for entering texts valid for different cultures
                {
                    attribHtmlString.Append(BuildControl.TextValues("title", webAttribute.Title, true));
                }
                else
                {
                    if (webAttribute.Title == null)
                    {
                        webAttribute.Title = new Text();
                        webAttribute.Title.Name = "Title";
                    }
                    attribHtmlString.Append(BuildControl.TextValues("title", webAttribute.Title));
                }
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Description");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.LargeTextEdit3L("description", Server.HtmlDecode(webAttribute.Description), "Description"));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Web attribute type");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.WebAttributeTypeSelect("webattrtype", webAttribute.WebAttributeType, "JavaScript:ChangeAttributeType();"));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Default value");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("defvalue", Server.HtmlDecode(webAttribute.DefaultValue)));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Placeholder text");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("placeholdertxt", Server.HtmlDecode(webAttribute.PlaceholderText)));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Format type");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Format type is drawn by enum name, matching the parse on save that ignores case.
                attribHtmlString.Append(BuildControl.FormatTypeSelect("formattype", webAttribute.FormatType.ToString(), "JavaScript:ChangeFormatType();"));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Decimals");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // Decimals can be edited only for the Number, Money and EmptyForZero format types;
                // other types get the trailing true flag.
                if (webAttribute.FormatType != FormatType.Number && webAttribute.FormatType != FormatType.Money && webAttribute.FormatType != FormatType.EmptyForZero)
                {
                    attribHtmlString.Append(BuildControl.InputBox("decimals", webAttribute.Decimals.ToString(), null, null, true));
                }
                else
                {
                    attribHtmlString.Append(BuildControl.InputBox("decimals", webAttribute.Decimals.ToString()));
                }
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Header style");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.StyleSelect("headerstyle", null, webAttribute.HeaderStyle));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Content style");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.StyleSelect("contentstyle", null, webAttribute.ContentStyle));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("User groups");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_action == "new")
                {
                    attribHtmlString.Append(BuildControl.UserGroups("usergroups", webAttribute.UserGroups, true));
                }
                else
                {
                    attribHtmlString.Append(BuildControl.UserGroups("usergroups", webAttribute.UserGroups));
                }
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Key attribute");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append(BuildControl.InputBox("keyattribute", webAttribute.KeyAttribute, null, null, true));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Sortable");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type=\"checkbox\" id=\"sortable\" name=\"sortable\" value=\"on\" onclick=\"$('.sortfields').toggle(this.checked)\"");
                if (webAttribute.Sortable == true)
                {
                    attribHtmlString.Append(" checked='true'");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.Append("<tr class='sortfields'>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Sortable fields");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                // When no sort fields are stored, the box shows the attribute name. Since a hidden
                // box is still posted, a save then stores that name as SortFields.
                string sortFields = !string.IsNullOrEmpty(webAttribute.SortFields) ? webAttribute.SortFields : webAttribute.Name;
                attribHtmlString.Append(BuildControl.InputBox("sortfields", sortFields));
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                attribHtmlString.Append(BuildControl.SaveButton("SaveButton", "Save web attribute", "JavaScript:ActionSave();"));
                attribHtmlString.Append("</td></tr>");
                // Closes the left table and opens the right one, whose rows have a display style
                // that depends on the type flags.
                attribHtmlString.Append(@"</table></td><td>&nbsp;</td><td width=""*""><table>");
                attribHtmlString.AppendFormat("<tr id=\"rowMandatory\" style=\"display: {0};\">\n", text_Num ? "block" : "none");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                attribHtmlString.Append("Mandatory");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                attribHtmlString.Append("<input type='checkbox' name='mandatory' id='mandatory' value='on'");
                if (webAttribute.Mandatory)
                {
                    attribHtmlString.Append(" checked='true'");
                }
                attribHtmlString.Append(">");
                attribHtmlString.Append("</td>");
                attribHtmlString.Append("</tr>");
                attribHtmlString.AppendFormat("<tr id=\"rowMinInputLength\" style=\"display: {0};\">\n", text_Num ? "block" : "none");
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>Min input length</td>\n", c_detailsRowHeight, c_detailsCol1Width);
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>", c_detailsRowHeight, c_detailsCol2Width);
                // Zero or negative lengths are drawn as an empty box.
                string value = (webAttribute.MinInputLength > 0) ? webAttribute.MinInputLength.ToString() : null;
                attribHtmlString.Append(BuildControl.InputBox("mininputlength", value, "The minimum length for this field", "ADInputShort", false));
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("</tr>\n");
                attribHtmlString.AppendFormat("<tr id=\"rowMaxInputLength\" style=\"display: {0};\">\n", text_Num ? "block" : "none");
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>Max input length</td>\n", c_detailsRowHeight, c_detailsCol1Width);
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>", c_detailsRowHeight, c_detailsCol2Width);
                value = (webAttribute.MaxInputLength > 0) ? webAttribute.MaxInputLength.ToString() : null;
                attribHtmlString.Append(BuildControl.InputBox("maxinputlength", value, "The maximum length for this field", "ADInputShort", false));
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("</tr>\n");
                attribHtmlString.AppendFormat("<tr id=\"rowInputLength\" style=\"display: {0};\">\n", text_Num ? "block" : "none");
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>Input length</td>\n", c_detailsRowHeight, c_detailsCol1Width);
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>", c_detailsRowHeight, c_detailsCol2Width);
                value = (webAttribute.InputLength > 0) ? webAttribute.InputLength.ToString() : null;
                attribHtmlString.Append(BuildControl.InputBox("inputlength", value, "The input length for this field", "ADInputShort", false));
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("</tr>\n");
                attribHtmlString.AppendFormat("<tr id=\"rowTextLength\" style=\"display: {0};\">\n", text_Num || textarea ? "block" : "none");
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>Text length</td>\n", c_detailsRowHeight, c_detailsCol1Width);
                attribHtmlString.AppendFormat("<td height='{0}' width='{1}'>", c_detailsRowHeight, c_detailsCol2Width);
                value = (webAttribute.TextLength > 0) ? webAttribute.TextLength.ToString() : null;
                attribHtmlString.Append(BuildControl.InputBox("textlength", value, "The text length for this field", "ADInputShort", false));
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("</tr>\n");
                attribHtmlString.Append(@"</table></td></tr>");
                attribHtmlString.Append(@"<script type=""text/javascript"">");
                // Sets the initial visibility of the sort fields row from the checkbox; the
                // checkbox's click handler toggles it afterwards.
                attribHtmlString.Append(@"  $('.sortfields').toggle($('#sortable').is(':checked'));");
                attribHtmlString.Append(@"</script>");
                cntBody.Text = attribHtmlString.ToString();
            }
            else
            {
                cntBody.Text = "No web attribute specified, or the specified web attribute does not exist";
            }
        }
        #endregion


        #region RunWebAttributeList

        /// <summary>
        /// List of web attributes in one collection: toggles Enabled, adds a custom attribute,
        /// moves active ones up or down and deletes, then redraws and renumbers the list.
        /// </summary>
        private void RunWebAttributeList()
        {
            WebAttributeCollection webAttributeCol = null;
            if (m_itemGuid != null && m_itemGuid.Length > 0)
            {
                try
                {
                    webAttributeCol = Domain.Configuration.GetObjectByGuid(m_itemGuid) as WebAttributeCollection;
                }
                catch
                {
                    webAttributeCol = null;
                }
            }
            ArrayList activeAttributes = new ArrayList();
            ArrayList disabledAttributes = new ArrayList();
            m_detailsTableClass = "Listframe";
            m_detailsTitle = "Web Attribute List";
            // Any non-empty action reads every attribute's checkbox, named after the attribute,
            // and a missing box disables it.
            if (m_action != null && m_action.Trim().Length > 0 && webAttributeCol != null)
            {
                foreach (WebAttribute tmp in webAttributeCol)
                {
                    string value = Request.Params.Get(tmp.Name);
                    tmp.Enabled = (value == "on") ? true : false;
                }
            }
            if (webAttributeCol != null)
            {
                // Sort to enabled and disabled groups using a temporary collections
                AttributeCategory category = AttributeCategory.Default;
                ErpClientType clientType = Domain.Configuration.GeneralConfiguration.ClientType;
                if (clientType == ErpClientType.GalbemexBusiness)
                {
                    category |= AttributeCategory.VB;
                }
                else if (clientType == ErpClientType.GalbemexGlobal)
                {
                    category |= AttributeCategory.VG;
                }

                foreach (WebAttribute tmp in webAttributeCol)
                {
                    // The test passes only when all of the attribute's category bits lie within
                    // the mask; an attribute whose Category has any bit outside it is left out of
                    // both lists.
                    if ((category & tmp.Category) == tmp.Category)
                    {
                        if (tmp.Enabled)
                        {
                            activeAttributes.Add(tmp);
                        }
                        else
                        {
                            disabledAttributes.Add(tmp);
                        }
                    }
                }
            }
            if (m_action == "save")
            {
                string value;
                value = Request.Params.Get("newName");
                string tmpNewTitle = Request.Params.Get("newTitle");
                string tmpNewEnabled = Request.Params.Get("newEnabled");
                if (!string.IsNullOrEmpty(value))
                {
                    // A new attribute gets the posted title as default text and a provisional sort
                    // order of 10000, which the renumbering during drawing replaces.
                    WebAttribute tmp = new WebAttribute(value);
                    tmp.Title = new Text();
                    tmp.Title.TextValues.DefaultText = tmpNewTitle;
                    tmp.SortOrder = 10000;

                    if (tmpNewEnabled == "on")
                    {
                        tmp.Enabled = true;
                        // It goes straight into the active or disabled list so it is drawn in this
                        // same response.
                        activeAttributes.Add(tmp);
                    }
                    else
                    {
                        tmp.Enabled = false;
                        disabledAttributes.Add(tmp);
                    }
                    // KeyAttribute starts as the name and takes the class part of the first
                    // attribute whose SplitKeyword result has a non-empty first element. Example:
                    // if that element is Order, a new attribute Note gets Order.Note; if none has
                    // one, the key is just Note.
                    tmp.KeyAttribute = value;
                    if (webAttributeCol != null)
                    {
                        foreach (WebAttribute kAttr in webAttributeCol)
                        {
                            string[] filterObj = Utilities.SplitKeyword(kAttr.KeyAttribute);
                            if (filterObj != null && !string.IsNullOrEmpty(filterObj[0]))
                            {
                                tmp.KeyAttribute = filterObj[0] + "." + tmp.KeyAttribute;
                                break;
                            }
                        }
                    }
                    // The new attribute is added to the collection as well as to the display list,
                    // so the save below persists it.
                    webAttributeCol.Add(tmp);
                }

                // Save persists the collection, including Enabled flags and sort orders set on
                // earlier requests, and adds the tree refresh script.
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved.";

                // Update the parent tree control also.
                m_actionInfo += BuildJScript.RefreshMenuTreeControl(webAttributeCol.Guid);
            }
            else if (m_action == "moveup")
            {
                // Moving up swaps sort orders with the previous active attribute. Example: with
                // active attributes at 0, 1 and 2, moving index 2 up gives it 1 and the former
                // index 1 gets 2. The first one cannot move.
                activeAttributes.Sort(new WebAttributeComparer());
                string tmpToHandle = Request.Params.Get("webatttohandle");
                if (!string.IsNullOrEmpty(tmpToHandle))
                {
                    for (int i = 0; i < activeAttributes.Count; i++)
                    {
                        if (i > 0)
                        {
                            WebAttribute tmp = activeAttributes[i] as WebAttribute;
                            if (tmp != null && tmpToHandle == tmp.Guid)
                            {
                                tmp.SortOrder = i - 1;
                                WebAttribute tmp2 = activeAttributes[i - 1] as WebAttribute;
                                if (tmp2 != null)
                                    tmp2.SortOrder = i;
                                break;
                            }
                        }
                    }
                }
            }
            else if (m_action == "movedown")
            {
                // Moving down is the mirror case, and the last active attribute cannot move. Up,
                // down and delete change memory only until the next save.
                activeAttributes.Sort(new WebAttributeComparer());
                string tmpToHandle = Request.Params.Get("webatttohandle");
                if (!string.IsNullOrEmpty(tmpToHandle))
                {
                    for (int i = 0; i < activeAttributes.Count; i++)
                    {
                        if (i < (activeAttributes.Count - 1))
                        {
                            WebAttribute tmp = activeAttributes[i] as WebAttribute;
                            if (tmp != null && tmpToHandle == tmp.Guid)
                            {
                                tmp.SortOrder = i + 1;
                                WebAttribute tmp2 = activeAttributes[i + 1] as WebAttribute;
                                if (tmp2 != null)
                                    tmp2.SortOrder = i;
                                break;
                            }
                        }
                    }
                }
            }
            else if (m_action == "deleteitem")
            {
                activeAttributes.Sort(new WebAttributeComparer());
                string tmpToHandle = Request.Params.Get("webatttohandle");
                if (!string.IsNullOrEmpty(tmpToHandle) && webAttributeCol != null)
                {
                    // Removes the attribute by guid and rebuilds both lists from the collection,
                    // so the drawn list no longer contains it.
                    WebAttribute webAttribute = webAttributeCol.GetObjectByGuid(tmpToHandle) as WebAttribute;
                    if (webAttribute != null)
                    {
                        webAttributeCol.Remove(webAttribute);
                        activeAttributes.Clear();
                        disabledAttributes.Clear();
                        foreach (WebAttribute tmp in webAttributeCol)
                        {
                            if (tmp.Enabled)
                            {
                                activeAttributes.Add(tmp);
                            }
                            else
                            {
                                disabledAttributes.Add(tmp);
                            }
                        }
                    }
                }
            }
            if (webAttributeCol != null)
            {
                StringBuilder attribHtmlString = new StringBuilder();
                attribHtmlString.Append("<tr>\n");
                attribHtmlString.Append("<td colspan=\"2\">");
                attribHtmlString.Append("<div class=\"listitems\">\n");
                attribHtmlString.Append("<table border='0' width='100%'>\n");
                attribHtmlString.Append("<TR bgcolor='#dddddd'>\n");
                attribHtmlString.Append("<TD width='200'><B>Name</B></TD>\n");
                attribHtmlString.Append("<TD width='200'><B>Title</B></TD>\n");
                attribHtmlString.Append("<TD><B>Enabled</B></TD>\n");
                attribHtmlString.Append("<TD><B>Up</B></TD>\n");
                attribHtmlString.Append("<TD><B>Down</B></TD>\n");
                attribHtmlString.Append("<TD><B>Delete</B></TD>\n");
                attribHtmlString.Append("</TR>\n");
                // The add button's request draws this empty row with a checked Enabled box; the
                // following save reads newName, newTitle and newEnabled.
                if (m_action == "newWebAttribute")
                {
                    attribHtmlString.Append("<TR>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<input type='text' name='newName' id='newName'>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<input type='text' name='newTitle' id='newTitle'>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<input type='checkbox' name='newEnabled' id='newEnabled' checked>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("</TR>\n");
                }
                // Drawing renumbers in memory: active attributes get 0, 1, 2 and so on, then the
                // counter jumps by 10 and disabled ones continue. Example: three active and two
                // disabled give 0, 1, 2, then 13 and 14.
                activeAttributes.Sort(new WebAttributeComparer());
                int sortVal = 0;
                attribHtmlString.Append("<input type='hidden' name='webatttohandle' id='webatttohandle' value=''>\n");
                foreach (WebAttribute tmp in activeAttributes)
                {
                    tmp.SortOrder = sortVal++;
                    attribHtmlString.Append("<TR>\n");
                    attribHtmlString.Append("<TD>\n");
                    // Names link to the details form for that attribute by guid.
                    attribHtmlString.Append("<A href='Details.aspx?load=webattributedetails&itemguid=" + tmp.Guid + "'>" + tmp.Name + "</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>");
                    if (tmp.Title != null)
                    {
                        // The title falls back from the default culture text to the text with null
                        // arguments, then the default text, then empty.
                        string value = tmp.Title.TextValues.GetText(Domain.Site.DefaultCulture, null) ??
                                       tmp.Title.TextValues.GetText(null, null) ?? tmp.Title.TextValues.DefaultText ?? string.Empty;
                        attribHtmlString.Append(value);
                    }
                    else
                    {
                        attribHtmlString.Append("no title on this object");
                    }
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>");
                    // The checkbox name is the attribute name, which the top of the method reads
                    // on the next post; without a value attribute a checked box posts on.
                    attribHtmlString.Append("<input type='checkbox' name='" + tmp.Name + "'");
                    if (tmp.Enabled)
                    {
                        attribHtmlString.Append(" checked");
                    }
                    attribHtmlString.Append(">");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<A HREF=\"JavaScript:document.detailsform.webatttohandle.value='" + tmp.Guid + "';document.detailsform.action.value='moveup';document.detailsform.submit();\">Up</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<A HREF=\"JavaScript:document.detailsform.webatttohandle.value='" + tmp.Guid + "';document.detailsform.action.value='movedown';document.detailsform.submit();\">Down</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<A HREF=\"JavaScript:document.detailsform.webatttohandle.value='" + tmp.Guid + "';document.detailsform.action.value='deleteitem';document.detailsform.submit();\">Delete</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("</TR>\n");
                }
                // Disabled web attributes below...
                sortVal += 10;
                // Disabled attributes get no up or down links, only delete.
                foreach (WebAttribute tmp in disabledAttributes)
                {
                    tmp.SortOrder = sortVal++;
                    attribHtmlString.Append("<TR>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<A href='Details.aspx?load=webattributedetails&itemguid=" + tmp.Guid + "'>" + tmp.Name + "</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>");
                    if (tmp.Title != null)
                    {
                        string value = (tmp.Title.TextValues.GetText(Domain.Site.DefaultCulture, null) ??
                                       tmp.Title.TextValues.GetText(null, null) ?? tmp.Title.TextValues.DefaultText) ?? "";
                        attribHtmlString.Append(value);
                    }
                    else
                    {
                        attribHtmlString.Append("no title on this object");
                    }
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>");
                    attribHtmlString.Append("<input type='checkbox' name='" + tmp.Name + "'");
                    if (tmp.Enabled)
                    {
                        attribHtmlString.Append(" checked");
                    }
                    attribHtmlString.Append(">");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("<TD>\n");
                    attribHtmlString.Append("<A HREF=\"JavaScript:document.detailsform.webatttohandle.value='" + tmp.Guid + "';document.detailsform.action.value='deleteitem';document.detailsform.submit();\">Delete</A>\n");
                    attribHtmlString.Append("</TD>\n");
                    attribHtmlString.Append("</TR>\n");
                }
                attribHtmlString.Append("</table>\n");
                attribHtmlString.Append("</div>\n");
                attribHtmlString.Append("</td>\n");
                attribHtmlString.Append("</tr>");
                attribHtmlString.AppendFormat("<tr><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                // The add button sets action to newWebAttribute and submits.
                attribHtmlString.Append(BuildControl.InsertButton("addChildBtn", "Add custom webattribute", "InsertButtonLrg", "JavaScript:document.detailsform.action.value='newWebAttribute';document.detailsform.submit();", false));
                attribHtmlString.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                attribHtmlString.Append("</td></tr>");
                cntBody.Text = attribHtmlString.ToString();
            }
            else
            {
                cntBody.Text = "No web attribute list specified, or the specified web attribute does not exist";
            }
        }
        #endregion


        #region RunCreditControlConfigDetails
        /// <summary>
        /// Credit control form: three settings stored as bits in
        /// GeneralConfiguration.CreditControlFlags.
        /// </summary>
        private void RunCreditControlConfigDetails()
        {
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Credit control configuration details";
            if (m_action == "save")
            {
                string tmpEnableCreditControl = Request.Params.Get("enablecreditcontrol");
                string tmpOnlyCreditCardAsPayment = Request.Params.Get("onlycreditcardaspayment");
                string tmpBlockedCustomerToErp = Request.Params.Get("blockedcustomertoerp");
                // Flags are rebuilt from 0 on every save, so an unchecked or undrawn box clears
                // its bit. The blocked customers box is drawn only for the Global client type, so
                // saving under another type clears that bit.
                Domain.Configuration.GeneralConfiguration.CreditControlFlags = 0;
                if (tmpEnableCreditControl != null && tmpEnableCreditControl == "on")
                {
                    Domain.Configuration.GeneralConfiguration.CreditControlFlags |= CreditControl.Enabled;
                }
                if (tmpOnlyCreditCardAsPayment != null && tmpOnlyCreditCardAsPayment == "on")
                {
                    Domain.Configuration.GeneralConfiguration.CreditControlFlags |= CreditControl.OnlyCreditCardAsPayment;
                }
                if (tmpBlockedCustomerToErp != null && tmpBlockedCustomerToErp == "on")
                {
                    Domain.Configuration.GeneralConfiguration.CreditControlFlags |= CreditControl.BlockedCustomersToErp;
                }

                // Persists the rebuilt flags.
                Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                m_actionInfo = "The changes are saved.";
            }
            {
                StringBuilder configHtmlString = new StringBuilder();
                configHtmlString.Append("<table border='0' width='100%'>");
                c_detailsCol1Width = "200px";
                // The flags are read after any save, so the checkboxes reflect what was just
                // stored.
                CreditControl tmpFlags = Domain.Configuration.GeneralConfiguration.CreditControlFlags;
                configHtmlString.Append("<tr>\n");
                configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                configHtmlString.Append("Enable credit control:");
                configHtmlString.Append("</td>\n");
                configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                configHtmlString.Append("<input type='checkbox' name='enablecreditcontrol'");
                // Each box is checked when its bit is set. Example: with Enabled and
                // OnlyCreditCardAsPayment set, the first two boxes are checked and the third is
                // not.
                if (((int)tmpFlags & (int)CreditControl.Enabled) == (int)CreditControl.Enabled)
                {
                    configHtmlString.Append(" checked");
                }
                configHtmlString.Append(">");
                configHtmlString.Append("</td>");
                configHtmlString.Append("</tr>");
                configHtmlString.Append("<tr>\n");
                configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                configHtmlString.Append("Credit Card if no credit in ERP system:");
                configHtmlString.Append("</td>\n");
                configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                configHtmlString.Append("<input type='checkbox' name='onlycreditcardaspayment'");
                if (((int)tmpFlags & (int)CreditControl.OnlyCreditCardAsPayment) == (int)CreditControl.OnlyCreditCardAsPayment)
                {
                    configHtmlString.Append(" checked");
                }
                configHtmlString.Append(">");
                configHtmlString.Append("</td>");
                configHtmlString.Append("</tr>");
                if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
                {
                    configHtmlString.Append("<tr>\n");
                    configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                    configHtmlString.Append("Blocked customers to ERP:");
                    configHtmlString.Append("</td>\n");
                    configHtmlString.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                    configHtmlString.Append("<input type='checkbox' name='blockedcustomertoerp'");
                    if (((int)tmpFlags & (int)CreditControl.BlockedCustomersToErp) == (int)CreditControl.BlockedCustomersToErp)
                    {
                        configHtmlString.Append(" checked");
                    }
                    configHtmlString.Append(">");
                    configHtmlString.Append("</td>");
                    configHtmlString.Append("</tr>");
                }
                //--Save button
                configHtmlString.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                configHtmlString.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                configHtmlString.Append("</td></tr>");
                cntBody.Text = configHtmlString.ToString();
            }
        }
        #endregion


        #region RunSearchDetails
        /// <summary>
        /// Search form: like the freight form for name and title, with a read-only flag that blocks
        /// edits.
        /// </summary>
        private void RunSearchDetails()
        {
            Search search = null;
            if (!string.IsNullOrEmpty(m_itemGuid))
            {
                try
                {
                    search = Domain.Configuration.GetObjectByGuid(m_itemGuid) as Search;
                }
                catch
                {
                    search = null;
                }
            }
            if (search == null && !string.IsNullOrEmpty(m_itemSelected))
            {
                try
                {
                    search = Domain.Configuration.Searches[m_itemSelected] as Search;
                }
                catch
                {
                    search = null;
                }
            }
            m_detailsTableClass = "detailsframe";
            m_detailsTitle = "Search";
            StringBuilder html = null;
            if (m_action == "save")
            {
                bool newSearch = false;
                string value = Request.Params.Get("name");
                if (search == null && !string.IsNullOrEmpty(value))
                {
                    m_newObject = true;
                    if (DataValidation.IsName(value))
                    {
                        search = new Search(Server.HtmlEncode(value));
                        if (Domain.Configuration.Searches.Contains(search))
                        {
                            m_actionError = "A search with this name already exists.";
                        }
                        else
                        {
                            Domain.Configuration.Searches.Add(search);
                            newSearch = true;
                        }
                    }
                    else
                    {
                        m_actionError = "Save failed, the name contains restricted characters.";
                        search = new Search(value);
                    }
                }
                // A search marked ReadOnly takes no field changes and is not persisted; the search
                // field box is drawn with the same flag.
                if (search != null && !search.ReadOnly && m_actionError.Length == 0)
                {
                    value = Request.Params.Get("enabled");
                    if (value != null && value == "on")
                    {
                        search.Enabled = true;
                    }
                    else
                    {
                        search.Enabled = false;
                    }
                    value = Request.Params.Get("searchfield");
                    // The ERP field is taken only when non-empty and accepted by IsHtmlSafe.
                    if (!string.IsNullOrEmpty(value) && DataValidation.IsHtmlSafe(value))
                    {
                        if (!DataValidation.IsHtmlSafe(value))
                        {
                            m_actionError += "The search field cannot contain the characters < >. ";
                        }
                        else
                        {
                            search.SearchField = value;
                        }
                    }
                    if (search.Title == null)
                    {
                        search.Title = new Text("Title");
                    }
                    BuildControl.SaveTextValues("title", search.Title);
                    if (m_actionError.Length == 0)
                    {
                        Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
                        m_actionInfo = "The changes are saved.";
                        // A new search ends the response with the reload script; Response.End
                        // throws ThreadAbortException, so the rest of the method does not run.
                        if (newSearch)
                        {
                            Response.Clear();
                            Response.Write(BuildJScript.ReloadParentList(search.Guid));
                            Response.End();
                        }
                    }
                }
                else if (search == null)
                {
                    m_actionError = "Save failed, no object found.";
                }
            }
            else if (m_action == "new")
            {
                search = new Search();
                search.Name = "";
                m_newObject = true;
            }
            if (search != null)
            {
                html = new StringBuilder();
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Enabled");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append("<input type=\"checkbox\" id=\"enabled\" name=\"enabled\" value=\"on\"");
                if (search.Enabled)
                {
                    html.Append(" checked=\"true\"");
                }
                html.Append(">");
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Name");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)
                {
                    html.Append(BuildControl.InputBoxRO("name", ""));
                }
                else
                {
                    html.Append(BuildControl.InputBoxRO("name", Server.HtmlDecode(search.Name)));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("Title");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                if (m_newObject)// Renders a set of textarea elements for entering texts valid for different cultures
                {
                    html.Append(BuildControl.TextValues("title", search.Title, true));
                }
                else
                {
                    if (search.Title == null)
                    {
                        search.Title = new Text("Title");
                    }
                    html.Append(BuildControl.TextValues("title", search.Title));
                }
                html.Append("</td>");
                html.Append("</tr>");
                html.Append("<tr>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol1Width + "'>");
                html.Append("ERP-field");
                html.Append("</td>\n");
                html.Append("<td height='" + c_detailsRowHeight + "' width='" + c_detailsCol2Width + "'>");
                html.Append(BuildControl.InputBox("searchfield", search.SearchField, search.ReadOnly));
                html.Append("</td>");
                html.Append("</tr>");
                html.AppendFormat("<tr><td /><td align=\"left\" height=\"{0}\">", c_detailsRowHeight);
                html.Append(BuildControl.SaveButton("SaveButton", "Save", "JavaScript:ActionSave();"));
                html.Append("</td></tr>");
                cntBody.Text = html.ToString();
            }
            else
            {
                cntBody.Text = "No search specified, or the specified search element does not exist";
            }
        }

        #endregion


        /// <summary>
        /// Entry point: checks the logged-on user, copies request values into fields, and
        /// dispatches to one form.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs before any request value is read or any configuration object is touched.
            BuildHtmlElement.ValidateLoggedOnUser();

            // Each request value only replaces the field's empty default when it is non-empty.
            string tmpetLoad = Request.Params.Get("load");
            if (!string.IsNullOrEmpty(tmpetLoad))
            {
                m_loadDetails = tmpetLoad;
            }
            string tmpAction = Request.Params.Get("action");
            if (!string.IsNullOrEmpty(tmpAction))
            {
                m_action = tmpAction;
            }
            string tmpItemGuid = Request.Params.Get("itemguid");
            if (!string.IsNullOrEmpty(tmpItemGuid))
            {
                m_itemGuid = tmpItemGuid;
            }
            string tmpItemSelected = Request.Params.Get("itemselected");
            if (!string.IsNullOrEmpty(tmpItemSelected))
            {
                m_itemSelected = tmpItemSelected;
            }
            if (m_loadDetails.Length > 0)
            {
                // Dispatch ignores case. Example: load=ColorDetails and load=colordetails both run
                // RunColorDetails, and any value not listed runs RunNoDetails.
                switch (m_loadDetails.ToLower())
                {
                    case "colordetails":
                        {
                            RunColorDetails();
                            break;
                        }
                    case "creditcontrolconfigdetails":
                        {
                            RunCreditControlConfigDetails();
                            break;
                        }
                    case "designdetails":
                        {
                            RunDesignDetails();
                            break;
                        }
                    case "docgroupdetails":
                        {
                            RunDocGroupDetails();
                            break;
                        }
                    case "erpfilepath":
                        {
                            RunERPFilePath();
                            break;
                        }
                    case "freightdetails":
                        {
                            RunFreightDetails();
                            break;
                        }
                    case "imagedetails":
                        {
                            RunImageDetails();
                            break;
                        }
                    case "importprofiledetails":
                        {
                            RunImportProfileDetails();
                            break;
                        }
                    case "menudetails":
                        {
                            RunMenuDetails();
                            break;
                        }
                    case "menuitemdetails":
                        {
                            RunMenuItemDetails();
                            break;
                        }
                    case "moduledetails":
                        {
                            RunModuleDetails();
                            break;
                        }
                    case "productgroupdetails":
                        {
                            RunProductGroupDetails();
                            break;
                        }
                    case "sitelanguages":
                        {
                            RunSiteLanguages();
                            break;
                        }
                    case "textdetails":
                        {
                            RunTextDetails();
                            break;
                        }
                    case "userdetails":
                        {
                            RunUserDetails();
                            break;
                        }
                    case "usergroupdetails":
                        {
                            RunUserGroupDetails();
                            break;
                        }
                    case "vbusinessconfigdetails":
                        {
                            RunVBusinessConfigDetails();
                            break;
                        }
                    case "webattributedetails":
                        {
                            RunWebAttributeDetails();
                            break;
                        }
                    case "includemoduledetails":
                        {
                            RunIncludeModuleDetails();
                            break;
                        }
                    case "webattributelist":
                        {
                            RunWebAttributeList();
                            break;
                        }
                    case "searchdetails":
                        {
                            RunSearchDetails();
                            break;
                        }
                    default:
                        {
                            RunNoDetails();
                            break;
                        }
                }
            }
            else
            {
                RunNoDetails();
            }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the page ID is set before the base
        /// initialisation.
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
    }
}

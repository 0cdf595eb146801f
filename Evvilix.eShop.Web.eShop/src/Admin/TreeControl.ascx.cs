/*
 * Builds the admin module tree as a stream of JavaScript zm.add lines and keeps, for every line,
 * the configuration object it stands for, so that a later request can find which node was clicked.
 * _BuildTree resolves one module from the session, the page and the user's design, writes its root
 * line, then calls _BuildSubMenus once per group folder; that method uses _AddMenuItems for nested
 * menu items and recurses into included modules. Every line goes through _AddTreeItem, which fills
 * three parallel lists holding the script line, the object and the numeric id. Node ids come from
 * the shared m_menuIndex counter in build order, and each id is compared with the openTree request
 * value during the build to set m_clickedObject. GetClickedObject runs a silent build when nothing
 * is cached, and _OpenTree, run after a build, writes the script that opens the tree at a node
 * chosen by id, by GUID or by a prefix:name pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    /// Serves as the Module tree in the Admin System.
    /// </summary>
    public partial class TreeControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Group keys passed to _BuildSubMenus as mainfoldername; that method picks its branch by
        /// comparing the argument with these values.
        /// </summary>
        internal const string IMAGE = "Image";
        internal const string IMAGES = "Images";
        internal const string INCLUDEMODULES = "Included Modules";
        internal const string MENU = "Menu";
        internal const string MENUITEM = "MenuItem";
        internal const string MENUS = "Menus";
        internal const string MODULE = "Module";
        internal const string MODULEIMPLEMENTATION = "Template";
        internal const string MODULEIMPLEMENTATIONS = "Templates";
        internal const string PROPERTIES = "Properties";
        internal const string PROPERTY = "Property";
        internal const string STYLEITEM = "Style";
        internal const string STYLESHEET = "Stylesheet";
        internal const string STYLESHEETS = "Stylesheets";
        internal const string TEXT = "Text";
        internal const string TEXTS = "Texts";
        internal const string WEBATTRIBUTE = "Webattribute";
        internal const string WEBATTRIBUTES = "Webattributes";
        /// <summary>
        /// Nesting limit for Included Modules. _BuildTree's call runs at depth 1, and a listed
        /// module's own included modules are added only while depth is below this value. With 2,
        /// the tree shows the root module's included modules and their included modules, and stops
        /// there.
        /// </summary>
        private const int INCLUDE_MODULES_DEPTH = 2;
        /// <summary>
        /// Parallel to m_treeScript and m_treeItems: the node id parsed from each script line, or
        /// -1 when parsing failed. _OpenTree uses it to turn a GUID match into an id.
        /// </summary>
        private readonly List<int> m_treeId = new List<int>();
        /// <summary>
        /// Configuration object behind each tree line, at the same index as m_treeScript. It is
        /// null for placeholder lines such as NULLINPAR, and it is stored in session as
        /// ObjectsData.
        /// </summary>
        private readonly List<object> m_treeItems = new List<object>();
        /// <summary>
        /// Every script line added in this build, in order. It is stored in session as
        /// ScriptTreeData and scanned by the visual edit lookup and by the prefix search in
        /// _OpenTree.
        /// </summary>
        private readonly List<string> m_treeScript = new List<string>();
        /// <summary>
        /// Object whose node id equals the openTree request value, or the one found by GUID or by
        /// prefix search. It is reset at the start of each _BuildTree.
        /// </summary>
        private object m_clickedObject;
        /// <summary>
        /// Counter that hands out node ids; each allocation increments it first, so ids rise in
        /// build order. It starts at zero for each control instance and _BuildTree does not reset
        /// it, so a second build on the same instance continues the numbering.
        /// </summary>
        private long m_menuIndex;
        /// <summary>
        /// Id text taken from the script line of the node matched in visual edit mode. When it is
        /// set, _OpenTree opens that node and does not read request values.
        /// </summary>
        private string m_openTree;
        /// <summary>
        /// When false, _AddTreeItem and _OpenTree only record state and write nothing.
        /// GetClickedObject sets it to false for its silent build.
        /// </summary>
        private bool m_responseWrite = true;
        /// <summary>
        /// Link of the node matched in visual edit mode, with its JavaScript: prefix removed.
        /// _OpenTree writes it right after the openTo call.
        /// </summary>
        private string m_navigateLeftSide = "";

        /// <summary>
        /// ResponseWrite controls if Java Script to build tree shall be written
        /// to Response. The TreeControl caches the data for clicked objects
        /// and the generall tree build. When the clicked object has been resolved
        /// based on querystrings from coming requests, ResponseWrite is not needed anymore
        /// can be used to speed up code and reduce size of response.
        /// </summary>
        public bool ResponseWrite
        {
            get
            {
                return m_responseWrite;
            }
            // No code in this class sets the flag back to true, so turning it off affects every
            // later call on the same instance.
            set
            {
                m_responseWrite = value;
            }
        }

        /// <summary>
        /// Does no load-time work; the tree is built only when a caller invokes _BuildTree or
        /// GetClickedObject.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds submenus for objects group (Stylesheets is a group).
        /// </summary>
        protected void _BuildSubMenus(string reqpath, string mainfoldername, SmartCollection arr, long parent, long currentIndex, int depth = 1)
        {
            // Adds one group folder under parent and then one child line per element. reqpath is
            // the link prefix for lines that post back an id, and it is completed with
            // &openTree=<id>&type=<kind> and a closing quote and parenthesis. In the Images,
            // Templates, Properties and Menus branches index1 is the folder id and index1sub the
            // element id; the other branches swap the two names. A null arr yields a single
            // NULLINPAR child. depth only limits the Included Modules recursion.
            long index1;

            #region  List and handle Images
            if (mainfoldername == IMAGES)
            {
                //
                //				<global.Images>
                //					<Images>
                //						<imageitem>
                //						</imageitem>
                //					</Images>
                //				</global.Images>
                //
                m_menuIndex++;
                index1 = m_menuIndex;

                // On a fresh instance the root line takes id 1, _BuildTree's own increment uses up
                // 2, and this folder gets id 3 with parent 1, linking back with
                // &openTree=3&type=Images.
                _AddTreeItem("zm.add(" + index1 + "," + parent + ",'Images',\"" + reqpath + "&openTree=" + index1 + "&type=Images');\",'Images');\n", arr);
                try
                {
                    long openTree;

                    // TryParse leaves a missing or non-numeric openTree value, such as the
                    // prefix:name form, unmatched instead of throwing.
                    if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                    {
                        m_clickedObject = arr;
                    }
                }
                catch
                {
                }

                // The first element id is reserved before the loop, and after each element the
                // counter moves on so the next element gets a fresh id. One reserved id is left
                // unused after the last element.
                m_menuIndex++;
                long index1sub;
                index1sub = m_menuIndex;
                // A null collection yields one NULLINPAR placeholder child with no link and no
                // object.
                if (arr == null)
                {
                    _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                }
                else
                {
                    // Images are ordered by SortOrder and then by Name, so their ids follow that
                    // order and not storage order. The LINQ ordering does not reorder the
                    // collection itself.
                    foreach (Image image in
                        ((ImageCollection)arr).Cast<Image>().OrderBy(x => x.SortOrder).ThenBy(x => x.Name))
                    {
                        if (image != null)
                        {
                            // Image lines link straight to the image details page by GUID and do
                            // not post back an openTree id.
                            _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'" + image.Name + "'," + "\"JavaScript:parent.navigateDetails('Details.aspx?load=imagedetails&itemguid=" + image.Guid + "');\",'" + image.Name + "');\n", image);
                            try
                            {
                                long openTree;

                                if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                                {
                                    m_clickedObject = image;
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NOIMAGE',null,'NOIMAGE');\n", null);
                        }

                        m_menuIndex++;
                        index1sub = m_menuIndex;
                    }
                }
            }
                #endregion
            #region  List and handle Included Modules
            else
                if (mainfoldername == INCLUDEMODULES)
                {
                    // Module lines in this group open the module details page by GUID, while the
                    // folder line opens the include-module details of the collection.
                    string link = "JavaScript:parent.navigateDetails('Details.aspx?load=moduledetails&itemguid=";
                    m_menuIndex++;
                    long index1sub = m_menuIndex;

                    var im = (IncludeModuleCollection)arr;
                    // Here index1sub is the folder id, and each module line uses index1 with
                    // index1sub as its parent.
                    _AddTreeItem("zm.add(" + index1sub + "," + parent + ",'" + "Included Modules" + "'," + "\"JavaScript:parent.navigateDetails('Details.aspx?load=includemoduledetails&itemguid=" + im.Guid + "');\",'Included Modules');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }

                    m_menuIndex++;
                    index1 = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        foreach (IncludeModule module in arr)
                        {
                            if (module != null)
                            {
                                string strName = module.Module;
                                // The entry only names its module, so the Module object is looked
                                // up by that name in the configuration.
                                var m = (Module)Domain.Configuration.Modules[strName];
                                // Modules missing from the configuration, or whose name begins
                                // with Admin_, get no line. The id reserved for them is still used
                                // up by the increment at the end of the pass.
                                if (m != null && m.Name.IndexOf("Admin_") != 0)
                                {
                                    _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'" + strName + "'," + "\"" + link + m.Guid + "');\",'" + strName + "');\n", m);
                                    try
                                    {
                                        long openTree;

                                        if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                                        {
                                            // A match stores the Module from the configuration,
                                            // not the IncludeModule entry that names it.
                                            m_clickedObject = m;
                                        }

                                    }
                                    catch
                                    {
                                    }

                                    // Each non-empty group of the included module becomes a
                                    // sub-folder under the module line, in the same order
                                    // _BuildTree uses for the root. Unlike at the root, Images,
                                    // Webattributes and Templates are skipped here when they are
                                    // empty.
                                    if (m.Images.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, IMAGES, m.Images, index1, index);
                                    }
                                    if (m.Menus.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, MENUS, m.Menus, index1, index);
                                    }
                                    if (m.Props.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, PROPERTIES, m.Props, index1, index);
                                    }
                                    if (m.StyleSheets.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, STYLESHEETS, m.StyleSheets, index1, index);
                                    }
                                    if (m.Texts.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, TEXTS, m.Texts, index1, index);
                                    }

                                    if (m.WebAttributes.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, WEBATTRIBUTES, m.WebAttributes, index1, index);
                                    }
                                    if (m.Implementations.Count > 0)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        _BuildSubMenus(reqpath, MODULEIMPLEMENTATIONS, m.Implementations, index1, index);
                                    }
                                    // Let's build three levels in tree, recursion shall not be allowed...
                                    if (m.IncludeModules.Count > 0 && depth < INCLUDE_MODULES_DEPTH)
                                    {
                                        m_menuIndex++;
                                        long index = m_menuIndex;
                                        // Passing depth + 1 bounds the recursion, so modules that
                                        // include each other cannot nest past
                                        // INCLUDE_MODULES_DEPTH.
                                        _BuildSubMenus(reqpath, INCLUDEMODULES, m.IncludeModules, index1, index, depth + 1);
                                    }
                                }
                            }
                            else
                            {
                                // A null entry gets a NOELEMENTS placeholder line with no link.
                                _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NOELEMENTS',null,'NOELEMENTS');\n", null);
                            }
                            m_menuIndex++;
                            index1 = m_menuIndex;
                        }
                    }
                }
                #endregion
            #region  List and handle Templates
            else
                if (mainfoldername == MODULEIMPLEMENTATIONS)
                {
                    //
                    //				<Templates>
                    //					<Template>
                    //					</Template>
                    //				</Templates>
                    //
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    // The Templates folder and each template line post back with their own id and
                    // a type value, so the clicked template is resolved through openTree on the
                    // next request.
                    _AddTreeItem("zm.add(" + index1 + "," + parent + ",'Templates',\"" + reqpath + "&openTree=" + index1 + "&type=Templates');\",'Templates');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }
                    m_menuIndex++;
                    long index1sub;
                    index1sub = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        foreach (ModuleImplementation imp in (ModuleImplementationCollection)arr)
                        {
                            if (imp != null)
                            {
                                // A template with neither culture nor design is shown as name-()
                                // with a '(no culture)' title. Otherwise both values are joined by
                                // ^, so file x with culture en and design d is shown as x-(en^d).
                                if (imp.Culture == null && imp.Design == null)
                                {
                                    _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'" + imp.FileName + "-()',\"" + reqpath + "&openTree=" + index1sub + "&type=Template');\",'" + imp.FileName + "-(no culture)');\n", imp);
                                }
                                else
                                {
                                    _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'" + imp.FileName + "-(" + imp.Culture + "^" + imp.Design + ")',\"" + reqpath + "&openTree=" + index1sub + "&type=Template');\",'" + imp.FileName + "-(" + imp.Culture + "^" + imp.Design + ")');\n", imp);
                                }
                                try
                                {
                                    long openTree;

                                    if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                                    {
                                        m_clickedObject = imp;
                                    }

                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NOELEMENTS',null,'NOELEMENTS');\n", null);
                            }

                            m_menuIndex++;
                            index1sub = m_menuIndex;
                        }
                    }
                }
                #endregion
            #region  List and handle Webattributes
            else
                if (mainfoldername == WEBATTRIBUTES)
                {
                    //
                    //				<global.Webattributes>
                    //					<Webattributes>
                    //						<WebAttributeitem>
                    //						</WebAttributeitem>
                    //					</Webattributes>
                    //				</global.Webattributes>
                    //
                    string link = "JavaScript:parent.navigateDetails('Details.aspx?load=webattributedetails&itemguid=";
                    var wac = (WebAttributeCollection)arr;
                    m_menuIndex++;
                    long index1sub = m_menuIndex;
                    // This folder opens the web attribute list by the collection's GUID and does
                    // not post back an openTree id.
                    _AddTreeItem("zm.add(" + index1sub + "," + parent + ",'" + "Webattributes" + "'," + "\"JavaScript:parent.navigateDetails('Details.aspx?load=webattributelist&itemguid=" + wac.Guid + "');\",'Webattributes');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        // Add only enabled WebAttributes
                        var wattrs = new ArrayList();

                        // Enabled attributes are copied to a separate list and sorted with
                        // WebAttributeComparer. Disabled ones get no line and no id, and the
                        // collection keeps its own order.
                        foreach (WebAttribute attr in wac)
                        {
                            if (attr.Enabled)
                            {
                                wattrs.Add(attr);
                            }
                        }
                        wattrs.Sort(new WebAttributeComparer());

                        foreach (WebAttribute attr in wattrs)
                        {
                            if (attr != null)
                            {
                                _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'" + attr.Name + "'," + "\"" + link + attr.Guid + "');\",'" + attr.Name + "');\n", attr);
                                try
                                {
                                    long openTree;

                                    // Attribute ids are handed out in sorted order, so the id of a
                                    // given attribute changes when other attributes are enabled or
                                    // disabled.
                                    if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                                    {
                                        m_clickedObject = attr;
                                    }

                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NOWEBATTRIBUTES',null,'NOWEBATTRIBUTES');\n", null);
                            }
                            m_menuIndex++;
                            index1 = m_menuIndex;
                        }
                    }
                }
                #endregion
            #region  List and handle Texts
            else
                if (mainfoldername == TEXTS)
                {
                    //
                    //				<global.Texts>
                    //					<Texts>
                    //						<Textitem>
                    //						</Textitem>
                    //					</Textes>
                    //				</global.Texts>
                    //
                    string link = "JavaScript:parent.navigateDetails('Details.aspx?load=textdetails&itemguid=";
                    m_menuIndex++;
                    long index1sub = m_menuIndex;
                    // The Texts folder posts back with type=Texts, while each text line below
                    // opens the text details page by GUID.
                    _AddTreeItem("zm.add(" + index1sub + "," + parent + ",'Texts',\"" + reqpath + "&openTree=" + index1sub + "&type=Texts');\",'Texts');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        // Texts keep their collection order, each on one line under the folder.
                        foreach (Text text in (TextCollection)arr)
                        {
                            if (text != null)
                            {
                                _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'" + text.Name + "'," + "\"" + link + text.Guid + "');\",'" + text.Name + "');\n", text);
                                try
                                {
                                    long openTree;

                                    if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                                    {
                                        m_clickedObject = text;
                                    }

                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NOWEBATTRIBUTES',null,'NOWEBATTRIBUTES');\n", null);
                            }
                            m_menuIndex++;
                            index1 = m_menuIndex;
                        }
                    }
                }
                #endregion
            #region  List and handle Stylesheets
            else
                if (mainfoldername == STYLESHEETS)
                {
                    //
                    //				<Stylesheets>
                    //					<Stylesheet>
                    //						<Styles>
                    //						</Styles>
                    //					</Stylesheet>
                    //				</Stylesheets>
                    //
                    m_menuIndex++;
                    long index1sub = m_menuIndex;
                    _AddTreeItem("zm.add(" + index1sub + "," + parent + ",'Stylesheets',\"" + reqpath + "&openTree=" + index1sub + "&type=Stylesheets');\",'Stylesheets');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {

                        // A non-null arr that is not a StyleSheetCollection adds no children
                        // beneath the folder.
                        var ssc = arr as StyleSheetCollection;
                        if (ssc != null)
                            foreach (StyleSheet style in ssc)
                            {
                                if (style != null)
                                {
                                    // Stylesheet lines post back with type=Stylesheet, and their
                                    // Style entries follow directly, each as a child of the
                                    // stylesheet line.
                                    _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'" + style.Name + "'," + "\"" + reqpath + "&openTree=" + index1 + "&type=Stylesheet');\",'" + style.Name + "');\n", style);
                                    try
                                    {
                                        long openTree;

                                        if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                                        {
                                            m_clickedObject = style;
                                        }

                                    }
                                    catch
                                    {
                                    }
                                    // Style ids are reserved from the same counter before the
                                    // styles loop, so the next stylesheet takes an id above them.
                                    // For example, stylesheet 10 with two styles gets styles 11
                                    // and 12, and the next stylesheet gets 14.
                                    m_menuIndex++;
                                    long subsub = m_menuIndex;
                                    foreach (Style subStyle in style.Styles)
                                    {
                                        _AddTreeItem("zm.add(" + subsub + "," + index1 + ",'" + subStyle.Name + "'," + "\"" + reqpath + "&openTree=" + subsub + "&type=Style');\",'" + subStyle.Name + "');\n", subStyle);
                                        try
                                        {
                                            long openTree;

                                            if (long.TryParse(Request["openTree"], out openTree) && subsub == openTree)
                                            {
                                                m_clickedObject = subStyle;
                                            }

                                        }
                                        catch
                                        {
                                        }
                                        m_menuIndex++;
                                        subsub = m_menuIndex;
                                    }
                                }
                                else
                                {
                                    _AddTreeItem("zm.add(" + index1 + "," + index1sub + ",'NOSTYLESHEETS',null,'NOSTYLESHEETS');\n", null);
                                }
                                m_menuIndex++;
                                index1 = m_menuIndex;
                            }
                    }
                }
                #endregion
            #region  List and handle Properties
            else
                if (mainfoldername == PROPERTIES)
                {
                    //
                    //				<Properties>
                    //					<Property>
                    //					</Property>
                    //				</Properties>
                    //
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    // The Properties folder and each property line post back with their id and a
                    // type value, so a clicked property is resolved from openTree.
                    _AddTreeItem("zm.add(" + index1 + "," + parent + ",'Properties',\"" + reqpath + "&openTree=" + index1 + "&type=Properties');\",'Properties');\n", arr);
                    try
                    {
                        long openTree;

                        if (long.TryParse(Request["openTree"], out openTree) && index1 == openTree)
                        {
                            m_clickedObject = arr;
                        }

                    }
                    catch
                    {
                    }
                    m_menuIndex++;
                    long index1sub;
                    index1sub = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        foreach (Evvilix.Sys.Lib.Xml.Property prop in (PropertyCollection)arr)
                        {
                            if (prop != null)
                            {
                                _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'" + prop.Name + "',\"" + reqpath + "&openTree=" + index1sub + "&type=Property');\",'" + prop.Name + "');\n", prop);
                                try
                                {
                                    long openTree;

                                    if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                                    {
                                        m_clickedObject = prop;
                                    }

                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NOPROPERTIES',null,'NOPROPERTIES');\n", null);
                            }

                            m_menuIndex++;
                            index1sub = m_menuIndex;
                        }
                    }
                }
                #endregion
            #region  List and handle Menus
            else
                if (mainfoldername == MENUS)
                {
                    //
                    //				<global.Menus>
                    //					<Menus>
                    //						<Menuitem> Top
                    //							<Menuitem>
                    //								<Menuitem>
                    //								</Menuitem>
                    //							</Menuitem>
                    //							<Menuitem>
                    //							</Menuitem>
                    //							<Menuitem>
                    //							</Menuitem>
                    //						<Menuitem>
                    //					</Menus>
                    //				</global.Menus>
                    //
                    m_menuIndex++;
                    index1 = m_menuIndex;
                    // The Menus folder link carries the openTree id but no type value.
                    _AddTreeItem("zm.add(" + index1 + "," + parent + ",'Menus',\"" + reqpath + "&openTree=" + index1 + "');\",'Menus');\n", arr);
                    m_menuIndex++;
                    long index1sub = m_menuIndex;
                    if (arr == null)
                    {
                        _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NULLINPAR',null,'NULLINPAR');\n", null);
                    }
                    else
                    {
                        foreach (Menu menu in (MenuCollection)arr)
                        {
                            if (menu != null)
                            {
                                _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'" + menu.Name + "'," + "\"JavaScript:parent.navigateDetails('Details.aspx?load=menudetails&itemguid=" + menu.Guid + "');\",'" + menu.Name + "');\n", menu);
                                try
                                {
                                    long openTree;

                                    if (long.TryParse(Request["openTree"], out openTree) && index1sub == openTree)
                                    {
                                        m_clickedObject = menu;
                                    }

                                }
                                catch
                                {
                                }
                                m_menuIndex++;

                                // Items hang under the menu line. Each top-level item of RootItem
                                // gets a fresh id only after the previous item's whole subtree has
                                // taken its ids.
                                long subsubtop = m_menuIndex;
                                // Loop through all root menu items and get all menuitems recursively.
                                foreach (MenuItem mitem in menu.RootItem.Children)
                                {
                                    // The item gets the menu line's id as parent and the reserved
                                    // id as its own. The increment after the call moves the
                                    // counter past the whole subtree.
                                    _AddMenuItems(index1sub, subsubtop, mitem, reqpath);
                                    m_menuIndex++;
                                    subsubtop = m_menuIndex;
                                }

                            }
                            else
                            {
                                _AddTreeItem("zm.add(" + index1sub + "," + index1 + ",'NOPROPERTIES',null,'NOPROPERTIES');\n", null);
                            }

                            m_menuIndex++;
                            index1sub = m_menuIndex;
                        }
                    }
                }
                #endregion
        }

        /// <summary>
        /// Adds one menu item line with id subsub under parentIndex, then recurses depth-first
        /// through its children, each parented to subsub. A null item adds nothing. Ids rise in
        /// depth-first order but skip values: item 20 with children A and B, where A has one leaf
        /// child, gives A 21, A's child 22 and B 25.
        /// </summary>
        private void _AddMenuItems(long parentIndex, long subsub, MenuItem mnu, string reqpath)
        {
            // we get all sub menu items from recursive calls...
            if (mnu != null)
            {
                _AddTreeItem("zm.add(" + subsub + "," + parentIndex + ",'" + mnu.Name + "'," + "\"JavaScript:parent.navigateDetails('Details.aspx?load=menuitemdetails&itemguid=" + mnu.Guid + "');\",'" + mnu.Name + "');\n", mnu);
                try
                {
                    long openTree;

                    // The openTree value is compared with this item's id just as it is for folder
                    // elements, so nested menu items can be the clicked object.
                    if (long.TryParse(Request["openTree"], out openTree) && subsub == openTree)
                    {
                        m_clickedObject = mnu;
                    }

                }
                catch
                { }
                m_menuIndex++;
                // Add all sub items...
                long subSub2 = m_menuIndex;
                // Children may be null, in which case the item is a leaf.
                if (mnu.Children != null)
                {
                    foreach (MenuItem child in mnu.Children)
                    {
                        _AddMenuItems(subsub, subSub2, child, reqpath);
                        m_menuIndex++;
                        subSub2 = m_menuIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree for one module. It first clears the clicked object and the three
        /// parallel lists, then picks the module: the enabled include module of the session's page
        /// for the user's design, or else the module named in the session.
        /// </summary>
        public void _BuildTree(bool refresh)
        {
            m_clickedObject = null;
            m_treeScript.Clear();
            m_treeItems.Clear();
            m_treeId.Clear();
            IncludeModule im = null;
            eShopConfiguration config = Domain.Configuration;
            if (config != null)
            {
                Site site = Domain.Site;
                if (site != null)
                {
                    // When Session["Page"] is missing or is not a string, no page is checked and
                    // the module falls back to Session["module"] below.
                    if (Session["Page"] is string)
                    {
                        var page = (Page)site.Pages[Session["Page"].ToString()];
                        if (page != null)
                        {
                            if (page.IncludeModules != null && page.IncludeModules.Count > 0)
                            {
                                // When this yields null, the module is taken from
                                // Session["module"] below.
                                im = page.IncludeModules.GetEnabledIncludeModuleForDesign(Domain.MainClass.Library.eShopSession.User.Design);
                            }
                            else
                            {
                                // These messages are written as document.write calls even when
                                // ResponseWrite is false. They end the build with empty lists and
                                // nothing stored in session.
                                Response.Write("document.write('<B>No modules registrered</B>');");
                                return;
                            }
                        }
                        else
                        {
                            Response.Write("document.write('<B>No page registered</B>');");
                            return;
                        }
                    }
                }
                else
                {
                    // This branch is reached when the site is null, whatever its message text
                    // says.
                    Response.Write("document.write('<B>No config registered</B>');");
                    return;
                }
            }
            Module module = null;
            string modStr = "";
            if (im == null)
            {
                modStr = Session["module"] as string;
                if (modStr != null && config != null)
                {
                    module = config.Modules[modStr] as Module;
                }
            }
            else
            {
                modStr = im.Module;
                // config is non-null here, because im is only set inside the config check.
                module = config.Modules[modStr] as Module;
            }

            if (module != null)
            {
                //Visual edit mode
                if (Main.VisualEditMode)
                {
                    // In visual edit mode, a module named in Session["module"] replaces the chosen
                    // module when the configuration holds it.
                    var veModStr = Session["module"] as string;
                    var veModule = veModStr != null ? config.Modules[veModStr] as Module : null;
                    if (veModule != null)
                    {
                        modStr = veModStr;
                        module = veModule;
                    }
                }

                // Links that post back use this prefix. _BuildSubMenus appends
                // &openTree=<id>&type=<kind>'); so each link becomes a complete navigateDetails
                // call, for example
                // ...load=productgroups&action=itemclicked&openTree=3&type=Images').
                string productGroupsLoadDetailsLink = Domain.GetApplicationPath("/admin/SUP_LoadDetails.aspx?load=productgroups");
                string productGroupsLink = "JavaScript:parent.navigateDetails('" + productGroupsLoadDetailsLink + "&action=itemclicked";
                string link = "JavaScript:parent.navigateDetails('Details.aspx?load=moduledetails&itemguid=";

                m_menuIndex++;
                long index1 = m_menuIndex;
                // The root line has parent 0 and starts with a newline. _AddTreeItem still finds
                // its id, because it searches for zm.add( and does not read from the start of the
                // string.
                _AddTreeItem("\nzm.add(" + index1 + "," + 0 + ",'" + modStr + "',\"" + link + module.Guid + "');\",'" + modStr + "');\n", module);
                try
                {
                    // Unlike _BuildSubMenus, this uses long.Parse, and the empty catch absorbs
                    // non-numeric values such as prefix:name.
                    object tmpVal = Request["openTree"];

                    if (tmpVal != null)
                    {
                        long openTree = long.Parse(tmpVal.ToString());
                        if (index1 == openTree)
                        {
                            m_clickedObject = module;
                        }
                    }

                }
                catch
                {
                }
                // allowAll is true, so the Images, Webattributes and Templates folders are always
                // built, even from empty collections. The other groups appear only when they have
                // entries.
                bool allowAll = true;

                // Folders are built in this fixed order and ids follow it. Reordering these calls
                // changes which node a saved openTree value points to.
                if (allowAll || module.Images.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, IMAGES, module.Images, index1, index);
                }
                if (module.Menus.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, MENUS, module.Menus, index1, index);
                }
                if (module.Props.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, PROPERTIES, module.Props, index1, index);
                }
                if (module.StyleSheets.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, STYLESHEETS, module.StyleSheets, index1, index);
                }

                if (module.Texts.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, TEXTS, module.Texts, index1, index);
                }

                if (allowAll || module.WebAttributes.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, WEBATTRIBUTES,
                                   module.WebAttributes, index1, index);
                }

                if (allowAll || module.Implementations.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, MODULEIMPLEMENTATIONS, module.Implementations,
                                   index1, index);
                }
                // Included modules start at the default depth of 1.
                if (module.IncludeModules.Count > 0)
                {
                    m_menuIndex++;
                    long index = m_menuIndex;
                    _BuildSubMenus(productGroupsLink, INCLUDEMODULES, module.IncludeModules,
                                   index1, index);
                }

                // Save data in session if Files and Tree is used by other sections to find clicked object in module.

                if (m_clickedObject != null)
                {
                    // The module is saved only when an openTree match was found in this build.
                    Session["CurrentClickedModule"] = module;
                }

                Session["ScriptTreeData"] = m_treeScript;
                Session["ObjectsData"] = m_treeItems;

                // If module is in visual edit mode invoke click on generated result
                if (Main.VisualEditMode)
                {
                    // Session["type"] only has to be set. The match itself compares
                    // Session["guid"] with the Guid of each object that supports it.
                    var guidVe = Session["guid"] as string;
                    var guidVeType = Session["type"] as string;
                    if (guidVe != null && guidVeType != null)
                    {
                        // The loop does not stop at a match, so if several objects share the GUID,
                        // the last one sets m_openTree and the navigation link.
                        for (int i = 0; i < m_treeItems.Count; i++)
                        {
                            var guid = m_treeItems[i] as IGuidSupport;
                            if (guid != null && guid.Guid == guidVe)
                            {
                                m_clickedObject = guid;
                                string s = m_treeScript[i];
                                if (s != null)
                                {
                                    // From
                                    // zm.add(7,3,'Main',\"JavaScript:parent.navigateDetails('Details.aspx?load=menudetails&itemguid=g');\",'Main');
                                    // the id text is 7. The link, taken between the first and last
                                    // double quote and stripped of JavaScript:, is
                                    // parent.navigateDetails('Details.aspx?load=menudetails&itemguid=g');.
                                    int start = s.IndexOf("(");
                                    int end = s.IndexOf(",");
                                    string str = s.Substring(start + 1, end - start - 1);
                                    m_openTree = str;

                                    int start2 = s.IndexOf("\"");
                                    int end2 = s.LastIndexOf("\"");
                                    string str2 = s.Substring(start2 + 1, end2 - start2 - 1);
                                    str2 = str2.Replace("JavaScript:", "");

                                    // Once the session values are cleared, a later build no longer
                                    // re-selects this node unless they are set again.
                                    Session["guid"] = null;
                                    Session["type"] = null;
                                    m_navigateLeftSide = str2;
                                }
                            }
                        }
                        return;
                    }
                }
            }
            else
            {
                // Reached when no module could be resolved. The lists stay empty and nothing is
                // stored in session.
                Response.Write("document.write('<B>No modules for loged on user...</B>');");
            }
        }

        /// <summary>
        /// Returns the object cached by an earlier build on this instance. Otherwise it runs a
        /// build with ResponseWrite off and discards the buffered output that build wrote. It
        /// returns null when no node matched. ResponseWrite stays false afterwards.
        /// </summary>
        public object GetClickedObject()
        {
            if (m_clickedObject != null)
                return m_clickedObject;

            // Flushing first sends the output buffered so far, so the Clear after the build drops
            // only what the build wrote, such as its document.write status messages.
            Response.Flush();
            Response.BufferOutput = true;

            // Build tree, no response written.
            ResponseWrite = false;
            _BuildTree(false);

            Response.Clear();
            return m_clickedObject;
        }

        /// <summary>
        /// Writes script that opens the tree at one node, chosen in this order: the visual edit
        /// match from _BuildTree, then an opentreeguid request value, then openTree as a number or
        /// as prefix:name. The GUID path reads the lists of an earlier build on this instance,
        /// while the prefix path rebuilds when they are empty.
        /// </summary>
        public void _OpenTree()
        {
            if (m_openTree != null)
            {
                if (m_responseWrite)
                {
                    Response.Write("zm.openTo(" + m_openTree + ");");
                    Response.Write(m_navigateLeftSide);
                }
            }
            else
            {
                // The GUID is compared with objects that implement IGuidSupport, and the id
                // written comes from m_treeId at the same index. A line whose id failed to parse
                // therefore gives -1.
                object tmpVal = Request.Params.Get("opentreeguid");
                if (tmpVal != null && tmpVal.ToString().Trim().Length > 0)
                {
                    for (int i = 0; i < m_treeItems.Count; i++)
                    {
                        var guid = m_treeItems[i] as IGuidSupport;
                        if (guid != null && guid.Guid == (string)tmpVal)
                        {
                            int newOpenTree = m_treeId[i];
                            if (i > -1)
                            {
                                Response.Write("zm.openTo(" + newOpenTree + ");");
                                return;
                            }
                            else
                                Response.Write("alert('-1 hmmmm');");

                        }
                    }
                }
                tmpVal = Request["openTree"];
                if (tmpVal == null)
                    return;

                string toOpen = tmpVal.ToString();
                if (!string.IsNullOrEmpty(toOpen))
                {
                    int value = -1;
                    try
                    {
                        // int.Parse throws on the prefix:name form, which leaves value at -1 so
                        // the prefix search runs.
                        value = int.Parse(toOpen);
                    }
                    catch { }

                    if (value != -1)
                    {
                        Response.Write("zm.openTo(" + value + ");");
                    }
                    else
                    {
                        // The expected form is prefix:name, such as Menus:Main. Any other number
                        // of colon-separated parts writes an alert.
                        string[] sp = toOpen.Split(new char[] { ':' });
                        if (sp.Length == 2)
                        {
                            bool foundPrefix = false;
                            string thePrefix = "";
                            // The rebuild uses the current ResponseWrite, so when it is on, the
                            // whole tree script is written to the response again.
                            if (m_treeScript.Count == 0)
                            {
                                // Rebuild voiding anything written (static builder added to trace on rebuild for shared sites....
                                _BuildTree(true);
                            }

                            for (int i = 0; i < m_treeScript.Count; i++)
                            {
                                string s = m_treeScript[i];
                                // This is a substring scan. The first line containing the prefix
                                // text fixes thePrefix to that line's id. Later lines are tested
                                // for sp[1] while their parent id is thePrefix, and a line that is
                                // no such child resets the state.
                                if (foundPrefix || s.IndexOf(sp[0]) > -1)
                                {
                                    // With sp = Menus and Main, the line zm.add(5,1,'Menus',...)
                                    // contains Menus and sets thePrefix to 5. The next line,
                                    // zm.add(6,5,'Main',...), has ,5, at its first comma and
                                    // contains Main, so it matches with id 6.
                                    int start = s.IndexOf("(");
                                    int end = s.IndexOf(",");
                                    string str = s.Substring(start + 1, end - start - 1);

                                    if (start > -1 && end > -1 && !foundPrefix)
                                    {
                                        thePrefix = str;
                                    }
                                    else
                                        if (s.IndexOf("," + thePrefix + ",") == end)
                                        {
                                            if (s.IndexOf(sp[1]) > -1)
                                            {
                                                // The saved request path and query are rebuilt from
                                                // session and the openTree text is swapped for the
                                                // numeric id. For example, ...&openTree=Menus:Main
                                                // becomes ...&openTree=6, and the top window is sent
                                                // there.
                                                string currentRequest = Session["RequestPath"] + "?" + Session["QueryString"];
                                                currentRequest = Server.UrlDecode(currentRequest);
                                                tmpVal = Request["openTree"];
                                                string newRequest = currentRequest.Replace((string)tmpVal, str);
                                                // If the openTree text does not appear in the saved
                                                // URL, nothing changes, and the node is opened in
                                                // place instead of redirecting.
                                                if (newRequest != currentRequest)
                                                {
                                                    m_clickedObject = m_treeItems[i];
                                                    // In silent mode only m_clickedObject is set; break
                                                    // leaves the loop and the method ends without
                                                    // writing anything.
                                                    if (!m_responseWrite)
                                                        break;

                                                    Response.Write("window.top.location='" + System.Web.HttpUtility.JavaScriptStringEncode(newRequest) + "';");
                                                }
                                                else
                                                {
                                                    m_clickedObject = m_treeItems[i];
                                                    if (!m_responseWrite)
                                                        break;

                                                    Response.Write("zm.openTo(" + str + ");");
                                                }
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            foundPrefix = false;
                                            thePrefix = "";
                                            continue;
                                        }
                                    foundPrefix = true;
                                }
                            }
                        }
                        else
                        {
                            // Written whether or not ResponseWrite is on.
                            Response.Write("alert('error element not found');\n");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records one tree line. It writes the line when ResponseWrite is on, then appends the
        /// script, its object and its parsed id to the three parallel lists, so index i refers to
        /// the same node in each. The id is the text between zm.add( and the first comma, so
        /// zm.add(12,3,... gives 12.
        /// </summary>
        private void _AddTreeItem(string script, object obj)
        {
            if (m_responseWrite)
                Response.Write(script);

            m_treeScript.Add(script);
            m_treeItems.Add(obj);

            int startIndex = script.IndexOf("zm.add(");
            int endIndex = script.IndexOf(",");
            int treeId = -1;
            // When zm.add( is missing, comes after the first comma, or is followed by text that is
            // not an int, treeId stays -1.
            if (startIndex > -1 && endIndex > -1 && startIndex < endIndex)
                try
                {
                    startIndex = startIndex + "zm.add(".Length;
                    treeId = int.Parse(script.Substring(startIndex, endIndex - startIndex));
                }
                catch
                {
                }
            // The id is added even on failure, so all three lists keep the same length and stay
            // aligned.
            m_treeId.Add(treeId);
        }

        /// <summary>
        /// Raises the Init event.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This method call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent has no body, so the effective work here is the base class
            // raising the Init event.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}

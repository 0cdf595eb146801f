/*
 * Exposes the menu of the current module as a flat, forward-only table of rows, limited to what
 * the session user's groups may see. bdInitData builds the column schema and must run first, since
 * Count, the fetch methods and every fill write to or read m_DataTable. bdRequeryFilterCondition
 * picks the menu through FetchMenu and fills the table through QuickFillTable in one of four
 * modes: an ancestor path, a single node, the children of a node, or the whole tree. It then turns
 * the remaining filter conditions into a DataTable expression, and _QuickFilter rebuilds the table
 * with only the matching rows. Callers walk the rows with bdFetchFirst and bdFetchNext and read
 * columns through bdGetValue.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Module = Evvilix.eShop.Lib.Configuration.Module;

#endregion

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// Rows are keyed by menu item id in the Number column, which is the primary key, so a given
    /// item can hold only one row per fill.
    /// </summary>
    public class MenuDataClass : BaseDataClass
    {
        #region Constructor

        /// <summary>
        /// Groups of the session user, read once at construction; every availability check and text
        /// lookup in this class uses this same array.
        /// </summary>
        private readonly string[] m_UserGroups;

        public MenuDataClass(BaseServer baseserver, ComponentID compID)
            : base(baseserver, compID)
        {
            m_UserGroups = MainClass.Library.eShopSession.User.UserGroups;
        }

        #endregion

        #region

        private bool _disposed;

        /// <summary>
        /// Disposes the row table only on an explicit Dispose, not from a finalizer; _disposed
        /// makes every call after the first do nothing. Count throws afterwards because the table
        /// is set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    m_DataTable.DisposeObject();
                    m_DataTable = null;
                }

                base.Dispose(disposing);

                _disposed = true;
            }
        }

        #endregion


        #region Fields and properties

        public override Type KeywordEnum => typeof(MenuFields);

        /// <summary>
        /// Matches the keyword against the MenuFields names, ignoring case, so "parentnumber" gives
        /// the value of MenuFields.ParentNumber; unknown keywords give 0. Enum.TryParse also
        /// accepts numeric text.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            return Enum.TryParse(keyword, true, out MenuFields objField) ? (int) objField : 0;
        }

        #endregion

        #region Table functions

        /// <summary>
        /// Index of CurrentRow in m_DataTable; only bdFetchFirst and bdFetchNext change it.
        /// </summary>
        private int m_CurrentRowOffset;
        private DataTable m_DataTable;
        /// <summary>
        /// Menu position taken from the Position filter in FetchMenu and written into the Position
        /// column of every row; null when none was given.
        /// </summary>
        private string m_strPosition;
        /// <summary>
        /// Needs bdInitData to have run; before that, or after Dispose, m_DataTable is null.
        /// </summary>
        public override int Count => m_DataTable.Rows.Count;

        public DataRow CurrentRow { get; private set; }

        /// <summary>
        /// Column names are the MenuFields names, so bdGetValue and the filter expressions built in
        /// bdRequeryFilterCondition can refer to columns by those names.
        /// </summary>
        public override void bdInitData()
        {
            base.bdInitData();
            // Data table
            m_DataTable = new DataTable();
            m_DataTable.Columns.Add(MenuFields.Number.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.ParentNumber.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.Name.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.ParentName.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.LinkType.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.ContentType.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.Image.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.Position.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.Target.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.TextStyle.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.LinkUri.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.SortOrder.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.ChildCount.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.Level.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.ItemType.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.Guid.ToString(), typeof (string));
            m_DataTable.Columns.Add(MenuFields.CurrentNode.ToString(), typeof (int));
            m_DataTable.Columns.Add(MenuFields.Description.ToString(), typeof(string));
            m_DataTable.Columns.Add(MenuFields.ContentValue.ToString(), typeof (string));
            // PrimaryKey
            m_DataTable.PrimaryKey = new[] {m_DataTable.Columns[GetFieldObjectName((int) MenuFields.Number)]};
        }

        /// <summary>
        /// Menu chosen by the last requery; when there is no current module it keeps the value from
        /// the previous requery.
        /// </summary>
        private Menu CurrentMenu { get; set; }

        /// <summary>
        /// Refills the table from the menu. A TYPE property selects an ancestor walk from NODEID.
        /// Otherwise a Number filter gives one item, a ParentNumber filter gives that item's direct
        /// children, and with neither the whole tree is written from the root. Returns
        /// UnknownProblem when no menu or no start node is found, and otherwise the base result.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            var resultCode = base.bdRequeryFilterCondition();
            if (MainClass.Library.CurrentModule != null)
            {
                // Fetch menu
                CurrentMenu = FetchMenu(MainClass.Library.CurrentModule, m_UserGroups);
            }
            if (CurrentMenu == null)
            {
                return ErrorCodes.UnknownProblem;
            }
            var treePathType = GetProperty("TYPE");
            if (treePathType != null)
            {
                // Only "ParentsTreePath" and "SiblingsTreePath" are supported
                var currentNode = GetProperty("NODEID").Convert(0);
                var currentMenuItem = CurrentMenu.GetMenuItem(currentNode, m_UserGroups);
                if (currentMenuItem == null)
                {
                    // Current item cannot be fetched
                    Logging.Log(LogContent.Error, "The node id '" + currentNode + "' cannot be fetched. Check if the node is enabled");
                    return ErrorCodes.UnknownProblem;
                }
                // backLevels is the lowest level the walk keeps. From a level 3 item, BACKLEVELS=1
                // gives 2 and BACKTOLEVEL=1 gives 1. With neither, only the start level is kept.
                // BACKLEVELS wins when both are given, and negative results are clamped to 0.
                var backLevels = currentMenuItem.Level;
                if (GetProperty("BACKLEVELS") != null)
                {
                    backLevels -= GetProperty("BACKLEVELS").Convert(0);
                }
                else if (GetProperty("BACKTOLEVEL") != null)
                {
                    backLevels = GetProperty("BACKTOLEVEL").Convert(0);
                }
                if (backLevels < 0)
                {
                    backLevels = 0;
                }
                if (string.Compare(treePathType, "ParentsTreePath", true, CultureInfo.InvariantCulture) == 0)
                {
                    // Writes the start item and then each ancestor, nearest first, one row each
                    // without children. It stops before level 0, below backLevels, or at an
                    // ancestor the groups cannot see. From level 3 with backLevels 2, the rows are
                    // the level 3 item and then its level 2 parent. A disabled ancestor gets no
                    // row from QuickFillTable, but the walk goes on past it.
                    while (currentMenuItem.Level > 0 && currentMenuItem.Level >= backLevels)
                    {
                        QuickFillTable(new MenuItem[] { currentMenuItem }, null, false);
                        currentMenuItem = currentMenuItem.Parent;
                        if (currentMenuItem == null || !currentMenuItem.IsAvailableForGroup(m_UserGroups))
                        {
                            break;
                        }
                    }
                }
                else if (string.Compare(treePathType, "SiblingsTreePath", true, CultureInfo.InvariantCulture) == 0)
                {
                    // Unlike the parents walk, the start item gets no row here, because each pass
                    // moves to the parent first and writes it afterwards. The level test is made
                    // before moving up, so from level 3 with backLevels 2 the rows are the level 2
                    // parent and the level 1 grandparent.
                    while (currentMenuItem.Parent != null && currentMenuItem.Level >= backLevels)
                    {
                        currentMenuItem = currentMenuItem.Parent;
                        if (currentMenuItem == null || !currentMenuItem.IsAvailableForGroup(m_UserGroups))
                        {
                            break;
                        }
                        QuickFillTable(new MenuItem[] { currentMenuItem }, null, false);
                    }
                }
            }
            else if (bdGetFilterCondition(MenuFields.Number) != null)
            {
                // Only that item is written, without its children; an id that is unknown or hidden
                // from the groups leaves the table empty.
                var currentNode = bdGetFilterCondition(MenuFields.Number).Convert(0);
                var currentMenuItem = CurrentMenu.GetMenuItem(currentNode, m_UserGroups);
                if (currentMenuItem != null)
                {
                    QuickFillTable(new MenuItem[] { currentMenuItem }, null, false);
                }
            }
            else if (bdGetFilterCondition(MenuFields.ParentNumber) != null)
            {
                // Writes only the direct children, since recursive is false. A parent that is not
                // found gives null children, and the table stays empty.
                var parentNode = bdGetFilterCondition(MenuFields.ParentNumber).Convert(0);
                var parentMenuItem = CurrentMenu.GetMenuItem(parentNode, m_UserGroups);
                QuickFillTable(parentMenuItem?.Children, null, false);
            }
            else
            {
                // Generate the table value
                QuickFillTable(new[] { CurrentMenu.RootItem });
            }
            // Apply the filter
            if (resultCode == ErrorCodes.OK)
            {
                // Builds a DataTable expression from the remaining conditions, each wrapped in
                // parentheses and joined with AND. For example, target=_blank and level=1,2 give
                // (target = '_blank') AND ((level IN (1,2))). Single quotes inside a single value
                // are doubled.
                string m_FilterCondition = string.Empty;
                string m_FilterQualifier = string.Empty;
                bool searchByName = false;
                foreach (var conditionPair in FilterTable)
                {
                    var fieldName = conditionPair.Key;
                    var filterValue = conditionPair.Value.Convert(String.Empty).Trim();
                    switch (fieldName)
                    {
                        // A name key becomes a substring match, so name=shoe gives name LIKE
                        // '%shoe%'; searchByName is reset after use, so it applies to this entry
                        // only.
                        case ("name"):
                            {
                                searchByName = true;
                                break;
                            }
                        // The value is taken untrimmed as a ready-made expression and appended
                        // after the loop; clearing fieldName keeps it out of the per-field
                        // conditions.
                        case ("filter"):
                            {
                                m_FilterQualifier = (string)(conditionPair.Value);
                                fieldName = string.Empty;
                                break;
                            }
                        // Number and ParentNumber already decided which items were filled, so they
                        // are not applied again as row filters.
                        case ("number"):
                            {
                                continue;
                            }
                        case ("parentnumber"):
                            {
                                continue;
                            }
                    }
                    if (!String.IsNullOrEmpty(fieldName) | searchByName)
                    {
                        string fieldFilter;
                        if (searchByName)
                        {
                            fieldFilter = String.Format("{0} LIKE '%{1}%'", fieldName, filterValue.Replace("'", "''"));
                            searchByName = false;
                        }
                        else
                        {
                            if (filterValue == null)
                                fieldFilter = String.Format("{0} IS NULL", fieldName);
                            else if (filterValue.IndexOf(",") == -1)
                                fieldFilter = String.Format("{0} = '{1}'", fieldName, filterValue.Replace("'", "''"));
                            else
                                fieldFilter = String.Format("({0} IN ({1}))", fieldName, filterValue);
                        }
                        if (m_FilterCondition.Length > 0)
                        {
                            m_FilterCondition = String.Format("{0} AND ({1})", m_FilterCondition, fieldFilter);
                        }
                        else
                        {
                            m_FilterCondition = String.Format("({0})", fieldFilter);
                        }
                    }
                }
                // number>0, with or without the backslash, is dropped because QuickFillTable
                // writes only items whose Id is above 0, so it would keep every row.
                if ((String.Equals(m_FilterQualifier, "number>0")) || (String.Equals(m_FilterQualifier, "number\\>0")))
                {
                    m_FilterQualifier = null;
                }
                if (!String.IsNullOrEmpty(m_FilterQualifier))
                {
                    if (String.IsNullOrEmpty(m_FilterCondition))
                    {
                        m_FilterCondition = m_FilterQualifier;
                    }
                    else
                    {
                        m_FilterCondition = String.Format("{0} AND ({1})", m_FilterCondition, m_FilterQualifier);
                    }
                }
                // Filter and sort the data
                _QuickFilter(m_FilterCondition);
            }
            return resultCode;
        }

        #region Navigation of the table

        /// <summary>
        /// Resets the cursor to the first row; EOF_SOF means the table is empty.
        /// </summary>
        public override ErrorCodes bdFetchFirst()
        {
            m_CurrentRowOffset = 0;
            if (m_DataTable.Rows.Count > m_CurrentRowOffset)
            {
                CurrentRow = m_DataTable.Rows[m_CurrentRowOffset];
                return ErrorCodes.OK;
            }
            return ErrorCodes.EOF_SOF;
        }

        /// <summary>
        /// The offset starts at 0 and a requery does not reset it, so bdFetchFirst must come first
        /// after each requery. Otherwise the first bdFetchNext skips row 0 or continues from a
        /// stale position.
        /// </summary>
        public override ErrorCodes bdFetchNext()
        {
            m_CurrentRowOffset++;
            if (m_DataTable.Rows.Count > m_CurrentRowOffset)
            {
                CurrentRow = m_DataTable.Rows[m_CurrentRowOffset];
                return ErrorCodes.OK;
            }
            return ErrorCodes.EOF_SOF;
        }

        #endregion

        /// <summary>
        /// Reads the CurrentRow column named by GetFieldObjectName for the field id. Returns null
        /// for ids of 0 or below, before any fetch, or when the lookup throws. Columns a fill left
        /// unset come back as DBNull.Value, not null.
        /// </summary>
        public override object bdGetValue(int field)
        {
            object returnValue = null;
            if (field > 0)
            {
                if (CurrentRow != null)
                {
                    try
                    {
                        var fieldName = GetFieldObjectName(field);
                        if (!String.IsNullOrEmpty(fieldName))
                        {
                            returnValue = CurrentRow[fieldName];
                        }
                    }
                    catch
                    {

                    }
                }
            }
            return returnValue;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Adds one row for a single item without walking its children. Returns UnknownProblem for
        /// a null item, and IO_Error, after logging, when building or adding the row throws. Unlike
        /// QuickFillTable, it does not check Enabled or group access and leaves ContentValue and
        /// Description empty.
        /// </summary>
        private ErrorCodes FillTable(MenuItem menuItem)
        {
            var resultCode = ErrorCodes.UnknownProblem;
            if (menuItem != null)
            {
                try
                {
                    // Add a new row
                    var newRow = m_DataTable.NewRow();
                    newRow[MenuFields.Position.ToString()] = m_strPosition;
                    newRow[MenuFields.Level.ToString()] = menuItem.Level;
                    newRow[MenuFields.Number.ToString()] = menuItem.Id;
                    newRow[MenuFields.ParentNumber.ToString()] = menuItem.Pid;
                    newRow[MenuFields.SortOrder.ToString()] = menuItem.SortOrder;
                    newRow[MenuFields.ChildCount.ToString()] = menuItem.ChildCount;
                    newRow[MenuFields.Guid.ToString()] = menuItem.Guid;
                    newRow[MenuFields.CurrentNode.ToString()] = 0;
                    // ContentType is 0 without an image, 1 for an image alone and 2 for an image
                    // with text; text without an image stays 0.
                    var itemType = 0;
                    if (menuItem.Image != null)
                    {
                        newRow[MenuFields.Image.ToString()] = menuItem.Image.Guid;
                        itemType = (menuItem.Text != null) ? 2 : 1;
                    }
                    newRow[MenuFields.ContentType.ToString()] = itemType;
                    if (!Link.IsNullOrEmpty(menuItem.Link))
                    {
                        newRow[MenuFields.LinkUri.ToString()] = Domain.Resolve<IUrlProvider>().GetUri(menuItem.Link);
                        newRow[MenuFields.LinkType.ToString()] = menuItem.Link.LinkType.ToString();
                        newRow[MenuFields.Target.ToString()] = menuItem.Link.Target;
                    }
                    // ParentName uses the parent's text for the current culture and groups when it
                    // has any, else the parent's Name. customTitle is then overwritten or reset,
                    // so the parent's text never becomes the item's own Name.
                    string customTitle = null;
                    if (menuItem.Parent != null)
                    {
                        if (menuItem.Parent.Text != null)
                        {
                            customTitle = menuItem.Parent.Text.TextValues.GetText(MainClass.Library.CurrentCulture, m_UserGroups);
                        }
                        newRow[MenuFields.ParentName.ToString()] = customTitle ?? menuItem.Parent.Name;
                    }
                    if (menuItem.Text != null)
                    {
                        customTitle = menuItem.Text.TextValues.GetText(MainClass.Library.CurrentCulture, m_UserGroups);
                        newRow[MenuFields.TextStyle.ToString()] = menuItem.Text.Style;
                    }
                    else
                    {
                        customTitle = null;
                    }
                    newRow[MenuFields.Name.ToString()] = customTitle ?? menuItem.Name;
                    m_DataTable.Rows.Add(newRow);
                    resultCode = ErrorCodes.OK;
                }
                catch (Exception error)
                {
                    Logging.Log(LogContent.Error, "Exception occurred in while adding menu item " + menuItem.Name, error);
                    resultCode = ErrorCodes.IO_Error;
                }
            }
            return resultCode;
        }

        /// <summary>
        /// Adds rows in list order and skips entries that are not MenuItem; the single-item results
        /// are not checked, so one failing item does not stop the rest.
        /// </summary>
        private void FillTable(System.Collections.IList menuItems)
        {
            if (menuItems == null)
            {
                return;
            }
            var count = menuItems.Count;
            for (var index = 0; index < count; index++)
            {
                if (!(menuItems[index] is MenuItem item))
                {
                    continue;
                }
                FillTable(item);
            }
        }

        // Build tree structure for sorting
        private void _BuildTableTree(IEnumerable<DataRow> rows, int parentId)
        {
            // Fetch all child items
            var selected = _FindByParentId(rows, parentId);
            // No rows under parentId ends this branch of the recursion.
            if (selected == null || selected.Count <= 0)
            {
                return;
            }
            // Copy the child items
            DataRow lastRow = null;
            foreach (var row in selected)
            {
                // Copies the values into the current table and then recurses on the copied row's
                // id, so each row is followed by its whole subtree. Siblings keep the order of the
                // input rows, which is the Select sort in _FilterAndSort.
                lastRow = m_DataTable.Rows.Add(row.ItemArray);
                _BuildTableTree(rows, (int) row.GetValue(ProductGroupFields.Number));
            }
            // Update the last row
            lastRow?.SetValue(ProductGroupFields.CurrentNode, 1);
        }

        // Get table filtered by parent id
        private static List<DataRow> _FindByParentId(IEnumerable<DataRow> collection, int id)
        {
            // Keeps the input order, so the caller's sort carries over to siblings; an empty list
            // means no children.
            var selected = new List<DataRow>();
            foreach (var row in collection)
            {
                if ((int) row.GetValue(MenuFields.ParentNumber) != id)
                {
                    continue;
                }
                selected.Add(row);
            }
            return selected;
        }

        /// <summary>
        /// Returns the ParentNumber of the first row with the lowest Level, or -1 for an empty set.
        /// For rows at levels 2, 1 and 1, it gives the parent of the first level 1 row. A second
        /// level 1 row under a different parent is never reached by _BuildTableTree, so it is
        /// dropped with its subtree.
        /// </summary>
        private static int _FindFirstLevelParentId(IEnumerable<DataRow> collection)
        {
            var min = int.MaxValue;
            var parentId = -1;
            foreach (var row in collection)
            {
                var rowLevel = (int) (row.GetValue(MenuFields.Level));
                if (rowLevel >= min)
                {
                    continue;
                }
                min = rowLevel;
                parentId = (int) row.GetValue(MenuFields.ParentNumber);
            }
            return parentId;
        }

        /// <summary>
        /// Selects rows by filter and sort expression, then swaps in an empty copy of the schema
        /// and rebuilds it as a tree from those rows. The selected rows still belong to the old
        /// table, so their values stay readable while they are copied. An invalid expression makes
        /// Select throw, and the table is left as it was.
        /// </summary>
        private void _FilterAndSort(string filter, string sortOrder)
        {
            if (m_DataTable == null)
            {
                return;
            }
            DataRow[] selectedRows;
            try
            {
                selectedRows = m_DataTable.Select(filter, sortOrder);
            }
            catch
            {
                return;
            }
            m_DataTable = m_DataTable.Clone();
            m_DataTable.BeginLoadData();
            _BuildTableTree(selectedRows, _FindFirstLevelParentId(selectedRows));
            m_DataTable.EndLoadData();
        }

        /// <summary>
        /// Takes the Position filter as the menu position and removes it from the filter
        /// conditions; an empty position becomes null. It runs before any fill, and the fills write
        /// m_strPosition into every row.
        /// </summary>
        private Menu FetchMenu(Module module, string[] userGroups)
        {
            m_strPosition = bdGetFilterCondition(MenuFields.Position) as string;
            bdRemoveFilterCondition(MenuFields.Position);
            if (m_strPosition != null && m_strPosition.Length == 0)
            {
                m_strPosition = null;
            }
            return module.Menus.GetMenu(m_strPosition, userGroups);
        }

        /// <summary>
        /// Maps field names to MenuItem property names for sorting. number and parentnumber, in any
        /// case, become Id and Pid; other names pass through unchanged and must then match a
        /// property name exactly, since GetProperty is case-sensitive.
        /// </summary>
        private string TranslateSortOrderField(string field)
        {
            switch (field.ToLower())
            {
                case ("number"):
                    {
                        return "Id";
                    }
                case ("parentnumber"):
                    {
                        return "Pid";
                    }
                default:
                    {
                        return field;
                    }
            }
        }

        /// <summary>
        /// Sorts by the SortOrder text, a comma-separated list of fields each with optional desc,
        /// read by reflection on MenuItem. For example, "Level desc,Name" gives
        /// OrderByDescending(Level).ThenBy(Name). LINQ ordering is stable, so items that tie keep
        /// their SortOrder order. An unknown field ends the loop with the ordering built so far.
        /// Each part is split on single spaces, so a space after a comma gives an empty name and
        /// also ends it. Only lowercase desc reverses.
        /// </summary>
        private IEnumerable<MenuItem> ApplySortOrder(IOrderedEnumerable<MenuItem> source)
        {
            if (string.IsNullOrEmpty(SortOrder))
            {
                return source;
            }
            bool sorted = false;
            foreach (var sortField in SortOrder.Split(','))
            {
                var sortParameter = sortField.Split(' ');
                var property = typeof(MenuItem).GetProperty(TranslateSortOrderField(sortParameter[0]));
                if (property == null)
                {
                    return source;
                }
                if (sortParameter.Length < 2 || sortParameter[1] != "desc")
                {
                    if (sorted)
                    {
                        source = source.ThenBy(p => property.GetValue(p, null));
                    }
                    else
                    {
                        source = source.OrderBy(p => property.GetValue(p, null));
                    }
                }
                else
                {
                    if (sorted)
                    {
                        source = source.ThenByDescending(p => property.GetValue(p, null));
                    }
                    else
                    {
                        source = source.OrderByDescending(p => property.GetValue(p, null));
                    }
                }
                sorted = true;
            }
            return source;
        }

        /// <summary>
        /// Writes a row for each enabled item the groups can see, and with recursive set it walks
        /// children right after their parent, so rows come out depth-first.
        /// </summary>
        private void QuickFillTable(IEnumerable<MenuItem> menuItems, HashSet<int> hashset=null, bool recursive = true)
        {
            if(menuItems == null)
            {
                return;
            }
            // lastRow tracks the last row written by this call, not by its recursive calls, so the
            // CurrentNode mark of 1 lands on the last written item of each sibling group.
            DataRow lastRow = null;
            // Disabled or unavailable items are dropped together with their whole subtree, because
            // the recursion only reaches children of items that pass this test.
            foreach (var item in ApplySortOrder(menuItems.Where(x => x.Enabled && x.IsAvailableForGroup(m_UserGroups)).OrderBy(x=>x.SortOrder)))
            {
                // Items with Id 0 or below get no row, but their children are still walked further
                // down.
                if (item.Id > 0)
                {
                    // With a set of ids, only matching items are written. Items that do not match
                    // are still walked, so matching items below them are reached.
                    if (hashset == null || hashset.Contains(item.Id))
                    {
                        try
                        {
                            lastRow = m_DataTable.NewRow();
                            lastRow[MenuFields.Position.ToString()] = m_strPosition;
                            lastRow[MenuFields.Level.ToString()] = item.Level;
                            lastRow[MenuFields.Number.ToString()] = item.Id;
                            lastRow[MenuFields.ParentNumber.ToString()] = item.Pid;
                            lastRow[MenuFields.SortOrder.ToString()] = item.SortOrder;
                            lastRow[MenuFields.ChildCount.ToString()] = item.ChildCount;
                            lastRow[MenuFields.Guid.ToString()] = item.Guid;
                            lastRow[MenuFields.CurrentNode.ToString()] = 0;
                            // ContentValue keeps the item's raw Name, while the Name column below
                            // may be replaced by localized text.
                            lastRow[MenuFields.ContentValue.ToString()] = item.Name;
                            if (!string.IsNullOrEmpty(item.Description))
                            {
                                // Description is passed through Utility.GetMemoText with the
                                // current culture only when present; otherwise the column stays
                                // DBNull.
                                lastRow[MenuFields.Description.ToString()] = Utility.GetMemoText(item.Description, Domain.MainClass.Library.CurrentCulture);
                            }
                            var itemType = 0;
                            if (item.Image != null)
                            {
                                lastRow[MenuFields.Image.ToString()] = item.Image.Guid;
                                // Only text or image
                                itemType = (item.Text != null) ? 2 : 1;
                            }
                            lastRow[MenuFields.ContentType.ToString()] = itemType;
                            if (!Link.IsNullOrEmpty(item.Link))
                            {
                                lastRow[MenuFields.LinkUri.ToString()] = Domain.Resolve<IUrlProvider>().GetUri(item.Link);
                                lastRow[MenuFields.LinkType.ToString()] = item.Link.LinkType.ToString();
                                lastRow[MenuFields.Target.ToString()] = item.Link.Target;
                            }
                            string customTitle = null;
                            if (item.Parent != null)
                            {
                                if (item.Parent.Text != null)
                                {
                                    // The culture passed is null when MainClass or its Library is
                                    // missing.
                                    customTitle = item.Parent.Text.TextValues.GetText(MainClass?.Library?.CurrentCulture, m_UserGroups);
                                }
                                lastRow[MenuFields.ParentName.ToString()] = customTitle ?? item.Parent.Name;
                            }
                            if (item.Text != null)
                            {
                                customTitle = item.Text.TextValues.GetText(MainClass?.Library?.CurrentCulture, m_UserGroups);
                                lastRow[MenuFields.TextStyle.ToString()] = item.Text.Style;
                            }
                            else
                            {
                                customTitle = null;
                            }
                            lastRow[MenuFields.Name.ToString()] = customTitle ?? item.Name;
                            m_DataTable.Rows.Add(lastRow);

                            // Recursively fetch the child items
                            if (item.ChildCount > 0 & recursive)
                            {
                                // Children of a written item are walked here, inside the try; the
                                // continue after it skips the second recursion below, so the
                                // subtree is not written twice.
                                QuickFillTable(item.Children, hashset);
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            // An item whose row cannot be built or added is logged and skipped
                            // along with its children, because continue bypasses the recursion
                            // below.
                            Logging.LogError(Severity.Error, ex.Message);
                            continue;
                        }
                    }
                }
                // Reached for items that got no row, either because their Id is 0 or below or
                // because they are not in the hashset; their children are still walked, and those
                // calls use recursive true.
                if ((item.ChildCount > 0) & recursive)
                {
                    QuickFillTable(item.Children, hashset);
                }
            }
            // Mark the last row
            lastRow?.SetValue(MenuFields.CurrentNode, 1);
        }

        /// <summary>
        /// Evaluates the filter on the rows already filled to get the matching Numbers, then
        /// refills from the menu root using that set. Only those rows remain, but in full-tree
        /// depth-first order, so a ParentsTreePath fill written nearest first comes back root side
        /// first. An empty filter leaves the table as it is, and so does an invalid one, which
        /// still returns OK.
        /// </summary>
        private ErrorCodes _QuickFilter(string filter)
        {
            if (m_DataTable != null && !String.IsNullOrEmpty(filter))
            {
                HashSet<int> hashset;
                try
                {
                    hashset = new HashSet<int>(m_DataTable.Select(filter).Select(x => x["Number"].Convert(0)));
                }
                catch
                {
                    return ErrorCodes.OK;
                }
                // The clone has the columns and primary key but no rows; the old table is
                // replaced, not cleared.
                m_DataTable = m_DataTable.Clone();
                m_DataTable.BeginLoadData();
                // Uses CurrentMenu as set by the requery that called this method.
                QuickFillTable(new[] { CurrentMenu.RootItem }, hashset);
                hashset = null;
                m_DataTable.EndLoadData();
            }
            return ErrorCodes.OK;
        }
        #endregion
    }
}

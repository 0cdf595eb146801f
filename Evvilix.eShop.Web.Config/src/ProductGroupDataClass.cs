using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;

using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;

using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Config {
  /// <summary>
  /// Product group list data class
  /// </summary>
  public class ProductGroupDataClass : BaseDataClass {
    #region Private Members

    /// <summary> false if Dispose was not called from outside </summary>
    private bool _disposed;

    /// <summary> Currently fetched data </summary>
    private DataRow m_currentRow;

    /// <summary> Row offset for export </summary>
    private int m_currentRowOffset;

    /// <summary> Data table containing results </summary>
    private DataTable m_dataTable;

    /// <summary> Current user groups </summary>
    private String[] m_userGroups;

    #endregion

    #region Properties

    /// <summary>
    /// Enum referring to the element type
    /// </summary>
    public override Type KeywordEnum {
      get {
        return typeof(ProductGroupFields);
      }
    }

    /// <summary>
    /// Returns the field id of a keyword
    /// </summary>
    /// <param name="keyword"></param>
    /// <returns></returns>
    public override int GetObjectIdFromKeyword(string keyword) {
      ProductGroupFields enumObject;
      // Unknown keywords map to 0, which bdGetValue treats as no field.
      if (Enum.TryParse<ProductGroupFields>(keyword, true, out enumObject))
        return (int)enumObject;
      return 0;
    }

    /// <summary>
    /// Returns the row count of the generated result
    /// </summary>
    public override int Count {
      get {
        return m_dataTable.Rows.Count;
      }
    }

    /// <summary>
    /// Returns the current data row or null if there is none
    /// </summary>
    public DataRow CurrentRow {
      get {
        return m_currentRow;
      }
    }

    #endregion

    /// <summary>
    /// Creates reference to list items
    /// </summary>
    /// <param name="baseserver"></param>
    /// <param name="compId"></param>
    public ProductGroupDataClass(BaseServer baseserver, ComponentID compId) :
                                                                         base(baseserver, compId) {
      m_userGroups = MainClass.Library.eShopSession.User.UserGroups;
    }

    /// <summary>
    /// Dispose managed ressources
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing) {
      if (!_disposed) {
        if (disposing) {
          //--- Release all unmanaged ressources ---
          Utilities.DisposeObject(m_dataTable);
          m_dataTable = null;
        }
        base.Dispose(disposing);
        _disposed = true;
      }
    }

    /// <summary>
    /// Resets some stuff before requery
    /// </summary>
    public override void bdInitData() {
      base.bdInitData();
     
      m_dataTable = new DataTable();
      m_dataTable.Columns.Add(ProductGroupFields.Number.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.Level.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.SortOrder.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.ChildCount.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.ParentNumber.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.GlobalLevel.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.HasStandardIcon.ToString(), typeof(int));
      m_dataTable.Columns.Add(ProductGroupFields.Text.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.Memo.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.ParentName.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.IconImageId.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.GroupImageId.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.Guid.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.GroupImageFile.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.MemoFile.ToString(), typeof(string));
      m_dataTable.Columns.Add(ProductGroupFields.IsRoot.ToString(), typeof(int));

      // Define primary key by product no
      m_dataTable.PrimaryKey = new DataColumn[] {
        m_dataTable.Columns[GetFieldObjectName((int)ProductGroupFields.Number)]
      };
    }

    /// <summary>
    /// Re-query class and recompute filter condition
    /// </summary>
    /// <returns></returns>
    public override ErrorCodes bdRequeryFilterCondition() {
      ErrorCodes errCode = base.bdRequeryFilterCondition();

      // Get user groups
      m_userGroups = MainClass.Library.eShopSession.User.UserGroups;

      // Get configuration
      var configuration = Domain.Configuration.ProductGroup;
      // Without a product group configuration, no tree can be built.
      if (configuration == null) {
        return ErrorCodes.SQLIO_ERROR;
      }

      // Check for special parameters
      string type = this.GetProperty("TYPE");
      if (!String.IsNullOrEmpty(type)) {
        // Get node ID
        int id = this.GetProperty("NODEID").Convert<int>();
        ProductGroupItem item = configuration.GetProductGroupItem(id, m_userGroups);
        if (item == null) {
          Logging.Log(LogContent.Debug, $"The node id '{id}' cannot be fetched. Check if the node is enabled");
          return ErrorCodes.SQLIO_ERROR;
        }

        // Get limiting level
        int stopLevel = item.Level;
        // BACKLEVELS counts up from the node and takes precedence over BACKTOLEVEL. For example,
        // node level 4 with BACKLEVELS 1 gives stopLevel 3.
        if(this.GetProperty("BACKLEVELS") != null) {
          stopLevel -= this.GetProperty("BACKLEVELS").Convert<int>();
        } else if(this.GetProperty("BACKTOLEVEL") != null) {
          stopLevel = this.GetProperty("BACKTOLEVEL").Convert<int>();
        }
        // The clamp keeps the loops below from running past the top level.
        if (stopLevel < 0) {
          stopLevel = 0;
        }

        // Get tree
        if (type.Equals("ParentsTreePath", StringComparison.CurrentCultureIgnoreCase)) {
          // Iterate until we have finished a tree path
          while (item.Level > 0 && item.Level >= stopLevel) {
            QuickFillTable(new ProductGroupItem[] { item }, null, recursive: false); // Add to result
            item = item.Parent;
            if (item == null || !item.IsAvailableForGroup(m_userGroups)) { // No more parents
              break;
            }
          }
        } else if (type.Equals("SiblingsTreePath", StringComparison.CurrentCultureIgnoreCase)) {
          // Iterate until we have finished a tree path
          while (item.Parent != null && item.Level >= stopLevel) {
            item = item.Parent;
            if (item == null || !item.IsAvailableForGroup(m_userGroups)) {  // No more parents
              break;
            }
            QuickFillTable(new ProductGroupItem[] { item }, null, recursive: false); // Add to result
          }
        } else if (type.Equals("ParentsAndSiblings", StringComparison.CurrentCultureIgnoreCase)) {
          // Iterate until we have finished a tree path
          while (item.Level >= stopLevel) {
            var children = item.GetChildren(m_userGroups);
            QuickFillTable(children, null, recursive: false); // Add to result
            item = item.Parent;
            if (item == null || !item.IsAvailableForGroup(m_userGroups)) {  // No more parents
              break;
            }
          }
        }
      } else if (bdGetFilterCondition(MenuFields.ProductNo) != null) {
        // Get group or item never should bee needed manually 
        int itemNo = ((object)bdGetFilterCondition(MenuFields.ProductNo)).Convert<int>();
        ProductGroupItem item = configuration.GetProductGroupItem(itemNo, m_userGroups);
        if (item != null) {
          QuickFillTable(new ProductGroupItem[] { item }, null, recursive: false);
        }

      } else if (bdGetFilterCondition(MenuFields.ParentNo) != null) {
        // Get group content
        int groupNo = ((object)bdGetFilterCondition(MenuFields.ParentNo)).Convert<int>();
        ProductGroupItem item = configuration.GetProductGroupItem(groupNo, m_userGroups);
        if (item != null) {
          QuickFillTable(item.GetChildren(m_userGroups), null, recursive: false);
        }
        
      } else {
        // Get root element
        QuickFillTable(new ProductGroupItem[] { configuration.RootItem }, null, recursive: true);
      }

      // Iterate properties to build filter
      string filterSql = string.Empty;
      string filterSqlExt = string.Empty;
      bool isKeywordSearch = false;
      foreach (var row in this.FilterTable) {
        string key = row.Key;
        string val = (row.Value.Convert<string>() ?? string.Empty).Trim();
        switch (key) {
          case "name":
            isKeywordSearch = true;
            break;
          case "filter":
            filterSqlExt = (string)row.Value;
            key = string.Empty;
            break;
          case "number":
            // Number and parent number are already handled by the ProductNo/ParentNo branches.
            continue;
          case "parentnumber":
            continue;
        }
        // A "name" key becomes a substring match. A value with a comma becomes an IN list, so
        // level = "1,2" gives (level IN (1,2)). Anything else is an exact match. The "filter" key
        // cleared its name above, so it is only appended after the loop.
        if (!String.IsNullOrEmpty(key) || isKeywordSearch) {
          string statement;
          if (isKeywordSearch) {
            statement = $"{key} LIKE '%{val.Replace("'", "''")}%'";
            isKeywordSearch = false;
          } else if(val.IndexOf(",") < 0) {
            statement = $"{key} = '{val.Replace("'", "''")}'";
          } else {
            statement = $"({key} IN ({val}))";
          }
          if (filterSql.Length > 0) {
            filterSql = $"{filterSql} AND ({statement})";
          } else {
            filterSql = $"({statement})";
          }
        }
      }
      // Every stored row has Id > 0, so this expression would match everything; dropping it saves
      // a rebuild.
      if (String.Equals(filterSqlExt, "number>0")) {
        // Number bigger then zero is no filter at all ....
        filterSqlExt = null;
      }
      if (!String.IsNullOrEmpty(filterSqlExt)) {
        if (String.IsNullOrEmpty(filterSql)) {
          filterSql = filterSqlExt;
        } else {
          filterSql = $"{filterSql} AND ({filterSqlExt})";
        }
      }

      // Apply filter
      QuickFilter(filterSql, !String.IsNullOrEmpty(type));
      return errCode;
    }

    /// <summary>
    /// Fetch first row
    /// </summary>
    /// <returns></returns>
    public override ErrorCodes bdFetchFirst() {
      m_currentRowOffset = 0;
      // Returns EOF on an empty table, leaving CurrentRow at its old value.
      if (m_dataTable.Rows.Count > m_currentRowOffset) {
        m_currentRow = m_dataTable.Rows[m_currentRowOffset];
        return ErrorCodes.NOERROR;
      } else {
        return ErrorCodes.EOF;
      }
    }

    /// <summary>
    /// Fetch next row
    /// </summary>
    /// <returns></returns>
    public override ErrorCodes bdFetchNext() {
      ++m_currentRowOffset;
      if (m_dataTable.Rows.Count > m_currentRowOffset) {
        m_currentRow = m_dataTable.Rows[m_currentRowOffset];
        return ErrorCodes.NOERROR;
      } else {
        return ErrorCodes.EOF;
      }
    }

    /// <summary>
    /// Get field
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    public override object bdGetValue(int field) {
      // Field ids of 0 or less never return data.
      if (field > 0) {
        if (m_currentRow != null) {
          try {
            string fieldName = GetFieldObjectName(field);
            if (fieldName != null) {
              // Memo holds text for several cultures. Only the current culture's part is returned,
              // and an empty memo yields null.
              if (field == (int)ProductGroupFields.Memo) {
                string val = m_currentRow[fieldName] as string;
                if (!String.IsNullOrEmpty(val)) {
                  return val.GetMemoText(MainClass.Library.CurrentCulture);
                }
              } else {
                return m_currentRow[fieldName];
              }
            }
          }
          catch {
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Translate from external index to internal property name
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    private String TranslateSortOrderField(String field) {
      switch(field.ToLower()) {
        case "number":
          return "Id";
        case "parentnumber":
          return "Pid";
        case "text":
          return "Memo";
      }
      return field;
    }

    /// <summary>
    /// Apply a sort on the product group item
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    private IOrderedEnumerable<ProductGroupItem> ApplySortOrder(IOrderedEnumerable<ProductGroupItem> source) {
      if (String.IsNullOrEmpty(this.SortOrder)) {
        return source;
      }
      bool first = false;
      foreach (var sortPart in this.SortOrder.Split(',')) {
        var sortPartParts = sortPart.Split(' ');
        var propertyType = typeof(ProductGroupItem);
        // Number, parentnumber and text are mapped to the item's Id, Pid and Memo properties.
        // Other names must match a ProductGroupItem property.
        System.Reflection.PropertyInfo prop = propertyType.GetProperty(TranslateSortOrderField(sortPartParts[0]));
        // Stops at the first unknown field. Sorts from earlier parts of the list stay applied.
        if (prop == null) {
          // Unknown sort order, break and do not change anything
          return source;
        }
        // Only the exact lowercase word "desc" sorts descending. Anything else sorts ascending.
        if (sortPartParts.Length < 2 || sortPartParts[1] != "desc") {
          // After the first part, ThenBy must be used so the earlier keys stay primary.
          if (first) { // OrderedEnumerable is a must
            source = source.ThenBy<ProductGroupItem, object>(delegate (ProductGroupItem p) {
              return prop.GetValue(p, null);
            });
          } else {
            source = source.OrderBy<ProductGroupItem, object>(delegate (ProductGroupItem p) {
              return prop.GetValue(p, null);
            });
          }
        } else {
          if (first) { // OrderedEnumerable is a must
            source = source.ThenByDescending<ProductGroupItem, object>(delegate (ProductGroupItem p) {
              return prop.GetValue(p, null);
            });
          } else {
            source = source.OrderByDescending<ProductGroupItem, object>(delegate (ProductGroupItem p) {
              return prop.GetValue(p, null);
            });
          }
        }
        first = true;
      }
      return source;
    }

    /// <summary>
    /// Add a group of items to the result table
    /// </summary>
    /// <param name="groupItems">Items to add</param>
    /// <param name="filter">Set of elements to add (null - if all elements should be added)</param>
    /// <param name="recursive">True - if recursive</param>
    private void QuickFillTable(IEnumerable<ProductGroupItem> groupItems, System.Collections.Generic.HashSet<int> filter = null, bool recursive = true) {
      DataRow newRow = null;
      // Keeps only enabled items visible to the user's groups and orders them by SortOrder first.
      // ApplySortOrder then calls OrderBy, which re-sorts everything, but LINQ's sort is stable,
      // so SortOrder still decides ties.
      foreach (var item in ApplySortOrder(groupItems.Where(x => x.Enabled && x.IsAvailableForGroup(this.m_userGroups)).OrderBy(x => x.SortOrder))) {
        if (item.Id > 0 && (filter == null || filter.Contains(item.Id))) {
          //*** Quick fill with cache value set ***
          newRow = m_dataTable.NewRow();
          newRow.SetValue(ProductGroupFields.Number, item.Id);
          newRow.SetValue(ProductGroupFields.ParentNumber, item.Pid);
          newRow.SetValue(ProductGroupFields.SortOrder, item.SortOrder);
          newRow.SetValue(ProductGroupFields.GlobalLevel, (int)item.GlobalLevel);
          newRow.SetValue(ProductGroupFields.HasStandardIcon, item.UseStandardIcon ? 1 : 0);
          newRow.SetValue(ProductGroupFields.Level, item.Level);
          newRow.SetValue(ProductGroupFields.Guid, item.Guid);
          newRow.SetValue(ProductGroupFields.Memo, item.Memo);
          newRow.SetValue(ProductGroupFields.GroupImageFile, item.GroupImageFile);
          newRow.SetValue(ProductGroupFields.MemoFile, item.MemoFile);
          newRow.SetValue(ProductGroupFields.ChildCount, item.ChildCount);
          newRow.SetValue(ProductGroupFields.IsRoot, 0);
          var parent = item.Parent;
          if (item.Parent != null) {
            newRow.SetValue(ProductGroupFields.ParentName, parent.Name);
          }
          if (item.IconImage != null) {
            newRow.SetValue(ProductGroupFields.IconImageId, item.IconImage.Guid);
          }
          if (item.GroupImage != null) {
            newRow.SetValue(ProductGroupFields.GroupImageId, item.GroupImage.Guid);
          }
          string text = null;
          if (item.Title != null) {
            // Falls back to the plain Name when there is no title, or no text for the current
            // culture and groups.
            text = item.Title.TextValues.GetText(MainClass.Library.CurrentCulture, m_userGroups);
          }
          if (text == null) {
            text = item.Name;
          }
          newRow.SetValue(ProductGroupFields.Text, text);
          m_dataTable.Rows.Add(newRow);
          // Children of an added parent are visited here. If a parent is filtered out, its
          // children are still visited below and checked against the filter.
          if (item.ChildCount > 0 && recursive) {
            QuickFillTable(item.Children, filter);
          }
        } else if ((item.Id == 0 || filter != null) && item.ChildCount > 0) {
          QuickFillTable(item.Children, filter);
        }
      }
      // Only the last row added by this call at this level gets IsRoot = 1. Rows added by the
      // recursive calls use their own local newRow and are not affected.
      if (newRow != null) {
        newRow.SetValue(ProductGroupFields.IsRoot, 1);
      }
    }
    


    /// <summary>
    /// Apply a filter on this object
    /// </summary>
    /// <param name="filter"></param>
    private ErrorCodes QuickFilter(String filter, bool filteringRequired = false) {
      if ((m_dataTable != null) && (!String.IsNullOrEmpty(filter) || filteringRequired == true)) { 
        System.Collections.Generic.HashSet<int> filterSet;
        try {
          if (!String.IsNullOrEmpty(filter)) {
            // Only the ids of matching rows are kept, so the sort argument does not affect the
            // final order.
            filterSet = new System.Collections.Generic.HashSet<int>(m_dataTable.Select(filter, this.SortOrder).Select(x => x["Number"].Convert<int>(0)));
          } else {
            filterSet = new System.Collections.Generic.HashSet<int>(m_dataTable.Rows.Cast<DataRow>().Select(x => x["Number"].Convert<int>(0)));
          }
        } catch {
          // If the filter expression cannot be evaluated, the unfiltered table is kept and no
          // error is reported.
          return ErrorCodes.NOERROR;
        }

        // Create a new table an load it with subset ....
        m_dataTable = m_dataTable.Clone();
        m_dataTable.BeginLoadData();

        // Fill with subset
        QuickFillTable(new ProductGroupItem[] { Domain.Configuration.ProductGroup.RootItem }, filterSet, recursive: true);
        filterSet = null;
        m_dataTable.EndLoadData();
      }
      return ErrorCodes.NOERROR;
    }
  }
}

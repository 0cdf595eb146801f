/*
 * Exposes a DataTable as a read-only page data class through a BrowseDataTable, with paging sized
 * to the table's row count.
 */
using System;
using System.Data;

using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Collection;
namespace Plugin.SqlQuery;

public class DataTableDataClass:BaseTableDataClass
{
    public DataTableDataClass(DataTable source)
    :base(Main.ErpServer,0)
    {
        BrowseTable = new BrowseDataTable(source);
        BrowseTable.Culture = MainClass.Library.CultureInfo;
        BrowseTable.AcceptChanges();
        InitPageControl();
        PageControl.TotalCount = source.Rows.Count;
    }

    public override object? this[string keyword]
    {
        get => BrowseTable.GetValue(keyword);
        // Values can only be read by keyword. Any assignment throws.
        set => throw new NotSupportedException("This class does not support this operation");
    }
}

using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.UI;

namespace Galbemex.Payment.Terminal
{
    /// <summary>
    /// A data source control over one table of the terminal configuration, so that grids and
    /// details views show and edit it in place. The table is the one set in Table, else the table
    /// named TableName of TerminalContext.Current.DataSource.
    /// </summary>
    public class TableDataSource : DataSourceControl
    {
        private DataTable _table;
        private TableDataSourceView _view;

        /// <summary>
        /// The name of the terminal configuration table to use when Table is not set.
        /// </summary>
        public string TableName { get; set; }

        public DataTable Table
        {
            get
            {
                if (this._table == null && !string.IsNullOrEmpty(this.TableName))
                {
                    TerminalConfiguration dataSource = TerminalContext.Current.DataSource;
                    return dataSource == null ? null : dataSource.Tables[this.TableName];
                }

                return this._table;
            }
            set
            {
                this._table = value;
                this.RaiseDataSourceChangedEvent(EventArgs.Empty);
            }
        }

        protected override DataSourceView GetView(string viewName)
        {
            return this._view ?? (this._view = new TableDataSourceView(this, viewName));
        }

        protected override ICollection GetViewNames()
        {
            return new[] { "DefaultView" };
        }

        private class TableDataSourceView : DataSourceView
        {
            private readonly TableDataSource _owner;

            public TableDataSourceView(TableDataSource owner, string viewName) : base(owner, viewName)
            {
                this._owner = owner;
            }

            public override bool CanUpdate
            {
                get { return true; }
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                DataTable table = this._owner.Table;
                return table == null ? null : table.DefaultView;
            }

            /// <summary>
            /// Writes the edited values into the row with the given key (the first row of a table
            /// without key).
            /// </summary>
            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                DataTable table = this._owner.Table;
                if (table.PrimaryKey.Length > 0 && (keys == null || keys.Count == 0))
                {
                    // Nothing shown yet, so nothing edited.
                    return 0;
                }

                DataRow row = table.PrimaryKey.Length > 0
                    ? table.Rows.Find(table.PrimaryKey.Select(column => Convert.ChangeType(keys[column.ColumnName], column.DataType)).ToArray())
                    : table.Rows.Count > 0 ? table.Rows[0] : null;
                if (row == null)
                {
                    return 0;
                }

                foreach (DictionaryEntry entry in values)
                {
                    DataColumn column = table.Columns[(string)entry.Key];
                    if (column != null && !column.ReadOnly && Array.IndexOf(table.PrimaryKey, column) < 0)
                    {
                        row[column] = entry.Value == null ? DBNull.Value : Convert.ChangeType(entry.Value, column.DataType);
                    }
                }

                this.OnDataSourceViewChanged(EventArgs.Empty);
                return 1;
            }
        }
    }
}

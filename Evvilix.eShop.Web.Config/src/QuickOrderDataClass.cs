/*
 * Backs a quick-order entry grid with an in-memory table of article rows instead of database
 * records. Field numbers are mapped onto named columns; unknown numbers go to the base class, and
 * stock numbers are answered by the ERP. Requerying pads the table with blank rows up to a
 * page-size limit, so the form always shows a fixed number of entry lines. Keyword lookups that
 * are not quick-order fields are fetched per article from the ERP using the current row's article
 * number and written back into the row.
 */
using System;
using System.Data;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Config
{
    public class QuickOrderDataClass: BaseDataClass   
    {
        /// <summary>
        /// Owns all row data; created in the constructor and disposed in Dispose.
        /// </summary>
        private readonly BrowseDataTable m_browseTable = null;
        private bool m_disposed = false;

        public QuickOrderDataClass(BaseServer baseserver, ComponentID compId) :
            base(baseserver, compId)
        {
            m_browseTable = new BrowseDataTable();
        }

        /// <summary>
        /// Get Number of list elemenst
        /// </summary>
        public override int Count 
        {
            get
            {
                // Counts every row in the table, including blank padding rows added by requery.
                return m_browseTable.Rows.Count;
            }
        }

        /// <summary>
        /// Row count to pad to. It uses PageControl.MaxRows when a page control exists and its
        /// value is below 32767; otherwise it uses 10. Example: MaxRows 25 gives 25; MaxRows 32767
        /// or no page control gives 10.
        /// </summary>
        public int MaxRecords
        {
            get
            {
                if (PageControl != null && PageControl.MaxRows < 32767)
                {
                    return PageControl.MaxRows;
                }
                else
                {
                    return 10;
                }
            }
        }

        public override Type KeywordEnum
        {
            get
            {
                return typeof(QuickOrderFields);
            }
        }

        /// <summary>
        /// Matches the keyword to a QuickOrderFields name, ignoring case. Unknown keywords give 0.
        /// Enum.TryParse also accepts numeric strings.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            QuickOrderFields field;
            if (Enum.TryParse<QuickOrderFields>(keyword, true, out field))
            {
                return (int)field;
            }
            return 0;
        }

        public override object this[string keyword] 
        {
            // Keywords that map to a positive field id are read through bdGetValue. Anything else,
            // including names mapping to 0, is looked up as an ERP article value.
            get
            {
                int field = GetObjectIdFromKeyword(keyword);
                if(field > 0)
                    return bdGetValue(field);

                return _GetValueFromErp(keyword);
            }
            set
            {
                base[keyword] = value;
            }
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. The table is disposed only on an explicit
        /// dispose, and the base is always disposed once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    // dispose all disposable objects owned by this class
                    Utilities.DisposeObject(m_browseTable);
                }

                base.Dispose(disposing);
            }
        }    

        /// <summary>
        /// Clears the table and then defines its schema. QuickOrderNo is an auto-increment unique
        /// primary key, and every other column accepts nulls.
        /// </summary>
        public override void bdInitData()
        {
            base.bdInitData();
            m_browseTable.Clear();
            DataTable dataTable = m_browseTable.SourceTable;
            
            DataColumn column = dataTable.Columns.Add("QuickOrderNo", typeof(int));
            column.AllowDBNull = true;
            column.AutoIncrement = true;
            dataTable.Constraints.Add(new UniqueConstraint(dataTable.Columns["QuickOrderNo"]));

            column = dataTable.Columns.Add("Artno", typeof(string));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("Name", typeof(string));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("Amount", typeof(decimal));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("BuyerNote", typeof(string));
            column.AllowDBNull = true;
            
            column = dataTable.Columns.Add("Price", typeof(decimal));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("GrossPrice", typeof(decimal));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("CustomerPrice", typeof(decimal));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("CustomerGrossPrice", typeof(decimal));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("IsBonusYesNo", typeof(bool));
            column.AllowDBNull = true;

            column = dataTable.Columns.Add("RowError", typeof(int));
            column.AllowDBNull = true;

            dataTable.PrimaryKey = new DataColumn[1] { dataTable.Columns["QuickOrderNo"] };
        }

        /// <summary>
        /// Adds blank rows before requerying. Example: with 3 rows and a MaxRecords of 10, seven
        /// rows are added. If the count already meets MaxRecords, nothing is added and no rows are
        /// removed.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            for (int ii = this.Count; ii < MaxRecords; ++ii)
            {
                bdInitNewRecord();
            }
            return base.bdRequeryFilterCondition();
        }

        /// <summary>
        /// Appends a row and then fills defaults: empty strings for text, zero for prices, an
        /// Amount of 1 and not a bonus line. The base initialisation runs last.
        /// </summary>
        public override ErrorCodes bdInitNewRecord()
        {
            m_browseTable.AddNewRow();
            bdSetValue((int)QuickOrderFields.Artno, string.Empty);
            bdSetValue((int)QuickOrderFields.Name, string.Empty);
            bdSetValue((int)QuickOrderFields.Price, 0);
            bdSetValue((int)QuickOrderFields.GrossPrice, 0);
            bdSetValue((int)QuickOrderFields.CustomerPrice, 0);
            bdSetValue((int)QuickOrderFields.CustomerGrossPrice, 0);
            bdSetValue((int)QuickOrderFields.Amount, 1d);
            bdSetValue((int)QuickOrderFields.BuyerNote, string.Empty);
            bdSetValue((int)QuickOrderFields.IsBonusYesNo, false);
            return base.bdInitNewRecord();
        }

        /// <summary>
        /// Field ids of 0 or below return null. Each listed id reads one column of the table. The
        /// two stock ids look up the ERP stock for the row's Artno and return null when no stock is
        /// found. Any other id goes to the base class.
        /// </summary>
        public override object bdGetValue(int field)
        {
            object ret = null;
            if(field > 0)
            {
                switch(field)
                {
                    case 1601://name
                        return m_browseTable.GetValue("Name");
                    case 1602://Artno
                        ret = m_browseTable.GetValue("Artno");
                        break;
                    case 1603://Amount
                        ret = m_browseTable.GetValue("Amount");
                        break;
                    case 1604://Price
                        ret = m_browseTable.GetValue("Price");
                        break;
                    case 1605://GrossPrice
                        ret = m_browseTable.GetValue("GrossPrice");
                        break;
                    case 1606://CustPrice
                        ret = m_browseTable.GetValue("CustomerPrice");
                        break;
                    case 1607://CustomerGrossprice
                        ret = m_browseTable.GetValue("CustomerGrossPrice");
                        break;
                    case 1600://QuickOrderNo
                        ret = m_browseTable.GetValue("QuickOrderNo");
                        break;
                    case 1613://IsBonusYesNo
                        ret = m_browseTable.GetValue("IsBonusYesNo");
                        break;                                                                        
                    case 1608://RowError
                        ret = m_browseTable.GetValue("RowError");
                        break;
                    case 1609:
                        ArticleStock articleStock = ErpServerCommon.GetStock(m_browseTable.GetValue("Artno") as string);
                        if(articleStock != null)
                            return articleStock.AvailableStock;
                        break;
                    case 1610:
                        articleStock = ErpServerCommon.GetStock(m_browseTable.GetValue("Artno") as string);
                        if(articleStock != null)
                            return articleStock.PhysicalStock;
                        break;
                    case 1612:
                        ret = m_browseTable.GetValue("BuyerNote");
                        break;
                    default:
                        ret = base.bdGetValue(field);
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirrors bdGetValue for the writable columns. Ids of 0 or below are ignored, and unlisted
        /// ids, including the stock ids, go to the base class.
        /// </summary>
        public override void bdSetValue(int field, object objValue)
        {
            if(field > 0)
            {
                switch(field)
                {
                    case 1601://Name
                        m_browseTable.SetValue("Name", objValue);
                        break;
                    case 1602://Artno
                        m_browseTable.SetValue("Artno", objValue);
                        break;
                    case 1603://Amount
                        m_browseTable.SetValue("Amount", objValue);
                        break;
                    case 1604://Price
                        m_browseTable.SetValue("Price", objValue);
                        break;
                    case 1605://GrossPrice
                        m_browseTable.SetValue("GrossPrice", objValue);
                        break;
                    case 1606://CustPrice
                        m_browseTable.SetValue("CustomerPrice", objValue);
                        break;
                    case 1607://CustomerGrossPrice
                        m_browseTable.SetValue("CustomerGrossPrice", objValue);
                        break;
                    case 1600://QuickOrderNo
                        m_browseTable.SetValue("QuickOrderNo", objValue);
                        break;
                    case 1608://RowError
                        m_browseTable.SetValue("RowError", objValue);
                        break;
                    case 1612:
                        m_browseTable.SetValue("BuyerNote", objValue);
                        break;                
                    case 1613://IsBonusYesNo
                        m_browseTable.SetValue("IsBonusYesNo", objValue);
                        break;
                    default:
                        base.bdSetValue(field, objValue);
                        break;
                    
                }
            }
        }

        public override ErrorCodes bdFetchFirst()
        {
            // Row navigation is driven by the table alone; an exhausted table yields EOF.
            return m_browseTable.FetchFirst() ? ErrorCodes.NoError : ErrorCodes.EOF;
        }

        public override ErrorCodes bdFetchNext()
        {
            return m_browseTable.FetchNext() ? ErrorCodes.NoError : ErrorCodes.EOF;
        }

        /// <summary>
        /// Clears the table directly without calling the base implementation.
        /// </summary>
        public override ErrorCodes bdDeleteAll()
        {
            m_browseTable.Clear();
            return ErrorCodes.NoError;
        }

        /// <summary>
        /// The base delete runs first, and the current row is removed from the table only if that
        /// succeeds.
        /// </summary>
        public override ErrorCodes bdDeleteRecord()
        {
            ErrorCodes err = base.bdDeleteRecord();
            if(err == ErrorCodes.NoError)
            {
                m_browseTable.RemoveCurrent();
            }
            return err;
        }

        /// <summary>
        /// Looks up a value in the ERP unless the table has a column of that name whose value has
        /// been changed; a changed column is returned from the table as it is. An ERP lookup needs
        /// a non-empty Artno in the current row, and its result is written into the row. With no
        /// article number the method returns null.
        /// </summary>
        private object _GetValueFromErp(string columnName)
        {
            object ret = null;
             if(m_browseTable != null)
             {
                 if(m_browseTable.IndexOf(columnName) == -1 || !m_browseTable.IsColumnChanged(columnName))
                 {
                      string artno = bdGetString((int)QuickOrderFields.Artno);
                      if(!string.IsNullOrEmpty(artno))
                      {
                          ret = ErpServerCommon.GetArticleValue(columnName, artno);
                          m_browseTable.SetValue(columnName, ret, true);
                      }
                 }
                 else
                 {
                     ret = m_browseTable.GetValue(columnName);
                 }
             }
             return ret;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Text;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Base
{
    /// <summary>
    /// Base record class. Column values are keyed by the numeric value of the KeywordEnum member,
    /// and a value of 0 or below means "no field". Filters and errors are keyed by name without
    /// regard to case. The class can also be used through dynamic member access.
    /// </summary>
    [Serializable]
    public class BaseDataClass : DynamicObject, IDisposable, IEnumerable<BaseDataClass>
    {
        /// <summary>
        /// Default constructor for BaseDataClass is prohibited.
        /// </summary>
        private BaseDataClass()
        {
            // Only this table is created up front. The value, error and property tables are
            // created the first time they are written.
            FilterTable = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Constructs an instance of BaseDataClass
        /// </summary>
        /// <param name="mainClass">The Main class of the web site</param>
        public BaseDataClass(Main mainClass)
            : this()
        {
            MainClass = mainClass;
        }

        /// <summary>
        /// Constructs an instance of BaseDataClass
        /// </summary>
        /// <param name="baseServer">The BaseServer class for this component</param>
        /// <param name="compId">The component id of the component</param>
        public BaseDataClass(BaseServer baseServer, ComponentID compId)
            : this()
        {
            ComponentId = compId;
            BaseServer = baseServer;
            MainClass = BaseServer.MainClass;
        }

        private bool m_disposed;

        private Dictionary<string, int> m_errorTable;
        private Dictionary<string, string> m_propertyTable;
        private Dictionary<int, object> m_valueTable;
        private Dictionary<string, object> m_filterTable;

        /// <summary>
        /// Gets the number of records in the dataclass.<br/>
        /// The default implementation returns 0.
        /// </summary>
        public virtual int Count
        {
            get
            {
                // Subclasses that hold rows must override this.
                return 0;
            }
        }

        public virtual int ErrorValue
        {
            get;
            set;
        }

        public PageControl PageControl
        {
            get;
            private set;
        }

        public ComponentID ComponentId
        {
            get;
            set;
        }

        public BaseServer BaseServer
        {
            get;
            private set;
        }

        public Main MainClass
        {
            get;
            private set;
        }

        public virtual Type KeywordEnum
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the field id enumeration from a keyword string (readonly).
        /// </summary>
        /// <param name="keyword">Field field name as string. Ignores case.</param>
        /// <returns>Returns the field id number, or zero if key not found</returns>
        public virtual Int32 GetObjectIdFromKeyword( string keyword)
        {
            try
            {
                // Unknown names, a null name, or a null KeywordEnum all end in the catch and
                // return 0. For example, "name" matches a member Name = 3 and gives 3.
                return (Int32)Enum.Parse(KeywordEnum, keyword, true);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Indicates if there are outstanding changes to this dataclass instance that has not been saved.<br/>
        /// Default implementation returns false.
        /// </summary>
        public virtual bool HasChanges
        {
            get { return false; }
        }
        
        

        /// <summary>
        /// Hashtable holding filter conditions for dataclass.
        /// </summary>
        protected Dictionary<string, object> FilterTable
        {
            get { return m_filterTable; }
            private set { m_filterTable = value; }
        }
        
        /// <summary>
        /// String that holds sorting for dataclass.
        /// </summary>
        protected virtual string SortOrder { get; private set; }

        /// <summary>
        /// type safe access to column values.<br/>
        /// get will not throw exceptions if data cannot be returned, or keyword points to unknown field.<br/>
        /// set will set the data, but ignores columns that does not exist in the dataclass.
        /// </summary>
        /// <param name="keyword">Must be a keyword in the DataColums enum of this class.</param>
        /// <returns>Value for the column</returns>
        public virtual object this[string keyword]
        {
            get
            {
                // A failed lookup returns null instead of throwing, and setting an unknown keyword
                // is silently ignored.
                if( KeywordEnum != null && !String.IsNullOrEmpty(keyword))
                {
                    Int32 objectId=GetObjectIdFromKeyword(keyword);
                    if( objectId > 0)
                    {
                        return bdGetValue(objectId);
                    }
                }
                return null;
            }
            set
            {
                if(KeywordEnum!=null && !String.IsNullOrEmpty(keyword))
                {
                    try
                    {
                        Int32 objectId = GetObjectIdFromKeyword(keyword);
                        if( objectId > 0)
                        {
                            bdSetValue(objectId, value);
                        }
                    }
                    catch
                    {
                        
                    }
                }
            }
        }
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Always reports success, so dynamic writes to unknown members never throw.
            this[binder.Name] = value;
            return true;
        }
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Unknown dynamic members read as null instead of raising a binder error.
            result = this[binder.Name];
            return true;
        }
        /// <summary>
        /// sets the data classes attached to this instance of dataclass to be shared data classes.<br/>
        /// This means that the dataclass is shared and is always connected to a postback action on the GUI.<br/>
        /// Therefore, all functions that normally changes data will have no effect (and for instance return ReadOnly as error).<br/>
        /// this is primarely a measure to signal the Actions of rthe component that the code is executing as localized actions.
        /// </summary>
        public bool SharedDataClass { get; set; }

        #region IDisposable Members

        /// <summary>
        /// method to suppress finalizatiopn of the class, if the object is propertly disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Utillity method to dispose the base data class.<br/>
        /// This method can be overriden to alow for distruction of other members. Always call back to ancestor methods.
        /// </summary>
        /// <param name="disposing">indicator that method has been called with explicit call from GC.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // These calls run before the fields are set to null below, so each object can
                    // release its own contents first.
                    this.PageControl.DisposeObject();
                    m_valueTable.DisposeObject();
                    m_errorTable.DisposeObject();
                    this.FilterTable.DisposeObject();
                    m_propertyTable.DisposeObject();
                    m_valueTable = null;
                    m_errorTable = null;
                    m_filterTable = null;
                    PageControl = null;
                    m_propertyTable = null;
                }
                m_disposed = true;
            }
        }

        ~BaseDataClass()
        {
            // The finalizer passes false, so only the disposed flag is set and no managed members
            // are touched.
            Dispose(false);
        }

        #endregion

        #region internal & protected methods
        /// <summary>
        /// Sets a filter condition in the dataclass.
        /// </summary>
        /// <param name="keyword">keyword value of the field.</param>
        /// <param name="value">value to set field to.</param>
        /// <returns>returns true if operation successful otherwise false.</returns>
        public virtual bool bdSetFilterCondition( System.Enum keyword,  object value)
        {
            return bdSetFilterCondition(keyword.ToString(), value);
        }

        public virtual object bdGetFilterCondition( System.Enum keyword)
        {
            // A null enum becomes a null keyword, which the overload below answers with null.
            return bdGetFilterCondition(keyword != null ? keyword.ToString() : null);
        }

        public virtual object bdGetFilterCondition( String keyword)
        {
            if(keyword == null || !m_filterTable.TryGetValue(keyword,out var value))
                value = null;
            return value;
        }

        public virtual void bdRemoveFilterCondition( System.Enum keyword)
        {
            bdRemoveFilterCondition(keyword != null ? keyword.ToString() : null);
        }

        public virtual void bdRemoveFilterCondition( String keyword)
        {
            if(keyword == null) return;
            if(m_filterTable.ContainsKey(keyword))
            {
                m_filterTable.Remove(keyword);
            }
        }

        /// <summary>
        ///  Set a filtercondition on fieldvalue by name,<br/>generates a "filter" filtercondition for the dataclass to be used in next call to PostData (or similar).
        /// </summary>
        /// <param name="keyword">keyword value of the field.</param>
        /// <param name="value">value to set field to.</param>
        /// <returns>returns true if operation successful else false</returns>
        public virtual bool bdSetFilterCondition( string keyword,  Object value)
        {
            if (string.IsNullOrEmpty(keyword)) return false;
            // Filter keys are trimmed and lowercased, so " Filter " is treated as the "filter"
            // key.
            keyword = keyword.Trim().ToLower();
            if (keyword == "filter")
            {
                // A null value for the "filter" key throws here.
                string strValue = value.ToString();
                int ptr1 = strValue.IndexOf('{');
                while (ptr1 >= 0)
                {
                    // Looks for the first '}' from the start of the string, not after the '{'.
                    // When that brace comes before the '{', every '{' is blanked out instead.
                    int ptr2 = strValue.IndexOf('}');
                    bool fFound = false;
                    if (ptr2 > ptr1)
                    {
                        var target = strValue.Substring(ptr1, ptr2 - ptr1 + 1);
                        var replace = strValue.Substring(ptr1 + 1, ptr2 - ptr1 - 1);

                        if (!string.IsNullOrEmpty(replace))
                        {
                            // Any prefix up to the first dot is dropped, so "{t.Name}" is mapped
                            // as "Name". A field that cannot be mapped is written back unchanged,
                            // without its braces.
                            string replace1 = replace.Substring(replace.IndexOf('.') + 1);
                            string strMapped = MapFilterField(replace1);
                            if (strMapped != null)
                            {
                                strValue = strValue.Replace(target, strMapped);
                                fFound = true;
                            }
                        }
                        if (!fFound)
                        {
                            // Each replacement removes that brace pair, so the loop always moves
                            // forward.
                            strValue = strValue.Replace(target, replace);
                        }
                    }
                    else
                    {
                        strValue = strValue.Replace('{', ' ');
                    }
                    ptr1 = strValue.IndexOf('{');
                }
                value = strValue;
            }
            // A repeated keyword overwrites the earlier condition.
            m_filterTable[keyword] = value;
            return true;
        }

        /// <summary>
        /// Drops all filtering and sorting currently applied to the dataclass. 
        /// </summary>
        public virtual void bdResetFilterCondition()
        {
            m_filterTable.Clear();
            SortOrder = null;
        }


        /// <summary>
        /// return true if filtering is in place.
        /// </summary>
        /// <returns>Returns true if filtering is in place</returns>
        public Boolean HasFilter()
        {
            return m_filterTable.Count > 0;
        }

        /// <summary>
        /// Return true if a sort order is in place.
        /// </summary>
        /// <returns>Returns true if Sortorder is used</returns>
        public Boolean HasSortOrder()
        {
            // An empty string counts as no sort order, the same as null.
            return !String.IsNullOrEmpty(SortOrder);
        }
        
        public virtual ErrorCodes bdRequeryFilterCondition()
        {
            ClearFieldErrors();
            return ErrorCodes.None;
        }

        public virtual ErrorCodes bdRequerySortCondition()
        {
            ClearFieldErrors();
            return ErrorCodes.None;
        }

        /// <summary>
        /// Sets the value of a column based on keyword Id.
        /// </summary>
        /// <param name="objectId">Id of column</param>
        /// <param name="value">Value of column</param>
        public virtual void bdSetValue( Int32 objectId,  object value)
        {
            // Ids of 0 or below are ignored, matching the "not found" result of
            // GetObjectIdFromKeyword.
            if(objectId > 0)
            {
                if(m_valueTable == null)
                {
                    m_valueTable = new Dictionary<int, object>();
                }
                if(value is String strValue)
                {
                    // Strings are stored trimmed, so "  x " reads back as "x".
                    m_valueTable[objectId] = strValue.Trim();
                }
                else
                {
                    m_valueTable[objectId] = value;
                }
            }
        }

        /// <summary>
        /// Sets the value of a column based on keyword.
        /// </summary>
        /// <param name="columnName">keyword for column</param>
        /// <param name="value">Value of column</param>
        public virtual void bdSetValue( String columnName,  object value)
        {
            try
            {
                Int32 objectId = GetObjectIdFromKeyword(columnName);
                if( objectId > 0)
                {
                    bdSetValue(objectId,value);
                }
            }
            catch (Exception)
            {
                Logging.LogError(Severity.Medium, "Invalid column name {0}", columnName);
            }
        }

        /// <summary>
        /// Sets the value of a column given by a field enum member.
        /// </summary>
        /// <param name="keyword">Field enum member: a member of KeywordEnum by its id, of another enum by its name.</param>
        /// <param name="value">Value of column</param>
        public void bdSetValue(System.Enum keyword, object value)
        {
            if (keyword.GetType() == KeywordEnum)
                bdSetValue(Convert.ToInt32(keyword), value);
            else
                bdSetValue(keyword.ToString(), value);
        }

        /// <summary>
        /// Gets the field id of a field enum member: a member of KeywordEnum by its id, of another enum by its name.
        /// </summary>
        private Int32 _GetFieldId(System.Enum keyword)
        {
            return keyword.GetType() == KeywordEnum ? Convert.ToInt32(keyword) : GetObjectIdFromKeyword(keyword.ToString());
        }

        public object bdGetValue(System.Enum keyword) => bdGetValue(_GetFieldId(keyword));
        public DateTime bdGetDateTime(System.Enum keyword) => bdGetDateTime(_GetFieldId(keyword));
        public String bdGetString(System.Enum keyword) => bdGetString(_GetFieldId(keyword));
        public Int32 bdGetInt(System.Enum keyword) => bdGetInt(_GetFieldId(keyword));
        public String bdGetString(Int64 objectId) => bdGetString((Int32)objectId);
        public Int32 bdGetInt(Int64 objectId) => bdGetInt((Int32)objectId);
        public Double bdGetDouble(System.Enum keyword) => bdGetDouble(_GetFieldId(keyword));
        public Decimal bdGetDecimal(System.Enum keyword) => bdGetDecimal(_GetFieldId(keyword));
        public Boolean bdGetBool(System.Enum keyword) => bdGetBool(_GetFieldId(keyword));

        /// <summary>
        /// Special request to post a value to a dataclass/field from a query string or a form post.<br/>
        /// This function is typically called by a (post) dispatcher in a web environment.
        /// </summary>
        /// <param name="key">keyword</param>
        /// <param name="value">value</param>
        /// <param name="moduleName">module name</param>
        public virtual void bdPostValue( String key,  String value,  String moduleName) { }

        public virtual void bdPostValue( String strKey,  String strValue) => bdPostValue(strKey, strValue, null);

        public virtual object bdGetValue( Int32 objectId)
        {
            object value = null;
            // Gives null when nothing has been stored yet or the id is missing.
            m_valueTable?.TryGetValue(objectId, out value);
            return value;
        }

        /// <summary>
        /// Returns a DateTime value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as DateTime</returns>
        public DateTime bdGetDateTime( Int32 objectId)
        {
            // Missing, DBNull or unconvertible values give 1970-01-01, not DateTime.MinValue.
            DateTime value = new DateTime(1970, 1, 1);
            if(objectId > 0)
            {
                var o = bdGetValue(objectId);
                if(o != null && o != DBNull.Value)
                {
                    if(o.GetType()==typeof(DateTime))
                    {
                        value = (DateTime)o;
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToDateTime(o);
                        }
                        catch
                        {
                            
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a String value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as string</returns>
        public String bdGetString(Int32 objectId)
        {
            String value = "";
            if(objectId > 0)
            {
                object o = bdGetValue(objectId);
                if(o != null && o != DBNull.Value)
                {
                    // Null and DBNull both give an empty string, never null.
                    value = o.ToString();
                }
            }
            return value;
        }

        /// <summary>
        /// Returns an Int32 value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as Int32</returns>
        public Int32 bdGetInt(Int32 objectId)
        {
            Int32 value = 0;
            if(objectId > 0)
            {
                var o = bdGetValue(objectId);
                // Unlike the string and date getters, DBNull is not checked here. It fails to
                // convert and gives 0.
                if(o != null)
                {
                    if(o.GetType()==typeof(Int32))
                    {
                        value = (Int32)o;
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToInt32(o);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a Double value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as Double</returns>
        public Double bdGetDouble(Int32 objectId)
        {
            Double value = 0d;
            if(objectId > 0)
            {
                var o = bdGetValue(objectId);
                if(o != null)
                {
                    if(o.GetType() == typeof(Double))
                    {
                        value = (Double)o;
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToDouble(o);
                        }
                        catch
                        {
                            // Any value that fails to convert gives 0, including numbers out of
                            // range for a Double.
                            value = 0;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a Decimal value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as Decimal</returns>
        public Decimal bdGetDecimal(Int32 objectId)
        {
            Decimal value = default;
            if(objectId > 0)
            {
                var o = bdGetValue(objectId);
                if(o != null)
                {
                    if(o.GetType()==typeof(Decimal))
                    {
                        value = (Decimal)o;
                    }
                    else
                    {
                        try
                        {
                            value = Convert.ToDecimal(o);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns a Boolean value for a field from its objectId.
        /// </summary>
        /// <param name="objectId">ID of field</param>
        /// <returns>Returns value of column as Boolean</returns>
        public Boolean bdGetBool(Int32 objectId)
        {
            if(objectId > 0)
            {
                var o = bdGetValue(objectId);
                if(o != null)
                {
                    if(o.GetType() == typeof(Boolean))
                    {
                        return (Boolean)o;
                    }
                    try
                    {
                        // A string converts only if it reads "true" or "false" (any case). Other
                        // text gives false.
                        return Convert.ToBoolean(o);
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Dataclass override method for initializing dataclass without reading data.
        /// </summary>
        public virtual void bdInitData()
        {
            m_valueTable?.Clear();
            // Unlike bdInitNewRecord, this also clears the field errors.
            FilterTable.Clear();
            SortOrder = null;
            ClearFieldErrors();
        }

        /// <summary>
        /// Initialize the dataclass for start a newrecord transaction.
        /// </summary>
        /// <returns>Error values of the transactions of the dataclass.</returns>
        public virtual ErrorCodes bdInitNewRecord()
        {
            m_valueTable?.Clear();
            FilterTable.Clear();
            SortOrder = null;
            return ErrorCodes.None;
        }

        /// <summary>
        /// Performs the tasks associated with updating the current record.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes PostData()
        {
            ClearFieldErrors();
            return ErrorCodes.None;
        }

        /// <summary>
        /// Retrieves the first record from the dataclass.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdFetchFirst()
        {
            ClearFieldErrors();
            // The base class holds no rows, so enumerating it yields nothing.
            return ErrorCodes.EOF;
        }

        /// <summary>
        /// Retrieves the next record from the dataclass.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdFetchNext()
        {
            ClearFieldErrors();
            return ErrorCodes.EOF;
        }

        /// <summary>
        /// Sets the dataclass in edit mode.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdEditRecord()
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Saves current record to datastore.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdSaveRecord()
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Adds a new record?
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdAddNewRecord()
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Deletes all records from the dataclass.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdDeleteAll()
        {
            ClearFieldErrors();
            return ErrorCodes.None;
        }

        /// <summary>
        /// Deletes the current selection from the dataclass.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdDeleteSelection()
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Deletes the current record from the dataclass.
        /// </summary>
        /// <returns></returns>
        public virtual ErrorCodes bdDeleteRecord()
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Gets the field's label from it's field id.
        /// </summary>
        /// <param name="fieldId">Field id</param>
        /// <returns>Returns the label of the object </returns>
        public virtual String GetFieldObjectName(Int32 fieldId)
        {
            // Throws if KeywordEnum is null. The callers shown here check for that before calling.
            if(!Enum.IsDefined(KeywordEnum, fieldId))
            {
                return null;
            }
            return Enum.GetName(KeywordEnum, fieldId);
        }

        /// <summary>
        /// Remaps a field id to storage for filtering datahandling.<br/>
        /// This version will remap a readonly fieldname to the real name (i.e. remove "_" from the start of the name).
        /// </summary>
        /// <param name="keyword">Search for database fieldname by keyword</param>
        /// <returns>Returns the real database fieldname string</returns>
        public virtual String MapFilterField(String keyword)
        {
            if(KeywordEnum != null)
            {
                Int32 objectId = GetObjectIdFromKeyword(keyword);              
                if(objectId > 0)
                {
                    String strLabel = GetFieldObjectName(objectId);
                    if(strLabel != null)
                    {
                        return strLabel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Remaps a field id to storage for sortorder datahandling.
        /// </summary>
        /// <param name="keyword">Search for database fieldname by keyword</param>
        /// <returns>Returns the real database fieldname string</returns>
        public virtual String MapSortOrderField(String keyword)
        {
            if(KeywordEnum != null)
            {
                Int32 objectId = GetObjectIdFromKeyword(keyword);
                if(objectId > 0)
                {
                    String strLabel = GetFieldObjectName(objectId);
                    if(strLabel != null)
                    {
                        return strLabel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Dataclass helper that may be called by the backend when (language) culture has changed.
        /// </summary>
        /// <param name="culture">new culture name</param>
        public virtual void OnChangeLanguage(String culture)
        {
        }

        /// <summary>
        /// Notifies data class that a user (customer) has logged on.
        /// </summary>
        public virtual void OnLogonUser()
        {
        }

        /// <summary>
        /// Retrieves a list constructed of the same type as current dataclass.
        /// </summary>
        /// <param name="selectList">IDictionary to receive list</param>
        /// <returns></returns>
        public virtual ErrorCodes GetSelectList( IDictionary selectList)
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Retrieve a select list for a specific field in the dataclass.
        /// </summary>
        /// <param name="fieldId">Field id</param>
        /// <param name="filter">Filter containing field values that has been filled at the first level.</param>
        /// <param name="selectList">IDictionary to receive list</param>
        /// <returns></returns>
        public virtual ErrorCodes GetSelectList(Int32 fieldId,  IDictionary filter,  IDictionary selectList)
        {
            return ErrorCodes.None;
        }

        /// <summary>
        /// Indicate (flags) a field in the dataclass as containing an (transaction) error stored in errorId.<br/>
        /// If errorId > 0 the ErrorValue property is set to 1;
        /// </summary>
        /// <param name="field">any object instance Field id and the errorId should be valid</param>
        /// <param name="errorId">if 0 cancels flagging. If > 0 provides error id</param>
        public virtual void SetFieldError(object field, Int32 errorId)
        {
            if(field != null)
            {
                if(errorId > 0)
                {
                    // Any positive error sets ErrorValue to 1. A zero is still stored and reads
                    // back as "no error".
                    ErrorValue = 1;
                }
                if(m_errorTable == null)
                {
                    m_errorTable = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                }
                m_errorTable[field.ToString()] = errorId;
            }
        }

        /// <summary>
        /// Get error routine for a flagged field in the page model.
        /// </summary>
        /// <param name="field">any object instance Field id and the errorId should be validcontaining an error routine</param>
        /// <returns>Returns 0 if no error indicated, else error id</returns>
        public virtual Int32 GetFieldError(object field)
        {
            Int32 errorId = 0;
            // Tries the exact text first. For a string with no entry, it then tries the numeric
            // keyword id, so an error stored under id 3 is also found as "Name".
            if(m_errorTable != null && field!=null && !m_errorTable.TryGetValue(field.ToString(), out errorId) && field is string)
            {
                // An unknown name gives id 0, which is looked up as the key "0".
                var keywordId=GetKeywordId(field as string);
                m_errorTable.TryGetValue(keywordId.ToString(), out errorId);
            }
            return errorId;
        }

        /// <summary>
        /// Clear and reset all flags indicating errors on fields.
        /// </summary>
        public virtual void ClearFieldErrors()
        {
            if(m_errorTable != null)
            {
                m_errorTable.Clear();
            }
            ErrorValue = 0;
        }

        /// <summary>
        /// Set a property value in the dataclass. Properties in a dataclass is always string values.
        /// </summary>
        /// <param name="key">name of the property.</param>
        /// <param name="value">string value of the property</param>
        public virtual void SetProperty(String key, String value)
        {
            if(m_propertyTable == null)
            {
                m_propertyTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            // Keys ignore case, and a null key throws.
            m_propertyTable[key] = value;
        }

        /// <summary>
        /// Get a property valuye from the dataclass as a string value.
        /// </summary>
        /// <param name="key">The key of the property to be retrieved</param>
        /// <returns>Returns value of property if found else null.</returns>
        public virtual String GetProperty(String key)
        {
            if(m_propertyTable != null && m_propertyTable.TryGetValue(key, out var value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Get the key id of a keyword. Returns 0 if keywordEnum indicate no corresponding field.
        /// </summary>
        /// <param name="keyword">name of keyword</param>
        /// <returns>Returns keyid id or 0.</returns>
        public virtual int GetKeywordId(string keyword)
        {
            if(KeywordEnum != null)
            {
                try
                {
                    return GetObjectIdFromKeyword(keyword);
                }
                catch
                {
                }
            }
            return 0;
        }
        #endregion

        #region Page methods

        /// <summary>
        /// Enumeration of records in a dataclass from first to last record.<br/>Iterates through the dataclass using bdFetchFirst and bdFetchNext.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Each step yields the same instance moved to the next record. Items must be read
            // before moving on and must not be kept.
            if(bdFetchFirst() == ErrorCodes.None)
            {
                do
                {
                    yield return this;
                } while(bdFetchNext() == ErrorCodes.None);
            }
        }

        /// <summary>
        /// Enumeration of records in a dataclass from first to last record.<br/>Iterates through the dataclass using bdFetchFirst and bdFetchNext.
        /// </summary>
        IEnumerator<BaseDataClass> IEnumerable<BaseDataClass>.GetEnumerator()
        {
            if(bdFetchFirst() == ErrorCodes.None)
            {
                do
                {
                    yield return this;
                } while(bdFetchNext() == ErrorCodes.None);
            }
        }

        /// <summary>
        /// Initialize or reset the pagecontrol structure. 
        /// </summary>
        public void InitPageControl()
        {
            // An existing PageControl is reset in place, so outside references to it stay valid.
            if (PageControl == null)
                PageControl = new PageControl();
            else
                PageControl.Reset();
        }
        /// <summary>
        /// Adds a sort filter of fields based on a comma separated list of fields.
        /// </summary>
        /// <param name="sortOrder">The comma separated list of fields to sort by</param>
        /// <param name="sortDirection">An optional sort direction to use if none is specified in the sortOrder parameter</param>
        public void bdSetSortCondition(string sortOrder, string sortDirection = null)
        {
            if (string.IsNullOrEmpty(sortOrder))
            {
                // Does not return here. The loop below still runs over the parsed empty order, and
                // SortOrder is set to whatever it builds.
                SortOrder = null;
            }
            StringBuilder strSort = new StringBuilder();
            foreach (var kv in Utility.ParseSortOrder(sortOrder))
            {
                // Any prefix up to the first dot is dropped, and names that cannot be mapped are
                // kept as written.
                string key = kv.Key.Substring(kv.Key.IndexOf('.') + 1);
                string strTemp = MapSortOrderField(key);
                if (strTemp != null)
                {
                    key = strTemp;
                }
                if (strSort.Length > 0)
                {
                    strSort.Append(',');
                }
                // A non-empty sortDirection overrides every per-field direction. Anything other
                // than "desc" counts as ascending. For example, ("Name desc,Price", null) gives
                // "Name desc,Price asc".
                bool isAscending = !String.Equals(!string.IsNullOrEmpty(sortDirection) ? sortDirection : kv.Value, "desc", StringComparison.OrdinalIgnoreCase);
                strSort.Append(key);
                strSort.Append(' ');
                strSort.Append(isAscending ? "asc" : "desc");
            }
            SortOrder = strSort.ToString();
        }
        #endregion
    }
}

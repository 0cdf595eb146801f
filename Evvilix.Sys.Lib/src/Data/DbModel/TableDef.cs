/*
 * Holds the schema of one table as deserialized from XML: its columns, keys and foreign keys, each
 * kept in an ArrayList and exposed to the serializer as array properties. Lookups by column name
 * or alternate name go through two case-insensitive hashtables. _BuildIndex rebuilds both whenever
 * the Columns array is assigned, which is the only way columns enter the table. Keys and foreign
 * keys are searched linearly by name, ignoring case. AddKey and AddForeignKey skip incomplete or
 * duplicate-named entries, while the Keys setter adds whatever it is given.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

namespace Evvilix.Sys.Lib.Data.DbModel
{

    /// <summary>
    /// 表定义
    /// </summary>
    public class TableDef
    {
        #region Fields 
        private readonly System.Collections.ArrayList m_Columns;
        /// <summary>
        /// These map alternate names and names to their ColumnDef, ignoring case, and reflect the
        /// column list as of the last assignment to Columns.
        /// </summary>
        private readonly IDictionary m_ColumnsIndexByAltName;
        private readonly IDictionary m_ColumnsIndexByName;
        private readonly System.Collections.ArrayList m_Foreignkeys;
        private readonly System.Collections.ArrayList m_Keys;
        #endregion Fields 
        #region Constructors 
        public TableDef()
        {
            m_Keys = new System.Collections.ArrayList();
            m_Columns = new System.Collections.ArrayList();
            m_Foreignkeys = new System.Collections.ArrayList();
            m_ColumnsIndexByName = CollectionsUtil.CreateCaseInsensitiveHashtable();
            m_ColumnsIndexByAltName = CollectionsUtil.CreateCaseInsensitiveHashtable();
        }

        public TableDef(string name)
            : this()
        {
            Name = name;
        }
        #endregion Constructors 
        #region Properties
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute]
        public string Owner { get; set; }

        [XmlArrayItem(typeof(ColumnDef), ElementName = "ColDef")]
        public ColumnDef[] Columns
        {
            // ToArray returns a new array, so replacing slots in it does not alter the table; to
            // add or remove columns, assign a whole new array.
            get { return (ColumnDef[])m_Columns.ToArray(typeof(ColumnDef)); }
            set
            {
                // Clearing the list and then rebuilding both indexes keeps lookups in step with
                // it; a null value leaves the table with no columns.
                m_Columns.Clear();
                if (value != null)
                {
                   foreach(ColumnDef col in value)
                   {
                       try
                       {
                           m_Columns.Add(col);
                       }
                       catch{}
                   }
                }
                _BuildIndex();
            }
        }

        public int ColumnCount
        {
            get { return m_Columns.Count; }
        }

        [XmlArrayItem]
        public Key[] Keys
        {
            get { return (Key[])m_Keys.ToArray(typeof(Key)); }
            set
            {
                // Unlike AddKey, this performs no check for null keys or repeated names, so XML
                // with two keys of the same name keeps both and GetKey finds the first.
                m_Keys.Clear();
                if (value != null)
                {
                    foreach (Key key in value)
                    {
                        try
                        {
                            m_Keys.Add(key);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        [XmlIgnore]
        public int KeysCount
        {
            get { return m_Keys.Count; }
        }

        [XmlIgnore]
        public Key PrimaryKey
        {
            // Returns the first key of type Primary in list order, or null when there is none.
            get
            {
                foreach (Key key in m_Keys)
                {
                    if (key.Type == KeyType.Primary)
                        return key;
                }
                return null;
            }
            set
            {
                // Only the first primary key found is removed. The value is then added only if it
                // has a name and is typed Primary, so assigning null or a key of another type just
                // removes the current primary key.
                Key old = null;
                foreach (Key key in m_Keys)
                {
                    if (key.Type == KeyType.Primary)
                    {
                        old = key;
                        break;
                    }
                }

                if (old != null)
                {
                    m_Keys.Remove(old);
                }

                if (value != null)
                {
                    if (value.Name != null && value.Type == KeyType.Primary)
                    {
                        try
                        {
                            m_Keys.Add(value);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        [XmlIgnore]
        public int Tag { get; set; }

        [XmlArrayItem]
        public ForeignKey[] ForeignKeys
        {
            get { return (ForeignKey[])m_Foreignkeys.ToArray(typeof(ForeignKey)); }
            set
            {
                // Each incoming key goes through AddForeignKey, so incomplete keys and names
                // already present (ignoring case) are dropped during deserialization.
                m_Foreignkeys.Clear();
                if (value != null)
                {
                    foreach (ForeignKey key in value)
                    {
                        AddForeignKey(key);
                    }
                }
            }
        }

        [XmlIgnore]
        public int ForeignKeysCount
        {
            get { return m_Foreignkeys.Count; }
        }

        #endregion Properties
        /// <summary>
        /// 获取一个键
        /// </summary>
        /// <param name="name">键名</param>
        /// <returns>返回键定义</returns>
        public Key GetKey(string name)
        {
            foreach (Key key in m_Keys)
            {
                // string.Compare treats two nulls as equal, so GetKey(null) returns the first key
                // whose Name is null.
                if (string.Compare(key.Name, name, true, CultureInfo.InvariantCulture) == 0)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// 添加一个键定义
        /// </summary>
        /// <param name="key">要添加的键定义</param>
        public void AddKey(Key key)
        {
            try
            {
                // Keys without a name are rejected. A name that matches an existing key, ignoring
                // case, is skipped silently, so the first definition wins.
                if (key != null && key.Name != null)
                {
                    if (GetKey(key.Name) == null)
                        m_Keys.Add(key);
                }
            }
            catch (Exception) { }
        }
 
        /// <summary>
        /// 添加一个外键定义
        /// </summary>
        /// <param name="fkey">要添加的外键定义</param>
        public void AddForeignKey(ForeignKey fkey)
        {
            try
            {
                // Name, Cols, Refkey and Reftable must all be set. If any is missing, or the name
                // already exists ignoring case, the key is skipped without error.
                if (fkey != null && fkey.Name != null &&
                    fkey.Cols != null && fkey.Refkey != null &&
                    fkey.Reftable != null && GetForeignKey(fkey.Name) == null)
                    m_Foreignkeys.Add(fkey);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// 根据指定的名称获得外键定义
        /// </summary>
        /// <param name="name">名称(忽略大小写)</param>
        public ForeignKey GetForeignKey(string name)
        {
            foreach (ForeignKey key in m_Foreignkeys)
            {
                if (string.Compare(key.Name, name, true, CultureInfo.InvariantCulture) == 0)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// 根据指定的名称获得列定义
        /// </summary>
        /// <param name="name">名称(忽略大小写)</param>
        public ColumnDef GetColumnDefByName(string name)
        {
            if (name != null)
                return m_ColumnsIndexByName[name] as ColumnDef;
            return null;
        }

        /// <summary>
        /// 根据指定的别名获得列定义
        /// </summary>
        public ColumnDef GetColumnDefByAltName(string alternateName)
        {
            if (alternateName != null)
                return m_ColumnsIndexByAltName[alternateName] as ColumnDef;
            return null;
        }

        /// <summary>
        /// 根据指定的名称或者别名获得列定义
        /// </summary>
        public ColumnDef GetColumnDef(string name)
        {
            ColumnDef result = null;
            if (name != null)
            {
                // Names take precedence over alternate names: if one column is named "Code" and
                // another has the alternate name "code", GetColumnDef("CODE") returns the first.
                result = m_ColumnsIndexByName[name] as ColumnDef;
                if (result == null)
                    return m_ColumnsIndexByAltName[name] as ColumnDef;
            }
            return result;
        }

        /// <summary>
        /// 根据指定的索引获得列定义
        /// </summary>
        /// <param name="index">索引</param>
        public ColumnDef GetColumnDef(int index)
        {
            // Out-of-range indexes, including negative ones, return null instead of throwing.
            if (index >= 0 && index < m_Columns.Count)
                return m_Columns[index] as ColumnDef;
            return null;
        }

        private void _BuildIndex()
        {
            m_ColumnsIndexByAltName.Clear();
            m_ColumnsIndexByName.Clear();
            // Columns are indexed in list order, so when two share a name or alternate name
            // ignoring case, the later one overwrites the earlier. Null entries and null names are
            // skipped.
            foreach (ColumnDef coldef in m_Columns)
            {
                if (coldef != null)
                {
                    if (coldef.AltName != null)
                        m_ColumnsIndexByAltName[coldef.AltName] = coldef;
                    if (coldef.Name != null)
                        m_ColumnsIndexByName[coldef.Name] = coldef;
                }
            }
        }
    }//class end
}//namespace end

/*
 * Describes a named, typed query parameter that is read from or written to XML. It keeps the
 * parameter's text content, its description and a default value stored as a string.
 * GetDefaultValue turns that string into a value of the runtime type mapped from SqlType.
 * GetDbType maps SqlType to an ADO.NET DbType. Both rely on helpers of DatabaseType.
 */
using System.Data;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Data.Sql;
using System.Globalization;


namespace Evvilix.Sys.Lib.Data.DbModel
{
    
    /// <summary>
    /// 变体参数
    /// 
    /// </summary>
public class QueryParam
    {
        #region Fields 
        private string m_content;
        private DatabaseType m_dbType;
        /// <summary>
        /// Kept exactly as written, without trimming, and converted to a typed value only inside
        /// GetDefaultValue.
        /// </summary>
        private string m_defaultValue;
        private string m_description;
        private string m_name;
        #endregion Fields 
        #region Constructors 
        public QueryParam() {}

        public QueryParam(string name, DatabaseType type, string description)
        {
            m_name = name;
            m_dbType = type;
            m_description = description;
        }

        #endregion Constructors 
        #region Properties
        [XmlAttribute]
        public string Name
        {
            get { return m_name; }
            // Trims the value and stores null for blank input, so "  id " becomes "id" and "   "
            // becomes null; Content and Description follow the same rule.
            set
            {
                if(value !=null)
                {
                    this.m_name=value.Trim();
                    if(m_name.Length==0)
                        this.m_name=null;
                }
                else 
                    this.m_name=null;
            }
        }

        /// <summary>
        /// Serialized as the element's inner text rather than as an attribute.
        /// </summary>
        [XmlText(typeof(string))]
        public string Content
        {
            get { return m_content; }
            set
            {
                if(value !=null)
                {
                    this.m_content=value.Trim();
                    if(m_content.Length==0)
                        this.m_content=null;
                }
                else 
                    this.m_content=null;
            }
        }

        [XmlAttribute]
        public string Description
        {
            get { return m_description; }
            set
            {
                if(value !=null)
                {
                    this.m_description=value.Trim();
                    if(m_description.Length==0)
                        this.m_description=null;
                }
                else 
                    this.m_description=null;
            }
        }

        [XmlAttribute]
        public DatabaseType SqlType
        {
            get { return m_dbType; }
            set { m_dbType = value; }
        }

        [XmlAttribute]
        public string DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        #endregion Properties
        /// <summary>
        /// 根据数据类型名称获得数据库类型
        /// </summary>
        public DbType GetDbType(DatabaseProvider provider)
        {
            return m_dbType.GetDbType();
        }

        /// <summary>
        /// 获得默认值
        /// </summary>
        public object GetDefaultValue()
        {
            object val;
            System.Type tp = Extensions.GetType(m_dbType);

            // Guid is handled separately because Convert.ChangeType has no string-to-Guid
            // conversion. Other types are parsed with the invariant culture, so "1.5" becomes 1.5
            // for a type mapped to double whatever the current culture.
            if(this.DefaultValue != null)
            {
                try
                {
                    val = tp == typeof(System.Guid)
                        ? (object)new System.Guid(m_defaultValue)
                        : System.Convert.ChangeType(m_defaultValue,tp, CultureInfo.InvariantCulture);
                }
                catch
                {
                    val = tp.GetBaseValue();
                }
            }
            else 
                val = tp.GetBaseValue();
            return val;
        }

    }//class end
}//namespace end

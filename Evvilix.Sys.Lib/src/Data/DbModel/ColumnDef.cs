/*
 * Describes one database column through XML attributes: name, alternate name, id, collation and
 * sequence strings, a DatabaseType, size, precision, scale and nullability. The stored type drives
 * every derived value. Size is reported only for string types, and SqlType and SqlXType pick a
 * code per type. Type goes through the Extensions mapping. DefaultValue is kept out of
 * serialization, so it exists only in memory.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Data.Sql;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public class ColumnDef
    {
        /// <summary>
        /// Every derived property (Size, SqlType, SqlXType, Type) reads this at call time, so
        /// changing DbType changes all of them at once.
        /// </summary>
        private DatabaseType m_columnType;
        private int m_iSize;
        private string m_strAltName;
        private string m_strCollate;
        private string m_strColumnId;
        private string m_strName;

        /// <summary>
        /// Both constructors start here, since the other one chains to this(): size 50, precision
        /// 18, scale 0, and AllowNull left false.
        /// </summary>
        public ColumnDef()
        {
            m_iSize = 50;
            Scale = 0;
            Precision = 18;
        }

        /// <summary>
        /// The size given here replaces the default 50, while precision and scale keep their
        /// defaults because this() runs first. The name is stored as given, without the trimming
        /// the Name setter applies.
        /// </summary>
        public ColumnDef(string name, DatabaseType columnType, int size, bool allowNull): this()
        {
            m_strName = name;
            m_columnType = columnType;
            m_iSize = size;
            AllowNull = allowNull;
        }

        [XmlAttribute]
        public string Name
        {
            get { return m_strName; }
            // Trims the value and stores null for null, empty or whitespace-only input, so " Id "
            // becomes "Id" and "   " becomes null. AltName, ColumnId and Collate follow the same
            // rule.
            set
            {
                if (value != null)
                {
                    m_strName = value.Trim();
                    if (m_strName.Length == 0)
                    {
                        m_strName = null;
                    }
                }
                else
                {
                    m_strName = null;
                }
            }
        }

        [XmlAttribute]
        public string AltName
        {
            get { return m_strAltName; }
            set
            {
                if (value != null)
                {
                    m_strAltName = value.Trim();
                    if (m_strAltName.Length == 0)
                        m_strAltName = null;
                }
                else
                {
                    m_strAltName = null;
                }
            }
        }

        [XmlAttribute]
        public string ColumnId
        {
            get { return m_strColumnId; }
            set
            {
                if (value != null)
                {
                    m_strColumnId = value.Trim();
                    if (m_strColumnId.Length == 0)
                        m_strColumnId = null;
                }
                else
                {
                    m_strColumnId = null;
                }
            }
        }

        [XmlAttribute(AttributeName = "Type")]
        public DatabaseType DbType
        {
            get { return m_columnType; }
            set { m_columnType = value; }
        }

        [XmlAttribute]
        public int Size
        {
            // The stored size is kept for every type but reported only for AnsiString and String.
            // For example, an Int32 column with size 50 reads back, and serializes, as 0, yet
            // shows 50 again if its type is switched to String.
            get
            {
                if (m_columnType == DatabaseType.AnsiString
                    || m_columnType == DatabaseType.String)
                    return m_iSize;
                return 0;
            }
            set { m_iSize = value; }
        }

        [XmlAttribute]
        public int Precision { get; set; }

        [XmlAttribute]
        public int Scale { get; set; }
        [XmlAttribute(AttributeName = "Null")]
        public bool AllowNull { get; set; }

        [XmlAttribute]
        public string Collate
        {
            get { return m_strCollate; }
            set
            {
                if (value != null)
                {
                    m_strCollate = value.Trim();
                    if (m_strCollate.Length == 0)
                        m_strCollate = null;
                }
                else
                {
                    m_strCollate = null;
                }
            }
        }

        [XmlAttribute(AttributeName = "Seq")]
        public string Sequence { get; set; }

        [XmlIgnore]
        public string SqlType
        {
            // Int16 and Int32 both map to int, and any type not listed (Boolean, Guid, Binary and
            // others) falls back to varchar, the same as the string types.
            get
            {
                switch (m_columnType)
                {
                    case DatabaseType.DateTime:
                        return "datetime";
                    case DatabaseType.Int16:
                    case DatabaseType.Int32:
                        return "int";
                    case DatabaseType.Int64:
                        return "bigint";
                    case DatabaseType.Double:
                        return "float";
                    case DatabaseType.AnsiString:
                    case DatabaseType.String:
                        return "varchar";
                    case DatabaseType.Text:
                        return "text";
                    case DatabaseType.Decimal:
                        return "decimal";
                    default:
                        return "varchar";
                }
            }
        }

        [XmlIgnore]
        public Type Type
        {
            // Delegates to Extensions.GetType, which returns string for any DatabaseType it does
            // not map.
            get { return Extensions.GetType(m_columnType); }
        }

        [XmlIgnore]
        public int SqlXType
        {
            // Codes follow the same case grouping as SqlType, and unlisted types get the same code
            // as the string types.
            get
            {
                switch (m_columnType)
                {
                    case DatabaseType.DateTime:
                        return 61;
                    case DatabaseType.Int16:
                    case DatabaseType.Int32:
                        return 56;
                    case DatabaseType.Int64:
                        return 127;
                    case DatabaseType.Double:
                        return 62;
                    case DatabaseType.Decimal:
                        return 106;
                    case DatabaseType.AnsiString:
                    case DatabaseType.String:
                        return 167;
                    case DatabaseType.Text:
                        return 35;
                    default:
                        return 167;
                }
            }
        }

        /// <summary>
        /// The serializer ignores this, so a value set here does not survive a round trip through
        /// XML.
        /// </summary>
        [XmlIgnore]
        public object DefaultValue { get; set; }
    }
}

using System.Data;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Data.Sql;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The class is used to define a parameter of a stored procedure.
    /// </summary>
    public class ProcedureParam
    {
        private DatabaseType m_DbType;
        private string       m_strDescription;
        private string       m_strName;

        /// <summary>
        ///     Create a new instance of the ProcedureParam class.
        /// </summary>
        public ProcedureParam()
        {
            this.SqlType = DatabaseType.String;
            this.Direction = ParameterDirection.Input;
        }

        /// <summary>
        ///     Create a new instance of the ProcedureParam class.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="dbType">Database type of the parameter.</param>
        public ProcedureParam(string name, DatabaseType dbType)
        {
            this.Name    = name;
            this.SqlType = dbType;
            this.Direction = ParameterDirection.Input;
        }

        /// <summary>
        ///     Create a new instance of the ProcedureParam class.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="dbType">Database type of the parameter.</param>
        /// <param name="size">The size of the parameter.</param>
        public ProcedureParam(string name, DatabaseType dbType, int size)
        {
            this.Name    = name;
            this.Size    = size;
            this.SqlType = dbType;
            this.Direction = ParameterDirection.Input;
        }

        /// <summary>
        ///     Create a new instance of the ProcedureParam class.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="dbType">Database type of the parameter.</param>
        /// <param name="size">The size of the parameter.</param>
        /// <param name="direction">The direction of the parameter.</param>
        public ProcedureParam(string name, DatabaseType dbType, int size, ParameterDirection direction)
        {
            this.Name      = name;
            this.Size      = size;
            this.SqlType   = dbType;
            this.Direction = direction;
        }

        /// <summary>
        ///     Create a new instance of the ProcedureParam class.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="dbType">Database type of the parameter.</param>
        /// <param name="size">The size of the parameter.</param>
        /// <param name="direction">The direction of the parameter.</param>
        /// <param name="nullable">Whether the value can be null.</param>
        public ProcedureParam(string name, DatabaseType dbType, int size, ParameterDirection direction, bool nullable)
        {
            this.Name       = name;
            this.Size       = size;
            this.SqlType    = dbType;
            this.Direction  = direction;
            this.IsNullable = nullable;
        }

        /// <summary>
        ///     Gets or sets the name of the parameter.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return this.m_strName;
            }

            // The name is trimmed, and a blank value becomes null. StoredProcedure drops
            // parameters that have a null name.
            set
            {
                if (value != null)
                {
                    this.m_strName = value.Trim();
                    if (this.m_strName.Length == 0)
                    {
                        this.m_strName = null;
                    }
                }
                else
                {
                    this.m_strName = null;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the description of the parameter.
        /// </summary>
        [XmlText]
        public string Description
        {
            get
            {
                return this.m_strDescription;
            }

            // Stored as XML text, trimmed, with blank values stored as null.
            set
            {
                if (value != null)
                {
                    this.m_strDescription = value.Trim();
                    if (this.m_strDescription.Length == 0)
                    {
                        this.m_strDescription = null;
                    }
                }
                else
                {
                    this.m_strDescription = null;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the Database type of the parameter.
        /// </summary>
        [XmlAttribute]
        public DatabaseType SqlType
        {
            get
            {
                return this.m_DbType;
            }

            set
            {
                this.m_DbType = value;
            }
        }

        /// <summary>
        ///     Gets or sets the direction.
        /// </summary>
        [XmlAttribute]
        public ParameterDirection Direction { get; set; }

        /// <summary>
        ///     Gets or sets the size of the parameter.
        /// </summary>
        [XmlAttribute]
        public int Size { get; set; }

        /// <summary>
        ///     Gets or sets whether the value can be null.
        /// </summary>
        [XmlAttribute]
        public bool IsNullable { get; set; }

        /// <summary>
        ///     Gets the standard db type that the parameter represent.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <returns>The standard db type that the parameter represent.</returns>
        public DbType GetDbType(DatabaseProvider provider)
        {
            switch (provider)
            {
                case DatabaseProvider.SqlClient:
                default:
                    return this.m_DbType.GetDbType();
            }
        }
    }
}

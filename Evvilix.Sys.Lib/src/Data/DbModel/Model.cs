using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The root of the database model.
    /// </summary>
    public class Model
    {
        private readonly List<DataBatch>                          m_dataBatches;
        private readonly Dictionary<string, Function>             m_functions;
        private readonly Dictionary<string, QueryDef>             m_queries;
        private readonly Dictionary<string, StoredProcedure>      m_storedProcedures;
        /// <summary>
        /// Every name-keyed collection ignores case, so "Orders" and "ORDERS" are the same entry.
        /// </summary>
        private readonly Dictionary<string, TableDef>             m_tables;
        private readonly Dictionary<string, View>                 m_views;
        /// <summary>
        /// The defaults are Size 10 and MaxSize 1024 (both MB), with a file growth of 10.
        /// </summary>
        private          int m_fileGrowth = 10;
        private          int m_maxSize    = 1024;
        private          int m_size       = 10;
        private          string m_modelPath;
        private          string m_version       = "1.0";
        
        /// <summary>
        ///     Initialize a new instance of the Model class.
        /// </summary>
        public Model()
        {
            this.m_dataBatches = new List<DataBatch>();
            this.m_views = new Dictionary<string, View>(StringComparer.OrdinalIgnoreCase);
            this.m_tables = new Dictionary<string, TableDef>(StringComparer.OrdinalIgnoreCase);
            this.m_queries = new Dictionary<string, QueryDef>(StringComparer.OrdinalIgnoreCase);
            this.m_functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase);
            this.m_storedProcedures = new Dictionary<string, StoredProcedure>(StringComparer.OrdinalIgnoreCase);
        }
        
        /// <summary>
        ///     Gets or sets the name of the database model.
        /// </summary>
        [XmlElement(ElementName = "ModelName")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the owner of the database model.
        /// </summary>
        [XmlElement(ElementName = "Owner")]
        public string Owner { get; set; }
        
        /// <summary>
        ///     Gets or sets the database path in physical storage.
        /// </summary>
        [XmlElement(ElementName = "DatabasePath")]
        public string DatabasePath { get; set; }
        
         /// <summary>
        ///     Gets or sets the version of the database model.
        /// </summary>
        [XmlElement(ElementName = "ModelVersion")]
        public string Version
        {
            get
            {
                return this.m_version;
            }
            
            set
            {
                this.m_version = value;
            }
        }

        /// <summary>
        ///     Gets or sets the size of the database, unit MB.
        /// </summary>
        [XmlElement(ElementName = "Size")]
        public int Size
        {
            get
            {
                return this.m_size;
            }
            set
            {
                // Size is clamped to the range 10 to 1000. When MaxSize is at or below Size,
                // MaxSize is raised to match and growth is set to 0. Otherwise growth is (MaxSize
                // - Size) / 100, with a minimum of 5. For example, Size 200 with MaxSize 1024
                // gives 824 / 100 = 8.
                if (value < 10)
                {
                    this.m_size = 10;
                }
                else if (value > 1000)
                {
                    this.m_size = 1000;
                }
                else
                {
                    this.m_size = value;
                }

                if (this.m_maxSize <= m_size)
                {
                    this.m_maxSize = m_size;
                    this.m_fileGrowth = 0;
                }
                else
                {
                    this.m_fileGrowth = (this.m_maxSize - this.m_size) / 100;
                    if (this.m_fileGrowth < 5)
                    {
                        this.m_fileGrowth = 5;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets or sets the max size of the database, unit MB.
        /// </summary>
        [XmlElement(ElementName = "MaxSize")]
        public int MaxSize
        {
            get
            {
                return this.m_maxSize;
            }
            set
            {
                // MaxSize is clamped to the range 100 to 100000. When Size is at or above it, Size
                // is reset to 100 and growth to 0. For example, MaxSize 5000 with Size 10 gives
                // 4990 / 100 = 49.
                if (value < 100)
                {
                    this.m_maxSize = 100;
                }
                else if (value > 100000)
                {
                    this.m_maxSize = 100000;
                }
                else
                {
                    this.m_maxSize = value;
                }

                // XML loading sets Size before MaxSize, in element order, so the order of the
                // elements decides the final values.
                if (this.m_size >= m_maxSize)
                {
                    this.m_size = 100;
                    this.m_fileGrowth = 0;
                }
                else
                {
                    this.m_fileGrowth = (this.m_maxSize - this.m_size) / 100;
                    if (this.m_fileGrowth < 5)
                    {
                        this.m_fileGrowth = 5;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the size of database growth automatically, unit MB.
        /// </summary>
        [XmlIgnore]
        public int Filegrowth
        {
            get
            {
                return this.m_fileGrowth;
            }
        }       
        
        /// <summary>
        ///     Gets or sets all the table definitions of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "TableDef", Type = typeof(TableDef))]
        public TableDef[] Tables
        {
            get
            {
                return this.m_tables.Values.ToArray();
            }
        
            // A null array throws here. Items with the same name overwrite each other, so the last
            // one wins.
            set
            {
                this.m_tables.Clear();
            
                foreach (var table in value)
                {
                    this.AddTable(table);
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets all the stored procedure definitions of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "StoredProcedure", Type = typeof(StoredProcedure))]
        public StoredProcedure[] StoredProcedures
        {
            get
            {
                return this.m_storedProcedures.Values.ToArray();
            }
        
            set
            {
                // A null array throws. Each item gets its ParentModel set through
                // AddStoredProcedure.
                this.m_storedProcedures.Clear();
            
                foreach (var storedProcedure in value)
                {
                    this.AddStoredProcedure(storedProcedure);
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets all the function definitions of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "Function", Type = typeof(Function))]
        public Function[] Functions
        {
            get
            {
                return this.m_functions.Values.ToArray();
            }
            
            set
            {
                this.m_functions.Clear();
                
                foreach (var function in value)
                {
                    this.AddFunction(function);
                }
            }
          
        }
        
        /// <summary>
        ///     Gets or sets all the view definitions of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "View", Type = typeof(View))]
        public View[] Views
        {
            get
            {
                return this.m_views.Values.ToArray();
            }
            
            set
            {
                this.m_views.Clear();
                
                foreach (var view in value)
                {
                    this.AddView(view);
                }
            }
          
        }
        
        /// <summary>
        ///     Gets the query definition(s) of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "Query", Type = typeof(QueryDef))]
        public QueryDef[] Queries
        {
            get
            {
                return this.m_queries.Values.ToArray();
            }
            
            set
            {
                this.m_queries.Clear();
                
                foreach (var queryDef in value)
                {
                    this.AddQuery(queryDef);
                }
            }
        }
        
        /// <summary>
        ///     Gets the data batch(es) of the database model.
        /// </summary>
        [XmlArrayItem(ElementName = "DataBatch", Type = typeof(DataBatch))]
        public DataBatch[] Batches
        {
            get
            {
                return this.m_dataBatches.ToArray();
            }
            
            // Batches is the only collection setter that accepts null. Batches are kept in a list,
            // so duplicate names are allowed.
            set
            {
                this.m_dataBatches.Clear();
                
                if (value != null)
                {
                    foreach (var dataBatch in value)
                    {
                        this.AddDataBatch(dataBatch);
                    }
                }
            }
        }
        
        /// <summary>
        ///     Get the collection of table name.
        /// </summary>
        [XmlIgnore]
        public ICollection TableNames
        {
            get
            {
                return this.m_tables.Keys;
            }
        }
        
        /// <summary>
        ///     Get the collection of stored procedure name.
        /// </summary>
        [XmlIgnore]
        public ICollection StoredProcedureNames
        {
            get
            {
                return this.m_storedProcedures.Keys;
            }
        }
        
        /// <summary>
        ///     Get the collection of function name.
        /// </summary>
        [XmlIgnore]
        public ICollection FunctionNames
        {
            get
            {
                return this.m_functions.Keys;
            }
        }
        
        /// <summary>
        ///     Get the collection of view name.
        /// </summary>
        [XmlIgnore]
        public ICollection ViewNames
        {
            get
            {
                return this.m_views.Keys;
            }
        }
        
        /// <summary>
        ///     Get the collection of query name.
        /// </summary>
        [XmlIgnore]
        public ICollection QueryNames
        {
            get
            {
                return this.m_queries.Keys;
            }
        }
        
        /// <summary>
        ///     Gets the count of tables.
        /// </summary>
        [XmlIgnore]
        public int TableCount
        {
            get
            {
                return this.m_tables.Count;
            }
        }

        /// <summary>
        ///     Gets the count of stored procedures.
        /// </summary>
        [XmlIgnore]
        public int StoredProcedureCount
        {
            get
            {
                return this.m_storedProcedures.Count;
            }
        }

        /// <summary>
        ///     Gets the count of queries.
        /// </summary>
        [XmlIgnore]
        public int QueryCount
        {
            get
            {
                return this.m_queries.Count;
            }
        }

        /// <summary>
        ///     Gets or sets the model path.
        /// </summary>
        [XmlIgnore]
        public string ModelPath
        {
            get
            {
                return this.m_modelPath;
            }
            
            set
            {
                this.m_modelPath = value;
            }
        }
        
        /// <summary>
        ///     Adds a table to the model.
        /// </summary>
        /// <param name="table">The table to add.</param>
        /// <returns>true if the table was add successfully; otherwise false..</returns>
        /// <remarks>If the table has the same name exist, it will be override.</remarks>
        public bool AddTable(TableDef table)
        {
            try
            {
                this.m_tables[table.Name] = table;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     Deletes the table with the specified name.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <returns>true if the table is deleted successfully; otherwise false.</returns>
        public bool DeleteTable(string  name)
        {
            // Returns true even when no table with that name exists. A null name returns false.
            try
            {
                this.m_tables.Remove(name);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        ///     Gets the table definition with the specified table name.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <returns>The table definition if it was found; otherwise null.</returns>
        public TableDef GetTable(string  name)
        {
            // A missing name makes the indexer throw, and the exception is turned into null.
            try
            {
                return this.m_tables[name];
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        ///     Adds a stored procedure to the model.
        /// </summary>
        /// <param name="procedure">The stored procedure to add.</param>
        /// <returns>true if the stored procedure was add successfully; otherwise false.</returns>
        /// <remarks>If the stored procedure has the same name exist, it will be override.</remarks>
        public bool AddStoredProcedure(StoredProcedure procedure)
        {
            try
            {
                // The parent is assigned before the insert, so a procedure with a null name still
                // gets its ParentModel even though the insert then fails.
                procedure.ParentModel = this;
                this.m_storedProcedures[procedure.Name] = procedure;
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        ///     Adds a function to the model.
        /// </summary>
        /// <param name="function">The function to add.</param>
        /// <returns>true if the function was add successfully; otherwise false.</returns>
        /// <remarks>If the function has the same name exist, it will be override.</remarks>
        public bool AddFunction(Function function)
        {
            try
            {
                function.ParentModel = this;
                this.m_functions[function.Name] = function;
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        ///     Adds a view to the model.
        /// </summary>
        /// <param name="view">The view to add.</param>
        /// <returns>true if the view was add successfully; otherwise false.</returns>
        /// <remarks>If the view has the same name exist, it will be override.</remarks>
        public bool AddView(View view)
        {
            try
            {
                view.ParentModel = this;
                this.m_views[view.Name] = view;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     Deletes the stored procedure with the specified name.
        /// </summary>
        /// <param name="name">The stored procedure name.</param>
        /// <returns>true if the stored procedure is deleted successfully; otherwise false.</returns>
        public bool DeleteStoredProcedure(string    name)
        {
            try
            {
                this.m_storedProcedures.Remove(name);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        ///     Gets the stored procedure definition with the specified name.
        /// </summary>
        /// <param name="name">The stored procedure name.</param>
        /// <returns>The stored procedure definition if it was found; otherwise null.</returns>
        public StoredProcedure GetStoredProcedure(string    name)
        {
            try
            {
                return this.m_storedProcedures[name];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Adds a query definition to the model.
        /// </summary>
        /// <param name="query">The query tobe added.</param>
        public void AddQuery(QueryDef   query)
        {
            try
            {
                this.m_queries[query.Name] = query;
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Set a query, if already exist override it.
        /// </summary>
        /// <param name="query"></param>
        public void SetQuery(QueryDef query)
        {
            try
            {
                this.m_queries[query.Name] = query;
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Deletes the specified query definition.
        /// </summary>
        /// <param name="name">The query name.</param>
        public void DeleteQuery(string  name)
        {
            try
            {
                this.m_queries.Remove(name);
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Gets the query with the specified name.
        /// </summary>
        /// <param name="name">The query name.</param>
        /// <returns>The query if it was found; otherwise null.</returns>
        public QueryDef GetQuery(string name)
        {
            try
            {
                return this.m_queries[name];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Gets the content of the query with the specified query name and database provider.
        /// </summary>
        /// <param name="name">The query name.</param>
        /// <param name="provider">The database provider.</param>
        /// <returns>The query string if it was found; otherwise null.</returns>
        public string GetQuery(string name, DatabaseProvider provider)
        {
            // Throws on a null name, unlike the other getters. Returns null when there is no body
            // for that exact provider, with no default fallback.
            if (this.m_queries.TryGetValue(name, out var queryDef))
            {
                return queryDef?.GetQuery(provider);
            }

            return null;
        }
        
        /// <summary>
        ///     Adds a data batch to the model.
        /// </summary>
        /// <param name="batch">The data batch to add.</param>
        public void AddDataBatch(DataBatch  batch)
        {
            if (batch != null)
            {
                this.m_dataBatches.Add(batch);
            }
        }
        
        /// <summary>
        /// Gets the dataBatch with the specified data batch name.
        /// </summary>
        /// <param name="name">the name of the data batch.</param>
        /// <returns>The DataBatch if it was found; otherwise null.</returns>
        public DataBatch GetDataBatch(string    name)
        {
            // Returns the first match when several batches share a name. Throws if the list
            // contains a null entry.
            return this.m_dataBatches.FirstOrDefault(db => string.Equals(name, db.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        ///     Gets the function with the specified function name.
        /// </summary>
        /// <param name="name">the name of the function.</param>
        /// <returns>The function if it was found; otherwise null.</returns>
        public Function GetFunction(string  name)
        {
            try
            {
                return this.m_functions[name];
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        ///     Gets the view with the specified view name.
        /// </summary>
        /// <param name="name">the name of the view.</param>
        /// <returns>The view if it was found; otherwise null.</returns>
        public View GetView(string  name)
        {
            try
            {
                return this.m_views[name];
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        ///     Load configuration from the specified file.
        /// </summary>
        /// <param name="path">file path.</param>
        /// <returns>the model of the configuration file.</returns>
        public static Model LoadConfiguration(string    path)
        {
            // Relies on the XML load calling each collection's Add method, which sets the
            // ParentModel back-references.
            ConfigFile<Model> configFile = new ConfigFile<Model>(path);
            
            Model ret = configFile.LoadConfiguration();
            if (ret != null)
            {
                ret.m_modelPath = FileUtil.GetDirectoryName(path);                
            }
            
            return ret;            
        }
        
        /// <summary>
        ///     Saves the database model to the specified path.
        /// </summary>
        /// <param name="path">The path to save.</param>
        /// <returns>true if the model is saved successfully; otherwise false.</returns>
        public bool SaveModel(string    path)
        {                     
            // The model path is updated before the save, even if the save then fails.
            this.m_modelPath = FileUtil.GetDirectoryName(path);
            
            ConfigFile<Model> configFile = new ConfigFile<Model>(path);
            return configFile.SaveConfiguration(this);
        }
    }
}

using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The class is used to describe the query text for a database provider.
    /// </summary>
    public class QueryBody
    {
        /// <summary>
        ///     Initialize a new instance of the QueryBody class.
        /// </summary>
        public QueryBody()
        {
            
        }

        /// <summary>
        ///     Initialize a new instance of the QueryBody class.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <param name="query">The query text.</param>
        public QueryBody(DatabaseProvider provider, string query)
        {
            this.Provider = provider;
            this.Query    = query;
        }

        /// <summary>
        ///     Gets or sets the database provider.
        /// </summary>
        [XmlAttribute]
        public DatabaseProvider Provider { get; set; }

        /// <summary>
        ///     Gets or sets the query text.
        /// </summary>
        [XmlText]
        public string Query { get; set; }
    }
}

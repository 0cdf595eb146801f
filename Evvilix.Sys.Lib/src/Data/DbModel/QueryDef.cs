using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The Query class used to describe a query.
    /// </summary>
    [System.Serializable]
    public class QueryDef
    {
        private readonly List<QueryBody> m_bodies;
        private readonly List<QueryParam> m_parameters;
        private          string m_description;
        private          string m_name;

        /// <summary>
        ///     Initialize a new instance of the Query class.
        /// </summary>
        public QueryDef()
        {
            this.m_bodies = new List<QueryBody>();
            this.m_parameters = new List<QueryParam>();
        }

        /// <summary>
        ///     Initialize a new instance of the Query class.
        /// </summary>
        /// <param name="name">Query name.</param>
        /// <param name="description">Description of the query.</param>
        public QueryDef(string name, string description) : this()
        {
            this.m_name = name;
            this.m_description = description;
        }
        
        /// <summary>
        ///     Gets or sets the name of the Query.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get {
                return this.m_name;
            }
            
            set {
                this.m_name = value;
            }
        }

        /// <summary>
        ///     Gets or sets the description of the Query.
        /// </summary>
        [XmlElement]
        public string Description
        {
            get {
                return this.m_description;
            }
            set {
                this.m_description = value;
            }
        }

        /// <summary>
        ///     Gets the query parameters by an array.
        /// </summary>
        [XmlArrayItem(ElementName = "QueryParam", Type = typeof(QueryParam))]
        public QueryParam[] QueryParams {
            get {
                return this.m_parameters.ToArray();
            }
            // Parameters that are null or have no name are dropped. Duplicate names are kept.
            set {
                this.m_parameters.Clear ();
                
                if(value != null) {
                    foreach (var param in value) {
                        if (param != null && param.Name != null) {
                            this.m_parameters.Add(param);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the query body array.
        /// </summary>
        [XmlArrayItem(ElementName = "QueryBody", Type = typeof(QueryBody))]
        public QueryBody[] QueryBodies {
            get {
                return this.m_bodies.ToArray();
            }
            // Null bodies are dropped, but duplicate providers are kept, and only the first of
            // them is ever found.
            set {
                this.m_bodies.Clear();
                
                if (value != null) {
                    foreach (var body in value) {
                        if (body != null) {
                            this.m_bodies.Add(body);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        ///     Gets the query parameter by the given name.
        /// </summary>
        /// <param name="name">The QueryParam name.</param>
        /// <returns>the QueryParam if exist.</returns>
        public QueryParam GetParam(string name)
        {
            return this.m_parameters.FirstOrDefault(param => string.Equals(name, param.Name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        ///     Deletes the query parameter if it exists.
        /// </summary>
        /// <param name="name">The query param name</param>
        public void DeleteParam(string  name)
        {
            QueryParam  param = this.GetParam(name);
            if (param != null)
            {
                this.m_parameters.Remove(param);
            }
        }

        /// <summary>
        ///     Gets the QueryBody by the given provider.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <returns>the QueryBody.</returns>
        public QueryBody GetBody(DatabaseProvider provider)
        {
            return this.m_bodies.FirstOrDefault(body => body.Provider == provider);
        }
        
        /// <summary>
        ///     Deletes the query body if it exists.
        /// </summary>
        /// <param name="provider">The database provider of the body.</param>
        public void DeleteBody(DatabaseProvider  provider)
        {
            QueryBody   body = this.GetBody(provider);
            if (body != null)
            {
                this.m_bodies.Remove(body);
            }
        }

        /// <summary>
        ///     Gets the content of the query.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <returns>The content of the query.</returns>
        public string GetQuery(DatabaseProvider provider)
        {
            QueryBody   body = this.GetBody(provider);
            if (body == null)
            {
                return null;
            }

            return body.Query;
        }

        /// <summary>
        ///     Gets the default param and value list.
        /// </summary>
        /// <returns>The default param list.</returns>
        public List<object> GetDefaultParams()
        {
            // Builds a flat list of alternating name and default-value pairs. For example, @a and
            // @b give [@a, va, @b, vb].
            var ret = new List<object>();

            // Only parameters whose names start with '@' are included. Names without the prefix
            // are skipped.
            foreach (var param in this.m_parameters.Where(param => param.Name.IndexOf('@') == 0))
            {
                ret.Add(param.Name);
                ret.Add(param.GetDefaultValue());
            }

            return ret;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The class is used to describe a stored procedure.
    /// </summary>
    public class StoredProcedure
    {
        /// <summary>
        /// Bodies follow the same one-per-provider and null-default rules as Function.
        /// </summary>
        private readonly ArrayList      m_Bodies;
        private readonly HybridDictionary   m_Parameters;
        private string                      m_strName;
        private Model                       m_ParentModel;
        
        /// <summary>
        ///     Initialize a new instance of the StoredProcedure class.
        /// </summary>
        public StoredProcedure()
        {
            // Parameter names are compared ignoring case. HybridDictionary does not preserve
            // insertion order, so Params may come back in a different order than stored.
            this.m_Parameters = new HybridDictionary(true);
            this.m_Bodies = new ArrayList(5);
        }
        
        /// <summary>
        ///     Initialize a new instance of the StoredProcedure class.
        /// </summary>
        /// <param name="name">The name of the stored procedure</param>
        public StoredProcedure(string name) : this()
        {
            this.Name = name;
        }
        
        /// <summary>
        ///     Gets or sets the name of the stored procedure.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            
            // The name is trimmed, and a blank value is stored as null, which makes
            // Model.AddStoredProcedure fail.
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
        ///     Gets or sets the owner of the stored procedure.
        /// </summary>
        [XmlAttribute]
        public string Owner { get; set; }
        
        /// <summary>
        ///     Gets the parameters of the stored procedure.
        /// </summary>
        [XmlArrayItem(ElementName = "param", Type = typeof(ProcedureParam))]
        public ProcedureParam[] Params
        {
            get
            {
                ArrayList paramList = new ArrayList(this.m_Parameters.Values);
                return (ProcedureParam[])paramList.ToArray(typeof(ProcedureParam));
            }
            
            // Parameters are deduplicated by name, ignoring case, with the last one winning. Null
            // parameters and parameters without a name are dropped.
            set
            {
                this.m_Parameters.Clear();

                if (value != null)
                {
                    foreach (ProcedureParam prm in value)
                    {
                        if (prm != null && prm.Name != null)
                        {
                            this.m_Parameters[prm.Name] = prm;
                        }
                    }                    
                }
            }
        }
        
        /// <summary>
        ///     Gets the bodies of the stored procedure.
        /// </summary>
        [XmlArrayItem(ElementName = "Body", Type = typeof(ProcedureBody))]
        public ProcedureBody[] Bodies
        {
            get
            {
                return (ProcedureBody[])this.m_Bodies.ToArray(typeof(ProcedureBody));
            }
            
            // Bodies with duplicate providers are not rejected here.
            set
            {
                this.m_Bodies.Clear();
                
                if (value != null)
                {
                    this.m_Bodies.AddRange(value);                    
                }
            }
        }
        
        /// <summary>
        ///     Gets the count of the paramters.
        /// </summary>
        [XmlIgnore]
        public int ParamsCount
        {
            get
            {
                return this.m_Parameters.Count;
            }
        }
        
        /// <summary>
        ///     Gets the count of bodies.
        /// </summary>
        [XmlIgnore]
        public int BodyCount
        {
            get
            {
                return this.m_Bodies.Count;
            }
        }
        
        [XmlIgnore]
        public int Tag { get; set; }
        
        /// <summary>
        ///     Gets or sets the model of the stored procedure belong(s) to.
        /// </summary>
        [XmlIgnore]
        internal Model ParentModel
        {
            get
            {
                return this.m_ParentModel;
            }
            set
            {
                this.m_ParentModel = value;
            }
        }
        
        /// <summary>
        ///     Gets the parameter that has the specified name.
        /// </summary>
        /// <param name="name">The parameter name</param>
        /// <returns>The specified parameter of the stored procedure if found; otherwise null.</returns>
        public ProcedureParam GetParam(string name)
        {
            if (name != null)
            {
                return this.m_Parameters[name] as ProcedureParam;
            }
            
            return null;
        }

        /// <summary>
        ///     Add a parameter to the stored procedure.
        /// </summary>
        /// <param name="param">The parameter to add.</param>
        /// <remarks>Nothing happen if the parameter is null, has no name or exists already.</remarks>
        public void AddParam(ProcedureParam param)
        {
            if (param != null && param.Name != null)
            {
                try
                {
                    this.m_Parameters.Add(param.Name, param);
                }
                catch
                {
                    // Ignore exception.
                }
            }
        }
        
        /// <summary>
        ///     Replace a parameter in the stored procedure.
        /// </summary>
        /// <param name="param">The parameter to replace with.</param>
        public void SetParam(ProcedureParam param)
        {
            if (param != null && param.Name != null)
            {
                try
                {
                    this.m_Parameters[param.Name] = param;
                }
                catch
                {
                    // Ignore exception.
                }
            }
        }
        
        /// <summary>
        ///     Add a stored procedure body to the stored procedure.
        /// </summary>
        /// <param name="body">The body to add.</param>
        /// <returns>true if the body add successfully; otherwise false.</returns>
        /// <remarks>This method will failed if the body is null or the body with the same name exist.</remarks>
        public bool AddBody(ProcedureBody body)
        {
            if (body != null)
            {
                try
                {
                    foreach (ProcedureBody pb in this.m_Bodies)
                    {
                        if (pb != null && pb.IsEqualProvider(body.Provider))
                        {
                            return false;
                        }
                    }
                    
                    this.m_Bodies.Add(body);
                    return true;
                }
                catch
                {
                    // Ignore exception.
                }
            }
            
            return false;
        }
        
        /// <summary>
        ///     Gets the stored procedure body of the specified database provider.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <returns>The procedure body if found; otherwise null.</returns>
        public string GetContent(string provider)
        {
            ProcedureBody body = this.GetBody(provider);
            if (body != null)
            {
                return body.GetBodyContent(this.m_ParentModel != null ? this.m_ParentModel.ModelPath : null);                
            }
            
            body = this.GetBody();
            if (body != null)
            {
                return body.GetBodyContent(this.m_ParentModel != null ? this.m_ParentModel.ModelPath : null);
            }
            
            return null;
        }
        
        /// <summary>
        ///     Gets the body that specified.
        /// </summary>
        /// <param name="provider">The impact provider.</param>
        /// <returns>The specified procedure body.</returns>
        public ProcedureBody GetBody(string provider)
        {
            foreach (ProcedureBody pb in this.m_Bodies)
            {
                if (pb != null && pb.IsEqualProvider(provider))
                {
                    return pb;
                }
            }
            
            return null;
        }
        
        /// <summary>
        ///     Gets the default body.
        /// </summary>
        /// <returns>The default stored procedure body.</returns>
        public ProcedureBody GetBody()
        {
            foreach (ProcedureBody pb in this.m_Bodies)
            {
                if (pb != null && pb.IsEqualProvider(null))
                {
                    return pb;
                }
            }
            
            return null;
        }
    }
}

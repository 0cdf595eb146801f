using System;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The class is used to describe a function.
    /// </summary>
    public class Function
    {
        /// <summary>
        /// The bodies are kept in insertion order, and each one is meant to target a different
        /// provider.
        /// </summary>
        private readonly ArrayList m_Bodies;
        private string            m_strName;
        private Model             m_ParentModel;

        /// <summary>
        ///     Initialize a new instance of the Function class.
        /// </summary>
        public Function()
        {
            this.m_Bodies = new ArrayList(5);
        }
        
        public Function(string name) : this()
        {
            this.Name = name;
        }
                
        /// <summary>
        ///     Gets or sets the name of the function.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            
            // The name is trimmed, and a blank value is stored as null. Model.AddFunction uses
            // this name as its dictionary key.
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
        ///     Gets or sets the owner of the function.
        /// </summary>
        [XmlAttribute]
        public string Owner { get; set; }
        
        /// <summary>
        ///     Gets the bodies of the function.
        /// </summary>
        [XmlArrayItem(ElementName = "Body", Type = typeof(FunctionBody))]
        public FunctionBody[] Bodies
        {
            get
            {
                return (FunctionBody[])this.m_Bodies.ToArray(typeof(FunctionBody));
            }
            
            // Unlike AddBody, this setter does not check for duplicate providers. It is used by
            // the XML serializer when loading.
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
        ///     Gets or sets the model of the function belong(s) to.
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
        ///     Add a function body to the function.
        /// </summary>
        /// <param name="body">The body to add.</param>
        /// <returns>true if the body add successfully; otherwise false.</returns>
        /// <remarks>This method will failed if the body is null or the body with the same name exist.</remarks>
        public bool AddBody(FunctionBody body)
        {
            if (body != null)
            {
                try
                {
                    // Null entries, which can come in through the Bodies setter, are skipped.
                    foreach (FunctionBody fb in this.m_Bodies)
                    {
                        if (fb != null && fb.IsEqualProvider(body.Provider))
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
        ///     Gets the function body of the specified database provider.
        /// </summary>
        /// <param name="provider">The database provider.</param>
        /// <returns>The function body if found; otherwise null.</returns>
        public string GetContent(string provider)
        {
            FunctionBody body = this.GetBody(provider);
            if (body != null)
            {
                // With no parent model, the attachment path is joined against a null directory.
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
        /// <returns>The specified function body.</returns>
        public FunctionBody GetBody(string provider)
        {
            foreach (FunctionBody fb in this.m_Bodies)
            {
                if (fb != null && fb.IsEqualProvider(provider))
                {
                    return fb;
                }
            }
            
            return null;
        }
        
        /// <summary>
        ///     Gets the default body.
        /// </summary>
        /// <returns>The default function body.</returns>
        public FunctionBody GetBody()
        {
            foreach (FunctionBody fb in this.m_Bodies)
            {
                if (fb != null && fb.IsEqualProvider(null))
                {
                    return fb;
                }
            }
            
            return null;
        }
    }
}

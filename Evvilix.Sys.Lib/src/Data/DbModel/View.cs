/*
 * Defines a database view whose SQL can differ per provider, holding one ViewBody per provider
 * plus optionally one with no provider. GetContent picks the body for the requested provider,
 * falling back to the provider-less one, and asks it for its text. It passes the parent model's
 * path so that bodies stored in attachment files can be located.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    /// 视图定义
    /// </summary>
    public class View
    {
        #region Fields 
        private readonly ArrayList m_Bodies;

        /// <summary>
        /// Set internally. When it is null, bodies that read from an attachment receive a null
        /// model path.
        /// </summary>
        private Model m_ParentModel;
        private string m_strName;
        #endregion Fields 
        #region Constructors 
        public View()
        {
            this.m_Bodies = new ArrayList(5);
        }

        public View(string name)
            : this()
        {
            this.Name = name;
        }
        #endregion Constructors 

        #region Properties
        /// <summary>
        /// 视图名称
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return m_strName; }
            set
            {
                if (value != null)
                {
                    this.m_strName = value.Trim();
                    if (m_strName.Length == 0)
                        this.m_strName = null;
                }
                else
                    this.m_strName = null;
            }
        }

        /// <summary>
        /// 视图所有者
        /// </summary>
        [XmlAttribute]
        public string Owner { get; set; }

        [XmlArrayItem(typeof(ViewBody), ElementName = "Body")]
        public ViewBody[] Bodies
        {
            get
            {
                return (ViewBody[])m_Bodies.ToArray(typeof(ViewBody));
            }
            set
            {
                m_Bodies.Clear();
                // AddRange copies the array as given, without AddBody's check for repeated
                // providers.
                if (value != null)
                    m_Bodies.AddRange(value);
            }
        }

        [XmlIgnore]
        public int BodyCount
        {
            get { return m_Bodies.Count; }
        }
        [XmlIgnore]
        public int Tag { get; set; }
        [XmlIgnore]
        internal Model ParentModel
        {
            get { return m_ParentModel; }
            set { m_ParentModel = value; }
        }
        #endregion Properties 

        #region Methods
        /// <summary>
        /// 添加视图语句
        /// </summary>
        public bool AddBody(ViewBody body)
        {
            if (body != null)
            {
                try
                {
                    // A body is refused when one already exists for the same provider, ignoring
                    // case, and two provider-less bodies also count as the same. The return value
                    // tells the caller whether it was added.
                    foreach (ViewBody item in m_Bodies)
                    {
                        if (item != null && item.IsEqualProvider(body.Provider))
                            return false;
                    }
                    m_Bodies.Add(body);
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// 获取视图的文本内容
        /// </summary>
        /// <param name="provider">提供者/数据库类型</param>
        /// <returns>如果响应提供者的定义不存，就返回null</returns>
        /// <remarks>
        /// 当provider为null的时候，函数首先尝试从无提供者的语句，如果没有则返回有提供者的第一个语句
        /// 如果provider不为null，首先寻找指定的提供者的语句，如果提供者不存在则根据指定的provider首先尝试从无提供者的语句，如果没有则返回有提供者的第一个语句
        /// </remarks>
        public string GetContent(string provider)
        {
            // Tries the exact provider first, then the provider-less body. With bodies for
            // "SqlServer" and for no provider, GetContent("sqlserver") returns the SqlServer text
            // and GetContent("Oracle") the generic one. A view with only provider-specific bodies
            // returns null for an unmatched provider.
            ViewBody body = GetBody(provider);
            if (body != null)
                return body.GetBodyContent(m_ParentModel != null ? m_ParentModel.ModelPath : null);
            body = GetBody();
            if (body != null)
                return body.GetBodyContent(m_ParentModel != null ? m_ParentModel.ModelPath : null);
            return null;
        }

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="provider">提供者</param>
        /// <returns>如果没有相应提供者的语句，返回null</returns>
        public ViewBody GetBody(string provider)
        {
            foreach (ViewBody body in m_Bodies)
            {
                if (body != null && body.IsEqualProvider(provider))
                    return body;
            }
            return null;
        }

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        public ViewBody GetBody()
        {
            // Same as GetBody(null): a body matches only when its Provider is null, and the setter
            // turns blank providers into null.
            foreach (ViewBody body in m_Bodies)
            {
                if (body != null && body.IsEqualProvider(null))
                    return body;
            }
            return null;
        }
        #endregion Methods
    }//class end
}//namespace end

/*
 * Holds one access right as a plain data object: a right type, the kind of principal it applies
 * to, and untyped references to the principal and the resource, each read and written through a
 * property with no checks.
 */
namespace Evvilix.Sys.Lib.Docs
{
    public class AccessRight {
        private AccessRightType m_Type;
        private PrincipalType m_PrincipalType ;
        /// <summary>
        /// Principal and Resource are typed as object, so nothing in this class ties their runtime
        /// type to the value of Principaltype.
        /// </summary>
        private object m_Principal;	
        private object m_Resource; 

        public AccessRight()
        {
        }

        public AccessRightType Type {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public PrincipalType Principaltype {
            get { return m_PrincipalType ; }
            set { m_PrincipalType  = value; }
        }

        public object Principal {
            get { return m_Principal; }
            set { m_Principal = value; }
        }

        public object Resource {
            get { return m_Resource; }
            set { m_Resource = value; }
        }
    }
}

/*
 * Describes a callable task by name, service, method, script file, roles, description and typed
 * properties for XML serialization. The Name, Service, Method and Description setters trim their
 * input and store null for blank text, and Method falls back to Name when it has no value of its
 * own. RunLog is a ten-slot array kept only in memory.
 */
namespace Evvilix.Fusion.Lib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Xml;

    [Guid("3E15C16D-95FD-4f12-BCDE-E45992EAE648")]
    public class TaskConfiguration
    {
        private string m_strName;
        private string m_strService;
        private string m_strMethod;
        private string m_strScriptFile;
        private string m_strDescription;
        private string m_strRoles;
        private PropertyType[] m_Props;
        /// <summary>
        /// Starts with ten null entries, and the RunLog setter can replace it with an array of any
        /// length or with null.
        /// </summary>
        private string[] m_RunLog = new string[10];

        public TaskConfiguration()
        {
            // Gives a new instance a non-null name, which the Method fallback can copy.
            this.m_strName = "Task_1";
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.m_strName; }

            set
            {
                // For example, "  Run " is stored as "Run", and "   " or null is stored as null.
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

        [XmlAttribute]
        public string Service
        {
            get { return this.m_strService; }

            set
            {
                if (value != null)
                {
                    this.m_strService = value.Trim();
                    if (this.m_strService.Length == 0)
                    {
                        this.m_strService = null;
                    }
                }
                else
                {
                    this.m_strService = null;
                }
            }
        }

        [XmlAttribute]
        public string Method
        {
            get
            {
                // On a read while the field is null, Name's current value is copied in and kept.
                // If Name is "Run" at that moment and later becomes "Stop", Method still returns
                // "Run". Serialization reads this getter, so an unset Method is written out as the
                // current Name. If Name is also null, nothing is cached and the next read tries
                // again.
                if (this.m_strMethod == null)
                {
                    this.m_strMethod = this.m_strName;
                }

                return this.m_strMethod;
            }

            set
            {
                if (value != null)
                {
                    this.m_strMethod = value.Trim();
                    if (this.m_strMethod.Length == 0)
                    {
                        this.m_strMethod = null;
                    }
                }
                else
                {
                    this.m_strMethod = null;
                }
            }
        }

        [XmlAttribute]
        public string ScriptFile
        {
            // Stored exactly as given, with no trimming or blank-to-null conversion, and Roles
            // below works the same way.
            get { return this.m_strScriptFile; }
            set { this.m_strScriptFile = value; }
        }

        [XmlAttribute]
        public string Roles
        {
            get { return this.m_strRoles; }
            set { this.m_strRoles = value; }
        }

        [XmlElement]
        public string Description
        {
            get { return this.m_strDescription; }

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
        /// XmlElement on an array writes each item as a sibling Prop element with no wrapping
        /// element.
        /// </summary>
        [XmlElement(ElementName="Prop")]
        public PropertyType[] Props
        {
            get { return this.m_Props; }
            set { this.m_Props = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the log out of the XML, so the XmlArrayItem setting below never comes
        /// into play.
        /// </summary>
        [XmlIgnore]
        [XmlArrayItem(typeof(string), ElementName="LogEntry")]
        public string[] RunLog
        {
            get { return this.m_RunLog; }
            set { this.m_RunLog = value; }
        }
    }
}

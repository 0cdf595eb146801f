/*
 * Describes a property's declared name, type, description and default value for XML, with Name and
 * Type as attributes and the other two as elements. The setters normalize input: blank strings
 * become null, and Type is reduced to one of a few known names.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Xml
{
    public class PropertyType
    {
        public PropertyType()
        {
        }

        public PropertyType(string name, string type, string description, string defaultvalue)
        {
            // Writes the fields directly, so unlike the setters it keeps whitespace and the
            // caller's casing of the type.
            m_strName = name;
            m_strType = type;
            m_strDescription = description;
            m_strDefaultValue = defaultvalue;
        }

        private string m_strName;
        private string m_strType;
        private string m_strDefaultValue;
        private string m_strDescription;

        [XmlAttribute]
        public string Name
        {
            get => m_strName;
            set => m_strName = Utilities.SetString(value);
        }
        [XmlAttribute]
        public string Type
        {
            get => m_strType;
            set
            {
                // Matches int, string, decimal, datetime and bool ignoring case and stores the
                // lowercase name, so "DateTime" becomes "datetime". Any other name, such as
                // "long", and null both store null.
                if (value != null)
                {
                    if (string.Compare(value, "int", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        m_strType = "int";
                    }
                    else if (string.Compare(value, "string", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        m_strType = "string";
                    }
                    else if (string.Compare(value, "decimal", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        m_strType = "decimal";
                    }
                    else if (string.Compare(value, "datetime", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        m_strType = "datetime";
                    }
                    else if (string.Compare(value, "bool", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        m_strType = "bool";
                    }
                    else
                    {
                        m_strType = null;
                    }
                }
                else
                {
                    m_strType = null;
                }
            }
        }
        [XmlElement]
        public string DefaultValue
        {
            get => m_strDefaultValue;
            // Trimmed, with a blank value stored as null.
            set => m_strDefaultValue = Utilities.SetString(value);
        }
        [XmlElement]
        public string Description
        {
            get => m_strDescription;
            set => m_strDescription = Utilities.SetString(value);
        }
    }
}

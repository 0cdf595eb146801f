/*
 * One named, typed value, stored in XML as Name and Type attributes with the value as element
 * text. The type string decides how StringValue parses the text back into an object, so the type
 * must be set before the text, as it is when XmlSerializer reads attributes first. Comparison,
 * joining, cloning and diffing go by name, and IsEquals also checks type and value.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Xml
{
    [Serializable]
    public class Property : IComparable, IGuidSupport
    {
        public Property()
        {
            Guid = System.Guid.NewGuid().ToString();
        }

        public Property(string name, object value)
        {
            Guid = System.Guid.NewGuid().ToString();
            Name = name;
            Value = value;
        }

        [XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get => m_name;
            set => m_name = Utilities.SetString(value);
        }

        [XmlAttribute(AttributeName = "Type")]
        public string DataType
        {
            get => m_type;
            set => m_type = value?.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        }

        [XmlIgnore]
        public object Value
        {
            get => m_value;
            set
            {
                m_value = value;
                // Records the runtime type's short name, so 42 gives "Int32" and null gives
                // "String". Unlike the DataType setter, this name is not lowercased.
                m_type = value != null ? value.GetType().Name : typeof(string).Name;
            }
        }

        [XmlText]
        public string StringValue
        {
            get => m_value.Convert<string>();
            // m_type picks the target type, and the default argument passed to Convert sets the
            // result type, so "int" and "int64" both give a long. Any other type name resets the
            // type to "string" and keeps the text as it is.
            set
            {
                if (m_type.IsEqual("int") || m_type.IsEqual("int64"))
                {
                    m_value = value.Convert(0L);
                }
                else if (m_type.IsEqual("int16"))
                {
                    m_value = value.Convert((Int16)0);
                }
                else if (m_type.IsEqual("int32"))
                {
                    m_value = value.Convert(0);
                }
                else if (m_type.IsEqual("datetime"))
                {
                    m_value = value.Convert(DateTime.MinValue);
                }
                else if (m_type.IsEqual("double"))
                {
                    m_value = value.Convert(0.0);
                }
                else if (m_type.IsEqual("timespan"))
                {
                    m_value = value.Convert(TimeSpan.Zero);
                }
                else if (m_type.IsEqual("decimal"))
                {
                    m_value = value.Convert(0m);
                }
                else if (m_type.IsEqual("char"))
                {
                    m_value = value.Convert('\0');
                }
                else
                {
                    m_type = "string";
                    m_value = value;
                }
            }
        }

        [XmlIgnore]
        public object Tag
        {
            get => m_tag;
            set => m_tag = value;
        }

        [XmlIgnore]
        public string Guid { get; set; }

        public bool IsEquals(object obj)
        {
            // Requires a non-null Name, matching names, types equal ignoring case, and then either
            // two null values or two non-null values with the same text form.
            if (obj is Property prop && Name != null && prop.Name.IsEqual(Name) && string.Equals(DataType, prop.DataType, StringComparison.OrdinalIgnoreCase))
            {
                if (Value != null && prop.Value != null)
                {
                    if (StringValue == prop.StringValue) return true;
                }
                else if (Value == null && prop.Value == null)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            // Equality and the hash code use only the name, so properties with different values
            // count as equal.
            return obj is Property prop && Name.Equals(prop.Name);
        }

        public override int GetHashCode()
        {
            return m_name != null ? m_name.GetHashCode() : base.GetHashCode();
        }

        public bool Join(Property newProp)
        {
            if (newProp != null && newProp.Name != null && Name.IsEqual(newProp.Name))
            {
                // Setting through Value also resets DataType to the new value's runtime type name.
                Value = newProp.Value;
                return true;
            }
            return false;
        }

        public Property Clone()
        {
            // DataType is set before StringValue so the text is parsed back to the same type. The
            // copy keeps the Guid but not Tag.
            Property clone = new Property
            {
                Name = this.Name,
                DataType = this.DataType,
                StringValue = this.StringValue,
                Guid = this.Guid
            };
            return clone;
        }

        /// <summary>
        /// Returns null when IsEquals holds, and a full clone when sysprop is null. Otherwise the
        /// result carries name, type and Guid, and gets this value only when it is non-null and its
        /// text differs. When only the type differs, or this value is null, the result's value is
        /// left empty.
        /// </summary>
        public Property Diff(Property sysprop)
        {
            if (sysprop != null)
            {
                if (IsEquals(sysprop))
                {
                    return null;
                }
                else
                {
                    Property diff = new Property
                    {
                        Name = this.Name,
                        DataType = this.DataType
                    };
                    if (Value != null && StringValue != sysprop.StringValue)
                    {
                        diff.StringValue = StringValue;
                    }
                    diff.Guid = Guid;
                    return diff;
                }
            }
            else
            {
                return Clone();
            }
        }

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid) return this;
            return null;
        }

        private object m_value;
        private string m_name;
        private string m_type;
        private object m_tag;

        public override string ToString()
        {
            return $"{Name} ({DataType}) = {Value}";
        }

        public int CompareTo(object obj)
        {
            Property p = obj as Property;
            if (p != null)
            {
                // Sorts by name, and anything that is not a Property sorts before this one.
                return Name.CompareTo(p.Name);
            }
            else
                return 1;
        }
    }
}

/*
 * Represents a named web attribute type with a description. In XML the Name is an attribute and
 * the Description is the element's text. It follows the same layering pattern as the other
 * configuration types. Join overlays a description, Diff extracts a delta against a baseline,
 * Clone copies, and IsEqual decides whether a delta is needed.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration;

[Serializable]
public class WebAttributeType : IGuidSupport
{
    string m_guid = System.Guid.NewGuid().ToString();
    int m_iTag;
    string m_strDescription;
    string m_strName;

    public WebAttributeType() { }

    /// <summary>
    /// This constructor writes the fields directly, so the values passed here skip the
    /// Utilities.SetString step that the property setters apply.
    /// </summary>
    public WebAttributeType(string name, string description)
    {
        m_strName = name;
        m_strDescription = description;
    }

    /// <summary>
    /// 名前
    /// </summary>
    [XmlAttribute]
    public string Name
    {
        get { return m_strName; }
        set { m_strName = Utilities.SetString(value); }
    }

    [XmlText]
    public string Description
    {
        get { return m_strDescription; }
        set { m_strDescription = Utilities.SetString(value); }
    }

    /// <summary>
    /// Tag is not serialized, so it is 0 after deserialization unless code sets it.
    /// </summary>
    [XmlIgnore]
    public int Tag
    {
        get { return m_iTag; }
        set { m_iTag = value; }
    }

    [XmlIgnore]
    public string Guid
    {
        get { return m_guid; }
        set { m_guid = value; }
    }

    public void Join(WebAttributeType atr)
    {
        if (atr != null)
        {
            // Only Description merges, and a null incoming value keeps the current one.
            m_strDescription = atr.Description ?? m_strDescription;
        }
    }

    public WebAttributeType Diff(WebAttributeType atr)
    {
        if (atr != null)
        {
            if (!IsEqual(atr))
            {
                WebAttributeType delta = new WebAttributeType();

                delta.Name = Name;
                // Name is always kept. Description is written only when set here and different
                // from the baseline.
                if (Description != null && Description != atr.Description)
                {
                    delta.Description = Description;
                }
                delta.Guid = Guid;
                return delta;
            }
            return null;
        }
        else
        {
            return Clone();
        }
    }

    public WebAttributeType Clone()
    {
        WebAttributeType result = new WebAttributeType();
        result.Name = Name;
        result.Description = Description;
        result.Guid = Guid;
        return result;
    }

    public object GetObjectByGuid(string guid)
    {
        if (Guid == guid)
            return this;
        return null;
    }

    public bool IsEqual(object obj)
    {
        WebAttributeType atr = obj as WebAttributeType;
        // Name compares ignoring case but Description is case-sensitive, so descriptions "Text"
        // and "text" make the types differ.
        if ((atr != null) &&
          (String.Compare(Name, atr.Name, true, CultureInfo.InvariantCulture) == 0) &&
          (String.Compare(Description, atr.Description, false, CultureInfo.InvariantCulture) == 0)
          )
        {
            return true;
        }
        return false;
    }
}

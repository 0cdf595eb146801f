using System;
using System.Collections.Generic;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.Config;

/// <summary>
/// Forward-only cursor over a module's web attributes, filtered by the visitor's user groups. Call
/// bdRequeryFilterCondition, then bdFetchFirst and bdFetchNext; bdGetValue reads the current
/// attribute.
/// </summary>
public class AttributesDataClass : BaseDataClass
{
    #region Members

    /// <summary>
    /// The list of attributes
    /// </summary>
    private List<WebAttribute> m_attributesList;

    /// <summary>
    /// Flag if disposed
    /// </summary>
    private bool m_disposed;

    /// <summary>
    /// The name of the current module
    /// </summary>
    private string m_moduleName;

    /// <summary>
    /// The current position in the attribute list
    /// </summary>
    private int m_position = -1;

    /// <summary>
    /// The current attribute item
    /// </summary>
    private WebAttribute m_webAttribute;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AttributesDataClass"/> class
    /// </summary>
    /// <param name="baseserver">The server</param>
    /// <param name="compId">The id of the component that requested the event</param>
    public AttributesDataClass(BaseServer baseserver, ComponentID compId)
        : base(baseserver, compId)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the number of attributes
    /// </summary>
    public override int Count
    {
        get
        {
            // Reports zero before the first successful requery, and again after a requery for an
            // unknown module, because the list is then null.
            return m_attributesList?.Count ?? 0;
        }
    }

    /// <summary>
    /// Gets the enum, based on IntBaseEnum, utilized by this datatable
    /// </summary>        
    public override Type KeywordEnum
    {
        get
        {
            return typeof(AttributeFields);
        }
    }

    #endregion

    #region Methods

    public override int GetObjectIdFromKeyword(string keyword)
    {
        if (Enum.TryParse(keyword, true, out AttributeFields o))
        {
            return (Int32)o;
        }
        return 0;
    }

    /// <summary>
    /// Cleanup when disposed
    /// </summary>
    /// <param name="disposing">True if explicitely disposed. False if the GC collects the object</param>
    protected override void Dispose(bool disposing)
    {
        if (!m_disposed)
        {
            if (disposing)
            {
                m_attributesList = null;
                m_webAttribute = null;
            }
            base.Dispose(disposing);
            m_disposed = true;
        }
    }

    /// <summary>
    /// Loads data in this instance
    /// </summary>
    /// <returns>Error code</returns>
    public override ErrorCodes bdRequeryFilterCondition()
    {
        // Clears the previous result first, so a failed lookup leaves an empty cursor instead of
        // old data. The current attribute is not cleared, so bdGetValue still returns the last
        // fetched item until the next fetch.
        m_attributesList = null;
        m_position = -1;
        m_moduleName = bdGetFilterCondition(AttributeFields.ModuleName) as string;
        Lib.Configuration.Module module = (Lib.Configuration.Module)Domain.Configuration.Modules[m_moduleName];
        if (module != null)
        {
            // Attribute visibility depends on the session user's groups, so the same module can
            // give different lists to different visitors.
            string[] userGroups = MainClass.Library.eShopSession.User.UserGroups;
            m_attributesList = module.WebAttributes.GetAttributes(true, userGroups);
            return ErrorCodes.ERROR_SUCCESS;
        }

        // Returned when the module name is missing or unknown; no list is kept.
        return ErrorCodes.ERROR_NO_SUCH_ITEM;
    }

    /// <summary>
    /// Gets the requested data
    /// </summary>
    /// <param name="objectId">The index of the item</param>
    /// <returns>Current Attribute field</returns>
    public override object bdGetValue(int objectId)
    {
        // Before the first successful fetch every field reads as null.
        if (m_webAttribute != null)
        {
            switch (objectId)
            {
                case (int)AttributeFields.Name:
                    return m_webAttribute.Name;
                case (int)AttributeFields.FullName:
                    // Combines attribute and module name with "¤", for example "Email¤Checkout",
                    // so form field names stay distinct across modules.
                    return m_webAttribute.Name + "¤" + m_moduleName;
                case (int)AttributeFields.HtmlText:
                    return m_webAttribute.GetTitle(true).ToString();
                case (int)AttributeFields.Text:
                    return m_webAttribute.GetTitle(false).ToString();
                case (int)AttributeFields.Keyword:
                case (int)AttributeFields.KeyAttribute:
                    return m_webAttribute.KeyAttribute;
                case (int)AttributeFields.Mandatory:
                    return m_webAttribute.Mandatory ? 1 : 0;
                case (int)AttributeFields.MaxInputLength:
                    return m_webAttribute.MaxInputLength;
                case (int)AttributeFields.MinInputLength:
                    return m_webAttribute.MinInputLength;
                case (int)AttributeFields.TextLength:
                    return m_webAttribute.TextLength;
                case (int)AttributeFields.InputLength:
                    return m_webAttribute.InputLength;
                case (int)AttributeFields.NoBreak:
                    return m_webAttribute.NoBreak ? 1 : 0;
                case (int)AttributeFields.HeaderStyle:
                    // A leading dot is removed, so ".price" becomes the class name "price".
                    return string.IsNullOrEmpty(m_webAttribute.HeaderStyle) ? null : m_webAttribute.HeaderStyle.TrimStart('.');
                case (int)AttributeFields.ContentStyle:
                    return string.IsNullOrEmpty(m_webAttribute.ContentStyle) ? null : m_webAttribute.ContentStyle.TrimStart('.');
                case (int)AttributeFields.ModuleName:
                    return m_moduleName;
                case (int)AttributeFields.HtmlName:
                    // Reuses the combined field name, giving for example ' name="Email¤Checkout"'.
                    return string.Format(" name=\"{0}\"", bdGetValue((int)AttributeFields.FullName));
                case (int)AttributeFields.HtmlTextLength:
                    // The markup-fragment fields return null when the value is zero or less, so
                    // templates can insert them without adding an empty attribute.
                    return m_webAttribute.TextLength > 0 ? string.Format(" width=\"{0}\"", m_webAttribute.TextLength) : null;
                case (int)AttributeFields.HtmlInputLength:
                    return m_webAttribute.InputLength > 0 ? string.Format(" size=\"{0}\"", m_webAttribute.InputLength) : null;
                case (int)AttributeFields.HtmlHeaderStyle:
                    return string.IsNullOrEmpty(m_webAttribute.HeaderStyle) ? null : string.Format(" class=\"{0}\"", m_webAttribute.HeaderStyle.TrimStart('.'));
                case (int)AttributeFields.HtmlContentStyle:
                    return string.IsNullOrEmpty(m_webAttribute.ContentStyle) ? null : string.Format(" class=\"{0}\"", m_webAttribute.ContentStyle.TrimStart('.'));
                case (int)AttributeFields.HtmlMaxLength:
                    return m_webAttribute.MaxInputLength > 0 ? string.Format(" maxlength=\"{0}\"", m_webAttribute.MaxInputLength) : null;
                case (int)AttributeFields.FormatType:
                    return (int)m_webAttribute.FormatType;
                case (int)AttributeFields.Decimals:
                    return m_webAttribute.Decimals;
                case (int)AttributeFields.DefaultValue:
                    return m_webAttribute.DefaultValue;
                case (int)AttributeFields.PlaceholderText:
                    return m_webAttribute.PlaceholderText;
                case (int)AttributeFields.AttributeType:
                    return m_webAttribute.WebAttributeType;
                case (int)AttributeFields.Sortable:
                    return m_webAttribute.Sortable ?? false;
                case (int)AttributeFields.WebAttribute:
                    return m_webAttribute;
                case (int)AttributeFields.SortFields:
                    // With no explicit sort fields, the attribute sorts on its own name.
                    return !string.IsNullOrEmpty(m_webAttribute.SortFields) ? m_webAttribute.SortFields : m_webAttribute.Name;
            }
        }

        return null;
    }

    /// <summary>
    /// The first item found and the position is set to the first attribute item
    /// </summary>
    /// <returns>Error code</returns>
    public override ErrorCodes bdFetchFirst()
    {
        base.bdFetchFirst();
        // An empty or missing list leaves the current attribute as it was and reports no item.
        if (m_attributesList != null && m_attributesList.Count > 0)
        {
            m_position = 0;
            m_webAttribute = m_attributesList[0];
            return ErrorCodes.ERROR_SUCCESS;
        }

        return ErrorCodes.ERROR_NO_SUCH_ITEM;
    }

    /// <summary>
    /// Finds next attributes item and the position is increased
    /// </summary>
    /// <returns>Error code</returns>
    public override ErrorCodes bdFetchNext()
    {
        base.bdFetchNext();
        // The fetch stops at the last index; a further call returns ERROR_NO_SUCH_ITEM and keeps
        // both position and current attribute.
        if (m_attributesList != null && m_position < m_attributesList.Count - 1)
        {
            m_webAttribute = m_attributesList[++m_position];
            return ErrorCodes.ERROR_SUCCESS;
        }

        return ErrorCodes.ERROR_NO_SUCH_ITEM;
    }

    #endregion
}

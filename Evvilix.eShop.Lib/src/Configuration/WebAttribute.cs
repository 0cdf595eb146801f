/*
 * Describes one configurable web field: its naming and styling, its input limits, which user
 * groups see it, and how a model value becomes display text. Like the other configuration types it
 * supports layering. Join overlays an attribute of the same name, Diff extracts what differs from
 * a baseline, Clone copies, and IsEqual decides whether Diff has anything to emit. Format converts
 * a raw value according to FormatType, Decimals and the culture, falling back to DefaultValue.
 * CompareTo orders attributes by Name, and the Guid drives GetObjectByGuid lookups that also
 * descend into Title and UserGroups.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration;

[Serializable]
public class WebAttribute : IComparable, IGuidSupport
{
    string m_defaultValue;
    string m_placeholderText;
    string m_description;
    string m_name;
    string m_webAttributeType;

    /// <summary>
    /// The parameterless constructor serves XML deserialization. Both constructors start Enabled,
    /// with a new Guid and an empty UserGroups collection, so UserGroups is non-null after
    /// construction.
    /// </summary>
    public WebAttribute() : this(null) { }
    public WebAttribute(string name)
    {
        Enabled = true;
        Guid = System.Guid.NewGuid().ToString();
        UserGroups = new UserGroupNameCollection();
        Name = name;
    }
    /// <summary>
    /// Webパートの識別名
    /// </summary>
    [XmlAttribute]
    public string Name
    {
        get { return m_name; }
        set
        {
            // Null, empty or all-whitespace names are stored as null. Otherwise the value is
            // trimmed and one leading "vbus" prefix is removed, so " vbusPrice " is stored as
            // "Price" and "vbusvbusX" as "vbusX".
            if (string.IsNullOrEmpty(value))
            {
                m_name = null;
                return;
            }

            string val = value.Trim();
            if (string.IsNullOrEmpty(val))
            {
                m_name = null;
                return;
            }

            const string p = "vbus";
            if (val.StartsWith(p))
            {
                m_name = val.Substring(p.Length);
            }
            else { m_name = val; }
        }
    }

    /// <summary>
    /// WebパートとリンクするDatabaseの列名
    /// </summary>
    [XmlAttribute]
    public string KeyAttribute { get; set; }

    /// <summary>
    /// ヘッダーのHTMLスタイル
    /// </summary>
    [XmlAttribute]
    public string HeaderStyle { get; set; }

    /// <summary>
    /// コンテンツのHTMLスタイル
    /// </summary>
    [XmlAttribute]
    public string ContentStyle { get; set; }

    /// <summary>
    /// Webパートのタイプ
    /// </summary>
    [XmlAttribute]
    public string WebAttributeType
    {
        get { return m_webAttributeType; }
        set { m_webAttributeType = Utilities.SetString(value); }
    }
        
    /// <summary>
    /// モデールから値を取得するときに、値をフォマットする場合のフォーマットのタイプ
    /// </summary>
    [XmlAttribute]
    public FormatType FormatType { get; set; }

    /// <summary>
    /// 小数点の桁数、FormatType属性のNumberとMoneyは適用する
    /// </summary>
    [XmlAttribute]
    public int Decimals { get; set; }

    /// <summary>
    /// モデールから値を取得するときに、モデールから値を取得失敗した場合の戻る値
    /// </summary>
    [XmlElement]
    public string DefaultValue
    {
        get { return m_defaultValue; }
        set { m_defaultValue = Utilities.SetString(value); }
    }

    /// <summary>
    /// プレースホルダは、入力する可能性がある値の短いヒントを提供するために使用されます。このヒントは、ユーザーがフィールドの操作を行うと消える多くのUI要素に表示されます。
    /// プレースホルダは、入力する可能性がある値の短いヒントを提供するのに適しています。
    /// </summary>
    [XmlElement]
    public string PlaceholderText
    {
        get { return m_placeholderText; }
        set { m_placeholderText = Utilities.SetString(value); }
    }

    /// <summary>
    /// 属性の順序
    ///     attribute will be sorted by the SortOrder
    /// </summary>
    [XmlAttribute]
    public int SortOrder { get; set; }

    [XmlAttribute]
    public bool Enabled { get; set; }

    [XmlElement]
    public Text Title { get; set; }

    /// <summary>
    /// 必須入力かどうか
    /// </summary>
    [XmlAttribute]
    public bool Mandatory { get; set; }

    /// <summary>
    /// text length on the web page
    /// </summary>
    [XmlAttribute]
    public int TextLength { get; set; }

    /// <summary>
    /// コード値を入力するテキストボックスの入力可能な最大文字数
    /// </summary>
    [XmlAttribute]
    public int InputLength { get; set; }

    /// <summary>
    /// 改行処理するかどうか
    /// 基本的に true を入れると改行処理はされません。
    /// </summary>
    [XmlAttribute]
    public bool NoBreak { get; set; }

    /// <summary>
    /// コード値を入力するテキストボックスで入力可能な文字数の最小値
    /// 「0」で制限なし
    /// </summary>
    [XmlAttribute]
    public int MinInputLength { get; set; }

    /// <summary>
    /// コード値を入力するテキストボックスの入力可能な最大文字数
    /// 「0」で制限なし
    /// </summary>
    [XmlAttribute]
    public int MaxInputLength { get; set; }

    /// <summary>
    /// ユーザーロルの文字
    /// </summary>
    [XmlAttribute(AttributeName = "UserGroups")]
    public string UserGroupsAsString
    {
        // Carries the user groups as one separated string in the UserGroups XML attribute. The
        // setter writes into the collection the constructor created, so it does not replace
        // UserGroups.
        get { return UserGroups.SeparatedString; }
        set { UserGroups.SeparatedString = value; }
    }

    /// <summary>
    /// ユーザーの権限
    /// </summary>
    [XmlIgnore]
    public UserGroupNameCollection UserGroups { get; set; }

    /// <summary>
    /// ヘルプ標示するデフォルトの文字
    /// </summary>
    [XmlElement]
    public string Description
    {
        get { return m_description; }
        set { m_description = Utilities.SetString(value); }
    }

    [XmlAttribute]
    public AttributeCategory Category { get; set; }

    /// <summary>
    /// フィールド検索必要がありましたら、データベースの存在しないDBフィールドを検索したいため：
    /// SortFields属性は、カンマで分けたフィールド名から支ります。
    /// </summary>
    [XmlElement]
    public string SortFields { get; set; }

    [XmlIgnore]
    public bool? Sortable { get; set; }

    /// <summary>
    /// Maps the nullable Sortable to an XML attribute, which is omitted when null. On reading, only
    /// the exact text "true" gives true, so "True" or "1" read as false.
    /// </summary>
    [XmlAttribute(AttributeName = "Sortable")]
    public string SortableSerializable
    {
        get
        {
            if (!Sortable.HasValue) return null;
            return Sortable.Value ? "true" : "false";
        }
        set { Sortable = value == null ? null : (bool?)(value == "true"); }
    }

    /// <summary>
    /// 変更管理用のユニークID
    /// </summary>
    [XmlIgnore]
    public string Guid { get; set; }

    public void RemoveUserGroups()
    {
        UserGroups.Clear();
    }

    public bool IsEqualName(string name)
    {
        // Name comparison ignores case ordinally, and two null names count as equal.
        return String.Equals(name, m_name, StringComparison.OrdinalIgnoreCase);
    }

    public bool IsEqualGroup(string userGroup)
    {
        return UserGroups.IsEqualGroup(userGroup);
    }

    public bool IsEqualNameAndUserGroup(string name, string userGroup)
    {
        return IsEqualName(name) && IsEqualGroup(userGroup);
    }

    public void Join(WebAttribute newAttribute)
    {
        // Only an attribute whose name matches, ignoring case, is merged; anything else is ignored
        // without error.
        if (newAttribute == null || !IsEqualName(newAttribute.Name)) return;
        // Scalar settings are taken from the incoming attribute unconditionally, even when it
        // holds defaults such as 0 or false.
        Enabled = newAttribute.Enabled;
        Mandatory = newAttribute.Mandatory;
        NoBreak = newAttribute.NoBreak;
        FormatType = newAttribute.FormatType;
        Decimals = newAttribute.Decimals;
        InputLength = newAttribute.InputLength;
        MaxInputLength = newAttribute.MaxInputLength;
        MinInputLength = newAttribute.MinInputLength;
        SortOrder = newAttribute.SortOrder;
        TextLength = newAttribute.TextLength;
        // Category is combined with bitwise OR, so the categories of both sides accumulate instead
        // of being replaced.
        Category = Category | newAttribute.Category;

        // Text settings keep the current value when the incoming one is null. Several of them are
        // written to backing fields directly rather than through the property setters.
        m_description = newAttribute.Description ?? Description;
        m_webAttributeType = newAttribute.WebAttributeType ?? WebAttributeType;
        ContentStyle = newAttribute.ContentStyle ?? ContentStyle;

        m_defaultValue = newAttribute.m_defaultValue ?? DefaultValue;
        m_placeholderText = newAttribute.m_placeholderText ?? PlaceholderText;

        HeaderStyle = newAttribute.HeaderStyle ?? HeaderStyle;
        KeyAttribute = newAttribute.KeyAttribute ?? KeyAttribute;

        // Sortable has three states, and only a non-null incoming value overrides it.
        if (newAttribute.Sortable != null)
        {
            Sortable = newAttribute.Sortable;
        }

        // An existing Title is merged with the incoming one. Without one, the incoming Title
        // object itself is adopted.
        if (Title != null)
        {
            Title.Join(newAttribute.Title);
        }
        else
        {
            Title = newAttribute.Title;
        }

        UserGroups.Join(newAttribute.UserGroups);
    }

    public WebAttribute Diff(WebAttribute sysobj)
    {
        // A missing baseline yields a full copy, and an equal baseline yields null, meaning
        // nothing to record.
        if (sysobj == null) return Clone();
        if (IsEqual(sysobj)) return null;

        // Name, Guid and every scalar setting are always written to the delta, since value types
        // have no null to mark them unchanged. UserGroups carries only its own difference.
        var result = new WebAttribute
        {
            Guid = Guid,
            Name = Name,
            Enabled = Enabled,
            Mandatory = Mandatory,
            NoBreak = NoBreak,
            FormatType = FormatType,
            Decimals = Decimals,
            InputLength = InputLength,
            MaxInputLength = MaxInputLength,
            MinInputLength = MinInputLength,
            SortOrder = SortOrder,
            TextLength = TextLength,
            Category = Category,
            UserGroups = UserGroups.Diff(sysobj.UserGroups)
        };
        // Nullable and string settings appear only when set here and different from the baseline;
        // otherwise they stay null, which Join reads as keeping the existing value. For example, a
        // DefaultValue of "0" against a baseline "0" is left out.
        if (Sortable != null)
        {
            if (Sortable != sysobj.Sortable)
            {
                result.Sortable = Sortable;
            }
        }

        if (WebAttributeType != null && WebAttributeType != sysobj.WebAttributeType)
        {
            result.WebAttributeType = WebAttributeType;
        }
        if (ContentStyle != null && ContentStyle != sysobj.ContentStyle)
        {
            result.ContentStyle = ContentStyle;
        }
        if (DefaultValue != null && DefaultValue != sysobj.DefaultValue)
        {
            result.DefaultValue = DefaultValue;
        }

        if (PlaceholderText != null && PlaceholderText != sysobj.PlaceholderText)
        {
            result.PlaceholderText = PlaceholderText;
        }
        if (HeaderStyle != null && HeaderStyle != sysobj.HeaderStyle)
        {
            result.HeaderStyle = HeaderStyle;
        }
        if (Description != null && Description != sysobj.Description)
        {
            result.Description = Description;
        }
        if (Title != null)
        {
            result.Title = Title.Diff(sysobj.Title);
        }
        if (KeyAttribute != null && KeyAttribute != sysobj.KeyAttribute)
        {
            result.KeyAttribute = KeyAttribute;
        }
        if (SortFields != null && SortFields != sysobj.SortFields)
        {
            result.SortFields = SortFields;
        }
        return result;
    }

    public WebAttribute Clone()
    {
        // User groups are copied through their separated-string form into the new instance's own
        // collection, so the clone does not share UserGroups with its source. Title is cloned
        // separately below.
        var result = new WebAttribute
        {
            Name = Name,
            WebAttributeType = WebAttributeType,
            Enabled = Enabled,
            Mandatory = Mandatory,
            NoBreak = NoBreak,
            FormatType = FormatType,
            Decimals = Decimals,
            InputLength = InputLength,
            MaxInputLength = MaxInputLength,
            MinInputLength = MinInputLength,
            SortOrder = SortOrder,
            TextLength = TextLength,

            ContentStyle = ContentStyle,
            DefaultValue = DefaultValue,
            PlaceholderText = PlaceholderText,

            HeaderStyle = HeaderStyle,
            Description = Description,
            Category = Category,
            KeyAttribute = KeyAttribute,
            UserGroupsAsString = UserGroupsAsString,
            Sortable = Sortable,
            SortFields = SortFields,
            Guid = Guid
        };


        if (Title != null)
        {
            result.Title = Title.Clone();
        }
        return result;
    }

    public object GetObjectByGuid(string guid)
    {
        // Checks this attribute, then its Title, then its user groups, and returns the first match
        // or whatever UserGroups returns.
        if (Guid == guid)
            return this;
        if (Title != null)
        {
            var obj = Title.GetObjectByGuid(guid);
            if (obj != null) return obj;
        }
        return UserGroups.GetObjectByGuid(guid);
    }

    public bool IsEqual(object obj)
    {
        var ret = false;

        var target = obj as WebAttribute;
        // Scalars and Sortable must match exactly. Name, the styles, the type, the key column and
        // the user-group string compare ignoring case. DefaultValue, PlaceholderText, Description
        // and SortFields are case-sensitive.
        if (target != null &&
            SortOrder == target.SortOrder &&
            Enabled == target.Enabled &&
            Mandatory == target.Mandatory &&
            TextLength == target.TextLength &&
            InputLength == target.InputLength &&
            NoBreak == target.NoBreak &&
            Category == target.Category &&
            FormatType == target.FormatType &&
            Decimals == target.Decimals &&
            MinInputLength == target.MinInputLength &&
            MaxInputLength == target.MaxInputLength &&
            Sortable == target.Sortable &&

            String.Equals(Name, target.Name, StringComparison.OrdinalIgnoreCase) &&
            String.Equals(HeaderStyle, target.HeaderStyle, StringComparison.OrdinalIgnoreCase) &&
            String.Equals(ContentStyle, target.ContentStyle, StringComparison.OrdinalIgnoreCase) &&

            String.Equals(WebAttributeType, target.WebAttributeType, StringComparison.OrdinalIgnoreCase) &&
            String.Equals(KeyAttribute, target.KeyAttribute, StringComparison.OrdinalIgnoreCase) &&
            String.Equals(UserGroupsAsString, target.UserGroupsAsString, StringComparison.OrdinalIgnoreCase) &&

            String.Equals(DefaultValue, target.DefaultValue, StringComparison.Ordinal) &&
            String.Equals(PlaceholderText, target.PlaceholderText, StringComparison.Ordinal) &&
            String.Equals(Description, target.Description, StringComparison.Ordinal) &&
            String.Equals(SortFields, target.SortFields, StringComparison.Ordinal)
        )
        {
            // Title matches when both are null or both are present and equal; a Title on one side
            // only makes the attributes differ.
            if (Title != null && target.Title != null)
            {
                ret = Title.IsEqual(target.Title);
            }
            else
            {
                ret = Title == null && target.Title == null;
            }
        }

        return ret;
    }

    /// <summary>
    /// フォームから回答値を取得
    /// </summary>
    public string Format(object obj, CultureInfo culture)
    {
        // A null value returns DefaultValue at once, or an empty string when no default is set.
        if (obj == null)
        {
            return DefaultValue ?? String.Empty;
        }

        // A missing culture falls back to the current culture.
        if (culture == null)
        {
            culture = CultureInfo.CurrentCulture;
        }

        string text = null;
        // trim decides whether a blank result is replaced by DefaultValue below; only EmptyForZero
        // turns it off.
        var trim = true;
        // Any exception during conversion or formatting is caught and treated as no text, so the
        // DefaultValue fallback applies.
        try
        {
            if (FormatType == FormatType.Number || FormatType == FormatType.Money)
            {
                var number = obj.Convert<double>();
                // The culture's NumberFormat is cloned before its digits and symbol are changed,
                // so the culture's own format is untouched and a read-only one can still be
                // adjusted. With Decimals 2 in en-US, 1234.5 becomes "1,234.50" for both Number
                // and Money.
                NumberFormatInfo info = (NumberFormatInfo)culture.NumberFormat.Clone();
                info.NumberDecimalDigits = Decimals;
                info.CurrencyDecimalDigits = Decimals;
                info.CurrencySymbol = String.Empty;
                // Number gives "N" (grouping and Decimals digits), Money gives "C" without a symbol.
                string format = FormatType == FormatType.Number ? "N" : "C";
                text = number.ToString(format, info);
            }
            else if (FormatType == FormatType.DefaultDate || FormatType == FormatType.FullDate)
            {
                // An int is passed through FromBusinessDate, and any other value is converted with
                // the culture. In both paths DateTime.MinValue marks a failed conversion and
                // leaves text null, so DefaultValue is used.
                int? dt = obj as int?;
                var date = dt != null ? dt.Value.FromBusinessDate(DateTime.MinValue) : obj.Convert(DateTime.MinValue, culture);

                if (date != DateTime.MinValue)
                {
                    string format = FormatType == FormatType.DefaultDate ? "d" : "D";

                    // EDIT attributes with DefaultDate use the fixed yyyy-MM-dd pattern instead of
                    // the culture's short date; FullDate always uses the long date pattern.
                    if (String.Equals(WebAttributeType, "EDIT", StringComparison.InvariantCultureIgnoreCase) &&
                        FormatType == FormatType.DefaultDate)
                    {
                        //EditによきJqueryデートピッカーフォーマットにフォマットします。
                        format = "yyyy-MM-dd";
                    }

                    text = date.ToString(format, culture);
                }
            }
            else if (FormatType == FormatType.EmptyForZero)
            {
                // Zero leaves text null, and with trim off the DefaultValue fallback is skipped,
                // so 0 formats as an empty string. Nonzero values use the N pattern, so 0.0001
                // with Decimals 2 still prints "0.00".
                trim = false;
                var number = obj.Convert<double>();
                if (number != 0)
                {
                    NumberFormatInfo info = (NumberFormatInfo)culture.NumberFormat.Clone();
                    info.NumberDecimalDigits = Decimals;

                    text = number.ToString("N", info);
                }
            }
            else
            {
                // Decimal values are converted to double before the culture-aware string
                // conversion; other values are converted directly.
                if (obj is Decimal)
                {
                    obj = obj.Convert<double>();
                }
                text = obj.Convert<string>(null, culture);
            }
        }
        catch { text = null; }

        //if not set, fetch the default value for it
        if (trim && string.IsNullOrWhiteSpace(text))
        {
            text = DefaultValue;
        }


        return text ?? String.Empty;
    }

    public int CompareTo(object obj)
    {
        WebAttribute attribute = obj as WebAttribute;
        // Anything that is not a WebAttribute, null included, sorts before this attribute.
        // Otherwise names compare ignoring case.
        if (attribute == null)
            return 1;

        return String.Compare(Name, attribute.Name, true, CultureInfo.InvariantCulture);
    }
}

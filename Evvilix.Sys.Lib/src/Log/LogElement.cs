using System;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Web;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Log;

/// <summary>
/// Base of all log elements (file, event, mail, custom). An element is configured in Logging.config and
/// receives each logged message through <see cref="Log"/>; it writes only the messages whose type is in
/// <see cref="Level"/> and whose severity is at least <see cref="Severity"/>.
/// </summary>
public abstract class LogElement
{
    /// <summary>
    /// The message being logged, set by <see cref="Log"/>.
    /// </summary>
    LogMessageBody m_body;

    /// <summary>
    /// Constructor
    /// </summary>
    protected LogElement(string name)
    {
        Name = name;
        Enabled = true;
        Level = LogContent.Verbose;
        Severity = Severity.Minimum;
        Formatter = Formatter.Default;
    }

    /// <summary>
    /// Name of the element, see <see cref="Logging.GetElement"/>.
    /// </summary>
    [XmlAttribute]
    public string Name { get; set; }

    /// <summary>
    /// A disabled element gets no messages.
    /// </summary>
    [XmlAttribute]
    public bool Enabled { get; set; }

    /// <summary>
    /// true: the element writes on the caller's thread; false: on the log queue thread.
    /// </summary>
    [XmlAttribute]
    public bool Synchronization { get; set; }

    /// <summary>
    /// Message types written by this element.
    /// </summary>
    [XmlAttribute]
    public LogContent Level { get; set; }

    /// <summary>
    /// Lowest severity written by this element.
    /// </summary>
    [XmlAttribute]
    public Severity Severity { get; set; }

    /// <summary>
    /// Format of the written text.
    /// </summary>
    [XmlAttribute]
    public Formatter Formatter { get; set; }

    /// <summary>
    /// Composite format of a message: {0} date, {1} type, {2} severity, {3} message, {4} detail, {5} calling method.
    /// </summary>
    [XmlAttribute]
    public string Pattern { get; set; }

    /// <summary>
    /// The pattern used when none is set.
    /// </summary>
    public const string DefaultPattern = "{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3} {4}";

    /// <summary>
    /// Takes the message to log; the derived element writes it.
    /// </summary>
    public virtual void Log(object body)
    {
        m_body = body as LogMessageBody;
    }

    /// <summary>
    /// Is the type of the current message one of <see cref="Level"/>?
    /// </summary>
    protected bool IsSupportedLevel()
    {
        return m_body != null && (m_body.LogType & (int)Level) != 0;
    }

    /// <summary>
    /// Is the severity of the current message at least <see cref="Severity"/>?
    /// </summary>
    protected bool IsSupportedSeverity()
    {
        return m_body != null && m_body.Severity >= Severity;
    }

    /// <summary>
    /// Is the current message an empty separator line (<see cref="Logging.Log()"/>)?
    /// </summary>
    protected bool IsBlankLine()
    {
        return m_body == null || (m_body.LogType == 0 && m_body.Message == null && m_body.Detail == null);
    }

    /// <summary>
    /// Formats the current message by the pattern (<see cref="DefaultPattern"/> when empty) and the formatter.
    /// </summary>
    protected string FormatMessage(string pattern)
    {
        if (m_body == null)
            return string.Empty;

        var method = m_body.CallingMethodInfo?.GetMethod();
        object[] values =
        [
            m_body.Date,
            Encode(NameOf((LogContent)m_body.LogType)),
            Encode(NameOf(m_body.Severity)),
            Encode(m_body.Message),
            Encode(m_body.Detail?.ToString()),
            Encode(method == null ? null : method.DeclaringType + "." + method.Name)
        ];
        return string.Format(CultureInfo.InvariantCulture, string.IsNullOrEmpty(pattern) ? DefaultPattern : pattern, values);
    }

    /// <summary>
    /// The first declared name of a value: the enums give several names to one value.
    /// </summary>
    static string NameOf<T>(T value) where T : Enum
    {
        foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            if (field.GetValue(null).Equals(value))
                return field.Name;
        return value.ToString();
    }

    string Encode(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        switch (Formatter)
        {
            case Formatter.Html:
                return HttpUtility.HtmlEncode(text).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
            case Formatter.Xml:
                return SecurityElement.Escape(text);
            default:
                return text;
        }
    }

    /// <summary>
    /// Copies the settings of this element to another.
    /// </summary>
    internal virtual void CopyTo(LogElement element)
    {
        if (element == null)
            return;
        element.Name = Name;
        element.Enabled = Enabled;
        element.Synchronization = Synchronization;
        element.Level = Level;
        element.Severity = Severity;
        element.Formatter = Formatter;
        element.Pattern = Pattern;
    }
}

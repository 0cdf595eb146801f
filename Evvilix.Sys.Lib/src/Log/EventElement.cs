/*
 * Writes log messages to the Windows event log under the host application's name. The instance Log
 * filters messages the same way as other elements, formats them with the element's Pattern, and
 * passes them with their LogType to WriteEvent. WriteEvent maps that type to an entry type and
 * swallows any write failure. The static InternalLog formats a message plus an exception chain and
 * writes it as an error, skipping any text whose MD5 hash was already written while the process
 * runs.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Log;

/// <summary>
/// A class to log messages to the event
/// </summary>
public class EventElement : LogElement
{
    /// <summary>
    /// LogType values compared in WriteEvent: 8 becomes an Error entry, 4 a Warning entry, and any
    /// other value an Information entry.
    /// </summary>
    private const int ErrorLogType = 8;
    private const int WarnLogType = 4;

    /// <summary>
    /// default constructor
    /// </summary>
    public EventElement()
        : base(nameof(EventElement))
    {
    }

    /// <summary>
    /// Logs a message to the event
    /// </summary>
    /// <param name="body">Any object</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void Log(object body)
    {
        if (body == null) return;

        base.Log(body);

        if (!IsSupportedLevel() || !IsSupportedSeverity() || IsBlankLine())
            return;

        LogMessageBody logBody = (LogMessageBody)body;

        var message = FormatMessage(Pattern);
        WriteEvent(message, logBody.LogType);

    }

    static readonly string m_applicationName;
    static Hashtable m_messageSignatures;

    static EventElement()
    {
        // Set once, the first time the type is used, and used as the event source name for every
        // entry.
        m_applicationName = FileUtil.GetFileName(AppDomain.CurrentDomain.FriendlyName, false);
    }

    static bool WriteEvent(string message, int type)
    {
        #region validity check

        bool textMatch = false;

        #endregion

        EventLogEntryType eventType = EventLogEntryType.Information;
        if (type == ErrorLogType)
        {
            eventType = EventLogEntryType.Error;
        }
        else if (type == WarnLogType)
        {
            eventType = EventLogEntryType.Warning;
        }

        // try to log info to the windows event.
        try
        {
            // EventLog.WriteEntry can throw, for instance when the source is not registered and
            // cannot be created, and the empty catch keeps logging from throwing into the caller.
            EventLog.WriteEntry(m_applicationName, message, eventType);
        }
        catch
        {
        }

        return textMatch;
    }

    internal static void InternalLog(string message, Exception ex)
    {
        // allocate message signature collection
        if (m_messageSignatures == null)
        {
            // Created on first use, and it then lives for the rest of the process and only grows.
            m_messageSignatures = new Hashtable();
        }

        // null checking for both
        if (message != null || ex != null)
        {
            // format message
            StringBuilder tmpBuff = new StringBuilder();
            // Append(null) adds nothing, so with a null message only the exception text is
            // written.
            tmpBuff.Append(message);

            if (ex != null)
            {
                tmpBuff.Append("\n------------------------------\n");

                var newline = string.Empty;
                // Walks the InnerException chain, and each deeper level gets three more spaces of
                // indent. For example, an outer, inner and innermost exception print with 0, 3 and
                // 6 leading spaces.
                while (ex != null)
                {
                    tmpBuff.AppendFormat(CultureInfo.InvariantCulture, "{1}Message: {0}\n", ex.Message, newline);
                    tmpBuff.AppendFormat(CultureInfo.InvariantCulture, "{1}Source : {0}\n", ex.Source, newline);
                    tmpBuff.AppendFormat(CultureInfo.InvariantCulture, "{1}Stack  : {0}\n", ex.StackTrace, newline);
                    tmpBuff.AppendFormat(CultureInfo.InvariantCulture, "{1}Target : {0}\n", ex.TargetSite, newline);
                    if (ex.InnerException != null)
                    {
                        tmpBuff.Append("------- Inner Exception ------\n");
                        newline = $"{newline}   ";
                    }

                    ex = ex.InnerException;
                }

                tmpBuff.Append("\n------------------------------\n");
            }

            // log event only if there is something to log
            if (tmpBuff.Length > 0)
            {
                //log to event log
                string fmtMessage = tmpBuff.ToString();
                // The hash of the whole formatted text is the duplicate key, so the same message
                // with a different stack trace counts as new.
                string signature = Crypto.GetMd5Hash(fmtMessage);
                //
                // check if signature exists
                // we will not log messages with same signature to prevent
                // filling up event log
                //
                if (m_messageSignatures[signature] == null)
                {
                    WriteEvent(fmtMessage, ErrorLogType);
                    // Marked after the write, and since WriteEvent swallows failures, a failed
                    // write still suppresses later identical text.
                    m_messageSignatures[signature] = true;
                }
            }
        }
    }
}

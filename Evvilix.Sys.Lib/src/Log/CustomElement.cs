/*
 * Forwards each accepted log message to subscribers of an event instead of writing it anywhere
 * itself. Log runs the base processing, drops messages that fail the level, severity or blank-line
 * checks, and hands the rest, cast to LogMessageBody, to every handler while holding the instance
 * lock.
 */
using System.Runtime.CompilerServices;
namespace Evvilix.Sys.Lib.Log;


/// <summary>
/// A class to log messages to the custom event
/// </summary>
public class CustomElement : LogElement
{
    /// <summary>
    /// Custom event to pass log message. 
    /// </summary>
    public event CustomLogDelegate OnCustomLogging;


    /// <summary>
    /// default constructor
    /// </summary>
    public CustomElement() : base(nameof(CustomElement))
    {
    }

    /// <summary>
    /// Logs a message to the message is a LogMessageBody object
    /// </summary>
    /// <param name="body">Any object</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void Log(object body)
    {
        if (body == null) return;

        // The base call runs before the filters, so it happens even for messages that are filtered
        // out afterwards.
        base.Log(body);

        if (!IsSupportedLevel() || !IsSupportedSeverity() || IsBlankLine())
            return;

        if (OnCustomLogging != null)
        {
            // The cast throws InvalidCastException for any body that is not a LogMessageBody.
            OnCustomLogging((LogMessageBody)body);
        }
    }

}

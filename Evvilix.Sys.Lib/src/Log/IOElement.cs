using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Log;

/// <summary>
/// A class to log messages to a file. A file last written on an earlier day is moved to
/// <see cref="ArchivePath"/> (when set) as name.yyyyMMdd.ext before the first message of the new day.
/// </summary>
public class IOElement : LogElement
{
    /// <summary>
    /// default constructor
    /// </summary>
    public IOElement()
        : base(nameof(IOElement))
    {
    }

    /// <summary>
    /// The log file.
    /// </summary>
    [XmlAttribute]
    public string File { get; set; }

    /// <summary>
    /// Folder of the archived log files.
    /// </summary>
    [XmlAttribute]
    public string ArchivePath { get; set; }

    /// <summary>
    /// Appends a message to the file.
    /// </summary>
    /// <param name="body">Any object</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void Log(object body)
    {
        if (body == null || string.IsNullOrEmpty(File)) return;

        base.Log(body);

        string line;
        if (IsBlankLine())
            line = Formatter == Formatter.Html ? "<br/>" : string.Empty;
        else if (!IsSupportedLevel() || !IsSupportedSeverity())
            return;
        else
            line = FormatMessage(Pattern) + (Formatter == Formatter.Html ? "<br/>" : string.Empty);

        try
        {
            var folder = Folder(File);
            if (folder.Length > 0)
                Directory.CreateDirectory(folder);
            Archive();
            System.IO.File.AppendAllText(File, line + Environment.NewLine);
        }
        catch (Exception e)
        {
            EventElement.InternalLog("Log fatal error! Unable to write to " + File, e);
        }
    }

    void Archive()
    {
        if (string.IsNullOrEmpty(ArchivePath) || !System.IO.File.Exists(File))
            return;
        var written = System.IO.File.GetLastWriteTime(File);
        if (written.Date >= DateTime.Today)
            return;
        Directory.CreateDirectory(ArchivePath);
        var name = File.Substring(Folder(File).Length).TrimStart('\\', '/');
        var archived = ArchivePath + "\\" + Path.GetFileNameWithoutExtension(name) + written.ToString(".yyyyMMdd") + Path.GetExtension(name);
        if (System.IO.File.Exists(archived))
            System.IO.File.AppendAllText(archived, System.IO.File.ReadAllText(File));
        else
            System.IO.File.Copy(File, archived);
        System.IO.File.Delete(File);
    }

    static string Folder(string file)
    {
        var i = file.LastIndexOfAny(['\\', '/']);
        return i < 0 ? string.Empty : file.Substring(0, i);
    }
}

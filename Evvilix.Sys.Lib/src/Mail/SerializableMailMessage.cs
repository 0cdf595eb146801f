/*
 * Converts a MailMessage to a snapshot of plain fields and back. The constructor copies addresses,
 * subject, body, encodings, flags and headers, and reads every attachment and alternate view
 * stream into a byte array. GetMailMessage builds a new MailMessage from that snapshot. Encodings
 * travel as their WebName strings and content types as their header text, so both are parsed again
 * on the way back. The snapshot is never changed after construction, so GetMailMessage can be
 * called any number of times, and each call gives an independent message with its own memory
 * streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace Evvilix.Sys.Lib.Mail;

/// <summary>
/// A MailMessage in a form the messaging formatters can carry (MailMessage is not serializable):
/// addresses, subject, body, headers, attachments and alternate views with their content as bytes.
/// </summary>
[Serializable]
public class SerializableMailMessage
{
    /// <summary>
    /// Null when the source message had no From or Sender; GetMailMessage then leaves that property
    /// unset.
    /// </summary>
    private readonly SerializableMailAddress _from;
    private readonly SerializableMailAddress _sender;
    private readonly List<SerializableMailAddress> _to = new();
    private readonly List<SerializableMailAddress> _cc = new();
    private readonly List<SerializableMailAddress> _bcc = new();
    private readonly List<SerializableMailAddress> _replyTo = new();
    private readonly string _subject;
    /// <summary>
    /// Holds the encoding's WebName, such as "utf-8", which Encoding.GetEncoding turns back into an
    /// Encoding; null means the new message keeps its default.
    /// </summary>
    private readonly string _subjectEncoding;
    private readonly string _body;
    private readonly string _bodyEncoding;
    private readonly bool _isBodyHtml;
    private readonly MailPriority _priority;
    private readonly DeliveryNotificationOptions _deliveryNotificationOptions;
    private readonly SerializableCollection _headers;
    private readonly List<Content> _attachments = new();
    private readonly List<Content> _alternateViews = new();

    /// <summary>
    /// Holds one attachment or alternate view; Name is filled only for attachments.
    /// </summary>
    [Serializable]
    private class Content
    {
        internal byte[] Data;
        internal string ContentType;
        internal string Name;
        internal string ContentId;
    }

    public SerializableMailMessage(MailMessage message)
    {
        if (message == null) throw new ArgumentNullException(nameof(message));

        _from = SerializableMailAddress.GetSerializableMailAddress(message.From);
        _sender = SerializableMailAddress.GetSerializableMailAddress(message.Sender);
        foreach (var address in message.To) _to.Add(SerializableMailAddress.GetSerializableMailAddress(address));
        foreach (var address in message.CC) _cc.Add(SerializableMailAddress.GetSerializableMailAddress(address));
        foreach (var address in message.Bcc) _bcc.Add(SerializableMailAddress.GetSerializableMailAddress(address));
        foreach (var address in message.ReplyToList) _replyTo.Add(SerializableMailAddress.GetSerializableMailAddress(address));
        _subject = message.Subject;
        _subjectEncoding = message.SubjectEncoding?.WebName;
        _body = message.Body;
        _bodyEncoding = message.BodyEncoding?.WebName;
        _isBodyHtml = message.IsBodyHtml;
        _priority = message.Priority;
        _deliveryNotificationOptions = message.DeliveryNotificationOptions;
        _headers = SerializableCollection.GetSerializableCollection(message.Headers);
        // The whole stream is buffered here, so a large attachment is held in memory for the life
        // of this object.
        foreach (var attachment in message.Attachments)
            _attachments.Add(new Content { Data = ReadAll(attachment.ContentStream), ContentType = attachment.ContentType.ToString(), Name = attachment.Name, ContentId = attachment.ContentId });
        foreach (var view in message.AlternateViews)
            _alternateViews.Add(new Content { Data = ReadAll(view.ContentStream), ContentType = view.ContentType.ToString(), ContentId = view.ContentId });
    }

    public MailMessage GetMailMessage()
    {
        var message = new MailMessage();
        if (_from != null) message.From = _from.GetMailAddress();
        if (_sender != null) message.Sender = _sender.GetMailAddress();
        foreach (var address in _to) message.To.Add(address.GetMailAddress());
        foreach (var address in _cc) message.CC.Add(address.GetMailAddress());
        foreach (var address in _bcc) message.Bcc.Add(address.GetMailAddress());
        foreach (var address in _replyTo) message.ReplyToList.Add(address.GetMailAddress());
        message.Subject = _subject;
        if (_subjectEncoding != null) message.SubjectEncoding = Encoding.GetEncoding(_subjectEncoding);
        message.Body = _body;
        if (_bodyEncoding != null) message.BodyEncoding = Encoding.GetEncoding(_bodyEncoding);
        message.IsBodyHtml = _isBodyHtml;
        message.Priority = _priority;
        message.DeliveryNotificationOptions = _deliveryNotificationOptions;
        _headers?.SetColletion(message.Headers);
        foreach (var content in _attachments)
        {
            // The ContentType text saved by the constructor is parsed back, so the media type and
            // its parameters, such as charset and name, survive the trip.
            var attachment = new Attachment(new MemoryStream(content.Data), new ContentType(content.ContentType));
            // Name and ContentId are set only when they were captured; otherwise Attachment keeps
            // its own defaults.
            if (content.Name != null) attachment.Name = content.Name;
            if (content.ContentId != null) attachment.ContentId = content.ContentId;
            message.Attachments.Add(attachment);
        }
        foreach (var content in _alternateViews)
        {
            var view = new AlternateView(new MemoryStream(content.Data), new ContentType(content.ContentType));
            if (content.ContentId != null) view.ContentId = content.ContentId;
            message.AlternateViews.Add(view);
        }
        return message;
    }

    /// <summary>
    /// Rewinds a seekable stream before copying and again after, so the source message can still
    /// send it; a non-seekable stream is read from its current position and is left consumed.
    /// </summary>
    private static byte[] ReadAll(Stream stream)
    {
        if (stream.CanSeek) stream.Position = 0;
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        if (stream.CanSeek) stream.Position = 0;
        return buffer.ToArray();
    }
}

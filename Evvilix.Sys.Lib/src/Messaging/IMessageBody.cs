/*
 * A disposable store of named values for a message body; when defaultValue is omitted, Get<T> uses
 * default(T) for it.
 */
using System;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    #region IMessageBody

    public interface IMessageBody : IDisposable
    {
        object this[string name] { get; set; }
        bool ContainsKey(string key);
        T Get<T>(string key, T defaultValue = default(T));
    }

    #endregion
}

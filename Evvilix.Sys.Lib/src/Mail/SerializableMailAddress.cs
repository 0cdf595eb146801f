/*
 * Keeps a MailAddress's parts in plain fields so they can be serialized. It rebuilds a MailAddress
 * from the stored address and display name only, and a null source gives null.
 */
using System;
using System.Net.Mail;

namespace Evvilix.Sys.Lib.Mail;

[Serializable]
internal class SerializableMailAddress
{
    private string _address;
    private string _displayName;
    private string _host;
    private string _user;

    internal static SerializableMailAddress GetSerializableMailAddress(MailAddress ma)
    {
        if (ma == null) return null;
        return new SerializableMailAddress
        {
            _user = ma.User,
            _host = ma.Host,
            _address = ma.Address,
            _displayName = ma.DisplayName
        };
    }

    internal MailAddress GetMailAddress()
    {
        return new MailAddress(_address, _displayName);
    }
} 

/*
 * Stores a message's named values in a dictionary whose keys compare ordinally and ignore case, so
 * "Name" and "NAME" are one entry. Values can be reached by indexer, by typed Get, by enumeration,
 * or as dynamic members through DynamicObject. Serialization writes the whole dictionary as one
 * value; disposing only drops the reference to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class MessageBody : DynamicObject, IMessageBody, IDisposable, IEnumerable<KeyValuePair<string, object>>, IEnumerable, ISerializable
    {
        private Dictionary<string, object> _properties;
        private bool m_disposed = false;
        public MessageBody()
        {
            _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }
        #region IMessageBody Members

        /// <summary>
        /// Throws on a key already present in any casing, e.g. Add("id", 1) followed by Add("ID",
        /// 2); use the indexer to overwrite.
        /// </summary>
        public void Add(string key, object value)
        {
            _properties.Add(key, value);
        }
        public object this[string key]
        {
            // A missing key reads as null, which looks the same as a stored null.
            get
            {
                object value;
                _properties.TryGetValue(key, out value);
                return value;
            }
            // A null key is skipped without being stored.
            set
            {
                if (key != null)
                    _properties[key] = value;
            }
        }
        /// <summary>
        /// Conversion and the fallback to defaultValue are done by the dictionary Get extension.
        /// </summary>
        public T Get<T>(string key, T defaultValue = default(T))
        {
            return _properties.Get<T>(key, defaultValue);
        }

        #endregion
        /// <summary>
        /// On a dynamic reference, body.Total = 5 is the same as body["Total"] = 5; assignment
        /// always succeeds.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _properties[binder.Name] = value;
            return true;
        }
        /// <summary>
        /// Returning false for an unknown member makes the dynamic binder throw at the call site,
        /// whereas the indexer yields null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _properties.TryGetValue(binder.Name, out result);            
        }
        #region IDictionary<String,Object> Members

        public bool ContainsKey(string key)
        {
            return key != null && _properties.ContainsKey(key);
        }
        #endregion

        #region IEnumerable<KeyValuePair<String,Object>> Members

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region ISerializable Members
        protected MessageBody(SerializationInfo info, StreamingContext context)
        {
            _properties =
                (Dictionary<string, object>)info.GetValue("Properties", typeof(Dictionary<string, object>));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(MessageBody));
            info.AddValue("Properties", _properties);
        }

        #endregion
        ~MessageBody()
        {
            Dispose(false);
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    _properties = null;
                }
                m_disposed = true;
            }
        }

        #endregion
    }
}

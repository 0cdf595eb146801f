/*
 * Holds a parsed template as an ordered list of script items, plus a small key/value map for data
 * attached to the whole script. Items are appended with AddItem and read back by position through
 * GetItem or ScriptItems.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Evvilix.Sys.Lib.Template
{
    public class ParsedScript
    {
        public List<ScriptItem> ScriptItems
        {
            get => m_scriptItems;
        }

        public int Count
        {
            get => m_scriptItems.Count;
        }

        /// <summary>
        /// Stores or replaces the value under okey. A null key is rejected by HybridDictionary, and
        /// the map is then left as it was without an error.
        /// </summary>
        public void SetValue(object okey, object ovalue)
        {
            try
            {
                if (m_htAttributes == null)
                    m_htAttributes = new HybridDictionary(3);
                m_htAttributes[okey] = ovalue;
            }
            catch { }
        }
        /// <summary>
        /// Gives null for a key that was never set.
        /// </summary>
        public object GetValue(object okey)
        {
            if (m_htAttributes != null)
                return (m_htAttributes[okey]);
            return null;
        }
        public void RemoveValue(object okey)
        {
            if (m_htAttributes != null)
                m_htAttributes.Remove(okey);
        }

        public ScriptItem GetItem(int iIndex)
        {
            if (iIndex >= 0 && iIndex < ScriptItems.Count)
                return ScriptItems[iIndex];
            else
                return null;
        }
        /// <summary>
        /// Returns the new item's zero-based position, so the first item added gets 0 and the third
        /// gets 2.
        /// </summary>
        public int AddItem(ScriptItem item)
        {
            ScriptItems.Add(item);
            return ScriptItems.Count - 1;
        }

        private readonly List<ScriptItem> m_scriptItems = new List<ScriptItem>();
        private HybridDictionary m_htAttributes = new HybridDictionary();

    }
}

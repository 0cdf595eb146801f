/*
 * Carries the state of one template run between the executor and the providers. This covers the
 * builder that rendered text is appended to, the Result slot a provider fills on each call, a
 * dictionary of named values, the script and item index being processed, and a stack of open block
 * tags. Each stack entry is a DictionaryEntry whose Key is the script that opened the tag and
 * whose Value is the tag's index there. Parent lookups therefore stay correct when an include
 * swaps CurrentScript.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Template
{
    public class ScriptRunContext : IDisposable
    {
        private ParsedScript m_currentScript;
        private IDictionary m_htAttributes;
        private readonly Stack m_tagStack = new Stack();

        public ScriptRunContext()
        {
            OutputBuilder = new StringBuilder();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When a named-value dictionary exists, it is cleared and dropped, and the builder
        /// reference is dropped with it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_htAttributes != null)
                {
                    m_htAttributes.Clear();
                    m_htAttributes = null;
                    OutputBuilder = null;
                }
            }
        }

        ~ScriptRunContext()
        {
            Dispose(false);
        }
        internal Stack TagStack
        {
            get { return m_tagStack; }
        }

        /// <summary>
        /// The dictionary is created on the first write, so GetValue and RemoveValue treat a
        /// context with no writes as empty. Any exception from the store, such as one for a null
        /// key, is swallowed. During an include the executor swaps in a copied dictionary, so
        /// writes made then go to that copy.
        /// </summary>
        public void SetValue(object okey, object ovalue)
        {
            try
            {
                if (m_htAttributes == null)
                {
                    m_htAttributes = new HybridDictionary(3);
                }

                m_htAttributes[okey] = ovalue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A missing key and an absent dictionary both give null, so a stored null cannot be told
        /// apart from no value.
        /// </summary>
        public object GetValue(object okey)
        {
            if (m_htAttributes != null)
            {
                return m_htAttributes[okey];
            }
            return null;
        }

        public void RemoveValue(object okey)
        {
            if (m_htAttributes != null)
            {
                m_htAttributes.Remove(okey);
            }
        }


        /// <summary>
        /// Generation 0 is the innermost open block tag, 1 is its parent, and so on. The stack
        /// enumerates from the top, so the loop steps iGeneration+1 times. The index is the tag's
        /// place in the script that opened it. Returns -1 when there are not that many open blocks.
        /// </summary>
        public int GetParentIndex(int iGeneration)
        {
            if (iGeneration < m_tagStack.Count)
            {
                if (iGeneration == 0)
                {
                    return (int)((DictionaryEntry)m_tagStack.Peek()).Value;
                }
                else
                {
                    var objEnum = m_tagStack.GetEnumerator();
                    for (int i = 0; i <= iGeneration; i++)
                    {
                        objEnum.MoveNext();
                    }
                    return (int)((DictionaryEntry)objEnum.Current).Value;
                }
            }

            return -1;
        }

        /// <summary>
        /// The index is resolved against the script that opened the tag, so an open tag from the
        /// including script is still found while an include runs.
        /// </summary>
        public ScriptItem GetParentItem(int iGeneration)
        {
            int index = GetParentIndex(iGeneration);

            if (index >= 0)
            {
                // Stack.ToArray lists entries from the top down, matching the enumeration order
                // GetParentIndex used for the same generation.
                var parentScript = (ParsedScript)((DictionaryEntry)m_tagStack.ToArray()[iGeneration]).Key;
                if (parentScript != null && parentScript.ScriptItems != null)
                {
                    return parentScript.ScriptItems[index];
                }
            }

            return null;
        }

        /// <summary>
        /// The index is checked against the current script, which is the included script while an
        /// include runs. An out-of-range index gives null.
        /// </summary>
        public ScriptItem GetItem(int iIndex)
        {
            if (m_currentScript != null && m_currentScript.ScriptItems != null)
            {
                if (iIndex >= 0 && iIndex < m_currentScript.ScriptItems.Count)
                { return m_currentScript.ScriptItems[iIndex]; }
            }

            return null;
        }

        /// <summary>
        /// Stays -1 until the executor sets it before a provider call.
        /// </summary>
        public int CurrentIndex { get; set; } = -1;

        public int StackCount => m_tagStack.Count;

        public ParsedScript CurrentScript
        {
            get => m_currentScript;
            set => m_currentScript = value;
        }

        public object Result { get; set; }

        [XmlIgnore]
        public StringBuilder OutputBuilder { get; private set; }

        internal IDictionary Attributes
        {
            get => m_htAttributes;
            set => m_htAttributes = value;
        }
    }
}

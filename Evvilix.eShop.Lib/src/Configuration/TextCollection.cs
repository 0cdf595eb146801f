/*
 * TextCollection keeps Text objects in a SmartCollection built with the Text type and the "Name"
 * property. The GetText overloads resolve a name through the indexer and pass the culture, and
 * optionally groups, to that text's values. Join, Diff, IsEqual, Clone and GetObjectByGuid follow
 * the same pattern as the style collections and delegate to each Text. Clone and Diff give their
 * result this collection's Guid.
 */
using System;
using System.Linq;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude/>
    [Serializable()]
    public class TextCollection : SmartCollection, Sys.Lib.IGuidSupport
    {
        #region Private Members

        private string m_Guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor, Destructor, Finalizer

        public TextCollection() : base(typeof(Text), "Name", true, true)
        {
        }

        public TextCollection(bool synchronization) : base(typeof(Text), "Name", true, synchronization)
        {
        }

        #endregion

        #region IGuidSupport Members

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="culture">The culture.</param>
        public string GetText(string name, string culture)
        {
            // A null name, or a name the indexer does not return as a Text, yields null. Otherwise
            // the choice of value for the culture is left to TextValueCollection.GetText.
            if (name != null)
            {
                Text tt = (Text)this[name];
                if (tt != null)
                {
                    return tt.TextValues.GetText(culture);
                }
            }
            return null;
        }

        public string GetText(string name, string culture, params string[] groups)
        {
            if (name != null)
            {
                Text tt = (Text)this[name];
                if (tt != null)
                {
                    // The groups are passed unchanged to the value lookup, together with the
                    // culture.
                    return tt.TextValues.GetText(culture, groups);
                }
            }
            return null;
        }

        public void Join(TextCollection cc)
        {
            if (cc != null)
            {
                foreach (Text s in cc)
                {
                    // A known name is merged into the existing Text. An unknown name is added by
                    // reference, so both collections then share that Text.
                    Text tplate = (Text)this[s.Name];
                    if (tplate != null)
                    {
                        tplate.Join(s);
                    }
                    else
                    {
                        Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Diffs the specified collection.
        /// </summary>
        /// <param name="syscoll">The collection.</param>
        public TextCollection Diff(TextCollection syscoll)
        {
            if (syscoll != null)
            {
                TextCollection diffColl = new TextCollection();

                // Only this collection's texts drive the diff; texts that exist only in the system
                // collection are ignored.
                foreach (Text text in this)
                {
                    Text datatext = (Text)syscoll[text.Name];
                    if (datatext != null)
                    {
                        Text difftext = text.Diff(datatext);
                        if (difftext != null)
                        {
                            diffColl.Add(difftext);
                        }
                    }
                    else
                    {
                        // A text that the system collection lacks is included whole, as a clone.
                        diffColl.Add(text.Clone());
                    }
                }
                diffColl.Guid = this.Guid;
                return diffColl;
            }
            return this.Clone();
        }

        public TextCollection Clone()
        {
            TextCollection texts = new TextCollection();
            foreach (Text text in this)
            {
                // Each text is deep-cloned, so the copy can be edited without touching this
                // collection.
                texts.Add(text.Clone());
            }
            texts.Guid = Guid;

            return texts;
        }

        public bool IsEqual(object obj)
        {
            TextCollection coll = obj as TextCollection;
            // The counts must match, and each text must equal the entry with the same name in
            // coll. A missing name yields a value that is not a Text, and Text.IsEqual returns
            // false for it.
            if (coll != null && this.Count == coll.Count)
            {
                foreach (Text txt in this)
                {
                    if (txt.IsEqual(coll[txt.Name]) == false)
                        return false;
                }
                return true;
            }
            return false;
        }

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
                return this;
            // After the collection's own Guid, each text is searched in order, covering its link
            // and values, and the first match is returned.
            foreach (Text text in this)
            {
                object obj = text.GetObjectByGuid(guid);
                if (obj != null)
                    return obj;
            }
            return null;
        }

    }
}

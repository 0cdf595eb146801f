/*
 * Holds fonts in a SmartCollection keyed by the Name property and applies the per-font Join, Diff,
 * IsEqual and GetObjectByGuid operations to the whole set by pairing entries that have the same
 * name. Join and Diff walk one collection, look each font up by name in the other, and either
 * delegate to the matching Font or handle the unmatched font as a whole. The collection has its
 * own Guid, which Diff and Clone carry to their results.
 */
using System;
using System.Linq;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    [Serializable]
    public class FontCollection : SmartCollection, IGuidSupport
    {
        private string m_guid = System.Guid.NewGuid().ToString();

        public FontCollection()
            : base(typeof(Font), "Name", true, true)
        {
        }

        public FontCollection(bool synchronized)
            : base(typeof(Font), "Name", true, synchronized)
        {
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        public void Join(FontCollection cc)
        {
            if (cc != null)
            {
                foreach (Font newFont in cc)
                {
                    // A lookup that yields null is treated as no match, so the font falls through
                    // to Add.
                    Font previousFont = (Font)this[newFont.Name];
                    if (previousFont != null)
                    {
                        previousFont.Join(newFont);
                        continue;
                    }
                    // The incoming Font instance itself is added, not a copy, so both collections
                    // then hold the same object.
                    this.Add(newFont);
                }
            }
        }

        public FontCollection Diff(FontCollection syscoll)
        {
            if (syscoll != null)
            {
                FontCollection fontcoll = new FontCollection();
                foreach (Font font in this)
                {
                    // Fonts that exist only in syscoll are never visited; only this collection's
                    // fonts drive the result.
                    Font systemFont = (Font)syscoll[font.Name];
                    if (systemFont != null)
                    {
                        Font new_font = font.Diff(systemFont);
                        // Null means the font equals its baseline and is left out, so the result
                        // holds only changed or new fonts.
                        if (new_font != null)
                            fontcoll.Add(new_font);
                    }
                    else
                    {
                        fontcoll.Add(font.Clone());
                    }
                }
                fontcoll.Guid = this.Guid;
                return fontcoll;
            }
            return this.Clone();
        }

        public FontCollection Clone()
        {
            FontCollection fontcoll = new FontCollection { Guid = Guid};
            foreach (Font font in this)
            {
                fontcoll.Add(font.Clone());
            }
            return fontcoll;
        }

        public object GetObjectByGuid(string guid)
        {
            if (guid != this.Guid)
            {
                // Asks each font in order and returns the first non-null hit, or null when no font
                // matches.
                return this.Cast<Font>().Select(f => f.GetObjectByGuid(guid)).FirstOrDefault(obj => obj != null);
            }
            return this;
        }

        public bool IsEqual(FontCollection coll)
        {
            if (coll == null)
                return false;
            // Counts must match, and every font must equal the font of the same name in coll; a
            // lookup that yields null becomes null through the as-cast, and Font.IsEqual rejects
            // null.
            return this.Count == coll.Count && !(this.Cast<Font>().Any(font => !font.IsEqual(coll[font.Name] as Font)));
        }
    }
}

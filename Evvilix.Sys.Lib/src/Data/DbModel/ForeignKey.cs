/*
 * Describes a foreign key linking a comma-separated list of columns to a key of a referenced
 * table, with delete and update cascade flags, all read and written as XML attributes. AddCol
 * edits that column list in place. Equals treats two keys as equal when every string matches
 * ignoring case under the invariant culture and both flags match. GetHashCode hashes only Name the
 * same way, so keys that are equal under Equals share a hash.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public class ForeignKey
    {
        public ForeignKey()
        {
            
        }
        
        public ForeignKey(string name, string cols, string reftable, string refkey)
        {
            this.Name = name;
            this.Cols = cols;
            this.Reftable = reftable;
            this.Refkey = refkey;
        }
        
        /// <summary>
        /// Same as the four-argument constructor, plus the two cascade flags, which otherwise stay
        /// false.
        /// </summary>
        public ForeignKey(string name, string cols, string reftable, string refkey, bool deleteCascade, bool updateCascade)
        {
            this.Name = name;
            this.Cols = cols;
            this.Reftable = reftable;
            this.Refkey = refkey;
            this.DeleteCascade = deleteCascade;
            this.UpdateCascade = updateCascade;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Cols { get; set; }

        [XmlAttribute]
        public string Reftable { get; set; }

        [XmlAttribute]
        public string Refkey { get; set; }

        [XmlAttribute]
        public bool DeleteCascade { get; set; }

        [XmlAttribute]
        public bool UpdateCascade { get; set; }
        
        /// <summary>
        /// Tag is excluded from XML, so it lives only in memory.
        /// </summary>
        [XmlIgnore]
        public int Tag { get; set; }
        
        /// <summary>
        /// Inserts colName at the 1-based position seq in Cols; seq 0 or a value past the column
        /// count appends it at the end. For Cols "A,B,C" and seq 2, it copies "A," then "X" then
        /// ",B,C", giving "A,X,B,C"; seq 4 gives "A,B,C,X". Cols must be set first, since it is
        /// split before anything else.
        /// </summary>
        public void AddCol(string colName, int seq)
        {
            string[]    cols = this.Cols.Split(new char[]{','});
            var sb = new StringBuilder();
            
            if (seq == 0 || seq > cols.Length)
            {
                sb.Append(this.Cols);
                sb.Append(",");
                sb.Append(colName);
            }
            else
            {
                for (int i = 0; i < seq - 1; i ++)
                {
                    sb.Append(cols[i]);
                    sb.Append(",");
                }
                
                sb.Append(colName);
                
                for (int i = seq - 1; i < cols.Length; i ++)
                {
                    sb.Append(",");
                    sb.Append(cols[i]);
                }
            }
            
            this.Cols = sb.ToString();
        }
        
        public override bool Equals(object obj)
        {
            if (obj is ForeignKey fk)
            {
                if (string.Compare(this.Name, fk.Name, true, CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(this.Cols, fk.Cols, true, CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(this.Reftable, fk.Reftable, true, CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(this.Refkey, fk.Refkey, true, CultureInfo.InvariantCulture) == 0 &&
                    this.DeleteCascade == fk.DeleteCascade &&
                    this.UpdateCascade == fk.UpdateCascade)
                {
                    return true;
                }
            }
            
            // When obj is not a matching key, this falls back to object's reference equality.
            return base.Equals(obj);
        }
        
        /// <summary>
        /// Equal keys can differ in the case of their names, so this hash ignores case with the
        /// invariant culture, as Equals does. Throws when Name is null.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Name);
        }
        
        /// <summary>
        /// Return a string the represents the properties of the ForeignKey.
        /// </summary>
        /// <returns>The string for debug purpose.</returns>
        public override string ToString()
        {
            return $"FK: Name={this.Name}, Cols={this.Cols}, Reftable={this.Reftable}, Refkey={this.Refkey}, DeleteCascade={this.DeleteCascade}, UpdateCascade={this.UpdateCascade}";       
        }
    }
}

/*
 * Describes a table key by name, KeyType, clustered flag and a comma-separated column list, each
 * read and written as XML attributes; ColArray gives the same columns split into an array.
 */
using System;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public class Key
    {
        private string m_strCols;
        
        public Key()
        {
            
        }
        
        public Key(string name, KeyType type, bool clustered, string cols)
        {
            this.Name = name;
            this.Type = type;
            this.Clustered = clustered;
            this.m_strCols = cols;
        }
        
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public KeyType Type { get; set; }
        [XmlAttribute]
        public bool Clustered { get; set; }
        
        /// <summary>
        ///     The Columns must be seperated by ",".
        /// </summary>
        [XmlAttribute]
        public string Cols
        {
            get
            {
                return this.m_strCols;
            }
            
            set
            {
                this.m_strCols = value;
            }
        }
        
        /// <summary>
        /// Not serialized. It splits Cols again on each read with no trimming, so "A, B" yields "A"
        /// and " B", and a null Cols throws.
        /// </summary>
        [XmlIgnore]
        public string[] ColArray
        {
            get
            {
                return this.m_strCols.Split(new char[]{','});
            }
        }
    }
}

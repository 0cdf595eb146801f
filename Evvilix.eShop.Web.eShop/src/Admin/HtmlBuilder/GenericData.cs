/*
 * Holds a general-purpose record of a name, three text values, two integers and two flags. A set
 * of constructor overloads fills it, each setting a different subset and leaving the rest at their
 * defaults. The text fields start as empty strings, while Name starts as null unless a constructor
 * sets it. CompareTo orders records by Number1 alone, so sorting a collection of them arranges it
 * by that number whatever the other fields hold.
 */
using System;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class GenericData : IComparable
    {

        #region Constructors

        /// <summary>
        /// Leaves Name null, the texts empty, the numbers zero and the flags false.
        /// </summary>
        public GenericData() { }

        public GenericData(string Name) { this.m_Name = Name;  }
        public GenericData(string Name, string Text1) { this.m_Name = Name; this.m_Text1 = Text1;   }
        public GenericData(string Name, string Text1, string Text2) { this.m_Name = Name; this.m_Text1 = Text1; this.m_Text2 = Text2; }
        public GenericData(string Name, string Text1, string Text2, string Text3) { this.m_Name = Name; this.m_Text1 = Text1; this.m_Text2 = Text2; this.m_Text3 = Text3; }
        public GenericData(string Name, int Number1) { this.m_Name = Name; this.m_Number1 = Number1; }
        public GenericData(string Name, int Number1, int Number2) { this.m_Name = Name; this.m_Number1 = Number1; this.m_Number2 = Number2; }

        public GenericData(string Name, bool IsSelected1) { this.m_Name = Name; this.m_IsSelected1 = IsSelected1; }
        public GenericData(string Name, bool IsSelected1,bool IsSelected2) { this.m_Name = Name; this.m_IsSelected1 = IsSelected1; this.m_IsSelected2 = IsSelected2; }

        public GenericData(string Name, int Number1, bool IsSelected1) { this.m_Name = Name; this.m_Number1 = Number1; this.m_IsSelected1 = IsSelected1; }
        public GenericData(string Name, string Text1, int Number1, bool IsSelected1) { this.m_Name = Name; this.m_Text1 = Text1; this.m_Number1 = Number1; this.m_IsSelected1 = IsSelected1; }

        /// <summary>
        /// The only overload that sets every field except Text3.
        /// </summary>
        public GenericData(string Name, string Text1, string Text2, int Number1, int Number2, bool IsSelected1,bool IsSelected2) { this.m_Name = Name; this.m_Text1 = Text1; this.m_Text2 = Text2; this.m_Number1 = Number1; this.m_Number2 = Number2; this.m_IsSelected1 = IsSelected1; this.m_IsSelected2 = IsSelected2; }

        #endregion

        #region Properties

        string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Initialised to "", so a Text1 that no constructor sets reads as empty rather than null;
        /// a caller can still assign null through the setter.
        /// </summary>
        string m_Text1 = "";
        public string Text1
        {
            get { return m_Text1; }
            set { m_Text1 = value; }
        }

        string m_Text2 = "";
        public string Text2
        {
            get { return m_Text2; }
            set { m_Text2 = value; }
        }

        string m_Text3 = "";
        public string Text3
        {
            get { return m_Text3; }
            set { m_Text3 = value; }
        }

        int m_Number1;
        public int Number1
        {
            get { return m_Number1; }
            set { m_Number1 = value; }

        }

        int m_Number2;
        public int Number2
        {
            get { return m_Number2; }
            set { m_Number2 = value; }
        }

        bool m_IsSelected1;
        public bool IsSelected1
        {
            get { return m_IsSelected1; }
            set { m_IsSelected1 = value; }
        }

        bool m_IsSelected2;
        public bool IsSelected2
        {
            get { return m_IsSelected2; }
            set { m_IsSelected2 = value; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders ascending by Number1: an item with Number1 3 compared with one holding 5 returns
        /// -1. Equal numbers return 0 even when names differ. The cast throws InvalidCastException
        /// for other types, and a null argument throws when its field is read.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (((GenericData)obj).m_Number1 > m_Number1) return -1;
            if (((GenericData)obj).m_Number1 < m_Number1) return 1;
            return 0;
        }

        #endregion
    }
}

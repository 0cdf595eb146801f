/*
 * Holds homepage settings as a plain mutable object: a layout code, a text and three image names,
 * all strings that start non-null, plus a show-window flag and grid column and row counts. Setters
 * store values as given with no checks, so null or any string can replace the defaults.
 */
using System.Web;

namespace Evvilix.eShop.Web.Admin
{
    public class WizardDataHomepage
    {
        private string m_ImageBName = "";
        private string m_ImageT1Name = "";
        private string m_ImageT2Name = "";
        /// <summary>
        /// Layout starts as "TxtImg" rather than empty, and any other value is stored unchanged.
        /// </summary>
        private string m_Layout = "TxtImg";
        private string m_Text = "";

        public string Layout
        {
            get
            {
                return m_Layout;
            }
            set
            {
                m_Layout = value;
            }
        }

        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }

        public string ImageT1Name
        {
            get
            {
                return m_ImageT1Name;
            }
            set
            {
                m_ImageT1Name = value;
            }
        }

        public string ImageT2Name
        {
            get
            {
                return m_ImageT2Name;
            }
            set
            {
                m_ImageT2Name = value;
            }
        }

        public string ImageBName
        {
            get
            {
                return m_ImageBName;
            }
            set
            {
                m_ImageBName = value;
            }
        }

        /// <summary>
        /// These auto-properties start at false and 0 until set, unlike the string fields, which
        /// start empty.
        /// </summary>
        public bool EnableShowWindow { get; set; }

        public int NumberOfColumns { get; set; }

        public int NumberOfRows { get; set; }
    }
}

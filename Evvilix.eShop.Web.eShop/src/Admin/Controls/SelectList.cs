/*
 * Renders a 15-row select list from either a value/name table or a plain string array, with
 * optional click, key-up and double-click handlers. Render first builds an attribute table that
 * holds only the non-empty handlers. It then takes the same two paths as SelectDropdown: when
 * ValueNameItems is set, it is turned into option markup here; otherwise ListItems goes to another
 * BuildSelect overload.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:SelectList runat=server></{0}:SelectList>")]
    public class SelectList : WebControl
    {
        private string m_CssClass = "SelectList";
        /// <summary>
        /// The handler strings must not be null, because Render reads their Length directly.
        /// </summary>
        private string m_onClick = "";
        private string m_onDblClick = "";
        private string m_onKeyUp = "";
        private string m_SelectedItem = "";

        private string[] m_ListItems;
        private string[,] m_ValueNameItems;

        public string onClickEvent
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        public string onDblClickEvent
        {
            get { return m_onDblClick; }
            set { m_onDblClick = value; }
        }

        public string onKeyUpEvent
        {
            get { return m_onKeyUp; }
            set { m_onKeyUp = value; }
        }

        public string cssClass
        {
            get { return m_CssClass; }
            set { m_CssClass = value; }
        }

        public string SelectedItem
        {
            get { return m_SelectedItem; }
            set { m_SelectedItem = value; }
        }

        public string[] ListItems
        {
            get { return m_ListItems; }
            set { m_ListItems = value; }
        }

        public string[,] ValueNameItems
        {
            get { return m_ValueNameItems; }
            set { m_ValueNameItems = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            string controlData = "";

            // An empty key-up handler takes on the click handler, so the same script is set for
            // onclick and onkeyup. The copy is stored in the field, so onKeyUpEvent returns the
            // click handler after the first render.
            if (m_onKeyUp.Length == 0 && m_onClick.Length > 0)
            {
                m_onKeyUp = m_onClick;
            }

            string[,] attribute2 = null;

            // Each branch sizes the table to the non-empty handlers and keeps them in the order
            // onclick, onkeyup, ondblclick. For example, onClick "a" and onDblClick "b" with no
            // key-up handler become onclick a, onkeyup a, ondblclick b after the copy above, which
            // is a 3 by 2 table.
            if (m_onClick.Length > 0 && m_onKeyUp.Length > 0 && m_onDblClick.Length > 0)
            {
                attribute2 = new string[3, 2];
                attribute2[0, 0] = "onclick";
                attribute2[0, 1] = m_onClick;
                attribute2[1, 0] = "onkeyup";
                attribute2[1, 1] = m_onKeyUp;
                attribute2[2, 0] = "ondblclick";
                attribute2[2, 1] = m_onDblClick;
            }
            else if (m_onClick.Length > 0 && m_onKeyUp.Length > 0 && m_onDblClick.Length == 0)
            {
                attribute2 = new string[2, 2];
                attribute2[0, 0] = "onclick";
                attribute2[0, 1] = m_onClick;
                attribute2[1, 0] = "onkeyup";
                attribute2[1, 1] = m_onKeyUp;
            }
            else if (m_onClick.Length > 0 && m_onKeyUp.Length == 0 && m_onDblClick.Length > 0)
            {
                attribute2 = new string[2, 2];
                attribute2[0, 0] = "onclick";
                attribute2[0, 1] = m_onClick;
                attribute2[1, 0] = "ondblclick";
                attribute2[1, 1] = m_onDblClick;
            }
            else if (m_onClick.Length == 0 && m_onKeyUp.Length > 0 && m_onDblClick.Length > 0)
            {
                attribute2 = new string[2, 2];
                attribute2[0, 0] = "onkeyup";
                attribute2[0, 1] = m_onKeyUp;
                attribute2[1, 0] = "ondblclick";
                attribute2[1, 1] = m_onDblClick;
            }
            else if (m_onClick.Length > 0 && m_onKeyUp.Length == 0 && m_onDblClick.Length == 0)
            {
                attribute2 = new string[1, 2];
                attribute2[0, 0] = "onclick";
                attribute2[0, 1] = m_onClick;
            }
            else if (m_onClick.Length == 0 && m_onKeyUp.Length > 0 && m_onDblClick.Length == 0)
            {
                attribute2 = new string[1, 2];
                attribute2[0, 0] = "onkeyup";
                attribute2[0, 1] = m_onKeyUp;
            }
            else if (m_onClick.Length == 0 && m_onKeyUp.Length == 0 && m_onDblClick.Length > 0)
            {
                attribute2 = new string[1, 2];
                attribute2[0, 0] = "ondblclick";
                attribute2[0, 1] = m_onDblClick;
            }
            else
            {
                // When all three handlers are empty, no attribute table is passed at all.
                attribute2 = null;
            }

            if (m_ValueNameItems != null)
            {
                string optionData = "";
                // Unlike in SelectDropdown, no row is filtered here, so rows with null or empty
                // values still produce options.
                for (int i = m_ValueNameItems.GetLowerBound(0); i <= m_ValueNameItems.GetUpperBound(0); i++)
                {
                    // The row whose column 0 equals SelectedItem gets "true" as its second
                    // argument; a row with a null value never matches a non-null SelectedItem.
                    if (m_ValueNameItems[i, 0] == m_SelectedItem)
                    {
                        optionData += HtmlInput.BuildOption(m_ValueNameItems[i, 0], "true", m_ValueNameItems[i, 1], null);
                    }
                    else
                    {
                        optionData += HtmlInput.BuildOption(m_ValueNameItems[i, 0], null, m_ValueNameItems[i, 1], null);
                    }
                }

                // The size argument is 15 on both paths, where SelectDropdown passes 1.
                controlData = HtmlInput.BuildSelect(this.ID, this.ID, m_CssClass, optionData, 15, attribute2);
            }
            else
            {
                controlData = HtmlInput.BuildSelect(this.ID, m_CssClass, m_ListItems, 15, m_SelectedItem, attribute2);
            }
            output.Write(controlData);
        }
    }
}

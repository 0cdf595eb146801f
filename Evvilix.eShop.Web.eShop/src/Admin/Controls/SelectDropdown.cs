/*
 * Renders a single-row select list (size 1) from either a value/name table or a plain string
 * array. When ValueNameItems is set it takes precedence: Render builds the option markup itself,
 * marks the row whose value equals SelectedItem, and passes the result to HtmlInput.BuildSelect.
 * Otherwise ListItems and SelectedItem are handed to another BuildSelect overload.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:SelectDropdown runat=server></{0}:SelectDropdown>")]
    public class SelectDropdown : WebControl
    {
        private string m_CssClass = "TInputMed";
        private string m_onChange = "";
        private string m_onClick = "";
        private string m_SelectedItem = "";

        /// <summary>
        /// In each row of ValueNameItems, column 0 is the value compared against SelectedItem and
        /// column 1 is passed as the option's third argument.
        /// </summary>
        private string[] m_ListItems;
        private string[,] m_ValueNameItems;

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

        public string onClickEvent
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        public string onChangeEvent
        {
            get { return m_onChange; }
            set { m_onChange = value; }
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

            // The attribute table always carries both onclick and onchange, even when a handler is
            // an empty string.
            string[,] attribute2 = null;
            attribute2 = new string[2, 2];
            attribute2[0, 0] = "onclick";
            attribute2[0, 1] = m_onClick;
            attribute2[1, 0] = "onchange";
            attribute2[1, 1] = m_onChange;

            if (m_ValueNameItems != null)
            {
                string optionData = "";
                for (int i = m_ValueNameItems.GetLowerBound(0); i <= m_ValueNameItems.GetUpperBound(0); i++)
                {
                    // A row is skipped when its value is null or empty or when its name is null;
                    // for example, {"", "None"} yields no option.
                    if ((m_ValueNameItems[i, 0] != null) && (m_ValueNameItems[i, 1] != null) && (m_ValueNameItems[i, 0].Length > 0))
                    {
                        // Selection uses an ordinal string match. The matching row gets "true" as
                        // its second argument and every other row gets null, so rows with
                        // duplicate values all receive "true".
                        if (m_ValueNameItems[i, 0] == m_SelectedItem)
                        {
                            optionData += HtmlInput.BuildOption(m_ValueNameItems[i, 0], "true", m_ValueNameItems[i, 1], null);
                        }
                        else
                        {
                            optionData += HtmlInput.BuildOption(m_ValueNameItems[i, 0], null, m_ValueNameItems[i, 1], null);
                        }
                    }
                }
                controlData = HtmlInput.BuildSelect(this.ID, this.ID, m_CssClass, optionData, 1, attribute2);
            }
            else
            {
                controlData = HtmlInput.BuildSelect(this.ID, m_CssClass, m_ListItems, 1, m_SelectedItem, attribute2);
            }
            output.Write(controlData);
        }
    }
}

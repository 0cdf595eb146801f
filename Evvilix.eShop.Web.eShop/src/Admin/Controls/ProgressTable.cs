/*
 * Draws a one-row table with one cell per page and marks each cell complete, active or incomplete
 * by comparing its position with PageNumber. The cells are collected first and wrapped in a single
 * row, and that row is then wrapped in the table.
 */
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:ProgressTable runat=server></{0}:ProgressTable>")]
    public class ProgressTable : WebControl
    {
        private int m_PageNumber;
        private int m_PageTotal;

        [Bindable(true), Category("Data"), DefaultValue("")]
        public int PageNumber
        {
            get { return m_PageNumber; }
            set { m_PageNumber = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public int PageTotal
        {
            get { return m_PageTotal; }
            set { m_PageTotal = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            string finalData = "";

            System.Text.StringBuilder pagesData = new System.Text.StringBuilder();
            // Pages are numbered from 1 to PageTotal. For example, PageNumber 2 and PageTotal 4
            // give ProgComplete, ProgActive, ProgIncomplete, ProgIncomplete. A PageTotal of 0 or
            // less gives an empty row, and a PageNumber above PageTotal marks every cell complete.
            for (int i = 1; i <= m_PageTotal; i++)
            {
                if (i < m_PageNumber)
                {
                    pagesData.Append(HtmlTable.BuildTD(null, "ProgComplete", null, null));
                }
                else if (i == m_PageNumber)
                {
                    pagesData.Append(HtmlTable.BuildTD(null, "ProgActive", null, null));
                }
                else
                {
                    pagesData.Append(HtmlTable.BuildTD(null, "ProgIncomplete", null, null));
                }
            }

            finalData += HtmlTable.BuildTR(null, null, pagesData.ToString(), null);

            output.Write(HtmlTable.BuildTable(null, null, finalData, null));
        }
    }
}

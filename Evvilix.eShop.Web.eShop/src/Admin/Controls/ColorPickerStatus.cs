/*
 * Renders a fixed one-row table named ColorPickerStatus with two cells, built with the names
 * ColorPickerColor and ColorPickerColorHex; it reads no properties, so every instance writes the
 * same markup.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Admin.HtmlBuilder;


namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID")]
    [ToolboxData("<{0}:ColorPickerStatus runat=server></{0}:ColorPickerStatus>")]
    public class ColorPickerStatus : WebControl
    {
        protected override void Render(HtmlTextWriter output)
        {
            string output2 = "";
            string temp = "";

            // Both cells are joined into one string before BuildTR wraps them, so they share a
            // single row.
            temp = temp + HtmlTable.BuildTD("ColorPickerColor", null, null, null);
            temp = temp + HtmlTable.BuildTD("ColorPickerColorHex", null, null, null);
            output2 = output2 + HtmlTable.BuildTR(null, null, temp);
            output.Write(HtmlTable.BuildTable("ColorPickerStatus", null, output2));
        }
    }
}

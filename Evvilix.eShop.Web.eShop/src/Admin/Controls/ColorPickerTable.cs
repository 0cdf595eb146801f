/*
 * Renders a 12 by 18 palette table of 216 color codes, where each channel takes one of six levels,
 * and wires every cell to the page script functions doMouseOver, doMouseOut and doClick.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID")]
    [ToolboxData("<{0}:ColorPickerTable runat=server></{0}:ColorPickerTable>")]
    public class ColorPickerTable : WebControl
    {
        private string GenerateOutput()
        {
            string[] colors = new string[216];
            string output;
            int c = 0;
            for (int x = 0; x < 6; x++)
            {
                for (int y = 0; y < 6; y++)
                {
                    for (int z = 0; z < 6; z++)
                    {
                        // The levels are 0, 51, 102, 153, 204 and 255. For example, x=1, y=0, z=2
                        // gives r=51 ("33"), g=0 ("00") and b=102 ("66"), stored at index 38 as
                        // "#003366".
                        int r = 51*x;
                        int g = 51*y;
                        int b = 51*z;
                        var rr = Convert.ToString(r, 16);
                        var gg = Convert.ToString(g, 16);
                        var bb = Convert.ToString(b, 16);
                        // Only 0 converts to a single hex digit, since every other level already
                        // gives two, so this padding keeps each code six digits long.
                        if (rr == "0")
                        {
                            rr = "00";
                        }
                        if (gg == "0")
                        {
                            gg = "00";
                        }
                        if (bb == "0")
                        {
                            bb = "00";
                        }
                        // Green is written before red. All channels share the same six levels, so
                        // the set of 216 codes is unchanged and only their position in the grid
                        // moves.
                        colors[c] = "#" + gg + rr + bb;
                        c++;
                    }
                }
            }

            string body = "";
            string temp2;
            int cnt;
            for (int row = 0; row < 12; row++)
            {
                temp2 = "";
                for (int cell = 0; cell < 18; cell++)
                {
                    // Twelve rows of 18 cells cover indices 0 to 215 exactly, so index 38 lands in
                    // row 2, cell 2.
                    cnt = row*18 + cell;
                    // Holds attribute name and value pairs. The cell's code is passed quoted to
                    // doMouseOver and doClick, while doMouseOut takes no argument.
                    string[,] prop = new string[4, 2];
                    prop[0, 0] = "style";
                    prop[0, 1] = "background-color: " + colors[cnt] + ";";
                    prop[1, 0] = "onmouseover";
                    prop[1, 1] = "javascript:doMouseOver('" + colors[cnt] + "');";
                    prop[2, 0] = "onmouseout";
                    prop[2, 1] = "javascript:doMouseOut();";
                    prop[3, 0] = "onclick";
                    prop[3, 1] = "javascript:doClick('" + colors[cnt] + "');";
                    temp2 = temp2 + HtmlTable.BuildTD(null, null, "", prop);
                }
                body = body + HtmlTable.BuildTR(null, null, temp2);
            }
            output = HtmlTable.BuildTable("ColorPickerPalette", null, body);
            return output;
        }

        protected override void Render(HtmlTextWriter output)
        {
            output.Write(GenerateOutput());
        }
    }
}

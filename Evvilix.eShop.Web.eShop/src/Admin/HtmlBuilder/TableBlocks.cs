/*
 * Builds HTML layout tables as strings from a list of GenericData items. Each item's Name, and in
 * two methods its Text1, is handed to the HtmlTable cell builders. Each method has a fixed shape,
 * from one cell up to six, and reads items by position, so the list order decides where each item
 * lands. A null or short list still produces the same rows and cell count, with empty cells in the
 * unfilled slots, and items past the last slot are ignored. Two methods return fixed placeholder
 * layouts and read no items at all.
 */
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class TableBlocks
    {
        /// <summary>
        /// Returns a fixed five-row placeholder layout with INFO first, where only Id and cssClass
        /// vary. The heights of the first cell in each row add up to 100%: INFO 10, BANNER 10,
        /// SEARCH 20, PRODUCT GROUPS 40, CART 20.
        /// </summary>
        public static string BuildMainStdInfoTop(string Id, string cssClass)
        {
            string output = "<tr>";
            output = output + "<td colspan=\"2\" height=\"10%\" width=\"100%\">INFO</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td colspan=\"2\" height=\"10%\" width=\"100%\">BANNER</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"20%\" width=\"25%\">SEARCH</td>";
            // The rowspan of 3 lets MAIN / FIRSTPAGE cover this row and the next two, which is why
            // those two rows carry only one cell each.
            output = output + "<td rowspan=\"3\" height=\"70%\" width=\"75%\">MAIN / FIRSTPAGE</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"40%\" width=\"25%\">PRODUCT GROUPS</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"20%\" width=\"25%\">CART</td>";
            output = output + "</tr>";
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Uses the same skeleton as BuildMainStdInfoTop, except that INFO moves from the first row
        /// to the last, after CART. The first-cell heights still sum to 100%: 10, 20, 40, 20, 10.
        /// </summary>
        public static string BuildMainStdInfoBottom(string Id, string cssClass)
        {
            string output = "<tr>";
            output = output + "<td colspan=\"2\" height=\"10%\" width=\"100%\">BANNER</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"20%\" width=\"25%\">SEARCH</td>";
            output = output + "<td rowspan=\"3\" height=\"70%\" width=\"75%\">MAIN / FIRSTPAGE</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"40%\" width=\"25%\">PRODUCT GROUPS</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td height=\"20%\" width=\"25%\">CART</td>";
            output = output + "</tr>";
            output = output + "<tr>";
            output = output + "<td colspan=\"2\" height=\"10%\" width=\"100%\">INFO</td>";
            output = output + "</tr>";
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds one row with one cell holding the first item's Name. A null or empty list still
        /// yields the row with an empty cell, and items after the first are ignored.
        /// </summary>
        public static string BuildTable1(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    // Elements are cast to GenericData, so an element of any other type throws
                    // InvalidCastException, and a null element throws when Name is read.
                    temp = HtmlTable.BuildTD(((GenericData) (properties[0])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            // BuildTR wraps whichever cell string was chosen, so the row is written even when the
            // list supplies nothing.
            output = HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds two rows of one cell each, with item 0 above item 1. Here Text1 goes in the
        /// fourth argument of BuildTDcolSpan, whereas BuildTable2V passes it in the third, so the
        /// two methods do not place Text1 the same way.
        /// </summary>
        public static string BuildTable2H(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[0])).Name, null, null,
                                                    ((GenericData) (properties[0])).Text1);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            output = HtmlTable.BuildTR(temp);
            // The list is tested again for the second row, so a one-item list still produces both
            // rows, the second holding an empty cell.
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[1])).Name, null, null,
                                                    ((GenericData) (properties[1])).Text1);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds one row with two cells side by side, item 0 then item 1, passing each item's
        /// Text1 as the third argument of BuildTDcolSpan.
        /// </summary>
        public static string BuildTable2V(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[0])).Name, null,
                                                    ((GenericData) (properties[0])).Text1, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    // Appending with += keeps both cells in one row. Building the row only after
                    // both cells exist is what makes this layout horizontal instead of two rows.
                    temp += HtmlTable.BuildTDcolSpan(((GenericData) (properties[1])).Name, null,
                                                     ((GenericData) (properties[1])).Text1, null);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output = HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds three cells in two rows: item 0 alone in the first row, built by BuildTDcolSpan
        /// with the value "2", and items 1 and 2 side by side in the second row.
        /// </summary>
        public static string BuildTableSym3T(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[0])).Name, "2", null, null);
                }
                else
                {
                    // The empty top cell still gets the "2" value, so the first row is built the
                    // same way whether or not an item is present.
                    temp = HtmlTable.BuildTDcolSpan(null, "2", null, null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTDcolSpan(null, "2", null, null);
            }
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    // A filled second-row cell uses BuildTDcolSpan with no span value, but a
                    // missing one falls back to BuildTD(null). These are different calls, so
                    // filled and empty cells may not produce identical markup.
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[1])).Name, null, null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp += HtmlTable.BuildTDcolSpan(((GenericData) (properties[2])).Name, null, null, null);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Mirrors BuildTableSym3T: items 0 and 1 share the first row, and item 2 sits alone in the
        /// second row with the "2" value, which an empty cell keeps too.
        /// </summary>
        public static string BuildTableSym3B(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[0])).Name, null, null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp += HtmlTable.BuildTDcolSpan(((GenericData) (properties[1])).Name, null, null, null);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output = HtmlTable.BuildTR(temp);
            // temp is reassigned rather than appended, because the first row's string is already
            // held in output.
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp = HtmlTable.BuildTDcolSpan(((GenericData) (properties[2])).Name, "2", null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTDcolSpan(null, "2", null, null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTDcolSpan(null, "2", null, null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }


        /// <summary>
        /// Builds three cells in two rows with BuildTDrowSpan: the first row holds item 0, given
        /// the "2" value, and item 1, and the second row holds only item 2. A missing item 0 keeps
        /// the "2" value, while a missing item 1 or 2 falls back to BuildTD(null).
        /// </summary>
        public static string BuildTableSym3L(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDrowSpan(((GenericData) (properties[0])).Name, "2", null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTDrowSpan(null, "2", null, null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTDrowSpan(null, "2", null, null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp += HtmlTable.BuildTDrowSpan(((GenericData) (properties[1])).Name, null, null, null);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp = HtmlTable.BuildTDrowSpan(((GenericData) (properties[2])).Name, null, null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds three cells in two rows, with an index order that differs from reading order. The
        /// first row holds item 0, then item 2 with the "2" value, and the second row holds item 1,
        /// so a list [a, b, c] reads a, c in the first row and b in the second.
        /// </summary>
        public static string BuildTableSym3R(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTDrowSpan(((GenericData) (properties[0])).Name, null, null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                // Index 2 is read before index 1. With only two items, the first row's second cell
                // is empty but keeps the "2" value, and the second item goes to the second row.
                if (properties.Count > 2)
                {
                    temp += HtmlTable.BuildTDrowSpan(((GenericData) (properties[2])).Name, "2", null, null);
                }
                else
                {
                    temp += HtmlTable.BuildTDrowSpan(null, "2", null, null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTDrowSpan(null, "2", null, null);
            }
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp = HtmlTable.BuildTDrowSpan(((GenericData) (properties[1])).Name, null, null, null);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds two rows of two plain cells: items 0 and 1, then items 2 and 3. With three items,
        /// the last cell of the second row is empty.
        /// </summary>
        public static string BuildTableSym4(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[0])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[1])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            // The first row is closed after two cells, and temp then starts over for the second
            // row.
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[2])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 3)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[3])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds three rows of two cells: items 0 and 1, 2 and 3, then 4 and 5. Each slot checks
        /// the list on its own, so a short list leaves only the trailing cells empty.
        /// </summary>
        public static string BuildTableSym6H(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[0])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[1])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[2])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 3)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[3])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            // The third row uses indices 4 and 5, so only a list of six or more items fills it
            // completely.
            if (properties != null)
            {
                if (properties.Count > 4)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[4])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 5)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[5])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }

        /// <summary>
        /// Builds two rows of three cells: items 0 to 2, then 3 to 5. With five items, the second
        /// row holds item 3, item 4 and one empty cell.
        /// </summary>
        public static string BuildTableSym6V(string Id, string cssClass, System.Collections.ArrayList properties)
        {
            string output;
            string temp;
            if (properties != null)
            {
                if (properties.Count > 0)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[0])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 1)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[1])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 2)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[2])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            // The first row is closed only after three cells are appended, which is what sets this
            // layout apart from BuildTableSym6H's two-cell rows.
            output = HtmlTable.BuildTR(temp);
            if (properties != null)
            {
                if (properties.Count > 3)
                {
                    temp = HtmlTable.BuildTD(((GenericData) (properties[3])).Name);
                }
                else
                {
                    temp = HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp = HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 4)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[4])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            if (properties != null)
            {
                if (properties.Count > 5)
                {
                    temp += HtmlTable.BuildTD(((GenericData) (properties[5])).Name);
                }
                else
                {
                    temp += HtmlTable.BuildTD(null);
                }
            }
            else
            {
                temp += HtmlTable.BuildTD(null);
            }
            output += HtmlTable.BuildTR(temp);
            return HtmlTable.BuildTable(Id, cssClass, output, null);
        }
    }
}

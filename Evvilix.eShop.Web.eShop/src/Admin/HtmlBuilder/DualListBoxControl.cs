/*
 * Renders a two-list picker as an HTML table, with available items on the left, selected items on
 * the right and add/remove buttons between them. Optional move-up/down buttons sit at the right,
 * and every button calls the client function DualListChange with the control ID and an action
 * name. The public overloads only fill in defaults and forward to BuildDLB. BuildDLB normalises
 * the inputs, can blank left items already on the right, then builds option markup and a
 * semicolon-joined hidden values field for each side. The second table row always has four cells,
 * matching the two title cells that each span two columns.
 */
using System;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    /// <summary>
    /// Build Dual ListBox Control
    /// </summary>
    public class DualListBoxControl
    {

        #region Public Methods

        public static string BuildDualListBox(string ID, string[] ItemsLeft, string[] ItemsRight)
        {
            // Defaults: standard titles, all buttons shown, move buttons shown, multi-select on
            // and no duplicate removal.
            return BuildDLB(ID, ItemsLeft, ItemsRight, null, null, true, true, true, false); ;
        }

        public static string BuildDualListBox(string ID, string[] ItemsLeft, string[] ItemsRight, bool DisplayAllButtons, bool DisplayMoveButtons, bool EnableMultiSelect, bool RemoveDuplicateItems)
        {
            return BuildDLB(ID, ItemsLeft, ItemsRight, null, null, DisplayAllButtons, DisplayMoveButtons, EnableMultiSelect, RemoveDuplicateItems);
        }

        public static string BuildDualListBox(string ID, string[] ItemsLeft, string[] ItemsRight, string TitleLeft, string TitleRight, bool DisplayAllButtons, bool DisplayMoveButtons, bool EnableMultiSelect, bool RemoveDuplicateItems)
        {
            return BuildDLB(ID, ItemsLeft, ItemsRight, TitleLeft, TitleRight, DisplayAllButtons, DisplayMoveButtons, EnableMultiSelect, RemoveDuplicateItems);
        }
        #endregion

        #region Private Methods

        private static string BuildDLB(string ID, string[] ItemsLeft, string[] ItemsRight, string TitleLeft, string TitleRight, bool DisplayAllButtons, bool DisplayMoveButtons, bool EnableMultiSelect, bool RemoveDuplicateItems)
        {
            //Treat Empty Lists as Null

            if(ItemsLeft != null) 
                if (ItemsLeft.Length == 0) ItemsLeft = null;

            // After this, null means "no items" for both sides, so later code only tests for null.
            if (ItemsRight != null)
                if (ItemsRight.Length == 0) ItemsRight = null;

            //Setup Defaults
            //Display
            if (TitleLeft == null || TitleLeft.Length == 0) TitleLeft = "Available";
            // Titles fall back to "Available" and "Selected" when null or empty.
            if (TitleRight == null || TitleRight.Length == 0) TitleRight = "Selected";

            //Button Labels
            string cButtonLblAll = ">>";
            string cButtonLblAdd = ">";
            string cButtonLblRemove = "<";
            string cButtonLblRemoveAll = "<<";
            // The arrow labels are HTML entities and must be emitted unencoded to show as arrows.
            string cButtonLblMoveUp = "&uarr;";
            string cButtonLblMoveDown = "&darr;";
            
            //Remove Duplicates from Both List Box
            if (RemoveDuplicateItems && ItemsLeft != null && ItemsRight != null)
            {
                // This blanks entries in the caller's own arrays, so the removed duplicates and
                // the nulls turned into "" are visible to the caller afterwards. Example: left
                // {"A","B"} with right {"B"} leaves left {"A",""}, so B shows only on the right.
                // Every pair is compared, costing left length times right length checks, and empty
                // left entries are never matched.
                for (int i = 0; i < ItemsLeft.Length; i++)
                {
                    if (ItemsLeft[i] == null) ItemsLeft[i] = "";
                    for (int j = 0; j < ItemsRight.Length; j++)
                    {
                        if (ItemsRight[j] == null) ItemsRight[j] = "";
                        if (ItemsLeft[i].Length > 0 && ItemsLeft[i] == ItemsRight[j])
                        {
                            ItemsLeft[i] = "";
                        }
                    }
                }
            }

            //Setup Left List, plus Right List if any
            System.Text.StringBuilder tmpLeftList = new System.Text.StringBuilder();
            System.Text.StringBuilder tmpLeftValues = new System.Text.StringBuilder();
            System.Text.StringBuilder tmpRightList = new System.Text.StringBuilder();
            System.Text.StringBuilder tmpRightValues = new System.Text.StringBuilder();

            if (ItemsLeft != null)
            {
                for (int i = 0; i < ItemsLeft.Length; i++)
                {
                    // Blank entries, including those blanked above, produce no option. Each option
                    // uses the item as both its text and its value. The separator depends on the
                    // index, not on what was already written, so {"A","","C"} gives "A;C".
                    if (ItemsLeft[i] != null && ItemsLeft[i].Length > 0)
                    {
                        tmpLeftList.Append(HtmlInput.BuildOption(ItemsLeft[i], null, ItemsLeft[i]));

                        //Add to Values String
                        if (i == 0) tmpLeftValues.Append(ItemsLeft[i]);
                        else
                        {
                            tmpLeftValues.Append(";");
                            tmpLeftValues.Append(ItemsLeft[i]);
                        }
                    }
                }
            }
            if (ItemsRight != null)
            {
                for (int i = 0; i < ItemsRight.Length; i++)
                {
                    // Blank right items produce no option. Unlike the left side, every index is
                    // appended to the values string, so right {"A","","C"} gives options A and C
                    // but the value "A;;C".
                    if (ItemsRight[i] != null && ItemsRight[i].Length > 0)
                    {
                        tmpRightList.Append(HtmlInput.BuildOption(ItemsRight[i], null, ItemsRight[i]));
                    }
                    //Add to Values String
                    if (i == 0) tmpRightValues.Append(ItemsRight[i]);
                    else
                    {
                        tmpRightValues.Append(";");
                        tmpRightValues.Append(ItemsRight[i]);
                    }
                }
            }

            // Init Box Html
            System.Text.StringBuilder tmpBoxHtml = new System.Text.StringBuilder();

            // tbl
            System.Text.StringBuilder tmpTbl1 = new System.Text.StringBuilder();


            string cContent = "";
            string cCell = "";
            string[,] cProperties;

            //Include Init Script
            cContent = "<script src=\"Scripts/DualListBoxOld.js\" type=\"text/javascript\"></script>\n";

            //Add Titles
            cContent += HtmlTable.BuildTDcolSpan(TitleLeft, "2");
            // The script tag was placed first in cContent, so it ends up inside the title row, and
            // every rendered control includes it again.
            cContent += HtmlTable.BuildTDcolSpan(TitleRight, "2");
            tmpTbl1.Append(HtmlTable.BuildTR(null, "DualSelectTitle", cContent));

            // Row 0 always holds the double-click handler; row 1 is added only for multi-select,
            // so the array size follows the flag.
            if (EnableMultiSelect)
            {
                cProperties = new string[2, 2];
                cProperties[0, 0] = "ondblclick";
                //Enable Multiple Selections
                cProperties[1, 0] = "multiple";
                cProperties[1, 1] = "true";
            }
            else
            {
                cProperties = new string[1, 2];
                cProperties[0, 0] = "ondblclick";
            }
            // Double-clicking a left item runs the Add action.
            cProperties[0, 1] = "javascript:DualListChange('" + ID + "','Add');";
            // The left select uses ID_LeftItems as both id and name; the hidden field
            // ID_LeftValues carries the left values string next to it.
            cCell = HtmlInput.BuildSelect(ID + "_LeftItems", ID + "_LeftItems", "DualSelectList", tmpLeftList.ToString(), 2, cProperties);
            cCell += HtmlInput.BuildHidden(ID + "_LeftValues", null, tmpLeftValues.ToString());
            cContent = HtmlTable.BuildTD(cCell);

            // The buttons cell starts either with AddAll and a break or empty, so cCell has to be
            // reset here before the Add button is appended.
            if (DisplayAllButtons)
            {
                cCell = HtmlInput.BuildButton(ID + "_AddAll", "ButtonSmall", cButtonLblAll, "javascript:DualListChange('" + ID + "','AddAll');");
                cCell += "<br />";
            }
            else cCell = "";

            cCell += HtmlInput.BuildButton(ID + "_Add", "ButtonSmall", cButtonLblAdd, "javascript:DualListChange('" + ID + "','Add');");
            cCell += "<br />";
            cCell += "<br />";
            cCell += HtmlInput.BuildButton(ID + "_Remove", "ButtonSmall", cButtonLblRemove, "javascript:DualListChange('" + ID + "','Remove');");

            if (DisplayAllButtons)
            {
                cCell += "<br />";
                cCell += HtmlInput.BuildButton(ID + "_RemoveAll", "ButtonSmall", cButtonLblRemoveAll, "javascript:DualListChange('" + ID + "','RemoveAll');");
            }
            cContent += HtmlTable.BuildTD(cCell);

            // The same attribute array is reused for the right list, so its handler is switched to
            // Remove only after the left select has been rendered; moving this line earlier would
            // make both lists run Remove on double-click.
            cProperties[0, 1] = "javascript:DualListChange('" + ID + "','Remove');";
            cContent += HtmlTable.BuildTD(HtmlInput.BuildSelect(ID + "_RightItems", ID + "_RightItems", "DualSelectList", tmpRightList.ToString(), 2, cProperties) + HtmlInput.BuildHidden(ID + "_RightValues", null, tmpRightValues.ToString()));

            // An empty cell is still written when the move buttons are off, which keeps four cells
            // under the two two-column titles.
            if (DisplayMoveButtons)
            {
                cCell = HtmlInput.BuildButton(ID + "_MoveUp", "ButtonSmall", cButtonLblMoveUp, "javascript:DualListChange('" + ID + "','MoveUp');");
                cCell += "<br />";
                cCell += HtmlInput.BuildButton(ID + "_MoveDown", "ButtonSmall", cButtonLblMoveDown, "javascript:DualListChange('" + ID + "','MoveDown');");
            }
            else cCell = "";
            cContent += HtmlTable.BuildTD(cCell);
            tmpTbl1.Append(HtmlTable.BuildTR(cContent));

            // The whole control is wrapped in a table with the id ID_Frame.
            tmpBoxHtml.Append(HtmlTable.BuildTable(ID + "_Frame", "DualSelectFrame", tmpTbl1.ToString()));

            return tmpBoxHtml.ToString();
        }
        #endregion

    }
    
}

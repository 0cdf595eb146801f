/*
 * Turns an ArrayList of GenericData records into one definition list. Render walks the items in
 * order and makes each one either a plain name or an anchor built from its Text1 field. It then
 * emits that as a title or a data entry, depending on IsSelected1. When the list is null, empty or
 * yields no markup, an empty string is written.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:DefinitionList runat=server></{0}:DefinitionList>")]
    public class DefinitionList : WebControl
    {
        /// <summary>
        /// Every element must be a GenericData; the typed foreach casts each one and throws
        /// InvalidCastException for anything else.
        /// </summary>
        private ArrayList m_ListItems;

        [Bindable(true), Category("Data"), DefaultValue("")]
        public ArrayList ListItems
        {
            get { return m_ListItems; }
            set { m_ListItems = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            if (m_ListItems != null && m_ListItems.Count > 0)
            {
                foreach (GenericData gd in m_ListItems)
                {
                    string value = null;
                    // Text1, Text2 and Text3 are read through Length, so each must be non-null; an
                    // empty Text1 means the entry gets no link and shows only its Name.
                    if (gd.Text1.Length > 0)
                    {
                        string[,] attribute2 = null;
                        // Hover handlers are added only as a pair: if either Text2 or Text3 is
                        // empty, the anchor gets no extra attributes.
                        if (gd.Text2.Length > 0 && gd.Text3.Length > 0)
                        {
                            attribute2 = new string[2, 2];
                            attribute2[0, 0] = "onmouseover";
                            attribute2[0, 1] = gd.Text2;
                            attribute2[1, 0] = "onmouseout";
                            attribute2[1, 1] = gd.Text3;
                        }

                        // The anchor text is the item's Name and the target comes from Text1, so
                        // linked and unlinked entries show the same label.
                        value = HtmlContent.BuildAnchor(null, null, gd.Text1, gd.Name, attribute2);
                    }
                    else
                    {
                        value = gd.Name;
                    }

                    if (gd.IsSelected1)
                    {
                        result.Append(HtmlList.BuildDefTitle(value));
                    }
                    else
                    {
                        result.Append(HtmlList.BuildDefData(value));
                    }
                }
            }

            if (result.Length > 0)
            {
                output.Write(HtmlList.BuildDefList(result.ToString()));
            }
            else
            {
                output.Write("");
            }
        }
    }
}

/*
 * Exposes two string lists and a set of display options as properties and renders them through a
 * single call to DualListBoxControl.BuildDualListBox, which produces all the markup. The control
 * keeps no other state, and each property only stores what the page assigns before rendering.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID"), ToolboxData("<{0}:DualListBox runat=server></{0}:DualListBox>")]
    public class DualListBox : WebControl
    {
        /// <summary>
        /// All three flags default to true, so the builder receives true for each unless the page
        /// sets them otherwise.
        /// </summary>
        private bool m_DisplayAllButtons = true;
        private bool m_DisplayMoveButtons = true;
        private bool m_EnableMultiSelect = true;
        /// <summary>
        /// Both lists start null and are passed to the builder as they are if the page never
        /// assigns them.
        /// </summary>
        private string[] m_ListItemsLeft;
        private string[] m_ListItemsRight;

        /// <summary>
        /// These captions are used whenever no title attribute is given.
        /// </summary>
        private string m_TitleLeftBox = "Available";
        private string m_TitleRightBox = "Selected";

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string TitleLeftListBox
        {
            get { return m_TitleLeftBox; }
            set { m_TitleLeftBox = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string TitleRightListBox
        {
            get { return m_TitleRightBox; }
            set { m_TitleRightBox = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public bool DisplayMoveUpDownButtons
        {
            get { return m_DisplayMoveButtons; }
            set { m_DisplayMoveButtons = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public bool DisplayAddRemoveAllButtons
        {
            get { return m_DisplayAllButtons; }
            set { m_DisplayAllButtons = value; }
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public bool EnableMultiselect
        {
            get { return m_EnableMultiSelect; }
            set { m_EnableMultiSelect = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public string[] ListItemsLeft
        {
            get { return m_ListItemsLeft; }
            set { m_ListItemsLeft = value; }
        }

        [Bindable(true), Category("Data"), DefaultValue("")]
        public string[] ListItemsRight
        {
            get { return m_ListItemsRight; }
            set { m_ListItemsRight = value; }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // Argument order matters here: the add/remove-all flag comes before the move flag, the
            // reverse of the order in which the properties are declared, and the final argument is
            // always true.
            output.Write(DualListBoxControl.BuildDualListBox(this.ID, m_ListItemsLeft, m_ListItemsRight,
                m_TitleLeftBox, m_TitleRightBox, m_DisplayAllButtons, m_DisplayMoveButtons,
                m_EnableMultiSelect, true));
        }
    }
}

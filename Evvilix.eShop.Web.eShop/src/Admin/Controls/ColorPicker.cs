/*
 * Wraps the color picker markup as a server control: Render writes out whatever
 * ColorPickerControl.BuildColorPicker returns for this control's ID, ColorCode and ChangeScript.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
    [DefaultProperty("ID")]
    [ToolboxData("<{0}:ColorPicker runat=server></{0}:ColorPicker>")]
    public class ColorPicker : WebControl
    {
        /// <summary>
        /// DefaultValue only informs the designer and sets nothing, so an unset ColorCode or
        /// ChangeScript is passed on as null.
        /// </summary>
        [Bindable(true)]
        [Category("Data")]
        [DefaultValue("")]
        public string ColorCode { get; set; }

        [Bindable(true)]
        [Category("Data")]
        [DefaultValue("")]
        public string ChangeScript { get; set; }

        protected override void Render(HtmlTextWriter output)
        {
            output.Write(ColorPickerControl.BuildColorPicker(ID, ColorCode, ChangeScript));
        }
    }
}

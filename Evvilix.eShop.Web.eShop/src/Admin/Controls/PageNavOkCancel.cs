/*
 * Renders an OK/Cancel pair by passing the two captions to PageNavigation.BuildNavOkCancel.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavOkCancel runat=server></{0}:PageNavOkCancel>")]
	public class PageNavOkCancel : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Both captions default to empty strings and are forwarded without checks, so an unset
		/// caption reaches the builder as empty.
		/// </summary>
		private string m_CancelText = "";
		private string m_OkText = "";

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string OkText
		{
			get
			{
				return m_OkText;
			}
			set
			{
				m_OkText = value;
			}
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string CancelText
		{
			get
			{
				return m_CancelText;
			}
			set
			{
				m_CancelText = value;
			}
		}
		
		protected override void Render(HtmlTextWriter output)
		{
            // The argument order is OK then Cancel; swapping them would swap the captions handed
            // to the builder.
            output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavOkCancel(m_OkText, m_CancelText));
		}
	}
}

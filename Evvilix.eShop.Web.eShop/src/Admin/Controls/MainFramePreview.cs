/*
 * Renders a preview of the main frame layout chosen by MainFrameType, writing the HTML from the
 * matching TableBlocks builder straight to the output.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:MainFramePreview runat=server></{0}:MainFramePreview>")]
	public class MainFramePreview : System.Web.UI.WebControls.WebControl
	{
		private MainFrameType m_MainFrameType;

		[Bindable(true), Category("Data"), DefaultValue("")]
		public MainFrameType MainFrameType
		{
			get
			{
				return m_MainFrameType;
			}
			set
			{
				m_MainFrameType = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			string sHtml;

			switch (m_MainFrameType)
			{
				case (MainFrameType.StandardInfoTop):
				{
					sHtml = TableBlocks.BuildMainStdInfoTop (null, "PreviewMainFrame");
					break;
				}

				case (MainFrameType.StandardInfoBottom):
				{
					sHtml = TableBlocks.BuildMainStdInfoBottom (null, "PreviewMainFrame");
					break;
				}

				// Any frame type other than the two standard variants renders nothing, because the
				// empty string is still written.
				default:
				{
					sHtml = "";
					break;
				}
			} 

			// Add the table to the page
			output.Write(sHtml);

		}
	}
}

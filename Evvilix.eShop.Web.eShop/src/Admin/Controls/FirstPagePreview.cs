/*
 * Renders a small sketch of a first page by turning two layout choices into nested HTML tables
 * built by TableBlocks. ContentAreaType picks the grid for the main content area and InfoAreaType
 * picks a split for a side info area. Both are plain settable properties that are read only at
 * render time. Render builds each inner table as a string first, then embeds both strings in one
 * outer table, so the inner HTML must be finished before the outer builder is called.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:FirstPagePreview runat=server></{0}:FirstPagePreview>")]
	public class FirstPagePreview : System.Web.UI.WebControls.WebControl
	{
		private ContentAreaType m_ContentAreaType;
		private InfoAreaType m_InfoAreaType;

		[Bindable(true), Category("Data"), DefaultValue("")]
		public ContentAreaType ContentAreaType
		{
			get
			{
				return m_ContentAreaType;
			}
			set
			{
				m_ContentAreaType = value;
			}
		}

		[Bindable(true), Category("Data"), DefaultValue("")]
		public InfoAreaType InfoAreaType
		{
			get
			{
				return m_InfoAreaType;
			}
			set
			{
				m_InfoAreaType = value;
			}
		}

		/// <summary>
		/// Maps each content layout to the TableBlocks builder of the same shape, passing null in
		/// place of a cell list. Any value with no case yields an empty string rather than an
		/// error.
		/// </summary>
		private string BuildContentAreaPreview()
		{
			string sHtml;

			switch (m_ContentAreaType)
			{
				case (ContentAreaType.Cells1):
				{
					sHtml = TableBlocks.BuildTable1 (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells2Horizontal):
				{
					sHtml = TableBlocks.BuildTable2H (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells2Vertical):
				{
					sHtml = TableBlocks.BuildTable2V (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells3Bottom):
				{
					sHtml = TableBlocks.BuildTableSym3B (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells3Left):
				{
					sHtml = TableBlocks.BuildTableSym3L (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells3Right):
				{
					sHtml = TableBlocks.BuildTableSym3R (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells3Top):
				{
					sHtml = TableBlocks.BuildTableSym3T (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells4):
				{
					sHtml = TableBlocks.BuildTableSym4 (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells6Horizontal):
				{
					sHtml = TableBlocks.BuildTableSym6H (null, "PreviewContentArea", null);
					break;
				}

				case (ContentAreaType.Cells6Vertical):
				{
					sHtml = TableBlocks.BuildTableSym6V (null, "PreviewContentArea", null);
					break;
				}

				default:
				{
					sHtml = "";
					break;
				}

			} 

			return sHtml;

		}

		/// <summary>
		/// Unlike the content area, the two-cell info splits supply explicit sizes: Cells2BigTop
		/// gives 65% then 35%, Cells2BigBottom the reverse, both through BuildTable2H. Cells1
		/// passes an empty list instead of null. Blank has no case and falls through to the empty
		/// string.
		/// </summary>
		private string BuildInfoAreaPreview()
		{
			string sHtml;
			ArrayList oTables = new ArrayList();

			switch (m_InfoAreaType)
			{
				case InfoAreaType.Cells1:
				{
					oTables.Clear();
					sHtml = TableBlocks.BuildTable1 (null, "PreviewInfoArea", oTables);
					break;
				}

				case InfoAreaType.Cells2BigTop:
				{
					oTables.Clear();
					oTables.Add (new GenericData(null, "65%"));
					oTables.Add (new GenericData(null, "35%"));
					sHtml = TableBlocks.BuildTable2H (null, "PreviewInfoArea", oTables);
					break;
				}

				case InfoAreaType.Cells2BigBottom:
				{
					oTables.Clear();
					oTables.Add (new GenericData(null, "35%"));
					oTables.Add (new GenericData(null, "65%"));
					sHtml = TableBlocks.BuildTable2H (null, "PreviewInfoArea", oTables);
					break;
				}

				default:
				{
					sHtml = "";
					break;
				}

			} 

			return sHtml;

		}

		protected override void Render(HtmlTextWriter output)
		{
			ArrayList oTables = new ArrayList();

			// Build the tables
			string sContent = BuildContentAreaPreview();
			string sInfo = BuildInfoAreaPreview();

			// Build the outer area
			if (m_InfoAreaType == InfoAreaType.Blank)
			{
				// With no info area, the content HTML fills a single outer cell and the empty info
				// string is discarded.
				oTables.Clear();
				oTables.Add (new GenericData (sContent));
				output.Write(TableBlocks.BuildTable1 (null, "PreviewFirstpage", oTables));
			}
			else
			{
				// Otherwise content and info fill the two cells of BuildTable2V, content at 75%
				// and info at 25%, in that list order.
				oTables.Clear();
				oTables.Add (new GenericData (sContent, "75%"));
				oTables.Add (new GenericData (sInfo, "25%"));
				output.Write(TableBlocks.BuildTable2V(null, "PreviewFirstpage", oTables));
			}

		}
	}
}

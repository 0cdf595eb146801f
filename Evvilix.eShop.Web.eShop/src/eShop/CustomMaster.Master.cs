/*
 * Master page that, just before rendering, fills the header title, keywords and description from
 * page attributes held by the current Main instance, and exposes an order-tracking value for the
 * markup. When the page's Items contain HasEvvilixHeader, the header controls are removed instead,
 * so they are not emitted twice. Nothing happens when no Main instance is available.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Themes;

namespace Evvilix.eShop.Web.eShop
{
	public class CustomMaster : EvvilixMasterPage
	{
		protected HtmlTitle PageTitle;
		protected HtmlMeta MetaDescription;
		protected HtmlMeta MetaKeywords;
		protected EvvilixTemplate StyleTemplate;
		protected HtmlForm aspnetForm;
		protected ScriptManager AjaxScriptManager;
		protected EvvilixTemplate TopTemplate;
		protected ProductCategoryTemplate GroupListBoxTemplate;
		protected EvvilixTemplate SearchTemplate;
		protected EvvilixTemplate BannerTemplate;
		protected EvvilixTemplate ShoppingCartTemplate;
		protected ContentPlaceHolder MainPlaceHolder;
		protected EvvilixTemplate LanguagesTemplate;

		/// <summary>
		/// Set only in OnPreRender. It stays null until that step runs, and stays null when the
		/// attribute is missing or whitespace.
		/// </summary>
		public string GoogleOrderTracking { get; private set; }

		/// <summary>
		/// Removes a header control. If removal throws, the control is hidden instead, so it still
		/// renders nothing.
		/// </summary>
		private void TryRemoveControl(HtmlControl control)
		{
			try
			{
				Page.Header.Controls.Remove(control);
			}
			catch
			{
				control.Visible = false;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			Main main = MainClass;
			if (main != null)
			{
				// Title
				var metaTitle = main.GetAttribute<string>("page", "__metaTitle", null);
				// Found through the page header rather than the field. A page without a
				// server-side head yields null, and the title step is skipped.
				var titleControl = Page.Header?.FindControl("PageTitle") as HtmlTitle;
				if (titleControl != null)
				{
					// Check for the duplications of headers: if it's from Evvilix we'll remove
					// existing controls and add our own
					if (Page.Items.Contains("HasEvvilixHeader"))
						TryRemoveControl(titleControl);
					else if (!string.IsNullOrEmpty(metaTitle))
						titleControl.Text = metaTitle;
				}

				// Meta: Keywords
				var metaKeywords = main.GetAttribute<string>("page", "__metaKeywords", null);
				var keywordsControl = Page.Header?.FindControl("MetaKeywords") as HtmlMeta;
				// Keywords are appended to the existing content with spaces turned into commas:
				// existing "shop" plus "red shoes" gives "shop,red,shoes".
				if (keywordsControl != null)
				{
					// Check for the duplications of headers: if it's from Evvilix we'll remove
					// existing controls and add our own
					if (Page.Items.Contains("HasEvvilixHeader"))
						TryRemoveControl(keywordsControl);
					else if (!string.IsNullOrEmpty(metaKeywords))
						keywordsControl.Content = keywordsControl.Content + ',' + 
                            metaKeywords.Replace(' ', ',');
				}

				// Meta: Description
				var metaDescription = main.GetAttribute<string>("page", "__metaDescription", null);
				var descriptionControl = Page.Header?.FindControl("MetaDescription") as HtmlMeta;
				// The description is appended after a space, with CRLF and bare LF turned into
				// spaces, so a two-line text becomes one line.
				if (descriptionControl != null)
				{
					// Check for the duplications of headers: if it's from Evvilix we'll remove
					// existing controls and add our own
					if (Page.Items.Contains("HasEvvilixHeader"))
						TryRemoveControl(descriptionControl);
					else if (!string.IsNullOrEmpty(metaDescription))
						descriptionControl.Content = descriptionControl.Content + ' ' +
						    metaDescription.Replace(Environment.NewLine, " ").Replace('\n', ' ');
				}

				var googleAnalyticsOrderTracking = main.GetAttribute<string>("page", "__metaGAOrderTracking", null);
				// Whitespace-only values are ignored and leave the property unchanged.
				if (!string.IsNullOrWhiteSpace(googleAnalyticsOrderTracking))
				{
					GoogleOrderTracking = googleAnalyticsOrderTracking;
				}
			}
		}
	}
}

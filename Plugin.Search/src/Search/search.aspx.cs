/*
 * Search results page. It first settles the sort field and direction, then either runs a text
 * query from "q" or searches by group number, taken from the request or the route. It stores the
 * article results and any facets as page data classes and renders the ARTICLELIST template into
 * the Root placeholder. Quick-search and XMLHttpRequest requests are marked with a response
 * header.
 */
using Plugin.Search.Lucene;
using System;
using System.Diagnostics;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop;
using Evvilix.eShop.Web.eShop.Pages;
using static Evvilix.eShop.Web.eShop.MasterContent;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Convert;
using System.Web.UI.WebControls;

namespace Plugin.Search
{
	public class search : BaseContentPage
	{
		protected PlaceHolder Root { get; set; } = new PlaceHolder();
		#region Methods

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);

			// Quick-search and XMLHttpRequest calls get an X-Ajax-Response header so the client
			// can recognise partial responses.
			if (!string.IsNullOrEmpty(this.Request["quicksearch"]) || string.Equals(this.Request.Headers["X-Requested-With"], "XMLHttpRequest", StringComparison.OrdinalIgnoreCase))
			{
				this.Response.AddHeader("X-Ajax-Response", "1");
			}

			// Root is placed in the master's main placeholder during OnPreInit, before Page_Load
			// adds the template to it.
			AddContentTemplate("MainPlaceHolder", new MasterPageContent(Root));
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				LuceneSearch luceneSearch = Domain.Resolve<LuceneSearch>();

				string sort = Request["sort"];
				// Only "desc", in any case, means descending; any other value or none is
				// ascending.
				bool order = string.Equals(Request["order"], "desc", StringComparison.OrdinalIgnoreCase);

				var module = Domain.Configuration.Modules[SearchPlugin.MODULE_NAME] as Evvilix.eShop.Lib.Configuration.Module;

				// Without a sort field, both the field and the direction come from the module, so
				// a request with only order=desc is ignored.
				if (string.IsNullOrEmpty(sort))
				{
					sort = module.GetProperty<string>("defaultSortField", null);
					order = string.Equals(module.GetProperty<string>("defaultSortDirection", null), "desc", StringComparison.OrdinalIgnoreCase);
				}

				// A gid from the request wins; the route value is consulted only when the request
				// gives 0.
				int gid = MainClass.GetAttribute<int>("request", "gid", 0);

				// A text query takes precedence over a group search. The last search argument is
				// the inverse of noFilterOnFacets.
				if (!string.IsNullOrEmpty(Request["q"]))
				{
					// Search with query
					var articles = luceneSearch.Search(Request["q"], "", sort, order, 1000, !module.GetProperty<bool>("noFilterOnFacets", false));
                    MainClass.SetAttribute("request", "searchstr", Request["q"]);
					MainClass.SetAttribute("session", "previousPrepareParams", Guid.NewGuid()); // Make sure an article doesn't get cached last search's article
					MainClass.SetDataClass("page", "article", articles);

					// Facets are registered only when the result is a LuceneArticleDataClass with
					// non-null Facets; otherwise no "facets" data class is set.
					if (articles is LuceneArticleDataClass result && result.Facets != null)
					{
						MainClass.SetDataClass("page", "facets", new LuceneFacetsDataClass(result.Facets));
					}

					// Paging parameters are removed from the link so pagination can append its
					// own.
					MainClass.SetAttribute("page", "page_link", Request.RawUrl.RemoveFromQueryString("startpage").RemoveFromQueryString("start"));

					RenderTemplate("ARTICLELIST");
				}
				else
				{
					// Use gid from parsed URL
					if (gid == 0 && RouteData.Values.TryGetValue("gid", out object gidParam))
					{
						// A non-numeric route value leaves gid at 0.
						if (int.TryParse(gidParam?.ToString(), out var parsedGid))
						{
							gid = parsedGid;
						}
					}

					// Search by gid
					var articles = Domain.Resolve<LuceneSearch>().SearchByGroupNumber(gid, sort, order, 1000, !module.GetProperty<bool>("noFilterOnFacets", false));
					MainClass.SetDataClass("page", "article", articles);

					if (articles is LuceneArticleDataClass result && result.Facets != null)
					{
						MainClass.SetDataClass("page", "facets", new LuceneFacetsDataClass(result.Facets));
					}

					MainClass.SetAttribute("session", "previousPrepareParams", Guid.NewGuid()); // Make sure an article doesn't get cached last search's article
					MainClass.SetAttribute("page", "page_link", Request.RawUrl.RemoveFromQueryString("startpage").RemoveFromQueryString("start"));

					RenderTemplate("ARTICLELIST");
				}
			}
			catch (Exception ex) when (!Debugger.IsAttached)
			{
				// Exceptions are caught only when no debugger is attached; otherwise they
				// propagate. When caught, the error is logged and no template is added.
				Logging.Log(LogContent.Error, $"{nameof(Plugin)}.{nameof(Search)} {ex.Message}", ex, Severity.Error, new StackFrame(2));
			}
		}

		#endregion

		private void RenderTemplate(string templateName)
		{
			EvvilixTemplate template = new EvvilixTemplate { TemplateName = templateName, ID = templateName };

			// Without a master page, the template is set to raw output with CleanTargets turned
			// off.
			if (this.MasterPageFile == null)
			{
				template.RawOutput = true;
				template.CleanTargets = false;
			}

			Root.Controls.Add(template);
		}
	}
}

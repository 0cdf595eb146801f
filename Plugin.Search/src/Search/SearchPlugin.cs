/*
 * Connects the search to the plugin host. The composition root registers LuceneSearch as a
 * singleton, and the plugin starts it when the application starts and reports its readiness
 * through properties. On install it seeds three configuration modules, and it maps routes for the
 * search and debug pages. Install keeps existing settings because each property is written back as
 * its current value or, if missing, its default.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Plugin.Search.Lucene;
using LightInject;

using Plugin.UrlRewrite;

namespace Plugin.Search
{
	public class SearchPlugin : EvvilixPlugin
	{
		/// <summary>
		/// This name is also used by the search page to read sort and facet settings.
		/// </summary>
		public const string MODULE_NAME = "ADV_SEARCH";

		private readonly eShopConfiguration eShopConfiguration;
		private readonly LuceneSearch luceneSearch;
		private readonly Func<IPluginInstaller> installer;
		private readonly Module module;

		public SearchPlugin(eShopConfiguration eShopConfiguration, LuceneSearch luceneSearch, Func<IPluginInstaller> installer)
		{
			this.eShopConfiguration = eShopConfiguration;
			this.luceneSearch = luceneSearch;
			this.installer = installer;

			// The facets module is captured once here and passed to the URL rewrite routes later.
			this.module = this.eShopConfiguration.Modules["ADV_SEARCH_FACETS"] as Module;
		}

		public override T GetProperty <T>(string name)
		{
			switch (name)
			{
				case "ready":
					// "ready" yields "T" or "F", and "status" yields "READY" or "NOT_READY"; both
					// are converted to the requested type, and other names go to the base class.
					return (luceneSearch.Ready ? "T" : "F").Convert<T>();
				case "status":
					return (luceneSearch.Ready ? "READY" : "NOT_READY").Convert<T>();
				default:
					return base.GetProperty<T>(name);
			}
		}

		public override Task Install()
		{
			installer()
				.Module("URL_SETTINGS",
					module =>
					{
						// Writing back the current value, with false as the default, makes sure
						// the key exists without overwriting an admin's choice.
						module.SetProperty("enableCultures", module.GetProperty("enableCultures", false));
					})
				.Module("ADV_SEARCH_FACETS",
					module =>
					{
						// The ERP client type decides which facet attributes are seeded: this
						// client type gets one main-group attribute, and all others get two
						// product-category attributes, both titled "Group".
						if (eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
						{
							module.SetWebAttribute("MainGroupName",
								attr =>
								{
									attr.KeyAttribute = "article.maingroupname";
									attr.Title = new Text("title", "MainGroup");
								});
						}
						else
						{
							module.SetWebAttribute("ProdCat1Descr",
								attr =>
								{
									attr.KeyAttribute = "article.prodcat1descr";
									attr.Title = new Text("title", "Group");
								})
							.SetWebAttribute("ProdCat2Descr",
								attr =>
								{
									attr.KeyAttribute = "article.prodcat2descr";
									attr.Title = new Text("title", "Group");
								});
						}
					})
				.Module(MODULE_NAME,
					module =>
					{
						// Each property is set to its existing value or a default, so reinstalling
						// keeps the settings; for example, a defaultSortField of "price" stays,
						// while a missing one becomes "name".
						module.SetProperty<string>("filter", module.GetProperty<string>("filter", null))
							  .SetProperty<bool>("memoIndex", module.GetProperty<bool>("memoIndex", false))
							  .SetProperty<bool>("sortByCount", module.GetProperty<bool>("sortByCount", false))
							  .SetProperty<string>("defaultSortField", module.GetProperty<string>("defaultSortField", "name"))
							  .SetProperty<string>("defaultSortDirection", module.GetProperty<string>("defaultSortDirection", "asc"))
							  .SetProperty<bool>("noFilterOnFacets", module.GetProperty<bool>("noFilterOnFacets", false))
							  .SetProperty<int>("customerNo", module.GetProperty<int>("customerNo", 0));

						// enableCultures is seeded on URL_SETTINGS above and removed here from the
						// search module.
						if (module.Props.ContainsKey("enableCultures"))
						{
							module.Props.RemoveKey("enableCultures");
						}

						module.IncludeModule("ADV_SEARCH_FACETS");
						module.IncludeModule("URL_SETTINGS");
					})
				.Commit();

			// The base install runs only after the module changes have been committed.
			return base.Install();
		}

		public override void OnApplicationStart()
		{
			try
			{
				luceneSearch.Start();
			}
			catch (Exception ex)
			{
				// The exception is logged as fatal and not rethrown, so application startup
				// continues.
				Logging.LogError(Severity.Fatal, "Lucene::Start - Kunne ikke starte Lucene... " + ex.Message);
			}
		}

		public override void RegisterRoutes(RouteCollection routes)
		{
			routes.MapPageRoute("search-debug", "search-debug", MapPath(@"~/debug.aspx"), true);

			// Rewritten search routes are built from the facets module captured in the
			// constructor.
			UrlRewriteHelper.RegisterRoutes(routes, module, eShopConfiguration, MapPath(@"~/search.aspx"), MapPath("~/search.aspx"), "~/main.aspx");
		}
	}


	public class SearchPluginCompositionRoot : ICompositionRoot
	{
		public void Compose(IServiceRegistry serviceRegistry)
		{
			// A singleton gives one LuceneSearch for the container, shared by every caller that
			// resolves it.
			serviceRegistry.RegisterSingleton<LuceneSearch>();
			serviceRegistry.Register<IUrlProvider, UrlRewriteUrlProvider>();
		}
	}
}

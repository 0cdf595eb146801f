/*
 * Administrator-only page that runs a search by query text or by group number, or lists every
 * index record when neither is given. It then collects the key attribute of each web attribute
 * from several modules to use as display columns.
 */
using Plugin.Search.Lucene;
using System;
using System.Collections.Generic;
using System.Linq;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;

namespace Plugin.Search
{
	public class DebugPage : BaseContentPage
	{
		protected BaseDataClass Results { get; set; }
		protected List<string> Columns { get; set; } = new List<string>();

		protected void Page_Load(object sender, EventArgs e)
		{
			// Users outside the Administrators group are redirected to the login page, and nothing
			// is searched.
			if (!Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
			{
				Response.Redirect(Domain.GetApplicationPath("login.aspx"));
			}
			else
			{
				var search = Domain.Resolve<LuceneSearch>();

				if (!string.IsNullOrEmpty(Request["q"] ?? Request["query"]))
				{
					// "q" takes precedence over "query"; the search runs with no sort and a limit
					// of 1000.
					Results = search.Search(Request["q"] ?? Request["query"], "", null, false, 1000, true);
				}
				else if (!string.IsNullOrEmpty(Request["group"]))
				{
					Results = search.SearchByGroupNumber(int.Parse(Request["group"]), null, false, 1000, true);
				}
				else
				{
					Results = search.GetAllIndexRecords();
				}

				var attributes = search.GetWebAttributes(new[] { "ARTICLE", "ARTICLE_INFO", "ARTICLELIST", "ADV_SEARCH_FACETS", "ADV_SEARCH" });
				Columns.AddRange(attributes.Select(x => search.GetKeyAttribute(x)));
			}
		}
	}
}

/*
 * Plain data holders for one facet of a search result: the facet's field, display name, format,
 * sort order, total hits and error text, plus a list of per-value hit counts.
 */
using System.Collections.Generic;
using Evvilix.eShop.Lib.Configuration;

namespace Plugin.Search.Lucene
{
	public class FacetSearchResult
	{
		public string Error { get; set; }

		public string Field { get; set; }

		public FormatType FormatType { get; set; }

		public string Name { get; set; }

		public int SortOrder { get; set; }

		public long TotalHitCount { get; set; }

		public List<FacetSearchResultValue> Values { get; set; }
	}

	public class FacetSearchResultValue
	{
		public long HitCount { get; set; }

		public string Value { get; set; }
	}
}

/*
 * Wraps a list of facet results as a cursor-style data class that templates can loop over.
 * bdFetchFirst and bdFetchNext move a shared index, and the string indexer reads fields of the
 * facet at that index. Asking for "values" or a similar keyword registers a
 * LuceneFacetsValueDataClass for the current facet under the page scope, so a template loops
 * facets and then each facet's values. The facet's filter state comes from request attributes
 * named "filter_" plus the field, where the "_s" and "_e" suffixes hold a range start and end.
 */
using System.Collections.Generic;
using System.Linq;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Extensions;

namespace Plugin.Search.Lucene
{
	public class LuceneFacetsDataClass : BaseDataClass
	{
		#region Members

		#region Constructors 
		public LuceneFacetsDataClass(Main mainClass) : base(mainClass)
		{
		}

		public LuceneFacetsDataClass(BaseServer baseServer, ComponentID compId) : base(baseServer, compId)
		{
		}

		// This one is important we use this
		public LuceneFacetsDataClass(IEnumerable<FacetSearchResult> facetSearchResults)
			: base(Domain.MainClass ?? Main.Create())
		{
			// The sequence is copied to a list so Count and indexed access do not enumerate it
			// again; a null argument throws here through ToList.
			this.facetSearchResults = facetSearchResults.ToList();
			InitPageControl();

			// The paging count is set only after InitPageControl has run, and it matches the facet
			// count.
			this.PageControl.Count = this.facetSearchResults.Count;
		}
		#endregion

		private readonly List<FacetSearchResult> facetSearchResults;
		private int _currentIndex;

		#endregion

		#region Properties

		/// <summary>
		/// The facets module is looked up on every access; if the entry is not a Module, this
		/// yields null and titles fall back to the raw facet name.
		/// </summary>
		private Module module => Domain.Configuration.Modules["ADV_SEARCH_FACETS"] as Module;

		public override int Count => facetSearchResults?.Count ?? 0;

		public FacetSearchResult CurrentFacet
		{
			get
			{
				// An index past the end gives null, which is how both fetch methods detect the end
				// of the list.
				if (facetSearchResults.Count > this._currentIndex)
				{
					return facetSearchResults[_currentIndex];
				}
				return null;
			}
		}
		#endregion

		#region Methods 
		public override ErrorCodes bdFetchFirst()
		{
			_currentIndex = 0;

			if (this.CurrentFacet != null)
			{
				return ErrorCodes.OK;
			}
			return ErrorCodes.EOF;
		}


		public override ErrorCodes bdFetchNext()
		{
			_currentIndex++;
			if (this.CurrentFacet != null)
			{
				return ErrorCodes.OK;
			}
			else
			{
				Logging.Log(LogContent.Debug, $"LuceneFacetsDataClass::bdFetchNext {_currentIndex}.", $"Count is {this.facetSearchResults.Count}.");

				// Reset index (to be safe)
				_currentIndex = 0;
				return ErrorCodes.EOF;
			}
		}

		public override object this[string keyword]
		{
			get
			{
				if (this.CurrentFacet == null)
				{
					return null;
				}

				// Keywords match case-insensitively, and an unknown keyword returns null.
				switch (keyword.ToLowerInvariant())
				{
					case "field":
						return this.CurrentFacet.Field;
					case "format":
					case "formattype":
						return this.CurrentFacet.FormatType.ToString();
					case "name":
					case "title":
						// The title comes from the facets module's web attribute keyed by the
						// facet name, localized; if any step is missing, the raw Name is returned.
						// For example, Name "ProdCat1Descr" shows its configured "Group" title
						// when that attribute exists.
						return this.module?.WebAttributes?.GetAttribute(this.CurrentFacet.Name)?.Title?.Localized() ?? this.CurrentFacet.Name;
					case "totalhitcount":
					case "hitcount":
						return this.CurrentFacet.TotalHitCount;
					case "facet":
					case "facets":
					case "value":
					case "values":
						// The nested data class is registered in the "page" scope under the
						// keyword itself, and the keyword is returned so the template can bind its
						// inner loop to that name; for example, "values" registers a data class
						// named "values".
						Domain.MainClass.SetDataClass("page", keyword, new LuceneFacetsValueDataClass(this.CurrentFacet.Field, this.CurrentFacet.Values));
						return keyword;
					case "active":
						// The ?? chain takes the first non-null of the plain, "_s" and "_e"
						// attributes. An empty plain value therefore stops the chain and gives
						// false, even when "_s" is set.
						return !string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field) ?? Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field + "_s") ?? Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field + "_e"));
					case "current":
					case "current_s":
					case "current_start":
						// The range start falls back to the plain filter value when no "_s"
						// attribute exists.
						return Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field) ?? Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field + "_s");
					case "current_e":
					case "current_end":
						return Domain.MainClass.GetAttribute<string>("request", "filter_" + this.CurrentFacet.Field + "_e");
				}

				return null;
			}

			set
			{
				throw new System.Exception("Not supported.");
			}
		}
		#endregion
	}
}

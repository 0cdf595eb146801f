/*
 * Cursor over one facet's values, created by LuceneFacetsDataClass and read by templates. The
 * constructor sorts the values once according to the ADV_SEARCH module's sortByCount setting.
 * bdFetchFirst and bdFetchNext then walk the sorted list, while the indexer reports the current
 * value, its hit count, whether it is selected, and a URL that toggles it. Selected values are
 * held as a pipe-separated list in the "filter_" plus field request parameter.
 */
using System.Linq;
using System.Collections.Generic;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib.Configuration;

namespace Plugin.Search.Lucene
{
	public class LuceneFacetsValueDataClass : BaseDataClass
	{
		#region Members

		public LuceneFacetsValueDataClass(Main mainClass) : base(mainClass)
		{
		}

		public LuceneFacetsValueDataClass(BaseServer baseServer, ComponentID compId) : base(baseServer, compId)
		{
		}

		public LuceneFacetsValueDataClass(string field, IEnumerable<FacetSearchResultValue> facetValues) : base(Domain.MainClass ?? Main.Create())
		{
			var module = Domain.Configuration.Modules["ADV_SEARCH"] as Module;
			// With null values the list stays null; Count, CurrentFacetValue and the paging count
			// all treat that case as empty.
			if (facetValues != null)
			{
				// With sortByCount on, values are ordered by hit count descending and ties are
				// broken by value; for example, {red 5, blue 5, green 9} becomes green, blue, red.
				// Otherwise the values are ordered alphabetically.
				if (module.GetProperty<bool>("sortByCount", false))
				{
					this.facetValues = facetValues.OrderByDescending(x => x.HitCount).ThenBy(x => x.Value).ToList();
				}
				else
				{
					this.facetValues = facetValues.OrderBy(x => x.Value).ToList();
				}
			}

			this.fieldName = field;
			InitPageControl();

			this.PageControl.Count = this.facetValues?.Count ?? 0;
		}

		private readonly List<FacetSearchResultValue> facetValues;
		private readonly string fieldName;
		#endregion

		#region Properties 
		public override int Count => facetValues?.Count ?? 0;

		public FacetSearchResultValue CurrentFacetValue
		{
			get
			{
				if (this.facetValues != null && this.facetValues.Count > this._currentIndex)
				{
					return this.facetValues[_currentIndex];
				}
				return null;
			}
		}
		#endregion
		private int _currentIndex;

		public override object this[string keyword]
		{
			get
			{
				// ToLower uses the current culture, while the facet class uses ToLowerInvariant.
				switch (keyword.ToLower())
				{
					case "value":
						return this.CurrentFacetValue?.Value;

					case "count":
					case "hitcount":
						return this.CurrentFacetValue.HitCount;

					// The URL toggles this value in the field's filter list and keeps the rest of
					// the current URL. For example, with filter_color=red|blue and the value blue,
					// the link becomes filter_color=red; with the value green, it becomes
					// red|blue|green.
					case "url":
						{
							var url = this.CurrentFacetValue?.Value;
							if (!string.IsNullOrEmpty(url))
							{
								if (Domain.Context?.Request["filter_" + this.fieldName]?.Split('|')?.Contains(this.CurrentFacetValue?.Value) == true)
								{
									var currentFilterValues = Domain.Context?.Request["filter_" + this.fieldName]?.Split('|')?.Where(x => x != this.CurrentFacetValue?.Value)?.ToList() ?? new List<string>();
									// When the removed value was the only selected one, the whole
									// filter parameter is dropped, and start and startpage are
									// left as they are.
									if (currentFilterValues.Count == 0)
									{
										return Domain.Context?.Request.RawUrl?.RemoveFromQueryString("filter_" + this.fieldName);
									}
									else
									{
										// Paging is reset to the first page because the result set
										// changes.
										return Domain.Context?.Request.RawUrl?.AddToQueryString("filter_" + this.fieldName, string.Join("|", currentFilterValues))?.AddToQueryString("start", "0")?.AddToQueryString("startpage", "0");
									}
								}
							}

							// This is reached when the value is not selected or is empty. Removing
							// the value before adding it prevents duplicates; with no filter
							// present, the list ends up holding only this value.
							var values = Domain.Context?.Request["filter_" + this.fieldName]?.Split('|')?.Where(x => x != this.CurrentFacetValue?.Value)?.ToList() ?? new List<string>();
							values.Add(this.CurrentFacetValue?.Value);

							// A single value is written as-is, with no join.
							if (values.Count == 1)
							{
								
								return Domain.Context?.Request.RawUrl?.AddToQueryString("filter_" + this.fieldName, this.CurrentFacetValue?.Value)?.AddToQueryString("start", "0")?.AddToQueryString("startpage", "0");
							}

							return Domain.Context?.Request.RawUrl?.AddToQueryString("filter_" + this.fieldName, string.Join("|", values))?.AddToQueryString("start", "0")?.AddToQueryString("startpage", "0");
						}

					case "active":
						{
							var current = Domain.Context?.Request["filter_" + this.fieldName];
							if (string.IsNullOrEmpty(current))
							{
								// The result is the string flag "T" or "F", not a bool.
								return "F";
							}

							// An exact match is checked before splitting; for example, "red|blue"
							// with the value "blue" yields "T" through the split.
							if (string.Equals(current, this.CurrentFacetValue?.Value))
							{
								return "T";
							}

							if (current.Split('|').Any(x => string.Equals(x, this.CurrentFacetValue?.Value)))
							{
								return "T";
							}

							return "F";
						}
				}

				return null;
			}
			set
			{
				throw new System.Exception("Not supported.");
			}
		}

		public override ErrorCodes bdFetchFirst()
		{
			_currentIndex = 0;

			if (this.CurrentFacetValue != null)
			{
				return ErrorCodes.OK;
			}
			return ErrorCodes.EOF;
		}

		public override ErrorCodes bdFetchNext()
		{
			_currentIndex++;
			if (this.CurrentFacetValue != null)
			{
				return ErrorCodes.OK;
			}
			else
			{
				Logging.Log(LogContent.Debug, $"LuceneFacetsValueDataClass::bdFetchNext {_currentIndex}.", $"Count is {this.facetValues.Count}.");

				// Resetter index
				_currentIndex = 0;
				return ErrorCodes.EOF;
			}
		}
	}
}

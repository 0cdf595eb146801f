/*
 * Presents a list of Lucene hits as a cursor-style data source. bdFetchFirst and bdFetchNext move
 * an index over the documents, and the string indexer reads the current document's fields by
 * lower-cased keyword. Price and stock keywords are served from lazy ERP lookups keyed on the
 * document's "number" field. ResetPrice rebuilds these on each move, so each lookup runs only if
 * read, and then once per row.
 */
using Lucene.Net.Documents;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Log;

namespace Plugin.Search.Lucene
{
	public class LuceneArticleDataClass : BaseDataClass
	{
		/// <summary>
		/// Stays null for the two constructors that only call base. The readers below therefore use
		/// null-conditional access, and Count reports 0.
		/// </summary>
		private readonly List<Document> _documents;
		/// <summary>
		/// Zero-based position; a value at or past Count means there is no current document.
		/// </summary>
		private int _currentIndex;

		public LuceneArticleDataClass(Main mainClass) : base(mainClass)
		{
		}

		public LuceneArticleDataClass(BaseServer baseServer, ComponentID compId) : base(baseServer, compId)
		{
		}

		/// <summary>
		/// Copies the hits once so they can be read by position, and sets the page control total to
		/// the hit count.
		/// </summary>
		public LuceneArticleDataClass(IEnumerable<Document> documents) : base(Domain.MainClass ?? Main.Create())
		{
			_documents = documents.ToList();
			InitPageControl();
			PageControl.Count = _documents.Count;
		}

		public LuceneArticleDataClass() : base(Domain.MainClass ?? Main.Create())
		{
			_documents = new List<Document>();
		}

		public Lazy<ArticlePrice> ArticlePrice { get; set; }
		public Lazy<ArticleStock> ArticleStock { get; set; }

		/// <summary>
		/// Keywords are case-insensitive. Price and stock values fall back to 0, or an empty
		/// currency, when the lookup or the lazy itself is null. Any exception is swallowed and the
		/// result is null.
		/// </summary>
		public override object this[string keyword]
		{
			get
			{
				try
				{
					// Out-of-range reads give an empty string rather than null.
					if (CurrentDocument == null)
					{
						return string.Empty;
					}
					var keywordlower = keyword.ToLowerInvariant();
					switch (keywordlower)
					{
						case "customerprice":
							return ArticlePrice?.Value?.CustomerPrice ?? 0m;
						case "customergrossprice":
							return ArticlePrice?.Value?.CustomerGrossPrice ?? 0m;
						case "price":
							return ArticlePrice?.Value?.Price ?? 0m;
						case "grossprice":
							return ArticlePrice?.Value?.GrossPrice ?? 0m;
						case "discount1":
							return ArticlePrice?.Value?.Discount1 ?? 0m;
						case "discount2":
							return ArticlePrice?.Value?.Discount2 ?? 0m;
						case "discount3":
							return ArticlePrice?.Value?.Discount3 ?? 0m;
						case "discount4":
							return ArticlePrice?.Value?.Discount4 ?? 0m;
						case "discount5":
							return ArticlePrice?.Value?.Discount5 ?? 0m;
						case "currency":
							return ArticlePrice?.Value?.Currency ?? "";
						case "customerno":
							return ArticlePrice?.Value?.CustomerNo ?? 0;
						case "vat":
						case "vatpercent":
							return ArticlePrice?.Value?.VatPercent ?? 0m;
						case "availablestock":
						case "availableinstock":
							return ArticleStock?.Value?.AvailableStock ?? 0m;
						case "stockinchanges":
						case "instockincchanges":
							return ArticleStock?.Value?.StockInChanges ?? 0m;
						case "physicalinstock":
						case "physicalstock":
							return ArticleStock?.Value?.PhysicalStock ?? 0m;
						// Returns the number of documents held, whatever the cursor position.
						case "totaltantall":
							return Count;
						case "groupnumbers":
							// Joins a multi-valued field with commas; for example, stored values
							// 10 and 20 give "10,20".
							return CurrentDocument != null ? string.Join(",", CurrentDocument.GetValues("groupnumber")) : null;
						default:
							// Any other keyword is read as a stored field with the same
							// lower-cased name.
							return GetValueFromCurrentDocument(keywordlower);
					}
				}
				catch (Exception)
				{
					// ignored
				}
				return null;
			}
			set => throw new NotSupportedException("This action is not even remotely supported.");
		}

		public Document CurrentDocument
		{
			get
			{
				// If the list is null the lifted comparison is false, and the ElementAt call below
				// returns null.
				if (_currentIndex >= _documents?.Count)
				{
					return null;
				}
				return _documents?.ElementAt(_currentIndex);
			}
		}

		private string ArticleNumber
		{
			get
			{
				return CurrentDocument?.Get("number");
			}
		}

		public override int Count => _documents?.Count ?? 0;

		public FacetSearchResult[] Facets { get; set; }

		/// <summary>
		/// Tries plain text first, then decodes a Lucene prefix-coded value. A missing field or a
		/// failed decode sets 0 and returns false.
		/// </summary>
		private bool TryGetDouble(string keyword, out double value)
		{
			var fromDocument = CurrentDocument?.Get(keyword);
			if (fromDocument == null)
			{
				value = 0;
				Logging.LogError(Severity.Info, $"TryGetDouble({keyword}) Keyword not found on document");
				return false;
			}

			// NaN text is not accepted and falls through to prefix decoding.
			if (double.TryParse(fromDocument, out value) && !double.IsNaN(value))
			{
				return true;
			}
			try
			{
				value = NumericUtils.PrefixCodedToDouble(fromDocument);
				Logging.LogError(Severity.Info, $"TryGetDouble({keyword}) Encoded value {fromDocument} = {value}");
				return true;
			}
			catch (Exception e)
			{
				value = 0;
				Logging.LogError(Severity.Info, $"TryGetDouble({keyword}) {e.Message}");
				return false;
			}
		}

		private object GetValueFromCurrentDocument(string keywordlower)
		{
			var fromDocument = CurrentDocument?.Get(keywordlower);
			if (fromDocument != null)
			{
				return fromDocument;
			}
			// A missing groupnumber gives 0 instead of null, and nothing is logged.
			if (string.Equals(keywordlower, "groupnumber"))
			{
				return 0;
			}
			Logging.Log(LogContent.Data, $"Lucene.Net::GetValue Key {keywordlower} is missing from dataset. Add it to module ADV_SEARCH");
			return null;
		}

		public override ErrorCodes bdFetchFirst()
		{
			// The new lazies read ArticleNumber only when evaluated, so they see the document
			// under the moved cursor.
			ResetPrice();
			_currentIndex = 0;
			return CurrentDocument != null ? ErrorCodes.Success : ErrorCodes.NoData;
		}

		public override ErrorCodes bdFetchNext()
		{
			ResetPrice();
			_currentIndex++;
			if (CurrentDocument != null)
			{
				return ErrorCodes.Success;
			}
			// After the last document the index is reset to 0 and NoData is returned.
			Logging.Log(LogContent.All, $"LuceneArticleDataClass::bdFetchNext {_currentIndex}.", $@"Count is {_documents.Count}.");
			_currentIndex = 0;
			return ErrorCodes.NoData;
		}

		private void ResetPrice()
		{
			// Each lambda runs at most once, and only when its Value is first read; the next fetch
			// discards both lazies.
			ArticlePrice = new Lazy<ArticlePrice>(() => ErpServerCommon.GetAgreedPrice(ArticleNumber, 1, false));
			ArticleStock = new Lazy<ArticleStock>(() => ErpServerCommon.GetStock(ArticleNumber));
		}
	}
}

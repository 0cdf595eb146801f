using System;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Erp;
using Xunit;

namespace WebBase.Tests
{
    /// <summary>
    /// Rules the cart, the product lists and the paging of z:foreach rest on.
    /// </summary>
    public class CartAndDataTests
    {
        /// <summary>
        /// Each row is price and gross in, then the expected price, gross and VAT. In every row the
        /// expected gross is the rounded price times the row's gross/price factor of 1.25, not the
        /// gross rounded on its own: 10.00 × 1.25 = 12.50, although 12.50625 alone would round to
        /// 12.51. The VAT is gross minus price, so 41.66 − 33.33 = 8.33. In the zero row no factor
        /// can be taken, and all three results must be 0.
        /// </summary>
        [Theory]
        [InlineData("100", "125", "100", "125", "25")]
        [InlineData("10.005", "12.50625", "10.00", "12.50", "2.50")]
        [InlineData("33.333", "41.66625", "33.33", "41.66", "8.33")]
        [InlineData("0", "0", "0", "0", "0")]
        public void CartTotalsAreRoundedToTwoDecimalsKeepingTheVatFactor(string price, string gross, string expPrice, string expGross, string expVat)
        {
            ErpBaseServer server = new ErpServer();
            var result = server.RoundTotalPrices(decimal.Parse(price), decimal.Parse(gross));
            Assert.Equal(decimal.Parse(expPrice), result.Price);
            Assert.Equal(decimal.Parse(expGross), result.GrossPrice);
            Assert.Equal(decimal.Parse(expVat), result.Vat);
        }

        /// <summary>
        /// A data class with no Main that maps only the keyword "Number". Sort and Filter expose
        /// the sort order and filter table so the tests can assert on them.
        /// </summary>
        private class OrderData : BaseDataClass
        {
            public OrderData() : base((Main)null) { }
            public override Type KeywordEnum => typeof(EvvilixOrderFields);
            /// <summary>
            /// Returning null leaves a name unmapped, and the rows below expect such names (Name,
            /// City, Label) to pass through unchanged.
            /// </summary>
            public override string MapSortOrderField(string keyword) => keyword == "Number" ? "EvvilixOrderNo" : null;
            public override string MapFilterField(string keyword) => keyword == "Number" ? "EvvilixOrderNo" : null;
            public string Sort => SortOrder;
            public object Filter(string key) => FilterTable[key];
        }

        /// <summary>
        /// A field with no direction gets "asc", and directions come out lowercase. The space after
        /// each comma is dropped, and the "o." prefix is stripped before mapping. A non-null
        /// direction argument overrides every field's own direction, and a null sort order gives an
        /// empty string rather than null.
        /// </summary>
        [Theory]
        [InlineData("Name desc, Price", null, "Name desc,Price asc")]
        [InlineData("o.Number, City DESC", null, "EvvilixOrderNo asc,City desc")]
        [InlineData("Name desc,Price", "asc", "Name asc,Price asc")]
        [InlineData(null, null, "")]
        public void SortConditionMapsFieldsAndDirections(string sortOrder, string direction, string expected)
        {
            var data = new OrderData();
            data.bdSetSortCondition(sortOrder, direction);
            Assert.Equal(expected, data.Sort);
        }

        [Fact]
        public void FilterMapsBracedFieldsAndKeepsUnknownOnes()
        {
            var data = new OrderData();
            // The key " Filter " is read back as "filter", so keys are trimmed and lowercased.
            // Braces are removed around every field; mapped names are replaced and the rest are
            // kept.
            data.bdSetFilterCondition(" Filter ", "{o.Number} = 5 and {Label} = 'x'");
            Assert.Equal("EvvilixOrderNo = 5 and Label = 'x'", data.Filter("filter"));
        }

        [Fact]
        public void FieldValuesAreReachedByIdByNameAndByForeignEnumName()
        {
            // Values are set by int id, by own enum and by another enum's member
            // (WebUserFields.Name), then read by lowercase name and by EvvilixOrderFields.Name. So
            // fields match by name across enums. Strings are trimmed, and an int field never set
            // reads as 0.
            var data = new OrderData();
            data.bdSetValue((int)EvvilixOrderFields.Label, "  cart  ");
            data.bdSetValue(EvvilixOrderFields.OrderState, 10);
            data.bdSetValue(WebUserFields.Name, "Kari");
            Assert.Equal("cart", data["label"]);
            Assert.Equal(10, data.bdGetInt(EvvilixOrderFields.OrderState));
            Assert.Equal("Kari", data.bdGetString(EvvilixOrderFields.Name));
            Assert.Equal(0, data.bdGetInt(EvvilixOrderFields.Freight));
        }

        [Fact]
        public void PageControlPagesThroughTheRows()
        {
            // 45 rows at 20 a page gives 3 pages, with the last page partly filled. CurrentPage
            // counts from 1 while Current is a 0-based row index, so page 2 starts at row 20 and
            // ends at row 39. Page 9 is clamped to the last page, which starts at row 40. At row
            // 44, the last row, MoveNext returns false.
            var page = new PageControl { PageSize = 20, Count = 45 };
            Assert.Equal(3, page.PageCount);
            page.CurrentPage = 2;
            Assert.Equal(20, page.Current);
            Assert.True(page.IsFirstOnPage);
            page.Current = 39;
            Assert.True(page.IsLastOnPage);
            page.CurrentPage = 9;
            Assert.Equal(40, page.Current);
            page.Current = 44;
            Assert.False(page.MoveNext());
            Assert.True(page.IsLastPage);
        }

        /// <summary>
        /// Text is lowercased, å becomes aa, æ becomes ae and ø becomes oe. A run of spaces and
        /// symbols such as " &amp; " or " / " collapses to one hyphen, and empty input stays empty.
        /// </summary>
        [Theory]
        [InlineData("Blåbær & Øl", "blaabaer-oel")]
        [InlineData("Sko / Støvler", "sko-stoevler")]
        [InlineData("", "")]
        public void UrlSlugsAreCanonicalized(string text, string expected)
        {
            Assert.Equal(expected, Linkifyer.CanonicalizeString(text));
        }
    }
}

// Part of the Global server stand-in (stubs/GlobalServer): the article (107), price lookup (2160) and stock
// survey view (401) components, and the pricing they share. A customer's price is the article's price of
// the customer's price list (Price1..Price3), less the discounts of the Discount table for the customer's
// and the article's discount groups (compounded), in the currency asked for (Currency.ExchangeRate is the
// company currency's value of one unit). VAT applies when the article has an output VAT code and the
// customer's VAT code is not 0. Property ids are the ones 045's Lib enums name (ART_, IDEF_, IDST_, AAC_, SSV_).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Global_Srv
{
    internal static class Pricing
    {
        public static Dictionary<string, object> Article(Db db, string articleNo) =>
            db.Row("SELECT * FROM Article WHERE ArticleNo = @p0", articleNo ?? string.Empty);

        public static Dictionary<string, object> Customer(Db db, int customerNo) =>
            db.Row("SELECT * FROM Customer WHERE CustomerNo = @p0", customerNo);

        public static int LocalCurrency(Db db) => System.Convert.ToInt32(db.Scalar("SELECT LocalCurrency FROM CompanyInformation") ?? 0);

        /// <summary>The price of a price list (1 to 3; any other number gives list 1).</summary>
        public static decimal ListPrice(Dictionary<string, object> article, int priceListNo) =>
            System.Convert.ToDecimal(article["Price" + (priceListNo >= 1 && priceListNo <= 3 ? priceListNo : 1)] ?? 0m);

        public static decimal[] Discounts(Db db, int discountGrpCustNo, int discountGrpArtNo)
        {
            var row = db.Row("SELECT DiscountI, DiscountII, DiscountIII FROM Discount WHERE DiscountGrpCustNo = @p0 AND DiscountGrpArtNo = @p1",
                discountGrpCustNo, discountGrpArtNo);
            return row == null ? new decimal[3] : new[] { "DiscountI", "DiscountII", "DiscountIII" }.Select(c => System.Convert.ToDecimal(row[c] ?? 0m)).ToArray();
        }

        public static decimal Discounted(decimal price, decimal[] discounts) =>
            discounts.Aggregate(price, (p, d) => p * (1 - d / 100));

        /// <summary>The company currency's value of one unit of the currency; 1 for the company currency or none.</summary>
        public static decimal Rate(Db db, int currencyNo)
        {
            if (currencyNo <= 0 || currencyNo == LocalCurrency(db))
                return 1m;
            var rate = db.Scalar("SELECT ExchangeRate FROM Currency WHERE CurrencyNo = @p0", currencyNo);
            return rate == null || System.Convert.ToDecimal(rate) == 0 ? 1m : System.Convert.ToDecimal(rate);
        }

        public static string Code(Db db, int currencyNo) => db.Scalar("SELECT CurrencyCode FROM Currency WHERE CurrencyNo = @p0", currencyNo) as string;

        public static bool HasVat(Dictionary<string, object> article, Dictionary<string, object> customer) =>
            System.Convert.ToInt32(article["OutputVATCode"] ?? 0) != 0 && (customer == null || System.Convert.ToInt32(customer["VATCode"] ?? 1) != 0);

        public static decimal VatPercent(Dictionary<string, object> article) => System.Convert.ToDecimal(article["VatPer"] ?? 0m);
    }

    /// <summary>The article component: fetches an article with the agreed prices of the customer set by bcCalcAgreedPricesForCustomer.</summary>
    public sealed class ArticleComponent : Component
    {
        public const int Id = 107;
        private const int ArticleNo = 1979, Name = 1987, OutputVatCode = 2536, ShowOnWeb = 7606, ProjectNo = 20651, Quantity = 21752,
            CurrencyCode = 21602, ExchangePrice = 21419, AgreedPrice = 20792, DiscountI = 21101, DiscountII = 21102, DiscountIII = 21103;
        private static readonly int[] s_ids = { ArticleNo, Name, ShowOnWeb, ProjectNo, Quantity, CurrencyCode, ExchangePrice, AgreedPrice, DiscountI, DiscountII, DiscountIII };
        private readonly HashSet<int> m_columns = new HashSet<int>(s_ids);
        private int m_customerNo, m_discountGrpCustNo, m_priceListNo;

        internal ArticleComponent(Db db) : base(db) { }

        protected override bool Knows(int id) => m_columns.Contains(id);

        public int bcAddMoreColumns(ref object extraColumns, ref object ignoreColumns)
        {
            foreach (int id in (extraColumns as int[]) ?? new int[0]) m_columns.Add(id);
            foreach (int id in (ignoreColumns as int[]) ?? new int[0]) m_columns.Remove(id);
            return ReturnCodes.Success;
        }

        public int bcSetRequestedObjectIDs(ref object requestedIds) =>
            (requestedIds as int[])?.All(Knows) == true ? ReturnCodes.Success : Fail(ReturnCodes.ErrorInParameters, "Unknown requested property id");

        public int bcCalcAgreedPricesForCustomer(int customerNo, int chainNo, int discountGrpCustNo, int priceListNo)
        {
            m_customerNo = customerNo;
            m_discountGrpCustNo = discountGrpCustNo;
            m_priceListNo = priceListNo;
            return ReturnCodes.Success;
        }

        public int bcFetchEqual()
        {
            var article = Pricing.Article(Db, Get(ArticleNo) as string);
            if (article == null)
                return Fail(ReturnCodes.NoDataFound, "Article " + Get(ArticleNo) + " not found");
            var customer = Pricing.Customer(Db, m_customerNo);
            decimal[] discounts = Pricing.Discounts(Db, m_discountGrpCustNo, System.Convert.ToInt32(article["DiscountGrpArtNo"] ?? 0));
            decimal agreed = Pricing.Discounted(Pricing.ListPrice(article, m_priceListNo), discounts);
            int currencyNo = customer == null ? 0 : System.Convert.ToInt32(customer["CurrencyNo"] ?? 0);
            bool foreign = currencyNo > 0 && currencyNo != Pricing.LocalCurrency(Db);

            Values[Name] = article["Name"];
            Values[ShowOnWeb] = article["ShowOnWebYesNo"];
            if (m_columns.Contains(OutputVatCode)) Values[OutputVatCode] = article["OutputVATCode"];
            Values[AgreedPrice] = agreed;
            Values[CurrencyCode] = foreign ? Pricing.Code(Db, currencyNo) : null;
            Values[ExchangePrice] = foreign ? agreed / Pricing.Rate(Db, currencyNo) : agreed;
            Values[DiscountI] = discounts[0];
            Values[DiscountII] = discounts[1];
            Values[DiscountIII] = discounts[2];
            return ReturnCodes.Success;
        }
    }

    /// <summary>The price lookup component (from build 750): a customer's price and an article's list price in a currency.</summary>
    public sealed class PriceLookUpComponent : Component
    {
        public const int Id = 2160;

        internal PriceLookUpComponent(Db db) : base(db) { }

        protected override bool Knows(int id) => false;

        public int bcGetCustomerPrice(int customerNo, string articleNo, int currencyNo, int priceType, int priceListNo, int projectNo,
            int chainNo, int employeeNo, int orderType, int discountGrpCustNo, int discountGrpArtNo, double quantity,
            out int usedCurrencyNo, out int vatStatus, ref string currencyCode, out double netPrice, out double grossPrice,
            out double discountI, out double discountII, out double discountIII)
        {
            usedCurrencyNo = currencyNo > 0 ? currencyNo : Pricing.LocalCurrency(Db);
            vatStatus = 0;
            netPrice = grossPrice = discountI = discountII = discountIII = 0d;
            var article = Pricing.Article(Db, articleNo);
            if (article == null)
                return Fail(ReturnCodes.NoDataFound, "Article " + articleNo + " not found");
            bool vat = Pricing.HasVat(article, Pricing.Customer(Db, customerNo));
            decimal net = Pricing.ListPrice(article, priceListNo) / Pricing.Rate(Db, usedCurrencyNo);
            decimal[] discounts = Pricing.Discounts(Db, discountGrpCustNo, discountGrpArtNo);
            vatStatus = vat ? 1 : 0;
            currencyCode = Pricing.Code(Db, usedCurrencyNo);
            netPrice = (double)net;
            grossPrice = (double)(vat ? net * (1 + Pricing.VatPercent(article) / 100) : net);
            discountI = (double)discounts[0];
            discountII = (double)discounts[1];
            discountIII = (double)discounts[2];
            return ReturnCodes.Success;
        }

        public int bcGetPrice(string articleNo, int currencyNo, int priceType, out double netPrice, out double grossPrice)
        {
            netPrice = grossPrice = 0d;
            var article = Pricing.Article(Db, articleNo);
            if (article == null)
                return Fail(ReturnCodes.NoDataFound, "Article " + articleNo + " not found");
            decimal net = Pricing.ListPrice(article, 1) / Pricing.Rate(Db, currencyNo);
            netPrice = (double)net;
            grossPrice = (double)(Pricing.HasVat(article, null) ? net * (1 + Pricing.VatPercent(article) / 100) : net);
            return ReturnCodes.Success;
        }
    }

    /// <summary>
    /// The stock survey view: the rows of Stock (Available = UnitInStock - QtyReserved) that a filter such as
    /// "ArticleNo = 'A1' AND WareHouseNo = 1 AND Available &lt;&gt; 0" selects, walked with bcFetchFirst/bcFetchNext.
    /// </summary>
    public sealed class StockSurveyViewComponent : Component
    {
        public const int Id = 401;
        private static readonly Dictionary<int, string> s_columns = new Dictionary<int, string>
        {
            { 7849, "ArticleNo" }, { 7850, "WareHouseNo" }, { 7854, "UnitInStock" }, { 7856, "QtyReserved" }, { 7866, "Available" },
        };
        private static readonly Regex s_condition = new Regex(@"\G\s*(?<col>\w+)\s*(?<op><>|<=|>=|=|<|>)\s*(?<val>'(?:[^']|'')*'|-?\d+(?:\.\d+)?)\s*(?:AND\b|$)",
            RegexOptions.IgnoreCase);
        private List<Dictionary<string, object>> m_rows = new List<Dictionary<string, object>>();
        private int m_position = -1;

        internal StockSurveyViewComponent(Db db) : base(db) { }

        protected override bool Knows(int id) => s_columns.ContainsKey(id);

        public int bcSetFilterRequeryStr(string filter)
        {
            var conditions = new List<string>();
            var values = new List<object>();
            int at = 0;
            for (var m = s_condition.Match(filter ?? string.Empty); m.Success && at < filter.Length; m = s_condition.Match(filter, at))
            {
                string column = s_columns.Values.FirstOrDefault(c => string.Equals(c, m.Groups["col"].Value, StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    return Fail(ReturnCodes.ErrorInParameters, "Unknown column " + m.Groups["col"].Value);
                string value = m.Groups["val"].Value;
                values.Add(value.StartsWith("'") ? (object)value.Substring(1, value.Length - 2).Replace("''", "'") : decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                conditions.Add(column + " " + m.Groups["op"].Value + " @p" + (values.Count - 1));
                at = m.Index + m.Length;
            }
            if (string.IsNullOrWhiteSpace(filter) || at < filter.TrimEnd().Length)
                return Fail(ReturnCodes.ErrorInParameters, "Filter not understood: " + filter);
            m_rows = Db.Query("SELECT * FROM (SELECT ArticleNo, WareHouseNo, UnitInStock, QtyReserved, UnitInStock - QtyReserved AS Available FROM Stock) SSV WHERE "
                + string.Join(" AND ", conditions) + " ORDER BY WareHouseNo", values.ToArray());
            m_position = -1;
            return ReturnCodes.Success;
        }

        public int bcFetchFirst(int lockType)
        {
            m_position = -1;
            return bcFetchNext(lockType);
        }

        public int bcFetchNext(int lockType)
        {
            if (m_position + 1 >= m_rows.Count)
                return Fail(ReturnCodes.NoDataFound, "No more rows");
            m_position++;
            foreach (var column in s_columns)
                Values[column.Key] = m_rows[m_position][column.Value];
            return ReturnCodes.Success;
        }
    }
}

// Part of the Global server stand-in (stubs/GlobalServer): the sales order component (25). bcInitNewOrder
// starts an order with the next free order number; head fields are set by the CustomerOrder ids (COR_ of
// 045's CustomerOrder_Properties), lines by bcChangeLine and the line ids (IDEF_ of 045's DEF_Properties).
// With defaults active, a customer number fills the customer's name and currency, an article number the
// line's name, quantity 1 and the customer's price. bcSaveAndFinish writes CustomerOrder and
// CustomerOrderLine with the totals in one transaction; bcCancelAndFinish drops the order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Global_Srv
{
    public sealed class SalesOrderComponent : Component
    {
        public const int Id = 25;
        private const int OrderNo = 2113, CustomerNo = 2137, CustomerName = 2140, CurrencyNo = 2117, OrderDate = 2155,
            OrderType = 2153, OrderStatus = 2154, TotalAmount = 2167, TotalVat = 2170, TotalGross = 2171;
        private const int ArticleNo = 20472, Name = 20473, Quantity = 21752, Price = 21419, DiscountI = 21104;
        private static readonly Dictionary<int, string> s_head = new Dictionary<int, string>
        {
            { OrderNo, "OrderNo" }, { CustomerNo, "CustomerNo" }, { CustomerName, "CustomerName" }, { CurrencyNo, "CurrencyNo" },
            { OrderDate, "OrderDate" }, { OrderType, "OrderType" }, { OrderStatus, "OrderStatus" }, { 2680, "DeliveryCustomerName" },
            { 2158, "DeliveryAddress1" }, { 4049, "DeliveryAddress2" }, { 4050, "DeliveryAddress3" }, { 2181, "DeliveryPostCode" },
            { 2139, "DeliveryPostOffice" }, { 2136, "DeliveryCountryNo" }, { 5623, "InvoiceName1" }, { 2141, "InvoiceAddress1" },
            { 4047, "InvoiceAddress2" }, { 4048, "InvoiceAddress3" }, { 2138, "InvoicePostCode" }, { 2142, "InvoicePostOffice" },
            { 2182, "InvoiceCountryNo" }, { 2571, "Telephone" }, { 2132, "OurRef" }, { 2900, "CustomerPurchaseNo" },
            { 2133, "ContactNoInvoice" }, { 2134, "NameContactNoInvoice" }, { 7785, "ShoppingCartID" },
            { TotalAmount, "TotalAmount" }, { TotalVat, "TotalVAT" }, { TotalGross, "TotalGross" },
        };
        private static readonly Dictionary<int, string> s_line = new Dictionary<int, string>
        {
            { ArticleNo, "ArticleNo" }, { Name, "Name" }, { Quantity, "Quantity" }, { Price, "Price" }, { DiscountI, "DiscountI" },
        };
        private const int VatPer = -1; // a line's VAT percent, kept beside its fields
        private readonly List<Dictionary<int, object>> m_lines = new List<Dictionary<int, object>>();
        private int m_line = -1;
        private bool m_open;

        internal SalesOrderComponent(Db db) : base(db) { }

        protected override bool Knows(int id) => m_open && (s_head.ContainsKey(id) || (s_line.ContainsKey(id) && m_line >= 0));

        protected override Dictionary<int, object> Record(int id) => s_line.ContainsKey(id) && m_line >= 0 ? m_lines[m_line] : Values;

        protected override int Check(int id, object value)
        {
            if (id == CustomerNo && Pricing.Customer(Db, As<int>(value)) == null)
                return Fail(ReturnCodes.NoDataFound, "Customer " + value + " does not exist");
            if (id == ArticleNo && Pricing.Article(Db, value as string) == null)
                return Fail(ReturnCodes.NoDataFound, "Article " + value + " does not exist");
            return ReturnCodes.Success;
        }

        protected override void Taken(int id, object value)
        {
            if (!DefaultsActive)
                return;
            if (id == CustomerNo)
            {
                var customer = Pricing.Customer(Db, As<int>(value));
                if (Get(CustomerName) == null) Values[CustomerName] = customer["Name"];
                Values[CurrencyNo] = customer["CurrencyNo"] ?? Pricing.LocalCurrency(Db);
            }
            else if (id == ArticleNo)
            {
                var line = m_lines[m_line];
                var article = Pricing.Article(Db, (string)value);
                var customer = Pricing.Customer(Db, As<int>(Get(CustomerNo)));
                int priceListNo = customer == null ? 1 : System.Convert.ToInt32(customer["PriceListNo"] ?? 1);
                int discountGroup = customer == null ? 0 : System.Convert.ToInt32(customer["DiscountGrpCustNo"] ?? 0);
                decimal price = Pricing.Discounted(Pricing.ListPrice(article, priceListNo),
                    Pricing.Discounts(Db, discountGroup, System.Convert.ToInt32(article["DiscountGrpArtNo"] ?? 0)));
                if (!line.ContainsKey(Name)) line[Name] = article["Name"];
                if (!line.ContainsKey(Quantity)) line[Quantity] = 1d;
                line[Price] = price / Pricing.Rate(Db, As<int>(Get(CurrencyNo)));
                line[VatPer] = Pricing.HasVat(article, customer) ? Pricing.VatPercent(article) : 0m;
            }
        }

        public int bcInitNewOrder(string orderNo)
        {
            Reset();
            int number = int.TryParse(orderNo, out var given) && given > 0 ? given
                : System.Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(OrderNo), 0) + 1 FROM (SELECT OrderNo FROM CustomerOrder UNION ALL SELECT OrderNo FROM CustomerOrderCopy) O"));
            if (System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM CustomerOrder WHERE OrderNo = @p0", number)) > 0)
                return Fail(ReturnCodes.DuplicateKey, "Order " + number + " exists");
            m_open = true;
            Values[OrderNo] = number;
            Values[OrderDate] = DateTime.Now;
            Values[OrderType] = 1;
            Values[OrderStatus] = 1;
            return ReturnCodes.Success;
        }

        /// <summary>Makes line n the current line; n = the number of lines adds a line.</summary>
        public int bcChangeLine(int line)
        {
            if (!m_open || line < 0 || line > m_lines.Count)
                return Fail(ReturnCodes.ErrorInParameters, "No line " + line);
            if (line == m_lines.Count)
                m_lines.Add(new Dictionary<int, object>());
            m_line = line;
            return ReturnCodes.Success;
        }

        /// <summary>Lines the last article line brought along (structure articles); this stand-in has none.</summary>
        public int bcGetNoOfInsertedLines() => 0;

        public int bcSaveAndFinish()
        {
            if (!m_open)
                return Fail(ReturnCodes.NoDataFound, "No order");
            if (Get(CustomerNo) == null)
                return Fail(ReturnCodes.ErrorInParameters, "The order has no customer");
            var lines = m_lines.Where(l => l.ContainsKey(ArticleNo) || l.ContainsKey(Name)).ToList();
            decimal net = 0, vat = 0;
            foreach (var line in lines)
            {
                decimal amount = As<decimal>(line.TryGetValue(Quantity, out var q) ? q : null) * As<decimal>(line.TryGetValue(Price, out var p) ? p : null)
                    * (1 - As<decimal>(line.TryGetValue(DiscountI, out var d) ? d : null) / 100);
                net += amount;
                vat += amount * As<decimal>(line.TryGetValue(VatPer, out var v) ? v : null) / 100;
            }
            Values[TotalAmount] = net;
            Values[TotalVat] = vat;
            Values[TotalGross] = net + vat;

            var statements = new List<KeyValuePair<string, object[]>>();
            var head = Values.Where(v => s_head.ContainsKey(v.Key)).ToList();
            statements.Add(Insert("CustomerOrder", head.Select(v => s_head[v.Key]), head.Select(v => v.Value)));
            for (int i = 0; i < lines.Count; i++)
            {
                var fields = lines[i].Where(v => s_line.ContainsKey(v.Key)).ToList();
                statements.Add(Insert("CustomerOrderLine",
                    new[] { "OrderNo", "LineNo", "VatPer" }.Concat(fields.Select(v => s_line[v.Key])),
                    new[] { Values[OrderNo], i + 1, lines[i].TryGetValue(VatPer, out var v) ? v : 0m }.Concat(fields.Select(f => f.Value))));
            }
            try
            {
                Db.Execute(statements);
            }
            catch (Exception ex)
            {
                return Fail(ReturnCodes.DatabaseError, ex.Message);
            }
            Reset();
            return ReturnCodes.Success;
        }

        public int bcCancelAndFinish()
        {
            Reset();
            return ReturnCodes.Success;
        }

        private void Reset()
        {
            m_open = false;
            Values.Clear();
            m_lines.Clear();
            m_line = -1;
        }

        private static KeyValuePair<string, object[]> Insert(string table, IEnumerable<string> columns, IEnumerable<object> values)
        {
            var list = values.ToArray();
            return new KeyValuePair<string, object[]>("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", list.Select((x, i) => "@p" + i)) + ")", list);
        }
    }
}

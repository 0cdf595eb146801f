using System;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// Price query for one article, customer and quantity. The three-argument constructor fills the
    /// request fields; the remaining properties are filled in as the response.
    /// </summary>
    [Serializable]
    public class ArticlePrice
    {
        public ArticlePrice()
        {
        }

        /// <summary>
        /// Sets only the request fields. Currency, prices, discounts and VAT stay at their defaults
        /// (null or zero) until a response fills them.
        /// </summary>
        public ArticlePrice(string articleNo, int customerNo, decimal quantity)
        {
            ArticleNo = articleNo;
            CustomerNo = customerNo;
            Quantity = quantity;
        }

        // response
        public string Currency { get; set; }

        /// <summary>
        /// Article number
        /// </summary>
        public string ArticleNo { get; set; }

        /// <summary>
        /// Customer number
        /// </summary>
        public int CustomerNo { get; set; }

        /// <summary>
        /// Quantity in the relevant article unit
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// True when the line is a bonus line rather than a sold article.
        /// </summary>
        public bool IsBonus { get; set; }

        /// <summary>
        /// Unit price for the quantity specified. Without special customer prices and customer discount.
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Unit price including VAT, the gross counterpart of Price.
        /// </summary>
        public decimal GrossPrice { get; set; }

        /// <summary>
        /// Unit Customer price for the quantity specified
        /// </summary>
        public decimal CustomerPrice { get; set; }

        /// <summary>
        /// Total including VAT for the quantity specified
        /// </summary>
        public decimal CustomerGrossPrice { get; set; }

        /// <summary>
        /// Discount according to quantity
        /// </summary>
        public decimal Discount1 { get; set; }

        /// <summary>
        /// Discount according to quantity
        /// </summary>
        public decimal Discount2 { get; set; }

        /// <summary>
        /// Discount according to quantity
        /// </summary>
        public decimal Discount3 { get; set; }

        /// <summary>
        /// Discount according to quantity
        /// </summary>
        public decimal Discount4 { get; set; }

        /// <summary>
        /// Discount according to quantity
        /// </summary>
        public decimal Discount5 { get; set; }

        /// <summary>
        /// VAT rate as a percentage.
        /// </summary>
        public decimal VatPercent { get; set; }

        public decimal NoUnit { get; set; }

        public int PriceGroup3 { get; set; }

        /// <summary>
        /// Zip code and country stay null unless set by the caller.
        /// </summary>
        public string ZipCode { get; set; }
        public string Country { get; set; }
    }
}

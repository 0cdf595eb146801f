using System.Data;
using Evvilix.eShop.Lib;

namespace Evvilix.eShop.Web.Base
{
    public abstract class ErpBaseServer : BaseServer
    {
        public struct RoundPriceResult
        {
            public decimal Price;
            public decimal GrossPrice;
            public decimal Vat;
        }


        /// <summary>
        /// Fixed at two decimals; it is not virtual, so subclasses cannot change the precision used
        /// by RoundTotalPrices.
        /// </summary>
        public int DecimalPrecision => 2;

        /// <summary>
        /// Round total prices and store gross price.
        /// </summary>
        /// <param name="price"></param>
        /// <param name="grossPrice"></param>
        /// <param name="currency"></param>
        /// <returns></returns>
        public virtual RoundPriceResult RoundTotalPrices(decimal price, decimal grossPrice, string currency = default)
        {
            int precision = DecimalPrecision;

            // compute vat factor, prior to net total rounding.
            decimal vatFactor = price != 0 ? grossPrice / price : 1;
            //round net total
            price = decimal.Round(price, precision);

            //apply a fixup on gross price to have a consistent round value.
            grossPrice = decimal.Round(price * vatFactor, precision);

            if (currency != default)
            {
                var info = GetCurrencyInfo(currency);
                if (info is not null)
                {
                    // Currency truncation runs after rounding and may lower both amounts further;
                    // VAT is computed from the final values.
                    price = info.TruncateAmount(price);
                    grossPrice = info.TruncateAmount(grossPrice);
                }
            }

            var result = new RoundPriceResult
            {
                Price = price,
                GrossPrice = grossPrice,
                Vat = grossPrice - price,
            };

            return result;
        }
        /// <summary>
        /// Saves the given order to the Erp server.
        /// </summary>
        /// <param name="order">The BusinessObject to save.</param>
        /// <param name="orderNumber">The (user friendly) order number associated with the saved order.</param>
        /// <returns>An ErrorCodes value to indicate success or reason for failure.</returns>
        public abstract ErrorCodes SaveOrder(BaseDataClass order, out object orderNumber);

        public abstract DataTable FindArticles(string searchField, string searchValue, int startRecord,
            int maxRecords);

        public abstract CurrencyInfo GetCurrencyInfo(string currencyIso);
    }
}

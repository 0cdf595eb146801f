using System;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// Stock query for one article. The constructor fills the request fields; WarehouseNo and the
    /// stock quantities are also filled in as the response.
    /// </summary>
    [Serializable]
    public class ArticleStock
    {
        /// <summary>
        /// WarehouseNo is not set here and stays null unless assigned.
        /// </summary>
        public ArticleStock(string articleNo, int customerNo, string excludeStock)
        {
            ArticleNo = articleNo;
            CustomerNo = customerNo;
            ExcludeStock = excludeStock;
        }

        // request and response

        /// <summary>
        /// Article number to return stock for
        /// </summary>
        public string ArticleNo { get; set; }

        /// <summary>
        /// Customer number of loggedon user
        /// </summary>
        public int CustomerNo { get; set; }

        /// <summary>
        /// Either article group or stock code that should be excluded from quantity
        /// </summary>
        public string ExcludeStock { get; set; }

        /// <summary>
        /// Warehouse to be returned
        /// </summary>
        public string WarehouseNo { get; set; }

        /// <summary>
        /// Available, physical and incoming stock are zero until a response fills them.
        /// </summary>
        public decimal AvailableStock { get; set; }

        public decimal PhysicalStock { get; set; }

        public decimal StockInChanges { get; set; }
    }
}

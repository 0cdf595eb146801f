/*
 * Assigns integer ids to the stock survey view's properties under readable names, listed
 * alphabetically with every value set explicitly.
 */
namespace Evvilix.Integration.Global.Lib {
    internal enum StockSurveyView_Properties {
        /// <summary>
        /// The 19 members use every id from 7849 to 7867 exactly once, so a new member needs a
        /// number outside that range.
        /// </summary>
        SSV_ArticleNo = 7849,
        SSV_Available = 7866,
        SSV_ConfirmedFullCost = 7860,
        SSV_ConfirmedPurchasePrice = 7859,
        SSV_FullCost = 7858,
        SSV_Location = 7853,
        SSV_LotEntryNo = 7852,
        SSV_LotNo = 7851,
        SSV_PurchasePrice = 7857,
        SSV_QtyManualReserved = 7855,
        SSV_QtyReserved = 7856,
        SSV_StockValue = 7861,
        SSV_StockValueFullCost = 7862,
        SSV_UnitInStock = 7854,
        SSV_UnitOnLoan = 7867,
        SSV_UnitOnOrder = 7863,
        SSV_UnitOnPurchase = 7865,
        SSV_UnitOnRemainder = 7864,
        SSV_WareHouseNo = 7850,
    }
}

/*
 * Assigns integer ids to stock survey properties under readable names. Several names match
 * StockSurveyView_Properties but carry different numbers, so a value cannot be cast from one enum
 * to the other by number.
 */
namespace Evvilix.Integration.Global.Lib {
    internal enum StockSurvey_Properties {
        /// <summary>
        /// Ids 2466 to 2477 run without gaps from here. For example, STO_WareHouseNo is 2467 and
        /// STO_Location is 2477.
        /// </summary>
        STO_ArticleNo = 2466,
        STO_CountedUnit = 2474,
        STO_CountedYesNo = 2475,
        STO_Created = 5067,
        STO_CreatedBy = 5066,
        STO_LastMovementDate = 2695,
        STO_LastUpdate = 4126,
        STO_LastUpdatedBy = 5068,
        STO_Location = 2477,
        STO_LotNo = 2468,
        STO_MaxStock = 2597,
        STO_MinStock = 2596,
        STO_QtyManualReserved = 7607,
        STO_QtyReserved = 7608,
        STO_UnitInStock = 2470,
        STO_UnitOnLoan = 2473,
        STO_UnitOnOrder = 2469,
        STO_UnitOnPurchase = 2471,
        STO_UnitOnReminder = 2472,
        STO_UnitPacked = 2476,
        STO_UtilityBits = 4267,
        STO_WareHouseNo = 2467,
    }
}

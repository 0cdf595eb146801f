/*
 * Gives each posting template property a fixed integer id under a readable name, visible only
 * inside this assembly. Members are listed alphabetically rather than by value, and every value is
 * set explicitly, so reordering the list or adding a member never shifts an existing id.
 */
namespace Evvilix.Integration.Global.Lib {
    internal enum PostingTemplateArticle_Properties {
        AAC_CalculatedCostAcc = 7701,
        AAC_Created = 4980,
        AAC_CreatedBy = 4979,
        AAC_DeadStockAccount = 6432,
        AAC_DeliverInventoryAcc = 7700,
        AAC_DutyAccNonTaxable = 2095,
        AAC_DutyAccTaxable = 2094,
        AAC_EnvironmentDutyAccNonTaxable = 5456,
        AAC_EnvironmentDutyAccTaxable = 5455,
        AAC_EU3PartAcc = 7696,
        AAC_EUAcc = 5542,
        AAC_EUAccountTaxable = 6326,
        AAC_ExportAcc = 5541,
        AAC_InputTaxClassNo = 2539,
        AAC_InputVATCode = 2537,
        AAC_LastUpdate = 4982,
        AAC_LastUpdatedBy = 4981,
        AAC_Name = 2538,
        AAC_OutputTaxClassNo = 2540,
        AAC_OutputVATCode = 2536,
        /// <summary>
        /// From here the ids 2091 to 2098 run without gaps through AAC_WorkInProgressAcc. Ids 7696
        /// to 7701 form a second gapless block, from AAC_EU3PartAcc to AAC_CalculatedCostAcc.
        /// </summary>
        AAC_PostingTemplateNo = 2091,
        AAC_PriceVarianceAcc = 2097,
        AAC_PurchaseAcc = 2096,
        AAC_PurchaseCostAcc = 5883,
        AAC_PurchaseCreditAcc = 5882,
        AAC_PurchaseEU3PartAcc = 7698,
        AAC_PurchaseEUAcc = 7697,
        AAC_PurchaseInterimAttestationAcc = 6686,
        AAC_RecieveInventoryAcc = 7699,
        AAC_SalesAccNonTaxable = 2093,
        AAC_SalesAccTaxable = 2092,
        AAC_UseReversedVAT = 7022,
        AAC_UseTaxClassFromOrdHead = 6542,
        AAC_UtilityBits = 4247,
        AAC_WorkInProgressAcc = 2098,
    }
}

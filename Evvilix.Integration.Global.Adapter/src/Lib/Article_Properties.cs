/*
 * Gives the article property codes readable names as one internal enum, so code in the same
 * assembly can write ART_Name instead of 1987 and get the code back with (int)ART_Name. Every
 * member sets its value explicitly, so the alphabetical order of the listing, and any reordering
 * of it, leaves the numbers unchanged.
 */
namespace Evvilix.Integration.Global.Lib
{
    /// <summary>
    /// The underlying type is int and no member is 0, so default(Article_Properties) holds 0, which
    /// Enum.IsDefined reports as undefined and ToString prints as "0".
    /// </summary>
    internal enum Article_Properties
    {
        // INFO : General
        ART_AltArtNo = 1993,
        ART_AltSupplierNo = 2021,
        ART_ArticleNo = 1979,
        ART_ArtTypeNo = 1978,
        ART_AutoPricePeriodOrderYesNo = 1999,
        ART_CalcFactor = 2005,
        ART_CatalogRef = 6384,
        ART_ComplaintPeriod = 2651,
        ART_CostingMethods = 3018,
        ART_CountedUnit = 2030,
        ART_CountedYesNo = 2031,
        ART_Created = 4698,
        ART_CreatedBy = 4697,
        ART_CustomerRestrictionsYesNo = 5761,
        ART_DepNo = 2791,
        ART_DiscountGrpArtNo = 1980,
        ART_EANNo = 1992,
        ART_EmployeeNo = 2793,
        ART_EnvironmentDutyProfileNo = 5453,
        ART_EUFiguresNo = 6065,

        // INFO : Ekstra Gruplar
        ART_ExtraCostUnitIIINo = 4590,
        ART_ExtraCostUnitIINo = 4589,
        ART_ExtraCostUnitINo = 4588,
        ART_ExtraCostUnitIVNo = 4591,
        /// <summary>
        /// The three extra group sets run in blocks of main, intermediate and sub. Set 1 is 5646 to
        /// 5648, set 2 is 5649 to 5651 and set 3 is 5652 to 5654, so the main group of set n is
        /// 5646 + 3 × (n − 1); for example, set 3 gives 5652.
        /// </summary>
        ART_ExtraIntermediateGroupNo1 = 5647,
        ART_ExtraIntermediateGroupNo2 = 5650,
        ART_ExtraIntermediateGroupNo3 = 5653,
        ART_ExtraMainGroupNo1 = 5646,
        ART_ExtraMainGroupNo2 = 5649,
        ART_ExtraMainGroupNo3 = 5652,
        ART_ExtraSubGroupNo1 = 5648,
        ART_ExtraSubGroupNo2 = 5651,
        ART_ExtraSubGroupNo3 = 5654,

        ART_FullCost = 2006,
        ART_GenPurchaseProfileNo = 6628,
        ART_GrossPrice = 2008,
        ART_GuaranteePeriod = 2652,
        ART_InActiveYesNo = 2529,
        ART_IntermediateGroupNo = 5645,
        ART_LastMovementDate = 2023,
        ART_LastUpdate = 4109,
        ART_LastUpdatedBy = 4699,
        ART_LoanPrice = 3843,
        ART_LoanPricePeriodInDays = 3844,
        ART_Location = 2542,
        ART_MainGroupNo = 1981,
        ART_MainStructureArtYesNo = 2019,
        ART_MainSupplierNo = 1986,
        ART_MarketingSupport = 5488,
        ART_MaxStock = 1995,
        ART_MergeToArticleNo = 7568,
        ART_MinStock = 1996,
        ART_MiscArticleYesNo = 6921,
        ART_Name = 1987,
        ART_NotBreakageYesNo = 5808,
        /// <summary>
        /// A member added without an explicit value takes the previous member's value plus one, so
        /// one placed right after this entry would become 10010118.
        /// </summary>
        ART_NotOnInvoiceYesNo = 10010117,
        ART_NumberOfDeliveryDays = 2003,
        ART_NumberOfFreightDays = 6760,
        ART_NumberOfPackages = 4360,
        ART_OfferPrice = 2016,
        ART_PackingWeight = 1998,
        ART_PLUNo = 1994,
        ART_PostingTemplateNo = 2541,
        /// <summary>
        /// Price1 to Price5 are consecutive, 2011 to 2015, so (int)ART_Price1 + 2 is the code of
        /// ART_Price3.
        /// </summary>
        ART_Price1 = 2011,
        ART_Price2 = 2012,
        ART_Price3 = 2013,
        ART_Price4 = 2014,
        ART_Price5 = 2015,
        ART_PriceCalcMethodsNo = 1982,
        ART_PriceCalculationNo = 1985,
        ART_PriceMarkUpGroup = 3017,
        ART_ProductNo = 1984,
        ART_ProjectNo = 2792,
        ART_PurchasePacking = 2004,
        ART_PurchasePrice = 2009,
        ART_QuantityPerUnitPurchase = 1991,
        ART_QuantityPerUnitSale = 1989,
        ART_QuantityPerUnitTextPurchase = 1990,
        ART_QuantityPerUnitTextSale = 1988,
        ART_RegistrationDate = 2032,
        ART_SalaryDeductionTypeNo = 1983,
        ART_SerialNoProfileNo = 3021,

        // ShowOnWeb
        ART_ShowOnWebYesNo = 7606,
        ART_SpecialDutyProfileNo = 5454,
        ART_StartDateOfferPrice = 2017,
        ART_StockProfileNo = 3583,
        ART_StopDateOfferPrice = 2018,
        ART_StorageTypeNo = 4359,
        ART_SubGroupNo = 1977,
        ART_SuggestedRetailPrice = 2007,
        ART_SupplArtName = 7193,
        ART_SupplArtNo = 2020,
        ART_SuppliersSuggestedRetailPrice = 2880,
        ART_SupplPrice = 2010,
        ART_TypeOfGuaranteeNo = 3399,
        /// <summary>
        /// The stock quantity codes form one run: on order 2025, in stock 2026, on purchase 2027,
        /// on reminder 2028 and on loan 2029.
        /// </summary>
        ART_UnitInStock = 2026,
        ART_UnitOnLoan = 2029,
        ART_UnitOnOrder = 2025,
        ART_UnitOnPurchase = 2027,
        ART_UnitOnReminder = 2028,

        // UnitType
        ART_UnitTypeNo = 5489,
        ART_UtilityBits = 4182,
        ART_ValidFrom = 2890,

        ART_ValidTo = 2891,
        ART_Volume = 5604,
        ART_WareHouseNo = 2790,
        ART_Weight = 1997,
    }
}

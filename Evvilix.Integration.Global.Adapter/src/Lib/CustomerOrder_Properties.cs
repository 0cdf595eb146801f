/*
 * Gives the customer order property codes readable names as an internal enum with the same layout
 * as the article property enum. Every member sets its value explicitly, members are sorted by name
 * rather than by number, and a cast to int yields the code. Related fields often sit in numeric
 * runs even where the alphabetical listing separates them. Others that read as a set, such as the
 * three address lines, are not contiguous.
 */
namespace Evvilix.Integration.Global.Lib
{
    /// <summary>
    /// As with any int-backed enum, 0 is not a member here. A cast from an int that matches no
    /// member still succeeds and yields an unnamed value, so a number read from outside needs an
    /// Enum.IsDefined check before use.
    /// </summary>
    internal enum CustomerOrder_Properties
    {
        // INFO : General
        COR_AcceptReplacementArticleYesNo = 6029,
        COR_AccountingRuleNo = 6108,
        COR_AgentNo = 5407,
        COR_AgreementOrderCusGroupNo = 6552,
        COR_AgreementOrderNo = 7571,
        COR_AgreementOrderTemplateNo = 6545,
        COR_AltPriceListNo = 6017,
        COR_AltPriceListYesNo = 6018,
        COR_AuthorizationCode = 6692,
        COR_BasisOfInvoiceMaked = 6345,
        COR_BaxNo = 6690,
        COR_BlockedYesNo = 5978,
        COR_BusinessNo = 2135,
        COR_CardCompanyCustomerNo = 7791,
        /// <summary>
        /// Card payment amounts and status form a run: CardReservedAmount 7786, CardExecutedAmount
        /// 7787 and CardPaymentStatus 7788.
        /// </summary>
        COR_CardExecutedAmount = 7787,
        COR_CardExpDate = 6696,
        COR_CardIssuerNo = 6695,
        COR_CardNo = 6693,
        COR_CardPaymentStatus = 7788,
        COR_CardReservedAmount = 7786,
        COR_CardTypeName = 7790,
        /// <summary>
        /// Percentage and amount pairs sit one apart, with the percentage first: CashDiscountPer
        /// 2160 and CashDiscount 2161, and InvoiceDiscountPer 2162 and InvoiceDiscount 2163.
        /// InvoiceIncreasePer 6141 and InvoiceIncrease 6144 are three apart, so no single offset
        /// holds across all pairs.
        /// </summary>
        COR_CashDiscount = 2161,
        COR_CashDiscountPer = 2160,
        COR_CashierTerminalTimeStamp = 6691,
        COR_CashierTermStan = 6694,
        COR_CashPaymentYesNo = 2149,
        COR_CashPointOfSaleNo = 6689,
        COR_ChainNo = 2572,
        COR_ChainPriceTypeHasPriorityYesNo = 7589,
        COR_ChartererCompanyNo = 4419,
        COR_CompanyNo = 2175,
        COR_ConfirmationBatchNo = 6219,
        COR_ContactNoDelivery = 2619,
        COR_ContactNoInvoice = 2133,
        COR_ContactNoListOfContents = 7837,
        COR_ContractNo = 3846,
        COR_ContraEntryNo = 2174,
        COR_CountryType = 7042,
        /// <summary>
        /// The audit fields here are CreatedBy 4991, Created 4992, LastUpdatedBy 4993 and
        /// LastUpdate 4994, while the article enum uses 4697 to 4699 and 4109 for the same names. A
        /// member of one enum cast into the other therefore lands on a different property.
        /// </summary>
        COR_Created = 4992,
        COR_CreatedBy = 4991,
        COR_CurrencyClause = 5546,
        COR_CurrencyNo = 2117,
        /// <summary>
        /// The second-currency fields form a run: ExchangePaidAmount 6104, ExchangePaidAmount2
        /// 6105, CurrencyNo2 6106 and ExchangeRate2 6107.
        /// </summary>
        COR_CurrencyNo2 = 6106,
        COR_CusRemainderOrderYesNo = 5747,
        COR_CustomerGrpNo = 2123,
        COR_CustomerName = 2140,
        COR_CustomerNo = 2137,
        COR_CustomerProfileNo = 2125,
        COR_CustomerPurchaseNo = 2900,
        COR_CustomerTypeNo = 6031,
        COR_DeliveredYesNo = 2152,
        COR_DeliveryAddress1 = 2158,
        COR_DeliveryAddress2 = 4049,
        COR_DeliveryAddress3 = 4050,
        COR_DeliveryAddressNo = 2899,
        COR_DeliveryCountryNo = 2136,
        COR_DeliveryCustomerName = 2680,
        COR_DeliveryDate = 2156,
        COR_DeliveryDateWeekNo = 4001,
        COR_DeliveryEANLocationNo = 6374,
        COR_DeliveryMethodsNo = 2130,
        COR_DeliveryMonthNo = 4110,
        COR_DeliveryOrderYesNo = 5629,
        COR_DeliveryPostCode = 2181,
        COR_DeliveryPostOffice = 2139,
        COR_DeliveryYearNo = 4111,
        COR_DepNo = 2122,
        COR_DescriptionOfPackages = 4420,
        COR_DiscountGrpCustNo = 2566,
        COR_DispatchDate = 3529,
        COR_DistributionFormulaNo = 6194,
        COR_DistrictNo = 2127,
        COR_DueDate = 2157,

        // INFO: EDI
        COR_EDIBuyerRefNo = 6963,
        COR_EDIMessageStatus = 7734,
        COR_EDIMessageStatusText = 7736,
        COR_EDIMessageStatusTime = 7735,
        COR_EDIOrderConfirmationStatus = 6960,
        COR_EDIProfileNo = 6371,
        COR_EDISellerRefNo = 6962,
        COR_EdiStatus = 6283,
        COR_EinvoiceYesNo = 6470,
        COR_EmployeeNo = 2131,
        COR_EU3PartYesNo = 7706,
        COR_ExchangeAmount = 2178,
        COR_ExchangeFreightCost = 6824,
        COR_ExchangeFreightCostDelivered = 6851,
        COR_ExchangeHandlingCharge = 2180,
        COR_ExchangeOrderPostage = 2179,
        COR_ExchangePaidAmount = 6104,
        COR_ExchangePaidAmount2 = 6105,
        /// <summary>
        /// The exchange amounts follow the rate in one run: ExchangeRate 2177, ExchangeAmount 2178,
        /// ExchangeOrderPostage 2179 and ExchangeHandlingCharge 2180.
        /// </summary>
        COR_ExchangeRate = 2177,
        COR_ExchangeRate2 = 6107,

        // INFO : Ekstra Gruplar
        COR_ExtraCostUnitIIINo = 4424,
        COR_ExtraCostUnitIINo = 4423,
        COR_ExtraCostUnitINo = 4422,
        COR_ExtraCostUnitIVNo = 4425,
        COR_ExtraName1 = 5622,
        COR_FactCustomerNo = 6050,
        COR_FactNo = 4084,
        COR_FollowUpDate = 3847,
        COR_FormProfileCustNo = 3013,

        COR_FreightCost = 6820,
        COR_FreightCostDelivered = 6850,
        COR_FreightCostPer = 2567,
        /// <summary>
        /// Like COR_VATRegNo 10010077, COR_TypeOfTransactionNo 10010083 and COR_TypeOfTransportNo
        /// 10010085, this code lies above ten million and still fits the int underlying type.
        /// </summary>
        COR_GAN = 10010075,
        COR_GLAccountRec = 2568,
        COR_HandlingCharge = 2165,

        COR_InterestNoteNo = 6298,
        COR_InvoiceAddress1 = 2141,
        COR_InvoiceAddress2 = 4047,
        COR_InvoiceAddress3 = 4048,
        COR_InvoiceAdressNo = 6217,
        COR_InvoiceCountryNo = 2182,
        COR_InvoiceDiscount = 2163,
        COR_InvoiceDiscountPer = 2162,
        COR_InvoiceEANLocationNo = 6379,
        COR_InvoiceFee = 2166,
        COR_InvoiceIncrease = 6144,
        COR_InvoiceIncreasePer = 6141,
        COR_InvoiceName1 = 5623,
        COR_InvoiceName2 = 5624,
        COR_InvoicePostCode = 2138,
        COR_InvoicePostOffice = 2142,
        COR_LanguageNo = 2128,

        COR_LastConfirmationDate = 2788,
        COR_LastInvoiceDate = 4002,
        COR_LastPackingDate = 2144,
        COR_LastPickingListNo = 6762,
        COR_LastRealDeliveryDate = 3455,
        COR_LastUpdate = 4994,
        COR_LastUpdatedBy = 4993,
        COR_LastUsedPriority = 6164,
        COR_LeadingOrderYesNo = 6296,
        COR_LineBasedTaxClassNo = 6540,
        COR_LoanExpiryDate = 3850,
        COR_LoanStartDate = 3849,
        COR_Location = 5886,
        COR_MakeBasisOfInvoiceYesNo = 6344,
        COR_NameContactNoDelivery = 2618,
        COR_NameContactNoInvoice = 2134,
        COR_NewDeliveryDate = 3526,
        COR_NoAutoAdditionsAndDiscountsYesNo = 7801,
        COR_NotBreakageYesNo = 5810,
        COR_NumberOfPackages = 2173,
        COR_OfferCanceledDate = 3848,
        COR_OfferExpiryDate = 3892,
        COR_OnlyCompleteDeliveryYesNo = 6736,
        COR_OrderConfirmationPrintedYesNo = 6328,
        COR_OrderCreatedBy = 5459,
        COR_OrderDate = 2155,
        COR_OrderDateWeekNo = 4000,
        COR_OrderMonthNo = 6807,
        COR_OrderName = 3374,
        COR_OrderNo = 2113,
        COR_OrderStatus = 2154,
        COR_OrderType = 2153,
        COR_OrderYearNo = 6808,
        COR_OurRef = 2132,
        COR_OurSupplNo = 4421,
        COR_PackingListBatchNo = 6221,
        COR_PackingListPrintedYesNo = 6334,
        COR_PackingRemainderOrderYesNo = 6136,
        COR_PackListNo = 6126,
        COR_Padd1 = 3914,
        COR_Padd2 = 3915,
        COR_PaidAmount = 6117,
        COR_PaidAmountCash = 6769,
        COR_PaymentTypeNo = 5396,
        COR_PickingListBatchNo = 6220,
        COR_PickingListPrintedYesNo = 6335,
        COR_PickingRemainderOrderYesNo = 6135,
        COR_Postage = 2164,
        COR_PriceCode = 2159,
        COR_PriceListNo = 4155,
        COR_PrintOrderConfirmationYesNo = 6327,
        COR_PrintPackingListYesNo = 6341,
        COR_PrintPickingListYesNo = 6340,
        COR_PrintProfileNo = 5928,
        COR_Priority = 4330,
        COR_ProbabalityForSalePer = 3845,
        COR_ProductNo = 2569,
        COR_ProjectNo = 2121,
        COR_PurchaseNo = 2176,
        COR_PurchaseValue = 6272,
        COR_QtyNotReturned = 7820,
        COR_QtySerialNotReturned = 7821,
        COR_ReasonNo = 4112,
        COR_ReferenceID = 3527,
        COR_RegistrationDate = 4051,
        COR_RemainderOrderYesNo = 3507,
        COR_ReturnOrderReduction = 5917,
        /// <summary>
        /// ReturnOrderReductionPer is 5915 and ReturnOrderReduction is 5917, two apart, unlike the
        /// discount pairs that sit one apart.
        /// </summary>
        COR_ReturnOrderReductionPer = 5915,
        COR_ReturnTypeNo = 5912,
        COR_ShipmentTypeNo = 2114,
        COR_ShoppingCartID = 7785,
        COR_SortName = 2616,
        COR_SumInterestNote = 6302,
        COR_SummaryInvoiceYesNo = 2148,
        COR_SumReminderFee = 6303,

        // KDV Metodu
        COR_TaxClassNo = 2118,
        COR_Telefax = 2570,
        COR_Telephone = 2571,
        COR_TermsOfDeliveryNo = 2129,
        COR_TermsOfPayCustNo = 2124,
        /// <summary>
        /// The order totals run from 2167 to 2172: amount, delivery, tax free, VAT, gross and
        /// weight. TotalFee 2150 and TotalDuty 2151 sit apart from them, and the delivered weight
        /// and volume totals lie at 5547, 5605 and 5606.
        /// </summary>
        COR_TotalAmount = 2167,
        COR_TotalDelivery = 2168,
        COR_TotalDuty = 2151,
        COR_TotalEvironmentDuty = 5458,
        COR_TotalFee = 2150,
        COR_TotalGross = 2171,
        COR_TotalSpecialDuty = 5457,
        COR_TotalTaxFree = 2169,
        COR_TotalVAT = 2170,
        COR_TotalVolume = 5605,
        COR_TotalVolumeDelivered = 5606,
        COR_TotalWeight = 2172,
        COR_TotalWeightDelivered = 5547,
        COR_TraceStatusNo = 4329,
        COR_TreatmentCode = 3528,
        COR_TypeOfChain = 2617,
        COR_TypeOfDueDate = 6199,
        COR_TypeOfInvoiceDate = 2143,

        // INFO : Picking / Packing / Invoice List
        COR_TypeOfPickingPackingList = 6596,
        COR_TypeOfTransactionNo = 10010083,
        COR_TypeOfTransportNo = 10010085,
        COR_UltimateCustomerNo = 7756,
        COR_UpdateStatus = 6146,
        COR_UpperAmountAltPriceList = 6019,
        COR_UtilityBits = 4249,
        /// <summary>
        /// VATCode 2119 and VATPer 2120 are adjacent, while the neighbouring names WareHouseNo 2126
        /// and WithdrawalAmount 6119 jump between ranges, as alphabetical order dictates.
        /// </summary>
        COR_VATCode = 2119,
        COR_VATPer = 2120,
        COR_VATRegNo = 10010077,
        COR_WareHouseNo = 2126,
        COR_WithdrawalAmount = 6119,
    }
}

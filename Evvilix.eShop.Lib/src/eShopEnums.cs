/*
 * Declares the shop's shared numeric vocabulary: credit check results, a save-changes event
 * delegate, field identifiers for web users, orders and order lines, order line kinds, order
 * states and error codes. Each field enum keeps its own numeric block (web users from 1300, orders
 * from 2300, order lines from 2500), so a bare field number also tells which entity it belongs to.
 * Several members are aliases that share a value with an earlier member. Aliases compare equal,
 * and turning such a value into text yields only one of its names. Stored or sent numbers depend
 * on these values, not on the order of declaration.
 */
using System;


using System.Security.Permissions;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// Result of a customer credit check.
    /// </summary>
    [Serializable]
    public enum CreditControlCodes
    {
        /// <summary>
        /// Unknown is 0, so a result that was never set reads as Unknown; Ok is 5 and None is 4, so
        /// a test for a passed check must name Ok rather than compare with zero.
        /// </summary>
        Unknown = 0,
        OnlyCreditCardAsPayment = 1,
        CreditLimitExceeded = 2,
        OrderNotAllowed = 3,
        None = 4,
        Ok = 5,
        /// <summary>
        /// These three aliases reuse the values 1, 2 and 3, so CreditCardRequired ==
        /// OnlyCreditCardAsPayment is true, and a switch that lists both names of one value will
        /// not compile.
        /// </summary>
        CreditCardRequired = OnlyCreditCardAsPayment,
        Warning = CreditLimitExceeded,
        OrderBlocked = OrderNotAllowed,
    }

    /// <summary>
    /// Handlers follow the standard sender-plus-arguments event signature, so any method of that
    /// shape can be attached to an event of this type.
    /// </summary>
    public delegate void SaveChangesEventHandler(Object sender, SaveChangesEventArgs e);

    /// <summary>
    /// Field identifiers for web users, numbered from 1300; the numbers are fixed values, so
    /// existing members keep their values.
    /// </summary>
    [Serializable]
    public enum WebUserFields
    {
        /// <summary>
        /// The core fields run without gaps from 1300 to 1351; Enum.GetValues returns members
        /// ordered by value, so this run comes first whatever the declaration order.
        /// </summary>
        WebuserNo = 1300,
        Name = 1301,
        Culture = 1302,
        IsDisabledYesNo = 1303,
        IsLockedYesNo = 1304,
        Password = 1305,
        RetypedPassword = 1306,
        LoginID = 1307,
        Design = 1308,
        UserGroups = 1309,
        ActorNo = 1310,
        InErpYesNo = 1311,
        ContactNo = 1312,
        CustomerNo = 1313,
        SupplierNo = 1314,
        EmployeeNo = 1315,
        Title = 1316,
        ParentWebuserNo = 1317,
        ParentActorNo = 1318,
        ParentCustomerNo = 1319,
        Address = 1320,
        Address1 = 1321,
        Address2 = 1322,
        Address3 = 1323,
        Address4 = 1324,
        Region = 1325,
        ZipCode = 1326,
        Place = 1327,
        Country = 1328,
        Phone = 1329,
        Fax = 1330,
        MobilePhone = 1331,
        EmailAddress = 1332,
        Homepage = 1333,
        CompanyNumber = 1334,
        NewContactProfile = 1335,
        CreatedByWebUser = 1336,
        UpdatedByWebUser = 1337,
        LastLoginDate = 1338,
        PositionDescription = 1339,
        ImportProfile = 1340,
        RunProfile = 1341,
        PurchaseLimit = 1342,
        AttestOrdersYesNo = 1343,
        AttestConfirmationYesNo = 1344,
        GuestModeYesNo = 1345,
        AttesterNo = 1346,
        AttesterName = 1347,
        AttesterEmail = 1348,
        AttestationLimit = 1349,
        RequireAttestation = 1350,
        CompanyName = 1351,
        /// <summary>
        /// These four aliases differ from their targets only in letter case and share their
        /// numbers, e.g. WebUserNo and WebuserNo are both 1300, so parsing either spelling gives
        /// the same field.
        /// </summary>
        WebUserNo = WebuserNo,
        LoginId = LoginID,
        ParentWebUserNo = ParentWebuserNo,
        HomePage = Homepage,
        /// <summary>
        /// Email (1380) is a separate field from EmailAddress (1332), as StateRegion is from Region
        /// and AttestOrders from AttestOrdersYesNo, so code that maps field numbers must handle
        /// each of these pairs on its own.
        /// </summary>
        Email = 1380,
        StateRegion = 1381,
        AddressType = 1382,
        AttestOrders = 1383,
        ForceUpdate = 1384,
        GuestWebUser = 1385,
        LockForErp = 1386,
        /// <summary>
        /// Although declared after the 1380 block, CompanyNo to DepartmentNumber take 1352 to 1358
        /// and continue the 1300 run; 1359 to 1379 belong to no member, so Enum.IsDefined is false
        /// for them.
        /// </summary>
        CompanyNo = 1352,
        OriginalWebUserNo = 1353,
        ContactUserYesNo = 1354,
        CustomerChainKey = 1355,
        CanMakePurchase = 1356,
        PayerNo = 1357,
        DepartmentNumber = 1358,
        /// <summary>
        /// WebUserKey opens a further block at 1400, followed by 1401 to 1406, and none of these
        /// reuse a value from the blocks above.
        /// </summary>
        WebUserKey = 1400,
        // fields the Klarna checkout plug-in (019) copies from a template user; no column holds them here
        BitFirmUser = 1401,
        IntAgreementNo = 1402,
        IntParentAgreementNo = 1403,
        IntCurrencyID = 1404,
        IntWebOwnerGrp = 1405,
        StrPaymentTerms = 1406,
    }

    [Serializable]
    public enum EvvilixOrderFields
    {
        /// <summary>
        /// Order fields run without gaps from 2300 to 2388, in declaration order.
        /// </summary>
        EvvilixOrderNo = 2300,
        OrderState = 2301,
        Created = 2302,
        WebUserNo = 2303,
        BuyerNote = 2304,
        InternalNote = 2305,
        LastUpdate = 2306,
        OurRef = 2307,
        DeliveryTerm = 2308,
        DeliveryMethod = 2309,
        BuyerAddress = 2310,
        DeliveryAddress = 2311,
        InvoiceAddress = 2312,
        Name = 2313,
        Address1 = 2314,
        Address2 = 2315,
        Address3 = 2316,
        Address4 = 2317,
        ZipCode = 2318,
        City = 2319,
        Region = 2320,
        Country = 2321,
        Phone = 2322,
        /// <summary>
        /// The name Email also exists in WebUserFields with the value 1380; the two enums are
        /// distinct types, so a field number must be read with the enum of its block.
        /// </summary>
        Email = 2323,
        DeliveryName = 2324,
        DeliveryAddressId = 2325,
        DeliveryAddress1 = 2326,
        DeliveryAddress2 = 2327,
        DeliveryAddress3 = 2328,
        DeliveryAddress4 = 2329,
        DeliveryZipCode = 2330,
        DeliveryCity = 2331,
        DeliveryRegion = 2332,
        DeliveryCountry = 2333,
        DeliveryCulture = 2334,
        DeliveryPhone = 2335,
        DeliveryEmail = 2336,
        InvoiceName = 2337,
        InvoiceAddressId = 2338,
        InvoiceAddress1 = 2339,
        InvoiceAddress2 = 2340,
        InvoiceAddress3 = 2341,
        InvoiceAddress4 = 2342,
        InvoiceZipCode = 2343,
        InvoiceCity = 2344,
        InvoiceRegion = 2345,
        InvoiceCountry = 2346,
        InvoiceCulture = 2347,
        InvoicePhone = 2348,
        InvoiceEmail = 2349,
        RequestedDeliveryDate = 2350,
        Label = 2351,
        Free1 = 2352,
        Free2 = 2353,
        Free3 = 2354,
        Free4 = 2355,
        YourRef = 2356,
        RefContact = 2357,
        Sorting = 2358,
        CreditCardType = 2359,
        CreditCardCustomerNo = 2360,
        CreditCardVisibleNo = 2361,
        CreditCardTransactionId = 2362,
        PaymentMethod = 2363,
        Freight = 2364,
        ErpOrderNo = 2365,
        ErpCustomerNo = 2366,
        ErpPaymentMethod = 2367,
        DeliveryTermHtmlList = 2368,
        DeliveryTermText = 2369,
        TotalGrossPrice = 2370,
        TotalPrice = 2371,
        TotalCustomerGrossPrice = 2372,
        TotalCustomerPrice = 2373,
        TotalAmount = 2374,
        TotalLines = 2375,
        CustomerDiscountPercent = 2376,
        TotalCustomerDiscount = 2377,
        TotalCustomerGrossDiscount = 2378,
        Currency = 2379,
        UserEmail = 2380,
        MoreValues = 2381,
        CreditControl = 2382,
        AttestationNote = 2383,
        RequireAttestation = 2384,
        CreditCardTransactionStatus = 2385,
        PaymentTerm = 2386,
        InvoiceCustomerNo = 2387,
        TotalVat = 2388,
        /// <summary>
        /// InvoiceId is 2480, outside the 2406 to 2452 run that follows it, so it sorts after
        /// LanguageCode (2461) when values are ordered; 2389 to 2405 and 2453 to 2459 are unused.
        /// </summary>
        InvoiceId = 2480,
        AmountReserved = 2406,
        AttestRequired = 2407,
        BuyerAddress1 = 2408,
        BuyerAddress2 = 2409,
        BuyerAddress3 = 2410,
        BuyerAddress4 = 2411,
        BuyerPlace = 2412,
        BuyerContactEmail = 2413,
        BuyerCountry = 2414,
        BuyerEmail = 2415,
        BuyerInfo = 2416,
        BuyerName = 2417,
        BuyerPhone = 2418,
        BuyerStateRegion = 2419,
        BuyerZipCode = 2420,
        CardHolderEmail = 2421,
        CompanyEmail = 2422,
        ContactEmail = 2423,
        ContactMobilephone = 2424,
        ContactName = 2425,
        ContactPhone = 2426,
        CurrentCustomerInvoiceType = 2427,
        CustomerName = 2428,
        DeliveryActorNo = 2429,
        DeliveryAddressNo = 2430,
        DeliveryAddressee = 2431,
        DeliveryDate = 2432,
        DeliveryId = 2433,
        DeliveryName2 = 2434,
        DeliveryName3 = 2435,
        InvoiceAddressee = 2436,
        LineCount = 2437,
        OrderName = 2438,
        OrderNameHeading = 2439,
        Orderstockstatus = 2440,
        PaymentTypeCode = 2441,
        RefActorNo = 2442,
        RefName = 2443,
        SellerInfo = 2444,
        TotalCustomerGrossVatAmount = 2445,
        TotalCustomerVatAmount = 2446,
        TotalGrossAmount = 2447,
        TotalNetAmount = 2448,
        TotalVatAmount = 2449,
        TransactionAmount = 2450,
        VatPercent = 2451,
        WebOrder = 2452,
        // order fields the Klarna checkout plug-in (019) writes; no column holds them here
        CorporateIDNo = 2460,
        LanguageCode = 2461,
    }

    [Serializable]
    public enum EvvilixOrderLineFields
    {
        /// <summary>
        /// Order line fields start at 2500; EvvilixOrderNo here is 2501, a different number from
        /// EvvilixOrderFields.EvvilixOrderNo (2300), although both carry the same name.
        /// </summary>
        EvvilixOrderLineNo = 2500,
        EvvilixOrderNo = 2501,
        Name = 2502,
        Unit = 2503,
        Price = 2504,
        GrossPrice = 2505,
        GrossWeight = 2506,
        Volume = 2507,
        CustomerPrice = 2508,
        CustomerGrossPrice = 2509,
        TotalLinePrice = 2510,
        TotalLineGrossPrice = 2511,
        TotalCustomerLinePrice = 2512,
        TotalCustomerLineGrossPrice = 2513,
        TotalLineVolume = 2514,
        TotalLineGrossWeight = 2515,
        Discount1 = 2516,
        Discount2 = 2517,
        Currency = 2518,
        Amount = 2519,
        UnitAmount = 2520,
        BuyerNote = 2521,
        InternalNote = 2522,
        ArticleNumber = 2523,
        ArticleAltNumber = 2524,
        ArticleAltName = 2525,
        vbusProdPrGr = 2526,
        vbusProdPrG2 = 2527,
        vbusProdPrG3 = 2528,
        BonusProductYesNo = 2529,
        FreightYesNo = 2530,
        MoreValues = 2531,
        ShowOnWeb = 2532,
        UnitNo = 2533,
        ArticleText = 2534,
        ArticleUserDefinedInfo1 = 2535,
        ArticleUserDefinedInfo2 = 2536,
        ConversionFactor = 2537,
        CurPriceEx = 2538,
        CustomerVatAmount = 2539,
        Description = 2540,
        Dimension = 2541,
        DimensionHeight = 2542,
        DimensionWidth = 2543,
        DiscountGroup = 2544,
        EvvilixOrderLine = 2545,
        EvvilixOrderLineProperty = 2546,
        EvvilixOrderLineRowNo = 2547,
        ItemNo = 2548,
        ItemType = 2549,
        LineCategory = 2550,
        ManufacturerNo = 2551,
        MovementSequenceNo = 2552,
        /// <summary>
        /// OrderText is 2554, so 2553 is skipped and no member has that value.
        /// </summary>
        OrderText = 2554,
        PickArticle = 2555,
        PriceCur = 2556,
        PriceGroup = 2557,
        PricingFactor = 2558,
        SalesPriceQuantity = 2559,
        SearchDescription = 2560,
        StackableOrder = 2561,
        UnitPerItem = 2562,
        UnitQuantity = 2563,
        VatAmount = 2564,
        /// <summary>
        /// ProductHandlingID jumps to 2570, which leaves 2565 to 2569 unused.
        /// </summary>
        ProductHandlingID = 2570,
    }

    /// <summary>
    /// Kind of an order line (field EvvilixOrderLineProperty): an article (item), an attendance, the freight line the
    /// shop adds for the chosen delivery method, or a freight line added for an article.
    /// </summary>
    [Serializable]
    public enum EvvilixOrderLinePropertyEnum
    {
        /// <summary>
        /// Item is 0, so a line whose property value was never set reads as an article line.
        /// </summary>
        Item = 0,
        Attendance = 1,
        Freight = 2,
        CustomFreight = 3,
    }

    /// <summary>
    /// Order life cycle states; the values are not contiguous, so loops over the range must not
    /// assume every number in it is a state.
    /// </summary>
    [Serializable]
    public enum EvvilixOrderState
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined           = 0,
        /// <summary>
        /// ShoppingCart.
        /// </summary>
        ShoppingCart        = 1,
        /// <summary>
        /// Waiting for approval.
        /// </summary>
        ForApproval         = 2,
        /// <summary>
        /// Not approved.
        /// </summary>
        NotApproved         = 3,
        /// <summary>
        /// Approved.
        /// </summary>
        Approved            = 4,
        /// <summary>
        /// Sent.
        /// </summary>
        Sent                = 5,
        /// <summary>
        /// Confirmed.
        /// </summary>
        Confirmed           = 6,
        /// <summary>
        /// SharedForContacts.
        /// </summary>
        SharedForContacts  = 7,
        /// <summary>
        /// PurchaseList.
        /// </summary>
        PurchaseList        = 10,
        /// <summary>
        /// Waiting for attestation.
        /// </summary>
        AttestPending        = 15,
        /// <summary>
        /// Attestation rejected.
        /// </summary>
        AttestRejected          = 16,
        /// <summary>
        /// None shares 0 with Undefined and Order shares 5 with Sent, so an order in state Sent
        /// also equals Order.
        /// </summary>
        None = Undefined,
        Order = Sent,
        /// <summary>
        /// Quotation is the only member of this group with a value of its own. Its value 11 lies
        /// between PurchaseList (10) and AttestPending (15), and 8, 9, 12, 13 and 14 are still not
        /// states.
        /// </summary>
        Quotation = 11,
        /// <summary>
        /// PendingAttest and AttestDenied alias 15 and 16, so either spelling of the attestation
        /// states compares equal.
        /// </summary>
        PendingAttest = AttestPending,
        AttestDenied = AttestRejected,
    }

    /// <summary>
    /// Error codes are negative so that they do not clash with positive results; 0 means success.
    /// </summary>
    public enum eShopErrorCode
    {
        /// <summary>
        /// None is 0, and every other distinct code is negative, e.g. -9003 is AccessDenied, so a
        /// negative value marks a failure.
        /// </summary>
        None = 0,

        /// <summary>
        /// The first block, -9001 to -9006, covers missing request bodies, access, and read, write
        /// or delete failures.
        /// </summary>
        MissingBody = -9001,
        MissingBodyProperty = -9002,
        AccessDenied = -9003,
        WriteError = -9004,
        ReadError = -9005,
        DeleteError = -9006,

        /// <summary>
        /// From -9010 the codes step down by 10 to -9180, with InvalidMailAddress at -9085 between
        /// InvalidLoginId and DatabaseError.
        /// </summary>
        InvalidSessionId = -9010,
        NoDatabaseConnection = -9020,
        InvalidTableName = -9030,
        InvalidColumnName = -9040,
        NotUnique = -9050,
        NotImplemented = -9060,
        InvalidPassword = -9070,
        InvalidLoginId = -9080,
        InvalidMailAddress = -9085,
        DatabaseError = -9090,
        Exists = -9100,
        NotLoggedOn = -9110,
        NoConfiguration = -9120,
        NotExists = -9130,
        NoLicense = -9140,
        InvalidLicense = -9150,
        LicenseTransactionError = -9160,
        LicenseTransactionExceeded = -9170,
        NoResponse = -9180,


        /// <summary>
        /// GeneralError at -9500 is a catch-all code with its own value, separate from Failure at
        /// -9600.
        /// </summary>
        GeneralError = -9500,

        /// <summary>
        /// The aliases add no new values: OK and Success are 0, and each alias below maps onto a
        /// code above. For example, MissingParameter and MissingRequiredValue are both -9002, so
        /// the two cannot be told apart once set.
        /// </summary>
        OK = None,
        Success = None,
        MissingParameter = MissingBodyProperty,
        MissingRequiredValue = MissingBodyProperty,
        InvalidBody = MissingBody,
        InvalidEShopInstance = NoDatabaseConnection,
        InvalidEShopConfiguration = NoConfiguration,
        NoConfigurationType = NoConfiguration,
        NoWebUserMatch = NotExists,
        NameAlreadyInUse = Exists,
        LicenseFileNotFound = NoLicense,
        LicenseFormatError = InvalidLicense,
        /// <summary>
        /// LicenseExpiredEShopClosed equals InvalidLicense (-9150) while LicenseExpired is -9631,
        /// so a test for an expired license must check both values.
        /// </summary>
        LicenseExpiredEShopClosed = InvalidLicense,
        TransactionInfoFormatError = LicenseTransactionError,
        TransactionLimitExceeded = LicenseTransactionExceeded,

        /// <summary>
        /// This block counts down by one from -9600 to -9623 and resumes at -9630; -9624 to -9629
        /// belong to no member.
        /// </summary>
        Failure = -9600,
        LoadFailure = -9601,
        SaveFailure = -9602,
        SavingError = -9603,
        FileSaveFailed = -9604,
        UpdateFailed = -9605,
        UpgradeFailed = -9606,
        CreateEshopNotPerformed = -9607,
        SystemConfigurationMissing = -9608,
        InvalidParameter = -9609,
        IllegalParameter = -9610,
        UnexpectedResult = -9611,
        DataNotFound = -9612,
        DataNotAvailable = -9613,
        NoRows = -9614,
        NoDBTableDef = -9615,
        NoSuchValueInType = -9616,
        UnableToPopulateBrowseDataTable = -9617,
        CanOnlyUpdateOwnRows = -9618,
        InvalidUserName = -9619,
        MissingCredentials = -9620,
        CreditControlFailed = -9621,
        GetCreditInfoServiceTimeout = -9622,
        UnknownErrorInSFolderSync = -9623,
        LicenseDisabled = -9630,
        LicenseExpired = -9631,
        LicenseModuleNotFound = -9632,
        GeneralLicenseError = -9633,
        GeneralUpdateLicenseError = -9634,
    }
}

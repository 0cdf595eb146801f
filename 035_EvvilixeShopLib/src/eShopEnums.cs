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
        Unknown = 0,
        OnlyCreditCardAsPayment = 1,
        CreditLimitExceeded = 2,
        OrderNotAllowed = 3,
        None = 4
    }

    public delegate void SaveChangesEventHandler(Object sender, SaveChangesEventArgs e);

    /// <summary>
    /// Field identifiers for web users, numbered from 1300; the numbers are fixed values, so
    /// existing members keep their values.
    /// </summary>
    [Serializable]
    public enum WebUserFields
    {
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
    }

    [Serializable]
    public enum EvvilixOrderFields
    {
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
    }

    [Serializable]
    public enum EvvilixOrderLineFields
    {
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
    }

    /// <summary>
    /// Error codes are negative so that they do not clash with positive results; 0 means success.
    /// </summary>
    public enum eShopErrorCode
    {
        None = 0,

        MissingBody = -9001,
        MissingBodyProperty = -9002,
        AccessDenied = -9003,
        WriteError = -9004,
        ReadError = -9005,
        DeleteError = -9006,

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


        GeneralError = -9500
    }
}

/*
 * Numeric code sets for the web layer: error codes, and field identifiers for quick orders,
 * shopping carts, orders and order lines. Each field enum gives its first member a base (1600,
 * 1100, 6000, 7000) and numbers every later member one higher in declaration order, so the ranges
 * here stay apart and a member's value depends on its position. Inserting or removing a member
 * anywhere but at the end shifts every value after it, which changes what any persisted number
 * refers to. The compiler does not check the trailing number comments.
 */
using System;
using System.Runtime.InteropServices;
using Evvilix.eShop.Lib.Configuration;
namespace Evvilix.eShop.Web.Base
{
    /// <summary>
    /// Error codes exposed to COM. None is 0, the default of an unset value, and the other codes
    /// fall into two numbered blocks.
    /// </summary>
    [ComVisible(true)]
    public enum WebErrorCodes
    {
        None,
        /// <summary>
        /// General is pinned at 1, so ComponentWrite through NoResponse run from 2 to 7.
        /// </summary>
        General = 1,
        ComponentWrite,
        AddFailure,
        LoginFailed,
        InvalidData,
        InvalidQuery,
        NoResponse,

        /// <summary>
        /// Pinned at 20, which leaves 8 to 19 unused; MissingPaymentObject is 21, TransactionFailed
        /// 22 and NoSuchEmail 23.
        /// </summary>
        MissingPaymentMethod = 20,
        MissingPaymentObject,
        TransactionFailed,

        /// <summary>
        /// Forgotten password: no user has the e-mail address, or the server answered with another error.
        /// </summary>
        NoSuchEmail,
        /// <summary>
        /// MessageQueueError is 24, so a code added after it would get 25.
        /// </summary>
        MessageQueueError
    }

    /// <summary>
    /// Quick-order field codes, counted up from QuickOrderNo at 1600.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    public enum QuickOrderFields
    {
        QuickOrderNo            = 1600,
        Name, 	                //  = 1601;        
        Artno, 	                // = 1602;        
        Amount, 	            // = 1603;        
        Price, 	                // = 1604;        
        GrossPrice, 	        // = 1605;        
        CustomerPrice, 	        // = 1606;        
        CustomerGrossPrice, 	// = 1607;        
        RowError, 	            // = 1608;        
        AvailableInStock, 	    // = 1609;        
        PhysicalInStock, 	    // = 1610;        
        ZipCode, 	            // = 1611;        
        BuyerNote, 	            // = 1612;        
        IsBonusYesNo, 	        // = 1613;        
        /// <summary>
        /// From here on the members have no number comment: DeleteButton is 1614, AddQuantity 1615,
        /// CustomerPriceIncludingTax 1616, LineNo 1617 and PriceIncludingTax 1618.
        /// </summary>
        DeleteButton,           
        AddQuantity,
        CustomerPriceIncludingTax,
        LineNo,
        PriceIncludingTax,
    }

    /// <summary>
    /// Shopping cart field codes counted up from 1100. The blank line after AvailableInStock holds
    /// no member, so PhysicalInStock is 1102.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    public enum ShoppingCartFields
    {
        /// <summary>
        /// Gets the line number of the shopping cart, not to be confused with the item number.
        /// For sorting purposes only.
        /// </summary>
        ShoppingCartNo          = 1100, // 1100
        AvailableInStock, 	    // 1101
		
        PhysicalInStock, 	    //1102
        AltName, 	            // 1103
        AltNumber, 	            // 1104
        Amount, 	            // 1105
        BonusProductYesNo, 	    // 1106
        BuyerNote, 	            // 1107
        Currency, 	            // 1108
        CustomerDiscountPercent,// 1109
        CustomerGrossPrice, 	// 1110
        CustomerPrice, 	        // 1111
        Discount1, 	            // 1112
        Discount2, 	            // 1113
        GrossPrice, 	        // 1114
        Label, 	                // 1115
        Name, 	                // 1116
        Number, 	            // 1117
        Price, 	                // 1118
        ReadOnly, 	            // 1119
        Shared, 	            //1120            
        TotalAmount, 	        // 1121
        TotalCustomerDiscount, 	    // 1122    
        TotalCustomerGrossDiscount, 	//1123    
        TotalCustomerGrossPrice, 	//1124    
        TotalCustomerLineGrossPrice, 	//1125    
        TotalCustomerLinePrice, 	//1126    
        TotalCustomerPrice, 	//1127    
        TotalGrossPrice, 	//1128    
        TotalLineGrossPrice, 	//1129        
        TotalLinePrice, 	//1130    
        TotalLines, 	//1131    
        TotalPrice, 	//1132        
        UnitAmount, 	//1133        
        UnitText, 	//1134        
        vbusProdPrG3, 	//1135    
        EvvilixOrderLineNo, 	//1136        
        EvvilixOrderNo, 	//1137        
        GrossWeight, 	//1138        
        TotalGrossWeight, 	//1139    
        TotalLineGrossWeight, 	//1140        
        Volume, 	//1141        
        TotalVolume, 	//1142    
        TotalLineVolume, 	//1143        
        OrderState, 	//1144
        AddToCartButton, //1145
        DeleteFromCartButton,	// 1146
        RequireAttestation,	// 1147
        TotalVat, // 1148
        ArticleNumber, // 1149
        ShowOnWeb, // 1150
        FreightYesNo, // 1151
        StockInChanges, // 1152
        UnitNo, // 1153,
        /// <summary>
        /// The members without comments continue the count: CartOrderstockstatus is 1154 and
        /// UnitWeight, the last, is 1176.
        /// </summary>
        CartOrderstockstatus,
        CartRequireTermCondition,
        CustomerUnitGrossPrice,
        CustomerUnitPrice,
        Description,
        Dimension,
        DimensionHeight,
        DimensionWidth,
        EvvilixOrderLine,
        IsAttestCart,
        IsProtected,
        LastSaveNo,
        Loaded,
        ManufacturerNo,
        PackageAmount,
        PickArticle,
        PurchaseName,
        SearchDescription,
        StackableOrder,
        TotalDiscount,
        TotalGrossDiscount,
        UnitQuantity,
        UnitWeight,
    }


    /// <summary>
    /// Order field codes from 6000; ContactNo, at 6089, is the last member with a number comment.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    public enum OrderFields
    {
        OrderNumber = 6000, // 6000
        OrderDate, 	//6001  
        TotalPrice, 	//6002  
        TotalGrossPrice, 	//6003  
        TotalVatAmount, 	//6004  
        Currency, 	//6005  
        TotalDiscount, 	//6006  
        OrderType,	//6007  
        TransactionType, 	//6008  
        CustomerNumber, 	//6009  
        CustomerName, 	//6010  
        CustomerAddress1, 	//6011  
        CustomerAddress2, 	//6012  
        CustomerAddress3, 	//6013  
        CustomerAddress4, 	//6014  
        CustomerZipCode, 	//6015  
        CustomerCity, 	//6016  
        CustomerCountry, 	//6017  
        CustomerPhone, 	//6018  
        CustomerEmailAddress, 	//6019  
        CustomerFax, 	//6020  
        DeliveryName, 	//6021  
        DeliveryAddress1, 	//6022  
        DeliveryAddress2, 	//6023  
        DeliveryAddress3, 	//6024  
        DeliveryAddress4, 	//6025  
        DeliveryZipCode, 	//6026  
        DeliveryCity, 	//6027  
        DeliveryCountry, 	//6028  
        DeliveryPhone, 	//6029  
        DeliveryEmailAddress, 	//6030  
        DeliveryFax, 	//6031  
        InvoiceName, 	//6032  
        InvoiceAddress1, 	//6033  
        InvoiceAddress2, 	//6034  
        InvoiceAddress3, 	//6035  
        InvoiceAddress4, 	//6036  
        InvoiceZipCode, 	//6037  
        InvoiceCity, 	//6038  
        InvoiceCountry, 	//6039  
        InvoicePhone, 	//6040  
        InvoiceEmailAddress, 	//6041  
        InvoiceFax, 	//6042  
        YourRef, 	//6043  
        OurRef, 	//6044  
        PaymentMethod, 	//6045  
        PaymentTerm, 	//6046  
        DeliveryMethod, 	//6047  
        DeliveryTerm, 	//6048  
        DeliveryDate, 	//6049  
        RequestedDeliveryDate, 	//6050  
        ConfirmedDeliveryDate, 	//6051  
        ShipmentDate, 	//6052  
        PostageCost, 	//6053  
        BasePostageCost, 	//6054  
        PostageCostExVAT, 	//6055  
        VATCode, 	//6056  
        InvoiceNumber, 	//6057  
        InvoiceDate, 	//6058  
        EvvilixOrderNumber, 	//6059  
        Department, 	//6060  
        Project, 	//6061  
        Status, 	//6062  
        Statusname, 	//6063  
        TotalGrossWeight, 	//6064  
        TotalNetWeight, 	//6065 
        TotalVolume, 	//6066  
        Tare, 	//6067  
        DueDate, 	//6068  
        StockLocation, 	//6069 
        TaxNumber, 	//6070  
        TotalDuty, 	//6071  
        TotalTaxFree, 	//6072  
        TotalNumberOfPackages, 	//6073  
        InvoiceFee, 	//6074  
        InvoiceAmount, 	//6075  
        InvoiceAmountRemaining, 	//6076  
        HandlingCharge, 	//6077  
        ShipmentRef, 	//6078  
        FactoringRef, 	//6079  
        PackageRef, 	//6080  
        RequisitionRef, 	//6081  
        OfferRef, 	//6082  
        SellerPerson, 	//6083  
        BuyerPerson, 	//6084  
        DeliveryTermText, 	//6085  
        DeliveryMethodText, 	//6086  
        PaymentTermText, 	//6087  
        PaymentMethodText,	//6088
        ContactNo, // 6089,
        /// <summary>
        /// AcceptReplacementArticleYesNo is 6090 and TermsOfPayment, the last, is 6107. CustomerNo
        /// (6098) and CustomerNumber (6009) are separate codes, as are OrderStatus (6103) and
        /// Status (6062).
        /// </summary>
        AcceptReplacementArticleYesNo,
        BuyerNote,
        CardCompanyCustomerNo,
        CardNo,
        CardReservedAmount,
        CardTransactionId,
        CardTypeName,
        ContactNoInvoice,
        CustomerNo,
        EinvoiceYesNo,
        FreightCostPer,
        NameContactNoInvoice,
        NoAutoAdditionsAndDiscountsYesNo,
        OrderStatus,
        PaymentTypeNo,
        ShoppingCartID,
        SummaryInvoiceYesNo,
        TermsOfPayment,
    }

    /// <summary>
    /// Order line field codes from 7000. Only ArticleAmount and YourRef carry number comments, so
    /// the rest count by position: ArticleNumber is 7004 and LineNumber 7017.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    public enum OrderLineFields
    {
        ArticleAmount = 7000, // 7000
        ArticlePrice, 	
        ArticleGrossPrice, 	
        ArticleName, 	
        ArticleNumber, 	
        BuyerNote, 	
        ConfirmedDeliveryDate, 	
        Currency, 	
        Delivered, 	
        DeliveryDate, 	
        DeliveryMethod, 	
        DeliveryTerm, 	
        DiscountPrc1, 	
        DiscountPrc2, 	
        DiscountPrc3, 	
        InvoiceAmount, 	
        InvoiceRef, 	
        LineNumber, 	
        NumberOfPackages, 	
        OrderDate, 	
        OrderNumber, 	
        Remainder, 	
        SellerNote, 	
        ShipmentDate, 	
        Status, 	
        StockLocation, 	
        TotalDiscount1, 	
        TotalDiscount2, 	
        TotalDiscount3, 	
        TotalLinePrice, 	
        TotalLineGrossPrice, 	
        TotalLineVatAmount, 	
        TotalGrossWeight, 	
        TotalNetWeight, 	
        TotalTare, 	
        TotalVolume, 	
        UnitQuantity, 	
        UnitText, 	
        VatPercent, 	
        VatAmount, 	
        Volume, 	
        YourRef, //7041        ,
        /// <summary>
        /// ArticleNo (7042) and Price (7043) are separate codes from ArticleNumber (7004) and
        /// ArticlePrice (7001).
        /// </summary>
        ArticleNo,
        Price,
    }
}

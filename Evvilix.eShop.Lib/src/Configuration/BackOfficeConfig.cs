using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Serialization;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Lib.Configuration
{
    [Serializable]
    [ComVisible(true)]
    public enum PriceCalculationMethod
    {
        Standard = 0,
        /// <summary>
        /// Accurate is an alias of Standard with the same value 0, so the two cannot be told apart
        /// at runtime.
        /// </summary>
        Accurate = Standard,
        Fast = 1,
        Fastest = 2,
        Gross = 3,
        TotalClassDiscount = 4,
        /// <summary>
        /// The ERP computes the price itself (the Business adapter asks the ERP's UtilityService when a ServiceUrl is given).
        /// </summary>
        Internal = 5,
        /// <summary>
        /// The Global ERP computes the price: through its article component, or its price lookup component from build 750.
        /// </summary>
        Price = 6,
        Price750 = 7,
    }


    [Serializable]
    [ComVisible(true)]
    public enum ErpClientType
    {
        GalbemexBusiness = 0,
        Other = 1,
        GalbemexGlobal = 2,
        // ERP client types the plug-ins (012 CreditSafe, 019 Klarna checkout) test for; no adapter here serves them
        IQN = 10,
        Axapta = 11,
        Dynsaft4 = 12,
        Crm4 = 13,
        Winner = 14,
    }

    /// <summary>
    /// Flags enum, so VB and VG can be combined as 3, with Default as none.
    /// </summary>
    [Serializable]
    [Flags]
    [ComVisible(true)]
    public enum AttributeCategory
    {
        Default = 0,
        VB = 1,
        VG = 2,
    }

    [Serializable]
    [ComVisible(true)]
    public enum AttributeType
    {
        String = 0,
        Boolean = 1,
        Integer = 2,
        Double = 3,
        DateTime = 4,
    }

    [Serializable]
    [ComVisible(true)]
    public enum ProductGroupLevel
    {
        None = 0,
        MainGroup = 1,
        IntermediateGroup = 2,
        SubGroup = 3,
        MainGroups = MainGroup,
        IntermediateGroups = IntermediateGroup,
        Intermediate = IntermediateGroup,
        SubGroups = SubGroup,
        Sub = SubGroup,
    }

    /// <summary>
    /// Flags enum; Enabled is tested separately from the other bits, which can be combined with it.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [Flags]
    public enum CreditControl
    {
        Default = 0,
        Enabled = 1,
        OnlyCreditCardAsPayment = 2,
        BlockedCustomersToErp = 4,
        OnlyAllowAtCreditCarded = OnlyCreditCardAsPayment,
        CustomerCreditOverrided = 8,
        SELF_REGISTRATION = 16
    }

    [Serializable]
    [ComVisible(true)]
    public enum FormatType
    {
        General = 0,
        Number = 1,
        Money = 2,
        DefaultDate = 3,
        FullDate = 4,
        EmptyForZero = 5,
    }

    /// <summary>
    /// Flags enum whose values are powers of two so decorations can be combined.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Overline = 2,
        LineThrough = 4,
        Blink = 8
    }

    [Serializable]
    [ComVisible(true)]
    public enum TextStyle
    {
        None = 0,
        Normal = 1,
        Italic = 2,
        Oblique = 3,
    }

    [Serializable]
    [ComVisible(true)]
    public enum TextAlignment
    {
        None = 0,
        Left = 1,
        Center = 2,
        Right = 3,
        Justify = 4,
    }

    [Serializable]
    [ComVisible(true)]
    public enum VerticalAlignment
    {
        None = 0,
        Auto = 1,
        Baseline = 2,
        Sub = 3,
        Super = 4,
        Top = 5,
        TextTop = 6,
        Middle = 7,
        Bottom = 8,
        TextBottom = 9,
    }

    [Serializable]
    [ComVisible(true)]
    public enum ImplementationType
    {
        None = 0,
        HTX = 1,
        ASCX = 2,
        HTML = 3,
        ASPX = 4,
        HtmlModule = HTX,
    }

    [Serializable]
    [ComVisible(true)]
    public enum ShowElementType
    {
        Product = 0,
        ImageText = 1,
    }

    [Serializable]
    [ComVisible(true)]
    public enum LinkType
    {
        Undefined = 0,
        /// <summary>
        /// Open document
        /// </summary>
        Document = 1,
        /// <summary>
        /// Show document part
        /// </summary>
        DocumentContent=2,
        /// <summary>
        /// Show Document groups
        /// </summary>
        DocumentGroup = 3,
        /// <summary>
        /// Goto page
        /// </summary>
        Page = 4,
        /// <summary>
        /// Go to http location
        /// </summary>
        Url = 5,
        /// <summary>
        /// Special function
        /// </summary>
        Function = 6,
        /// <summary>
        /// Open wizard
        /// </summary>
        Wizard = 7,
        /// <summary>
        /// Open product
        /// </summary>
        Product = 8,
        /// <summary>
        /// Open product group
        /// </summary>
        ProductGroup = 9,
        Multimedia = 10
    }

    [Serializable]
    public enum LogonIdType
    {
        /// <summary>
        /// Members after Undefined take implicit values 1, 2 and 3, so reordering them changes what
        /// stored numbers mean.
        /// </summary>
        Undefined = 0,
        GenerateLogonId,
        UseEmail,
        UseCustomerNo

    }

    [Serializable]
    public enum PasswordType
    {
        /// <summary>
        /// Members after Undefined take implicit values 1, 2 and 3, so reordering them changes what
        /// stored numbers mean.
        /// </summary>
        Undefined = 0,
        GeneratePassword,
        UseErpPassword,
        BlankPassword
    }
}

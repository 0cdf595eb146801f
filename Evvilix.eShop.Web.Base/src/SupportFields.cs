/*
 * Declares the numeric codes for site and session support settings. The codes are counted
 * implicitly from 800 through 845, so each member's position fixes its value.
 */
using System;
using System.Runtime.InteropServices;
using Evvilix.eShop.Lib.Configuration;
namespace Evvilix.eShop.Web.Base
{
    
    /// <summary>
    /// COM visibility publishes these numeric values, so existing members must keep their
    /// positions.
    /// </summary>
    [ComVisible(true)]
    [Serializable]
    public enum SupportFields
    {
        /// <summary>
        /// Members after this one count up implicitly from 800, so ErpFilePath is 809 and HomePage
        /// 810.
        /// </summary>
        ArticleScript = 800,
        ServerVersion,
        WebVersion,
        StyleSheet,
        StyleSheetLink,
        InternalDataClass,
        InternalDirectDataMapping,
        Filter,
        ClientType,
        ErpFilePath,

        /// <summary>
        /// The compiler does not check the trailing comments from here to RawUrl. They match the
        /// implicit values 810 to 825 only while nothing is inserted above.
        /// </summary>
        HomePage,       // 810		,
        CreditCardEnabled,	// 811	,
        UseErpProductGroup,	// 812	,
        ShowWindowEnabled,	// 813	,
        ApplicationPath,	// 814	,
        ShowWindowRows,	// 815	,
        ShowWindowColumns,	// 816	,
        IntermediateGroupAdd, //817
        SubGroupAdd,	//818
        CurrentCulture,	//819,
        CurrentCultureName,	//820,
        CurrentCulturePhoneCode, //821
        DirectOrder,	//822,
        IsGuestUser,	//823,
        OpenWebshop,	//824,
        RawUrl, // 825
        /// <summary>
        /// Implicitly 826; adding members above this line renumbers it.
        /// </summary>
        Guid,	//826,
        /// <summary>
        /// BodyStyles starts the run from 827 to WebServerVersion = 845. Similar names are separate
        /// codes, such as IsGuest 832 and IsGuestUser 823.
        /// </summary>
        BodyStyles,
        EnglishName,
        FusionServerVersion,
        GuestOrder,
        GuestOrderDirectOrder,
        IsGuest,
        LanguageCode,
        LinkRel,
        ProductGroupIntermediateGroupAdd,
        ProductGroupSubGroupAdd,
        RandomGuid,
        ShowWindowConfigurationColumns,
        ShowWindowConfigurationEnabled,
        ShowWindowConfigurationRows,
        UseErpProductGroupLogic,
        UserCulture,
        WebServerFilePath,
        WebServerPath,
        WebServerVersion,
    }
}

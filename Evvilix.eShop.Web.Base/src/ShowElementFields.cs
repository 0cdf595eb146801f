/*
 * Declares the numeric field codes for show elements as one block from 4800 to 4848. Every value
 * comes from member order after Name, so inserting or reordering members renumbers all later
 * codes.
 */
using System;
using System.Runtime.InteropServices;
namespace Evvilix.eShop.Web.Base
{
    
    [Serializable]
    public enum ShowElementFields
    {
        /// <summary>
        /// Codes count up implicitly from 4800, so ErpImageFile is 4830.
        /// </summary>
        Name = 4800,
        Guid,
        ElementType,
        Title,
        LinkUrl,
        LinkType,
        LinkTarget,
        Heading,
        Description,
        Image,
        ShowInArea,
        ShowInCategory,
        FromDate,
        ToDate,
        ErpArticleName,
        ErpArticleNumber,
        ErpCurrency,
        ErpPrice,
        ErpGrossPrice,
        ErpCustomerPrice,
        ErpCustomerGrossPrice,
        ErpAvailableInStock,
        ErpPhysicalInStock,
        AddToCart,
        Quantity,
        /// <summary>
        /// IsFirstOnRow and IsLastOnRow are 4825 and 4826.
        /// </summary>
        IsFirstOnRow,
        IsLastOnRow,
        UseErpImage,
        UseErpDescription,
        ErpDescriptionFile,
        ErpImageFile,
        /// <summary>
        /// Area starts a second run at 4831 that ends at ShowElementName = 4848. Similar names
        /// still carry distinct codes, such as Price 4846 and ErpPrice 4817.
        /// </summary>
        Area,
        ArticleName,
        ArticleNumber,
        AtEndOfRow,
        AtStartOfRow,
        AvailableStock,
        Currency,
        CustomerGrossPrice,
        CustomerPrice,
        FileGuid,
        GrossPrice,
        LinkValue,
        NoteFile,
        PhysicalStock,
        PictureFile,
        Price,
        ShowElementGuid,
        ShowElementName,
    }

}

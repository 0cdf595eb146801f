/*
 * Product group field codes, numbered one by one from 700, so each member's value depends on its
 * position.
 */
using System;
using System.Runtime.InteropServices;
namespace Evvilix.eShop.Web.Base
{
    
    [Serializable]
    [ComVisible(true)]
    public enum ProductGroupFields
    {
        Number = 700,
        Text,
        IconImageID,
        UseStandardIcon,
        GroupImageID,
        Name,
        DisplayNameTextId,
        ParentNumber,
        ParentName,
        SortOrder,
        ChildCount,
        Level,
        GlobalLevel,
        Guid,
        GroupImageFile,
        MemoFile,
        IsLastOnLevel,
        CurrentNode,
        /// <summary>
        /// GroupImageId (718) and IconImageId (720) differ only in case from GroupImageID (704) and
        /// IconImageID (702), so a case-insensitive name lookup cannot tell them apart.
        /// </summary>
        GroupImageId,
        HasStandardIcon,
        IconImageId,
        IsRoot,
        Memo,
    }
}

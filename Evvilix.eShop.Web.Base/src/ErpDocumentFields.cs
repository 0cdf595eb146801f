/*
 * ERP document fields numbered from 1800 in member order, ending with SortOrder at 1810.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ErpDocumentFields Enum
	[Serializable]
	public enum ErpDocumentFields
    {
        Number = 1800,
        Name,
        Description,
        DocumentGroup,
        Created,
        LastUpdate,
        Version,
        FileName,
        Path,
        ProductNo,
        SortOrder,
    }
    #endregion
    #endregion
    
}

/*
 * Numbers the fields of an article discount: ProductNo is 4400 and each later member adds one, up
 * to Currency at 4410.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ArticleDiscountFields Enum
	[Serializable]
	public enum ArticleDiscountFields
	{
		ProductNo = 4400,
		CustomerNo,
		SalePrice,
		CustomerPrice,
		SaleGrossPrice,
		CustomerGrossPrice,
		FromDate,
		ToDate,
		Quantity,
		VatPercent,
		Currency,
	}
	#endregion
	#endregion
}

/*
 * Numeric ids for freight fields, COM-visible, from 4300 to 4316.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region FreightFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum FreightFields
	{
        /// <summary>
        /// Values are set explicitly from 4300.
        /// </summary>
        Name = 4300,
        WeightFrom = 4301,
		WeightTo = 4302,
		Weight = 4303,
		PriceExVat = 4304,
		PriceIncVat = 4305,
		UserGroup = 4306,
		ProductNo = 4307,
		Title = 4308,
		CustomerPriceExVat = 4309,
		CustomerPriceIncVat = 4310,
		ShippingMethod = 4311,
		SortOrder = 4312,
        /// <summary>
        /// The members from here have no explicit value and follow SortOrder: ArticleNo is 4313 and
        /// FreightName 4316.
        /// </summary>
        ArticleNo,
        CustomerGrossPrice,
        CustomerPrice,
        FreightName,
	}
	#endregion
	#endregion
}

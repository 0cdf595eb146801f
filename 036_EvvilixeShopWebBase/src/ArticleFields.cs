using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ArticleFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum ArticleFields
	{
		/// <summary>
		/// Each member after Number takes the next value from 4000, so inserting or reordering
		/// members changes every later value.
		/// </summary>
		Number = 4000,
		AddonProducts,
		Addtocartbutton,
		Addtocartitems,
		AltName,
		AltNumber,
		Amount,
		AvailableInStock,
		Currency,
		CustomerGrossPrice,
		CustomerPrice,
		DeliveryTime,
		Discount1,
		Discount2,
		EANNo,
		EUGoodsStatisticsNo,
		Freight,
		GrossPrice,
		GrossWeight,
		GroupLevel,
		GroupNumber,
		Height,
		InActiveYesNo,
		InStockIncChanges,
		IntermediateGroupNumber,
		IsBonusYesNo,
		Length,
		MainGroupName,
		MainGroupNumber,
		Name,
		NetWeight,
		Note,
		NoteFile,
		PackingWeight,
		ParentGroupNumber,
		PhysicalInStock,
		PictureExists,
		PictureFile,
		Price,
		vbusProdPrG3,
		PurchasePacking,
		PurchasePrice,
		Quantity,
		StockLocation,
		SubGroupName,
		SubGroupNumber,
		TotalPrice,
		TotalGrossPrice,
		TotalCustomerPrice,
		TotalCustomerGrossPrice,
		TransportDeliveryTime,
		UnderGroupNumber,
		UnitAmount,
		UnitNo,
		UnitText,
		Vat,
		VATCode,
		Volume,
		WareHouseNo,
		Width,
		GroupNumberForCrumbs,
	}
	#endregion
	#endregion
}

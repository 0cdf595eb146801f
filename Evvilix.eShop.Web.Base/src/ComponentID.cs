/*
 * Identifies components by explicit numbers: None is 0, SupportComponent is 11, and the rest run
 * from 1001 to 1023 without gaps.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region ComponentID Enum
	[ComVisible(true)]
	public enum ComponentID
	{
		None = 0,
		SupportComponent = 11,
		/// <summary>
		/// Each value is set explicitly, so reordering members keeps their numbers; the next free
		/// number after these is 1024.
		/// </summary>
		ArticleComponent = 1001,
		ContactComponent = 1002,
		CustomerComponent = 1003,
		OrderComponent = 1004,
		OrderLineComponent = 1005,
		ProductGroupComponent = 1006,
		MenuComponent = 1007,
		AttributesComponent = 1008,
		ShoppingCartComponent = 1009,
		QuickOrderComponent = 1010,
		WebUserComponent = 1011,
		DocumentComponent = 1012,
		FreightComponent = 1013,
		ArticleDiscountComponent = 1014,
		EvvilixOrderComponent = 1015,
		EvvilixOrderLineComponent = 1016,
		CultureComponent = 1017,
		ChainCustomerComponent = 1018,
		ErpDocumentComponent = 1019,
		DeliveryAddressComponent = 1020,
		SearchComponent = 1021,
		ShowElementComponent = 1022,
		ImageComponent = 1023,
	}
	#endregion
}

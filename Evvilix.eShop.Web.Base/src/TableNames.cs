namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Names of the ERP data components, as templates and servers ask for them (Main.CreateDataClass).
	/// </summary>
	public static class TableNames
	{
		public const string ArticleTable = "article";
		public const string ContactTable = "contact";
		public const string CustomerTable = "customer";
		public const string OrderTable = "order";
		public const string ERPDocumentTable = "erpdocument";
		public const string OrderLineTable = "orderline";
		public const string DeliveryAddressTable = "deliveryaddress";
		public const string WebUserTable = "webuser";
	}
}

namespace Evvilix.eShop.Web.Erp
{
	/// <summary>
	/// Methods of the Global ERP services (Global.Article, Global.Order) that ErpServer calls.
	/// </summary>
	public static class Command
	{
		public const string GetCurrencyInfo = "GetCurrencyInfo";
		public const string SaveOrder = "SaveOrder";
	}

	/// <summary>
	/// Order type of an order placed in the Global ERP.
	/// </summary>
	public enum OrderTypes
	{
		Order_EShop = 1,
	}

	/// <summary>
	/// Status of an order placed in the Global ERP.
	/// </summary>
	public enum ErpOrderStatus
	{
		Created = 1,
	}

	/// <summary>
	/// Category of an order line (EvvilixOrderLineFields.LineCategory): a dimensional line carries its own text and price.
	/// </summary>
	public enum OrderLineCategory
	{
		Standard = 0,
		Dimensional = 1,
	}
}

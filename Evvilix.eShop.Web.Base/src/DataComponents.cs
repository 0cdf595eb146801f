namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Names of data components and of the scope they are kept in (Main.CreateDataClass, Main.GetOrCreateSetDataClass).
	/// </summary>
	public static class DataComponents
	{
		public const string Contact = "contact";
		public const string Customer = "customer";
		public const string Session = "session";
	}
}

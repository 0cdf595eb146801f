namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Compare operators of a filter condition (the operator text of Evvilix.Sys.Lib.Data.FilterCondition).
	/// </summary>
	public static class FieldCompareOperatorValues
	{
		public const string Like = "LIKE";
	}
}

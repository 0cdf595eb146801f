/*
 * Three freight modes, with None as the default value 0.
 */
namespace  Evvilix.eShop.Web.Base.EnumTypes
{
	public enum FreightType
	{
		None,
		Normal,
		Custom
	}
}

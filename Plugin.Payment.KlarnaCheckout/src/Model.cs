using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;

namespace Plugin.Payment.KlarnaCheckout
{
	/// <summary>
	/// Field ids the checkout reads from the shopping cart (CRT_ header, CRD_ line), the customer (ARA_)
	/// and the web user (BUS_, USR_), as numbered by the shop's field enums.
	/// </summary>
	internal static class Model
	{
		public const int CRT_CUR_CurrencyNo = (int)ShoppingCartFields.Currency;
		public const int CRT_NetWeight = (int)ShoppingCartFields.TotalGrossWeight;
		public const int CRD_Quantity = (int)ShoppingCartFields.Amount;
		public const int CRD_ArticleNoAD = (int)ShoppingCartFields.Number;
		public const int CRD_ME_SalesUnitCode = (int)ShoppingCartFields.UnitText;
		public const int CRD_UnitAmount = (int)ShoppingCartFields.UnitAmount;
		public const int CRD_ArticleAlias = (int)ShoppingCartFields.Name;
		// The cart holds no group path; id 0 reads as an empty value.
		public const int CRD_GroupPathStr = 0;

		public const int ARA_EMailAdrLoud = (int)CustomerFields.EmailAddress;
		public const int ARA_StrAddress = (int)CustomerFields.Address1;
		public const int ARA_POBox = (int)CustomerFields.Address2;
		public const int ARA_CityCode = (int)CustomerFields.ZipCode;
		public const int ARA_CityName = (int)CustomerFields.City;
		public const int ARA_TelephoneLoud = (int)CustomerFields.Phone;
		public const int ARA_NEXUS_SE = (int)CustomerFields.OrganizationNumber;
		public const int ARA_Company = (int)CustomerFields.CompanyName;

		public const int BUS_NEXUS_SE = (int)WebUserFields.CompanyNo;
		public const int USR_ARA_ArticleNo = (int)WebUserFields.CustomerNo;
	}

	/// <summary>
	/// Custom field ids: the web user's campaign number and the cart's agreement text.
	/// </summary>
	internal static class CV
	{
		// The web user holds no campaign number; id 0 reads as 0.
		public const int BUS_CEXCampaignNo = 0;
		public const int CRT_AgreementText = (int)ShoppingCartFields.Label;
	}

	/// <summary>
	/// Scopes and names of the main class's attributes.
	/// </summary>
	internal static class MainClassAttributes
	{
		public const string SESSION = "session";
		public const string PAGE = "page";
	}

	internal static class MainClassNames
	{
		public const string OrderNumber = "ordernumber";
	}
}

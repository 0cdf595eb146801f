/*
 * Numeric ids for delivery address fields, running from 4900 to 4924.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region DeliveryAddressFields Enum
	[Serializable]
	public enum DeliveryAddressFields
	{
		/// <summary>
		/// Values count up from 4900.
		/// </summary>
		DeliveryAddressNo = 4900,
		DeliveryName,
		DeliveryAddress1,
		DeliveryAddress2,
		DeliveryAddress3,
		DeliveryPostCode,
		DeliveryPostOffice,
		DeliveryCountryNo,
		DeliveryCountry,
		DeliveryLanguage,
		DeliveryCulture,
		DeliveryPhone,
		ContactNo,
		CustomerNo,
		NameContactNo,
		DeliveryEmailAddress,
		DeliveryEANLocationNo,
		LocalGovernmentNo,
		GAN,
		DeliveryToActor,
		DeliveryCity,
		DeliveryName2,
		DeliveryName3,
		/// <summary>
		/// DeliveryName_2 (4923) and DeliveryName2 (4921) are separate ids, as are DeliveryPostcode
		/// (4924) and DeliveryPostCode (4905), whose names differ only in case.
		/// </summary>
		DeliveryName_2,
		DeliveryPostcode,
	}
	#endregion
	#endregion
}

/*
 * Numeric ids for contact fields, COM-visible, running without gaps from 5200 to 5277.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ContactFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum ContactFields
	{
		/// <summary>
		/// Each member after Number takes the next value from 5200, so inserting a member shifts
		/// every later value.
		/// </summary>
		Number = 5200,
		AccessLevel,
		Address1,
		Address2,
		Address3,
		Address4,
		City,
		Country,
		CountryNo,
		CustomerName,
		CustomerNo,
		DeliverToActorNo,
		DeliveryAddress1,
		DeliveryAddress2,
		DeliveryAddress3,
		DeliveryAddress4,
		DeliveryCity,
		DeliveryCondition,
		DeliveryCountryNo,
		DeliveryCountry,
		DeliveryCulture,
		DeliveryLanguage,
		DeliveryEmailAddress,
		DeliveryMethod,
		DeliveryName,
		DeliveryPhone,
		DeliveryZipCode,
		EmailAddress,
		EmployeeNo,
		Fax,
		InActiveYesNo,
		InternalTelephone,
		InvoiceAddress1,
		InvoiceAddress2,
		InvoiceAddress3,
		InvoiceAddress4,
		InvoiceCity,
		InvoiceCountryNo,
		InvoiceCountry,
		InvoiceCulture,
		InvoiceLanguage,
		InvoiceCustomerNo,
		InvoiceEmailAddress,
		InvoiceName,
		InvoicePhone,
		InvoiceZipCode,
		LastUpdate,
		MobilePhone,
		Name,
		Password,
		PrivateEmailAddress,
		PrivatePhone,
		SupplierNo,
		Title,
		UtilityBits,
		ZipCode,
		/// <summary>
		/// Names from ActorNo (5256) on resemble ones above but get values of their own. Email is
		/// 5267 while EmailAddress is 5227, InActive is 5269 while InActiveYesNo is 5230, and
		/// ZipCode 5255, DeliveryZip 5266 and PostCode 5275 all differ.
		/// </summary>
		ActorNo,
		Area,
		BuyerPersonalEmailAddress,
		ContactNo,
		CountryCode,
		CustomerIdNo,
		DateModified,
		DeliverToActor,
		DeliveryEmail,
		DeliveryTerm,
		DeliveryZip,
		Email,
		EmployeeIdNo,
		InActive,
		InvoiceCustomer,
		InvoiceEmail,
		InvoiceZip,
		Mr,
		Phone,
		PostCode,
		Telephone1,
		Utilities,
	}
	#endregion
	#endregion
}

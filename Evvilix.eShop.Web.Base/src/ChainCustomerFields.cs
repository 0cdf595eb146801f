/*
 * Numeric ids for chain customer fields; CustomerNo is 4601 and DisplayString2, the last, is 4611.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ChainCustomerFields Enum
	[Serializable]
	public enum ChainCustomerFields
	{
		/// <summary>
		/// Values count up from 4600.
		/// </summary>
		ActorNo = 4600,
		CustomerNo,
		SupplierNo,
		EmployeeNo,
		CustomerName,
		Description,
		Role,
		SecurityToken,
		CheckID,
		CustomerChainKeyField,
		DisplayString,
		DisplayString2,
	}
	#endregion
	#endregion
}

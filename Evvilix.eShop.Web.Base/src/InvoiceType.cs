using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// How the current customer is invoiced (order field CurrentCustomerInvoiceType): not given, on account,
	/// or on delivery.
	/// </summary>
	[ComVisible(true)]
	public enum InvoiceType
	{
		None = 0,
		OnAccount = 1,
		Delivery = 2,
	}
}

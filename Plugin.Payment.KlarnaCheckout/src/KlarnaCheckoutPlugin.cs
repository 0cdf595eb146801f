/*
 * Registers the Klarna pages under fixed routes, plus a "currency/{id}" route that leads to
 * ChangeGuestUser. On install, it creates or updates a KLARNA or KLARNA_<CURRENCY> configuration
 * module through the injected installer factory. Each property is written back with its existing
 * value, or with a default when it is empty. This makes every key exist without overwriting
 * settings already made. CheckoutOptions properties are added by reflection, so new options show
 * up without editing this list.
 */
using Klarna.Rest.Core.Common;
using Klarna.Rest.Core.Model;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Convert;

namespace Plugin.Payment.KlarnaCheckout
{
	public class KlarnaCheckoutPlugin : EvvilixPlugin
	{
		private readonly Func<IPluginInstaller> installer;

		public KlarnaCheckoutPlugin(Func<IPluginInstaller> installer)
		{
			this.installer = installer;
		}

		public override void RegisterRoutes(RouteCollection routes)
		{
			// The final true makes ASP.NET check access to the physical .aspx file for these
			// routes.
			routes.MapPageRoute("klarna_checkout", "klarna/checkout", MapPath("~/CheckOut.aspx"), true);
			routes.MapPageRoute("klarna_confirmation", "klarna/confirmation", MapPath("~/Confirmation.aspx"), true);
			routes.MapPageRoute("klarna_push", "klarna/push", MapPath("~/Push.aspx"), true);
			routes.MapPageRoute("klarna_debug", "klarna/debug", MapPath("~/Debug.aspx"), true);

			routes.MapPageRoute("klarna_switch_currency", "currency/{id}", MapPath("~/ChangeGuestUser.aspx"), true);
		}

		public override Task Install()
		{
			// A request such as "?currency=nok" yields "_NOK", giving module "KLARNA_NOK". With no
			// request, or an empty parameter, the module is plain "KLARNA".
			string currency = !string.IsNullOrEmpty(HttpContext.Current?.Request?["currency"]) ? "_" + HttpContext.Current?.Request?["currency"]?.ToUpper() : "";

			installer()
				.Module("KLARNA" + currency, module =>
				{
						// Each key follows a read-then-write pattern: the stored value is kept,
						// and the fallback after ?? applies only when it is null.
						module.SetProperty("Username", module.GetProperty<string>("Username"));
						module.SetProperty("Password", module.GetProperty<string>("Password"));
						module.SetProperty("Environment", module.GetProperty<string>("Environment") ?? KlarnaEnvironment.TestEurope.ToString());
						module.SetProperty("Currency", module.GetProperty<string>("Currency") ?? "NOK");
						module.SetProperty("ErpCustomerNo", module.GetProperty<string>("ErpCustomerNo"));
						module.SetProperty("UseGuestCustomer", module.GetProperty("UseGuestCustomer", false));
						module.SetProperty("CardCompanyCustomerNo", module.GetProperty<string>("CardCompanyCustomerNo"));
						module.SetProperty("Country", module.GetProperty<string>("Country"));
						module.SetProperty("ShippingCountries", module.GetProperty<string>("ShippingCountries"));
						module.SetProperty("TermsUrl", module.GetProperty<string>("TermsUrl") ?? "terms");
						module.SetProperty("MainArticleField", module.GetProperty<string>("MainArticleField"));
						module.SetProperty("GtinField", module.GetProperty<string>("GtinField"));
						module.SetProperty("BrandField", module.GetProperty<string>("BrandField"));
						module.SetProperty("UseTotalPriceAsWeight", module.GetProperty("UseTotalPriceAsWeight", false));
						// OrderIdField, and OrdTp below, exist only for Axapta ERP clients.
						if (Domain.Configuration.GeneralConfiguration.ClientType == Evvilix.eShop.Lib.Configuration.ErpClientType.Axapta)
						{
							module.SetProperty("OrderIdField", module.GetProperty("OrderIdField", "Inf6"));
						}
						// A stored template above 0 is kept. A value of 0 or less is replaced by
						// the general NewUserTemplate converted to int.
						module.SetProperty("NewUserTemplate", module.GetProperty<int>("NewUserTemplate") > 0 ? module.GetProperty<int>("NewUserTemplate") : Domain.Configuration.GeneralConfiguration.NewUserTemplate.Convert<int>());
						if (Domain.Configuration.GeneralConfiguration.ClientType == Evvilix.eShop.Lib.Configuration.ErpClientType.Axapta)
						{
							module.SetProperty("OrdTp", module.GetProperty("OrdTp", Domain.Configuration.BusinessIntegration.OrderType));
						}
						// Bool options default to false. String options and the two named options
						// are stored as strings. Public properties of any other type get no key.
						var type = typeof(CheckoutOptions);
						foreach (var prop in type.GetProperties())
						{
							if (prop.PropertyType == typeof(bool))
							{
								module.SetProperty(prop.Name, module.GetProperty(prop.Name, false));
							}
							else if (prop.PropertyType == typeof(string) || prop.Name == "AllowedCustomerTypes" || prop.Name == "AdditionalCheckboxes")
							{
								module.SetProperty(prop.Name, module.GetProperty<string>(prop.Name));
							}
						}

				}).Commit();

			// The base install runs only after the module changes are committed.
			return base.Install();
		}
	}
}

/*
 * Builds a Klarna REST client from the first configuration module found among KLARNA_<config>
 * candidates, checked in the order given. It also returns the chosen module and suffix.
 */
using Klarna.Rest.Core;
using Klarna.Rest.Core.Common;
using Evvilix.eShop.Web.Base;

namespace Plugin.Payment.KlarnaCheckout
{
	public static class KlarnaHelper
	{
		public static (Klarna.Rest.Core.Klarna client, Evvilix.eShop.Lib.Configuration.Module module, string config) GetKlarnaClient(params string[] configs)
		{
			// Given ("SEK", "NOK") where only KLARNA_NOK exists, this returns that module and
			// "NOK". With no match, or no arguments, it returns KLARNA and a null config.
			var (module, config) = GetKlarnaModule(configs);
			// Environment must equal a KlarnaEnvironment member name, such as "TestEurope", which
			// is the installer's default, because Enum.Parse reads it by name.
			var environment = module.GetProperty<string>("Environment", null);

			var klarna = new Klarna.Rest.Core.Klarna(
				module.GetProperty<string>("Username", null),
				module.GetProperty<string>("Password", null),
				(KlarnaEnvironment)System.Enum.Parse(typeof(KlarnaEnvironment), environment),
				"");
			return (klarna, module, config);
		}

		private static(Evvilix.eShop.Lib.Configuration.Module, string) GetKlarnaModule(string[] configs)
		{
			foreach (var config in configs)
			{
				var module = Domain.Configuration.Modules["KLARNA_" + config] as Evvilix.eShop.Lib.Configuration.Module;
				if (module != null)
				{
					return (module, config);
				}
			}
			return (Domain.Configuration.Modules["KLARNA"] as Evvilix.eShop.Lib.Configuration.Module, null);
		}
	}
}

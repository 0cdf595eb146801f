/*
 * Adds helpers that render configured titles and texts for the current culture and user groups,
 * format attribute values with the current culture, and pick the ERP file path for the configured
 * client type. Each reads shared state from Domain.MainClass and its Library, and the rendering
 * helpers add a visual edit link when Main.VisualEditMode is on.
 */
using System;
using System.Web;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Web.Base.Extensions
{
	public static class ConfigurationExtensions
	{
		public static IHtmlString GetTitle(this WebAttribute webAttribute, bool allowVisualEdit = true)
		{
			string returnString = null;

			// Without a library the result wraps null, so nothing is rendered.
			var libraryClass = Domain.MainClass != null ? Domain.MainClass.Library : null;

			if (libraryClass != null)
			{
				if (webAttribute.Title != null)
				{
					returnString = webAttribute.Title.TextValues.GetText(libraryClass.CurrentCulture,
						libraryClass.eShopSession?.User?.UserGroups);
				}
				if (allowVisualEdit && Main.VisualEditMode)
				{
					var moduleName = libraryClass.CurrentModule?.Name;
					// The edit link is appended after the title; with no title, the link is the
					// whole output.
					returnString += EvvilixScriptProvider.VisualEditLink(webAttribute.Guid, "PageDetails", moduleName,
						Domain.GetCurrentPageName(), "WEBATTRIBUTE", null);
				}
			}

			return new HtmlString(returnString);
		}

		public static string Format(this WebAttribute attribute, object obj)
		{
			var main = Domain.MainClass;
			return attribute.Format(obj, main?.Library.CultureInfo);
		}

		/// <summary>
		/// Helper method to create a localized string.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string Localized(this Text text, bool includeStyle = false, string defaultValue = null)
		{
			// A null text yields defaultValue; otherwise a missing library leaves culture and
			// groups null for the lookup.
			if (text == null)
			{
				return defaultValue;
			}
			string[] users = null;
			string cultureString = null;

			var lib = Domain.MainClass?.Library;

			if (lib != null)
			{
				if (lib.eShopSession != null && lib.eShopSession.User != null)
				{
					users = lib.eShopSession.User.UserGroups;
				}

				cultureString = lib.CurrentCulture;
			}

			var returnString = text.TextValues.GetText(cultureString, users) ?? defaultValue;

			if (includeStyle)
			{
				string type;
				string pageName;
				string moduleName;

				// Tag 1 marks a global text, whose edit link carries no page or module.
				if (text.Tag == 1)
				{
					type = "GlobalTexts";
					pageName = null;
					moduleName = null;
				}
				else
				{
					type = "PageDetails";
					pageName = Domain.GetCurrentPageName();
					moduleName = lib != null && lib.CurrentModule != null ? lib.CurrentModule.Name : null;
				}

				// A leading dot is stripped from the style, so .price becomes price; a link takes
				// precedence over a plain styled span.
				string style = text.Style?.TrimStart('.');
				if (!Link.IsNullOrEmpty(text.Link))
				{
					returnString = EvvilixScriptProvider.LinkAnchor(returnString, style, text.Link);
				}
				else if (!string.IsNullOrEmpty(style))
				{
					returnString = EvvilixScriptProvider.SpanText(returnString, style);
				}

				if (Main.VisualEditMode)
				{
					returnString += EvvilixScriptProvider.VisualEditLink(text.Guid, type, moduleName,
						pageName, "TEXT", text.Name);
				}
			}

			return returnString;
		}

		public static string GetErpFilePath(this eShopConfiguration eShopConfig)
		{
			if (eShopConfig != null)
			{
				// Only the two Galbemex client types have a path; any other type, or a null
				// configuration, gives null.
				switch (eShopConfig.GeneralConfiguration.ClientType)
				{
					case ErpClientType.GalbemexBusiness:
						return eShopConfig.BusinessIntegration.ErpFilePath;
					case ErpClientType.GalbemexGlobal:
						return eShopConfig.GlobalIntegration.ErpFilePath;
				}
			}

			return null;
		}
	}
}

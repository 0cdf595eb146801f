/*
 * Answers page-level support values by keyword: configuration flags, paths, culture and language
 * data, guest status, inline style blocks, stylesheet link tags, and two version strings.
 * bdGetValue maps each SupportFields id to its source and passes unknown ids to the base class.
 * Site and module styles are built for the user's design and cached under keys that include the
 * design, so each design gets its own entry. Both versions are static Lazy values, computed once
 * on first use and shared by all instances.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Evvilix.eShop.Web.Config
{
    //---------------------------------------
    // Class SupportDataClass
    //---------------------------------------
    public class SupportDataClass : BaseDataClass
    {
        /// <summary>
        /// Versions are static.
        /// </summary>
        private static readonly Lazy<string> WebServerVersion = new Lazy<string>(() =>
        {
            // Reads the file version of the assembly that contains this class, not the web
            // application's entry assembly.
            Assembly domainAssembly = Assembly.GetExecutingAssembly();
            var versionInfo = FileVersionInfo.GetVersionInfo(domainAssembly.Location);
            return versionInfo?.FileVersion;
        });

        /// <summary>
        /// Sends a GetVersion request to the "Fusion.System" endpoint through the domain client.
        /// The first request pays the round trip, and later requests reuse the result. A null
        /// result is cached as well, so it is not retried.
        /// </summary>
        private static readonly Lazy<string> FusionServerVersion = new Lazy<string>(() =>
        {
            var message = ((FusionClient)Domain.eShopClient).SendRequestMessage((IMessageBody)null, "Fusion.System", "GetVersion", 3000);
            if (message?.Body != null)
            {
                return message.Body["FileVersion"] as string
                    ?? $"{message.Body["Major"]}.{message.Body["Minor"]}.{message.Body["Build"]}.{message.Body["Revision"]}";
            }
            return null;
        });

        public override Type KeywordEnum
        {
            get { return typeof(SupportFields); }
        }

        /// <summary>
        /// Matching ignores case. Keywords not in SupportFields return 0.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            SupportFields field;
            if (Enum.TryParse(keyword, true, out field))
                return (int)field;
            return 0;
        }

        // Konstruktor
        public SupportDataClass(BaseServer baseserver, ComponentID compID)
            : base(baseserver, compID)
        {
        }

        public override void bdInitData()
        {
            base.bdInitData();
        }

        /// <summary>
        /// Get object value.
        /// </summary>
        public override Object bdGetValue(int field)
        {
            switch (field)
            {
                // Each case computes its value on every call. Only the two version fields and the
                // style strings are cached.
                case (int)SupportFields.BodyStyles:
                    return GetStyles();
                case (int)SupportFields.LinkRel:
                    return GetLinkRel();
                case (int)SupportFields.ClientType:
                    return (int)Domain.Configuration.GeneralConfiguration.ClientType;
                case (int)SupportFields.UseErpProductGroupLogic:
                    return _UseErpProductGroupLogic();
                case (int)SupportFields.ErpFilePath:
                    return _GetErpFilePath();
                case (int)SupportFields.WebServerFilePath:
                    // Falls back to "main.aspx" when there is no site or the site has no home page
                    // set.
                    if (string.IsNullOrEmpty(Domain.Site?.HomePage))
                        return Domain.GetApplicationPath("main.aspx");
                    return Domain.GetApplicationPath(Domain.Site.HomePage);
                case (int)SupportFields.WebServerPath:
                    return Domain.ApplicationPath;
                case (int)SupportFields.CreditCardEnabled:
                    return Domain.Site.CreditCardEnabled;
                case (int)SupportFields.ShowWindowConfigurationEnabled:
                    return Domain.Configuration.ShowWindowConfiguration.Enabled;
                case (int)SupportFields.ShowWindowConfigurationRows:
                    return Domain.Configuration.ShowWindowConfiguration.NumberOfRows;
                case (int)SupportFields.ShowWindowConfigurationColumns:
                    return Domain.Configuration.ShowWindowConfiguration.NumberOfColumns;
                case (int)SupportFields.ProductGroupIntermediateGroupAdd:
                    return Domain.Configuration.ProductGroup.IntermediateGroupAdd;
                case (int)SupportFields.ProductGroupSubGroupAdd:
                    return Domain.Configuration.ProductGroup.SubGroupAdd;
                case (int)SupportFields.UserCulture:
                    // Uses the session's current culture, and the site default when the main
                    // class, library or current culture is null.
                    return Domain.MainClass?.Library?.CurrentCulture ?? Domain.Site?.DefaultCulture;
                case (int)SupportFields.EnglishName:
                    var languageMappings = Domain.LanguageMappings;
                    var cultureEn = Domain.MainClass?.Library?.CurrentCulture ?? Domain.Site?.DefaultCulture;
                    // Returns null when no language mapping matches the culture. The lookup uses
                    // the same culture fallback as UserCulture.
                    return languageMappings.FindByLanguageIsoCode(cultureEn)?.LanguageEnglishName;
                case (int)SupportFields.LanguageCode:
                    var languageMappings2 = Domain.LanguageMappings;
                    var culture = Domain.MainClass?.Library?.CurrentCulture ?? Domain.Site?.DefaultCulture;
                    return languageMappings2.FindByLanguageIsoCode(culture)?.LanguageCode;
                case (int)SupportFields.GuestOrderDirectOrder:
                    // True only for a guest user and only when direct ordering is enabled in the
                    // general configuration.
                    return Domain.MainClass.Library.IsGuest && Domain.Configuration.GeneralConfiguration.DirectOrder;
                case (int)SupportFields.IsGuest:
                    return Domain.MainClass.Library.IsGuest;
                case (int)SupportFields.GuestOrder:
                    return Domain.MainClass.Library.IsGuest && Domain.Configuration.GeneralConfiguration.OpenWebShop;
                case (int)SupportFields.RawUrl:
                    return Domain.Context?.Request?.RawUrl;
                case (int)SupportFields.RandomGuid:
                    // A new value on each call, so two reads on one page differ.
                    return Guid.NewGuid().ToString();
                case (int)SupportFields.WebServerVersion:
                    return WebServerVersion.Value;
                case (int)SupportFields.FusionServerVersion:
                    return FusionServerVersion.Value;
            }

            return base.bdGetValue(field);
        }

        /// <summary>
        /// Returns the inline styles of the site followed by those of the current module. An empty
        /// string is cached when there are no styles, so the next call finds a non-null entry and
        /// does not rebuild.
        /// </summary>
        public string GetStyles()
        {
            var sb = new StringBuilder(50);

            string design = null;
            // The design is read only when a web user exists. Otherwise it stays null and
            // interpolates as empty, giving the key "SiteStyle|".
            if (MainClass.Library.WebUser != null)
                design = MainClass.Library.eShopSession.User.Design;

            // Site styles
            if (Domain.Site != null)
            {
                var key = $"SiteStyle|{design}";
                string style = Domain.Cache.Get(key) as string;
                if (style == null)
                {
                    style = _BuildStyleString(Domain.Site.StyleSheets, design) ?? string.Empty;
                    Domain.Cache.Insert(key, style, CacheObjectLifetime.InlineStyleSheets);
                }
                sb.Append(style);
            }

            // Module styles
            var module = MainClass.Library.CurrentModule;
            if (module != null)
            {
                var key = $"ModuleStyle|{module.Name}|{design}";
                string style = Domain.Cache.Get(key) as string;
                if (style == null)
                {
                    style = _BuildStyleString(module.StyleSheets, design) ?? string.Empty;
                    Domain.Cache.Insert(key, style, CacheObjectLifetime.InlineStyleSheets);
                }
                sb.Append(style);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Works like GetStyles but produces link tags. Its cache keys use their own "…Link"
        /// prefixes so they never collide with the inline-style entries.
        /// </summary>
        public string GetLinkRel()
        {
            var sb = new StringBuilder(50);

            string design = null;
            if (MainClass.Library.WebUser != null)
                design = MainClass.Library.eShopSession.User.Design;

            // Site styles
            if (Domain.Site != null)
            {
                var key = $"SiteStyleLink|{design}";
                string style = Domain.Cache.Get(key) as string;
                if (style == null)
                {
                    style = _BuildStyleLinkString(Domain.Site.StyleSheets, design) ?? string.Empty;
                    Domain.Cache.Insert(key, style, CacheObjectLifetime.InlineStyleSheets);
                }
                sb.Append(style);
            }

            // Module styles
            var module = MainClass.Library.CurrentModule;
            if (module != null)
            {
                var key = $"ModuleStyleLink|{module.Name}|{design}";
                string style = Domain.Cache.Get(key) as string;
                if (style == null)
                {
                    style = _BuildStyleLinkString(module.StyleSheets, design) ?? string.Empty;
                    Domain.Cache.Insert(key, style, CacheObjectLifetime.InlineStyleSheets);
                }
                sb.Append(style);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only stylesheets without a FileName contribute here. Each of their styles is appended
        /// followed by CRLF. Returns null when the collection or the design's filtered list is
        /// null, and callers turn that null into an empty string.
        /// </summary>
        private static string _BuildStyleString(StyleSheetCollection styleSheets, string design)
        {
            if (styleSheets != null)
            {
                var validStyleSheets = styleSheets.GetStyleSheetsForDesign(design);

                if (validStyleSheets != null)
                {
                    var sb = new StringBuilder(50);

                    foreach (StyleSheet styleSheet in validStyleSheets)
                    {
                        if (styleSheet != null && styleSheet.FileName == null)
                        {
                            // Concatenate inline styles of all associated style sheets.
                            foreach (Style style in styleSheet.Styles)
                            {
                                sb.Append(style.GetHtmlStyle());
                                sb.Append("\r\n");
                            }
                        }
                    }

                    return sb.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// The counterpart of _BuildStyleString: only stylesheets with a FileName become link tags,
        /// so each stylesheet ends up in exactly one of the two outputs. The sheet's Name is
        /// written as rel and its FileName as href.
        /// </summary>
        private static string _BuildStyleLinkString(StyleSheetCollection styleSheets, string design)
        {
            if (styleSheets != null)
            {
                var validStyleSheets = styleSheets.GetStyleSheetsForDesign(design);

                if (validStyleSheets != null)
                {
                    var sb = new StringBuilder(50);

                    foreach (StyleSheet styleSheet in validStyleSheets)
                    {
                        if (styleSheet != null && styleSheet.FileName != null)
                        {
                            // Concatenate linked styles of all associated stylesheets.
                            sb.AppendFormat("<link type=\"text/css\" rel=\"{0}\" href=\"{1}\">", styleSheet.Name, styleSheet.FileName);
                            sb.Append("\r\n");
                        }
                    }

                    return sb.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Only the Business and Global client types have an ERP file path. Any other type, or a
        /// missing configuration, returns null.
        /// </summary>
        private static string _GetErpFilePath()
        {
            var configuration = Domain.Configuration;
            if (configuration != null)
            {
                switch (configuration.GeneralConfiguration.ClientType)
                {
                    case ErpClientType.GalbemexBusiness:
                        return configuration.BusinessIntegration.ErpFilePath;

                    // Global Edition
                    case ErpClientType.GalbemexGlobal:
                        return configuration.GlobalIntegration.ErpFilePath;
                }
            }
            return null;
        }

        /// <summary>
        /// True only for the Business client type with its product group setting enabled. Every
        /// other client type returns false.
        /// </summary>
        private static bool _UseErpProductGroupLogic()
        {
            var configuration = Domain.Configuration;
            if (configuration != null)
            {
                switch (configuration.GeneralConfiguration.ClientType)
                {
                    case ErpClientType.GalbemexBusiness:
                        return configuration.BusinessIntegration.UseBusinessProductGroup;
                }
            }
            return false;
        }
    }
}

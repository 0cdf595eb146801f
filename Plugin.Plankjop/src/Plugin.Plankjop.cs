/*
 * Builds SQL filter fragments that select the products a customer ordered most often in a recent
 * window of months, and keeps a per-user product exclusion list in a JSON file. GetProperty is the
 * entry point. It gathers the module's stored limit and default months, request parameters and the
 * user's config, then either returns a filter string or loads a page data set. GetProductFilter
 * chooses the query builder by the configured ERP client type and passes it the exclusion string
 * from GetExcludeString. The user config is read from disk and saved whole on every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Convert;
using BaseDataClass = Evvilix.eShop.Web.Base.BaseDataClass;
using static Evvilix.eShop.Web.Base.Domain;

namespace Plugin.Plankjop
{
    /// <summary>
    /// Per-user settings, serialized with Json.NET to one file per web user.
    /// </summary>
    public class PlankjopUserConfig
    {
        private HashSet<string> exclude;
        public HashSet<string> Exclude
        {
            // Creates the set on first access, so a file without Exclude, or with it set to null,
            // still gives an empty set rather than null. Being a HashSet, it ignores duplicate
            // numbers.
            get => exclude ?? (exclude = new HashSet<string>());
            set => exclude = value;
        }
    }

    public class Plankjop : EvvilixPlugin
    {
        public const string ModuleName = "PLANKJOP";
        public const string DefaultMonthsBackPropertyName = "MonthsBack";
        public const string LimitPropertyName = "Limit";
        /// <summary>
        /// A factory rather than an instance, so every Install call gets a fresh installer.
        /// </summary>
        private readonly Func<IPluginInstaller> installer;
        
        public Plankjop(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override System.Threading.Tasks.Task Install()
        {
            this.installer()
                .Module(Plankjop.ModuleName, (module =>
                {
                    module.SetProperty(Plankjop.DefaultMonthsBackPropertyName, module.GetProperty(Plankjop.DefaultMonthsBackPropertyName, 3));
                    module.SetProperty(Plankjop.LimitPropertyName, module.GetProperty(Plankjop.LimitPropertyName, 200));
                }))
                .Commit();
            return base.Install();
        }

        /// <summary>
        /// Returns an inner SELECT of article numbers. They are ranked by the count of the
        /// customer's invoiced order-copy lines in the last monthsBack months, then by total
        /// quantity, and only web-visible articles are kept. For example, monthsBack 3 becomes
        /// DATEADD(MONTH, -3, ...). A null customerNo is written as 0.
        /// </summary>
        private static string GetGalbemexGlobalFilter(string customerNo, int monthsBack, string excludeProducts = null, int limit = 200)
        {
            // language=SQL
            return $@"
SELECT TOP {limit} COLC.ArticleNo from CustomerOrderLineCopy COLC
INNER JOIN Article IART on IART.ArticleNo = COLC.ArticleNo AND IART.ShowOnWebYesNo = 1 {(excludeProducts != null ? "AND IART.ArticleNo NOT IN (" + excludeProducts + ")" : null)}
INNER JOIN CustomerOrderCopy COC ON COC.OrderDate > DATEADD(MONTH,  {monthsBack * -1}, GETDATE()) AND COLC.Invoiced > 0 AND COC.OrderCopyNo = COLC.OrderCopyNo AND COC.InvoiceNo = COLC.InvoiceNo AND COC.CustomerNo = {customerNo ?? "0"}
WHERE COLC.OrderDate > DATEADD(MONTH, {monthsBack * -1}, GETDATE())
GROUP BY COLC.ArticleNo
HAVING COUNT(COLC.ArticleNo) >= 1
ORDER BY COUNT(COLC.ArticleNo) DESC, SUM(COLC.Quantity) DESC";
        }

        /// <summary>
        /// Same ranking over the OrdLn, Ord and Prod tables, keeping products whose ProdPro has bit
        /// 1 set and breaking ties by summed NoFin. Unlike the other builder, customerNo has no
        /// null fallback here.
        /// </summary>
        private static string GetGalbemexBusinessFilter(string customerNo, int monthsBack, string excludeProducts = null, int limit = 200)
        {
            // language=SQL
            return $@"SELECT TOP {limit} OL.ProdNo FROM OrdLn OL
        INNER JOIN Prod ON Prod.ProdNo = OL.ProdNo AND Prod.ProdPro&1=1 {(excludeProducts != null ? "AND Prod.ProdNo NOT IN (" + excludeProducts + ")" : null)}
        INNER JOIN Ord ON dbo.GetDateO(Ord.OrdDt, 0) > DATEADD(MONTH, {monthsBack*-1}, GETDATE()) AND
            			  Ord.OrdNo = OL.OrdNo AND
        				  Ord.CustNo = {customerNo}
        GROUP BY OL.ProdNo
        HAVING COUNT(OL.ProdNo) >= 1
        ORDER BY COUNT(OL.ProdNo) DESC, SUM(OL.NoFin) DESC";
        }


        private static string GetUserConfigPath()
        {
            // Requires a live session with a user, since the file name is the WebUserNo.
            return HostingEnvironment.MapPath($"~/Config/Plankjop/{MainClass.Library.eShopSession.User.WebUserNo}.config");
        }

        public static PlankjopUserConfig GetUserConfig()
        {
            // Comparing the nullable result with false means a missing MainClass or Library is
            // treated like a guest. Guests always get an empty config.
            if (MainClass?.Library?.IsGuest == false)
            {
                var path = Plankjop.GetUserConfigPath();
                if (File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<PlankjopUserConfig>(File.ReadAllText(path));
                }
            }

            return new PlankjopUserConfig();
        }

        public static void SaveUserConfig(PlankjopUserConfig config)
        {
            if (MainClass?.Library?.IsGuest == false)
            {
                var path = Plankjop.GetUserConfigPath();
                // Creates the folder on the first save and does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Overwrites the whole file. For guests the change is simply not stored.
                File.WriteAllText(path, JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented));
            }
        }

        public static void AddToExcludeList(string number)
        {
            // Read-modify-write: adding a number that is already present still rewrites the file.
            var config = Plankjop.GetUserConfig();
            config.Exclude.Add(number);
            Plankjop.SaveUserConfig(config);

        }

        public static void RemoveFromExcludeList(string number)
        {
            var config = Plankjop.GetUserConfig();
            // Saves only when a number was actually removed.
            if (config.Exclude.Contains(number))
            {
                config.Exclude.Remove(number);
                Plankjop.SaveUserConfig(config);
            }
        }

        public override T GetProperty<T>(string name)
        {
            var plankjopModule =
                Configuration.Modules[Plankjop.ModuleName] as Module;
            var customerNo = MainClass.Library.WebUser.bdGetString(1313);
            // Falls back to 0 when the module has no Limit. A page attribute can override it
            // further down.
            var limit = plankjopModule.GetProperty<int>(Plankjop.LimitPropertyName, 0);
            var userConfig = Plankjop.GetUserConfig();
            int monthsBack;
            // The "back" parameter is used only if it is an integer from 1 to 12. A missing or
            // out-of-range value uses the module's MonthsBack. For example, back=6 gives 6, while
            // back=24 gives the stored default, such as 3.
            if (!int.TryParse(HttpContext.Current.Request["back"], out var configuredMonthsBack) || configuredMonthsBack > 12 || configuredMonthsBack < 1)
            {
                monthsBack = plankjopModule.GetProperty(Plankjop.DefaultMonthsBackPropertyName, 0);
            }
            else
            {
                monthsBack = configuredMonthsBack;
            }
            // Update user config
            if (!string.IsNullOrEmpty(HttpContext.Current.Request["exclude"]))
            {
                userConfig.Exclude.Add(HttpContext.Current.Request["exclude"]);
                SaveUserConfig(userConfig);
            }
            if (!string.IsNullOrEmpty(HttpContext.Current.Request["unexclude"]))
            {
                userConfig.Exclude.Remove(HttpContext.Current.Request["unexclude"]);
                SaveUserConfig(userConfig);
            }

            // Only Administrators may view another customer's list, and only when custno parses as
            // a long.
            if (MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators") && !string.IsNullOrEmpty(HttpContext.Current.Request["custno"])
                && long.TryParse(HttpContext.Current.Request["custno"], out _))
            {
                customerNo = HttpContext.Current.Request["custno"];
            }

            // Get limit
            if (MainClass.GetAttribute<int>("page", "plankjop_limit") > 0) limit = MainClass.GetAttribute<int>("page", "plankjop_limit");

            // Names are matched in lower case, so "Filter" and "FILTER" behave the same.
            switch (name.ToLower())
            {
                case "filter":
                    var filter = Plankjop.GetProductFilter(customerNo, limit, userConfig, monthsBack);
                    if (!string.IsNullOrEmpty(filter))
                    {
                        // When the client type matches neither builder, the filter is null and the
                        // name falls through to the base class.
                        return filter.Convert<T>();
                    }
                    break;
                case "articles":
                    // Loads the page's article set with the ranked filter and sorts it by main
                    // group and name. The name itself is returned so the page can refer to the set
                    // by it.
                    BaseDataClass productsSet = MainClass.GetOrCreateSetDataClass("article", "page", name);
                    var productFilter = Plankjop.GetProductFilter(customerNo, limit, userConfig, monthsBack);

                    productsSet.bdSetFilterCondition("filter", productFilter);
                    productsSet.bdSetSortCondition("maingroupname asc, name asc");
                    productsSet.bdRequerySortCondition();
                    productsSet.bdRequeryFilterCondition();
                    productsSet.bdFetchFirst();
                    return name.Convert<T>();
                case "excluded_filter":
                    // Wraps each excluded number in quotes after stripping any single quotes. An
                    // empty list yields IN (NULL), which matches no rows. For example,
                    // {"A1","B'2"} becomes 'A1','B2'.
                    var excludedList = userConfig.Exclude.Count > 0 ? string.Join(",", userConfig.Exclude.Select(x => $"'{x.Replace("'", "")}'")) : "NULL";
                    // Every client type other than GalbemexGlobal gets the Prod column.
                    if (Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
                    {
                        return $"ART.ArticleNo IN ({excludedList})".Convert<T>();
                    }
                    else
                    {
                        return $"Prod.ProdNo IN ({excludedList})".Convert<T>();
                    }
                case "excluded":
                    BaseDataClass excluded = MainClass.GetOrCreateSetDataClass("article", "page", name);
                    // Filters the article set directly by the list of excluded numbers.
                    excluded.bdSetFilterCondition(ArticleFields.ArticleNo, userConfig.Exclude.ToList());
                    excluded.bdRequeryFilterCondition();
                    excluded.bdFetchFirst();
                    return name.Convert<T>();
            }
            // Names not handled here are delegated to the base plugin.
            return base.GetProperty<T>(name);
        }

        private static string GetProductFilter(string customerNo, int limit, PlankjopUserConfig userConfig,
            int monthsBack)
        {
            if (Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
            {
                var excludeProducts = Plankjop.GetExcludeString(userConfig);
                var product = $"ART.ArticleNo IN ({Plankjop.GetGalbemexGlobalFilter(customerNo, monthsBack, excludeProducts, limit)})";
                return product;
            }
            else if (Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                var excludeProducts = Plankjop.GetExcludeString(userConfig);
                var product =
                    $"Prod.ProdNo IN ({Plankjop.GetGalbemexBusinessFilter(customerNo, monthsBack, excludeProducts, limit)})";
                return product;
            }

            // Other client types get no filter.
            return null;
        }

        private static string GetExcludeString(PlankjopUserConfig userConfig)
        {
            // Quoted user exclusions, or null when there are none.
            string excludeProducts = userConfig.Exclude.Count > 0
                ? string.Join(",", userConfig.Exclude.Select(x => $"'{x.Replace("'", "")}'"))
                : null;
            // The page attribute plankjop_exclude is appended as is, and Trim drops the stray
            // comma. For example, an empty user list plus "'X'" gives ",'X'", which is trimmed to
            // "'X'". If both are empty the result stays null, and the builders then omit NOT IN.
            if (!string.IsNullOrEmpty(MainClass.GetAttribute<string>("page", "plankjop_exclude")))
                excludeProducts = $"{excludeProducts},{MainClass.GetAttribute<string>("page", "plankjop_exclude")}".Trim(' ', ',');
            return excludeProducts;
        }
    }
}

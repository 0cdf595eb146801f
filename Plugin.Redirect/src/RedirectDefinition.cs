/*
 * Resolves one stored redirect rule to its target URL. ToUri tries Uri first, then ArticleNo, then
 * GroupNumber. A plain path is made application-relative. An article number is looked up to get
 * its name and group for a product URL, and a group number yields a group URL. The method returns
 * null when none is set.
 */
using System;
using System.Linq;
using System.Web;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Config;

namespace Plugin.Redirect
{
    internal class RedirectDefinition
    {
        public string ArticleNo { get; set; }
        public int GroupNumber { get; set; }
        public string Uri { get; set; }

        public string ToUri()
        {
            if (!string.IsNullOrEmpty(Uri))
            {
                // Only a target containing "://" is used unchanged; anything else goes through
                // Domain.GetApplicationPath.
                return IsFullUrlRef(Uri)
                    ? Uri
                    : Domain.GetApplicationPath(Uri);
            }
            if (!string.IsNullOrEmpty(ArticleNo))
            {
                var main = Domain.MainClass;
                // Outside a context with a main class, a guest session is created using the
                // culture from the current request. This requires HttpContext.Current.
                if (main is null)
                {
                    main = Main.Create();
                    main.SetCulture(Utility.GetCultureFromCookieOrHost(HttpContext.Current.Request));
                    main.LogonGuest();
                }
                // try to find the product by its articleno
                using (var data = main.CreateDataClass("article"))
                {
                    data.bdSetFilterCondition(ArticleFields.Number, ArticleNo);
                    if (data.bdRequeryFilterCondition() == ErrorCodes.OK
                        && data.bdFetchFirst() == ErrorCodes.OK)
                    {
                        // This writes into the definition object held in the shared map, so the
                        // looked-up group persists for later requests.
                        GroupNumber = data.bdGetInt((int)ArticleFields.GroupNumber);
                        return Domain.Resolve<IUrlProvider>().GetUri(
                            data.bdGetString((int)ArticleFields.Name),
                            ArticleNo,
                            GroupNumber > 0 ? GroupNumber : -1,
                            "product",
                            null);
                    }
                }
                // If the article is not found in the data class, the name comes from
                // ErpServerCommon, or "-" when that value is not a string.
                var articleName = ErpServerCommon.GetArticleValue("name", ArticleNo) as string ?? "-";
                return Domain.Resolve<IUrlProvider>().GetUri(
                    articleName,
                    ArticleNo,
                    GroupNumber > 0 ? GroupNumber : -1,
                    "product",
                    null);
            }

            if (GroupNumber > 0)
            {
                return Domain.Resolve<IUrlProvider>().GetUri(
                    "-",
                    null,
                    GroupNumber,
                    "group",
                    null);
            }

            return null;
        }

        internal static bool IsFullUrlRef(string target)
        {
            return target != null && target.Contains("://");
        }
    }
}

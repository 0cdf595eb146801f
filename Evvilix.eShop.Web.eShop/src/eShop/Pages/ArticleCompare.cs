/*
 * Keeps a per-session list of article numbers to compare and shows them as a filtered article
 * list. Add and Remove are static, session-enabled web methods that script can call, and Page_Load
 * reuses them for the clear, remove and add query parameters. Page_PreRender then builds an
 * article data class filtered to the listed numbers, along with the web attributes visible to the
 * user's groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Services;

namespace Evvilix.eShop.Web.eShop.Pages;

public class ArticleCompare : BaseContentPage
{
    private static readonly char[] _splitKeywords = [',', ';'];
    /// <summary>
    /// Static, so the key is computed once for the whole application from the page name current at
    /// first access, and every later request reuses it.
    /// </summary>
    private static string _compareListSessionKey;

    protected BaseDataClass Articles;
    protected List<WebAttribute> WebAttributes;

    private static string CompareListSessionKey
    {
        get
        {
            if (_compareListSessionKey == null)
            {
                _compareListSessionKey = Domain.GetCurrentPageName() + ".list";
            }
            return _compareListSessionKey;
        }
    }

    public static List<string> CompareList
    {
        get
        {
            // The list is created on first read and stored in the session at once, so callers can
            // change the returned instance and the change persists.
            var list = HttpContext.Current.Session[CompareListSessionKey] as List<string>;
            if (list == null)
            {
                list = new List<string>();
                HttpContext.Current.Session[CompareListSessionKey] = list;
            }
            return list;
        }
    }

    /// <summary>
    /// Accepts one number or several separated by comma or semicolon, and puts each at the front so
    /// the newest is first. When PageSize is positive and the list is full, a new entry drops the
    /// last one. Example with PageSize 3 and [C, B, A]: Add("D;B") first gives [D, C, B], then
    /// moves B to give [B, D, C]. A maxRows of zero means no limit. Blank input returns false.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public static bool Add(string articleNumber)
    {
        if (String.IsNullOrWhiteSpace(articleNumber))
        {
            return false;
        }
        var list = CompareList;
        int maxRows = 0;
        if (Domain.MainClass != null)
        {
            string pageName = Domain.GetCurrentPageName();
            Module module = Domain.MainClass.GetModuleForPage(pageName);
            if (module == null)
            {
                throw new eShopException("No module defined for page: " + pageName);
            }
            maxRows = module.GetProperty<int>("PageSize");
        }
        foreach (var keyword in articleNumber.Split(_splitKeywords))
        {
            if (list.Contains(keyword, StringComparer.OrdinalIgnoreCase))
            {
                list.Remove(keyword);
            }
            else if ((maxRows > 0) && (list.Count == maxRows))
            {
                list.RemoveAt(list.Count - 1);
            }
            list.Insert(0, keyword);
        }

        return true;
    }

    [WebMethod(EnableSession = true)]
    public static bool Remove(string articleNumber)
    {
        if (String.IsNullOrWhiteSpace(articleNumber))
        {
            return false;
        }
        return CompareList.Remove(articleNumber);
    }

    /// <summary>
    /// Clear runs first and Remove runs before Add, so a request with remove=X and add=X ends with
    /// X at the front. Missing parameters arrive as null and are ignored by the blank checks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["clear"] != null)
        {
            // clear compare list.
            CompareList.Clear();
        }

        Remove(Request["remove"]);
        Add(Request["add"]);
    }

    /// <summary>
    /// Runs after Page_Load has updated the list, so the query reflects this request's changes.
    /// </summary>
    protected void Page_PreRender()
    {
        Library.CurrentModule = Domain.MainClass.GetModuleForPage(CurrentPageName);
        if (Library.CurrentModule == null)
        {
            throw new eShopException("No module defined for page: " + CurrentPageName);
        }

        Domain.Resolve<IPageBuilderService>().SetTitle(Text("TXT_PAGE_TITLE", false).ToString());

        Articles = MainClass.CreateDataClass("article");
        Articles.InitPageControl();
        Articles.PageControl.MaxRows = Library.CurrentModule.GetProperty<int>("PageSize");
        Articles.bdSetFilterCondition("Number", CompareList);
        Articles.bdRequeryFilterCondition();

        WebAttributes = Library.CurrentModule.WebAttributes.GetAttributes(true, Library.eShopSession.User.UserGroups);
    }
}

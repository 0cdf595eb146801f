/*
 * Declares a page class whose only member is a protected Repeater named Catalog; it adds no logic
 * of its own to the Page base.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.eShop.Pages.Action;

public class SearchAutocomplete : Page
{
    protected Repeater Catalog;
}

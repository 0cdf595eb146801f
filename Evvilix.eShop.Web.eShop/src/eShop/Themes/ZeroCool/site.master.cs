/*
 * Master page for the ZeroCool theme whose only logic points the form's action at the raw
 * requested URL on load, so postbacks keep the same address and query string.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.eShop.Themes;

namespace Evvilix.eShop.Web.eShop.Themes.ZeroCool;

public class site : EvvilixMasterPage
{
    protected EvvilixTemplate style;
    protected HtmlForm AspNetForm;
    protected EvvilixTemplate TopTemplate;
    protected EvvilixTemplate GroupList;
    protected ContentPlaceHolder MainPlaceHolder;
    protected EvvilixTemplate bannermenu;

    protected void Page_Load(object sender, EventArgs e)
    {
        AspNetForm.Action = Request.RawUrl;
    }
}

/*
 * Web Forms page behind the WordPress route; it fills ContentPlaceHolder with the page for the
 * route's slug.
 */
using System;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.eShop.Pages;

namespace Plugin.WordPress
{
    public class WordPressPage : BaseContentPage
    {
        protected PlaceHolder ContentPlaceHolder;

        protected override void OnPreLoad(EventArgs e)
        {
            ContentPlaceHolder.RenderWordpressContent(RouteData.Values["slug"] as string);
            base.OnPreLoad(e);
        }
    }
}

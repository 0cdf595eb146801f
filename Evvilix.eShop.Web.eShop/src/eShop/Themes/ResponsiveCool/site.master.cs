/*
 * Master page for the ResponsiveCool theme that finishes the head and form just before rendering.
 * The form posts back to the raw requested URL. The page attributes __metaTitle, __metaKeywords
 * and __metaDescription fill the title and meta tags. If the page's items contain
 * HasEvvilixHeader, those three controls are removed or hidden instead. A non-blank
 * __metaGAOrderTracking is copied into GoogleOrderTracking.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Themes;

namespace Evvilix.eShop.Web.eShop.Themes.ResponsiveCool;

public class site : EvvilixMasterPage
{
    protected HtmlHead Head1;
    protected HtmlTitle PageTitle;
    protected HtmlMeta MetaDescription;
    protected HtmlMeta MetaKeywords;
    protected HtmlForm aspnetForm;
    protected ScriptManager AjaxScriptManager;
    protected EvvilixTemplate TopTemplate;
    protected EvvilixTemplate BannerTemplate;
    protected ProductCategoryTemplate GroupListBoxTemplate;
    protected EvvilixTemplate ShoppingCartTemplate;
    protected ContentPlaceHolder MainPlaceHolder;
    protected EvvilixTemplate LanguagesTemplate;

    public string GoogleOrderTracking { get; set; }

    private void TryRemoveControl(HtmlControl control)
    {
        try
        {
            // If removal from the header collection throws, the control is hidden instead, so it
            // still renders nothing.
            Page.Header.Controls.Remove(control);
        }
        catch (Exception) // Header.Controls is a read only collection in some .NET versions.
        {
            control.Visible = false;
        }
    }

    protected override void OnPreRender(EventArgs e)
    {
        // RawUrl includes the query string, so a postback returns to exactly the requested
        // address.
        aspnetForm.Action = Request.RawUrl;

        var main = MainClass;
        // MainClass is the static Domain.MainClass and can be null; in that case no header value
        // changes.
        if (main != null)
        {
            // Set the page title.
            string pageTitle = main.GetAttribute<string>("page", "__metaTitle");
            var titleControl = (Page.Header?.FindControl("PageTitle") as HtmlTitle);
            if (titleControl != null)
            {
                if (Page.Items.Contains("HasEvvilixHeader"))
                {
                    TryRemoveControl(titleControl);
                }
                else if (!string.IsNullOrEmpty(pageTitle))
                {
                    titleControl.Text = pageTitle;
                }
            }

            // Set the page meta keywords.
            string keywords = main.GetAttribute<string>("page", "__metaKeywords");
            var keywordControl = (Page.Header?.FindControl("MetaKeywords") as HtmlMeta);
            if (keywordControl != null)
            {
                if (Page.Items.Contains("HasEvvilixHeader"))
                {
                    TryRemoveControl(keywordControl);
                }
                else if (!String.IsNullOrEmpty(keywords))
                {
                    // Spaces become commas and the result is appended: content "shop" with
                    // keywords "red shoes" gives "shop,red,shoes".
                    keywordControl.Content += ',' + keywords.Replace(' ', ',');
                }
            }

            // Set the page meta description.
            string description = main.GetAttribute<string>("page", "__metaDescription");
            var descControl = (Page.Header?.FindControl("MetaDescription") as HtmlMeta);
            if (descControl != null)
            {
                if (Page.Items.Contains("HasEvvilixHeader"))
                {
                    TryRemoveControl(descControl);
                }
                else if (!String.IsNullOrEmpty(description))
                {
                    // Line breaks become spaces, and the text is appended after one space.
                    descControl.Content += ' ' + description.Replace(Environment.NewLine, " ").Replace('\n', ' ');
                }
            }

            string googleOrderTracking = main.GetAttribute<string>("page", "__metaGAOrderTracking");
            // A blank value leaves any GoogleOrderTracking already assigned untouched.
            if (!String.IsNullOrWhiteSpace(googleOrderTracking))
            {
                GoogleOrderTracking = googleOrderTracking;
            }
        }
    }
}

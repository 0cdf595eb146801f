/*
 * Base class for the shop's pages. It resolves the current page name at PreInit and exposes the
 * shared Main and its library. It also offers helpers that templates call for encoding, product,
 * image and document URLs, file contents and localized texts; the media helpers pass their
 * arguments on to EvvilixScriptProvider. When RenderAsScript is set and a Main exists, rendering
 * writes the processed page script instead of the control tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins.Providers;

namespace Evvilix.eShop.Web.eShop.Pages;

/// <summary>
/// Contains a set of helper methods extending on the Page class commonly used by merchandising solutions.
/// </summary>
public class BasePage : Page
{
    /// <summary>
    /// Set directly by subclasses, as BaseContentPage does after authentication; otherwise filled
    /// from Domain.MainClass on first read.
    /// </summary>
    private Main _mainClass;

    /// <summary>
    /// Returns the name of the current page.
    /// </summary>
    public string CurrentPageName { get; protected set; }

    /// <summary>
    /// When set, the page writes the template of the current page (Main.ProcessScript) instead of its markup.
    /// </summary>
    public bool RenderAsScript { get; set; }

    protected override void Render(HtmlTextWriter writer)
    {
        // Uses the CurrentPageName set in OnPreInit. When MainClass is null, the normal control
        // rendering runs even if RenderAsScript is set.
        if (RenderAsScript && MainClass != null)
        {
            writer.Write(MainClass.ProcessScript(CurrentPageName));
            return;
        }

        base.Render(writer);
    }

    /// <summary>
    /// Returns the MainClass of the current web store.
    /// </summary>
    public Main MainClass
    {
        get
        {
            // A null Domain.MainClass is not cached, so later reads try again.
            return _mainClass ?? (_mainClass = Domain.MainClass);
        }
        set
        {
            _mainClass = value;
        }
    }

    /// <summary>
    /// Returns the Library of the MainClass.
    /// </summary>
    public BaseLibrary Library
    {
        get
        {
            // There is no null check, so reading Library when no Main is available throws.
            return MainClass.Library;
        }
    }

    /// <summary>
    /// Initializes the instance.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected override void OnPreInit(EventArgs e)
    {
        base.OnPreInit(e);

        CurrentPageName = Domain.GetCurrentPageName();
    }

    /// <summary>
    /// Redirect to HTTPS if not set.
    /// </summary>
    /// <param name="useHttps">If true, HTTPS is used regardless of the global setting, otherwise the global setting is used.</param>
    public void SwitchSecurityContext(bool? useHttps)
    {
        // Redirect to HTTPS if not using HTTPS.
        if (!Request.IsSecureConnection)
        {
            // A per-page true forces HTTPS, but false or null does not override the site setting:
            // when that setting is on, every plain HTTP request is redirected. Secure requests are
            // never redirected.
            if ((useHttps == true) ||
                (Domain.Configuration.GeneralConfiguration.UseHttps))
            {
                string url = Regex.Replace(Request.Url.AbsoluteUri, "^http", "https", RegexOptions.IgnoreCase);
                Response.Redirect(url, true);
            }
        }
    }

    /// <summary>
    /// Returns null for null input or for a value that converts to a null string; UrlEncode follows
    /// the same rule.
    /// </summary>
    public static string JsEncode(object value)
    {
        if (value != null)
        {
            string text = value.Convert<string>();
            if (text != null)
            {
                return Utility.JsEncode(text);
            }
        }
        return null;
    }

    public static string UrlEncode(object value)
    {
        if (value != null)
        {
            string text = value.Convert<string>();
            if (text != null)
            {
                return HttpUtility.UrlEncode(text);
            }
        }
        return null;
    }

    public string ProductUrl(string number, string name)
    {
        // Passes the name first, then the number, 0 and the literal "product" to the registered
        // IUrlProvider.
        return Domain.Resolve<IUrlProvider>().GetUri(name, number, 0, "product");
    }

    /// <summary>
    /// Return the URL of an image.
    /// </summary>
    /// <param name="sourceOnly">Set to return only the Src attribute of the img tag.</param>
    /// <param name="source">Either: Name, Path, GUID - if not set, then attempt to autodetect.</param>
    /// <param name="fileArea">Either: 'MediaPictures', 'MediaDocuments', or if not set, then attempt to autodetect.</param>
    public string ImageUrl(bool sourceOnly = true,
                           string path = null,
                           string directory = "images",
                           string name = null,
                           string pictureId = null,
                           string source = null,
                           string fileArea = null,
                           string guid = null,
                           string defPictureId = "missing.picture",
                           bool asyncMode = false,
                           IDictionary<string, object> attributes = null)
    {
        // The provider takes pictureId first and sourceOnly later in its list. attributes is
        // passed as a non-generic IDictionary, so a dictionary type that doesn't implement it
        // arrives as null.
        return EvvilixScriptProvider.ImageTag(pictureId, path, directory, name, source, fileArea, guid, defPictureId, sourceOnly, false, asyncMode, attributes as IDictionary);
    }

    /// <summary>
    /// Return the textual content of a specified file.
    /// </summary>
    /// <param name="fileArea">Either: 'MediaPictures', 'MediaDocuments'.</param>
    public string FileContent(string fileArea = null,
                              string path = null,
                              string dir = null,
                              string name = null,
                              string location = null,
                              int length = -1)
    {
        return EvvilixScriptProvider.GetFileContent(fileArea, path, dir, name, location, length);
    }

    /// <summary>
    /// Return the URL of a document.
    /// </summary>
    /// <param name="path">A path in the Media/Documents folder. Example: 'Brochures/'.</param>
    public string DocumentUrl(string path = null,
                              string dir = null,
                              string name = null,
                              string location = null,
                              bool download = false)
    {
        return EvvilixScriptProvider.GetDocumentUrl(path, dir, name, location, download);
    }

    /// <summary>
    /// Returns a localized text as HtmlString.
    /// </summary>
    /// <param name="textId">Resource identifier starting with 'TXT_' prefix used for texts.</param>
    public IHtmlString Text(string textId, bool includeStyle = true, params object[] args)
    {
        // A missing text shows as its id in question marks, such as ?TXT_TITLE?. With args the
        // text is a format string, so "{0} items" with 3 gives "3 items". The result is an
        // HtmlString and is not HTML-encoded again.
        string missingTextFormat = '?' + textId + '?';
        string formattedText = MainClass.GetText(textId).Localized(true, missingTextFormat);
        return new HtmlString((args != null && args.Length > 0) ? String.Format(formattedText, args) : formattedText);
    }
}

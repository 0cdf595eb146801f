/*
 * Base master page for themes. It exposes the current language and theme folder paths, and, for
 * templates, the shared Main, its library, guest state and the picture, file and text helpers. All
 * of these are read from Domain.MainClass on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;
using System.Web.UI;

namespace Evvilix.eShop.Web.eShop.Themes;

public class EvvilixMasterPage : MasterPage
{
    protected string CurrentLanguage
    {
        get
        {
            // Gives a lower-case two-letter code such as "en", or null when the Main, library or
            // culture is missing.
            return Domain.MainClass?.Library?.CultureInfo?.TwoLetterISOLanguageName?.ToLowerInvariant();
        }
    }

    protected static string ThemeFolder
    {
        get
        {
            return Domain.GetApplicationPath(Domain.ThemeFolderPath?.TrimEnd('/'));
        }
    }

    protected static string GetFromThemeFolder(string path)
    {
        path = path.TrimStart('/');
        return ThemeFolder.TrimEnd('/') + '/' + path;
    }

    #region Transitional methods for compatibility

    public static Main MainClass
    {
        get
        {
            return Domain.MainClass;
        }
    }

    public static BaseLibrary Library
    {
        get
        {
            return MainClass?.Library;
        }
    }

    protected bool IsGuest
    {
        get
        {
            // Not null-checked, unlike Library, so it needs a Main.
            return Domain.MainClass.Library.IsGuest;
        }
    }

    public string Picture(string globalImage = null, string name = null, bool sourceOnly = true, string path = null, string directory = "images", string source = null, string fileArea = null, string guid = null, string missing = null, bool asyncMode = false, IDictionary<string, object> attributes = null)
    {
        return EvvilixScriptProvider.ImageTag(globalImage, path, directory, name, source, fileArea, guid, missing, sourceOnly, false, asyncMode, (attributes as IDictionary));
    }

    public string FileContent(string fileArea = null, string path = null, string dir = null, string name = null, string location = null, int length = -1)
    {
        return EvvilixScriptProvider.GetFileContent(fileArea, path, dir, name, location, length);
    }

    public IHtmlString Text(string textId, params object[] args)
    {
        // Only administrators get the ?TXT_ID? marker for missing texts; for others null is passed
        // as the format. This needs a logged-on session.
        string missingTextFormat = Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators") ? '?' + textId + '?' : null;
        string formattedText = MainClass.GetText(textId).Localized(true, missingTextFormat);
        return new HtmlString((args != null && args.Length > 0) ? String.Format(formattedText, args) : formattedText);
    }

    #endregion
}

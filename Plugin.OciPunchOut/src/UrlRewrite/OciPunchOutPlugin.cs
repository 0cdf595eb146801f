/*
 * Hooks the OCI punch-out pages into the shop as a plugin. It exposes the button and empty-cart
 * control paths by name and maps the login and callback URLs to their pages. At install time it
 * ensures the JSON config exists and registers the punch-out module setting.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Routing;
using Plugin.OciPunchOut;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Plugin.UrlRewrite;

public class OciPunchOutPlugin : EvvilixPlugin
{
    /// <summary>
    /// Called only during Install, so a fresh installer is obtained per install.
    /// </summary>
    readonly Func<IPluginInstaller> installer;
    const string PunchOutModuleName = "PUNCH_OUT";
    const string UseCallbackPagePropertyName = "UseCallbackPage";

    public OciPunchOutPlugin(Func<IPluginInstaller> installer)
    {
        this.installer = installer;
    }

    public override T GetProperty<T>(string name)
    {
        // Names are matched case-insensitively; any other name falls through to the base plugin.
        if (name.Equals("button", StringComparison.OrdinalIgnoreCase))
        {
            return ((string)MapPath("~/oci-button.ascx")).Convert<T>();
        }

        if (name.Equals("empty", StringComparison.OrdinalIgnoreCase))
        {
            return ((string)MapPath("~/empty-cart.ascx")).Convert<T>();
        }

        return base.GetProperty<T>(name);
    }

    public override void RegisterRoutes(RouteCollection routes)
    {
        routes.MapPageRoute("oci_login", "oci/login", MapPath("~/Pages/Login.aspx"));
        // The new route and the legacy file name both reach the same login page.
        routes.MapPageRoute("oci_login_legacy", "login-oci.aspx", MapPath("~/Pages/Login.aspx"));
        routes.MapPageRoute("oci_checkout", "oci/callback", MapPath("~/Pages/punchout.aspx"));
    }

    public override Task Install()
    {
        // Reading Current forces the config to be loaded or, when absent, created on disk.
        var config = OciConfig.Current;
        installer().Module(PunchOutModuleName, module =>
        {
            // Writes the property back with its existing value, so a set value is kept and a
            // missing one becomes false.
            module.SetProperty(UseCallbackPagePropertyName, module.GetProperty(UseCallbackPagePropertyName, false));
        }).Commit();
        return base.Install();
    }
}

// Part of the xsp4 stand-in's fix (see src/Program.cs): IIS gives every web application a host object, which
// HostingEnvironment.QueueBackgroundWorkItem needs. Mono's System.Web makes one (BareApplicationHost) only for
// applications started through ApplicationManager, not for xsp4's, so QueueBackgroundWorkItem threw there.
// The copy of xsp4.exe calls Start from its application host's constructor, in the web application's domain.
// It also starts the ASP.NET cache's expiry timer early (see Start).
using System;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace Xsp4Fix
{
    public static class Hosting
    {
        public static void Start()
        {
            // Mono's Cache makes its expiry timer with the first item that expires; when that item is due at once, the
            // timer's callback can run before the timer is stored and ends the process (NullReferenceException in
            // Cache.ExpireItems). An item due in 30 days, put in first, makes the timer before any other.
            HttpRuntime.Cache.Insert("Xsp4Fix.ExpiryTimer", "", null, DateTime.Now.AddDays(30), System.Web.Caching.Cache.NoSlidingExpiration);
            FieldInfo host = typeof(HostingEnvironment).GetField("Host", BindingFlags.Static | BindingFlags.NonPublic);
            if (host == null || host.GetValue(null) != null)
                return;
            // The host's unload handler tells its ApplicationManager (this domain's) that the application is gone.
            Type type = typeof(HttpRuntime).Assembly.GetType("System.Web.Hosting.BareApplicationHost");
            object instance = Activator.CreateInstance(type, true);
            type.GetField("Manager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, ApplicationManager.GetApplicationManager());
            type.GetField("AppID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(instance, AppDomain.CurrentDomain.FriendlyName);
        }
    }
}

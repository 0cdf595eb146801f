// Part of the xsp4 stand-in's fix (see src/Program.cs): IIS gives every web application a host object, which
// HostingEnvironment.QueueBackgroundWorkItem needs. Mono's System.Web makes one (BareApplicationHost) only for
// applications started through ApplicationManager, not for xsp4's, so QueueBackgroundWorkItem threw there.
// The copy of xsp4.exe calls Start from its application host's constructor, in the web application's domain.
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
            FieldInfo host = typeof(HostingEnvironment).GetField("Host", BindingFlags.Static | BindingFlags.NonPublic);
            if (host != null && host.GetValue(null) == null)
                Activator.CreateInstance(typeof(HttpRuntime).Assembly.GetType("System.Web.Hosting.BareApplicationHost"), true);
        }
    }
}

namespace ASP {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Areas/ZAdmin/Views/Shared/_Sidebar.cshtml")]
    public class _Areas_ZAdmin_Views_Shared__Sidebar_cshtml : System.Web.Mvc.WebViewPage<object> {
        public _Areas_ZAdmin_Views_Shared__Sidebar_cshtml() {
        }
        public override void Execute() {
WriteLiteral("<ul");

WriteLiteral(" class=\"c-sidebar-nav\"");

WriteLiteral(">\r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 196), Tuple.Create("\"", 236)
, Tuple.Create(Tuple.Create("", 203), Tuple.Create<System.Object, System.Int32>(Url.Action("Index", "Dashboard")
, 203), false)
);

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fas fa-tachometer-alt\"");

WriteLiteral("></i> Dashboard\r\n        </a>\r\n    </li>\r\n");

            
            #line 8 "..\..\Areas\ZAdmin\Views\Shared\_Sidebar.cshtml"
      
    if (Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers.EvvilixHelper.EnablePreviewFeatures)
    {

            
            #line default
            #line hidden
WriteLiteral("        <li");

WriteLiteral(" class=\"c-sidebar-nav-title\"");

WriteLiteral(">Managing Content</li>\r\n");

WriteLiteral("         <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n            <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 540), Tuple.Create("\"", 592)
, Tuple.Create(Tuple.Create("", 547), Tuple.Create<System.Object, System.Int32>(Url.Action("ProductGroups", "Configuration")
, 547), false)
);

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fas fa-list-alt\"");

WriteLiteral("></i> Product Groups\r\n            </a>\r\n        </li>\r\n");

            
            #line 19 "..\..\Areas\ZAdmin\Views\Shared\_Sidebar.cshtml"
    }

            
            #line default
            #line hidden
WriteLiteral("    <li");

WriteLiteral(" class=\"c-sidebar-nav-title\"");

WriteLiteral(">Configuration</li>\r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 849), Tuple.Create("\"", 895)
, Tuple.Create(Tuple.Create("", 856), Tuple.Create<System.Object, System.Int32>(Url.Action("General", "Configuration")
, 856), false)
);

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fa fa-cogs\"");

WriteLiteral("></i> General\r\n        </a>\r\n    </li>\r\n    \r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-title\"");

WriteLiteral(">Working With Design</li>\r\n   ");

WriteLiteral("\r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 2115), Tuple.Create("\"", 2155)
, Tuple.Create(Tuple.Create("", 2122), Tuple.Create<System.Object, System.Int32>(Url.Action("Index", "Templates")
, 2122), false)
);

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fa fa-fw fa-edit\"");

WriteLiteral("></i> Templates\r\n        </a>\r\n    </li>\r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 2333), Tuple.Create("\"", 2371)
, Tuple.Create(Tuple.Create("", 2340), Tuple.Create<System.Object, System.Int32>(Url.Action("Index", "Plugins")
, 2340), false)
);

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fa fa-fw fa-bolt\"");

WriteLiteral("></i> Plugins\r\n        </a>\r\n    </li>\r\n    <li");

WriteLiteral(" class=\"c-sidebar-nav-item mt-auto\"");

WriteLiteral(">\r\n        <a");

WriteAttribute("class", Tuple.Create(" class=\"", 2528), Tuple.Create("\"", 2666)
, Tuple.Create(Tuple.Create("", 2536), Tuple.Create("c-sidebar-nav-link", 2536), true)
, Tuple.Create(Tuple.Create(" ", 2554), Tuple.Create<System.Object, System.Int32>(Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.CommitConfigurationRequired ? "c-sidebar-nav-link-success" : ""
, 2555), false)
);

WriteAttribute("href", Tuple.Create(" \r\n           href=\"", 2667), Tuple.Create("\"", 2732)
, Tuple.Create(Tuple.Create("", 2687), Tuple.Create<System.Object, System.Int32>(Url.Action("CommitChanges", "Configuration")
, 2687), false)
);

WriteLiteral(" target=\"_top\"");

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"fas fa-check c-sidebar-nav-icon\"");

WriteLiteral("></i>\r\n            Commit Changes\r\n        </a>\r\n    </li>\r\n     <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 2939), Tuple.Create("\"", 2985)
, Tuple.Create(Tuple.Create("", 2946), Tuple.Create<System.Object, System.Int32>(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("main.aspx")
, 2946), false)
);

WriteLiteral(" target=\"_blank\"");

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fa fa-fw fa-external-link-alt\"");

WriteLiteral("></i> Launch eShop\r\n        </a>\r\n    </li>\r\n     <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <a");

WriteLiteral(" class=\"c-sidebar-nav-link\"");

WriteAttribute("href", Tuple.Create(" href=\"", 3196), Tuple.Create("\"", 3249)
, Tuple.Create(Tuple.Create("", 3203), Tuple.Create<System.Object, System.Int32>(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("admin/admin.aspx")
, 3203), false)
);

WriteLiteral(" target=\"_blank\"");

WriteLiteral(">\r\n            <i");

WriteLiteral(" class=\"c-sidebar-nav-icon fas fa-external-link-square-alt\"");

WriteLiteral("></i> Open Classic Admin\r\n        </a>\r\n    </li>\r\n     <li");

WriteLiteral(" class=\"c-sidebar-nav-item\"");

WriteLiteral(">\r\n        <form");

WriteAttribute("action", Tuple.Create(" action=\"", 3444), Tuple.Create("\"", 3492)
, Tuple.Create(Tuple.Create("", 3453), Tuple.Create<System.Object, System.Int32>(Url.Action("RestartAppDomain", "Plugins")
, 3453), false)
);

WriteLiteral(" method=\"post\"");

WriteLiteral(" name=\"reloadform\"");

WriteLiteral(">\r\n            <a");

WriteLiteral(" href=\"#\"");

WriteAttribute("class", Tuple.Create(" class=\"", 3551), Tuple.Create("\"", 3654)
, Tuple.Create(Tuple.Create("", 3559), Tuple.Create("c-sidebar-nav-link", 3559), true)
, Tuple.Create(Tuple.Create(" ", 3577), Tuple.Create<System.Object, System.Int32>(Evvilix.eShop.Web.Base.Plugins.PluginManager.RestartPending ? "c-sidebar-nav-link-warning text-dark" : ""
, 3578), false)
);

WriteLiteral(" onclick=\"if (confirm(\'Are you sure you want to restart Evvilix eShop?\')) { reloadf" +
"orm.submit() }\"");

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"fas fa-sync fa-will-spin c-sidebar-nav-icon text-dark\"");

WriteLiteral("></i>\r\n                <span");

WriteLiteral(" data-submit-text=\"Reloading system...\"");

WriteLiteral(">Reload System</span>\r\n            </a>\r\n        </form>\r\n     </li>\r\n</ul>");

        }
    }
}
#pragma warning restore 1591

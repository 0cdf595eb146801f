#pragma warning disable 1591

namespace ASP
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Areas/ZAdmin/Views/_ViewStart.cshtml")]
    public class _Areas_ZAdmin_Views__ViewStart_cshtml : System.Web.Mvc.ViewStartPage
    {
public override void Execute()
{


WriteLiteral("\r\n");



  
  Layout = "~/Areas/ZAdmin/Views/Shared/_Layout.cshtml";



}
    }
}
#pragma warning restore 1591

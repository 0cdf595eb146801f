#pragma warning disable 1591

namespace ASP
{
    #line hidden
    using System;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;
    using System.Web.Optimization;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using Newtonsoft.Json;
    using Evvilix.eShop.Web.eShop;
    using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers;
    using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers;
    using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Models;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorGenerator", "2.0.0.0")]
    [System.Web.WebPages.PageVirtualPathAttribute("~/Areas/ZAdmin/Views/Templates/Index.cshtml")]
    public class _Areas_ZAdmin_Views_Templates_Index_cshtml : System.Web.Mvc.WebViewPage<dynamic>
    {
        public _Areas_ZAdmin_Views_Templates_Index_cshtml()
        {
        }
        public override void Execute()
        {

     ViewBag.Title = "Template Editor";
     ViewBag.Container = "";
     ViewBag.HideFooter = true;

WriteLiteral("\r\n<div");

WriteLiteral(" id=\"main-container\"");

WriteLiteral(" class=\"template-editor overflow-hidden\"");

WriteLiteral(" spellcheck=false");

WriteLiteral(">\r\n    <div");

WriteLiteral(" class=\"d-flex overflow-hidden\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" class=\"action-buttons\"");

WriteLiteral(">\r\n            <button");

WriteLiteral(" class=\"btn btn-default btn-xs\"");

WriteLiteral(" data-bind=\"click: $root.ToggleShowFileExplorer\"");

WriteLiteral(" title=\"Explorer\"");

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"far fa-fw fa-copy\"");

WriteLiteral("></i>\r\n            </button> \r\n            <button");

WriteLiteral(" class=\"btn btn-default btn-xs\"");

WriteLiteral(" data-bind=\"click: $root.CreateNewFile\"");

WriteLiteral(" title=\"New\"");

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"fas fa-fw fa-file\"");

WriteLiteral("></i>\r\n            </button> \r\n            <!-- ko with: CurrentFile --> \r\n   " +
"             <button");

WriteLiteral(" class=\"btn btn-default btn-xs\"");

WriteLiteral(" id=\"action-save\"");

WriteLiteral(" title=\"Save\"");

WriteLiteral(" data-bind=\"css: { \'disabled\': !Dirty() || IsReservedName() }, click: S" +
"ave\"");

WriteLiteral(">\r\n                    <i");

WriteLiteral(" class=\"fa fa-fw fa-save\"");

WriteLiteral("></i>\r\n                </button>\r\n                <button");

WriteLiteral(" data-bind=\"click: AddPrefix, visible: IsReservedName\"");

WriteLiteral(" title=\"Unlock\"");

WriteLiteral(" class=\"btn btn-default btn-xs\"");

WriteLiteral(" type=\"button\"");

WriteLiteral(">\r\n                    <i");

WriteLiteral(" class=\"fa fa-fw fa-lock\"");

WriteLiteral(" ></i>\r\n                </button>\r\n            <!-- /ko -->\r\n        </div>\r\n   " +
"     <div");

WriteLiteral(" class=\"open-files-container\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" data-bind=\"foreach: OpenFiles\"");

WriteLiteral(" class=\"open-files\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"file\"");

WriteLiteral(" data-bind=\"css: { \'active\': $root.CurrentFile() === $data}\"");

WriteLiteral(">\r\n                    <a");

WriteLiteral(" data-bind=\"htmlEditable: Filename, click: $root.SetCurrentFile, contentEditable: $ro" +
"ot.CurrentFile() === $data && !IsReservedName(), visible: !IsLoading(), attr: { title: " +
"Filename }\"");

WriteLiteral("></a>\r\n                    <span");

WriteLiteral(" data-bind=\"visible: IsLoading()\"");

WriteLiteral(">Loading file...</span>\r\n                    <a");

WriteLiteral(" class=\"file-action pl-2 pointer\"");

WriteLiteral(" data-bind=\"click: $root.CloseFile\"");

WriteLiteral(">\r\n                        <i");

WriteLiteral(" class=\"fa fa-fw fa-times\"");

WriteLiteral(" data-bind=\"css: { \'fa-times\': !Dirty(), \'fa-times-circle\' : Dirty }\"");

WriteLiteral("></i>\r\n                    </a>\r\n                </div>\r\n            </div>\r" +
"\n        </div>\r\n    </div>\r\n    <div");

WriteLiteral(" class=\"d-flex overflow-hidden\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" id=\"filelist\"");

WriteLiteral(" class=\"filelist\"");

WriteLiteral(" data-bind=\"css: { \'hidden\': !ShowFileExplorer() }\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"filelist-header p-1\"");

WriteLiteral(" data-bind=\"visible: OpenFiles().length > 0\"");

WriteLiteral(">Open Files</div>\r\n            <!-- ko foreach: OpenFiles -->\r\n                <a");

WriteLiteral(" data-bind=\"text: Filename, click: $root.SetCurrentFile, css: { \'active\': $root.Curren" +
"tFile() === $data}\"");

WriteLiteral("></a>\r\n            <!-- /ko -->\r\n          \r\n            <div");

WriteLiteral(" class=\"filelist-header p-1\"");

WriteLiteral(" data-bind=\"click: $root.ToggleOpen.bind($data)\"");

WriteLiteral(">\r\n                Themes\r\n            </div>\r\n            <!-- ko foreac" +
"h: AvailableDesigns -->\r\n               <div");

WriteLiteral(" class=\"filelist-header toggler\"");

WriteLiteral(" data-bind=\"\"");

WriteLiteral(">\r\n                    <i");

WriteLiteral(" class=\"fas fa-fw\"");

WriteLiteral(" data-bind=\"css: { \'fa-caret-down\': $root.IsOpen($data), \'fa-caret-right\': !$root.IsO" +
"pen($data) }, click: $root.ToggleOpen.bind($data)\"");

WriteLiteral("></i> \r\n                   <span");

WriteLiteral(" data-bind=\"text: $data, click: $root.ToggleOpen.bind($data)\"");

WriteLiteral("></span>\r\n               </div>\r\n                <div");

WriteLiteral(" data-bind=\"if: $root.IsOpen($data)\"");

WriteLiteral(">\r\n                    <a");

WriteLiteral(" data-bind=\"click: $root.OpenFile.bind($data, \'master\', $data), css: { \'active\': $ro" +
"ot.IsCurrentFile(\'master\', $data) }\"");

WriteLiteral(">\r\n                        site.master\r\n                    </a>\r\n                " +
"    <a");

WriteLiteral(" data-bind=\"click: $root.OpenFile.bind($data, \'css\', $data), css: { \'active\': $root" +
".IsCurrentFile(\'css\', $data)}\"");

WriteLiteral(">\r\n                        site.css\r\n                    </a>\r\n                  " +
"  <a");

WriteLiteral(" data-bind=\"click: $root.OpenFile.bind($data, \'js\', $data), css: { \'active\':  $root" +
".IsCurrentFile(\'js\', $data) }\"");

WriteLiteral(">\r\n                        site.js\r\n                    </a>\r\n                " +
"    <a");

WriteLiteral(" data-bind=\"attr: { href: \'templates/preview/\' + $data }\"");

WriteLiteral(" target=\"_blank\"");

WriteLiteral(" class=\"btn btn-sm text-left pull-right\"");

WriteLiteral(" data-with-reload><i");

WriteLiteral(" class=\"fas fa-fw fa-external-link-alt\"");

WriteLiteral("></i> Open Preview</a>\r\n                </div>\r\n            <!-- /ko -->\r" +
"\n             <div");

WriteLiteral(" class=\"filelist-header p-1\"");

WriteLiteral(" data-bind=\"click: $root.ToggleOpen.bind($data)\"");

WriteLiteral(">\r\n                Templates\r\n            </div>\r\n            <div");

WriteLiteral(" class=\"filelist-header toggler\"");

WriteLiteral("  data-bind=\"click: $root.ToggleShowCustomFiles\"");

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"fas fa-fw\"");

WriteLiteral(" data-bind=\"css: { \'fa-caret-down\': $root.ShowCustomFiles, \'fa-caret-right\': !$ro" +
"ot.ShowCustomFiles() }\"");

WriteLiteral("></i> Custom\r\n            </div>\r\n            <!-- ko foreach: AvailableFiles -" +
"->\r\n            <a");

WriteLiteral(" data-bind=\"visible: !$root.IsReservedName($data) && $root.ShowCustomFiles, text: $" +
"data, click: $root.OpenTemplate, css: { \'active\': $root.CurrentFile() !== undefined &" +
"& $root.CurrentFile().Filename() === $data, \'reserved\': $root.IsReservedName($data) }" +
", attr: { title: $data }\"");

WriteLiteral(">\r\n            </a>\r\n            <!-- /ko -->\r\n            <div");

WriteLiteral(" class=\"filelist-header toggler\"");

WriteLiteral(" data-bind=\"click: $root.ToggleShowReservedFiles\"");

WriteLiteral(">\r\n                <i");

WriteLiteral(" class=\"fas fa-fw\"");

WriteLiteral(" data-bind=\"css: { \'fa-caret-down\': $root.ShowReservedFiles, \'fa-caret-right\': !" +
"$root.ShowReservedFiles() }\"");

WriteLiteral("></i> Original\r\n            </div>\r\n            <!-- ko foreach: AvailableFiles -" +
"->\r\n            <a");

WriteLiteral(" data-bind=\"visible: $root.IsReservedName($data) && $root.ShowReservedFiles, text: $" +
"data, click: $root.OpenTemplate, css: { \'active\': $root.CurrentFile() !== undefined &" +
"& $root.CurrentFile().Filename() === $data, \'reserved\': $root.IsReservedName($data) }" +
", attr: { title: $data }\"");

WriteLiteral("></a>\r\n            <!-- /ko -->\r\n        </div>\r\n  \r\n        <!" +
"-- ko foreach: OpenFiles -->\r\n            <div");

WriteLiteral(" class=\"flex-grow-1 editor\"");

WriteLiteral(" data-bind=\"ace: Filecontent, aceOptions: { completers: IsTemplate() ? $root.Complet" +
"ers : [], mode: Filetype, windowId: Filename, theme: $root.AceTheme(), wrap: true, re" +
"adOnly: IsReservedName, errors: Errors(), scrollTop: ScrollTop, focus: $data === $roo" +
"t.CurrentFile() }, css: { \'active\': $data === $root.CurrentFile() }\"");

WriteLiteral("></div>\r\n        <!-- /ko -->\r\n\r\n        <!-- ko with: CurrentFile -->\r\n        " +
"<div");

WriteLiteral(" class=\"d-none d-lg-block sidebar-right\"");

WriteLiteral(" data-bind=\"if: IsTemplate\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"panel panel-default panel-texts\"");

WriteLiteral(" data-bind=\"visible: Texts().length > 0\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"panel-heading\"");

WriteLiteral(">Texts</div>\r\n                <div");

WriteLiteral(" class=\"panel-body\"");

WriteLiteral(">\r\n                    <ul");

WriteLiteral(" data-bind=\"foreach: Texts\"");

WriteLiteral(" class=\"list-unstyled\"");

WriteLiteral(">\r\n                        <li");

WriteLiteral(" data-bind=\"text: $data\"");

WriteLiteral(" class=\"no-overflow\"");

WriteLiteral("></li>\r\n                    </ul>\r\n                </div>\r\n            </" +
"div>\r\n            \r\n            <div");

WriteLiteral(" class=\"panel panel-default panel-texts\"");

WriteLiteral(" data-bind=\"visible: MatchingModules().length > 0\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"panel-heading\"");

WriteLiteral(">Modules</div>\r\n                <div");

WriteLiteral(" class=\"panel-body\"");

WriteLiteral(" >\r\n                    <!-- ko foreach: MatchingModules -->\r\n                    <" +
"div");

WriteLiteral(" style=\"margin-bottom: 3px\"");

WriteLiteral(" class=\"dropdown\"");

WriteLiteral(">\r\n                        <button");

WriteLiteral(" type=\"button\"");

WriteLiteral(" class=\"btn btn-sm btn-block btn-secondary dropdown-toggle no-overflow\"");

WriteLiteral(" data-toggle=\"dropdown\"");

WriteLiteral(" style=\"text-align: left; width:100%;\"");

WriteLiteral(">\r\n                           <!-- ko text: $data --><!-- /ko -->\r\n              " +
"          </button>\r\n                           \r\n                        <div");

WriteLiteral("  class=\"dropdown-menu dropdown-menu-right\"");

WriteLiteral(">\r\n                            <div");

WriteLiteral(" class=\"dropdown-header p-1\"");

WriteLiteral(">\r\n                                OPEN\r\n                            </div>\r\n   " +
"                         <a");

WriteLiteral(" class=\"dropdown-item text-dark p-1\"");

WriteLiteral(" data-bind=\"attr: { href: \'");

Write(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("main.aspx?page="));

WriteLiteral("\' + $data }\"");

WriteLiteral(" target=\"_blank\"");

WriteLiteral(">Open</a>\r\n                            <a");

WriteLiteral(" class=\"dropdown-item text-dark p-1\"");

WriteLiteral(" data-bind=\"attr: { href: \'");

Write(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("main.aspx?page="));

WriteLiteral("\' + $data }\"");

WriteLiteral(" data-with-reload>Open with live reload</a>\r\n                            <!-- ko i" +
"f: !$parent.Dirty() -->\r\n                            <div");

WriteLiteral(" class=\"dropdown-header p-1\"");

WriteLiteral(">\r\n                                UPDATE DESIGN\r\n                            </d" +
"iv>\r\n                            <!-- ko foreach: $root.AvailableDesigns -->\r\n           " +
"                     <a");

WriteLiteral(" class=\"dropdown-item text-dark p-1\"");

WriteLiteral(" href=\"#\"");

WriteLiteral(" data-bind=\"text: $data, click: function () { $root.CurrentFile().SetForModule($pa" +
"rent, $data) }\"");

WriteLiteral(" ></a>\r\n                            <!-- /ko -->\r\n                            <!-- " +
"/ko -->\r\n                        </div>\r\n                    </div>\r\n             " +
"       <!-- /ko -->\r\n            </div>\r\n            </div>\r\n            <div");

WriteLiteral(" class=\"panel panel-default panel-texts\"");

WriteLiteral(">\r\n                <div");

WriteLiteral(" class=\"panel-heading\"");

WriteLiteral(">Add new module</div>\r\n                <div");

WriteLiteral(" class=\"panel-body\"");

WriteLiteral(">\r\n                    <div");

WriteLiteral(" class=\"dropdown mt-1\"");

WriteLiteral(">\r\n                        <div");

WriteLiteral(" class=\"input-group input-group-sm\"");

WriteLiteral(">\r\n                            <input");

WriteLiteral(" type=\"text\"");

WriteLiteral(" class=\"form-control\"");

WriteLiteral(" placeholder=\"MODULENAME\"");

WriteLiteral(" id=\"new-module-name\"");

WriteLiteral(" data-bind=\"attr: { disabled: Dirty }\"");

WriteLiteral(" />\r\n                            <span");

WriteLiteral(" class=\"input-group-append\"");

WriteLiteral(">\r\n                                <button");

WriteLiteral(" class=\"btn btn-secondary dropdown-toggle\"");

WriteLiteral(" data-bind=\"attr: { disabled: Dirty }\"");

WriteLiteral(" data-toggle=\"dropdown\"");

WriteLiteral(">\r\n                                </button>\r\n                                <div");

WriteLiteral(" class=\"dropdown-menu dropdown-menu-right\"");

WriteLiteral(">\r\n                                    <div");

WriteLiteral(" class=\"dropdown-header p-1\"");

WriteLiteral(">\r\n                                        SET FOR DESIGN\r\n                    " +
"                </div>\r\n                                    <!-- ko foreach: $root.Availabl" +
"eDesigns -->\r\n                                        <a");

WriteLiteral(" href=\"#\"");

WriteLiteral(" class=\"dropdown-item text-dark p-1\"");

WriteLiteral(" data-bind=\"text: $data, click: function () { $root.CurrentFile().SetForModule($(\'#n" +
"ew-module-name\').val(), $data) }\"");

WriteLiteral("></a>\r\n                                    <!-- /ko -->\r\n                         " +
"       </div>\r\n                            </span>\r\n                        </div>\r" +
"\n                    </div>\r\n                </div>\r\n            </div>\r\n        " +
"</div>\r\n        <!-- /ko -->\r\n        <!-- ko if: !CurrentFile() -->\r\n        <div");

WriteLiteral(" class=\"empty-workspace flex-grow-1 editor active\"");

WriteLiteral(">\r\n        </div>\r\n        <!-- /ko -->\r\n     </div>\r\n    \r\n    <div");

WriteLiteral(" class=\"navbar navbar-default navbar-fixed-bottom\"");

WriteLiteral(" role=\"navigation\"");

WriteLiteral(" style=\"padding-top: 5px\"");

WriteLiteral(" data-bind=\"css: { \'bg-danger\': MessageStyle() == \'danger\', \'bg-success\': MessageS" +
"tyle() == \'success\' }\"");

WriteLiteral(">\r\n        <div");

WriteLiteral(" class=\"flex-grow-1\"");

WriteLiteral(">\r\n            <div");

WriteLiteral(" class=\"text-white\"");

WriteLiteral(" data-bind=\"visible: Message() != null\"");

WriteLiteral(">\r\n                <span");

WriteLiteral(" data-bind=\"text: Message\"");

WriteLiteral("></span>\r\n                <!-- ko with: CurrentFile --> \r\n                <span");

WriteLiteral(" data-bind=\"visible: Errors().length > 0\"");

WriteLiteral(" class=\"text-warning\"");

WriteLiteral(">\r\n                    <i");

WriteLiteral(" class=\"fa fa-fw fa-exclamation-triangle\"");

WriteLiteral("></i> You must resolve all errors before saving.\r\n                </span>\r\n   " +
"             <!-- /ko -->\r\n            </div>\r\n        </div>   \r\n        <div");

WriteLiteral(" class=\"btn-group btn-group-sm dropup\"");

WriteLiteral(">\r\n          <button");

WriteLiteral(" type=\"button\"");

WriteLiteral(" class=\"btn btn-secondary dropdown-toggle\"");

WriteLiteral(" data-toggle=\"dropdown\"");

WriteLiteral(" aria-haspopup=\"true\"");

WriteLiteral(" aria-expanded=\"false\"");

WriteLiteral(">\r\n           Editor Theme\r\n          </button>\r\n          <div");

WriteLiteral(" class=\"dropdown-menu dropdown-menu-right\"");

WriteLiteral(">\r\n              <!-- ko foreach: [\'clouds_midnight\', \'chrome\', \'github\', \'monokai" +
"\'] -->\r\n             <a");

WriteLiteral(" class=\"dropdown-item pointer\"");

WriteLiteral(" data-bind=\"click: $root.SetTheme, text: $data, css: { \'active\': $data === $root.Ac" +
"eTheme() } \"");

WriteLiteral("></a>\r\n             <!-- /ko -->\r\n          </div>\r\n        </div>\r\n   " +
" </div>\r\n\r\n            \r\n</div>\r\n");

            DefineSection("scripts", () => {

WriteLiteral("\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/lodash.js/4.17.15/lodash.min.js\"");

WriteLiteral(" integrity=\"sha256-VeNaFBVDhoX3H+gJ37DpT/nTuZTdjYro9yBruHjVmoQ=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/ace.js\"");

WriteLiteral(" integrity=\"sha256-C7DTYRJLG+B/VEzHGeoPMw699nsTQYPAXHKXZb+q04E=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/theme-clouds_midnight.js\"");

WriteLiteral(" integrity=\"sha256-zitdaz+uDVYY51A3oDrXdvqsBKWJfJJEGl1HIu8KWpA=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/mode-html.js\"");

WriteLiteral(" integrity=\"sha256-+LuWQyoA65gA+u1R8aXl/CeNMelII6+kEngEgjYECfI=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/ext-keybinding_menu.js\"");

WriteLiteral(" integrity=\"sha256-Jb31vAB+nVtnu97g4M7NjfQ7UH9J5/GaESqS/gI1v/w=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/mode-javascript.js\"");

WriteLiteral(" integrity=\"sha256-9nVHCZW1SuyhaVgqmPk1XutGn+g/ASVBiVAheioldo4=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/mode-css.js\"");

WriteLiteral(" integrity=\"sha256-ejRV6HoEO4cwL/ZQ6sKQynq563ad5yVQMYZX4yQIX3U=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/worker-css.js\"");

WriteLiteral(" integrity=\"sha256-ccgNQr3XCEtzYPBz2F/kxb1sHXvvhErq31Vy7t9YoOo=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/worker-javascript.js\"");

WriteLiteral(" integrity=\"sha256-Sq/VIX44ibOzYFujZjGNbSPIkh72sK7a88j5Fyv8EUY=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/ext-language_tools.js\"");

WriteLiteral(" integrity=\"sha256-5GsAp93HE/XYlhrUPMw4VBAoawG9n3c7+DbQE4tRwW0=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/ace/1.4.7/ext-beautify.js\"");

WriteLiteral(" integrity=\"sha256-XURxU9F6YJl7wYVNfD4/aztOdXJyQ9vZ/03hyUknaOU=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script");

WriteLiteral(" src=\"https://cdnjs.cloudflare.com/ajax/libs/moment.js/2.24.0/moment.min.js\"");

WriteLiteral(" integrity=\"sha256-4iQZ6BVL4qNKlQ27TExEhBN1HFPvAvAMbFavKKosSWQ=\"");

WriteLiteral(" crossorigin=\"anonymous\"");

WriteLiteral("></script>\r\n    <script>\r\n        window.__evvilix_eshop_editor_props = {\r\n      " +
"       prefix: \'");

            Write(Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.Client);

WriteLiteral("\'\r\n        }\r\n    </script>\r\n    <script");

WriteLiteral(" type=\"application/json\"");

WriteLiteral(" id=\"evvilixMetaData\"");

WriteLiteral(">");

Write(Html.Raw(JsonConvert.SerializeObject(new AutoCompleteData())));

WriteLiteral("</script>\r\n    <script");

WriteLiteral(" type=\"application/json\"");

WriteLiteral(" id=\"availableTemplates\"");

WriteLiteral(">");

Write(Html.Raw(JsonConvert.SerializeObject(RepositoryHelpers.ListFilesFromRepository("Templates"))));

WriteLiteral("</script>\r\n    <script");

WriteLiteral(" type=\"application/json\"");

WriteLiteral(" id=\"availableDesigns\"");

WriteLiteral(">");

Write(Html.Raw(JsonConvert.SerializeObject(TemplatesController.AvailableDesigns())));

WriteLiteral("</script>\r\n");

WriteLiteral("    ");

Write(Scripts.Render("~/Scripts/templateEditor"));

WriteLiteral("\r\n");
            });

WriteLiteral("\r\n");

            DefineSection("head", () => {

WriteLiteral(@"
<style>
    .c-main {
        padding-top: 0;
        background: #2F353A;
        background-position: center center;
        background-repeat: no-repeat;
    }

    .c-body, .c-wrapper, .c-main, body {
        overflow: hidden;
    }

    header .c-subheader, .c-footer {
        display: none;
    }
</style>   
");

            });
        }
    }
}
#pragma warning restore 1591

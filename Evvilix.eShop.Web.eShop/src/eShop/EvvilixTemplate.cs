/*
 * Web control that turns a named script template into page content and splices ASP.NET user
 * controls into it. OnLoad takes HTML from the preset Content, from a per-control cache, from
 * inline TemplateContent run through the script processor, or by processing the template named by
 * TemplateName. It strips main/cart target attributes, then cuts the HTML at
 * <!--asp.control[path?attrs]--> markers and adds the literal chunks and loaded controls as
 * children in document order. Marker attributes are URL-decoded and assigned to matching writable
 * properties by reflection. At render time the children are wrapped in a div named after the
 * template, unless RawOutput is set or the name is not a known module or page.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Template;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.eShop {
    [ToolboxData("<{0}:EvvilixTemplate runat=server></{0}:EvvilixTemplate>")]
    public class EvvilixTemplate : WebControl
    {
        /// <summary>
        /// Cache entry shared across requests, keyed by control ID plus Main id. Content is cleared
        /// whenever the vary-by values or the culture change, so the next request rebuilds it.
        /// </summary>
        private class CachedTemplate
        {
            public string Params { get; set; }
            public string Content { get; set; }
            public string CurrentCulture { get; set; }
        }

        public EvvilixTemplate()
        {
            // Defaults are a ten-minute cache lifetime and target stripping on. Output caching is
            // off unless CacheOutput is set.
            CacheLifetime = TimeSpan.FromMinutes(10);
            CleanTargets = true;
        }

        /// <summary>
        /// Read only when a new cache entry is inserted, so changing it does not extend an entry
        /// that already exists.
        /// </summary>
        public TimeSpan CacheLifetime { get; set; }

        /// <summary>
        /// Forced to false in OnLoad whenever Content or TemplateContent is set.
        /// </summary>
        public bool CacheOutput { get; set; }

        /// <summary>
        /// Define what varying parameters the cache output supports.
        /// </summary>
        public string CacheVaryByParam { get; set; }

        /// <summary>
        /// Use the request paramters in ML.Process
        /// </summary>
        [Obsolete("Not used")]
        public bool UseRequestAttributes { get; set; }

        public string TemplateName { get; set; }

        /// <summary>
        /// Doesn't wrap output in any HTML tags like DIV (for inserting html in <head>...</head>)
        /// </summary>
        public bool RawOutput { get; set; }

        /// <summary>
        /// Remove target attribute from the output
        /// </summary>
        public bool CleanTargets { get; set; }

        /// <summary>
        /// A non-null value here bypasses template processing and turns off caching.
        /// </summary>
        public string Content { get; set; }
        public string TemplateContent { get; set; }

        private static readonly Regex _relativeUrlParser = new Regex(@"(href|src)(\s*=\s*[""|'])\s*(\w+(/|.aspx))",
                                                                    RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches target attributes whose value is main, cart or empty. These are removed from
        /// processed output when CleanTargets is set.
        /// </summary>
        private static readonly Regex _anchorTargetParser = new Regex(@"\btarget=[""|'](main|cart)?[""|']",
                                                                     RegexOptions.Compiled);
        protected override void OnLoad(EventArgs e)
        {
            Main mainClass = Domain.MainClass;
            // Without a Main instance nothing is added. Returning here also skips base.OnLoad, so
            // Load handlers are not raised.
            if (mainClass == null) return;

            string content = Content;
            CachedTemplate cache = null;
            if (!string.IsNullOrEmpty(Content) || !string.IsNullOrEmpty(TemplateContent))
            {
                // no caching with the templates
                CacheOutput = false;
            }

            if (CacheOutput)
            {
                // One entry per control ID and Main id, so two controls with the same ID under one
                // Main share an entry.
                string key = ID + '-' + mainClass.Id;
                cache = Domain.Cache[key] as CachedTemplate;
                
                // A missing or expired entry is replaced at once by an empty one. Its Content is
                // filled after processing below.
                if (cache == null)
                {
                    cache = new CachedTemplate();
                    Domain.Cache.Insert(key, cache, CacheLifetime, ZCacheItemPriority.Normal);
                }

                if (!string.IsNullOrEmpty(CacheVaryByParam))
                {
                    // Check for the allowed changing parameters to be rendered in the cache
                    bool paramFound = false;
                    // Example: "cat,page" with query cat=5 and no page value gives param "5||".
                    // When none of the names is present, the existing entry is kept as it is.
                    string[] keys = CacheVaryByParam.Split(',');
                    string param = null;
                    foreach (string tag in keys)
                    {
                        // Request.Params covers the query string, form, cookies and server
                        // variables. Route values are used only when none of these has the name.
                        string value = (Page.Request.Params[tag]
                                        ?? Page.RouteData?.Values?[tag])?.ToString();
                        if (value != null)
                            paramFound = true;
                        param = param + value + '|'; 
                    }

                    // The cached content is dropped only when some parameter is present and the
                    // joined string differs from the stored one.
                    if (paramFound && cache.Params != param)
                    {
                        cache.Params = param;
                        cache.Content = null;
                    }
                }

                // Check the culture for which the page is cached
                string culture = mainClass.Library.CurrentCulture;
                // A culture switch invalidates the entry, so cached HTML is never served in
                // another language.
                if (cache.CurrentCulture != culture)
                {
                    cache.CurrentCulture = culture;
                    cache.Content = null;
                }

                // Null when the entry is new or was just invalidated, which triggers processing
                // below.
                content = cache.Content;
            }

            // The inline script is parsed and executed on every load. The processor receives
            // content by ref and can replace it.
            if (!string.IsNullOrEmpty(TemplateContent))
            {
                // The template content contains the raw HTML content so no prior
                // escaping or parsing is done.
                ScriptParser scriptParser = new ScriptParser(TemplateContent);
                ParsedScript parsed = scriptParser.ParseScript();
                Domain.MainClass.ScriptProcessor.ExecuteScript(parsed, ref content);
            }

            // Processing runs only when the preset content, the inline script and the cache all
            // left content null.
            if (content == null)
            {
                // Process, cleanup the response of HTML targets to the main window
                content = ProcessScriptPage(mainClass, TemplateName);
                // Target stripping happens before the result is stored, so a later cache hit is
                // already cleaned.
                if (!string.IsNullOrEmpty(content) && CleanTargets)
                    content = _anchorTargetParser.Replace(content, "");

                // Store the content to cache
                if (cache != null)
                    cache.Content = content;
            }

            if (!string.IsNullOrEmpty(content))
            {
                // If the content is not null or not blank, split and verify if there are any child controls,
                // add them accordingly to the page. This is important for adding global rather then page local
                // controls
                int index;
                int start = 0;
                // One counter is shared by literals and loaded controls, so the generated child
                // IDs stay distinct within this control.
                int id = 0;

                // Example: "A<!--asp.control[~/x.ascx?Size=3]-->B" yields literal "A", control
                // ~/x.ascx with Size set to 3, and then literal "B" after the loop.
                while ((index = content.IndexOf("<!--asp.control[", start)) != -1)
                {
                    string html = content.Substring(start, index - start);
                    if (!String.IsNullOrEmpty(html)) 
						Controls.Add(new LiteralControl(html) { ID = ID + (id++) });

                    start = index + "<!--asp.control[".Length;
                    // The closing ]--> is searched from just after the opener, so a terminator
                    // that appears earlier in the text is not matched.
                    index = content.IndexOf("]-->", start);

                    string query = content.Substring(start, index - start);
                    start = index + "]-->".Length;

                    string control_attributes = null;
                    // Everything after the first ? is a query-style attribute list. The part
                    // before it is the path given to LoadControl.
                    int qattr = query.IndexOf('?');
                    if (qattr != -1) {
                        control_attributes = query.Substring(qattr + 1);
                        query = query.Substring(0, qattr);
                    }

                    // A control that fails to load becomes a literal warning, so the rest of the
                    // page still renders.
                    Control child = TryLoadControl(query);
                    child.ID = TemplateName + (id++);
                    
                    if (!string.IsNullOrEmpty(control_attributes)) {
                        // Pairs without = are skipped. For a=b=c only a and b are used.
                        var values = from parameter in control_attributes.Split('&')
                      					 let keyValue = parameter.Split('=')
                      					 where keyValue.Length > 1
                      					 let key = HttpUtility.UrlDecode(keyValue[0])
                                         let value = HttpUtility.UrlDecode(keyValue[1])
                                         select new { key, value };

                        var properties = child.GetType().GetProperties();
                        foreach (var param in values) {
                            // Names are matched case-insensitively. Unknown or read-only keys are
                            // ignored.
                            var prop = properties.FirstOrDefault(p => p.CanWrite && p.Name.Equals(param.key, StringComparison.OrdinalIgnoreCase));
                            if (prop != null)
                            {
                                try
                                {
                                    // Convert.ChangeType turns the string into simple types such
                                    // as int or bool. On failure the error is logged and the
                                    // property keeps its value.
                                    var safe_value = Convert.ChangeType(param.value, prop.PropertyType);
                                    prop.SetValue(child, safe_value, null);
                                }
                                catch(Exception ex)
                                {
                                    Logging.Log(LogContent.File, "Unable to set property "+param.key+" to control "+query, ex);
                                }
                            }
                        }
                    }
                    Controls.Add(child);
                }

                // Add the final verison of the content
                string contents = content.Substring(start);
                if (!String.IsNullOrEmpty(contents)) 
					Controls.Add(new LiteralControl(contents) { ID = ID + id });
            }

            base.OnLoad(e);
        }

        Control TryLoadControl(string controlPath)
        {
            try
            {
                return Page.LoadControl(controlPath);
            }
            catch(Exception e)
            {
                return new LiteralControl(EvvilixScriptProvider.CreateEvvilixHtmlWarning(e.Message));
            }
        }

        /// <summary>
        /// True for a non-empty name that exists among configured modules or site pages. The
        /// lookups read the TemplateName property, and callers pass that same value.
        /// </summary>
        bool IsValidTemplateName(string templateName)
        {
            // allow templates to be non-wrapped on purpose (only for modules to sync with modules, pages...)
            return !string.IsNullOrEmpty(templateName) &&
            ( Domain.Configuration.Modules[TemplateName] != null ||
              Domain.Site?.Pages[TemplateName] != null );
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // the RawOutput setting currently allow emitting the HTML code without wrapping it into a DIV
            // because of the ajax rules provisioning mechanism some logic can be applied in the HTML
            // (so far only used for <head> content updates/AJAX like iframe UI libraries (DHTMLX)).
            if (!RawOutput && IsValidTemplateName(TemplateName))
                writer.Write("<div id=\"ctrl_{0}\">", TemplateName?.ToLower());
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // Uses the same test as RenderBeginTag, so a closing div is written exactly when one
            // was opened.
            if (!RawOutput && IsValidTemplateName(TemplateName))
                writer.Write("</div>");
        }

        /// <summary>Shared method for the logic on navigating between the pages</summary>
        internal static string ProcessScriptPage(Main mainClass, string pageName)
        {
            // Execute the current page
            string htmlContent = mainClass.ProcessScript(pageName);
            // Empty output is normalized to null, which callers treat as nothing to add.
            if (string.IsNullOrEmpty(htmlContent)) return null;
            return htmlContent;
        }
    }
}

/*
 * Collects what a page's head and foot will hold: the title, description, keywords, custom meta
 * tags, meta properties and head and foot markup. Parts come in through Add, Append, Prepend and
 * Set calls and go out as strings through the Render methods, with Has flags showing which parts
 * have content. Separate members cover suppressing the default tags and placing the site's core
 * and other script in the head.
 */
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Base.Services
{
    public interface IPageBuilderService
    {
        string SiteName { get; set; }
        bool HasHeadContent { get; }
        bool HasCustomMeta { get; }
        bool HasMetaProperties { get; }
        bool HasKeywords { get; }
        bool HasDescription { get; }
        bool HasFootContent { get; }
        bool HasJsInHead { get; set; }
        bool HasCoreJsInHead { get; }

        void AddDescription(string description);
        void AppendFootContent(string content);
        void AppendHeadContent(string content);
        void AddKeywords(string keywords);
        void AddMeta(string name, string value);
        void AddMetaProperty(string name, string value);
        void AppendTitle(string title);
        void PrependTitle(string title);
        string RenderCustomMetaTags();
        void SuppressDefaultTags();
        string RenderDescription();
        string RenderDescriptionTag();
        string RenderFootContent();
        string RenderHeadContent();
        string RenderKeywords();
        string RenderKeywordsTag();
        string RenderMetaPropertiesTags();
        string RenderTitle();
        string RenderTitleTag();
        void SetTitle(string title);
        void PrependHeadContent(string content);
        void IncludeCoreJsInHead();
    }

}

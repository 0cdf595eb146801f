/*
 * Collects a page's title pieces, description and keyword fragments, named meta and meta property
 * values, and raw head and foot markup, then renders them as HTML strings. The add methods skip
 * blank input. The description and keyword sets drop exact duplicates, while the meta dictionaries
 * keep the last value per name. Rendering joins the parts, strips tags through StripHtml and
 * HTML-encodes attribute values. SuppressDefaultTags empties only the title, description and
 * keywords tag output; the meta, head and foot renders are unaffected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.Base.Services
{
    public class PageBuilderService : IPageBuilderService
    {
        private readonly eShopConfiguration eShopConfiguration;
        /// <summary>
        /// Title parts keep their order, since prepending and appending decide how the title reads.
        /// </summary>
        private readonly List<string> _titleParts = new List<string>();
        private readonly HashSet<string> _descriptionParts = new HashSet<string>();
        private readonly HashSet<string> _keywordParts = new HashSet<string>();
        private readonly List<string> _headParts = new List<string>();
        private readonly List<string> _footParts = new List<string>();
        private string siteName;
        private readonly Dictionary<string, string> _metaParts = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _metaPropertyParts = new Dictionary<string, string>();
        private bool _suppressDefaultTags;

        /// <summary>
        /// The limit is a character count applied to the stripped, not yet encoded description.
        /// </summary>
        public int DescriptionMaxLength = 153;
        /// <summary>
        /// The lazy quantifier matches from a '&lt;' to the nearest '&gt;', so "a
        /// &lt;b&gt;c&lt;/b&gt;" becomes "a c" rather than losing everything between the first and
        /// last bracket.
        /// </summary>
        private const string HtmlTagPattern = "<.*?>";

        public PageBuilderService(eShopConfiguration eShopConfiguration)
        {
            this.eShopConfiguration = eShopConfiguration;
        }

        public string SiteName
        {
            // Without an explicit value the site name comes from the localized text
            // TXT_EVVILIX_TITLE each time it is read.
            get => siteName ?? GetText("TXT_EVVILIX_TITLE");
            set => siteName = value;
        }
        public void PrependTitle(string title)
        {
            if (!string.IsNullOrWhiteSpace(title))
            {
                // Trimmed parts are inserted at the front, so the last prepended part comes first.
                _titleParts.Insert(0, title.Trim());
            }
        }

        public void AppendTitle(string title)
        {
            if (!string.IsNullOrWhiteSpace(title))
            {
                _titleParts.Add(title.Trim());
            }
        }

        public void SetTitle(string title)
        {
            if (!string.IsNullOrWhiteSpace(title))
            {
                // A blank title leaves the existing parts in place instead of clearing them.
                _titleParts.Clear();
                _titleParts.Add(title.Trim());
            }
        }

        public void AddDescription(string description)
        {
            if (!string.IsNullOrWhiteSpace(description))
            {
                // Line breaks become spaces, e.g. "a\r\nb" becomes "a b", before the part is added
                // to the set.
                _descriptionParts.Add(description.Replace(Environment.NewLine, " ").Replace('\n', ' ').Trim());
            }
        }

        public void AddKeywords(string keywords)
        {
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                _keywordParts.Add(keywords.Trim());
            }
        }

        public void AddMeta(string name, string value)
        {
            // A later call with the same name overwrites the earlier value. A null value is stored
            // as null and rendered as empty content, and a null name throws from the dictionary.
            _metaParts[name] = value?.Trim();
        }

        public void PrependHeadContent(string content)
        {
            // Head and foot content is neither trimmed nor stripped and is rendered as raw markup;
            // whitespace-only content is accepted.
            if (!string.IsNullOrEmpty(content))
            {
                _headParts.Insert(0, content);
            }
        }

        public void AppendHeadContent(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                _headParts.Add(content);
            }
        }

        public void PrependFootContent(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                _footParts.Insert(0, content);
            }
        }

        public void AppendFootContent(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                _footParts.Add(content);
            }
        }

        public void AddMetaProperty(string name, string value)
        {
            _metaPropertyParts[name] = value?.Trim();
        }

        public string RenderTitle()
        {
            // For example, parts ["Shoes", "Sale"] with site name "Shop" give "Shoes Sale | Shop".
            // The site name is HTML-stripped only when there are no title parts.
            var collectedTitle = string.Join(" ", _titleParts).Trim();
            if (!string.IsNullOrEmpty(collectedTitle))
            {
                return (collectedTitle + " | " + SiteName).Trim();
            }

            return StripHtml(SiteName)?.Trim();
        }

        public string RenderTitleTag()
        {
            if (_suppressDefaultTags)
            {
                return string.Empty;
            }

            return "<title>" + System.Web.HttpUtility.HtmlEncode(RenderTitle()) + "</title>" + Environment.NewLine;
        }

        public bool HasDescription => _descriptionParts.Count > 0;

        public string RenderDescription()
        {
            // HashSet does not promise insertion order, so the order of the joined fragments is
            // not guaranteed.
            return StripHtml(string.Join(" ", _descriptionParts)).Trim();
        }

        public string RenderDescriptionTag()
        {
            if (_suppressDefaultTags)
            {
                return string.Empty;
            }

            // The text is truncated before encoding, so an entity such as &amp; is never cut in
            // half.
            return "<meta name='description' content='" + System.Web.HttpUtility.HtmlEncode(MaxLength(RenderDescription(), DescriptionMaxLength)) + "' />" + Environment.NewLine;
        }

        public bool HasKeywords => _keywordParts.Count > 0;

        public string RenderKeywords()
        {
            // Keywords are joined by a bare comma, so "red shoes" and "boots" give "red
            // shoes,boots".
            return StripHtml(string.Join(",", _keywordParts)).Trim();
        }
        public string RenderKeywordsTag()
        {
            if (_suppressDefaultTags)
            {
                return string.Empty;
            }

            return "<meta name='keywords' content='" + System.Web.HttpUtility.HtmlEncode(RenderKeywords()) + "' />" + Environment.NewLine;
        }
        
        public bool HasMetaProperties => _metaPropertyParts.Count > 0;

        public string RenderMetaPropertiesTags()
        {
            // Each meta property goes on its own line. A null value passes through StripHtml as an
            // empty string and gives content=''.
            return string.Join(Environment.NewLine, _metaPropertyParts.Select(x => "<meta property='" + System.Web.HttpUtility.HtmlEncode(x.Key) + "' content='" + System.Web.HttpUtility.HtmlEncode(StripHtml(x.Value)) + "' />"));
        }

        public bool HasCustomMeta => _metaParts.Count > 0;

        public string RenderCustomMetaTags()
        {
            return string.Join(Environment.NewLine, _metaParts.Select(x => "<meta name='" + System.Web.HttpUtility.HtmlEncode(x.Key) + "' content='" + System.Web.HttpUtility.HtmlEncode(StripHtml(x.Value)) + "' />"));
        }

        public bool HasHeadContent => _headParts.Count > 0;

        public string RenderHeadContent()
        {
            return string.Join(Environment.NewLine, _headParts);
        }
        public bool HasFootContent => _footParts.Count > 0;

        public bool HasJsInHead { get; set; }
        public bool HasCoreJsInHead { get; set; }

        public string RenderFootContent()
        {
            return string.Join(Environment.NewLine, _footParts);
        }

        private string GetText(string text)
        {
            // The text is looked up by key in the configuration and then localized.
            return (eShopConfiguration.Texts[text] as Text).Localized();
        }

        #region Static Helpers

        public void SuppressDefaultTags()
        {
            _suppressDefaultTags = true;
        }

        public void IncludeCoreJsInHead()
        {
            HasCoreJsInHead = true;
        }
        /// <summary>
        /// The value is cut at the character count, so it can end mid-word, e.g. a 200-character
        /// description keeps its first 153 characters.
        /// </summary>
        private static string MaxLength(string value, int length)
        {
            if (value.Length > length)
            {
                return value.Substring(0, length);
            }

            return value;
        }

        private static string StripHtml(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }

            // Any text containing '&' is HTML-decoded, so entities such as &amp; become their
            // characters.
            if (inputString.IndexOf('&') > -1)
            {
                // Decoding comes before tag removal, so encoded tags are removed too, e.g. "Fish
                // &amp; &lt;i&gt;chips&lt;/i&gt;" ends as "Fish & chips".
                inputString = System.Web.HttpUtility.HtmlDecode(inputString);
            }

            // Replacing "<br>" with a space before tags are removed keeps "a<br>b" as "a b"
            // instead of "ab".
            inputString = inputString.Replace("<br>", " ");
            inputString = Regex.Replace(inputString, HtmlTagPattern, string.Empty).Trim();
            inputString = inputString.Replace(Environment.NewLine, " ");

            // collapse spaces
            inputString = Regex.Replace(inputString, @"\s+", " ");
            return inputString;
        }
        #endregion
    }
}

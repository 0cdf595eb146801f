/*
 * Renders multilingual HTML content blocks read from a named repository, and derives page metadata
 * and image links from them. EditorControl's Page_Load reads the file by name and wraps it in a
 * MemoFile. When SetMeta is set, SetMetaData either redirects or pushes title, robots, author,
 * keywords and description to the page builder service, and FileContents later serves the text for
 * the current culture. MemoFile splits the source with a regex into per-language MemoEntry blocks
 * plus free comment text, and keeps page settings as JSON in the "xx-xx" block, deserialized into
 * Extras. MemoFileImageExtentions rewrites img tags in that content, either wrapping them in links
 * to the original image or turning them into physical paths for PDF output.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base.Services;
using static Plugin.ProductInfoEditor.ImageParser;

namespace Plugin.ProductInfoEditor
{
    public class EditorControl : UserControl
    {
        /// <summary>
        ///     標識符（獨一無二的識別碼）。
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///     檔案名稱。
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        ///     <c>Class</c> 屬性。
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        ///     <c>Style</c> 屬性。
        /// </summary>
        public string Style { get; set; }

        /// <summary>
        /// Backing field where null means "use the default", so the getter stores "Memo" on first
        /// read and assigning null restores that default on the next read.
        /// </summary>
        private string _repository;

        /// <summary>
        ///     檔案庫名稱。
        /// </summary>
        public string Repository
        {
            get => _repository ?? (_repository = "Memo");
            set => _repository = value;
        }

        /// <summary>
        ///     設置唯讀，不可編輯。
        /// </summary>
        public bool RO { get; set; }

        /// <summary>
        ///     啟用無框編輯模式。
        /// </summary>
        public bool NoMemo { get; set; }

        /// <summary>
        ///     備註說明。可填入網頁的設計說明注解。
        /// </summary>
        public string CommentText { get; set; }

        /// <summary>
        ///     將編輯器的內容以 <c>meta</c> 標籤放置到標頭。
        /// </summary>
        public bool SetMeta { get; set; }

        /// <summary>
        ///     摘錄：只能讀取純文字的前 n 個字元。
        /// </summary>
        public int Summary { get; set; }

        /// <summary>
        ///     設置後，內容中的系統圖片改用伺服器上的實體路徑。
        /// </summary>
        public string PDF { get; set; }

        /// <summary>
        /// Null until Page_Load builds it. FileContents tolerates this through null-conditional
        /// calls and falls back to DefaultText or "", while SetMetaData dereferences it directly
        /// and throws if called first.
        /// </summary>
        private MemoFile memoFile { get; set; }

        protected string FileContents
        {
            // Looks up the current culture's text first, then the site's default culture. That
            // fallback text, DefaultText or "" is returned as is, without the PDF or summary
            // processing below.
            get
            {
                var cont = memoFile?.GetText(Evvilix.eShop.Web.Base.Domain.MainClass?.Library?.CurrentCulture?.ToLowerInvariant());
                if (string.IsNullOrEmpty(cont))
                    return memoFile?.GetText(Evvilix.eShop.Web.Base.Domain.Site?.DefaultCulture)
                           ?? DefaultText ?? "";
                // PDF mode returns before the summary step, so with both PDF and Summary set the
                // full content comes back with image paths rewritten.
                if (!string.IsNullOrEmpty(PDF)) return MemoFileImageExtentions.SystemizeImages(cont);
                if (Summary <= 0) return cont; //摘錄模式
                // Entities are decoded before tags are stripped, so the count covers visible
                // characters. For example, Summary 5 with 11 characters of text yields the
                // MaxLength(5) result plus "...".
                var s = System.Web.HttpUtility.HtmlDecode(cont).StripHtml();
                return s.Length <= Summary 
                    ? s.MaxLength(Summary) 
                    : $"{s.MaxLength(Summary)}...";
            }
        }

        /// <summary>
        /// 如果未在檔案庫中設置文本，可以使用預設文本。
        /// </summary>
        public string DefaultText { get; set; }

        /// <summary>
        /// Request-scoped flag shared through MainClass attributes; reads default to the string
        /// "false" when nothing is stored.
        /// </summary>
        public string PieLoaded
        {
            get => Evvilix.eShop.Web.Base.Domain.MainClass.GetAttribute<string>("request", "pie.loaded") ?? "false";
            set => Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("request", "pie.loaded", value);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A fresh GUID on every load, so Id differs between requests and postbacks.
            Id = Guid.NewGuid().ToString();
            Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("request", "pie.loaded", true);
            if (Summary > 0)
                RO = true; //摘錄不能編輯。

            // 默认为文件名，sample.htm
            var name = Path.GetFileName(HttpUtility.UrlDecode(Filename)) ?? Filename;
            // name is the URL-decoded file name with any directory part dropped, e.g.
            // "docs%2Fsample.htm" becomes "sample.htm"; the ?? keeps Filename when GetFileName
            // yields null.
            var text = name.GetFileFromRepository(Repository);

            //如果沒有符合文件名的文本，可以使用預設文本了。
            if (string.IsNullOrEmpty(text))
            {
                text = DefaultText;
                // The session records whether DefaultText stood in for repository content, and is
                // cleared whenever the repository has text, so a value from an earlier request
                // does not linger.
                Session["DefaultMemoText"] = DefaultText;
            }
            else
            {
                Session["DefaultMemoText"] = null;
            }

            // The language mapping renames tags while parsing, so later lookups by culture use the
            // mapped names.
            memoFile = new MemoFile(text, RepositoryExtentions.GetLanguageMapping());

            // Runs only after memoFile exists, since SetMetaData reads it directly.
            if (SetMeta) SetMetaData();
        }

        /// <summary>
        /// 設置 MetaData。
        /// </summary>
        public void SetMetaData()
        {
            var doc = new HtmlDocument();
            // Parsing FileContents means the culture fallback and any PDF or summary processing
            // also shape the HTML used for the h1 title and the fallback description.
            doc.LoadHtml(FileContents);
            // The "!= true" test treats a missing session or user as not an administrator, so
            // everyone outside Administrators gets a permanent (301) redirect. Targets starting
            // with "http" are used as given; anything else is resolved under the application path.
            if (!string.IsNullOrEmpty(memoFile.RedirectUrl)
                && Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession?.User?.IsMemberOfGroup("Administrators") != true)
            {
                if (memoFile.RedirectUrl.StartsWith("http"))
                    Response.RedirectPermanent(memoFile.RedirectUrl);
                else
                    Response.RedirectPermanent(Evvilix.eShop.Web.Base.Domain.GetApplicationPath(memoFile.RedirectUrl));

                return;
            }

            // Each value found below is stored both as a page attribute on MainClass and handed to
            // the page builder service.
            var sv = Evvilix.eShop.Web.Base.Domain.Resolve<IPageBuilderService>();
            // 如果文件中有指定Title，以文件中指定的为主
            if (!string.IsNullOrEmpty(memoFile.Title))
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaTitle", memoFile.Title);
                sv.SetTitle(memoFile.Title);
            }
            // 否则以(Mark Down) <h1></h1> 的內容為 Title
            else
            {
                var md = doc.DocumentNode.SelectSingleNode("//h1");
                if (md != null)
                {
                    Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaTitle", md.InnerText);
                    sv.SetTitle(md.InnerText);
                    // Removing the heading from this local document keeps its text out of the
                    // fallback description built from InnerText further down; the memo content
                    // itself is untouched.
                    md.Remove();
                }
            }

            if (memoFile.NoIndex)
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaNoIndex", memoFile.NoIndex);
                sv.AddMeta("robots", "noindex");
            }

            if (!string.IsNullOrEmpty(memoFile.Author))
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaAuthor", memoFile.Author);
                sv.AddMeta("author", memoFile.Author);
            }

            if (!string.IsNullOrEmpty(memoFile.Breadcrumb))
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "breadcrumb", memoFile.Breadcrumb);
            }

            if (!string.IsNullOrEmpty(memoFile.MetaKeywords))
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaKeywords", memoFile.MetaKeywords);
                sv.AddKeywords(memoFile.MetaKeywords);
            }

            // 如果文件中有指定MetaDescription，以文件中指定的為主
            if (!string.IsNullOrEmpty(memoFile.MetaDescription))
            {
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaDescription", memoFile.MetaDescription);
                sv.AddDescription(memoFile.MetaDescription);
            }
            else
            {
                // The attribute receives entity-decoded text, while the service gets the raw
                // InnerText, which may still hold entities such as &amp;.
                Evvilix.eShop.Web.Base.Domain.MainClass.SetAttribute("page", "__metaDescription",
                    HttpUtility.HtmlDecode(doc.DocumentNode.InnerText));
                sv.AddDescription(doc.DocumentNode.InnerText);
            }

        }

        /// <summary>
        ///     讀取一個圖片文件。
        /// </summary>
        public ImageFile GetImageFile(Image image)
        {
            // Groups stay null when there is no shop session; culture and groups are both passed
            // to the image file collection to pick the variant.
            if (image == null) return null;
            string[] groups = null;
            var culture = Evvilix.eShop.Web.Base.Domain.MainClass.Library.CurrentCulture;
            if (Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession != null)
                groups = Evvilix.eShop.Web.Base.Domain.MainClass.Library.eShopSession.User.UserGroups;
            return image.ImageFiles.GetImageFile(culture, groups);
        }

        /// <summary>
        /// 取得圖片的網址。
        /// </summary>
        public string ImageUrl(string pictureId)
        {
            // Returns null when a non-empty id names no image. It returns an empty string for an
            // empty id or for an image without a matching file, and an application-relative URL
            // otherwise.
            string imgUrl = null;
            var mainX = Evvilix.eShop.Web.Base.Domain.MainClass;
            if (!string.IsNullOrEmpty(pictureId))
            {
                var image = mainX.GetImage(pictureId);
                if (image == null) return null;
                var imageX = mainX.GetImageFile(image);
                if (imageX != null)
                {
                    imgUrl = Utility.GetFileFromFusion("Images", imageX.FileName);
                    // The fusion result is parsed as an absolute physical path and made relative
                    // to the physical application root. For example, "C:\site\Images\a.jpg"
                    // against "C:\site\" gives "Images/a.jpg", which is then mapped under the
                    // application path with doubled slashes collapsed.
                    var uri1 = new Uri(imgUrl);
                    var uri2 = new Uri(Request.PhysicalApplicationPath);
                    return Evvilix.eShop.Web.Base.Domain
                        .GetApplicationPath(uri2.MakeRelativeUri(
                        uri1).ToString()).Replace("//", "/");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Serializes the enabled cultures as a JSON array. Each object holds the mapped culture
        /// name in lower case, the culture's display text and the URL of image
        /// "Image.{LanguageCode}", where url may be null or "".
        /// </summary>
        protected string Languagess =>
            JsonConvert.SerializeObject(
                Evvilix.eShop.Web.Base.Domain.Site.Cultures.Cast<Culture>().Where(x => x.Enabled)
                .Select(culture => {
                    var languageMapping = Evvilix.eShop.Web.Base.Domain.LanguageMappings.FindByLanguageIsoCode(culture.Name);
                    return new
                    {
                        culture = languageMapping.Culture.Name.ToLower(),
                        title = culture.Text.TextValues.GetText(null, null),
                        url = ImageUrl($"Image.{languageMapping.LanguageCode}")
                    };
                }));


        /// <summary>
        /// Same objects as Languagess, but as a JSON object keyed by lower-cased culture name;
        /// ToDictionary throws if two enabled cultures share a name after lower-casing.
        /// </summary>
        protected string Languages => JsonConvert.SerializeObject(
            Evvilix.eShop.Web.Base.Domain.Site.Cultures.Cast<Culture>().Where(x => x.Enabled).ToDictionary(
                x => x.Name.ToLower(), culture => {
                    var languageMapping = Evvilix.eShop.Web.Base.Domain.LanguageMappings.FindByLanguageIsoCode(culture.Name);
                    return new
                    {
                        culture = languageMapping.Culture.Name.ToLower(),
                        title = culture.Text.TextValues.GetText(null, null),
                        url = ImageUrl($"Image.{languageMapping.LanguageCode}")
                    };
                }));

        /// <summary>
        /// Strips leading "~" and "/" characters and turns backslashes into slashes before mapping
        /// under the application path, e.g. "~/x\y.js" becomes "x/y.js".
        /// </summary>
        public string MapPluginPath(string path) => Evvilix.eShop.Web.Base.Domain.GetApplicationPath(
                EvvilixPlugin.MapPath(path).TrimStart(new[] { '~', '/' }).Replace("\\", "/"));
    }

    public static class MemoFileImageExtentions
    {
        /// <summary>
        /// Rewrites every entry's Text in place. Source is not touched, so the change shows through
        /// Text and GetText but not through Source.
        /// </summary>
        public static void UpdateImages(this MemoFile memoFile)
        {
            if (memoFile == null) throw new ArgumentNullException(nameof(memoFile));
            ParseTexts(memoFile);
        }

        public static string SystemizeImages(string content)
        {
            // Null or blank content is returned unchanged; anything else comes back re-serialized
            // by HtmlAgilityPack, even when no src is rewritten.
            if (string.IsNullOrWhiteSpace(content))
                return content;
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var nodes = doc.DocumentNode.SelectNodes("//img[@src]");
            if (nodes == null)
                return doc.DocumentNode.OuterHtml;
            foreach (var imgNode in nodes)
            {
                // Only sources containing "JALLEVEX.Images" are rewritten to a physical path under
                // the application folder, so the content can be rendered where site URLs cannot be
                // resolved.
                if (imgNode.Attributes["src"] != null && imgNode.Attributes["src"].Value.IndexOf("JALLEVEX.Images", 0,
                        StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // The leading slash is trimmed because Path.Combine would otherwise treat the
                    // src as rooted and discard the application path.
                    var p = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, imgNode.Attributes["src"].Value.TrimStart('/'));
                    imgNode.Attributes["src"].Value = p;
                }
            }
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Entries are processed one at a time, so a failure in one entry leaves only that entry
        /// unchanged.
        /// </summary>
        private static void ParseTexts(MemoFile memoFile)
        {
            foreach (var entry in memoFile.Texts)
            {
                var text = entry.Text;
                entry.Text = ParseImages(text);
            }
        }

        private static string ParseImages(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return content;

            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(content);

                var nodes = doc.DocumentNode.SelectNodes("//img[@src]");
                if (nodes != null)
                {
                    foreach (var imgNode in nodes)
                    {
                        // Sources containing view.aspx, in any letter case, are left as they are.
                        if (imgNode.Attributes["src"] != null)
                            if (imgNode.Attributes["src"].Value.IndexOf("view.aspx", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                // Width and height from the inline style take precedence over the
                                // width and height attributes; either may stay null when neither
                                // is present.
                                var styles = StyleParser.ParseStyle(imgNode.Attributes["style"]?.Value);
                                var width = styles.ContainsKey("width") ? styles["width"] : null;
                                if (width == null && imgNode.Attributes["width"] != null)
                                    width = imgNode.Attributes["width"].Value;

                                var height = styles.ContainsKey("height") ? styles["height"] : null;
                                if (height == null && imgNode.Attributes["height"] != null)
                                    height = imgNode.Attributes["height"].Value;

                                var alt = imgNode.Attributes["alt"]?.Value;

                                var src = ParseImageSrc(imgNode.Attributes["src"].Value, width, height, alt);
                                // Doubled slashes are collapsed in the stored src, while the link
                                // comparison below still uses the uncollapsed value.
                                imgNode.Attributes["src"].Value = src.Replace("//", "/");
                                var classAttribute = imgNode.Attributes["class"];
                                // "nolink" is a case-sensitive substring test on the class
                                // attribute, so any class value containing it suppresses the link.
                                var noLink = !string.IsNullOrEmpty(classAttribute?.Value) && classAttribute.Value.Contains("nolink");
                                //link to original image
                                var originalSrc = OriginalFilename(src);
                                var parentNode = imgNode.ParentNode ?? doc.DocumentNode;

                                // No link is added when the class opts out, when OriginalFilename
                                // yields nothing, or when the image already sits inside an a
                                // element.
                                if (!noLink &&
                                    (!string.IsNullOrEmpty(originalSrc) && parentNode.Name != "a"))
                                {
                                    // Comparing with slashes removed and case ignored stops an
                                    // image from being linked to itself when the original and the
                                    // rewritten source name the same file.
                                    if (!originalSrc.Replace("/", string.Empty).Replace("\\", string.Empty)
                                        .Equals(src.Replace("/", string.Empty).Replace("\\", string.Empty),
                                            StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var linkNode = doc.CreateElement("a");
                                        // The href joins the application path and the original
                                        // file name, then collapses doubled slashes, e.g. "/" and
                                        // "img/a.jpg" give "/img/a.jpg". A name that is not a
                                        // valid relative URI throws here, and the catch below
                                        // returns the content unchanged.
                                        var newHref = string.Format("{0}/{1}",
                                            HttpContext.Current.Request.ApplicationPath,
                                            new Uri(originalSrc, UriKind.Relative)).Replace("//", "/");
                                        linkNode.SetAttributeValue("href", newHref);
                                        var newImgNode = imgNode.CloneNode(false);
                                        linkNode.AppendChild(newImgNode);
                                        // The anchor takes the image's place in the parent and
                                        // holds a clone of it, so the original node is detached.
                                        parentNode.ReplaceChild(linkNode, imgNode);
                                    }
                                }
                            }
                    }
                }

                return doc.DocumentNode.OuterHtml;
            }
            catch (Exception ex)
            {
                // Any failure logs the exception and returns the original content, discarding
                // every rewrite already made to this entry.
                Evvilix.Sys.Lib.Log.Logging.Log(LogContent.Exception, ex.Message, ex.ToString(), Severity.ERROR, new System.Diagnostics.StackFrame(0));
                return content;
            }
        }
    }

    /// <summary>
    /// Holds one repository text as free comment text plus an ordered list of language blocks, with
    /// page settings in the "xx-xx" block.
    /// </summary>
    [Serializable]
    public class MemoFile
    {
        public MemoFile() : this(string.Empty, null) { }

        /// <summary>
        /// Maps lower-cased tag names found in the source to the names entries are stored under;
        /// null leaves tag names as they are.
        /// </summary>
        private Dictionary<string, string> _mapping;
        /// <summary>
        /// Keeps the order in which each language first appears, which the Text getter reproduces.
        /// </summary>
        public List<MemoEntry> Texts { get; set; } = new List<MemoEntry>();
        
        public MemoFile(string text, Dictionary<string, string> mapping = null)
        {
            _mapping = mapping;
            Source = text ?? string.Empty;
            Initiate();
        }

        private void Initiate()
        {
            Comment = ExtractComment();
            ExtractLanguageTexts();

            // With no language blocks, GetText returns the whole source, so the JSON parse is
            // attempted on it. Failures are swallowed and Extras keeps its current value, which on
            // a new instance is the lazily created empty object.
            var extras = GetText("xx-xx");
            if (!string.IsNullOrEmpty(extras))
            {
                try
                {
                    Extras = JsonConvert.DeserializeObject<Extras>(extras);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes Extras as indented JSON into the "xx-xx" block, replacing or adding it; changes
        /// made through the meta properties reach Text only after this call.
        /// </summary>
        public void SaveExtras()
        {
            SetText("xx-xx", JsonConvert.SerializeObject(Extras, Newtonsoft.Json.Formatting.Indented));
        }

        public string Source { get; private set; }
        public string Comment { get; set; }

        private Extras _extras;
        public Extras Extras
        {
            // Lazy creation means the meta properties never see null; they read as null or false
            // when no settings block exists.
            get => _extras ?? (_extras = new Extras());
            set => _extras = value;
        }

        public string MetaDescription
        {
            get => Extras.MetaDescription;
            set => Extras.MetaDescription = value;
        }

        public string MetaKeywords
        {
            get => Extras.MetaKeywords;
            set => Extras.MetaKeywords = value;
        }

        public bool NoIndex
        {
            get => Extras.NoIndex;
            set => Extras.NoIndex = value;
        }

        public string Author
        {
            get => Extras.Author;
            set => Extras.Author = value;
        }

        public string Title
        {
            get => Extras.Title;
            set => Extras.Title = value;
        }

        public string Breadcrumb
        {
            get => Extras.Breadcrumb;
            set => Extras.Breadcrumb = value;
        }

        public string RedirectUrl
        {
            get => Extras.RedirectUrl;
            set => Extras.RedirectUrl = value;
        }

        [JsonIgnore]
        public string Text
        {
            // Rebuilds source form: the comment first, then each entry wrapped in its own language
            // tag on separate lines. Setting this property reparses, replacing the entries in Texts.
            get
            {
                var builder = new StringBuilder();
                if (!string.IsNullOrEmpty(Comment))
                {
                    builder.AppendLine($"{Comment.Trim()}");
                }

                foreach (var memoEntry in Texts)
                {
                    builder.AppendLine($"<{memoEntry.Lang.Trim()}>{Environment.NewLine}{memoEntry.Text?.Trim()}{Environment.NewLine}</{memoEntry.Lang.Trim()}>");
                }

                return builder.ToString().Trim();
            }
            set
            {
                Source = value;
                Texts.Clear();
                Initiate();
            }
        }

        public string GetText(string language)
        {
            // A source with no language blocks serves its whole trimmed text to every language.
            if (Texts?.Count == 0)
            {
                return Source?.Trim();
            }
            // Lookup compares lower-cased names, so "EN-US" finds "en-us". A missing language
            // yields an empty string, not null, which lets FileContents fall back to the default
            // culture.
            var memoEntry = Texts?.FirstOrDefault(x => string.Equals(x.Lang?.ToLowerInvariant(), language?.ToLowerInvariant()));
            return memoEntry?.Text?.Trim() ?? string.Empty;
        }

        public void SetText(string language, string text)
        {
            // The name is lower-cased before comparing. Updates are trimmed while new entries keep
            // the text as given, and Text trims both on output. A null language throws, as does a
            // null text when updating.
            language = language.ToLowerInvariant();
            if (Texts.Any(x => x.Lang.Equals(language)))
            {
                Texts.Single(x => x.Lang.Equals(language)).Text = text.Trim();
            }
            else
            {
                Texts.Add(new MemoEntry(language, text));
            }
        }

        /// <summary>
        /// A block is either a tag of up to three digits, a tag shaped like two word characters,
        /// a hyphen and two more, or a two-letter culture name ("no", as Text writes the site's
        /// cultures back), closed by the same tag name; the lazy body stops at the first
        /// matching close tag, so nested blocks of the same tag are not supported.
        /// </summary>
        private static readonly Regex LanguageTags = new Regex(
            @"<(?<1>\d{0,3})>(?<2>[\s\S]*?)</\1>|<(?<1>\w{2}-\w{2}|[a-z]{2})>(?<2>[\s\S]*?)</\1>",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Removes every matched block and trims the rest, e.g. "note
        /// &lt;en-us&gt;Hi&lt;/en-us&gt;" gives "note".
        /// </summary>
        internal string ExtractComment()
        {
            var comment = LanguageTags.Replace(this.Source, string.Empty);
            return comment.Trim();
        }

        internal void ExtractLanguageTexts()
        {
            var match = LanguageTags.Match(Source);
            while (match.Success)
            {
                // Tag names are lower-cased before mapping, so "<EN-US>" and "<en-us>" land in the
                // same entry.
                var langName = match.Groups[1].Value.ToLowerInvariant();
                var text = match.Groups[2].Value;
                if (_mapping != null && _mapping.ContainsKey(langName))
                    langName = _mapping[langName];
                // A repeated language appends its text to the existing entry, e.g. "<en>A</en> x
                // <en>B</en>" gives one "en" entry holding "AB".
                if (Texts.All(x => !x.Lang.Equals(langName)))
                    Texts.Add(new MemoEntry(langName, text));
                else
                    Texts.Single(x => x.Lang.Equals(langName)).Text += text;
                match = match.NextMatch();
            }
        }
    }

    /// <summary>
    /// One language block: Lang is the tag name after lower-casing and mapping, and Text is the raw
    /// block body.
    /// </summary>
    public class MemoEntry
    {
        public MemoEntry(string lang, string text)
        {
            Lang = lang;
            Text = text;
        }

        public MemoEntry() { }

        public string Lang { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Page settings read from and written to the "xx-xx" block as JSON, with these property names
    /// as keys.
    /// </summary>
    public class Extras
    {
        public string Title { get; set; }

        public string MetaDescription { get; set; }

        public string MetaKeywords { get; set; }

        public bool NoIndex { get; set; }

        public string Author { get; set; }

        public string Breadcrumb { get; set; }

        public string RedirectUrl { get; set; }
    }

    public class AccessDeniedException : Exception
    {
        public AccessDeniedException() : base() { }
        public AccessDeniedException(string message) : base(message) { }
    }
}

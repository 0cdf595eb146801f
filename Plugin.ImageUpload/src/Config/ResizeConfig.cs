/*
 * Turns an image request path into resize settings by reading URL segments backwards from the end.
 * The last segment is the picture name, the one before it is the size, and the one before that is
 * the background colour. The second segment from the start is the trim marker. Width and Height
 * are parsed lazily from the size segment and capped at 1000 while keeping their ratio. From these
 * settings it builds two paths: the source path under the picture folder, and a cache path that
 * encodes every setting, so each variant gets its own JPEG, which counts as fresh for 600 minutes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Plugin.ImageUpload.Exceptions;

namespace Plugin.ImageUpload.Config
{
    public class ResizeConfig
    {
        /// <summary>
        /// Optional subfolder from the 'folder' query value; it limits where the source is looked
        /// up and is written into both the cache path and the cache file name.
        /// </summary>
        private readonly string _folder;
        private readonly string[] _segments;
        private readonly string physicalApplicationPath;
        private readonly string articleNo;
        private int _height;
        private string _pictureFileName;
        private int _width;

        private const int MaxHeight = 1000;
        private const int MaxWidth = 1000;
        private string CacheFolder { get; } = Path.Combine("Cache.JALLEVEX", "JALLEVEX.ImageResize");
        public string WebServerFolder { get; set; } = "ProductPictures";

        /// <summary>
        /// Index of the last segment, or 0 when there are no segments; GetSegment counts back from
        /// this index.
        /// </summary>
        private int _numberOfSegments => _segments?.Length - 1 ?? 0;

        public ResizeConfig(HttpRequest request)
        {
            physicalApplicationPath = request.PhysicalApplicationPath;
            // RawUrl keeps its query string, so the last segment may still carry '?folder=...',
            // which PictureFileName strips. Example: application path '/' and URL
            // '/ErpImages/fff/200/123' give the segments ErpImages, fff, 200, 123.
            _segments = request.RawUrl.Substring(request.ApplicationPath.Length).Split('/');
            _folder = request["folder"];
            articleNo = request["artno"];
        }

        public ResizeConfig(string queryPath, string physicalApplicationPath)
        {
            // Only the segments and the physical path are set here, so the folder and article
            // number stay null and the name always comes from the last segment.
            _segments = queryPath.Split('/');
            this.physicalApplicationPath = physicalApplicationPath;
        }

        /// <summary>
        /// Resolved in this order: a latched Missing flag, then an 'artno' value ending in jpg, png
        /// or gif, then the last URL segment with '.jpg' appended. Example: a last segment of
        /// '123?folder=a' gives '123.jpg'. If none of these applies, Missing is set, so later reads
        /// return the placeholder at once.
        /// </summary>
        public string PictureFileName
        {
            get
            {
                if (Missing)
                    return "missing.jpg";
                if (!string.IsNullOrEmpty(articleNo))
                {
                    _pictureFileName = articleNo;
                    if (IsValidFileExtention(_pictureFileName))
                    {
                        // Only the file-name part of the decoded value is kept, so any directory
                        // parts in artno are dropped.
                        _pictureFileName = Path.GetFileName(HttpUtility.UrlDecode(_pictureFileName));
                        return _pictureFileName;
                    }
                }

                _pictureFileName = GetSegment(0);
                if (!string.IsNullOrEmpty(_pictureFileName))
                {
                    _pictureFileName = _segments[_numberOfSegments];
                    if (_pictureFileName.IndexOf('?') > -1)
                        _pictureFileName = _pictureFileName.Split('?')[0];
                    _pictureFileName = HttpUtility.UrlDecode(_pictureFileName);
                    return _pictureFileName + ".jpg";
                }

                Missing = true;
                return "missing.jpg";
            }
        }

        /// <summary>
        /// Compares the extension without its dot and ignores case, so 'a.JPG' passes and 'a.jpeg'
        /// does not.
        /// </summary>
        private static bool IsValidFileExtention(string articleNo)
        {
            if (string.IsNullOrEmpty(articleNo))
            {
                return false;
            }

            var extention = Path.GetExtension(articleNo);

            if (string.IsNullOrEmpty(extention))
            {
                return false;
            }

            var validExtentions = new System.Collections.Generic.List<string>
            {
                "jpg",
                "png",
                "gif"
            };

            return validExtentions.Any(x => x.Equals(extention.Trim('.'), System.StringComparison.InvariantCultureIgnoreCase));
            
        }

        /// <summary>
        /// True only when both sizes parse to positive values; ImageProcessor uses this to decide
        /// whether to resize or build a canvas.
        /// </summary>
        public bool Resize => Width > 0 && Height > 0;

        /// <summary>
        /// Parsed on first read; while the value stays 0, every read calls SetPictureSize again.
        /// </summary>
        public int Width
        {
            get
            {
                if (_width == 0)
                    SetPictureSize();
                return _width;
            }
        }

        public int Height
        {
            get
            {
                if (_height == 0)
                    SetPictureSize();
                return _height;
            }
        }

        /// <summary>
        /// The background segment doubles as the fill marker. 'fff-' asks for fill, and Background
        /// still reads it as white because it trims the dash; a lone '-' does not count as fill.
        /// </summary>
        public bool FillFrame
        {
            get
            {
                string segment = GetSegment(2);
                return !string.IsNullOrEmpty(segment) && segment.Length > 1 && segment.EndsWith("-");
            }
        }

        /// <summary>
        /// GetSegment counts back from the last index, so this reads index 1 from the start of the
        /// path; a '-' there turns trimming on.
        /// </summary>
        public bool Trim
        {
            get
            {
                string segment = GetSegment(_numberOfSegments - 1);
                return segment.Equals("-");
            }
        }

        /// <summary>
        /// Color.Empty is the default, so any parsed background, black included, turns the canvas
        /// on.
        /// </summary>
        public bool CreateCanvas => Background != default(Color);

        public Color Background
        {
            get
            {
                string segment = GetSegment(2);
                if (string.IsNullOrEmpty(segment))
                    return default(Color);

                // Tried first as a case-insensitive KnownColor name such as 'red', then as three
                // or six hex digits; for example, 'fff' becomes white.
                segment = segment.Trim('-');
                KnownColor knownColor;
                if (System.Enum.TryParse(segment, true, out knownColor))
                    return Color.FromKnownColor(knownColor);

                if (segment.Length == 6 || segment.Length == 3)
                    return HexStringToColor(segment);

                return default(Color);
            }
        }

        public string BackgroundHex
        {
            get
            {
                string segment = GetSegment(2);
                if (string.IsNullOrEmpty(segment))
                    return null;

                if (segment.Length == 6 || segment.Length == 3)
                {
                    return segment.Length == 6 ? segment : segment + segment;
                }
                return null;
            }
        }


        /// <summary>
        /// With no folder, the name is combined directly. With a folder, both paths are made
        /// absolute and the result must start with the picture folder plus a separator, so a folder
        /// containing '..' that climbs out throws.
        /// </summary>
        public string WebServerFile
        {
            get
            {
                // Throws when the object was built without a physical application path.
                if (string.IsNullOrEmpty(physicalApplicationPath))
                    throw new ImageResizerException("Physical path cannot be empty!");

                if (string.IsNullOrEmpty(_folder))
                    return Path.Combine(physicalApplicationPath, WebServerFolder, PictureFileName);

                string baseDir = Path.GetFullPath(Path.Combine(physicalApplicationPath, WebServerFolder));
                string fullPath = Path.GetFullPath(Path.Combine(baseDir, _folder, PictureFileName));
                if (!fullPath.StartsWith(baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new ImageResizerException("Folder must be inside the picture folder!");
                return fullPath;
            }
        }

        public bool WebServerFileExists
        {
            // WebServerFile throws rather than returning null, so its exceptions pass straight
            // through this property.
            get { return WebServerFile != null && File.Exists(WebServerFile); }
        }

        public string ArticleNo
        {
            get { return Path.GetFileNameWithoutExtension(PictureFileName); }
        }

        public string NumberFileSafe
        {
            get
            {
                // The name comes from PictureFileName, so reading it can set Missing and yield
                // 'missing'.
                string artNo = ArticleNo;
                foreach (char invalidChart in Path.GetInvalidFileNameChars())
                    artNo = artNo.Replace($"{invalidChart}", string.Empty);
                return artNo;
            }
        }

        /// <summary>
        /// Builds '&lt;W&gt;x&lt;H&gt;/&lt;first two
        /// chars&gt;/&lt;name&gt;_&lt;W&gt;x&lt;H&gt;[_colour][_trim][_folder][_fill].jpg' under
        /// the cache folder, or '&lt;folder&gt;x&lt;W&gt;/&lt;H&gt;/...' when a folder is set.
        /// Example: article 12345 at 200x200 with no background or flags gives
        /// '200x200/12/12345_200x200.jpg'.
        /// </summary>
        public string WebServerCacheFile
        {
            get
            {
                if (string.IsNullOrEmpty(NumberFileSafe))
                    return null;

                string artNo = NumberFileSafe;
                var filename = new StringBuilder();
                filename.Append(artNo);
                filename.AppendFormat("_{0}x{1}", Width, Height);
                if (Background != default(Color))
                    filename.AppendFormat("_{0}", Background.Name.ToLower());
                if (Trim)
                    filename.Append("_trim");
                if (!string.IsNullOrEmpty(_folder))
                    filename.AppendFormat("_{0}", _folder);
                if (FillFrame)
                    filename.Append("_fill");

                // Names shorter than two characters are padded with '0', so 'A' is stored under
                // '0A'; an empty name already returned null above.
                string directoryFromFileName = artNo.Length > 1 ? artNo.Substring(0, 2) : $"0{artNo[0]}";
                char directorySeparatorChar = Path.DirectorySeparatorChar;
                string fileSubPath = string.IsNullOrEmpty(_folder)
                    ? $"{Width}x{Height}{directorySeparatorChar}{directoryFromFileName.ToUpper()}{directorySeparatorChar}{filename}.jpg"
                    : $"{_folder}x{Width}{directorySeparatorChar}{Height}{directorySeparatorChar}{directoryFromFileName.ToUpper()}{directorySeparatorChar}{filename}.jpg";

                return Path.Combine(physicalApplicationPath, CacheFolder, fileSubPath);
            }
        }

        public bool WebServerCacheFileExists
        {
            get
            {
                if (string.IsNullOrEmpty(WebServerCacheFile))
                    return false;

                var fileInfo = new FileInfo(WebServerCacheFile);
                // Age is measured against local time. The file counts as fresh for under 600
                // minutes; after that the caller builds it again.
                var tSpan = DateTime.Now - fileInfo.LastWriteTime;

                return fileInfo.Exists && tSpan.TotalMinutes < 600;
            }
        }

        /// <summary>
        /// Set by PictureFileName when no name resolves; once true, PictureFileName always returns
        /// the placeholder.
        /// </summary>
        public bool Missing { get; set; }

        /// <summary>
        /// Three digits are doubled per channel, so 'f0a' becomes 'ff00aa', which is (255, 0, 170).
        /// Anything that does not come to six hex digits yields Color.Empty, which callers treat as
        /// no background.
        /// </summary>
        private static Color HexStringToColor(string hexColor)
        {
            string hc = ExtractHexDigits(hexColor);
            if (hc.Length == 3)
                hc = string.Format("{0}{0}{1}{1}{2}{2}", hc[0], hc[1], hc[2]);
            if (hc.Length != 6)
                return Color.Empty;

            string r = hc.Substring(0, 2);
            string g = hc.Substring(2, 2);
            string b = hc.Substring(4, 2);

            Color color;
            try
            {
                int ri = int.Parse(r, System.Globalization.NumberStyles.HexNumber);
                int gi = int.Parse(g, System.Globalization.NumberStyles.HexNumber);
                int bi = int.Parse(b, System.Globalization.NumberStyles.HexNumber);
                color = Color.FromArgb(ri, gi, bi);
            }
            catch
            {
                return Color.Empty;
            }
            return color;
        }

        /// <summary>
        /// Keeps only hex digit characters in their order, so '#ff-00-aa' becomes 'ff00aa'.
        /// </summary>
        public static string ExtractHexDigits(string input)
        {
            var isHexDigit = new Regex(@"[abcdefABCDEF\d]+", RegexOptions.Compiled);
            var newNum = new StringBuilder();
            foreach (char t in input)
            {
                if (isHexDigit.IsMatch(t.ToString()))
                    newNum.Append(t);
            }
            return newNum.ToString();
        }

        /// <summary>
        /// Counts back from the last segment: 0 is the last, 1 the one before it, and so on.
        /// Positions outside the array give null. Example: with segments ErpImages, fff, 200, 123,
        /// GetSegment(1) is '200'.
        /// </summary>
        private string GetSegment(int number)
        {
            int x = _numberOfSegments - number;
            if (x < 0)
                return null;
            if (x > _numberOfSegments)
                return null;
            return _segments[x];
        }

        /// <summary>
        /// Accepts 'W' (square), 'WxH', or 'Wx' (height copies width); 'xH' leaves width at 0.
        /// Sizes above 1000 are scaled so the longer side becomes 1000: for example, 2000x1000
        /// becomes 1000x500 and 500x2000 becomes 250x1000.
        /// </summary>
        private void SetPictureSize()
        {
            string segment = GetSegment(1);
            if (string.IsNullOrEmpty(segment))
                return;

            if (segment.ToLower().Contains('x'))
            {
                string[] a = segment.Split('x');
                if (!string.IsNullOrEmpty(a[0]))
                    int.TryParse(a[0], out _width);
                if (string.IsNullOrEmpty(a[1]) || !int.TryParse(a[1], out _height))
                    _height = _width;
            }
            else if (int.TryParse(segment, out _width))
                _height = _width;

            // Sizes within both limits return here unchanged.
            if (_height <= MaxHeight && _width <= MaxWidth)
                return;

            //Image can be too large so resduce the size but keeping the size ratio.
            if (_width > _height)
            {
                _height = (int) (_height*((double) MaxHeight/(double) _width));
                _width = MaxWidth;
            }
            else
            {
                _width = (int) (_width*((double) MaxWidth/(double) _height));
                _height = MaxHeight;
            }
        }
    }
}

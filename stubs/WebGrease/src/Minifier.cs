// A stand-in for WebGrease's CSS minifier (namespace Microsoft.Ajax.Utilities), because NuGet here does not
// serve WebGrease. Only what the shop calls is here: Minifier.MinifyStyleSheet with CssSettings.
using System.Text;

namespace Microsoft.Ajax.Utilities
{
    /// <summary>
    /// Which comments a minified style sheet keeps.
    /// </summary>
    public enum CssComment
    {
        /// <summary>Keeps comments that begin with "/*!".</summary>
        Important = 0,
        /// <summary>Drops every comment.</summary>
        None,
        /// <summary>Keeps every comment.</summary>
        All,
        /// <summary>Keeps only comments used as browser hacks (treated as Important here).</summary>
        Hacks
    }

    /// <summary>
    /// Settings of a style sheet minification.
    /// </summary>
    public class CssSettings
    {
        public CssComment CommentMode { get; set; } = CssComment.Important;

        public bool IgnoreAllErrors { get; set; }
    }

    /// <summary>
    /// Minifies style sheets: drops comments (as the settings say) and whitespace that carries no meaning,
    /// and the last semicolon of each block. Strings and url(...) values stay as written.
    /// </summary>
    public class Minifier
    {
        public string MinifyStyleSheet(string source, CssSettings settings)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty;
            settings = settings ?? new CssSettings();

            var output = new StringBuilder(source.Length);
            bool pendingSpace = false;
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    int end = source.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                    end = end < 0 ? source.Length : end + 2;
                    bool important = i + 2 < source.Length && source[i + 2] == '!';
                    if (settings.CommentMode == CssComment.All || (important && settings.CommentMode != CssComment.None))
                    {
                        FlushSpace(output, ref pendingSpace, '/');
                        output.Append(source, i, end - i);
                    }
                    i = end;
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    int end = i + 1;
                    while (end < source.Length && source[end] != c)
                    {
                        if (source[end] == '\\')
                            end++;
                        end++;
                    }
                    end = System.Math.Min(end + 1, source.Length);
                    FlushSpace(output, ref pendingSpace, c);
                    output.Append(source, i, end - i);
                    i = end;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    pendingSpace = output.Length > 0;
                    i++;
                    continue;
                }
                if (c == '}' && output.Length > 0 && output[output.Length - 1] == ';')
                {
                    output.Length--;
                }
                if (IsPunctuation(c))
                {
                    // A space before ':' is kept (it may separate a descendant selector from a pseudo-class).
                    if (c == ':')
                        FlushSpace(output, ref pendingSpace, c);
                    pendingSpace = false;
                    output.Append(c);
                }
                else
                {
                    FlushSpace(output, ref pendingSpace, c);
                    output.Append(c);
                }
                i++;
            }
            return output.ToString().Trim();
        }

        private static bool IsPunctuation(char c)
        {
            return c == '{' || c == '}' || c == ';' || c == ':' || c == ',' || c == '>';
        }

        private static void FlushSpace(StringBuilder output, ref bool pendingSpace, char next)
        {
            if (pendingSpace && output.Length > 0 && !IsPunctuation(output[output.Length - 1]))
                output.Append(' ');
            pendingSpace = false;
        }
    }
}

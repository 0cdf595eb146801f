/*
 * Static helpers used across the library: splitting keywords, clipping HTML text to a visible
 * length while keeping its markup, releasing COM objects or disposing objects and collection
 * contents, creating components by ProgID, and trimming or splitting strings. The only shared
 * state is one compiled regular expression used by HtmlClip.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evvilix.Sys.Lib.Utils
{
    public static class Utilities
    {
        public static string[] SplitKeyword(string keyword)
        {
            string[] s = null;
            if (keyword != null)
            {
                // Splits at the first dot only and lowercases both parts, so "Db.Table.Col" gives
                // ["db", "table.col"]. A null keyword or one without a dot gives null.
                int index = keyword.IndexOf('.');
                if (index != -1)
                {
                    s = new string[2];
                    s[0] = keyword.Substring(0, index).ToLower(CultureInfo.InvariantCulture);
                    s[1] = keyword.Substring(index + 1).ToLower(CultureInfo.InvariantCulture);
                }
            }
            return s;
        }


        /// <summary>
        /// Matches the pieces HtmlClip copies whole without counting: HTML comments, script
        /// elements with their content, and single tags with or without attributes.
        /// </summary>
        readonly static System.Text.RegularExpressions.Regex _regFinder = new System.Text.RegularExpressions.Regex("<!--[\\s\\S]*?-->|<[\\s]*script[\\s\\S]+?<[\\s]*/[\\s]*script[\\s]*>|<[^><&]+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Only the text between matches counts against length; every match is copied regardless,
        /// so tags stay in the output. Once the count reaches length, no further text is copied,
        /// and "..." is added where the limit was hit. For example, "&lt;b&gt;Hello
        /// world&lt;/b&gt;" with length 5 gives "&lt;b&gt;Hello...&lt;/b&gt;". Text that fits
        /// exactly also gets "...", so "abc" with length 3 gives "abc...".
        /// </summary>
        public static string HtmlClip(string text, int length)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (string.IsNullOrEmpty(text) == false)
            {
                int pos = 0;
                int cur_length;
                int next_length;
                int doc_pos = 0;
                System.Text.RegularExpressions.Match m = _regFinder.Match(text);

                while (m != null && m.Success)
                {
                    cur_length = m.Index - doc_pos;
                    next_length = length - pos;
                    if (next_length < cur_length)
                    {
                        cur_length = next_length;
                    }
                    pos += cur_length;
                    sb.Append(text.Substring(doc_pos, cur_length));
                    if (cur_length > 0 && pos == length)
                    {
                        sb.Append("...");
                    }
                    sb.Append(m.Value);
                    doc_pos = m.Index + m.Length;
                    m = m.NextMatch();
                }

                // Handles the text after the last match, or the whole text when nothing matched.
                cur_length = text.Length - doc_pos;
                next_length = length - pos;
                if (next_length < cur_length)
                {
                    cur_length = next_length;
                }
                pos += cur_length;
                sb.Append(text.Substring(doc_pos, cur_length));
                if (cur_length > 0 && pos == length)
                {
                    sb.Append("...");
                }
            }
            return sb.ToString();
        }

        public static void DisposeObject(this object obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }

                // ReleaseComObject returns the remaining reference count. The loop repeats while
                // that count keeps falling and stops at zero or as soon as the count does not
                // drop. Starting from a count of 3, it releases three times: 2, 1, 0.
                if (Marshal.IsComObject(obj))
                {
                    int lastCount = int.MaxValue;
                    while (lastCount > 0)
                    {
                        int refcount = Marshal.ReleaseComObject(obj);
                        lastCount = refcount < lastCount ? refcount : 0;
                    }
                    return;
                }

                IDisposable d = obj as IDisposable;
                if (d != null)
                {
                    d.Dispose();
                    return;
                }

                // A dictionary's values, not its keys, are what get disposed.
                IDictionary dictionary = obj as IDictionary;
                if (dictionary != null)
                {
                    obj = dictionary.Values;
                }

                ICollection collection = obj as ICollection;
                if (collection != null)
                {
                    // Items are copied under the collection's SyncRoot lock and disposed outside
                    // it, so the recursive calls run without holding the lock. Nested collections
                    // are handled the same way.
                    object[] items = new object[collection.Count];
                    lock (collection.SyncRoot)
                    {
                        collection.CopyTo(items, 0);
                    }
                    foreach (object item in items)
                    {
                        Utilities.DisposeObject(item);
                    }
                }
            }
            catch { }
        }

        public static object CreateServerComponent(string progId)
        {
            return Utilities.CreateServerComponent(progId, null);
        }

        public static object CreateServerComponent(string progId, string server)
        {
            // A class loaded in this process that carries the ProgID is used first (Mono cannot
            // activate COM by ProgID). Otherwise throwOnError makes an unknown ProgID throw
            // instead of passing null to CreateInstance; a null server means the local machine.
            Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetExportedTypes(); } catch { return Type.EmptyTypes; } })
                .FirstOrDefault(t => string.Equals((Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)) as ProgIdAttribute)?.Value, progId, StringComparison.OrdinalIgnoreCase))
                ?? Type.GetTypeFromProgID(progId, server, throwOnError: true);
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Trims the value and turns a blank result into null, so both "  " and "" give null.
        /// </summary>
        public static string SetString(string value)
        {
            string result = null;
            if (value != null)
            {
                result = value.Trim();
                if (result.Length == 0)
                {
                    result = null;
                }
            }
            return result;
        }

        public static string[] GetArray(string input)
        {
            return GetArray(input, new char[] { ';', ',' });
        }

        /// <summary>
        /// Splits on any of the separators and trims each piece. Empty pieces stay, so "a; ;b"
        /// gives ["a", "", "b"], and a null or empty input gives null.
        /// </summary>
        public static string[] GetArray(string input, params char[] separators)
        {
            string[] items = null;
            try
            {
                if (!string.IsNullOrEmpty(input))
                {
                    items = input.Split(separators);
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = items[i].Trim();
                    }
                }
            }
            catch
            {
                items = null;
            }
            return items;
        }
    }
}

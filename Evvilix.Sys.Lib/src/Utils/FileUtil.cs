using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evvilix.Sys.Lib.Utils
{
    /// <summary>
    /// Represents file util..
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Joins the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="file">The file.</param>
        /// <returns>The joined path.</returns>
        public static string JoinPath(this string path, string file)
        {
            // null and whitespace both count as empty, so JoinPath(null, " ") returns null.
            string tPath = path == null ? string.Empty : path.Trim();
            string tFile = file == null ? string.Empty : file.Trim();
            if (tPath.Length == 0 && tFile.Length == 0)
            {
                return null;
            }
            else
            {
                string tBase;
                StringBuilder tBuilder = new StringBuilder(128);
                char[] tSeparators = new char[] { '\\', '/' };

                if (tPath.Length > 0 && tFile.Length > 0)
                {
                    // The pieces are glued with a backslash first so the split below cleans both
                    // halves the same way.
                    tBase = tPath + @"\" + tFile;
                }
                else if (tPath.Length == 0)
                {
                    tBase = tFile;
                }
                else
                {
                    tBase = tPath;
                }

                try
                {
                    // Splitting on both separators and dropping empty or blank parts turns "a//b/
                    // c\" into "a\b\c".
                    string[] tPaths = tBase.Split(tSeparators);

                    foreach (string tPathItem in tPaths)
                    {
                        string tPathValue = tPathItem.Trim();
                        if (tPathValue.Length > 0)
                        {
                            tBuilder.Append(tSeparators[0]);
                            tBuilder.Append(tPathValue);
                        }
                    }

                    if (tBuilder.Length > 0)
                    {
                        // Removes the separator in front of the first part.
                        tBuilder.Remove(0, 1);
                    }
                }
                catch
                {
                    return null;
                }

                // The split dropped leading separators, so a UNC prefix "\\" or a rooted "\" (or
                // "/", a rooted path on Unix) is put back here.
                if (tBase.StartsWith(@"\\"))
                {
                    tBuilder.Insert(0, @"\\");
                }
                else if (tBase.StartsWith(@"\") || tBase.StartsWith("/"))
                {
                    tBuilder.Insert(0, @"\");
                }

                return tBuilder.ToString();
            }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The file name.</returns>
        public static string GetFileName(string path)
        {
            return GetFileName(path, true);
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
        /// <returns>The file name.</returns>
        public static string GetFileName(string path, bool includeExtension)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            try
            {
                // Invalid path characters make Path throw; the catch maps that to an empty string.
                return includeExtension ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="includePeriod">if set to <c>true</c> [include period].</param>
        /// <returns>if found, file extension, else <see langword="null"/></returns>
        public static string GetFileExtension(string path, bool includePeriod)
        {
            // Returns null for a null path and an empty string when there is no extension; the
            // result is lower case, e.g. ".PNG" becomes ".png" or "png".
            string tExtension = Path.GetExtension(path);

            if (!string.IsNullOrEmpty(tExtension))
            {
                tExtension = tExtension.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (!includePeriod)
                {
                    tExtension = tExtension.Substring(1);
                }
            }

            return tExtension;
        }
        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>if found, mime type, else <see langword="null"/></returns>
        public static string GetMimeTypeForExtension(string extension)
        {
            // Expects the extension with no leading period. Unknown extensions map to
            // application/octet-stream and only null gives null.
            if (extension != null)
            {
                switch (extension.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "gif":
                        return "image/gif";
                    case "jpg":
                    case "jpeg":
                        return "image/jpeg";
                    case "png":
                        return "image/png";
                    case "svg":
                        return "image/svg+xml";
                    case "xls":
                        return "application/excel";
                    case "doc":
                        return "application/msword";
                    case "pdf":
                        return "application/pdf";
                    case "rtf":
                        return "application/rtf";
                    case "zip":
                        return "application/zip";
                    case "txt":
                        return "text/plain";
                    case "html":
                    case "htm":
                        return "text/html";
                    default:
                        return "application/octet-stream";
                }
            }

            return null;
        }
        /// <summary>
        /// Determines whether the specified file exist.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <returns>
        ///     <c>true</c> if the specified file exist; otherwise, <c>false</c>.
        /// </returns>
        public static bool FileExist(string fullPath)
        {
            try
            {
                // File.Exists returns false for a directory, or for a path it cannot check.
                return File.Exists(fullPath);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Determines whether the specified path is absoulte path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///     <c>true</c> if the specified path is absoulte; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAbsoultePath(string path)
        {
            try
            {
                return Path.IsPathRooted(path);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Gets the name of the directory.
        /// </summary>
        /// <param name="path">The path.</param>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            try
            {
                // Returns null for a root such as "C:\", not an empty string.
                return Path.GetDirectoryName(path.Trim());
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns>if creates, <c>true</c></returns>
        public static bool CreateDirectory(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return false;
            }

            try
            {
                Directory.CreateDirectory(directoryPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void DeleteFile(string filePath)
        {
            // Errors such as access denied or a locked file are swallowed; deleting a missing file
            // also succeeds quietly.
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cleans a file name.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="replacement">An optional character to replace invalid file name characters.</param>
        public static string CleanFileName(this string fileName, char? replacement = null)
        {
            // null, empty or whitespace-only input is returned unchanged.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            var invalid = Path.GetInvalidFileNameChars();

            if (!replacement.HasValue)
            {
                // Without a replacement, invalid characters are removed, so the result can be
                // shorter or even empty.
                return new string(fileName.Where(ch => !invalid.Contains(ch)).ToArray());
            }

            return new string(fileName
                .Select(ch => invalid.Contains(ch) ? replacement.Value : ch)
                .ToArray());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Evvilix.Sys.Lib.Globalization {
    /// <summary>
    /// Class that manages resources stored on disk.
    ///
    /// This class handles resolving multiple 
    /// culture ResX files (myresources.en-us.resx).
    /// 
    /// Sample resource:
    /// resources.BaseName + resources.IgnoreCase
    /// resources.GetString("TestString");
    /// resources.GetString("Failure");
    /// </summary>
    public class ResXResourceManager {
        private readonly string m_baseName;
        private bool m_ignoreCase;
        private readonly Dictionary<string, ResXResourceSet> m_resourceSets;

        #region Constructors

        /// <summary>
        /// Instantiate this class and load the resource files.
        /// Resource files that match the parameters passed in
        /// will be automtically loaded.
        /// </summary>
        /// <param name="baseName">The first part of the file (usually your namespace or assembly)</param>
        /// <param name="resourcePath">The path to the resources</param>
        public ResXResourceManager(string baseName, string resourcePath) {
            m_baseName = baseName;
            m_ignoreCase = true;
            // Culture keys compare case-insensitively, so "en-US" and "en-us" file suffixes map to
            // one entry and the later file wins.
            m_resourceSets = new Dictionary<string, ResXResourceSet>(StringComparer.OrdinalIgnoreCase);
            LoadResourceSets(resourcePath);
        }

        /// <summary>
        /// Instantiate this class and load the resource files.
        /// Resource files that match the parameters passed in
        /// will be automtically loaded.
        /// </summary>
        /// <param name="baseName">The first part of the file (usually your namespace or assembly)</param>
        public ResXResourceManager(string baseName)
            : this(baseName, ".") {}

        /// <summary>
        /// Instantiate this class and load the resource files.
        /// Resource files that match the parameters passed in
        /// will be automtically loaded.
        /// </summary>
        public ResXResourceManager()
            : this(Assembly.GetCallingAssembly().GetName().Name, ".") {}

        #endregion

        #region Public Properties

        /// <summary>
        /// The resource base name
        /// </summary>
        public string BaseName
        {
            get { return m_baseName; }
        }

        /// <summary>
        /// Whether you wish to ignore the 
        /// case when looking up resource keys
        /// Default = true
        /// </summary>
        public bool IgnoreCase
        {
            get { return m_ignoreCase; }
            set { m_ignoreCase = value; }
        }

        #endregion

        #region Private and protected Methods

        /// <summary>
        /// Called by the construction
        /// Loads resx files, filtering by the base name
        /// </summary>
        /// <param name="resourcePath">Resource path overrride</param>
        private void LoadResourceSets(string resourcePath) {
            var di = new DirectoryInfo(resourcePath);
            var resXFiles = di.GetFiles(m_baseName + "*.resx");
            foreach (var fi in resXFiles) {
                // Strips the base name and the five-character ".resx" suffix. For base "App",
                // "App.en-US.resx" gives ".en-US", and the step below drops the dot to give
                // "en-US".
                var cultureName = fi.Name.Substring(m_baseName.Length, fi.Name.Length - m_baseName.Length - 5);
                // A file named exactly base name plus ".resx" leaves an empty string, which
                // becomes the key for the invariant culture (its Name is empty), so it acts as the
                // final fallback.
                if (cultureName.Length > 1)
                {
                    cultureName = cultureName.Remove(0, 1);
                }
                    

                // Every file is parsed here in the constructor, so a malformed resx throws during
                // construction.
                m_resourceSets[cultureName] = new ResXResourceSet(fi.FullName);
            }
        }

        #endregion

        #region Public Methods Functions

        /// <summary>
        /// Returns a string value from the resource set.
        /// </summary>
        /// <param name="name">Name of the resource</param>
        /// <param name="culture">The culture of the resource</param>
        /// <returns>string value or null</returns>
        public string GetString(string name, CultureInfo culture) {

            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            string result = null;
            // Walks the culture chain, for example en-US, then en, then invariant. The invariant
            // culture is its own parent, which ends the loop.
            while (true) {
                ResXResourceSet resSet;
                if ((m_resourceSets.TryGetValue(culture.Name, out resSet)) && resSet != null)
                    result = resSet.GetString(name, m_ignoreCase);

                // A key found in a more specific culture wins, even if it is also found further up
                // the chain.
                if (result != null || culture == culture.Parent)
                    break;

                culture = culture.Parent;
            }

            return result;
        }

        /// <summary>
        /// Returns a string value from the resource set.
        /// </summary>
        /// <param name="name">Name of the resource</param>
        /// <param name="cultureName">The string version culture of the resource</param>
        /// <returns>string value or null</returns>
        public string GetString(string name, string cultureName) {
            // A name that is not a valid culture makes the CultureInfo constructor throw rather
            // than return null.
            var culture = cultureName == null
                              ? CultureInfo.CurrentUICulture
                              : new CultureInfo(cultureName);

            return GetString(name, culture);
        }

        /// <summary>
        /// Returns a string value from the resource set.
        /// This version uses the current culture.
        /// </summary>
        /// <param name="name">Name of the resource</param>
        /// <param name="args">The culture of the resource</param>
        /// <returns>string value or null</returns>
        public string GetString(string name, params object[] args) {
            // This overload always uses CurrentUICulture, because the cast picks the string-name
            // overload with a null name.
            var res = GetString(name, (string) null);
            if (res == null || args == null)
                return res;

            // The resource text is a composite format string, so stray braces in it throw
            // FormatException.
            return string.Format(res, args);
        }

        /// <summary>
        /// Returns a string value from the resource set.
        /// </summary>
        /// <param name="name">Name of the resource</param>
        /// <param name="culture">The culture of the resource</param>
        /// <param name="args">Optional format arguments for formatted strings</param>
        /// <returns></returns>
        public string GetString(string name, CultureInfo culture, params object[] args)
        {
            var res = GetString(name, culture);
            if (res == null || args == null)
                return res;

            return string.Format(res, args);
        }


        /// <summary>
        /// Returns a resource value in the specified type.
        /// </summary>
        /// <typeparam name="T">Type to return</typeparam>
        /// <param name="name">Name of the resource to retrieve</param>
        /// <param name="culture">The culture of the resource</param>
        /// <returns></returns>
        public T GetValue<T>( string name, CultureInfo culture = null )
        {

            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            object value = null;
            while ( true ) {
                ResXResourceSet resSet;
                if ( ( m_resourceSets.TryGetValue( culture.Name, out resSet ) ) && resSet != null )
                    value = resSet.GetObject(name, m_ignoreCase);

                // The same parent walk as GetString, but it reads objects, so non-string resources
                // are also found.
                if ( value != null || culture == culture.Parent )
                    break;

                culture = culture.Parent;
            }

            // When nothing is found, value is null. Convert.ChangeType then returns null for
            // reference types and throws for value types.
            return (T)System.Convert.ChangeType(value, typeof(T));
        }



        #endregion

    }
}

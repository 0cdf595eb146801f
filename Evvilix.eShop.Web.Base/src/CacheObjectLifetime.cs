using System;


namespace Evvilix.eShop.Web.Base
{


    /// <summary>
    /// Contains constants for cacheable objects from site header information.
    /// </summary>
    public static class CacheObjectLifetime
    {
        /// <summary>
        /// Default time-to-live for allowed product group in cache.
        /// </summary>
        private static TimeSpan _allowedProductGroups = TimeSpan.FromHours(1);
        /// <summary>
        /// Get or set default time-to-live for allowed product group in cache.<br/>
        /// Get will return 0 if AdministratorMode is true.
        /// </summary>
        public static TimeSpan AllowedProductGroups
        {
            // Administrator mode forces a zero lifetime so changes show at once. The configured
            // value is kept and returns when the mode is switched off.
            get { return Main.AdministratorMode ? TimeSpan.Zero : _allowedProductGroups; }
            // The setter always stores the value, even in administrator mode, and takes effect
            // once the mode is off.
            set { _allowedProductGroups = value; }
        }

        /// <summary>
        /// Default time-to-live for ERP currency info in cache.
        /// </summary>
        private static TimeSpan _erpCurrencyInfo = TimeSpan.FromDays(1);
        /// <summary>
        /// Get or set default time-to-live for ERP currency info in cache.<br/>
        /// Get will return 0 if AdministratorMode is true.
        /// </summary>
        public static TimeSpan ErpCurrencyInfo
        {
            // The same rule applies to every lifetime below. For example, with administrator mode
            // on, this gives zero instead of one day.
            get { return Main.AdministratorMode ? TimeSpan.Zero : _erpCurrencyInfo; }
            set { _erpCurrencyInfo = value; }
        }

        /// <summary>
        /// Default time-to-live for inline style sheets in cache.
        /// </summary>
        private static TimeSpan _inlineStyleSheets = TimeSpan.FromHours(1);
        /// <summary>
        /// Get or set default time-to-live for inline style sheets in cache.<br/>
        /// Get will return 0 if AdministratorMode is true.
        /// </summary>
        public static TimeSpan InlineStyleSheets
        {
            get { return Main.AdministratorMode ? TimeSpan.Zero : _inlineStyleSheets; }
            set { _inlineStyleSheets = value; }
        }

        /// <summary>
        /// Default time-to-live for file area image cache.
        /// </summary>
        private static TimeSpan _fileAreaImage = TimeSpan.FromHours(6);

        /// <summary>
        /// Get or set default time-to-live for image cache.<br/>
        /// Get will return 0 if AdministratorMode is true.
        /// </summary>
        public static TimeSpan FileAreaImage
        {
            // The configured value is six hours, but the getter reads as zero while administrator
            // mode is on.
            get { return Main.AdministratorMode ? TimeSpan.Zero : _fileAreaImage; }
            set { _fileAreaImage = value; }
        }

        /// <summary>
        /// Default time-to-live for file area document cache.
        /// </summary>
        private static TimeSpan _fileAreaDocument = TimeSpan.FromHours(6);

        /// <summary>
        /// Get or set default time-to-live for file area document cache.<br/>
        /// Get will return 0 if AdministratorMode is true.
        /// </summary>
        public static TimeSpan FileAreaDocument
        {
            get { return Main.AdministratorMode ? TimeSpan.Zero : _fileAreaDocument; }
            set { _fileAreaDocument = value; }
        }
    }
}

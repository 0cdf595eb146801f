/*
 * Base user control that gives derived controls a lazily fetched Main, localized text lookup with
 * optional placeholder formatting, and URL encoding of any value.
 */
namespace Evvilix.eShop.Web.eShop.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;

    using Evvilix.eShop.Web.Base;
    using Evvilix.eShop.Web.Base.Extensions;
    using Evvilix.Sys.Lib.Convert;

    public class BaseControl : UserControl
    {
        #region Fields (1)

        private Main _mainClass;

        #endregion Fields

        #region Properties (3) 

        public string ProductNumber
        {
            get;
            set;
        }

        public string CurrentPageName { get; protected set; }

        public Main MainClass
        {
            get
            {
                // The first read caches Domain.MainClass. While that value is null, each read asks
                // again, and an assigned value takes precedence.
                return this._mainClass ?? (this._mainClass = Domain.MainClass);
            }

            set
            {
                this._mainClass = value;
            }
        }

        public IHtmlString Text(string textId, params object[] args)
        {
            // For textId "Cart.Empty" the value passed to Localized is "?Cart.Empty?". The
            // HtmlString result is not HTML-encoded again when a view writes it out.
            string defaultValue = "?" + textId + "?";
            string text = MainClass.GetText(textId).Localized(true, defaultValue);

            // With no args, params passes an empty array, not null, so the text is returned as is
            // and braces in it are not parsed as placeholders.
            return new HtmlString(args != null && args.Length > 0 ? string.Format(text, args) : text);
        }

        /// <summary>
        /// Returns null for null input or a null conversion, otherwise the URL-encoded string; for
        /// example, "a b&amp;c" becomes "a+b%26c".
        /// </summary>
        public static string UrlEncode(object value)
        {
            if (value == null)
                return null;
            var convertedValue = value.Convert<string>(null);
            if (convertedValue != null)
                return HttpUtility.UrlEncode(convertedValue);
            return null;
        }

        #endregion Properties
    }
}

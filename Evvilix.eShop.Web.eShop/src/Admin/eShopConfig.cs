/*
 * Reads and writes the default value of a configuration Text for the current site. Reading prefers
 * the value for Domain.Site.DefaultCulture and falls back to the value from GetText(null, null).
 * Writing updates the default-culture entry if there is one, otherwise the entry with no culture
 * and no user group, otherwise it adds a new neutral entry. The read side can HTML-decode, and the
 * write side can run DataValidation.HtmlEscape.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin {
	public sealed class eShopConfig {


		/// <summary>
		/// Private class-constructor to prevent instantation of this class.
		/// </summary>
		private eShopConfig () {  }

		#region Text
		/// <summary>
		/// Get eshop default text.
		/// </summary>
		/// <param name="oText"></param>
		/// <returns></returns>
		public static string TextGetEshopDefaultText (Text oText, bool htmlDecode) {
			string strTextValue = null;
			// A null Text, or one with no values, returns null rather than an empty string.
			if (oText != null && oText.TextValues.Count > 0) {
				if (Domain.Site != null && Domain.Site.DefaultCulture.Length > 0) {
					strTextValue = oText.TextValues.GetText(Domain.Site.DefaultCulture, null);
				} 

				if (strTextValue == null || strTextValue.Length == 0) {
					strTextValue = oText.TextValues.GetText(null, null);
				}
				if (strTextValue == null) {
					strTextValue = string.Empty;
				}
				if (htmlDecode && strTextValue.Length > 0) {
					strTextValue = System.Web.HttpUtility.HtmlDecode(strTextValue);
				}
			}
			return strTextValue;
		}


		/// <summary>
		/// Set eshop default text.
		/// </summary>
		/// <param name="oText"></param>
		/// <param name="newValue"></param>
		/// <returns></returns>
		public static bool TextSetEshopDefaultText (Text oText, string newValue, bool htmlEscape) {

			string strDefaultCulture = null;
			string strDefaultNeutral = newValue;
			TextValue oDefaultCultureTV = null;
			TextValue oDefaultNeutralTV = null;

			if (strDefaultNeutral == null) {
				strDefaultNeutral = string.Empty;
			}

			if (Domain.Site != null && Domain.Site.DefaultCulture.Length > 0) {
				strDefaultCulture = Domain.Site.DefaultCulture;
			} 
			try {
				// When several entries qualify, the last one in the list wins.
				foreach (TextValue oTextValue in oText.TextValues) {
					if ((oTextValue.Culture == null) && (oTextValue.UserGroup == null)) {
						oDefaultNeutralTV = oTextValue;
					} else if ((strDefaultCulture != null && strDefaultCulture.Length > 0)
						&& ((oTextValue.Culture == strDefaultCulture) && (oTextValue.UserGroup == null))) {
						oDefaultCultureTV = oTextValue;
					}
				}
				if (htmlEscape && strDefaultNeutral.Length > 0) {
					strDefaultNeutral = DataValidation.HtmlEscape(strDefaultNeutral);
				}
				// The default-culture entry takes precedence, so the neutral entry stays unchanged
				// when both exist.
				if (oDefaultCultureTV != null && Domain.Site.DefaultCulture.Length > 0) {
					oDefaultCultureTV.Value = strDefaultNeutral;
				} else if (oDefaultNeutralTV != null) {
					oDefaultNeutralTV.Value = strDefaultNeutral;
				} else if (strDefaultNeutral.Length > 0) {
					// An empty new value with no matching entry adds nothing; a null Text throws
					// inside the try and gives false.
					oText.TextValues.Add(new TextValue(null, null, strDefaultNeutral));
				}
				
			} catch {
				return false;
			}
			return true;
		}
		#endregion


	}
}

/*
 * Reads a text value or an image file name for a named element of a configuration Module. Both
 * return an empty string when the module is null or the looked-up element is not of the expected
 * type. GetTextValue is an extension method and can be called as module.GetTextValue(name);
 * GetImageFileName must be called statically.
 */
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Admin {
	public static class ConfigClassHelper {


		/// <summary>
		/// Get a text value from config.
		/// </summary>
		/// <param name="thisModule"></param>
		/// <param name="textElement"></param>
		/// <returns></returns>
		public static string GetTextValue (this Module thisModule, string textElement) {
			string returnValue = string.Empty;
			if (thisModule != null) {
				Text thisText = thisModule.Texts[textElement] as Text;
				if (thisText != null) {
					returnValue = thisText.TextValues.GetText(null, null);
				}
			}
			return returnValue;
		}


		/// <summary>
		/// Get the filename for an image from config.
		/// </summary>
		/// <param name="thisModule"></param>
		/// <param name="imageElement"></param>
		/// <returns></returns>
		public static string GetImageFileName (Module thisModule, string imageElement) {
			string returnValue = string.Empty;
			if (thisModule != null) {
				Image thisImage = thisModule.Images[imageElement] as Image;
				if (thisImage != null) {
					returnValue = thisImage.ImageFiles.GetImageFile(null, null).FileName;
				}
			}
			return returnValue;
		}

	}
}

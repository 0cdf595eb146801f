/*
 * Shared helpers for image names and URLs: the character filter for picture and folder names, the
 * random query suffix, and the check for membership in the Administrators or Editor group.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evvilix.eShop.Web.Base;

namespace Plugin.ImageUpload
{
    public static class ImageUploadHelpers
    {
        public static string CleanFolderName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            name = FixFilenameRegex.Replace(name, "_");
            foreach (char c in System.IO.Path.GetInvalidPathChars())
                name = name.Replace(c, '_');
            return name;
        }

        public static string ShortGuid()
        {
            return Guid.NewGuid().ToString().Substring(0, 8);
        }

        public static string ProcessImageName(string picture)
        {
            if (string.IsNullOrEmpty(picture))
                return picture;
            // Adds the first 8 characters of a new GUID as a query parameter, joined with '&amp;'
            // when the name already has a query string, so 'a' becomes 'a?' plus those characters.
            return string.Format(!picture.Contains("?") ? "{0}?{1}" : "{0}&amp;{1}", picture, ShortGuid());
        }

        public static bool UserCanUploadImages
        {
        	get
        	{
        		return (Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators") || Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Editor"));
        	}
        }
        /// <summary>
        /// Matches ; / : @ + $ , # . and also '|', because the pipes sit inside the character
        /// class.
        /// </summary>
        public static readonly Regex FixFilenameRegex = new Regex(@"[;|/|:|@|+|$|,|#|.]");
    }
}

/*
 * Turns numeric eShop error codes into message text from a fixed table and can write a code and
 * its text onto a message header. Get takes the first table entry that matches the code and
 * culture, fills {0}-style placeholders from the arguments, and falls back to a generic "Error
 * #code" text. The enum overload and SetError both go through it.
 */
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Lib
{
    //IMPORTANT code must correspond to the handeling in
    //*Backend\Svn\Ordering\ThreadIF\eShopError.cs
    public class eShopError
    {
        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private eShopError()
        {
        }

        /// <summary>
        /// One immutable table row: a code, a culture name and a format template.
        /// </summary>
        private class EText
        {
            public readonly string Culture;
            public readonly int ErrorCode;
            public readonly string Text;

            public EText(int errorCode, string culture, string text)
            {
                ErrorCode = errorCode;
                Culture = culture;
                Text = text;
            }
        }

        /// <summary>
        /// The codes are unique and every row is "en", so a lookup in any other culture finds
        /// nothing here.
        /// </summary>
        private static readonly EText[] texts = new[]
                                                    {
                                                        new EText(0, "en", "OK"),
                                                        new EText(-9100, "en",
                                                                  "The object [{0}] already exists - could not be created."),
                                                        new EText(-9110, "en",
                                                                  "The methods requires that the eShop user is logged on."),
                                                        new EText(-9120, "en", "No eShopConfiguration."),
                                                        new EText(-9020, "en", "No database connection"),
                                                        new EText(-9030, "en", "The tablename {0} is invalid."),
                                                        new EText(-9050, "en", "The object {0} is not unique"),
                                                        new EText(-9060, "en",
                                                                  "The method/feature {0} is not implemented"),
                                                        new EText(-9070, "en", "The password was invalid"),
                                                        new EText(-9080, "en", "The logon id was invalid"),
                                                        new EText(-9085, "en", "The provided e-mail address is invalid: {0}"),
                                                        new EText(-9500, "en", "General Error: {0}"),
                                                        new EText(-9005, "en", "Could not read from: {0}"),
                                                        new EText(-9004, "en", "Could not write to: {0}"),
                                                        new EText(-9130, "en", "The object {0} does not exists"),
                                                        new EText(-9001, "en", "Missing message body"),
                                                        new EText(-9002, "en", "Missing message body property: {0}"),
                                                        new EText(-9010, "en", "Invalid session ID"),
                                                        new EText(-9006, "en", "Could not delete: {0}"),
                                                        new EText(-9003, "en", "Access denied: {0}"),
                                                        new EText(-9140, "en", "Couldn't read from license file '{0}'"),
                                                        new EText(-9150, "en", "The license file '{0}' is invalid"),
                                                        new EText(-9160, "en", "Invalid transaction number (??)."),
                                                        new EText(-9170, "en",
                                                                  "Total transactions exceed licensed transactions. Total licensed transactions {0}"),
                                                        new EText(-9180, "en", "No response from invoked method: {0}")
                                                    };

        public static string Get(int errorCode, string culture, params object[] obj)
        {
            // A null culture means English: only the "en" rows are searched.
            if (culture == null)
            {
                foreach (EText t in texts)
                {
                    if (t.ErrorCode == errorCode && t.Culture == "en")
                    {
                        try
                        {
                            // Placeholders are filled from obj; e.g. code -9030 with "Orders"
                            // gives "The tablename Orders is invalid."
                            return string.Format(t.Text, obj);
                        }
                        catch
                        {
                            // Formatting fails when the template has more placeholders than
                            // arguments, as with -9500 and no arguments, so the raw template with
                            // its {0} is returned instead.
                            return t.Text;
                        }
                    }
                }
            }
            else
            {
                foreach (EText t in texts)
                {
                    // The culture match is exact and case-sensitive, so "en-US" or "EN" does not
                    // match "en" and falls through to the generic text.
                    if (t.ErrorCode == errorCode && t.Culture == culture)
                    {
                        try
                        {
                            return string.Format(t.Text, obj);
                        }
                        catch
                        {
                            return t.Text;
                        }
                    }
                }
            }
            // An unknown code or culture gives the generic text, e.g. code -42 gives "Error #-42".
            return string.Format("Error #{0}", errorCode);
        }

        public static string Get(eShopErrorCode errorCode, string culture, params object[] obj)
        {
            // Casts the enum to its integer value and uses the same lookup.
            return Get((int) errorCode, culture, obj);
        }

        public static string SetError(IMessage message, eShopErrorCode errorCode, params object[] obj)
        {
            string s;
            try
            {
                // Always looks up the English text, since the culture passed is null.
                s = Get(errorCode, null, obj);
            }
            catch
            {
                // The fallback concatenates the enum value, so it shows the member name where one
                // is defined instead of the number.
                s = "Error #" + errorCode;
            }
            // With a null message the text is only returned; otherwise both header fields are
            // overwritten.
            if (message != null)
            {
                message.Head.ErrorCode = (int) errorCode;
                message.Head.ErrorMessage = s;
            }
            return s;
        }
    }
}

/*
 * Extension methods for conversion and for dates. Convert<T> tries in turn a plain cast,
 * fixed-format parsing of strings into DateTime or TimeSpan, formatting to string, and
 * IConvertible conversion. Each step uses the invariant culture unless a provider is given, and
 * null, DBNull and common conversion failures return defaultValue. The date helpers pack dates
 * into yyyyMMdd integers and times into HHmm integers, and unpack them.
 */
using System;
using System.Globalization;
using System.Text;

namespace Evvilix.Sys.Lib.Convert
{
    public static class ObjectExtension
    {
        /// <summary>
        /// ParseExact accepts a match with any one of these; the single-letter formats take their
        /// patterns from the provider's culture.
        /// </summary>
        private static readonly string[] _expectedDateFormats = { "D", "d", "G", "g", "yyyy-MM-dd", "dd-MM-yyyy" };

        private static readonly string[] _expectedTimeSpanFormats = { "c", "g", "G" };

        public static T Convert<T>(this object value, T defaultValue = default(T), IFormatProvider provider = null)
        {
            try
            {
                if (value == null || value == DBNull.Value)
                {
                    return defaultValue;
                }

                Type conversionType = typeof(T);

                // Covers the same type, base classes and implemented interfaces.
                if (conversionType.IsAssignableFrom(value.GetType()))
                {
                    return (T)value;
                }

                if (value is string str)
                {
                    if (conversionType == typeof(DateTime))
                    {
                        return (T)((object)DateTime.ParseExact(str, _expectedDateFormats, provider ?? CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces));
                    }

                    if (conversionType == typeof(TimeSpan))
                    {
                        return (T)((object)TimeSpan.ParseExact(str, _expectedTimeSpanFormats, provider ?? CultureInfo.InvariantCulture));
                    }
                }

                if (conversionType == typeof(string))
                {
                    return (T)((object)System.Convert.ToString(value, provider ?? CultureInfo.InvariantCulture));
                }

                if (value is IConvertible)
                {
                    // An empty string for a value type, Nullable types included, returns
                    // defaultValue instead of failing; for example, "" to int? gives null.
                    if (conversionType.IsValueType && value is string stringValue && string.IsNullOrEmpty(stringValue))
                    {
                        return defaultValue;
                    }

                    Type targetType = Nullable.GetUnderlyingType(conversionType) ?? conversionType;
                    if (targetType.IsEnum)
                    {
                        // Enums go through their underlying type: "3" for an int-backed enum
                        // becomes 3 and then the enum value 3, declared or not.
                        return (T)Enum.ToObject(targetType, System.Convert.ChangeType(value, Enum.GetUnderlyingType(targetType), provider ?? CultureInfo.InvariantCulture));
                    }

                    return (T)System.Convert.ChangeType(value, targetType, provider ?? CultureInfo.InvariantCulture);
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }

            // Also reached by non-IConvertible values that no step handled; exceptions other than
            // the three caught types propagate.
            return defaultValue;
        }

        public static bool IsWeekend(this DateTime dateTime)
        {
            return dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday;
        }

        public static DateTime AddWorkingDays(this DateTime dateTime, int workingDaysToAdd = 1)
        {
            // The do-while always advances at least one day, so a count of 0 or less returns the
            // next day. Weekend days pass uncounted, so Friday plus 1 steps through Saturday and
            // Sunday and stops on Monday.
            do
            {
                dateTime = dateTime.AddDays(1);
                workingDaysToAdd -= IsWeekend(dateTime) ? 0 : 1;
            }
            while (workingDaysToAdd > 0);
            return dateTime;
        }

        public static bool IsNumeric(this object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // NumberStyles.Any accepts signs, thousands separators, exponents and currency
            // symbols, so "1,000" counts as numeric.
            return double.TryParse(System.Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _);
        }

        public static int ToBusinessDate(this DateTime dateTime, int defaultValue = 19700101)
        {
            int result = dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day;
            // Results not above defaultValue are replaced by it; for example, DateTime.MinValue
            // packs to 10101 and returns the default.
            if (result > defaultValue)
            {
                return result;
            }

            return defaultValue;
        }

        public static int ToBusinessTime(this DateTime dateTime)
        {
            // Seconds are dropped, so 14:05:59 gives 1405.
            return dateTime.Hour * 100 + dateTime.Minute;
        }

        public static DateTime FromBusinessDate(this int businessDate, DateTime defaultValue)
        {
            try
            {
                // Digits are split from the right, so 10101 gives day 1, month 1, year 1; an
                // out-of-range day or month makes the DateTime constructor throw, which returns
                // defaultValue.
                int d = businessDate % 100;
                businessDate /= 100;
                int m = businessDate % 100;
                businessDate /= 100;
                int y = businessDate;
                return new DateTime(y, m, d);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool IsEqual(this string current, string value)
        {
            // Two nulls compare equal; null and a string do not.
            return string.Equals(current, value, StringComparison.OrdinalIgnoreCase);
        }

        public static string RemoveDiacritics(this string text)
        {
            // FormKD splits accented letters into a base letter plus combining marks. The ASCII
            // encoding with empty fallbacks then drops every non-ASCII character, so "é" becomes
            // "e" and a character with no ASCII base vanishes.
            string normalizedString = text.Normalize(NormalizationForm.FormKD);
            Encoding removal = Encoding.GetEncoding(Encoding.ASCII.CodePage, new EncoderReplacementFallback(""), new DecoderReplacementFallback(""));
            byte[] bytes = removal.GetBytes(normalizedString);
            return Encoding.ASCII.GetString(bytes);
        }
    }
}

/*
 * Reads a value from a non-generic dictionary and converts it with Convert<T>, falling back to the
 * given default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evvilix.Sys.Lib.Convert
{
    public static class CollectionExtensions
    {
        public static T Get<T>(this IDictionary dictionary, object key, T defaultValue = default(T))
        {
            // A null key, a null dictionary or a missing key all give defaultValue, and so do
            // failed conversions, since Convert<T> returns that default as well.
            if (key != null && dictionary != null && dictionary.Contains(key))
            {
                try
                {
                    return dictionary[key].Convert<T>(defaultValue);
                }
                catch (KeyNotFoundException)
                {
                }
            }

            return defaultValue;
        }
    }
}

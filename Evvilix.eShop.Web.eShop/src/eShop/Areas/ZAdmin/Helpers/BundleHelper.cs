/*
 * Removes each entry in the current request's ASP.NET cache whose key starts, case-insensitively,
 * with the System.Web.Optimization bundle prefix for ~/Themes/, so those theme bundles are built
 * again when next requested.
 */
namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Web;

    public static class BundleHelper
    {
        #region Methods (1) 

        // Public Static Methods (1) 

        public static void ClearBundleCache()
        {
            HashSet<string> itemNames = new HashSet<string>();

            var cacheEnumerator = HttpContext.Current.Cache.GetEnumerator();
            while (cacheEnumerator.MoveNext())
            {
                var itemName = cacheEnumerator.Key as string;

                if (itemName.StartsWith("System.Web.Optimization.Bundle:~/Themes/", StringComparison.OrdinalIgnoreCase))
                    itemNames.Add(itemName);
            }

            // Removal happens in a second loop so that the cache is not changed while it is being
            // enumerated.
            foreach (var itemName in itemNames)
                HttpContext.Current.Cache.Remove(itemName);
        }

        #endregion Methods 
    }
}

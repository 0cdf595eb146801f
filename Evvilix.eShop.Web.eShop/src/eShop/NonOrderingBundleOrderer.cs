/*
 * Leaves bundle file order untouched: OrderFiles hands back the very sequence it receives, so
 * files keep their registration order.
 */
using System.Collections.Generic;
using System.Web.Optimization;

namespace Evvilix.eShop.Web.eShop
{
    internal class NonOrderingBundleOrderer : IBundleOrderer
    {
        public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)
        {
            return files;
        }
    }
}

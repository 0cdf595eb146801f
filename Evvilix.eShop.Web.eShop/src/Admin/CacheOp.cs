/*
 * Provides a file cache-reference lookup that returns an empty string for any arguments.
 */
namespace Evvilix.eShop.Web.Admin {
	public class CacheOp {

		/// <summary>
		/// Returns the cache reference for a file; currently always empty.
		/// </summary>
		/// <returns></returns>
		public static string GetCacheRef (string fileArea, string filename) {
			return "";

		}

	

	
	}

}

/*
 * Carries a saved eShopConfiguration and a flag telling handlers whether the save commits the
 * changes; both values are set once in the constructor and exposed read-only.
 */
using System;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// Event args for when a configuration gets saved.
    /// </summary>
    public class SaveChangesEventArgs : EventArgs
    {
        private readonly bool _commit;
        private readonly eShopConfiguration _config;

        /// <param name="config"></param>
        /// <param name="commitChanges"></param>
        public SaveChangesEventArgs(eShopConfiguration config, bool commitChanges)
        {
            _commit = commitChanges;
            _config = config;
        }

        /// <summary>
        /// Mirrors the commitChanges argument given to the constructor.
        /// </summary>
        public bool CommitChanges
        {
            get { return _commit; }
        }

        public eShopConfiguration Configuration
        {
            get { return _config; }
        }
    }
}

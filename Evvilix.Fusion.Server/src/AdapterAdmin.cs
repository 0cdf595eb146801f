/*
 * Finds adapter exports in the assemblies of the application's base directory and creates each
 * one. Each adapter then gets a server built from its export metadata and is started. Later
 * lookups, stopping and disposal all go through the same Adapters sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Server
{
    public class AdapterAdmin : IDisposable
    {
        /// <summary>
        /// Metadata view that composition fills in from each adapter export's Name and Roles
        /// metadata.
        /// </summary>
        public interface IFusionAdapterCapabilities
        {
            string Name { get; }
            string Roles { get; }
        }

        [ImportMany]
        public IEnumerable<Lazy<IFusionAdapter, IFusionAdapterCapabilities>> Adapters { get; set; }

        public void Dispose()
        {
            DisposeAdapters();
        }

        internal void LoadAdapters()
        {
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory);
            var container = new CompositionContainer(catalog);
            // Fills Adapters; the other methods need this call first, otherwise Adapters is null.
            container.ComposeParts(this);

            foreach (var l in Adapters)
            {
                var adapter = l.Value;
                adapter.FusionServer = new FusionServer(adapter.AdapterKey, l.Metadata.Name, l.Metadata.Roles);
                adapter.Name = l.Metadata.Name;
                adapter.Initiate();
            }
        }

        internal IFusionAdapter GetAdapter(string name)
        {
            // Matches names case-insensitively; with duplicate names the first match wins, and
            // with no match the method returns null.
            var found = Adapters.FirstOrDefault(adapter => string.Equals(adapter.Metadata.Name, name, System.StringComparison.OrdinalIgnoreCase));
            return found?.Value;
        }

        internal void StopAdapters()
        {
            // Checking IsValueCreated skips adapters that were never created, so stopping does not
            // instantiate them.
            foreach (var lazy in Adapters)
                if (lazy.IsValueCreated)
                    lazy.Value.Stop();
        }

        internal void DisposeAdapters()
        {
            foreach (var lazy in Adapters)
                if (lazy.IsValueCreated)
                    Utilities.DisposeObject(lazy.Value);
        }
    }
}

using System;
using System.IO;
using Evvilix.Fusion.Lib;

namespace Install.Tests
{
    internal static class TestServer
    {
        /// <summary>
        /// The Fusion server in a fresh working folder with a copy of the shipped Config/ and the adapters' files, and,
        /// as in eShop.Tests, no licence; on a free port outside the list other test assemblies' servers use, which this
        /// process's clients (the wizards' too) try first, or (listed) on the first free port of the list, where another
        /// process's clients (a shop's web application) find it.
        /// </summary>
        public static FusionServer Start(bool listed = false)
        {
            string work = Path.Combine(Path.GetTempPath(), "install-fusion-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            FusionServer.Copy(bin, work, "Config", "eShop.adapter", "global.adapter");
            FusionServer.NoLicence(work);
            // Listed: the list as the shop's client has it (an unlisted start before put a port of its own first).
            if (listed) { FusionClient.FusionPorts[0] = 6792; FusionServer.FusionPort(); } else FusionClient.FusionPorts[0] = FusionServer.FreePort(0);
            return new FusionServer(work, FusionClient.FusionPorts[0], bin: bin);
        }
    }
}

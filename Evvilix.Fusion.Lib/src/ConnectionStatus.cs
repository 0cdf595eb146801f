using System.Runtime.InteropServices;

namespace Evvilix.Fusion.Lib
{
    /// <summary>
    /// The fixed GUID and explicit values keep the COM-visible contract stable, so do not renumber.
    /// </summary>
    [Guid("BF5E73BC-4CE7-4e09-AA62-48354C60AA0C")]
    public enum ConnectionStatus
    {
        /// <summary>
        /// Zero is the default, so an unset status reads as not yet processed.
        /// </summary>
        NotProcessed = 0,
        NotFound = 1,
        Failed = 2,
        Connected = 3,
        /// <summary>
        /// No reply came from the adapter in time.
        /// </summary>
        Disconnected = 4,
    }
}

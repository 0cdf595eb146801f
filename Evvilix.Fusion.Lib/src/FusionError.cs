namespace Evvilix.Fusion.Lib.Configuration
{
    /// <summary>
    ///     Reply error codes as plain integers, for assigning to a message head's ErrorCode
    /// </summary>
    public static class FusionError
    {
        /// <summary>
        ///     No error exist. Function sucessfull
        /// </summary>
        public const int NoError = (int)FusionErrorCode.OK;
    }
}

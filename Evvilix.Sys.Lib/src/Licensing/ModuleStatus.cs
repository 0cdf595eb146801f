/*
 * The states a module can be in: active, disabled, expired, invalid or not found.
 */
using System;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Licensing
{
    [Serializable]
    public enum ModuleStatus
    {
        Active,
        Disabled,
        Expired,
        Invalid,
        NotFound
    }
}

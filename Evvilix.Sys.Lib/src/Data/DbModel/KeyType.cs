/*
 * Names the kind of key: primary, unique or plain index.
 */
using System;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public enum KeyType
    {
        Primary,
        Unique,
        Index
    }
}

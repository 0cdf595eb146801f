/*
 * A flag set that joins filter conditions; OrElse is the same bit as Or, and Default is And.
 */
using System;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Data
{
    [Serializable]
    [Flags]
    public enum FilterPredicates
    {
        None = 0x0,
        And = 0x0001,
        Not = 0x0002,
        Or = 0x0004,
        OrElse = FilterPredicates.Or,
        Default = FilterPredicates.And
    }
}

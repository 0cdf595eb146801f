using Evvilix.Sys.Lib.Constants;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Template
{
    /// <summary>
    /// Operator codes sit from 1000 upward, so they do not clash with small numbers; ERROR and
    /// UNDEF are set apart at the top.
    /// </summary>
    public enum ZOperator
    {
        ZOP_NULL                        = 1000,
        ZOP_EQ                          = 1001,
        ZOP_GE                          = 1002,
        ZOP_LE                          = 1003,
        ZOP_LT                          = 1004,
        ZOP_GT                          = 1005,
        ZOP_NE                          = 1006,
        ZOP_CONTAINS                    = 1007,
        ZOP_STARTSWITH                  = 1008,
        ZOP_ENDSWITH                    = 1009,
        ZOP_NOP                         = 1010,
        ZOP_LEFTPAR                     = 1011,
        ZOP_RIGHTPAR                    = 1012,
        ZOP_AND                         = 1013,
        ZOP_OR                          = 1014,
        ZOP_NOT                         = 1015,
        ZOP_TRUE                        = 1016,
        ZOP_FALSE                       = 1017,
        ZOP_PLUS                        = 1018,
        ZOP_MINUS                       = 1019,
        ZOP_MULT                        = 1020,
        ZOP_DIV                         = 1021,
        ZOP_MOD                         = 1022,
        ZOP_ERROR                       = 9990,
        ZOP_UNDEF                       = 9999
    }

    /// <summary>
    /// ContinuePage carries on; AbortPage stops the whole page; AbortTag stops only the current
    /// tag.
    /// </summary>
    public enum ProviderRetval
    {
        ContinuePage    = 0,
        AbortPage       = 1,
        AbortTag        = 2
    }
}

/*
 * Defines the operator codes of template expressions and the values a script provider returns to
 * steer page processing. The operator codes run from ZOP_NULL 1000 up to ZOP_RIGHT_SHIFT 1025.
 */
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Template
{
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
        ZOP_BITOR                       = 1023,
        ZOP_LEFT_SHIFT                  = 1024,
        ZOP_RIGHT_SHIFT                 = 1025,
        /// <summary>
        /// Each TOKEN_ alias equals its ZOP_ code, for example TOKEN_NEQ is ZOP_NE, 1006, so both
        /// names compare equal.
        /// </summary>
        TOKEN_OR = ZOP_OR, TOKEN_AND = ZOP_AND, TOKEN_BITOR = ZOP_BITOR, TOKEN_EQ = ZOP_EQ, TOKEN_NEQ = ZOP_NE,
        TOKEN_GT = ZOP_GT, TOKEN_LEFT_SHIFT = ZOP_LEFT_SHIFT, TOKEN_RIGHT_SHIFT = ZOP_RIGHT_SHIFT,
        /// <summary>
        /// ZOP_ERROR 9990 and ZOP_UNDEF 9999 lie well outside the range of operator codes.
        /// </summary>
        ZOP_ERROR                       = 9990,
        ZOP_UNDEF                       = 9999
    }

    /// <summary>
    /// ContinuePage, AbortPage and AbortTag take the values 0 to 2, while Ok, Found and Done all
    /// equal ContinueModified, 3.
    /// </summary>
    public enum ProviderRetval
    {
        ContinuePage    = 0,
        AbortPage       = 1,
        AbortTag        = 2,
        /// <summary>Entity: append Result; block tag: enter the body; closing tag: run the body again.</summary>
        ContinueModified = 3,
        /// <summary>Block tag: go on at its closing tag; closing tag: end the block.</summary>
        SkipToClosing   = 4,
        ProviderNotFound = 5,
        // Names the providers use
        Ok = ContinueModified, Found = ContinueModified, Done = ContinueModified,
        /// <summary>
        /// SkipAll and Failed share the value 2 with AbortTag, so a switch on the value cannot tell
        /// the three apart.
        /// </summary>
        SkipAll = AbortTag, Failed = AbortTag
    }
}

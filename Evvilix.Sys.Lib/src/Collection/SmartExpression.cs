/*
 * Enums that mark an expression node as operand or operator, and a result as OK or ERROR.
 */
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Collection
{
    #region Enums

    public enum NodeType
    {
        NODEOPERAND,
        NODEOPERATOR
    }

    public enum ExpressionResult
    {
        OK,
        ERROR
    }

    #endregion
}

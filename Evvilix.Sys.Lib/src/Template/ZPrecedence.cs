/*
 * Ranks the binary operators of template expressions by looking them up in a fixed table, and
 * compares two operators by rank. A higher number means the operator binds tighter.
 */
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Template
{
    /// <summary>
    /// ZPrecedence
    /// </summary>
    public class ZPrecedence
    {
        private ZPrecedence()
        {
        }

        /// <summary>
        /// Flat list of operator, rank pairs: OR 0; AND and BITOR 10; EQ, NEQ and GT 30; both
        /// shifts 99.
        /// </summary>
        private static readonly int[] Precedence =
        {
                                 (int)ZOperator.TOKEN_OR, 0,

                                 (int)ZOperator.TOKEN_AND, 10, 
                                 (int)ZOperator.TOKEN_BITOR, 10, 

                                 (int)ZOperator.TOKEN_EQ, 30, 
                                 (int)ZOperator.TOKEN_NEQ, 30, 
                                 (int)ZOperator.TOKEN_GT, 30,    

                                 (int)ZOperator.TOKEN_LEFT_SHIFT, 99,   
                                 (int)ZOperator.TOKEN_RIGHT_SHIFT, 99, 
                            };

        /// <param name="op">The operator.</param>
        public static int GetOperatorPrecedence(ZOperator op)
        {
            for (int i = 0; i < Precedence.Length; i++)
            {
                if (Precedence[i] == (int)op)
                    return Precedence[i + 1];
            }
            // Operators not in the table rank 0, level with OR.
            return 0;
        }

        /// <param name="op1">op1</param>
        /// <param name="op2">op2</param>
        public static int CompareOperatorPrecedence(ZOperator op1, ZOperator op2)
        {

            int op1_prec = GetOperatorPrecedence(op1);
            int op2_prec = GetOperatorPrecedence(op2);

            // For AND (10) against EQ (30) this returns -1, and EQ against NEQ gives 0.
            if (op1_prec < op2_prec)
                return -1;
            else if (op1_prec == op2_prec)
                return 0;
            else
                return (1);
        }
    }
}

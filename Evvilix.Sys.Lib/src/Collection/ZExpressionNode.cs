using System;
using System.Collections;
using System.Collections.Generic;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Collection
{
	public class ZExpressionNode : ZBinaryNode
	{
		private NodeType m_iNodeType;
		private int m_iPrecedence;
		
		public NodeType NodeType
		{
			set {m_iNodeType = value;}
			get {return m_iNodeType;}
		}
		
		public int Precedence
		{
			set {m_iPrecedence = value;}
			get {return m_iPrecedence;}
		}

		// Data --> Operator or expression
		public ZExpressionNode(object data, NodeType nodeType, int precedence) : base(data)
		{
			NodeType = nodeType;
			Precedence = precedence;
		}		
	}

	/// <summary>
	/// Builds an operator tree from tokens fed in order: operand, operator, operand, and so on. A
	/// higher Precedence binds tighter. For a + b * c, with * given the higher number, the result
	/// is + with left a and right *(b, c).
	/// </summary>
	public class ZExpression
	{
		private ZExpressionNode m_Root;
		private ZExpressionNode m_Current;

		public ZExpression()
		{
		}

		public ZExpressionNode Root
		{
			get {return m_Root;}
		}

		public ZExpressionNode Current
		{
			get {return m_Current;}
		}

		/// <summary>
		/// Disposing the root tears down every node and its Data.
		/// </summary>
		public void Clear()
		{
			if (m_Root != null)
			{
				m_Root.Dispose();
			}
			m_Current = null;
			m_Root = null;
		}

		/// <summary>
		/// Needs a prior operand. The current node becomes the new operator's left operand.
		/// </summary>
		public ExpressionResult AddOperator(object op, int precedence)
		{
			ZExpressionNode node = new ZExpressionNode(op, NodeType.NODEOPERATOR, precedence);

			if (Root == null)
			{
				return ExpressionResult.ERROR;
			}
			
			// With the root current, the whole tree becomes the left operand of the new root.
			if (Current == Root)
			{
				m_Root  = (ZExpressionNode)Root.GrowUpRight(node);
				m_Current = Root;
				return ExpressionResult.OK;
			}

					// Compare with the operator above the current position,
					// remember left to right evaluation.

					if (Current.Parent != null)
					{
						// You must have something to be operated
						if(((ZExpressionNode)Current.Parent).NodeType == NodeType.NODEOPERATOR)
						{
							// The immediate parent's precedence is compared first; a lower
							// precedence climbs past operators that bind at least as tightly.
							if (precedence < ((ZExpressionNode)Current.Parent).Precedence)
							{
								// New operator has low precedence
								// sit on top of the subtree
								// Climb while the operator above binds at least as tightly
								ZExpressionNode target = (ZExpressionNode)Current.Parent;
								while (target != Root && ((ZExpressionNode)target.Parent).Precedence >= precedence)
								{
									target = (ZExpressionNode)target.Parent;
								}
								if (target == Root)
								{
									m_Root = (ZExpressionNode)Root.GrowUpRight(node);
									m_Current = Root;
								}
								else
								{
									m_Current = (ZExpressionNode)target.InsertLeft(node);
								}
							}
							else if (precedence > ((ZExpressionNode)Current.Parent).Precedence)
							{
								// New operator has higher precedence
								// add in the subtree
								// let evaluate to be done first
								// just add the new operator to the current
								// position.
								m_Current = (ZExpressionNode)Current.InsertLeft(node);
							}
							else 
							{
								// New operator has the same precedence
								if (Current.Parent == Root)
								{
									m_Root = (ZExpressionNode)Root.GrowUpRight(node);
									m_Current = Root;
								}
								else
								{
									// Equal precedence groups left to right: the parent's subtree
									// becomes the left operand of the new operator.
									m_Current = (ZExpressionNode)Current.Parent.InsertLeft(node);
								}
							}

							return ExpressionResult.OK;
						}
						// end if(Current.Parent.NodeType == NODEOPERATOR)
						else
						{
							return ExpressionResult.ERROR;
						}
					}
					return ExpressionResult.ERROR;
		}
		// end Expression.AddOperator

		public ExpressionResult AddOperand(object data)
		{
			// Operands get precedence 0.
			ZExpressionNode node = new ZExpressionNode(data, NodeType.NODEOPERAND, 0);
			return AddSubtree(node);
		}
		// end Expression.AddOperand
		
		public ExpressionResult AddSubtree(ZExpressionNode node)
		{
			// An operand can only attach as the right child of the current operator. An operand
			// following another operand returns ERROR.
			if (Root == null)
			{
				m_Root = node;
				m_Current = Root; 
			}
			else if (Current.NodeType == NodeType.NODEOPERATOR)
			{
				m_Current = (ZExpressionNode)Current.GrowDownRight(node);
			}
			else
			{
				return ExpressionResult.ERROR;
			}
						
			return ExpressionResult.OK;
		}
		//end Expression.AddSubtree
	}
	// end expression class

    public class ItemRefusedException : Exception
    {
        public ItemRefusedException(string message) : base(message)
        {
        }
    }
    
    /// <summary>
    /// Orders items by collection key. Null keys sort before all others, and IgnoreKeyCase selects
    /// a case-insensitive invariant comparison.
    /// </summary>
    internal class CompareKeys : IComparer
    {
        private readonly SmartCollection collection;
        public CompareKeys(SmartCollection coll)
        {
            collection = coll;
        }

        public int Compare(object x, object y)
        {

            string keyX = collection.GetKey(x);
            string keyY = collection.GetKey(y);

            if (keyX != null && keyY != null)
            {
                return string.Compare(keyX, keyY, collection.IgnoreKeyCase, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (keyX == null && keyY == null)
            {
                return 0;
            }

            if (keyX == null)
            {
                return -1;
            }

            return 1;
        }
    }
}

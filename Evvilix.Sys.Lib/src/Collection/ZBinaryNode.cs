/*
 * A binary tree node with links to both children and its parent, plus two payload objects. The
 * Grow methods place a given node directly above or below this one and return it. The Insert
 * methods instead splice a node between this one and its parent, repointing the parent's child
 * link so the tree above still reaches the subtree. Dispose tears down everything below a node.
 */
using System;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Collection
{
    public class ZBinaryNode : IDisposable
    {
        private ZBinaryNode m_Left;
        private ZBinaryNode m_Right;
        private ZBinaryNode m_Parent;
        private object m_Data;
        private object m_Tag;

        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes both children and both payloads to DisposeObject, then cuts every link; the
        /// parent is not disposed, and the finalizer path does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove this subTree
                m_Left.DisposeObject();
                m_Right.DisposeObject();
                m_Data.DisposeObject();
                m_Tag.DisposeObject();
                m_Left = null;
                m_Right = null;
                m_Parent = null;
                m_Data = null;
                m_Tag = null;
            }
        }

        ~ZBinaryNode()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public ZBinaryNode Left
        {
            set
            {
                m_Left = value;
            }
            get
            {
                return m_Left;
            }
        }

        public ZBinaryNode Right
        {
            set
            {
                m_Right = value;
            }
            get
            {
                return m_Right;
            }
        }

        public ZBinaryNode Parent
        {
            set
            {
                m_Parent = value;
            }
            get
            {
                return m_Parent;
            }
        }

        public object Data
        {
            set
            {
                m_Data = value;
            }
            get
            {
                return m_Data;
            }
        }

        public object Tag
        {
            set
            {
                m_Tag = value;
            }
            get
            {
                return m_Tag;
            }
        }

        public ZBinaryNode()
        {
        }

        public ZBinaryNode(object data)
        {
            m_Data = data;
        }

        public ZBinaryNode(object data, object tag)
        {
            m_Data = data;
            m_Tag = tag;
        }

        /// <summary>
        /// Follows Parent links upward; a node with no parent is its own root.
        /// </summary>
        public ZBinaryNode GetRoot()
        {
            ZBinaryNode root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            return root;
        }
        
        // Move this subTree (node) up and to the right of "node".
        // Return new subTree (node).
        public ZBinaryNode GrowUpRight(ZBinaryNode node)
        {
            // This node becomes node's left child and node is returned as the new top. Neither
            // node's own parent nor the old parent's child link is touched, so a caller growing at
            // the root must store the returned node as the root itself.
            node.Left = this;
            Parent = node;
            return node;
        }

        public ZBinaryNode GrowUpLeft(ZBinaryNode node)
        {
            // Mirror of GrowUpRight: this node becomes node's right child.
            node.Right = this;
            Parent = node;
            return node;
        }
        
        public ZBinaryNode GrowDownLeft(ZBinaryNode node)
        {
            // Returns the new child, not this node, so a caller tracking a position moves down
            // onto it.
            Left = node;
            node.Parent = this;
            return node;
        }
        
        public ZBinaryNode GrowDownRight(ZBinaryNode node)
        {
            Right = node;
            node.Parent = this;
            return node;
        }
        
        public ZBinaryNode InsertLeft(ZBinaryNode node)
        {
            // Example: with P.Right == A, A.InsertLeft(N) leaves P.Right == N, N.Left == A and
            // A.Parent == N. A node that is not its parent's Left is treated as its Right.
            node.Left = this;
            node.Parent = Parent;
            if (node.Parent != null)
            {
                if (node.Parent.Left == this)
                {
                    node.Parent.Left = node;
                }
                else
                {
                    node.Parent.Right = node;
                }
            }

            Parent = node;
            return node;
        }

        public ZBinaryNode InsertRight(ZBinaryNode node)
        {
            // Same splice as InsertLeft, but this node becomes the new node's right child.
            node.Right = this;
            node.Parent = Parent;
            if (node.Parent != null)
            {
                if (node.Parent.Left == this)
                {
                    node.Parent.Left = node;
                }
                else
                {
                    node.Parent.Right = node;
                }
            }

            Parent = node;
            return node;
        }
    }
}

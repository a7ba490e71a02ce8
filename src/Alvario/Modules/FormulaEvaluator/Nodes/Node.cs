/*
 * Base tree node that keeps parent and child links consistent and is itself a value. Assigning
 * Parent is the only way links change: the node is detached from its old parent's child list and
 * attached to the new one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Alvario.Modules.FormulaEvaluator.Items;

namespace Alvario.Modules.FormulaEvaluator.Nodes
{
    abstract class Node : IValue
    {
        Node parent;
        protected readonly List<Node> children = new List<Node>();

        protected Node()
        {

        }

        /// <summary>
        /// Static, so switching it changes ToString output for every node: square brackets replace
        /// round ones, and bare lists and values gain brackets.
        /// </summary>
        static protected bool useBrackets = false; //debug purpose

        public virtual double Value { get { return 0; } }

        public bool IsRoot { get { return parent == null; } }

        public bool IsLeaf { get { return children.Count == 0; } }

        /// <summary>
        /// Walks parent links to the topmost node; a node without a parent is its own root.
        /// </summary>
        public Node Root
        {
            get
            {
                if (parent == null)
                    return this;
                Node v = parent;
                while (v.parent != null)
                    v = v.parent;
                return v;
            }
        }

        public Node Parent
        {
            get
            {
                return parent;
            }
            // The old parent is updated before the field changes; assigning null only detaches,
            // and AddChild ignores a node already listed, so no child appears twice.
            set
            {
                if (parent != null)
                    parent.RemoveChild(this);

                parent = value;
                if (parent != null)
                    Parent.AddChild(this);
            }
        }

        public int ChildCount { get { return children.Count; } }

        /// <summary>
        /// Returns a copy, so changing the array does not change the tree.
        /// </summary>
        public Node[] Children { get { return children.ToArray(); } }

        private void RemoveChild(Node n)
        {
            if (children.Contains(n))
                children.Remove(n);
        }

        private void AddChild(Node n)
        {
            if (!children.Contains(n))
                children.Add(n);
        }

        /// <summary>
        /// Lists this node first and then every descendant level by level; for A with children B
        /// and C, where B has child D, the order is A, B, C, D.
        /// </summary>
        protected List<Node> LinearizeBFS()
        {
            var cList = new List<Node>();
            cList.Add(this);

            var queue = new Queue<Node>();
            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                var currentChild = queue.Dequeue();

                for (int i = 0; i < currentChild.children.Count; i++)
                {
                    queue.Enqueue(currentChild.children[i]);
                    cList.Add(currentChild.children[i]);
                }
            }

            return cList;
        }
    }
}

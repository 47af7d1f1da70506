using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixretec.SystemCore
{
    // DAG
    public class TreeNode<T>
    {
        protected T                     value;
        protected List<TreeNode<T>>     parentNodes;
        protected List<TreeNode<T>>     childNodes;
        
        public T Value                  { get{return value;} }
        public ReadOnlyCollection<TreeNode<T>> Parents  { get { return parentNodes.AsReadOnly(); } }
        public ReadOnlyCollection<TreeNode<T>> Children { get { return childNodes.AsReadOnly();  } }

        // Generation numbering.
        protected int                   generation = -1;
        public int Generation           { get{return generation;} }

        // Assumes that singly tree is Directed Acyclic Graph (DAG).
        public static void DoGenerations(IEnumerable<TreeNode<T>> roots)
        {
            // Do generation numbering.
            ArrayDeque<TreeNode<T>> remainingNodes = new ArrayDeque<TreeNode<T>>();
            foreach (var node in roots)
            {
                remainingNodes.AddBack(node);
                // Roots are numbered before the walk, so a root that is also a child keeps
                // generation 0.
                node.generation = 0;
            }
                    
            while (!remainingNodes.IsEmpty())
            {
                var node = remainingNodes.RemoveFront();
                foreach (var child in node.childNodes)
                {
                    // A node is numbered only once, the first time it is reached after all its
                    // parents have numbers.
                    if (child.generation != -1)
                        continue;
                    
                    bool allParentsAreSet = true;
                    int maxParentGeneration = node.generation;
                    foreach (var parent in child.parentNodes)
                    {
                        if (parent.generation == -1)
                        {
                            allParentsAreSet = false;
                            break;
                        }
                        if (parent.generation > maxParentGeneration)
                            maxParentGeneration = parent.generation;
                    }

                    // A child skipped here is revisited when a later parent is dequeued; a child
                    // with an unreachable parent stays -1.
                    if (!allParentsAreSet)
                        continue;
                    
                    // Takes the generation of the deepest parent, plus one. In A→C, A→B→C,
                    // C is reached through B, giving A 0, B 1, C 2.
                    child.generation = maxParentGeneration + 1;
                    remainingNodes.AddBack(child);
                }
            }
        }

        // Constructor
        public TreeNode(T nodeValue)
        {
            value       = nodeValue;
            parentNodes  = new List<TreeNode<T>>();
            childNodes = new List<TreeNode<T>>();
        }

        /// <summary>
        /// Only links one side; callers must also call AddChild on the parent to keep Parents and
        /// Children consistent.
        /// </summary>
        public void AddParent(TreeNode<T> parent)
        {
            if (!parentNodes.Contains(parent))
               parentNodes.Add(parent);
        }
        
        public void AddChild(TreeNode<T> child)
        {
            if (!childNodes.Contains(child))
                childNodes.Add(child);
        }

        
        /// <summary>
        /// Checks to see if the value is a child of this node.
        /// </summary>
        public bool IsParentOf(T childValue)
        {
            foreach (var e in Children)
            {
                // Matches by value, so a different node holding an equal value also counts.
                if (EqualityComparer<T>.Default.Equals(childValue, e.value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if the node is a child of this node.
        /// </summary>
        public bool IsParentOf(TreeNode<T> child)
        {
            return child != null && IsParentOf(child.value);
        }

        /// <summary>
        /// Checks to see if the value is a parent of this node.
        /// </summary>
        public bool IsChildOf(T parentValue)
        {
            foreach (var e in Parents)
            {
                if (EqualityComparer<T>.Default.Equals(parentValue, e.value))
                    return true;
            }
            
            return false;
        }
   
        /// <summary>
        /// Checks to see if the node is a parent of this node.
        /// </summary>
        public bool IsChildOf(TreeNode<T> parent)
        {
            return parent != null && IsChildOf(parent.value);
        }

        /// <summary>
        /// Checks to see if the value is an ancestor of this node, searches children recursively.
        /// </summary>
        public bool IsAncestorOf(T descendantValue, bool includeSelf = false)
        {
            // Nodes are tracked by value, so distinct nodes with equal values are treated as one
            // and only the first is searched.
            using (var visitedNodeValues = CollectionCache.GetHashSetScoped<T>())
            {
                var hashSet = visitedNodeValues.Value;
                if (includeSelf)
                {
                    // Pre-seeding self also stops the search from walking back through this node.
                    hashSet.Add(value);
                }

                var queue   = new ArrayDeque<TreeNode<T>>(Children);
                while (!queue.IsEmpty())
                {
                    var node = queue.RemoveFront();
                    hashSet.Add(node.Value);
                    foreach (var child in node.Children)
                    {
                        if (!hashSet.Contains(child.Value))
                        {
                            queue.AddBack(child);
                        }
                    }
                }

                // Self is only found when includeSelf is set or a cycle leads back to this value.
                return hashSet.Contains(descendantValue);
            }
        }
        
        /// <summary>
        /// Checks to see if the node is an ancestor of this node, searches children recursively.
        /// </summary>
        public bool IsAncestorOf(TreeNode<T> descendant, bool includeSelf = false)
        {
            return descendant != null && IsAncestorOf(descendant.value, includeSelf);
        }
    
        
        /// <summary>
        /// Checks to see if the value is a descendent of this node, searches parents recursively.
        /// </summary>
        public bool IsDescendantOf(T ancestorValue, bool includeSelf = false)
        {
            using (var visitedNodeValues = CollectionCache.GetHashSetScoped<T>())
            {
                var hashSet = visitedNodeValues.Value;
                if (includeSelf)
                {
                    hashSet.Add(value);
                }
                
                // Walks upward through parents, the mirror of IsAncestorOf.
                var queue   = new ArrayDeque<TreeNode<T>>(Parents);
                while (!queue.IsEmpty())
                {
                    var node = queue.RemoveFront();
                    hashSet.Add(node.Value);
                    foreach (var parent in node.Parents)
                    {
                        if (!hashSet.Contains(parent.Value))
                        {
                            queue.AddBack(parent);
                        }
                    }
                }

                return hashSet.Contains(ancestorValue);
            }
        }
        
        /// <summary>
        /// Checks to see if the node is a descendent of this node, searches parents recursively.
        /// </summary>
        public bool IsDescendantOf(TreeNode<T> ancestor, bool includeSelf = false)
        {
            return ancestor != null && IsDescendantOf(ancestor.value, includeSelf);
        }
    }
}

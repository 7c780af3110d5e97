using System;
using System.Collections.Generic;
using lanbenia.wpfbase.interfaces;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// A tree node that also acts as the whole tree, so node-level and tree-level operations share
    /// one object. Implementations own the nodes and must release them on Dispose. The optional
    /// root parameters let a method work on a subtree instead of the full tree, which the universal
    /// module relies on. Levels count from 1 at that root.
    /// </summary>
    public interface ITree<T> : ITreeNode<T>,
        IHardwareConnectivity,
        IObjectsContainer,
        IDataStructure<T>,
        IDisposable
    {
        /// <summary>
        /// Return the Path Queue from node to root.
        /// </summary>
        /// <param name="node">The TreeNode from which to transport the path to root.</param>
        /// <param name="root">The root node.If not set it will be the root of the whole Tree.Needed for universal Module.</param>
        /// <returns>A queue of TreeNodes from root to node.</returns>
        IReadOnlyCollection<ITreeNode<T>> GetPath(ITreeNode<T> node, ITreeNode<T> root = null);
        /// <summary>
        /// Returns all nodes at a specific level in the tree.
        /// </summary>
        /// <param name="level">The target level (1 = root, 2 = first children, etc.).</param>
        /// <param name="root">The root node.If not set it will be the root of the whole Tree.Needed for universal Module.</param>
        /// <returns>List of ModelTreeNode instances at the given level.</returns>
        IReadOnlyCollection<ITreeNode<T>> GetAllTreeNodesFromLevel(int level, ITreeNode<T> root = null);
        //----------------------------------------------------------------------------------
        /// <summary>
        /// Return a list of all Parent-Child relationships in the tree.
        /// </summary>
        /// <returns></returns>
        List<ParentChildRelationshipEntity> GetRelationships();
        /// <summary>
        /// Relocates a node to a new parent in the tree.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="newParent"></param>
        void RelocateNode(ITreeNode<T> node, ITreeNode<T> newParent);
    }
}

using lanbenia.pnds.service.tree.dataentries;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.interfaces;
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// A node that knows its parent, siblings and children and can add, move and remove children.
    /// </summary>
    public interface ITreeNode<T> : INode<T>, IObjectsContainer, IContainedObject, IHardwareConnectivity
    {
        ITreeNode<T> Parent { get; set; }

        IReadOnlyList<ITreeNode<T>> Siblings { get; }

        /// <summary>
        /// The nodes from the root down to this one.
        /// </summary>
        List<ITreeNode<T>> Path { get; }

        /// <summary>
        /// The child at the given position.
        /// </summary>
        ITreeNode<T> this[int index] { get; }

        void AddTreeNode(ITreeNode<T> node);

        void InsertTreeNode(int index, ITreeNode<T> node);

        /// <summary>
        /// Moves a child from one position to another among its siblings.
        /// </summary>
        void MoveTreeNode(int sourceIndex, int destIndex);

        void MoveTreeNode(ITreeNode<T> node, int destIndex);

        /// <summary>
        /// Three overloads remove a child by reference, by id or by position.
        /// </summary>
        void RemoveTreeNode(ITreeNode<T> node);

        void RemoveTreeNode(Guid id);

        void RemoveTreeNode(int index);

        /// <summary>
        /// GetSiblingByID looks at this node's siblings; GetByID finds the node with the given id.
        /// </summary>
        ITreeNode<T> GetSiblingByID(Guid id);

        ITreeNode<T> GetByID(Guid id);

        /// <summary>
        /// Returns all relations from the parent element to its childrens. Relations are required by a data storage
        /// </summary>
        /// <param name="structureID">The id of the whole data structure in which the structure will be replaced</param>
        /// <param name="parentID">This element's id</param>
        /// <returns>A collection of all children/Subentities of this instance</returns>
        List<ParentChildRelationshipEntity> GetChildrenRelationships(Guid structureID, Guid parentID);

        /// <summary>
        /// Reassigns ownerIds of current node and its children
        /// </summary>
        /// <param name="oldParentID">Previous owner ID</param>
        /// <param name="newParentID">New owner ID</param>
        void ParentIDChange(Guid oldParentID, Guid newParentID);
    }
}

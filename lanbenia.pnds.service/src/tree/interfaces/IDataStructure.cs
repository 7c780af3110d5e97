using lanbenia.techbase.interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// The root of a tree of nodes, with ways to add and remove nodes.
    /// </summary>
    public interface IDataStructure<T> : INode<T>
    {
        /// <summary>
        /// One overload attaches the node at the root, the other under the given parent.
        /// </summary>
        void AddNode(INode<T> node);
        void AddNode(INode<T> parent, INode<T> node);

        /// <summary>
        /// Removes a node, either from the root or from under the given parent.
        /// </summary>
        void RemoveNode(INode<T> node);

        void RemoveNode(INode<T> parent, INode<T> node);


        /// <summary>
        /// Returns all data entries in the workspace regardless of their type or owning system
        /// </summary>
        /// <returns>All <see cref="INode{T}"/> objects scattered in the data structure as collection</returns>
        ObservableCollection<INode<T>> GetAllNodes();

        /// <summary>
        /// Builds the structure after all entries are retrieved from a data storage 
        /// </summary>
        /// <param name="items">The retrieved entities</param>
        /// <param name="relations">The retrieved parent-children connections</param>
        void BuildStructure(List<INode<T>> items, List<ParentChildRelationshipEntity> relations);
    }
}

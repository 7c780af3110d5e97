using lanbenia.pnds.model.persistance;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.notification;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.converters;
using lanbenia.wpfbase.interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree
{
	/// <summary>
	/// A tree based implematation of an IDataStructure
	/// </summary>
	[Serializable]
	public abstract class TreeDataStructute : DataStructure, ITree<ItemViewModel>, IDataStructure<ItemViewModel>
	{
		#region Class Members

		/// <summary>
		/// Store the container types and their respective supported formats that a given container type can drop onto
		/// </summary>
		private static readonly Dictionary<string, List<DataFormat>> registeredClipboardOperationalContainers =
		new Dictionary<string, List<DataFormat>>();
		/// <summary>
		/// Store the types and their respective data format that can be dragged out of the application window
		/// </summary>
		private static readonly Dictionary<string, DataFormat> registeredClipboardOperationals =
		new Dictionary<string, DataFormat>();
        /// <summary>
		/// Map the type name (string) of all registered IPersistentContainer and their respective
		/// types that thecontainer can have as children
		/// </summary>
		private static readonly Dictionary<string, List<string>> registeredPersistentObjectContainers =
		new Dictionary<string, List<string>>();

        #endregion

        /// <summary>
        /// Raised on every call of GetAllSubNodes, including each recursive call, so one full walk
        /// adds one per node visited; it is static and shared by all trees.
        /// </summary>
        public static ulong AccessCounter;

		#region Public Methods

		/// <summary>
		/// Add a node to the tree
		/// </summary>
		/// <param name="node">node to be added to tree</param>
		public override void AddNode(INode<ItemViewModel> node)
		{
			AddNode(this, node);
		}

		/// <summary>
		/// Add a node to a parent
		/// </summary>
		/// <param name="parent">parent to get the node</param>
		/// <param name="node">node to be added</param>
		public override void AddNode(INode<ItemViewModel> parent, INode<ItemViewModel> node)
		{
			// Both casts use 'as', so a node that is not an ITreeNode becomes null and fails on
			// the next call instead of at the cast.
			ITreeNode<ItemViewModel> item = parent as ITreeNode<ItemViewModel>;
			ITreeNode<ItemViewModel> child = node as ITreeNode<ItemViewModel>;

			item.AddTreeNode(child);
			// The child is stamped with this structure's ID, not the parent's, so every node added
			// through here belongs to the tree as a whole.
			child.SetOwnerID(ID);
		}

		/// <summary>
		/// Remove a parent-child relationship
		/// </summary>
		/// <param name="parent">parent of relationship</param>
		/// <param name="node">child of relationship</param>
		public override void RemoveNode(INode<ItemViewModel> parent, INode<ItemViewModel> node)
		{
			// A null parent skips the tree unlink but still lets the base class drop its own
			// record of the node.
			if (null != parent)
			{
				ITreeNode<ItemViewModel> item = parent as ITreeNode<ItemViewModel>;
				ITreeNode<ItemViewModel> child = node as ITreeNode<ItemViewModel>;

				item.RemoveTreeNode(child);
			}

			base.RemoveNode(parent, node);
		}

		/// <summary>
		/// Remove a node from the tree
		/// </summary>
		/// <param name="node"></param>
		public override void RemoveNode(INode<ItemViewModel> node)
		{
			ITreeNode<ItemViewModel> child = node as ITreeNode<ItemViewModel>;

			// The node's own Parent decides where it is unlinked from, so a root-level node with
			// no parent only reaches the base removal.
			RemoveNode(child.Parent, child);
		}

		/// <summary>
		/// Get the path to take from root to node.
		///
		///  E.g.
		/// GetPath(X) = { STRUCTURE_ROOT, A, B, X}
		///
		/// </summary>
		/// <param name="node">node to get path</param>
		/// <param name="root">
		///	root to get relative path from.
		///	If null, the relative path will start at root of tree
		/// </param>
		/// <returns></returns>
		public IReadOnlyCollection<ITreeNode<ItemViewModel>> GetPath(ITreeNode<ItemViewModel> node, ITreeNode<ItemViewModel> root = null)
		{
			List<ITreeNode<ItemViewModel>> list = new List<ITreeNode<ItemViewModel>>();
			// Reference comparison: with root null the walk stops once Parent is null, so the
			// topmost node is included and null is not added.
			while (node != root)
			{
				list.Add(node);
				node = node.Parent;
				// Running off the top while a root was given means the node is not below that
				// root.
				if (node == null && root != null)
				{
					throw new ArgumentException(Resources.TreeDataStructute_GetPath_The_searched_node_is_not_in_root_s_siblings);
				}
			}

			if (root != null)
			{
				// The root is added last, so the list runs from the node up to the root, the
				// reverse of the order shown in the summary example.
				list.Add(root);
			}

			return list;
		}

		/// <summary>
		/// Get all TreeNodes from given level
		///
		/// GetAllTreeNodesFromLevel(2) will return all tree nodes on the second level of the given root object.
		///
		/// </summary>
		/// <param name="level">level to get all Members</param>
		/// <param name="root">
		///	object to get all members beneath.
		///	if null, will start at root of data structure
		/// </param>
		/// <returns></returns>
		public IReadOnlyCollection<ITreeNode<ItemViewModel>> GetAllTreeNodesFromLevel(int level, ITreeNode<ItemViewModel> root = null)
		{
			return GetAllNodesFromLevel(level, root ?? this, root);
		}

		/// <summary>
		/// Get all parent child relation ships.
		/// </summary>
		/// <returns>
		///	a pair between each node and its parent.
		///	level is not include but can actually be extracted in the given list.
		/// </returns>
		public override List<ParentChildRelationshipEntity> GetRelationships()
		{
			List<ParentChildRelationshipEntity> list = new List<ParentChildRelationshipEntity>();

			// Siblings here holds this structure's direct children; each one reports its whole
			// subtree with this ID given as both arguments.
			foreach (ITreeNode<ItemViewModel> child in Siblings)
			{
				list.AddRange(child.GetChildrenRelationships(ID, ID));
			}

			return list;
		}

		/// <summary>
		/// Depth-first, parent before children, with the given node included. Each level builds and
		/// then copies a fresh collection, so for a chain of depth d the nodes are copied about d
		/// times.
		/// </summary>
		public ObservableCollection<INode<ItemViewModel>> GetAllSubNodes(ITreeNode<ItemViewModel> node)
		{
			AccessCounter++;

            ObservableCollection<INode<ItemViewModel>> result = new ObservableCollection<INode<ItemViewModel>>();

			result.Add(node);
			
			foreach (var sibling in node.Siblings)
			{
				GetAllSubNodes(sibling).ToList().ForEach(result.Add);
			}
			
			return result;
		}

		/// <summary>
		/// Get all nodes of this tree recursively
		/// </summary>
		/// <returns></returns>
		public override ObservableCollection<INode<ItemViewModel>> GetAllNodes()
		{
			return GetAllSubNodes(this);
		}

		/// <summary>
		/// Get all items stored in data structure
		/// </summary>
		/// <returns>all itemViewModels stored in data structure</returns>
		public override ObservableCollection<ItemViewModel> GetAllItems()
		{
			ObservableCollection<ItemViewModel> items = new ObservableCollection<ItemViewModel>();
			// The hard cast assumes every node in the tree is an ItemViewModel and throws
			// InvalidCastException otherwise.
			foreach (INode<ItemViewModel> node in GetAllSubNodes(this))
			{
				items.Add((ItemViewModel)node);
			}
			return items;
		}


		/// <summary>
		/// Create tree based on nodes and relations
		/// </summary>
		/// <param name="items"></param>
		/// <param name="relations"></param>
		public override void BuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations)
		{
			BeginBuildStructure(items, relations);
			INode<ItemViewModel> parent = null;
			INode<ItemViewModel> child = null;

			// Relations whose parent is not yet in the tree go back to the end of the queue. The
			// loop finishes once every parent has been placed, but one whose parent never gets
			// placed would keep cycling forever.
			while (relations.Count > 0)
			{
				ParentChildRelationshipEntity relation = relations[0];
				// Find returns null when no item has the ID, and the parent.ID read below would
				// then throw.
				parent = items.Find(i => i.ID == relation.ParentID);
				child = items.Find(i => i.ID == relation.ChildID);
				// The caller's list is emptied as a side effect, so pass a copy if it is needed
				// later.
				relations.RemoveAt(0);

				// only add relationship when parent
				// is either on root level
				// or already build in hierarchy
				if (null != GetByID(parent.ID))
				{
					AddNode(parent, child);
				}
				else
				{
					relations.Add(relation);
				}
			}
			EndBuildStructure();
		}

		/// <summary>
		/// Deep clone an item
		/// </summary>
		/// <param name="itemViewModel">item to clone</param>
		/// <param name="newID">should a new ID be generated?</param>
		/// <returns>Deep clone of item</returns>
		public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
		{
			if (null == itemViewModel)
			{
				return null;
			}

			// The hard cast means only TreeDataStructute instances may be cloned here; any other
			// ItemViewModel throws InvalidCastException.
			TreeDataStructute parent = (TreeDataStructute)itemViewModel;
            parent = (TreeDataStructute)base.Clone(parent, newID);
			return parent;
		}
        /// <summary>
        /// Method is used to repos a tree node in a CUT & PASTE context.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="newParent"></param>
        public void RelocateNode(ITreeNode<ItemViewModel> node, ITreeNode<ItemViewModel> newParent)
        {
            // Moving onto the current parent does nothing, so the node is not removed and added
            // back, which would change its order.
            if(node.Parent != newParent)
            {
                // Unlike AddNode, this neither calls SetOwnerID nor the base removal, so it only
                // changes the tree links.
                node.Parent.RemoveTreeNode(node);
                newParent.AddTreeNode(node);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Check if a type implements interface IPersistentObject
        /// </summary>
        /// <param name="type">type to check</param>
        /// <returns>true if type implements interface IPersistentObject</returns>
        protected static bool IsPersistentObject(Type type)
		{
			// Looked up by the short interface name only, so any interface of that name in any
			// namespace counts.
			return null != type.GetInterface("IPersistentObject");
		}

		/// <summary>
		///  Checks that a given type implements interface IPersistentObject.
		///
		///  if not raise an exception
		/// </summary>
		/// <param name="type">Type to check</param>
		protected static void CheckPersistentObject(Type type)
		{
			if (!IsPersistentObject(type))
			{
				throw new ArgumentException(string.Format(Resources.TreeDataStructute_CheckPersistentObject_The_type__0__does_not_support_interface_IPersistentObject_, type.Name));
			}
		}

		/// <summary>
		/// Check if a type implements interface IContainer
		/// </summary>
		/// <param name="type">type to check</param>
		/// <returns>true if type implements interface IContainer</returns>
		protected static bool IsPersistentObjectContainer(Type type)
		{
			return null != type.GetInterface("IPersistentObjectContainer");
		}

		/// <summary>
		/// Checks that a given type implements interface IContainer.
		///
		/// if not raise an exception
		/// </summary>
		/// <param name="type">Type to check</param>
		protected static void CheckPersistentObjectContainer(Type type)
		{
			if (!IsPersistentObjectContainer(type))
			{
				throw new ArgumentException(string.Format(Resources.TreeDataStructute_CheckPersistentObjectContainer_The_type__0__does_not_support_interface_IPersistentObjectContainer_, type.Name));
			}
		}

		/// <summary>
		/// Map all children types of a given container type
		/// </summary>
		/// <param name="containerType">container type to get children for</param>
		/// <returns>list of types that the given type can contain</returns>
		protected static List<string> GetPersistentObjectContainerTypes(Type containerType)
		{
			List<string> list = null;
			// Keyed by the short type name, so two container types with the same name in different
			// namespaces share one entry. A missing entry gives null, not an empty list.
			registeredPersistentObjectContainers.TryGetValue(containerType.Name, out list);
			return list;
		}

		/// <summary>
		/// Register a type as a valid child of a given container type
		/// </summary>
		/// <param name="containerType">type to register paersitent object of</param>
		/// <param name="persistentType">type of persisent object to be added</param>
		protected static void RegisterContainerOfPersistentObject(Type containerType, Type persistentType)
		{
			List<string> list = GetPersistentObjectContainerTypes(containerType);
			//check if type is registered yet
			if (null == list)
			{
				// Both types are checked only when the container is first registered; later calls
				// check only the new child type.
				CheckPersistentObjectContainer(containerType);
				CheckPersistentObject(persistentType);

				list = new List<string>();
				list.Add(persistentType.Name);
				registeredPersistentObjectContainers.Add(containerType.Name, list);
				return;
			}

			// Adding the same child type again does nothing, so each name appears once per
			// container.
			if (0 > list.IndexOf(persistentType.Name))
			{
				CheckPersistentObject(persistentType);
				list.Add(persistentType.Name);
			}
		}

		/// <summary>
		/// Checks if a given container type can contain a given persistent object type
		/// </summary>
		/// <param name="containerType">container type to check</param>
		/// <param name="persistentType">persistent object type to check</param>
		/// <returns>true if persistent object type can be container in container type</returns>
		protected static bool IsContainerOfPersistentObject(Type containerType, Type persistentType)
		{
			List<string> list = GetPersistentObjectContainerTypes(containerType);
			//type is not registered at all
			if (null == list)
			{
				return false;
			}

			if (0 > list.IndexOf(persistentType.Name))
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Get all tree nodes from level for given tree Node
		/// </summary>
		/// <param name="level"></param>
		/// <param name="node"></param>
		/// <param name="root"></param>
		/// <returns></returns>
		private IReadOnlyCollection<ITreeNode<ItemViewModel>> GetAllNodesFromLevel(int level, ITreeNode<ItemViewModel> node, ITreeNode<ItemViewModel> root = null)
		{
			List<ITreeNode<ItemViewModel>> list = new List<ITreeNode<ItemViewModel>>();

			// The path from node to root includes both ends, so the tree itself has a count of 1
			// when root is null and level 1 returns its direct children.
			if (level == GetPath(node, root).Count)
			{
				// found level -> return all members in this level.
				return node.Siblings;
			}

			foreach (ITreeNode<ItemViewModel> child in node.Siblings)
			{
				list.AddRange(GetAllNodesFromLevel(level, child, root));
			}

			return list;
		}

		#endregion
	}
}

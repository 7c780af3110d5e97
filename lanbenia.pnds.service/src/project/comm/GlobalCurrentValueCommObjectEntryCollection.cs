/*
 * Keeps a process-wide map from string IDs to request collections and copies completed results
 * into object-dictionary elements. GetCollectionFromId creates a collection the first time an ID
 * is used, and RemoveCollectionById empties that collection before dropping the mapping.
 * UpdateDataEntries pairs the Nth entry with the Nth element by position, so both lists must be
 * built in the same order.
 */
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace lanbenia.pnds.service.project.comm
{
	/// <summary>
	/// Singleton, maintains an association between DataEntry-Collections and the linked Commm-Entry-Collections.
	/// </summary>
	public class GlobalCurrentValueCommObjectEntryCollection
	{
		private readonly object _syncRoot = new { };

		#region Properties
		/// <summary>
		/// Settable, so another instance can replace the shared one.
		/// </summary>
		public static GlobalCurrentValueCommObjectEntryCollection Instance { get; set; } = new GlobalCurrentValueCommObjectEntryCollection();

		public object SyncRoot => _syncRoot;

		#endregion

		private readonly Dictionary<string, CommObjectEntryCollection> _odCommandsGroupedById =
            new Dictionary<string, CommObjectEntryCollection>();

		public void UpdateDataEntries(CommObjectEntryCollection commEntries,
			ObservableCollection<IObjectDictionaryElement> dataEntryList)
		{
			lock (SyncRoot)
			{
				// check whether collection request has finished and both collections have the same number of entries
				if (commEntries.IsOperationCompleted && (commEntries.Count == dataEntryList.Count))
				{
					for (var i = 0; i < dataEntryList.Count; i++)
					{
						// The check uses the exact runtime type. Strings go through the string
						// setter, and byte arrays are assigned only when the element is an
						// ObjectDictionaryDataEntry of byte array. Every other entry is converted
						// through GetValueAsLong.
						if (commEntries[i].GetType() == typeof(CommObjectEntry<string>))
						{
							dataEntryList[i].SetLastReadValueFromString(commEntries[i].GetValueAsString());
						}
						else if (commEntries[i].GetType() == typeof(CommObjectEntry<byte[]>))
						{
							var byteDii = dataEntryList[i] as ObjectDictionaryDataEntry<byte[]>;
							if (byteDii != null)
							{
								byteDii.LastReadValue = (commEntries[i] as CommObjectEntry<byte[]>).Value;
							}
						}
						else
						{
							dataEntryList[i].SetLastReadValue(commEntries[i].GetValueAsLong());
						}
					}
				}
			}
		}

		public CommObjectEntryCollection GetCollectionFromId(string collectionId)
		{
			if (collectionId is null)
				return null;

			if (_odCommandsGroupedById.TryGetValue(collectionId, out var returnCol))
			{
				return returnCol;
			}

			// Whitespace IDs are checked only after the lookup, but because this method never adds
			// them they always yield null.
			if (string.IsNullOrWhiteSpace(collectionId))
			{
				return null;
			}

			var anotherCol = new CommObjectEntryCollection(collectionId);
			_odCommandsGroupedById.Add(collectionId, anotherCol);
			return anotherCol;

		}

        /// <summary>
        /// Returns a new list holding the keys present at the time of the call, independent of
        /// later additions or removals.
        /// </summary>
        public List<string> CheckGlobalIDs()
        {
            var result = new List<string>();

            foreach(var entry in _odCommandsGroupedById)
            {
                result.Add(entry.Key);
            }

            return result;
        }

		public bool RemoveCollectionById(string collectionId)
		{
			if (collectionId is null)
				return false;            

			if (_odCommandsGroupedById.TryGetValue(collectionId, out var result))
			{
				// Because the collection is cleared first, any other holder of the same collection
				// sees it empty after removal.
				result.Clear();
			}

			return _odCommandsGroupedById.Remove(collectionId);
		}
	}
}

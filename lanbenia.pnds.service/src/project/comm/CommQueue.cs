/*
 * Keeps pending request collections in first-in, first-out order without duplicates, and guards
 * every compound operation with the list's own sync root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.project.comm
{
    public class CommQueue
    {
        private readonly SynchronizedCollection<CommObjectEntryCollection> commCollection = new(new{});

		public object SyncRoot => commCollection.SyncRoot;
		public int Count => commCollection.Count;

		public void Enqueue(CommObjectEntryCollection collection)
		{
            lock (commCollection.SyncRoot)
			{
				// A collection already waiting in the queue is not queued twice.
				if (commCollection.Contains(collection))
				{
					return;
				}
				else
				{
					commCollection.Add(collection);
				}
			}
			
		}

		public bool TryDequeue(out CommObjectEntryCollection result)
		{
			bool lockTaken = false;
			bool elementTaken = false;
			result = null;
			try
			{
				// TryEnter with no timeout returns at once, so a dequeue can report false while
				// another thread holds the lock, even when items are waiting.
				System.Threading.Monitor.TryEnter(commCollection.SyncRoot, ref lockTaken);

				if (lockTaken)
				{
					if (commCollection.Count > 0)
					{
						result = commCollection[0];
						commCollection.RemoveAt(0);
						elementTaken = true;
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(commCollection.SyncRoot);
				}
			}


			return elementTaken;
		}

		public bool Remove(CommObjectEntryCollection collection)
		{
			bool result = false;
			lock (commCollection.SyncRoot)
			{
				// Removes every occurrence and reports true if at least one was found.
				while (commCollection.Remove(collection))
				{
					result = true;
				}
			}

			return result;
		}
    }
}

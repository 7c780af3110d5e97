/*
 * Groups the entries of one communication request and signals when that request has completed.
 * Entries are created by reflection as CommObjectEntry of the CLR type mapped from the
 * object-dictionary data type, with this collection as their parent, so their values lock on its
 * SyncRoot. A manual-reset wait handle records completion: OperationCompleted sets it and raises
 * the event, and WaitFor, Wait and IsOperationCompleted observe it. Reset must be called before
 * the collection is reused for another request.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace lanbenia.pnds.service.project.comm
{
    public class CommEventCompletedEventArgs(CommObjectEntryCollection commCollection) : EventArgs
	{
		public CommObjectEntryCollection CommCollection { get; } = commCollection;
	}

	public class CommObjectEntryCollection : SynchronizedCollection<CommObjectEntryBase>
	{
		/// <summary>
		/// Created once per collection and reused for every completion event.
		/// </summary>
		private readonly CommEventCompletedEventArgs commEventCompletedEventArgs;
		private readonly EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

		/// <summary>
		/// The empty anonymous object becomes the sync root shared with every entry created by this
		/// collection.
		/// </summary>
		public CommObjectEntryCollection(string name) : base(new { })
		{
			Name = name;
			commEventCompletedEventArgs = new CommEventCompletedEventArgs(this);
			IsHighPriority = false;
		}
		public CommObjectEntryCollection(string name, bool highPriority) : base(new { })
		{
			Name = name;
			commEventCompletedEventArgs = new CommEventCompletedEventArgs(this);
			IsHighPriority = highPriority;
		}

		public event EventHandler<CommEventCompletedEventArgs> OnOperationCompleted;
		public int TestProp { get; set; }

		public long Interval { get; set; }

		

		public long Timestamp { get; set; }

		public bool IsHighPriority { get; }

		public object MiscData { get; set; }

		public string Name
		{
			get;
			private set;
		}

		public bool IsOperationCompleted
		{
			get
			{
				// A zero timeout polls the handle without blocking.
				return waitHandle.WaitOne(0);
			}
		}

		public void OperationCompleted()
		{
			waitHandle.Set();
			if(OnOperationCompleted != null)
            {
				// High-priority handlers run synchronously on the completing thread. Other
				// handlers are queued one by one on the WPF dispatcher, and none are raised when
				// no Application exists.
				if (IsHighPriority)
				{
					OnOperationCompleted(this, commEventCompletedEventArgs);
				}
				else
				{
					foreach (var eventDelegate in OnOperationCompleted.GetInvocationList())
					{
						Application.Current?.Dispatcher.BeginInvoke(eventDelegate, this, commEventCompletedEventArgs);
					}
				}
			}
			
		}

		#region OD Commands

		public void AddSimpleReadCommand(ObjectSubEntryBase objectSubEntry)
		{
			// Read entries carry no linked element and hold only a default value until a response
			// fills them in.
			var objEntry = CreateForDataType(objectSubEntry.ParentEntry.Index, objectSubEntry.SubIndex, objectSubEntry.DataType, null);

			Add(objEntry);
		}

		public void AddReadCommandForUC(IObjectDictionaryElement linkedOdElement)
		{
			Add(CreateForDataType(linkedOdElement.Index, linkedOdElement.SubIndex, linkedOdElement.ValueType, linkedOdElement));
		}

		public void AddWriteCommand(ObjectSubEntryBase objectSubEntry, int value)
		{
			var objEntry = CreateForDataType(objectSubEntry.ParentEntry.Index, objectSubEntry.SubIndex, objectSubEntry.DataType, null);

			// The value is converted before the entry joins the collection, so an unsupported type
			// throws without adding anything.
			objEntry.SetValueFromInt(value);
			Add(objEntry);
		}


		#endregion


		#region Wait Handle

		public void Reset()
		{
			waitHandle.Reset();
		}

		public bool WaitFor(int time)
		{
			return waitHandle.WaitOne(time);
		}
		public bool Wait()
		{
			return waitHandle.WaitOne();
		}

		#endregion


		/// <summary>
		/// When no CLR type is mapped (null), this throws instead of adding an untyped entry.
		/// </summary>
		private CommObjectEntryBase CreateForDataType(ushort index, byte subIndex, ObjectEntryDataType dataType, IObjectDictionaryElement linkedOdElement)
		{
			Type newDataType = ValueConverter.GetCorrespondingDataType(dataType);
			if (newDataType != null)
			{
				return Activator.CreateInstance(typeof(CommObjectEntry<>).MakeGenericType(newDataType), index, subIndex, dataType, this, linkedOdElement) as CommObjectEntryBase;
			}
			else
			{
				throw new NotImplementedException();
			}
		}
	}
}

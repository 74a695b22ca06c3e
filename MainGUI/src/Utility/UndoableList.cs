/*
 * Wraps a List<T> so that adding and removing go through an SVActionController instead of touching
 * the list directly. The mutating methods only describe the change as an UndoRecord of indices and
 * items, and hand a nested UndoableListAction to the controller. That action's OnDo and OnUndo
 * overrides call back into doRecord or undoRecord, which change the inner list, raise ListChanged,
 * and then raise RedoInvoked or UndoInvoked. Reads go straight to the inner list. Event handlers
 * are kept in private fields that the nested action can raise directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Utility.Conventions;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Utility.Interfaces;
using System.Threading;
using DravoNia.Utility.Job;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// A list that is visually editable and can be undone/redone with SVActions. The current implementation cannot do them on multiple levels yet.
	/// </summary>
	/// <typeparam name="T">The type of object to create a list of.</typeparam>
	[Serializable]
	class UndoableList<T> : IUndoableCollection<T> where T : class
	{
		private const int LATEST_VERSION = 0;

		/// <summary>
		/// Backing storage; the list given to the constructor is used as is, so changes made to it
		/// elsewhere are not recorded.
		/// </summary>
		private List<T> internalList;
		private int versionNumber = 0;

		/// <summary>
		/// Not serialized, so after deserialization this field is null.
		/// </summary>
		[NonSerialized]
		private SVActionController recordKeeper;
		private SVActionController RecordKeeper
		{
			get { return recordKeeper; }
			set { recordKeeper = value; }
		}

		#region Events
		private ListChangedEventHandler<T> listChanged = null;
		/// <summary>
		/// Subscriptions use a compare-and-swap loop: combine with a snapshot, publish with
		/// Interlocked.CompareExchange, and retry if another thread changed the field in between,
		/// so concurrent add and remove calls are not lost.
		/// </summary>
		public event ListChangedEventHandler<T> ListChanged
		{
			add
			{
				ListChangedEventHandler<T> current = listChanged;
				ListChangedEventHandler<T> cache;
				do
				{
					cache = current;
					ListChangedEventHandler<T> newval = (ListChangedEventHandler<T>)System.Delegate.Combine(cache, value);
					current = System.Threading.Interlocked.CompareExchange<ListChangedEventHandler<T>>(ref listChanged, newval, cache);
				} while (current != cache);
			}
			// Same retry loop as add, using Delegate.Remove.
			remove
			{
				ListChangedEventHandler<T> current = listChanged;
				ListChangedEventHandler<T> cache;
				do
				{
					cache = current;
					ListChangedEventHandler<T> newval = (ListChangedEventHandler<T>)System.Delegate.Remove(cache, value);
					current = System.Threading.Interlocked.CompareExchange<ListChangedEventHandler<T>>(ref listChanged, newval, cache);
				} while (current != cache);
			}
		}

		private EventHandler undoInvoked = null;
		/// <summary>
		/// Raised by the action's OnUndo after the record is reverted and ListChanged has fired.
		/// </summary>
		public event EventHandler UndoInvoked
		{
			add
			{
				EventHandler current = undoInvoked;
				EventHandler cache = null;
				do
				{
					cache = current;
					EventHandler newval = (EventHandler)System.Delegate.Combine(cache, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref undoInvoked, newval, cache);
				} while (current != cache);
			}
			remove
			{
				EventHandler current = undoInvoked;
				EventHandler cache;
				do
				{
					cache = current;
					EventHandler newval = (EventHandler)System.Delegate.Remove(cache, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref undoInvoked, newval, cache);
				} while (current != cache);
			}
		}

		private EventHandler redoInvoked = null;
		/// <summary>
		/// Raised by OnDo on every apply, which includes the first time an action is done, not only
		/// a redo.
		/// </summary>
		public event EventHandler RedoInvoked
		{
			add
			{
				EventHandler current = redoInvoked;
				EventHandler cache;
				do
				{
					cache = current;
					EventHandler newval = (EventHandler)System.Delegate.Combine(cache, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref redoInvoked, newval, cache);
				} while (current != cache);
			}
			remove
			{
				EventHandler current = redoInvoked;
				EventHandler cache;
				do
				{
					cache = current;
					EventHandler newval = (EventHandler)System.Delegate.Remove(cache, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref redoInvoked, newval, cache);
				} while (current != cache);
			}
		}
		#endregion

		#region Properties
		public int Count
		{
			get { return internalList.Count; }
		}
		public T this[int index]
		{
			get { return internalList[index]; }
		}
		#endregion

		#region Constructors
		public UndoableList(SVActionController controller)
			: this(new List<T>(), controller)
		{ }
		public UndoableList(List<T> list, SVActionController controller)
		{
			internalList = list;
			RecordKeeper = controller;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Records the item at index Count so that applying it appends; the list is changed only
		/// when the action's OnDo runs.
		/// </summary>
		public void Add(T item)
		{
			var indexedItem = new IndexedItemPair<T>(internalList.Count, null, item);
			var record = new UndoRecord<T>(UndoRecord<T>.ActionType.Added, indexedItem);
			RecordKeeper.DoAction(new UndoableListAction(this, record, "Add Annotation"));
		}
		public void Add(T item, int index)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only the first occurrence found by IndexOf is removed; an absent item records no action.
		/// </summary>
		public void Remove(T item)
		{
			int index = internalList.IndexOf(item);
			if (index < 0) { return; }
			RemoveAt(index);
		}
		public void RemoveAt(int index)
		{
			// An out-of-range index records no action.
			if (index < 0 || index >= Count) { return; }

			var indexedItem = new IndexedItemPair<T>(index, internalList[index], null);
			var record = new UndoRecord<T>(UndoRecord<T>.ActionType.Removed, indexedItem);
			RecordKeeper.DoAction(new UndoableListAction(this, record, "Delete Annotation"));
		}
		/// <summary>
		/// Maps each item to its first index in a SortedDictionary, which drops absent items and
		/// duplicates, then stores the pairs in descending index order so removing them one by one
		/// never shifts an index still to be removed.
		/// </summary>
		public void RemoveRange(IEnumerable<T> items)
		{
			var index = new SortedDictionary<int, T>();

			foreach (var item in items)
			{
				int i = internalList.IndexOf(item);
				if (i >= 0 && !index.ContainsKey(i))
				{
					index.Add(i, item);
				}
			}

			if (index.Count <= 0) { return; }

			var pairs = new IndexedItemPair<T>[index.Count];
			int j = pairs.Length;

			// Fills the array from the end. For keys {1,3} the pairs are [3,1]; removing 3 and
			// then 1 from [a,b,c,d] leaves [a,c].
			foreach (int key in index.Keys)
			{
				pairs[--j] = new IndexedItemPair<T>(key, index[key], null);
			}

			var record = new UndoRecord<T>(UndoRecord<T>.ActionType.Removed, pairs);
			// The label gets a plural "s" when more than one item is removed.
			RecordKeeper.DoAction(new UndoableListAction(this, record, string.Format("Delete Annotation{0}", pairs.Length > 1 ? "s" : "")));
		}
		public void Clear()
		{
			if (internalList.Count <= 0) { return; }

			var pairs = new IndexedItemPair<T>[internalList.Count];
			int backwardIndex;
			// Same descending order as RemoveRange: for three items the pairs hold indices 2, 1,
			// 0.
			for (int i = 0; i < pairs.Length; ++i)
			{
				backwardIndex = pairs.Length - i - 1;
				pairs[i] = new IndexedItemPair<T>(backwardIndex, internalList[backwardIndex], null);
			}
			var record = new UndoRecord<T>(UndoRecord<T>.ActionType.Removed, pairs);
			RecordKeeper.DoAction(new UndoableListAction(this, record, "Clear Annotations"));
		}

		// Methods to call in SVActions
		private void doRecord(UndoRecord<T> record)
		{
			// Applies a record forward, then raises ListChanged with arguments built from the same
			// record.
			switch (record.CauseForCreation)
			{
				case UndoRecord<T>.ActionType.Added:
					doAddedAction(record);
					break;
				case UndoRecord<T>.ActionType.Removed:
					doRemovedAction(record);
					break;
				default:
					throw new NotImplementedException();
			}

			if (listChanged != null)
			{
				listChanged(this, createListEventArgs(record, true));
			}
		}
		private void doRemovedAction(UndoRecord<T> record)
		{
			for (int i = 0; i < record.AffectedItems.Length; ++i)
			{
				// Removes in stored order, which relies on the descending order built by
				// RemoveRange and Clear.
				internalList.RemoveAt(record.AffectedItems[i].AffectedIndex);
			}
		}
		private void doAddedAction(UndoRecord<T> record)
		{
			for (int i = 0; i < record.AffectedItems.Length; ++i)
			{
				// An index past the end is appended rather than inserted, so Insert is not given
				// an index beyond Count.
				if (record.AffectedItems[i].AffectedIndex > internalList.Count)
				{
					internalList.Add(record.AffectedItems[i].NewState);
				}
				else
				{
					internalList.Insert(record.AffectedItems[i].AffectedIndex, record.AffectedItems[i].NewState);
				}
			}
		}
		private void undoRecord(UndoRecord<T> record)
		{
			switch (record.CauseForCreation)
			{
				case UndoRecord<T>.ActionType.Added:
					undoAddAction(record);
					break;
				case UndoRecord<T>.ActionType.Removed:
					undoRemovedAction(record);
					break;
				default:
					throw new NotImplementedException();
			}

			if (listChanged != null)
			{
				listChanged(this, createListEventArgs(record, false));
			}
		}
		/// <summary>
		/// Add records a single pair, so this removes the item at the index it was added at.
		/// </summary>
		private void undoAddAction(UndoRecord<T> record)
		{
			for (int i = 0; i < record.AffectedItems.Length; ++i)
			{
				internalList.RemoveAt(record.AffectedItems[i].AffectedIndex);
			}
		}
		private void undoRemovedAction(UndoRecord<T> record)
		{
			// Walks the pairs backwards, which is ascending index, so each item returns to its old
			// slot: with pairs [3,1] over [a,c], b goes in at 1 giving [a,b,c], then d at 3 giving
			// [a,b,c,d].
			for (int i = (record.AffectedItems.Length - 1); i >= 0; --i)
			{
				var pair = record.AffectedItems[i];

				if (pair.AffectedIndex > internalList.Count)
				{
					internalList.Add(pair.PreviousState);
				}
				else
				{
					internalList.Insert(pair.AffectedIndex, pair.PreviousState);
				}
			}
		}
		/// <summary>
		/// Takes each pair's index and its NewState (forward) or PreviousState (backward), then
		/// files them as added or removed by record type and direction; undoing an Added record or
		/// doing a Removed one is reported as a removal.
		/// </summary>
		private ListChangedEventArgs<T> createListEventArgs(UndoRecord<T> record, bool goForward)
		{
			var items = new T[record.AffectedItems.Length];
			var indices = new int[record.AffectedItems.Length];
			int i = 0;
			foreach (var affected in record.AffectedItems)
			{
				if (goForward) { items[i] = record.AffectedItems[i].NewState; }
				else { items[i] = record.AffectedItems[i].PreviousState; }
				indices[i] = record.AffectedItems[i].AffectedIndex;
				++i;
			}
			var args = new ListChangedEventArgs<T>();
			switch (record.CauseForCreation)
			{
				case UndoRecord<T>.ActionType.Added:
					if (goForward)
					{
						args.objectsAdded = items;
						args.objectsAddedIndices = indices;
					}
					else
					{
						args.objectsRemoved = items;
						args.objectsRemovedIndices = indices;
					}
					break;
				case UndoRecord<T>.ActionType.Removed:
					if (goForward)
					{
						args.objectsRemoved = items;
						args.objectsRemovedIndices = indices;
					}
					else
					{
						args.objectsAdded = items;
						args.objectsAddedIndices = indices;
					}
					break;
				default:
					throw new NotImplementedException();
			}
			return args;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return internalList.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion


		/// <summary>
		/// Holds the target list and one record; Name returns the label chosen by the mutating
		/// method, such as "Delete Annotations".
		/// </summary>
		private class UndoableListAction : SVAction
		{
			private UndoableList<T> list;
			private UndoRecord<T> record;
			private string name;

			public override string Name
			{
				get { return name; }
			}

			public UndoableListAction(UndoableList<T> targetList, UndoRecord<T> actingRecord, string actionName)
			{
				list = targetList;
				record = actingRecord;
				this.name = actionName;
			}

			/// <summary>
			/// Nothing to prepare, since the record already holds the indices and items.
			/// </summary>
			protected override bool OnInitState()
			{
				return true;
			}
			protected override bool OnDo()
			{
				list.doRecord(record);

				if (list.redoInvoked != null) { list.redoInvoked(this, EventArgs.Empty); }
				return true;
			}
			protected override bool OnUndo()
			{
				list.undoRecord(record);

				if (list.undoInvoked != null) { list.undoInvoked(this, EventArgs.Empty); }
				return true;
			}
			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
			}
		}
	}
}

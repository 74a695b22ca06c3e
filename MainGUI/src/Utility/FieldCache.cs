using System.Collections.Generic;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// Undo stack of cloned field lists; the last entry is the current state and entries are
	/// disposed when dropped.
	/// </summary>
	public class FieldCache : IFieldListCache
	{
		private FieldListCloneMethod fieldCloner;
		private System.Action<FieldList> imageDisposer;
		private List<FieldList> states;

		#region Properties
		public bool IsEmpty
		{
			get { return states.Count <= 0; }
		}
		public int CurrentState
		{
			get { return states.Count - 1; }
		}
		public FieldList CurrentFieldList
		{
			get { return IsEmpty ? null : states[CurrentState]; }
		}
		public FieldList CurrentFieldListClone
		{
			// Returns a fresh clone each call, so callers own it and the cached state stays
			// unchanged.
			get { return IsEmpty ? null : fieldCloner(states[CurrentState], ZTMRange.Infinite); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new FieldCache with an initial state and field cloning behavior.
		/// </summary>
		/// <param name="initialState">The initial field state. This will be the first entry in the cache unless ClearCache() is called.</param>
		/// <param name="fieldCloner">Describes how the cache should clone field frames that already exist.</param>
		public FieldCache(FieldList initialState, FieldListCloneMethod fieldCloner, System.Action<FieldList> imageDisposer)
			: this(fieldCloner, imageDisposer)
		{
			CacheFieldList(initialState, 0);
		}
		/// <summary>
		/// Creates a new FieldCache in a blank state.
		/// </summary>
		/// <param name="fieldCloner">Describes how the cache should clone field frames that already exist.</param>
		public FieldCache(FieldListCloneMethod fieldCloner, System.Action<FieldList> imageDisposer)
		{
			this.fieldCloner = fieldCloner;
			this.imageDisposer = imageDisposer;
			states = new List<FieldList>();
		}
		#endregion

		#region Methods
		public FieldList GetFieldList(int stateNumber)
		{
			// Only indices past the end give null; a negative index throws.
			return stateNumber > CurrentState ? null : states[stateNumber];
		}
		public FieldList GetFieldListClone(int stateNumber)
		{
			return fieldCloner(GetFieldList(stateNumber), ZTMRange.Infinite);
		}
		public FieldList GetFieldListClone(int stateNumber, int zFrame, int tFrame, int mFrame)
		{
			var range = new ZTMRange(zFrame, tFrame, mFrame, zFrame, tFrame, mFrame, 1, 1, 1);
			var list = GetFieldList(stateNumber);
			var fields = new List<Field>();
			for (int i = 0; i < list.Fields.Count; ++i)
			{
				fields.Add(list.Fields[i].CloneFrames(range));
			}
			// Load paths are copied after all frames are cloned, since CloneFrames is not relied
			// on to keep them.
			for (int i = 0; i < list.Fields.Count; ++i)
			{
				fields[i].LoadPath = list.Fields[i].LoadPath;
			}
			return new FieldList(fields);
		}

		public void CacheFieldList(FieldList cacheList, int stateNumber)
		{
			// Caching at a state drops that state and all later ones first, so the new clone
			// becomes the last entry.
			ClearCache(stateNumber);
			states.Add(fieldCloner(cacheList, ZTMRange.Infinite));
		}
		/// <summary>
		/// Clears all entries from the cache. If the cache is completely empty, this does nothing.
		/// </summary>
		public void ClearCache()
		{
			ClearCache(0);
		}
		/// <summary>
		/// Clears the cache of all entries from a desired state onwards.
		/// </summary>
		/// <param name="stateNumber">The first thing to delete. If the cache is already before this state, nothing happens.</param>
		public void ClearCache(int stateNumber)
		{
			if (CurrentState >= stateNumber)
			{
				// Disposes the images of the dropped states before removing them from the list.
				foreach (var list in states.GetRange(stateNumber, states.Count - stateNumber))
					CleanUpClone(list);
				states.RemoveRange(stateNumber, states.Count - stateNumber);
			}
		}

		public void CleanUpClone(FieldList list)
		{
			imageDisposer(list);
		}

		#endregion

	}
}

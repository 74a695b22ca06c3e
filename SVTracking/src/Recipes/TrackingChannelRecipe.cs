/*
 * Defines one channel of a tracking procedure as an ordered list of sub-procedures plus an active
 * index, kept within the list's range. Sub-recipes added through AddSubRecipe or AddSubRecipeAt
 * get this channel as their ParentRecipe, and GetSubRecipe can grow the list on demand. Clone
 * builds a deep copy through a private copy constructor that clones each sub-recipe. The
 * serialization hooks rebuild what non-serialized fields lose: the parent links of the sub-recipes
 * and the IsDerived flag, which travels through the serializedData table.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using DravoNia.Modeling; 
using DravoNia.Imaging.Diagnostics;

namespace ValbeVio.SVTracking.Recipes
{
	[Serializable]
	[ModelAttribute(Name = "Tracking Channel Procedure")]
	public class TrackingChannelRecipe : ModelBase, ICloneable 
	{
		/// <summary>
		/// Not serialized, so it is null after loading until set again.
		/// </summary>
		[NonSerialized]
        protected TrackingRecipe parentRecipe;
		/// <summary>
		/// Not serialized directly; OnSerializing writes it into serializedData and OnDeserialized
		/// reads it back.
		/// </summary>
		[NonSerialized]
		public bool IsDerived = false;
		protected object channelID;
		private List<TrackingChannelSubRecipe> subRecipes = new List<TrackingChannelSubRecipe>();
		private int activeSubRecipeIndex = 0;

		public object ChannelID
		{
			get { return channelID; }
			set { channelID = value; }
		}
		public TrackingRecipe ParentRecipe
		{
			get 
			{
				return parentRecipe;
			}
			set { parentRecipe = value; } 
		}
		/// <summary>
		/// Returns null rather than throwing for a negative or too-large index.
		/// </summary>
		public TrackingChannelSubRecipe this[int index]
		{
			get 
			{ 
				if (subRecipes != null && subRecipes.Count > 0 && index >= 0 && index < subRecipes.Count)
					return subRecipes[index];
				else
					return null; 
			}
		}
        [ModelRelationAttribute(Kind = Relation.Child)]
        public TrackingChannelSubRecipe[] SubRecipes 
        { 
            // ToArray builds a new array on each read, so changing the returned array does not
            // change the list.
            get { return subRecipes.ToArray(); }
            // Replaces the whole list and drops null entries; entries keep whatever ParentRecipe
            // they already had, and the active index is left as it was.
            set 
            {
                subRecipes.Clear();
                if (value != null)
                {
                    for (int index = 0; index < value.Length; index++)
                        if (value[index] != null)
                            subRecipes.Add(value[index]);
                }
            }
        }
		public int ActiveSubRecipeIndex
		{
			get { return activeSubRecipeIndex; }
			// Clamps into [0, Count-1]; with an empty list Min gives -1 and Max raises it to 0, so
			// the index is 0 when there are no sub-recipes.
			set { activeSubRecipeIndex = Math.Max(Math.Min(value, subRecipes.Count - 1), 0); }
		}

		public TrackingChannelRecipe()
		{
			this.channelID = 0;
			// channelID is still the boxed 0 here, so every new channel is named "Channel
			// Procedure 0".
			this.name = string.Format("Channel Procedure {0}", channelID.ToString());
		}
		private TrackingChannelRecipe(TrackingChannelRecipe other)
		{
			parentRecipe = other.parentRecipe;
            IsDerived = other.IsDerived;
			channelID = other.channelID;
			subRecipes = new List<TrackingChannelSubRecipe>();
			foreach (TrackingChannelSubRecipe subRecipe in other.subRecipes)
			{
				// Each sub-recipe is cloned, so edits to the copy do not reach the original's
				// sub-recipes.
				subRecipes.Add(subRecipe.Clone() as TrackingChannelSubRecipe);
			}
			activeSubRecipeIndex = other.activeSubRecipeIndex;
		}
		public void AddSubRecipe(TrackingChannelSubRecipe subRecipe, bool setActive)
		{
            if (subRecipe == null) return;
			subRecipes.Add(subRecipe);
			// Keeps the back-reference that the view uses to find the owning channel when deleting
			// or replacing a sub-recipe.
			subRecipe.ParentRecipe = this;
            if (setActive)
                activeSubRecipeIndex = subRecipes.Count - 1;
        }
		public void AddSubRecipeAt(TrackingChannelSubRecipe subRecipe, int insertIndex, bool setActive)
		{
			if (subRecipe == null) return;
			// An insert index equal to Count is allowed and appends; anything outside 0..Count is
			// ignored without error.
			if (insertIndex < 0 || insertIndex > subRecipes.Count) return;
			subRecipes.Insert(insertIndex, subRecipe);
			subRecipe.ParentRecipe = this;
			if (setActive)
				activeSubRecipeIndex = insertIndex;
		}
        public bool RemoveSubRecipe(int index)
        {
            if (index < 0 || index >= subRecipes.Count)
                return false;
            var subRecipe = subRecipes[index];
            // These removals clamp activeSubRecipeIndex to the remaining range of the list.
            subRecipes.Remove(subRecipe);
            // Re-assigns through the setter so the clamp runs against the shorter list, e.g.
            // active 2 of 3 becomes 1 after a removal.
            ActiveSubRecipeIndex = activeSubRecipeIndex;
            return true;
        }
        public bool RemoveSubRecipe(TrackingChannelSubRecipe subRecipe)
        {
            if (subRecipe == null || !subRecipes.Contains(subRecipe))
                return false;
            subRecipes.Remove(subRecipe);
            ActiveSubRecipeIndex = activeSubRecipeIndex;
            return true;
        }
		public TrackingChannelSubRecipe GetSubRecipe(int index, bool create)
		{
			// With create false, an index at or past the end gives null.
			if (index >= subRecipes.Count && !create)
				return null;
			TrackingChannelSubRecipe subRecipe = null;
			if (index >= 0 && index < subRecipes.Count)
				subRecipe = subRecipes[index];
			else
				index = Math.Max(index, subRecipes.Count);
            if (subRecipe == null && create)
			{
                // Fills every slot from Count up to index, e.g. with 2 items and index 4 it adds
                // "Sub-recipe 3", "Sub-recipe 4" and "Sub-recipe 5" and returns the last.
                for (int subIndex = subRecipes.Count; subIndex <= index; subIndex++)
                {
                    subRecipe = new TrackingChannelSubRecipe();
                    subRecipe.Name = "Sub-recipe " + (subIndex + 1);
                    // Clears the wrapped recipe that the sub-recipe constructor chose.
                    subRecipe.TrackingRecipe = null;
                    AddSubRecipe(subRecipe, false);
                }
			}
			return subRecipes[index];
		}
		public bool SetSubRecipe(TrackingChannelSubRecipe subRecipe, int index)
		{
			// Only replaces an existing slot, so it never grows the list.
			if (index < 0 || index >= subRecipes.Count)
				return false;
			subRecipes[index] = subRecipe;
			return true;
		}
        public object Clone()
        {
            return new TrackingChannelRecipe(this);
        }

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
            if (IsDerived)
            {
                if (serializedData == null) serializedData = new System.Collections.Hashtable();
                serializedData["Derived"] = bool.TrueString;
            }
		}

		/// <summary>
		/// Harvest the sub-recipes and put them back in the list.
		/// </summary>
		/// <param name="context"></param>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (subRecipes != null && subRecipes.Count > 0)
			{
				// The deserialized sub-recipes have null parents because that field is not
				// serialized, so re-adding each one through AddSubRecipe restores the link.
				List<TrackingChannelSubRecipe> _subRecipes = subRecipes;
				subRecipes = new List<TrackingChannelSubRecipe>();
                foreach (TrackingChannelSubRecipe subRecipe in _subRecipes)
                    AddSubRecipe(subRecipe, false);
			}
            if (serializedData != null  && serializedData.Count > 0
                && serializedData["Derived"] != null && ((string)serializedData["Derived"]) == bool.TrueString)
                IsDerived = true;
		}
	}
}

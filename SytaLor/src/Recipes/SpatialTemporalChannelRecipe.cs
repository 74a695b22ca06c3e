/*
 * Holds one channel's spatial-temporal procedure as a serializable model: an ordered list of
 * sub-recipes with an active index, plus levels and generation flags. AddSubRecipe and
 * AddSubRecipeAt link each added sub-recipe back to this object through ParentRecipe.
 * OnDeserialized rebuilds the list through AddSubRecipe, so those links exist again after loading.
 * ParentRecipe and IsDerived are not serialized; IsDerived travels as a "Derived" entry in
 * serializedData, written before serializing and read back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;

namespace SVCell.SytaLor.Recipes
{
   [Serializable]
   [Model(Name = "Spatial-Temporal Channel Procedure")]
   public class SpatialTemporalChannelRecipe : ModelBase
   {
      protected object channelID;
      [NonSerialized]
      protected SpatialTemporalRecipe parentRecipe;
      [NonSerialized]
      public bool IsDerived;

      public object ChannelID
      {
         get { return this.channelID; }
         set { this.channelID = value; }
      }

      public SpatialTemporalRecipe ParentRecipe
      {
         get { return this.parentRecipe; }
         set { this.parentRecipe = value; }
      }

      // The list of subrecipes
      List<SpatialTemporalChannelSubRecipe> subRecipes = new List<SpatialTemporalChannelSubRecipe>();

      // This is purely a convenience property.
      public SpatialTemporalChannelSubRecipe this[int index]
      {
         // Returns null instead of throwing, both for an empty list and for an index outside
         // 0..Count-1.
         get
         {
            if (this.subRecipes != null && this.subRecipes.Count > 0 && index >= 0 && index < this.subRecipes.Count)
               return this.subRecipes[index];

            return null;
         }
      }


      private int activeSubRecipeIndex;

      /// <summary>
      /// The list of subrecipes.
      /// This property is defined for easy serialization.
      /// </summary>
      [ModelRelationAttribute(Kind = Relation.HasMany)]
      public SpatialTemporalChannelSubRecipe[] SubRecipes
      {
         // Returns a fresh array on each read, so assigning into it does not alter the list.
         get { return this.subRecipes.ToArray(); }
         // Replaces the whole list and skips null entries. Unlike AddSubRecipe, it neither sets
         // ParentRecipe on the items nor adjusts ActiveSubRecipeIndex.
         set { this.subRecipes.Clear(); if (value != null) { for (int n = 0; n < value.Length; ++n) { if (value[n] != null) this.subRecipes.Add(value[n]); } } }
      }
      public int ActiveSubRecipeIndex
      {
         get { return this.activeSubRecipeIndex; }
         // Clamped into 0..Count-1: with 3 sub-recipes, 7 becomes 2 and -4 becomes 0. With none,
         // Min gives at most -1 and Max lifts the result to 0.
         set { this.activeSubRecipeIndex = Math.Max(Math.Min(value, this.subRecipes.Count - 1), 0); }
      }

      private int spatialLevel;
      public int SpatialLevel
      {
         get { return this.spatialLevel; }
         set { this.spatialLevel = value; }
      }

      private int temporalLevel;
      public int TemporalLevel
      {
         get { return this.temporalLevel; }
         set { this.temporalLevel = value; }
      }

      private bool alwaysGenerate = false;
      public bool AlwaysGenerate
      {
         get { return this.alwaysGenerate; }
         set { this.alwaysGenerate = value; }
      }

      /// <summary>
      /// Streams written without this field still load, leaving it false.
      /// </summary>
      [OptionalField]
      private bool outputFilteredOnly;
      public bool OutputFilteredOnly
      {
         get { return this.outputFilteredOnly; }
         set { this.outputFilteredOnly = value; }
      }

      public SpatialTemporalChannelRecipe()
      {
         this.channelID = "Default";
         // Builds the default name from the default ID, giving "Default Channel Procedure".
         this.name = this.channelID.ToString() + " Channel Procedure";
      }

      /// <summary>
      /// Null is ignored. When setActive is true, the new last item becomes active.
      /// </summary>
      public void AddSubRecipe(SpatialTemporalChannelSubRecipe subRecipe, bool setActive)
      {
         if (subRecipe == null)
            return;

         this.subRecipes.Add(subRecipe);
         subRecipe.ParentRecipe = this;
         if (setActive)
            this.activeSubRecipeIndex = this.subRecipes.Count - 1;
      }

      public void AddSubRecipeAt(SpatialTemporalChannelSubRecipe subRecipe, int insertIndex, bool setActive)
      {
         if (subRecipe == null)
            return;

         // insertIndex may equal Count, which appends. Any index outside 0..Count is ignored
         // silently.
         if (insertIndex < 0 || insertIndex > this.subRecipes.Count)
            return;

         this.subRecipes.Insert(insertIndex, subRecipe);
         subRecipe.ParentRecipe = this;
         if (setActive)
            this.activeSubRecipeIndex = insertIndex;
      }

      /// <summary>
      /// Returns false for an index outside the list; otherwise removes the item found there.
      /// </summary>
      public bool RemoveSubRecipe(int index)
      {
         if (index < 0 || index >= this.subRecipes.Count)
            return false;

         SpatialTemporalChannelSubRecipe subRecipe = this.subRecipes[index];
         this.subRecipes.Remove(subRecipe);
         return true;
      }

      public bool RemoveSubRecipe(SpatialTemporalChannelSubRecipe subRecipe)
      {
         if (subRecipe == null || !this.subRecipes.Contains(subRecipe))
            return false;

         this.subRecipes.Remove(subRecipe);
         return true;
      }

      /// <summary>
      /// Without create, an index past the end returns null. With create, missing slots up to the
      /// index are filled with new, numbered sub-recipes.
      /// </summary>
      public SpatialTemporalChannelSubRecipe GetSubRecipe(int index, bool create)
      {
         // Abort unless we're going to create an item
         if (index >= this.subRecipes.Count && !create)
            return null;

         // Try to get the subrecipe
         SpatialTemporalChannelSubRecipe subRecipe = null;
         if (index >= 0 && index < this.subRecipes.Count)
            subRecipe = this.subRecipes[index];
         else
            index = Math.Max(index, this.subRecipes.Count);

         // Create recipes if needed
         if (subRecipe == null)
         {
            if (create)
            {
               // With 2 sub-recipes and index 4, this adds items at positions 2, 3 and 4, named
               // "Sub-recipe 3" to "Sub-recipe 5", and the last one is returned. A negative index
               // with create is raised to Count, so one item is appended and returned.
               for (int n = this.subRecipes.Count; n <= index; ++n)
               {
                  subRecipe = new SpatialTemporalChannelSubRecipe();
                  subRecipe.Name = "Sub-recipe " + (n + 1);
                  this.AddSubRecipe(subRecipe, false);
               }
            }
         }

         return this.subRecipes[index];
      }

      /// <summary>
      /// Only replaces an existing slot. It accepts null and does not set the new item's
      /// ParentRecipe.
      /// </summary>
      public bool SetSubRecipe(SpatialTemporalChannelSubRecipe subRecipe, int index)
      {
         if (index < 0 || index >= this.subRecipes.Count)
            return false;

         this.subRecipes[index] = subRecipe;
         return true;
      }


      [OnSerializing]
      void OnSerializing(StreamingContext context)
      {
         // Writes the flag only when it is true, creating serializedData if needed. A false
         // IsDerived adds nothing.
         if (IsDerived)
         {
            if (this.serializedData == null)
               this.serializedData = new System.Collections.Hashtable();

            serializedData["Derived"] = bool.TrueString;
         }
      }

      [OnDeserialized]
      void OnDeserialized(StreamingContext context)
      {
         if (this.subRecipes != null && this.subRecipes.Count > 0)
         {
            // Adding the items again through AddSubRecipe restores each one's ParentRecipe, which
            // is not serialized.
            List<SpatialTemporalChannelSubRecipe> storedSubRecipes = this.subRecipes;
            this.subRecipes = new List<SpatialTemporalChannelSubRecipe>();

            foreach (SpatialTemporalChannelSubRecipe subRecipe in storedSubRecipes)
               this.AddSubRecipe(subRecipe, false);
         }

         if (this.serializedData != null && serializedData.Count > 0 && serializedData["Derived"] != null)
         {
            // The stored value is compared against bool.TrueString, the same text that
            // OnSerializing writes.
            if ((serializedData["Derived"] as string) == bool.TrueString)
               IsDerived = true;
         }
      }
   }
}

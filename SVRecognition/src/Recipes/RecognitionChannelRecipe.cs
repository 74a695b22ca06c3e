/*
 * Holds one channel's recipe: an ordered list of sub-recipes with an active index, plus a channel
 * id, a skip-if-blank flag, a derived flag and a link to the parent recipe. Sub-recipes can be
 * added, padded, replaced, removed or created on demand by index, and gaps are filled with fresh
 * sub-recipes. Copies go through the copy constructor, which clones each sub-recipe with the copy
 * as its parent. The derived flag and the parent links are not serialized directly; the flag is
 * written into serializedData before serializing, and both are restored after deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DravoNia.Modeling;

namespace ValbeVio.SVRecognition.Recipes
{
    /// <summary>
    /// A <see cref="ModelBase"/> that encapsulates the recipe for a channel.
    /// </summary>
    [ModelAttribute(Name = "Segmentation Channel Procedure")]
    [Serializable]
    public class RecognitionChannelRecipe : ModelBase, ICloneable
    {
        /// <summary>
        /// Not serialized, so it is null after deserialization until ParentRecipe is set. The copy
        /// constructor copies it, and CloneWithParent replaces it.
        /// </summary>
        [NonSerialized]
        protected RecognitionRecipe parentRecipe;
        /// <summary>
        /// OptionalField lets older streams without this field still deserialize; such a stream
        /// leaves it false, because the initializer does not run during deserialization.
        /// </summary>
        [OptionalField]
        protected bool skipIfBlankImage = true;
        /// <summary>
        /// Kept through serialization by OnSerializing, which writes "Derived" into serializedData,
        /// and by OnDeserialized, which reads it back.
        /// </summary>
        [NonSerialized]
        public bool IsDerived;

        /// <summary>
        /// Channel ID
        /// </summary>
        protected object channelID;

        /// <summary>
        /// Channel ID.
        /// </summary>
        public int ChannelID
        {
            get { return (int)channelID; }
            set { channelID = value; }
        }

        /// <summary>
        /// Gets the parent recipe.
        /// </summary>
        public RecognitionRecipe ParentRecipe { get { return parentRecipe; } set { parentRecipe = value; } }

        /// <summary>
        /// Gets a sub-recipe specified by an index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public RecognitionChannelSubRecipe this[int index]
        {
            get
            {
                // Returns null rather than throwing for any index outside 0..Count-1; for example,
                // index 3 on a list of three gives null.
                if (subRecipes != null && subRecipes.Count > 0 && index >= 0 && index < subRecipes.Count)
                    return subRecipes[index];
                return null;
            }
        }

        /// <summary>
        /// SubRecipes hands out a new array on each read, so changing that array leaves this list
        /// untouched.
        /// </summary>
        private List<RecognitionChannelSubRecipe> subRecipes = new List<RecognitionChannelSubRecipe>();

        /// <summary>
        /// Gets or sets the list of <see cref="RecognitionChannelSubRecipe"/> instances that defines that sub-recipes of the current instance.
        /// </summary>
        [ModelRelationAttribute(Kind = DravoNia.Modeling.Relation.Child)]
        public RecognitionChannelSubRecipe[] SubRecipes
        {
            get { return subRecipes.ToArray(); }
            set
            {
                // The setter replaces the whole list, and a null array leaves it empty. Each null
                // entry becomes a "blank" sub-recipe with thresholding off, so later entries keep
                // their positions; [a, null, c] becomes [a, blank, c].
                subRecipes.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                        {
                            subRecipes.Add(value[i]);
                        }
                        else
                        {
                            RecognitionChannelSubRecipe gapSubRecipe = new RecognitionChannelSubRecipe();
                            gapSubRecipe.ApplyThresholding = false;
                            gapSubRecipe.Name = "blank";
                            subRecipes.Add(gapSubRecipe);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the active sub-recipe.
        /// </summary>
        private int activeSubRecipeIndex = 0;

        public int ActiveSubRecipeIndex
        {
            get { return activeSubRecipeIndex; }

            // Clamps into range: with three sub-recipes, 7 becomes 2 and -1 becomes 0. With none,
            // Min gives -1 and Max lifts it to 0.
            set { activeSubRecipeIndex = Math.Max(Math.Min(value, this.subRecipes.Count - 1), 0); }
        }

        /// <summary>
        /// Returns true if any of the subrecipes can be reverted.
        /// </summary>
        public bool CanRevert
        {
            get
            {
                if (SubRecipes == null)
                    return false;
                // Each read of SubRecipes builds a new array, and the loop stops at the first
                // sub-recipe that can revert.
                foreach (var subRecipe in SubRecipes)
                    if (subRecipe.CanRevert)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Skip this segmentation channel if the input image is blank (contains no pixel with positive value)
        /// </summary>
        [ModelProperty]
        public bool SkipIfBlankImage { get { return skipIfBlankImage; } set { skipIfBlankImage = value; } }

        /// <summary>
        /// Gets or sets whether any of the subrecipe is parameterized.
        /// </summary>
        public bool Parameterized
        {
            get
            {
                // False for an empty list; otherwise true as soon as one sub-recipe is
                // Parameterized.
                if (SubRecipes == null || SubRecipes.Length == 0)
                    return false;

                foreach (var subRecipe in SubRecipes)
                    if (subRecipe.Parameterized)
                        return true;

                return false;
            }
            set { }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecognitionChannelRecipe"/> class.
        /// </summary>
        public RecognitionChannelRecipe()
        {
            channelID = "Default";
            this.name = "Default Channel Procedure";
            this.tags = new Hashtable();
        }

        #region ICloneable Members
        public object Clone()
        {
            // Goes through the copy constructor, so the sub-recipes are cloned while the parent
            // recipe stays shared with the source.
            return new RecognitionChannelRecipe(this);
        }
        /// <summary>
        /// The copy takes the given parent recipe instead of the parent of the source.
        /// </summary>
        public object CloneWithParent(RecognitionRecipe parent)
        {
            RecognitionChannelRecipe copy = new RecognitionChannelRecipe(this);
            copy.parentRecipe = parent;
            return copy;
        }
        #endregion

        public RecognitionChannelRecipe(RecognitionChannelRecipe other)
        {
            // Parent, flags and channel id are copied as they are. Sub-recipes are cloned with
            // this new instance as their parent, so they do not point back at the source.
            parentRecipe = other.parentRecipe;
            IsDerived = other.IsDerived;
            skipIfBlankImage = other.skipIfBlankImage;
            channelID = other.channelID;
            if (other.subRecipes != null)
            {
                subRecipes = new List<RecognitionChannelSubRecipe>();
                other.subRecipes.ForEach(r => subRecipes.Add(r.CloneWithParent(this)));                
            }
            // Copied without clamping; it still fits because the cloned list has the same length.
            activeSubRecipeIndex = other.activeSubRecipeIndex;

            // The model base fields are assigned directly from the source. Tags get a shallow
            // Hashtable Clone, or a new table when the source's Tags is null.
            owner = other.owner;
            source = other.source;
            name = other.name;
            serializedData = other.serializedData;
            nonserializedData = other.nonserializedData;
            tags = other.Tags == null ? new Hashtable() : other.tags.Clone() as Hashtable;
            deltas = other.deltas;
        }

        public void AddSubRecipe(RecognitionChannelSubRecipe subRecipe, bool setActive)
        {
            if (subRecipe == null)
                return;

            // Appends the sub-recipe and makes this channel its parent; with setActive, adding to
            // a list of two sets the active index to 2. A null sub-recipe is ignored.
            subRecipes.Add(subRecipe);
            subRecipe.ParentRecipe = this;
            if (setActive)
                activeSubRecipeIndex = subRecipes.Count - 1;
        }

        public void AddSubRecipe(RecognitionChannelSubRecipe subRecipe, int index)
        {
            // Past the end, the list is padded with new sub-recipes up to index and the given one
            // is appended there; with Count 2 and index 4, fillers go at 2 and 3 and the
            // sub-recipe at 4. A null sub-recipe still leaves the padding. Within range, the slot
            // is overwritten in place.
            if (index >= subRecipes.Count)
            {
                for (int i = subRecipes.Count; i < index; i++)
                {
                    subRecipes.Add(new RecognitionChannelSubRecipe());
                }

                if (subRecipe != null)
                {
                    subRecipes.Add(subRecipe);
                    subRecipe.ParentRecipe = this;
                }
            }
            else
            {
                subRecipes[index] = subRecipe;
            }
        }

        /// <summary>
        /// Removes the specified sub-recipe.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool RemoveSubRecipe(int index)
        {
            // An out-of-range index returns false, and activeSubRecipeIndex is left as it is after
            // a removal.
            if (index < 0 || index >= subRecipes.Count)
                return false;

            RecognitionChannelSubRecipe subRecipe = subRecipes[index];
            subRecipes.Remove(subRecipe);
            return true;
        }

        /// <summary>
        /// Removes the specified sub-recipe.
        /// </summary>
        /// <param name="subRecipe"></param>
        /// <returns></returns>
        public bool RemoveSubRecipe(RecognitionChannelSubRecipe subRecipe)
        {
            // remove
            if (subRecipe == null || !subRecipes.Contains(subRecipe))
                return false;
                                    
            // Removes the first entry the list considers equal.
            subRecipes.Remove(subRecipe);
            return true;
        }

        public RecognitionChannelSubRecipe GetSubRecipe(int index, bool create)
        {
            // Without create, an index past the end gives null. With create, a missing index is
            // raised to at least Count and named "Sub-recipe N" entries (1-based) are appended
            // through AddSubRecipe, so they get this channel as parent. With Count 2 and index 4,
            // it adds Sub-recipe 3, 4 and 5 and returns the last; a negative index becomes Count,
            // adding one.
            if (index >= subRecipes.Count && !create)
                return null;
            RecognitionChannelSubRecipe subRecipe = null;
            if (index >= 0 && index < subRecipes.Count)
                subRecipe = subRecipes[index];
            else
                index = Math.Max(index, subRecipes.Count);
            if (subRecipe == null)
            {
                if (create)
                {
                    for (int i = subRecipes.Count; i <= index; i++)
                    {
                        subRecipe = new RecognitionChannelSubRecipe();
                        subRecipe.Name = "Sub-recipe " + (i + 1);
                        subRecipe.SegmentationRecipe = null;
                        AddSubRecipe(subRecipe, false);
                    }
                }
            }
            return subRecipes[index];
        }

        public bool SetSubRecipe(RecognitionChannelSubRecipe subRecipe, int index)
        {
            // set
            if (index < 0 || index >= subRecipes.Count)
                return false;
            // Stores a Clone of the given sub-recipe rather than the instance itself, and only
            // into a slot that already exists.
            subRecipes[index] = subRecipe.Clone() as RecognitionChannelSubRecipe;
            return true;
        }

        public void ReplaceNonActiveRecipes()
        {
            // Every slot except the active one becomes a new empty sub-recipe, so the list length
            // and the active index stay the same.
            for (int i = 0; i < subRecipes.Count; i++)
                if (i != activeSubRecipeIndex)
                    subRecipes[i] = new RecognitionChannelSubRecipe();
        }



        /// <summary>
        /// Records the derived state of the object before serialization.
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Only a derived channel writes the flag, creating serializedData if needed and
            // storing bool.TrueString.
            if (IsDerived)
            {
                if (serializedData == null) serializedData = new Hashtable();
                serializedData["Derived"] = bool.TrueString;
            }
        }

        /// <summary>
        /// Restores the state of the object post-deserialization.
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Parent links are not serialized, so each non-null sub-recipe is pointed back at this
            // channel.
            if (subRecipes != null && subRecipes.Count > 0)
                for (int i = 0; i < subRecipes.Count; i++)
                {
                    if (subRecipes[i] != null)
                        subRecipes[i].ParentRecipe = this;
                }

            // IsDerived becomes true only when the stored value is exactly bool.TrueString;
            // otherwise it stays false.
            if (serializedData != null && serializedData.Count > 0)
                if (serializedData["Derived"] != null && (serializedData["Derived"] as string) == bool.TrueString)
                    IsDerived = true;
        }
    }
}

/*
 * A recipe collection that holds several RecipeList alternatives and forwards collection
 * operations and most recipe properties to the one at selectedListIndex. That index is the shared
 * state: Add, Remove, Replace, Flatten, SubRecipes, CreatesObjects and the parameter properties
 * all read lists[selectedListIndex], so they throw while it is -1, as after Clear. TakeSnapshot
 * stores a full clone made through Clone and copy, and RestoreSnapshot copies it back and discards
 * it. Name, annotation, application name, license and visibility live on this object, not on the
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.CodeDom.Compiler;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using DravoNia.Utility.Values;


namespace DravoNia.Recipe
{
    [Serializable()]
    [Model(Name = "Switchable Recipe")]
    public class SwitchableRecipe : RecipeBase, IRecipeCollection
    {
        private List<RecipeList> lists = new List<RecipeList>();
        /// <summary>
        /// -1 means no list is selected.
        /// </summary>
        private int selectedListIndex = -1;

        /// <summary>
        /// Not serialized, so a pending snapshot does not survive serialization.
        /// </summary>
        [NonSerialized()]
        protected SwitchableRecipe revertState;

        /// <summary>
        /// Data serialized without this field deserializes with the enum's default value.
        /// </summary>
        [OptionalField]
        private ParameterVisibility visibility;

        public int SelectedRecipeIndex
        {
            get { return selectedListIndex; }
            set
            {
                // Out-of-range values become -1 rather than throwing; with two lists, setting 2
                // gives -1.
                if (value < 0 || value >= lists.Count)
                    value = -1;

                selectedListIndex = value;
            }
        }

        public RecipeList SelectedRecipe
        {
            get { return lists[selectedListIndex]; }
            set
            {
                // An unknown list is appended first so IndexOf below finds it and selects it.
                if (!lists.Contains(value))
                { AddList(value); }
                selectedListIndex = lists.IndexOf(value);
            }
        }

        private string annotation = String.Empty;
        private string applicationName = String.Empty;

        /// <summary>
        /// Starts with one empty list named "Null" and selects it, so forwarding members work at
        /// once.
        /// </summary>
        public SwitchableRecipe()
        {
            lists.Add(new RecipeList());
            selectedListIndex = 0;
            SelectedRecipe.Name = "Null";
        }

        public void AddList(RecipeList recipe)
        {
            if (!lists.Contains(recipe))
                lists.Add(recipe);
        }

        public void RemoveList(RecipeList recipe)
        {
            // Read before removal because removal shifts indices; this throws if nothing is
            // selected.
            RecipeList current = SelectedRecipe;
            lists.Remove(recipe);
            if (recipe == current)
                selectedListIndex = Math.Min(Math.Max(selectedListIndex - 1, 0), lists.Count - 1);
            else
                selectedListIndex = lists.IndexOf(current);
        }

        public void Add(IRecipe recipe)
        {
            SelectedRecipe.Add(recipe);
        }

        public void Remove(IRecipe recipe)
        {
            SelectedRecipe.Remove(recipe);
        }

        public void Replace(IRecipe old, IRecipe replacement)
        {
            SelectedRecipe.Replace(old, replacement);
        }



        /// <summary>
        /// Removes every list, including the default one; AddList does not select, so a list must
        /// also be selected before forwarding members work again.
        /// </summary>
        public void Clear()
        {
            selectedListIndex = -1;
            lists.Clear();
        }

        public bool Contains(IRecipe recipe)
        {
            // Searches every list, unlike Add and Remove, which act only on the selected one.
            foreach (RecipeList list in lists)
                if (list.Contains(recipe))
                    return true;
            return false;
        }

        public IRecipe[] Flatten()
        {
            return SelectedRecipe.Flatten();
        }

        public override bool CreatesObjects
        {
            get { return SelectedRecipe.CreatesObjects; }
        }

        public override RecipeBase Clone()
        {
            // The constructor's default list is discarded by copy, which clears lists.
            SwitchableRecipe clone = new SwitchableRecipe();
            clone.copy(this);
            return clone;
        }

        private void copy(SwitchableRecipe copyFrom)
        {
            // The index is copied as is; it stays valid because the same number of lists is cloned
            // in the same order.
            selectedListIndex = copyFrom.selectedListIndex;
            lists.Clear();
            foreach (RecipeList rlist in copyFrom.lists)
                lists.Add(rlist.Clone() as RecipeList);

            this.name = copyFrom.name;
            this.annotation = copyFrom.annotation;
            this.applicationName = copyFrom.applicationName;
            this.licenseID = copyFrom.licenseID;
            this.visibility = copyFrom.visibility;
        }

        public bool CanRevert
        {
            get { return revertState != null; }
        }

        /// <summary>
        /// The argument is ignored and any earlier snapshot is replaced.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            revertState = this.Clone() as SwitchableRecipe;
            return true;
        }

        public bool RestoreSnapshot()
        {
            if (revertState == null)
                return false;

            copy(revertState);
            // A snapshot can be restored only once.
            revertState = null;
            return true;
        }

        bool IRecipe.Saved
        {
            get
            {
                return base.Saved;
            }
        }

        public override IList UserParametizedOp
        {
            get
            {
                return SelectedRecipe.UserParametizedOp;
            }
            set
            {
                SelectedRecipe.UserParametizedOp = value;
            }
        }

        public override bool IsParameterized
        {
            // Always true, whatever the lists contain.
            get { return true; }
        }

        public bool ApplyIncrementally
        {
            get { return SelectedRecipe.ApplyIncrementally; }
            set { SelectedRecipe.ApplyIncrementally = value; }
        }

        public bool DontRequireFields
        {
            get { return SelectedRecipe.DontRequireFields; }
            set { SelectedRecipe.DontRequireFields = value; }
        }

        public override bool FloatUpParams
        {
            get { return SelectedRecipe.FloatUpParams; }
            set { SelectedRecipe.FloatUpParams = value; }
        }

        public override Utility.Values.ParameterVisibility Visibility
        {
            // Stored here rather than forwarded, unlike FloatUpParams.
            get { return visibility; }
            set { visibility = value; }
        }

        public IRecipe[] SubRecipes
        {
            get { return SelectedRecipe.SubRecipes; }
        }

        public RecipeList[] SubLists
        {
            // Returns a new array, so changing it does not change the lists.
            get { return lists.ToArray(); }
        }

        public override string CustomAnnotation
        {
            get
            {
                return annotation;
            }
            set
            {
                // Null and empty both store an empty string.
                annotation = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
            set
            {
                applicationName = value ?? String.Empty;
            }
        }



    }
}

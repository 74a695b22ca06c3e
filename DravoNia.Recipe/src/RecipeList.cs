/*
 * Composite recipe holding an ordered ArrayList of child recipes, which may themselves be
 * RecipeLists, with depth-first search, flattening, sorting and replacement over that tree. It
 * also carries template flags, an application name and a version string, and supports one-step
 * revert by keeping a deep-cloned snapshot that RestoreSnapshot swaps back in. Serialization
 * callbacks stamp the list's URI tag onto its children when saving and set defaults for fields
 * absent from older data. Adding children through Add or the Recipes setter clears
 * DontRequireFields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Recipe.Models;


namespace DravoNia.Recipe
{
    #region RecipeLIst
    [Serializable]
    [ModelAttribute( Name = "Procedure List" )]
    public class RecipeList : RecipeBase, IModelCollection, ITemplateRecipe, IVersionedModel, IRecipeCollection, IRevertible
    {
        #region Constructors
        public RecipeList()
        {
            Recipes = new ArrayList();
        }

        public RecipeList(string name)
        {
            Recipes = new ArrayList();
            // A null name becomes the empty string.
            this.name = name == null ? "" : name;
        }

        public RecipeList( IList recipes )
        {
            // ArrayList copies the given elements, so later changes to the argument list do not
            // affect this one.
            Recipes = new ArrayList( recipes );
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Copies every recipe of sourceList into destList, then removes the direct children of
        /// each read-only RecipeList among them. Example: source [A, L(read-only: B, C), B] gives
        /// [A, L, B], then B is removed, leaving [A, L]. Only top-level entries are checked, items
        /// already in destList before the call can be removed too, and each Remove drops one
        /// occurrence.
        /// </summary>
        public static void FilterOutLockedRecipeContents( IList sourceList, List<IRecipe> destList )
        {
            List<IRecipe> contentsToRemove = new List<IRecipe>();

            foreach ( IRecipe recipe in sourceList )
            {
                if ( recipe is RecipeList && ( recipe as RecipeList ).ReadOnly )
                {
                    foreach ( IRecipe lockedSubRecipe in ( recipe as RecipeList ).Recipes )
                        contentsToRemove.Add( lockedSubRecipe );
                }
                destList.Add( recipe );
            }

            contentsToRemove.ForEach( delegate( IRecipe r )
            {
                if ( destList.Contains( r ) )
                    destList.Remove( r );
            } );
        }
        #endregion

        #region Properties
        public override bool CreatesObjects
        {
            get
            {
                // ORs the flag over direct children without stopping early; an empty list yields
                // false.
                bool createsObjects = false;
                foreach (IRecipe sub in Recipes)
                    createsObjects |= sub.CreatesObjects;

                return createsObjects;
            }
        }
        public IRecipe[] SubRecipes
        {
            get
            {
                // Each entry is cast to IRecipe, so a non-recipe element throws
                // InvalidCastException.
                List<IRecipe> toReturn = new List<IRecipe>( recipes.Count );
                foreach (IRecipe sub in recipes)
                    toReturn.Add(sub);

                return toReturn.ToArray();
            }
        }

        [Obsolete("Use SubRecipes property instead")]
        [ModelRelation( OneToMany = typeof( IRecipe ) )]
        public IList Recipes
        {
            get
            {
                return recipes;
            }
            set
            {
                // Reference comparison: assigning the same list object raises no change and keeps
                // DontRequireFields.
                if (!Object.ReferenceEquals(value, recipes))
                {
                    IList oldValue = recipes;
                    recipes = value;
                    OnAttributeChanged("Recipes", oldValue, value);
                    DontRequireFields = false;
                }
            }
        }
        [ModelProperty]
        public bool ApplyIncrementally
        {
            get { return applyIncrementally; }
            set { applyIncrementally = value; }
        }
        [ModelProperty]
        public bool DontRequireFields
        {
            get { return dontRequireFields; }
            set { dontRequireFields = value; }
        }
        public override bool FloatUpParams
        {
            get { return floatUpParams; }
            set { floatUpParams = value; }
        }

        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value == null ? string.Empty : value; }
        }

        public override IList UserParametizedOp
        {
            get
            {
                // Rebuilt on each read from direct children whose own list is non-empty; the
                // setter stores nothing.
                List<IRecipe> toReturn = new List<IRecipe>();
                foreach (IRecipe child in recipes)
                {
                    if (child.UserParametizedOp != null && child.UserParametizedOp.Count > 0)
                        toReturn.Add(child);
                }
                return toReturn;
            }
            set
            { }
        }
        public override bool IsParameterized
        {
            get
            {
                // True once at least one direct child reports parameters.
                return UserParametizedOp.Count > 0;
            }
        }
        public override string CustomAnnotation
        {
            get
            {
                // A null annotation reads as empty.
                if (annotation == null)
                    return string.Empty;
                else
                    return annotation;
            }
            set
            {
                annotation = value;
            }
        }
        /// <summary>
        /// Not serialized, so CanRevert is false after loading.
        /// </summary>
        [NonSerialized]
        protected RecipeList snapshot;
        public bool IsConvertedRecipe
        {
            get { return isConverted; }
            set { isConverted = value; }
        }
        protected IList recipes;
        protected string annotation;
        /// <summary>
        /// Binary deserialization does not run field initializers, so an OptionalField absent from
        /// older data takes its type default (false or null) unless a callback below sets it.
        /// </summary>
        [OptionalField]
        protected bool templateEnabled = true;
        [OptionalField]
        protected bool floatUpParams = true;
        [OptionalField]
        protected bool isConverted = false;

        [OptionalField]
        protected bool templateCanBeDisabled = false;
        [OptionalField]
        protected bool templateCanBeDuplicated = false;
        [OptionalField]
        protected string applicationName = string.Empty;
        [OptionalField]
        protected string userAssignedVersion;
        protected bool applyIncrementally;
        protected bool dontRequireFields = false;

        #endregion

        public bool Contains(IRecipe recipe)
        {
            // Depth-first search by reference equality through nested RecipeLists.
            foreach(IRecipe contained in recipes)
            {
                if (contained == recipe)
                    return true;
                if(contained is RecipeList)
                {
                    if ((contained as RecipeList).Contains(recipe))
                        return true;
                    continue;
                }
            }
            return false;
        }
        public void Replace( IRecipe old, IRecipe newRecipe )
        {
            // Contains searches nested lists, but IndexOf looks only at direct children, so only a
            // direct child is replaced and a nested match leaves the list unchanged; no change
            // event is raised.
            if ( Contains( old ) )
            {
                int index = recipes.IndexOf( old );
                if ( index >= 0 )
                    recipes[ index ] = newRecipe;
            }
        }

        public bool Any( Func< IRecipe, bool > func )
        {
            // Tests each child before descending into it, so a list is checked ahead of its
            // contents.
            foreach(IRecipe child in recipes)
            {
                if (func(child))
                    return true;

                if (( child is RecipeList ) && ( ( child as RecipeList ).Any( func ) ))
                    return true;
            }
            return false;
        }

        public RecipeList GetContainingRecipeList( IRecipe containedRecipe )
        {
            return getContainingRecipeList( this, containedRecipe );
        }

        private RecipeList getContainingRecipeList( RecipeList parentList, IRecipe containedRecipe )
        {
            // Returns the list that directly holds the recipe: for this [A, L1[B]], B gives L1 and
            // A gives this list; null when absent.
            foreach ( IRecipe child in parentList.Recipes )
            {
                if ( child == containedRecipe )
                    return parentList;
                RecipeList childList = child as RecipeList;
                if ( childList != null )
                {
                    RecipeList toReturn = getContainingRecipeList( childList, containedRecipe );
                    if ( toReturn != null )
                        return toReturn;
                }
            }
            return null;
        }

        public IRecipe[] ToArray()
        {
            IRecipe[] children = new IRecipe[ recipes.Count ];
            // ArrayList.CopyTo throws InvalidCastException if an element is not an IRecipe.
            recipes.CopyTo( children, 0 );
            return children;
        }

        public void Sort()
        {
            // Orders by ModelComparison.Comment, with the enum's default value as the comparer's
            // second argument.
            Sort( new ModelComparer( ModelComparison.Comment, default( ModelComparison ) ) );
        }
        public IRecipe[] Flatten()
        {
            List<IRecipe> toReturn = new List<IRecipe>();

            // Any IRecipeCollection is replaced by its own flattened contents, so only leaves
            // remain: [A, L[B, C]] gives [A, B, C], without L.
            foreach (IRecipe recipe in recipes)
            {
                if (recipe is IRecipeCollection)
                    toReturn.AddRange((recipe as IRecipeCollection).Flatten());
                else
                    toReturn.Add(recipe);
            }

            return toReturn.ToArray();
        }


        public void Sort( IComparer<IModel> comparer )
        {
            IModel[] models = new IModel[ recipes.Count ];
            recipes.CopyTo( models, 0 );
            // Array.Sort is not stable, so entries comparing equal may change order.
            Array.Sort( models, comparer );
            // Refilling the same list object keeps outside references valid; adding straight to
            // recipes leaves DontRequireFields alone, and one notification covers the whole
            // reordering.
            recipes.Clear();
            foreach ( IModel model in models )
            {
                IRecipe recipe = model as IRecipe;
                recipes.Add( recipe );
            }
            OnAttributeChanged( "Recipes ordering", null, null );
        }

        #region Serialization/Reversion overrides
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing( System.Runtime.Serialization.StreamingContext context )
        {
            // Only direct children get the tag, overwriting any URI they held.
            string uriKey = Tags[ RecipeUtil.URI_KEY ] as string;
            if ( !string.IsNullOrEmpty( uriKey ) )
            {
                // when saving out a recipe, add the uri key from the RecipeList to all sub recipes
                // this way, only the RecipeList file needs to hold onto the URI,
                // and the sub recipes are known through the range they apply to as defined inside the uri string
                foreach ( IRecipe r in recipes )
                    r.Tags[ RecipeUtil.URI_KEY ] = uriKey;
            }
        }

        
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized( System.Runtime.Serialization.StreamingContext context )
        {
            // Keeps the same rule as the ApplicationName setter, which never stores null.
            if (applicationName == null)
                applicationName = "";
        }

        /// <summary>
        /// Runs before stored fields are read, so true is what saved data lacking this field ends
        /// up with, while a stored value overwrites it.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing( System.Runtime.Serialization.StreamingContext context )
        {
            // use to toggle features that were disabled on a previous version
            floatUpParams = true;
        }

        public void UnlockList()
        {
            // Clears the lock on this list and its direct child lists only; deeper lists stay
            // read-only.
            ReadOnly = false;
            foreach (IRecipe recipe in Recipes)
                if (recipe is RecipeList)
                    (recipe as RecipeList).ReadOnly = false;
        }
        #endregion

        #region IModelCollection Members

        public IList Collection
        {
            // Returns the live list, not a copy.
            get { return Recipes; }
        }

        #endregion

        #region IRevertible Members

        public bool CanRevert
        {
            get { return snapshot != null; }
        }

        public bool TakeSnapshot( object data )
        {
            // Resolves to this class's Clone, so children are cloned too; data is ignored and the
            // result is always true.
            snapshot = (RecipeList) this.Clone();
            return true;
        }

        public bool RestoreSnapshot()
        {
            if ( snapshot == null )
                return false;
            // Clear empties the current list object in place before a new one is assigned, so
            // anyone holding the old list, e.g. through Collection, sees it empty. Only children
            // come back; name, annotation and flags keep current values, and the snapshot is
            // consumed, so a second restore returns false.
            Clear();
            recipes = new ArrayList( snapshot.Recipes );
            snapshot = null;
            return true;
        }

        #endregion

        #region ICloneable Member

        public object Clone()
        {
            // Deep copy: each child is cloned through ICloneable, and a child without it throws
            // InvalidCastException; Owner is shared by reference.
            RecipeList clone = new RecipeList();
            clone.name = Name;
            clone.readOnly = base.ReadOnly;
            clone.annotation = this.CustomAnnotation;
            clone.isConverted = this.IsConvertedRecipe;
            clone.applyIncrementally = this.ApplyIncrementally;
            clone.Owner = Owner;

            foreach (IRecipe recipe in Recipes)
                clone.Add((IRecipe)((ICloneable)recipe).Clone());

            clone.tags = new Hashtable();
            foreach (Object key in this.Tags)
            {
                if (this.tags[key] is ICloneable)
                    clone.tags.Add(key, (this.tags[key] as ICloneable).Clone());
                else
                    clone.tags.Add(key, this.tags[key]);
            }

            // Flags are copied after the children because Add clears DontRequireFields, and set on
            // fields directly so the TemplateEnabled setter's guard cannot drop the value.
            clone.templateCanBeDuplicated = TemplateCanBeDuplicatedByUser;
            clone.templateCanBeDisabled = TemplateCanBeDisabledByUser;
            clone.templateEnabled = TemplateEnabled;
            clone.dontRequireFields = DontRequireFields;
            clone.floatUpParams = FloatUpParams;
            clone.applicationName = applicationName;
            clone.LicenseID = LicenseID;

            return clone;
        }
        #endregion

        #region ITemplateRecipe Members

        public bool TemplateEnabled
        {
            get { return templateEnabled; }
            set
            {
                // Ignored unless disabling is allowed; with templateCanBeDisabled false, setting
                // false leaves it true.
                if (!templateCanBeDisabled)
                    return;
                templateEnabled = value;
            }
        }

        public bool TemplateCanBeDisabledByUser
        {
            get { return templateCanBeDisabled; }
            set
            {
                templateCanBeDisabled = value;
                // Withdrawing the permission re-enables the template, so it never stays disabled
                // while disabling is not allowed.
                if (!value)
                    templateEnabled = true;
            }
        }

        public bool TemplateCanBeDuplicatedByUser
        {
            get { return templateCanBeDuplicated; }
            set
            {
                templateCanBeDuplicated = value;
            }
        }
        public bool TemplateCanSelectParamFloating
        {
            // Always true for a list.
            get { return true; }
        }

        #region IVersionedModelProvider Members

        public string VersionString
        {
            // Null until assigned or loaded from data that held it.
            get { return userAssignedVersion; }
            set { userAssignedVersion = value; }
        }
        #endregion
        #endregion

        #region Backwards compatibility
        public void Add(IRecipe recipe)
        {
            // Adding a child clears DontRequireFields, as replacing Recipes does.
            recipes.Add(recipe);
            DontRequireFields = false;
        }

        public void Remove(IRecipe recipe)
        {
            // ArrayList.Remove drops only the first equal entry and does nothing when absent; no
            // flag or change event.
            recipes.Remove(recipe);
        }

        public void Clear()
        {
            // Unlike Sort, raises no change notification.
            recipes.Clear();
        }
        #endregion

        #region IRecipe Members
        bool IRecipe.Saved { get { return base.Saved; } }
        #endregion
    }
    #endregion
}

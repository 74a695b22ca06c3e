/*
 * A WPF view model around a SuperRecipe for recipe lists and editors. The constructor picks a
 * background brush from the recipe's generated type, stores the path in the recipe's Tags under
 * "Uri" and renames the recipe after the path's last segment. Most data lives on the recipe itself
 * (name, memo text, thumbnail, parent and original ids, modified flag), while the view model adds
 * load and edit state. Setters that change list-visible data call RefreshProperties, which raises
 * notifications for every derived property at once, so values like IsModifiedAndLoaded stay
 * current without their own notifications.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DravoNia.Recipe;

using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.MainGUI.ViewModels
{
    public class SuperRecipeViewModel : RecipeViewModelBase
    {
        #region fields

        /// <summary>
        /// The parameterless constructor leaves this null, so members that read the recipe need the
        /// other constructor.
        /// </summary>
        private SuperRecipe recipe;

        /// <summary>
        /// Chosen once in the constructor; later changes to the generated type, such as
        /// DemoteToUpdated, do not recolor it.
        /// </summary>
        private SolidColorBrush backgroundColor;
        /// <summary>
        /// Backs FullyLoaded and starts false, so a new item reads as unloaded.
        /// </summary>
        private bool loadedBody = false;

        private bool editing = false;

        private BitmapSource memoImageSource;
        private bool isSelected;

        #endregion fields

        #region RecipeListItem methods

        public SuperRecipeViewModel()
        {
        }
        /// <summary>
        /// inRecipe and path must be non-null, since both are dereferenced before any check.
        /// </summary>
        public SuperRecipeViewModel(SuperRecipe inRecipe, string path)
        {
            recipe = inRecipe;
            backgroundColor = new SolidColorBrush();
            // Factory and Rencent each get their own color; any other generated type falls through
            // to the third.
            if (recipe.recipeGeneratedType == RecipeGeneratedType.Factory)
                backgroundColor.Color = System.Windows.Media.Color.FromRgb(175, 238, 238);
            else if (recipe.recipeGeneratedType == RecipeGeneratedType.Rencent)
                backgroundColor.Color = System.Windows.Media.Color.FromRgb(240, 230, 140);
            else
                backgroundColor.Color = System.Windows.Media.Color.FromRgb(50, 205, 50);

            StaticLoadedPath = path;
            // Example: with the separator '\', "Recipes\Alpha" splits to "Recipes" and "Alpha" and
            // renames the recipe "Alpha", while "Recipes\" ends in an empty segment, so the
            // existing name is kept.
            String[] pathSegments = path.Split(Path.DirectorySeparatorChar);
            if (pathSegments[pathSegments.Length - 1] != "")
            {
                recipe.Name = pathSegments[pathSegments.Length - 1];
            }
            RefreshProperties();

            // The recipe's thumbnail is converted to a WPF bitmap once here; MemoImage's setter
            // does the reverse conversion.
            if (inRecipe.Thumbnail != null)
                memoImageSource = WPFUtil.CreateBitmapSource(inRecipe.Thumbnail);

        }

        public override void RefreshProperties()
        {
            // All derived properties are raised together, so a change to any backing value reaches
            // every binding that depends on it.
            OnPropertyChanged(new string[]{"RecipeName", "LoadActionString", "IsModifiedAndLoaded", "FullyLoaded","IsLoadedNotModifiedAndNotFactory", "LoadedString", "IsModified", "BackgroundColor", "GeneratedType", "LoadActionToolTip"});
            base.RefreshProperties();
        }

        public override void SaveState()
        {
            // SaveState and RevertState forward to the recipe's snapshot calls.
            recipe.TakeSnapshot(null);
        }

        public override void RevertState()
        {
            recipe.RestoreSnapshot();
        }
        public bool IsEditable
        {
            get
            {
                // Example: a Rencent recipe is always editable, while a Factory recipe is editable
                // only when Settings.IsSupportLicensed is true.
                return GeneratedType != RecipeGeneratedType.Factory || Settings.IsSupportLicensed;
            }
                
        }
        
        
        public void DemoteToUpdated()
        {
            // Raises no notification and leaves BackgroundColor unchanged; callers that need the
            // list refreshed must call RefreshProperties.
            recipe.recipeGeneratedType = RecipeGeneratedType.Rencent;
        }

        public string StaticLoadedPath
        {
            get { return recipe.Tags["Uri"].ToString(); }
            set
            {
                // The first assignment adds the "Uri" tag and later ones overwrite it, so the key
                // is never added twice.
                if (!recipe.Tags.Contains("Uri"))
                    recipe.Tags.Add("Uri", value);
                else recipe.Tags["Uri"] = value;
            }
        }
        public bool FullyLoaded
        {
            get
            {
                return loadedBody;
            }
            set
            {
                // Refreshes even when the value is unchanged, so LoadedString, LoadActionString
                // and the tooltip are re-read every time.
                loadedBody = value;
                RefreshProperties();
            }
        }
        public virtual string LoadedString
        {
            get
            {
                if (!loadedBody)
                    return "Unloaded";
                else return "Loaded";
            }
        }

        public virtual string LoadActionString
        {
            get
            {
                if (!FullyLoaded)
                    return "Load";
                else
                    return "Unload";
            }
        }
        public virtual string LoadActionToolTip
        {
            get
            {
                if (!FullyLoaded)
                    return "Load a recipe into the console and memory";
                else
                    return "Unload a recipe from the console and memory";
            }
        }
        public SolidColorBrush BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
        }

        public bool Editing
        {
            get
            {
                return editing;
            }
            set
            {
                // Raises only on a real change and does not call RefreshProperties, since no
                // derived property reads editing.
                if (editing != value)
                {
                    editing = value;
                    OnPropertyChanged("Editing");
                }
            }
        }
        public virtual string MemoText
        {
            get
            {
                return recipe.memoText;
            }
            set
            {
                if (recipe.memoText != value)
                {
                    // The memo is stored on the recipe, so it travels with the recipe rather than
                    // with this view model.
                    recipe.memoText = value;
                    OnPropertyChanged("MemoText");
                    RefreshProperties();
                }
            }
        }
        public virtual BitmapSource MemoImage
        {
            get
            {
                return memoImageSource;
            }
            set
            {
                // Compares by reference, so assigning an equal but different BitmapSource still
                // counts as a change.
                if (!ReferenceEquals(memoImageSource, value))
                {
                    memoImageSource = value;
                    // Stores the image on the recipe as a converted bitmap so the thumbnail
                    // persists with it.
                    recipe.Thumbnail = WPFUtil.CreateBitmap(value);
                    OnPropertyChanged("MemoImage");
                    RefreshProperties();
                }
            }
        }

        // Determine if the item is modified or not.
        public bool IsModified
        {
            get
            {
                return this.RecipeModel.Modified;
            }
            set
            {
                // Writes through RecipeModel, which is the wrapped recipe, and refreshes only when
                // the flag actually changes.
                if (this.IsModified != value)
                {
                    this.RecipeModel.Modified = value;
                    RefreshProperties();
                }
            }
        }

        public bool IsModifiedAndLoaded
        {
            get
            {
                return IsModified && FullyLoaded;
            }
        }

        /// <summary>
        /// Parent recipe's Guid.
        /// </summary>
        public Guid ParentGuid
        {
            get
            {
                return recipe.ParentGuid;
            }
            set
            {
                recipe.ParentGuid = value;
            }

        }

        // GeneratedType: mark the item creating type: recipe created through factory or used or recent,
        public virtual RecipeGeneratedType GeneratedType
        {
            get
            {
                return recipe.recipeGeneratedType;
            }
        }

        public bool IsLoadedNotModifiedAndNotFactory
        {
            get
            {
                // Example: a loaded, unmodified Rencent recipe gives true; the same recipe with
                // Factory type, or still unloaded, gives false.
                return FullyLoaded && !IsModified && GeneratedType != RecipeGeneratedType.Factory;
            }
        }

        public Guid OriginalID
        {
            get
            {
                return recipe.OriginalID;
            }
        }


        #endregion IRecipeListItem methods

        #region RecipeEditor methods

        /// <summary>
        /// Exposes the wrapped recipe through the IRecipe interface, which IsModified also uses for
        /// its flag.
        /// </summary>
        public override IRecipe RecipeModel
        {
            get { return recipe; }
        }

        #endregion RecipeEditor methods
    }


}

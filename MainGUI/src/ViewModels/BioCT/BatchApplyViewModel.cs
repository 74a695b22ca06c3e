/*
 * Holds the choices for applying a recipe in batch: a header file path, field lists, a sample
 * field type, a recipe file path and loaded recipe, and an output folder. Each settable property
 * raises change notifications under the public key constants. The path setters also raise the keys
 * of the display and name properties derived from them, so bound views refresh those too. Display
 * and name properties show "(None Selected)" for an empty path, and their setters discard any
 * assignment. GetAllPathsValid checks the file system for the header and recipe files and the
 * output folder.
 */
using System.Collections.Generic;
using System.IO;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class BatchApplyViewModel : ViewModelBase
    {
        /// <summary>
        /// Placeholder text returned for paths that are still empty.
        /// </summary>
        private const string NONE_SELECTED = "(None Selected)";

        #region public fields

        /// <summary>
        /// Names passed to OnPropertyChanged; each matches the name of its property.
        /// </summary>
        public const string HeaderDisplayPathKey = "HeaderDisplayPath";
        public const string HeaderPathKey = "HeaderPath";
        public const string HeaderNameKey = "HeaderName";
        public const string FieldListsKey = "FieldLists";
        public const string FieldTypeKey = "FieldType";
        public const string AllFieldTypesKey = "AllFieldTypes";
        public const string RecipeDisplayPathKey = "RecipeDisplayPath";
        public const string RecipePathKey = "RecipePath";
        public const string RecipeNameKey = "RecipeName";
        public const string RecipeKey = "Recipe";
        public const string OutputPathKey = "OutputPath";

        #endregion

        #region internal fields

        /// <summary>
        /// The empty string, not null, means nothing is selected; the display and name properties
        /// test against string.Empty.
        /// </summary>
        protected string headerPath = string.Empty;
        protected FieldList[] fieldLists;

        /// <summary>
        /// Fixed set of choices. AllFieldTypes returns this same list instance.
        /// </summary>
        protected List<SampleFieldType> allFieldTypes = new List<SampleFieldType>
        {
            SampleFieldType.FullScan_Fine, 
            SampleFieldType.FullScan_Quick, 
            SampleFieldType.Point, 
            SampleFieldType.Tiled
        };

        protected SampleFieldType fieldType;

        protected string recipePath = string.Empty;
        protected IRecipe recipe;

        protected string outputPath = string.Empty;

        #endregion

        public string HeaderDisplayPath
        {
            get
            {
                return (this.headerPath == string.Empty) ? NONE_SELECTED : this.headerPath;
            }
            // Assignments are discarded, so a two-way binding cannot change this value, which is
            // derived from headerPath.
            set
            {
                return;
            }
        }

        public string HeaderPath
        {
            get
            {
                return this.headerPath;
            }
            set
            {
                // A new path also changes HeaderDisplayPath and HeaderName, which are computed
                // from it, so all three keys are raised.
                if (this.headerPath != value)
                {
                    this.headerPath = value;
                    this.OnPropertyChanged(HeaderPathKey);
                    this.OnPropertyChanged(HeaderDisplayPathKey);
                    this.OnPropertyChanged(HeaderNameKey);
                }
            }
        }

        public string HeaderName
        {
            get
            {
                string name = NONE_SELECTED;
                if (this.headerPath != string.Empty)
                    name = Path.GetFileName(this.HeaderPath);
                return name;
            }
            set
            {
                return;
            }
        }

        public FieldList[] FieldLists
        {
            get
            {
                return this.fieldLists;
            }
            set
            {
                // Arrays are compared by reference, so replacing the array with an equal-content
                // copy still notifies.
                if (this.fieldLists != value)
                {
                    this.fieldLists = value;
                    this.OnPropertyChanged(FieldListsKey);
                }
            }
        }

        public SampleFieldType FieldType
        {
            get
            {
                return this.fieldType;
            }
            set
            {
                if (this.fieldType != value)
                {
                    this.fieldType = value;
                    this.OnPropertyChanged(FieldTypeKey);
                }
            }
        }

        public List<SampleFieldType> AllFieldTypes
        {
            get
            {
                return this.allFieldTypes;
            }
            set
            {
                return;
            }
        }

        public string RecipeDisplayPath
        {
            get
            {
                return (this.recipePath == string.Empty) ? NONE_SELECTED : this.recipePath;
            }
            set
            {
                return;
            }
        }

        public string RecipePath
        {
            get
            {
                return this.recipePath;
            }
            set
            {
                if (this.recipePath != value)
                {
                    this.recipePath = value;
                    this.OnPropertyChanged(RecipePathKey);
                    this.OnPropertyChanged(RecipeDisplayPathKey);
                    this.OnPropertyChanged(RecipeNameKey);
                }
            }
        }

        public string RecipeName
        {
            get
            {
                string name = NONE_SELECTED;
                if (this.recipePath != string.Empty)
                    name = Path.GetFileName(this.RecipePath);
                return name;
            }
            set
            {
                return;
            }
        }

        public IRecipe Recipe
        {
            get
            {
                return this.recipe;
            }
            set
            {
                if (this.recipe != value)
                {
                    this.recipe = value;
                    this.OnPropertyChanged(RecipeKey);
                }
            }
        }

        public string OutputPath
        {
            get
            {
                // The getter replaces an empty path with the placeholder. Unlike HeaderPath and
                // RecipePath, it never hands the empty string to callers, and only OutputPathKey
                // is raised on change.
                return (this.outputPath == string.Empty) ? NONE_SELECTED : this.outputPath;
            }
            set
            {
                if (this.outputPath != value)
                {
                    this.outputPath = value;
                    this.OnPropertyChanged(OutputPathKey);
                }
            }
        }

        /// <summary>
        /// Returns true only when both files and the folder exist at the moment of the call. An
        /// empty header or recipe path fails File.Exists. Nothing is cached, so every call goes to
        /// the file system.
        /// </summary>
        public bool GetAllPathsValid()
        {
            return  (this.HeaderPath != null && File.Exists(this.HeaderPath)) &&
                    (this.RecipePath != null && File.Exists(this.RecipePath)) &&
                    (this.OutputPath != null && Directory.Exists(this.OutputPath));
        }

    }
}

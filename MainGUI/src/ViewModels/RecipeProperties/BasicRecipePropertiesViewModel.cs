/*
 * Presents the basic properties of an IRecipe for editing by reading from and writing to the
 * recipe directly, so it keeps no copy of the values. The constructor probes whether the recipe
 * supports setting Visibility and builds the fixed list of visibility choices for a selector.
 */
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Values;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValbeVio.MainGUI.ViewModels.RecipeProperties
{
    public class BasicRecipePropertiesViewModel : ViewModelBase
    {
        public Guid ID { get { return recipe.ID; } }

        /// <summary>
        /// Setters write straight to the recipe and notify only on a real change; changes made to
        /// the recipe elsewhere raise no notification here.
        /// </summary>
        public string Name
        {
            get { return recipe.Name; }
            set
            {
                if(recipe.Name!=value)
                {
                    recipe.Name=value;
                    OnPropertyChanged(NameKey);
                }
            }
        }

        public string ApplicationName
        {
            get { return recipe.ApplicationName; }
            set
            {
                if(recipe.ApplicationName!=value)
                {
                    recipe.ApplicationName=value;
                    OnPropertyChanged(ApplicationNameKey);
                }
            }
        }

        /// <summary>
        /// Read-only and without a key constant, so no change notification is ever raised for it.
        /// </summary>
        public bool CreatesObjects
        {
            get { return recipe.CreatesObjects; }
        }

        public string LicenseID
        {
            get { return recipe.LicenseID; }
            set
            {
                if(recipe.LicenseID!=value)
                {
                    recipe.LicenseID=value;
                    OnPropertyChanged(LicenseIDKey);
                }
            }
        }

        public bool IsVisibilityEditable
        {
            get
            { return isVisibilityEditable; }
            set
            {
                if(isVisibilityEditable!=value)
                {
                    isVisibilityEditable=value;
                    OnPropertyChanged(IsVisibilityEditableKey);
                }
            }
        }

        public ParameterVisibility Visibility
        {
            get { return recipe.Visibility; }
            set
            {
                if(Visibility!=value)
                {
                    recipe.Visibility=value;
                    OnPropertyChanged(VisibilityKey);
                }
            }
        }

        public ReadOnlyObservableCollection<ParameterVisibility> VisibilityRange
        {
            get { return readonlyVisibilityRange; }
        }

        public BasicRecipePropertiesViewModel(IRecipe recipe)
        {
            this.recipe        = recipe;
            // Assigning Visibility to itself probes whether the setter is implemented. A
            // NotImplementedException leaves IsVisibilityEditable false, while any other exception
            // escapes the constructor.
            try
            {
                recipe.Visibility  = recipe.Visibility;
                IsVisibilityEditable = true;
            }
            catch(NotImplementedException)
            {}

            // Lists every ParameterVisibility value once; the list is not changed after
            // construction.
            visibilityRange    = new ObservableCollection<ParameterVisibility>( Enum.GetValues(typeof(ParameterVisibility)).Cast<ParameterVisibility>() );
            readonlyVisibilityRange = new ReadOnlyObservableCollection<ParameterVisibility>(visibilityRange);
        }

        public const string NameKey = "Name";
        public const string ApplicationNameKey = "ApplicationName";
        public const string FloatsUpParametersKey = "FloatsUpParameters";
        public const string LicenseIDKey = "LicenseID";
        public const string VisibilityKey = "Visibility";
        public const string IsVisibilityEditableKey = "IsVisibilityEditable";

        private IRecipe recipe;
        private ObservableCollection<ParameterVisibility> visibilityRange;
        private ReadOnlyObservableCollection<ParameterVisibility> readonlyVisibilityRange;
        private bool isVisibilityEditable;
    }
}

/*
 * The bindable state of a recipe view: its model, editable text, flags for expansion, selection,
 * help, modification, preview, apply and wizard updates, its applied state, messages, target image
 * and dependency table. Cache-dependent and layout-dependent changes get their own events, in
 * addition to PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Recipe.Models;

namespace ValbeVio.Presentation.Interfaces
{
    /// <summary>
    /// Callback that is given the recipe being applied.
    /// </summary>
    public delegate void ApplyCallback(IRecipe recipe);

    public interface IRecipeViewModel : ICacheDependentViewModel, INotifyPropertyChanged
    {
        IRecipe RecipeModel { get; }

        string RecipeName { get; set; }
        string Annotation { get; set; }
        string Application { get; set; }

        bool IsViewExpanded { get; set; }

        bool IsModified { get; set; }
        bool IsModifiable { get; }

        bool IsPreviewable { get; }

        bool CanApply { get; set; }

        bool IsWizardUpdateable { get; }

        bool IsDisplayingHelp { get; set; }

        bool IsSelected { get; set; }

        RecipeApplyViewState AppliedState { get; set; }

        ReadOnlyObservableCollection<MessageViewModel> Messages { get; }

        IFieldListSource TargetImage { get; set; }
        string TargetImageText { get; }

        RecipeDependencyGraph BindingTable { get; set; }

        WizardDisplaySettingsViewModel DisplaySettings { get; set; } //메인 디스플래이에 보여지는 데이터제어.

        /// <summary>
        /// Raised apart from PropertyChanged for changes that affect layout.
        /// </summary>
        event EventHandler LayoutDependentPropertyChanged;

        /// <summary>
        /// SaveState and RevertState are named as a pair around RefreshProperties.
        /// </summary>
        void RefreshProperties();
        void SaveState();
        void RevertState();
    }
}

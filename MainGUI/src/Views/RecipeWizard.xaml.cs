/*
 * Routes the wizard's commands to a RecipeWizardViewModel taken from the DataContext. Open-wizard
 * searches the recipe tree depth-first and opens a sub-wizard for the first recipe the factory has
 * a view for. Run applies a recipe, preview reuses a cached result or starts a new preview, and a
 * double click toggles expansion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Views;
using System.Windows.Threading;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views
{
  [Documentation("Light Weight Wizard", Category = "Recipe Console Controls", Summary = "Replaced by [[:Recipe Console]]")]
  public partial class RecipeWizard : UserControl
  {
    public RecipeViewFactory ViewFactory
    {
      get { return (RecipeViewFactory)GetValue(ViewFactoryProperty); }
      set { SetValue(ViewFactoryProperty, value); }
    }

    public IWizardFactory SubWizardFactory
    {
      get { return (IWizardFactory)GetValue(SubWizardFactoryProperty); }
      set { SetValue(SubWizardFactoryProperty, value); }
    }

    public static readonly DependencyProperty ViewFactoryProperty =
        DependencyProperty.Register("ViewFactory", typeof(RecipeViewFactory),
        typeof(RecipeWizard));

    public static readonly DependencyProperty SubWizardFactoryProperty =
        DependencyProperty.Register("SubWizardFactory", typeof(IWizardFactory),
        typeof(RecipeWizard));

    public RecipeWizardViewModel ViewModel
    {
      get
      {
        // Direct cast: a DataContext of any other type throws InvalidCastException here.
        return (RecipeWizardViewModel)DataContext;
      }
    }

    public RecipeWizard()
    {
      InitializeComponent();
    }

    public RecipeWizard(
        RecipeViewFactory viewFactory,
        IWizardFactory subWizardCreator
        )
    {
      // Both factories are set before InitializeComponent, so they are in place while the XAML
      // loads.
      this.ViewFactory = viewFactory;
      this.SubWizardFactory = subWizardCreator;

      InitializeComponent();
    }

    void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void HandleOpenWizardCommand(object sender, ExecutedRoutedEventArgs e)
    {
      var recipe = e.Parameter as IRecipeViewModel;

      if (recipe != null)
      {
        this.FindWizard(recipe);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Returns true as soon as a registered recipe is reached, which ends the search; e.g. for [A,
    /// B, C] with only B registered, C is never visited.
    /// </summary>
    private bool FindWizard(IRecipeViewModel recipe)
    {
      if (recipe is IRecipeCollectionViewModel)
      {
        var rec = recipe as IRecipeCollectionViewModel;

        foreach(var child in rec.FlattenedRecipeViews)
        {
          if (FindWizard(child))
          {
            return true;
          }
        }
      }
      else if (recipe is SwitchableRecipeViewModel)
      {
        // Only the currently selected alternative is searched; the other choices are ignored.
        var rec = recipe as SwitchableRecipeViewModel;

        foreach (var child in rec.SelectedRecipe.FlattenedRecipeViews)
        {
          if (FindWizard(child))
          {
            return true;
          }
        }
      }
      else if (SubWizardFactory.IsWizardViewRegistered(recipe))
      {
        createWizard(recipe);
        return true;
      }

      return false;
    }

    private void createWizard(IRecipeViewModel recipe)
    {
      var fieldList = ViewModel.GetImageForWizard(recipe);
      var args = new WizardArgs(fieldList);

      // The sub-wizard is opened only when the view model supplies a field list for this recipe.
      if (fieldList != null)
      {
        this.SubWizardFactory.CreateWizard(recipe, args);
      }
    }

    private void CanExecuteRunRecipeCommand(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.ViewModel.IsPreviewEnabled;
      e.Handled = true;
    }

    private void HandleRunRecipeCommand(object sender, ExecutedRoutedEventArgs e)
    {
      var recipe = e.Parameter as IRecipeViewModel;

      if (recipe != null)
      {
        this.ViewModel.Apply(recipe);
        e.Handled = true;
      }
    }

    private void HandlePreviewRecipeCommand(object sender, ExecutedRoutedEventArgs e)
    {
      var recipe = e.Parameter as IRecipeViewModel;

      // Asking to preview the recipe already being previewed does nothing and leaves the command
      // unhandled.
      if (recipe != null && this.ViewModel.PreviewedRecipe != recipe)
      {
        // A cached result is applied directly instead of computing the preview again.
        if (this.ViewModel.HasCache(recipe))
        {
          this.ViewModel.Apply(recipe);
        }
        else
        {
          this.ViewModel.StartPreview(recipe);
        }

        e.Handled = true;
      }
    }

    private void Grid_MouseLeftButtoDown(object sender, MouseButtonEventArgs e)
    {
      // Every even click of a run counts, so clicks 2 and 4 each toggle the expansion and click 3
      // does not.
      if (e.ClickCount %2 == 0 && ViewModel.Recipe != null)
      {
        ViewModel.Recipe.IsViewExpanded = !ViewModel.Recipe.IsViewExpanded;
      }
    }
  }
}

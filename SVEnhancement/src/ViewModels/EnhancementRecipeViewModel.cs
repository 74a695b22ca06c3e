/*
 * Exposes an enhancement recipe to the wizard as a list of operation view models: the recipe's
 * parameterized op first, then each alternative op with a different ID. Choosing an operation
 * writes its op into the recipe slot where the parameterized op was found, and moves the display
 * settings and the IsVisible listener to it. SaveState clones the recipe, and RevertState copies
 * that clone back and rebuilds the list. Parameter changes in any listed operation are forwarded
 * as cache-dependent notifications, and IsModifiable is recomputed when the selection's visibility
 * changes.
 */
using ValbeVio.SVEnhancement.Recipes;
using System;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Recipe;
using ValbeVio.Presentation.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Modeling;
using System.Windows;
using System.ComponentModel;
using ValbeVio.MainGUI;
using DravoNia.Utility;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.Models;

namespace ValbeVio.SVEnhancement.ViewModels
{
    public class EnhancementRecipeViewModel: RecipeViewModelBase, IRecipeViewModel
    {
        //Constructor-----------------------------------------------------------------

        public EnhancementRecipeViewModel(EnhancementRecipe model)
        {
            recipe = model;

            // Index of the parameterized op within OpsSequence, fixed at construction;
            // SelectedOperationIndex writes the chosen op back into this slot. It is -1 if IndexOf
            // finds no match.
            sourceOpIndex = recipe.OpsSequence.IndexOf(recipe.GetParameterizedOp());
            IsWizardUpdateable = false;

            operations = new ObservableCollection<EnhancementOpViewModel>();

            foreach (var op in initOperations(recipe))
            {
                operations.Add(op);
            }

            // Set through the field so that construction leaves the recipe's ops as they are.
            selectedOperationIndex = 0;
            if (SelectedOperation != null)
            {
                SelectedOperation.DisplaySettings = DisplaySettings;
                IsModifiable = updateIsModifiable(operations);// 這個EnhancementRecipeViewModel中的每一個的EnhancementOpViewModel(之一)只要有一個有Visible,EnhancementRecipeViewModel的IsModifiable就是Visible
                SelectedOperation.PropertyChanged += SelectedOperation_PropertyChanged;
            }
            else
            {
                IsModifiable = false;
            }
            if (model.Input != null)
            {
                foreach (var pin in model.Input)
                {
                    // Each input pin must be a RecipeInputPin, since the cast throws otherwise.
                    var inputPin = (RecipeInputPin)pin;
                    inputPin.DependencyChanged += pin_DependencyChanged;
                }
            }
        }

        //Private-----------------------------------------------------------
        private int selectedOperationIndex = -1;
        private ObservableCollection<EnhancementOpViewModel> operations;

        private int sourceOpIndex;
        private EnhancementRecipe recipe;
        private EnhancementRecipe savedState;

        //Attributes-----------------------------------------------------------

        public override IRecipe RecipeModel
        {
            get { return recipe; }
        }


        public int SelectedOperationIndex
        {
            get
            {
                return selectedOperationIndex;
            }
            set
            {
                // The index changes only when the new value differs and either the old or the new
                // index is in range. A move from -1 to another out-of-range value is ignored, and
                // any out-of-range value clears the selection to -1.
                if (selectedOperationIndex != value && (isValidOperationIndex(selectedOperationIndex) || isValidOperationIndex(value)))
                {
                    // The previous selection loses the display settings and the handler before the
                    // index moves, so only the current selection keeps them.
                    if (SelectedOperation != null)
                    {
                        SelectedOperation.DisplaySettings = null;
                        SelectedOperation.PropertyChanged -= SelectedOperation_PropertyChanged;
                    }

                    if (isValidOperationIndex(value))
                        selectedOperationIndex = value;
                    else
                        selectedOperationIndex = -1;

                    if (SelectedOperation != null)
                    {
                        SelectedOperation.DisplaySettings = DisplaySettings;
                        SelectedOperation.PropertyChanged += SelectedOperation_PropertyChanged;
                    }

                    // For example, with Operations [P, A, B], selecting index 2 puts B's operation
                    // into the recipe at sourceOpIndex, and selecting 0 puts P back.
                    if (SelectedOperation != null)
                        recipe.SetOp(sourceOpIndex, SelectedOperation.Operation, true);

                    OnCacheDependentPropertyChanged("SelectedOperationIndex");

                    OnCacheDependentPropertyChanged("SelectedOperation");
                }
            }
        }

        public EnhancementOpViewModel SelectedOperation
        {
            get
            {
                if (!isValidOperationIndex(selectedOperationIndex))
                    return null;
                return Operations[SelectedOperationIndex];
            }
            set
            {
                // An operation that is not in the list gives IndexOf -1, which clears the
                // selection.
                if (SelectedOperation != value)
                    SelectedOperationIndex = Operations.IndexOf(value);
            }
        }

        private bool isValidOperationIndex(int index )
        {
           return index >= 0 && Operations.Count > index;
        }


        public ObservableCollection<EnhancementOpViewModel> Operations
        {
            get
            {
                return operations;
            }
            private set
            {
                if (operations != value)
                {
                    operations = value;
                    OnCacheDependentPropertyChanged("Operations");
                }
            }
        }

        public bool HasAlternatives
        {
            get
            {
                // True only with two or more alternatives; it also makes updateIsModifiable return
                // true regardless of visibility.
                return recipe.AltOpsSequence.Count > 1;
            }
        }

        public override IFieldListSource TargetImage
        {
            get
            {
                return base.TargetImage;
            }
            set
            {
                base.TargetImage = value;
                // Pushes the image to every listed operation, not just the selected one.
                foreach (var op in operations)
                {
                    op.TargetImage = value;
                }
            }
        }

        public override WizardDisplaySettingsViewModel DisplaySettings
        {
            get
            {
                return base.DisplaySettings;
            }
            set
            {
                // This runs only for non-null settings on a recipe whose Visibility is 0 or above.
                // Every operation gets the settings, and each parameter registers an Advanced or
                // Primary view, one call per parameter. The base value is stored in every case,
                // including null.
                if (value != null && (int)RecipeModel.Visibility >= 0)
                {
                    foreach (EnhancementOpViewModel op in this.Operations)
                    {
                        op.DisplaySettings = value;

                        foreach (ParameterViewModelBase par in op.Parameters)
                        {
                            if (par.MetaData.IsAdvanced)
                                value.RegisterView(DravoNia.Utility.Values.ParameterVisibility.Advanced);
                            else
                                value.RegisterView(DravoNia.Utility.Values.ParameterVisibility.Primary);
                        }

                    }

                }
                base.DisplaySettings = value;
            }
        }

        public override RecipeDependencyGraph BindingTable
        {
            get
            {
                return base.BindingTable;
            }
            set
            {
                // base.BindingTable is assigned only when the new table differs from the current
                // field, so setting the same table again does nothing.
                if (bindingTable != value)
                {
                    base.BindingTable = value;
                }
            }
        }
        //Methods---------------------------------------------------

        #region Private Methods
        
        private EnhancementOpViewModel[] initOperations(EnhancementRecipe opSource)
        {
            // Builds from the recipe field. It returns an empty array when there is no
            // parameterized op, which leaves the selection invalid and IsModifiable false in the
            // constructor.
            var op = recipe.GetParameterizedOp();
            if (op == null)
            {
                return new EnhancementOpViewModel[0];
            }

            List<EnhancementOpViewModel> ops = new List<EnhancementOpViewModel>()
            {
                new EnhancementOpViewModel(op, true)// 只有一個EnhancementOpViewModel
            };

            foreach (FendevoOp altOp in recipe.AltOpsSequence)
            {
                // Alternatives that share the parameterized op's ID are skipped so that op is not
                // listed twice.
                if (altOp.ID != op.ID)
                {
                    ops.Add(new EnhancementOpViewModel(altOp, true));// 可能有多個EnhancementOpViewModel
                }
            }
            
            foreach (EnhancementOpViewModel opModel in ops)
            {
                foreach (ParameterViewModelBase par in opModel.Parameters)
                {
                    // Subscribes every parameter of every operation, so editing a parameter on an
                    // unselected alternative also raises the cache-dependent notification.
                    par.CacheDependentPropertyChanged += (object o, EventArgs s) =>
                    {
                        NotifyCacheDependentPropertyChanged();
                    };
                }
            }

            return ops.ToArray();
        }

        #endregion 

        #region Public Methods

        public override void SaveState()
        {
            // Keeps a clone of the recipe for RevertState, which copies it back and relies on this
            // having run first.
            savedState = (EnhancementRecipe)this.recipe.Clone();
        }

        public override void RevertState()
        {
            
            // The list is cleared before the recipe is restored and is then rebuilt from the
            // restored ops. The old selection's PropertyChanged handler is removed first.
            if (SelectedOperation != null)
            {
                SelectedOperation.DisplaySettings = null;
                SelectedOperation.PropertyChanged -= SelectedOperation_PropertyChanged;
            }
            operations.Clear();
            recipe.CopyFrom(savedState);
            foreach (var item in initOperations(recipe))
            {
                operations.Add(item);
                // Each rebuilt view model receives the current target image.
                item.TargetImage = TargetImage ;
            }
            // Set through the field, so the recipe op at sourceOpIndex is not rewritten; the
            // display settings and handler are reattached here.
            selectedOperationIndex = 0;
            if (SelectedOperation != null)
            {
                SelectedOperation.DisplaySettings = DisplaySettings;
                IsModifiable = updateIsModifiable(operations);
                SelectedOperation.PropertyChanged += SelectedOperation_PropertyChanged;
            }
            // Raised once after the rebuild, since the selection change here bypasses the
            // SelectedOperationIndex notifications.
            NotifyCacheDependentPropertyChanged();

        }

        public override void RefreshProperties()
        {
            base.RefreshProperties();
        }

        #endregion 

        private void pin_DependencyChanged(object sender, EventArgs e)
        {
            UpdateBindingTable(this.BindingTable, (RecipeInputPin)sender);
        }

        public void UpdateBindingTable(RecipeDependencyGraph table, RecipeInputPin pin)
        {
        }

        private void SelectedOperation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes recompute IsModifiable; other property changes on the
            // selection are ignored.
            if(e.PropertyName == "IsVisible") {
                IsModifiable = updateIsModifiable(Operations);
            }
        }

        /// <summary>
        /// Updates the whether or not the recipe is modifiable.
        /// </summary>
        /// <param name="ops"></param>
        /// <returns></returns>
        private bool updateIsModifiable(IEnumerable<EnhancementOpViewModel> ops)
        {
            // Without alternatives the recipe is modifiable when any operation is visible: ops
            // with IsVisible false and true give true, and all false gives false. With
            // alternatives it is always modifiable.
            if (!HasAlternatives)
            {
                return ops.Any(op => op.IsVisible);
            }
            return true;
        }
    }
}

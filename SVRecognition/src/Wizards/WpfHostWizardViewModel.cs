/*
 * Drives a wizard host that shows teaching images in a field viewer beside a set of user controls.
 * The images come from two lists, existing fields and newly loaded input fields. The controls
 * address them by one combined index in which existing fields come first and input fields follow.
 * Selecting, adding or removing a field updates the viewer and then notifies each control whose
 * view model implements the wizard action interface, so the controls' teaching sample lists stay
 * aligned with the two collections. ApplyAllControls and FinishWizard hand the final steps to the
 * control view models, and RevertRecipe copies a given recipe back into the shared one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Recipe;
using DravoNia.Modeling.Documentation;
using Image = DravoNia.Imaging.Image;


namespace ValbeVio.SVRecognition.Wizards
{
    public class WpfHostWizardViewModel : ViewModelBase
    {
        #region CONSTRUCTOR,DESTRUCTOR,INITIALIZATION
                
        public WpfHostWizardViewModel(FieldViewer fv, List<FieldViewModel> inputs, List<FieldViewModel> existingInputs,
            List<UserControl> controls, RecipeBase rec, List<FieldViewModel> inLoadableFields = null, 
            bool canLeftPanelCollapse = false, bool isLeftPanelCollapsed = false) 
        {
            LeftPanelCollapsed = isLeftPanelCollapsed;
            LeftPanelCollapsable = canLeftPanelCollapse;
            // The incoming lists are copied into new observable collections, so later changes to
            // the caller's lists do not reach the wizard.
            inputFields = new ObservableCollection<FieldViewModel>();
            existingFields = new ObservableCollection<FieldViewModel>();
            userControls = new ObservableCollection<UserControl>();
            viewer = fv;
            // This runs after viewer is assigned because the SelectedField setter uses it. The
            // collections and controls are still empty here, so the computed index is negative and
            // no index is pushed.
            if (inputs.Count > 0)
            {
                SelectedField = inputs[0];
            }
            
            foreach (UserControl uc in controls)
            {
                userControls.Add(uc);
            }

            foreach (FieldViewModel fi in existingInputs)
            {
                existingFields.Add(fi);
            }
            foreach (FieldViewModel fi in inputs)
            {
                inputFields.Add(fi);
            }
            
            // This may stay null; LoadImagesToViewer then opens an unrestricted picker with its
            // load button shown.
            loadableFields = inLoadableFields;
            recipeBase = rec;
        }

        #endregion
        #region COMMANDS,PROPERTIES(ms1),FIELDS (m0)

        public bool FovLoaded
        {
            get { return SelectedField != null;}
        }
        public bool AvailableExistingFields
        {
            get { return ExistingFields.Count > 0; }
        }

        public ObservableCollection<UserControl> UserControls { get { return userControls; } }
        public FieldViewer Viewer { get { return viewer; } }
        public RecipeBase RecipeBase { get { return recipeBase; } }
        public int ActiveTabIndex
        {
            get { return activeTabIndex; }
            set
            {
                if (value != activeTabIndex)
                {
                    activeTabIndex = value;
                    // Switching to the input tab selects the first input, or nothing when there
                    // are no inputs. Any other tab value selects the first existing field.
                    if (value == WpfHostWizardViewModel.INPUT_FIELDS_TAB_INDEX)
                    {
                        if (inputFields.Count > 0)
                        {
                            SelectedField = inputFields.First();
                        }
                        else
                        {
                            SelectedField = null;
                        }
                    }
                    else
                    {
                        SelectedField = existingFields.First();
                    }

                    OnPropertyChanged("ActiveTabIndex");
                }
            }
        }
        public void ToggleCollapsedLeftPanel()
        {
            LeftPanelCollapsed = !LeftPanelCollapsed;
        }

        public bool LeftPanelCollapsed
        {
            get { return leftPanelCollapsed; }
            set
            {
                if (value != leftPanelCollapsed)
                {
                    leftPanelCollapsed = value;
                    OnPropertyChanged("LeftPanelCollapsed");
                }
            }
        }

        public bool LeftPanelCollapsable
        {
            get { return leftPanelCollapsable; }
            set
            {
                if (value != leftPanelCollapsable)
                {
                    leftPanelCollapsable = value;
                    OnPropertyChanged("LeftPanelCollapsable");
                }
            }
        }

        public FieldViewModel SelectedField
        {
            get { return selectedField; }
            [Spec(518)]
            set
            {
                // Changing the selection rebuilds the viewer's field list around the one chosen
                // field, or uses an empty list when nothing is selected. It then refreshes the
                // viewer and its gallery masks, tells the controls the new combined index, and
                // raises notifications for SelectedField and FovLoaded.
                if (selectedField != value)
                {
                    selectedField = value;
                    if (selectedField != null)
                    {
                        viewer.FList = new FieldList(selectedField.Field);
                        viewer.ActiveFov = selectedField.Field;
                        viewer.SelectAllFovs();
                    }
                    else
                    {
                        viewer.FList = FieldList.GetEmptyFieldList();
                    }

                    viewer.Refresh();

                    viewer.Gallery.ReInitMasks();

                    PushIndexUpdateToControls(selectedField);
                    OnPropertyChanged("SelectedField", "FovLoaded");
                }
            }
        }
        /// <summary>
        /// Each control whose panel returns a non-null wizard view model gets the new field
        /// appended to its teaching samples; other controls are skipped.
        /// </summary>
        private void AddNewTeachingSampleToControls(Field newField)
        {
            foreach (Control uc in userControls)
            {
                IWizardPanel iwp = uc as IWizardPanel;
                if (iwp != null)
                {
                    IWizardActions wd = iwp.GetViewModel(); 
                    if (wd != null)
                    {
                        wd.AddTeachingIndex(newField);
                    }
                }
            }
        }

        /// <summary>
        /// The caller computes the index passed here as a combined index, with existing fields
        /// first.
        /// </summary>
        private void RemoveTeachingSampleFromControls(int index) 
        {
            foreach (Control uc in userControls)
            {
                IWizardPanel iwp = uc as IWizardPanel;
                if (iwp != null)
                {
                    IWizardActions wd = iwp.GetViewModel();
                    if (wd != null)
                    {
                        wd.RemoveTeachingIndex(index);
                    }
                }
            }
        
        }

        //gets index for the supplied field in controls & pushes it to the controls
        private void PushIndexUpdateToControls(FieldViewModel field)
        {
            // Returns without notifying when the index is negative, as happens for a null
            // selection when there are no existing fields.
            int index = GetIndexOfField(field);
            if (index < 0)
            {
                return;
            }

            foreach (Control uc in userControls)
            {
                IWizardPanel iwp = uc as IWizardPanel;
                if (iwp != null)
                {
                    IWizardActions wd = iwp.GetViewModel();
                    if (wd != null)
                    {
                        wd.UpdateActiveFovIndex(index);
                    }
                }
            }
        }

        //gets index of the supplied field in controls (ex, if it's in input its index will be X, if it's in existing instance, it will be Y)
        private int GetIndexOfField(FieldViewModel field)
        {
            // Existing fields take indices 0 to the existing count minus one, and inputs follow.
            // For example, with 3 existing fields the input at position 2 gets index 5.
            int index = existingFields.IndexOf(field);
            if (index == -1)
            {
                index = inputFields.IndexOf(field) + existingFields.Count();
            }

            return index;
        }
        #endregion
        #region METHODS
        
        public ObservableCollection<FieldViewModel> InputFields { get { return inputFields; } }
        public ObservableCollection<FieldViewModel> ExistingFields { get { return existingFields; } }

        /// <summary>
        /// Only Single differs: it builds a new collection holding at most the first input, so
        /// edits to that collection do not reach inputFields. Every other view type returns
        /// inputFields itself.
        /// </summary>
        public ObservableCollection<FieldViewModel> ShownFields 
        { 
            get 
            {
                switch (ViewType)
                {
                    case ViewTypes.All:
                        return inputFields;

                    case ViewTypes.Single:
                        ObservableCollection<FieldViewModel> temp = new ObservableCollection<FieldViewModel>();
                        if (inputFields.Count > 0)
                        {
                            temp.Add(inputFields.First());
                        }
                        return temp;
                    
                    case ViewTypes.Selected:
                        return inputFields;

                    default:
                        return inputFields;
                } 
            }
        }
        public enum ViewTypes
        {
            Single = 0,
            Selected,
            All
        }

        public Image ConfidenceImage
        {
            get { return confidenceImage; }
            set
            {
                if (confidenceImage != value)
                {
                    confidenceImage = value;
                    OnPropertyChanged("ConfidenceImage");
                }
            }
        }

        /// <summary>
        /// Applies the current recipe to all the input Fields, done when finished recipe. 
        /// </summary>
        public void ApplyAllControls(IJobController controller)
        {
            // One job spans the number of user controls. A control whose ApplyRecipe returns true
            // stops the loop, so the controls after it are not applied. Here the view model is
            // read from DataContext, not through IWizardPanel.
            using (controller.StartJob(userControls.Count, "Applying..."))
            {
                foreach (Control uc in userControls)
                {
                    IWizardActions wd = uc.DataContext as IWizardActions;
                    if (wd != null)
                    {
                        bool shouldExit = wd.ApplyRecipe(controller);
                        if (shouldExit)
                        {
                            break;
                        }
                    }
                }
            }
        }

        public virtual void ApplyRecipe()
        {
        }
        #endregion

        #region LOAD,REMOVE IMAGE

        [Spec(516)]
        public void LoadImagesToViewer()
        {
            FieldPicker fieldPicker;
            // With loadable fields, the picker is limited to them and hides its load button;
            // otherwise the picker opens with no list and shows the button.
            if (loadableFields != null && loadableFields.Count > 0)
            {
                fieldPicker = new FieldPicker(new List<Field>(loadableFields.Select(f => f.Field)));
                fieldPicker.IsLoadButtonVisible = false;
            }
            else
            {
                fieldPicker = new FieldPicker();
                fieldPicker.IsLoadButtonVisible = true;
            }
            fieldPicker.RGBTabDisplay = FieldViewer.CombinedChannelMode_e.Combined;

            if (fieldPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FourCoord pos = fieldPicker.SelectedFramePosition;
                AddImagesToHost(fieldPicker.SelectedFields, fieldPicker.SelectedFramePosition, fieldPicker.ActiveChannelMask);
                if (inputFields.Count == 1)
                {
                    SelectedField = inputFields[0];
                }
            }
        }

        [Spec(517)]
        public void RemoveSelectedImage()
        {
            // A selection that is not found among the inputs is treated as an existing field.
            int removedIndex = inputFields.IndexOf(selectedField);
            
            if (removedIndex == -1) //selected field is existing field
            {
                removedIndex = existingFields.IndexOf(selectedField);
                existingFields.Remove(selectedField);
                // Because existing fields come first, the removed existing field's position is
                // also its combined index.
                RemoveTeachingSampleFromControls(removedIndex);
                if (existingFields.Count > 0)
                {
                    // The replacement is the item at the index MathUtil.Clamp gives for the
                    // removed position and the new last index.
                    SelectedField = existingFields[MathUtil.Clamp(removedIndex, existingFields.Count - 1)];
                }

                // Once no existing fields are left, the view returns to the input tab and the
                // existing-fields availability flag is refreshed.
                if (existingFields.Count == 0)
                {
                    ActiveTabIndex = INPUT_FIELDS_TAB_INDEX;
                    OnPropertyChanged("AvailableExistingFields");
                }
            }
            else //its an input'ed field, not existing
            {
                inputFields.Remove(selectedField);
                // The removed input's combined index is removedIndex plus the existing
                // count, floored at zero.
                RemoveTeachingSampleFromControls(Math.Max(removedIndex + existingFields.Count(), 0));
                if (inputFields.Count > 0)
                {
                    SelectedField = inputFields[MathUtil.Clamp(removedIndex, inputFields.Count - 1)];
                }
                else
                {
                    // Clearing the selection gives the viewer an empty field list.
                    SelectedField = null;
                }
            }

        }

        /// <summary>
        /// Load an Image to Wizard Host
        /// </summary>
        private void AddImagesToHost(List<Field> fields, FourCoord coord, ChannelMaskPair channel)
        {
            foreach (Field field in fields)
            {
                // Skips a field when some input view model already holds that same Field
                // reference.
                if (!(inputFields.Any(fieldvm => fieldvm.Field == field)))
                {
                    Field tempField = null;
                    // A negative channel means the combined option, and the field is cloned at the
                    // chosen Z and T. Otherwise one channel is copied, together with its mask when
                    // the mask is non-negative. When the field lacks the requested Z, T and
                    // channel, the copy falls back to position 0,0, channel 0 and, where a mask is
                    // used, mask 0.
                    if (channel.Channel < 0) //combined option
                    {
                        tempField = field.Clone((int)coord.Z, (int)coord.T, true, false, false, false);
                    }
                    else if (channel.Mask >= 0)
                    {
                        if (ImagingUtility.ContainsPosition(field, (int)coord.Z, (int)coord.T, channel.Channel))
                            tempField = ImagingUtility.CopySingleChannelAndMask(field, (int)coord.Z, (int)coord.T, channel.Channel, channel.Mask, false);
                        else
                            tempField = ImagingUtility.CopySingleChannelAndMask(field, 0, 0, 0, 0, false);
                    }
                    else
                    {
                        if (ImagingUtility.ContainsPosition(field, (int)coord.Z, (int)coord.T, channel.Channel))
                            tempField = ImagingUtility.CopySingleChannelNoMask(field, (int)coord.Z, (int)coord.T, channel.Channel);
                        else
                            tempField = ImagingUtility.CopySingleChannelNoMask(field, 0, 0, 0);
                    }

                    // Each copy is appended to inputFields and to every control's teaching samples
                    // in the same order, which keeps the combined indices aligned.
                    inputFields.Add(new FieldViewModel(tempField));
                    AddNewTeachingSampleToControls(tempField);
                }
            }
            // The last input is selected whenever any fields were chosen, even if every one was
            // skipped as already present.
            if (fields.Count() > 0)
            {
                SelectedField = inputFields.Last();
            }
        }
        #endregion

        #region RETURN TO PREVIOUS, FINISH WIZARD
        public void RevertRecipe(RecipeBase recipe)
        {
            // Copies into the existing recipe object instead of replacing it, so holders of
            // RecipeBase see the reverted values.
            recipeBase.CopyFrom(recipe);
        }

        public void FinishWizard()
        {
            // Every user control's DataContext is cast to the wizard action interface and told
            // that the wizard has finished.
            foreach (System.Windows.Controls.UserControl uc in UserControls)
            {
                IWizardActions d = uc.DataContext as IWizardActions;

                d.WizardFinished();
            }
        }
        #endregion 

        #region FIELDS
        private ObservableCollection<FieldViewModel> inputFields;
        private ObservableCollection<FieldViewModel> existingFields;
        
        private ObservableCollection<System.Windows.Controls.UserControl> userControls ;
        
        private List<FieldViewModel> loadableFields;
        private FieldViewer viewer;
        private RecipeBase recipeBase;

        /// <summary>
        /// This field is not assigned in this class, so it holds ViewTypes.Single, the zero value,
        /// and ShownFields returns the one-item collection.
        /// </summary>
        private WpfHostWizardViewModel.ViewTypes ViewType;
        private FieldViewModel selectedField;
        private Image confidenceImage;

        private int activeTabIndex;

        private bool leftPanelCollapsed;
        private bool leftPanelCollapsable;

        /// <summary>
        /// Index of the input tab for ActiveTabIndex; any other index is treated as the
        /// existing-fields tab.
        /// </summary>
        public const int INPUT_FIELDS_TAB_INDEX = 0;
        public const int EXISTING_FIELDS_TAB_INDEX = 1;
        #endregion

    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Recipe.Models;
using DravoNia.Utility;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.SVEnhancement.ViewModels
{
    /// <summary>
    /// View model for one enhancement operation: builds a parameter view model per input pin and
    /// forwards the display settings, variable list and target image constraints to all of them.
    /// </summary>
    public class EnhancementOpViewModel:ViewModelBase
    {
        #region Propery Keys
        /// <summary>
        /// DisplaySettings key
        /// </summary>
        public const string DisplaySettingsKey = "DisplaySettings";
        /// <summary>
        /// contains the value of the IsVisible
        /// </summary>
        public const string IsVisibleKey = "IsVisible";
        /// <summary>
        /// key for the VariableListViewModel
        /// </summary>
        public const string VariableListKey = "VariableList";
        #endregion

        #region Fields
        private FendevoOp operation = null;
        private ParameterViewModelBase[] parameters;
        private IFieldListSource targetImage;
        private WizardDisplaySettingsViewModel displaySettings;
        /// <summary>
        /// contains the value of the IsVisible
        /// </summary>
        private bool isVisible;
        //stores the reference for the VariableListViewModel
        private VariableListViewModel variableList = null;
        #endregion

        #region Properties
        /// <summary>
        /// a read/write property that sets the value of parameters
        /// </summary>
        public ParameterViewModelBase[] Parameters
        {
            get
            { return parameters; }
            set
            {
                if (Parameters != value)
                {
                    parameters = value;
                    OnPropertyChanged("Parameters");
                }
            }
        }
        /// <summary>
        /// a read-only property for the Operation.op.Name
        /// </summary>
        public string OpName
        {
            get
            {
                return operation.op.Name;
            }
        }

        /// <summary>
        /// a read-only property for the Operation.op.SubName
        /// </summary>
        /// <returns></returns>
        public string OpSubName
        {
            get
            {
                return (operation.op.SubName);
            }
        }
        /// <summary>
        /// a read-only property for the operation
        /// </summary>
        /// <returns></returns>
        public FendevoOp Operation
        {
            get
            {
                return operation;
            }
        }
        /// <summary>
        /// a read/write property that gets and sets the value for the IFieldListSource treeNode
        /// </summary>
        public IFieldListSource TargetImage
        {
            get
            {
                return targetImage;
            }
            set
            {
                if (targetImage != value)
                {
                    // Unsubscribe from the old image before replacing it so a stale source cannot
                    // keep updating constraints.
                    if (targetImage != null)
                    {
                        targetImage.ListChanged -= targetImage_ListChanged;
                    }
                    targetImage = value;
                    // Constraints are refreshed before the change notification, so listeners see
                    // parameters already matched to the new image.
                    updateParameterConstraints(targetImage);
                    OnPropertyChanged("TargetImage");
                    if (targetImage != null)
                    {
                        targetImage.ListChanged += targetImage_ListChanged;
                    }
                }
            }
        }
        /// <summary>
        /// a read/write property that gets and sets the value of the displaySettings
        /// </summary>
        public WizardDisplaySettingsViewModel DisplaySettings
        {
            get
            {
                return displaySettings;
            }
            set
            {
                if (displaySettings != value)
                {
                    displaySettings = value;

                    // Assumes parameters is non-null; the constructor always sets it, possibly to
                    // an empty array.
                    foreach (var parameter in parameters)
                    {
                        parameter.DisplaySettings = value;
                    }
                    OnPropertyChanged(DisplaySettingsKey);
                }
            }
        }

        /// <summary>
        /// a read/write property that gets and sets the value of the IsVisible
        /// </summary>
        public bool IsVisible
        {
            get
            { return isVisible; }
            private set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    OnPropertyChanged(IsVisibleKey);
                }
            }
        }
        /// <summary>
        /// a read/write property that gets the value of the VariableList that uses variableList
        /// </summary>
        public VariableListViewModel VariableList
        {
            get
            {
                return variableList;
            }
            set
            {
                if (variableList != value)
                {
                    variableList = value;

                    // Each parameter gets the same list instance, so names added through one are
                    // seen by all.
                    foreach (var parameter in parameters)
                    {
                        parameter.VariableList = VariableList;
                    }
                    OnPropertyChanged(VariableListKey);
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for EnhancementOpViewModel
        /// </summary>
        /// <param name="model"></param>
        public EnhancementOpViewModel(FendevoOp model, bool isReadonly = true)
        {
            operation = model;

            var parameterViewModels = new List<ParameterViewModelBase>();

            // In editable mode every input pin gets a view model; in readonly mode only pins
            // flagged true in parametizedOperands do.
            foreach (OperatorPin parameterPin in operation.op.Inputs)
            {
                if (!isReadonly)
                {
                    // Wide placeholder limits of -65535 to 65535 with default 0; they are replaced
                    // once a target image supplies real constraints.
                    var parameterConstraint = new InputAttribute()
                    {
                        MinValue = -65535,
                        MaxValue = 65535,
                        DefaultValue = 0
                    };
                    var parameterViewModel = ParameterViewModelFactory.SelectViewModel(parameterPin, operation, parameterConstraint);
                    // A null result from the factory is skipped instead of being added to the
                    // list.
                    if (parameterViewModel != null)
                    {
                        parameterViewModel.IsReadonly = false;
                        parameterViewModels.Add(parameterViewModel);
                    }
                }
                else
                {
                    if (operation.parametizedOperands.ContainsKey(parameterPin.Name) && (bool)operation.parametizedOperands[parameterPin.Name])
                    {
                        var parameterConstraint = new InputAttribute()
                        {
                            MinValue = -65535,
                            MaxValue = 65535,
                            DefaultValue = 0
                        };
                        // A null result from the factory is skipped, as in the editable branch.
                        var parameterViewModel = ParameterViewModelFactory.SelectViewModel(parameterPin, operation, parameterConstraint);
                        if (parameterViewModel != null)
                        {
                            parameterViewModels.Add(parameterViewModel);
                        }
                    }
                }
            }

            parameters = parameterViewModels.ToArray();
            // Handlers are attached once here; parameters assigned later through the Parameters
            // setter are not subscribed.
            foreach (var parameter in parameters)
            {
                parameter.PropertyChanged += parameter_PropertyChanged;
            }
            // Assigned through the property, not the field, so every parameter receives this list
            // right away.
            VariableList = new VariableListViewModel();
        }

        #endregion

        public void UpdateBindingTable(RecipeDependencyGraph table, RecipeInputPin pin)
        {

        }


        /// <summary>
        /// Updates the parameter constraints from the target image
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event parameters</param>
        private void targetImage_ListChanged(object sender, EventArgs e)
        {
            updateParameterConstraints(TargetImage);
        }

        /// <summary>
        /// Inspects a treeNode for valid fields & channels to use for parameters
        /// </summary>
        /// <param name="parameterConstrainer">tree node containing binding information</param>
        private void updateParameterConstraints(IFieldListSource parameterConstrainer)
        {
            // Validate node
            if (parameterConstrainer == null ||
                parameterConstrainer.List == null ||
                parameterConstrainer.List.Fields.Count <= 0)
            {
                // invalid tree node
                return;
            }

            // Update ParameterViewModels' constraint from node
            foreach (var parameter in parameters)
            {
                // Only the first field's channels and masks are used; other fields in the list do
                // not affect the constraints.
                var constraint = SVEnhancement.ParseParameterConstraints(
                    operation.op,
                    parameter.Pin,
                    parameterConstrainer.List.Fields[0].ChannelsAndMasks);

                parameter.FieldSource = parameterConstrainer;
                parameter.Constraints = constraint;
            }
        }

        #region Event Handlers
        /// <summary>
        /// Executed when a property of the individual parameters in this EnhancementOpViewModel is changed
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Event parameters</param>
        void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // IsVisible property
                case IsVisibleKey:
                    // Visibility is recomputed over all parameters, so hiding one keeps the
                    // operation visible while any other is shown.
                    IsVisible = parameters.Any(parameter => parameter.IsVisible); // Any visible parameters cause this to be visible
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}

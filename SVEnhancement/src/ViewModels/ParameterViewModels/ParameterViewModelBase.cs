/*
 * Base view model for one operator parameter pin. It reads and writes the value through the
 * operation's GetParameter and SetParameter, and it tracks whether that value differs from the one
 * seen at construction. Derived editors supply Revert and updateConstraints. For non-null
 * constraints, the constructor reaches updateConstraints through the Constraints setter before any
 * derived constructor body runs. Changes to metadata, display settings and field source are turned
 * into this object's own property notices. Value edits are reported through
 * OnCacheDependentPropertyChanged.
 */
namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    using ValbeVio.Presentation.Interfaces;
    using ValbeVio.Presentation.ViewModels;
    using DravoNia.Modeling;
    using DravoNia.Recipe.Models;
    using DravoNia.Utility;
    using System;
    using System.Linq;
    using System.Windows.Controls;

    public abstract class ParameterViewModelBase : ViewModelBase, ICacheDependentViewModel
    {
        /// <summary>
        /// Names passed to OnPropertyChanged. Each must match the name of the property it
        /// announces, because bindings match on that string.
        /// </summary>
        public const string ParameterValueKey = "ParameterValue";
        public const string ParameterValueLowerKey = "ParameterValueLower";
        public const string ParameterValueUpperKey = "ParameterValueUpper";
        public const string IsVariableDependentKey = "IsVariableDependent";
        public const string IsModifiedKey = "IsModified";
        public const string StoredValueKey = "StoredValue";
        public const string ParameterNameKey = "ParameterName";
        public const string MetaDataKey = "MetaData";
        public const string IsParameterizedKey = "IsParameterized";
        public const string IsReadonlyKey = "IsReadonly";
        public const string FieldSourceKey = "FieldSource";
        public const string AnnotationKey = "Annotation";
        public const string DisplaySettingsKey = "DisplaySettings";
        public const string IsVisibleKey = "IsVisible";
        public const string VariableListKey = "VariableList";

        private OperatorPin pin;
        protected FendevoOp operation;
        protected InputAttribute constraints;
        /// <summary>
        /// Snapshot of the stored value taken once at construction. IsModified compares against it,
        /// and derived Revert methods restore it.
        /// </summary>
        protected object originalValue;

        /// <summary>
        /// Starts true, so a parameter stays read-only until a caller sets this to false.
        /// </summary>
        private bool isReadonly = true;
        private ParameterMetaDataViewModel metaData;
        private IFieldListSource fieldSource;
        private WizardDisplaySettingsViewModel displaySettings;

        /// <summary>
        /// Starts as an empty list, so VariableList is not null before anything is assigned.
        /// </summary>
        private VariableListViewModel variableList = new VariableListViewModel();

        public ParameterViewModelBase(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints)
        {
            this.pin = opPin;
            this.operation = operation;
            // Set first because the subscription below and later getters such as ParameterName
            // read MetaData.
            this.MetaData = new ParameterMetaDataViewModel(operation.GetMetaData(opPin));
            this.MetaData.PropertyChanged += this.MetaData_PropertyChanged;
            // When the constraints are not null, this runs the derived updateConstraints while the
            // derived constructor has not yet run.
            this.Constraints = parameterConstraints;
            // Captured after the constraints are applied. Later edits are compared against this
            // value.
            this.originalValue = this.StoredValue;
        }

        /// <summary>
        /// Maps metadata changes onto this object's own names: DisplayName becomes ParameterName
        /// and Annotation stays Annotation. A null name or any other name is ignored.
        /// </summary>
        private void MetaData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName;
            if ((propertyName = e.PropertyName) != null)
            {
                if (propertyName != "DisplayName")
                {
                    if (propertyName != ParameterViewModelBase.AnnotationKey)
                    {
                        return;
                    }
                }
                else
                {
                    this.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.ParameterNameKey
                    });
                    return;
                }
                this.OnPropertyChanged(new string[]
                {
                    ParameterViewModelBase.AnnotationKey
                });
            }
        }

        /// <summary>
        /// Falls back from the metadata display name to the pin's display name and then to the
        /// pin's name. Empty or whitespace-only names count as missing. For example, a metadata
        /// name of " " with a pin display name of "Gain" gives "Gain".
        /// </summary>
        public virtual string ParameterName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.MetaData.DisplayName))
                {
                    return this.MetaData.DisplayName;
                }
                if (!string.IsNullOrWhiteSpace(this.pin.DisplayName))
                {
                    return this.pin.DisplayName;
                }
                return this.pin.Name;
            }
        }

        public string Annotation
        {
            get
            {
                return this.metaData.Annotation;
            }
        }

        public OperatorPin Pin
        {
            get
            {
                return this.pin;
            }
        }

        public string OperandKey
        {
            get
            {
                return this.pin.Name;
            }
        }

        public object StoredValue
        {
            get
            {
                return this.operation.GetParameter(this.pin);
            }
            set
            {
                // This != compares two object references. A value type boxed anew is a different
                // object, so an equal number is still written and announced.
                if (this.StoredValue != value)
                {
                    this.operation.SetParameter(this.pin, value);
                    // IsModified is announced as well because it is computed from StoredValue.
                    base.OnPropertyChanged(new string[]
					{
						ParameterViewModelBase.StoredValueKey,
						ParameterViewModelBase.IsModifiedKey
					});
                }
            }
        }

        public bool IsRevertable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Comparable values are compared with CompareTo, so a re-boxed equal value such as 2.5f
        /// against 2.5f is not reported as modified. Other values use Equals, which treats two
        /// null values as equal.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (this.originalValue is IComparable)
                {
                    return !((this.originalValue as IComparable).CompareTo(this.StoredValue) == 0);
                }
                return !object.Equals(this.StoredValue, this.originalValue);
            }
        }

        public InputAttribute Constraints
        {
            get
            {
                return this.constraints;
            }
            set
            {
                // Reference comparison, so assigning the same instance again does not rerun
                // updateConstraints.
                if (this.constraints != value)
                {
                    this.constraints = value;
                    // Runs before the Constraints notice, so listeners already see the derived
                    // bounds updated.
                    this.updateConstraints(this.constraints);
                    this.OnPropertyChanged(new string[]
                    {
                        "Constraints"
                    });
                }
            }
        }

        public IFieldListSource FieldSource
        {
            get
            {
                return this.fieldSource;
            }
            set
            {
                if (this.fieldSource != value)
                {
                    // The old source is unsubscribed before it is replaced, so its list changes
                    // stop reaching this object.
                    if (this.fieldSource != null)
                    {
                        this.fieldSource.ListChanged -= new EventHandler(this.fieldSource_ListChanged);
                    }
                    this.fieldSource = value;
                    this.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.FieldSourceKey
                    });
                    // Derived editors get the change notice first. After that, the constraints are
                    // recomputed from the channels and masks of the first field, when the list
                    // has at least one field.
                    this.OnFieldSourceChanged(this.FieldSource);
                    if (this.fieldSource != null && this.fieldSource.List != null && this.fieldSource.List.Fields.Any())
                    {
                        // The constraints parsed here go straight to updateConstraints and are not
                        // stored in the Constraints property, which keeps its earlier value.
                        this.updateConstraints(SVEnhancement.ParseParameterConstraints(this.operation.op,
                            this.pin, this.fieldSource.List.Fields[0].ChannelsAndMasks));
                    }
                    if (this.fieldSource != null)
                    {
                        // Later list changes only call OnFieldSourceChanged; they do not recompute
                        // constraints.
                        this.fieldSource.ListChanged += new EventHandler(this.fieldSource_ListChanged);
                    }
                }
            }
        }

        public Type Type
        {
            get
            {
                return this.pin.Type;
            }
        }

        /// <summary>
        /// True only when the stored value is a string and the operation's IsVariableValue is
        /// false. A null stored value gives false.
        /// </summary>
        public bool IsVariableDependent
        {
            get
            {
                return this.StoredValue is string && !this.operation.IsVariableValue;
            }
        }

        public VariableListViewModel VariableList
        {
            get
            {
                return this.variableList;
            }
            set
            {
                if (this.variableList != value)
                {
                    this.variableList = value;
                    base.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.VariableListKey
                    });
                }
            }
        }

        public virtual bool IsBindingDependency
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The state is kept on the operation. The setter reads it back so that a write that
        /// changes nothing is skipped along with its notice.
        /// </summary>
        public bool IsParameterized
        {
            get
            {
                return this.operation.IsParameterized(this.pin);
            }
            set
            {
                if (this.operation.IsParameterized(this.pin) != value)
                {
                    this.operation.SetParameterized(this.pin, value);
                    base.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.IsParameterizedKey
                    });
                }
            }
        }

        public bool IsReadonly
        {
            get
            {
                return this.isReadonly;
            }
            set
            {
                if (this.isReadonly != value)
                {
                    this.isReadonly = value;
                    base.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.IsReadonlyKey
                    });
                }
            }
        }

        public ParameterMetaDataViewModel MetaData
        {
            get
            {
                return this.metaData;
            }
            private set
            {
                if (this.metaData != value)
                {
                    this.metaData = value;
                    base.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.MetaDataKey
                    });
                }
            }
        }

        public WizardDisplaySettingsViewModel DisplaySettings
        {
            get
            {
                return this.displaySettings;
            }
            set
            {
                if (this.displaySettings != value)
                {
                    // The handler moves from the old settings to the new ones, so only the current
                    // object's ViewLevel changes announce IsVisible.
                    if (this.displaySettings != null)
                    {
                        this.displaySettings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.displaySettings_PropertyChanged);
                    }
                    this.displaySettings = value;
                    if (this.displaySettings != null)
                    {
                        this.displaySettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.displaySettings_PropertyChanged);
                    }
                    // IsVisible is announced with DisplaySettings because it is computed from it.
                    base.OnPropertyChanged(new string[]
                    {
                        ParameterViewModelBase.DisplaySettingsKey,
                        ParameterViewModelBase.IsVisibleKey
                    });
                }
            }
        }

        /// <summary>
        /// False when there are no display settings. Otherwise a parameter with visibility level 2
        /// shows at view level 2 or 3 but not at 1.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return !(this.DisplaySettings == null) && this.MetaData.VisibilityLevel <= this.DisplaySettings.ViewLevel;
            }
        }

        /// <summary>
        /// Raised by OnCacheDependentPropertyChanged after its property notices.
        /// </summary>
        public event EventHandler CacheDependentPropertyChanged;

        public abstract void Revert();
        /// <summary>
        /// Called from the Constraints setter, including during construction, and when a field
        /// source with at least one field is assigned.
        /// </summary>
        protected abstract void updateConstraints(InputAttribute constraint);

        /// <summary>
        /// Derived editors call this after a value edit. The given name and IsModified are
        /// announced first, and then CacheDependentPropertyChanged subscribers are told with empty
        /// arguments.
        /// </summary>
        protected void OnCacheDependentPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new string[]
            {
                propertyName,
                ParameterViewModelBase.IsModifiedKey
            });
            if (this.CacheDependentPropertyChanged != null)
            {
                this.CacheDependentPropertyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only ViewLevel affects visibility; any other name, or null, is ignored.
        /// </summary>
        private void displaySettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName;
            if ((propertyName = e.PropertyName) != null)
            {
                if (propertyName != "ViewLevel")
                {
                    return;
                }
                this.OnPropertyChanged(new string[]
                {
                    ParameterViewModelBase.IsVisibleKey
                });
            }
        }

        /// <summary>
        /// Does nothing in this class, which also reports IsBindingDependency as false.
        /// </summary>
        public virtual void UpdateBindingTable(RecipeDependencyGraph table, RecipeInputPin pin)
        {
        }

        /// <summary>
        /// Called on every field source assignment and on every ListChanged from the current
        /// source. It does nothing in this class.
        /// </summary>
        protected virtual void OnFieldSourceChanged(IFieldListSource newSource)
        {
        }

        private void fieldSource_ListChanged(object sender, EventArgs e)
        {
            this.OnFieldSourceChanged(this.fieldSource);
        }
    }
}

/*
 * Presents a boolean operator parameter. It keeps a local copy of the value in step with the base
 * class's StoredValue and calls OnCacheDependentPropertyChanged whenever the value flips.
 */
namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    using ValbeVio.SVEnhancement.Utility;
    using ValbeVio.SVEnhancement.ExternalFunctions;
    using DravoNia;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using DravoNia.Imaging.Processors;
    using DravoNia.Modeling.Documentation;

    /// <summary>
    /// A bool type of parameter
    /// </summary>
    [Spec(Specs.VisionWizard_560)]
    internal class BoolParameterViewModel : ParameterViewModelBase
    {
        /// <summary>
        /// The special key for Property "Value"
        /// </summary>
        public const string ValueKey = "Value";

        /// <summary>
        /// The parameter value
        /// </summary>
        private bool boolValue;
        public bool Value
        {
            get 
            {
                return this.boolValue;
            }
            set 
            {
                // Equal values are skipped, so StoredValue is written and the notification raised
                // only on a real change.
                if (boolValue != value)
                {
                    this.boolValue = value;
                    this.StoredValue = this.boolValue;

                    this.OnCacheDependentPropertyChanged(ValueKey);
                }
            }
        }

        public BoolParameterViewModel(OperatorPin pin, FendevoOp operation, InputAttribute constraint)
           : base(pin, operation, constraint)
        {
            // StoredValue must already hold a boxed bool. Since boolValue starts out false, a
            // stored false passes the guard unchanged and is not announced, while a stored true is
            // written back and announced.
            this.Value = (bool)this.StoredValue;
         }

        protected override void updateConstraints(InputAttribute constraint)
        {
            //No constraint attribute is allowed in boolean parameter.
        }

        public override void Revert()
        {
            // originalValue must be a boxed bool; because this goes through Value, reverting to
            // the current value does nothing.
            this.Value = (bool)this.originalValue;
        }
    }
}

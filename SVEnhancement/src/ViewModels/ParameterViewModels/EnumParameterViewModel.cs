/*
 * Edits an enum-valued operator parameter. Value keeps a local copy and writes each change through
 * to StoredValue with a cache-dependent notification, and ValueRange lists every member of the
 * current value's enum type for selection.
 */
using System.Windows.Interop;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement.Views;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using DravoNia.Modeling.Documentation;
using ValbeVio.SVEnhancement.ViewModels;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    [Spec(561)]
    public class EnumParameterViewModel : ParameterViewModelBase
    {
        //Fields-----------------------------------------------------
        public const string ValueKey = "Value";
        private Enum enumValue;

        //Attributes-------------------------------------------------

        public Enum Value
        {
            get
            {
                return enumValue;
            }
            set
            {
                if (enumValue != value)
                {
                    enumValue = value;
                    StoredValue = value;
                    OnCacheDependentPropertyChanged(ValueKey);
                }
            }
        }

        public Array ValueRange 
        {
            // Reads the type from the current value, so it throws if the value is null.
            get { return Enum.GetValues(enumValue.GetType()); }
        }

        // Constructor---------------------------------------------
        public EnumParameterViewModel(OperatorPin pin, FendevoOp operation, InputAttribute constraints): base(pin, operation, constraints)
        {
            // The stored value must be an Enum or null, since the cast throws otherwise.
            enumValue = (Enum)StoredValue;
        }
        //Methods-------------------------------------------------

        protected override void updateConstraints(InputAttribute constraint)
        {
        }

        public override void Revert()
        {
            // Goes through Value so that StoredValue and the notification follow the revert.
            this.Value = (Enum)originalValue;
        }


    }
}

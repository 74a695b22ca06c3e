/*
 * Parameter view model that holds an expression string alongside the pin, operation and
 * constraints passed to its base. Expression starts as "NaN" and raises a change notification
 * under ExpressionKey only when the new value differs. The constraint-update and Revert overrides
 * do nothing, so neither of them changes Expression.
 */
using System.Runtime.CompilerServices;
using DravoNia.Modeling;
using DravoNia.Recipe.Models;
using DravoNia.Utility;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels;
namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    public class RedirectableParameterViewModel : ParameterViewModelBase
    {
        /// <summary>
        /// Expression key
        /// </summary>
        public const string ExpressionKey = "Expression";
        /// <summary>
        /// a read/write property
        /// </summary>
        public string Expression
        {
            get
            { return expression; }
            set
            {
                // Comparing first avoids notifying listeners when the same string is set again.
                if (expression != value)
                {
                    expression = value;
                    OnPropertyChanged(ExpressionKey);
                }
            }
        }
        #region Fields
        /// <summary>
        /// Expression
        /// </summary>
        private string expression = "NaN";


        #endregion

        #region Constructors
        /// <summary>
        /// Construtor for the RedirectableParameterViewModel
        /// </summary>
        /// <param name="opPin"></param>
        public RedirectableParameterViewModel(OperatorPin opPin, FendevoOp operation, InputAttribute parameterConstraints) : base(opPin, operation, parameterConstraints)
        {

        }
        #endregion

        protected override void updateConstraints(InputAttribute constraint)
        {

        }
        public override void Revert()
        {
        }

    }
}

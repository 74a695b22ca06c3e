/*
 * Wraps an operator definition so it can be listed by category, group and name, and builds a new
 * FendevoOp from that definition for a given field each time CreateOp is called.
 */
using DravoNia.Imaging;
using DravoNia.Modeling;
using System;

namespace ValbeVio.SVEnhancement.ViewModels
{
    public class OperationFactoryViewModel : DravoNia.Utility.ViewModelBase
    {
        private IOperator opDefinition;

        public String Category
        {
            get
            {
                return opDefinition.Category;
            }
        }

        public String Group
        {
            get
            {
                return opDefinition.Group;
            }
        }

        public String Name
        {
            get
            {
                // A non-blank SubName takes priority, so the plain operator name is shown only
                // when SubName is null, empty or whitespace.
                if (!string.IsNullOrWhiteSpace(opDefinition.SubName))
                    return opDefinition.SubName;
                return BaseName;
            }
        }

        public String BaseName
        {
            get
            {
                return opDefinition.Name;
            }
        }

        public OperationFactoryViewModel(IOperator op)
        {
            opDefinition = op;
        }

        /// <summary>
        /// A new FendevoOp is made on each call, tied to the given field.
        /// </summary>
        public FendevoOp CreateOp(Field toModel)
        {
            return new FendevoOp(opDefinition, toModel);
        }
    }
}

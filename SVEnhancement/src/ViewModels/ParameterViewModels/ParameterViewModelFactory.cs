#region Using Directives

using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System;
using System.Collections.Generic;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    [Spec(DocRecPageModuleConstants.SVPipeline, DocRecPageModuleConstants.ConfigurationofAlgorithm, "v0.6", "3.4.4.6")]
    [Spec(DocRecPageModuleConstants.SVPipeline, DocRecPageModuleConstants.ConfigurationofAlgorithm, "v0.6", "3.4.4.7")]
    [Spec(DocRecPageModuleConstants.SVPipeline, DocRecPageModuleConstants.ConfigurationofAlgorithm, "v0.6", "3.4.4.8")]
    [Spec(DocRecPageModuleConstants.SVPipeline, DocRecPageModuleConstants.ConfigurationofAlgorithm, "v0.6", "3.4.4.9")]
    /// <summary>
    /// This class represents a Parameter View Model Factory.
    /// </summary>
    static class ParameterViewModelFactory
    {
        /// <summary>
        /// This represents a delegate method to create a Parameter View Model.
        /// </summary>
        /// <param name="pin">The pin param is the instance of Operator Pin.</param>
        /// <param name="operation">The operation param is the instance of Fendevo Op.</param>
        /// <param name="constraint">The constraint param is the instance of Input Attribute.</param>
        /// <returns>The constructed view model.</returns>
        private delegate ParameterViewModelBase Create(OperatorPin pin, FendevoOp operation, InputAttribute constraint);

        /// <summary>
        /// This method is used to select the parameter view model by the user defined argument.
        /// </summary>
        /// <param name="pin">The pin param is the instance of Operator Pin.</param>
        /// <param name="operation">The operation param is the instance of Fendevo Op.</param>
        /// <param name="constraint">The constraint param is the instance of Input Attribute.</param>
        /// <returns>The Parameter View Model.</returns>
        public static ParameterViewModelBase SelectViewModel(OperatorPin pin, FendevoOp operation, InputAttribute constraint)
        {
            // "Assign Variable" is matched by its display name, so renaming that operation sends
            // its pins down the general paths below.
            if (operation.op.Name == "Assign Variable")
            {
                // Only the "value" pin of an assignment gets an editor. Every other pin of that
                // operation returns null, which means no editor is built for it.
                if (pin.Name == "value")
                {
                    return new VariableParameterViewModel(pin, operation, constraint);
                }
                else
                {                    
                    return null;
                }
            }
            else if (operation.OperandsInfo[pin.Name] is string && pin.Type != typeof(string).MakeByRefType())
            {
                return new RedirectableParameterViewModel(pin, operation, constraint);
            }
            else if (pin.Type.IsEnum)
            {
                // All enum types share the single System.Enum entry, because the map is keyed by
                // exact type and a concrete enum type would never match.
                return TypeMap[typeof(System.Enum)](pin, operation, constraint);
            }
            else
            {
                // Types missing from the map, such as double, fall through and return null, so
                // they get no editor.
                if (TypeMap.ContainsKey(pin.Type))
                {
                    return TypeMap[pin.Type](pin, operation, constraint);
                }
            }

            return null;
        }

        /// <summary>
        /// This method is the TypeMap to get the map of parameter view model.
        /// </summary>
        /// <returns>The TypeMap.</returns>
        private static Dictionary<Type, Create> getTypeMap()
        {
            // By-ref Image (an output pin) and plain Image (an input pin) both map to the same
            // image editor.
            return new Dictionary<Type, Create>()
            {
                { typeof(int), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new IntegerParameterViewModel(pin, op, constraint); } },
                { typeof(float), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new FloatParameterViewModel(pin, op, constraint); } },
                { typeof(bool), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new BoolParameterViewModel(pin, op, constraint); } },
                { typeof(Range<int>), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new RangeParameterViewModel(pin, op, constraint); } },
                { typeof(System.Enum), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new EnumParameterViewModel(pin, op, constraint); } },
                { typeof(Image).MakeByRefType(), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new ImageParameterViewModel(pin, op, constraint); } },
                { typeof(Image), (OperatorPin pin, FendevoOp op, InputAttribute constraint) => { return new ImageParameterViewModel(pin, op, constraint); } }
           };
        }

        /// <summary>
        /// This is the instance of Type Map dictionary.
        /// </summary>
        private static Dictionary<Type, Create> TypeMap = getTypeMap();
    }
}

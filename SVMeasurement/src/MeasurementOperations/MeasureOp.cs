using System;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.MeasurementOperations
{
    /// <summary>
    /// One measurement operator (a method of a measurement operator class, see MeasureOpManager) with
    /// its selection state and the name the user gave it.
    /// </summary>
    [Serializable]
    public class MeasureOp : ICloneable
    {
        public MeasureOp(IOperator baseOp)
        {
            BaseOp = baseOp;
        }

        /// <summary>The operator: ID, name, group, category, and the bound method that measures (or, for an
        /// operator added by MeasureOpManager.AddMeasureOp, its own Invoke).</summary>
        public IOperator BaseOp { get; private set; }

        public string Name
        {
            get { return BaseOp.Name; }
        }

        public bool Selected { get; set; }

        public string CustomName { get; set; }

        public object Clone()
        {
            return new MeasureOp(BaseOp) { Selected = Selected, CustomName = CustomName };
        }
    }
}

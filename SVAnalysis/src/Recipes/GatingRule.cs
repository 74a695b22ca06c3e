/*
 * Describes one gating condition: a measurement name, a comparison with one or two bounds, a time
 * frame and a compound operator. CriteriaMet tests a single value against the comparison, and
 * Clone copies every field into a new rule.
 */
using System;

namespace ValbeVio.SVAnalysis.Recipes
{
    [Serializable]
    public class GatingRule : ICloneable
    {
        public string MeasureName = "";
        /// <summary>
        /// Defaults to IsGreaterThan, and LowerValue starts at 0, so a new rule accepts only
        /// positive values.
        /// </summary>
        public GatingFilterCriteria Criteria = GatingFilterCriteria.IsGreaterThan;
        public double LowerValue;
        public double UpperValue;
        public int timeFrame = -1;
        public GatingCompoundOp CompoundOp = GatingCompoundOp.None;

        /// <summary>
        /// Only the two range cases read UpperValue. IsBetween includes both ends, so bounds 2 and
        /// 5 accept 2 and 5, while IsNotBetween accepts 1.9 but rejects 2. A NaN value fails every
        /// case except IsNotEqual. A criteria value not listed leaves rv true, so every value
        /// passes.
        /// </summary>
        public bool CriteriaMet(double val)
        {
            bool rv = true;

            switch (this.Criteria)
            {
                case GatingFilterCriteria.IsEqual:
                    rv = (val == this.LowerValue);
                    break;
                case GatingFilterCriteria.IsNotEqual:
                    rv = (val != this.LowerValue);
                    break;
                case GatingFilterCriteria.IsLessThan:
                    rv = (val < this.LowerValue);
                    break;
                case GatingFilterCriteria.IsGreaterThan:
                    rv = (val > this.LowerValue);
                    break;
                case GatingFilterCriteria.IsBetween:
                    rv = (val >= this.LowerValue && val <= this.UpperValue);
                    break;
                case GatingFilterCriteria.IsNotBetween:
                    rv = (val < this.LowerValue || val > this.UpperValue);
                    break;
            }

            return rv;
        }

        public GatingRule( )
        {

        }

        /// <summary>
        /// All fields are value types or strings, so a field-by-field copy gives an independent
        /// rule.
        /// </summary>
        public object Clone()
        {
            GatingRule g = new GatingRule()
            {
                MeasureName = this.MeasureName,
                Criteria = this.Criteria,
                LowerValue = this.LowerValue,
                UpperValue = this.UpperValue,
                timeFrame = this.timeFrame,
                CompoundOp = this.CompoundOp
            };
            return g;
        }
    }
}

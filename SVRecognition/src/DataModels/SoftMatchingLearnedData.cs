/*
 * Wraps the soft-matching learned-data base type so it can be built for an algType, copied from
 * another instance or from a parent template, or rebuilt through .NET serialization. The
 * serialization overrides pass everything straight to the base.
 */
using System.Runtime.Serialization;

namespace ValbeVio.SVRecognition.DataModels
{
    [System.Serializable]
    public class SoftMatchingLearnedData : SoftMatching_m.MultiTypeLearnedDataWrapper
    {
        /// <summary>
        /// Holds the algType this instance was built with, so the copy constructor can pass it on.
        /// It starts at 1 until a constructor overwrites it.
        /// </summary>
        private int algType = 1;

        public SoftMatchingLearnedData(int algType)
            : base(algType, false)
        {
            this.algType = algType;
            // The base has already been built with this algType and false. The learned data is
            // then reset for the same algType.
            ResetLearnedData(algType);
        }

        /// <summary>
        /// The copy passes the source's algType to the base and also keeps it in this instance's
        /// own algType field.
        /// </summary>
        public SoftMatchingLearnedData(SoftMatchingLearnedData copy)
            : base(copy, copy.algType)
        {
            this.algType = copy.algType;
        }

        public SoftMatchingLearnedData(SoftMatching_m.MultiTypeLearnedDataWrapper parentTemplate, int algType)
            : base(parentTemplate, algType)
        {
            this.algType = algType;
        }

        public SoftMatchingLearnedData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.SetObjectData(info, context);
        }
    }
}

/*
 * Computes rod widths and lengths for segmented objects once per instance and caches both arrays.
 * It exposes them through two operators that copy the values into a measurement buffer supplied by
 * the caller. The getters start the computation lazily, and the operators read through the
 * instance held by their arguments, not through this one.
 */
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.MeasurementOperations {
    public class RodLikeMeasurements : OperatorBound {

        #region fields
        /// <summary>
        /// Only Measure sets this, and nothing resets it, so the arguments passed to the first
        /// getter call decide the cached arrays for every later call.
        /// </summary>
        private bool hasMeasured = false;
        private int[] rodWidths = null;
        private float[] rodLengths = null;
        [OpGroup(
            Name = "Rod Like Measurements",
            Description = "Measurements for images that contain rod like shapes")]
        public string RodLikeGroup = "Rod Like Measurements";
        #endregion

        #region properties
        public bool HasMeaured {
            get {
                return hasMeasured;
            }
        }

        #region public methods
        public int[] GetRodWidths(MeasurementArguments args) {
            if (!HasMeaured)
                Measure(args);
            return rodWidths;
        }

        public float[] GetRodLengths(MeasurementArguments args) {
            if (!HasMeaured)
                Measure(args);
            return rodLengths;
        }
        #endregion
        #endregion

        #region private methods
        /// <summary>
        /// Fills both arrays in one call from the row-wise mask image and the object count, then
        /// marks the instance as measured.
        /// </summary>
        private void Measure(MeasurementArguments args) {
            FENDEVO.SVImageProcessor.Default.GetRodLikeMeasurements(
                args.MaskSVRowWiseImage,
                args.ObjectCount,
                out rodWidths,
                out rodLengths);
            hasMeasured = true;
        }
        #endregion

        #region operators
        [Operator("D6000493-F3B8-4A6C-897D-FBF1DBFC1467",
            Name = "Rod Like Width",
            Group = "Rod Like Measurements",
            Category="Confocal",
            Ignore = false,
            SupportOnly=true)]
        public void RodLikeWidth(
            MeasurementArguments args,
            double[] measurements) {
            // Copies measurements.Length values, so the width array must hold at least that many
            // entries; each int widens to double.
            int[] widths = args.RodLikeMeasurements.GetRodWidths(args);
            for (int i = 0; i < measurements.Length; i++) {
                measurements[i] = widths[i];
            }
        }

        [Operator("0C77C876-B715-426A-9ACC-A399695CD557",
            Name = "Rod Like Length",
            Group = "Rod Like Measurements",
            Category = "Confocal",
            Ignore = false,
            SupportOnly = true)]
        public void RodLikeLength(
            MeasurementArguments args,
            double[] measurements) {
            float[] lengths = args.RodLikeMeasurements.GetRodLengths(args);
            for (int i = 0; i < measurements.Length; i++) {
                measurements[i] = lengths[i];
            }
        }


        #endregion
    }
}

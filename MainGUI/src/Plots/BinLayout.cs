using System;
using System.Collections.Generic;
using System.Linq;

namespace ValbeVio.MainGUI.Plots {
    /// <summary>
    /// A class that is used to communicate bin layout data for the histogram.
    /// </summary>
    public class BinLayout {

        /// <summary>
        /// The set of valid number of bins.
        /// 
        /// A null value indicates that any number of bins is allowed.
        /// </summary>
        public SortedSet<int> valid;

        private int bins;

        /// <summary>
        /// The number of bins.
        /// </summary>
        public int numBins {
            get { return bins; }
            // Values below 2 are raised to 2 before snapping, so 0 or a negative count becomes 2
            // or the nearest allowed count to 2.
            set {
                
                // ensure there's at least 2 bins
                bins = Math.Max(value, 2);

                // set the value to the nearest value that we allow
                // if the set is defined and it's not contained in the set
                if (valid != null && !valid.Contains(bins)) {

                    // search for the closest one by keeping track of the smallest distance
                    int nearest = 13;
                    int minDist = int.MaxValue;
                    int dist;

                    // The set is walked in ascending order and only a strictly smaller distance
                    // replaces the best, so ties go to the lower count: with {10, 20}, 15 becomes
                    // 10.
                    foreach (int v in valid) {
                        dist = Math.Abs(bins - v);
                        if (dist < minDist) {
                            minDist = dist;
                            nearest = v;
                        }
                    }

                    // set the bins to the nearest value we found
                    bins = nearest;
                }
            }
        }

        public double min;
        public double max;

        public double minN;
        public double maxN;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public BinLayout () {
            valid = null;
            // The allowed set is null at this point, so 13 is kept unchanged.
            numBins = 13;
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            minN = double.PositiveInfinity;
            maxN = double.NegativeInfinity;
        }

        /// <summary>
        /// Constructor initializing the bin layout based upon the provided
        /// parameter inputs.
        /// </summary>
        /// <param name="min">The minimum value of the domain</param>
        /// <param name="max">The maximum value of the domain</param>
        /// <param name="minN">The minimum value of the domain that occures non-zero number of times</param>
        /// <param name="maxN">The maximum value of the domain that occurs non-zero number of times</param>
        /// <param name="numBins">The number of bins</param>
        /// <param name="valid">The valid set of bins</param>
        public BinLayout (double min, double max, double minN, double maxN, int numBins = 13, SortedSet<int> valid = null) {
            this.valid = valid;
            this.numBins = numBins;
            this.min = min;
            this.max = max;
            this.minN = minN;
            this.maxN = maxN;
        }

        /// <summary>
        /// Copy constructor that initializes this BinLayout based upon an existing object.
        /// </summary>
        /// <param name="other">The BinLayout to copy information from</param>
        public BinLayout (BinLayout other) {
            // The allowed set is copied so that later changes to it do not affect the source
            // layout.
            if (other.valid != null)
                this.valid = new SortedSet<int>(other.valid);
            // The field is copied directly so the count is not snapped again.
            this.bins = other.bins;
            this.min = other.min;
            this.max = other.max;
            this.minN = other.minN;
            this.maxN = other.maxN;
        }

        public void ClearRanges() {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            minN = double.PositiveInfinity;
            maxN = double.NegativeInfinity;
        }
    }


    /// <summary>
    /// A class that can be used by core code to determine bins to histograms, scatterplots,
    /// etc. and communicate that information to the UI.
    /// </summary>
    public class StaticBinLayoutCalculator : BinLayout, IBinLayoutCalculator {

        public StaticBinLayoutCalculator () : base() {
        }

        /// <summary>
        /// Sets minN and maxN to at least 1.
        /// </summary>
        public StaticBinLayoutCalculator (double min, double max) : base(min, max, Math.Max(min, 1), Math.Max(max, 1)) {
        }

        public StaticBinLayoutCalculator (double min, double max, double minN, double maxN) : base(min, max, minN, maxN) {
        }

        public StaticBinLayoutCalculator (BinLayout layout) : base(layout) {
        }

        /// <summary>
        /// The data argument is not read; the result copies this layout's ranges and allowed set
        /// and applies the requested count with snapping.
        /// </summary>
        public BinLayout CalculateBins (double[][] data, int bins) {
            BinLayout layout = new BinLayout(this);
            layout.numBins = bins;

            return layout;
        }
    }
}

/*
 * Holds one histogram's bins, value range, feature index and outlier counts in a struct whose
 * initialize method resets the range and bins.
 */
using System.Windows.Forms;

using SVCell.CyriRex.Recipes;

using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charts;

using DravoNia.Mining;
using DravoNia.Utility;


namespace SVCell.CyriRex.Views
{
    struct FeatureHistogram
    {
        public double maxValue;
        public double minValue;
        public int featureIndex;
        public double[] hist;
        public double numPositiveOutliers;
        public double numNegativeOutliers;
        /// <summary>
        /// Sets the range to 0..1, sets featureIndex to -1 and allocates zeroed bins of the given
        /// size; the outlier counts stay as they were, and the result is always true.
        /// </summary>
        public bool initialize(int arraySize)
        {
            maxValue = 1;
            minValue = 0;
            featureIndex = -1;
            hist = new double[arraySize];

            return true;
        }
    }
}

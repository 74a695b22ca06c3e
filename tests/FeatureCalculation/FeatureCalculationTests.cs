/*
 * Checks the one-dimensional average and morphology filters and the cell feature manager's log and
 * time-series features against small hand-worked inputs; the private log calculation is reached
 * through reflection.
 */
using System;
using System.Reflection;
using Xunit;
using DravoNia.Measurement.FeatureCalculation;

namespace ValbeVio.Tests.FeatureCalculation
{
    public class FeatureCalculationTests
    {
        static readonly float[] Profile = { 0, 0, 9, 0, 0, 5, 5, 5, 0, 0 };

        [Fact]
        public void AverageFilterShrinksItsWindowAtTheBorders()
        {
            // With a window of 3 the first output averages only (3 + 6) / 2 = 4.5 and the last (12
            // + 15) / 2 = 13.5, while inner ones take three samples, e.g. (3 + 6 + 9) / 3 = 6.
            float[] avg = SV1DImageProcessor.AverageFilter1D(new float[] { 3, 6, 9, 12, 15 }, 3);
            Assert.Equal(new float[] { 4.5f, 6, 9, 12, 13.5f }, avg);
        }

        [Fact]
        public void AverageFilterWithAnEvenKernelAveragesTheOddWindowAroundEachSample()
        {
            float[] avg = SV1DImageProcessor.AverageFilter1D(new float[] { 3, 6, 9, 12, 15 }, 2);
            Assert.Equal(new float[] { 4.5f, 6, 9, 12, 13.5f }, avg);
        }

        [Fact]
        public void ErodeTakesTheWindowMinimumOpenRemovesANarrowPeakAndCloseFillsADip()
        {
            // Only index 6 has a window (5, 5, 5) free of zeros, so the erosion keeps 5 there and
            // 0 everywhere else.
            Assert.Equal(new float[] { 0, 0, 0, 0, 0, 0, 5, 0, 0, 0 }, SV1DImageProcessor.Morph_Erode1D(Profile, 3));
            // erosion then dilation: the one-sample peak goes, the three-sample plateau stays
            Assert.Equal(new float[] { 0, 0, 0, 0, 0, 5, 5, 5, 0, 0 }, SV1DImageProcessor.Morph_Open1D(Profile, 3));
            // dilation then erosion: the two-sample dip between the peak and the plateau is filled
            Assert.Equal(new float[] { 0, 0, 9, 5, 5, 5, 5, 5, 0, 0 }, SV1DImageProcessor.Morph_Close1D(Profile, 3));
        }

        [Fact]
        public void FiltersRefuseAKernelLongerThanTheInput()
        {
            // Both inputs have two samples against a kernel of 3, so null is expected in place of
            // a filtered array.
            Assert.Null(SV1DImageProcessor.AverageFilter1D(new float[] { 1, 2 }, 3));
            Assert.Null(SV1DImageProcessor.Morph_Open1D(new float[] { 1, 2 }, 3));
        }

        [Fact]
        public void LogColumnTakesTheNaturalLogarithmOfItsFirstMeasure()
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var mgr = new SVCellFeatureMgr(1, 1, new[] { "Cell" });
            ((double[,,])typeof(SVCellFeatureMgr).GetField("basicFeatures", Private).GetValue(mgr))[1, 0, 1] = Math.E * Math.E;
            var setup = new SVCellFeatureMgr.SVCellFeatSetup { maskType1FeatIdx = 1, maskType2FeatIdx = 1, operationType = SVCellFeatureMgr.OperationType_e.LOG };
            // The value written into the private basicFeatures array is e squared, so the LOG
            // operation should give ln(e^2) = 2 to 12 decimal places.
            Assert.Equal(2.0, (double)typeof(SVCellFeatureMgr).GetMethod("GetCalculatedDerivedFeature", Private).Invoke(mgr, new object[] { 1, setup }), 12);
        }

        [Fact]
        public void TimeSeriesBasicFeaturesOfAKnownProfile()
        {
            double[] series = { 100, 2, 4, 6, 8, 100 };
            // Indices 1 to 4 select 2, 4, 6 and 8 and leave out the 100s at both ends: max 8, min
            // 2, mean 20 / 4 = 5, contrast 8 - 2 = 6.
            SVCellFeatureMgr.CalculateTimeSeriesBasicFeautures(series, 1, 4, out double max, out double min, out double mean, out double contrast);
            Assert.Equal(8, max);
            Assert.Equal(2, min);
            Assert.Equal(5, mean);
            Assert.Equal(6, contrast);
        }

        [Fact]
        public void TimeSeriesBasicFeaturesOfASinglePointRangeAreThatPoint()
        {
            // A range from index 2 to 2 holds only the value 4, so max, min and mean are 4 and the
            // contrast is 0.
            SVCellFeatureMgr.CalculateTimeSeriesBasicFeautures(new double[] { 100, 2, 4, 6 }, 2, 2, out double max, out double min, out double mean, out double contrast);
            Assert.Equal(new[] { 4.0, 4.0, 4.0, 0.0 }, new[] { max, min, mean, contrast });
        }
    }
}

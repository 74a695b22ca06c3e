/*
 * Runs the pixel-level image processors on tiny hand-built images and compares each result with
 * numbers worked out by hand. Covered are clipped arithmetic, thresholding, 2D and 3D labelling,
 * morphology, histograms, stack projection, input checks, copies taken from a stack, and the ROI
 * and ellipse shapes. The Image helper derives each image's height from its pixel count.
 */
using System;
using System.Drawing;
using System.Linq;
using FENDEVO;
using Xunit;

namespace ValbeVio.Tests.Fendevo
{
    public class ImageProcessorTests
    {
        static SVImage Image(int width, params byte[] pixels)
        {
            // The height is the integer quotient pixels.Length / width, e.g. 15 pixels at width 5
            // give 3 rows.
            return new SVImage(pixels, width, pixels.Length / width);
        }

        [Fact]
        public void SubtractClipsAtZeroAndAddClipsAtTheTop()
        {
            SVImage a = Image(3, 10, 200, 50), b = Image(3, 20, 100, 50), output = new SVImage();
            // XMinY_0 clips negative differences to zero: 10 - 20 gives 0, 200 - 100 gives 100 and
            // 50 - 50 gives 0.
            SVImageProcessor.Default.Subtract(a, b, output, ArithmeticScheme.XMinY_0);
            Assert.Equal(new byte[] { 0, 100, 0 }, output.GetData());
            // The same output image is reused; addition saturates, so 200 + 100 becomes 255.
            SVImageProcessor.Default.Add(a, b, output);
            Assert.Equal(new byte[] { 30, 255, 100 }, output.GetData());
        }

        [Fact]
        public void LowerThresholdKeepsPixelsBelowTheThreshold()
        {
            SVImage output = new SVImage(3, 1, 8);
            // Only 5 lies below the threshold 10; the pixel equal to 10 is expected to be 0, so
            // the comparison is strict.
            SVImageProcessor.Default.LowerThreshold(Image(3, 5, 10, 20), 10, output);
            Assert.Equal(new byte[] { 255, 0, 0 }, output.GetData());
        }

        [Fact]
        public void CCLabelCountsObjectsAndTheirAreas()
        {
            SVImage mask = Image(5,
                1, 1, 0, 0, 0,
                1, 0, 0, 1, 1,
                0, 0, 0, 1, 1);
            SVImage labels = new SVImage();
            SVConnComponentsResult result = new SVConnComponentsResult();
            // Even with 8-connectivity the top-left group of three pixels and the 2-by-2 block
            // stay apart, their nearest pixels being two columns apart; CCArea holds 0 for the
            // background, then 3 and 4.
            SVImageProcessor.Default.CCLabel(8, mask, labels, result);
            Assert.Equal(2, result.NumCC);
            Assert.Equal(new uint[] { 0, 3, 4 }, result.CCArea);
            Assert.Equal(2, labels.GetPixel(4, 2));
        }

        [Fact]
        public void Displaying3DComponentsKeepsThem()
        {
            SVImageStack stack = new SVImageStack(2), labels = new SVImageStack(2);
            stack.SetImage(Image(2, 255, 255), 0);
            stack.SetImage(Image(2, 0, 255), 1);
            SVConnComponentsResult3D result = new SVConnComponentsResult3D();
            // The three foreground voxels, both pixels of plane 0 and the second of plane 1, touch
            // face to face, so 6-connectivity yields one component of volume 3.
            SVImageProcessor.Default.Labeling3D(stack, labels, 6, 0f, 0f, result, false, false, 999, 0, int.MaxValue, true);
            // The check after display() expects the component volumes still to be there.
            result.display();
            Assert.Equal(new[] { 0, 3 }, result.CCVolume);
        }

        [Fact]
        public void DilationGrowsAPixelAndErosionShrinksItBack()
        {
            SVRowWiseImage input = new SVRowWiseImage(5, 5, 8), grown = new SVRowWiseImage(), shrunk = new SVRowWiseImage();
            input.SetPixel(2, 2, 255);
            // A 3-wide dilation turns the single pixel at (2, 2) into a 3-by-3 block of 9 pixels,
            // and the matching erosion shrinks it back to that one pixel.
            SVRowWiseImageProcessor.Default.Dilate(input, 3, grown);
            SVRowWiseImageProcessor.Default.Erode(grown, 3, shrunk);
            SVImage count = new SVImage(grown.GetData(), 5, 5);
            Assert.Equal(9, count.GetCount());
            Assert.Equal(input.GetData(), shrunk.GetData());
        }

        [Fact]
        public void HistogramCountsValuesAndGivesMeanAndRange()
        {
            SVHistogram histogram = new SVHistogram();
            // Bins run from 0 to 5, so the values 1, 3, 3 and 5 fill bins 1, 3 (twice) and 5; the
            // mean is 12 / 4 = 3.
            SVImageProcessor.Default.Histogram(Image(4, 1, 3, 3, 5), histogram, 0, 5, 0f, 1f);
            Assert.Equal(new uint[] { 0, 1, 0, 2, 0, 1 }, histogram.GetCounts());
            Assert.Equal(3f, histogram.Mean);
            Assert.Equal(1f, histogram.Minimum);
            Assert.Equal(5f, histogram.Maximum);
        }

        [Fact]
        public void MaximumProjectionOfAStackTakesThePixelMaximum()
        {
            SVRowWiseImageStack stack = new SVRowWiseImageStack();
            stack.Allocate(2, 1, 8, 2);
            stack.GetRowWiseImage(0).SetData(new byte[] { 1, 9 });
            stack.GetRowWiseImage(1).SetData(new byte[] { 7, 2 });
            SVRowWiseImage output = new SVRowWiseImage();
            // Pixel by pixel, the larger of 1 and 7 and of 9 and 2 gives 7, 9.
            Assert.True(SV3DProjection.Projection(stack, SV3DProjection.SV3DProjectionFunction.Max, output));
            Assert.Equal(new byte[] { 7, 9 }, output.GetData());
        }

        [Fact]
        public void MissingInputDataIsRejected()
        {
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.CheckInput((SVImage)null));
            // An image created without data counts as missing input, as a null image does.
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.Dilate(new SVImage(), 3, new SVImage()));
        }

        // A polygon drawn into no image is refused, not drawn into an image the caller never gets.
        [Fact]
        public void DrawingAPolygonIntoNoImageIsRefused()
        {
            SVPolygon polygon = new SVPolygon(new[] { new PointF(1, 1), new PointF(4, 1), new PointF(4, 4) });
            Assert.Throws<ArgumentNullException>(() => SVRowWiseImageProcessor.Default.DrawPolygon(polygon, null, true, true, 255));
            Assert.Throws<ArgumentNullException>(() => SVImageProcessor.Default.DrawPolygon(polygon, null));
        }

        [Fact]
        public void InputsOfDifferentSizesAreRejected()
        {
            Assert.Throws<ArgumentException>(() => SVImageProcessor.Default.Add(Image(2, 1, 2), Image(3, 1, 2, 3), new SVImage()));
        }

        [Fact]
        public void CopyIntoAStackImageLeavesTheStackUntouched()
        {
            SVRowWiseImageStack stack = new SVRowWiseImageStack();
            stack.Allocate(2, 1, 8, 1);
            stack.GetRowWiseImage(0).SetData(new byte[] { 1, 2 });
            // The image returned for plane 0 is expected to be independent of the stack: resizing
            // it with SetFrom and disposing it leave the stack's pixels 1, 2 unchanged.
            SVRowWiseImage copy = stack.GetRowWiseImage(0);
            copy.SetFrom(new SVRowWiseImage(new byte[] { 7, 8, 9 }, 3, 1));
            Assert.Equal(new byte[] { 1, 2 }, stack.GetRowWiseImage(0).GetData());
            Assert.Equal(new byte[] { 7, 8, 9 }, copy.GetData());
            copy.Dispose();
            Assert.Equal(new byte[] { 1, 2 }, stack.GetRowWiseImage(0).GetData());
        }

        [Fact]
        public void RectangularQuadReadsBackAsItsRoi()
        {
            SVQuad quad = new SVQuad();
            quad.AsROI = new SVRoi(2, 3, 10, 8);
            SVRoi roi = quad.AsROI;
            Assert.NotNull(roi);
            Assert.Equal(new[] { 2, 3, 10, 8 }, new[] { roi.X0, roi.Y0, roi.X1, roi.Y1 });
        }

        [Fact]
        public void EllipseOutlineReachesItsSemiAxes()
        {
            SVEllipse ellipse = new SVEllipse();
            // The expected outline reaches x 20 + 10 = 30 and y 30 + 4 = 34; the y check allows
            // one decimal place against three for x.
            ellipse.SetParameters(20, 30, 10, 4, 0);
            PointF[] points = ellipse.Points;
            Assert.Equal(30f, points.Max(p => p.X), 3);
            Assert.Equal(34f, points.Max(p => p.Y), 1);
        }
    }
}

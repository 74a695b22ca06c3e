/*
 * Trains two learners on tiny hand-made data and checks the labels they give to inputs they have
 * not seen. The sample classifier gets feature vectors grouped into named classes, and the pixel
 * segmenter gets polygon regions drawn on a synthetic image. Both follow the same order: add the
 * classes, supply the training data, call Train, then classify or apply. A second test checks that
 * training with a single class throws and leaves the classifier untrained.
 */
using System;
using System.Drawing;
using DRAREMEX.ClassifierToolWrapper;
using DRAREMEX.PixelClassifierWrapper;
using FENDEVO;
using Xunit;
using PixelClass = DRAREMEX.PixelClassifierWrapper.Class;
using SampleClass = DRAREMEX.ClassifierToolWrapper.Class;

namespace ValbeVio.Tests.Draremex
{
    public class ClassifierTests
    {
        [Fact]
        public void ClassifierTrainedOnTwoSeparatedClassesClassifiesNewSamples()
        {
            SampleClass small = new SampleClass("small"), large = new SampleClass("large");
            // The two groups are far apart in the first component (10–12 against 500–520), so any
            // working classifier should separate them. The first Data argument is the number that
            // Classify is later expected to return for that group.
            small.AddData(new[] { new Data(0, new double[] { 10, 1 }), new Data(0, new double[] { 12, 2 }) });
            large.AddData(new[] { new Data(1, new double[] { 500, 9 }), new Data(1, new double[] { 520, 8 }) });
            Classifier classifier = new Classifier();
            classifier.AddClass(small);
            classifier.AddClass(large);
            classifier.Train();

            Assert.True(classifier.IsTrained);
            // 480 lies close to the large group's 500–520 and gives 1. 15 lies close to the small
            // group's 10–12 and gives 0.
            Assert.Equal(1, classifier.Classify(new Data(new double[] { 480, 7 })));
            Assert.Equal(0, classifier.Classify(new Data(new double[] { 15, 2 })));
        }

        [Fact]
        public void TrainingWithOneClassFailsAndLeavesTheClassifierUntrained()
        {
            SampleClass only = new SampleClass("only", new[] { new Data(0, new double[] { 1 }) });
            Classifier classifier = new Classifier();
            classifier.AddClass(only);
            // A single class gives nothing to separate, so Train is expected to throw; any
            // exception type passes.
            Assert.ThrowsAny<Exception>(() => classifier.Train());
            // A failed Train must not leave IsTrained set.
            Assert.False(classifier.IsTrained);
        }

        [Fact]
        public void SegmenterTaughtTwoRegionsSegmentsAnImage()
        {
            // Dark left half, bright right half.
            byte[] pixels = new byte[8 * 4];
            // With a width of 8, i % 8 is the column. Columns 0–3 get 20 and columns 4–7 get 200;
            // for example, i = 13 is column 5, so it gets 200.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i % 8 < 4 ? 20 : 200);
            SVImage image = new SVImage(pixels, 8, 4);

            Segmenter segmenter = new Segmenter();
            segmenter.AddFeatureType(FeatureTypes.Intensity);
            PixelClass dark = new PixelClass("dark"), bright = new PixelClass("bright");
            segmenter.AddClass(dark);
            segmenter.AddClass(bright);
            // The dark region covers columns 0–1 over all four rows, inside the dark half. The
            // bright region at 55 covers columns 6–7, inside the bright half.
            dark.AddRegion(new SVPolygon(new[] { new PointF(0, 0), new PointF(1, 0), new PointF(1, 3), new PointF(0, 3) }) { IsClosed = true }, 0);
            bright.AddRegion(new SVPolygon(new[] { new PointF(6, 0), new PointF(7, 0), new PointF(7, 3), new PointF(6, 3) }) { IsClosed = true }, 0);
            // The features must be computed on the image before Train, because training reads them
            // for the regions.
            segmenter.ComputeFeatures(image, 0);
            segmenter.Train();

            SVImage result = new SVImage();
            segmenter.Apply(new[] { image }, result);
            // The labels in the result follow the order the classes were added, starting at 1.
            // Column 2 is dark, so it gets 1; column 5 is bright, so it gets 2.
            Assert.Equal(1, result.GetPixel(2, 1));
            Assert.Equal(2, result.GetPixel(5, 2));
        }
    }
}

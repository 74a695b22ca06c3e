using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Utility;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.SVRecognition.TemplateMatching;
using Xunit;
using Image = DravoNia.Imaging.Image;
using SoftMatchingRegionType = ValbeVio.SVRecognition.DataModels.SoftMatchingRegionType;

namespace ValbeVio.Tests.SVRecognition
{
    /// <summary>SVRecognition's jobs on small images made here: an operator, soft-matching teaching, template matching.</summary>
    public class RecognitionTests
    {
        static Image Plane(Field field, int w, byte[] pixels)
        {
            var img = new Image(field, w, pixels.Length / w, 1, 1, 8);
            img.SetPixels(0, 0, pixels);
            return img;
        }

        /// <summary>Left half dark (20), right half bright (200), 8 x 8.</summary>
        static byte[] Halves() => Enumerable.Range(0, 64).Select(i => (byte)(i % 8 < 4 ? 20 : 200)).ToArray();

        static SoftMatchingTeachingRegion Square(float x0, float y0, float x1, float y1, SoftMatchingRegionType type) =>
            new SoftMatchingTeachingRegion
            {
                Points = new[] { new PointF(x0, y0), new PointF(x1, y0), new PointF(x1, y1), new PointF(x0, y1) },
                IsClosed = true,
                RegionType = type
            };

        [Fact]
        public void FilterObjectsBySizeOperatorDropsSmallObjects()
        {
            // a single pixel object and a 2 x 2 object
            Image mask = Plane(null, 4, new byte[] { 255, 0, 0, 0, 0, 0, 255, 255, 0, 0, 255, 255 });
            Image output = Plane(null, 4, new byte[12]);
            IOperator op = RemotingProxyOperator.ExtractOp(new Guid("13EECCFF-0E73-4012-B991-23E3037509BB"), typeof(SVRecognitionOps));
            object[] args = { mask, 2, 10, output };
            using (var mm = new TransientModelManager(new TransientResourceManager()))
                mm.Invoke(op, args);
            output = (Image)args[3];
            output.ClearCachedSVImage();
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 255, 255, 0, 0, 255, 255 }, output.GetPixels(0, 0));
        }

        [Fact]
        public void TaughtSegmentationRecipeGivesConfidenceOnTheWantedSide()
        {
            var field = new Field { Name = "sample", BasePrecision = 8 };
            Image image = Plane(field, 8, Halves());
            field.AddChannel(image);
            var set = new SoftMatchingRegionSet();
            set.Add(Square(5, 1, 7, 6, SoftMatchingRegionType.Want));
            set.Add(Square(0, 1, 2, 6, SoftMatchingRegionType.DontWant));
            set.Add(Square(0, 7, 2, 7.9f, SoftMatchingRegionType.Background));
            var sample = new SoftMatchingTeachingSample(field);
            sample.AddSet(set);
            var recipe = new SegmentationRecipe();
            recipe.AddSample(sample);

            recipe.LearnedData = SoftMatching.CreateSegmentationTraining(recipe, new DummyJobController());
            byte[] conf = SoftMatching.CreateConfidenceImage(image, recipe).GetPixels(0, 0);

            Assert.True(conf[3 * 8 + 6] > 200, "bright side");
            Assert.True(conf[3 * 8 + 1] < 55, "dark side");
        }

        [Fact]
        public void SegmentationOfAFieldWithoutTheInputChannelFails()
        {
            var recipe = new SegmentationRecipe { InputChannelIndex = 1 };
            var field = new Field { Name = "one channel", BasePrecision = 8 };
            field.AddChannel(Plane(field, 8, Halves()));
            Assert.False(SoftMatching.ApplySegmentationRecipe(new[] { field }, recipe, ZTRange.Infinite, new DummyJobController()));
        }

        [Fact]
        public void TemplateMatchingMarksTheTaughtPattern()
        {
            // a bright cross at (1..3, 1..3) is taught; the same cross at (5..7, 4..6) is found
            byte[] px = new byte[8 * 8];
            foreach (var (x, y) in new[] { (2, 1), (1, 2), (2, 2), (3, 2), (2, 3), (6, 4), (5, 5), (6, 5), (7, 5), (6, 6) })
                px[y * 8 + x] = 250;
            var field = new Field { Name = "crosses", BasePrecision = 8 };
            Image image = Plane(field, 8, px);
            field.AddChannel(image);
            var recipe = new TemplateMatchingRecipe { TeachingImage = image, MinScore = 0.9f, MaxNumberOfResults = 2 };
            recipe.SetRectangle(new Rectangle(1, 1, 3, 3));

            Assert.True(SVTemplateMatching.TeachTemplatematchingRecipe(recipe));
            SVTemplateMatching.ApplyRecipe(recipe, new[] { field }, new DummyJobController());

            byte[] mask = ImagingUtility.GetMask(field, 0, 0).GetPixels(0, 0);
            Assert.NotEqual(0, mask[5 * 8 + 6]);
            Assert.NotEqual(0, mask[2 * 8 + 2]);
            Assert.Equal(0, mask[7 * 8 + 0]);
        }

        [Fact]
        public void MultiTypeRecipeRefusesUnknownSavedEntries()
        {
            var info = new SerializationInfo(typeof(MultiTypeSoftMatchingSegRecipe), new FormatterConverter());
            info.AddValue("algType", 1);
            info.AddValue("somethingElse", 3);
            var ex = Assert.Throws<Exception>(() => new MultiTypeSoftMatchingSegRecipe().SetObjectData(info, new StreamingContext()));
            Assert.Equal("Unknown parameter serialized.", ex.Message);
        }
    }
}

/*
 * Runs image operators end to end on tiny byte images and compares the output with values worked
 * out by hand. Each test builds its inputs with Plane and passes them to Run, along with the
 * operator's GUID and the type that hosts it. Run takes the operator from that type with
 * RemotingProxyOperator.ExtractOp, invokes it through a short-lived TransientModelManager, and
 * reads the result back from the argument array. The argument order in each call is the operator's
 * own, so the output index changes from test to test.
 */
using System;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using FENDEVO;
using Xunit;

namespace ValbeVio.Tests.Processors
{
    /// <summary>Operators run as the program runs them: extracted by ID and invoked through a model manager.</summary>
    public class OperatorTests
    {
        /// <summary>
        /// Makes a field-less, one-plane image w pixels wide. The height is pixels.Length / w, so 9
        /// pixels at width 3 give a 3x3 plane; the pixel count has to be a whole multiple of w.
        /// </summary>
        static Image Plane(int w, params byte[] pixels)
        {
            var img = new Image(null, w, pixels.Length / w, 1, 1, 8);
            img.SetPixels(0, 0, pixels);
            return img;
        }

        /// <summary>Invokes the operator with the given arguments; the output (a ref Image) comes back at outputIndex.</summary>
        static Image Run(Type bindings, string id, int outputIndex, params object[] args)
        {
            IOperator op = RemotingProxyOperator.ExtractOp(new Guid(id), bindings);
            // The model manager is disposed as soon as the call returns, so the result has to be
            // in args by the end of the using block.
            using (var mm = new TransientModelManager(new TransientResourceManager()))
                mm.Invoke(op, args);
            // The result is read from the args slot, not from the Image the caller passed in.
            var output = (Image)args[outputIndex];
            // Called before any pixels are read, and again after every invocation in these tests,
            // so Pixels sees what the operator left.
            output.ClearCachedSVImage();
            return output;
        }

        /// <summary>
        /// Reads plane 0, the only plane the 2D tests build.
        /// </summary>
        static byte[] Pixels(Image img) => img.GetPixels(0, 0);

        [Fact]
        public void SubtractClipsAtZero()
        {
            Image a = Plane(3, 10, 200, 50), b = Plane(3, 20, 100, 50);
            // Clip saturates at zero: 10 - 20 gives 0 instead of wrapping to 246, 200 - 100 stays
            // 100, and 50 - 50 is 0.
            Image output = Run(typeof(FendevoRowWiseProcessor), "b0d0fc00-43b1-11db-b803-001111211d25", 2, a, b, Plane(3, 0, 0, 0), ArithmeticScheme.Clip);
            Assert.Equal(new byte[] { 0, 100, 0 }, Pixels(output));
        }

        [Fact]
        public void BetweenThresholdsMarksTheBand()
        {
            // The band [10, 20] includes both ends: 10 and 20 become 255, while 5 and 30 fall
            // outside and become 0.
            Image output = Run(typeof(FendevoRowWiseProcessor), "afa489f0-43b1-11db-a308-001111211d25", 3, Plane(4, 5, 10, 20, 30), 10, 20, Plane(4, 0, 0, 0, 0));
            Assert.Equal(new byte[] { 0, 255, 255, 0 }, Pixels(output));
        }

        [Fact]
        public void Dilate3x3GrowsAPixel()
        {
            // A single 255 sits in the centre of a 3x3 plane. A 3x3 dilation reaches all nine
            // pixels from the centre, so every pixel ends at 255.
            Image input = Plane(3, 0, 0, 0, 0, 255, 0, 0, 0, 0);
            Image output = Run(typeof(FendevoRowWiseProcessor), "b8c767f0-43b1-11db-840d-001111211d25", 1, input, Plane(3, new byte[9]));
            Assert.All(Pixels(output), p => Assert.Equal(255, p));
        }

        [Fact]
        public void Labeling4NumbersSeparateObjects()
        {
            // The mask is 4x2 with two vertical pairs in columns 0 and 3. The zero columns between
            // them keep the pairs apart. Each pair should share one label, the two labels should
            // differ, and the background should stay 0; the actual label values are not checked.
            Image mask = Plane(4, 255, 0, 0, 255, 255, 0, 0, 255);
            Image output = Run(typeof(FendevoRowWiseProcessor), "a91acd5e-43b1-11db-aa09-001111211d25", 1, mask, Plane(4, new byte[8]), false);
            byte[] p = Pixels(output);
            Assert.Equal(p[0], p[4]);
            Assert.Equal(p[3], p[7]);
            Assert.NotEqual(p[0], p[3]);
            Assert.Equal(0, p[1]);
        }

        [Fact]
        public void PropagateZoiLabelsFillsTheBackgroundWithTheNearestLabel()
        {
            // Seeds 10 and 200 sit at the two ends with two background pixels between them. Each
            // background pixel takes the nearer seed's label, giving 10, 10, 200, 200.
            Image output = Run(typeof(FendevoRowWiseProcessor), "474EDDA0-27E9-46cf-B230-D3B86D0D68DA", 1, Plane(4, 10, 0, 0, 200), Plane(4, new byte[4]), false);
            Assert.Equal(new byte[] { 10, 10, 200, 200 }, Pixels(output));
        }

        [Fact]
        public void XYResolutionInMicronsConvertsFromTheFieldsUnit()
        {
            // Each call makes a new field with a base resolution of 0.5 in the given unit, runs
            // the operator on a 1x1 image of that field, and returns the float the operator writes
            // into args[1].
            Func<DistanceUnit, float> microns = unit => {
                var field = new Field();
                field.SetBaseRes(unit, 0.5, 0.5);
                var args = new object[] { new Image(field, 1, 1, 1, 1, 8), 0f };
                using (var mm = new TransientModelManager(new TransientResourceManager()))
                    mm.Invoke(RemotingProxyOperator.ExtractOp(new Guid("AE122062-9D07-4E79-8E12-81CA590ECF2D"), typeof(FendevoRowWiseProcessor)), args);
                return (float)args[1];
            };
            Assert.Equal(0.5f, microns(DistanceUnit.Micron));
            // 0.5 micron stays 0.5, while 0.5 millimetre is 0.5 x 1000 = 500 microns.
            Assert.Equal(500f, microns(DistanceUnit.MilliMeter));
        }

        [Fact]
        public void MeanFilterAveragesTheNeighbourhood()
        {
            Image input = Plane(3, 0, 0, 0, 0, 90, 0, 0, 0, 0);
            Image output = Run(typeof(FendevoRowWiseProcessor), "7f9b805c-8281-4e6a-8295-6a5068f5d59c", 3, input, 1, 1, Plane(3, new byte[9]));
            // A 3x3 neighbourhood around the centre holds one 90 and eight zeros, so the mean is
            // 90 / 9 = 10. Only the centre pixel is checked, so edge handling is not tested.
            Assert.Equal(10, Pixels(output)[4]);
        }

        [Fact]
        public void SetRoiKeepsTheInputOutsideTheRegion()
        {
            Image input = Plane(3, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            // The SVRoi covers only the centre pixel, which comes out as 0; the eight other pixels
            // keep their input values. This operator is hosted on FendevoProcessor, not on the
            // row-wise type.
            Image output = Run(typeof(FendevoProcessor), "a8c50c40-43b1-11db-9505-001111211d25", 1, input, Plane(3, new byte[9]), new SVRoi(1, 1, 1, 1), 0);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 6, 7, 8, 9 }, Pixels(output));
        }

        [Fact]
        public void ScaleUsesTheChosenInterpolation()
        {
            // A 2x1 plane scaled to four pixels. Under linear interpolation the second pixel lies
            // strictly between 0 and 200; copying from the nearest neighbour could only give 0 or
            // 200.
            Image output = Run(typeof(FendevoRowWiseProcessor), "A91F47C6-A38B-4173-BA8F-59C8FCFBE451", 4, Plane(2, 0, 200), 2f, 1f, InterpolationType.Linear, Plane(2, 0, 0));
            byte[] p = Pixels(output);
            Assert.Equal(4, p.Length);
            Assert.InRange(p[1], 1, 199);
        }

        [Fact]
        public void Labeling3DJoinsDiagonalVoxelsOnlyWhenAsked()
        {
            // Two voxels that touch only at a corner: (0, 0) of plane 0 and (1, 1) of plane 1.
            Func<bool, Image> label = useDiagonal => {
                var stack = new Image(null, 2, 2, 2, 1, 8);
                stack.SetPixels(0, 0, new byte[] { 255, 0, 0, 0 });
                stack.SetPixels(1, 0, new byte[] { 0, 0, 0, 255 });
                // useDiagonal is the third argument. All the other arguments are the same for both
                // runs, so the runs differ only in diagonal connectivity.
                return Run(typeof(Sv3D), "64777816-71F5-405C-8352-AEFBD7FAF9A3", 1, stack, new Image(null, 2, 2, 2, 1, 8), useDiagonal, false, false, 0, int.MaxValue);
            };
            Image apart = label(false), joined = label(true);
            // Index 3 of plane 1 is (1, 1) in a plane two pixels wide.
            Assert.NotEqual(apart.GetPixels(0, 0)[0], apart.GetPixels(1, 0)[3]);
            Assert.Equal(joined.GetPixels(0, 0)[0], joined.GetPixels(1, 0)[3]);
        }

        [Fact]
        public void HSEDFProjectionTakesTheSharpestPlane()
        {
            // A 6x6 checkerboard around 100 whose contrast is 10, 30, 60, 20, 5 in planes 0-4: plane 2 is the sharpest.
            int[] amplitude = { 10, 30, 60, 20, 5 };
            var stack = new Image(null, 6, 6, 5, 1, 8);
            for (int z = 0; z < 5; z++) {
                var px = new byte[36];
                // (i % 6 + i / 6) % 2 is the parity of column plus row, so neighbouring pixels
                // alternate between 100 + a and 100 - a. With a at most 60, every value stays in
                // the byte range 40 to 160.
                for (int i = 0; i < 36; i++) px[i] = (byte)(100 + ((i % 6 + i / 6) % 2 == 0 ? amplitude[z] : -amplitude[z]));
                stack.SetPixels(z, 0, px);
            }
            Image output = Run(typeof(Sv3D), "6F6B5676-81BC-47E3-B632-F300503C0A42", 3, stack, 5, 5, new Image(null, 6, 6, 1, 1, 8));
            // Every output pixel must equal plane 2, the plane with the highest contrast.
            Assert.Equal(stack.GetPixels(2, 0), Pixels(output));
        }
    }
}

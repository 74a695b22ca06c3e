/*
 * Each test drives one native-backed algorithm wrapper on small hand-built byte masks and checks
 * counts, positions and measurements computed by hand from those masks. It covers frame-by-frame
 * motility tracking, bouton extraction, 2D spine detection, z-correction, saving and cloning of
 * parameter wrappers, error handling and the release of native blocks. The private helpers build
 * the inputs. Stack packs byte arrays into an 8-bit image stack, Square paints 2×2 objects into
 * 20×20 frames, and Bytes reads raw native memory for comparison. Wrappers that own native
 * resources are held in using blocks, so each one is disposed within its test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using AlgNeuron_m;
using AlgSegmentation_m;
using FENDEVO;
using MotilityTracking_m;
using SoftTracking_m;
using Xunit;

namespace ValbeVio.Tests.SoftTracking
{
    public class SoftTrackingTests
    {
        // Three frames: A moves 3 px right per frame, B stays, C appears in the last frame far from both.
        [Fact]
        public void TrackingLinksObjectsOfConsecutiveFrames()
        {
            // A moves 3 px per frame, inside the search range of 5, so it is linked across frames.
            // C is more than 5 px from every object of the frame before it, so it starts a track
            // of its own.
            MotilityTrackingParamsWrapper p = new MotilityTrackingParamsWrapper { minObjectSize = 1, maxSearchRange = 5 };
            using (MotilityTrackingDataWrapper data = new MotilityTrackingDataWrapper())
            {
                for (int t = 0; t < 3; t++)
                {
                    byte[] pixels = new byte[20 * 20];
                    // A's 2×2 square starts at x 2, 5 and 8, so its centre x is 2.5, 5.5 and 8.5.
                    Square(pixels, 2 + 3 * t, 2);
                    Square(pixels, 12, 12);
                    if (t == 2) Square(pixels, 2, 16);
                    using (SVImage mask = new SVImage(pixels, 20, 20)) Assert.True(data.TrackFrame(t, mask, p));
                }

                MotilityTrajectory[] tracks = data.Trajectories;
                // There are three tracks: A, B and C, in the index order the assertions below use.
                Assert.Equal(3, tracks.Length);
                MotilityTrajectory a = tracks[0];
                Assert.Equal(0, a.StartFrame);
                Assert.Equal(2, a.EndFrame);
                Assert.Equal(3, a.FrameCount);
                Assert.Equal(new[] { 2.5, 5.5, 8.5 }, Enumerable.Range(0, 3).Select(i => a[i].XLoc));
                // The test computes the measurements before reading LinearDistance.
                a.calculateTrajectoryMeasurement();
                // Start to end is 8.5 − 2.5 = 6 px, with y unchanged.
                Assert.Equal(6.0, a.LinearDistance, 6);
                // B's square stays at x 12–13, so its centre in frame 2 is 12.5.
                Assert.Equal(12.5, tracks[1][2].XLoc);
                Assert.Equal(2, tracks[2].StartFrame);
                Assert.Equal(1, tracks[2].FrameCount);
            }
        }

        // Boutons are the junction pieces; each carries the active zones inside it.
        [Fact]
        public void BoutonExtractionGroupsActiveZones()
        {
            byte[] junction = new byte[100], zones = new byte[100];
            // The junction mask has a 3×3 block at x, y 1–3 (9 pixels) and a lone pixel at (8, 8).
            // These give two boutons of volume 9 and 1.
            for (int y = 1; y <= 3; y++) for (int x = 1; x <= 3; x++) junction[y * 10 + x] = 255;
            junction[8 * 10 + 8] = 255;
            // Both zone pixels, at (2, 2) and (3, 2), fall inside the 3×3 block, so they form one
            // active zone of volume 2 in the first bouton.
            zones[2 * 10 + 2] = zones[2 * 10 + 3] = 255;
            using (SVImageStack zoneStack = Stack(10, zones))
            using (SVImageStack junctionStack = Stack(10, junction))
            using (SVImageStack zoneMask = Stack(10, new byte[100]))
            using (SVImageStack junctionMask = Stack(10, new byte[100]))
            {
                float[] edges = null;
                GarraNor.BoutonWrapper[] boutons = AlgSegmentationWrapper.BoutonExtraction(zoneStack, null, ref edges, junctionStack, zoneMask, junctionMask, 45, null);
                Assert.Equal(2, boutons.Length);
                Assert.Equal(9, boutons[0].Volume);
                Assert.Equal(2f, Assert.Single(boutons[0].ActiveZones).Volume);
                Assert.Empty(boutons[1].ActiveZones);
                // The zone mask stack is written by the call. Plane 0 is marked at x 3, y 2, where
                // a zone pixel was.
                Assert.Equal(255, zoneMask.GetPixel(0, 3, 2));
            }
        }

        // A T-shaped dendrite mask: a 30-pixel trunk with a 5-pixel branch in the middle.
        [Fact]
        public void SpineDetectionTracesTrunkAndBranch()
        {
            byte[] pixels = new byte[40 * 20];
            // The trunk lies on row 10 from x 5 to 34, giving 30 trace points. Its length is 34 −
            // 5 = 29.
            for (int x = 5; x < 35; x++) pixels[10 * 40 + x] = 255;
            // The branch is one column at x 20, y 11–15. The spine should end at (20, 15) and
            // start from the trunk point at x 20.
            for (int y = 11; y <= 15; y++) pixels[y * 40 + 20] = 255;
            using (SVImage mask = new SVImage(pixels, 40, 20))
            {
                GarraNor.DendriteWrapper4AlgNeuron dendrite = AlgNeuronWrapper.ApplySpineDetection2D(mask, 100);
                Assert.Equal(30, dendrite.Trace.Length);
                Assert.All(dendrite.Trace, p => Assert.Equal(10f, p.Y));
                Assert.Equal(29f, dendrite.Length, 3);
                GarraNor.SpineWrapper4AlgNeuron spine = Assert.Single(dendrite.Spines);
                Assert.Equal(20f, spine.Trace.Last().X);
                Assert.Equal(15f, spine.Trace.Last().Y);
                Assert.Equal(20f, dendrite.Trace[spine.startingIndex].X);

                // With the second argument lowered from 100 to 3, the same 5-pixel branch is no
                // longer reported as a spine.
                Assert.Empty(AlgNeuronWrapper.ApplySpineDetection2D(mask, 3).Spines);
            }
        }

        // Z-correction levels a slice imaged at half brightness to the first slice.
        [Fact]
        public void ZCorrectionLevelsSlices()
        {
            // The second slice holds the first slice's 100s at half brightness, 50. Pixel (0, 0)
            // is 5 in both slices.
            using (SVImageStack input = Stack(new byte[] { 5, 100, 100, 100 }, new byte[] { 5, 50, 50, 50 }))
            using (SVImageStack conf = Stack(new byte[4], new byte[4]))
            using (SVImageStack masks = Stack(new byte[4], new byte[4]))
            using (SVImageStack corrected = Stack(new byte[4], new byte[4]))
            using (SVImageStack correctedMasks = Stack(new byte[4], new byte[4]))
            {
                Assert.True(AlgSegmentationWrapper.ZCorrection_Preprocessing(input, 1, 1, 10, 1, conf, masks));
                Assert.Equal(255, masks.GetPixel(1, 0, 0));
                Assert.Equal(0, masks.GetPixel(1, 1, 0));
                Assert.True(AlgSegmentationWrapper.ZCorrection(input, conf, masks, corrected, correctedMasks));
                // GetPixel takes plane, x, y. Pixel (1, 1) of plane 1 is raised from 50 to 100,
                // while plane 0 keeps 100.
                Assert.Equal(100, corrected.GetPixel(1, 1, 1));
                Assert.Equal(100, corrected.GetPixel(0, 1, 1));
            }
        }

        // Recipes save their learned parameters; a loaded copy keeps the values and Clone does not share the block.
        [Fact]
        public void LearnedParametersSurviveSavingAndCloning()
        {
            SoftTrackingParamsWrapper p = new SoftTrackingParamsWrapper();
            // The default track point radius is 5.
            Assert.Equal(5, p.TrackPointRadius);
            p.TrackPointRadius = 7;
            // As the assertions show, the first argument becomes AppendEnabled and the third
            // becomes AppendMajorAxisFactor.
            p.setAppendTrackZoneParameters(false, 2.0, 3.0, 4.0, 1.0);

            SoftTrackingParamsWrapper loaded;
            using (MemoryStream ms = new MemoryStream())
            {
                // A BinaryFormatter round trip must carry the values held by the wrapper.
                new BinaryFormatter().Serialize(ms, p);
                ms.Position = 0;
                loaded = (SoftTrackingParamsWrapper)new BinaryFormatter().Deserialize(ms);
            }
            Assert.Equal(7, loaded.TrackPointRadius);
            Assert.False(loaded.AppendEnabled);
            Assert.Equal(3.0f, loaded.AppendMajorAxisFactor);

            // The clone gets its own parameters, so setting it to 9 leaves the loaded copy at 7.
            SoftTrackingParamsWrapper clone = (SoftTrackingParamsWrapper)loaded.Clone();
            clone.TrackPointRadius = 9;
            Assert.Equal(7, loaded.TrackPointRadius);

            LineageTracking_m.LineageTrackingParamsWrapper lineage = new LineageTracking_m.LineageTrackingParamsWrapper();
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, lineage);
                ms.Position = 0;
                var back = (LineageTracking_m.LineageTrackingParamsWrapper)new BinaryFormatter().Deserialize(ms);
                // For the lineage wrapper, the first 16 bytes of the native block must be equal
                // after a round trip.
                Assert.Equal(Bytes(lineage.WrappedData, 16), Bytes(back.WrappedData, 16));
            }
        }

        [Fact]
        public void ErrorPaths()
        {
            Assert.Throws<ArgumentNullException>(() => AlgNeuronWrapper.ApplySpineDetection2D(null, 10));
            // The stacks differ in plane count: two planes against one.
            using (SVImageStack two = Stack(new byte[4], new byte[4]))
            using (SVImageStack one = Stack(new byte[4]))
            {
                // Mismatched stacks are reported as a failed correction, not thrown.
                Assert.False(AlgSegmentationWrapper.ZCorrection_Preprocessing(two, 1, 1, 10, 1, one, two));
            }
            SoftTrackingTrajectory empty = new SoftTrackingTrajectory();
            // A trajectory with no points yields 0 rather than failing.
            Assert.Equal(0.0, empty.MeanSquareDisplacement(0));
        }

        // Releasing a wrapper frees its native block, so its pointer reads zero afterwards.
        [Fact]
        public void ReleasingAWrapperFreesItsNativeBlock()
        {
            PolarFeaturesWrapper polar = new PolarFeaturesWrapper();
            polar.ReleaseResources();
            // Release is checked through both paths: ReleaseResources here and Dispose below.
            Assert.Equal((nint)0, polar.WrappedData);
            SpotSeg_m.SpotsLearnedDataWrapper spots = new SpotSeg_m.SpotsLearnedDataWrapper();
            spots.Dispose();
            Assert.Equal(IntPtr.Zero, spots.WrappedData);
        }

        /// <summary>
        /// With the default size of 2, each plane is a 2×2 image of four bytes, as the z-correction
        /// tests pass.
        /// </summary>
        private static SVImageStack Stack(params byte[][] planes) => Stack(2, planes);

        private static SVImageStack Stack(int size, params byte[][] planes)
        {
            SVImageStack s = new SVImageStack();
            // The stack is allocated with 8 bits per pixel and one plane per byte array.
            s.Allocate(size, size, 8, planes.Length);
            for (int i = 0; i < planes.Length; i++)
            {
                // Each array is wrapped in a temporary image, set at its own plane index, and the
                // image is disposed right after.
                using (SVImage img = new SVImage(planes[i], size, size)) s.SetImage(img, i);
            }
            return s;
        }

        private static void Square(byte[] pixels, int x, int y)
        {
            // The row width is fixed at 20, so Square only fits the 20×20 tracking frames.
            for (int v = y; v < y + 2; v++) for (int u = x; u < x + 2; u++) pixels[v * 20 + u] = 255;
        }

        private static byte[] Bytes(IntPtr p, int n)
        {
            byte[] b = new byte[n];
            // Marshal.Copy reads n bytes from the native pointer into a managed array so the
            // blocks can be compared by value.
            System.Runtime.InteropServices.Marshal.Copy(p, b, 0, n);
            return b;
        }
    }
}

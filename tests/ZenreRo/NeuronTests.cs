/*
 * Drives the row-wise image processor through the neuron steps: a drawn mask is skeletonized, its
 * branches analysed, segment outlines traced and a dendrite tree built; a two-slice skeleton goes
 * through 3D branch analysis into the same tree builder; and 2D spine detection is run on a
 * dendrite with one spine. A single static processor serves all three tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using FENDEVO;
using SVCell.ZenreRo.Neuron;
using Xunit;

namespace ValbeVio.Tests.ZenreRo
{
    /// <summary>
    /// Neuron jobs of ZenreRo on a drawn neuron. ZenreRo itself is a module class (not loadable under Mono):
    /// the steps of its Detect Skeleton operator, OnShowNeuronDiagram and OnCreate3DNeuronStructure are repeated here.
    /// </summary>
    public class NeuronTests
    {
        static readonly SVRowWiseImageProcessor ip = new SVRowWiseImageProcessor();

        /// <summary>A 60x60 neuron 5 pixels wide: a trunk from (30,5) down to (30,30) forking to (12,55) and (48,55).</summary>
        static SVImage DrawnNeuron()
        {
            // Row-major 60x60 mask, index y * 60 + x.
            byte[] px = new byte[60 * 60];
            // Each segment is sampled at about 100 values of t; at each sample every offset with
            // dx² + dy² ≤ 5 is set, which is the 5x5 square without its four corners, giving the
            // 5-pixel width. The highest y is 55 + 2 = 57, so every write stays inside the image.
            foreach (int[] l in new[] { new[] { 30, 5, 30, 30 }, new[] { 30, 30, 12, 55 }, new[] { 30, 30, 48, 55 } })
                for (double t = 0; t <= 1; t += 0.01)
                    for (int dy = -2; dy <= 2; dy++)
                        for (int dx = -2; dx <= 2; dx++)
                            if (dx * dx + dy * dy <= 5)
                                px[((int)Math.Round(l[1] + (l[3] - l[1]) * t) + dy) * 60 + (int)Math.Round(l[0] + (l[2] - l[0]) * t) + dx] = 255;
            return new SVImage(px, 60, 60);
        }

        [Fact]
        public void NeuronDiagramOfADrawnNeuronIsATrunkWithTwoBranches()
        {
            SVImage mask = DrawnNeuron(), skeleton = new SVImage();
            ip.DetectSkeleton(mask, skeleton, 0);
            // OnShowNeuronDiagram: branch analysis, segment outlines, the neuron built from them.
            SVImage outline = new SVImage(skeleton.Width, skeleton.Height, skeleton.Precision);
            ip.AnalyzeBranches(mask, skeleton, outline, out int[] starts, out float[] sx, out float[] sy, out int[] ends, out float[] lengths, out float[] minDists, 45);
            // Branch starts are rounded to the nearest pixel by adding 0.5 before truncating,
            // which for these non-negative coordinates rounds half up.
            ip.GetSegmentOutlines(mask, outline, sx.Select(x => (int)(x + 0.5f)).ToArray(), sy.Select(y => (int)(y + 0.5f)).ToArray(), starts.Length - 1,
                out SVPolygon[] tangents, out int[] rows, out int[] columns, out int[] infos, out int[] outlineLengths);
            var outlines = new Point3F[starts.Length][];
            var outlineInfos = new int[starts.Length][];
            // Segments are numbered from 1: starts has one more entry than there are segments, so
            // index 0 stays empty. rows and columns hold all outlines back to back, so k advances
            // by each segment's length to where the next one begins.
            for (int i = 1, k = 0; i < starts.Length; k += outlineLengths[i++])
            {
                outlines[i] = Enumerable.Range(k, outlineLengths[i]).Select(j => new Point3F(rows[j], columns[j], 0)).ToArray();
                outlineInfos[i] = new int[outlineLengths[i]];
            }
            var neuron = new NeuronStructure();
            neuron.Register(neuron);
            List<Dendrite> roots = Dendrite.BuildNeuronFromBranchAnalysis(neuron, new Soma(neuron), starts, sx, sy, ends, lengths, minDists, tangents, outlines, outlineInfos);

            // Three segments, the trunk and two branches, give four entries.
            Assert.Equal(4, starts.Length);
            Dendrite trunk = Assert.Single(roots);
            // The trunk begins at the top of the drawing, near y 5, and its diagram is not a leaf
            // because the two branches hang off it.
            Assert.True(trunk.Location.Y < 10);
            Assert.False(trunk.CreateDiagram().IsLeaf);
        }

        [Fact]
        public void ThreeDNeuronStructureOfASkeletonForkingBetweenSlices()
        {
            // One voxel wide: a trunk in slice 0 from (10,2) to (10,10), forking in slice 1 to (4,16) and (16,16).
            var planes = new[] { new byte[400], new byte[400] };
            // Slice 0 holds the trunk at x 10, rows 2 to 10.
            for (int y = 2; y <= 10; y++) planes[0][y * 20 + 10] = 255;
            // Slice 1 holds two diagonals from (9,11) and (11,11) out to (4,16) and (16,16),
            // starting one row below the trunk's end, so the fork joins the trunk across slices.
            for (int i = 1; i <= 6; i++) { planes[1][(10 + i) * 20 + 10 - i] = 255; planes[1][(10 + i) * 20 + 10 + i] = 255; }
            SVImageStack skeleton = new SVImageStack();
            skeleton.Allocate(20, 20, 8, 2);
            for (int z = 0; z < 2; z++)
                using (SVImage img = new SVImage(planes[z], 20, 20)) skeleton.SetImage(img, z);
            // OnCreate3DNeuronStructure: Do3DBranchAnalysis, StartTraceCopy, BuildNeuronStructure.
            var traceX = new List<List<float>>();
            var traceY = new List<List<float>>();
            // traceX and traceY receive one list of coordinates per traced segment.
            ip.Analyze3DBranches(skeleton, out int[] starts, out float[] sx, out float[] sy, out int[] ends, out float[] ex, out float[] ey, traceX, traceY);
            // Each segment's X and Y traces are paired point by point into a polygon.
            SVPolygon[] outlines = traceX.Select((x, i) => new SVPolygon { Points = x.Select((v, j) => new System.Drawing.PointF(v, traceY[i][j])).ToArray() }).ToArray();
            var neuron = new NeuronStructure();
            neuron.Register(neuron);
            List<Dendrite> roots = Dendrite.BuildNeuronFromBranchAnalysis(neuron, new Soma(neuron), starts, sx, sy, ends, ex, ey, outlines);

            Assert.Equal(4, starts.Length);
            // A single root, starting at the trunk's top row, y 2.
            Assert.Equal(2, Assert.Single(roots).Location.Y);
        }

        [Fact]
        public void TwoDimensionalSpineLengthIsTheTracedLengthAndTheHeadRadius()
        {
            // A 30-pixel dendrite with a 5-pixel spine in its middle (Analyze Dendrite Spine 2D).
            byte[] pixels = new byte[40 * 20];
            // The dendrite runs along row 10 from x 5 to 34, 30 pixels.
            for (int x = 5; x < 35; x++) pixels[10 * 40 + x] = 255;
            // The spine is column 20, rows 11 to 15, five pixels below the dendrite row.
            for (int y = 11; y <= 15; y++) pixels[y * 40 + 20] = 255;
            GarraNor.DendriteWrapper4AlgNeuron wrapper = AlgNeuron_m.AlgNeuronWrapper.ApplySpineDetection2D(new SVImage(pixels, 40, 20), 100);
            Spine spine = Assert.Single(new Dendrite(wrapper).Spines);

            // The radius of a sphere of volume 1 is (3/(4π))^(1/3), about 0.620, so the expected
            // length is about 5.620, checked to three decimals.
            double radius = Math.Pow(3 / (4 * Math.PI), 1.0 / 3);
            Assert.Equal(5 + radius, spine.Measurements2D["Spine Length"], 3);
        }
    }
}

using System;
using System.Linq;
using DravoNia.Utility;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Reflection;

namespace FENDEVO
{
    public partial class SVRowWiseImageProcessor : SVImageProcessor
    {
        /// <summary>
        /// Pointer to the native engine every wrapper method calls through; it is null if the
        /// native allocation returned null, and no method checks it before use.
        /// </summary>
        protected unsafe X86ImageProcessor* processorHandle;
        protected LogMessenger msg;

        public SVRowWiseImageProcessor()
        {
            unsafe
            {
                // Raw native storage is allocated first and the engine is then built in place
                // inside it, so the engine is created only when the allocation succeeded.
                X86ImageProcessor* memory = (X86ImageProcessor*)Module1.@new(96ul);
                processorHandle = memory != null ? Module1.CreateX86ImageProcessor(memory) : null;
            }            
            msg = new LogMessenger("SVRowWiseImageProcessor");
        }

        /// <summary>
        /// Runs the finalizer now and suppresses the later one, so native cleanup happens exactly
        /// once; the instance must not be used after this call.
        /// </summary>
        public void ReleaseNative()
        {
            GC.SuppressFinalize(this);
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }

        /// <summary>
        /// Shared instance created when the type is first used; callers using it share one native
        /// engine.
        /// </summary>
        public static SVRowWiseImageProcessor Default = new SVRowWiseImageProcessor();

        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVRowWiseImage input1, SVRowWiseImage input2, [ResultAttribute] SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!processorHandle->Add((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), (int)ArithmeticScheme.Clip))
                throw new FENDEVOException("Add failed");
        }

        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract(SVRowWiseImage input1, SVRowWiseImage input2, [ResultAttribute] SVRowWiseImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!processorHandle->Subtract((IpRowWiseImage*)input1.Native.ToPointer(), (IpRowWiseImage*)input2.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), (int)ArithmeticScheme.Clip))
                throw new FENDEVOException("Subtract failed");
        }

        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXform4(SVRowWiseImage input, [ResultAttribute] SVRowWiseImage output, bool bounded, int outputDepth)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!processorHandle->DistanceXform((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), 4, outputDepth))
                throw new FENDEVOException("DistanceXform4 failed");
        }

        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXform8(SVRowWiseImage input, [ResultAttribute] SVRowWiseImage output, bool bounded, int outputDepth)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!processorHandle->DistanceXform((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), 8, outputDepth))
                throw new FENDEVOException("DistanceXform8 failed");
        }

        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXformEuclidian(SVRowWiseImage input, [ResultAttribute] SVRowWiseImage output, bool bounded, int outputDepth)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!processorHandle->DistanceXform((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), 2, outputDepth))
                throw new FENDEVOException("DistanceXformEuclidian failed");
        }


        [GroupAttribute("Labeling")]
        public void CCLabel(int connectType, SVRowWiseImage input, [ResultAttribute] SVRowWiseImage labeling, [ResultAttribute] SVConnComponentsResult result)
        {
            CCLabel(connectType, input, labeling, result, -1, false, false, -1, -1, -1, -1f, -1f, false, BoundaryObjectsTreatmentType.RETAIN);
        }

        /// <summary>
        /// Otsu threshold of the image's values.
        /// </summary>
        [GroupAttribute("Histogram")]
        public void ComputeBimodalThreshold(SVRowWiseImage input, out int threshold)
        {
            CheckInput(input);
            SVHistogram histogram = new SVHistogram();
            Histogram(input, histogram, 1, 0, 0f, 1f);
            uint[] counts = histogram.GetCounts();
            threshold = X86ImageProcessor.Otsu(counts, 0, counts.Length - 1);
        }

        /// <summary>
        /// Fills the output with one statistic of the input's pixels (zero pixels left out when ignoreZero is set).
        /// </summary>
        [GroupAttribute("Image")]
        public void FillImage(SVRowWiseImage input, ImageStatistic statistic, bool ignoreZero, [ResultAttribute] SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            var values = new System.Collections.Generic.List<int>();
            for (int y = 0; y < input.Height; y++)
                for (int x = 0; x < input.Width; x++) {
                    int v = input.GetPixel(x, y);
                    if (v != 0 || !ignoreZero)
                        values.Add(v);
                }
            values.Sort();
            long sum = 0;
            foreach (int v in values)
                sum += v;
            int fill = values.Count == 0 ? 0 : statistic == ImageStatistic.Minimum ? values[0] : statistic == ImageStatistic.Maximum ? values[values.Count - 1]
                : statistic == ImageStatistic.Median ? values[values.Count / 2] : (int)(sum / values.Count);
            if (!output.IsAllocated || output.Size != input.Size)
                output.Allocate(input.Width, input.Height, input.Precision);
            output.ConstFill(fill);
        }

        [GroupAttribute("Polygon")]
        public void DrawPolygons(SVPolygon[] polygons, [ResultAttribute] SVRowWiseImage output)
        {
            foreach (SVPolygon polygon in polygons)
                DrawPolygon(polygon, output);
        }

        [GroupAttribute("Polygon")]
        public unsafe void GetObjectsPolygons(SVRowWiseImage input, ref System.Collections.ArrayList polygons)
        {
            CheckInput(input);
            if (polygons == null)
                polygons = new System.Collections.ArrayList();
            foreach (var outline in X86ImageProcessor.Outlines(input.Native.ToPointer()))
                polygons.Add(new SVPolygon(outline.Value) { Label = outline.Key });
        }

        /// <summary>
        /// Plain stand-in for extended depth of field: the output takes, at each pixel, the value of the slice
        /// with the highest local contrast (absolute difference to its contrastKernelSize-square average);
        /// depthMap receives that slice index per pixel, row after row. The consistency factor is unused.
        /// </summary>
        [GroupAttribute("3D")]
        public void GetHSEDFResult(SVImageStack input, int contrastKernelSize, int consistencyFactor, [ResultAttribute] SVImage output, ref float[] depthMap)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!output.IsAllocated || output.Size != input.Size)
                output.Allocate(input.Width, input.Height, input.Depth);
            depthMap = new float[input.Width * input.Height];
            float[] best = new float[depthMap.Length];
            for (int z = 0; z < input.NumImages; z++) {
                SVImage slice = input.GetImage(z);
                using (SVImage average = new SVImage()) {
                    AverageFilter(slice, contrastKernelSize, contrastKernelSize, average);
                    for (int y = 0, i = 0; y < input.Height; y++)
                        for (int x = 0; x < input.Width; x++, i++) {
                            float contrast = Math.Abs(slice.GetPixel(x, y) - average.GetPixel(x, y));
                            if (z == 0 || contrast > best[i]) {
                                best[i] = contrast;
                                depthMap[i] = z;
                                output.SetPixel(x, y, slice.GetPixel(x, y));
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Plain stand-in for branch analysis: branches are the 8-connected parts of the skeleton without its
        /// cross points (see SeparateBranches), labelled into outline. Arrays are indexed by branch from 1; start
        /// and end are a branch's ends (see BranchEnds), startingIndices and endingIndices the branch touched at
        /// each (-1 for none), length its pixel count, and minimum distance its smallest distance to the
        /// background of the original mask. The angle is unused.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe void AnalyzeBranches(SVImage original, SVImage skeleton, [ResultAttribute] SVImage outline, out int[] startingIndices, out float[] startX,
            out float[] startY, out int[] endingIndices, out float[] lengths, out float[] minDistances, int angleThreshold)
        {
            CheckInput(original);
            CheckInput(skeleton);
            CheckOutput(outline);
            int w = skeleton.Width;
            int[] labels = new int[w * skeleton.Height];
            for (int i = 0; i < labels.Length; i++)
                labels[i] = skeleton.GetPixel(i % w, i / w);
            int count = SeparateBranches(labels, w, skeleton.Height, 1);
            CopyImage(skeleton, outline);
            for (int i = 0; i < labels.Length; i++)
                outline.SetPixel(i % w, i / w, Math.Max(0, labels[i]));
            int[] start, end;
            BranchEnds(labels, w, skeleton.Height, 1, count, out start, out end, out startingIndices, out endingIndices);
            startX = new float[count + 1];
            startY = new float[count + 1];
            lengths = new float[count + 1];
            minDistances = new float[count + 1];
            for (int i = 1; i <= count; i++) {
                startX[i] = start[i] % w;
                startY[i] = start[i] / w;
                minDistances[i] = float.MaxValue;
            }
            using (SVImage distance = new SVImage()) {
                DistanceXform8(original, distance);
                for (int i = 0; i < labels.Length; i++) {
                    int l = labels[i];
                    if (l <= 0)
                        continue;
                    lengths[l]++;
                    minDistances[l] = Math.Min(minDistances[l], distance.GetPixel(i % w, i / w));
                }
            }
        }

        /// <summary>
        /// Separates the skeleton voxels (non-zero) of a w*h*d volume in place: those with three or more
        /// 26-neighbours (8 in 2-D) become -1 (cross points), the rest are labelled by 26-connected branch
        /// 1..count in scan order. Returns count.
        /// </summary>
        private static int SeparateBranches(int[] voxels, int w, int h, int d)
        {
            int[] skeleton = (int[])voxels.Clone();
            for (int v = 0; v < voxels.Length; v++)
                if (skeleton[v] != 0)
                    voxels[v] = Neighbours(v, w, h, d).Count(u => skeleton[u] != 0) >= 3 ? -1 : int.MaxValue;
            int count = 0;
            for (int v = 0; v < voxels.Length; v++) {
                if (voxels[v] != int.MaxValue)
                    continue;
                voxels[v] = ++count;
                var stack = new System.Collections.Generic.Stack<int>(new int[] { v });
                while (stack.Count > 0)
                    foreach (int u in Neighbours(stack.Pop(), w, h, d))
                        if (voxels[u] == int.MaxValue) {
                            voxels[u] = count;
                            stack.Push(u);
                        }
            }
            return count;
        }

        /// <summary>
        /// The ends of branches 1..count of SeparateBranches' labels: start and end are a branch's first and
        /// last voxel in scan order with at most one neighbour of its own (both its first voxel when it has
        /// none), startBranch and endBranch the lowest other branch reached there through adjoining cross
        /// points (-1 for none; entry 0 is unused and -1).
        /// </summary>
        private static void BranchEnds(int[] labels, int w, int h, int d, int count, out int[] start, out int[] end, out int[] startBranch, out int[] endBranch)
        {
            start = new int[count + 1];
            end = new int[count + 1];
            startBranch = new int[count + 1];
            endBranch = new int[count + 1];
            int[] first = new int[count + 1];
            for (int l = 0; l <= count; l++)
                start[l] = first[l] = startBranch[l] = endBranch[l] = -1;
            for (int v = 0; v < labels.Length; v++) {
                int l = labels[v];
                if (l <= 0)
                    continue;
                if (first[l] < 0)
                    first[l] = v;
                if (Neighbours(v, w, h, d).Count(u => labels[u] == l) <= 1) {
                    if (start[l] < 0)
                        start[l] = v;
                    end[l] = v;
                }
            }
            for (int l = 1; l <= count; l++) {
                if (start[l] < 0)
                    start[l] = end[l] = first[l];
                startBranch[l] = TouchedBranch(labels, w, h, d, start[l]);
                endBranch[l] = TouchedBranch(labels, w, h, d, end[l]);
            }
        }

        /// <summary>The lowest branch other than v's own reached from v through adjoining cross points; -1 for none.</summary>
        private static int TouchedBranch(int[] labels, int w, int h, int d, int v)
        {
            int best = -1;
            var seen = new System.Collections.Generic.HashSet<int> { v };
            var stack = new System.Collections.Generic.Stack<int>(new int[] { v });
            while (stack.Count > 0)
                foreach (int u in Neighbours(stack.Pop(), w, h, d))
                    if (labels[u] == -1 && seen.Add(u))
                        stack.Push(u);
                    else if (labels[u] > 0 && labels[u] != labels[v] && (best < 0 || labels[u] < best))
                        best = labels[u];
            return best;
        }

        /// <summary>The offsets of the 26 neighbours (8 when d is 1) of offset v in a w*h*d volume.</summary>
        private static System.Collections.Generic.IEnumerable<int> Neighbours(int v, int w, int h, int d)
        {
            int x = v % w, y = v / w % h, z = v / (w * h);
            for (int dz = -1; dz <= 1; dz++)
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        if ((dx | dy | dz) != 0 && x + dx >= 0 && x + dx < w && y + dy >= 0 && y + dy < h && z + dz >= 0 && z + dz < d)
                            yield return v + (dz * h + dy) * w + dx;
        }

        /// <summary>
        /// Plain stand-in for branch separation: the result is the mask's skeleton, whose cross points (three or
        /// more neighbours) are removed and whose remaining 8-connected branches are labelled (see SeparateBranches);
        /// the angle is unused.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe void BranchSeparation(SVImage mask, [ResultAttribute] SVImage skeleton, out int connections, float angleThreshold)
        {
            CheckInput(mask);
            CheckInput(skeleton);
            if (!X86ImageProcessor.Skeleton(mask.Native.ToPointer(), skeleton.Native.ToPointer()))
                throw new FENDEVOException("BranchSeparation failed");
            int w = skeleton.Width;
            int[] labels = new int[w * skeleton.Height];
            for (int i = 0; i < labels.Length; i++)
                labels[i] = skeleton.GetPixel(i % w, i / w);
            connections = SeparateBranches(labels, w, skeleton.Height, 1);
            for (int i = 0; i < labels.Length; i++)
                skeleton.SetPixel(i % w, i / w, Math.Max(0, labels[i]));
        }

        /// <summary>
        /// Plain stand-in: the improved segmentation is the initial segmentation grown (3x3) into the pixels
        /// whose intensity is above threshold.
        /// </summary>
        [GroupAttribute("Confocal")]
        public void EnhanceSpineSegmentation(SVImage intensity, SVImage segmentation, [ResultAttribute] SVImage output, int threshold)
        {
            CheckInputs(intensity, segmentation);
            CheckOutput(output);
            using (SVImage grown = new SVImage())
            using (SVImage bright = new SVImage()) {
                Dilate3x3Center(segmentation, grown);
                GreaterThan(intensity, threshold, bright);
                LogicalAnd(grown, bright, grown);
                LogicalOr(grown, segmentation, output);
            }
        }

        /// <summary>
        /// Plain stand-in for segment outlines: for branch labels 1..count of the outline image, the traced
        /// boundary of each branch (rows and columns run on from branch to branch), a tangent polygon from the
        /// branch's start point to its boundary's farthest point, and per-point info 0.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe void GetSegmentOutlines(SVImage original, SVImage outline, int[] startRows, int[] startColumns, int count, out SVPolygon[] tangents,
            out int[] outlineRows, out int[] outlineColumns, out int[] outlineInfos, out int[] outlineLengths)
        {
            CheckInput(outline);
            var outlines = X86ImageProcessor.Outlines(outline.Native.ToPointer());
            var rows = new System.Collections.Generic.List<int>();
            var columns = new System.Collections.Generic.List<int>();
            tangents = new SVPolygon[count + 1];
            outlineLengths = new int[count + 1];
            for (int i = 1; i <= count; i++) {
                System.Drawing.PointF[] points;
                if (!outlines.TryGetValue(i, out points))
                    points = new System.Drawing.PointF[0];
                outlineLengths[i] = points.Length;
                System.Drawing.PointF start = new System.Drawing.PointF(startRows[i], startColumns[i]), far = start;
                foreach (System.Drawing.PointF p in points) {
                    rows.Add((int)p.X);
                    columns.Add((int)p.Y);
                    if (Math.Abs(p.X - start.X) + Math.Abs(p.Y - start.Y) > Math.Abs(far.X - start.X) + Math.Abs(far.Y - start.Y))
                        far = p;
                }
                tangents[i] = new SVPolygon(new System.Drawing.PointF[] { start, far });
            }
            outlineRows = rows.ToArray();
            outlineColumns = columns.ToArray();
            outlineInfos = new int[outlineRows.Length];
        }

        /// <summary>
        /// Outlines of objects 1..count of the labelled mask, with their rod-like widths and lengths.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe void GetSegmentOutlines(SVImage original, SVImage labels, int count, ref SVPolygon[] outlines, ref int[] widths, ref float[] lengths)
        {
            CheckInput(labels);
            var traced = X86ImageProcessor.Outlines(labels.Native.ToPointer());
            outlines = new SVPolygon[count + 1];
            for (int i = 1; i <= count; i++) {
                System.Drawing.PointF[] points;
                outlines[i] = new SVPolygon(traced.TryGetValue(i, out points) ? points : new System.Drawing.PointF[0]) { Label = i };
            }
            using (SVRowWiseImage mask = new SVRowWiseImage(labels.GetData(), labels.Width, labels.Height))
                GetRodLikeMeasurements(mask, count, out widths, out lengths);
        }

        /// <summary>
        /// Plain stand-in for 3-D branch analysis: branches are the 26-connected parts of the skeleton stack
        /// without its cross points (see SeparateBranches), indexed from 1 (entry 0 unused: -1 and an empty
        /// trace); start and end are each branch's ends (see BranchEnds), startingIndices and endingIndices the
        /// branch touched at each (-1 for none), and its trace runs from its start voxel from neighbour to
        /// neighbour.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe void Analyze3DBranches(SVImageStack skeleton, out int[] startingIndices, out float[] startX, out float[] startY,
            out int[] endingIndices, out float[] endX, out float[] endY, System.Collections.Generic.List<System.Collections.Generic.List<float>> traceX,
            System.Collections.Generic.List<System.Collections.Generic.List<float>> traceY)
        {
            CheckInput(skeleton);
            int w = skeleton.Width, h = skeleton.Height, plane = w * h;
            int[] labels = new int[plane * skeleton.NumImages];
            for (int v = 0; v < labels.Length; v++)
                labels[v] = skeleton.GetPixel(v / plane, v % w, v / w % h);
            int count = SeparateBranches(labels, w, h, skeleton.NumImages);
            int[] start, end;
            BranchEnds(labels, w, h, skeleton.NumImages, count, out start, out end, out startingIndices, out endingIndices);
            startX = new float[count + 1]; startY = new float[count + 1]; endX = new float[count + 1]; endY = new float[count + 1];
            for (int l = 0; l <= count; l++) {
                var tx = new System.Collections.Generic.List<float>();
                var ty = new System.Collections.Generic.List<float>();
                for (int v = start[l], next; v >= 0; v = next) {
                    tx.Add(v % w);
                    ty.Add(v / w % h);
                    labels[v] = 0;
                    next = -1;
                    foreach (int u in Neighbours(v, w, h, skeleton.NumImages))
                        if (labels[u] == l)
                            next = u;
                }
                if (l > 0) {
                    startX[l] = start[l] % w; startY[l] = start[l] / w % h;
                    endX[l] = end[l] % w; endY[l] = end[l] / w % h;
                }
                if (traceX != null) traceX.Add(tx);
                if (traceY != null) traceY.Add(ty);
            }
        }

        /// <summary>
        /// Plain stand-in for spine detection: the dendrite trace is the voxels of the skeleton stack (radius 1
        /// each, length and volume their count); every 26-connected part of the spine mask that does not touch
        /// the skeleton is one spine, its head centroid that part's centroid.
        /// </summary>
        [GroupAttribute("Confocal")]
        public unsafe DendriteWrapper DetectSpines(SVImageStack skeleton, SVImageStack spineMask, int threshold)
        {
            CheckInput(skeleton);
            CheckInput(spineMask);
            var trace = new System.Collections.Generic.List<SVPoint3D>();
            for (int z = 0; z < skeleton.NumImages; z++)
                for (int y = 0; y < skeleton.Height; y++)
                    for (int x = 0; x < skeleton.Width; x++)
                        if (skeleton.GetPixel(z, x, y) != 0)
                            trace.Add(new SVPoint3D(x, y, z));
            var spines = new System.Collections.Generic.List<SpineWrapper>();
            using (SVImageStack labels = new SVImageStack()) {
                if (!X86ImageProcessor.Label3D((NativeImageStack*)spineMask.Native.ToPointer(), (NativeImageStack*)labels.Native.ToPointer(), 26, null, -1, -1, -1))
                    throw new FENDEVOException("DetectSpines failed");
                var sums = new System.Collections.Generic.SortedDictionary<int, float[]>();
                for (int z = 0; z < labels.NumImages; z++)
                    for (int y = 0; y < labels.Height; y++)
                        for (int x = 0; x < labels.Width; x++) {
                            int l = labels.GetPixel(z, x, y);
                            if (l == 0)
                                continue;
                            float[] s;
                            if (!sums.TryGetValue(l, out s))
                                sums[l] = s = new float[5];
                            s[0] += x; s[1] += y; s[2] += z; s[3]++;
                            if (z < skeleton.NumImages && skeleton.GetPixel(z, x, y) != 0)
                                s[4]++;
                        }
                foreach (float[] s in sums.Values)
                    if (s[4] == 0 && s[3] >= threshold)
                        spines.Add(new SpineWrapper(new SVPoint3D(s[0] / s[3], s[1] / s[3], s[2] / s[3]), s[3]));
            }
            float[] radii = new float[trace.Count];
            for (int i = 0; i < radii.Length; i++)
                radii[i] = 1f;
            return new DendriteWrapper(trace.ToArray(), radii, spines.ToArray(), trace.Count, trace.Count);
        }
    }
}

// Stands in for the members of SoftMatching_m.InteractiveSegWrapper that SVRecognition (017) calls.
// Computed for real: object size filters, hole filling, seeds from a thresholded confidence, box and
// morphological filters (texture removal = box mean, bright/dark spot removal = opening/closing,
// background removal = white top-hat, flattening = image less its large box mean plus a level),
// confidence normalisation between the foreground and background means, teaching scores.
// Plain stand-ins, saying so: soft matching (nearest class mean, see SoftMatchModel), peak based
// segmentation and partition (one threshold at the ending level, objects kept by size and compactness),
// soft-fitting partition (teaching keeps the mean intensity under the cut lines and inside the keep
// regions; the confidence is the closeness to the cut mean; seeds are the low-confidence parts of the mask
// grown back over it). Downsampling factors are not used (everything runs at full size).
using System;
using System.Collections.Generic;
using System.IO;
using AlgStandIns;
using FENDEVO;
using SoftFitting_m;

namespace SoftMatching_m
{
    public partial class InteractiveSegWrapper
    {
        static int Type(float v) => Math.Min(16, (int)v);

        // ---- soft matching ----
        static void Teach(SoftMatchModel m, SVRowWiseImage image, List<SVPolygon> want, List<SVPolygon> dontWant, List<SVPolygon> background)
        {
            Vol v = Vol.Of(image);
            m.Teach(v, SoftMatchModel.Mask(want, v.W, v.H), SoftMatchModel.Mask(dontWant, v.W, v.H), SoftMatchModel.Mask(background, v.W, v.H), true);
        }

        public static bool LearnOrUpdateMultiTypeSoftMatch(SVRowWiseImage[] images, List<SVPolygon>[] want, List<SVPolygon>[] dontWant, List<SVPolygon>[] background,
            bool turboLearn, float prePercentage, float postPercentage, MultiTypeLearnedDataWrapper recipe)
        {
            if (images == null || recipe == null || want == null || dontWant == null || background == null) return false;
            SoftMatchModel old = SoftMatchModel.FromBytes(recipe.WrappedData);
            SoftMatchModel m = new SoftMatchModel { AlgType = old.AlgType };
            for (int i = 0; i < images.Length && i < want.Length; i++) Teach(m, images[i], want[i], dontWant[i], background[i]);
            recipe.WrappedData = m.ToBytes();
            return m.Initialized;
        }

        public static bool MultiChannelSMLearn25D(SVRowWiseImageStack[] stacks, List<SVPolygon>[] want, List<SVPolygon>[] dontWant, List<SVPolygon>[] background,
            MultiTypeLearnedDataWrapper recipe)
        {
            if (stacks == null || recipe == null || want == null || dontWant == null || background == null) return false;
            SoftMatchModel m = new SoftMatchModel { AlgType = SoftMatchModel.FromBytes(recipe.WrappedData).AlgType, Use3D = true };
            for (int i = 0; i < stacks.Length && i < want.Length; i++)
                for (int z = 0; z < stacks[i].NumImages; z++)
                    using (SVRowWiseImage slice = stacks[i].GetRowWiseImage(z)) Teach(m, slice, want[i], dontWant[i], background[i]);
            recipe.WrappedData = m.ToBytes();
            return m.Initialized;
        }

        /// <summary>Adds one image's region masks (want pixels by type label) to the learned data and writes the new confidence.</summary>
        public static bool LearnMultiTypeSoftMatch(SVRowWiseImage input, SVRowWiseImage wantMask, SVRowWiseImage dontWantMask, SVRowWiseImage backgroundMask,
            bool turboLearn, float prePercentage, float postPercentage, MultiTypeLearnedDataWrapper recipe, SVRowWiseImage enhanced)
        {
            if (input == null || recipe == null || wantMask == null || dontWantMask == null || backgroundMask == null) return false;
            SoftMatchModel m = SoftMatchModel.FromBytes(recipe.WrappedData);
            Vol v = Vol.Of(input), w = Vol.Of(wantMask);
            for (int i = 0; i < w.N; i++) w.V[i] = Type(w.V[i]);
            m.Teach(v, w, Vol.Of(dontWantMask), Vol.Of(backgroundMask), true);
            recipe.WrappedData = m.ToBytes();
            if (!m.Initialized) return false;
            if (enhanced != null) SoftMatchModel.Write(m.Confidence(v), v, enhanced);
            return true;
        }

        public static bool ApplyMultiTypeSoftMatch(SVRowWiseImage input, MultiTypeLearnedDataWrapper recipe, SVRowWiseImage confidence)
        {
            if (input == null || recipe == null || confidence == null) return false;
            SoftMatchModel m = SoftMatchModel.FromBytes(recipe.WrappedData);
            if (!m.Initialized) return false;
            Vol v = Vol.Of(input);
            SoftMatchModel.Write(m.Confidence(v), v, confidence);
            return true;
        }

        /// <summary>Applies the learned data slice by slice to the first input stack.</summary>
        public static bool MultiChannelSMEnhance25D(SVRowWiseImageStack[] inputs, MultiTypeLearnedDataWrapper recipe, SVRowWiseImageStack output)
        {
            if (inputs == null || inputs.Length == 0 || inputs[0] == null || recipe == null || output == null) return false;
            SoftMatchModel m = SoftMatchModel.FromBytes(recipe.WrappedData);
            if (!m.Initialized) return false;
            SVRowWiseImageStack s = inputs[0];
            if (!output.IsAllocated || output.NumImages != s.NumImages) output.Allocate(s.Width, s.Height, 8, s.NumImages);
            for (int z = 0; z < s.NumImages; z++)
                using (SVRowWiseImage slice = s.GetRowWiseImage(z))
                using (SVRowWiseImage o = new SVRowWiseImage(s.Width, s.Height, output.Depth))
                {
                    Vol v = Vol.Of(slice);
                    SoftMatchModel.Write(m.Confidence(v), v, o);
                    output.SetRowWiseImage(o, z);
                }
            return true;
        }

        public static bool EnhanceImage(SVRowWiseImage input, LearnedDataWrapper recipe, SVRowWiseImage output)
        {
            if (input == null || recipe == null || output == null) return false;
            SoftMatchModel m = SoftMatchModel.FromBytes(recipe.WrappedData);
            if (!m.Initialized) return false;
            Vol v = Vol.Of(input);
            SoftMatchModel.Write(m.Confidence(v), v, output);
            return true;
        }

        /// <summary>The colour channels are averaged into one grey image (written to corrected when given) and enhanced.</summary>
        public static bool EnhanceColorImage(SVRowWiseImage red, SVRowWiseImage green, SVRowWiseImage blue, LearnedDataWrapper recipe, SVRowWiseImage output, SVRowWiseImage corrected)
        {
            if (red == null || green == null || blue == null) return false;
            Vol r = Vol.Of(red), g = Vol.Of(green), b = Vol.Of(blue);
            for (int i = 0; i < r.N; i++) r.V[i] = (r.V[i] + g.V[i] + b.V[i]) / 3;
            using (SVRowWiseImage grey = new SVRowWiseImage(r.W, r.H, r.Precision))
            {
                r.To(grey);
                if (corrected != null) r.To(corrected);
                return EnhanceImage(grey, recipe, output);
            }
        }

        /// <summary>Score 0..100: mean of the image under the want mask less its mean under the other masks, over the image maximum.</summary>
        public static unsafe void ComputeSMTeachingScore(SVRowWiseImage image, SVRowWiseImage want, SVRowWiseImage dontWant, SVRowWiseImage background, float* score)
        {
            Vol v = Vol.Of(image), w = Vol.Of(want), d = Vol.Of(dontWant), b = Vol.Of(background);
            double sw = 0, so = 0; int nw = 0, no = 0;
            for (int i = 0; i < v.N; i++)
            {
                if (w.V[i] > 0) { sw += v.V[i]; nw++; }
                if (d.V[i] > 0 || b.V[i] > 0) { so += v.V[i]; no++; }
            }
            if (nw > 0 && no > 0) *score = (float)Math.Max(0, Math.Min(100, 100 * (sw / nw - so / no) / Math.Max(1, v.Max)));
        }

        // ---- image conditioning ----
        static void Run(SVRowWiseImage input, SVRowWiseImage output, Func<Vol, Vol> f)
        {
            if (input == null || output == null) throw new ArgumentNullException(input == null ? "input" : "output");
            Vol o = f(Vol.Of(input));
            for (int i = 0; i < o.N; i++) o.V[i] = Math.Max(0, Math.Min(o.Max, o.V[i]));
            o.To(output);
        }

        static int R(int size) => Math.Max(1, size / 2);

        public static void applyRemoveTexture(SVRowWiseImage input, int filterSize, SVRowWiseImage output)
        {
            Run(input, output, v => v.BoxMean(R(filterSize), R(filterSize), 0));
        }

        public static void applyRemoveTexture(SVRowWiseImage input, int filterSize, SVRowWiseImage output, double downsample)
        {
            applyRemoveTexture(input, filterSize, output);
        }

        /// <summary>White top-hat: the image less its opening.</summary>
        public static void applyRemoveBackground(SVRowWiseImage input, int filterSize, SVRowWiseImage output)
        {
            Run(input, output, v =>
            {
                Vol open = v.MinMax(R(filterSize), R(filterSize), 0, false).MinMax(R(filterSize), R(filterSize), 0, true);
                for (int i = 0; i < v.N; i++) open.V[i] = v.V[i] - open.V[i];
                return open;
            });
        }

        static Vol Flatten(Vol v, int rx, int ry, float level)
        {
            Vol bg = v.BoxMean(rx, ry, 0);
            for (int i = 0; i < v.N; i++) bg.V[i] = v.V[i] - bg.V[i] + level;
            return bg;
        }

        static float Mean(Vol v)
        {
            double s = 0;
            foreach (float f in v.V) s += f;
            return v.N == 0 ? 0 : (float)(s / v.N);
        }

        /// <summary>The image less its box mean, plus the image's mean.</summary>
        public static void applyFlattenBackground(SVRowWiseImage input, int filterSize, SVRowWiseImage output)
        {
            Run(input, output, v => Flatten(v, R(filterSize), R(filterSize), Mean(v)));
        }

        public static void applyFlattenBackground(SVRowWiseImage input, int filterSize, SVRowWiseImage output, double downsample)
        {
            applyFlattenBackground(input, filterSize, output);
        }

        public static void ApplyBackgroundCorrection(SVRowWiseImage input, int size, SVRowWiseImage output)
        {
            applyFlattenBackground(input, size, output);
        }

        /// <summary>Opening (erosion then dilation) removes bright spots smaller than the filter.</summary>
        public static void applyRemoveBrightSpots(SVRowWiseImage input, int filterSize, SVRowWiseImage output)
        {
            Run(input, output, v => v.MinMax(R(filterSize), R(filterSize), 0, false).MinMax(R(filterSize), R(filterSize), 0, true));
        }

        /// <summary>Closing (dilation then erosion) removes dark spots smaller than the filter.</summary>
        public static void applyRemoveDarkSpots(SVRowWiseImage input, int filterSize, SVRowWiseImage output)
        {
            Run(input, output, v => v.MinMax(R(filterSize), R(filterSize), 0, true).MinMax(R(filterSize), R(filterSize), 0, false));
        }

        /// <summary>Local deviation from the box mean (disc or x/y kernel), times the enhance factor over 16, plus the mean.</summary>
        public static void applyEnhanceTexture(SVRowWiseImage input, bool useDiscKernel, int discKernelSize, int xKernelSize, int yKernelSize, int enhanceFactor, float downsample, SVRowWiseImage output)
        {
            int rx = R(useDiscKernel ? discKernelSize : xKernelSize), ry = R(useDiscKernel ? discKernelSize : yKernelSize);
            Run(input, output, v =>
            {
                Vol m = v.BoxMean(rx, ry, 0);
                for (int i = 0; i < v.N; i++) m.V[i] = m.V[i] + (v.V[i] - m.V[i]) * enhanceFactor / 16f;
                return m;
            });
        }

        /// <summary>Plain stand-in: the level at the reference percentile is taken as background and mapped to 0, the image maximum stays; height is not used.</summary>
        public static void applyNormalizeBG(SVRowWiseImage input, SVRowWiseImage output, int desiredRange, int imageHeight, uint referencePercentile)
        {
            Run(input, output, v =>
            {
                float[] s = (float[])v.V.Clone();
                Array.Sort(s);
                float bg = s.Length == 0 ? 0 : s[(int)((s.Length - 1) * Math.Min(100u, referencePercentile) / 100.0)];
                float top = desiredRange > 0 ? desiredRange : v.Max;
                Vol o = v.Like();
                for (int i = 0; i < v.N; i++) o.V[i] = v.Max <= bg ? 0 : (v.V[i] - bg) * top / (v.Max - bg);
                return o;
            });
        }

        /// <summary>
        /// Flattens to bgValue with a box of the disc size (or width x height); with protection on, pixels at or above
        /// brightValue or at or below darkValue keep their value. The size filters of the protected areas are not used.
        /// </summary>
        public static void ApplyFlattenBGProtect(bool enableProtect, int brightValue, int brSizeUpper, int brSizeLower, int darkValue, int drkSizeUpper, int drkSizeLower,
            bool discStrElement, SVRowWiseImage input, int filterDiscSize, int filterWidth, int filterHeight, int bgValue, SVRowWiseImage output, double downsample)
        {
            int rx = R(discStrElement || filterWidth <= 0 ? filterDiscSize : filterWidth), ry = R(discStrElement || filterHeight <= 0 ? filterDiscSize : filterHeight);
            Run(input, output, v =>
            {
                Vol o = Flatten(v, rx, ry, bgValue);
                if (enableProtect)
                    for (int i = 0; i < v.N; i++) if (v.V[i] >= brightValue || v.V[i] <= darkValue) o.V[i] = v.V[i];
                return o;
            });
        }

        /// <summary>Maps the background mean of the confidence to low and its foreground mean to high (fractions of the maximum).</summary>
        public static void NormalizeConfidence(SVRowWiseImage confidence, SVRowWiseImage foreground, SVRowWiseImage background, float low, float high, SVRowWiseImage output)
        {
            Vol f = Vol.Of(foreground), b = Vol.Of(background);
            Run(confidence, output, v =>
            {
                double sf = 0, sb = 0; int nf = 0, nb = 0;
                for (int i = 0; i < v.N; i++)
                {
                    if (f.V[i] > 0) { sf += v.V[i]; nf++; }
                    if (b.V[i] > 0) { sb += v.V[i]; nb++; }
                }
                double mf = nf > 0 ? sf / nf : v.Max, mb = nb > 0 ? sb / nb : 0;
                Vol o = v.Like();
                for (int i = 0; i < v.N; i++) o.V[i] = mf == mb ? v.V[i] : (float)((low + (v.V[i] - mb) / (mf - mb) * (high - low)) * v.Max);
                return o;
            });
        }

        /// <summary>
        /// Seeds: mask pixels (mask eroded by the shrinking kernel) whose confidence is above Otsu's threshold of the
        /// confidence inside the mask plus the offset; seed objects smaller than minSeedSize are dropped. The object
        /// size limits and the contrast threshold are not used.
        /// </summary>
        public static void CreateSeeds(SVRowWiseImage mask, SVRowWiseImage confidence, SVRowWiseImage seeds, int minObjSize, int maxObjSize, int bimodalThresholdOffset,
            int seedContrastThreshold, int minSeedSize, int maskShrinkingKernelSize)
        {
            Vol m = Vol.Of(mask).MinMax(R(maskShrinkingKernelSize) - 1, R(maskShrinkingKernelSize) - 1, 0, false);
            Run(confidence, seeds, c =>
            {
                List<float> inside = new List<float>();
                for (int i = 0; i < c.N; i++) if (m.V[i] > 0) inside.Add(c.V[i]);
                Vol tmp = new Vol(inside.Count, 1, 1, c.Precision);
                inside.CopyTo(tmp.V);
                float t = tmp.Otsu() + bimodalThresholdOffset;
                Vol s = c.Mask(i => m.V[i] > 0 && c.V[i] > t);
                SoftMatchModel.FilterBySize(s, minSeedSize, -1);
                return s;
            });
        }

        // ---- mask refinement ----
        static void Refine(SVRowWiseImage input, SVRowWiseImage output, Action<Vol> f)
        {
            Run(input, output, v =>
            {
                Vol m = v.Mask(i => v.V[i] > 0);
                f(m);
                return m;
            });
        }

        /// <summary>Fills holes smaller than holeSize and removes objects smaller than areaSize.</summary>
        public static void AutoRefineSegmentation(SVRowWiseImage input, int holeSize, int areaSize, SVRowWiseImage output)
        {
            Refine(input, output, m => { SoftMatchModel.FillHoles(m, holeSize); SoftMatchModel.FilterBySize(m, areaSize, -1); });
        }

        public static void SoftRefineFillHole(SVRowWiseImage input, int size, SVRowWiseImage output)
        {
            Refine(input, output, m => SoftMatchModel.FillHoles(m, size));
        }

        public static void SoftRefineRemoveArea(SVRowWiseImage input, int size, SVRowWiseImage output)
        {
            Refine(input, output, m => SoftMatchModel.FilterBySize(m, size, -1));
        }

        public static void FilterObjectsBySize(SVRowWiseImage input, int minimumSize, int maximumSize, SVRowWiseImage output)
        {
            Refine(input, output, m => SoftMatchModel.FilterBySize(m, minimumSize, maximumSize));
        }

        /// <summary>Plain stand-in (see the top of the file): objects at or above the ending level within the seed size limits, split at erosion seeds.</summary>
        public static void peakBasedSegmentation(SVRowWiseImage input, SVRowWiseImage output, int startingLevel, int endingLevel, int largestSeed, int smallestSeed, int step, ConnectType connectType)
        {
            Run(input, output, v =>
            {
                Vol m = v.Mask(i => v.V[i] >= Math.Max(1, endingLevel));
                SoftMatchModel.FilterBySize(m, smallestSeed, largestSeed);
                return SoftMatchModel.Split(m, connectType == ConnectType.Connect4 ? 1 : 2, null);
            });
        }

        static void ShapeObjects(SVRowWiseImage input, SVRowWiseImage output, int endingLevel, int smallestSeed, float minCompactness, float maxCompactness)
        {
            Run(input, output, v =>
            {
                Vol m = v.Mask(i => v.V[i] >= Math.Max(1, endingLevel));
                int[] lab = SoftMatchModel.Objects(m, true, out int n, out int[] sizes);
                int[] edge = new int[n + 1];
                int[][] offs = m.Offsets(false);
                for (int i = 0; i < m.N; i++)
                    if (lab[i] > 0)
                        foreach (int[] d in offs) { int j = m.Step(i, d); if (j < 0 || lab[j] != lab[i]) { edge[lab[i]]++; break; } }
                for (int i = 0; i < m.N; i++)
                {
                    if (lab[i] == 0) continue;
                    double c = 4 * Math.PI * sizes[lab[i]] / Math.Max(1.0, (double)edge[lab[i]] * edge[lab[i]]);
                    if (sizes[lab[i]] < smallestSeed || (minCompactness >= 0 && c < minCompactness) || (maxCompactness >= 0 && c > maxCompactness)) m.V[i] = 0;
                }
                return m;
            });
        }

        /// <summary>Plain stand-in (see the top of the file): objects at or above the ending level kept by size and compactness (4 pi area / boundary pixels squared).</summary>
        public static void boutonDetection(SVRowWiseImage input, SVRowWiseImage output, int startingLevel, int endingLevel, int smallestSeed, float minCompactness, float maxCompactness, int step)
        {
            ShapeObjects(input, output, endingLevel, smallestSeed, minCompactness, maxCompactness);
        }

        public static void peakBasedPartitionWithShape(SVRowWiseImage input, SVRowWiseImage output, int startingLevel, int endingLevel, int smallestSeed, float minCompactness, float maxCompactness, int step)
        {
            ShapeObjects(input, output, endingLevel, smallestSeed, minCompactness, maxCompactness);
        }

        // ---- soft-fitting partition ----
        // The soft-fitting block: mean intensity under the cut lines, mean intensity inside the keep regions.
        static float[] SfData(SoftFittingRecipeWrapper r)
        {
            byte[] b = r.WrappedData;
            if (b == null || b.Length < 8) return null;
            return new[] { BitConverter.ToSingle(b, 0), BitConverter.ToSingle(b, 4) };
        }

        static bool SfLearn(List<SVRowWiseImage> images, List<List<SVPolygon>> cut, List<List<SVPolygon>> keep, SoftFittingRecipeWrapper recipe, List<double> weights, double minPolyArea)
        {
            if (images == null || cut == null || keep == null || recipe == null) return false;
            double sc = 0, sk = 0, nc = 0, nk = 0;
            for (int k = 0; k < images.Count && k < cut.Count && k < keep.Count; k++)
            {
                Vol v = Vol.Of(images[k]);
                Vol c = SoftMatchModel.Mask(cut[k], v.W, v.H), kp = SoftMatchModel.Mask(keep[k], v.W, v.H);
                double w = weights != null && k < weights.Count ? weights[k] : 1;
                for (int i = 0; i < v.N; i++)
                {
                    if (c.V[i] > 0) { sc += w * v.V[i] / v.Max; nc += w; }
                    if (kp.V[i] > 0) { sk += w * v.V[i] / v.Max; nk += w; }
                }
            }
            if (nc <= 0 || nk <= 0) return false;
            byte[] b = new byte[8];
            BitConverter.GetBytes((float)(sc / nc)).CopyTo(b, 0);
            BitConverter.GetBytes((float)(sk / nk)).CopyTo(b, 4);
            recipe.WrappedData = b;
            recipe.Initialized = true;
            return true;
        }

        public static bool LearnPartitionMultiImage(List<SVRowWiseImage> images, List<List<SVPolygon>> cutRegions, List<List<SVPolygon>> keepRegions,
            SoftFittingRecipeWrapper recipe, List<double> weightFactors, double minPolyArea)
        {
            return SfLearn(images, cutRegions, keepRegions, recipe, weightFactors, minPolyArea);
        }

        public static bool LearnPartition2(SVRowWiseImage image, List<SVPolygon> cutRegions, List<SVPolygon> keepRegions, SoftFittingRecipeWrapper recipe, double weightFactor, double minPolyArea)
        {
            return SfLearn(new List<SVRowWiseImage> { image }, new List<List<SVPolygon>> { cutRegions }, new List<List<SVPolygon>> { keepRegions }, recipe,
                new List<double> { weightFactor }, minPolyArea);
        }

        /// <summary>Cut confidence 0..1 inside the mask: 1 at the learned cut intensity, 0 at the keep intensity (null when not taught).</summary>
        static float[] SfConfidence(Vol v, Vol mask, SoftFittingRecipeWrapper recipe)
        {
            float[] d = recipe == null ? null : SfData(recipe);
            if (d == null) return null;
            float[] c = new float[v.N];
            for (int i = 0; i < v.N; i++)
            {
                if (mask != null && mask.V[i] == 0) continue;
                float x = v.V[i] / v.Max, dc = Math.Abs(x - d[0]), dk = Math.Abs(x - d[1]);
                c[i] = dc + dk == 0 ? 0.5f : dk / (dc + dk);
            }
            return c;
        }

        public static bool GenSFConfImage(SVRowWiseImage input, SVRowWiseImage mask, SoftFittingRecipeWrapper recipe, SVRowWiseImage conf8, SVRowWiseImage conf16)
        {
            if (input == null || mask == null) return false;
            Vol v = Vol.Of(input);
            float[] c = SfConfidence(v, Vol.Of(mask), recipe);
            if (c == null) return false;
            if (conf8 != null) SoftMatchModel.Write(c, v, conf8);
            if (conf16 != null) SoftMatchModel.Write(c, v, conf16);
            return true;
        }

        /// <summary>
        /// Seeds: mask pixels whose confidence (smoothed over the kernel) is below the threshold, seed objects of
        /// minCellSize or more; the partition mask is the input mask split where the grown seeds meet.
        /// </summary>
        public static bool GenSFSeeds(SVRowWiseImage input, SVRowWiseImage inputMask, int minCellSize, int maxCellSize, int seedMaskThreshold, int smoothingKernelSize,
            SVRowWiseImage confidence, SVRowWiseImage seedsOut, SVRowWiseImage partitionMask)
        {
            if (inputMask == null || confidence == null || seedsOut == null || partitionMask == null) return false;
            Vol mask = Vol.Of(inputMask), c = Vol.Of(confidence).BoxMean(R(smoothingKernelSize) - 1, R(smoothingKernelSize) - 1, 0);
            Vol seeds = mask.Mask(i => mask.V[i] > 0 && c.V[i] < seedMaskThreshold);
            SoftMatchModel.FilterBySize(seeds, minCellSize, -1);
            seeds.To(seedsOut);
            SoftMatchModel.Split(mask.Mask(i => mask.V[i] > 0), 0, seeds).To(partitionMask);
            return true;
        }

        /// <summary>Cut confidence of the image inside the mask (output and 16-bit output), and the mask split at seeds of low cut confidence.</summary>
        public static bool ApplyPartition(SVRowWiseImage image, SVRowWiseImage mask, SoftFittingRecipeWrapper recipe, SVRowWiseImage confidence, SVRowWiseImage confidence16, SVRowWiseImage output)
        {
            if (image == null || mask == null || output == null) return false;
            Vol v = Vol.Of(image), m = Vol.Of(mask);
            float[] c = SfConfidence(v, m, recipe);
            if (c == null) return false;
            if (confidence != null) SoftMatchModel.Write(c, v, confidence);
            if (confidence16 != null) SoftMatchModel.Write(c, v, confidence16);
            Vol fg = m.Mask(i => m.V[i] > 0);
            Vol seeds = m.Mask(i => m.V[i] > 0 && c[i] < 0.5f);
            Vol o = SoftMatchModel.Split(fg, 0, seeds);
            Vol r = new Vol(o.W, o.H, 1, output.IsAllocated ? output.Precision : 8);
            for (int i = 0; i < o.N; i++) r.V[i] = o.V[i] > 0 ? r.Max : 0;
            r.To(output);
            return true;
        }
    }
}

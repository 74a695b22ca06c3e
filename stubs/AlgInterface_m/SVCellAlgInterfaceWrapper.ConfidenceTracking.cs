// Stands in for the seed-based 2-D motility tracking of AlgInterface_m.SVCellAlgInterfaceWrapper (confidence and
// phase-contrast images; 018 SVTracking calls it). A plain stand-in, no seed growing or motion model: a frame's
// seeds are the 8-connected pieces of its mask (or, with an empty mask, of the confidence image at or above
// half its maximum) within the size limits, written into the seed mask as 1..n; each seed is linked to the
// nearest end of the tracks of the latest earlier frame within MaxSearchRange, nearest pairs first; unlinked
// seeds start new tracks. Post-processing writes the track IDs of the tracks at least minTrajLength frames long
// into the seed and tracking masks. The tracks are handed to the data wrapper as engine trajectories.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FENDEVO;
using MotilityTracking_m;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        private sealed class SeedPoint
        {
            public int Frame, Label, Size, X0, Y0, X1, Y1;
            public double X, Y;
        }

        private sealed class SeedTracks
        {
            public readonly List<List<SeedPoint>> Tracks = new List<List<SeedPoint>>();
            public readonly List<IntPtr> Native = new List<IntPtr>();
        }

        private static readonly ConditionalWeakTable<MotilityTracking_DataWrapper, SeedTracks> seedTracks = new ConditionalWeakTable<MotilityTracking_DataWrapper, SeedTracks>();

        public static bool Mt2d_MotilityTrackApplyOnConf(int t, SVImage prevTrackingMask, SVImage prevSeedMask, SVImage trackingMask, SVImage nextSeedMask,
            SVImage prevConfImage, SVImage prevSeed, SVImage confImage, SVImage seedMask, SVImage seedCandidateMask, SVImage mask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTracking_DataWrapper trackingData, bool isFirstFrame, bool isLastFrame)
        {
            return TrackSeeds(t, confImage, mask, seedMask, trackingParams, trackingData);
        }

        public static bool Mt2d_MotilityTrackApplyOnPhaseContrast(int t,
            SVImage prevConfImage3, SVImage prevSeedMask3, SVImage prevSeedCandidateMask3,
            SVImage prevConfImage2, SVImage prevSeedMask2, SVImage prevSeedCandidateMask2,
            SVImage prevConfImage, SVImage prevSeedMask, SVImage prevSeedCandidateMask,
            SVImage prevMask, SVImage nextConfImage, SVImage nextSeedMask, SVImage currSeedCandidateMask, SVImage nextMask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTracking_DataWrapper trackingData, bool isFirstFrame, bool isLastFrame)
        {
            return TrackSeeds(t, nextConfImage, nextMask, nextSeedMask, trackingParams, trackingData);
        }

        public static bool Mt2d_MotilityTrackingPostProcessing(int t, SVImage image, SVImage seedMask, SVImage trackingMask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTracking_DataWrapper trackingData, int minTrajLength, int tStop, bool doPolar, bool doPolarLocal)
        {
            if (seedMask == null || trackingMask == null || trackingData == null) return false;
            var labelToId = new Dictionary<int, int>();
            List<List<SeedPoint>> tracks = seedTracks.GetOrCreateValue(trackingData).Tracks;
            for (int i = 0; i < tracks.Count; i++)
            {
                SeedPoint p = tracks[i].FirstOrDefault(s => s.Frame == t);
                if (p != null && tracks[i].Last().Frame - tracks[i][0].Frame + 1 >= minTrajLength) labelToId[p.Label] = i + 1;
            }
            int[,] seeds = ReadLabels(seedMask);
            int w = Math.Min(seedMask.Width, trackingMask.Width), h = Math.Min(seedMask.Height, trackingMask.Height);
            int maxSeed = MaxValue(seedMask), maxTrack = MaxValue(trackingMask);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int id;
                    bool kept = labelToId.TryGetValue(seeds[x, y], out id);
                    seedMask.SetPixel(x, y, kept ? Math.Min(maxSeed, id) : 0);
                    trackingMask.SetPixel(x, y, kept ? Math.Min(maxTrack, id) : 0);
                }
            return true;
        }

        private static bool TrackSeeds(int t, SVImage confImage, SVImage mask, SVImage seedMask, MotilityTrackingParamsWrapper trackingParams, MotilityTracking_DataWrapper trackingData)
        {
            if (seedMask == null || trackingParams == null || trackingData == null) return false;
            List<Blob> blobs = null;
            if (mask != null && mask.IsAllocated && mask.Width > 0) blobs = Blobs(mask, v => v != 0);
            if ((blobs == null || blobs.Count == 0) && confImage != null && confImage.IsAllocated && confImage.Width > 0)
            {
                int max = 0;
                for (int y = 0; y < confImage.Height; y++) for (int x = 0; x < confImage.Width; x++) max = Math.Max(max, confImage.GetPixel(x, y));
                blobs = Blobs(confImage, v => v >= Math.Max(1, max / 2.0));
            }
            blobs = (blobs ?? new List<Blob>()).Where(b => (trackingParams.minObjectSize <= 0 || b.Pixels.Count >= trackingParams.minObjectSize)
                && (trackingParams.maxObjectSize <= 0 || b.Pixels.Count <= trackingParams.maxObjectSize)).ToList();

            int w = seedMask.Width, max2 = MaxValue(seedMask);
            for (int y = 0; y < seedMask.Height; y++) for (int x = 0; x < w; x++) seedMask.SetPixel(x, y, 0);
            var seeds = new List<SeedPoint>();
            for (int b = 0; b < blobs.Count; b++)
            {
                var s = new SeedPoint { Frame = t, Label = b + 1, Size = blobs[b].Pixels.Count, X = blobs[b].X, Y = blobs[b].Y, X0 = int.MaxValue, Y0 = int.MaxValue, X1 = -1, Y1 = -1 };
                foreach (int px in blobs[b].Pixels)
                {
                    int x = px % (mask != null && mask.Width > 0 ? mask.Width : confImage.Width), y = px / (mask != null && mask.Width > 0 ? mask.Width : confImage.Width);
                    s.X0 = Math.Min(s.X0, x); s.Y0 = Math.Min(s.Y0, y); s.X1 = Math.Max(s.X1, x); s.Y1 = Math.Max(s.Y1, y);
                    if (x < w && y < seedMask.Height) seedMask.SetPixel(x, y, Math.Min(max2, s.Label));
                }
                seeds.Add(s);
            }

            SeedTracks state = seedTracks.GetOrCreateValue(trackingData);
            List<List<SeedPoint>> tracks = state.Tracks;
            int latest = tracks.Select(tr => tr.Last().Frame).Where(f => f < t).DefaultIfEmpty(int.MinValue).Max();
            var pairs = new List<Tuple<double, int, int>>();
            for (int s = 0; s < seeds.Count; s++)
                for (int k = 0; k < tracks.Count; k++)
                {
                    SeedPoint end = tracks[k].Last();
                    if (end.Frame != latest) continue;
                    double d = Math.Sqrt(Math.Pow(end.X - seeds[s].X, 2) + Math.Pow(end.Y - seeds[s].Y, 2));
                    if (d <= trackingParams.maxSearchRange) pairs.Add(Tuple.Create(d, s, k));
                }
            int[] link = Enumerable.Repeat(-1, seeds.Count).ToArray();
            var used = new HashSet<int>();
            foreach (var pair in pairs.OrderBy(p => p.Item1))
                if (link[pair.Item2] < 0 && used.Add(pair.Item3)) link[pair.Item2] = pair.Item3;
            for (int s = 0; s < seeds.Count; s++)
                if (link[s] >= 0) tracks[link[s]].Add(seeds[s]); else tracks.Add(new List<SeedPoint> { seeds[s] });

            SetNativeTrajectories(state, trackingData);
            return true;
        }

        /// <summary>Hands the tracks to the data wrapper as engine trajectories (one point per frame of the span; frames skipped repeat the earlier point).</summary>
        private static unsafe void SetNativeTrajectories(SeedTracks state, MotilityTracking_DataWrapper trackingData)
        {
            var wrappers = new List<MotilityTracking_TrajectoryWrapper>();
            var native = new List<IntPtr>();
            for (int i = 0; i < state.Tracks.Count; i++)
            {
                List<SeedPoint> track = state.Tracks[i];
                int start = track[0].Frame, length = track.Last().Frame - start + 1;
                IntPtr pointsPtr = Marshal.AllocHGlobal(sizeof(MotilityTracking_TrackPoint) * length);
                IntPtr trajPtr = Marshal.AllocHGlobal(sizeof(MotilityTracking_Trajectory));
                native.Add(pointsPtr); native.Add(trajPtr);
                MotilityTracking_TrackPoint* points = (MotilityTracking_TrackPoint*)pointsPtr;
                SeedPoint last = track[0];
                for (int f = 0, k = 0; f < length; f++)
                {
                    if (k < track.Count && track[k].Frame == start + f) last = track[k++];
                    points[f] = default(MotilityTracking_TrackPoint);
                    points[f].frameNum = start + f;
                    points[f].objectSize = last.Size;
                    points[f].state = last.Frame == start + f ? ObjectTracking_m.TrajectoryPoint.ALG_STABLE_STATE_VAL() : 0;
                    points[f].xLoc = last.X; points[f].yLoc = last.Y;
                    points[f].roiX0 = last.X0; points[f].roiY0 = last.Y0; points[f].roiX1 = last.X1; points[f].roiY1 = last.Y1;
                }
                MotilityTracking_Trajectory* traj = (MotilityTracking_Trajectory*)trajPtr;
                *traj = default(MotilityTracking_Trajectory);
                traj->trackId = i + 1; traj->startFrame = start; traj->length = length;
                traj->parentId = traj->child1Id = traj->child2Id = -1;
                traj->points = points;
                var wrapper = new MotilityTracking_TrajectoryWrapper();
                wrapper.Native = trajPtr;
                wrappers.Add(wrapper);
            }
            trackingData.Trajectories = wrappers.ToArray();
            foreach (IntPtr p in state.Native) Marshal.FreeHGlobal(p);
            state.Native.Clear();
            state.Native.AddRange(native);
        }
    }
}

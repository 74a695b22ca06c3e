// Stands in for the motility-tracking entry points of AlgInterface_m.SVCellAlgInterfaceWrapper that 018
// (SVTracking) calls. A plain stand-in, no motion model: the objects of a frame are the labelled objects of
// its mask (pixels of one label value; in 3-D, of one value across the slices), each is linked to the
// nearest track end of the neighbouring frame within MaxSearchRange (nearest pairs first, one object per
// track), and the mask is relabelled with the track IDs. 2-D frames are tracked by the data's own
// MotilityTrackingDataWrapper.TrackFrame (012's stand-in); 3-D frames by the same rule on 3-D centroids.
using System;
using System.Collections.Generic;
using System.Linq;
using FENDEVO;
using MotilityTracking_m;
using ObjectTracking_m;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        public static bool MotilityTrackApply(int t, SVImage prevImage, SVImage prevMask, SVImage image, SVImage mask, SVImage outMask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTrackingDataWrapper trackingData, bool isFirstFrame, bool isLastFrame,
            bool doPolar, bool doPolarLocal, bool considerOpticalFlow, bool incremental)
        {
            if (mask == null || outMask == null || trackingParams == null || trackingData == null) return false;
            int[,] labels = ReadLabels(mask);
            if (!trackingData.TrackFrame(t, mask, trackingParams)) return false;
            WriteTrackIds(outMask, labels, trackingData.Trajectories, t);
            return true;
        }

        /// <summary>Keeps the pixels of the tracks that have a point at frame t (mask holds track IDs); others become 0.</summary>
        public static bool labelMaskWithOverlapState(int t, SVImage mask, MotilityTrackingDataWrapper trackingData)
        {
            if (mask == null || trackingData == null) return false;
            var present = new HashSet<int>(trackingData.Trajectories.Where(tr => tr.StartFrame <= t && t <= tr.EndFrame).Select(tr => tr.ID));
            KeepLabels(mask, present.Contains);
            return true;
        }

        /// <summary>Clears the pixels (mask holds track IDs) of the tracks shorter than minTrajLength frames.</summary>
        public static bool RemoveShortTrajectoryMasks(int t, SVImage mask, MotilityTrackingDataWrapper trackingData, int minTrajLength)
        {
            if (mask == null || trackingData == null) return false;
            var shortTracks = new HashSet<int>(trackingData.Trajectories.Where(tr => tr.FrameCount < minTrajLength).Select(tr => tr.ID));
            KeepLabels(mask, id => !shortTracks.Contains(id));
            return true;
        }

        /// <summary>Tracks frame t's 3-D objects (currMask) forward from the tracks that end at the previous frame.</summary>
        public static bool MotilityTrack3DApply(int t, SVImageStack prevImage, SVImageStack prevMask, SVImageStack currImage, SVImageStack currMask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTrackingDataWrapper trackingData, bool isFirstFrame, bool isLastFrame)
        {
            return Track3D(t, currMask, trackingParams, trackingData, true);
        }

        /// <summary>Tracks frame t's 3-D objects (currMask) backward from the tracks that start at the following frame.</summary>
        public static bool MotilityBackTrack3D(int t, SVImageStack prevImage, SVImageStack prevMask, SVImageStack currImage, SVImageStack currMask,
            MotilityTrackingParamsWrapper trackingParams, MotilityTrackingDataWrapper trackingData, bool isFirstFrame, bool isLastFrame)
        {
            return Track3D(t, currMask, trackingParams, trackingData, false);
        }

        private static int[,] ReadLabels(SVImage img)
        {
            int[,] v = new int[img.Width, img.Height];
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                    v[x, y] = img.GetPixel(x, y);
            return v;
        }

        private static void KeepLabels(SVImage mask, Func<int, bool> keep)
        {
            for (int y = 0; y < mask.Height; y++)
                for (int x = 0; x < mask.Width; x++)
                {
                    int v = mask.GetPixel(x, y);
                    if (v != 0 && !keep(v)) mask.SetPixel(x, y, 0);
                }
        }

        private static int MaxValue(SVImage img)
        {
            return img.Precision >= 31 ? int.MaxValue : (1 << img.Precision) - 1;
        }

        /// <summary>Each object pixel of frame t gets the ID of the track whose point at t has its label and covers it.</summary>
        private static void WriteTrackIds(SVImage outMask, int[,] labels, MotilityTrajectory[] tracks, int t)
        {
            int w = Math.Min(outMask.Width, labels.GetLength(0)), h = Math.Min(outMask.Height, labels.GetLength(1));
            int[,] ids = new int[w, h];
            foreach (MotilityTrajectory tr in tracks)
            {
                TrajectoryPoint p = tr[t - tr.StartFrame];
                if (p == null || p.FrameNum != t) continue;
                for (int y = Math.Max(0, (int)p.RoiY0); y <= Math.Min(h - 1, (int)p.RoiY1); y++)
                    for (int x = Math.Max(0, (int)p.RoiX0); x <= Math.Min(w - 1, (int)p.RoiX1); x++)
                        if (labels[x, y] == p.ID) ids[x, y] = tr.ID;
            }
            int max = MaxValue(outMask);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    outMask.SetPixel(x, y, Math.Min(max, ids[x, y]));
        }

        private sealed class Object3D
        {
            public int Label, Size;
            public double X, Y, Z;
            public int X0 = int.MaxValue, Y0 = int.MaxValue, X1 = -1, Y1 = -1;
        }

        private static bool Track3D(int t, SVImageStack mask, MotilityTrackingParamsWrapper trackingParams, MotilityTrackingDataWrapper trackingData, bool forward)
        {
            if (mask == null || trackingParams == null || trackingData == null) return false;
            int depth = mask.Depth;
            var objects = new Dictionary<int, Object3D>();
            var slices = new int[depth][,];
            for (int z = 0; z < depth; z++)
            {
                SVImage slice = mask.GetImage(z);
                slices[z] = ReadLabels(slice);
                for (int y = 0; y < slice.Height; y++)
                    for (int x = 0; x < slice.Width; x++)
                    {
                        int v = slices[z][x, y];
                        if (v == 0) continue;
                        Object3D o;
                        if (!objects.TryGetValue(v, out o)) objects[v] = o = new Object3D { Label = v };
                        o.Size++; o.X += x; o.Y += y; o.Z += z;
                        o.X0 = Math.Min(o.X0, x); o.Y0 = Math.Min(o.Y0, y); o.X1 = Math.Max(o.X1, x); o.Y1 = Math.Max(o.Y1, y);
                    }
            }
            List<Object3D> kept = objects.Values.Where(o => (trackingParams.minObjectSize <= 0 || o.Size >= trackingParams.minObjectSize)
                && (trackingParams.maxObjectSize <= 0 || o.Size <= trackingParams.maxObjectSize)).ToList();
            foreach (Object3D o in kept) { o.X /= o.Size; o.Y /= o.Size; o.Z /= o.Size; }

            // Track ends next to frame t: the last point of tracks ending at t-1 (forward), the first point of tracks starting at t+1 (backward).
            List<MotilityTrajectory> tracks = trackingData.Trajectories.ToList();
            var pairs = new List<Tuple<double, int, int>>();
            for (int i = 0; i < kept.Count; i++)
                for (int k = 0; k < tracks.Count; k++)
                {
                    MotilityTrajectory tr = tracks[k];
                    if (forward ? tr.EndFrame != t - 1 : tr.StartFrame != t + 1) continue;
                    TrajectoryPoint e = forward ? tr[tr.FrameCount - 1] : tr[0];
                    double d = Math.Sqrt(Math.Pow(e.XLoc - kept[i].X, 2) + Math.Pow(e.YLoc - kept[i].Y, 2) + Math.Pow(e.ZLoc - kept[i].Z, 2));
                    if (d <= trackingParams.maxSearchRange) pairs.Add(Tuple.Create(d, i, k));
                }
            int[] link = Enumerable.Repeat(-1, kept.Count).ToArray();
            var usedTracks = new HashSet<int>();
            foreach (var pair in pairs.OrderBy(p => p.Item1))
                if (link[pair.Item2] < 0 && usedTracks.Add(pair.Item3)) link[pair.Item2] = pair.Item3;

            var labelToId = new Dictionary<int, int>();
            int nextId = tracks.Count == 0 ? 1 : tracks.Max(tr => tr.ID) + 1;
            for (int i = 0; i < kept.Count; i++)
            {
                MotilityTrajectory old = link[i] >= 0 ? tracks[link[i]] : null;
                int n = old == null ? 1 : old.FrameCount + 1;
                MotilityTrajectory grown = new MotilityTrajectory(n);
                grown.ID = old == null ? nextId++ : old.ID;
                grown.StartFrame = old == null || !forward ? t : old.StartFrame;
                grown.EndFrame = old == null || forward ? t : old.EndFrame;
                grown.FrameCount = n;
                grown.MaxLength = n;
                int offset = forward ? 0 : 1;
                for (int k = 0; old != null && k < old.FrameCount; k++) grown[k + offset].setFrom(old[k]);
                TrajectoryPoint p = grown[forward ? n - 1 : 0];
                p.ID = kept[i].Label;
                p.XLoc = kept[i].X; p.YLoc = kept[i].Y; p.ZLoc = kept[i].Z;
                p.FrameNum = t;
                p.ObjectSize = kept[i].Size;
                p.RoiX0 = kept[i].X0; p.RoiY0 = kept[i].Y0; p.RoiX1 = kept[i].X1; p.RoiY1 = kept[i].Y1;
                p.State = TrajectoryPoint.ALG_STABLE_STATE_VAL();
                for (int k = 0; k < n; k++) grown[k].TrajPos = k;
                if (old == null) tracks.Add(grown); else tracks[link[i]] = grown;
                labelToId[kept[i].Label] = grown.ID;
            }
            trackingData.Trajectories = tracks.ToArray();

            for (int z = 0; z < depth; z++)
            {
                SVImage slice = mask.GetImage(z);
                int max = MaxValue(slice);
                for (int y = 0; y < slice.Height; y++)
                    for (int x = 0; x < slice.Width; x++)
                    {
                        int id;
                        slice.SetPixel(x, y, labelToId.TryGetValue(slices[z][x, y], out id) ? Math.Min(max, id) : 0);
                    }
            }
            return true;
        }
    }
}

// Stands in for TrackingPlugin_m.TrackingPluginWrapper, the wrapper around an external frame-pair tracking
// plug-in. A plain stand-in: the parameter file holds "name = value" lines (minObjectSize, maxObjectSize,
// maxSearchRange; others ignored); each frame pair is tracked by the motility data's own nearest-centroid
// linking (MotilityTrackingDataWrapper.TrackFrame), and the segmentation mask gets each object's track ID.
// Every call returns 0 on success and -1 on failure, as the plug-in's error codes do.
using System;
using System.Globalization;
using System.IO;
using FENDEVO;
using MotilityTracking_m;

namespace TrackingPlugin_m
{
    public class TrackingPluginWrapper
    {
        private static MotilityTrackingParamsWrapper parameters;
        private static bool initialized;

        public static int InitializeTracking_m()
        {
            initialized = true;
            parameters = new MotilityTrackingParamsWrapper();
            return 0;
        }

        public static int EndTracking_m()
        {
            if (!initialized) return -1;
            initialized = false;
            parameters = null;
            return 0;
        }

        public static int LoadParameters_m(string parameterFilePath)
        {
            if (string.IsNullOrEmpty(parameterFilePath) || !File.Exists(parameterFilePath)) return -1;
            MotilityTrackingParamsWrapper p = new MotilityTrackingParamsWrapper();
            foreach (string line in File.ReadAllLines(parameterFilePath))
            {
                string[] kv = line.Split('=');
                int value;
                if (kv.Length != 2 || !int.TryParse(kv[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) continue;
                switch (kv[0].Trim())
                {
                    case "minObjectSize": p.minObjectSize = value; break;
                    case "maxObjectSize": p.maxObjectSize = value; break;
                    case "maxSearchRange": p.maxSearchRange = value; break;
                }
            }
            parameters = p;
            return 0;
        }

        /// <summary>Tracks the objects of the current mask (labelled objects) against the tracks ending at the previous frame.</summary>
        public static int TrackFramePair_m(int frameIndex, SVImage prevImage, SVImage prevMask, SVImage image, SVImage mask, SVImage segMask, MotilityTrackingDataWrapper trackingData)
        {
            if (parameters == null || mask == null || segMask == null || trackingData == null) return -1;
            if (!trackingData.TrackFrame(frameIndex, mask, parameters)) return -1;
            int w = Math.Min(mask.Width, segMask.Width), h = Math.Min(mask.Height, segMask.Height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    segMask.SetPixel(x, y, 0);
            foreach (MotilityTrajectory t in trackingData.Trajectories)
            {
                if (t.EndFrame != frameIndex) continue;
                int label = t[t.FrameCount - 1].ID;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (mask.GetPixel(x, y) == label) segMask.SetPixel(x, y, t.ID);
            }
            return 0;
        }

        /// <summary>Ends a tracking run; in this stand-in the tracks are complete after each frame pair, so only the data is checked.</summary>
        public static int UpdateTracking_m(MotilityTrackingDataWrapper trackingData)
        {
            if (trackingData == null) return -1;
            return 0;
        }
    }
}

/*
 * Picks a display color for a tracked feature under one of several coloring modes. GetSegmentColor
 * dispatches on the mode to the GetColorBy methods. These read the tracking state, the step from
 * the predecessor, the lineage root, the trajectory head's label, the Z position or the distance
 * to a neighbor. The overload that takes a selection flag lightens the result. The two color
 * tables are public static fields shared by every caller.
 */
using System.Drawing;
using DravoNia.Utility;
using System.Windows.Forms;

namespace DravoNia.Imaging {
    public static class TrackColoring {
        /// <summary>
        /// Indexed by the tracking state value, and the trailing comments name the state each slot
        /// is used for.
        /// </summary>
        public static Color[] TrackingStateColors = new Color[] {
                       Color.Red,
                       Color.LimeGreen,
                       Color.Yellow, // Decay = 2,
					   Color.Yellow, // Static_Stationary = 3,
					   Color.Yellow, // Static_Linked = 4,
					   Color.Purple, // Static_Diffusion = 5,
					   Color.Purple, // Static_Active = 6,
					   Color.Aqua, // Merging_Linear = 7,
					   Color.Aqua, // Merging_Interacting = 8,
					   Color.Aqua, // Merging_Multi = 9,
					   Color.Orange, // MergingSplit_Interacting = 10,
					   Color.Orange, // MergingSplit_Multi = 11,
					   Color.Red, // Splitting_Linear = 12,
					   Color.Red, // Splitting_Interacting = 13,
					   Color.Red, // Splitting_Multi = 14,
					   Color.Red, // MultiLink_Unknown = 15,
					   Color.LightCoral, // Error = 16,
					   Color.Plum, // Diffusion = 17,
					   Color.Plum, // Active = 18,
					   Color.Red, // Used only for the first of compound segments
                       Color.Red, // Used only for the first of compound segments
                      };
        /// <summary>
        /// Four base colors blended by DrawUtil.BlendColors; GetColorByDirection picks from this
        /// table according to the direction of a movement.
        /// </summary>
        public static Color[] ColorsByDirection = DrawUtil.BlendColors(
            new Color[] { Color.Red, Color.Cyan, Color.Lime, Color.Gold },
            64);

        public static Color GetColorByState(Feature obj) {
            if (obj == null) return Color.Empty;
            return GetColorByState(obj.TrackingState);
        }

        public static Color GetColorByState(int trackingState) {
            // States outside the table, including negative ones, fall back to red instead of
            // throwing.
            if (trackingState < 0 || trackingState >= TrackingStateColors.Length) return Color.Red;
            return TrackingStateColors[trackingState];
        }

        public static Color GetColorByDirection(Feature obj) {
            // Needs a predecessor, because the vector runs from the predecessor's XY location to
            // this feature's and ignores Z. Without a predecessor, or with fewer than two table
            // colors, the result is Color.Empty.
            if (obj == null || obj.Predecessor == null || ColorsByDirection.Length < 2) return Color.Empty;

            PointF v0 = new PointF((float)obj.Predecessor.Location.X, (float)obj.Predecessor.Location.Y);
            PointF v1 = new PointF((float)obj.Location.X, (float)obj.Location.Y);
            return DrawUtil.GetVectorColor(v0, v1, ColorsByDirection);
        }

        public static Color GetColorByLineage(Feature obj) {
            // Starts at the trajectory head and follows the cached head's Parent until none is
            // left, so every feature descending from one root gets that root label's contrast
            // color. A null feature uses label 0.
            if (obj != null) {
                obj = obj.TrajectoryHead;
                while (obj.TrajectoryHeadCached.Parent != null)
                    obj = obj.TrajectoryHeadCached.Parent; // climb up lineage to the start
            }

            return DrawUtil.GetContrastColor(obj == null ? 0 : obj.Label, true);
        }

        public static Color GetColorByTrackNumber(Feature fieldFeature) {
            // The color comes from the cached trajectory head's label, not from the feature's own
            // label.
            if (fieldFeature != null) return DrawUtil.GetRandomColor(fieldFeature.TrajectoryHeadCached.Label);
            return Color.Red;
        }

        public static Color GetColorByZDepth(Feature fieldFeature) {
            if (fieldFeature != null && fieldFeature.TrajectoryHeadCached.Field != null) {
                // The ratio is Z clamped to the field's depth count and divided by that count, so
                // Z 4 of 10 depths gives 0.4. Without depths the ratio stays 1.
                float ratio = 1;
                if (fieldFeature.TrajectoryHeadCached.Field.Extent.GetDepthCount() > 0) {
                    int maxHue = fieldFeature.TrajectoryHeadCached.Field.Extent.GetDepthCount();
                    int hue = MathUtil.Clamp(fieldFeature.Z, maxHue);
                    ratio = ((float)hue) / ((float)maxHue);
                }

                return DrawUtil.GetColorLinear(ratio, DrawUtil.heatMapColorsLight);
            }
            return Color.Red;
        }

        public static Color GetColorByVelocity(Feature fieldFeature) {
            if (fieldFeature != null && fieldFeature.TrajectoryHeadCached.Field != null) {
                if (fieldFeature.Predecessor != null || fieldFeature.Successor != null) {
                    // The predecessor is preferred over the successor. The XYZ distance to it is
                    // normalized between the field's lowest and highest velocity, so lowest 2,
                    // highest 10 and distance 6 give 0.5. A feature with neither neighbor is drawn
                    // red.
                    Feature neighbor = fieldFeature.Predecessor != null ? fieldFeature.Predecessor : fieldFeature.Successor;
                    float velocity = (float)fieldFeature.DistanceXYZ(neighbor);
                    float ratio = (velocity - fieldFeature.TrajectoryHeadCached.Field.LowestVelocity) / (fieldFeature.TrajectoryHeadCached.Field.HighestVelocity - fieldFeature.TrajectoryHeadCached.Field.LowestVelocity);
                    return DrawUtil.GetColorLinear(ratio, DrawUtil.heatMapColorsLight);
                }
            }
            return Color.Red;
        }

		public static Color GetSegmentColor(Feature obj, TrackColoringMode mode) {
            switch (mode) {
                case TrackColoringMode.State:
                    return GetColorByState(obj);
                case TrackColoringMode.Direction:
                    return GetColorByDirection(obj);
                case TrackColoringMode.Lineage:
                    return GetColorByLineage(obj);
                case TrackColoringMode.TrackNumber:
                    return GetColorByTrackNumber(obj);
                case TrackColoringMode.ZDepth:
                    return GetColorByZDepth(obj);
                case TrackColoringMode.Velocity:
                    return GetColorByVelocity(obj);
                default:
                    return Color.Red;
            }
        }

        public static Color GetSegmentColor(Feature obj, TrackColoringMode mode, bool selected) {
            // Selected segments use a lightened version of the mode color from
            // ControlPaint.LightLight.
            if (selected)
                return ControlPaint.LightLight(GetSegmentColor(obj, mode));
            else
                return GetSegmentColor(obj, mode);
        }

        public static Color GetBrighterColor(Color c) {
            return ControlPaint.LightLight(c);
        }
    }
}

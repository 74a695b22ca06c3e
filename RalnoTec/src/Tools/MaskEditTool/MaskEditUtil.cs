using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.WizardRecipes;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    /// <summary>
    /// Helpers of the mask edit tool: finding a mask by ID, writing drawn shapes into masks, shape
    /// outlines (line rectangles, sphere and cube polygon stacks), single mask pixels, and measuring the
    /// edited frames again.
    /// </summary>
    public static class MaskEditUtil
    {
        internal static readonly LogMessenger Msg = new LogMessenger("MaskEditUtil");

        /// <summary>The field's mask whose ID is maskID (looked for among the channel's masks first), or null.</summary>
        public static Image GetMaskImageByGUID(Field field, int channelIndex, Guid maskID)
        {
            if (field == null || field.Masks == null)
                return null;
            return field.GetMasks(channelIndex).FirstOrDefault(m => m != null && m.ID == maskID)
                ?? field.Masks.FirstOrDefault(m => m != null && m.ID == maskID);
        }

        /// <summary>
        /// Writes each overlay into its mask: the pixels inside its polygon (each polygon of a 3-D
        /// stack on its own plane, from Shape.Z up) at the shape's T are set (addToMask; the shape's
        /// label, or the mask's maximum value) or cleared. Image-processing shapes grow (add) or shrink
        /// (remove) the objects of the mask plane (only those of Shape.SelectedSampleIDs for the selected-objects
        /// shape) by Shape.Width pixels.
        /// </summary>
        public static void CreateMaskFromOverlays(List<MaskEditOverlay> overlays, Field field, int channelIndex, bool addToMask)
        {
            foreach (MaskEditOverlay overlay in overlays)
            {
                MaskEditShape shape = overlay.Shape;
                Image mask = shape == null ? null : GetMaskImageByGUID(field, channelIndex, shape.MaskID);
                if (mask == null)
                    continue;
                int value = addToMask ? (shape.Label > 0 ? shape.Label : (int)mask.MaxPixelValue) : 0;
                int t = Math.Max(0, shape.T);
                switch (shape.ShapeType)
                {
                    case EditShapeType.imageProcessingOperation:
                    case EditShapeType.imageProcessingOperationSelectedObjects:
                        for (int z = 0; z < mask.Depth; z++)
                            GrowOrShrink(mask, z, t, Math.Max(1, shape.Width), addToMask, shape.ShapeType != EditShapeType.imageProcessingOperationSelectedObjects ? null :
                                new HashSet<int>(field.GetObjects(mask, z, t, true).Where(f => shape.SelectedSampleIDs.Contains(f.SampleID)).Select(f => f.Label)));
                        break;
                    case EditShapeType.imageProcessingOperationPlane:
                        if (shape.IpPoints != null)
                            foreach (Point3F p in shape.IpPoints)
                                SetPixel(mask, (int)p.X, (int)p.Y, (int)p.Z, t, value);
                        break;
                    case EditShapeType.shape3D:
                        if (shape.PolyStack != null)
                            for (int i = 0; i < shape.PolyStack.Count; i++)
                                Fill(mask, shape.PolyStack[i].Points, shape.Z + i, t, value);
                        break;
                    default:
                        Fill(mask, shape.Poly.Points, Math.Max(0, shape.Z), t, value);
                        break;
                }
            }
        }

        private static void SetPixel(Image mask, int x, int y, int z, int t, int value)
        {
            if (x >= 0 && y >= 0 && z >= 0 && x < mask.Width && y < mask.Height && z < mask.Depth && t < mask.Span)
                mask.SetPixel(z, t, x, y, value);
        }

        private static void Fill(Image mask, PointF[] points, int z, int t, int value)
        {
            if (points == null || points.Length < 3 || z >= mask.Depth)
                return;
            float top = points.Min(p => p.Y), bottom = points.Max(p => p.Y), left = points.Min(p => p.X), right = points.Max(p => p.X);
            for (int y = Math.Max(0, (int)top); y <= Math.Min(mask.Height - 1, (int)Math.Ceiling(bottom)); y++)
                for (int x = Math.Max(0, (int)left); x <= Math.Min(mask.Width - 1, (int)Math.Ceiling(right)); x++)
                    if (Inside(points, x + 0.5f, y + 0.5f))
                        mask.SetPixel(z, t, x, y, value);
        }

        /// <summary>Even-odd rule: a ray from (x, y) to the right crosses the outline an odd number of times.</summary>
        private static bool Inside(PointF[] points, float x, float y)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
                if ((points[i].Y > y) != (points[j].Y > y) &&
                    x < (points[j].X - points[i].X) * (y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X)
                    inside = !inside;
            return inside;
        }

        /// <summary>
        /// Dilates (grow) into the background or erodes the non-zero pixels of one plane with a square of
        /// radius r; only the objects whose labels are given when labels is set.
        /// </summary>
        private static void GrowOrShrink(Image mask, int z, int t, int r, bool grow, HashSet<int> labels)
        {
            int w = mask.Width, h = mask.Height;
            int[,] src = new int[w, h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    src[x, y] = mask.GetPixel(x, y, z, t);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int found = src[x, y];
                    if (!grow && labels != null && !labels.Contains(found))
                        continue;
                    for (int dy = -r; dy <= r && (grow ? found == 0 : found != 0); dy++)
                        for (int dx = -r; dx <= r; dx++)
                        {
                            int xx = x + dx, yy = y + dy;
                            int v = xx < 0 || yy < 0 || xx >= w || yy >= h ? 0 : src[xx, yy];
                            if (grow && v != 0 && (labels == null || labels.Contains(v))) { found = v; break; }
                            if (!grow && v == 0) { found = 0; break; }
                        }
                    if (found != src[x, y])
                        mask.SetPixel(z, t, x, y, found);
                }
        }

        /// <summary>The closed rectangle around the segment p1-p2, width wide (a square around p1 when they meet).</summary>
        public static PointF[] inflatedRect(PointF p1, PointF p2, float width)
        {
            float half = width / 2f;
            float dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            float ux = len > 0 ? dx / len : 1f, uy = len > 0 ? dy / len : 0f;
            float nx = -uy * half, ny = ux * half;
            PointF a = new PointF(p1.X - ux * half, p1.Y - uy * half), b = new PointF(p2.X + ux * half, p2.Y + uy * half);
            return new[]
            {
                new PointF(a.X + nx, a.Y + ny), new PointF(b.X + nx, b.Y + ny),
                new PointF(b.X - nx, b.Y - ny), new PointF(a.X - nx, a.Y - ny),
            };
        }

        private static List<Polygon> Stack(float z, float halfHeight, Func<float, PointF[]> slice)
        {
            List<Polygon> stack = new List<Polygon>();
            for (int plane = (int)(z - halfHeight); plane <= (int)(z + halfHeight); plane++)
            {
                PointF[] points = slice(plane - z);
                if (points == null)
                    continue;
                Polygon poly = new Polygon();
                poly.Points = points;
                poly.Closed = true;
                stack.Add(poly);
            }
            return stack;
        }

        /// <summary>Circles (32-gons) of a sphere of radius halfWidth around (x, y, z), one per plane.</summary>
        public static List<Polygon> CreateSphereStack(float x, float y, float z, float halfWidth, float halfHeight)
        {
            return Stack(z, halfHeight, dz =>
            {
                float f = halfHeight > 0 ? 1f - dz * dz / (halfHeight * halfHeight) : 1f;
                if (f < 0) return null;
                float r = halfWidth * (float)Math.Sqrt(f);
                return Enumerable.Range(0, 32).Select(i => new PointF(x + r * (float)Math.Cos(i * Math.PI / 16), y + r * (float)Math.Sin(i * Math.PI / 16))).ToArray();
            });
        }

        /// <summary>Squares of side 2 * halfWidth around (x, y), one per plane from z - halfHeight to z + halfHeight.</summary>
        public static List<Polygon> CreateCubeStack(float x, float y, float z, float halfWidth, float halfHeight)
        {
            return Stack(z, halfHeight, dz => new[]
            {
                new PointF(x - halfWidth, y - halfWidth), new PointF(x + halfWidth, y - halfWidth),
                new PointF(x + halfWidth, y + halfWidth), new PointF(x - halfWidth, y + halfWidth),
            });
        }

        /// <summary>Writes value at loc into the gallery's active mask; redraws the gallery when refresh is set.</summary>
        public static void SetOnePixelMask(FieldGallery gallery, FourCoord loc, int value, bool refresh)
        {
            if (gallery == null || gallery.ActiveFov == null || gallery.ActiveChannelMask == null)
                return;
            Image mask = ImagingUtility.GetMask(gallery.ActiveFov, gallery.ActiveChannelMask.Channel, gallery.ActiveChannelMask.Mask);
            if (mask == null)
                return;
            SetPixel(mask, (int)loc.X, (int)loc.Y, (int)loc.Z, (int)loc.T, value);
            if (refresh)
                gallery.Refresh();
        }

        /// <summary>
        /// Applies the wizard measurement recipe of the procedure (the recipe whose ID is procedureGuid)
        /// again to every frame the tool edited, then forgets the edited frames. Nothing happens without
        /// such a recipe.
        /// </summary>
        public static void RemeasureFrames(MaskEditTool tool, Guid procedureGuid)
        {
            if (tool == null || procedureGuid == Guid.Empty || tool.EditedTimeframes == null || tool.EditedTimeframes.Count == 0)
                return;
            WizardMeasurementRecipe recipe = FieldManagement.GetRecipesInProcedures<WizardMeasurementRecipe>(true)
                .Select(p => p.Item2).OfType<WizardMeasurementRecipe>().FirstOrDefault(r => r.ID == procedureGuid);
            if (recipe == null)
                return;
            foreach (EditedTimeframe edited in tool.EditedTimeframes.ToList())
            {
                string error = string.Empty;
                if (edited.Field != null && !recipe.ApplyMeasurementRecipe(edited.Field, new DummyJobController(),
                        DataManager.GetSingleFrameRange(edited.Z, edited.T), ref error))
                    Msg.Error("Re-measuring {0} failed: {1}", edited.Field.Name, error);
            }
            tool.EditedTimeframes.Clear();
        }
    }
}

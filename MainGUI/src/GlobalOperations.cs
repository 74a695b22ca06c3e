using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;

using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using Action = System.Action;

using Image = DravoNia.Imaging.Image;
using Range = DravoNia.Utility.Range;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// A box in the voxel grid of a FOV: origin and size in x, y and z.
    /// </summary>
    public struct Rectangle3I
    {
        public int X, Y, Z, Width, Height, Depth;

        public Rectangle3I(int x, int y, int z, int width, int height, int depth)
        {
            X = x; Y = y; Z = z; Width = width; Height = height; Depth = depth;
        }
    }

    /// <summary>
    /// Operations used across the application: progress dialogs, recent files, measurement name
    /// formatting, FOV cloning, cropping and projection, and small window helpers.
    /// </summary>
    public static class GlobalOperations
    {
        private static readonly LogMessenger Msg = new LogMessenger("GlobalOperations");

        /// <summary>
        /// Model tag holding the map from displayed measurement names to the original names.
        /// </summary>
        public const string MeasurementNameMappingTag = "MeasurementNameMapping";

        #region Progress

        /// <summary>
        /// Shows a progress dialog that follows the controller until its outermost job finishes;
        /// Cancel aborts the jobs. The top bar is shown when more than one FOV or recipe is run.
        /// </summary>
        public static void CreateAndLinkProgressDialog(ProgressJobController controller, int fovCount, int recipeCount, string title)
        {
            if (controller == null)
                return;
            MainForm main = MainForm.Instance;
            if (main != null && main.InvokeRequired)
            {
                main.Invoke(new Action(() => CreateAndLinkProgressDialog(controller, fovCount, recipeCount, title)));
                return;
            }
            ProgressDialog dialog = new ProgressDialog(controller, fovCount > 1 || recipeCount > 1, title);
            if (main != null && main.Visible)
                dialog.Show(main);
            else
                dialog.Show();
        }

        /// <summary>As above, the dialog owned by a WPF window (SVRecognition's wizards).</summary>
        public static void CreateAndLinkProgressDialog(ProgressJobController controller, int fovCount, int recipeCount, string title, System.Windows.Window owner)
        {
            IntPtr handle = owner == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(owner).Handle;
            if (controller == null || handle == IntPtr.Zero)
            {
                CreateAndLinkProgressDialog(controller, fovCount, recipeCount, title);
                return;
            }
            NativeWindow ownerWindow = new NativeWindow();
            ownerWindow.AssignHandle(handle);
            ProgressDialog dialog = new ProgressDialog(controller, fovCount > 1 || recipeCount > 1, title);
            dialog.FormClosed += (s, e) => ownerWindow.ReleaseHandle();
            dialog.Show(ownerWindow);
        }

        private sealed class ProgressDialog : Form
        {
            private readonly ProgressJobController controller;
            private readonly ProgressBar topBar = new ProgressBar();
            private readonly ProgressBar bottomBar = new ProgressBar();
            private readonly Label description = new Label();
            private readonly Button cancel = new Button();
            private bool finished;

            public ProgressDialog(ProgressJobController controller, bool showTopBar, string title)
            {
                this.controller = controller;
                Text = title;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                ShowInTaskbar = false;
                MinimizeBox = MaximizeBox = false;
                ClientSize = new Size(360, showTopBar ? 120 : 95);

                description.SetBounds(10, 8, 340, 20);
                topBar.SetBounds(10, 32, 340, 18);
                topBar.Visible = showTopBar;
                bottomBar.SetBounds(10, showTopBar ? 56 : 32, 340, 18);
                cancel.Text = "Cancel";
                cancel.SetBounds(275, showTopBar ? 86 : 60, 75, 25);
                cancel.Click += (s, e) => controller.KillAllJobs();
                Controls.AddRange(new Control[] { description, topBar, bottomBar, cancel });

                controller.ProgressChanged += HandleProgress;
                controller.ProgressFinished += HandleFinished;
                if (MainForm.Instance != null)
                    MainForm.Instance.ProgressDialogOpen = true;
                Update();
            }

            private void HandleProgress(object sender, EventArgs e)
            {
                if (IsDisposed)
                    return;
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(Update));
                    return;
                }
                Update();
            }

            private void HandleFinished(object sender, EventArgs e)
            {
                if (IsDisposed)
                    return;
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(Finish));
                    return;
                }
                Finish();
            }

            private new void Update()
            {
                description.Text = controller.GetCurrentDescription();
                topBar.Value = ToPercent(controller.TopBarProgress);
                bottomBar.Value = ToPercent(topBar.Visible ? controller.BottomBarProgress : controller.TopBarProgress);
            }

            private static int ToPercent(double fraction)
            {
                if (double.IsNaN(fraction))
                    return 0;
                return (int)Math.Round(Math.Max(0, Math.Min(1, fraction)) * 100);
            }

            private void Finish()
            {
                if (finished)
                    return;
                finished = true;
                Close();
            }

            protected override void OnFormClosed(FormClosedEventArgs e)
            {
                controller.ProgressChanged -= HandleProgress;
                controller.ProgressFinished -= HandleFinished;
                if (MainForm.Instance != null)
                    MainForm.Instance.ProgressDialogOpen = false;
                base.OnFormClosed(e);
            }
        }

        #endregion

        #region Recent files

        /// <summary>
        /// The list with path moved (or added) to the front, without duplicates, at most max long.
        /// </summary>
        public static string[] UpdateRecentFiles(string[] files, int max, string path)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(path))
                list.Add(path);
            if (files != null)
            {
                foreach (string f in files)
                {
                    if (!string.IsNullOrEmpty(f) && !list.Contains(f, StringComparer.OrdinalIgnoreCase))
                        list.Add(f);
                }
            }
            if (max >= 0 && list.Count > max)
                list.RemoveRange(max, list.Count - max);
            return list.ToArray();
        }

        /// <summary>
        /// The list with every path moved (or added) to the front, the first path first.
        /// </summary>
        public static string[] UpdateRecentFiles(string[] files, int max, string[] paths)
        {
            for (int i = paths.Length - 1; i >= 0; i--)
                files = UpdateRecentFiles(files, max, paths[i]);
            return files;
        }

        /// <summary>
        /// Fills the menu with one numbered item per file (the path in the item's Tag), clicked
        /// through click; a "Clear list" item is added when clear is given. The menu is disabled
        /// when there are no files.
        /// </summary>
        public static void AddRecentlyUsedFiles(BaseItem menu, Form owner, EventHandler click, EventHandler clear, string[] files)
        {
            if (menu == null)
                return;
            menu.SubItems.Clear();
            files = files ?? new string[0];
            for (int i = 0; i < files.Length; i++)
            {
                ButtonItem item = new ButtonItem("RecentFile" + i, string.Format("&{0} {1}", i + 1, Path.GetFileName(files[i])));
                item.Tag = files[i];
                if (click != null)
                    item.Click += click;
                menu.SubItems.Add(item);
            }
            if (clear != null && files.Length > 0)
            {
                ButtonItem clearItem = new ButtonItem("RecentFileClear", "Clear list");
                clearItem.BeginGroup = true;
                clearItem.Click += clear;
                menu.SubItems.Add(clearItem);
            }
            menu.Enabled = files.Length > 0;
            if (owner != null)
                owner.Refresh();
        }

        #endregion

        #region Measurement names

        /// <summary>
        /// Unit suffix for an exponent: nothing for 1, a superscript (or "^n" when not
        /// superscript) otherwise.
        /// </summary>
        public static string FormatExponent(int exponent, bool superscript)
        {
            if (exponent == 1 || exponent == 0 || exponent == int.MinValue)
                return string.Empty;
            if (!superscript)
                return "^" + exponent;
            const string digits = "\u2070\u00B9\u00B2\u00B3\u2074\u2075\u2076\u2077\u2078\u2079";
            string text = exponent < 0 ? "\u207B" : string.Empty;
            foreach (char c in Math.Abs(exponent).ToString())
                text += digits[c - '0'];
            return text;
        }

        /// <summary>
        /// The original measurement name behind a displayed (renamed) one.
        /// </summary>
        public static string LookupOriginalMeasurementName(Field fov, string measurement)
        {
            if (fov == null || measurement == null)
                return measurement;
            var map = ImagingUtility.GetModelTagObject(fov, -1, -1, MeasurementNameMappingTag)
                as Dictionary<string, KeyValuePair<string, int>>;
            KeyValuePair<string, int> original;
            if (map != null && map.TryGetValue(measurement, out original) && !string.IsNullOrEmpty(original.Key))
                return original.Key;
            return measurement;
        }

        /// <summary>
        /// The measurement name with its unit in the FOV's calibration, e.g. "Area (µm²)".
        /// </summary>
        public static string FormatMeasurementNamesWithCalibration(Field fov, string measurement, FourRes res, bool export)
        {
            if (res == null || res.IsDefault)
                return FormatMeasurementNamesWithCalibration(fov, measurement, "px", "frame", export);
            return FormatMeasurementNamesWithCalibration(fov, measurement,
                FourRes.Abbreviate(res.XYUnit), FourRes.Abbreviate(res.TUnit), export);
        }

        /// <summary>
        /// The measurement name with its unit built from the distance and time unit labels and the
        /// measurement's degree, e.g. "Speed (µm/s)". A measurement without units keeps its name.
        /// </summary>
        public static string FormatMeasurementNamesWithCalibration(Field fov, string measurement, string distanceUnit, string timeUnit, bool export = false)
        {
            if (string.IsNullOrEmpty(measurement))
                return measurement;
            DegreeCombo degree = DataManager.Instance.GetDegree(LookupOriginalMeasurementName(fov, measurement));
            if (degree == null || degree.IsEmpty)
                return measurement;

            string numerator = string.Empty, denominator = string.Empty;
            AppendUnit(degree.Distance.Exponent, distanceUnit, !export, ref numerator, ref denominator);
            AppendUnit(degree.Time.Exponent, timeUnit, !export, ref numerator, ref denominator);
            if (numerator.Length == 0 && denominator.Length == 0)
                return measurement;
            string unit = numerator.Length > 0 ? numerator : "1";
            if (denominator.Length > 0)
                unit += "/" + denominator;
            return string.Format("{0} ({1})", measurement, unit);
        }

        private static void AppendUnit(int exponent, string unit, bool superscript, ref string numerator, ref string denominator)
        {
            if (exponent == 0 || exponent == int.MinValue || string.IsNullOrEmpty(unit))
                return;
            string part = unit + FormatExponent(Math.Abs(exponent), superscript);
            if (exponent > 0)
                numerator += (numerator.Length > 0 ? "\u00B7" : "") + part;
            else
                denominator += (denominator.Length > 0 ? "\u00B7" : "") + part;
        }

        #endregion

        #region FOVs and lists

        /// <summary>
        /// Copies the measurements of the FOV and of its objects (within range) to their clones:
        /// idmap maps each original id to the clone's id, objmap the clone ids to the clones.
        /// </summary>
        public static void CloneMeasurements(Field source, ZTRange range, Dictionary<Guid, Guid> idmap, Dictionary<Guid, IModel> objmap)
        {
            if (source == null || idmap == null)
                return;

            Dictionary<Guid, IModel> originals = new Dictionary<Guid, IModel>();
            originals[source.ID] = source;
            foreach (IModel o in source.Objects)
            {
                if (o != null)
                    originals[o.ID] = o;
            }

            ZTRange full = ZTRange.GetRange(source);
            Range tRange = (range == null || range.T == null || range.T.IsNotBounded) ? full.T : range.T;
            int tStep = Math.Max(1, tRange.Interval);

            foreach (KeyValuePair<Guid, Guid> pair in idmap)
            {
                IModel original, clone = null;
                if (!originals.TryGetValue(pair.Key, out original))
                    continue;
                if (objmap == null || !objmap.TryGetValue(pair.Value, out clone) || clone == null)
                    clone = ObjectManager.Instance.GetObject(original.GetType(), pair.Value);
                if (clone == null)
                    continue;

                int from = DataManager.Instance.GetSampleID(original);
                if (from < 0)
                    continue;
                int to = DataManager.Instance.AcquireSampleID(clone);

                foreach (string measure in DataManager.Instance.GetStatMeasures(from, false))
                    DataManager.Instance.AddStat(measure, to, DataManager.Instance.GetValue(measure, from, double.NaN));

                foreach (string measure in DataManager.Instance.GetSeriesMeasures(from))
                {
                    for (int t = tRange.Min; t <= tRange.Max; t += tStep)
                    {
                        double value = DataManager.Instance.GetValueAt(measure, from, 0, t);
                        if (!double.IsNaN(value))
                            DataManager.Instance.AddSeries(measure, to, t - tRange.Min, value, false);
                    }
                }
            }
        }

        /// <summary>
        /// Puts newFov in the place of oldFov: it takes the old name and list positions, and the
        /// old FOV is removed.
        /// </summary>
        public static void ReplaceFov(Field oldFov, Field newFov)
        {
            if (oldFov == null || newFov == null || oldFov == newFov)
                return;

            foreach (FieldList list in ObjectManager.Instance.GetObjects<FieldList>().ToList())
            {
                int index = list.Fields.IndexOf(oldFov);
                if (index >= 0)
                    list.Fields[index] = newFov;
            }

            string name = oldFov.Name;
            ObjectManager.Instance.Remove(oldFov);
            if (newFov.Owner == null)
                ObjectManager.Instance.Import(newFov);
            ObjectManager.Instance.AssignName(newFov, name);
        }

        /// <summary>
        /// Clones the list for a wizard's undo cache without registering the clones ("hidden").
        /// </summary>
        public static FieldList CloneHiddenList(FieldList list, ZTMRange range)
        {
            if (list == null)
                return null;
            if (range == null || range.IsAllInfinite)
                return list.Clone(true, true, true);
            return new FieldList(list.Fields.Select(f => f.Crop(range, true)).ToList());
        }

        /// <summary>
        /// Frees the image data of a hidden list made by CloneHiddenList and empties it.
        /// </summary>
        public static void ClearHiddenList(FieldList list)
        {
            if (list == null)
                return;
            foreach (Field field in list.Fields)
            {
                foreach (Image mask in field.Masks)
                    Msg.Try(mask.Delete);
                foreach (Image channel in field.Channels)
                    Msg.Try(channel.Delete);
            }
            list.Clear();
        }

        /// <summary>
        /// A new name for a procedure of the type, based on baseName and unique among them.
        /// </summary>
        public static string GetDefaultProcedureName(string baseName, Type type)
        {
            return ObjectManager.Instance.GetValidName(baseName, type, string.Empty);
        }

        /// <summary>
        /// Applies the recipe to the FOVs through the module that owns it.
        /// </summary>
        public static void ApplyRecipeByOwner(IRecipe recipe, Field[] fields)
        {
            SVModule.ApplyByOwner(recipe, fields, false, new DummyJobController(), null);
        }

        /// <summary>
        /// Runs the action with the object manager's events held back.
        /// </summary>
        public static void SuppressEventBlock(Action action)
        {
            ObjectManager om = ObjectManager.Instance;
            bool old = om.SuppressEvents;
            om.SuppressEvents = true;
            try
            {
                action();
            }
            finally
            {
                om.SuppressEvents = old;
            }
        }

        #endregion

        #region Intensity, projection and cropping

        /// <summary>
        /// The intensity mapping of an image: fitted to its pixel range when autoAdjust is set,
        /// otherwise its assigned (or preview) mapping or the full range of its depth.
        /// </summary>
        public static IntensityMap GetChannelMapping(Image image, bool autoAdjust)
        {
            if (image == null)
                return null;
            int deviceMax = image.Precision >= 31 ? int.MaxValue : (1 << image.Precision) - 1;
            if (!autoAdjust)
                return image.AssignedMapping ?? image.PreviewMapping ?? new IntensityMap((image.Precision + 7) / 8);

            PixelStats stats = new PixelStats(image);
            stats.GetHistogram();
            int lower = stats.IncrMin, upper = stats.IncrMax;
            if (lower > upper)
                return new IntensityMap((image.Precision + 7) / 8);
            if (lower == upper)
                upper = Math.Min(deviceMax, lower + 1);
            return new IntensityMap(deviceMax, lower, upper);
        }

        private enum Projection { Max, Min, Mean, Median }

        /// <summary>
        /// Projects the z planes of src in zRange (max, mean, median or min per pixel, as the
        /// projection function's name says) into the single plane of dst for every time point, and
        /// adds dst to the field as a channel.
        /// </summary>
        public static void MipProjection(Enum function, Image src, Range zRange, Image dst, ref Field field)
        {
            string name = function.ToString().ToUpperInvariant();
            Projection kind = name.Contains("MEDIAN") ? Projection.Median
                : (name.Contains("MEAN") || name.Contains("AVERAGE")) ? Projection.Mean
                : name.Contains("MIN") ? Projection.Min : Projection.Max;

            List<int> planes = new List<int>();
            if (zRange == null || zRange.IsNotBounded)
                planes.AddRange(Enumerable.Range(0, src.ZLen));
            else
                for (int z = zRange.Min; z <= zRange.Max && z < src.ZLen; z += Math.Max(1, zRange.Interval))
                    if (z >= 0) planes.Add(z);

            for (int t = 0; t < src.TLen; t++)
                dst.SetPixels(0, t, Project(src, kind, planes, t));

            if (field != null)
                field.InsertChannel(dst, field.Channels.Count + 1, src.Name);
        }

        private static byte[] Project(Image src, Projection function, List<int> planes, int t)
        {
            int bytes = Math.Max(1, (src.Precision + 7) / 8);
            int count = src.Width * src.Height;
            byte[] result = new byte[count * bytes];
            if (planes.Count == 0)
                return result;

            long[][] values = new long[planes.Count][];
            for (int p = 0; p < planes.Count; p++)
            {
                byte[] raw = src.GetPixels(planes[p], t, true);
                long[] v = new long[count];
                for (int i = 0; i < count; i++)
                {
                    long x = 0;
                    for (int b = 0; b < bytes; b++)
                        x |= (long)raw[i * bytes + b] << (8 * b);
                    v[i] = x;
                }
                values[p] = v;
            }

            long[] column = new long[planes.Count];
            for (int i = 0; i < count; i++)
            {
                for (int p = 0; p < planes.Count; p++)
                    column[p] = values[p][i];
                long r;
                switch (function)
                {
                    case Projection.Min: r = column.Min(); break;
                    case Projection.Mean: r = (long)Math.Round(column.Average()); break;
                    case Projection.Median:
                        Array.Sort(column);
                        r = column.Length % 2 == 1 ? column[column.Length / 2]
                            : (column[column.Length / 2 - 1] + column[column.Length / 2]) / 2;
                        break;
                    default: r = column.Max(); break;
                }
                for (int b = 0; b < bytes; b++)
                    result[i * bytes + b] = (byte)(r >> (8 * b));
            }
            return result;
        }

        /// <summary>
        /// The volume region to work on in the active frame: the selected volume region of its
        /// active channel, mask and time point.
        /// </summary>
        public static Rectangle3I getVolumeRegionSelection()
        {
            RecognitionFrame frame = MainForm.Instance == null ? null : MainForm.Instance.ActiveRecognitionFrame;
            Field fov = frame == null ? null : frame.ActiveFov;
            if (fov == null)
                return new Rectangle3I();
            return getVolumeRegionSelection(fov, frame.Viewer.ActiveChannelIndex, frame.Viewer.ActiveMaskIndex, frame.T);
        }

        /// <summary>
        /// The box where the three views of the (last) selected volume region agree: the XY view
        /// holds x and y, the YZ view z along its X, the XZ view z along its Y; a view without a
        /// drawing spans its whole view. The whole FOV volume when no volume region is selected.
        /// </summary>
        public static Rectangle3I getVolumeRegionSelection(Field fov, int chan, int mask, int t)
        {
            ArrayList regions = ImagingUtility.GetVolumeRegions(fov, chan, mask, t, false, false);
            RegionDrawing3D region = regions == null ? null : regions.OfType<RegionDrawing3D>().LastOrDefault(r => r.Selected);
            if (region == null)
                return new Rectangle3I(0, 0, 0, fov.BaseGrid.Width, fov.BaseGrid.Height, fov.BaseDepth);
            RectangleF xy = ViewBounds(region.DrawingXY, region.BoundsXY);
            RectangleF yz = ViewBounds(region.DrawingYZ, region.BoundsYZ);
            RectangleF xz = ViewBounds(region.DrawingXZ, region.BoundsXZ);
            int x = (int)Math.Max(xy.X, xz.X), y = (int)Math.Max(xy.Y, yz.Y), z = (int)Math.Max(yz.X, xz.Y);
            return new Rectangle3I(x, y, z, (int)Math.Min(xy.Right, xz.Right) - x, (int)Math.Min(xy.Bottom, yz.Bottom) - y,
                (int)Math.Min(yz.Right, xz.Bottom) - z);
        }

        private static RectangleF ViewBounds(RegionDrawing drawing, Rectangle view)
        {
            RectangleF bounds = drawing == null ? view : DrawUtil.Frame(drawing.Shape.Points);
            bounds.Offset(-view.X, -view.Y);
            return bounds;
        }

        private static Field CropField(Field fov, Rectangle3I region)
        {
            ZTRange range = new ZTRange(new Range(region.Z, region.Z + Math.Max(1, region.Depth) - 1), Range.Infinite);
            Rectangle area = new Rectangle(region.X, region.Y, region.Width, region.Height);
            if (area.Width <= 0 || area.Height <= 0)
                area = new Rectangle(Point.Empty, fov.BaseGrid);
            Dictionary<Guid, Guid> idmap;
            Dictionary<Guid, IModel> objmap;
            return (Field)fov.Clone(range, false, area, true, true, true, true, true, true, out idmap, out objmap, null);
        }

        private static void Register(Field field, string name)
        {
            ObjectManager.Instance.Import(field);
            ObjectManager.Instance.AssignName(field,
                ObjectManager.Instance.GetValidName(name, field.GetType(), string.Empty));
        }

        /// <summary>
        /// A new FOV holding the region of the FOV, registered under "&lt;name&gt;_Crop".
        /// </summary>
        public static Field createCroppedField(Field fov, Rectangle3I region)
        {
            Field crop = CropField(fov, region);
            Register(crop, fov.Name + "_Crop");
            return crop;
        }

        /// <summary>
        /// A new single-plane FOV with the maximum intensity projection of the region, registered
        /// under "&lt;name&gt;_MIP".
        /// </summary>
        public static Field createCroppedMaxProjection(Field fov, Rectangle3I region, IJobController controller)
        {
            Field crop = CropField(fov, region);
            Field mip = crop.Crop(new ZTRange(new Range(0, 0), Range.Infinite), false);
            using (IJob job = controller.StartJob(crop.Channels.Count, "Maximum projection"))
            {
                for (int i = 0; i < crop.Channels.Count && i < mip.Channels.Count; i++)
                {
                    Image src = crop.Channels[i];
                    List<int> planes = Enumerable.Range(0, src.ZLen).ToList();
                    for (int t = 0; t < src.TLen; t++)
                        mip.Channels[i].SetPixels(0, t, Project(src, Projection.Max, planes, t));
                    job.Advance();
                }
            }
            Register(mip, fov.Name + "_MIP");
            return mip;
        }

        /// <summary>
        /// Crops the FOV to the volume region and shows the new FOV.
        /// </summary>
        public static void createVolumeRegionCrop(Field fov)
        {
            if (fov == null)
                return;
            ViewManager.Instance.Display(createCroppedField(fov, getVolumeRegionSelection()));
        }

        /// <summary>
        /// Adds to the active FOV a mask that marks (label 1) every pixel set in any of its masks.
        /// </summary>
        public static void OnCreateRGBCombinedMask()
        {
            RecognitionFrame frame = MainForm.Instance == null ? null : MainForm.Instance.ActiveRecognitionFrame;
            Field field = frame == null ? null : frame.ActiveFov;
            if (field == null)
                return;
            List<Image> masks = field.Masks.Cast<Image>().Where(m => m != null).ToList();
            if (masks.Count == 0)
            {
                MainForm.Info("The image has no masks to combine.");
                return;
            }

            Image combined = field.CreateDefaultMask(0);
            int outBytes = Math.Max(1, (combined.Precision + 7) / 8);
            int count = combined.Width * combined.Height;
            for (int t = 0; t < combined.TLen; t++)
            {
                for (int z = 0; z < combined.ZLen; z++)
                {
                    byte[] result = new byte[count * outBytes];
                    foreach (Image mask in masks)
                    {
                        if (mask.Width != combined.Width || mask.Height != combined.Height || z >= mask.ZLen || t >= mask.TLen)
                            continue;
                        int inBytes = Math.Max(1, (mask.Precision + 7) / 8);
                        byte[] raw = mask.GetPixels(z, t, true);
                        for (int i = 0; i < count; i++)
                        {
                            for (int b = 0; b < inBytes; b++)
                            {
                                if (raw[i * inBytes + b] != 0)
                                {
                                    result[i * outBytes] = 1;
                                    break;
                                }
                            }
                        }
                    }
                    combined.SetPixels(z, t, result);
                }
            }
            field.AddMask(combined, 0);
            MainForm.Instance.UpdateModel(field);
        }

        #endregion

        #region Windows

        /// <summary>
        /// Makes a frame (a recognition frame shown maximized in the main window) for a docked
        /// wizard.
        /// </summary>
        public static RecognitionFrame createDockedFrame(MainForm main)
        {
            RecognitionFrame frame = new RecognitionFrame();
            if (MainForm.IsMdiMode && main != null)
                frame.MdiParent = main;
            frame.WindowState = FormWindowState.Maximized;
            frame.Show();
            return frame;
        }

        /// <summary>
        /// Restores and maximizes a maximized frame again, so its layout follows the window.
        /// </summary>
        public static void RemaximizeFrame(Form frame)
        {
            if (frame == null || frame.WindowState != FormWindowState.Maximized)
                return;
            frame.SuspendLayout();
            frame.WindowState = FormWindowState.Normal;
            frame.WindowState = FormWindowState.Maximized;
            frame.ResumeLayout(true);
        }

        /// <summary>
        /// Detaches the control and all its children from the system preference events, so the
        /// closed control can be collected.
        /// </summary>
        public static void removeControlTreePrefs(Control control)
        {
            if (control == null)
                return;
            foreach (Control child in control.Controls)
                removeControlTreePrefs(child);
            UnhookPrefObject(control);
        }

        /// <summary>
        /// Detaches the object from the system preference events.
        /// </summary>
        public static void UnhookPrefObject(object subscriber)
        {
            if (subscriber != null)
                SystemEventsLeakFixer.Free(subscriber, false);
        }

        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public static void NavigateToUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            Msg.Try(() => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }), "Unable to open " + url, Level.Error);
        }

        /// <summary>
        /// Opens the folder (or the folder of the file) in the file browser.
        /// </summary>
        public static void OpenDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            if (!Directory.Exists(path))
                path = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                MainForm.Error("The folder does not exist.");
                return;
            }
            Msg.Try(() => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }), "Unable to open " + path, Level.Error);
        }

        /// <summary>
        /// Shows the properties of the recipe in a dialog.
        /// </summary>
        public static void DisplayProperties(IRecipe recipe)
        {
            if (recipe == null)
                return;
            using (Form dialog = new Form())
            {
                dialog.Text = recipe.Name + " Properties";
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowInTaskbar = false;
                dialog.Size = new Size(420, 520);
                PropertyGrid grid = new PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.SelectedObject = recipe;
                dialog.Controls.Add(grid);
                dialog.ShowDialog(MainForm.Instance);
            }
        }

        /// <summary>
        /// Lets the user edit rich text; returns the edited text, or the given text when cancelled.
        /// </summary>
        public static string DisplayRTFDialog(string rtf)
        {
            using (Form dialog = new Form())
            using (RichTextBox box = new RichTextBox())
            {
                dialog.Text = "Annotation";
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowInTaskbar = false;
                dialog.Size = new Size(520, 420);
                box.Dock = DockStyle.Fill;
                if (!string.IsNullOrEmpty(rtf))
                {
                    if (rtf.TrimStart().StartsWith("{\\rtf"))
                        box.Rtf = rtf;
                    else
                        box.Text = rtf;
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Height = 34;
                Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                dialog.Controls.Add(box);
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(MainForm.Instance) != DialogResult.OK)
                    return rtf;
                return box.Rtf;
            }
        }

        /// <summary>
        /// A window showing the content, sized to it.
        /// </summary>
        public static System.Windows.Window CreateContentWindow(object content, string title)
        {
            System.Windows.Window window = new System.Windows.Window();
            window.Title = title;
            window.Content = content;
            window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window.ShowInTaskbar = false;
            return window;
        }

        /// <summary>
        /// Shows the window centred on (and owned by) the main window; modal when asked.
        /// </summary>
        public static void OpenWpfWindowAtCenterApplication(System.Windows.Window window, bool modal)
        {
            if (window == null)
                return;
            if (MainForm.Instance != null)
                new System.Windows.Interop.WindowInteropHelper(window).Owner = MainForm.Instance.Handle;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }

        /// <summary>
        /// Shows the cylinder plot of the active frame in its own window.
        /// </summary>
        public static void DisplayCylinderPlot()
        {
            RecognitionFrame frame = MainForm.Instance == null ? null : MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open an image to show its cylinder plot.");
                return;
            }
            System.Windows.Window window = CreateContentWindow(new CylinderPlot(frame), "Cylinder Plot - " + frame.ActiveFov.Name);
            window.SizeToContent = System.Windows.SizeToContent.Manual;
            window.Width = 800;
            window.Height = 600;
            OpenWpfWindowAtCenterApplication(window, false);
        }

        #endregion
    }
}

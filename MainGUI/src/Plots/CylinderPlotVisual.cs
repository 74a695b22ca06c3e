/*
 * Builds a 3D scatter plot in cylindrical coordinates out of HelixToolkit visuals: one sphere per
 * data point under Spheres, and axis segments, tick marks, labels and grid crossings under Lines.
 * Six dependency properties drive it, and each change callback touches only its part: Points
 * rebuilds the spheres, Axis1 to Axis3 rebuild all lines, Sizes resizes existing children in
 * place, and Aspect stretches the whole visual while counter-scaling each sphere. GetPolar turns
 * (radius, angle in revolutions, height) into Cartesian points. Sphere index i stays tied to
 * Points.Input.Objects[i], which selection updates and hit testing rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit;
using DravoNia.Imaging;
using DravoNia.Utility;
using HelixToolkit.Wpf;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;


namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Three dimensional plot visualization.
    /// </summary>
    public sealed class CylinderPlotVisual : ModelVisual3D
    {
        /// <summary>
        /// Tolerance added to the upper bound of the tick loops so an accumulated floating-point
        /// step still reaches Range.Max.
        /// </summary>
        const double Err = 1e-6;
        /// <summary>
        /// Points per full revolution on rings; partial arcs get a proportional share.
        /// </summary>
        const int RingRes = 60;
        const int SphereRes = 20;

        /// <summary>
        /// Registers a dependency property whose change callback casts the owner back to
        /// CylinderPlotVisual and runs the given update method, so assigning the property redraws
        /// the affected part.
        /// </summary>
        static DependencyProperty Register<T>(string name, T defaultValue, Action<CylinderPlotVisual> update)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(CylinderPlotVisual), new UIPropertyMetadata(defaultValue, (s, e) => update((CylinderPlotVisual)s)));
        }

        public static readonly DependencyProperty PointsProperty = Register("Points", CpSeries.Default, s => s.UpdateData());
        public static readonly DependencyProperty AspectProperty = Register("Aspect", CpAspect.Default, s => s.UpdateTransforms());
        public static readonly DependencyProperty SizesProperty = Register("Sizes", CpSizes.Default, s => s.UpdateSizes());
        /// <summary>
        /// All three axes share one callback, so changing any axis clears and redraws every axis.
        /// </summary>
        public static readonly DependencyProperty Axis1Property = Register("Axis1", CpRule.Default, s => s.UpdateLines());
        public static readonly DependencyProperty Axis2Property = Register("Axis2", CpRule.Default, s => s.UpdateLines());
        public static readonly DependencyProperty Axis3Property = Register("Axis3", CpRule.Default, s => s.UpdateLines());

        public CpSeries Points { get { return (CpSeries)GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        public CpAspect Aspect { get { return (CpAspect)GetValue(AspectProperty); } set { SetValue(AspectProperty, value); } }
        public CpSizes Sizes { get { return (CpSizes)GetValue(SizesProperty); } set { SetValue(SizesProperty, value); } }

        public CpRule Axis1 { get { return (CpRule)GetValue(Axis1Property); } set { SetValue(Axis1Property, value); } }
        public CpRule Axis2 { get { return (CpRule)GetValue(Axis2Property); } set { SetValue(Axis2Property, value); } }
        public CpRule Axis3 { get { return (CpRule)GetValue(Axis3Property); } set { SetValue(Axis3Property, value); } }

        ModelVisual3D Spheres = new ModelVisual3D(); // spheres are slow, so only update when necessary
        ModelVisual3D Lines = new ModelVisual3D();   // lines must update on every movement
        /// <summary>
        /// Inverse of the Aspect scale, applied to each sphere about its own center so spheres stay
        /// round in the stretched plot; it stays (1,1,1) until Aspect changes.
        /// </summary>
        Vector3D CounterScale = new Vector3D(1, 1, 1);

        public CylinderPlotVisual()
        {
            // initialize each sub model
            Children.Add(Spheres);
            Children.Add(Lines);
        }

        void UpdateData()
        {
            // update the spheres
            Spheres.Children.Clear();
            AddPoints(Spheres);
        }

        void UpdateLines()
        {
            // update the rotating lines
            ClearScreenSpace(Lines);
            AddLine(Axis1, Lines);
            AddLine(Axis2, Lines);
            AddLine(Axis3, Lines);
        }

        static void ClearScreenSpace(ModelVisual3D parent)
        {
            // prevent memory leaks by
            // telling automatically removed things not to render
            foreach (var child in parent.Children)
            {
                // Screen-space visuals such as LinesVisual3D and PointsVisual3D keep updating on
                // rendering until IsRendering is false. This has to happen before Clear, since
                // removed children can no longer be reached.
                var ssvc = child as ScreenSpaceVisual3D;
                if (ssvc != null)
                    ssvc.IsRendering = false;
            }

            parent.Children.Clear();
        }

        void UpdateTransforms()
        {
            // X and Y both use DataX so the radial plane scales evenly and rings stay circular,
            // while Z uses DataZ. Example: DataX 2 and DataZ 0.5 give a plot scale of (2, 2, 0.5)
            // and a CounterScale of (0.5, 0.5, 2), so each sphere's net scale is 1.
            var g = new Transform3DGroup();

            // dimensionless since we normalized to the range [0,1]
            g.Children.Add(new ScaleTransform3D(Aspect.DataX, Aspect.DataX, Aspect.DataZ));
            Transform = g;

            // and remove your own scaling so that it always appears normal
            CounterScale = new Vector3D(1 / Aspect.DataX, 1 / Aspect.DataX, 1 / Aspect.DataZ);
            // The cast relies on Spheres holding only SphereVisual3D children, which is all
            // AddPoints adds.
            foreach (var sphere in Spheres.Children.Cast<SphereVisual3D>())
                sphere.Transform = new ScaleTransform3D(CounterScale, sphere.Center);
        }

        void UpdateSizes()
        {
            // update the point sizes
            for (int i = 0; i < Spheres.Children.Count; i++)
                ((SphereVisual3D)Spheres.Children[i]).Radius = GetSphereRadius(i);

            // and line stuff
            foreach (var child in Lines.Children)
            {
                LinesVisual3D lines = child as LinesVisual3D;
                PointsVisual3D points = child as PointsVisual3D;
                BillboardTextVisual3D text = child as BillboardTextVisual3D;
                // Each line child is matched by its type; a child of any other type is left
                // unchanged.
                if (lines != null)
                    lines.Thickness = Sizes.Lines;
                else if (points != null)
                    points.Size = Sizes.Markers;
                else if (text != null)
                    text.FontSize = Sizes.Font;
            }
        }

        public void UpdateSelection(Hashtable currentlySelectedIDs, int[] addedIDs, int[] removedIDs)
        {
            // n counts the expected recolorings so the scan can stop early. Example: two added IDs
            // and one removed ID give n = 3, and the loop ends at the third matching sphere
            // instead of visiting every sphere.
            int n = addedIDs.Length + removedIDs.Length;

            for (int i = 0; i < Spheres.Children.Count; i++)
            {
                // An ID present in both arrays is treated as added.
                if (addedIDs.Contains(Points.Input.Objects[i].SampleID))
                {
                    ((SphereVisual3D)Spheres.Children[i]).Material = GetSphereMaterial(i, true);
                    if (--n == 0) break;
                }
                else if (removedIDs.Contains(Points.Input.Objects[i].SampleID))
                {
                    ((SphereVisual3D)Spheres.Children[i]).Material = GetSphereMaterial(i, false);
                    if (--n == 0) break;
                }
            }
        }

        public Feature GetObject(IList<Viewport3DHelper.HitResult> hits)
        {
            // Only the first sphere hit counts; hits on lines or labels are skipped, and null
            // comes back when no sphere was hit.
            var hit = hits.FirstOrDefault(i => i.Visual is SphereVisual3D);
            if (hit != null)
            {
                // A sphere's child index equals its feature index because AddPoints adds one
                // sphere per coordinate, in Points order.
                int index = Spheres.Children.IndexOf(hit.Visual);
                if (CollUtil.CanIndex(index, Points.Input.Objects))
                {
                    return Points.Input.Objects[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the spheres to the visual.
        /// </summary>
        void AddPoints(ModelVisual3D parent)
        {
            // Selection is read once from DataLinker, so newly built spheres start with the right
            // highlight.
            var sampleIDs = DataLinker.Instance.GetSelectedSamples();
            for (int i = 0; i < Points.Coords.Length; i++)
            {
                bool selected = sampleIDs.Contains(Points.Input.Objects[i].SampleID);
                // The Transform uses the current CounterScale, so spheres built after an Aspect
                // change also come out round.
                SphereVisual3D sphere = new SphereVisual3D
                {
                    Center = Points.Coords[i],
                    Radius = GetSphereRadius(i),
                    Material = GetSphereMaterial(i, selected),
                    Transform = new ScaleTransform3D(CounterScale, Points.Coords[i]),
                    ThetaDiv = SphereRes,
                    PhiDiv = 10
                };
                parent.Children.Add(sphere);
            }
        }

        double GetSphereRadius(int i)
        {
            // Every point gets the same radius, Sizes.PointsAbs, whatever its index.
            return Sizes.PointsAbs;
        }

        Material GetSphereMaterial(int i, bool selected)
        {
            Brush diffuseBrush = new SolidColorBrush(Points.Colors[i]);
            double Shininess = 0.5;
            double SpecularExponent = 100;
            byte AmbientColor = 255;

            // diffuse makes it bright
            // ambient prevents it from being completely black
            // specular shows its shiny direction
            MaterialGroup m = new MaterialGroup();
            m.Children.Add(new DiffuseMaterial(diffuseBrush) { AmbientColor = Color.FromRgb(AmbientColor, AmbientColor, AmbientColor) });
            // Selected spheres get a lime emissive glow instead of the specular highlight, so they
            // stand out whatever the lighting.
            if (selected)
            {
                m.Children.Add(new EmissiveMaterial(Brushes.Lime));
            }
            else if (SpecularExponent > 0)
            {
                // 255 × 0.5 = 127.5, truncated by the byte cast to 127, giving a mid-gray
                // highlight.
                byte shininessColor = (byte)(255 * Shininess);
                Brush specBrh = new SolidColorBrush(Color.FromRgb(shininessColor, shininessColor, shininessColor));
                m.Children.Add(new SpecularMaterial(specBrh, SpecularExponent));
            }
            return m;
        }

        void AddLine(CpRule line, ModelVisual3D parent)
        {
            if (!line.Input.IsEnabled)
            {
                return;
            }
            // LinesVisual3D draws each consecutive pair of points as a separate segment, so
            // interior points are added twice to chain the segments into one path.
            if (line.Input.IsSegmentEnabled)
            {
                var lines = new LinesVisual3D { Color = line.Input.SegmentColor, Thickness = Sizes.Lines };
                lines.Points.Add(line.GetPoint(line.Range.Min));
                if (line.Input.Dimension == CpDim.Y)
                {
                    // more points on circles than anywhere else
                    int n = (int)Math.Ceiling(line.Range.Extent * RingRes);
                    for (int i = 1; i < n - 1; i++)
                    {
                        var p = GetPolar(line.V, MathUtil.Lerp((double)i / n, line.Range), line.U);
                        lines.Points.Add(p);
                        lines.Points.Add(p);
                    }
                }
                lines.Points.Add(line.GetPoint(line.Range.Max));
                parent.Children.Add(lines);
            }


            // Mark points are computed even when marks are off, because labels use them as
            // positions.
            var markPoints = line.GetPoints().ToArray();
            if (line.Input.IsMarkEnabled)
            {
                var points0 = new PointsVisual3D { Color = line.Input.MarkColor, Size = Sizes.Markers };
                points0.Points.AddRange(markPoints);
                parent.Children.Add(points0);
            }

            if (line.Input.IsLabelEnabled)
            {
                // The limits and vertical alignment are picked by the line's dimension from three
                // candidates given in X, Y, Z order.
                var limits = line.Input.Dimension.Select(Aspect.Bounds.GetX(), Aspect.Bounds.GetY(), Aspect.Bounds.GetZ());
                var valign = line.Input.Dimension.Select(VerticalAlignment.Top, VerticalAlignment.Bottom, VerticalAlignment.Bottom);
                int i = 0;

                // The i-th label sits on the i-th mark point, so this loop must not produce more
                // ticks than markPoints holds. Err lets Max survive rounding: with Min 0, Max 1
                // and Interval 0.1, ten steps sum to 0.9999999999999999, still below 1 + 1e-6, so
                // the label at 1 is drawn.
                for (double val = line.Range.Min; val < line.Range.Max + Err; val += line.Range.Interval, i++)
                {

                    var txt = new BillboardTextVisual3D
                    {
                        Text = MathUtil.Lerp(val, limits.Min, limits.Max).ToString("g3"),
                        FontSize = Sizes.Font,
                        Foreground = new SolidColorBrush(line.Input.LabelColor),
                        Position = markPoints[i],
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        VerticalAlignment = valign
                    };
                    parent.Children.Add(txt);
                }
            }

            if (line.Input.IsCrossingEnabled)
            {
                // The start and end of radial and vertical crossings come from box, the vessel
                // bounds normalized against Aspect.Bounds.
                var box = Aspect.Vessel.Normalize(Aspect.Bounds);
                for (double val = line.Range.Min; val < line.Range.Max + Err; val += line.Range.Interval)
                {
                    var cross0 = new LinesVisual3D { Color = line.Input.CrossingColor, Thickness = Sizes.Lines };
                    // Each tick gets one crossing line along CrossingDimension: a radial segment
                    // for X, a full ring for Y and a vertical segment for Z, with the tick value
                    // placed in the line's own dimension.
                    switch (line.Input.CrossingDimension)
                    {
                        case CpDim.X: // from x0 to x1
                            if (line.Input.Dimension == CpDim.Y)
                            {
                                cross0.Points.Add(GetPolar(box.X, val, line.U));
                                cross0.Points.Add(GetPolar(box.X + box.SizeX, val, line.U));
                            }
                            else
                            {
                                cross0.Points.Add(GetPolar(box.X, line.V, val));
                                cross0.Points.Add(GetPolar(box.X + box.SizeX, line.V, val));
                            }
                            break;
                        case CpDim.Y: // full circle
                            var x = line.Input.Dimension == CpDim.X ? val : line.U;
                            var z = line.Input.Dimension == CpDim.X ? line.V : val;
                            // The ring starts and ends at angle 0, with RingRes - 2 doubled
                            // interior points, so it closes; its last segment spans from 58/60 of
                            // a revolution back to 0.
                            var p0 = GetPolar(x, 0, z);
                            cross0.Points.Add(p0);
                            for (int i = 1; i < RingRes - 1; i++)
                            {
                                var p = GetPolar(x, (double)i / RingRes, z);
                                cross0.Points.Add(p);
                                cross0.Points.Add(p);
                            }
                            cross0.Points.Add(p0);
                            break;
                        case CpDim.Z: // from z0 to z1
                            if (line.Input.Dimension == CpDim.X)
                            {
                                cross0.Points.Add(GetPolar(val, line.U, box.Z));
                                cross0.Points.Add(GetPolar(val, line.U, box.Z + box.SizeZ));
                            }
                            else
                            {
                                cross0.Points.Add(GetPolar(line.V, val, box.Z));
                                cross0.Points.Add(GetPolar(line.V, val, box.Z + box.SizeZ));
                            }
                            break;
                    }
                    parent.Children.Add(cross0);
                }
            }

        }

        static Point3D GetPolar(double x, double y, double z) // angle is measured in revolutions (1 = 2pi)
        {
            // x is the radius and z the height. Example: y = 0.25 gives theta = π/2 and the point
            // (0, -x, z), while y = 0 gives (x, 0, z).
            double theta = 2 * Math.PI * y;
            return new Point3D(x * Math.Cos(theta), x * -Math.Sin(theta), z);
        }
    }
}

// Stands in for HelixToolkit.Wpf: a 3-D viewport (WPF Viewport3D with a camera that the mouse orbits and
// zooms), hit testing, and the visuals the program draws: spheres, lines, points, billboard text and a
// light setup. Plain stand-in for the drawing: lines and points are thin world-space boxes (the real
// toolkit draws them in screen space), text is a flat textured quad. Written from the program's callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>A viewport whose children are 3-D visuals; drag to orbit the camera, wheel to zoom.</summary>
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl
    {
        /// <summary>
        /// Imitates the Helix viewport and visuals on plain WPF 3-D. Beyond the differences named
        /// in the header, the camera here only orbits and zooms and has no panning.
        /// </summary>
        private readonly Viewport3D viewport = new Viewport3D();
        private Point last;

        public HelixViewport3D()
        {
            viewport.Camera = new PerspectiveCamera(new Point3D(0, -10, 5), new Vector3D(0, 10, -5), new Vector3D(0, 0, 1), 45);
            viewport.Children.Add(new DefaultLights());
            Content = new Border { Background = Brushes.Transparent, Child = viewport };
        }

        public Viewport3D Viewport { get { return viewport; } }
        public Visual3DCollection Children { get { return viewport.Children; } }

        public ProjectionCamera Camera
        {
            get { return viewport.Camera as ProjectionCamera; }
            set { viewport.Camera = value; }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            last = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
        }

        /// <summary>Orbits the camera around the point it looks at.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var cam = Camera;
            // Orbits while either the left or the right button is down. The library's default
            // gestures rotate with the right button only and pan with the middle button, which
            // this stub ignores.
            if (!IsMouseCaptured || cam == null || e.RightButton != MouseButtonState.Pressed && e.LeftButton != MouseButtonState.Pressed) return;
            var p = e.GetPosition(this);
            var d = p - last;
            last = p;
            var target = cam.Position + cam.LookDirection;
            var right = Vector3D.CrossProduct(cam.LookDirection, cam.UpDirection);
            if (right.Length == 0) return;
            var rot = new RotateTransform3D(new QuaternionRotation3D(
                new Quaternion(cam.UpDirection, -d.X * 0.5) * new Quaternion(right, -d.Y * 0.5)), target);
            cam.Position = rot.Transform(cam.Position);
            cam.LookDirection = target - cam.Position;
            cam.UpDirection = rot.Transform(cam.UpDirection);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var cam = Camera;
            if (cam == null) return;
            double f = e.Delta > 0 ? 0.9 : 1.1;
            var target = cam.Position + cam.LookDirection;
            cam.LookDirection *= f;
            cam.Position = target - cam.LookDirection;
        }
    }

    /// <summary>A visual holding the lights that AddLights puts in its group.</summary>
    public abstract class LightSetup : ModelVisual3D
    {
        protected LightSetup()
        {
            var group = new Model3DGroup();
            AddLights(group);
            Content = group;
        }

        protected abstract void AddLights(Model3DGroup lightGroup);
    }

    public class DefaultLights : LightSetup
    {
        protected override void AddLights(Model3DGroup lightGroup)
        {
            lightGroup.Children.Add(new AmbientLight(Color.FromRgb(80, 80, 80)));
            lightGroup.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
        }
    }

    /// <summary>Hit testing of a viewport.</summary>
    public static class Viewport3DHelper
    {
        public class HitResult
        {
            public double Distance { get; set; }
            public MeshGeometry3D Mesh { get; set; }
            public Model3D Model { get; set; }
            public Visual3D Visual { get; set; }
            public Point3D Position { get; set; }
        }

        /// <summary>Every model under the point, nearest first.</summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(viewport, null, r =>
            {
                var mesh = r as RayMeshGeometry3DHitTestResult;
                if (mesh != null)
                    hits.Add(new HitResult { Distance = mesh.DistanceToRayOrigin, Mesh = mesh.MeshHit, Model = mesh.ModelHit, Visual = mesh.VisualHit, Position = mesh.PointHit });
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }
    }

    /// <summary>A sphere mesh of ThetaDiv x PhiDiv segments.</summary>
    public class SphereVisual3D : ModelVisual3D
    {
        private readonly GeometryModel3D model = new GeometryModel3D();
        private Point3D center;
        private double radius = 1;
        private int thetaDiv = 30, phiDiv = 10;

        public SphereVisual3D()
        {
            model.Material = new DiffuseMaterial(Brushes.Blue);
            Content = model;
            Rebuild();
        }

        public Point3D Center { get { return center; } set { center = value; Rebuild(); } }
        public double Radius { get { return radius; } set { radius = value; Rebuild(); } }
        public int ThetaDiv { get { return thetaDiv; } set { thetaDiv = Math.Max(3, value); Rebuild(); } }
        public int PhiDiv { get { return phiDiv; } set { phiDiv = Math.Max(2, value); Rebuild(); } }
        public Material Material { get { return model.Material; } set { model.Material = value; } }

        private void Rebuild()
        {
            var mesh = new MeshGeometry3D();
            for (int p = 0; p <= phiDiv; p++)
            {
                double phi = Math.PI * p / phiDiv;
                for (int t = 0; t <= thetaDiv; t++)
                {
                    double theta = 2 * Math.PI * t / thetaDiv;
                    var n = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Sin(phi) * Math.Sin(theta), Math.Cos(phi));
                    mesh.Positions.Add(center + radius * n);
                    mesh.Normals.Add(n);
                }
            }
            int row = thetaDiv + 1;
            for (int p = 0; p < phiDiv; p++)
                for (int t = 0; t < thetaDiv; t++)
                {
                    int a = p * row + t, b = a + row;
                    mesh.TriangleIndices.Add(a); mesh.TriangleIndices.Add(b); mesh.TriangleIndices.Add(a + 1);
                    mesh.TriangleIndices.Add(a + 1); mesh.TriangleIndices.Add(b); mesh.TriangleIndices.Add(b + 1);
                }
            model.Geometry = mesh;
        }
    }

    /// <summary>A point list that can take many points at once; every change redraws its visual.</summary>
    public class Point3DList : ObservableCollection<Point3D>
    {
        public void AddRange(IEnumerable<Point3D> points) { foreach (var p in points) Add(p); }
    }

    /// <summary>Base of lines and points: a colour, a size and the points; IsRendering false hides it.</summary>
    public abstract class ScreenSpaceVisual3D : ModelVisual3D
    {
        /// <summary>World size of one unit of Thickness/Size: the program's plots span about one unit.</summary>
        protected const double UnitSize = 0.002;
        private readonly GeometryModel3D model = new GeometryModel3D();
        private Color color = Colors.Black;
        private bool isRendering = true;

        protected ScreenSpaceVisual3D()
        {
            Points = new Point3DList();
            Points.CollectionChanged += (s, e) => Rebuild();
            Content = model;
        }

        public Point3DList Points { get; private set; }

        public Color Color
        {
            get { return color; }
            set { color = value; Rebuild(); }
        }

        public bool IsRendering
        {
            get { return isRendering; }
            set { isRendering = value; Rebuild(); }
        }

        protected void Rebuild()
        {
            if (!isRendering) { model.Geometry = null; return; }
            var mesh = new MeshGeometry3D();
            BuildMesh(mesh);
            model.Geometry = mesh;
            var m = new EmissiveMaterial(new SolidColorBrush(color));
            model.Material = m;
            model.BackMaterial = m;
        }

        protected abstract void BuildMesh(MeshGeometry3D mesh);

        /// <summary>Adds an axis-aligned box between two corners.</summary>
        protected static void AddBox(MeshGeometry3D mesh, Point3D min, Point3D max)
        {
            int i0 = mesh.Positions.Count;
            for (int k = 0; k < 8; k++)
                mesh.Positions.Add(new Point3D((k & 1) == 0 ? min.X : max.X, (k & 2) == 0 ? min.Y : max.Y, (k & 4) == 0 ? min.Z : max.Z));
            int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            foreach (int f in faces) mesh.TriangleIndices.Add(i0 + f);
        }

        /// <summary>Adds a square prism of the given width from a to b.</summary>
        protected static void AddSegment(MeshGeometry3D mesh, Point3D a, Point3D b, double width)
        {
            var dir = b - a;
            if (dir.Length == 0) return;
            dir.Normalize();
            var u = Vector3D.CrossProduct(dir, Math.Abs(dir.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
            u.Normalize();
            var v = Vector3D.CrossProduct(dir, u);
            u *= width / 2; v *= width / 2;
            int i0 = mesh.Positions.Count;
            foreach (var p in new[] { a, b })
            {
                mesh.Positions.Add(p + u + v); mesh.Positions.Add(p + u - v);
                mesh.Positions.Add(p - u - v); mesh.Positions.Add(p - u + v);
            }
            for (int k = 0; k < 4; k++)
            {
                int k1 = (k + 1) % 4;
                mesh.TriangleIndices.Add(i0 + k); mesh.TriangleIndices.Add(i0 + 4 + k); mesh.TriangleIndices.Add(i0 + k1);
                mesh.TriangleIndices.Add(i0 + k1); mesh.TriangleIndices.Add(i0 + 4 + k); mesh.TriangleIndices.Add(i0 + 4 + k1);
            }
        }
    }

    /// <summary>Line segments between consecutive pairs of points.</summary>
    public class LinesVisual3D : ScreenSpaceVisual3D
    {
        private double thickness = 1;

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; Rebuild(); }
        }

        protected override void BuildMesh(MeshGeometry3D mesh)
        {
            for (int i = 0; i + 1 < Points.Count; i += 2)
                AddSegment(mesh, Points[i], Points[i + 1], thickness * UnitSize);
        }
    }

    /// <summary>A small cube at each point.</summary>
    public class PointsVisual3D : ScreenSpaceVisual3D
    {
        private double size = 2;

        public double Size
        {
            get { return size; }
            set { size = value; Rebuild(); }
        }

        protected override void BuildMesh(MeshGeometry3D mesh)
        {
            var h = new Vector3D(size * UnitSize / 2, size * UnitSize / 2, size * UnitSize / 2);
            foreach (var p in Points) AddBox(mesh, p - h, p + h);
        }
    }

    /// <summary>Text drawn on a flat quad at Position (in the X-Z plane, sized from FontSize).</summary>
    public class BillboardTextVisual3D : ModelVisual3D
    {
        private readonly GeometryModel3D model = new GeometryModel3D();
        private string text = string.Empty;
        private double fontSize = 12;
        private Brush foreground = Brushes.Black;
        private Point3D position;

        public BillboardTextVisual3D() { Content = model; }

        public string Text { get { return text; } set { text = value ?? string.Empty; Rebuild(); } }
        public double FontSize { get { return fontSize; } set { fontSize = value; Rebuild(); } }
        public Brush Foreground { get { return foreground; } set { foreground = value; Rebuild(); } }
        public Point3D Position { get { return position; } set { position = value; Rebuild(); } }
        /// <summary>
        /// Both alignments are stored but never read: the quad's lower-left corner sits at
        /// Position. The library uses these alignments to place the text relative to Position and
        /// turns the text to face the camera.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        private void Rebuild()
        {
            var block = new TextBlock { Text = text, FontSize = fontSize, Foreground = foreground };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The height is FontSize times 0.004 world units, so the text grows and shrinks as the
            // camera zooms. In the library, billboard text keeps a fixed size on screen.
            double h = fontSize * 0.004, w = h * Math.Max(1, block.DesiredSize.Width) / Math.Max(1, block.DesiredSize.Height);
            var mesh = new MeshGeometry3D();
            var p = position;
            mesh.Positions = new Point3DCollection { p, new Point3D(p.X + w, p.Y, p.Z), new Point3D(p.X + w, p.Y, p.Z + h), new Point3D(p.X, p.Y, p.Z + h) };
            mesh.TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) };
            mesh.TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 };
            model.Geometry = mesh;
            var m = new DiffuseMaterial(new VisualBrush(block));
            model.Material = m;
            model.BackMaterial = m;
        }
    }
}

// Stand-in for the native Direct3D renderer behind VolumeRender (the C++/CLI Module1 renderer, field overlay and
// 3-D scatter-plot gating control). Plain stand-in: no 3-D rendering; the renderer keeps the renderables and
// gating ellipses it is given and, unless paused, draws a simple projection onto the X/Y plane (scatter points
// shaded by Z, gating ellipses as outlines, a field channel as its maximum projection over Z at the first time
// point, through the channel's intensity mapping, over the background image) into its window when that window
// is a PictureBox. Native objects start with a handle to their managed state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DravoNia.Imaging;
using Image = DravoNia.Imaging.Image;

/// <summary>Managed state of a native object that the renderer can draw.</summary>
internal abstract class NativeLayer
{
    public Action Changed;
    public abstract void Draw(Graphics g, Rectangle area);
    protected void Redraw() { if (Changed != null) Changed(); }
}

internal sealed class NativeRenderer
{
    public IntPtr Window;
    public int Width, Height, Margin;
    public bool Running, Paused, Antialias;
    public readonly List<IntPtr> Renderables = new List<IntPtr>();
    public Bitmap Frame;
}

internal sealed class NativeFieldLayer : NativeLayer
{
    public Func<Field> Source;
    public Func<int, IntensityMap> Mapping;
    public int Channel;
    public Bitmap Background, Projection;

    public void Touch() => Redraw();

    public void Update()
    {
        Projection = null;
        Field field = Source == null ? null : Source();
        Image image = field == null || Channel < 0 || Channel >= field.Channels.Count ? null : field.Channels[Channel] as Image;
        if (image != null && image.Width > 0 && image.Height > 0)
        {
            double[] max = new double[image.Width * image.Height];
            double top = 1;
            for (int z = 0; z < Math.Max(1, image.Depth); z++)
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                    {
                        int i = y * image.Width + x;
                        max[i] = Math.Max(max[i], image.GetPixel(x, y, z, 0));
                        top = Math.Max(top, max[i]);
                    }
            IntensityMap map = Mapping == null ? null : Mapping(Channel);
            Bitmap bmp = new Bitmap(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    double v = max[y * image.Width + x];
                    int g = (int)Math.Max(0, Math.Min(255, map != null ? map.Map(v) : v * 255 / top));
                    bmp.SetPixel(x, y, Color.FromArgb(g, g, g));
                }
            Projection = bmp;
        }
        Redraw();
    }

    public override void Draw(Graphics g, Rectangle area)
    {
        if (Background != null) g.DrawImage(Background, area);
        if (Projection != null) g.DrawImage(Projection, area);
    }
}

internal sealed class NativeScatterPlot : NativeLayer
{
    public IntPtr Owner;
    public double[][] X = new double[0][], Y = new double[0][], Z = new double[0][];
    public string[] Labels = new string[3];
    public List<RecoloringRegion> Ellipses = new List<RecoloringRegion>();
    public int Selected = -1;
    public bool Enabled;
    public float[] Min = new float[3], Max = new float[3];
    public int Count;

    static readonly Color[] Palette = { Color.DodgerBlue, Color.OrangeRed, Color.LimeGreen, Color.Gold, Color.Orchid, Color.Cyan };

    public void SetData(double[][] x, double[][] y, double[][] z)
    {
        X = x ?? new double[0][]; Y = y ?? new double[0][]; Z = z ?? new double[0][];
        Count = 0;
        for (int a = 0; a < 3; a++) { Min[a] = float.MaxValue; Max[a] = float.MinValue; }
        for (int s = 0; s < X.Length && s < Y.Length && s < Z.Length; s++)
            for (int i = 0; X[s] != null && Y[s] != null && Z[s] != null && i < X[s].Length && i < Y[s].Length && i < Z[s].Length; i++)
            {
                double[] p = { X[s][i], Y[s][i], Z[s][i] };
                for (int a = 0; a < 3; a++) { Min[a] = Math.Min(Min[a], (float)p[a]); Max[a] = Math.Max(Max[a], (float)p[a]); }
                Count++;
            }
        if (Count == 0) { Min = new float[3]; Max = new float[3]; }
        Redraw();
    }

    public void Touch() => Redraw();

    public override void Draw(Graphics g, Rectangle area)
    {
        float sx = Max[0] > Min[0] ? area.Width / (Max[0] - Min[0]) : 1, sy = Max[1] > Min[1] ? area.Height / (Max[1] - Min[1]) : 1;
        Func<double, float> px = v => area.Left + (float)(v - Min[0]) * sx;
        Func<double, float> py = v => area.Bottom - (float)(v - Min[1]) * sy;
        for (int s = 0; s < X.Length && s < Y.Length && s < Z.Length; s++)
            for (int i = 0; X[s] != null && Y[s] != null && Z[s] != null && i < X[s].Length && i < Y[s].Length && i < Z[s].Length; i++)
            {
                float depth = Max[2] > Min[2] ? (float)((Z[s][i] - Min[2]) / (Max[2] - Min[2])) : 1;
                Color c = Palette[s % Palette.Length];
                using (Brush b = new SolidBrush(Color.FromArgb((int)(80 + 175 * depth), c)))
                    g.FillRectangle(b, px(X[s][i]) - 1, py(Y[s][i]) - 1, 3, 3);
            }
        for (int k = 0; k < Ellipses.Count; k++)
        {
            RecoloringRegion e = Ellipses[k];
            using (Pen pen = new Pen(Color.FromArgb((int)e.color), k == Selected ? 3 : 1))
                g.DrawEllipse(pen, px(e.x - e.sx), py(e.y + e.sy), 2 * e.sx * sx, 2 * e.sy * sy);
        }
        using (Font f = new Font(FontFamily.GenericSansSerif, 8))
        {
            if (Labels[0] != null) g.DrawString("X: " + Labels[0], f, Brushes.Gray, area.Left, area.Bottom - 12);
            if (Labels[1] != null) g.DrawString("Y: " + Labels[1], f, Brushes.Gray, area.Left, area.Top);
            if (Labels[2] != null) g.DrawString("Z: " + Labels[2], f, Brushes.Gray, area.Left, area.Top + 12);
        }
    }
}

internal unsafe partial class Module1
{
    static T State<T>(void* p) where T : class => (T)GCHandle.FromIntPtr(*(IntPtr*)p).Target;
    static T* NewNative<T>(object state) where T : unmanaged
    {
        T* p = (T*)@new((ulong)sizeof(T));
        *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(state));
        return p;
    }
    static void FreeNative(void* p)
    {
        if (p == null) return;
        IntPtr h = *(IntPtr*)p;
        if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free();
        delete(p);
    }

    // ---- renderer ----
    internal static DXRenderer* AttachRendererWindow(DXRenderer* memory, HWND__* window)
    {
        *(IntPtr*)memory = GCHandle.ToIntPtr(GCHandle.Alloc(new NativeRenderer { Window = (IntPtr)window }));
        return memory;
    }

    /// <summary>Tears the renderer down before its memory is deleted (Render3DFrame.FinalizeFrame).</summary>
    internal static void StartRenderer(DXRenderer* r)
    {
        IntPtr h = *(IntPtr*)r;
        if (h == IntPtr.Zero) return;
        NativeRenderer s = (NativeRenderer)GCHandle.FromIntPtr(h).Target;
        if (s.Frame != null) s.Frame.Dispose();
        GCHandle.FromIntPtr(h).Free();
        *(IntPtr*)r = IntPtr.Zero;
    }

    /// <summary>Starts rendering (Render3DFrame.StartRendering).</summary>
    internal static void StopRenderer(DXRenderer* r) { if (r == null) return; State<NativeRenderer>(r).Running = true; Render(r); }

    /// <summary>Stops rendering (Render3DFrame.StopRendering).</summary>
    internal static void PauseRenderer(DXRenderer* r) => State<NativeRenderer>(r).Running = false;

    /// <summary>Pauses (PauseRendering) and resumes (UnpauseRendering) the frames.</summary>
    internal static void EndRenderFrame(DXRenderer* r) => State<NativeRenderer>(r).Paused = true;
    internal static void BeginRenderFrame(DXRenderer* r) { State<NativeRenderer>(r).Paused = false; Render(r); }

    internal static bool IsRendererReady(DXRenderer* r) => r != null && State<NativeRenderer>(r).Running && !State<NativeRenderer>(r).Paused;
    internal static bool IsRendererRunning(DXRenderer* r) => r != null && State<NativeRenderer>(r).Antialias;
    internal static void SetRendererEnabled(DXRenderer* r, bool antialias) { State<NativeRenderer>(r).Antialias = antialias; Render(r); }

    /// <summary>Sets the drawing size; margin is the border kept free around the projection.</summary>
    internal static void SetRendererViewport(DXRenderer* r, int width, int height, int margin)
    {
        if (r == null) return;
        NativeRenderer s = State<NativeRenderer>(r);
        s.Width = width; s.Height = height; s.Margin = margin;
        Render(r);
    }

    /// <summary>The stand-in handles no window messages itself.</summary>
    internal static long ProcessRendererMessage(DXRenderer* r, HWND__* window, uint message, ulong wParam, long lParam) => 0;

    internal static void AddRenderable(DXRenderer* r, Renderable* renderable)
    {
        NativeRenderer s = State<NativeRenderer>(r);
        if (s.Renderables.Contains((IntPtr)renderable)) return;
        s.Renderables.Add((IntPtr)renderable);
        IntPtr rp = (IntPtr)r;
        State<NativeLayer>(renderable).Changed = () => Render((DXRenderer*)rp);
        Render(r);
    }

    internal static void RemoveRenderable(DXRenderer* r, Renderable* renderable)
    {
        if (r == null || *(IntPtr*)r == IntPtr.Zero) return;
        if (State<NativeRenderer>(r).Renderables.Remove((IntPtr)renderable)) State<NativeLayer>(renderable).Changed = null;
        Render(r);
    }

    /// <summary>Draws the renderables into the window, when it is a PictureBox and rendering is not paused.</summary>
    internal static void Render(DXRenderer* r)
    {
        NativeRenderer s = State<NativeRenderer>(r);
        if (s.Paused || s.Width <= 0 || s.Height <= 0) return;
        Bitmap frame = new Bitmap(s.Width, s.Height);
        using (Graphics g = Graphics.FromImage(frame))
        {
            g.Clear(Color.Black);
            if (s.Antialias) g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Rectangle area = new Rectangle(s.Margin, s.Margin, Math.Max(1, s.Width - 2 * s.Margin), Math.Max(1, s.Height - 2 * s.Margin));
            foreach (IntPtr p in s.Renderables) State<NativeLayer>((void*)p).Draw(g, area);
        }
        Bitmap old = s.Frame;
        s.Frame = frame;
        PictureBox box = Control.FromHandle(s.Window) as PictureBox;
        if (box != null) box.Image = frame;
        if (old != null) old.Dispose();
    }

    // ---- field overlay ----
    internal static ROField* CreateField(Func<Field> source, Func<int, IntensityMap> mapping)
        => NewNative<ROField>(new NativeFieldLayer { Source = source, Mapping = mapping });
    internal static void DeleteField(ROField* field) => FreeNative(field);

    /// <summary>Clears the drawn overlay until the next mapping update.</summary>
    internal static void ClearField(ROField* field) { State<NativeFieldLayer>(field).Projection = null; State<NativeFieldLayer>(field).Touch(); }
    internal static void SetFieldChannel(ROField* field, int channel) { State<NativeFieldLayer>(field).Channel = channel; State<NativeFieldLayer>(field).Update(); }
    internal static void SetFieldBackground(ROField* field, Bitmap background) { State<NativeFieldLayer>(field).Background = background; State<NativeFieldLayer>(field).Touch(); }

    // ---- scatter plot with gating ellipses ----
    internal static ROScatterPlotGatingControl* CreateScatterPlot(GcHandleHolder* owner)
        => NewNative<ROScatterPlotGatingControl>(new NativeScatterPlot { Owner = (IntPtr)owner });
    internal static void DeleteScatterPlot(ROScatterPlotGatingControl* plot) => FreeNative(plot);
    static NativeScatterPlot P(ROScatterPlotGatingControl* plot) => State<NativeScatterPlot>(plot);

    internal static void SetScatterData(ROScatterPlotGatingControl* plot, double[][] x, double[][] y, double[][] z) => P(plot).SetData(x, y, z);
    internal static void SetScatterLabel(ROScatterPlotGatingControl* plot, int axis, string label) { P(plot).Labels[axis] = label; P(plot).Touch(); }
    internal static int GetScatterPointCount(ROScatterPlotGatingControl* plot) => P(plot).Count;
    internal static float GetScatterRange(ROScatterPlotGatingControl* plot, int axis, bool end) => end ? P(plot).Max[axis] : P(plot).Min[axis];

    internal static void SetGatingEnabled(ROScatterPlotGatingControl* plot, bool enabled) { P(plot).Enabled = enabled; P(plot).Touch(); }
    internal static bool IsGatingEnabled(ROScatterPlotGatingControl* plot) => P(plot).Enabled;
    internal static int GetSelectedGatingRegion(ROScatterPlotGatingControl* plot) => P(plot).Selected;

    /// <summary>Selects the ellipse at index; an index outside the list selects none (-1).</summary>
    internal static void SelectGatingRegion(ROScatterPlotGatingControl* plot, int index)
    {
        P(plot).Selected = index >= 0 && index < P(plot).Ellipses.Count ? index : -1;
        P(plot).Touch();
    }

    internal static void AddGatingEllipse(ROScatterPlotGatingControl* plot, RecoloringRegion* region) { P(plot).Ellipses.Add(*region); P(plot).Touch(); }
    internal static void SetGatingEllipse(ROScatterPlotGatingControl* plot, int index, RecoloringRegion* region) { P(plot).Ellipses[index] = *region; P(plot).Touch(); }

    internal static void RemoveGatingEllipse(ROScatterPlotGatingControl* plot, int index)
    {
        NativeScatterPlot s = P(plot);
        s.Ellipses.RemoveAt(index);
        if (s.Selected >= s.Ellipses.Count) s.Selected = s.Ellipses.Count - 1;
        s.Touch();
    }

    internal static void ClearGatingEllipses(ROScatterPlotGatingControl* plot) { P(plot).Ellipses.Clear(); P(plot).Selected = -1; P(plot).Touch(); }
}

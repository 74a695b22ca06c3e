/*
 * Managed wrappers over native point and polygon blocks, plus plain managed holders for 3D points,
 * dendrites and spines. WrapperType sets the contract for the native wrappers: a Native pointer
 * that can be read or replaced, and a Cost that is zero unless overridden. SVPoint and SVPolygon
 * allocate their block through Module1.@new in the constructor and then read and write fields
 * straight through the pointer. SVPolygon also keeps its points on the managed side, pushes each
 * change through Set into native memory, and frees its block on Dispose or finalization.
 * DendriteWrapper links each spine it is given back to itself as Parent.
 */
using Point = FENDEVO.Native.Point;
namespace FENDEVO {
    public abstract class WrapperType {
        [System.ComponentModel.Browsable(false)]
        public abstract System.IntPtr Native {
            get;
            set;
        }

        /// <summary>
        /// Returns zero unless a subclass overrides it; neither wrapper in this file does.
        /// </summary>
        public virtual long Cost {
            get {
                return 0L;
            }
        }
        public WrapperType() {
        }
    }
    public class SVPoint : WrapperType {
        protected unsafe Point* point;
        /// <summary>
        /// The setter only repoints the wrapper, so X and Y then read and write whatever block the
        /// given pointer refers to.
        /// </summary>
        public override unsafe System.IntPtr Native {
            get {
                return new System.IntPtr((void*)point);
            }
            set {
                point = (Point*)((System.IntPtr)value).ToPointer();
            }
        }
        /// <summary>
        /// Allocates its own native point at (0, 0).
        /// </summary>
        public unsafe SVPoint() {
            point = (Point*)Module1.@new((ulong)sizeof(Point));
        }
        /// <summary>
        /// Y is the second float of the native block, at byte offset 4, right after X.
        /// </summary>
        [System.ComponentModel.Category("Components")]
        public unsafe float Y {
            get {
                return ((float*)point)[1];
            }
            set {
                ((float*)point)[1] = value;
            }
        }
        /// <summary>
        /// X is the first float at the start of the native block, so the point is treated as two
        /// consecutive floats.
        /// </summary>
        [System.ComponentModel.Category("Components")]
        public unsafe float X {
            get {
                return *(float*)point;
            }
            set {
                *(float*)point = value;
            }
        }
    }
    public class SVPoint3D {
        protected float x;
        protected float y;
        protected float z;
        [System.ComponentModel.Category("Components")]
        public float X {
            get {
                return x;
            }
            set {
                x = value;
            }
        }
        [System.ComponentModel.Category("Components")]
        public float Y {
            get {
                return y;
            }
            set {
                y = value;
            }
        }
        public float Z {
            get {
                return z;
            }
            set {
                z = value;
            }
        }
        /// <summary>
        /// Whole-number coordinates are widened to float, so (3, 4, 5) gives X = 3f, Y = 4f, Z =
        /// 5f.
        /// </summary>
        public SVPoint3D(int x, int y, int z) {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
        }
        public SVPoint3D(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        /// <summary>
        /// The parameterless form starts every coordinate at -1 rather than 0.
        /// </summary>
        public SVPoint3D() {
            x = -1f;
            y = -1f;
            z = -1f;
        }
    }
    public partial class SVPolygon : WrapperType, System.IDisposable {
        /// <summary>
        /// Set once by Dispose; it turns a second Dispose into a no-op and makes Native throw
        /// ObjectDisposedException.
        /// </summary>
        protected bool isDisposed;
        protected unsafe IpPolygon* polygon;
        /// <summary>
        /// Managed copy of the points, which Points returns without reading native memory; Set
        /// replaces it together with the native copy, and Set(null) leaves it null.
        /// </summary>
        protected System.Collections.ArrayList points;
        public override unsafe System.IntPtr Native {
            get {
                if (isDisposed) {
                    throw new System.ObjectDisposedException(null);
                }
                return new System.IntPtr((void*)polygon);
            }
            set {
                // The setter only repoints the wrapper, so Dispose later releases the block at the
                // new address.
                polygon = (IpPolygon*)value.ToPointer();
            }
        }
        [System.ComponentModel.Category("Components")]
        public System.Drawing.PointF[] Points {
            get {
                return points.ToArray(typeof(System.Drawing.PointF)) as System.Drawing.PointF[];
            }
            // A null array clears both copies through Set(null). Otherwise the values are copied
            // into a new list, so later edits to the caller's array do not reach the polygon; an
            // empty array gives an empty list.
            set {
                if (value == null) {
                    Set(null);
                } else {
                    System.Collections.ArrayList b = new System.Collections.ArrayList(value.Length);
                    int i = 0;
                    if (0 < value.Length) {
                        do {
                            b.Add(value[i]);
                            ++i;
                        } while (i < value.Length);
                    }
                    Set(b);
                }
            }
        }
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            // The flag stops the block from being freed twice when Dispose runs again or the
            // finalizer runs afterwards.
            if (isDisposed == false) {
                IpPolygon* a = polygon;
                if (a != null) {
                    // ReleasePolygon gets the block before delete frees it, so it works on memory
                    // that is still allocated.
                    Module1.ReleasePolygon(a);
                    Module1.delete(a);
                }
                // Only the explicit Dispose path suppresses the finalizer; the finalizer itself
                // passes false.
                if (disposing) {
                    System.GC.SuppressFinalize(this);
                }
                isDisposed = true;
            }
        }
        public virtual void Dispose() {
            Dispose(true);
        }
        public unsafe SVPolygon() {
            // The native block is allocated first because Set and the Info and Components
            // properties all write through this pointer.
            polygon = (IpPolygon*)Module1.@new((ulong)sizeof(IpPolygon));
            points = new System.Collections.ArrayList();
        }
        public SVPolygon(System.Drawing.PointF[] points) : this() {
            // Runs after this(), so the native block exists before the setter writes the points.
            Points = points;
        }
        public SVPolygon(System.Collections.IList points) : this() {
            // The list is copied, so later changes to the caller's list are not seen; every
            // element must be a PointF, or ToArray in Set throws InvalidCastException.
            Set(new System.Collections.ArrayList(points));
        }
        ~SVPolygon() {
            Dispose(false);
        }
        /// <summary>
        /// Keeps the list of boxed PointF values and writes the points to the native polygon.
        /// </summary>
        protected unsafe void Set(System.Collections.ArrayList list) {
            points = list;
            // The native side gets a fresh PointF[] built from the list, or null when the list is
            // null.
            Module1.SetPolygonPoints(polygon, list == null ? null : (System.Drawing.PointF[])list.ToArray(typeof(System.Drawing.PointF)));
        }
        /// <summary>
        /// X0 through Y1 read and write the native block's integer fields directly; nothing here
        /// recomputes them from the points.
        /// </summary>
        [System.ComponentModel.Category("Info")]
        public unsafe int X0 {
            get { return polygon->x0; }
            set { polygon->x0 = value; }
        }
        [System.ComponentModel.Category("Info")]
        public unsafe int Y0 {
            get { return polygon->y0; }
            set { polygon->y0 = value; }
        }
        [System.ComponentModel.Category("Info")]
        public unsafe int X1 {
            get { return polygon->x1; }
            set { polygon->x1 = value; }
        }
        [System.ComponentModel.Category("Info")]
        public unsafe int Y1 {
            get { return polygon->y1; }
            set { polygon->y1 = value; }
        }
        [System.ComponentModel.Category("Components")]
        public unsafe int Label {
            get { return polygon->label; }
            set { polygon->label = value; }
        }
        [System.ComponentModel.Category("Components")]
        public unsafe float Weight {
            get { return polygon->weight; }
            set { polygon->weight = value; }
        }
        /// <summary>
        /// Stored natively as an int, so any nonzero value reads as true and a write stores 1 or 0;
        /// IsBackground follows the same rule.
        /// </summary>
        [System.ComponentModel.Category("Components")]
        public unsafe bool IsClosed {
            get { return polygon->closed != 0; }
            set { polygon->closed = value ? 1 : 0; }
        }
        [System.ComponentModel.Category("Components")]
        public unsafe bool IsBackground {
            get { return polygon->background != 0; }
            set { polygon->background = value ? 1 : 0; }
        }
    }
    public class DendriteWrapper {
        private SpineWrapper[] spines;
        private SpineWrapper[] heads;
        private SVPoint3D[] trace;
        private float[] traceRadii;
        private float length;
        private float volume;
        public DendriteWrapper() {
        }
        /// <summary>
        /// Keeps the given arrays without copying them and sets each spine's Parent to this
        /// dendrite. spines must not be null, because the loop walks it.
        /// </summary>
        internal DendriteWrapper(SVPoint3D[] trace, float[] traceRadii, SpineWrapper[] spines, float length, float volume) {
            this.trace = trace;
            this.traceRadii = traceRadii;
            this.spines = spines;
            this.length = length;
            this.volume = volume;
            foreach (SpineWrapper spine in spines) {
                spine.Parent = this;
            }
        }
        /// <summary>
        /// Clone copies only the array, so the SVPoint3D objects are shared and changing one
        /// through the copy changes it here too.
        /// </summary>
        public SVPoint3D[] Trace {
            get {
                return (SVPoint3D[])trace.Clone();
            }
        }
        public float[] TraceRadii {
            get {
                return (float[])traceRadii.Clone();
            }
        }
        /// <summary>
        /// Unlike Trace and TraceRadii, this returns the stored array itself, so a caller's changes
        /// to it show up here.
        /// </summary>
        public SpineWrapper[] Spines {
            get {
                return spines;
            }
        }
        public float Volume {
            get {
                return volume;
            }
        }
        public float Length {
            get {
                return length;
            }
        }
    }
    public class SpineWrapper {
        /// <summary>
        /// The constructor shown does not set these public fields, so they stay zero until a caller
        /// assigns them.
        /// </summary>
        public int startingIndex;
        public float xStartPoint;
        public float yStartPoint;
        public int endingIndex;
        public float xEndPoint;
        public float yEndPoint;
        private DendriteWrapper parent;
        private float wholeVolume;
        private float headVolume;
        private SVPoint3D headCentroid;
        private float spineLength;
        private SVPoint3D[] trace;
        private float[] traceRadii;
        /// <summary>
        /// A spine known by its head: the whole spine is taken as its head.
        /// </summary>
        internal SpineWrapper(SVPoint3D headCentroid, float volume) {
            // The volume goes to both WholeVolume and HeadVolume, and the trace is just the
            // centroid with radius 1; the centroid object is shared, not copied.
            this.headCentroid = headCentroid;
            wholeVolume = headVolume = volume;
            trace = new SVPoint3D[] { headCentroid };
            traceRadii = new float[] { 1f };
        }
        /// <summary>
        /// The DendriteWrapper constructor that receives this spine sets it.
        /// </summary>
        public DendriteWrapper Parent {
            get {
                return parent;
            }
            set {
                parent = value;
            }
        }
        public SVPoint3D[] Trace {
            get {
                return (SVPoint3D[])trace.Clone();
            }
        }
        public float[] TraceRadii {
            get {
                return (float[])traceRadii.Clone();
            }
        }
        public float WholeVolume {
            get {
                return wholeVolume;
            }
        }
        public float HeadVolume {
            get {
                return headVolume;
            }
        }
        public SVPoint3D HeadCentroid {
            get {
                return headCentroid;
            }
        }
        public float SpineLength {
            get {
                return spineLength;
            }
        }
    }
}

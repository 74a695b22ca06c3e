/*
 * Wraps neuron geometry for managed code. The abstract base gives each wrapper a native pointer
 * and a cost. SVPoint4AlgNeuron reads and writes its coordinate straight through an unmanaged
 * pointer. SVPoint3D4AlgNeuron stores its coordinates in managed fields. The dendrite and spine
 * wrappers hold traces, per-point radii and measurements, mostly exposed read-only, and each spine
 * can link back to its parent dendrite.
 */
using System;
using System.ComponentModel;

namespace GarraNor
{
    public abstract class WrapperType4AlgNeuron
    {
        [Browsable(false)]
        public abstract IntPtr Native
        {
            get;
            set;
        }

        /// <summary>
        /// The base reports a cost of 0; subclasses may override it with their own figure.
        /// </summary>
        public virtual long Cost
        {
            get
            {
                return 0;
            }
        }

        public WrapperType4AlgNeuron() : base()
        {
        }
    };

    public unsafe partial class SVPoint4AlgNeuron : WrapperType4AlgNeuron
    {
        /// <summary>
        /// Null until Native is assigned, and X dereferences it directly, so Native must be set
        /// before X is read or written.
        /// </summary>
        protected Point4AlgNeuron* point = null;

        public override IntPtr Native
        {
            get
            {
                return (IntPtr)point;
            }
            set
            {
                // Only the address is stored, so the wrapper aliases memory that the caller owns
                // rather than copying the struct.
                point = (Point4AlgNeuron*)((IntPtr)value).ToPointer();
            }
        }

        [Category("Components")]
        public float X
        {
            get
            {
                // Reads the float at the struct's start address, that is, its first four bytes.
                return *(float*)point;
            }
            set
            {
                *(float*)point = value;
            }
        }

        public void ReleaseNative()
        {
            // Suppressing finalization first means that after an explicit release the finalizer
            // will not be called as well.
            GC.SuppressFinalize(this);
            OnFinalize();
        }
    }

    public partial class SVPoint3D4AlgNeuron
    {
        /// <summary>
        /// The ints are converted to float, so values above 2^24 lose precision: 16777217 is stored
        /// as 16777216.
        /// </summary>
        public SVPoint3D4AlgNeuron(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public SVPoint3D4AlgNeuron(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// All three coordinates start at -1.
        /// </summary>
        public SVPoint3D4AlgNeuron()
        {
            x = -1;
            y = -1;
            z = -1;
        }

        protected float x;
        protected float y;
        protected float z;

        [Category("Components")]
        public float X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }
        [Category("Components")]
        public float Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }
        public float Z
        {
            get
            {
                return z;
            }
            set
            {
                z = value;
            }
        }

        /// <summary>
        /// Uses the same order as ReleaseNative: suppress finalization, then run OnFinalize.
        /// </summary>
        public void Release()
        {
            GC.SuppressFinalize(this);
            OnFinalize();
        }
    }

    public partial class DendriteWrapper4AlgNeuron
    {
        /// <summary>
        /// These stay null until assigned, and the Trace and TraceRadii getters call Clone on them,
        /// so reading those properties before then throws NullReferenceException.
        /// </summary>
        private SpineWrapper4AlgNeuron[] spines = null;
        private SpineWrapper4AlgNeuron[] heads = null;
        private SVPoint3D4AlgNeuron[] trace = null;
        private float[] traceRadii = null;

        private float length = 0;
        private float volume = 0;

        public SVPoint3D4AlgNeuron[] Trace
        {
            get
            {
                // Clone is shallow: the returned array is new but holds the same point objects, so
                // setting X on a returned point changes this trace.
                return (SVPoint3D4AlgNeuron[])trace.Clone();
            }
        }
        public float[] TraceRadii
        {
            get
            {
                return (float[])traceRadii.Clone();
            }
        }
        public SpineWrapper4AlgNeuron[] Spines
        {
            get
            {
                // Unlike Trace, this returns the stored array itself, so callers can replace its
                // elements.
                return spines;
            }
        }
        public float Volume
        {
            get
            {
                return volume;
            }
        }
        public float Length
        {
            get
            {
                return length;
            }
        }

        public DendriteWrapper4AlgNeuron() : base()
        {
        }
    };

    public partial class SpineWrapper4AlgNeuron
    {
        /// <summary>
        /// Public fields pair start and end indices with 2D start and end coordinates, and any
        /// caller can write them.
        /// </summary>
        public int startingIndex;
        public float xStartPoint;
        public float yStartPoint;
        public int endingIndex;
        public float xEndPoint;
        public float yEndPoint;

        private DendriteWrapper4AlgNeuron parent;
        private float wholeVolume;
        private float headVolume;
        private SVPoint3D4AlgNeuron headCentroid;
        private float spineLength;
        private int neckStartIndex;
        private int neckEndIndex;
        private SVPoint3D4AlgNeuron[] trace = null;
        private float[] traceRadii = null;

        /// <summary>
        /// The only settable reference here; it ties a spine to its dendrite.
        /// </summary>
        public DendriteWrapper4AlgNeuron Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }
        public SVPoint3D4AlgNeuron[] Trace
        {
            get
            {
                // A shallow copy again, so the points inside are shared with this spine.
                return (SVPoint3D4AlgNeuron[])trace.Clone();
            }
        }
        public float[] TraceRadii
        {
            get
            {
                return (float[])traceRadii.Clone();
            }
        }
        public float WholeVolume
        {
            get
            {
                return wholeVolume;
            }
        }
        public float HeadVolume
        {
            get
            {
                return headVolume;
            }
        }
        public int NeckStartIndex
        {
            get
            {
                return neckStartIndex;
            }
        }
        public int NeckEndIndex
        {
            get
            {
                return neckEndIndex;
            }
        }
        public SVPoint3D4AlgNeuron HeadCentroid
        {
            get
            {
                return headCentroid;
            }
        }
        public float SpineLength
        {
            get
            {
                return spineLength;
            }
        }
    };
}

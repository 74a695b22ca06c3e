/*
 * Read-only managed model of a traced dendrite. A dendrite holds a point trace and spines. Each
 * spine has a root piece, branches ending in a head, and volume figures. Point traces are handed
 * out as copies of their arrays. Spine, branch, root and head properties return the stored
 * references, so callers share those objects with the wrapper.
 */
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Runtime.CompilerServices;
using DravoNia.Measurement;
using DravoNia.Vision.Regions;
using DravoNia.Vision.Regions.Common;
using FENDEVO;

namespace GarraNor
{
    public partial class NeuronDendriteWrapper
    {
        private NeuronSpineWrapper[] spines;
        private SVPoint3D4AlgNeuron[] trace;

        /// <summary>
        /// Leaves trace and spines null, and Trace clones its array, so one must be assigned before
        /// Trace is read.
        /// </summary>
        public NeuronDendriteWrapper()
        {

        }

        public SVPoint3D4AlgNeuron[] Trace
        {
            get
            {
                SVPoint3D4AlgNeuron[] clone = (SVPoint3D4AlgNeuron[])trace.Clone();
                return clone;
            }
        }

        public NeuronSpineWrapper[] Spines
        {
            get
            {
                // Unlike Trace, there is no Clone here: the caller receives the stored array, and
                // writing into it changes this dendrite's spines.
                NeuronSpineWrapper[] clone = spines;
                return clone;
            }
        }
    }

    public partial class NeuronSpineWrapper
    {
        private NeuronPieceWrapper root;
        private NeuronBranchWrapper[] branches;
        private float wholeVolume;
        private float volumeSurface;

        public NeuronPieceWrapper Root
        {
            get
            {
                NeuronPieceWrapper clone = root;
                return clone;
            }
        }

        public NeuronBranchWrapper[] Branches
        {
            get
            {
                // Returns the stored array itself, so element changes made by callers show up
                // here.
                NeuronBranchWrapper[] clone = branches;
                return clone;
            }
        }

        public float WholeVolume
        {
            get
            {
                float clone = wholeVolume;
                return clone;
            }
        }

        public float VolumeSurface
        {
            get
            {
                float clone = volumeSurface;
                return clone;
            }
        }
    }

    public class NeuronBranchWrapper
    {
        private NeuronHeadWrapper head;
        private SVPoint3D4AlgNeuron[] trace;

        public SVPoint3D4AlgNeuron[] Trace
        {
            get
            {
                // Clone allocates a new array on every read, so reading a long branch trace
                // repeatedly copies it each time.
                SVPoint3D4AlgNeuron[] clone = (SVPoint3D4AlgNeuron[])trace.Clone();
                return clone;
            }
        }

        public NeuronHeadWrapper Head
        {
            get
            {
                NeuronHeadWrapper clone = head;
                return clone;
            }
        }
    }

    public partial class NeuronPieceWrapper
    {
        private SVPoint3D4AlgNeuron[] trace;

        public SVPoint3D4AlgNeuron[] Trace
        {
            get
            {
                SVPoint3D4AlgNeuron[] clone = (SVPoint3D4AlgNeuron[])trace.Clone();
                return clone;
            }
        }
    }

    public class NeuronHeadWrapper
    {
        private SVPoint3D4AlgNeuron center;

        public SVPoint3D4AlgNeuron Center
        {
            get
            {
                // The cast is to the field's own type, so the getter returns center as stored.
                SVPoint3D4AlgNeuron clone = (SVPoint3D4AlgNeuron)center;
                return clone;
            }
        }
    }

    
}

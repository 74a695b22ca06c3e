// The GarraNor wrappers' halves that build them from the engine's traced dendrite, and the
// finalization hooks of the point wrappers.
using System;
using System.Linq;

namespace GarraNor
{
    public partial class SVPoint4AlgNeuron
    {
        /// <summary>The point is not owned (see Native), so finalizing only detaches it.</summary>
        protected virtual unsafe void OnFinalize()
        {
            // Only the managed reference is cleared here; nothing is freed, and the point's memory
            // stays with whatever holds it.
            point = null;
        }
    }

    public partial class SVPoint3D4AlgNeuron
    {
        protected virtual void OnFinalize()
        {
        }

        /// <summary>
        /// Each path point becomes one point wrapper from its first three components taken as x, y
        /// and z, in path order, so the result is as long as path.Points.
        /// </summary>
        internal static SVPoint3D4AlgNeuron[] FromPath(Module1.TracedPath path)
        {
            return path.Points.Select(p => new SVPoint3D4AlgNeuron(p[0], p[1], p[2])).ToArray();
        }
    }

    public partial class DendriteWrapper4AlgNeuron
    {
        internal DendriteWrapper4AlgNeuron(Module1.TracedNeuron traced)
        {
            trace = SVPoint3D4AlgNeuron.FromPath(traced.Trunk);
            // Radii are copied per trunk point, one radius for each entry of trace when the path
            // keeps them in step.
            traceRadii = traced.Trunk.Radii.ToArray();
            length = (float)traced.Trunk.Length;
            volume = traced.MaskVolume;
            // Every traced spine is wrapped with this dendrite as its parent, so each spine can
            // reach back to the trunk it hangs from.
            spines = traced.Spines.Select(s => new SpineWrapper4AlgNeuron(s, this)).ToArray();
            // heads and spines are the same array instance, so replacing an element through one
            // field shows through the other.
            heads = spines;
        }
    }

    public partial class SpineWrapper4AlgNeuron
    {
        /// <summary>The spine runs from its attachment on the dendrite (index 0) to its tip (the head).</summary>
        internal SpineWrapper4AlgNeuron(Module1.TracedPath path, DendriteWrapper4AlgNeuron dendrite)
        {
            parent = dendrite;
            trace = SVPoint3D4AlgNeuron.FromPath(path);
            traceRadii = path.Radii.ToArray();
            startingIndex = path.AttachIndex;
            // The start coordinates come from trace[0], the attachment end, while path.AttachIndex
            // is kept separately as startingIndex; an empty path throws here.
            xStartPoint = trace[0].X;
            yStartPoint = trace[0].Y;
            endingIndex = trace.Length - 1;
            xEndPoint = trace[endingIndex].X;
            yEndPoint = trace[endingIndex].Y;
            // Math.Min keeps the neck start inside the trace: a one-point spine (endingIndex 0)
            // gets neckStartIndex 0, and any longer spine gets 1.
            neckStartIndex = Math.Min(1, endingIndex);
            neckEndIndex = endingIndex;
            spineLength = (float)path.Length;
            // The volume is the point count and the head is fixed at one, so a 5-point spine gets
            // wholeVolume 5 and headVolume 1.
            wholeVolume = trace.Length;
            headVolume = 1;
            // headCentroid is the same object as the last trace element, not a copy, so changing
            // one changes the other.
            headCentroid = trace[endingIndex];
        }
    }

    public partial class NeuronDendriteWrapper
    {
        internal NeuronDendriteWrapper(Module1.TracedNeuron traced)
        {
            trace = SVPoint3D4AlgNeuron.FromPath(traced.Trunk);
            spines = traced.Spines.Select(s => new NeuronSpineWrapper(s)).ToArray();
        }
    }

    public partial class NeuronSpineWrapper
    {
        /// <summary>A traced spine is one unbranched root piece.</summary>
        internal NeuronSpineWrapper(Module1.TracedPath path)
        {
            root = new NeuronPieceWrapper(path);
            branches = new NeuronBranchWrapper[0];
            // These fields hold the point count and the path length, not measured voxel values.
            wholeVolume = path.Points.Count;
            volumeSurface = (float)path.Length;
        }
    }

    public partial class NeuronPieceWrapper
    {
        internal NeuronPieceWrapper(Module1.TracedPath path)
        {
            trace = SVPoint3D4AlgNeuron.FromPath(path);
        }
    }
}

namespace GarraNor
{
    public partial class ActiveZoneWrapper
    {
        private System.Drawing.PointF m_centroid;

        internal ActiveZoneWrapper(int id, System.Collections.Generic.List<int[]> voxels, float surfaceArea)
        {
            m_id = id;
            m_volume = voxels.Count;
            m_surfaceArea = surfaceArea;
            // The centroid is the mean of the voxels' x and y, and z is ignored: voxels (2,4,0)
            // and (4,8,1) give (3,6). An empty list makes Average throw.
            m_centroid = new System.Drawing.PointF((float)voxels.Average(v => v[0]), (float)voxels.Average(v => v[1]));
        }

        /// <summary>The zone's centre in the image plane.</summary>
        public System.Drawing.PointF Centroid
        {
            get { return m_centroid; }
        }
    }

    public partial class BoutonWrapper
    {
        internal BoutonWrapper(int id, System.Collections.Generic.List<int[]> voxels, ActiveZoneWrapper[] activeZones)
        {
            m_id = id;
            volume = voxels.Count;
            m_activeZones = activeZones;
            // Each voxel becomes one pixel point with its three coordinates, so m_pixels and
            // volume both count the voxels.
            m_pixels = voxels.Select(v => new SVPoint3D4AlgNeuron(v[0], v[1], v[2])).ToArray();
            isDisposed = false;
        }
    }
}

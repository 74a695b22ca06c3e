using System;
using System.Collections.Generic;
using System.ComponentModel;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace SVCell.ZenreRo.Neuron
{
    /// <summary>
    /// Represent a synapse of a neuron.
    /// </summary>
    [Serializable, Model(Name = "Synapse")]
    public class Synapse : Feature
    {
        private IList<Point3D> _voxels;
        /// <summary>
        /// Create an instance of the Synapse class.
        /// </summary>
        /// <param name="voxels">A set of voxels compositing this synapse.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Is thrown if the voxels parameter is null.
        /// </exception>
        public Synapse(IList<Point3D> voxels)
        {
            // The list must be non-null here because assigning Voxels immediately iterates it.
            if (voxels == null)
            {
                throw new ArgumentNullException("voxels");
            }

            Voxels = voxels;
            createCentriod();
            type = FeatureType.Module;
        }

        /// <summary>
        /// Gets a value indicating whether this feaure is a dot (e.g. cell, soma, particle, etc.) or not (e.g. neuron).
        /// </summary>
        public override bool IsDotFeature
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this feature inherits the channel from the feature to which this feature belongs.
        /// </summary>
        [Browsable(false)]
        public override bool IsInheritedFeature
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets a set of voxels which is composing a synapse within a 3D image model.
        /// </summary>
        public IList<Point3D> Voxels
        {
            get
            {
                return _voxels;
            }

            // Unlike the constructor, this setter does no null check. A null value makes the
            // centroid computation throw.
            set
            {
                _voxels = value;
                // The centroid is recomputed only when the whole list is replaced. Adding to or
                // removing from the current list in place leaves Centroid stale until Voxels is
                // assigned again.
                createCentriod();
            }
        }

        /// <summary>
        /// Gets the position of the centroid of the voxels composing this synapse.
        /// </summary>
        // for 3D
        public Point3F Centroid
        {
            get;
            private set;
        }
        
        public override ConfocalType ConfocalType
        {
            get
            {
                return ConfocalType.Synapse;
            }
        }

        private void createCentriod()
        {
            // The sums are kept in double so that adding many voxel coordinates loses less
            // precision than float would.
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;
            foreach (Point3D p in Voxels)
            {
                sumX += p.X;
                sumY += p.Y;
                sumZ += p.Z;
            }
            // The sums are cast to float and then divided by the integer count, so this is float
            // division. For voxels (0,0,0) and (2,4,6) the centroid is (1,2,3). An empty list
            // gives 0/0, which yields NaN on each axis rather than an exception.
            Centroid = new Point3F((float)sumX / Voxels.Count, (float)sumY / Voxels.Count, (float)sumZ / Voxels.Count);
        }

        /// <summary>
        /// Gets the string representation of the value of this instance.
        /// </summary>
        /// <returns>A string representation of the value of this instance.</returns>
        public override string ToString()
        {
            return "Synapse";
        }
    }
}

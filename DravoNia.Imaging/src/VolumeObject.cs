/*
 * Describes one volume object for the model layer: the image stack it uses, an optional
 * downsampled stack with X and Y scale factors, a mask label value, a display colour and type, and
 * identity values. Most members just store what callers set. Center is derived, combining the
 * position inherited from SevenDimensional with the stack's size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Modeling;
using FENDEVO;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    [Model(Name = "Object")]
    public class VolumeObject : SevenDimensional, IModel
    {
        SVImageStack stack;
        SVImageStack downsampledStack;
        int maskLabelValue;

        /// <summary>
        /// id starts as Guid.Empty and backs both ID and OriginalID, so the two always return the
        /// same value.
        /// </summary>
        Guid id = Guid.Empty;
        /// <summary>
        /// The track label starts at -1 and the sample ID at Int32.MinValue until a caller assigns
        /// them.
        /// </summary>
        private int associatedTrackLabel = -1;
        protected int sampleID = Int32.MinValue;
        /// <summary>
        /// Both downsampling factors start at 1 and change only through their setters.
        /// </summary>
        private float downsampledScaleX = 1;
        private float downsampledScaleY = 1;
        Color color = Color.Red;
        VolumeDisplayType type = VolumeDisplayType.MaskConnectedComponent;

        IModelManager owner;

        /// <summary>
        /// Takes the given colour; the one-argument constructor keeps the default red. Both keep
        /// the default display type, MaskConnectedComponent.
        /// </summary>
        public VolumeObject(SVImageStack inputStack, Color inputColor)
            : base()
        {
            stack = inputStack;
            color = inputColor;
        }

        public VolumeObject(SVImageStack inputStack)
        {
            stack = inputStack;
        }

        #region IModel Members

        public VolumeDisplayType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int MaskLabelValue
        {
            get { return maskLabelValue; }
            set { maskLabelValue = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public SVImageStack Stack
        {
            get { return stack; }
            set { stack = value; }
        }

        public SVImageStack DownsampledStack
        {
            get { return downsampledStack; }
            set { downsampledStack = value; }
        }

        public float DownsampledScaleX
        {
            get { return downsampledScaleX; }
            set { downsampledScaleX = value; }
        }

        public float DownsampledScaleY
        {
            get { return downsampledScaleY; }
            set { downsampledScaleY = value; }
        }

        public IModelManager Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public event EventHandler ObjectUpdated;

        public int AssociatedTrackLabel
        {
            get
            {
                return associatedTrackLabel;
            }
            set
            {
                associatedTrackLabel = value;
            }
        }

        public DravoNia.Modeling.Action Source
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Guid ID
        {
            // DebuggerStepThrough makes the debugger step over these accessors.
            [System.Diagnostics.DebuggerStepThrough()]
            get { return id; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { id = value; }
        }

        public Guid OriginalID
        {
            get { return id; }
        }

        public string Name
        {
            get
            {
                return "";
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string LicenseID
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Version VersionCreated
        {
            get
            {
                return new Version();
            }
            set
            {

            }
        }

        public Version VersionLastModified
        {
            get
            {
                return new Version();
            }
            set
            {

            }
        }

        public bool Modified
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public System.Collections.IDictionary Tags
        {
            get { throw new NotImplementedException(); }
        }

        public int SampleID
        {
            get
            {
                return sampleID;
            }
            set
            {
                sampleID = value;
            }
        }

        #endregion

        public Point3F Center
        {
            get
            {
                // Adds half the stack's width, height and depth to the inherited X, Y and Z, so a
                // Stack must be set; X = 10 with a stack 20 wide gives 20, and dividing by 2f
                // keeps halves, so width 5 adds 2.5.
                Point3F cogPoint = new Point3F(this.X + (float)(stack.Width / 2f), this.Y + (float)(stack.Height / 2f), this.Z + (float)(stack.Depth / 2f));
                return cogPoint;
            }
        }

        public void Update(DravoNia.Modeling.Result result)
        {
        }
    }
}

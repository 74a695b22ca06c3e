namespace DravoNia.Imaging.Readers
{
    using System;

    /// <summary>
    /// ImageReader used to wrap a 5d byte[] buffer as an ImageReader
    /// </summary>
    [Serializable]
    public class RawImageReader: ImageReader
    {
        /// <summary>
        /// pixel data, indexed by [channel][plane], where channel and
        /// plane are defined by the dimensions of the Info.
        /// </summary>
        public byte[][][] PixelData;

        //-------------------------------------------------------------------
        //  Constructor
        //-------------------------------------------------------------------

        /// <summary>
        /// Default Constructor
        /// </summary>
        private RawImageReader() 
        {
        }

        /// <summary>
        /// Constructor wrapping either one plane per channel or the planes of a single channel
        /// </summary>
        public RawImageReader(byte[][] src, ImageMetaData info)
        {
            // Set up info and reader
            this.info = info.Clone();
            // Two layouts are accepted: one plane per channel when there is a single depth and
            // time point, or all Depth*Span planes of one channel; any other shape throws.
            if (src.Length == info.Channels && info.Depth * info.Span == 1) {
                // Images displayed in separate channels
                this.PixelData = new byte[info.Channels][][];
                for (int c = 0; c < info.Channels; ++c) {
                    // Each channel gets a one-element plane array that holds the caller's buffer
                    // itself, not a copy.
                    this.PixelData[c] = new byte[][]{ src[c] };
                }
            } else if (src.Length == info.Depth * info.Span && info.Channels == 1) {
                // Single channel of Z-Stacked images
                this.PixelData = new byte[][][]{ src };
            } else {
                // The source array length matches neither accepted layout for these dimensions.
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Constructor wrapping a [channel][plane] buffer
        /// </summary>
		public RawImageReader(byte[][][] src, ImageMetaData info)
        {
            this.info = info.Clone();
            // The buffer is kept as given, so its shape must already be [Channels][Depth*Span]
            // with planes ordered t*Depth+z.
            this.PixelData = src;
        }

        /// <summary>
        /// Constructor using explicit dimensions
        /// </summary>
        public RawImageReader(ImageMetaData info)
        {
            // Only the dimensions are copied here, because the pixel buffers are allocated below
            // rather than taken from the caller.
            this.info = info.CloneDims();

            // Any zero dimension makes the total size below 1, and nothing is allocated for it.
            if (this.Info.SizeXYZTC < 1)
                throw new ArgumentException("Invalid image dimensions");

            this.PixelData = new byte[info.Channels][][];
            for (int c = 0; c < info.Channels; ++c) {
                this.PixelData[c] = new byte[info.Depth * info.Span][];
                for (int i = 0; i < this.PixelData[c].Length; ++i) {
                    // Each plane holds SizeXY bytes, which assumes one byte per pixel.
                    this.PixelData[c][i] = new byte[info.SizeXY];
                }
            }
        }

        //-------------------------------------------------------------------
        //  Methods
        //-------------------------------------------------------------------

        protected override void Cleanup()
        {
        }

        /// <summary>
        /// Returns a duplicate of this reader
        /// </summary>
        public override object Clone()
        {
            RawImageReader reader = new RawImageReader();
            // Only the outer channel array is copied; the plane arrays and their pixel bytes stay
            // shared with this reader, so writing to a plane of the clone also writes to this
            // reader.
            reader.PixelData = (byte[][][])this.PixelData.Clone();
            reader.info = this.Info.Clone();
            return reader;
        }

        /// <summary>
        /// Determine if the pixel data is loaded for a frame
        /// </summary>
        public override bool IsFrameAvailable(int z, int t, int c)
        {
            if (!base.IsFrameAvailable(z, t, c))
                return false;

            // A plane can be null when it was never allocated or set, for example when the
            // [channel][plane] constructor was given empty slots.
            return (GetFrame(z, t, c) != null);
        }

        /// <summary>
        /// Returns the pixel data of the specified plane
        /// </summary>
        public override byte[] GetFrame(int z, int t, int c)
        {
            if (!Utility.CollUtil.CanIndex(c, this.Info.Channels) ||
                !Utility.CollUtil.CanIndex(t, this.Info.Span) ||
                !Utility.CollUtil.CanIndex(z, this.Info.Depth))
            {
                throw new ArgumentException("Image plane coordinates are out of bounds");
            }

            // Planes are stored time-major: for Depth 5, t=2 and z=3 the index is 2*5+3 = 13.
            return PixelData[c][t * this.Info.Depth + z];
        }

        /// <summary>
        /// Set a row of pixel data.
        /// This RawImageReader automatically allocates the required buffer
        /// </summary>
        public void SetRow(long y, int z, int t, int c, byte[] data)
        {
            if (!Utility.CollUtil.CanIndex(c, this.Info.Channels) ||
                !Utility.CollUtil.CanIndex(t, this.Info.Span) ||
                !Utility.CollUtil.CanIndex(z, this.Info.Depth) ||
                !Utility.CollUtil.CanIndex((int)y, this.Info.Height))
            {
                throw new ArgumentException("Image plane coordinates are out of bounds");
            }
            // A row is Width*(Precision/8) bytes long, so 16-bit data at width 512 needs 1024
            // bytes.
            if (data == null || data.Length != (this.Info.Width * (this.Info.Precision / 8)))
            {
                throw new ArgumentException(Utility.StringUtil.With("Expected {} size row buffer", this.Info.Width * (this.Info.Precision / 8)));
            }

            byte[] bytes = PixelData[c][t * this.Info.Depth + z];
            if (bytes == null)
            {
                // A missing plane is allocated lazily with SizeXY bytes. With Precision above 8
                // that is smaller than Height rows of the row length, so BlockCopy throws for the
                // later rows.
                bytes = PixelData[c][t * this.Info.Depth + z] = new byte[this.Info.SizeXY];
            }

            // The row offset is y times the row length. The cast to int limits it to offsets that
            // fit in an int.
            System.Buffer.BlockCopy(data, 0, bytes, (int)y * data.Length, data.Length);
        }

        /// <summary>
        /// Set the entire pixel buffer
        /// </summary>
        public void SetFrame(int z, int t, int c, byte[] data)
        {
            if (!Utility.CollUtil.CanIndex(c, this.Info.Channels) ||
                !Utility.CollUtil.CanIndex(t, this.Info.Span) ||
                !Utility.CollUtil.CanIndex(z, this.Info.Depth))
            {
                throw new ArgumentException("Image plane coordinates are out of bounds");
            }
            if (data == null || data.Length != (this.Info.Height * this.Info.Width * (this.Info.Precision / 8)))
            {
                throw new ArgumentException(Utility.StringUtil.With("Expected {} size row buffer", this.Info.Height * this.Info.Width * (this.Info.Precision / 8)));
            }

            // The target plane must already exist; unlike SetRow, a null plane is not allocated
            // here and BlockCopy throws.
            System.Buffer.BlockCopy(data, 0, PixelData[c][t * this.Info.Depth + z], 0, data.Length);
        }

        /// <summary>
        /// Set the image bytes of all channels matching a specified depth and lifespan.
        /// </summary>
        public void SetChannels(int z, int t, byte[][] data)
        {
            if (!Utility.CollUtil.CanIndex(t, this.Info.Span) ||
                !Utility.CollUtil.CanIndex(z, this.Info.Depth))
            {
                throw new ArgumentException("Image plane coordinates are out of bounds");
            }
            if (data == null || data.Length != this.Info.Channels)
            {
                throw new ArgumentException(Utility.StringUtil.With("Expected {} count channel array", this.Info.Channels));
            }
            // The channels are validated one by one, so a bad buffer in a later channel throws
            // after the earlier channels were already written.
            for (int i = 0; i < data.Length; ++i) {
                SetFrame(z, t, i, data[i]);
            }
        }
    }
}

namespace DravoNia.Imaging.Codecs.Embedded {
    using Imaging.Readers;
    //XX using Modeling.Layers.Storage;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using static Utility.CollUtil;

    /// <summary>
    /// Object that represents a file on disk of an image layer with all of its mask layers embedded within this file.
    /// Has one or more image layers and zero or more mask layers.
    /// </summary>
    /// <remarks>
    /// Layer/image index will map to the 0-based index of the mask to get data from, or to the 1-based image index
    /// for images collections, depending on which type of MaskReader was constructed.  The type of MaskReader is
    /// controlled by which constructor is used.
    /// </remarks>
    public class MaskReader : ImageReader {

        /// <summary>
        /// The list of masks that are associated with this image layer, or a copy of the 
        /// IModel's list of all masks if this is a MaskReader of an IImageCollection.
        /// </summary>
        public MaskLayer[] Masks;

        /// <summary>
        /// Which image to make available, or -1 for a MaskReader of an IImageCollection.
        /// </summary>
        public int Index;

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private MaskReader() : base() { }

        /// <summary>
        /// Constructor for creating a reader on a single image layer and its associated mask layers.
        /// </summary>
        public MaskReader(string location, Stream stream, MaskLayer[] masks, int index = -1) {
            Masks = masks;
            Index = index;
            // Index -1 marks a reader over an image collection; it is clamped only for picking the
            // mask that supplies the dimensions, so masks must hold at least one entry or this
            // indexing throws.
            index = Math.Max(index, 0);
            var aboutMask = masks[index];
            info = new ImageMetaData(location, stream);
            // A collection reader exposes every mask as a channel, so the channel count is the
            // mask count; a single-layer reader exposes exactly one channel.
            info.SetDims(aboutMask.Dims.Width, aboutMask.Dims.Height, aboutMask.Dims.Depth, aboutMask.Dims.Span, Index == -1 ? masks.Length : 1);
            info.Precision = aboutMask.MaxBits;
        }

        /// <summary>
        /// The stream is closed and nulled together, so a second Cleanup does nothing.
        /// </summary>
        protected override void Cleanup() {
            if (info != null && info.StreamHandle != null) {
                info.StreamHandle.Close();
                info.StreamHandle = null;
            }
        }

        public override object Clone() {
            var obj = new MaskReader();
            if (info != null)
                obj.info = info.Clone();
            // Streams that can clone themselves are cloned; plain file streams are reopened by
            // name for shared reading, so each clone has its own read position.
            if (info.StreamHandle is ICloneable)
                obj.info.StreamHandle = (Stream) ((ICloneable) info.StreamHandle).Clone();
            else if (info.StreamHandle is FileStream) {
                var fs = (FileStream) info.StreamHandle;
                obj.info.StreamHandle = new FileStream(fs.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            // masks are readonly, so just use the same objects.
            obj.Masks = Masks;
            // Index is copied as is, so a clone keeps the same collection or single-layer mode.
            obj.Index = Index;
            return obj;
        }

        /// <summary>
        /// Bundling depends on the compression of the layer chosen by GetLayer, so the answer can
        /// differ per layer in collection mode.
        /// </summary>
        public override bool IsRowBundled(int layer) {
            // This changes - IsRowBundled(layer) could be true when layer is 0 but false when it is > 0.
            return GetLayer(layer).ChunkCompression != MaskCompression.NoCompression;
        }

        public override IEnumerable<RowData> GetRowBundleIter(int y, int z, int t, int c) {
            var mask = GetLayer(c);
            byte[] field = null;
            var row = new Rectangle(0, y, Info.Width, 1);
            // GetChunkField may return a chunk of several rows that covers the requested row;
            // bounds gives the rows it holds.
            var bounds = mask.GetChunkField(info.StreamHandle, row, z, t, ref field);

            if (bounds.Height == 0) {
                // An empty chunk yields one null row indexed at the last image row, which tells
                // the consumer that nothing remains to read.
                yield return new RowData(Info.Height - 1, null);
            } else if (bounds.Height == 1) { // Faster path that doesn't copy data to a new format, if we don't really want a chunk.
                yield return new RowData(y, field);
            } else {
                // Rows are packed back to back in the chunk; at 16-bit precision and width 100,
                // each row is 200 bytes.
                var rowsize = Info.Width * (Info.Precision / 8);
                // The chunk can extend past the image bottom, so the count is clipped to the rows
                // left below the chunk start.
                int count = Math.Min(bounds.Height, Info.Height - bounds.Y);
                int dy = bounds.Y;

                for (int r = 0; r < count; r++) {
                    var data = new byte[rowsize]; // We need this scheme because the consumer can (and does elsewhere) hold onto the byte[].
                    Buffer.BlockCopy(field, r * data.Length, data, 0, data.Length);
                    yield return new RowData(dy++, data);
                }
            }
        }

        public override byte[] GetRow(long row, int z, int t, int c) {
            var mask = GetLayer(c);
            byte[] field = null;
            var rect = new Rectangle(0, (int)row, Info.Width, 1);
            // This uses the same chunk lookup as the bundle iterator, but only one row is
            // returned.
            var bounds = mask.GetChunkField(info.StreamHandle, rect, z, t, ref field);

            if (bounds.Height == 0) {
                return null;
            }
            else if (bounds.Height == 1) {
                return field;
            }
            else {
                var data = new byte[Info.Width * (Info.Precision / 8)];
                // The offset is relative to the chunk start, so with bounds.Y of 64 and row 70,
                // the copy begins at the seventh packed row.
                Buffer.BlockCopy(field, ((int)row - bounds.Y) * data.Length, data, 0, data.Length);
                return data;
            }

        }

        public override byte[] GetFrame(int z, int t, int c) {
            var mask = GetLayer(c);
            byte[] frame = null;
            // A non-positive result from the mask means the frame could not be read, and the
            // method returns null.
            return mask.GetFrame(info.StreamHandle, z, t, ref frame) <= 0 ? null : frame;
        }

        private MaskLayer GetLayer(int c) {
            // In single-layer mode the channel argument is ignored and the fixed Index is always
            // used.
            if (Index != -1) c = Index;
            if (!CanIndex(c, Masks)) throw new ArgumentOutOfRangeException("c");
            return Masks[c];
        }
    }
}

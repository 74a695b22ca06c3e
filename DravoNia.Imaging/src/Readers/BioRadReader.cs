/*
 * Reads uncompressed greyscale image planes from a .pic stream. Load parses width, height, depth
 * and precision from the header, starting at the stream's current position, and fixes span and
 * channels at 1. GetRow and GetFrame then seek to offsets computed from the z plane, the row and a
 * 76-byte data start. IsBioRad probes a stream without moving it, and Clone gives the copy its own
 * stream where the original's can be cloned or reopened.
 */
namespace DravoNia.Imaging.Readers
{
    using System;
    using System.IO;
    using DravoNia.Utility;

    /// <summary>
    /// A reader class for files in the Biorad .pic format.
    /// </summary>
    /// <remarks>EXPERIMENTAL!</remarks>
    [Serializable]
    public class BioRadReader : ImageReader
    {
        internal static LogMessenger Msg = new LogMessenger("BioRadReader");

        private const int PIC_FILE_ID = 0x12345;

        /// <summary>
        /// Reports the source as the metadata location if one is set, otherwise the FileStream's
        /// name, otherwise an empty array.
        /// </summary>
        public override string[] Connections
        {
            get
            {
                if (info.Location != null)
                    return new string[1] { info.Location };
                if (info.StreamHandle is FileStream)
                    return new string[1] { ((FileStream)info.StreamHandle).Name };
                return new string[0];
            }
        }

        private BioRadReader()
        {
        }

        public BioRadReader(ImageMetaData info)
        {
            Load(info);
        }

        protected override void Cleanup()
        {
            if (info != null && info.StreamHandle != null)
            {
                info.StreamHandle.Close();
                info.StreamHandle = null;
            }
        }

        /// <summary>
        /// A FileStream is reopened by name as read-only with shared read access, so the copy seeks
        /// independently of the original. Streams that are neither cloneable nor file streams keep
        /// whatever info.Clone produced.
        /// </summary>
        public override object Clone()
        {
            BioRadReader copy = new BioRadReader();
            copy.info = info.Clone();
            if (info.StreamHandle is ICloneable)
                copy.info.StreamHandle = (Stream)((ICloneable)info.StreamHandle).Clone();
            else if (info.StreamHandle is FileStream)
            {
                FileStream fs = (FileStream)info.StreamHandle;
                copy.info.StreamHandle = new FileStream(fs.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            return copy;
        }

        /// <summary>
        /// Checks the two bytes at offset 54 against fixed values. Any exception counts as "not
        /// this format". The finally block restores the caller's position on every path.
        /// </summary>
        public static bool IsBioRad(Stream stream)
        {
            long oldPos = stream.Position;
            try
            {
                stream.Seek(54, SeekOrigin.Begin);
                byte[] fileId = new byte[2];
                int count = stream.Read(fileId, 0, 2);
                return (count == 2 && fileId[0] == 57 && fileId[1] == 48);
            }
            catch
            {
                return false;
            }
            finally
            {
                stream.Position = oldPos;
            }
        }

        public override byte[] GetRow(long row, int z, int t, int c)
        {
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            if (row < 0 || row >= info.Height)
                throw new ArgumentException("Image row coordinate out of bounds.");
            if (info.StreamHandle == null)
                throw new InvalidOperationException("No stream to supply image data.");

            // Precision 8 gives 1 byte per pixel and 16 gives 2.
            int pixelStride = info.Precision / 8;

            byte[] buf = new byte[info.Width * pixelStride];
            // Only z moves the plane, since Load sets Span and Channels to 1. For example, width
            // 512 at 16 bits gives 1024-byte rows, so z=2, row=3 with height 512 lands at
            // 1024*512*2 + 1024*3 + 76 = 1,051,724.
            long offset = (long)buf.Length * info.Height * z + (long)buf.Length * row + 76;

            info.StreamHandle.Seek(offset, SeekOrigin.Begin);
            int count = info.StreamHandle.Read(buf, 0, buf.Length);
            // A short read raises an error instead of returning a partly filled row.
            if (count != buf.Length)
                throw new ApplicationException(string.Format("Unable to read a row of image data from the input stream (got {0} of {1} bytes).", count, buf.Length));

            return buf;
        }

        public override byte[] GetFrame(int z, int t, int c)
        {
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= info.Channels)
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            if (info.StreamHandle == null)
                throw new InvalidOperationException("No stream to supply image data.");

            int pixelStride = info.Precision / 8;

            byte[] buf = new byte[info.Width * info.Height * pixelStride];
            // Planes are stored back to back after the 76-byte start, so plane z begins at z full
            // frames.
            long offset = (long)buf.Length * z + 76;

            info.StreamHandle.Seek(offset, SeekOrigin.Begin);
            int count = info.StreamHandle.Read(buf, 0, buf.Length);
            if (count != buf.Length)
                throw new ApplicationException(string.Format("Unable to read a page of image data from the input stream (got {0} of {1} bytes).", count, buf.Length));

            return buf;
        }

        /// <summary>
        /// Reads the header in sequence from the current position, which must be the start of the
        /// header. It reads three 16-bit sizes, skips 8 bytes, reads a 16-bit field that selects
        /// 8-bit when 1 and 16-bit otherwise, and skips 2 more bytes.
        /// </summary>
        protected void Load(ImageMetaData meta)
        {
            Stream stream = meta.StreamHandle;
            meta.Width = (int)ByteUtil.Read16(stream);
            meta.Height = (int)ByteUtil.Read16(stream);
            meta.Depth = (int)ByteUtil.Read16(stream);
            meta.Span = 1;
            meta.Channels = 1;
            stream.Position += 8;
            meta.Precision = (int)(ByteUtil.Read16(stream) == 1 ? 8 : 16);
            stream.Position += 2;
            info = meta;
        }
    }
}

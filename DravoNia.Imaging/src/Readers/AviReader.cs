/*
 * Exposes the frames of an AVI video as image planes read through AviManager. The constructor
 * settles on a file path, taken from the metadata or from the name of a FileStream, closes any
 * supplied stream, and calls Load. Load opens the file, reads the frame size and frame count, and
 * stores them in the metadata as depth 1, one time point per frame, 3 channels of 8 bits.
 * GetPageData and GetPage share one handle, reopen it by path whenever it is null, and wrap each
 * read in GetFrameOpen/GetFrameClose. Read failures are logged and return null; load failures
 * become readable ApplicationException messages.
 */
namespace DravoNia.Imaging.Readers
{
    using System;
    using System.IO;
    using System.Drawing;
    using DravoNia.Utility;
    using AviFile;

    /// <summary>
    /// This image reader lets the user open the frames of an AVI video file
    /// </summary>
    [Serializable]
    public class AviReader : ImageReader
    {
        #region Fields

        internal static LogMessenger Msg = new LogMessenger("AviReader");
        
        /// <summary>
        /// Open AVI handle shared by Load and the frame reads; Cleanup closes it and sets it to
        /// null, and the next read opens a new one.
        /// </summary>
        internal AviManager handle;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// Connections to the reader along
        /// </summary>
        public override string[] Connections
        {
            get{
                // Before Load assigns metadata there is no location to report, so an empty array
                // is returned instead of null.
                return info == null ? new string[] {} : new string[] { info.Location };
            }
        }

        #endregion //Properties

        #region Methods

        // CONSTRUCTORS
        private AviReader() {}

		/// <summary>
		/// public Constructor 
		/// </summary>
		public AviReader( String path )
			: this( new ImageMetaData( path, (Stream) null ) )
		{}

        /// <summary>
        /// Constructor
        /// </summary>
        public AviReader( ImageMetaData info )
        {
            // AviManager opens files by path, so a missing Location is recovered from a
            // FileStream's name; any other kind of stream cannot supply one.
            if( info.Location == null )
            {
                FileStream fstream = info.StreamHandle as FileStream;
                if (fstream != null)
                    info.Location = fstream.Name;
                else
                {
                    throw new Exception("Missing file path.");
                }
            }

            // Load reopens the file by path, so the caller's stream is closed first.
            if(info.StreamHandle != null)
            {
                info.StreamHandle.Close();
            }
            Load( info );
        }

        // CLEANUP
        protected override void Cleanup()
        {
            if(handle != null)
            {
                handle.Close();
                handle = null;
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // The clone copies only the metadata and gets no handle; its first frame read opens
            // its own AviManager from the cloned location.
            AviReader clone = new AviReader();
            clone.info = info.Clone();
            return clone;
        }

        /// <summary>
        /// Gets the pixel data for the specified plane;
        /// returns null if the data is not available.
        /// </summary>
        public override byte[] GetFrame( int z, int t,int c )
		{
            // Load declares three channels, so c must be 0, 1 or 2; z and t are range-checked in
            // GetPageData.
            if (c < 0 || c > 2)
            {
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            }
            return GetPageData(z, t, c);
        }

        /// <summary>
        /// Get the page data
        /// </summary>
        protected byte[] GetPageData(int z, int t, int c)
        {
            if (z < 0 || t < 0 || z >= this.info.Depth || t >= this.info.Span)
            {
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            }

            VideoStream vs = null;
            try{
                if (this.handle == null)
                {
                    this.handle = new AviManager(info.Location, true, true);
                }

                vs = this.handle.GetVideoStream();
                vs.GetFrameOpen();

                // Frames form one linear sequence ordered by time, then depth. Load sets Depth to
                // 1, so the index equals t; for example, t = 5 reads frame 5.
                int index = t * this.info.Depth + z;

                byte[] bytes = vs.GetFrameData(index, c);

                return bytes;
            }catch(Exception e){
                // Any failure while opening or decoding is logged, and the method returns null
                // rather than throwing.
                Msg.Debug(e);
                return null;
            }finally{
                // Releases the frame access opened by GetFrameOpen, whether or not the read
                // succeeded.
                if (vs != null)
                {
                    vs.GetFrameClose();
                }
            }
        }

        /// <summary>
        /// Gets the bytes of each channel of the plane from its bitmap, in reversed channel order
        /// </summary>
        public override byte[][] GetChannels(int z, int t)
        {
            // GetPage returns null when the frame cannot be decoded, and that null is passed on to
            // the caller.
            Bitmap bitmap = this.GetPage(z, t);
            if (bitmap == null)
            {
                return null;
            }
            byte[][] channels = ImageUtil.GetChannels(bitmap);
            bitmap.Dispose();
            // Reverses the order of the per-channel arrays from ImageUtil.GetChannels before
            // returning them.
            System.Array.Reverse(channels);
            return channels;
        }

        protected Bitmap GetPage(int z, int t)
        {
            if (z < 0 || t < 0 || z >= this.info.Depth || t >= this.info.Span)
            {
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            }

            VideoStream vs = null;
            try
            {
                if (this.handle == null)
                {
                    this.handle = new AviManager(info.Location, true, true);
                }

                vs = this.handle.GetVideoStream();
                vs.GetFrameOpen();

                int index = t * info.Depth + z;
                return vs.GetBitmap(index);
            }
            catch (Exception e)
            {
                Msg.Debug(e);
                return null;
            }
            finally
            {
                if (vs != null)
                {
                    vs.GetFrameClose();
                }
            }
        }

        /// <summary>
        /// Opens the Avi file in order to gather its dimensions.
        /// </summary>
        protected void Load( ImageMetaData meta )
        {
            VideoStream vs = null;
            try
            {
                handle = new AviManager( meta.Location, true, true );
                vs = handle.GetVideoStream();
                // Logs the stream's codec handler as four characters for diagnostics.
                Msg.Debug(DecodeHandler(vs.StreamInfo.fccHandler));

                vs = handle.GetVideoStream();
                vs.GetFrameOpen();

                // Get the bitmap header, and use to determin width and height
                Avi.BITMAPINFOHEADER bitmapInfoHeader = new Avi.BITMAPINFOHEADER();
                // The header of frame 0 supplies the width and height used for the whole stream.
                vs.GetFrameInfo(0, ref bitmapInfoHeader);
                // Sets width, height, depth 1, one time point per frame and 3 channels. info is
                // assigned only after this succeeds, so a failed load leaves it unset.
                meta.SetDims(bitmapInfoHeader.biWidth, bitmapInfoHeader.biHeight, 1, vs.CountFrames, 3);
                meta.Precision = 8;
                info = meta;
            }
            catch (Exception e)
            {
                // The last whitespace-separated word of the error message is tried as a numeric
                // error code. If it parses, FormatError turns it into a readable message.
                string[] dllErr = e.Message.Split();
                int i;
                if (Int32.TryParse(dllErr[dllErr.Length - 1], out i))
                {
                    throw new ApplicationException(FormatError((uint)i));
                }
                else if (e.Message.Contains("VideoStreamGetFrameOpen") )
                {
                    // A failure inside GetFrameOpen with no numeric code is reported as an
                    // unsupported codec.
                    throw new ApplicationException("Codec not supported");
                }
                else
                {
                    // Rethrows with throw; so the original exception and its stack trace are kept.
                    throw;
                }
            }
            finally
            {
                if (vs != null)
                {
                    vs.GetFrameClose();
                }
            }
        }

        private unsafe string DecodeHandler(int code)
        {
            // Reads the four bytes of the int in memory order as ASCII characters, giving a
            // four-character string.
            return new string((sbyte*)&code, 0, 4, System.Text.Encoding.ASCII);
        }

        private string FormatError(uint code)
        {
            // The parsed int is cast to uint so that negative values match the hex cases; for
            // example, -2147221164 becomes 0x80040154. Codes not listed are shown in hex.
            switch (code)
            {
                case 0:
                    return "Not specified";
                case 0x80040154:
                    return "A suitable decoder could not be found";
                case 0x80044065:
                    return "Compression is not supported for this type of data";
                case 0x80044066:
                    return "File unreadable";
                case 0x80044067:
                    return "Insufficient memory";
                case 0x80044068:
                    return "AVI Error Code: INTERNAL";
                case 0x80044069:
                    return "AVI Error Code: BADFLAGS";
                case 0x8004406A:
                    return "AVI Error Code: BADPARAM";
                case 0x8004406B:
                    return "AVI Error Code: BADSIZE";
                case 0x8004406C:
                    return "AVI Error Code: BADHANDLE";
                case 0x8004406D:
                    return "Disk error while reading file";
                case 0x8004406E:
                    return "Disk error while writing file";
                case 0x8004406F:
                    return "Disk error while opening file";
                case 0x80044070:
                    return "AVI Error Code: COMPRESSOR";
                case 0x80044071:
                    return "A suitable compressor could not be found";
                case 0x80044072:
                    return "File is read-only";
                case 0x80044073:
                    return "AVI Error Code: NODATA";
                case 0x80044074:
                    return "AVI Error Code: BUFFERTOOSMALL";
                case 0x80044075:
                    return "AVI Error Code: CANTCOMPRESS";
                case 0x800440C6:
                    return "AVI Error Code: USERABORT";
                case 0x800440C7:
                    return "Unknown error";
                default:
                    return string.Format("Windows error 0x{0:X}", code);
            }
        }

        #endregion //Methods
    }
}

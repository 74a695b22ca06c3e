// Stands in for AviFile, the managed wrapper of Video for Windows (avifil32). Plain C# reading and
// writing of uncompressed AVI files only (RIFF 'AVI ', one video stream of 24- or 32-bit BI_RGB
// frames). Compressed streams are refused the way the original reports a codec it cannot open
// ("VideoStreamGetFrameOpen" failure); writing never compresses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AviFile
{
    public static class Avi
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPINFOHEADER
        {
            public int biSize, biWidth, biHeight;
            public short biPlanes, biBitCount;
            public int biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AVISTREAMINFO
        {
            public int fccType, fccHandler, dwFlags, dwCaps;
            public short wPriority, wLanguage;
            public int dwScale, dwRate, dwStart, dwLength, dwInitialFrames, dwSuggestedBufferSize, dwQuality, dwSampleSize;
        }
    }

    /// <summary>An open AVI file: reads the first video stream, or collects new frames and writes them on Close.</summary>
    public class AviManager
    {
        private readonly string path;
        private readonly bool readOnly;
        private VideoStream stream;

        public AviManager(string fileName, bool open) : this(fileName, open, false) { }

        public AviManager(string fileName, bool open, bool readOnly)
        {
            path = fileName;
            this.readOnly = readOnly;
            // The whole file is read into memory here, every frame included, and the file is
            // closed straight away. AviFile instead keeps the file open and decodes each frame
            // from it when asked.
            if (open) stream = VideoStream.Read(fileName);
        }

        public VideoStream GetVideoStream()
        {
            if (stream == null) throw new IOException("AVIFileGetStream failed: no video stream");
            return stream;
        }

        public VideoStream AddVideoStream(bool compress, double frameRate, Bitmap firstFrame)
        {
            if (readOnly) throw new IOException("File is read-only");
            stream = new VideoStream(firstFrame.Width, firstFrame.Height, frameRate);
            stream.AddFrame(firstFrame);
            return stream;
        }

        public void Close()
        {
            // Added frames are kept only in memory until this call writes the whole file at once.
            // AviFile instead writes each frame to the stream as AddFrame is called.
            if (!readOnly && stream != null && stream.IsNew) stream.Write(path);
        }
    }

    public class VideoStream
    {
        private readonly List<byte[]> frames = new List<byte[]>();   // bottom-up BGR(A) DIB rows
        private Avi.BITMAPINFOHEADER header;
        private Avi.AVISTREAMINFO info;
        internal bool IsNew;

        public Avi.AVISTREAMINFO StreamInfo => info;
        public int CountFrames => frames.Count;
        public int Width => header.biWidth;
        public int Height => Math.Abs(header.biHeight);
        public double FrameRate => info.dwScale == 0 ? 0 : (double)info.dwRate / info.dwScale;

        internal VideoStream(int width, int height, double fps)
        {
            IsNew = true;
            header = new Avi.BITMAPINFOHEADER { biSize = 40, biWidth = width, biHeight = height, biPlanes = 1, biBitCount = 24, biSizeImage = Stride(width, 24) * height };
            info = new Avi.AVISTREAMINFO { fccType = FourCC("vids"), dwScale = 1000, dwRate = (int)Math.Round(fps * 1000), dwSuggestedBufferSize = header.biSizeImage };
        }

        private VideoStream() { }

        static int FourCC(string s) => s[0] | s[1] << 8 | s[2] << 16 | s[3] << 24;
        static int Stride(int width, int bits) => (width * bits / 8 + 3) & ~3;

        public void GetFrameOpen()
        {
            if (header.biCompression != 0 || (header.biBitCount != 24 && header.biBitCount != 32))
                throw new InvalidOperationException("Exception in VideoStreamGetFrameOpen: unsupported codec");
        }

        /// <summary>
        /// This does nothing here. In AviFile it releases the frame decompressor that GetFrameOpen
        /// opened.
        /// </summary>
        public void GetFrameClose() { }

        public void GetFrameInfo(int position, ref Avi.BITMAPINFOHEADER bih) { bih = header; }

        /// <summary>One colour plane (0 red, 1 green, 2 blue) of a frame, 8 bits, top row first.</summary>
        public byte[] GetFrameData(int position, int channel)
        {
            byte[] dib = frames[position];
            int w = Width, h = Height, bpp = header.biBitCount / 8, stride = Stride(w, header.biBitCount);
            var plane = new byte[w * h];
            int offset = 2 - channel;                       // BGR order
            for (int y = 0; y < h; y++)
            {
                int src = (header.biHeight > 0 ? h - 1 - y : y) * stride;
                for (int x = 0; x < w; x++) plane[y * w + x] = dib[src + x * bpp + offset];
            }
            return plane;
        }

        public Bitmap GetBitmap(int position)
        {
            int w = Width, h = Height;
            var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] r = GetFrameData(position, 0), g = GetFrameData(position, 1), b = GetFrameData(position, 2);
            var row = new byte[data.Stride];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++) { row[x * 3] = b[y * w + x]; row[x * 3 + 1] = g[y * w + x]; row[x * 3 + 2] = r[y * w + x]; }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        public void AddFrame(Bitmap bmp)
        {
            int w = Width, h = Height, stride = Stride(w, 24);
            using (var copy = new Bitmap(bmp, w, h))
            {
                var data = copy.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var dib = new byte[stride * h];
                for (int y = 0; y < h; y++) Marshal.Copy(data.Scan0 + y * data.Stride, dib, (h - 1 - y) * stride, w * 3);
                copy.UnlockBits(data);
                frames.Add(dib);
            }
            info.dwLength = frames.Count;
        }

        internal static VideoStream Read(string path)
        {
            var vs = new VideoStream();
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new IOException("File unreadable -2147205018");
                r.ReadInt32();
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "AVI ") throw new IOException("File unreadable -2147205018");
                bool video = false;
                ReadList(r, r.BaseStream.Length, vs, ref video);
            }
            if (vs.header.biSize == 0) throw new IOException("AVIFileGetStream failed: no video stream");
            return vs;
        }

        static void ReadList(BinaryReader r, long end, VideoStream vs, ref bool video)
        {
            while (r.BaseStream.Position + 8 <= end)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                int size = r.ReadInt32();
                long next = r.BaseStream.Position + size + (size & 1);
                if (id == "LIST") { r.ReadBytes(4); ReadList(r, Math.Min(end, r.BaseStream.Position + size - 4), vs, ref video); }
                else if (id == "strh")
                {
                    var bytes = r.ReadBytes(size);
                    video = Encoding.ASCII.GetString(bytes, 0, 4) == "vids" && vs.info.fccType == 0;
                    if (video) vs.info = FromBytes<Avi.AVISTREAMINFO>(bytes);
                }
                else if (id == "strf" && video && vs.header.biSize == 0) vs.header = FromBytes<Avi.BITMAPINFOHEADER>(r.ReadBytes(size));
                else if (id.Length == 4 && (id.EndsWith("db") || id.EndsWith("dc")) && id.StartsWith("00")) vs.frames.Add(r.ReadBytes(size));
                r.BaseStream.Position = next;
            }
        }

        static T FromBytes<T>(byte[] b) where T : struct
        {
            var full = new byte[Math.Max(b.Length, Marshal.SizeOf(typeof(T)))];
            Buffer.BlockCopy(b, 0, full, 0, b.Length);
            var hnd = GCHandle.Alloc(full, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(hnd.AddrOfPinnedObject(), typeof(T)); } finally { hnd.Free(); }
        }

        static byte[] ToBytes<T>(T s) where T : struct
        {
            var b = new byte[Marshal.SizeOf(typeof(T))];
            var hnd = GCHandle.Alloc(b, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(s, hnd.AddrOfPinnedObject(), false); } finally { hnd.Free(); }
            return b;
        }

        internal void Write(string path)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                var chunks = new MemoryStream();
                var cw = new BinaryWriter(chunks);
                Action<string, byte[]> chunk = (id, data) => { cw.Write(Encoding.ASCII.GetBytes(id)); cw.Write(data.Length); cw.Write(data); if ((data.Length & 1) == 1) cw.Write((byte)0); };
                Func<string, byte[], byte[]> list = (type, body) => { var m = new MemoryStream(); var lw = new BinaryWriter(m); lw.Write(Encoding.ASCII.GetBytes("LIST")); lw.Write(body.Length + 4); lw.Write(Encoding.ASCII.GetBytes(type)); lw.Write(body); return m.ToArray(); };
                Func<string, byte[], byte[]> one = (id, data) => { var m = new MemoryStream(); var lw = new BinaryWriter(m); lw.Write(Encoding.ASCII.GetBytes(id)); lw.Write(data.Length); lw.Write(data); return m.ToArray(); };

                var avih = new MemoryStream(); var aw = new BinaryWriter(avih);
                aw.Write(info.dwRate == 0 ? 0 : (int)(1e6 * info.dwScale / info.dwRate)); aw.Write(0); aw.Write(0); aw.Write(0x10);
                aw.Write(frames.Count); aw.Write(0); aw.Write(1); aw.Write(header.biSizeImage); aw.Write(Width); aw.Write(Height);
                aw.Write(new byte[16]);
                var strl = list("strl", Concat(one("strh", ToBytes(info)), one("strf", ToBytes(header))));
                var hdrl = list("hdrl", Concat(one("avih", avih.ToArray()), strl));
                var movi = new MemoryStream();
                foreach (var f in frames) { var c = one("00db", f); movi.Write(c, 0, c.Length); }
                var body = Concat(hdrl, list("movi", movi.ToArray()));
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(body.Length + 4); w.Write(Encoding.ASCII.GetBytes("AVI ")); w.Write(body);
            }
            IsNew = false;
        }

        static byte[] Concat(byte[] a, byte[] b) { var c = new byte[a.Length + b.Length]; Buffer.BlockCopy(a, 0, c, 0, a.Length); Buffer.BlockCopy(b, 0, c, a.Length, b.Length); return c; }
    }
}

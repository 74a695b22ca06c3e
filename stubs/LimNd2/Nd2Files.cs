// Stands in for LimNd2, the managed wrapper of the ND2 file SDK. This is NOT an ND2 codec: the
// output file writes a plain container of its own (pages of component planes, mask planes, and
// custom data tags and sequences) and the input file reads that container back; any other file
// is refused with LimError.UnsupportedFormat. The program's own pure C# ND2 reader (Nd2Reader)
// does not use this assembly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DravoNia.Utility;

namespace LimNd2
{
    /// <summary>
    /// Nd2OutputFile copies the geometry, loop dimensions and types from a template Nd2InputFile,
    /// collects appended pages, custom tags and numbered sequences in an in-memory Nd2Content, and
    /// writes nothing to disk until Close or Dispose calls Save; after that, every write method
    /// throws LimError.Closed. Nd2InputFile loads the whole container at construction with Load,
    /// which refuses any file whose leading string does not match, and then answers pixel,
    /// rectangle, mask, tag and sequence queries from memory. Save and Load must keep the same
    /// field order. Pages and MaskPages stay index-paired because AppendPage adds to both together
    /// and Save reads MaskPages[i] for each page.
    /// </summary>
    public enum LimError { Ok = 0, UnsupportedFormat, NoSuchPixelSet, NoSuchData, BadArgument, Closed }

    public class LimException : Exception
    {
        public LimError Error { get; }
        public LimException(LimError error, string message) : base(message) { Error = error; }
    }

    /// <summary>Loops of an acquisition sequence.</summary>
    public enum SequenceType { Unknown = 0, TimeLoop, XYPosLoop, ZStack, NETureLoop }

    /// <summary>Name, bit depth, colour and channel of a stored binary layer.</summary>
    public class Nd2MaskInfo : IBinarySerializable
    {
        public string Name;
        public int Bits;
        public Color Color;
        /// <summary>Channel the mask belongs to, counted over all fields; negative for a combined channel.</summary>
        public int Channel;
        public int ColorIndex;

        public Nd2MaskInfo() { }

        public Nd2MaskInfo(string name, int bits, Color color, int channel, int colorIndex)
        {
            Name = name; Bits = bits; Color = color; Channel = channel; ColorIndex = colorIndex;
        }

        public void Serialize(BinaryWriter w)
        {
            w.Write(Name ?? ""); w.Write(Bits); w.Write(Color.ToArgb()); w.Write(Channel); w.Write(ColorIndex);
        }

        public bool Deserialize(BinaryReader r)
        {
            Name = r.ReadString(); Bits = r.ReadInt32(); Color = Color.FromArgb(r.ReadInt32()); Channel = r.ReadInt32(); ColorIndex = r.ReadInt32();
            return true;
        }
    }

    /// <summary>Everything a container holds.</summary>
    internal class Nd2Content
    {
        const string Magic = "LIMND2-STANDIN-1";
        public int Width, Height, Components = 1, CBytes = 1, Precision = 8;
        public uint[] Dims = new uint[0];
        public SequenceType[] Types = new SequenceType[0];
        public string[] ChannelNames = new string[0];
        public Nd2MaskInfo[] Masks = new Nd2MaskInfo[0];
        public List<byte[][]> Pages = new List<byte[][]>();
        public List<byte[][]> MaskPages = new List<byte[][]>();
        public Dictionary<string, byte[]> Tags = new Dictionary<string, byte[]>();
        public Dictionary<string, SortedDictionary<int, byte[]>> Seqs = new Dictionary<string, SortedDictionary<int, byte[]>>();

        static void WriteArrays(BinaryWriter w, byte[][] a)
        {
            w.Write(a == null ? -1 : a.Length);
            if (a != null) foreach (var b in a) { w.Write(b == null ? -1 : b.Length); if (b != null) w.Write(b); }
        }

        static byte[][] ReadArrays(BinaryReader r)
        {
            int n = r.ReadInt32();
            if (n < 0) return null;
            var a = new byte[n][];
            for (int i = 0; i < n; i++) { int len = r.ReadInt32(); a[i] = len < 0 ? null : r.ReadBytes(len); }
            return a;
        }

        public void Save(string path)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Magic);
                w.Write(Width); w.Write(Height); w.Write(Components); w.Write(CBytes); w.Write(Precision);
                w.Write(Dims.Length); foreach (var d in Dims) w.Write(d);
                w.Write(Types.Length); foreach (var t in Types) w.Write((int)t);
                w.Write(ChannelNames.Length); foreach (var c in ChannelNames) w.Write(c ?? "");
                w.Write(Masks.Length); foreach (var m in Masks) m.Serialize(w);
                w.Write(Pages.Count); for (int i = 0; i < Pages.Count; i++) { WriteArrays(w, Pages[i]); WriteArrays(w, MaskPages[i]); }
                w.Write(Tags.Count); foreach (var kv in Tags) { w.Write(kv.Key); w.Write(kv.Value.Length); w.Write(kv.Value); }
                w.Write(Seqs.Count);
                foreach (var kv in Seqs)
                {
                    w.Write(kv.Key); w.Write(kv.Value.Count);
                    foreach (var e in kv.Value) { w.Write(e.Key); w.Write(e.Value.Length); w.Write(e.Value); }
                }
            }
        }

        public static Nd2Content Load(string path)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                string magic;
                try { magic = r.ReadString(); } catch (Exception) { magic = null; }
                if (magic != Magic) throw new LimException(LimError.UnsupportedFormat, "The ND2 SDK is not available; only files written by this stand-in can be read: " + path);
                var c = new Nd2Content();
                c.Width = r.ReadInt32(); c.Height = r.ReadInt32(); c.Components = r.ReadInt32(); c.CBytes = r.ReadInt32(); c.Precision = r.ReadInt32();
                c.Dims = new uint[r.ReadInt32()]; for (int i = 0; i < c.Dims.Length; i++) c.Dims[i] = r.ReadUInt32();
                c.Types = new SequenceType[r.ReadInt32()]; for (int i = 0; i < c.Types.Length; i++) c.Types[i] = (SequenceType)r.ReadInt32();
                c.ChannelNames = new string[r.ReadInt32()]; for (int i = 0; i < c.ChannelNames.Length; i++) c.ChannelNames[i] = r.ReadString();
                c.Masks = new Nd2MaskInfo[r.ReadInt32()]; for (int i = 0; i < c.Masks.Length; i++) { c.Masks[i] = new Nd2MaskInfo(); c.Masks[i].Deserialize(r); }
                int pages = r.ReadInt32();
                for (int i = 0; i < pages; i++) { c.Pages.Add(ReadArrays(r)); c.MaskPages.Add(ReadArrays(r)); }
                int tags = r.ReadInt32();
                for (int i = 0; i < tags; i++) { string k = r.ReadString(); c.Tags[k] = r.ReadBytes(r.ReadInt32()); }
                int seqs = r.ReadInt32();
                for (int i = 0; i < seqs; i++)
                {
                    string k = r.ReadString(); int n = r.ReadInt32();
                    var d = c.Seqs[k] = new SortedDictionary<int, byte[]>();
                    for (int j = 0; j < n; j++) { int ix = r.ReadInt32(); d[ix] = r.ReadBytes(r.ReadInt32()); }
                }
                return c;
            }
        }
    }

    /// <summary>Reads a container written by Nd2OutputFile.</summary>
    public class Nd2InputFile : IDisposable
    {
        internal Nd2Content Content;

        public string Path { get; }
        public int Width => Content.Width;
        public int Height => Content.Height;
        public int Components => Content.Components;
        public int CBytes => Content.CBytes;
        public int Precision => Content.Precision;
        public bool IsMultiComponent => Content.Components > 1;
        public int SeqCount => Content.Pages.Count;
        public int FrameBytes => Content.Width * Content.Height * Content.CBytes * Content.Components;

        public Nd2InputFile(string path)
        {
            Path = path;
            Content = Nd2Content.Load(path);
        }

        /// <summary>A handle for reading from another thread; this container needs no state for it.</summary>
        public class ReadHandle : IDisposable
        {
            public Nd2InputFile File { get; private set; }
            internal ReadHandle(Nd2InputFile file) { File = file; }
            public void Dispose() { File = null; }
        }

        public ReadHandle CreateReadHandle() => new ReadHandle(this);

        public void GetDimensions(out uint[] dims, out SequenceType[] types)
        {
            dims = Content.Dims.Length == 0 ? null : (uint[])Content.Dims.Clone();
            types = (SequenceType[])Content.Types.Clone();
        }

        byte[] Plane(List<byte[][]> pages, uint page, int index)
        {
            if (page >= pages.Count || pages[(int)page] == null || index < 0 || index >= pages[(int)page].Length || pages[(int)page][index] == null)
                throw new LimException(LimError.NoSuchPixelSet, string.Format("No pixels for sequence {0}, plane {1}.", page, index));
            return pages[(int)page][index];
        }

        public byte[] GetPixels(uint page, int component) => (byte[])Plane(Content.Pages, page, component).Clone();

        public byte[] GetPixelRect(uint page, int component, uint x, uint y, uint width, uint height)
        {
            byte[] plane = Plane(Content.Pages, page, component);
            int bpp = Content.CBytes, stride = Content.Width * bpp;
            int w = (int)Math.Min(width, (uint)Math.Max(0, Content.Width - (int)x)), h = (int)Math.Min(height, (uint)Math.Max(0, Content.Height - (int)y));
            var result = new byte[w * h * bpp];
            for (int r = 0; r < h; r++)
                Buffer.BlockCopy(plane, ((int)y + r) * stride + (int)x * bpp, result, r * w * bpp, w * bpp);
            return result;
        }

        public byte[] GetLimMaskPixels(uint mask, uint page) => (byte[])Plane(Content.MaskPages, page, (int)mask).Clone();

        public Nd2MaskInfo[] GetLimMaskInfo() => Content.Masks.Length == 0 ? null : Content.Masks;

        /// <summary>Stage position and time of a sequence; this container records none, so all four are 0.</summary>
        public Tuple<double, double, double, double> GetPosition(uint page)
        {
            if (page >= Content.Pages.Count) throw new LimException(LimError.BadArgument, "No such sequence index.");
            return Tuple.Create(0.0, 0.0, 0.0, 0.0);
        }

        /// <summary>File properties: the channel names; no acquisition metadata is stored.</summary>
        public Hashtable GetProperties()
        {
            var h = new Hashtable();
            h["ChannelNames"] = Content.ChannelNames.Clone();
            return h;
        }

        public byte[] GetCustomDataTag(string key)
        {
            byte[] v;
            return Content.Tags.TryGetValue(key, out v) ? v : null;
        }

        public string GetCustomDataTagUtf16(string key)
        {
            byte[] v = GetCustomDataTag(key);
            return v == null ? null : Encoding.Unicode.GetString(v);
        }

        public bool HasCustomDataSeq(string key, Range range)
        {
            SortedDictionary<int, byte[]> d;
            if (!Content.Seqs.TryGetValue(key, out d)) return false;
            for (int i = range.Min; i <= range.Max; i += Math.Max(1, range.Interval)) if (!d.ContainsKey(i)) return false;
            return true;
        }

        public byte[] GetCustomDataSeq(string key, int index, bool decompress)
        {
            SortedDictionary<int, byte[]> d;
            byte[] v;
            if (!Content.Seqs.TryGetValue(key, out d) || !d.TryGetValue(index, out v))
                throw new LimException(LimError.NoSuchData, string.Format("No custom data {0}[{1}].", key, index));
            return v;
        }

        public void Dispose() { }
    }

    /// <summary>Writes a container shaped like the template file; data is kept in memory until Close.</summary>
    public class Nd2OutputFile : IDisposable
    {
        private Nd2Content content;

        public string Path { get; }

        public Nd2OutputFile(string path, Nd2InputFile template, string[] channelNames, Nd2MaskInfo[] masks, object options)
        {
            if (template == null) throw new LimException(LimError.BadArgument, "A template file is required.");
            Path = path;
            var t = template.Content;
            content = new Nd2Content
            {
                Width = t.Width, Height = t.Height, Components = t.Components, CBytes = t.CBytes, Precision = t.Precision,
                Dims = (uint[])t.Dims.Clone(), Types = (SequenceType[])t.Types.Clone(),
                ChannelNames = channelNames ?? t.ChannelNames, Masks = masks ?? new Nd2MaskInfo[0]
            };
        }

        void Check() { if (content == null) throw new LimException(LimError.Closed, "The file is closed."); }

        public void AppendPage(byte[][] channelPixels, byte[][] maskPixels)
        {
            Check();
            content.Pages.Add(channelPixels);
            content.MaskPages.Add(maskPixels);
        }

        public void WriteCustomDataTag(string key, byte[] data) { Check(); content.Tags[key] = (byte[])data.Clone(); }

        public void WriteCustomDataTagUtf16(string key, string value) { Check(); content.Tags[key] = Encoding.Unicode.GetBytes(value ?? ""); }

        /// <summary>Stores one element of a numbered sequence as given (the compression arguments are not applied).</summary>
        public void WriteCustomDataSeq(string key, int index, byte[] data, int compression, int level)
        {
            Check();
            SortedDictionary<int, byte[]> d;
            if (!content.Seqs.TryGetValue(key, out d)) content.Seqs[key] = d = new SortedDictionary<int, byte[]>();
            d[index] = (byte[])data.Clone();
        }

        public void Close()
        {
            if (content == null) return;
            content.Save(Path);
            content = null;
        }

        public void Dispose() { Close(); }
    }
}

/*
 * Reads an image file made of marker-prefixed chunks and serves its pixel planes on demand. Load
 * scans the stream once and keeps three things: the image dimensions and calibration from the XML
 * or binary attribute chunks, a table of where each frame's bytes sit in the stream, and a
 * frameMaps table that turns (channel, z, t) coordinates into a frame index. GetFrame later seeks
 * to the recorded offset, optionally decompresses the frame, and pulls one channel out of the
 * interleaved pixels. Load must run before GetFrame, and Cleanup closes the stream, after which
 * GetFrame throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// Reads an Nd2 v3 image file.
    /// </summary>
    [Serializable]
    public class Nd2Reader : ImageReader
    {
        /// <summary>
        /// Shared logger for this reader; parse and decode failures are passed to its Debug method
        /// and otherwise ignored.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("Nd2Reader");

        /// <summary>
        /// One [z, t] array per channel, plus one more for the mask layer when masks exist; each
        /// cell holds the frame index used to look up chunkOffsets and chunkByteCounts.
        /// </summary>
        private int[][,] frameMaps;

        // Frame offsets in output file. May be compressed.
        // Second element is to have a offset record for mask data.
        private long[][] chunkOffsets;
        // Lengths of compressed frames.
        private int[][] chunkByteCounts;

        // internal metadata fields not stored in ImageInfo
        private Hashtable embedded;
        /// <summary>
        /// Set from the compression field of the image attributes; when true, GetFrame decompresses
        /// each frame before unpacking channels.
        /// </summary>
        private bool zipped = false;

        public override string[] Connections
        {
            // Prefers the recorded location, falls back to the open file's path, and returns an
            // empty array when neither is known.
            get
            {
                if(info.Location != null)
                {
                    return new string[] {info.Location};
                }
                else if(info.StreamHandle is FileStream)
                {
                    return new string[] {((FileStream) info.StreamHandle).Name};
                }
                return new string[] {};
            }
        }

        /// <summary>
        /// Extra metadata gathered by Load, keyed by strings such as "Embedded/ND2.ImageMetadata"
        /// and "Data"; null when no such chunk was seen.
        /// </summary>
        public Hashtable EmbeddedData
        {
            get { return embedded; }
        }

        /// <summary>
        /// Used only by Clone, which fills the fields itself instead of scanning the stream again.
        /// </summary>
        private Nd2Reader() : base()
        {
        }

        /// <summary>
        /// Scans the stream held by info, so info.StreamHandle must be open and seekable.
        /// </summary>
        public Nd2Reader(ImageMetaData info)
        {
            Load(info);
        }

        protected override void Cleanup()
        {
            // close stream
            if(info != null && info.StreamHandle != null)
            {
                // The handle is nulled as well as closed so later GetFrame calls fail with
                // InvalidOperationException instead of reading a closed stream.
                info.StreamHandle.Close();
                info.StreamHandle = null;
            }
        }

        public override object Clone()
        {
            // The clone shares the frameMaps and offset arrays with this reader, since arrays are
            // assigned by reference, so neither reader may change them in place.
            Nd2Reader r = new Nd2Reader();
            r.info = info.Clone();
            r.zipped = zipped;
            r.frameMaps = frameMaps;
            r.chunkOffsets = chunkOffsets;
            r.chunkByteCounts = chunkByteCounts;
            // GetFrame seeks before every read, so each reader needs its own stream handle to keep
            // its position separate; a FileStream is reopened read-only with read sharing.
            if(info.StreamHandle is ICloneable)
            {
                r.info.StreamHandle = (Stream) ((ICloneable) info.StreamHandle).Clone();
            }
            else if(info.StreamHandle is FileStream)
            {
                FileStream fileStream = (FileStream) info.StreamHandle;
                r.info.StreamHandle = new FileStream(fileStream.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            return r;
        }

        /// <summary>
        /// Gets the mask plane for the given depth and time coordinates.
        /// </summary>
        public byte[] GetMask(int z, int t)
        {
            // The mask layer exists only when frameMaps has one more entry than there are
            // channels; frameMaps is null when Load found no frames.
            if (frameMaps == null || frameMaps.Length == info.Channels)
            {
                throw new InvalidOperationException("No mask data.");
            }
            // The mask layer is addressed as the channel index just past the last real channel.
            return GetFrame(z, t, info.Channels);
        }

        /// <summary>
        /// Obtain metadata and byte offset tables
        /// </summary>
        /// <param name="meta"></param>
        protected unsafe void Load(ImageMetaData meta)
        {
            // Reused for the 4-byte chunk marker and then the 12-byte chunk header that follows
            // it.
            var buf = new byte[12];
            Stream stream = meta.StreamHandle;
            stream.Seek(0, SeekOrigin.Begin);
            // A valid file must begin with a chunk marker, which is checked before any scanning
            // starts.
            var bytesRead = stream.Read(buf, 0, 4);

            if (bytesRead < 4)
            {
                // format not supported
                throw new ApplicationException("Cannot read ND2 header.");
            }

            if (!IsChunkMarker(buf))
            {
                throw new ApplicationException("Not an ND2 v3 image.");
            }

            // first pass - record metadata and byte offsets
            stream.Seek(0L, SeekOrigin.Begin);
            // Largest frame number seen in image or mask chunks; it makes sure the offset arrays
            // are long enough for every frame index.
            int maxIndex = -1;
            // inOffsets, inCounts and iframes are parallel lists, one entry per image chunk, in
            // file order and not frame order.
            var inOffsets = new List<long>();
            var inCounts = new List<int>();
            var iframes = new List<int>();
            int sequenceCount = 0;
            // inOffMasks, masks and mlens are the matching parallel lists for mask chunks.
            var inOffMasks = new List<long>();
            var masks = new List<int>();
            var mlens = new List<int>();

            // Holds one whole chunk (name plus data) and grows as needed; for a 3 MB chunk it
            // becomes max(3 MB, 2 MB) = 3 MB.
            var chunkBuffer = new byte[1048576]; // 1MB
            while ((bytesRead = stream.Read(buf, 0, 4)) == 4)
            {
                // Bytes that are not a marker are passed over in 4-byte steps until the next
                // marker is found.
                if (!IsChunkMarker(buf))
                {
                    continue;
                }

                bytesRead = stream.Read(buf, 0, 12);
                if (bytesRead < 12)
                {
                    throw new ApplicationException("Cannot read chunk header info.");
                }
                // The header gives the name length and then the data length; the chunk body read
                // into the buffer is the name followed by the data.
                var headlen = ByteUtil.Read32(buf, 0);
                var datalen = (int) ByteUtil.Read64(buf, 4);
                var chunklen = headlen + datalen;

                if (chunklen > chunkBuffer.Length)
                {
                    // resize buffer
                    chunkBuffer = new byte[Math.Max(chunklen, chunkBuffer.Length * 2)];
                }

                // Stream position where the buffer starts, so buffer index 0 maps to this offset;
                // AddTable uses it to turn absolute addresses into buffer indices.
                int chunkStart = (int) stream.Position;
                bytesRead = stream.Read(chunkBuffer, 0, chunklen);
                if (bytesRead < chunklen)
                {
                    throw new ApplicationException("Cannot read chunk data.");
                }

                // Pinned so the sbyte* string constructor can decode the chunk name straight from
                // the buffer.
                fixed(byte* chunkBufferPtr = chunkBuffer) 
                {
                    // Keeps only the text up to the first '!' and puts the '!' back, so
                    // "ImageDataSeq|3!" followed by padding becomes "ImageDataSeq|3!".
                    string h12 = new string((sbyte*) chunkBufferPtr, 0, headlen - 1);
                    h12 = h12.Split('!')[0] + "!"; // trim trailing nul

                    if (h12.StartsWith("ND2 FILEMAP SIGNATURE"))
                    {
                        // ignore this
                    }
                    else if (h12.StartsWith("ImageDataSeq"))
                    {
                        // frame name may have prefix, must find last '|'
                        chunkStart = h12.LastIndexOf('|') + 1;
                        string frameName = h12.Substring(chunkStart, h12.IndexOf('!', chunkStart) - chunkStart);
                        // bytesRead is reused to hold the parsed frame number; names that are not
                        // numbers are skipped.
                        if (int.TryParse(frameName, out bytesRead))
                        {
                            maxIndex = Math.Max(maxIndex, bytesRead);
                            iframes.Add(bytesRead);
                            // After the read the stream sits at the end of the data, so
                            // subtracting the shortened length points 8 bytes into the data
                            // section, past the per-frame header.
                            datalen -= 8; // ImageDataSeq has a leading header
                            inOffsets.Add(stream.Position - datalen);
                            inCounts.Add(datalen);

                            var ts = BitConverter.ToDouble(chunkBuffer, headlen);
                        }
                    }
                    else if (h12.StartsWith("CustomDataSeq|RleZipBinary"))
                    {
                        // mask or ROI information
                        var frameName = h12.Substring(h12.LastIndexOf('|') + 1);
                        if (int.TryParse(frameName, out bytesRead))
                        {
                            masks.Add(bytesRead);
                            maxIndex = Math.Max(maxIndex, bytesRead);
                            // Unlike image frames, a mask offset covers the whole data section
                            // with no header removed.
                            inOffMasks.Add(stream.Position - datalen);
                            mlens.Add(datalen);
                        }
                    }
                    else if (!h12.StartsWith("DravoNia"))
                    {
                        // Looks at the first five data bytes to choose between XML text and the
                        // binary LV table format.
                        string xml = new string((sbyte*)chunkBufferPtr, headlen, 5);
                        if (xml.StartsWith("<?xml"))
                        {
                            try
                            {
                                xml = new string((sbyte*)chunkBufferPtr, headlen, datalen);
                                XmlDocument doc;
                                // Only the parsed document is used here; the formatted text that
                                // FormatXml returns is discarded.
                                FormatXml(xml, 1, out doc);
                                if (doc != null)
                                {
                                    XPathNavigator nav;
                                    if (h12.StartsWith("ImageAttributes"))
                                    {
                                        nav = doc.CreateNavigator();
                                        meta.Width = GetInt(nav, "uiWidth");
                                        meta.Height = GetInt(nav, "uiHeight");
                                        meta.Channels = GetInt(nav, "uiComp");
                                        bytesRead = GetInt(nav, "uiBpcSignificant");
                                        // round up
                                        bytesRead = (bytesRead + 7) / 8;
                                        meta.Precision = bytesRead * 8;
                                        sequenceCount = GetInt(nav, "uiSequenceCount");
                                        zipped = GetInt(nav, "dCompressionParam") > 0;
                                        // Calibration is taken only while Xum is still NaN, so a
                                        // value that is already set is kept, and later chunks only
                                        // fill a gap; X and Y get the same value.
                                        if (double.IsNaN(meta.Xum))
                                        {
                                            meta.Xum = meta.Yum = GetDouble(nav, "dCalibration");
                                        }
                                    }
                                    else if (h12.StartsWith("ImageMetadataSeq"))
                                    {
                                        if (embedded == null)
                                        {
                                            embedded = new Hashtable();
                                        }
                                        // Keyed by the full chunk name, so each metadata sequence
                                        // chunk is stored under its own key.
                                        embedded["Embedded/ND2." + h12] = xml;
                                        if (double.IsNaN(meta.Xum))
                                        {
                                            nav = doc.CreateNavigator();
                                            meta.Xum = meta.Yum = GetDouble(nav, "dCalibration");
                                        }
                                    }
                                    else if (h12.StartsWith("ImageMetadata"))
                                    {
                                        nav = doc.CreateNavigator();
                                        // The outer loop count becomes Span (time points) and the
                                        // count of the nested loop becomes Depth; GetInt returns
                                        // -1 for a missing loop, which the inference after the
                                        // scan treats as unknown.
                                        meta.Span = GetInt(nav, "variant/no_name/uLoopPars/no_name/uiCount");
                                        meta.Depth = GetInt(nav, "variant/no_name/ppNextLevelEx/no_name/uLoopPars/no_name/uiCount");
                                        meta.Tms = GetDouble(nav, "variant/no_name/uLoopPars/no_name/dPeriod");
                                        meta.Zum = GetDouble(nav, "variant/no_name/ppNextLevelEx/no_name/uLoopPars/no_name/dZStep");
                                        if (embedded == null)
                                        {
                                            embedded = new Hashtable();
                                        }
                                        embedded["Embedded/ND2.ImageMetadata"] = xml;
                                    }
                                    else if (h12.StartsWith("ImageTextInfo"))
                                    {
                                        nav = doc.CreateNavigator();
                                        string text = GetStr(nav, "TextInfoItem_12");
                                        if (!string.IsNullOrEmpty(text))
                                        {
                                            var extra = (Hashtable) new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new StoredTypesBinder() }.Deserialize(StreamUtil.DecodeLzma(new MemoryStream(Convert.FromBase64String(text))));
                                            if (extra.ContainsKey("FovTagSheet"))
                                            {
                                                meta.FovTagSheet = (string) extra["FovTagSheet"];
                                                extra.Remove("FovTagSheet");
                                            }
                                            if (embedded == null)
                                            {
                                                embedded = new Hashtable();
                                            }
                                            embedded["Data"] = extra;
                                        }
                                        else if (meta.Depth <= 1)
                                        {
                                            // Without a nested loop, the z count is parsed from
                                            // the text that follows "Z Stack Loop:" up to the next
                                            // carriage return.
                                            text = GetStr(nav, "TextInfoItem_5") ?? "";
                                            int loopPos = text.IndexOf("Z Stack Loop:");
                                            int zSlices;
                                            if (loopPos != -1 && int.TryParse(StringUtil.Slice(text, loopPos + "Z Stack Loop:".Length, text.IndexOf('\r', loopPos)), out zSlices))
                                            {
                                                meta.Depth = zSlices;
                                                // When the only loop count found equals the z count,
                                                // that loop was the z stack, so the time span falls
                                                // back to 1.
                                                if (meta.Span == zSlices)
                                                {
                                                    meta.Span = 1;
                                                }
                                            }
                                        }
                                    }
                                    else if (h12.StartsWith("CustomDataVar|NDControl"))
                                    {
                                        nav = doc.CreateNavigator();
                                        // These values are used only where earlier chunks left
                                        // them unset (0 or negative, or NaN for FPS); skip 1 takes
                                        // the second LoopSize entry as the depth.
                                        if (meta.Span <= 0)
                                        {
                                            meta.Span = GetInt(nav, "LoopSize/no_name");
                                        }
                                        if (meta.Depth <= 0)
                                        {
                                            meta.Depth = GetInt(nav, "LoopSize/no_name", 1);
                                        }
                                        if (double.IsNaN(meta.FPS))
                                        {
                                            meta.FPS = GetDouble(nav, "PlayFPS/no_name");
                                        }
                                    }
                                    else
                                    {
                                        if (embedded == null)
                                        {
                                            embedded = new Hashtable();
                                        }
                                        embedded["Embedded/ND2." + h12] = xml;
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                // A chunk whose XML fails to parse or read is logged and skipped,
                                // and the scan goes on with the next chunk.
                                Msg.Debug(x);
                            }
                        }
                        else if (h12.Contains("LV|") || h12.Contains("LV!"))
                        {
                            // handle LV metadata
                            var ue = new UnicodeEncoding(false, false, true);
                            var table = new Dictionary<string, string>();
                            // Parses the data section, from headlen to chunklen, into flat path
                            // keys such as "/SLxImageAttributes/uiWidth".
                            AddTable(ue, chunkBuffer, headlen, chunklen, chunkStart, table);

                            Msg.Debug(table);
                            if (h12.StartsWith("ImageAttributes"))
                            {
                                // Nothing here catches exceptions, so a missing key or a value
                                // that is not a number throws out of Load.
                                meta.Width = int.Parse(table["/SLxImageAttributes/uiWidth"]);
                                meta.Height = int.Parse(table["/SLxImageAttributes/uiHeight"]);
                                meta.Channels = int.Parse(table["/SLxImageAttributes/uiComp"]);
                                bytesRead = int.Parse(table["/SLxImageAttributes/uiBpcSignificant"]);
                                // round up
                                bytesRead = (bytesRead + 7) / 8;
                                meta.Precision = bytesRead * 8;
                                sequenceCount = int.Parse(table["/SLxImageAttributes/uiSequenceCount"]);
                                zipped = int.Parse(table["/SLxImageAttributes/eCompression"]) > 0;
                            }
                        }
                    }
                }

                // skip to next 4k boundary
                bytesRead = (int) (stream.Position % 4096L);
                if (bytesRead != 0)
                {
                    stream.Seek(4096 - bytesRead, SeekOrigin.Current);
                }
            }

            bool hasMask = masks.Count > 0;
            // Grows the frame count to cover the highest frame number actually found, so writing
            // by frame number below cannot go out of range.
            sequenceCount = Math.Max(sequenceCount, maxIndex + 1);

            // create offset table
            chunkOffsets = new long[][] { new long[sequenceCount], hasMask ? new long[sequenceCount] : null };
            chunkByteCounts = new int[][] { new int[sequenceCount], hasMask ? new int[sequenceCount] : null };
            for (int i = 0; i < iframes.Count; i++)
            {
                // Entries are placed by frame number, so chunks that arrive out of order still end
                // up in the right slot; frames never seen keep count 0.
                chunkOffsets[0][iframes[i]] = inOffsets[i];
                chunkByteCounts[0][iframes[i]] = inCounts[i];
            }
            for (int i = 0; i < masks.Count; i++)
            {
                // A mask chunk of 0 or 1 bytes is skipped, so its count stays 0 and GetFrame
                // returns a blank plane for it.
                if (mlens[i] > 1) // ignore bogus zero-length chunk
                {
                    chunkOffsets[1][masks[i]] = inOffMasks[i];
                    chunkByteCounts[1][masks[i]] = mlens[i];
                }
            }

            // With no frames, Load returns before frameMaps and info are set.
            if (sequenceCount == 0)
            {
                return;
            }

            if (meta.Channels == 0)
            {
                meta.Channels = 1;
            }
            if (meta.Width == 0 || meta.Height == 0)
            {
                throw new ApplicationException("Missing metadata.");
            }

            // Depth and Span must multiply to the frame count: with 60 frames and Span 20, Depth
            // becomes 3; if Span is unknown, equals 60 or does not divide 60, the data is treated
            // as a single z slice with 60 time points.
            if (meta.Depth <= 0)
            {
                // infer depth values
                if (meta.Span > 0 && meta.Span != sequenceCount && sequenceCount % meta.Span == 0)
                {
                    meta.Depth = sequenceCount / meta.Span;
                }
                else
                {
                    meta.Depth = 1;
                    meta.Span = sequenceCount;
                }
            }
            else if (meta.Span <= 0)
            {
                // infer time values
                if (meta.Depth != sequenceCount && sequenceCount % meta.Depth == 0)
                {
                    meta.Span = sequenceCount / meta.Depth;
                }
                else
                {
                    meta.Depth = sequenceCount;
                    meta.Span = 1;
                }
            }

            // One layer per channel plus a trailing mask layer, and each layer gets matching
            // dimensions and precision.
            frameMaps = new int[meta.Channels + (hasMask ? 1 : 0)][,];
            meta.LayerDims = new List<int[]>();
            meta.LayerPrecisions = new List<int>();
            for (int i = 0; i < frameMaps.Length; i++)
            {
                frameMaps[i] = new int[meta.Depth, meta.Span];
                meta.LayerDims.Add(new int[] { meta.Width, meta.Height, meta.Depth, meta.Span });
                meta.LayerPrecisions.Add(meta.Precision);
            }

            var counter = 0;
            // The counter advances once per (z, t) pair and not per channel, because all channels
            // share one interleaved frame; with Depth 3 the order is (z0,t0)=0, (z1,t0)=1,
            // (z2,t0)=2, (z0,t1)=3.
            for (int ti = 0; ti < meta.Span; ti++)
            {
                for (int zi = 0; zi < meta.Depth; zi++)
                {
                    for (int ci = 0; ci < frameMaps.Length; ci++)
                    {
                        frameMaps[ci][zi, ti] = counter;
                    }
                    ++counter;
                }
            }

            // Existing layer tags are kept; otherwise the first layer is tagged with a "Masks"
            // entry and the other layers get null tags.
            if (hasMask && meta.LayerTags == null)
            {
                meta.LayerTags = new List<IDictionary>();
                meta.LayerTags.Add(new Hashtable());
                meta.LayerTags[0]["Masks"] = "0";
                for (int i = 1; i < frameMaps.Length; i++)
                {
                    meta.LayerTags.Add(null);
                }
            }
            // info is assigned only after the metadata and tables are complete.
            info = meta;
        }

        /// <summary>
        /// Adds a table of Name-Value entries to the given dictionary.
        /// </summary>
        /// <param name="ue"></param>
        /// <param name="b"></param>
        /// <param name="pos">The start of the table in byte array b.</param>
        /// <param name="end">The end of the table in byte array b.</param>
        /// <param name="bufStart">The starting parameter offset used for virtual addressing.</param>
        /// <param name="table">The table which is to contain the data.</param>
        /// <param name="parent"></param>
        private static void AddTable(UnicodeEncoding ue, byte[] b, int pos, int end, int bufStart, Dictionary<string, string> table, string parent = "")
        {
            // Each entry is a type byte, a name length in UTF-16 characters that includes a
            // terminating nul, the name, and then a value whose layout depends on the type. Nested
            // tables call back into this method with the joined path as parent. Any exception ends
            // parsing quietly, and entries added before it stay in the table.
            try
            {
                int tc = 0;
                while (pos < end)
                {
                    ++tc;
                    int prevPos = pos;

                    // type prefixes the name
                    Nd2DataType t = (Nd2DataType) b[pos++];

                    // A None entry consumes only its type byte.
                    if (t == Nd2DataType.None)
                    {
                        continue;
                    }

                    // The length counts UTF-16 characters including the nul, so it is doubled to
                    // get bytes and the last two bytes are left out of the name.
                    int len = b[pos++] * 2;
                    string nm = ue.GetString(b, pos, Math.Max(0, len - 2));
                    // Joining with an empty parent gives a leading slash, e.g.
                    // "/SLxImageAttributes" then "/SLxImageAttributes/uiWidth", which is the form
                    // Load looks up.
                    string nmc = string.Join("/", parent, nm);
                    string val;
                    pos += len;
                    switch (t)
                    {
                        case Nd2DataType.Bool:
                            val = b[pos++].ToString();
                            AddTableEntry(table, nmc, val);
                            break;
                        case Nd2DataType.Int:
                            val = BitConverter.ToInt32(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 4;
                            break;
                        case Nd2DataType.UInt:
                            val = BitConverter.ToUInt32(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 4;
                            break;
                        case Nd2DataType.Long:
                            val = BitConverter.ToInt64(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 8;
                            break;
                        case Nd2DataType.ULong:
                            val = BitConverter.ToUInt64(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 8;
                            break;
                        case Nd2DataType.Double:
                            val = BitConverter.ToDouble(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 8;
                            break;
                        case Nd2DataType.LongAddr:
                            val = BitConverter.ToInt64(b, pos).ToString();
                            AddTableEntry(table, nmc, val);
                            pos += 8;
                            break;
                        case Nd2DataType.String:
                            prevPos = pos;
                            // Scans in 2-byte steps up to a double-nul terminator; the terminator
                            // is skipped only when the string is not empty.
                            while (pos < end && (b[pos] != 0 || b[pos + 1] != 0))
                            {
                                pos += 2;
                            }
                            if (pos > prevPos)
                            {
                                val = ue.GetString(b, prevPos, pos - prevPos);
                                AddTableEntry(table, nmc, val);
                                pos += 2;
                            }
                            // pad to word boundary
                            pos += (pos - prevPos) % 2;
                            break;
                        case Nd2DataType.Bytes:
                            len = (int) BitConverter.ToInt64(b, pos);
                            pos += len;
                            break;
                        case Nd2DataType.ObsoleteTable:
                            // pair structure
                            len = (BitConverter.ToInt32(b, pos) + 1) * 8;
                            prevPos = (int) BitConverter.ToInt64(b, pos + 4) - bufStart;
                            AddTable(ue, b, pos + 12, prevPos, bufStart, table, nmc);
                            pos = prevPos + len;
                            break;
                        case Nd2DataType.Table:
                            // buffer structure
                            len = BitConverter.ToInt32(b, pos) * 8;
                            // The 8-byte address is relative to the start of this entry (prevPos,
                            // at the type byte). With the entry at 40, offset 100 and count 3, the
                            // children end at 140 and parsing resumes at 140 + 24 = 164.
                            prevPos += (int) BitConverter.ToInt64(b, pos + 4);
                            AddTable(ue, b, pos + 12, prevPos, bufStart, table, nmc);
                            pos = prevPos + len;
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                Msg.Debug(x);
            }
        }

        /// <summary>
        /// A repeated path keeps all its values joined by newlines, so "a" and then "b" become
        /// "a\nb".
        /// </summary>
        private static void AddTableEntry(Dictionary<string, string> table, string path, string val)
        {
            string ov;
            if (table.TryGetValue(path, out ov))
            {
                table[path] = string.Join("\n", ov, val);
            }
            else
            {
                table[path] = val;
            }
        }

        /// <summary>
        /// Gets an integer value from within an XML navigator.
        /// </summary>
        /// <param name="nav">The context for the search.</param>
        /// <param name="element">The name of an element within <paramref name="nav"/>.</param>
        /// <param name="skip">The number of successful matches to skip over.</param>
        /// <returns></returns>
        protected static int GetInt(XPathNavigator nav, string element, int skip = 0)
        {
            // Returns -1 when nothing matches, which Load treats as unknown or unset.
            nav = XmlUtil.FindValue(nav, element, "value", skip);
            return nav == null ? -1 : nav.ValueAsInt;
        }

        /// <summary>
        /// Gets a double value from within an XML navigator.
        /// </summary>
        /// <param name="nav">The context for the search.</param>
        /// <param name="element">The name of an element within <paramref name="nav"/>.</param>
        /// <param name="skip">The number of successful matches to skip over.</param>
        /// <returns></returns>
        protected static double GetDouble(XPathNavigator nav, string element, int skip = 0)
        {
            // NaN stands for a missing value, so callers can test it with double.IsNaN.
            nav = XmlUtil.FindValue(nav, element, "value", skip);
            return nav == null ? double.NaN : nav.ValueAsDouble;
        }

        /// <summary>
        /// Gets a string value from within an XML navigator.
        /// </summary>
        /// <param name="nav">The context for the search.</param>
        /// <param name="element">The name of an element within <paramref name="nav"/>.</param>
        /// <param name="skip">The number of successful matches to skip over.</param>
        /// <returns></returns>
        protected static string GetStr(XPathNavigator nav, string element, int skip = 0)
        {
            // Returns null when nothing matches, which callers check before use.
            nav = XmlUtil.FindValue(nav, element, "value", skip);
            return nav == null ? null : nav.Value;
        }

        /// <summary>
        /// Method to beautify XML text in ND2 document.
        /// </summary>
        /// <param name="xml">Raw XML string.</param>
        /// <param name="indent">Indent width.</param>
        /// <param name="doc">The optional output parameter for the generated document.</param>
        /// <returns>A natural string presentation of <paramref name="xml"/>.</returns>
        protected static string FormatXml(string xml, int indent, out XmlDocument doc)
        {
            doc = null;
            try
            {
                // Parses the text into doc and builds a plain indented listing; the doc output is
                // what Load uses.
                StringBuilder outXml = new StringBuilder(xml.Length);
                doc = new XmlDocument();
                doc.XmlResolver = null; // Do not resolve DTD
                doc.LoadXml(xml);
                // Start format with child node
                for (int n = 1; n < doc.ChildNodes.Count; n++)
                {
                    XmlNode node = doc.ChildNodes[n];
                    FormatXmlNode(node, outXml, indent);
                }
                // Check in case this didn't work
                return outXml.Length == 0 ? "[empty]" : outXml.ToString();
            }
            catch (Exception x)
            {
                Msg.Debug(x);
            }
            return null;
        }

        /// <summary>
        /// Writes each node indented three spaces per level: "name = value" for a leaf with a
        /// non-empty value attribute, a "name:" header followed by children or attributes, and a
        /// "[name]" line for a node that produced no data. The wrapper nodes "variant" and
        /// "no_name" print no line of their own and move their children up one level.
        /// </summary>
        protected static void FormatXmlNode(XmlNode node, StringBuilder sb, int indent)
        {
            // Nodes without an attribute collection, such as text nodes, produce no output.
            if (node.Attributes == null)
            {
                return;
            }
            // index marks where this node's output begins and start where its children begin, so a
            // header with nothing under it can be removed.
            int index = sb.Length;
            int start = index;
            if (node.HasChildNodes)
            {
                if (node.Name == "variant" || node.Name == "no_name")
                {
                    // Cancels the indent + 1 given to the children, so the contents of a wrapper
                    // line up with the wrapper itself.
                    --indent;
                }
                else
                {
                    sb.AppendFormat("{0}{1}:\n", "".PadLeft(indent * 3, ' '), StripPolish(node.Name));
                    start = sb.Length;
                }
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    FormatXmlNode(childNode, sb, indent + 1);
                }
                // Remove node with no data
                if (sb.Length == start)
                {
                    // Nothing was written under the header, so it is removed and the node falls
                    // through to the "[name]" line.
                    sb.Remove(index, start - index);
                }
                else
                {
                    return;
                }
            }
            // Output nodes with data
            else if (node.Attributes["value"] != null)
            {
                if (!string.IsNullOrEmpty(node.Attributes["value"].Value))
                {
                    sb.AppendFormat("{0}{1} = {2}\n", "".PadLeft(indent * 3, ' '), StripPolish(node.Name),
                                    node.Attributes["value"].Value);
                    return;
                }
            }
            // Output nodes with attributes
            else if (node.Attributes.Count > 0)
            {
                // A node whose only attribute is runtype is treated as empty; otherwise each other
                // non-empty attribute is listed at twice the indent.
                if (node.Attributes["runtype"] == null || node.Attributes.Count > 1)
                {
                    sb.AppendFormat("{0}{1}:\n", "".PadLeft(indent * 3, ' '), StripPolish(node.Name));
                    start = sb.Length;
                    foreach (XmlAttribute attrib in node.Attributes)
                    {
                        if (attrib.Name != "runtype" && !string.IsNullOrEmpty(attrib.Value))
                            sb.AppendFormat("{0}{1} = {2}\n", "".PadLeft(indent * 3 * 2, ' '), attrib.Name, attrib.Value);
                    }
                    // Remove node with no data
                    if (sb.Length == start)
                    {
                        sb.Remove(index, start - index);
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // Close group
            if (node.Name != "variant" && node.Name != "no_name")
                sb.AppendFormat("{0}[{1}]\n", "".PadLeft(indent * 3, ' '), StripPolish(node.Name));
        }

        /// <summary>
        /// Drops an optional "m_" and a lowercase prefix of at most four letters when an uppercase
        /// letter follows it: "uiWidth" becomes "Width", "dCalibration" becomes "Calibration",
        /// "m_bIsOn" becomes "IsOn", and "value" is unchanged.
        /// </summary>
        private static string StripPolish(string name)
        {
            if (string.IsNullOrEmpty(name) || !char.IsLower(name[0]))
            {
                return name;
            }
            if (name.StartsWith("m_"))
            {
                name = name.Substring(2);
            }
            int i = 1;
            while (i < 4 && i < name.Length && char.IsLower(name[i]))
            {
                ++i;
            }
            if (i == name.Length || !char.IsUpper(name[i]))
            {
                return name;
            }
            return name.Substring(i);
        }

        /// <summary>Determine if the stream holds a Nd2 image.</summary>
        public static bool IsNd2(Stream stream)
        {
            // The caller's stream position is restored in the finally block whatever happens, and
            // any read or seek failure counts as not a match.
            var pos = stream.Position;
            try
            {
                stream.Seek(0, SeekOrigin.Begin);
                var buf = new byte[4];
                var count = stream.Read(buf, 0, 4);
                return count == 4 && IsChunkMarker(buf);
            }
            catch
            {
                return false;
            }
            finally
            {
                stream.Position = pos;
            }
        }

        /// <summary>
        /// Determine if the buffer begins with ND2 chunk marker.
        /// </summary>
        /// <param name="buf">A 4-byte buffer.</param>
        /// <returns>True if ND2 chunk start.</returns>
        protected static bool IsChunkMarker(byte[] buf)
        {
            // Compares the first four bytes with the fixed chunk marker; the buffer must hold at
            // least four bytes.
            return buf[0] == 0xDA && buf[1] == 0xCE && buf[2] == 0xBE && buf[3] == 0x0A;
        }

        /// <summary>
        /// Tests buffers to see if which compression provides the proper output length.
        /// </summary>
        /// <param name="input">The input buffer.</param>
        /// <param name="output">The output buffer, set to the expected length of decoded data.</param>
        /// <returns></returns>
        public static bool GuessDecode(byte[] input, byte[] output)
        {
            // Only LZO is tried; output wraps the caller's array, so decoded bytes land in it
            // directly and its length bounds how much can be written.
            using(var rs = new MemoryStream(input))
            using(var ws = new MemoryStream(output))
            {
                return StreamUtil.Decode(rs, ws, CompressionType.Lempel_Ziv_Oberhumer);
            }
        }

        /// <summary>
        /// Data types of entries in LV metadata tables.
        /// </summary>
        private enum Nd2DataType
        {
            /// <summary>
            /// Skipped by AddTable after its type byte; there is no name or value.
            /// </summary>
            None = 0,
            Bool = 1,
            Int = 2,
            UInt = 3,
            Long = 4,
            ULong = 5,
            Double = 6,
            LongAddr = 7,
            String = 8,
            Bytes = 9,
            /// <summary>
            /// Child entries end at an absolute stream address.
            /// </summary>
            ObsoleteTable = 10,
            /// <summary>
            /// Child entries end at an address relative to the entry's own start.
            /// </summary>
            Table = 11
        }

        /// <summary>
        /// Returns one plane for channel c, or the mask plane when c equals Channels. The whole
        /// interleaved frame is read from the offset recorded for (z, t), decompressed if needed,
        /// and then the bytes of one channel are picked out. For 512x512 pixels, 3 channels and
        /// 16-bit precision: bytePrecision is 2, offlen 6, barlen 1,572,864, and the returned plane
        /// is 524,288 bytes.
        /// </summary>
        public override byte[] GetFrame(int z, int t, int c)
        {
            if (z < 0 || t < 0 || c < 0 || z >= info.Depth || t >= info.Span || c >= frameMaps.Length)
            {
                throw new ArgumentException("Image plane coordinates are out of bounds.");
            }

            if (info.StreamHandle == null)
            {
                throw new InvalidOperationException("No stream to supply image data.");
            }

            bool mask = c == info.Channels;
            // The mask layer is stored as a single channel, while image frames interleave all
            // channels.
            int scancount = mask ? 1 : info.Channels;
            int bytePrecision = info.GetPrecision(c) / 8;
            // offlen is the number of bytes per pixel across all channels, and barlen is the size
            // of the whole interleaved frame with no row padding.
            int offlen = scancount * bytePrecision;
            int barlen = info.Width * info.Height * offlen;

            int offsetIndex = frameMaps[c][z, t];

            // A frame with no recorded bytes (missing from the file, or a skipped tiny mask)
            // yields a zero-filled plane of one channel's size.
            if (chunkByteCounts[(mask ? 1 : 0)][offsetIndex] == 0)
            {
                return new byte[barlen / scancount];
            }

            info.StreamHandle.Seek(chunkOffsets[(mask ? 1 : 0)][offsetIndex], SeekOrigin.Begin);
            var data = new byte[chunkByteCounts[(mask ? 1 : 0)][offsetIndex]];
            var read = info.StreamHandle.Read(data, 0, data.Length);

            if (read != data.Length)
            {
                throw new ApplicationException(string.Format("Unable to read a page of image data from the input stream (got {0} of {1} bytes).", read, data.Length));
            }

            if(mask)
            {
                return new byte[barlen];
            }

            if (zipped)
            {
                // The output buffer is sized to the unpadded frame, so decoding only succeeds if
                // the data fits in barlen bytes.
                var unzip = new byte[barlen];
                Exception ex = null;
                try
                {
                    if (!GuessDecode(data, unzip))
                    {
                        unzip = null;
                    }
                }
                catch (Exception x)
                {
                    unzip = null;
                    ex = x;
                }
                if (unzip == null)
                {
                    throw new ApplicationException("Unable to decompress ND2.", ex);
                }
                data = unzip;
            }

            // With one channel, the bytes read (or decompressed) are returned as they are.
            if (scancount == 1)
            {
                // single-channel data - simple case
                return data;
            }

            var unpack = new byte[barlen / scancount];
            // Row padding, spread evenly across rows: 1024 extra bytes over 512 rows gives 2 bytes
            // skipped after each row.
            int offset = (data.Length - barlen) / info.Height;

            // Starts at the channel's byte within the first pixel and steps a whole pixel at a
            // time; for 8-bit data with 3 channels and c = 1 it takes bytes 1, 4, 7 and so on.
            var w = c;
            int pi = 0;
            if (bytePrecision == 1)
            {
                // packed 8-bit precision data
                for (var y = 0; y < info.Height; y++)
                {
                    for (var x = 0; x < info.Width; x++)
                    {
                        unpack[pi] = data[w];
                        w += offlen;
                        ++pi;
                    }
                    w += offset;
                }
            }
            else
            {
                // packed multi-byte precision data
                w *= bytePrecision;
                for (var y = 0; y < info.Height; y++)
                {
                    for (var x = 0; x < info.Width; x++)
                    {
                        for (int k = 0; k < bytePrecision; k++)
                        {
                            unpack[pi + k] = data[w + k];
                        }
                        w += offlen;
                        pi += bytePrecision;
                    }
                    w += offset;
                }
            }

            return unpack;
        }

        public override object GetEmbeddedData(object key)
        {
            // A null key returns null; so do missing embedded data and unknown keys, since a
            // Hashtable returns null for a missing key.
            if (key == null)
            {
                return null;
            }
            if(EmbeddedData != null)
            {
                return EmbeddedData[key];
            }
            return null;
        }

    }
}

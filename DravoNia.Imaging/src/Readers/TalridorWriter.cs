/*
 * Writes frames, masks and custom data into a new output file through Nd2OutputFile, taking
 * metadata from a template reader. The constructor opens the output against the template's handle
 * using the first field's channel names, and gathers mask descriptions from every field. Depending
 * on NisMasks, those descriptions go into the file's native mask structure or into a custom data
 * tag. Frames are then added with AppendFrame and extra payloads with WriteCustomData and
 * WriteMaskData. The writer owns both the output handle and the template reader and disposes both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using LimNd2;
using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// Image exporter from C# IImagingStore to ND2 format.
    /// </summary>
    public class TalridorWriter : IDisposable
    {
        internal static LogMessenger Msg = new LogMessenger("TalridorWriter");

        public enum CustomCompression { None = 0, LZ4 = 1, LZ4HC = 2 }

        TalridorReader reader;
        Nd2OutputFile handle;
        FieldList flist;
        public bool NisMasks;
        CustomCompression customMaskCompression;
        bool isDisposed;

        public CustomCompression CustomMaskCompression { get { return customMaskCompression; }
            // Setting this while the output is open also stores the mode's name as a custom tag,
            // so a change after construction is recorded.
            set { customMaskCompression = value; if (handle != null) WriteCustomData("mask_compression_key", value.ToString()); } }

        public Nd2OutputFile BaseWriter { get { return handle; } }
        public TalridorReader TemplateReader { get { return reader; } }
        ImageMetaData info { get { return reader.Info; } }
        public string[] Connections { get { return handle == null ? new string[] { } : new string[] { handle.Path }; } }

        /// <summary>This form separately copies all acquisition-time metadata from another reader, that of the list's source file (its "Uri" tag), to the new ND2.</summary>
        public TalridorWriter(string path, FieldList flist, bool includeMasks=true, bool nisMasks=false) : this(path, new TalridorReader(flist.Tags["Uri"] as string), flist, includeMasks, nisMasks) { }

        /// <summary>This form retains all existing metadata if the reader could be the same as the writer, such as when updating meta-data and
        /// appending new frames to a preexisting file, but not with NIS Elements.  Regular ND2 operations override naive, NIS-Ignorant workarounds.</summary>
        public TalridorWriter(string path, TalridorReader template, FieldList flist, bool includeMasks, bool nisMasks)
        {
            if (template == null || flist == null) throw new ArgumentNullException(flist == null ? "flist" : "template");
            // Matching paths only trigger a log message that an existing file is being updated.
            if (path == template.handle.Path) Msg.Debug("Updating an existing ND2.");
            reader = template;
            this.flist = flist;
            this.NisMasks = nisMasks;
            Nd2MaskInfo[] maskInfo = GetMaskInfo(flist);
            if (nisMasks)
                handle = new Nd2OutputFile(path, template.handle, flist.Fields[0].ChannelNames, maskInfo, null);
            else
            {
                handle = new Nd2OutputFile(path, template.handle, flist.Fields[0].ChannelNames, null, null);
                // Without native masks, the descriptions are encoded by
                // TalridorReader.EncodeMaskInfo and stored under a custom key; this works only
                // because handle is assigned just before.
                if (maskInfo.Length > 0) using (MemoryStream m = new MemoryStream())  { TalridorReader.EncodeMaskInfo(maskInfo, m);  WriteCustomData("mask_info_key", m.ToArray()); }
            }
        }

        #region Dispose and Finalization
        public bool IsDisposed { get { return isDisposed; } }

        protected void CheckDisposed()
        {
            if (isDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }

        public void Dispose()
        {
            if (!isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The template reader is disposed too, including one the caller passed in, so
                    // it must not be used afterwards.
                    if (handle != null) { handle.Dispose();  handle = null; }
                    if (reader != null) { reader.Dispose();  reader = null; }
                }
                isDisposed = true;
            }
        }

        ~TalridorWriter() { Dispose(false); }
        #endregion

        /// <summary>
        /// Builds one description per mask across all fields. cl sums the channel counts of earlier
        /// fields so mask channels are numbered globally: if field 0 has 3 channels, a field 1 mask
        /// on channel 1 gets 4 and one with channel -1 gets -3. Masks with no color setting default
        /// to blue.
        /// </summary>
        static Nd2MaskInfo[] GetMaskInfo(FieldList flist) {
            List<Nd2MaskInfo> masks = new List<Nd2MaskInfo>();
            int color = 0, cl = 0;
            for (int p = 0;  p < flist.Fields.Count;  p++) { Field f = flist.Fields[p];
                for (int m = 0;  m < f.Masks.Count;  m++) { Image jm = f.Masks[m];  int c = ImagingUtility.GetMaskChannel(f, m);
                    OverlayImageDrawingSettings s = ImagingUtility.GetChannelMaskTagObject(f, c, m, "MaskColor") as OverlayImageDrawingSettings;
                    Color cc = s == null ? Color.Blue : s.Color;
                    masks.Add(new Nd2MaskInfo(jm.Name, jm.Precision, cc, c == -1 ? -cl : cl + c, color)); }
                cl += f.Channels.Count;
            }
            return masks.ToArray();
        }

        /// <summary>
        /// Throws ObjectDisposedException after Dispose; otherwise appends one page of per-channel
        /// pixels with optional mask pixels.
        /// </summary>
        public void AppendFrame(byte[][] channelPixels, byte[][] maskPixels=null) { CheckDisposed();  handle.AppendPage(channelPixels, maskPixels); }

        /// <summary>
        /// Stores a chunk of mask data at the given sequence offset, compressed with the current
        /// CustomMaskCompression mode.
        /// </summary>
        public void WriteMaskData(byte[] data, int offset) { BaseWriter.WriteCustomDataSeq("mask_data_key", offset, data, (int)CustomMaskCompression, 10); }
        public void WriteCustomData(string key, string val) { BaseWriter.WriteCustomDataTagUtf16(key, val); }
        public void WriteCustomData(string key, byte[] data) { BaseWriter.WriteCustomDataTag(key, data); }
        public void WriteCustomData(string key, int seqIndex, byte[] data) { BaseWriter.WriteCustomDataSeq(key, seqIndex, data, 0, 0); }

        /// <summary>
        /// Closes the output without disposing it or the template reader; Dispose is still needed
        /// to release them.
        /// </summary>
        public void Close() { handle.Close(); }
    }
}

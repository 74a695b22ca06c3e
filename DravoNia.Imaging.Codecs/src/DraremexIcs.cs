using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs {
  public static class DraremexIcs {
    public const string AddonExt = "md";

    public static void Write(Field fov, IcsWriter writer, bool includeObjects, IModelManager manager, IJobController jc) {
      if (fov==null) throw new ArgumentNullException("fov");
      // Fails only when there are neither channels nor masks, so a field holding only masks gets
      // through, and below it fov.Channels must then be an empty list rather than null.
      if ((fov.Channels==null || fov.Channels.Count==0) &&
        (fov.Masks==null || fov.Masks.Count==0)) throw new ArgumentException("The FOV is empty.");
      try {
        // Write main ICS
        ImageMetaData info = new ImageMetaData(fov.BaseGrid.Width, fov.BaseGrid.Height, fov.BaseDepth, fov.BaseSpan, fov.Channels.Count, fov.BasePrecision);
        info.Name = fov.Name;
        info.DisplayOptions = new DisplayMix(info.Channels);
        info.LayerNames = new List<string>(info.Channels);
        int i = 0;
        List<IDictionary> chanTags = new List<IDictionary>(); // Kludge for persisting channel tags
        foreach (Image chan in fov.Channels) {
          int[] lut = ImagingUtility.GetLutCurve(chan);
          // Output curves are set for the first three channels only; a curve on any later channel
          // is dropped.
          if (lut!=null && i<3) info.DisplayOptions.SetOutputCurve(i, lut);
          info.LayerNames.Add(string.IsNullOrEmpty(chan.Name)?i.ToString():chan.Name);
          ++i;
          // Tags are copied so that adding ID and removing source and Uri leaves the channel's own
          // tags untouched.
          Hashtable tags = new Hashtable(chan.Tags);
          tags["ID"] = chan.ID;
          tags.Remove("source");
          tags.Remove("Uri");
          chanTags.Add(tags);
        } // foreach
        // The ICS header has to be written before any IDS page.
        writer.WriteIcsFile(info);
        // Pages are written with depth in the inner loop and span in the outer loop, and each page
        // holds every channel, so a reader must use the same order.
        for (int span = 0; span<fov.BaseSpan; ++span)
          for (int depth = 0; depth<fov.BaseDepth; ++depth) {
            byte[][] page = new byte[fov.Channels.Count][];
            for (int c = 0; c<fov.Channels.Count; ++c)
              page[c] = fov.Channels[c].GetPixels(depth, span, true);
            writer.WriteIdsPage(page);
          } // for 

        // Write addon TIFF
        string path = writer.IcsPath.ChangeExtension(AddonExt);
        using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write))
        using (var tiff = new TiffWriter(fs, false)) {
          // The channel tags go to the addon through a temporary field tag, and LoadAddon reads
          // them back under the same key.
          fov.Tags["Temp/ChannelTags"] = chanTags.ToArray();
          // The addon is a TIFF sharing the ICS base name, with the extension "md"; it carries the
          // objects and other field data but not the image pixels.
          DraremexTiff.Write(fov, tiff, false, 1, false, false, true, includeObjects, true, manager, jc);
        } // using
      } catch (Exception ex) {
        // Every failure, argument errors included, is wrapped in one generic exception with the
        // cause kept as the inner exception.
        throw new Exception("Unable to save the FOV.", ex);
      } // try
    } // Write


    // - FIELD LOADER ------------------------------------------------------------------------------------
    public class FieldLoader : ImageReaderFieldLoader {
      public FieldLoader(IcsReader r, IModelManager manager, IJobController jc=null, 
        bool delayImageFrameLoading=true, bool includeObjects=true, bool includeSubsets=true) :
        base(r, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets) { } 


      public override ImageReaderFieldLoader Load(Field f=null) {
        // An existing field is filled in place when one is given, and a new one is created
        // otherwise.
        Fov = f==null? new Field() : f;
        Fov.LoadInfo = this;
        LoadMetadataOrThrow();
        SwitchToIds();
        LoadImagesOrThrow();
        // The addon comes after the channels: its masks are assigned to them.
        LoadAddon();
        return this;
      } // Load


      protected void LoadAddon() {
        string path = Reader.Info.Location.ChangeExtension(AddonExt);
        // A field without an addon still loads, just without objects, subsets or restored channel
        // tags.
        if (!File.Exists(path)) return;
        TiffReader r = null;
        try {
          r = new TiffReader(new ImageMetaData(path, new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)));
          Subsets = new AddonLoader(r, Manager, JC, IncludeObjects, IncludeSubsets).Load(Fov).Subsets;
          Fov.LoadInfo = this;
        } finally {
          if (r!=null) r.Dispose();
        } // try
      } // LoadAddon


      // Loads the addon through the TIFF loader, whose readers know its mask, object and measurement
      // blobs. Its images are the masks, read at once (the addon closes after loading) and added
      // before the channel tags that assign them.
      class AddonLoader : DraremexTiff.FieldLoader {
        public AddonLoader(TiffReader r, IModelManager manager, IJobController jc, bool includeObjects, bool includeSubsets)
          : base(r, manager, jc, false, includeObjects, includeSubsets) { }

        protected override void LoadImagesOrThrow() {
          for (int m = 0; Reader.Info.LayerTypes!=null && m<Reader.Info.LayerTypes.Count; ++m) {
            var mask = new Image(Fov, Reader.Info.GetWidth(m), Reader.Info.GetHeight(m), Reader.Info.GetDepth(m), Reader.Info.GetSpan(m), Reader.Info.GetPrecision(m)).Fill(Reader, m, false, JC);
            mask.Name = Reader.Info.LayerNames[m];
            Fov.Masks.Add(mask);
            RestoreImageTags(mask, Reader.Info.LayerTags[m] ?? new Hashtable(), Manager, idmap);
          } // for
          IDictionary[] chanTags = Fov.Tags["Temp/ChannelTags"] as IDictionary[];
          // Start old-ICS specific ----------
          if (chanTags!=null && chanTags.Length==Fov.Channels.Count) {
            for (int i = 0; i<chanTags.Length; ++i) RestoreImageTags(Fov.Channels[i], chanTags[i], Manager, idmap);
            Fov.Tags.Remove("Temp/ChannelTags");
          } // if
          // End old-ICS specific ------------
        } // LoadImagesOrThrow
      } // class AddonLoader


      // Switches the reader's stream from the ICS file to its IDS file.
      public void SwitchToIds() {
        try {
          FileStream fs = Reader.Info.StreamHandle as FileStream;
          OnDemandStreamWrapper ods = Reader.Info.StreamHandle as OnDemandStreamWrapper;
          // Only a stream whose name ends in .ics is swapped, so a stream that already points at
          // the IDS file is left as it is.
          if (fs!=null && fs.Name!=null && fs.Name.ToLower().EndsWith(".ics")) {
            // ICS with embedded image data, convert to IDS
            Reader.Info.StreamHandle = new FileStream(fs.Name.ChangeExtension("ids"), FileMode.Open, FileAccess.Read, FileShare.Read);
            fs.Close(); // Release ICS
          } else if (ods!=null && ods.Name!=null && ods.Name.ToLower().EndsWith(".ics"))
            ods.ChangeStream(ods.Name.ChangeExtension("ids")); // Conversion happens in ChangeStream
          
        } catch (Exception ex) {
          // Only IO and access errors become a DravoNiaException; any other exception is rethrown
          // unchanged.
          if (ex is IOException || ex is UnauthorizedAccessException)
            throw new DravoNiaException("Unable to switch from ICS stream to IDS stream:\n\n"+ex.Message, true, ex);
          else throw;
        } // try
      } // SwitchToIds
    } // class FieldLoader
  } // class DraremexIcs
} // namespace

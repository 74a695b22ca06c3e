/*
 * Builds a Field from an ImageReader: metadata first, then one Image per reader layer, then
 * optionally objects, volume objects, annotations and subsets. The public entry is Load, either on
 * an instance or through the static overload, which first builds a multi-file reader. Load fills
 * Fov in a fixed order, because later steps read what earlier ones set: images use the field's
 * tags, objects look up the loaded channels and masks, and subsets look up the loaded objects. The
 * protected Read...OrThrow hooks return null or nothing here, so only overrides supply objects,
 * stats or subsets. Ids that clash with objects already held by Manager are replaced, and the
 * old-to-new pairs are kept in idmap for the later connection steps.
 */
namespace DravoNia.Imaging.Codecs {
  using System;
  using System.IO;
  using System.Linq;
  using System.Drawing;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Concurrent;
  using System.Threading.Tasks;

  using DravoNia.Utility;

  using DravoNia.Modeling;

  using DravoNia.Imaging.Readers;
  using DravoNia.Imaging.Interfaces;
  using DravoNia.Imaging.Codecs.Embedded;

  using CreationType = DravoNia.Imaging.Objects.CreationType;
  using Image = DravoNia.Imaging.Image;

  public class ImageReaderFieldLoader : ILoadInfo {
    /// <summary>
    /// Shared logger used by every load step that reports a failure as a note instead of throwing.
    /// </summary>
    internal static LogMessenger Msg = new LogMessenger("ImageReaderFieldLoader");

    /// <summary>
    /// METADATA.
    /// </summary>
    public ImageReader Reader { get; internal set; }

    /// <summary>
    /// The loaded field.
    /// </summary>
    public Field Fov { get; internal set; }

    /// <summary>
    /// The location of the loaded file.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// The loaded subsets.
    /// </summary>
    public Subset[] Subsets;

    /// <summary>
    /// NAMING.
    /// </summary>
    public IModelManager Manager;

    /// <summary>
    /// ABORTING.
    /// </summary>
    public IJobController JC;

    /// <summary>
    /// RESTRICTIONS.
    /// </summary>
    public virtual int P { get; set; }

    /// <summary>
    /// Both overloads return the same single reader, whatever position or channel is asked for.
    /// </summary>
    public ImageReader GetReader() { return Reader; }
    public ImageReader GetReader(int p, int c) { return Reader; }

    /// <summary>
    /// LOADING OPTIONS.
    /// </summary>
    public bool DelayImageFrameLoading = true;
    /// <summary>
    /// IncludeObjects gates the objects, volume objects and both annotation kinds in Load;
    /// IncludeSubsets gates LoadSubsets.
    /// </summary>
    public bool IncludeObjects = true;
    public bool IncludeSubsets = true;

    /// <summary>
    /// Maps loaded ids to reassigned ids.
    /// </summary>
    protected Dictionary<Guid, Guid> idmap = new Dictionary<Guid, Guid>();

    /// <summary>
    /// Constructs a file-based image reader field loader.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="manager"></param>
    /// <param name="jc"></param>
    internal ImageReaderFieldLoader(ImageReader reader, IModelManager manager,
      IJobController jc = null, bool delayImageFrameLoading = true,
      bool includeObjects = true, bool includeSubsets = true) {
      // Both reader and manager are used without null checks later (Reader.Info, Manager lookups),
      // so they are rejected here.
      if (reader == null)
        throw new ArgumentNullException("reader");
      if (manager == null)
        throw new ArgumentNullException("manager");

      // Path starts as the reader's own location; it is a settable property, so callers may change
      // it afterwards without affecting the reader.
      this.Path = reader.Info.Location;
      this.Reader = reader;
      this.Manager = manager;
      this.JC = jc;

      this.DelayImageFrameLoading = delayImageFrameLoading;
      this.IncludeObjects = includeObjects;
      this.IncludeSubsets = includeSubsets;

      // Seeding Empty to Empty lets lookups on an unset id resolve to Guid.Empty instead of
      // missing from the map.
      idmap[Guid.Empty] = Guid.Empty;
    }

    /// <summary>
    /// Creates a <see cref="Field"/> from a multiframe array of files by building
    /// an XYZTC <see cref="FsImageReader"/> and creating a <see cref="ImageReaderFieldLoader"/>
    /// </summary>
    /// <param name="framePaths"></param>
    /// <param name="depth"></param>
    /// <param name="span"></param>
    /// <param name="manager"></param>
    /// <param name="jc"></param>
    /// <param name="delayImageFrameLoading"></param>
    /// <returns></returns>
    public static ImageReaderFieldLoader Load(
      string[] framePaths, int depth, int span,
      IModelManager manager,
      IJobController jc = null, bool delayImageFrameLoading = true) {

      // Frame 0 is the only file opened here, so an empty array cannot supply metadata and is
      // rejected before any I/O.
      if (framePaths == null)
        throw new ArgumentNullException("framePaths");
      if (framePaths.Length == 0)
        throw new ArgumentException("Empty framePaths array.", "framePaths");

      // The first frame's metadata stands for all frames; its stream is closed at once because
      // only the header values are copied into the new reader.
      var fimd = ImagingUtility.Load(framePaths[0]).Info;
      if (fimd.StreamHandle != null)
        fimd.StreamHandle.Close();
      // The new reader lays the frame files out as XYZTC with the given depth and span. It takes
      // width, height, precision and channel count from frame 0, and the boolean argument
      // fimd.Channels > 1 is true whenever frame 0 has several channels.
      var reader = new FsImageReader(null, framePaths,
        "XYZTC", depth, span, fimd.Channels, false, false, fimd.Channels > 1,
        fimd.Width, fimd.Height, fimd.Precision);
      // Each layer's stored dims are overwritten in place at index 2 with depth and index 3 with
      // span, because frame 0 alone describes a single Z/T slice.
      if (fimd.LayerDims != null) {
        foreach (var dims in fimd.LayerDims) {
          dims[2] = depth;
          dims[3] = span;
        }
        reader.Info.LayerDims = fimd.LayerDims;
      }
      reader.Info.LayerPrecisions = fimd.LayerPrecisions;
      reader.Info.LayerTypes = fimd.LayerTypes;
      reader.Info.LayerNames = fimd.LayerNames;
      reader.Info.FovTagSheet = fimd.FovTagSheet;
      reader.Info.LayerTags = fimd.LayerTags;
      // Objects and subsets are switched off for multi-file loads, so only metadata and images are
      // filled.
      return new ImageReaderFieldLoader(
        reader,
        manager,
        jc,
        delayImageFrameLoading,
        false,
        false).Load();
    }

    /// <summary>
    /// Connects to file at <see cref="Path"/> and throws exception if read errors occur.
    /// </summary>
    public virtual ImageReaderFieldLoader Load(Field fov = null) {
      // When no field is passed, a new one is made; either way it is linked back to this loader
      // through LoadInfo before anything is read.
      this.Fov = fov ?? new Field();
      this.Fov.LoadInfo = this;
      // Metadata must come first: it restores field tags such as ImageOrder and calibration that
      // LoadImagesOrThrow reads next.
      LoadMetadataOrThrow();
      LoadImagesOrThrow();
      // Objects are loaded after images because ConnectObjects maps feature references onto the
      // loaded Fov.Channels and Fov.Masks.
      if (IncludeObjects) {
        LoadObjects();
        LoadVolumeObjects();
        LoadAnnotations();
        LoadMeasurementAnnotations();
      }
      // Subsets are loaded last because ConnectSubsetsOrThrow resolves subset members against
      // Fov.Objects and idmap.
      if (IncludeSubsets) {
        LoadSubsets();
      }
      return this;
    }

    /// <summary>
    /// NAMES.
    /// </summary>
    /// <param name="imd"></param>
    /// <param name="loc"></param>
    /// <param name="extent"></param>
    internal static void Extract(ImageMetaData imd,
      out FourCoord loc, out FourSpace extent, out int bpp) {
      // Location is always the origin and bpp comes from layer 0 only, even when layers differ in
      // precision.
      loc = FourCoord.Origin;
      extent = new FourSpace(
        imd.Width, imd.Height, imd.Depth, imd.Span);
      bpp = imd.GetPrecision(0);// precision;
    }
    internal static void Extract(ImageMetaData imd, int p,
      out string[] names, out DisplayMix mix) {
      // Names are null when the reader has no layer names. The display mix is kept only when its
      // input count equals the channel count, so a mix built for another layout is dropped.
      names = imd.LayerNames == null ? null : imd.LayerNamesFor(p).ToArray();
      mix = imd.DisplayOptions == null ||
        imd.DisplayOptions.InputCount != imd.Channels ? null : imd.DisplayOptions;
    }

    protected virtual void LoadMetadataOrThrow() {
      // Name falls back from the reader's name to the file name without extension, and only while
      // still empty, so a name already set on a passed-in field is kept.
      if (string.IsNullOrEmpty(Fov.Name))
        Fov.Name = Reader.Info.Name;
      if (string.IsNullOrEmpty(Fov.Name) && !string.IsNullOrEmpty(Reader.Info.Location))
        Fov.Name = System.IO.Path.GetFileNameWithoutExtension(Reader.Info.Location);

      FourCoord loc;
      FourSpace exn;
      int bpp;
      Extract(Reader.Info, out loc, out exn, out bpp);
      // Precision above 16 bits is capped at 16 for the field's base precision; e.g. a 32-bit
      // reader gives 16.
      Fov.BasePrecision = Math.Min(bpp, 16);
      Fov.Extent = exn;

      Fov.IsMultiComponent = Reader.Info.IsMultiComponent;

      // Tags from the reader's tag sheet for P are merged into the field before the raw extent and
      // unit entries are removed from it.
      ImagingUtility.AddModelTags(Fov.Tags, Reader.Info.FovTagSheetFor(P));

      Fov.Tags.Remove("RawExtent");
      Fov.Tags.Remove("RawUnits");

      // set spatial calibration resolutions if available
      // Reader.Info.Xum/Yum/Zum are defined in terms of micro units of measure (Um)
      if (!double.IsNaN(Reader.Info.Xum) && !double.IsNaN(Reader.Info.Yum)) {
        // The reader supplies resolutions in microns. A stored CalibrationXYUnit tag makes them
        // convert to that unit, e.g. 0.5 µm becomes 0.0005 mm when the tag is millimetres. The tag
        // is then removed so it is not kept alongside the resolution it produced.
        if (Fov.Tags.Contains("CalibrationXYUnit")) {
          var xyunit = (DistanceUnit)(int)Fov.Tags["CalibrationXYUnit"];
          Fov.SetBaseRes(xyunit,
            FourRes.Convert(Reader.Info.Xum, DistanceUnit.Micron, xyunit),
            FourRes.Convert(Reader.Info.Yum, DistanceUnit.Micron, xyunit));
          Fov.Tags.Remove("CalibrationXYUnit");
        } else {
          Fov.SetBaseRes(DistanceUnit.Micron, Reader.Info.Xum, Reader.Info.Yum);
        }
      }
      // Z calibration follows the same rule as XY, with its own CalibrationZUnit tag.
      if (!double.IsNaN(Reader.Info.Zum)) {
        if (Fov.Tags.Contains("CalibrationZUnit")) {
          var zunit = (DistanceUnit)(int)Fov.Tags["CalibrationZUnit"];
          Fov.SetBaseRes(zunit, FourRes.Convert(Reader.Info.Zum, DistanceUnit.Micron, zunit));
          Fov.Tags.Remove("CalibrationZUnit");
        } else {
          Fov.SetBaseRes(DistanceUnit.Micron, Reader.Info.Zum);
        }
      }

      // A negative ZHome is treated as unset and writes no tag.
      if (Reader.Info.ZHome >= 0) {
        Fov.Tags["ZHOME"] = Reader.Info.ZHome;
      }

      // Tms is the frame interval in milliseconds. A stored unit tag wins; otherwise values under
      // 1000 stay in ms and larger ones switch to seconds, e.g. 1500 ms becomes 1.5 s.
      if (!double.IsNaN(Reader.Info.Tms)) {
        if (Fov.Tags.Contains("CalibrationTUnit")) {
          var tunit = (TimeUnit)(int)Fov.Tags["CalibrationTUnit"];
          Fov.SetBaseRes(tunit, FourRes.Convert(Reader.Info.Tms, TimeUnit.Millisecond, tunit));
          Fov.Tags.Remove("CalibrationTUnit");
        } else if (Reader.Info.Tms < 1000) {
          Fov.SetBaseRes(TimeUnit.Millisecond, Reader.Info.Tms);
        } else {
          Fov.SetBaseRes(TimeUnit.Second, FourRes.Convert(Reader.Info.Tms, TimeUnit.Millisecond, TimeUnit.Second));
        }
        // FPS is derived only for intervals under 2000 ms, e.g. 40 ms gives 1000 / 40 = 25 fps; a
        // reader-supplied FPS below overrides it.
        if (Reader.Info.Tms < 2000) {
          Fov.FPS = 1000 / Reader.Info.Tms;
        }
      }
      if (!ArrayUtil.IsNullOrEmpty(Reader.Info.Timestamps)) {
        DataManager.Instance.AddTimeStamps(Fov, Reader.Info.Timestamps);
      }

      if (!double.IsNaN(Reader.Info.FPS))
        Fov.FPS = Reader.Info.FPS;

      // ImageMax is stored only when it lies strictly between 0 and 65536, rounded to an int; e.g.
      // 4095.4 becomes 4095.
      if (Reader.Info.ImageMax > 0 && Reader.Info.ImageMax < 65536)
        Fov.Tags["ImageMax"] = (int)System.Math.Round(Reader.Info.ImageMax);

      if (Reader.Info.CQResult != null)
        Fov.Tags["CQ Result"] = Reader.Info.CQResult;

      // Runs after all tags above are set, so the restored state sees the calibration and tag
      // changes made here.
      ImagingUtility.RestoreFovStateFromTags(Fov);
    }

    protected virtual void LoadImagesOrThrow() {
      // Without a job controller a DummyJob stands in, so Advance and AbortThrow can be called
      // unconditionally in the loop.
      using (IJob job = JC == null ? new DummyJob() : JC.StartJob()) {
        // recover image order
        int[] recoveredOrder = new int[0];
        // ImageOrder is a semicolon-separated list of ints. Any read or parse failure is swallowed
        // and leaves an empty array, which the length checks below then replace with a default
        // order.
        try {
          if (Fov.Tags["ImageOrder"] != null) {
            string[] splitted = Fov.Tags["ImageOrder"].ToString().Split(';');
            recoveredOrder = Array.ConvertAll<string, int>(splitted,
              (s) => {
                return int.Parse(s.Trim());
              } );
          }
        } catch {
        }
        // recoveredOrder=[2, 3, 0, 1] for following example
        // underlying list C1, C2, C3, C4
        // image order: C3, C4, C1, C2,

        // fov stores order of Fov.Channels which doesn't include masks
        // recoveredOrder can't directly map to Fov.Channels list
        // we will build mapTable

        int numChannels;
        // isChannel marks each layer as channel (true) or mask (false); mc counts masks and so
        // splits the results between the channels and masks arrays.
        BitArray isChannel;
        int mc = 0;
        // Layer type 1 marks a mask; any other value is a channel.
        var lt = Reader.Info.LayerTypesFor(P);
        // When a stored order matches the layer count it is kept as is. The loop then only flags
        // masks and counts them, so each stored value indexes either channels or masks directly.
        if (!CollUtil.IsNullOrEmpty(lt)) {
          numChannels = lt.Count;
          isChannel = new BitArray(numChannels, true);
          // recoveredOrder[channel] = fovordered_channel
          if (recoveredOrder.Length == numChannels) {
            // forward map layer index in recovered layer order to index in channel order
            // inc mc so that channel indexing is traversed in order
            for (int l = 0; l < numChannels; ++l) {
              if (lt[l] == 1) {
                isChannel[l] = false;
                ++mc;
                // mask order is not remapped
              }
            }
          } else {
            // reserve order
            recoveredOrder = new int[numChannels];
            // Default order numbers masks and channels separately. E.g. types [0,1,0,0] give
            // recoveredOrder [0,0,1,2] with mc = 1: channels get slots 0,1,2 and the single mask
            // slot 0.
            for (int l = 0; l < numChannels; ++l) {
              if (lt[l] == 1) {
                isChannel[l] = false;
                recoveredOrder[l] = mc++;
              } else {
                recoveredOrder[l] = l - mc;
              }
            }
          }
        } else {
          // With no layer types every layer is a channel and mc stays 0; a stored order of the
          // wrong length falls back to ArrayUtil.GetIndexes(numChannels).
          numChannels = Reader.Info.Channels;
          isChannel = new BitArray(numChannels, true);

          if (recoveredOrder.Length != numChannels)
            recoveredOrder = ArrayUtil.GetIndexes(numChannels);
        }

        string[] names; DisplayMix mix;
        Extract(Reader.Info, P, out names, out mix);

        var imgs = new List<Image>();
        var results = new Image[numChannels];
        // Array sizes depend on mc, so each recoveredOrder value must be a valid slot in the array
        // its layer goes to.
        var channels = new Image[numChannels - mc];
        var masks = new Image[mc];
        // Every image goes into imgs as soon as it is created, even if its fill throws. On abort
        // all of them are deleted and the abort rethrown, so no partly loaded field remains.
        try {
          // load images
          for (int d = 0; d < numChannels; ++d) {
            results[d] = CreateImage(d, Reader, imgs, DelayImageFrameLoading, JC);
            results[d].Field = this.Fov;
            // A name applies only when the names array reaches this layer and the entry is
            // non-null; other layers keep the name from CreateImage.
            if (names != null && d < names.Length && names[d] != null) {
              // assign result name
              results[d].Name = names[d];
            }
            if (isChannel[d]) {
              channels[recoveredOrder[d]] = results[d];
            } else {
              masks[recoveredOrder[d]] = results[d];
            }
            job.Advance();
            job.AbortThrow();
          }
        } catch (AbortException) {
          foreach (var img in imgs)
            img.Delete();
          throw;
        }

        // Channels and masks are appended, so images already on a passed-in field stay ahead of
        // the new ones.
        if (Fov.Channels == null) Fov.Channels = new ArrayList();
        if (Fov.Masks == null) Fov.Masks = new ArrayList();

        for (int c = 0; c < channels.Length; c++) Fov.Channels.Add(channels[c]);
        for (int c = 0; c < masks.Length; c++) Fov.Masks.Add(masks[c]);

        var clist = Reader.Info.LayerColorsFor(P);
        var tlist = Reader.Info.LayerTagsFor(P);

        // This pass runs over results in reader layer order, not the recovered order, so colors
        // and tags at index d match reader layer d.
        for (int d = 0; d < numChannels; ++d) {
          if (clist != null && d < clist.Count) {
            // assign result color
            var color = clist[d];
            // The stored color is applied fully opaque. Its original alpha carries meaning: alpha
            // 0 turns on color-by-label, and transparent black (all four components 0) also sets
            // ColorByLUT.
            if (!color.IsEmpty) {
              results[d].Tags["Color"] = Color.FromArgb(255, clist[d]);
              if (clist[d].A == 0) {
                results[d].IsColorByLabel = true;
              }
              if (clist[d] == Color.FromArgb(0, 0, 0, 0)) {
                results[d].Tags["ColorByLUT"] = bool.TrueString;
              }
            }
          }

          // set up pixel stats
          if (Reader.Info.MinPixelValue != int.MaxValue)
            results[d].Tags["Pixel Minimum"] = Reader.Info.MinPixelValue;
          if (Reader.Info.MaxPixelValue != int.MinValue)
            results[d].Tags["Pixel Maximum"] = Reader.Info.MaxPixelValue;

          if (tlist != null && d < tlist.Count) {
            // Tag restore may replace the image ID and record the pair in idmap; opacity and
            // overlay are applied only when the stored values have the exact expected types.
            RestoreImageTags(results[d], tlist[d], Manager, idmap);

            object opz = tlist[d]["Opacity"];
            if (opz is float)
              results[d].DisplaySettings.Opacity = (float)opz;
            opz = tlist[d]["IsOverlayOn"];
            if (opz is bool)
              results[d].DisplaySettings.IsOverlayShowing = (bool)opz;
          }
          // For a mask, its owning channel's index in Fov.Channels and the mask's own slot pick
          // the MaskColor stored in the field's model tags.
          if (!isChannel[d]) {
            int dm = Fov.Channels.IndexOf(ImagingUtility.GetMaskChannel(Fov, results[d]));
            object mc_color
              = ImagingUtility.GetModelTagObject(Fov, dm, recoveredOrder[d], "MaskColor");
            if (mc_color != null)
              results[d].Tags["MaskColor"] = mc_color;
          }
        }

        // Mask assignments are restored and fixed up only after every mask has its final ID and
        // tags from the loop above.
        ImagingUtility.RestoreMaskAssignments(Fov, Fov);
        ImagingUtility.FixupMaskAssignments(Fov);

        // previous primary mask reassignment
        if (Fov.Tags.Contains("Primary Mask")) {
          // A stored Primary Mask id is translated through the masks' old-to-new id map; if it has
          // no entry, the old id stays.
          var oldToNew = ImagingUtility.GetOldIDToNewIDMap(Fov.Masks);
          var oldprim = (Guid)Fov.Tags["Primary Mask"];
          if (oldToNew.ContainsKey(oldprim))
            Fov.Tags["Primary Mask"] = oldToNew[oldprim];
        }

        // assign channel primaries if we have 3 channels with no names
        var primaries = ImageUtil.GetComponentPrimaries(ColorDomain.RGB);
        bool isOverridden = false;
        // Display-mix overrides are layer indices. Out-of-range ones are skipped, and red is
        // written last, so it wins if two overrides name the same layer.
        if (mix != null) {
          if (mix.RedOverride >= 0 || mix.GreenOverride >= 0 || mix.BlueOverride >= 0) {
            if (mix.BlueOverride >= 0 && mix.BlueOverride < results.Length)
              results[mix.BlueOverride].Tags["Channel"] = primaries[2];
            if (mix.GreenOverride >= 0 && mix.GreenOverride < results.Length)
              results[mix.GreenOverride].Tags["Channel"] = primaries[1];
            if (mix.RedOverride >= 0 && mix.RedOverride < results.Length)
              results[mix.RedOverride].Tags["Channel"] = primaries[0];
            isOverridden = true;
          }
        }
        // Without overrides, exactly three reader channels are tagged red, green, blue in order;
        // names are set only when all three are empty, so one named layer keeps all the others
        // unnamed here.
        if (!isOverridden && Reader.Info.Channels == 3) {
          results[0].Tags["Channel"] = primaries[0];
          results[1].Tags["Channel"] = primaries[1];
          results[2].Tags["Channel"] = primaries[2];
          if (results[0].Name == null || results[0].Name == "") {
            if (results[1].Name == null || results[1].Name == "") {
              if (results[2].Name == null || results[2].Name == "") {
                results[0].Name = primaries[0];
                results[1].Name = primaries[1];
                results[2].Name = primaries[2];
              }
            }
          }
        }

        // Channel and mask tags are decoded and default names assigned only after colors,
        // primaries and ids are in place, and stats are attached last to the ordered channels
        // array.
        ImagingUtility.DecodeChannelAndMaskTags(Fov, Fov.Tags);
        ImagingUtility.AssignDefaultNames(Fov);
        LoadChannelStats(channels);

        // restore ND2 package metadata
        var ndr = Reader as TalridorReader;
        // Keys with the Embedded/ND2. prefix are copied onto the field, but only when the embedded
        // data also holds a Data entry.
        if (ndr != null) {
          if (ndr.EmbeddedData.ContainsKey("Data")) {
            foreach (DictionaryEntry de in ndr.EmbeddedData) {
              string ekey = de.Key as string;
              if (ekey != null && ekey.StartsWith("Embedded/ND2.")) {
                Fov.Tags[ekey] = de.Value;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates an image for a layer of a reader.
    /// </summary>
    private static Image CreateImage(int layer, ImageReader reader,
      List<Image> allocated, bool delayLoading, IJobController jc) {

      // Per-layer tags may mark the image as fixed in Z or T and carry a CreationType; they are
      // compared against bool.TrueString, so only the string "True" counts.
      bool isFixedZ = false, isFixedT = false;
      var fixedZT = CreationType.Standard;
      IDictionary layerTags = null;
      if (reader.Info.LayerTags != null && layer < reader.Info.LayerTags.Count
        && reader.Info.LayerTags[layer] != null) {
        layerTags = reader.Info.LayerTags[layer];
        if (bool.TrueString.Equals(layerTags["IsFixedZ"]))
          isFixedZ = true;
        if (bool.TrueString.Equals(layerTags["IsFixedT"]))
          isFixedT = true;
        if (layerTags.Contains("CreationType"))
          fixedZT = (CreationType)layerTags["CreationType"];
      }

      var exn = new FourSpace(reader.Info.GetWidth(layer),
        reader.Info.GetHeight(layer), reader.Info.GetDepth(layer), reader.Info.GetSpan(layer));
      var loc = FourCoord.Origin;
      // Precision is rounded up to whole bytes and back to bits, e.g. 12 bits gives (12 + 7) / 8 =
      // 2 bytes, so a 16-bit image.
      var bpp = (reader.Info.GetPrecision(layer) + 7) / 8;
      var result = new Image(null, isFixedZ, isFixedT, loc, exn, FourRes.Default, bpp * 8, ImageType.Result) {
        CreationType = fixedZT,
      };
      // The finally adds the image to allocated even when Fill throws, so the caller can delete it
      // on abort.
      try {
        // fill the image
        result.Fill(reader, layer, delayLoading, jc);
      } finally {
        allocated.Add(result);
      }
      return result;
    }

    /// <summary>
    /// Restores an image tag dictionary to an image, and clears out id's that might conflict.
    /// </summary>
    /// <param name="image"></param>
    /// <param name="tags"></param>
    internal static void RestoreImageTags(Image image, IDictionary tags, IModelManager manager,
      Dictionary<Guid, Guid> idmap) {
      ImagingUtility.AddModelTags(image.Tags, tags);

      // An ID already known to the manager is replaced with a fresh Guid, and the old-to-new pair
      // is recorded in idmap for later feature and subset connection.
      if (image.Tags.Contains("ID")) {
        var id = (Guid)image.Tags["ID"];
        if (manager.GetObject(typeof(Image), id) != null)
          id = idmap[id] = Guid.NewGuid();
        image.ID = id;
      }

      // Image state is restored only after the ID has been settled.
      ImagingUtility.RestoreImageStateFromTags(image);
    }

    /// <summary>
    /// Loads per-channel stats (may be null).
    /// </summary>
    protected void LoadChannelStats(Image[] channels) {
      // Stats are attached only when their count equals the channel count, matched by position.
      // Any failure is logged, not thrown, so missing stats never stop a load.
      try {
        var stats = ReadChannelStatsOrThrow();
        if (channels != null && stats != null && channels.Length == stats.Length) {
          for (int i = 0; i < channels.Length; ++i) {
            stats[i].Image = channels[i];
            DataManager.Instance.ImportPixelStats(stats[i]);
          }
        }
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to read channel stats - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to read channel stats.", ex);
        }
      }
    }
    /// <summary>
    /// Hook for subclasses; null here means no stats.
    /// </summary>
    protected virtual PixelStats[] ReadChannelStatsOrThrow() { return null; }

    /// <summary>
    /// Loads the field's objects, including their measurements and tracks.
    /// </summary>
    protected void LoadObjects() {
      // load the raw rois and trajectories
      Feature[] objs = null;
      // A failed read is logged and treated as no objects, so measurements and field data below
      // still load.
      try {
        objs = ReadRoisAndTracksOrThrow();
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to read rois and tracks - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to read rois and tracks.", ex);
        }
      }
      if (objs == null)
        objs = new Feature[0];
      List<Feature> roisAndTrackHeadsAndContacts = null;

      // load the object data dumps
      var ddqueue = new BlockingCollection<DataDump2>();
      var taskddpump = Task.Factory.StartNew(() => ReadMeasurementsOrThrow(ddqueue))
        .ContinueWith(t => {
          ddqueue.CompleteAdding();
          if (t.IsFaulted) throw t.Exception;
        } );
      try {
        // ensure field ids since the measurements depend on them being set and might throw.
        if (Fov.ID == Guid.Empty) Fov.ID = Guid.NewGuid();

        // intercept loaded field measurements and set object measurements. feature measurements are asynchronous...
        if (objs.Length > 0) {
          roisAndTrackHeadsAndContacts = ConnectObjects(objs);

          // load object measurements and try to load field measurements (in case they go with the rois)
          int count = 0;
          // Dumps are paired with objects strictly by position: the n-th dump goes to objs[n]. The
          // first failing dump stops pairing, and the loop also stops once every object has one,
          // leaving any later dumps in the queue.
          foreach (var dd in ddqueue.GetConsumingEnumerable()) {
            try {
              Numbers.LoadDump(objs[count++], dd);
            } catch (Exception ex) {
              if (ex is DravoNiaException) {
                Msg.Note("Unable to load object data - " + ex.Message);
              } else {
                Msg.NoteWithData("Unable to load object data.", ex);
              }
              break;
            }
            if (count == objs.Length) break;
          }
        }

        // wait for feature data dump loader to complete...
        taskddpump.Wait();

        // load field measurements - which are the last data dump to bubble through
        var last = ddqueue.LastOrDefault();
        // (defaults to an empty dd if none are available)
        if (!last.IsEmpty) {
          Numbers.LoadDump(Fov, last);
        }
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to load FOV data - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to load FOV data.", ex);
        }
      } finally {
        // The queue is disposed whether or not loading failed; by this point the producer task has
        // finished or the wait above has thrown.
        ddqueue.Dispose();
      }

      try {
        // Track connection runs even when object or field measurements failed; a null list from a
        // failed read is handled there as no tracks.
        ConnectTracksOrThrow(roisAndTrackHeadsAndContacts);
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to create tracks - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to create tracks.", ex);
        }
      }
    }

    /// <summary>
    /// Reads the feature objects raw data, and also reads all of the feature's dataize measurements, 
    /// connecting them to the respective feature.
    /// </summary>
    protected virtual Feature[] ReadRoisAndTracksOrThrow() { return null; }
    /// <summary>
    /// Hook for subclasses; the base adds nothing, so only an empty completed queue reaches
    /// LoadObjects.
    /// </summary>
    protected virtual void ReadMeasurementsOrThrow(BlockingCollection<DataDump2> dst) { }

    /// <summary>
    /// Connects objects in the context of a FOV.  Removes rois and returns the track heads and contacts.
    /// </summary>
    protected virtual List<Feature> ConnectObjects(Feature[] objs) {
      // Lookup of loaded images by ID, so each feature can resolve the images it refers to during
      // Connect.
      var map = new Dictionary<Guid, Image>();
      foreach (Image img in Fov.Channels) map[img.ID] = img;
      foreach (Image img in Fov.Masks) map[img.ID] = img;

      var roisVectorsAndContacts = new List<Feature>();
      foreach (Feature feature in objs) {
        // Connect receives idmap as well, so references to images whose ids were replaced during
        // tag restore can follow them.
        feature.Connect(Fov, Manager, map, idmap);

        // fixup unconnected objects label
        if (feature.Tags.Contains("Object Label") && feature.Label == 0)
          feature.Label = (int)feature.Tags["Object Label"];

        // Only trajectory heads and contacts are returned; other features are connected here and
        // not tracked further.
        if (feature.IsTrajectoryHead || feature.Type == FeatureType.Contact)
          roisVectorsAndContacts.Add(feature);
      }
      Fov.Tags["ObjsLoaded"] = true;
      // For fields tagged LegacyFormat, every object's X and Y are shifted by half its width and
      // height after connecting.
      if (Fov.Tags["LegacyFormat"] != null) {
        foreach (var feature in objs) {
          feature.X = feature.X + feature.Width / 2;
          feature.Y = feature.Y + feature.Height / 2;
        }
      }
      return roisVectorsAndContacts;
    }

    /// <summary>
    /// Connects a linked list of vectors to eachother, and trajectories to the appropriate channel.
    /// </summary>
    protected virtual void ConnectTracksOrThrow(List<Feature> tracksHeadsAndContacts) {
      // Null (after a failed object read) and empty lists both mean nothing to connect.
      if (tracksHeadsAndContacts == null || tracksHeadsAndContacts.Count == 0)
        return;

      var ch2masklookup = new Dictionary<Image, ChannelMaskPair>();
      var tracksByChannelAndMask = new Dictionary<ChannelMaskPair, List<Feature>>();
      // Tracks with no Mask tag, or whose mask cannot be located, are grouped under channel 0 with
      // mask -1.
      ChannelMaskPair channelMask0 = new ChannelMaskPair(0, -1);
      foreach (Feature f in tracksHeadsAndContacts)
        if (f.Type != FeatureType.Contact) {
          ChannelMaskPair channelMask = channelMask0;
          if (f.Tags.Contains("Mask"))
            channelMask = LookupChannelMaskIndices(Fov, f.Tags["Mask"] as Image,
              ch2masklookup, channelMask0);
          List<Feature> tracksInMaskChannel;
          if (!tracksByChannelAndMask.TryGetValue(channelMask, out tracksInMaskChannel)) {
            tracksInMaskChannel = new List<Feature>();
            tracksByChannelAndMask[channelMask] = tracksInMaskChannel;
          }
          tracksInMaskChannel.Add(f);
        }

      // Each group is checked against the loaded field: an unknown channel resets to (0, -1), and
      // an unknown mask on a valid channel falls back to -1, before the list is stored under
      // Trajectories.
      foreach (var kv in tracksByChannelAndMask) {
        int ch = kv.Key.Channel;
        int mask = kv.Key.Mask;
        if (ImagingUtility.GetChannel(Fov, ch) == null) {
          ch = 0;
          mask = -1;
        } else if (ImagingUtility.GetFovMaskIndex(Fov, ch, mask) == -1) {
          mask = -1;
        }
        ImagingUtility.SetChannelMaskTagObject(
          Fov, ch, mask, "Trajectories", kv.Value, false);
      }

      // Each mask's stored ID tag is paired with its current ID, so contact mask references
      // written with old ids can be translated.
      var oldMaskIDtoNewMaskID = new Dictionary<Guid, Guid>();
      foreach (Image newMask in Fov.Masks)
        oldMaskIDtoNewMaskID.Add(
          (Guid)newMask.Tags["ID"], newMask.ID);

      var ddm = DataManager.Instance;
      // Every head and contact gets an owner, a sample id and a lookup entry, so later data dumps
      // can find it.
      foreach (var track in tracksHeadsAndContacts) {
        // assign owner
        track.Owner = Manager;

        // acquire and assign sampleid
        track.SampleID = ddm.AcquireSampleID(track);

        // update track lookup table to enable datadumps
        ddm.AddTrackToLookup(track, false);

        // if object:
        if (track is ContactFeature) {
          var contact = track as ContactFeature;
          contact.SetContactColor();

          // create mask-link for blob to contact
          // legacy (if blob was single object and stored mask id)
          if (contact.ContactType == ContactType.Self) {
            if (contact.Tags.Contains("MaskID"))
              ddm.AddContactIDToMask(
                (Guid)contact.Tags["MaskID"], contact.Label, Fov.ID);
          } else if (contact.ContactType == ContactType.Channel) {
            contact.Name = string.Format("Ch Contact {0}", contact.Label);
            // map ids
            if (oldMaskIDtoNewMaskID.ContainsKey(contact.MaskID1)
              && oldMaskIDtoNewMaskID.ContainsKey(contact.MaskID2)) {
              ddm.AddContactIDToMask(
                oldMaskIDtoNewMaskID[contact.MaskID1], contact.Label, Fov.ID);
              ddm.AddContactIDToMask(
                oldMaskIDtoNewMaskID[contact.MaskID2], contact.Label, Fov.ID);
            }
          }
        }
      }
    }

    /// <summary>
    /// Only successful lookups are cached; a mask that cannot be located is looked up again each
    /// time and returns the default pair.
    /// </summary>
    private static ChannelMaskPair LookupChannelMaskIndices(Field fov, Image mask,
      Dictionary<Image, ChannelMaskPair> cache, ChannelMaskPair defaultIndices) {
      ChannelMaskPair channelMask = defaultIndices;
      if (mask == null)
        return channelMask;
      if (cache.TryGetValue(mask, out channelMask))
        return channelMask;
      int channel = -1;
      int maskidx = -1;
      if (ImagingUtility.LookupChannelMaskIndices(fov, mask, ref channel, ref maskidx)) {
        channelMask = new ChannelMaskPair(channel, maskidx);
        cache[mask] = channelMask;
      }
      return channelMask;
    }

    /// <summary>
    /// Loads the feature's volume objects.
    /// </summary>
    protected virtual void LoadVolumeObjects() {
      // Read and connect share one handler, so any failure in either is logged and leaves the
      // volume objects partly or wholly unloaded.
      try {
        var rv = ReadVolumeObjectsOrThrow();
        ConnectVolumeObjectsOrThrow(rv);
      } catch (Exception ex) {
        Msg.NoteWithData("Unable to load volume objects", ex);
      }
    }
    protected virtual VolumeObject[] ReadVolumeObjectsOrThrow() { return null; }

    /// <summary>
    /// Null or empty input leaves Fov.VolumeObjects untouched.
    /// </summary>
    protected virtual void ConnectVolumeObjectsOrThrow(VolumeObject[] volObjs) {
      if (ArrayUtil.IsNullOrEmpty(volObjs)) return;

      // map mask id's
      var newMaskIdToOldMaskId = ImagingUtility.GetOldIDToNewIDMap(Fov.Masks);

      // map channel id's
      var newChannelIdToOldChannelId = ImagingUtility.GetOldIDToNewIDMap(Fov.Channels);

      // map field id's
      var newFovIdToOldFovId = ImagingUtility.GetOldIDToNewIDMap(new List<Field>() { Fov });


      // Mask, channel and field ids that appear as keys in the lookups built above are replaced by
      // their mapped values. Others are kept, and the object is grouped under its mask id,
      // creating the list on first use.
      for (int i = 0; i < volObjs.Length; ++i) {

        // reassign old maskid's to new maskids?
        if (newMaskIdToOldMaskId.ContainsKey(volObjs[i].MaskID))
          volObjs[i].MaskID = newMaskIdToOldMaskId[volObjs[i].MaskID];

        // reassign old channelid's to new channelids?
        if (newChannelIdToOldChannelId.ContainsKey(volObjs[i].ChannelID))
          volObjs[i].ChannelID = newChannelIdToOldChannelId[volObjs[i].ChannelID];

        // reassign old fovid's to new fovids?
        if (newFovIdToOldFovId.ContainsKey(volObjs[i].FieldID))
          volObjs[i].FieldID = newFovIdToOldFovId[volObjs[i].FieldID];

        if (!Fov.VolumeObjects.ContainsKey(volObjs[i].MaskID))
          Fov.VolumeObjects[volObjs[i].MaskID] = new List<VolumeObject>();

        Fov.VolumeObjects[volObjs[i].MaskID].Add(volObjs[i]);
      }
    }

    /// <summary>
    /// Loads the feature's measurement annotations.
    /// </summary>
    protected virtual void LoadMeasurementAnnotations() {
      // The annotation list is passed on without a null check here, unlike LoadAnnotations below.
      try {
        var anns = ReadMeasurementAnnotationsOrThrow();

        // add annotations to FOV
        Fov.AddMeasurementAnnotations(anns);
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to load measurement annotation objects - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to load measurement annotation objects", ex);
        }
      }
    }
    /// <summary>
    /// Loads the feature's annotation regions from the file, if available.
    /// </summary>
    protected virtual void LoadAnnotations() {
      // A null result means no annotations and returns before touching the field.
      try {
        var anns = ReadAnnotationsOrThrow();
        if (anns == null) return;

        // add annotations to FOV
        Fov.AddAnnotations(anns);
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to load annotation objects - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to load annotation objects", ex);
        }
      }
    }

    protected virtual List<IAnnotationRegion> ReadAnnotationsOrThrow() { return null; }
    protected virtual List<IMeasurementAnnotationRegion> ReadMeasurementAnnotationsOrThrow() { return null; }

    /// <summary>
    /// Subsets holds the raw read result until ConnectSubsetsOrThrow replaces it; if either step
    /// throws, whatever was assigned stays.
    /// </summary>
    protected virtual void LoadSubsets() {
      try {
        this.Subsets = ReadSubsetsOrThrow();
        ConnectSubsetsOrThrow();
      } catch (Exception ex) {
        if (ex is DravoNiaException) {
          Msg.Note("Unable to load subsets - " + ex.Message);
        } else {
          Msg.NoteWithData("Unable to load subsets.", ex);
        }
      }
    }

    protected virtual void ConnectSubsetsOrThrow() {
      // Null or empty subsets leave the field's labels untouched.
      if (ArrayUtil.IsNullOrEmpty(Subsets)) return;

      // Each object is keyed both by its idmap entry and by its OriginalID, so subset members
      // saved under either id resolve.
      var idToFeat = new Dictionary<Guid, Feature>();
      foreach (Feature o in Fov.Objects) {
        idToFeat[this.idmap[o.ID]] = o;
        idToFeat[o.OriginalID] = o;
      }

      var ddm = DataManager.Instance;
      var subsets = (Subset[])Manager.GetObjects(typeof(Subset));
      var newSubsets = new List<Subset>();
      int colori = 0;
      // Result subsets are merged into an equivalent subset already held by the manager; only
      // subsets with no match are kept and marked Labeled~. Other label types go to the decision
      // label manager instead.
      foreach (var ss in Subsets) {
        ss.Connect(idToFeat);
        var labelType = ss.Tags["LabelType"] as string ?? "Result";
        ObjectLabelManager labelManager = null;
        if (labelType == "Result") {
          // add label manager if not exists for this label type
          Subset equiv = null;
          foreach (var subset in subsets)
            if (ss.EquivalentTo(subset)) { equiv = subset; break; }
          if (equiv != null) {
            // combine objects in subsets
            equiv.Objects.UnionWith(ss.Objects);
          } else {
            // can promote these right away (for a new key)
            newSubsets.Add(ss);
            ss.Tags["Labeled~"] = true;
          }
          labelManager = ddm == null ? null : ddm.GetLabelManager(Fov);
        } else {
          labelManager = ddm == null ? null : ddm.GetDecisionLabelManager(Fov);
        }
        // A stored LabelColor wins; otherwise the next palette color is used, and colori advances
        // only in that case.
        if (labelManager != null) {
          // assign objects their belonging classification
          var c = ss.Tags.Contains("LabelColor") ?
            (Color)ss.Tags["LabelColor"] :
            DataManager.GetLabelColor(colori++);
          var label = ddm.AcquireLabel(ss.Name, c);
          foreach (var feature in ss.Objects)
            labelManager.Assign(feature, label);
        }
      }

      // After connection only the new Result subsets remain in Subsets; merged and non-Result
      // subsets are dropped from it.
      this.Subsets = newSubsets.ToArray();
    }

    /// <summary>
    /// Hook for subclasses; null here means no subsets.
    /// </summary>
    protected virtual Subset[] ReadSubsetsOrThrow() { return null; }
  }
}

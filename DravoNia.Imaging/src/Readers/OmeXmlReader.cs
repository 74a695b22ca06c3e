/*
 * Parses OME XML metadata into per-channel tables of TIFF plane numbers and into layer metadata,
 * builds image readers from older OME XML layouts, writes grey and colour display levels back as
 * XML, and splits base64 pixel data out into raw files. LoadTiffData parses the whole document,
 * resets the layer lists on a shared ImageMetaData and lets LoadTiffDataFromImage append each
 * Image's channels, so counts and dimensions accumulate over images. LoadObsolete turns BinaryFile
 * or external references into a reader. ExtractBinData streams the document and hands each Image
 * to ExtractBinDataFromImage, which writes raw files and emits BinaryFile references in place of
 * BinData. Shared helpers map pixel type names to sizes and check that generated paths stay under
 * the output folder.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Drawing;

using DravoNia.Utility;

namespace DravoNia.Imaging.Readers
{
  /// <summary>
  /// Reader of OpenMicroscopyEnvironment XML.
  /// </summary>
  public class OmeXmlReader
  {
    protected static LogMessenger Msg = new LogMessenger("OmeXmlReader");

    /// <summary>
    /// Outside code cannot create instances; the static members serve as entry points.
    /// </summary>
    private OmeXmlReader()
    {
    }

    #region LoadTiffData

    /// <summary>
    /// Load list of tiff data SIFs from XML string.
    /// </summary>
    /// <param name="xml"></param>
    /// <param name="info"></param>
    /// <returns>List of image tile stack info</returns>
    public static int[][,] LoadTiffData(string xml, ImageMetaData info)
    {
      // Returns one int[depth,time] table per channel, gathered over every Image element in order.
      // Each cell holds the IFD number of that plane, or -1 when no TiffData names it. When no
      // table is produced, info.Channels is restored and the layer lists are set to null before
      // null is returned.
      XmlDocument doc = new XmlDocument();
      // With no resolver, external DTDs and entities are not fetched while parsing.
      doc.XmlResolver = null;

      try
      {
        doc.LoadXml(xml);
      }
      catch (Exception)
      {
        // On a first parse failure, every character rejected by XmlConvert.IsXmlChar is replaced
        // by '_' and parsing is retried once; a second failure propagates to the caller.
        xml = StringUtil.Escape(xml,XmlConvert.IsXmlChar,'_');
        doc.LoadXml(xml);
      }

      XmlNode omeNode = doc["OME"];
      if (omeNode == null)
      {
        throw new ApplicationException("Expecting OME element, not " + doc.FirstChild.Name + ".");
      }

      int channels = info.Channels;
      // Channels is zeroed because each image adds its own channel count through SetDims; the
      // saved value is only needed if nothing is loaded.
      info.Channels = 0;

      info.LayerTypes = new List<int>();
      info.LayerNames = new List<string>();
      info.LayerPrecisions = new List<int>();
      info.LayerDims = new List<int[]>();

      List<int[,]> stacks = new List<int[,]>();

      foreach (XmlNode imageNode in omeNode.ChildNodes)
      {
        if (imageNode.Name == "Image")
        {
          List<int[,]> imageStacks = LoadTiffDataFromImage(imageNode, info);
          if (imageStacks != null)
          {
            stacks.AddRange(imageStacks);
          }
        }
      }

      if(stacks.Count==0)
      {
        info.Channels = channels;

        info.LayerTypes = null;
        info.LayerNames = null;
        info.LayerPrecisions = null;
        info.LayerDims = null;

        return null;
      }

      // Precision is set to -1 once any stacks were found, overriding the per-image value;
      // per-layer bit depths remain in LayerPrecisions.
      info.Precision = -1;

      return stacks.ToArray();
    }

    /// <summary>
    /// Appends one plane table per channel of the chosen Pixels element and records the matching
    /// layer type, precision, dims, name, physical scales and grey levels on info. Returns null
    /// when the Image has no Pixels child. The initial values (512x512, one plane, XYZTC) apply to
    /// any attribute that is not read.
    /// </summary>
    protected static List<int[,]> LoadTiffDataFromImage(XmlNode image, ImageMetaData info)
    {
      // assume pixel data is regular, e.g. SizeX = number of columns
      int type = 0;
      int channelCount = 0;
      int bpp = 8;
      int width = 512;
      int height = 512;
      int depth = 1;
      int time = 1;
      string dimOrder = "XYZTC";
      // layer -> name map
      Dictionary<string, Dictionary<int, string>> channelNames = new Dictionary<string, Dictionary<int, string>>();
      List<int[,]> array = new List<int[,]>();
      int channelBlack = -1;
      int channelWhite = -1;
      bool channelOn = false;
      double px = double.NaN;
      double py = double.NaN;
      double pz = double.NaN;
      double pt = double.NaN;

      string value = null;
      // An Image name ending in "(MASKS)", in any letter case, makes its layers type 1; such
      // layers do not add to info.Channels and ignore grey display levels.
      if (XmlUtil.TryGet(image,"Name",ref value) && value.ToUpper().EndsWith("(MASKS)"))
      {
        // Considering limit images from Nd2 files sharing the OmeXml with "Name" attribute in a format like "[Name of Nd2 File] - [Name of Image] (Masks)"
        // layer type of masks
        type = 1;
      }

      string defaultPixels;
      defaultPixels = (XmlUtil.TryGet(image,"DefaultPixels",ref value)) ? value : null;
      XmlNode pixelsNode = null;
      XmlNode grayChannel = null;
      foreach (XmlNode node in image.ChildNodes)
      {
        if (node.Name == "Pixels")
        {
          // The first Pixels child is taken, unless a later one has an ID equal to DefaultPixels,
          // which then replaces it.
          if(pixelsNode==null || defaultPixels!=null && XmlUtil.TryGet(node,"ID",ref value) && value==defaultPixels)
          {
            pixelsNode = node;
          }
        }
        else if (node.Name == "ChannelInfo")
        {
          string name = null;
          // The channel name comes from Name, else Fluor, else EmWave; if none is read it stays
          // null and is rejected by IsValidName.
          if (XmlUtil.TryGet(node, "Name", ref name) ||
            XmlUtil.TryGet(node, "Fluor", ref name) ||
            XmlUtil.TryGet(node, "EmWave", ref name))
          {
            name = name.Trim();
          }
          if (!IsValidName(name))
          {
            name = null;
          }

          ColorDomain domain = ColorDomain.Unknown;
          string colorModel = "";
          XmlUtil.TryGet(node, "PhotometricInterpretation", ref colorModel);
          // An unrecognised PhotometricInterpretation leaves domain Unknown, so no component
          // symbols are derived from it further down.
          if (colorModel != "")
          {
            domain = ImageUtil.ParseColorDomain(colorModel);
            if (domain == ColorDomain.Unknown)
            {
              colorModel = "";
            }
            else
            {
              colorModel = ImageUtil.TrimColorDomainString(colorModel);
            }
          }

          string refID = "NULL";
          int refIndex = 0;
          List<string> refIDs = new List<string>();
          List<int> refIndices = new List<int>();
          List<string> channelColorDomains = null;

          foreach (XmlNode component in node.ChildNodes)
          {
            if (component.Name == "ChannelComponent")
            {
              // Components are keyed by their Pixels reference, falling back to DefaultPixels and
              // then to the literal "NULL", so names can later be looked up for one Pixels
              // element.
              refID = XmlUtil.TryGet(component, "Pixels", ref value) ? value : (defaultPixels ?? "NULL");
              refIDs.Add(refID);
              if (!channelNames.ContainsKey(refID))
              {
                channelNames[refID] = new Dictionary<int, string>();
              }

              XmlUtil.TryParse(component, "Index", ref refIndex);
              refIndices.Add(refIndex);
              // Advancing refIndex gives a following component whose Index is not read the next
              // number, e.g. a component with Index 0 followed by an unnumbered one yields 0 and
              // 1.
              refIndex++;

              if (XmlUtil.TryGet(component, "ColorDomain", ref value) && value != "")
              {
                // The list is created lazily on the first explicit ColorDomain and padded with
                // nulls for earlier components, so its positions stay aligned with refIndices;
                // later components without a domain add null.
                if (channelColorDomains == null)
                {
                  channelColorDomains = new List<string>();
                  for(int i=0;i<refIndices.Count-1;i++)
                  {
                    channelColorDomains.Add(null);
                  }
                }
                channelColorDomains.Add(value.Trim());
              }
              else if (channelColorDomains != null)
              {
                channelColorDomains.Add(null);
              }
            }
          }

          // Without explicit component domains, a known non-grey domain supplies one symbol per
          // component, but only when the symbol count equals the component count.
          if (channelColorDomains == null && refIndices.Count > 0 && domain != ColorDomain.Unknown && domain != ColorDomain.Grayscale)
          {
            channelColorDomains = new List<string>(ImageUtil.GetComponentSymbols(domain));
            if (refIndices.Count != channelColorDomains.Count)
            {
              // If there are more channel components than symbols, we don't know setting.
              // colorModel is not trusted and always null
              channelColorDomains = null;
            }
            else if (domain == ColorDomain.RGB && name == null)
            {
              // Sometimes e.g. BioFormats reports bad model name "CMYK" for RGB images.
              // If bad name is omitted, use primary names instead of symbols.
              channelColorDomains = new List<string>(ImageUtil.GetComponentPrimaries(domain));
            }
          }

          if (refIndices.Count == 1)
          {
            // A single component is named by the channel name, else by its colour symbol; with
            // neither it gets no name.
            refIndex = refIndices[0];
            refID = refIDs[0];
            if (name != null)
            {
              channelNames[refID][refIndex] = name;
            }
            else if (channelColorDomains != null)
            {
              channelNames[refID][refIndex] = channelColorDomains[0];
            }
          }
          else
          {
            // With several components, names combine the channel name and symbol, e.g. "DAPI R"; a
            // missing symbol falls back to the index text, and with no domains at all a named
            // channel gives "GFP 1", "GFP 2" and so on.
            for(int i=0;i<refIndices.Count;i++)
            {
            
              refIndex = refIndices[i];
              refID = refIDs[i];

              if (channelColorDomains != null)
              {
                if(name != null && channelColorDomains[i]!=null)
                {
                  channelNames[refID][refIndex] = name + " " + channelColorDomains[i];
                }
                else
                {
                  channelNames[refID][refIndex] = channelColorDomains[i] ?? refIndex.ToString();
                }
              }
              else if (name != null)
              {
                channelNames[refID][refIndex] = name + " " + (i+1);
              }
            }
          }
        }
        else if (node.Name == "DisplayOptions")
        {
          // Grey levels are collected only for non-mask images; both levels must later be other
          // than -1 to take effect.
          if (type == 0)
          {
            grayChannel = node["GreyChannel"];
            if (grayChannel != null)
            {
              XmlUtil.TryParse(grayChannel, "BlackLevel", ref channelBlack);
              XmlUtil.TryParse(grayChannel, "WhiteLevel", ref channelWhite);
              XmlUtil.TryParse(grayChannel, "isOn", ref channelOn);
            }
          }
        }
      }

      if (pixelsNode == null)
      {
        return null;
      }

      if (defaultPixels == null)
      {
        // This ID, or "NULL", is the key used to look up channel names below.
        defaultPixels = (XmlUtil.TryGet(pixelsNode, "ID", ref value)) ? value : "NULL";
      }
      bpp = GetBitsPerPixel(pixelsNode);
      XmlUtil.TryParse(pixelsNode, "SizeX", ref width);
      XmlUtil.TryParse(pixelsNode, "SizeY", ref height);
      XmlUtil.TryParse(pixelsNode, "SizeZ", ref depth);
      XmlUtil.TryParse(pixelsNode, "SizeT", ref time);
      XmlUtil.TryParse(pixelsNode, "SizeC", ref channelCount);
      // attribute might be absent (file should not be considered a good OME-XML in that case)
      if (pixelsNode.Attributes["DimensionOrder"] != null)
      {
        dimOrder = pixelsNode.Attributes["DimensionOrder"].Value;
      }
      XmlUtil.TryParse(pixelsNode, "PhysicalSizeX", ref px);
      XmlUtil.TryParse(pixelsNode, "PhysicalSizeY", ref py);
      XmlUtil.TryParse(pixelsNode, "PhysicalSizeZ", ref pz);
      XmlUtil.TryParse(pixelsNode, "TimeIncrement", ref pt);

      // Create channel (sub-image) placeholders
      for (int channel = 0;channel < channelCount;channel++)
      {
        // Each channel's table starts with every z,t cell at -1, marking planes that no TiffData
        // refers to.
        int[,] layer = new int[depth,time];
        for (int z = 0;z < depth;z++)
        {
          for (int t = 0;t < time;t++)
          {
            layer[z,t] = -1;
          }
        }
        array.Add(layer);
      }

      // Load image names from binary file or directory
      XmlNodeList tiffDatas = pixelsNode.ChildNodes;

      // Sizes are rearranged into the order named by DimensionOrder, so plane runs that span z, t
      // and c walk the planes in file order.
      int[] order = FsImageReader.GetOrderMapping(dimOrder);
      int[] dims = ArrayUtil.Reorder(new int[] {depth,time,channelCount},order);
      int z0;
      int t0;
      int c0;
      int len;
      foreach (XmlNode tiffData in tiffDatas)
      {
        if (!tiffData.Name.EndsWith("TiffData"))
        {
          continue;
        }

        z0 = 0;
        t0 = 0;
        c0 = 0;
        int ifd = 0;
        // Without IFD or NumPlanes, a TiffData covers all depth*time*channelCount planes starting
        // at its First coordinates.
        len = depth*time*channelCount;

        XmlUtil.TryParse(tiffData,"FirstZ",ref z0);
        XmlUtil.TryParse(tiffData,"FirstT",ref t0);
        XmlUtil.TryParse(tiffData,"FirstC",ref c0);
        // A TiffData with an IFD attribute defaults to a single plane; NumPlanes overrides that,
        // e.g. IFD=4 with NumPlanes=3 fills three consecutive planes with 4, 5 and 6.
        if(XmlUtil.TryParse(tiffData,"IFD",ref ifd))
        {
          len = 1;
        }
        XmlUtil.TryParse(tiffData,"NumPlanes",ref len);

        if(len==1)
        {
          // A single plane is stored directly at its channel and z,t position.
          array[c0][z0,t0] = ifd;
        }
        else 
        {
          // The start coordinates are converted to a linear index in the reordered dimensions;
          // each yielded position is mapped back through order to z, t and c.
          int index = ArrayUtil.CoordinatesToIndex(ArrayUtil.Reorder(new int[] {z0,t0,c0},order),dims);
          foreach(int[] pos in ArrayUtil.GetCoordinatesSeq(dims,index,len))
          {
            z0 = pos[order[0]];
            t0 = pos[order[1]];
            c0 = pos[order[2]];
            
            array[c0][z0,t0] = ifd++;
          }
        }
      }

      if(info!=null)
      {
        // The layer lists grow in step, so entry k in each list describes the same layer; SetDims
        // then keeps the largest extents seen so far and adds channels only for non-mask images.
        for (int channel = 0;channel < channelCount;channel++)
        {
          info.LayerTypes.Add(type);
          info.LayerPrecisions.Add(bpp);
          info.LayerDims.Add(new int[] {width,height,depth,time});

          // Names are taken from the components keyed by defaultPixels at the same channel index;
          // any other channel gets a null name.
          if (channelNames.ContainsKey(defaultPixels) && channelNames[defaultPixels].ContainsKey(channel))
          {
            info.LayerNames.Add(channelNames[defaultPixels][channel]);
          }
          else
          {
            info.LayerNames.Add(null);
          }
        }

        // metadata info is assumed to be consistent over all stacks
        info.Precision = bpp;
        // new stacks are simple extension of existing stacks
        info.SetDims(Math.Max(width,info.Width),
          Math.Max(height,info.Height),
          Math.Max(depth,info.Depth),
          Math.Max(time,info.Span),
          type==0 ? (info.Channels+channelCount) : (info.Channels));

        if (channelBlack != -1 && channelWhite != -1)
        {
          int[][] displayOptions = new int[channelCount][];
          for (int i = 0;i < displayOptions.Length;i++)
          {
            // Every channel gets the same four values: black level, 0, white level, 255.
            displayOptions[i] = new int[] {channelBlack,0,channelWhite,255};
          }

          if (info.DisplayOptions == null)
          {
            // A first image creates the display mix; later images extend it, so entries line up
            // with the appended channels.
            info.DisplayOptions = new DisplayMix(displayOptions);
          }
          else
          {
            info.DisplayOptions.ExtendWith(displayOptions);
          }
        }

        info.Xum = px;
        info.Yum = py;
        info.Zum = pz;
        // TimeIncrement is multiplied by 1000 into Tms; an unread value stays NaN, and so do the
        // scales.
        info.Tms = 1000 * pt;
      }

      return array;
    }

    #endregion
    #region misc

    /// <summary>
    /// Returns Guid from LSID, assuming the LSID comes from the known source authority.
    /// </summary>
    /// <param name="lsid"></param>
    /// <returns></returns>
    public static Guid GetId(string lsid)
    {
      // The last 36 characters, the length of a hyphenated Guid text, are parsed only for LSIDs
      // containing the expected authority; any parse failure or other authority gives Guid.Empty.
      if (lsid.Contains("lsid-authority.example"))
      {
        try
        {
          return new Guid(lsid.Slice(-36));
        }
        catch
        {
        }
      }
      return Guid.Empty;
    }

    #endregion //misc

    #region Converters

    /// <summary>
    /// Writes one line each for the red, green, blue and grey channels between DisplayOptions tags,
    /// using the channel's override index or mix weights to choose the input curve.
    /// </summary>
    public virtual string WriteDisplayOptions(DisplayMix mix, string indent)
    {
      StringBuilder sb = new StringBuilder(indent + "<DisplayOptions>\n");
      sb.Append(indent).Append(WriteDisplayOptionsChannel("Red",mix.RedOverride,mix.RedMix,mix.InputCurves));
      sb.Append(indent).Append(WriteDisplayOptionsChannel("Green",mix.GreenOverride,mix.GreenMix,mix.InputCurves));
      sb.Append(indent).Append(WriteDisplayOptionsChannel("Blue",mix.BlueOverride,mix.BlueMix,mix.InputCurves));
      sb.Append(indent).Append(WriteDisplayOptionsChannel("Grey",mix.GrayOverride,mix.GrayMix,mix.InputCurves));
      sb.Append(indent + "</DisplayOptions>\n");
      return sb.ToString();
    }

    /// <summary>
    /// With an override index i above -1 and more than one curve, low and high come from that
    /// curve's first and second-to-last entries; e.g. {10,0,200,255} gives 10 and 200, matching the
    /// layout the readers build.
    /// </summary>
    private static string WriteDisplayOptionsChannel(string channel,int i,float[] mix,int[][] curves)
    {
      int low = 0;
      int high = 255;
      if (i>-1 && curves!=null && curves.Length>1)
      {
        low = curves[i][0];
        high = curves[i][curves[i].Length-2];
      }
      else if(mix!=null)
      {
        // Without a usable override, i is reused to find the first channel with a positive mix
        // weight, and that channel's curve gives the levels when it has more than one entry.
        for(i = 0;i < mix.Length;i++)
        {
          if(mix[i]>0)
          {
            if(curves==null || curves[i]==null || curves[i].Length<=1)
            {
              break;
            }
            low = curves[i][0];
            high = curves[i][curves[i].Length-2];
            break;
          }
        }
      }

      // An empty string is returned only when i stays -1, which happens when there is no mix to
      // scan.
      if(i>-1)
      {
        return String.Format("\t<{0}Channel ChannelNumber=\"{1}\" BlackLevel=\"{2}\" WhiteLevel=\"{3}\" />\n",channel,i,low,high);
      }

      return "";
    }

    /// <summary>
    /// Loads an XML-based raster image file. Legacy format is geared towards "bin:file" with
    /// filename:offset extension and data layer as fragment sharing the same Image ID in the file list.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static ImageReader LoadObsolete(string path)
    {
      // Builds a reader from one Image: either a single file or directory named by Bin:External,
      // or the BinaryFile entries of its Pixels element. Name, ID and grey levels from the XML are
      // then applied to the reader's info.
      ImageReader reader = null;

      Guid guid = Guid.Empty;
      string name = string.Empty;

      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(path);

      XmlNode ome = doc["OME"];
      XmlNode node = null;
      if (ome==null)
      {
        throw new ApplicationException("Expecting OME element, not "+doc.FirstChild.Name+".");
      }
      ome = ome["Image"];
      if (ome.Attributes["Name"]!=null)
      {
        name = ome.Attributes["Name"].Value;
      }
      if (ome.Attributes["ID"]!=null)
      {
        guid = OmeXmlReader.GetId(ome.Attributes["ID"].Value);
      }

      int black = -1;
      int white = -1;
      node = ome["DisplayOptions"];
      if (node!=null)
      {
        node = node["GreyChannel"];
      }
      // The grey levels stay -1 unless both are read, and are applied only in that case.
      XmlUtil.TryParse(node,"BlackLevel",ref black);
      XmlUtil.TryParse(node,"WhiteLevel",ref white);

      ome = ome["Pixels"];
      if (ome==null)
      {
        throw new Exception("Missing Pixels.");
      }

      string[] names = null;
      node = ome["Bin:External"];
      if (node!=null)
      {
        path = FileUtil.UrlToPath((node.Attributes["href"].Value));
        // An empty path from UrlToPath means the href does not point to a local file.
        if (path==String.Empty)
        {
          throw new ApplicationException("Image file is not local ("+node.Attributes["href"].Value+")");
        }
        // A file is loaded directly; a directory supplies every file it contains to the
        // dimension-based reader below. A path that is neither leaves both unset and ends in the
        // final exception.
        if (File.Exists(path))
        {
          reader = ImagingUtility.Load(path);
        }
        else if (Directory.Exists(path))
        {
          names = Directory.GetFiles(path);
        }
      }
      else
      {
        ArrayList list = new ArrayList();
        path = FileUtil.GetParentDirectory(path);
        string fileName;
        foreach (XmlNode p in ome.ChildNodes)
        {
          if (p.Name.EndsWith("BinData"))
          {
            throw new NotSupportedException("BinData not supported.");
          }
          if(p.Name.EndsWith("BinaryFile"))
          {
            fileName = p.Attributes["FileName"].Value;
            if (fileName.IndexOf(':')!=-1)
            {
              // Assume filenames with external protocol handler identifiers are intended by the author
              // as an absolute path, like an absolute URL (e.g. "http://site/path/file") where part of
              // the "URL" is an "external protocol handler identifier" (e.g. "http" in the example)
              list.Add(fileName);
            }
            else
            {
              // Assume ome.xml is located under the same parent directory as those "BinaryFile" image files.
              list.Add(Path.Combine(path,fileName));
            }
          }
        }
        // Relative BinaryFile names are resolved against the directory holding the XML file.
        names = (string[])list.ToArray(typeof(string));
      }
      if (names!=null)
      {
        // Sometimes OME-XML files don't follow OME-TIFF convention
        // which is based on XYZTC ordering with TW fixed param. 
        // Here, a directory set should be parsed into the widest variety of dimensions
        // as a suggested overall properties of a image datacube

        string dimOrder = "XYZTC";
        int width = 1;
        int height = 1;
        int depth = 1;
        int time = 1;
        int channels = 1;
        int bpp = 8;

        if (ome.Attributes["DimensionOrder"]!=null)
        {
          dimOrder = ome.Attributes["DimensionOrder"].Value;
        }

        bpp = OmeXmlReader.GetBitsPerPixel(ome);
        XmlUtil.TryParse(ome,"SizeX",ref width);
        XmlUtil.TryParse(ome,"SizeY",ref height);
        XmlUtil.TryParse(ome,"SizeZ",ref depth);
        XmlUtil.TryParse(ome,"SizeT",ref time);
        XmlUtil.TryParse(ome,"SizeC",ref channels);

        try
        {
          // The file list is first read with the Pixels sizes and order; an ApplicationException
          // here falls back to sorting the files by their own names.
          reader = new FsImageReader(names,dimOrder,depth,time,channels,width,height,bpp);
        }
        catch(ApplicationException e)
        {
          // At least one file couldn't be opened or properties are different
          // between files.

          FsImageReader[] readers = null;
          try
          {
            readers = FsImageReader.ParseAndSort(false,ref names);
          }
          catch(Exception e2)
          {
            Msg.DebugWithData("Not XYZTW convention file list:",e2);
          }

          if (readers==null || readers.Length < 1)
          {
            // The original exception is kept as the inner exception when sorting also yields no
            // reader.
            throw new ApplicationException("Unable to sort out BinaryFile elements.",e);
          }
          else
          {
            reader = readers[0];
          }
        }
      }

      if(reader==null)
      {
        throw new ApplicationException("Not sure what to do with "+path);
      }

      if (guid!=Guid.Empty)
      {
        reader.Info.ID = guid;
      }
      if (name!="")
      {
        reader.Info.Name = name;
      }

      // Grey levels are copied to every channel of the loaded reader, replacing any display
      // options it had.
      if (black!=-1 && white!=-1)
      {
        int[][] displayOptions = new int[reader.Info.Channels][];
        for (int i = 0;i < displayOptions.Length;i++)
        {
          displayOptions[i] = new int[] {black,0,white,255};
        }
        reader.Info.DisplayOptions = new DisplayMix(displayOptions);
      }

      return reader;
    }

    #endregion

    #region helpers

    /// <summary>
    /// Extracts all byte arrays referred to by the base64 BinData elements in the specified XML file and writes each sequence into its own file within the specified OutputFolder.
    /// </summary>
    /// <param name="inputPath"></param>
    /// <param name="outputPath"></param>
    public static void ExtractBinData(string inputPath, string outputPath)
    {
      // Copies the XML to outputPath node by node, turning each Image's base64 BinData into raw
      // files beside the output. An XmlException ends copying and is only logged, so output and
      // files written so far remain.
      XmlReaderSettings settings = new XmlReaderSettings();
      // Fragment conformance lets the reader accept input without a single document element.
      settings.ConformanceLevel = ConformanceLevel.Fragment;
      settings.IgnoreWhitespace = true;
      settings.IgnoreComments = true;
      settings.XmlResolver = null;

      try
      {
        using (XmlReader reader = XmlReader.Create(inputPath,settings))
        {
          using (XmlTextWriter writer = new XmlTextWriter(outputPath,Encoding.UTF8))
          {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';

            int imageCount = 0;
            string bfxsd = null;

            reader.Read();
            while (!reader.EOF)
            {
              if (reader.IsStartElement("OME"))
              {
                writer.WriteStartElement("OME");
                writer.WriteAttributes(reader,false);
                // This value is used as the namespace of the BinaryFile elements written for each
                // image.
                bfxsd = XmlUtil.GetAttributeValueWith(reader,"BinaryFile");
                reader.Read();
              }
              else if (reader.IsStartElement("Image"))
              {
                // ExtractBinDataFromImage consumes the Image element itself, so this loop does not
                // advance the reader here.
                ExtractBinDataFromImage(inputPath,outputPath,reader,writer,ref imageCount,bfxsd);
              }
              else
              {
                // WriteNode copies the current node and moves the reader past it.
                writer.WriteNode(reader,false);
              }
            }
          }
        }
      }
      catch (XmlException e)
      {
        // OMEXML file saved by the NIS lab computer stops with 0x00 Exception at the end of each OmeXML file.
        Msg.Note(e);
        // A NUL character in the input adds a note that the file may have been cut short.
        if (e.Message.Contains("hexadecimal value 0x00"))
        {
          Msg.Note("The input file could be incomplete.");
        }
      }
    }

    /// <summary>
    /// Positions the reader at the start element "Image">"Pixels" elements and extract
    /// all byte arrays referred to by the base64 BinData elements within those elements.
    /// </summary>
    /// <param name="inputPath"></param>
    /// <param name="outputPath"></param>
    /// <param name="reader"></param>
    /// <param name="writer"></param>
    /// <param name="imageCount"></param>
    /// <param name="bfxsd"></param>
    protected static void ExtractBinDataFromImage(string inputPath, string outputPath, XmlReader reader, XmlWriter writer, ref int imageCount, string bfxsd)
    {
      // Raw files go under a folder named after the Image, or after the input file's base name
      // when the Image name is unusable or would leave the output folder. ChannelInfo names choose
      // per-channel subfolders; otherwise "c" plus the channel number is used.
      imageCount++;
      // Files are placed beside the output XML, in its parent folder, which gets a trailing
      // separator for the prefix checks below.
      outputPath = FileUtil.GetParentDirectory(outputPath);
      string de = outputPath;
      if (!de.EndsWith("" + Path.DirectorySeparatorChar))
      {
        outputPath = outputPath + Path.DirectorySeparatorChar;
      }

      // make directory name from image name, if there is one
      string directory;
      string name = (reader.GetAttribute("Name") ?? "").Trim();
      if (!IsValidName(name) || !IsWithinFolder(outputPath,Path.Combine(outputPath,name)))
      {
        name = FileUtil.GetBaseName(inputPath);
      }
      directory = Path.Combine(outputPath,name)+Path.DirectorySeparatorChar;

      writer.WriteStartElement(reader.Name);
      // The Image element is written with its Name attribute set to the folder name actually used.
      XmlUtil.WriteAttributesWith(reader,writer,"Name",name);
      reader.Read();

      Dictionary<string, string> map = new Dictionary<string, string>();
      while (!reader.EOF)
      {
        if (reader.Name == "Image")
        {
          writer.WriteNode(reader,false);
          break;
        }
        else if (reader.IsStartElement("ChannelInfo"))
        {
          // cache names for subtiles. map index into directories
          string channelName = (reader.GetAttribute("Name") ?? "").Trim();
          if (IsValidName(channelName))
          {
            writer.WriteStartElement("ChannelInfo");
            writer.WriteAttributes(reader,false);

            // Only the first component is inspected; its Index maps the channel name to a folder,
            // e.g. Index 1 with name "GFP" gives ".../image/GFP/".
            if (reader.ReadToDescendant("ChannelComponent"))
            {
              // order is important, indices really aren't.
              // but we don't really know what "index" is. assume the same as channel number
              int componentIndex = -1;
              XmlUtil.TryParse(reader,"Index",ref componentIndex);
              writer.WriteNode(reader,false);

              // The mapping is kept only when the reader is at the end of ChannelInfo after
              // copying, meaning the element had one component.
              if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ChannelInfo" && componentIndex != -1 &&
                IsWithinFolder(directory,Path.Combine(directory,channelName)))
              {
                map[componentIndex.ToString()] = Path.Combine(directory,channelName)+Path.DirectorySeparatorChar;
              }
            }
          }
        }
        else if (reader.Name == "Pixels")
        {
          string dimOrder = reader.GetAttribute("DimensionOrder") ?? "XYZTC";
          int width = 0;
          int height = 0;
          int depth = 1;
          int time = 1;
          int channelCount = 1;

          XmlUtil.TryParse(reader,"SizeX",ref width);
          XmlUtil.TryParse(reader,"SizeY",ref height);
          XmlUtil.TryParse(reader,"SizeZ",ref depth);
          XmlUtil.TryParse(reader,"SizeT",ref time);
          XmlUtil.TryParse(reader,"SizeC",ref channelCount);
          int bytesPerPixel = GetBytesPerPixel(reader);

          writer.WriteStartElement("Pixels");
          writer.WriteAttributes(reader,false);

          // assume that bin data are arranged in the XYZTC order
          reader.Read();

          // File names are built in XYZTC order with z fastest, e.g. image "cells", c=1, t=2, z=3
          // gives "cells_c1_t002_z03".
          string[] names = new string[depth*time*channelCount];
          int index = 0;
          for (int c = 0;c < channelCount;c++)
          {
            for (int t = 0;t < time;t++)
            {
              for (int z = 0;z < depth;z++)
              {
                names[index++] = String.Format("{0}_c{1:0}_t{2:000}_z{3:00}",name,c,t,z);
              }
            }
            string key = c.ToString();
            if (!map.ContainsKey(key))
            {
              // Channels without a mapped name get a "c" folder, e.g. "c0"; every channel folder
              // is created before any data is written.
              map[key] = Path.Combine(directory,"c"+key)+Path.DirectorySeparatorChar;
            }
            // make sure subtile directory exists
            if (!Directory.Exists(map[key]))
            {
              Directory.CreateDirectory(map[key]);
            }
          }

          // reorder leads to correct matches of the byte sequence and file names
          names = FsImageReader.Reorder(names,"XYZTC",dimOrder,depth,time,channelCount);

          index = 0;
          // Each plane buffer holds width*height*bytesPerPixel bytes, e.g. 512*512 UINT16 is
          // 524288; the buffer is reused for every plane.
          int len = width*height*bytesPerPixel;
          byte[] data = new byte[len];
          do
          {
            if (reader.Name.EndsWith("BinData"))
            {
              reader.Read();
              if (reader.NodeType != XmlNodeType.Text)
              {
                throw new Exception("Missing data.");
              }

              // At most len bytes are decoded and written; the Size attribute written below
              // records len.
              int written = reader.ReadContentAsBase64(data,0,len);

              // The channel number is the text after the last "_c" up to the next '_', e.g.
              // "cells_c1_t002_z03" gives "1", which selects that channel's folder.
              string key = names[index].Substring(names[index].LastIndexOf("_c")+2).Split('_')[0];
              key = map[key];
              directory = Path.Combine(key,names[index])+".raw";
              // Each raw file path is checked to stay under the output folder before anything is
              // written.
              if (!IsWithinFolder(outputPath,directory))
              {
                throw new ApplicationException("Image data file is outside of the output folder: "+directory);
              }
              FileUtil.Write(directory,data,0,written);
              writer.WriteStartElement("BinaryFile",bfxsd);
              // FileName is written relative to the output folder, so the new XML and its raw
              // files can move together.
              writer.WriteAttributeString("FileName",directory.Substring(outputPath.Length));
              writer.WriteAttributeString("Size",len.ToString());
              writer.WriteEndElement();

              // make sure the reader is advanced on the correct pace (content -> element)
              reader.Read();

              index++;

              if ((names.Length - index) % 20 != 0)
              {
                continue;
              }
            }
            else
            {
              writer.WriteNode(reader,false);
            }
          } while (reader.Name != "Pixels");
        }

        writer.WriteNode(reader,false);
      }      
    }

    /// <summary>
    /// Returns true if name is not completely blank and not (silly but commonly required) Unnamed.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    protected static bool IsValidName(string name)
    {
      // Callers trim before calling, so the upper-cased check only has to reject null, empty and
      // placeholder names such as "No Name" or "Name not specified".
      if (String.IsNullOrEmpty(name))
      {
        return false;
      }
      name = name.ToUpper();
      return !name.Contains("NO NAME") && !name.Contains("NAME NOT SPECIFIED");
    }

    /// <summary>
    /// Both paths are made absolute and root gets a trailing separator, so "/out/a" does not accept
    /// "/out/ab/x"; the comparison ignores letter case.
    /// </summary>
    private static bool IsWithinFolder(string folder, string path)
    {
      string root = Path.GetFullPath(folder);
      if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        root += Path.DirectorySeparatorChar;
      }
      return Path.GetFullPath(path).StartsWith(root,StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the pixel type from a streaming reader and maps it with the same table as the node
    /// overload.
    /// </summary>
    private static int GetBytesPerPixel(XmlReader reader)
    {
      string type = String.Empty;

      // Pixels element in OME-XML v2003 has attribute "Type" while v2008 and later has "PixelType"
      if (reader.GetAttribute("PixelType") != null)
      {
        type = reader.GetAttribute("PixelType");
      }
      else if (reader.GetAttribute("Type") != null)
      {
        type = reader.GetAttribute("Type");
      }

      return ParseBytesPerPixelValue(type);
    }

    /// <summary>
    /// Gets the bytes per pixel value from a node containing a PixelType (OME-XML v2008) or Type (OME-XML 2003) attribute (e.g. Pixels or Plane).
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private static int GetBytesPerPixel(XmlNode node)
    {
      // PixelType is preferred over Type; with neither, the empty value maps to 1 byte.
      string nodeValue = "";

      // Pixels element in OME-XML v2003 has attribute "Type" while v2008 and later has "PixelType"
      if (node.Attributes["PixelType"] != null)
      {
        nodeValue = node.Attributes["PixelType"].Value;
      }
      else if (node.Attributes["Type"] != null)
      {
        nodeValue = node.Attributes["Type"].Value;
      }

      return ParseBytesPerPixelValue(nodeValue);
    }

    /// <summary>
    /// E.g. "uint16" gives 2 bytes and so 16 bits.
    /// </summary>
    private static int GetBitsPerPixel(XmlNode node)
    {
      return (GetBytesPerPixel(node)*8);
    }

    /// <summary>
    /// Matching ignores case; 16-bit types give 2, 32-bit and float give 4, double gives 8, and any
    /// other or empty name gives 1.
    /// </summary>
    private static int ParseBytesPerPixelValue(string nodeValue)
    {
      int bpp = 1;

      switch (nodeValue.ToUpper())
      {
          case "INT16":
          case "UINT16":
            bpp = 2;
            break;

          case "INT32":
          case "UINT32":
          case "FLOAT":
            bpp = 4;
            break;

          case "DOUBLE":
            bpp = 8;
            break;
      }

      return bpp;
    }
    #endregion // helpers
  }
}

/*
 * Saves a Field (an imaging field of view) as a multi-page TIFF and loads it back. On write, the
 * channel and mask planes become TIFF pages, described by OME XML in the image description.
 * Field-level data such as tags, annotations, objects, measurements, subsets, channel statistics
 * and binary masks is stored as tag entries or as 4096-aligned blobs after the pages. A blob's tag
 * entry is reserved while the first page is written, and its offset is patched in once the blob
 * has been written. On load, FieldLoader finds each blob through GetSuperBlobStart and decodes it,
 * or falls back to the reader's embedded data for entries stored as a plain offset and count.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DravoNia;
using DravoNia.Imaging.Codecs.Embedded;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs{
	public static class DraremexTiff{
		//Tag numbers of the SVCell entries inside the private tag directory
		private const int CQResultTag = 256;
		private const int TimeStampsTag = 257;
		/// <summary>
		/// These numbers live in the private directory passed under LIMITSAMPLEVALUE, and both
		/// Write and FieldLoader cast them to TiffTag to look up the file positions reserved for
		/// their blobs.
		/// </summary>
		private const int MasksTag = 258;
		private const int ObjectIdsTag = 259;
		private const int StatsTag = 260;

		/// <summary>
		/// Wraps the stream in a TiffWriter that is disposed once the field has been written.
		/// </summary>
		public static void Write(Field fov, Stream stream, bool compressImages, int compressMasks, bool legacyMasks, bool includeChannels, bool includeMasks, bool includeObjects, bool includeSubsets, IModelManager manager, IJobController jc){
			using (var writer = new TiffWriter(stream, false))
				Write(fov, writer, compressImages, compressMasks, legacyMasks, includeChannels, includeMasks, includeObjects, includeSubsets, manager, jc);
		}

		/// <summary>
		/// Writes, in this order: the file header, the first page carrying every field-level tag,
		/// the remaining pages, and then each blob whose tag GetSuperBlockInfo reports a reserved
		/// position for. Several TagEntry objects are built with a tag number only; they act as
		/// placeholders, and the same tag numbers are used later to find where each blob's position
		/// must be patched. Throws ArgumentNullException when fov is null.
		/// </summary>
		public static void Write(Field fov, TiffWriter writer, bool compressImages, int compressMasks, bool legacyMasks, bool includeChannels, bool includeMasks, bool includeObjects, bool includeSubsets, IModelManager manager, IJobController jc){
			if(fov == null)
				throw new ArgumentNullException("fov");

			//We need to find the original order so we can encode the image order, since the vast majority of FOVs (ie, detached images) will be missing channels and masks
			var origChannelOrder = new Dictionary<Image, int>();
			// The loop condition also tests includeChannels, so the map stays empty when channels
			// are excluded; masks are handled the same way below.
			for(var c = 0; c < fov.Channels.Count && includeChannels; ++c){
				var channel = fov.Channels[c];
				if(channel != null)
					origChannelOrder[channel] = c;
			}

			var origMaskOrder = new Dictionary<Image, int>();
			for(var m = 0; m < fov.Masks.Count && includeMasks; ++m){
				var mask = fov.Masks[m];
				if(mask != null)
					origMaskOrder[mask] = m;
			}

			using(var job = jc.StartNestedJob(2)){ //First 2 is base job cost.  Other layers are allocated the rest
				string omeXml;
				int chanCount;
				int maskCount;
				Image[] toSave;
				// Masks become TIFF pages only when legacyMasks is set; otherwise maskCount stays
				// 0 and the masks go into the MasksTag blob instead. toSave lists the channels
				// first and the masks after them, grouped and reordered by GenerateOmeXml.
				omeXml = GenerateOmeXml(fov, false, includeChannels, includeMasks && legacyMasks, out toSave, out chanCount, out maskCount);
				// This must run after GenerateOmeXml, because it records where each reordered
				// image in toSave came from.
				var retainedTags = retrieveTagsForEncoding(fov, origChannelOrder, origMaskOrder, toSave);

				//Get the image tags
				var tiffImageTags = new List<IDictionary>();
				foreach(var img in toSave){
					var tiffTags = img.PrepImageTagsForEncoding(true);
					tiffImageTags.Add(tiffTags);
				}

				//Write the basics.  This will allow us to regain some control over the stream when needed, permit streaming (such as in FovPackOptions), and generally just make things more efficient
				writer.WriteFileHeader();

				// create image file and other global descriptors
				var fovTags = new List<TagEntry>();
				fovTags.Add(new TagEntry(TiffTag.SOFTWARE, "SVCell"));
				fovTags.Add(new TagEntry(TiffTag.FOVID, fov.ID.ToString()));
				fovTags.Add(new TagEntry(TiffTag.IMAGEDESCRIPTION, omeXml));
				if(!String.IsNullOrEmpty(fov.Name))
					fovTags.Add(new TagEntry(TiffTag.DOCUMENTNAME, fov.Name));
				if(retainedTags.Count > 0)
					fovTags.Add(new TagEntry(TiffTag.TAGS, retainedTags.EncodeTags()));
				// Only the first image's TIFF tags go onto the field-level page; the other images
				// get theirs as per-layer entries in the loop below.
				if(tiffImageTags.Count > 0 && tiffImageTags[0].Count > 0)
					fovTags.Add(new TagEntry(TiffTag.TIFFTAGS, tiffImageTags[0].EncodeTags()));

				Feature[] objList = null;
				Feature[] tracks = null;
				Feature[] genericObjects = null;
				var subsets = new List<Subset>();
				// Placeholder used until the measurement iterator yields its first item. That
				// first item is read early so the MEASUREMENTS entry is added only when at least
				// one item exists; the remaining items are drained after the pages are written.
				var entropy = new Tuple<int, DataDump2>(0, default(DataDump2));
				IEnumerator<Tuple<int, DataDump2>> entropyRest = null;
				var contacts = new HashSet<Feature>();
				if(includeObjects){
					fov.extractObjectSets(out objList, out contacts, out genericObjects, out tracks);
					if(objList.Length > 0)
						fovTags.Add(new TagEntry(TiffTag.OBJECTS));
					entropyRest = Numbers.GetDataIter(fov, objList);
					if(entropyRest.MoveNext()){
						entropy = entropyRest.Current;
						fovTags.Add(new TagEntry(TiffTag.MEASUREMENTS));
					}
					if(includeSubsets && objList.Length > 0){
						// Builds subsets from both the result labels and the training (decision)
						// labels, naming them "Result" and "Training".
						subsets.AddRange(Rois.BuildSubsets(DataManager.Instance.GetLabelManager(fov), objList, "Result"));
						subsets.AddRange(Rois.BuildSubsets(DataManager.Instance.GetDecisionLabelManager(fov), objList, "Training"));
						if(subsets.Count > 0)
							fovTags.Add(new TagEntry(TiffTag.SUBSETS));
					}
				}
				if(fov.HasAnnotations)
					fovTags.Add(new TagEntry(TiffTag.ANNOTATIONS, Annotations.Encode(fov.Annotations)));
				if(fov.HasMeasurementAnnotations)
					fovTags.Add(new TagEntry(TiffTag.MEASUREANNOTATIONS, Annotations.Encode(fov.MeasurementAnnotations)));

				//Write the custom SVCell tags
				var svcTags = new List<TagEntry>();
				if(fov.Tags.Contains("CQ Result"))
					svcTags.Add(new TagEntry(CQResultTag, (fov.Tags["CQ Result"] as string)));
				var timeStamps = DataManager.Instance.GetTimeStamps(fov, null);
				if(!ArrayUtil.IsNullOrEmpty(timeStamps))
					svcTags.Add(new TagEntry(TimeStampsTag, timeStamps));
				// True whenever some masks were not written as pages, for example every mask when
				// legacyMasks is false, so maskCount is 0. The blob then holds the whole fov.Masks
				// list.
				if(fov.Masks.Count > maskCount)
					svcTags.Add(new TagEntry(MasksTag));
				if(includeObjects)
					svcTags.Add(new TagEntry(ObjectIdsTag));
				if(chanCount > 0)
					svcTags.Add(new TagEntry(StatsTag));

				// The private SVCell entries are passed together under the LIMITSAMPLEVALUE entry,
				// and only when at least one of them applies.
				if(svcTags.Count > 0)
					fovTags.Add(new TagEntry(TiffTag.LIMITSAMPLEVALUE, true, svcTags));

				// Sum of the planes over every saved image; for example, 3 channels of 20 planes
				// each plus 1 mask of 20 planes gives 80.
				writer.ExpectedPages = toSave.Sum(image => image.NumPlanes);

				// The first page carries fovTags. When toSave is empty, WriteImageLayer writes a
				// single empty page, so the field-level tags still get written.
				WriteImageLayer(writer, compressImages, chanCount > 0, toSave.Length > 0 ? toSave[0] : null, fovTags.ToArray(), jc);
				job.Advance();
				job.AbortThrow();

				using(var innerJob = jc.StartNestedJob(toSave.Length)){
					for(int i_ = 1; i_ < toSave.Length; i_++){
						TagEntry[] layerEntries = null;
						if(tiffImageTags.Count > i_ && tiffImageTags[i_].Count > 0)
							layerEntries = new TagEntry[] { new TagEntry(TiffTag.TIFFTAGS, tiffImageTags[i_].EncodeTags()) };
						// Channels come before masks in toSave, so with chanCount 3 and five
						// images, indices 3 and 4 are masks. Mask pages also get LZ4 when
						// compressMasks is positive, and they skip the statistics update.
						bool isMask = i_ >= chanCount;
						WriteImageLayer(writer, compressImages || (isMask && compressMasks > 0), !isMask, toSave[i_], layerEntries, jc);
						innerJob.AbortThrow();
						innerJob.Advance();
					}
				}

				job.AbortThrow();

				// Maps each reserved tag to its value-field positions in the classic TIFF and
				// BigTIFF directories; WriteSuperBlob treats a position of 0 as absent.
				var loc = writer.GetSuperBlockInfo();
				// Scratch buffer shared by GenericFeatures and WriteSuperBlock, disposed once all
				// the blobs are written.
				var buffer = new MemoryStream();
				Tuple<long, long> fileLoc;

				// create image file informatics tag
				if(loc.TryGetValue((TiffTag)StatsTag, out fileLoc)){
				    // Encodes statistics for toSave as it stands here, meaning the saved pages.
				    // This must stay before the mask block below, which reassigns toSave.
				    WriteSuperBlob(writer.BaseStream, fileLoc,
				        stream => {
				            ChannelStats.Encode(stream, toSave);
				        });
				}

				// create image file for binary mask layers
				if(loc.TryGetValue((TiffTag)MasksTag, out fileLoc)){
				    // toSave is reused to hold every entry of fov.Masks for the mask blob.
				    toSave = new Image[fov.Masks.Count];
				    fov.Masks.CopyTo(toSave, 0);

                    MaskCompression encoding;
				    // Maps compressMasks 1 to LZ4 and 0 to no compression. Any other value, such
				    // as 2 or -1, selects LZ4HC.
				    switch(compressMasks){
					    case 1:
						    encoding = MaskCompression.LZ4;
						    break;
					    case 0:
						    encoding = MaskCompression.NoCompression;
						    break;
					    default:
						    encoding = MaskCompression.LZ4HC;
						    break;
					}

				    WriteSuperBlob(writer.BaseStream, fileLoc,
				        delegate(Stream obj){
				            Masks.Encode(obj, toSave, encoding);
				        });
				}

				// create image file for Rois
				if(loc.TryGetValue(TiffTag.OBJECTS, out fileLoc)){
					// ROIs and tracks are used when tracks exist or when there are plain objects
					// but no generic objects; otherwise generic objects are serialized in their
					// own format. When neither case holds, nothing is written for this entry.
					if(tracks.Length > 0 || (objList.Length > 0 && genericObjects.Length == 0))
						WriteSuperBlob(writer.BaseStream, fileLoc, delegate(Stream obj){
                            var objListWithoutTracks = new List<Feature>();
							for(int i = 0; i < objList.Length; i++){
                                // Features that are trajectories, contacts, linked to a
                                // predecessor or successor, or named with "Track" are left out of
                                // the plain object list; tracks and contacts are passed
                                // separately.
                                if(!objList[i].IsTrajectory && objList[i].Type != FeatureType.Contact && objList[i].Successor == null && objList[i].Predecessor == null
                                    && !objList[i].Name.Contains("Track"))
                                    objListWithoutTracks.Add(objList[i]);
                            }
						    Rois.EncodeWithTracks(obj, null, objListWithoutTracks.ToArray(), tracks, contacts.ToArray());
						});
					else if(genericObjects.Length > 0)
						GenericFeatures.Serialize(genericObjects, writer.BaseStream, fileLoc, buffer);
				}

				if(loc.TryGetValue(TiffTag.MEASUREMENTS, out fileLoc)){
					// Slots are indexed by Item1 from the iterator, so 10 objects give indices 0
					// to 10. Any slot the iterator never yields stays at its default value.
					var data = new DataDump2[objList.Length + 1];
					data[entropy.Item1] = entropy.Item2;
					while(entropyRest.MoveNext()){
						entropy = entropyRest.Current;
						data[entropy.Item1] = entropy.Item2;
					}
					if(genericObjects.Length > 0)
						GenericFeatures.SerializeMeasurements(data, writer.BaseStream, fileLoc, buffer);
					else
					    WriteSuperBlob(writer.BaseStream, fileLoc, delegate(Stream stream) {
					        // Disposing the BinaryWriter flushes the serialized data before
					        // WriteSuperBlob measures the stream position to compute the blob
					        // length.
					        using (var outputStream = new BinaryWriter(new NonClosingStreamWrapper(stream)))
					            BinarySerializationUtil.Write(outputStream, data);
					    });
                }

				// Save ROI subsets
				if(loc.TryGetValue(TiffTag.SUBSETS, out fileLoc))
					WriteSuperBlock(writer.BaseStream, fileLoc, subsets.ToArray(), CompressionType.Uncompressed, buffer);
				// create image file for volume objects
				if(loc.TryGetValue(TiffTag.VOLUMEOBJECTS, out fileLoc)){
					// Flattens every group in fov.VolumeObjects into one array for a single blob.
					var volObjs = new List<VolumeObject>();
					foreach(var x in fov.VolumeObjects.Values)
						volObjs.AddRange(x);

					WriteSuperBlob(writer.BaseStream, fileLoc, delegate(Stream stream){
					    Volumes.Encode(stream, volObjs.ToArray());
					});
				}

				buffer.Dispose();
				// Called only after every blob has been patched in, because the blobs seek around
				// writer.BaseStream directly.
				writer.Finish();
			}
		}

		/// <summary>
		/// Values are formatted by name into both the grouping keys and the OME PixelType
		/// attribute; GetPixelType produces only Unknown, Uint8 and Uint16.
		/// </summary>
		public enum OmePixelType{
			Unknown,
			Uint8,
			Uint16,
			Uint32,
			Int8,
			Int16,
			Int32,
			Float
		};

		/// <summary>
		/// Only 8-bit and 16-bit images map to a known type. Any other precision, for example 12 or
		/// 32, gives Unknown, and GenerateOmeXml leaves that image out of toSave and out of the
		/// XML.
		/// </summary>
		static OmePixelType GetPixelType(int precision){
			switch(precision){
				case 8: return OmePixelType.Uint8;
				case 16: return OmePixelType.Uint16;
				default: return OmePixelType.Unknown;
			}
		}

		/// <summary>
		/// Groups the channels, then the masks, by pixel type and XYZT size, and writes one OME
		/// Image element per group. Each group's first page index is the running total of pages
		/// before it. The SortedDictionary orders the groups by key, so toSave can differ from the
		/// field's own channel order; retrieveTagsForEncoding records the mapping back. null layers
		/// and layers with an unknown pixel type are skipped and not counted.
		/// </summary>
		static string GenerateOmeXml(Field fov, bool bigendian, bool includeChannels, bool includeMasks, out Image[] toSave, out int chanCount, out int maskCount){
			string productName = Runtime.GetGlobalProp("Product Name") ?? "SVCell";
			string productVer = Runtime.GetGlobalProp("Product Version") ?? "1.0";
			string lsidAuthority = Runtime.GetGlobalProp("LSID Authority") ?? "ome.lsid-authority.example";
			int lsidId = 1;

			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n\n");
			// DateTime.Now is formatted with the current culture's local format.
			xml.AppendFormat("<!-- Generated by {0} {1} [{2}] -->\n\n", productName, productVer, DateTime.Now);
			xml.Append("<OME xmlns=\"http://www.openmicroscopy.org/XMLschemas/OME/FC/ome.xsd\">\n");
			var outSet = new List<Image>();
			int pageCounter = 0;
			chanCount = 0; maskCount = 0;

			var groups = new SortedDictionary<string, List<Image>>();
			if(includeChannels){
				foreach(var channel in fov.Channels){
					if(channel == null)
						continue;
					var p = GetPixelType(channel.Precision);
					if(p == OmePixelType.Unknown)
						continue;
					// For example, a 16-bit 512x512 image with 10 slices and 1 timepoint gets the
					// key "Uint16 512x512x10x1".
					string key = string.Format("{0} {1}x{2}x{3}x{4}",
						p, channel.Width, channel.Height, channel.Depth, channel.Span);
					if(!groups.ContainsKey(key))
						groups.Add(key, new List<Image>());
					groups[key].Add(channel);
				}
				foreach(var group in groups){
					pageCounter += GenerateOmeImageXml(group.Value.ToArray(), string.Format("{0} [{1} Channels]", fov.Name, group.Key),
						pageCounter, bigendian, xml, ref lsidId, lsidAuthority, fov.BaseRes);
					outSet.AddRange(group.Value);
					chanCount += group.Value.Count;
				}
				// Cleared so the mask groups below don't reuse the channel groups.
				groups.Clear();
			}

			if(includeMasks){
				foreach(var mask in fov.Masks){
					if(mask == null)
						continue;
					var p = GetPixelType(mask.Precision);
					if(p == OmePixelType.Unknown)
						continue;
					string key = string.Format("{0} {1}x{2}x{3}x{4}",
						p, mask.Width, mask.Height, mask.Depth, mask.Span);
					if(!groups.ContainsKey(key))
						groups.Add(key, new List<Image>());
					groups[key].Add(mask);
				}
				foreach(var group in groups){
					pageCounter += GenerateOmeImageXml(group.Value.ToArray(), string.Format("{0} [{1} Masks]", fov.Name, group.Key),
						pageCounter, bigendian, xml, ref lsidId, lsidAuthority, fov.BaseRes);
					outSet.AddRange(group.Value);
					maskCount += group.Value.Count;
				}
			}

			toSave = outSet.ToArray();

			xml.Append("</OME>");
			return xml.ToString();
		}

		/// <summary>
		/// Layers must share the dimensions of the first layer, which alone set the Pixels sizes.
		/// Each call uses the next free ids in order: the Image, then the Pixels, then one per
		/// ChannelInfo. Starting at id 1 with two layers gives Image 1, Pixels 2 and ChannelInfo 3
		/// and 4, leaving id at 5. Returns the number of pages the group spans, or 0 with no XML
		/// for a null or empty array.
		/// </summary>
		private static int GenerateOmeImageXml(Image[] layers, string name, int pageOffset, bool bigendian, StringBuilder sb, ref int id, string lsidBase, FourRes phys){
			//Note: Requires identical [XYZTC] dimensions for all layers!
			if(ArrayUtil.IsNullOrEmpty(layers))
				return 0;

			sb.AppendFormat("\t<Image Name=\"{0}\" ID=\"{1}:Image:{2}\">\n", SecurityElement.Escape(name), lsidBase, id++);
			int PixelsID = id++;
			for(int k = 0; k < layers.Length; k++){
				sb.Append("\t\t<ChannelInfo");
				var layer = layers[k];
				if(!String.IsNullOrEmpty(layer.Name))
					sb.Append(" Name=\"").Append(SecurityElement.Escape(layer.Name)).Append("\"");
				sb.AppendFormat(" ID=\"{0}:ChannelInfo:{1}\">\n", lsidBase, id++);
				sb.AppendFormat("\t\t\t<ChannelComponent Index=\"{0}\" Pixels=\"{1}:Pixels:{2}\"/>\n\t\t</ChannelInfo>\n", k, lsidBase, PixelsID);
			}

			var dims = layers[0].Dims;
			// For example, 3 layers with 10 planes each span 30 pages, starting at IFD pageOffset.
			int pageCount = layers.Length * dims.Planes;

			string formatvars = string.Format(
				"DimensionOrder=\"XYZTC\" PixelType=\"{0}\" SizeX=\"{1}\" SizeY=\"{2}\" SizeZ=\"{3}\" SizeT=\"{4}\" SizeC=\"{5}\" BigEndian=\"{6}\" ID=\"{7}:Pixels:{8}\"",
				GetPixelType(layers[0].Precision), dims.Width, dims.Height, dims.Depth, dims.Span, layers.Length, bigendian.ToString().ToLower(), lsidBase, PixelsID);
			// Physical sizes are converted to microns and the time step to seconds, and formatted
			// with the invariant culture so decimals always use a dot.
			if(phys != null){
				if(phys.XYUnit != DistanceUnit.None)
					formatvars += String.Format(CultureInfo.InvariantCulture, " PhysicalSizeX=\"{0}\" PhysicalSizeY=\"{1}\"",
						FourRes.Convert(phys.XRes, phys.XYUnit, DistanceUnit.Micron), FourRes.Convert(phys.YRes, phys.XYUnit, DistanceUnit.Micron));
				if(phys.ZUnit != DistanceUnit.None)
					formatvars += String.Format(CultureInfo.InvariantCulture, " PhysicalSizeZ=\"{0}\"", FourRes.Convert(phys.ZRes, phys.ZUnit, DistanceUnit.Micron));
				if(phys.TUnit != TimeUnit.None)
					formatvars += String.Format(CultureInfo.InvariantCulture, " TimeIncrement=\"{0}\"", FourRes.Convert(phys.TRes, phys.TUnit, TimeUnit.Second));
			}
			sb.AppendFormat("\t\t<Pixels {0}>\n", formatvars);
			sb.AppendFormat("\t\t\t<TiffData IFD=\"{0}\" NumPlanes=\"{1}\"/>\n\t\t</Pixels>\n", pageOffset, pageCount);
			sb.Append("\t</Image>\n");

			return pageCount;
		}

		/// <summary>
		/// Fills ImageOrder with each saved image's index in fov.Channels or fov.Masks, checking
		/// channels first, joined with ";"; two channels saved in swapped order followed by mask 0
		/// give "1;0;0". Throws if an image in toSave appears in neither map. Calibration units are
		/// stored only when set and different from microns or seconds, the units the OME XML uses.
		/// </summary>
		private static Hashtable retrieveTagsForEncoding(Field fov, Dictionary<Image, int> origChannelOrder, Dictionary<Image, int> origMaskOrder, Image[] toSave){
			var tags = fov.PrepTagsForEncoding(true);

			//We need to remember the original order of the planes so we can store the *XXX attributes on the right binary masks
			var imageOrder = new int[toSave.Length];
			for(var i = 0; i < toSave.Length; ++i){
				var image = toSave[i];
				int origIndex;
				if(origChannelOrder.TryGetValue(image, out origIndex))
					imageOrder[i] = origIndex;
				else if(origMaskOrder.TryGetValue(image, out origIndex))
					imageOrder[i] = origIndex;
				else throw new Exception("Internal error saving FOV.");
			}

			tags["ImageOrder"] = imageOrder.FormatList(";");

			if(fov.BaseRes.XYUnit != DistanceUnit.None && fov.BaseRes.XYUnit != DistanceUnit.Micron)
				tags["CalibrationXYUnit"] = (int)fov.BaseRes.XYUnit;
			if(fov.BaseRes.ZUnit != DistanceUnit.None && fov.BaseRes.ZUnit != DistanceUnit.Micron)
				tags["CalibrationZUnit"] = (int)fov.BaseRes.ZUnit;
			if(fov.BaseRes.TUnit != TimeUnit.None && fov.BaseRes.TUnit != TimeUnit.Second)
				tags["CalibrationTUnit"] = (int)fov.BaseRes.TUnit;

			return tags;
		}

		/// <summary>
		/// Writes one page per plane, looping time outermost and depth inner, which matches the
		/// XYZTC order declared in the OME XML. layerEntries go only onto the first page of the
		/// layer. A null img writes a single empty page that carries the entries.
		/// </summary>
		private static void WriteImageLayer(TiffWriter writer, bool compress, bool updateStats, Image img, TagEntry[] layerEntries, IJobController jc){
			if(img == null){
				writer.WritePage(null, null, 0, 0, 0, 0, layerEntries, jc);
				return;
			}

			var size = img.Size;
			const int defaultRowsPerStrip = -1; //Very large values will cause striped layouts to be mostly ignored by readers
			TiffCompression layerCompr = compress? TiffCompression.LZ4: TiffCompression.Uncompressed;

			string diskFileName = null;
			int waterMark = 0; //Only used if writing to a file!  Used to avoid keeping our output filehandle open through a flush with its timestamp fiddling
			// 256 << 20 is 256 MiB of image data in total.
			if(writer.BaseStream is FileStream && img.ByteDims.Volume > 256 << 20){
				//We're dealing with potentially a multi-gigabyte image, and the stream(s) in question are files.
				//So we'll need to deal with closing our filehandle to let write buffers (over NFS, I'm looking at you) flush ...
				//  and reopen it to give the OS good times for write buffering
				diskFileName = ((FileStream)writer.BaseStream).Name;
				// Refreshes the file attributes every waterMark planes; a plane of 512 MiB gives
				// 4, so planes 0, 4, 8 and so on. Planes under 256 MiB give 1, so every plane.
				waterMark = (int)Math.Max(1, img.ByteDims.Area / (128 << 20));
			}

			using(var job = jc.StartNestedJob(img.Span * img.Depth)){
				PixelStats stats = null;
				if(updateStats)
					stats = DataManager.Instance.GetPixelStats(img);

				for(int t = 0; t < img.Span; ++t){
					for(int z = 0; z < img.Depth; ++z){
						if(diskFileName != null && (t * img.Depth + z) % waterMark == 0)
							ShellUtil.RefreshFileAttribs(diskFileName);
						if(stats != null)
							stats.Update(z, t);
						byte[] scanBuffer = null;
						IEnumerator<byte[]> rowIterator = null;
						if(img.RowBased)
							rowIterator = img.GetPixelRows(z, t, false).GetEnumerator();
						else scanBuffer = img.GetPixels(z, t, false);

						job.AbortThrow();
						writer.WritePage(scanBuffer, rowIterator, size.Width, size.Height, 1, img.Precision, defaultRowsPerStrip, layerCompr, TiffPredictor.None, layerEntries, jc);
						layerEntries = null;
						job.Advance();
						job.AbortThrow();
					}
				}
			}
		}

		/// <summary>
		/// Aligns to 4096 and reserves 8 bytes, then lets writeBlob write, then back-fills those 8
		/// bytes with the blob length. For example, with loc 8192 and 100 blob bytes, the stream
		/// ends at 8300 and the length is 100. The directory entry then gets a count of 0 and an
		/// offset of loc, which is the shape GetSuperBlobStart accepts. The stream is left at the
		/// blob's end.
		/// </summary>
		public static void WriteSuperBlob(Stream stream, Tuple<long, long> entryPos, Action<Stream> writeBlob){
			StreamUtil.Align(stream, 4096);
			long loc = stream.Position;
			stream.Position += 8;
			writeBlob(stream);
			long pos = stream.Position;
			stream.Seek(loc, SeekOrigin.Begin);
			ByteUtil.Write64(stream, pos - loc - 8);
			//Write discovery positions back to the directory table
			if(entryPos.Item1 > 0){
				stream.Seek(entryPos.Item1 - 4, SeekOrigin.Begin);  //4 is the TIFF value offset field size
				// A count of 0 is what marks this entry as a blob for GetSuperBlobStart.
				ByteUtil.Write32(stream, 0);
				ByteUtil.Write32(stream, (int)loc);
			}
			if(entryPos.Item2 > 0){
				//Same, but BigTIFF sizes
				stream.Seek(entryPos.Item2 - 8, SeekOrigin.Begin);  //8 is the BigTIFF value offset field size
				ByteUtil.Write64(stream, 0);
				ByteUtil.Write64(stream, loc);
			}
			stream.Seek(pos, SeekOrigin.Begin);
		}

		[Obsolete("This method uses default serialization which has terrible perf and versioning.  Use custom formatting with WriteSuperBlob instead.")]
		public static void WriteSuperBlock(Stream stream, Tuple<long, long> entryPos, object data, CompressionType compression, MemoryStream buffer){
			StreamUtil.Align(stream, 4096);

			long loc = stream.Position;

			//Write discovery positions back to the directory table
			if(entryPos.Item1 > 0){
				stream.Seek(entryPos.Item1, SeekOrigin.Begin);
				ByteUtil.Write32(stream, (int)loc);
			}
			if(entryPos.Item2 > 0){
				//Same, but BigTIFF sizes
				stream.Seek(entryPos.Item2, SeekOrigin.Begin);
				ByteUtil.Write64(stream, loc);
			}

			stream.Seek(loc, SeekOrigin.Begin);
			if(compression == CompressionType.Uncompressed){
				data.Serialize(stream);
			} else if(compression == CompressionType.LZMA){
				buffer.Position = 0;
				buffer.SetLength(0);
				data.Serialize(buffer);
				buffer.Position = 0;
				buffer.EncodeLzma(stream);
			} else using(var outputStream = stream.GetEncoder(compression))
				data.Serialize(outputStream);
			long newLoc = stream.Position - loc;

			long pos = stream.Position;
			//Write discovery positions back to the directory table
			if(entryPos.Item1 > 0){
				stream.Seek(entryPos.Item1 - 4, SeekOrigin.Begin);  //4 is the TIFF value offset field size
				ByteUtil.Write32(stream, (int)newLoc);
			}
			if(entryPos.Item2 > 0){
				//Same, but BigTIFF sizes
				stream.Seek(entryPos.Item2 - 8, SeekOrigin.Begin);  //8 is the BigTIFF value offset field size
				ByteUtil.Write64(stream, newLoc);
			}
			stream.Seek(pos, SeekOrigin.Begin);
		}

		[Obsolete("This method uses default serialization which has terrible perf and versioning.  Use custom formatting with WriteSuperBlob instead.")]
		public static void WriteSuperBlockSet(Stream stream, Tuple<long, long> entryPos, Array data, CompressionType compression, MemoryStream buffer){
			var positions = new long[data.Length];
			var sizes = new long[data.Length];
			for(int i = 0; i < data.Length; i++){
				StreamUtil.Align(stream, 4096);
				positions[i] = stream.Position;

				var item = data.GetValue(i);
				if(compression == CompressionType.Uncompressed){
					item.Serialize(stream);
				} else if(compression == CompressionType.LZMA){
					buffer.Position = 0;
					buffer.SetLength(0);
					item.Serialize(buffer);
					buffer.Position = 0;
					buffer.EncodeLzma(stream);
                } else
					using(var outputStream = stream.GetEncoder(compression))
						item.Serialize(outputStream);
				sizes[i] = stream.Position - positions[i];
			}

			StreamUtil.Align(stream, 4096);

			long pos = stream.Position;
			ByteUtil.Write32(stream, data.Length);
			for(int i = 0; i < data.Length; i++){
				ByteUtil.Write32(stream, (int)sizes[i]);
				ByteUtil.Write32(stream, (int)positions[i]);
			}

			long pos2 = stream.Position;
			//Write discovery positions back to the directory table
			if(entryPos.Item1 > 0){
				stream.Seek(entryPos.Item1 - 4, SeekOrigin.Begin);  //4 is the TIFF value offset field size
				ByteUtil.Write32(stream, 1);
				ByteUtil.Write32(stream, (int)pos);
			}
			if(entryPos.Item2 > 0){
				//Same, but BigTIFF sizes
				stream.Seek(entryPos.Item2 - 8, SeekOrigin.Begin);  //8 is the BigTIFF value offset field size
				ByteUtil.Write64(stream, 1);
				ByteUtil.Write64(stream, pos);
			}
			stream.Seek(pos2, SeekOrigin.Begin);
		}

		static internal LogMessenger Msg = new LogMessenger("DraremexTiff");

		/// <summary>
		/// Opens the file read-only, allowing other readers, and loads into a new Field.
		/// </summary>
		public static FieldLoader Load(string path, IModelManager manager, IJobController jc = null, bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true){
			var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			return Load(new Field(), fs, path, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets);
		}

		public static FieldLoader Load(Field f, string path, IModelManager manager, IJobController jc = null, bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true){
			var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			return Load(f, fs, path, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets);
		}

		public static FieldLoader Load(Stream stream, string location, IModelManager manager, IJobController jc = null, bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true){
			return Load(new Field(), stream, location, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets);
		}

		/// <summary>
		/// All the overloads end here. The FieldLoader reads into f, and the TiffReader is disposed
		/// when this method returns.
		/// </summary>
		public static FieldLoader Load(Field f, Stream stream, string location, IModelManager manager, IJobController jc = null, bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true){
			using(var tiff = new TiffReader(new ImageMetaData(location, stream))){
				var loader = new FieldLoader(tiff, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets);
				loader.Load(f);
				return loader;
			}
		}

		/// <summary>
		/// Adds this format's blob reading to the base loader: each ReadXOrThrow reads its blob
		/// when GetSuperBlobStart finds one, otherwise falls back to the reader's embedded data
		/// where handled, and lets exceptions propagate.
		/// </summary>
		public class FieldLoader : ImageReaderFieldLoader{
			public FieldLoader(TiffReader r, IModelManager manager, IJobController jc = null, bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true)
				:base(r, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets)
			{
			    // Runs after the base constructor, so Reader is already set.
			    TryReadDraremexMaskInfo();
			}

		    /// <summary>
		    /// Decodes the mask blob, attaches a MaskReader over the same stream, and registers
		    /// each mask as a layer. Layer alpha is 0 for color-by-label masks and 255 otherwise.
		    /// Exceptions are logged at debug level and swallowed.
		    /// </summary>
		    protected bool TryReadDraremexMaskInfo(){
		        try{
		            var tiff = (TiffReader)Reader;

                    var stream = GetSuperBlobStart(tiff, (TiffTag)MasksTag);
                    if (stream == null)
                        return false;

                    ByteUtil.Read64(stream);//consume block length

		            var maskLayers = Masks.Decode(stream);
                    if(ArrayUtil.IsNullOrEmpty(maskLayers))
                        return false;

                    //make a MaskReader for this stream
                    tiff.MaskReader = new MaskReader(tiff.Info.Location, stream, maskLayers);

                    foreach(var mask in maskLayers){
                        var color = System.Drawing.Color.FromArgb(mask.IsColorByLabel ? 0 : 255, mask.Color);
                        tiff.Info.AddLayer(1, mask.Name, color, mask.Opacity, mask.IsOverlayOn, mask.MaxBits,
                                           mask.Dims.Width, mask.Dims.Height, mask.Dims.Depth, mask.Dims.Span,
                                           mask.IsFixedZ, mask.IsFixedT, mask.ID);
                    }
		        }
		        catch(Exception ex){
                    Msg.Debug(ex);
		        }

		        return false;
		    }

            protected override PixelStats[] ReadChannelStatsOrThrow(){
                var tiff = (TiffReader) Reader;

                var stream = GetSuperBlobStart(tiff, (TiffTag)StatsTag);
                if (stream == null)
                    return new PixelStats[0];

                ByteUtil.Read64(stream);//consume block length
                return ChannelStats.Decode(stream);
            }

            protected override Feature[] ReadRoisAndTracksOrThrow() {
                var tiff = (TiffReader) Reader;
                
                var stream = GetSuperBlobStart(tiff, TiffTag.OBJECTS);
                if(stream != null){
                    ByteUtil.Read64(stream);//consume block length
                    return Rois.DecodeWithTracks(stream);
                }
                
                // When no blob exists, accepts embedded data as either a flat Feature array or a
                // nested one, which is flattened; any other non-null type is noted and ignored.
                var objList = tiff.GetEmbeddedData(TiffTag.OBJECTS);
                if(objList is Feature[])
                    return (Feature[]) objList;
                if(objList is Feature[][])
                    return ((Feature[][])objList).Flatten();
                if(objList != null)
                    Msg.Note("Unexpected contents in object data block: " + objList.GetType().Name);
            
                return new Feature[0];
            }

            protected override void ReadMeasurementsOrThrow(BlockingCollection<DataDump2> dst) {
                var tiff = (TiffReader)Reader;

                var stream = GetSuperBlobStart(tiff, TiffTag.MEASUREMENTS);
                if (stream != null) {
                    ByteUtil.Read64(stream); //consume block length
                    using (var inputStream = new BinaryReader(new NonClosingStreamWrapper(stream)))
                        BinarySerializationUtil.ReadArray(inputStream, dst);
                } else {
                    // Wraps a single array into a nested one so both shapes go through the same
                    // loops. DataDump items are upgraded to DataDump2 before being added.
                    var mData = tiff.GetEmbeddedData(TiffTag.MEASUREMENTS);
                    if (mData is DataDump2[])
                        mData = new[] {(DataDump2[])mData};
                    if (mData is DataDump2[][]) {
                        var nested = (DataDump2[][])mData;
                        for (int j = 0; j < nested.Length; j++) {
                            for (int k = 0; k < nested[j].Length; k++)
                                dst.Add(nested[j][k]);
                        }
                    }
                    if (mData is DataDump[])
                        mData = new[] {(DataDump[])mData};
                    if (mData is DataDump[][]) {
                        var nested = (DataDump[][])mData;
                        for (int j = 0; j < nested.Length; j++) {
                            for (int k = 0; k < nested[j].Length; k++)
                                dst.Add(nested[j][k].Upgrade());
                        }
                    }
                }
            }

            protected override VolumeObject[] ReadVolumeObjectsOrThrow(){
                var tiff = (TiffReader) Reader;

                var stream = GetSuperBlobStart(tiff, TiffTag.VOLUMEOBJECTS);
                if (stream != null) {
                    ByteUtil.Read64(stream);//consume block length
                    return Volumes.Decode(stream);
                }
                return new VolumeObject[0];
            }

            protected override List<IAnnotationRegion> ReadAnnotationsOrThrow() {
                return Reader.GetEmbeddedData(TiffTag.ANNOTATIONS) as List<IAnnotationRegion>;
            }

            protected override List<IMeasurementAnnotationRegion> ReadMeasurementAnnotationsOrThrow(){
                return Reader.GetEmbeddedData(TiffTag.MEASUREANNOTATIONS) as List<IMeasurementAnnotationRegion>;
            }

            protected override Subset[] ReadSubsetsOrThrow(){
                var tiff = (TiffReader)Reader;
                return tiff.GetEmbeddedData(TiffTag.SUBSETS) as Subset[];
            }
        }

	    /// <summary>
	    /// Accepts only a two-value entry of offset and count where the count is 0, as written by
	    /// WriteSuperBlob, and the offset lies inside the stream. Returns the reader's shared
	    /// stream positioned at the blob's 8-byte length prefix, which callers read first;
	    /// otherwise returns null.
	    /// </summary>
	    public static Stream GetSuperBlobStart(TiffReader reader, TiffTag tag){
	        var fs = reader.Info.StreamHandle;
	        long[] fileRead;
	        if(fs == null || reader.EmbeddedData == null || !reader.EmbeddedData.TryGetValue(tag, out fileRead) || fileRead == null || fileRead.Length != 2)
	            return null;

	        if(fileRead[0] < 0 || fileRead[0] >= fs.Length || fileRead[1] != 0)
	            return null;
	        
            fs.Seek(fileRead[0], SeekOrigin.Begin);
            return fs;
	    }
	}
}

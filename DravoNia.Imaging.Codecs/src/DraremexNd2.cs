#if !VS_SAFE

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Newtonsoft.Json;

using DravoNia.Imaging.Codecs.Embedded;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs
{
	public static class DraremexNd2
	{
		public class FieldLoader : ImageReaderFieldLoader
		{
			public FieldLoader(TalridorReader r, IModelManager manager, IJobController jc = null,
				bool delayImageFrameLoading = true, bool includeObjects = true, bool includeSubsets = true) :
				base(r, manager, jc, delayImageFrameLoading, includeObjects, includeSubsets) { }

			public override int P
			{
				get { return ((TalridorReader)Reader).FileFovIndex; }
				set { ((TalridorReader)Reader).FileFovIndex = value; }
			}

			protected override Feature[] ReadRoisAndTracksOrThrow()
			{
				var reader = ((TalridorReader)Reader);
				var objBlock = reader.GetCustomDataBlock("object_block");

				if (!objBlock.IsNullOrEmpty())
					return Rois.DecodeWithTracks(new MemoryStream(objBlock));

				return new Feature[0];
			}

			protected override void ReadMeasurementsOrThrow(BlockingCollection<DataDump2> dst)
			{
				var reader = ((TalridorReader)Reader);
				var msrBlock = reader.GetCustomDataBlock("measurement_block");
				if (!msrBlock.IsNullOrEmpty())
				{
					using (var br = new BinaryReader(new NonClosingStreamWrapper(new MemoryStream(msrBlock))))
						br.ReadArray(dst);
				}
			}

			protected override List<IAnnotationRegion> ReadAnnotationsOrThrow()
			{
				var reader = ((TalridorReader)Reader);
				var data = reader.GetCustomDataBlock("annotation_block");
				return Annotations.Decode(data);
			}

			protected override List<IMeasurementAnnotationRegion> ReadMeasurementAnnotationsOrThrow()
			{
				var reader = ((TalridorReader)Reader);
				var data = reader.GetCustomDataBlock("measurement_annotation_block");
				var rtn = Annotations.Decode(data).OfType<IMeasurementAnnotationRegion>().ToList();
				return rtn;
			}
		}

		internal static LogMessenger Msg = new LogMessenger("DraremexNd2");

		public static void Write(FieldList flist, string srcPath, string dstPath, int compressMasks, bool includeMasks, bool includeObjects, IModelManager manager, IJobController jc)
		{	//dstPath is potentially the same as srcPath, but probably isn't
			if (srcPath == null || dstPath == null)
				throw new ArgumentNullException((srcPath == null) ? "srcPath" : "dstPath");

			var ext = FileUtil.GetLastExtensionLower(srcPath);
			if ((ext != "nd2" && !ext.StartsWith("tif")) || !File.Exists(srcPath))
				throw new DravoNiaException("ND2 saving requires an existing ND2 or TIFF file");

			var tmpDstPath = dstPath;
			while (File.Exists(tmpDstPath))
				tmpDstPath = tmpDstPath.AddSuffix("~");

			Write(srcPath, tmpDstPath, flist, compressMasks, true, includeMasks, includeObjects, manager, jc);

			if (tmpDstPath != dstPath && File.Exists(tmpDstPath))
			{
				try
				{
					FrameManager.Default.Release(dstPath);
					File.Delete(dstPath);
					File.Move(tmpDstPath, dstPath);
				}
				catch (Exception ex)
				{
					Msg.Debug(ex);
					Msg.Error("Unable to replace existing file.  Saved to {0}.", tmpDstPath);
				}
			}
		}

		public static void Update(FieldList flist, string path, int compressMasks, bool includeMasks, bool includeObjects, IModelManager manager, IJobController jc)
		{
			if (manager != null) //needed for clearing any open file handles, for pipeline updates being read already w/ FrameManager (probably also installed on TestPlans, but so far that hasn't failed)
				FrameManager.Default.Release(path);

			Write(path, path, flist, compressMasks, false, includeMasks, includeObjects, manager, jc);
		}

		public static void Write(string srcPath, string dstPath, FieldList flist, int compressMasks, bool includeChans, bool includeMasks, bool includeObjects, IModelManager manager, IJobController jc)
		{
			if (flist == null)
				throw new ArgumentNullException("flist");

			includeChans &= flist.HasChannels;
			includeMasks &= flist.HasMasks;
			includeObjects &= flist.HasObjects || flist.HasFieldMeasurements;

			if (!includeChans && !includeMasks && !includeObjects)
				throw new DravoNiaException("Nothing to save.", true);

			using (var prime = jc.StartNestedJob(3, string.Format("Writing image {0}", flist.Name)))
			using (var src = new TalridorReader(srcPath))
			using (var dst = new TalridorWriter(dstPath, src, flist, includeMasks, false))
			{
				dst.CustomMaskCompression = (TalridorWriter.CustomCompression)compressMasks;

				if (includeChans || includeMasks)
				{
					using (jc.StartNestedJob(2))
						WritePixels(dst, flist, includeChans, includeMasks, jc);
					prime.Advance();
				}

				if (includeObjects)
				{
					using (jc.StartNestedJob(1))
					{
						WriteObjects(dst, flist);
						WriteMeasurements(dst, flist, manager);
					}
					prime.Advance();
				}

				using (jc.StartNestedJob(1))
				{
					WriteTags(dst, flist);
					WriteAnnotations(dst, flist);
				}
				prime.Advance();
			}
		}

		internal static void WriteTags(TalridorWriter writer, FieldList flist)
		{
			var text = new List<string>();
			foreach (var fov in flist.Fields)
			{
				var map = ImagingUtility.PrepTagsForEncoding(fov, true);
				text.Add(ImagingUtility.EncodeTags(map));
			}
			foreach (var fov in flist.Fields)
			{
				foreach (var chan in fov.ChannelsAndMasks)
				{
					var map = ImagingUtility.PrepImageTagsForEncoding(chan, true);
					text.Add(ImagingUtility.EncodeTags(map));
				}
			}
			using (var stream = new MemoryStream())
			{
				TypeUtil.Serialize(text.ToArray(), stream);
				writer.WriteCustomData("tag_block", stream.ToArray());
			}
		}

		internal static void WritePixels(TalridorWriter writer, FieldList flist, bool includeChans, bool includeMasks, IJobController jc)
		{
			var hackWriteMasks = includeMasks && !writer.NisMasks;
			includeMasks &= writer.NisMasks;

			var chans = flist.Fields[0].Channels.Count;
			if (flist.Fields.Any(f => f.Channels.Count != chans))
				throw new DravoNiaException("The ND2 cannot be saved because the channels are not uniform accross all FOVs.", true);

			var depth = flist.BaseDepth;
			var span = flist.BaseSpan;
			var count = depth * span * flist.Fields.Count;
			if (writer.TemplateReader.ChannelsArePlanar)
				count *= chans;

			if (count != writer.TemplateReader.FileFrameCount)
				throw new DravoNiaException("The ND2 cannot be saved because the dimensions do not match the original file.", true);

			var b = 1;
			if (includeChans || includeMasks)
			{
				if (includeChans && writer.TemplateReader.ChannelsArePlanar)
					throw new NotSupportedException("Writing planar channel data to an ND2 file is not currently supported");

				using (var job = jc.StartNestedJob(count, "Writing image frames"))
				{
					foreach (var coord in writer.TemplateReader.GetCoordinatesSeq())
					{
						writer.AppendFrame(includeChans ? GetChannelPixels(coord[0], coord[1], flist.Fields[coord[3]]) : null,
							                 includeMasks ? GetMaskPixels(coord[0], coord[1], flist.Fields[coord[3]]) : null);
						job.AbortThrow();
						job.Advance();
					}
				}
			}

			if (hackWriteMasks) //if we couldn't pass masks through with channels; pass them explicitly
			{
				using (jc.StartNestedJob(1))
				{
					b = 1;
					using (var jj = jc.StartNestedJob(flist.Fields.Count))
						for (int i = 0; i < flist.Fields.Count; i++)
						{
							var fov = flist.Fields[i];
							using (var job = jc.StartNestedJob(fov.Masks.Count * span * depth))
								for (int j = 0; j < fov.Masks.Count; j++)
									for (int o = 0; o < span; o++)
										for (int n = 0; n < depth; n++)
										{//for some supreme reason non NIS masks that are passed through will be written to NIS files interleaved'y rather than not interleaved'y like images
											writer.WriteMaskData(fov.Masks[j].GetPixels(n, o, false), b - 1);
											job.AbortThrow();
											job.Advance();
											b++;
										}
							jj.Advance();
						}
				}
			}
		}

		private static byte[][] GetChannelPixels(int z, int t, Field fov, bool reversed = false)
		{
			var arr = new byte[fov.Channels.Count][];
			var index = reversed ? arr.Length - 1 : 0;
			foreach (var chan in fov.Channels)
			{
				arr[index] = chan.GetPixels(z, t, true);
				index += reversed ? -1 : +1;
			}
			return arr;
		}

		private static byte[][] GetMaskPixels(int z, int t, Field fov)
		{
			var arr = new byte[fov.Masks.Count][];
			var index = 0;
			foreach (var mask in fov.Masks)
				arr[index++] = mask.GetPixels(z, t, true);
			return arr;
		}

		internal static void WriteObjects(TalridorWriter writer, FieldList flist)
		{
			using (var mem = new MemoryStream())
			#if !MAKE_PUBLIC
			#pragma warning disable 0219
			#endif
				for (var i = 0; i < flist.Fields.Count; i++)
			{
				var fov = flist.Fields[i];
				fov.extractObjectSets(out var rois, out var analysisSet, out var trajs, out var masks);
				var standaloneRois = new List<Feature>();
				for (int b = 0; b < rois.Length; b++)
					if (!rois[b].IsTrajectory && rois[b].Type != FeatureType.Observation && rois[b].Successor == null && rois[b].Predecessor == null && !rois[b].Name.Contains("Track")) //if it has a predecessor, we can assume it has a successor
					standaloneRois.Add(rois[b]);

				mem.Position = 0;
				mem.SetLength(0);
				Rois.EncodeWithTracks(mem, null, standaloneRois.ToArray(), masks, analysisSet.ToArray());
				writer.WriteCustomData(TalridorReader.GetObjectsKeyFor(i), mem.ToArray());
			}
			#pragma warning restore
		}

		internal static void WriteAnnotations(TalridorWriter writer, FieldList flist)
		{
			for (int i = 0; i < flist.Fields.Count; i++)
			{
				writer.WriteCustomData(TalridorReader.GetAnnotationsKeyFor(i), Annotations.Encode(flist.Fields[i].Annotations));
				writer.WriteCustomData(TalridorReader.GetMeasurementAnnotationsKeyFor(i), Annotations.Encode(flist.Fields[i].MeasurementAnnotations));
			}
		}

		internal static void WriteMeasurements(TalridorWriter writer, FieldList flist, IModelManager manager)
		{
			using (var mem = new MemoryStream())
			using (var bwriter = new BinaryWriter(mem))
				for (var i = 0; i < flist.Fields.Count; i++)
			{
				var fov = flist.Fields[i];
				var objs = fov.Objects.ToArray();
				var iter = Numbers.GetDataIter(fov, objs);
				var tup = new Tuple<int, DataDump2>(0, new DataDump2());
				if (iter.MoveNext()) tup = iter.Current;
				DataDump2[] dump;
				if (!tup.Item2.IsEmpty)
				{
					dump = new DataDump2[objs.Length + 1];
					dump[tup.Item1] = tup.Item2;
					while (iter.MoveNext())
					{
						tup = iter.Current;
						dump[tup.Item1] = tup.Item2;
					}

					mem.Position = 0;
					mem.SetLength(0);

					bwriter.Write(dump);
					writer.WriteCustomData(TalridorReader.GetMeasurementsKeyFor(i), mem.ToArray());
				}
			}
		}
	}
}
#endif

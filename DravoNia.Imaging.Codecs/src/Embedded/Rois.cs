/*
 * Writes and reads one binary block of object ROIs, followed by their tracks and contacts. On
 * encode, tags that objects share (channel image, mask, ROI type, primary flag, outline and fill
 * colour) are stored once as fixed-size templates, and each object is written as a fixed-size
 * instance that holds its ID, label, location, extent and the index of its template. Decode
 * reverses this: it rebuilds each template as a tag table, then builds a Feature per instance, and
 * appends the decoded tracks. BuildSubsets groups features into named subsets by the labels in an
 * ObjectLabelManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
namespace DravoNia.Imaging.Codecs.Embedded
{
	/* Block
	 *     bytes:  0-1    Version
	 *     object ROIs    [count, templates, instances]
	 *     tracks and contacts
	 *     bytes:  4      Zero terminator
	 */
	public static class Rois
	{
		/// <summary>
		/// The write order (version, objects, tracks, 32-bit terminator) must match what
		/// DecodeWithTracks reads. A non-null scale multiplies X and width by XRes and Y and height
		/// by YRes.
		/// </summary>
		public static void EncodeWithTracks(Stream stream, FourRes scale, Feature[] objs, Feature[] tracks, Feature[] contacts)
		{
			ByteUtil.Write16(stream, 0); // Version
			Encode(stream, objs, scale);
			Tracks.Encode(stream, tracks, contacts);
			ByteUtil.Write32(stream, 0); // Zero-terminate block
		}

		private unsafe static void Encode(Stream outputStream, Feature[] objs, FourRes scale)
		{
			// The count is written even when it is zero, and Decode stops after reading a zero
			// count, so an empty list takes four bytes and has no template section.
			ByteUtil.Write32(outputStream, objs.Length);
			if (objs.Length <= 0)
				return;

			// Collect templates
			int[] instances = new int[objs.Length]; // Template-map
			// lookupId holds the template that matched last, so runs of alike objects skip the
			// search; a miss searches backwards from the newest. For example, tags A, A, B, A give
			// templates [A, B] and instances [0, 0, 1, 0].
			List<ObjTemplate> templates = new List<ObjTemplate>();
			templates.Add(new ObjTemplate(objs[0]));
			int lookupId = 0;
			for (int i = 1; i < objs.Length; ++i)
			{
				ObjTemplate template = templates[lookupId];
				if (template.Match(objs[i]))
					instances[i] = lookupId; // continue
				else // search again
				{
					int j = templates.Count - 1;
					for (; j >= 0; --j)
						if (templates[j].Match(objs[i]))
							break;
					if (j == -1) // not found
					{
						templates.Add(new ObjTemplate(objs[i]));
						instances[i] = lookupId = templates.Count - 1;
					}
					else
						instances[i] = lookupId = j;
				}
			}

			// Commit
			byte[] buffer = new byte[Math.Max(sizeof(ObjInstance), sizeof(ObjTemplate))];
			// One pinned buffer, sized for the larger struct, is reused for both kinds of record.
			// Each struct is copied in through a pointer and its raw bytes are written, so the
			// stream holds the machine's native byte order.
			fixed (byte* ptr = buffer)
			{
				ByteUtil.Write32(outputStream, templates.Count);
				var destTmpl = (ObjTemplate*) ptr;
				for (int i = 0; i < templates.Count; ++i)
				{
					*destTmpl = templates[i];
					outputStream.Write(buffer, 0, sizeof(ObjTemplate));
				}

				var destRoi = (ObjInstance*) ptr;
				if (scale != null)
				{
					for (int i = 0; i < objs.Length; ++i)
					{
						*destRoi = new ObjInstance(objs[i], scale.XRes, scale.YRes, instances[i]);
						outputStream.Write(buffer, 0, sizeof(ObjInstance));
					}
				}
				else
				{
					for (int i = 0; i < objs.Length; ++i)
					{
						*destRoi = new ObjInstance(objs[i], instances[i]);
						outputStream.Write(buffer, 0, sizeof(ObjInstance));
					}
				}
			}
		}

		public static Feature[] DecodeWithTracks(Stream source)
		{
			int version = ByteUtil.Read16(source);
			Feature[] objects = Decode(source);
			Feature[] tracks = Tracks.Decode(source);
			// Extend may give null, so an empty array is returned in that case.
			return ArrayUtil.Extend(objects,tracks) ?? new Feature[0];
		}

		private unsafe static Feature[] Decode(Stream source)
		{
			// Returning here, before the template count is read, mirrors Encode, which writes
			// nothing after a zero count.
			int count = ByteUtil.Read32(source);
			if (count <= 0)
				return new Feature[0];
			var rois = new List<Feature>();
			ObjInstance roi;

			// Read ROI info templates
			long nTemplates = ByteUtil.Read32(source);
			// Each template becomes a single Hashtable, and that same table object is passed to
			// every Feature that refers to the template.
			var infos = new List<Hashtable>();
			byte[] buffer = new byte[Math.Max(sizeof(ObjInstance), sizeof(ObjTemplate))];
			fixed (byte* ptr = buffer)
			{
				var roiTmpl = (ObjTemplate*) ptr;
				for (long i = 0; i < nTemplates; ++i)
				{
					ReadFully(source, buffer, sizeof(ObjTemplate));
					ObjTemplate info = *roiTmpl; // copy

					var table = new Hashtable();
					table["ChannelImg"] = info.Chan;
					table["Mask"] = info.Mask;
					table["ROI Type"] = info.GetTypeStr();
					if (info.Primary)
						table["PrimaryObject"] = true;
					// A colour of 0 means no colour, because GetColors writes 0 when none is
					// found. A fully transparent black colour is therefore never restored.
					if (info.Outline != 0)
						table["Color"] = Color.FromArgb(info.Outline);
					if (info.Fill != 0)
						table["Fill"] = Color.FromArgb(info.Fill);
					infos.Add(table);
				}

				// Read ROIs
				var roiInst = (ObjInstance*) ptr;
				for (int i = 0; i < count; ++i)
				{
					ReadFully(source, buffer, sizeof(ObjInstance));
					roi = *roiInst; // copy
					// The template index comes from the stream, so it is checked before it is used
					// as a list index.
					if (roi.Template < 0 || roi.Template >= infos.Count)
						throw new FormatException(string.Format("Object {0} refers to unknown template {1}.", i, roi.Template));
					// The name uses the label, or the object's position when the label is 0; for
					// example, label 0 at i = 3 gives "Object 3".
					rois.Add(new Feature(
						roi.Id,
						"Object " + (roi.Label == 0 ? i : roi.Label),
						roi.X,
						roi.Y,
						roi.Z,
						roi.T,
						roi.W,
						roi.H,
						roi.Label,
						infos[roi.Template]));
				}
			}
			return rois.ToArray();
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked for, so reading loops until the length is
		/// filled. A return of zero means the stream ended inside a record.
		/// </summary>
		private static void ReadFully(Stream source, byte[] buffer, int length)
		{
			int offset = 0;
			while (offset < length)
			{
				int read = source.Read(buffer, offset, length - offset);
				if (read <= 0)
					throw new EndOfStreamException();
				offset += read;
			}
		}

		/// <summary>
		/// When lm is null, neither branch runs and an empty array is returned. Subsets are keyed
		/// by label name, so different labels that share a name fall into one subset.
		/// </summary>
		public static Subset[] BuildSubsets(ObjectLabelManager lm, Feature[] objs, string type)
		{
			var subsets = new Dictionary<string, Subset>();
			Subset subset;
			ObjectLabel objLabel;

			// Only build subsets that have matching templates in the label manager.
			// The subset colors are taken from the template.
			LabelTemplate template = lm?.LabelTmpl;
			// With a label template that has labels, only its labels become subsets, even empty ones,
			// and objects whose label is not in it are dropped.
			if (template != null && template.Count > 0)
			{
				for (int i = 0; i < template.Count; ++i)
				{
					objLabel = (ObjectLabel) template.Labels[i];
					subset = new Subset {Name = objLabel.Name};
					subset.Tags["LabelColor"] = objLabel.Color;
					subset.Tags["LabelType"] = type;
					subsets[objLabel.Name] = subset;
				}

				foreach (Feature obj in objs)
				{
					objLabel = lm.LabelTable[obj] as ObjectLabel;
					if(objLabel != null &&
					   subsets.TryGetValue(objLabel.Name, out subset))
						subset.Objects.Add(obj);
				}
			}
			// If no template (or one without labels), label all the objects present.
			// The subset colors are taken from the labels.
			else if (lm != null)
			{
				for (int i = 0; i < objs.Length; ++i)
				{
					objLabel = lm.LabelTable[objs[i]] as ObjectLabel;
					if (objLabel != null)
					{
						if (!subsets.TryGetValue(objLabel.Name, out subset))
						{
							subset = new Subset {Name = objLabel.Name};
							subset.Tags["LabelColor"] = objLabel.Color;
							subset.Tags["LabelType"] = type;
							subsets[objLabel.Name] = subset;
						}
						subset.Objects.Add(objs[i]);
					}
				}
			}

			return new List<Subset>(subsets.Values).ToArray();
		}

		/// <summary>
		/// The 106-byte explicit layout fixes the on-disk record: two GUIDs, 64 bytes of type text,
		/// its length byte, the primary flag, then two packed ARGB ints at offsets 98 and 102.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 106)]
		private unsafe struct ObjTemplate
		{
			[FieldOffset(00)] public Guid Chan;
			[FieldOffset(16)] public Guid Mask;

			[FieldOffset(32)] public fixed byte Type[64]; //! UTF-8 string
			[FieldOffset(96)] public byte TypeLen; //! Length in bytes of type string
			[FieldOffset(97)] public bool Primary;
			[FieldOffset(98)] public int Outline;
			[FieldOffset(102)] public int Fill;

			public ObjTemplate(Feature f)
			{
				IModel img = f.Tags["ChannelImg"] as IModel;
				Chan = img?.ID ?? Guid.Empty;

				img = f.Tags["Mask"] as IModel;
				Mask = img?.ID ?? Guid.Empty;

				TypeLen = 0;
				string type = f.Tags["ROI Type"] as string;
				if (!String.IsNullOrEmpty(type))
				{
					fixed (char* ptr = type)
					fixed (byte* tmplPin = Type)
					{
						int charsRead = type.Length;
						TypeLen = (byte) StringUtil.WriteUtf8(ptr, ref charsRead, tmplPin, 64, false);
					}
				}

				Primary = f.Tags.Contains("PrimaryObject");
				GetColors(f, out Outline, out Fill);
			}

			public string GetTypeStr()
			{
				if (TypeLen == 0)
					return null;
				// UTF8Encoding(false, false) replaces invalid bytes rather than throwing.
				fixed (byte* typePin = Type)
					return new string((sbyte*) typePin, 0, TypeLen, new UTF8Encoding(false, false));
			}

			/// <summary>
			/// This checks the same fields that the constructor stores, so a match means the
			/// feature would produce an identical template. A null type and an empty type both
			/// match TypeLen 0.
			/// </summary>
			public bool Match(Feature f)
			{
				IModel img = f.Tags["ChannelImg"] as IModel;
				if (Chan != (img?.ID ?? Guid.Empty))
					return false;

				img = f.Tags["Mask"] as IModel;
				if (Mask != (img?.ID ?? Guid.Empty))
					return false;

				string type = f.Tags["ROI Type"] as string;
				if (!String.IsNullOrEmpty(type))
				{
					if(GetTypeStr() != type)
						return false;
				}
				else if (TypeLen != 0)
					return false;

				if (Primary != f.Tags.Contains("PrimaryObject"))
					return false;

				int outline, fill;
				GetColors(f, out outline, out fill);
				return Outline == outline && Fill == fill;
			}

			private static void GetColors(Feature f, out int outline, out int fill)
			{
				outline = fill = 0;
				// A "ROI Settings" tag takes precedence over the "Color" and "Fill" tags. It is
				// read dynamically, so OutlineColor and FillColor are resolved at run time on
				// whatever object is stored there.
				dynamic settings = f.Tags["ROI Settings"];
				if (settings != null)
				{
					outline = settings.OutlineColor.ToArgb();
					fill = settings.FillColor.ToArgb();
				}
				else
				{
					if (f.Tags.Contains("Color"))
						outline = ((Color) f.Tags["Color"]).ToArgb();
					if (f.Tags.Contains("Fill"))
						fill = ((Color) f.Tags["Fill"]).ToArgb();
				}
			}
		}
		/// <summary>
		/// 48 bytes: a 16-byte GUID, seven 4-byte label and coordinate fields, and the 4-byte
		/// template index.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 48)]
		private struct ObjInstance
		{
			[FieldOffset(00)] public Guid Id;
			[FieldOffset(16)] public int Label;
			[FieldOffset(20)] public float X;
			[FieldOffset(24)] public float Y;
			[FieldOffset(28)] public float Z;

			[FieldOffset(32)] public float T;
			[FieldOffset(36)] public float W;
			[FieldOffset(40)] public float H;

			[FieldOffset(44)] public int Template; // index of template

			public ObjInstance(Feature f, int template)
			{
				Id = f.ID;
				Label = f.Label;
				FourCoord loc = f.Location;
				FourSpace ext = f.Extent;
				// Coordinates are narrowed from double to float, so values lose precision when
				// they pass through the stream.
				X = (float) loc.X;
				Y = (float) loc.Y;
				Z = (float) loc.Z;
				T = (float) loc.T;
				W = (float) ext.Width;
				H = (float) ext.Height;
				Template = template;
			}

			// Used when a scale is given.
			public ObjInstance(Feature f, double sx, double sy, int template)
			{
				Id = f.ID;
				Label = f.Label;
				FourCoord loc = f.Location;
				FourSpace ext = f.Extent;
				// Only X, Y, width and height are scaled; Z and T keep their raw values. For
				// example, X = 10 with sx = 0.5 stores 5.
				X = (float) (loc.X * sx);
				Y = (float) (loc.Y * sy);
				Z = (float) loc.Z;
				T = (float) loc.T;
				W = (float) (ext.Width * sx);
				H = (float) (ext.Height * sy);
				Template = template;
			}
		}
	}
}

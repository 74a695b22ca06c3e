/*
 * Writes an array of volume objects to a binary stream and reads them back. Encode writes a small
 * header, then a deduplicated table of channel, mask and field ID triples, then one fixed-layout
 * record per object, each followed by its voxel mask packed one bit per voxel. Decode reads the
 * same sequence in the same order and rebuilds each mask as a stack of 0/255 images. The two
 * private structs are copied to and from a shared byte buffer through pointers, so their explicit
 * layouts define the record bytes in the stream.
 */
using FENDEVO;
using DravoNia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace DravoNia.Imaging.Codecs.Embedded
{
    public static class Volumes
    {
        // bytes [0 .. 1]     | Version (int16)
        // bytes [2 .. 5]     | Decimal point positions (int32)
        // bytes [6 .. 9]     | HeaderTemplates length
        // bytes [10 .. 13]   | VolumeObjectStructs length

        // bytes [... length]       | Header templates
        // bytes [... 58-byte size] | Volume object structs, previously described VolumeObjectStruct
        // bytes [... depends]      | VolumeObject contents flattened out, 1 bit per pixel

        [StructLayout(LayoutKind.Explicit, Size = 48)]
        private struct VolumeObjectTemplate
        {
            /// <summary>
            /// Three GUIDs fill the 48 bytes exactly; objects sharing all three IDs refer to one
            /// stored copy by index instead of repeating them.
            /// </summary>
            [FieldOffset(0)] public Guid ChanID;
            [FieldOffset(16)] public Guid MaskID;
            [FieldOffset(32)] public Guid FieldID;

            public VolumeObjectTemplate(VolumeObject v)
            {
                this.ChanID = v.ChannelID;
                this.MaskID = v.MaskID;
                this.FieldID = v.FieldID;
            }

            /// <summary>
            /// Equality on all three IDs decides in Encode whether an object can reuse this
            /// template.
            /// </summary>
            public bool Match(VolumeObject other)
            {
                return this.ChanID == other.ChannelID &&
                    this.MaskID == other.MaskID &&
                    this.FieldID == other.FieldID;
            }
        }

        [StructLayout(LayoutKind.Explicit, Size = 58)]
        private struct VolumeObjectStruct
        {
            /// <summary>
            /// Encode and Decode copy this struct byte for byte, so changing an offset or the Size
            /// changes the stream format and existing data would no longer read correctly.
            /// </summary>
            [FieldOffset(0)] public Guid Id;
            // Position
            [FieldOffset(16)] public float X;
            [FieldOffset(20)] public float Y;
            [FieldOffset(24)] public float Z;
            [FieldOffset(28)] public float T;
            // Size of voxel mask within the file
            [FieldOffset(32)] public int Width;
            [FieldOffset(36)] public int Height;
            [FieldOffset(40)] public int Depth;
            // Color settings
            [FieldOffset(44)] public int alpha;
            [FieldOffset(48)] public byte red;
            [FieldOffset(52)] public byte green;
            [FieldOffset(53)] public byte blue;
            // Template used to load volume
            [FieldOffset(54)] public int Template;

            /// <summary>
            /// Width, Height and Depth are taken from the object's mask stack, and Decode uses them
            /// to size the packed mask that follows this record.
            /// </summary>
            public VolumeObjectStruct(VolumeObject v, int template)
            {
                this.Id = v.ID;
                this.X = v.X;
                this.Y = v.Y;
                this.Z = v.Z;
                this.T = v.T;
                this.Width = v.Stack.Width;
                this.Height = v.Stack.Height;
                this.Depth = v.Stack.NumImages;
                this.red = v.Color.R;
                this.green = v.Color.G;
                this.blue = v.Color.B;
                this.alpha = v.Color.A;
                this.Template = template;
            }

            /// <summary>
            /// Dimensions and colour come from the record, the three IDs from the template the
            /// record indexes, and the rebuilt stack goes to the VolumeObject constructor.
            /// </summary>
            public VolumeObject SetupVolumeObject(SVImageStack stack, VolumeObjectTemplate template)
            {
                var r = new VolumeObject(stack);

                r.ID = this.Id;
                // Position, including T, is saved from whole samples and restored as saved.
                r.X = (int)this.X;
                r.Y = (int)this.Y;
                r.Z = (int)this.Z;
                r.T = (int)this.T;
                r.Width = this.Width;
                r.Height = this.Height;
                r.Depth = this.Depth;
                // Color.FromArgb throws ArgumentException if a stored component is outside 0 to
                // 255.
                r.Color = Color.FromArgb(this.alpha, this.red, this.green, this.blue);
                r.MaskID = template.MaskID;
                r.ChannelID = template.ChanID;
                r.FieldID = template.FieldID;

                return r;
            }
        }

        /// <summary>
        /// Write order must match Decode: version and decimal field (both 0), template count,
        /// object count, template table, then each record with its mask, then a trailing zero word.
        /// </summary>
        public static unsafe void Encode(Stream stream, VolumeObject[] volObjects)
        {
            ByteUtil.Write16(stream, 0);
            ByteUtil.Write32(stream, 0);

            // With no objects both counts are written as 0 and the method returns before the
            // trailing word.
            if (volObjects.Length == 0)
            {
                ByteUtil.Write32(stream, 0);
                ByteUtil.Write32(stream, 0);
                return;
            }

            // Figure out what template to apply to volume objects
            var assignments = new int[volObjects.Length];
            var templates = new List<VolumeObjectTemplate>();

            // Object 0 always takes template 0, which the default 0 in assignments already
            // records.
            templates.Add(new VolumeObjectTemplate(volObjects[0]));
            var curIndex = 0;
            for (int i = 1; i < volObjects.Length; i++)
            {
                // The most recently used template is checked first, so runs of matching objects
                // skip the search; otherwise all templates are searched from the newest, and a new
                // one is added only when none matches. Example: objects with IDs A, A, B, A give
                // templates [A, B] and assignments [0, 0, 1, 0].
                var cur = templates[curIndex];
                if (cur.Match(volObjects[i]))
                {
                    assignments[i] = curIndex;
                }
                else
                {
                    int existing;
                    for (existing = templates.Count - 1; existing >= 0; existing--)
                    {
                        if (templates[existing].Match(volObjects[i]))
                        {
                            break;
                        }
                    }

                    if (existing == -1)
                    {
                        templates.Add(new VolumeObjectTemplate(volObjects[i]));
                        assignments[i] = curIndex = templates.Count - 1;
                    }
                    else
                    {
                        assignments[i] = curIndex = existing;
                    }
                }
            }
            // Write out template count and object count

            var headerBuffer = new byte[Math.Max(sizeof(VolumeObjectStruct), sizeof(VolumeObjectTemplate))];
            // One buffer sized for the larger struct is reused; each struct is written through a
            // pointer into it and only that struct's own size is sent to the stream.
            fixed(byte* u = headerBuffer)
            {
                ByteUtil.Write32(stream, templates.Count);
                ByteUtil.Write32(stream, volObjects.Length);
                // Write out templates

                var templateStruct = (VolumeObjectTemplate*)u;
                for (var i = 0; i < templates.Count; i++)
                {
                    *templateStruct = templates[i];
                    stream.Write(headerBuffer, 0, sizeof(VolumeObjectTemplate));
                }

                var objOut = (VolumeObjectStruct*)u;
                for (var i = 0; i < volObjects.Length; i++)
                {
                    *objOut = new VolumeObjectStruct(volObjects[i], assignments[i]);
                    stream.Write(headerBuffer, 0, sizeof(VolumeObjectStruct));
                    // Pack bits, write into output stream

                    int numVoxels = volObjects[i].Stack.NumImages * volObjects[i].Stack.Height * volObjects[i].Stack.Width;
                    // Always enough bytes for every bit. For 20 voxels that is 20 / 8 + 1 = 3
                    // bytes (24 bits); for 16 voxels also 3, one more than needed; for an empty
                    // mask 2. Decode computes the same count and must stay in step.
                    int numBytesToWrite = Math.Max(1, numVoxels / 8) + 1; // Add one to hold extra bits
                    var bits = new BitArray(numVoxels);

                    // Voxels are ordered image by image, then by pixel within each image, so bit
                    // index = image index * Width * Height + pixel index; any nonzero byte counts
                    // as set.
                    for (var j = 0; j < volObjects[i].Stack.NumImages; j++)
                    {
                        int imageOffset = j * volObjects[i].Stack.Height * volObjects[i].Stack.Width;
                        SVImage img = volObjects[i].Stack.GetImage(j);
                        for (var k = 0; k < img.Width * img.Height; k++)
                        {
                            IntPtr ptr = img.GetDataPtr();
                            bits[k + imageOffset] = System.Runtime.InteropServices.Marshal.ReadByte(ptr, k) > 0;
                        }
                    }

                    var num8Bytes = new byte[numBytesToWrite];
                    // BitArray.CopyTo packs bit 0 into the lowest bit of the first byte; bytes
                    // past those the bits need stay zero.
                    bits.CopyTo(num8Bytes, 0);
                    stream.Write(num8Bytes, 0, numBytesToWrite);
                }
            }

            // Write a bunch of zeros in case we want to add something to the file format later
            ByteUtil.Write32(stream, 0);
        }

        /// <summary>
        /// Version and decimal field are read and ignored, and the trailing zero word Encode writes
        /// is not consumed, so the stream is left just before it.
        /// </summary>
        public static unsafe VolumeObject[] Decode(Stream source)
        {
            // Get version number, allow comparisons in case we update the file format
            ByteUtil.Read16(source);
            // Get the number of decimal points to be preserved
            ByteUtil.Read32(source);
            // Get template count
            int templateCount = ByteUtil.Read32(source);
            // Get volume object count
            int numVolumeObjects = ByteUtil.Read32(source);

            var volumeObjects = new List<VolumeObject>();

            var structBuffer = new byte[Math.Max(sizeof(VolumeObjectStruct), sizeof(VolumeObjectTemplate))];
            VolumeObjectStruct objStruct;
            VolumeObjectTemplate tempStruct;

            // Negative counts are rejected, and on seekable streams so is a template table longer
            // than the remaining bytes, before any table is read.
            if (templateCount < 0 || numVolumeObjects < 0)
                throw new InvalidDataException("Invalid template or volume object count.");
            if (source.CanSeek && (long)templateCount * sizeof(VolumeObjectTemplate) > source.Length - source.Position)
                throw new InvalidDataException("Template count exceeds the available data.");

            var templates = new List<VolumeObjectTemplate>();
            fixed (byte* u = structBuffer)
            {
                // Both pointers alias the same buffer; each read overwrites it before the struct
                // is copied out by value.
                var objectPointer = (VolumeObjectStruct*)u;
                var templatePtr = (VolumeObjectTemplate*)u;

                for(var i = 0; i < templateCount; i++)
                {
                    ReadExactly(source, structBuffer, sizeof(VolumeObjectTemplate));
                    tempStruct = *templatePtr;
                    templates.Add(tempStruct);
                }

                for (var i = 0; i < numVolumeObjects; i++)
                {
                    // Read struct data
                    ReadExactly(source, structBuffer, sizeof(VolumeObjectStruct));
                    objStruct = *objectPointer;
                    // Dimensions are checked for sign and their product computed in 64 bits, so a
                    // mask over int.MaxValue voxels is rejected instead of wrapping; the template
                    // index must point into the table read above.
                    if (objStruct.Width < 0 || objStruct.Height < 0 || objStruct.Depth < 0)
                        throw new InvalidDataException("Invalid volume object dimensions.");
                    long numVoxels = (long)objStruct.Width * objStruct.Height * objStruct.Depth;
                    if (numVoxels > int.MaxValue)
                        throw new InvalidDataException("Volume object dimensions are too large.");
                    if (objStruct.Template < 0 || objStruct.Template >= templates.Count)
                        throw new InvalidDataException("Invalid volume object template index.");
                    // Read packed bits
                    // Some wackiness going on at the bottom edge of the image, because the rows aren't divisible by 8
                    // Need to pad out the last byte by one
                    int numBytesToRead = Math.Max(1, (int)numVoxels / 8) + 1; // Add one to hold extra bits
                    // Same byte count as Encode, so 20 voxels are read as 3 bytes; on seekable
                    // streams a mask longer than the remaining data is rejected before the buffer
                    // is allocated.
                    if (source.CanSeek && numBytesToRead > source.Length - source.Position)
                        throw new InvalidDataException("Volume object mask exceeds the available data.");
                    byte[] rowBytes = new byte[numBytesToRead];
                    ReadExactly(source, rowBytes, numBytesToRead);
                    // The BitArray holds numBytesToRead * 8 bits, at least numVoxels, so every
                    // index used below is in range.
                    var bits = new BitArray(rowBytes);
                    // Convert back to SVImageStack for convenience
                    var imgStack = new SVImageStack(objStruct.Depth);
                    for (var k = 0; k < objStruct.Depth; k++)
                    {
                        var imgData = new byte[objStruct.Width * objStruct.Height];

                        for (var j = 0; j < objStruct.Width * objStruct.Height; j++)
                        {
                            // Bit order mirrors Encode; set bits become 255 and clear bits 0,
                            // which Encode reads back the same way since it tests for nonzero.
                            imgData[j] = bits.Get(objStruct.Width * objStruct.Height * k + j) ? (byte)255 : (byte)0;
                        }

                        var img = new SVImage(imgData, objStruct.Width, objStruct.Height);
                        imgStack.SetImage(img, k);
                    }
                    // Construct volume objects from structures
                    var v = objStruct.SetupVolumeObject(imgStack, templates[objStruct.Template]);
                    volumeObjects.Add(v);
                }
            }

            return volumeObjects.ToArray();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; a read of zero before count
        /// bytes arrive throws EndOfStreamException, so truncated input fails instead of leaving
        /// old buffer contents in place.
        /// </summary>
        private static void ReadExactly(Stream source, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = source.Read(buffer, offset, count - offset);
                if (read <= 0)
                    throw new EndOfStreamException();
                offset += read;
            }
        }
    }
}

/*
 * Exposes connected-component labeling, centroid masks, object grouping and overlap removal, and
 * zone-of-influence (ZOI) computation as attributed operators. Each operator without a range calls
 * an overload that takes t, tLen, z, zLen covering the whole image. That overload checks its
 * inputs, prepares the output and gets per-image offsets. It then copies each 2D plane into a
 * reused SvImage buffer, passes the buffers to an ip call and writes the result plane back, with z
 * as the outer loop and t as the inner one. The ZOI and label-propagation loops also test the byte
 * width of each returned plane. The first plane that comes back at two bytes per pixel switches
 * the whole image to 16 bits through Force16UpTo, and 8-bit planes after it are widened, so one
 * image never holds planes of two widths. The labeling operators hand all work to CCLabel and run
 * no plane loop here.
 */
using System;
using DravoNia.Modeling;
using SvImage = FENDEVO.SVImage;
using FENDEVO;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;

namespace DravoNia.Imaging.Processors
{
    public partial class FendevoProcessor : OperatorBound
    {
        #region Labeling ops

        /// <summary>
        /// Passes connectivity 4, both images and every filter bound straight to CCLabel; no plane
        /// loop runs in this method. The Input attributes give each integer bound a lowest value of
        /// -1 and a default of -1, and each float bound the range -1 to 0 with a default of -1.
        /// </summary>
        [Operator("519F81E0-70CC-41c8-87AC-CDACE2C72F74", Name="Labeling (4-Connected)", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void Labeling4(
            Image mask,
            Image background,
            ref Image labeling,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxObjects,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int minSize,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxSize,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float minMean,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float maxMean,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float minStdev,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float maxStdev,
            [Input(MinValue=-1, MaxValue=Int32.MaxValue - 1, DefaultValue=-1)] int minPixelSum,
            [Input(MinValue=-1, MaxValue=Int32.MaxValue - 1, DefaultValue=-1)] int maxPixelSum)
        {
            // The trailing arguments are a false flag followed by the whole range: t from 0 over
            // mask.Span time points, z from 0 over mask.Depth planes. The null test only keeps
            // these argument expressions from dereferencing a null mask; the null is still passed
            // on to CCLabel.
            this.CCLabel(
                4,
                mask,
                background,
                ref labeling,
                maxObjects,
                minSize,
                maxSize,
                minMean,
                maxMean,
                minStdev,
                maxStdev,
                minPixelSum,
                maxPixelSum
                , false, 0, mask == null ? 0 : mask.Span, 0, mask == null ? 0 : mask.Depth
            );
        }

        /// <summary>
        /// Unfiltered 8-connected labeling. All three Labeling8 overloads share the same Name, and
        /// each is kept apart by its own Operator identifier and parameter list.
        /// </summary>
        [Operator("a9f17e4f-43b1-11db-a928-001111211d25", Name="Labeling (8-Connected)", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void Labeling8(Image input, ref Image labeling)
        {
            // The values -1, -1, -1, 0, 0 fill the positions of maxObjects, minSize, maxSize,
            // minCompactness and maxCompactness with the defaults that the filtered overload
            // declares. The two leading flags are false here, where the filtered overload passes
            // true.
            this.CCLabel(
                8,
                input,
                ref labeling,
                false,
                false,
                -1,
                -1,
                -1,
                0,
                0,
                false
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }

        /// <summary>
        /// Compactness bounds are limited to -1 through 1 and default to 0, and the integer bounds
        /// default to -1. This call differs from the unfiltered overload only in its two true flags
        /// and in forwarding these values instead of fixed ones.
        /// </summary>
        [Operator("aa473f70-43b1-11db-a538-001111211d25", Name="Labeling (8-Connected)", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void Labeling8(
            Image input,
            ref Image labeling,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxObjects,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int minSize,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxSize,
            [Input(MinValue=-1, MaxValue=1, DefaultValue=0)] float minCompactness,
            [Input(MinValue=-1, MaxValue=1, DefaultValue=0)] float maxCompactness)
        {
            this.CCLabel(
                8,
                input,
                ref labeling,
                true,
                true,
                maxObjects,
                minSize,
                maxSize,
                minCompactness,
                maxCompactness,
                false
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }

        /// <summary>
        /// Same call shape as Labeling4, but with connectivity 8. Mask and background go to the
        /// CCLabel overload that takes mean, standard-deviation and pixel-sum bounds, and the range
        /// is derived from mask alone.
        /// </summary>
        [Operator("F9FE7440-D937-4d8c-92C1-98E9CE772EC7", Name="Labeling (8-Connected)", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void Labeling8(
            Image mask,
            Image background,
            ref Image labeling,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxObjects,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int minSize,
            [Input(MinValue=-1, MaxValue=1000000, DefaultValue=-1)] int maxSize,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float minMean,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float maxMean,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float minStdev,
            [Input(MinValue=-1, MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:M")] float maxStdev,
            [Input(MinValue=-1, MaxValue=Int32.MaxValue - 1, DefaultValue=-1)] int minPixelSum,
            [Input(MinValue=-1, MaxValue=Int32.MaxValue - 1, DefaultValue=-1)] int maxPixelSum)
        {
            this.CCLabel(
                8,
                mask,
                background,
                ref labeling,
                maxObjects,
                minSize,
                maxSize,
                minMean,
                maxMean,
                minStdev,
                maxStdev,
                minPixelSum,
                maxPixelSum
                , false, 0, mask == null ? 0 : mask.Span, 0, mask == null ? 0 : mask.Depth
            );
        }

        /// <summary>
        /// Whole-image form of the ranged overload below. Its Input attribute caps pixelVal at 0
        /// with a default of -1, and the value is forwarded unchanged.
        /// </summary>
        [Operator("6E1901B7-7D41-4a75-AD2B-3D18603362C4", Name = "Create Object Centroid Mask", Group = "Labeling")]
        [Help("labelingoperations.html")]
        public void ObjectsToPoints(Image input, ConnectType connectType, ref Image output, 
            [Input(MaxValue=0, DefaultValue=-1, Description="#MaxValue=+0:I")] int pixelVal)
        {
            this.ObjectsToPoints(
                input, 
                connectType,
                ref output, 
                pixelVal
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Ranged form, called by the operator above with the whole image. It processes tLen time
        /// points starting at t and zLen planes starting at z, handling each (z, t) pair as one 2D
        /// plane.
        /// </summary>
        public void ObjectsToPoints(Image input, ConnectType connectType, ref Image output, int pixelVal, int t, int tLen, int z, int zLen)
        {
            // CheckImage runs first and PrepOutput second. Output's offsets are read only after
            // PrepOutput, because output is passed by ref and that call may assign it a new
            // instance.
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            // Input and output each get their own offsets for the same range. The loop adds these
            // offsets to its zero-based indices, so plane (i, j) of the range is read at (inZ+i,
            // inT+j) and written at (outZ+i, outT+j).
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            // Both buffers are allocated once, sized from their images' width, height and
            // precision, and reused for every plane. The using blocks dispose them even if a call
            // inside the loop throws.
            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                // With zLen or tLen equal to 0, the loop body never runs and output keeps whatever
                // PrepOutput left in it.
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        // The connectType enum reaches ip as its integer value, and pixelVal is
                        // passed through unchanged.
                        ip.CreateObjectCentroidMask(spatial, (int)connectType, spatialOut, pixelVal);
                        // Output is refilled from spatialOut on every pass. Because spatialOut is
                        // not cleared between planes, anything the call leaves untouched carries
                        // over from the previous plane.
                        output.SetPixels(outZ + i, outT + j, spatialOut.GetData());
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form. pixelVal is capped at 0 and defaults to -1, as for the object centroid
        /// mask.
        /// </summary>
        [Operator("A4C6ECDE-E6E0-4158-931D-8B99A0C2195B", Name="Create Field Centroid Mask", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void FieldToPoint(
            Image input,
            ConnectType connectType,
            ref Image output,
            [Input(MaxValue=0, DefaultValue=-1, Description="MaxValue=+0:I")] int pixelVal)
        {
            FieldToPoint(
                input,
                connectType,
                ref output,
                pixelVal
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Same single-input plane loop as ObjectsToPoints; only the ip call differs,
        /// ip.CreateFieldCentroidMask instead.
        /// </summary>
        public void FieldToPoint(Image input, ConnectType connectType, ref Image output, int pixelVal, int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        ip.CreateFieldCentroidMask(spatial, (int)connectType, spatialOut, pixelVal);
                        output.SetPixels(outZ + i, outT + j, spatialOut.GetData());
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form. The range comes from referenceMask's Span and Depth, and objectMask is
        /// then checked against that same range.
        /// </summary>
        [Operator("779BCB28-CF9B-488f-87A5-658D2BB5F223", Name="Group Objects", Group="Labeling")]
        [Help("labelingoperations.html")]
        public void GroupObjects(Image referenceMask, Image objectMask, bool useZoi, ref Image output)
        {
            GroupObjects(
                referenceMask,
                objectMask,
                useZoi,
                ref output
                , 0, referenceMask == null ? 0 : referenceMask.Span, 0, referenceMask == null ? 0 : referenceMask.Depth
            );
        }
        /// <summary>
        /// Both masks are checked against one range, and output is prepared from referenceMask, not
        /// from objectMask.
        /// </summary>
        public void GroupObjects(Image referenceMask, Image objectMask, bool useZoi, ref Image output, int t, int tLen, int z, int zLen)
        {
            CheckImage(referenceMask, t, tLen, z, zLen);
            CheckImage(objectMask, t, tLen, z, zLen);
            PrepOutput(referenceMask, ref output, t, tLen, z, zLen);
            int inT, inZ;
            // Each image gets its own offsets, so the same range may sit at different stored
            // positions in referenceMask, objectMask and output.
            GetOffsets(referenceMask, t, tLen, z, zLen, out inT, out inZ);
            int inT2, inZ2;
            GetOffsets(objectMask, t, tLen, z, zLen, out inT2, out inZ2);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            // There is one buffer per image, each sized from its own image. Both input buffers are
            // reloaded on every plane before the call.
            using (SvImage spatial = new SvImage(referenceMask.Width, referenceMask.Height, referenceMask.Precision))
            using (SvImage spatial2 = new SvImage(objectMask.Width, objectMask.Height, objectMask.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(referenceMask.GetPixels(inZ+i, inT+j, true));
                        spatial2.SetData(objectMask.GetPixels(inZ2+i, inT2+j, true));
                        // useZoi is forwarded as given, and the result plane is taken from
                        // spatialOut.
                        ip.GroupObjects(spatial, spatial2, useZoi, spatialOut);
                        output.SetPixels(outZ + i, outT + j, spatialOut.GetData());
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form. The range comes from image1, and image2 is checked against it.
        /// </summary>
        [Operator("9A2BEE8C-D542-4db5-9BB6-6492E56EF65A", Name = "Remove Overlapped Objects", Group = "Labeling")]
        [Help("labelingoperations.html")]
        public void RemoveOverlappedObjects(Image image1, Image image2, ConnectType connectType, ref Image output)
        {
            RemoveOverlappedObjects(
                image1,
                image2,
                connectType,
                ref output
                , 0, image1 == null ? 0 : image1.Span, 0, image1 == null ? 0 : image1.Depth
            );
        }
        /// <summary>
        /// Same two-input plane loop as GroupObjects, with output prepared from image1. connectType
        /// is passed to ip.RemoveOverlappedObjects as its integer value.
        /// </summary>
        public void RemoveOverlappedObjects(Image image1, Image image2, ConnectType connectType, ref Image output, int t, int tLen, int z, int zLen)
        {
            CheckImage(image1, t, tLen, z, zLen);
            CheckImage(image2, t, tLen, z, zLen);
            PrepOutput(image1, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(image1, t, tLen, z, zLen, out inT, out inZ);
            int inT2, inZ2;
            GetOffsets(image2, t, tLen, z, zLen, out inT2, out inZ2);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(image1.Width, image1.Height, image1.Precision))
            using (SvImage spatial2 = new SvImage(image2.Width, image2.Height, image2.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(image1.GetPixels(inZ+i, inT+j, true));
                        spatial2.SetData(image2.GetPixels(inZ2+i, inT2+j, true));
                        ip.RemoveOverlappedObjects(spatial, spatial2, (int)connectType, spatialOut);
                        output.SetPixels(outZ + i, outT + j, spatialOut.GetData());
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form. The range comes from image1, and image2 is checked against it.
        /// </summary>
        [Operator("8E12003E-114A-4137-B49C-473AA52562BE", Name = "Remove NonOverlapped Objects", Group = "Labeling")]
        [Help("labelingoperations.html")]
        public void RemoveNonOverlappedObj(Image image1, Image image2, ConnectType connectType, ref Image output)
        {
            RemoveNonOverlappedObj(
                image1,
                image2,
                connectType,
                ref output
                , 0, image1 == null ? 0 : image1.Span, 0, image1 == null ? 0 : image1.Depth
            );
        }
        /// <summary>
        /// Same two-input plane loop as RemoveOverlappedObjects; only the ip call differs.
        /// </summary>
        public void RemoveNonOverlappedObj(Image image1, Image image2, ConnectType connectType, ref Image output, int t, int tLen, int z, int zLen)
        {
            CheckImage(image1, t, tLen, z, zLen);
            CheckImage(image2, t, tLen, z, zLen);
            PrepOutput(image1, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(image1, t, tLen, z, zLen, out inT, out inZ);
            int inT2, inZ2;
            GetOffsets(image2, t, tLen, z, zLen, out inT2, out inZ2);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(image1.Width, image1.Height, image1.Precision))
            using (SvImage spatial2 = new SvImage(image2.Width, image2.Height, image2.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(image1.GetPixels(inZ+i, inT+j, true));
                        spatial2.SetData(image2.GetPixels(inZ2+i, inT2+j, true));
                        ip.RemoveNonOverlappedObj(spatial, spatial2, (int)connectType, spatialOut);
                        output.SetPixels(outZ + i, outT + j, spatialOut.GetData());
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form of the ranged overload below; bounded is forwarded unchanged.
        /// </summary>
        [Operator("474EDDA0-27E9-46cf-B230-D3B86D0D68DA", Name = "Propagate ZOI Labels", Group = "Labeling")]
        [Help("labelingoperations.html")]
        public void PropagateZoi8Labels(Image input, ref Image output, bool bounded)
        {
            PropagateZoi8Labels(input, ref output, bounded
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Unlike the other plane loops, this one reads both input and output into buffers before
        /// the call and writes both back after it. Input is therefore modified as well, and each
        /// image can be switched to 16 bits independently of the other.
        /// </summary>
        public void PropagateZoi8Labels(Image input, ref Image output, bool bounded, int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, output.Precision))
            {
                // There is one flag per image, recording whether that image was switched to 16
                // bits during this call. Once set, a flag stays set for the rest of the loop.
                bool sixteenBitIn = false;
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ + i, inT + j, true));
                        // The current output plane is loaded into spatialOut, so the call starts
                        // from output's stored contents rather than from whatever the previous
                        // plane left in the buffer.
                        spatialOut.SetData(output.GetPixels(outZ + i, outT + j, true));

                        // Both buffers are read back after this call, so the loop does not depend
                        // on which of them the call changes.
                        ip.PropagateZoi8Labels(spatial, spatialOut, bounded);

                        // The width of a returned plane is inferred from its byte count. For a
                        // 640x480 plane of 307200 pixels, 614400 bytes divides to 2 and marks the
                        // plane as 16-bit, while 307200 bytes divides to 1. Because this is
                        // integer division, any length that does not divide to exactly 2 takes the
                        // 8-bit path.
                        byte[] data = spatial.GetData();
                        bool is16Bit = (data.Length / (spatial.Width * spatial.Height)) == 2;
                        if (is16Bit)
                        {
                            // Only the first 16-bit plane triggers the switch; 16-bit planes after
                            // it are stored as they are.
                            if (!sixteenBitIn)
                            {
                                Console.WriteLine("PropagateZoi8Labels: Converted {0} to 16-bit", input.Name);
                                // Force16UpTo receives (i, j) and tLen, so it widens exactly the
                                // planes already written in z-outer, t-inner order. With tLen 3
                                // and the first 16-bit plane at i=1, j=2, it widens (0,0), (0,1),
                                // (0,2), (1,0) and (1,1), but not the current plane.
                                Force16UpTo(input, i, j, tLen, inZ, inT);
                                // Force16UpTo has already set the precision and widened the
                                // earlier planes, so every stored plane matches it.
                                input.Precision = 16;
                                sixteenBitIn = true;
                            }
                        }
                        else if (sixteenBitIn)
                        {
                            // Once the image is at 16 bits, an 8-bit plane returned later is
                            // widened before it is stored, so its length matches the image's
                            // precision.
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        // Input is written back after every call, whichever width the plane has.
                        input.SetPixels(inZ + i, inT + j, data);

                        // The same width test and switch are repeated for output, using its own
                        // flag and offsets.
                        data = spatialOut.GetData();
                        is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            if (!sixteenBitOut)
                            {
                                Console.WriteLine("PropagateZoi8Labels: Converted {0} to 16-bit", output.Name);
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                //If needed, return back to 8-bit.
                if (!sixteenBitIn && input.Precision == 16) input.Precision = 8;
                // Same rule for output as the line above applies to input: the precision is
                // lowered only when sixteenBitOut stayed false.
                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }

        #endregion

        #region ZOI ops

        /// <summary>
        /// Whole-image form; bounded is forwarded unchanged.
        /// </summary>
        [Operator("aac80830-43b1-11db-b832-001111211d25", Name="Compute ZOI (4-Connected)", Group="ZOI")]
        [Help("zoioperations.html")]
        public void ComputeZoi4(Image input, ref Image output, bool bounded)
        {
            ComputeZoi4(
                input,
                ref output,
                bounded
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Plane loop with a 16-bit switch on output only; input is read but never written.
        /// </summary>
        public void ComputeZoi4(Image input, ref Image output, bool bounded, int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            // spatialOut is created at 8 bits whatever output's precision is. The byte-count test
            // after each call detects any plane that comes back at two bytes per pixel.
            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, 8))
            {
                // Set once output has been switched to 16 bits, and it stays set for the rest of
                // the loop.
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        ip.ComputeZoi4(spatial, spatialOut, bounded);

                        byte[] data = spatialOut.GetData();
                        bool is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            // On the first 16-bit plane, earlier planes are widened and the
                            // precision raised before this plane is stored. The SetPixels call
                            // below therefore writes a 16-bit plane into a 16-bit image.
                            if (!sixteenBitOut)
                            {
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            // After the switch, any 8-bit plane is widened so that all stored
                            // planes keep one width.
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                // Output is set back to 8 bits only when it is at 16 bits and no plane in this
                // call came back 16-bit.
                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }

        /// <summary>
        /// Whole-image form of the 8-connected ZOI; bounded is forwarded unchanged.
        /// </summary>
        [Operator("aaf2e8c0-43b1-11db-9e0c-001111211d25", Name="Compute ZOI (8-Connected)", Group="ZOI")]
        [Help("zoioperations.html")]
        public void ComputeZoi8(Image input, ref Image output, bool bounded)
        {
            ComputeZoi8(
                input,
                ref output,
                bounded
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Same loop and 16-bit switch as ComputeZoi4, calling ip.ComputeZoi8 instead; the switch
        /// is also written to the console with output's name.
        /// </summary>
        public void ComputeZoi8(Image input, ref Image output, bool bounded, int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, 8))
            {
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        ip.ComputeZoi8(spatial, spatialOut, bounded);

                        byte[] data = spatialOut.GetData();
                        bool is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            if (!sixteenBitOut)
                            {
                                Console.WriteLine("ComputeZoi8: Converted {0} to 16-bit", output.Name);
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }

        /// <summary>
        /// Reads and rewrites, in place, every plane of the z-by-t rectangle that starts at (zOff,
        /// tOff), passing each through SpliceInNullMsb. Unlike the six-argument overload, it leaves
        /// Precision unchanged.
        /// </summary>
        private void Force16UpTo(Image image, int z, int t, int zOff, int tOff)
        {
            for (int i = 0; i < z; i++)
            {
                for (int j = 0; j < t; j++)
                {
                    image.SetPixels(
                        zOff+i, 
                        tOff+j, 
                        ByteUtil.SpliceInNullMsb(
                            image.GetPixels(zOff+i, tOff+j, true)
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Sets the image to 16 bits and converts every plane written before plane (z, t) in loop
        /// order (z outer, t inner over tLen planes) to two bytes per pixel. The planes are read
        /// first, because setting Precision discards the stored pixels.
        /// </summary>
        private void Force16UpTo(Image image, int z, int t, int tLen, int zOff, int tOff)
        {
            // Planes are buffered in loop order, so entry k of this list corresponds to plane (k /
            // tLen, k % tLen) relative to the offsets.
            var planes = new System.Collections.Generic.List<byte[]>();
            for (int i = 0; i <= z; i++)
            {
                // Rows before z are complete at tLen planes each, and row z stops before t, so
                // plane (z, t) itself is excluded. With z = 0 and t = 0 the list stays empty and
                // only Precision changes.
                int jEnd = i < z ? tLen : t;
                for (int j = 0; j < jEnd; j++)
                    planes.Add(image.GetPixels(zOff + i, tOff + j, true));
            }
            // Precision changes after every read and before any write, so each buffered plane is
            // stored back at the new precision.
            image.Precision = 16;
            // Worked example: with tLen 3, k = 4 maps to plane (1, 1), which is the fifth plane
            // gathered above.
            for (int k = 0; k < planes.Count; k++)
                image.SetPixels(zOff + k / tLen, tOff + k % tLen, ByteUtil.SpliceInNullMsb(planes[k]));
        }

        /// <summary>
        /// Whole-image form; bounded and doNotLabel are forwarded unchanged.
        /// </summary>
        [Operator("ab1dc94f-43b1-11db-af13-001111211d25", Name="Compute ZOI (Euclidian)", Group="ZOI")]
        [Help("zoioperations.html")]
        public void ComputeZoiEuclidian(Image input, ref Image output, bool bounded, bool doNotLabel)
        {
            ComputeZoiEuclidian(
                input,
                ref output,
                bounded,
                doNotLabel
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Same loop and 16-bit switch on output as ComputeZoi4, with doNotLabel also passed to
        /// ip.ComputeZoiEuclidian. No console message is written on the switch.
        /// </summary>
        public void ComputeZoiEuclidian(Image input, ref Image output, bool bounded, bool doNotLabel, 
            int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, 8))
            {
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        ip.ComputeZoiEuclidian(spatial, spatialOut, bounded, doNotLabel);

                        byte[] data = spatialOut.GetData();
                        bool is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            if (!sixteenBitOut)
                            {
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }

        /// <summary>
        /// Marked Ignore=true in its Operator attribute. It forwards input, background, both
        /// weights and bounded, with the range taken from input.
        /// </summary>
        [Operator("ab48d0f0-43b1-11db-a525-001111211d25", Name="Compute ZOI (Adaptive)", Group="ZOI", Ignore=true)]
        [Help("zoioperations.html")]
        public void ComputeZoiAdaptive(Image input, Image background, ref Image output, float minWeight, float maxWeight, bool bounded)
        {
            ComputeZoiAdaptive(
                input,
                background,
                ref output,
                minWeight,
                maxWeight,
                bounded
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Input and background are validated together through CheckImages, then the ZOI plane loop
        /// runs with a second input buffer holding background.
        /// </summary>
        public void ComputeZoiAdaptive(Image input, Image background, ref Image output, 
            float minWeight, float maxWeight, bool bounded, int t, int tLen, int z, int zLen)
        {
            CheckImages(input, background, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int inT2, inZ2;
            GetOffsets(background, t, tLen, z, zLen, out inT2, out inZ2);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatial2 = new SvImage(background.Width, background.Height, background.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, 8))
            {
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        // Background is read at its own offsets, for the same (i, j) as input.
                        spatial2.SetData(background.GetPixels(inZ2+i, inT2+j, true));
                        ip.ComputeZoiAdaptive(spatial, spatial2, spatialOut, minWeight, maxWeight, bounded);

                        byte[] data = spatialOut.GetData();
                        bool is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            if (!sixteenBitOut)
                            {
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }

        /// <summary>
        /// Three-input variant, also marked Ignore=true. It adds distXForm and takes its range from
        /// input.
        /// </summary>
        [Operator("ab73b180-43b1-11db-b306-001111211d25", Name="Compute ZOI (Adaptive)", Group="ZOI", Ignore=true)]
        [Help("zoioperations.html")]
        public void ComputeZoiAdaptive(Image input, Image background, Image distXForm, 
            ref Image output, float minWeight, float maxWeight, bool bounded)
        {
            ComputeZoiAdaptive(input, background, distXForm, ref output, minWeight, maxWeight, bounded
                , 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth
            );
        }
        /// <summary>
        /// Each of the three inputs is checked separately against the range and read at its own
        /// offsets. The result plane goes through the same 16-bit switch as in the other ZOI loops.
        /// </summary>
        public void ComputeZoiAdaptive(Image input, Image background, Image distXForm, ref Image output, 
            float minWeight, float maxWeight, bool bounded, int t, int tLen, int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            CheckImage(background, t, tLen, z, zLen);
            CheckImage(distXForm, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            int inT, inZ;
            GetOffsets(input, t, tLen, z, zLen, out inT, out inZ);
            int inT2, inZ2;
            GetOffsets(background, t, tLen, z, zLen, out inT2, out inZ2);
            int inT3, inZ3;
            GetOffsets(distXForm, t, tLen, z, zLen, out inT3, out inZ3);
            int outT, outZ;
            GetOffsets(output, t, tLen, z, zLen, out outT, out outZ);

            using (SvImage spatial = new SvImage(input.Width, input.Height, input.Precision))
            using (SvImage spatial2 = new SvImage(background.Width, background.Height, background.Precision))
            using (SvImage spatial3 = new SvImage(distXForm.Width, distXForm.Height, distXForm.Precision))
            using (SvImage spatialOut = new SvImage(output.Width, output.Height, 8))
            {
                bool sixteenBitOut = false;
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        spatial.SetData(input.GetPixels(inZ+i, inT+j, true));
                        spatial2.SetData(background.GetPixels(inZ2+i, inT2+j, true));
                        spatial3.SetData(distXForm.GetPixels(inZ3+i, inT3+j, true));
                        ip.ComputeZoiAdaptive(spatial, spatial2, spatial3, spatialOut, minWeight, maxWeight, bounded);

                        byte[] data = spatialOut.GetData();
                        bool is16Bit = (data.Length / (spatialOut.Width * spatialOut.Height)) == 2;
                        if (is16Bit)
                        {
                            if (!sixteenBitOut)
                            {
                                Force16UpTo(output, i, j, tLen, outZ, outT);
                                output.Precision = 16;
                                sixteenBitOut = true;
                            }
                        }
                        else if (sixteenBitOut)
                        {
                            data = ByteUtil.SpliceInNullMsb(data); 
                        }
                        output.SetPixels(outZ+i, outT+j, data);
                    }
                }

                if (!sixteenBitOut && output.Precision == 16) output.Precision = 8;
            }
        }
        #endregion
    }
}

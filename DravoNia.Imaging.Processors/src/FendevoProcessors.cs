/*
 * Applies 2D morphology and filtering routines plane by plane to images whose planes are indexed
 * by a time position t and a depth position z, and writes each result into an output image. Most
 * operators come as a pair: a short overload that forwards the whole image, and a range overload
 * that does the work. The range overload calls CheckImage, then PrepOutput, then GetOffsets for
 * the input and for the output, and only then reads the output's size. That order must be kept.
 * Two SVImage buffers are reused for every plane and are disposed when the loops finish.
 */
using System;


using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using FENDEVO;


namespace DravoNia.Imaging.Processors
{
    #region FENDEVOProcessor

    /// <summary>
    /// A processor for FENDEVO operators.
    /// </summary>
    public partial class FendevoProcessor : OperatorBound
    {
        /// <summary>
        /// Erodes each selected plane with a disc kernel of kernelSize. Callers give the range
        /// themselves: a start t with tLen planes and a start z with zLen planes. For t = 2, tLen =
        /// 3, z = 1, zLen = 2 the loops visit 2 × 3 = 6 planes, taking all three t positions of the
        /// first depth before moving on to the second.
        /// </summary>
        public void ErodeDisc(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Validation comes first, so the requested range is checked against the input before
            // the output is prepared from it.
            CheckImage(input,t, tLen, z, (int)zLen);
            // output is passed by ref, so PrepOutput may replace the caller's image. It must run
            // before output.Width, output.Height and output.Precision are read for svOut below.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // Offsets are resolved per image, so the input and the output need not store a given t
            // and z at the same plane index. inT and inZ shift the loop counters into the input's
            // own planes.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // outT and outZ play the same part for the output: the plane read from input at (inZ +
            // iz, inT + it) is written to output at (outZ + iz, outT + it).
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // One input buffer and one output buffer are sized once and reused for every plane.
            // Every plane must therefore have its image's Width, Height and Precision. The using
            // statements dispose both buffers even if a call inside the loop throws.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // GetPixels takes the z index before the t index. Swapping them would read
                        // a different plane whenever the two offsets or counters differ.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The same kernelSize is used for every plane in the range, so all planes
                        // are eroded alike.
                        ip.ErodeDisc(svInp, (int)kernelSize, svOut);
                        // The result is stored in output before the next iteration loads new data
                        // into svInp and svOut. This is why one pair of buffers is enough for any
                        // number of planes.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale opening operation with a disc kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelSize">The size of the pixel window.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b7f0de0f-43b1-11db-bc14-001111211d25",
            Name = "Open Disc", Group = "Morphological", Ignore=false)]
        public void OpenDisc(Image input, int kernelSize, ref Image output)
        {
            // Covers the whole image: t runs from 0 over input.Span planes and z from 0 over
            // input.Depth planes. For Span 10 and Depth 4 that is 40 planes. With a null input the
            // null-conditional operators give lengths of 0 rather than failing here, and the null
            // input is still passed on to CheckImage.
            this.OpenDisc(input, kernelSize, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Follows the same check, prepare, offset and loop sequence as ErodeDisc, but applies an
        /// opening per plane. If tLen or zLen is 0 the loops do nothing, but PrepOutput has already
        /// run and both buffers are still constructed.
        /// </summary>
        public void OpenDisc(Image input, int kernelSize, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Must stay ahead of PrepOutput so that a range that is out of bounds for the input is
            // caught before the output is built or resized from it.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Any replacement image made here becomes the caller's output through the ref
            // parameter, and it is this image that the offsets and svOut are sized from.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // The input offsets are added to iz and it below, so the loop counters always start at
            // 0 whatever t and z are.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // The output is looked up with the same t, tLen, z and zLen as the input, so each
            // input plane has exactly one destination plane.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Buffers are allocated outside both loops. For a 40-plane run this means two
            // allocations rather than eighty.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // The outer loop is over z, so planes are read in the order (z0,t0),
                        // (z0,t1), … (z1,t0), and so on.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // kernelSize keeps the same value for every plane of the call.
                        ip.OpenDisc(svInp, (int)kernelSize, svOut);
                        // The output plane index mirrors the input plane index, offset by the
                        // output's own offsets.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale closing operation with a disc kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelSize">The size of the pixel window.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b81bbea1-43b1-11db-8223-001111211d25",
            Name = "Close Disc", Group = "Morphological", Ignore=false)]
        public void CloseDisc(Image input, int kernelSize, ref Image output)
        {
            // Passes the full range of the input. For an image with Span 1 and Depth 1 this
            // becomes a single plane at t = 0, z = 0.
            this.CloseDisc(input, kernelSize, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Closes each selected plane with a disc kernel, following the same check, prepare, offset
        /// and loop steps as the opening above.
        /// </summary>
        public void CloseDisc(Image input, int kernelSize, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Range checking happens against the input, not the output, because the output may not
            // exist yet or may be replaced by PrepOutput.
            CheckImage(input,t, tLen, z, (int)zLen);
            // PrepOutput receives the same range as CheckImage, so the output is prepared for
            // exactly the planes the loops will write.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // inT and inZ are the input's starting plane indices for t and z.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // outT and outZ are the output's starting plane indices. They are computed after
            // PrepOutput so that they refer to the image actually written.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // svInp takes the input's geometry and svOut the output's. The two are sized
            // independently, so they follow whatever size PrepOutput gave the output.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Each pass overwrites svInp with one plane, so no data from an earlier
                        // plane is carried into the next call.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The closing for the current plane is computed from svInp into svOut.
                        ip.CloseDisc(svInp, (int)kernelSize, svOut);
                        // The plane is committed to output before svOut is reused.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale dilate operation with an arc kernel
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="arc">The arc shape.</param>
        /// <param name="kernelAngleRadians">The kernel angle in radians.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b8469f30-43b1-11db-a02a-001111211d25",
            Name = "Arc Dilate", Group = "Morphological", Ignore=true)]
        public void ArcDilate(Image input, SVArc arc, float kernelAngleRadians, ref Image output)
        {
            // Forwards with t from 0 over input.Span planes and z from 0 over input.Depth planes.
            // The arc and the angle are passed through unchanged.
            this.ArcDilate(input, arc, kernelAngleRadians, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Dilates each selected plane with an arc-shaped kernel. The same SVArc instance and the
        /// same angle in radians are used for every plane. For a quarter turn the angle is π/2,
        /// about 1.5708.
        /// </summary>
        public void ArcDilate(Image input,
            SVArc arc, float kernelAngleRadians, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The same range validation as the other operators runs before any buffer exists.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Prepares output for the requested t and z range before its dimensions are used.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's starting indices for the loops below.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's starting indices. They may differ from the input's if the
            // output covers a different span of planes.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Two buffers are reused across all planes and disposed at the end of the using
            // blocks.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads the plane at depth inZ + iz and time inT + it into the working
                        // input buffer.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // arc is not copied or disposed here. The caller keeps it, and the same
                        // object goes to every plane.
                        ip.ArcDilate(svInp, arc, kernelAngleRadians, svOut);
                        // Stores the dilated plane at the matching output position.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale dilate operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel up.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b8717fc0-43b1-11db-a63d-001111211d25",
            Name = "Dilate 3x3 Up", Group = "Morphological", Ignore=false)]
        public void Dilate3x3Up(Image input, ref Image output)
        {
            // Runs over every plane of the input. With Span 3 and Depth 2, six planes are dilated.
            this.Dilate3x3Up(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Takes no kernel parameters; the kernel is fixed by the routine called. The range
        /// handling is identical to the operators above.
        /// </summary>
        public void Dilate3x3Up(Image input, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range must pass CheckImage before PrepOutput is allowed to touch the output.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Because output is ref, the caller may pass null or an existing image and still
            // receive the image that was written.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // The offsets translate the relative loop counters into the input's absolute plane
            // indices.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's absolute plane indices, paired one to one with the input's.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Each buffer holds one plane at a time, so memory use does not grow with tLen or
            // zLen.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // The z index comes before the t index in GetPixels, as in every loop in
                        // this class.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // This call needs no arguments besides the two buffers.
                        ip.Dilate3x3Up(svInp, svOut);
                        // With the outer loop over z, the output is filled depth by depth.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale dilate operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel down.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b89c875e-43b1-11db-9b16-001111211d25",
            Name = "Dilate 3x3 Down", Group = "Morphological", Ignore=false)]
        public void Dilate3x3Down(Image input, ref Image output)
        {
            // Expands to the full range: t = 0, tLen = Span, z = 0, zLen = Depth.
            this.Dilate3x3Down(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Same plane loop as Dilate3x3Up. Only the routine called per plane differs.
        /// </summary>
        public void Dilate3x3Down(Image input, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Validation comes first; nothing is allocated before it.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is prepared before any offset or size is taken from it.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // This is the input's starting t and z plane.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // This is the output's starting t and z plane.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Both buffers are sized once. Planes of differing size within one image are not
            // handled here.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads plane (inZ + iz, inT + it). For inZ = 0, inT = 0, zLen = 1 and
                        // tLen = 2 the loop reads (0,0) and then (0,1).
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // The current plane is dilated from svInp into svOut.
                        ip.Dilate3x3Down(svInp, svOut);
                        // The result is written to the paired output plane before the next read.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale dilate operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel center.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b8c767f0-43b1-11db-840d-001111211d25",
            Name = "Dilate 3x3 Center", Group = "Morphological", Ignore=false)]
        public void Dilate3x3Center(Image input, ref Image output)
        {
            // Forwards the whole image range. A null input yields zero lengths here instead of
            // failing at the property reads.
            this.Dilate3x3Center(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Centred variant of the 3-pixel dilation, with the same range loop as the Up and Down
        /// variants.
        /// </summary>
        public void Dilate3x3Center(Image input, ref Image output, 
            int t, int tLen, int z, int zLen)
        {
            // The range is checked against the input first.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is created or adjusted next, before its properties are read.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // The input offsets come before the output offsets, although neither depends on the
            // other.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // The output offsets must come after PrepOutput because they are read from the
            // prepared output.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Reusing the buffers means each call overwrites svOut. Only the copy written to
            // output survives an iteration.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Reads plane z = inZ + iz, t = inT + it of the input.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The centred dilation is applied to this plane only. Neighbouring planes
                        // are never combined.
                        ip.Dilate3x3Center(svInp, svOut);
                        // The plane index is mapped into the output through outZ and outT.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale erode operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel up.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b8f24880-43b1-11db-ba2e-001111211d25",
            Name = "Erode 3x3 Up", Group = "Morphological", Ignore=false)]
        public void Erode3x3Up(Image input, ref Image output)
        {
            // Processes every plane. For Span 0 or Depth 0 the loops run zero times.
            this.Erode3x3Up(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Erosion counterpart of Dilate3x3Up, using the same setup order and plane loop.
        /// </summary>
        public void Erode3x3Up(Image input, ref Image output, 
            int t, int tLen, int z, int zLen)
        {
            // CheckImage gets the same four range values that the loops later rely on.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is prepared for the same range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's plane offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's plane offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // The buffers are created once and disposed after the last plane.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // The current input plane is loaded into svInp.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The plane is eroded with the Up-anchored 3-pixel kernel routine.
                        ip.Erode3x3Up(svInp, svOut);
                        // The eroded plane is stored before the buffers are reused.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale erode operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel down.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b91d2911-43b1-11db-ad3e-001111211d25",
            Name = "Erode 3x3 Down", Group = "Morphological", Ignore=false)]
        public void Erode3x3Down(Image input, ref Image output)
        {
            // Delegates with the input's full Span and Depth.
            this.Erode3x3Down(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Erosion counterpart of Dilate3x3Down. The loop structure is the same as in the other
        /// operators.
        /// </summary>
        public void Erode3x3Down(Image input, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is validated against the input.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is readied, and may be replaced through the ref parameter.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // Resolves where the requested range starts in the input.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // Resolves where the requested range starts in the output.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // These per-call buffers are independent of any earlier call.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // z is the outer index and t the inner index for reading.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The Down-anchored erosion is applied to the current plane.
                        ip.Erode3x3Down(svInp, svOut);
                        // The result is written to the same relative plane of output.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale erode operation with a 3-pixel horizontal 
        /// line kernel where the origin is at the pixel center.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b94809a1-43b1-11db-b039-001111211d25",
            Name = "Erode 3x3 Center", Group = "Morphological", Ignore=false)]
        public void Erode3x3Center(Image input, ref Image output)
        {
            // Covers all planes of the input.
            this.Erode3x3Center(input, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Centred 3-pixel erosion over the requested planes.
        /// </summary>
        public void Erode3x3Center(Image input, ref Image output, 
            int t, int tLen, int z, int zLen)
        {
            // Validation must come before PrepOutput.
            CheckImage(input,t, tLen, z, (int)zLen);
            // PrepOutput must come before the output's size is read.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Two reusable single-plane buffers.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Reads one plane per iteration.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // Applies the centred erosion.
                        ip.Erode3x3Center(svInp, svOut);
                        // Writes the plane before the next iteration.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale angular dilate operation 
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The width of the kernel pixel window.</param>
        /// <param name="kernelHeight">The height of the kernel pixel window.</param>
        /// <param name="angleInRadians">The angle in radians.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b9731140-43b1-11db-9904-001111211d25",
            Name = "Angular Dilate", Group = "Morphological", Ignore=false)]
        public void AngularDilate(Image input, int kernelWidth, int kernelHeight, float angleInRadians, ref Image output)
        {
            // Forwards width, height and angle unchanged, with the whole t and z range.
            this.AngularDilate(input, kernelWidth, kernelHeight, angleInRadians, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Dilates each plane with a kernelWidth × kernelHeight kernel at angleInRadians. All three
        /// values are fixed for the whole call, so a 5 × 1 kernel at π/4 is used on every plane.
        /// </summary>
        public void AngularDilate(Image input,
            int kernelWidth, int kernelHeight, 
            float angleInRadians, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is checked before the output is prepared.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Readies the output for the same range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // Finds the input's start plane.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // Finds the output's start plane.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Buffers shared by every iteration.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads the next plane into svInp.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // The angle is passed as a float in radians; degrees must be converted by
                        // the caller, for example 30° ≈ 0.5236.
                        ip.AngularDilate(svInp, kernelWidth, kernelHeight, angleInRadians, svOut);
                        // Stores the dilated plane.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale angular erode operation.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The width of the kernel pixel window.</param>
        /// <param name="kernelHeight">The height of the kernel pixel window.</param>
        /// <param name="angleInRadians">The angle in radians.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b99df1cf-43b1-11db-9c20-001111211d25",
            Name = "Angular Erode", Group = "Morphological", Ignore=false)]
        public void AngularErode(Image input, int kernelWidth, int kernelHeight, float angleInRadians, ref Image output)
        {
            // Runs the angular erosion over the full Span and Depth.
            this.AngularErode(input, kernelWidth, kernelHeight, angleInRadians, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Angular erosion with the same parameter meaning and plane loop as AngularDilate.
        /// </summary>
        public void AngularErode(Image input,
            int kernelWidth, int kernelHeight, 
            float angleInRadians, ref Image output, 
            int t, int tLen, int z, int zLen)
        {
            // Validation runs first.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is prepared second.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets, taken after PrepOutput.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Reused per-plane buffers.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads plane (inZ + iz, inT + it).
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // Erodes it with the angled kernel.
                        ip.AngularErode(svInp, kernelWidth, kernelHeight, angleInRadians, svOut);
                        // Writes it to (outZ + iz, outT + it).
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a greyscale angular opening operation.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The width of the kernel pixel window.</param>
        /// <param name="kernelHeight">The height of the kernel pixel window.</param>
        /// <param name="angleInRadians">The angle in radians.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b9c8d261-43b1-11db-8f2d-001111211d25",
            Name = "Angular Open", Group = "Morphological", Ignore=false)]
        public void AngularOpen(Image input, int kernelWidth, int kernelHeight, float angleInRadians, ref Image output)
        {
            // Full-range wrapper for AngularOpen.
            this.AngularOpen(input, kernelWidth, kernelHeight, angleInRadians, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Angular opening over the requested planes. Each plane is handled on its own, with no
        /// dependence on other planes.
        /// </summary>
        public void AngularOpen(Image input,
            int kernelWidth, int kernelHeight, float angleInRadians, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Checks the range against the input.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Prepares the output for that range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's plane offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's plane offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Allocated once per call and disposed afterwards.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Copies the current plane into svInp.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The same width, height and angle are used for every plane.
                        ip.AngularOpen(svInp, kernelWidth, kernelHeight, angleInRadians, svOut);
                        // Stores the result plane.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }
 
        /// <summary>
        /// Performs a greyscale angular closing operation.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The width of the kernel pixel window.</param>
        /// <param name="kernelHeight">The height of the kernel pixel window.</param>
        /// <param name="angleInRadians">The angle in radians.</param>
        /// <param name="output">The output image.</param>
        [Help("morphologicaloperations.html")]
        [Operator("b9f3b2f0-43b1-11db-af34-001111211d25",
            Name = "Angular Close", Group = "Morphological", Ignore=false)]
        public void AngularClose(Image input, int kernelWidth, int kernelHeight, float angleInRadians, ref Image output)
        {
            // Full-range wrapper for AngularClose.
            this.AngularClose(input, kernelWidth, kernelHeight, angleInRadians, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Angular closing per plane, with the same sequence as AngularOpen.
        /// </summary>
        public void AngularClose(Image input,
            int kernelWidth, int kernelHeight, float angleInRadians, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is validated first.
            CheckImage(input, t, tLen, z, (int)zLen);
            // The output is prepared before it is inspected.
            PrepOutput(input, ref output, t, tLen, z, zLen);


            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Two single-plane buffers, reused across the loops.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads the current plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // Applies the angular closing to it.
                        ip.AngularClose(svInp, kernelWidth, kernelHeight, angleInRadians, svOut);
                        // Writes the closed plane to the output.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a convolution filter with the Gaussian kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="ciplKernelId">The CIPL kernel id.</param>
        /// <param name="output">The output image.</param>
        [Operator("ba1eba91-43b1-11db-a426-001111211d25",
            Name = "Gaussian Filter", Group = "Filtering", Ignore=true)]
        public void GaussianFilter(Image input, int ciplKernelId, ref Image output)
        {
            // Forwards the kernel id with the whole t and z range.
            this.GaussianFilter(input, ciplKernelId, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Filters each plane using the kernel selected by ciplKernelId. The id is passed through
        /// as given and is not checked here.
        /// </summary>
        public void GaussianFilter(Image input, int ciplKernelId, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is checked against the input.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is prepared for the range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Buffers sized from each image's width, height and precision.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Reads the next plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The same kernel id is used for every plane.
                        ip.GaussianFilter(svInp, ciplKernelId, svOut);
                        // Writes the filtered plane.
                        output.SetPixels(outZ + iz, outT + it, svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a convolution filter with the Laplacian kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernel">The pre-initialized SVKernel kernel.</param>
        /// <param name="output">The output image.</param>
        [Operator("ba499b1e-43b1-11db-872a-001111211d25",
            Name = "Laplacian Filter", Group = "Filtering", Ignore=true)]
        public void LaplacianFilter(Image input, SVKernel kernel, ref Image output)
        {
            // Forwards the caller's kernel object with the full range.
            this.LaplacianFilter(input, kernel, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Filters each plane with a caller-supplied SVKernel. The kernel is neither created nor
        /// disposed here, so the caller must keep it valid until this method returns.
        /// </summary>
        public void LaplacianFilter(Image input, SVKernel kernel,  ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is validated first.
            CheckImage(input, t, tLen, z, (int)zLen);
            // The output is readied next.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's start indices.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's start indices.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Per-call reusable buffers.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads one plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it, true) );
                        // The one kernel instance is shared by every plane of the call.
                        ip.LaplacianFilter(svInp, kernel, svOut);
                        // Stores the filtered plane.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Performs a convolution filter with a pre-initialized kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernel">The pre-initialized SVKernel kernel.</param>
        /// <param name="output">The output image.</param>
        [Operator("ba747bb0-43b1-11db-a002-001111211d25",
            Name = "Convolve 2D", Group = "Filtering", Ignore=true)]
        public void Convolve2D(Image input, SVKernel kernel, ref Image output)
        {
            // Full-range wrapper that passes the kernel through.
            this.Convolve2D(input, kernel, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// General 2D convolution of each plane with the caller's kernel. As with LaplacianFilter,
        /// the caller keeps ownership of the kernel.
        /// </summary>
        public void Convolve2D(Image input, SVKernel kernel, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Checks the range against the input.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Prepares the output for it.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Two buffers for the whole run.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads the plane at (inZ + iz, inT + it).
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // Convolves this plane with the caller's kernel.
                        ip.Convolve2D(svInp, kernel, svOut);
                        // Writes the result before the buffers are reused.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Filters an image using an average kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The kernel width.</param>
        /// <param name="kernelHeight">The kernel height.</param>
        /// <param name="output">The output image.</param>
        [Help("filteringoperations.html")]
        [Operator("ba9f5c40-43b1-11db-af28-001111211d25",
            Name = "Average Filter", Group = "Filtering", Ignore=false)]
        public void AverageFilter(Image input, int kernelWidth, int kernelHeight, ref Image output)
        {
            // This rectangular form is told apart from the square-kernel AverageFilter below by
            // its parameter list. The two also carry different Operator ids, though they share the
            // same display name.
            this.AverageFilter(input, kernelWidth, kernelHeight, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Averages each plane over a kernelWidth × kernelHeight window, for example 3 × 5 on every
        /// plane of the range.
        /// </summary>
        public void AverageFilter(Image input, int kernelWidth, int kernelHeight, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // The range is validated first.
            CheckImage(input,t, tLen, z, (int)zLen);
            // The output is prepared next.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Reused buffers.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Reads the current plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // Width and height are passed separately, so a non-square window is
                        // allowed.
                        ip.AverageFilter(svInp, kernelWidth, kernelHeight, svOut);
                        // Stores the averaged plane.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Filters an image using an average kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelSize">The kernel size.</param>
        /// <param name="output">The output image.</param>
        [Help("filteringoperations.html")]
        [Operator("89644be0-a596-11da-821d-001111211d25",
            Name = "Average Filter", Group = "Filtering", Ignore=false)]
        public void AverageFilter(Image input, int kernelSize, ref Image output)
        {
            // Square-window form: kernelSize alone sets the window. It forwards the full t and z
            // range.
            this.AverageFilter(input, kernelSize, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Same plane loop as the rectangular AverageFilter, but with one size value.
        /// </summary>
        public void AverageFilter(Image input, int kernelSize, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // Range validation.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Output preparation.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Buffers shared by the loops.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads one plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // Calls the single-size averaging routine; overload resolution picks it by
                        // the int argument count.
                        ip.AverageFilter(svInp, kernelSize, svOut);
                        // Writes the plane.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Filters an image using a binomial kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelWidth">The kernel width.</param>
        /// <param name="kernelHeight">The kernel height.</param>
        /// <param name="output">The output image.</param>
        [Help("filteringoperations.html")]
        [Operator("baca63e1-43b1-11db-a630-001111211d25",
            Name = "Binomial Filter", Group = "Filtering", Ignore=false)]
        public void BinomialFilter(Image input, int kernelWidth, int kernelHeight,
                                   ref Image output)
        {
            // Forwards width and height with the whole Span and Depth of the input.
            this.BinomialFilter(input, kernelWidth, kernelHeight,
                                ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }

        /// <summary>
        /// Applies a binomial filter with a kernelWidth × kernelHeight window to each plane of the
        /// range.
        /// </summary>
        public void BinomialFilter(Image input,
                                   int kernelWidth, int kernelHeight,
                                   ref Image output,
                                   int t, int tLen, int z, int zLen)
        {
            // Range validation.
            CheckImage(input,t, tLen, z, (int)zLen);
            // Output preparation.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inT;
            int inZ;
            // These are the input's offsets.
            GetOffsets(input, t, tLen, z, zLen,
                out inT, out inZ);

            int outT;
            int outZ;
            // These are the output's offsets.
            GetOffsets(output, t, tLen, z, zLen,
                out outT, out outZ);

            // Single-plane buffers reused for every plane.
            using (SVImage svInp = new SVImage(input.Width,
                                               input.Height,
                                               input.Precision))
            using (SVImage svOut = new SVImage(output.Width,
                                               output.Height,
                                               output.Precision))
                for (int iz = 0; iz < zLen; iz++)
                    for (int it = 0; it < tLen; it++)
                    {
                        // Loads the current plane.
                        svInp.SetData(input.GetPixels(inZ + iz, inT + it,
                            true) );
                        // The same width and height are used for every plane.
                        ip.BinomialFilter(svInp, kernelWidth, kernelHeight,
                            svOut);
                        // Writes the filtered plane.
                        output.SetPixels(outZ + iz, outT + it,
                            svOut.GetData() );
                    }
        }

        /// <summary>
        /// Filters an image using a binomial kernel.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="kernelSize">The kernel size.</param>
        /// <param name="output">The output image.</param>
        [Help("filteringoperations.html")]
        [Operator("898f2c70-a596-11da-be22-001111211d25",
            Name = "Binomial Filter", Group = "Filtering", Ignore=false)]
        public void BinomialFilter(Image input, int kernelSize, ref Image output)
        {
            // Square-window binomial filter over the whole image. It forwards kernelSize with t =
            // 0, tLen = Span, z = 0 and zLen = Depth to the range overload that takes a single
            // size.
            this.BinomialFilter(input, kernelSize, ref output,
                0, input?.Span ?? 0,
                0, input?.Depth ?? 0);
        }
    } // End Class

    #endregion // FENDEVOProcessor
} // End namespace

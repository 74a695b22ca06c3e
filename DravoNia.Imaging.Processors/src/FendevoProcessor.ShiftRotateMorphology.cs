/*
 * Runs a set of image operations over a range of z and t planes of an Image, one plane at a time,
 * and registers the public entry points as operators through attributes in the Arithmetic and
 * Morphological groups. Most operations come as a pair. The short overload covers the whole image,
 * with t from 0 over input.Span and z from 0 over input.Depth. It forwards to the ranged overload
 * that does the work. Each ranged overload calls CheckImage, then PrepOutput, then GetOffsets for
 * input and for output. For each plane it loads the pixels into a scratch SVImage, calls the
 * matching ip method with the operation's parameters and a second scratch SVImage, and writes that
 * scratch back into the matching plane of output. The two scratch images are shared across all
 * iterations of one call and are disposed when it returns.
 */
using System;

using DravoNia.Imaging;
using FENDEVO;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;

namespace DravoNia.Imaging.Processors
{
    public partial class FendevoProcessor : OperatorBound
    {
        /// <summary>
        /// Rightshift: WITHOUT POINTERS, Pixel Precission
        /// Dependantfunction : NONE
        /// </summary>
        public void RightShift(Image input1, int bitCount, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input1, t, tLen, z, zLen);
            // This runs after CheckImage and before any offset lookup. Output is passed by ref, so
            // the caller's variable may refer to a different Image once this returns. That is why
            // the output offsets below are taken only after this call.
            PrepOutput(input1, ref output, t, tLen, z, zLen);

            int input1TOffset, input1ZOffset;
            // These are the input offsets for the requested t and z start. The loops add z_i and
            // t_i to them, so step (z_i, t_i) of the range reads input plane (input1ZOffset + z_i,
            // input1TOffset + t_i).
            GetOffsets(input1, t, tLen, z, zLen, out input1TOffset, out input1ZOffset);

            int outputTOffset, outputZOffset;
            // GetOffsets is called again for output with the same range arguments because it takes
            // the image itself, and output's result need not match input's. Reads use the input
            // pair and writes use this pair.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // One scratch image per side is built once per call and reused for every plane. It is
            // sized from input1's width, height and precision, and the using blocks dispose it
            // whether the loops finish or throw.
            using (SVImage inputimg = new SVImage(input1.Width, input1.Height, input1.Precision))
            {
                // The output scratch is sized from output, not from input1, so it follows whatever
                // PrepOutput left in output.
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // z is the outer loop and t the inner one. With zLen = 2 and tLen = 3, the
                    // order is (z0,t0), (z0,t1), (z0,t2), (z1,t0), (z1,t1), (z1,t2), six planes in
                    // all. If either length is 0, no plane is read or written.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            // The plane's pixels are loaded into the reused input scratch.
                            // GetPixels takes the z index first and the t index second, the same
                            // order SetPixels uses below.
                            inputimg.SetData(input1.GetPixels(input1ZOffset + z_i, input1TOffset + t_i, true));
                            // bitCount goes through unchanged for every plane. The plane's result
                            // is taken from outputimg afterwards, since nothing is returned here.
                            ip.RightShift(inputimg, bitCount, outputimg);
                            // The result is written in the same iteration, before the next plane
                            // reuses outputimg.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        
         ///<summary>
        /// leftrotate() : LeftRotate, Pixel Precision
        /// Dependant functions: none
        /// Parameters :input1.input
        /// </summary> 
        [OperatorAttribute("b4810bae-43b1-11db-8731-001111211d25", Name="Left Rotate",Group = "Arithmetic", Ignore=false)] 
        [DravoNia.Modeling.Documentation.HelpAttribute("arithmeticoperations.html")] 
        public void LeftRotate(Image input1, int bitCount, ref Image output)
        { 
            // This covers the whole image, with t = 0, tLen = input1.Span, z = 0 and zLen =
            // input1.Depth. For Span 4 and Depth 10 that is 40 planes. A null input1 gives zero
            // lengths here instead of being dereferenced, and it is passed on to the ranged
            // overload's checks.
            LeftRotate(input1, bitCount, ref output, 0, input1 == null ? 0 : input1.Span, 0, input1 == null ? 0 : input1.Depth);
        } 

        /// <summary>
        /// This follows the same per-plane flow as RightShift but calls ip.LeftRotate. t and z pick
        /// the first plane, and tLen and zLen count planes from there, so t = 2 with tLen = 3
        /// touches t indices 2, 3 and 4.
        /// </summary>
        public void LeftRotate(Image input1, int bitCount, ref Image output, int t, int tLen, int z, int zLen)
        { 
            // Sanity checks
            CheckImage(input1, t, tLen, z, zLen);
            // Output may be replaced through the ref parameter, so it is prepared before its
            // offsets are read.
            PrepOutput(input1, ref output, t, tLen, z, zLen);

            int input1TOffset, input1ZOffset;
            GetOffsets(input1, t, tLen, z, zLen, out input1TOffset, out input1ZOffset);

            int outputTOffset, outputZOffset;
            // These are the output offsets, which can differ from the input ones. Step (z_i, t_i)
            // writes output plane (outputZOffset + z_i, outputTOffset + t_i).
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch pair is allocated once for all zLen × tLen planes rather than once per
            // plane.
            using (SVImage inputimg = new SVImage(input1.Width, input1.Height, input1.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // A zero zLen or tLen skips every plane, although both scratch images have
                    // already been built.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            // This overwrites the input scratch with the current plane, so nothing
                            // from the previous iteration carries over into the input side.
                            inputimg.SetData(input1.GetPixels(input1ZOffset + z_i, input1TOffset + t_i, true));
                            // The same bitCount is used for every plane of the range.
                            ip.LeftRotate(inputimg, bitCount, outputimg);
                            // The plane is stored before the next iteration reuses outputimg.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        ///<summary>
        /// rightrotate() : PixelPrecission RightRotate, No Pointers
        /// Dependant functions: none
        /// Parameters :input1.input
        /// </summary> 
        [DravoNia.Modeling.Documentation.HelpAttribute("arithmeticoperations.html")] 
        [OperatorAttribute("b4abec40-43b1-11db-8e25-001111211d25", Name="Right Rotate",Group = "Arithmetic", Ignore=false)] 
        public void RightRotate(Image input1, int bitCount, ref Image output)
         { 
             // This spans every plane: t from 0 over input1.Span and z from 0 over input1.Depth. A
             // null input1 becomes zero lengths rather than a dereference here.
             RightRotate(input1, bitCount, ref output, 0, input1==null?0:input1.Span, 0, input1==null?0:input1.Depth);
         }

        /// <summary>
        /// This is the same per-plane loop as the rotate and shift overloads above, with
        /// ip.RightRotate as the per-plane call.
        /// </summary>
        public void RightRotate(Image input1, int bitCount, ref Image output, int t, int tLen, int z, int zLen)
        { 
            // Sanity checks
            CheckImage(input1, t, tLen, z, zLen);
            // Runs after CheckImage, so the output is prepared for the same t/z range that was
            // just checked. It may swap the caller's output reference.
            PrepOutput(input1, ref output, t, tLen, z, zLen);

            int input1TOffset, input1ZOffset;
            GetOffsets(input1, t, tLen, z, zLen, out input1TOffset, out input1ZOffset);

            int outputTOffset, outputZOffset;
            // This is read after PrepOutput because output may now be a different Image from the
            // one passed in.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The input scratch takes its size and precision from input1, and each plane loaded
            // into it comes from input1.
            using (SVImage inputimg = new SVImage(input1.Width, input1.Height, input1.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // The order is outer over z and inner over t. For zLen = 1 and tLen = 5, the
                    // five t planes of the single z are handled in order.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            // Plane indices are the range start plus the loop counters, so the
                            // first plane read is (input1ZOffset, input1TOffset).
                            inputimg.SetData(input1.GetPixels(input1ZOffset + z_i, input1TOffset + t_i, true));
                            // bitCount is the only operation parameter and is the same for every
                            // plane.
                            ip.RightRotate(inputimg, bitCount, outputimg);
                            // The result lands in the output plane with the same loop position,
                            // offset by output's own offsets.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// dilate() :performs dilation operation on an image.
        /// Dependant functions: dilate(see above)
        /// </summary>
        /// <param name="input">image to perform the dilate operation</param>
        /// <param name="kernel">kernel to be applied in dilate operation</param>
        /// <param name="output">Resultant image</param>

        [DravoNia.Modeling.Documentation.HelpAttribute("morphologicaloperations.html")] 
        [OperatorAttribute("b4d6f3e1-43b1-11db-ad06-001111211d25", Name="Dilate",Group = "Morphological", Ignore=true)] 
        public void Dilate(Image input, SVKernel kernel, ref Image output)
        {
            // Forwards to the ranged SVKernel overload over every plane of input. The same kernel
            // object is used for each of them.
            Dilate(input, kernel, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth);
        }
 
        /// <summary>
        /// Runs the kernel-based dilate once per plane. The kernel is passed through untouched, so
        /// every plane in the range sees the same kernel.
        /// </summary>
        public void Dilate(Image input, SVKernel kernel, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output is prepared only after CheckImage has been called on input and the range, and
            // before its offsets are computed.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Both offset pairs come from the same t, tLen, z and zLen but from different images,
            // so they are kept apart.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // This scratch is reused for every plane. Its contents are replaced by SetData at the
            // start of each iteration.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // For zLen = 3 and tLen = 1, this makes three per-plane calls, one per z.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            // This loads input plane (inputZOffset + z_i, inputTOffset + t_i) into
                            // the scratch.
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The per-plane call gets the loaded scratch, the shared kernel and
                            // the output scratch to fill.
                            ip.Dilate(inputimg, kernel, outputimg);
                            // The plane is written back before the next iteration overwrites
                            // outputimg.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// dilate() :performs dilation operation on an image.
        /// Dependant functions: dilate(see above), none
        /// </summary>
        /// <param name="input">image to perform the dilate operation</param>
        /// <param name="kernelWidth">width of the kernel to apply dilation </param>
        /// <param name="kernelHeight"> height of the kernel to apply dilation</param>
        /// <param name="output">Resultant image</param>
        [OperatorAttribute("b501d470-43b1-11db-9817-001111211d25", Name="Dilate",Group = "Morphological", Ignore=false)]
        [Help("morphologicaloperations.html")]
         public void Dilate(Image input, int kernelWidth, int kernelHeight ,ref Image output)
        {
            // This is the whole-image form with a width and height pair. A null input yields tLen
            // = 0 and zLen = 0 here, and the ranged overload receives the null.
            Dilate(input, kernelWidth, kernelHeight, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }
 
        /// <summary>
        /// Same flow as the kernel overload, but kernelWidth and kernelHeight are passed to
        /// ip.Dilate for every plane instead of a kernel object.
        /// </summary>
        public void Dilate(Image input, int kernelWidth, int kernelHeight ,ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // The ref output may be replaced here, so later reads of output see the prepared
            // image.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // These output offsets set where each processed plane is stored, independent of where
            // it was read.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch images are allocated once, not per plane. With zLen = 4 and tLen = 5,
            // the same pair serves all 20 planes.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // z_i runs 0 to zLen - 1 and t_i runs 0 to tLen - 1. Each pair is visited
                    // once.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // Both kernel dimensions are passed unchanged for every plane.
                            ip.Dilate(inputimg, kernelWidth, kernelHeight, outputimg);
                            // The result is written to the matching output plane in the same step.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

         /// <summary>
        /// dilate() :performs dilation operation on an image.
        /// Dependant functions: dilate(see above), none
        /// </summary>
        /// <param name="input">image to perform the dilate operation</param>
        /// <param name="kernelSize">width of the kernel to apply dilation </param>
        /// <param name="output">Resultant image</param>
         [OperatorAttribute("b52cb500-43b1-11db-aa3f-001111211d25", Name="Dilate",Category = "PostProcessingCategory",Group = "Morphological", Ignore=false)]
         [Help("maskrefinementfunctiondefinitions.html")]
         public void Dilate(Image input, int kernelSize, ref Image output)
         {
             // This is the single-size variant over the whole image: t = 0..input.Span and z =
             // 0..input.Depth, or zero lengths for a null input.
             Dilate(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
         }

         /// <summary>
         /// Same loop shape as the width-and-height overload, but a single kernelSize is handed to
         /// ip.Dilate for each plane.
         /// </summary>
         public void Dilate(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
         {
             // Sanity checks
             CheckImage(input, t, tLen, z, zLen);
             // Preparation comes after CheckImage and before GetOffsets for output, which reads
             // the possibly replaced image.
             PrepOutput(input, ref output, t, tLen, z, zLen);

             int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
             GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
             // The output offsets are taken separately from the input offsets.
             GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

             // The scratch pair is sized from input and output respectively and is disposed at the
             // end of the call.
             using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
             {
                 using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                 {
                     // If zLen or tLen is 0, the loops do nothing and output only carries what
                     // PrepOutput set up.
                     for (int z_i = 0; z_i < zLen; z_i++)
                     {
                         for (int t_i = 0; t_i < tLen; t_i++)
                         {
                             inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                             // kernelSize stays constant across the whole range.
                             ip.Dilate(inputimg, kernelSize, outputimg);
                             // The write uses output's offsets plus the same loop counters used
                             // for the read.
                             output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                         }
                     }
                 }
             }
         }

         /// <summary>
        /// erode() :performs erosion operation on an image.
        /// Dependant functions: erode(see above)
        /// </summary>
        /// <param name="input">image to perform the erode operation</param>
        /// <param name="kernel">kernel to be applied in erode operation</param>
        /// <param name="output">Resultant image</param>
        [OperatorAttribute("b557958f-43b1-11db-933e-001111211d25", Name="Erode",Group = "Morphological", Ignore=true)]
        [Help("morphologicaloperations.html")]
        public void Erode(Image input, SVKernel kernel, ref Image output)
        {
            // Whole-image erode with a kernel object. Span and Depth supply the two lengths, and a
            // null input gives zero for both.
            Erode(input, kernel, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }
 
        /// <summary>
        /// Runs the kernel-based erode plane by plane. The same kernel reference goes to every
        /// call.
        /// </summary>
        public void Erode(Image input, SVKernel kernel, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output is prepared before its offsets are read, because the ref argument may be
            // reassigned.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Input and output each get their own offset pair from the same range arguments.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // One input scratch, refilled each iteration by SetData.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Planes are handled z-major: every t for z_i = 0 comes before any t for z_i =
                    // 1.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The output scratch is filled by this call and read back immediately
                            // below.
                            ip.Erode(inputimg, kernel, outputimg);
                            // Storing here, within the iteration, keeps each plane's result from
                            // being overwritten by the next one.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// erode() :performs erosion operation on an image.
        /// Dependant functions: erode(see above), none
        /// </summary>
        /// <param name="input">image to perform the erode operation</param>
        /// <param name="kernelWidth">width of the kernel to apply erosion </param>
        /// <param name="kernelHeight"> height of the kernel to apply erosion</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b584e71e-43b1-11db-ad13-001111211d25", Name="Erode",Group = "Morphological",  Ignore=false)]
         public void Erode(Image input, int kernelWidth, int kernelHeight, ref Image output)
        {
            // Whole-image erode with separate kernel dimensions. For Span 1 and Depth 8, this runs
            // 8 planes.
            Erode(input, kernelWidth, kernelHeight, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Each plane is eroded with the same kernelWidth and kernelHeight. Input and output planes
        /// are matched by loop position.
        /// </summary>
        public void Erode(Image input, int kernelWidth, int kernelHeight, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Called after the input check so that output is set up for the checked range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Separate offsets let input and output index planes differently for the same loop
            // step.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // Allocated once per call and disposed by the using blocks even if a per-plane step
            // throws.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // zLen × tLen iterations in total. Zero in either length means none.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // Width and height are forwarded as given for every plane.
                            ip.Erode(inputimg, kernelWidth, kernelHeight, outputimg);
                            // The output plane is written before the loop moves on.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// erode() :performs erosion operation on an image.
        /// Dependant functions: erode(see above), none
        /// </summary>
        /// <param name="input">image to perform the erode operation</param>
        /// <param name="kernelSize">Size of the kernel to apply erosion </param>
        /// <param name="output">Resultant image</param>
         [OperatorAttribute("b5afc7b0-43b1-11db-9c26-001111211d25", Name="Erode",Category = "PostProcessingCategory",Group = "Morphological",  Ignore=false)]
         [Help("maskrefinementfunctiondefinitions.html")]
         public void Erode(Image input, int kernelSize, ref Image output)
         {
             // Whole-image erode with one kernel size. Null input leads to zero lengths here and
             // is left to the ranged overload.
             Erode(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
         }
 
         /// <summary>
         /// Like the width-and-height erode, but a single kernelSize is passed per plane.
         /// </summary>
         public void Erode(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
         {
             // Sanity checks
             CheckImage(input, t, tLen, z, zLen);
             // Output is prepared after CheckImage, and its offsets are only read afterwards.
             PrepOutput(input, ref output, t, tLen, z, zLen);

             int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
             GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
             // Output offsets come from output as it stands after PrepOutput.
             GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

             // Both scratch images live for the whole call and are shared by all planes.
             using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
             {
                 using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                 {
                     // With zLen = 2 and tLen = 2, the four planes go in the order (0,0), (0,1),
                     // (1,0), (1,1).
                     for (int z_i = 0; z_i < zLen; z_i++)
                     {
                         for (int t_i = 0; t_i < tLen; t_i++)
                         {
                             inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                             // kernelSize is not changed between planes.
                             ip.Erode(inputimg, kernelSize, outputimg);
                             // Each processed plane is stored back at output's offsets plus the
                             // loop counters.
                             output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                         }
                     }
                 }
             }
         }

         /// <summary>
        /// open() :performs opening operation on an image.
        /// Dependant functions: open(see above)
        /// </summary>
        /// <param name="input">image to perform the open operation</param>
        /// <param name="kernel">kernel to be applied in open operation</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
         [OperatorAttribute("b5dd1940-43b1-11db-b12a-001111211d25", Name="Open",Group = "Morphological",  Ignore=true)]
        public void Open(Image input, SVKernel kernel, ref Image output)
        {
            // Whole-image open with a kernel object, using Span for the t count and Depth for the
            // z count.
            Open(input, kernel, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }
 
        /// <summary>
        /// Applies the kernel-based open to each plane in the range, passing the same kernel every
        /// time.
        /// </summary>
        public void Open(Image input, SVKernel kernel, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output may be replaced through ref, so it is prepared before anything reads its
            // offsets.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // The output offsets are independent of the input ones even though the range arguments
            // are the same.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // This is the input scratch, reused and refilled for every plane.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // z outer, t inner. The total number of planes processed is zLen × tLen.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The output scratch receives the plane's result from this call.
                            ip.Open(inputimg, kernel, outputimg);
                            // The result goes back into the output plane before the scratch is
                            // reused.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Open() :performs opening operation on an image.
        /// Dependant functions: open(see above), none
        /// </summary>
        /// <param name="input">image on which opening operation should be applied</param>
        /// <param name="kernelWidth">width of the kernel to apply open operation </param>
        /// <param name="kernelHeight"> height of the kernel to apply open operation</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b60a6acf-43b1-11db-801b-001111211d25", Name="Open",Group = "Morphological",  Ignore=false)]
         public void Open(Image input, int kernelWidth, int kernelHeight, ref Image output)
        {
            // Whole-image open with kernel width and height. For Span 3 and Depth 2, this covers
            // six planes.
            Open(input, kernelWidth, kernelHeight, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Per-plane open using kernelWidth and kernelHeight, which are held fixed over the range.
        /// </summary>
        public void Open(Image input, int kernelWidth, int kernelHeight, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Runs between CheckImage and the offset lookups, so the offsets refer to the prepared
            // output.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Output's offset pair is used only for writing, and input's only for reading.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch pair is built once per call, not once per plane.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Nothing runs when zLen or tLen is 0, apart from the setup already done.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // Both dimensions are forwarded unchanged for every plane.
                            ip.Open(inputimg, kernelWidth, kernelHeight, outputimg);
                            // This stores the plane's result at the matching output position.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// open() :performs opening operation on an image.
        /// Dependant functions: open(see above), none
        /// </summary>
        /// <param name="input">image to perform the open operation</param>
        /// <param name="kernelSize">Size of the kernel to apply opening </param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b637bc5e-43b1-11db-b920-001111211d25", Name="Open",Group = "Morphological", Ignore=false)]
         public void Open(Image input, int kernelSize, ref Image output)
        {
            // Whole-image open with one kernel size. A null input becomes zero lengths here.
            Open(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }
 
        /// <summary>
        /// Same per-plane loop as the other open overloads, but with a single kernelSize argument.
        /// </summary>
        public void Open(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output is prepared only after the input and range have gone through CheckImage.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // These offsets position each write into output and can differ from input's.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch images are disposed when the call ends, whether normally or by
            // exception.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // For zLen = 1 and tLen = 1 this is a single plane at the range start.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // kernelSize is constant across all planes.
                            ip.Open(inputimg, kernelSize, outputimg);
                            // This writes the result before the next plane reuses outputimg.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
          /// <summary>
        /// close() :performs closing operation on an image.
        /// Dependant functions: close(see above), none
        /// </summary>
        /// <param name="input">image to perform the close operation</param>
        /// <param name="kernel">kernel to be applied in close operation</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b669c8de-43b1-11db-9d1c-001111211d25", Name="Close",Group = "Morphological", Ignore=true)]
         public void Close(Image input, SVKernel kernel, ref Image output)
        {
            // Whole-image close with a kernel object: t from 0 over Span, z from 0 over Depth.
            Close(input, kernel, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Applies the kernel-based close plane by plane, with one shared kernel.
        /// </summary>
        public void Close(Image input, SVKernel kernel, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // PrepOutput comes after CheckImage and before output's offsets are read, because
            // output may be reassigned.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Input and output offsets are computed separately from the same range.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The input scratch is refilled by SetData at the top of every iteration.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision) )
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Planes are visited z-major. With zLen = 3 and tLen = 2, there are six calls.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The shared kernel and the refilled input scratch go to the per-plane
                            // call, which fills outputimg.
                            ip.Close(inputimg, kernel, outputimg);
                            // The plane's result is stored before the next iteration.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// close() :performs closing operation on an image.
        /// Dependant functions: close(see above), none
        /// </summary>
        /// <param name="input">image to perform the closing operation </param>
        /// <param name="kernelWidth">width of the kernel to apply close </param>
        /// <param name="kernelHeight"> height of the kernel to apply close</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b6971a6e-43b1-11db-ba2d-001111211d25", Name="Close",Group = "Morphological", Ignore=false)]
         public void Close(Image input, int kernelWidth, int kernelHeight, ref Image output)
        {
               // Whole-image close with kernel width and height. A null input yields zero lengths
               // and is handed on.
               Close(input, kernelWidth, kernelHeight, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Per-plane close using a fixed kernelWidth and kernelHeight over the whole range.
        /// </summary>
        public void Close(Image input, int kernelWidth, int kernelHeight, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // The output reference may change here, so offsets for output are taken after this
            // call.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Output offsets place each result. They are not assumed to equal the input offsets.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch pair is allocated once and reused for all planes of the call.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // If either length is 0, output is prepared but no plane is written.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // Width and height are passed unchanged for every plane.
                            ip.Close(inputimg, kernelWidth, kernelHeight, outputimg);
                            // Each result is written at output's offsets plus the loop position.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// close() :performs closing operation on an image.
        /// Dependant functions: close(see above), none
        /// </summary>
        /// <param name="input">image to perform the close operation</param>
        ///<param name="kernelSize">Size of the kernel to apply close</param>
        /// <param name="output">Resultant image</param>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b6c46c00-43b1-11db-882f-001111211d25", Name="Close",Group = "Morphological",  Ignore=false)]
         public void Close(Image input, int kernelSize, ref Image output)
        {
            // Whole-image close with one kernel size. For Span 2 and Depth 5, this is ten planes.
            Close(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Like the other close overloads, but a single kernelSize is passed for each plane.
        /// </summary>
        public void Close(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Prepared after CheckImage and before output's offsets are read.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Output's offsets can differ from input's for the same range.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // Input scratch sized and typed from input, reused for every plane.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Outer z, inner t. zLen × tLen iterations in total.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // kernelSize is the same for every plane.
                            ip.Close(inputimg, kernelSize, outputimg);
                            // This stores the plane back before outputimg is reused.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// To apply a morphological dilation operation 
        /// in diagonally upward direction.
        /// </summary>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b6ef4c8f-43b1-11db-8836-001111211d25", Name="Dilate Diagonal Up",Group = "Morphological", Ignore=false)]
         public void DilateDiagUp(Image input, int kernelSize, ref Image output)
        {
            // Whole-image entry for the diagonal-up operator, forwarding Span and Depth as the t
            // and z counts, or zeros for a null input.
            DilateDiagUp(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Per-plane loop with ip.DilateDiagUp as the per-plane call and kernelSize held fixed over
        /// the range.
        /// </summary>
        public void DilateDiagUp(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output may be reassigned through ref, so it is prepared before its offsets are
            // looked up.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // These are the write offsets. The read offsets come from input above.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch pair is shared by all planes and disposed when the call ends.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // With zLen = 2 and tLen = 1, this makes two calls, one per z.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The same kernelSize goes to every plane. The result comes back
                            // through outputimg.
                            ip.DilateDiagUp(inputimg, kernelSize, outputimg);
                            // The plane is written in the same iteration, before outputimg is
                            // refilled.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// To apply a morphological dilation operation 
        /// in diagonally downward direction
        /// </summary>
        [OperatorAttribute("b71a2d21-43b1-11db-9a2a-001111211d25", Name="Dilate Diagonal Down",Group = "Morphological", Ignore=false)]
        [Help("morphologicaloperations.html")]
         public void DilateDiagDown(Image input, int kernelSize, ref Image output)
        {
            // Whole-image entry for the diagonal-down operator. A null input gives zero lengths
            // here.
            DilateDiagDown(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Same per-plane flow as DilateDiagUp, with ip.DilateDiagDown as the per-plane call.
        /// </summary>
        public void DilateDiagDown(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Runs after CheckImage so that output is prepared for the checked range.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Output offsets are taken from the prepared output, separately from the input
            // offsets.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch images are built once per call and reused for each plane.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Zero zLen or tLen means no per-plane call is made.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // kernelSize is forwarded unchanged for every plane.
                            ip.DilateDiagDown(inputimg, kernelSize, outputimg);
                            // The result is stored at output's offsets plus the loop counters.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To apply a morphological erosion operation 
        /// in diagonally upward direction.
        /// </summary>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b74534c0-43b1-11db-8b26-001111211d25", Name="Erode Diagonal Up",Group = "Morphological", Ignore=false)]
         public void ErodeDiagUp(Image input, int kernelSize, ref Image output)
        {
             // Whole-image entry for the diagonal-up erode operator, with t = 0..Span and z =
             // 0..Depth.
             ErodeDiagUp(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Per-plane loop with ip.ErodeDiagUp as the per-plane call and a fixed kernelSize.
        /// </summary>
        public void ErodeDiagUp(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output is prepared before its offsets are read, because the ref argument may be
            // replaced.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // Input and output each get their own offsets from the same range arguments.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch pair is reused across planes and disposed at the end of the call.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Planes run z-major. For zLen = 3 and tLen = 3, there are nine calls.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The same kernelSize is used on every plane.
                            ip.ErodeDiagUp(inputimg, kernelSize, outputimg);
                            // This writes the plane back before the next iteration.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// To apply a morphological erosion operation 
        /// in diagonally down direction.
        /// </summary>
        [Help("morphologicaloperations.html")]
        [OperatorAttribute("b7701551-43b1-11db-a239-001111211d25", Name="Erode Diagonal Down",Group = "Morphological", Ignore=false)]
         public void ErodeDiagDown(Image input, int kernelSize, ref Image output)
        {
            // Whole-image entry for the diagonal-down erode operator. Null input yields zero
            // lengths.
            ErodeDiagDown(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Same flow as ErodeDiagUp, with ip.ErodeDiagDown as the per-plane call.
        /// </summary>
        public void ErodeDiagDown(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // PrepOutput sits between CheckImage and the offset lookups, and the output offsets
            // depend on its result.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // These are the output offsets used when each plane is written.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // The scratch images are allocated once for all planes of the range.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // Nothing is processed when either length is 0.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // kernelSize stays the same for every plane.
                            ip.ErodeDiagDown(inputimg, kernelSize, outputimg);
                            // The result goes into output at the matching position before
                            // outputimg is reused.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To apply a morphological dilation operation 
        /// along with structuring element Disc Type.
        /// </summary>
        [Help("morphologicaloperations.html")]
         [OperatorAttribute("b79af5de-43b1-11db-9a0d-001111211d25", Name="Dilate Disc",Group = "Morphological", Ignore=false)]
         public void DilateDisc(Image input, int kernelSize, ref Image output)
        {
            // Whole-image entry for the disc dilate operator, passing Span and Depth as the t and
            // z counts.
            DilateDisc(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }

        /// <summary>
        /// Per-plane loop with ip.DilateDisc as the per-plane call and kernelSize fixed across the
        /// range.
        /// </summary>
        public void DilateDisc(Image input, int kernelSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            // Sanity checks
            CheckImage(input, t, tLen, z, zLen);
            // Output may be reassigned here, so its offsets are read only afterwards.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            int inputTOffset, inputZOffset, outputTOffset, outputZOffset;
            GetOffsets(input, t, tLen, z, zLen, out inputTOffset, out inputZOffset);
            // The output offsets are kept separate from the input offsets.
            GetOffsets(output, t, tLen, z, zLen, out outputTOffset, out outputZOffset);

            // This scratch pair serves every plane and is disposed when the call returns.
            using (SVImage inputimg = new SVImage(input.Width, input.Height, input.Precision))
            {
                using (SVImage outputimg = new SVImage(output.Width, output.Height, output.Precision))
                {
                    // z outer, t inner. With zLen = 1 and tLen = 4, there are four calls in t
                    // order.
                    for (int z_i = 0; z_i < zLen; z_i++)
                    {
                        for (int t_i = 0; t_i < tLen; t_i++)
                        {
                            inputimg.SetData(input.GetPixels(inputZOffset + z_i, inputTOffset + t_i, true));
                            // The same kernelSize goes to each plane.
                            ip.DilateDisc(inputimg, kernelSize, outputimg);
                            // The plane's result is stored before the scratch is refilled.
                            output.SetPixels(outputZOffset + z_i, outputTOffset + t_i, outputimg.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To apply a morphological erosion operation 
        /// along with structuring element Disc Type.
        /// </summary>
         [Help("morphologicaloperations.html")]
         [OperatorAttribute("b7c5d670-43b1-11db-8607-001111211d25", Name="Erode Disc",Group = "Morphological", Ignore=false)]
         public void ErodeDisc(Image input, int kernelSize, ref Image output)
        {
            // Whole-image entry for the disc erode operator. It forwards t = 0 with input.Span
            // planes and z = 0 with input.Depth planes, or zero for both when input is null.
            ErodeDisc(input, kernelSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth );
        }
    }
}

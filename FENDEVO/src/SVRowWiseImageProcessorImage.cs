/*
 * Holds the checks the wrappers in this class rely on. It also provides native-backed copy,
 * geometry, depth conversion, colour conversion, masking, ROI, connected-component labeling,
 * object grouping and background removal. CheckInput requires a non-null, allocated image;
 * CheckInputs adds an equal-Size test; CheckOutput only rejects null, so outputs may arrive
 * unallocated. Most methods are thin calls through processorHandle that raise FENDEVOException on
 * a false return. The CCLabel methods go further: they allocate a native scratch image, repeat
 * labeling passes while the first int of the native result equals 1, and free their native memory
 * before reporting failure.
 */
using System;
using DravoNia.Utility;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
namespace FENDEVO
{
    public partial class SVRowWiseImageProcessor
    {
        #region Util functions
        /// <summary>
        /// The 512 variant calls the native CreateStepTable, whose name has no size suffix. Only
        /// the 1024 variant has a suffix in its native name.
        /// </summary>
        [GroupAttribute("Util")]
        public unsafe void CreateStepTable512()
        {
            processorHandle->CreateStepTable();
        }
        
        /// <summary>
        /// Calls the native CreateStepTable1024. Its return value is ignored, so no exception can
        /// come from this wrapper.
        /// </summary>
        [GroupAttribute("Util")]
        public unsafe void CreateStepTable1024()
        {
            processorHandle->CreateStepTable1024();
        }

        /// <summary>
        /// Returns whatever Module1.GetProcessorThreadCount reports for this instance's
        /// processorHandle.
        /// </summary>
        [GroupAttribute("Util")]
        public unsafe int GetVerbosity()
        {
            return Module1.GetProcessorThreadCount(processorHandle);
        }

        /// <summary>
        /// The stack variant throws ArgumentNullException for both a null stack and an unallocated
        /// one. The image variant below throws ArgumentException with a message, so callers
        /// catching one exception type will not see the other.
        /// </summary>
        [GroupAttribute("Util")]
        public static void CheckInput(SVRowWiseImageStack image)
        {
            if (image == null || image.IsAllocated == false)
                throw new ArgumentNullException();
        }

        /// <summary>
        /// A null image and an unallocated image both produce the same ArgumentException with the
        /// message "Missing image data".
        /// </summary>
        [GroupAttribute("Util")]
        public static void CheckInput(SVRowWiseImage image)
        {
            if (image == null || image.IsAllocated == false)
                throw new ArgumentException("Missing image data");
        }

        [GroupAttribute("Util")]
        public static void CheckInputs(SVRowWiseImage image1, SVRowWiseImage image2)
        {
            // Each image is checked first, so a null or unallocated image fails with
            // ArgumentException before its Size is read.
            CheckInput(image1);
            CheckInput(image2);

            Size s2 = image2.Size;

            // Only width and height are compared. Images of equal Size but different precision or
            // depth pass this check.
            if (image1.Size != s2)
                throw new ArgumentException("Input images are not same size");
        }

        /// <summary>
        /// Only null is rejected. An unallocated stack is accepted as an output.
        /// </summary>
        [GroupAttribute("Util")]
        public static void CheckOutput(SVRowWiseImageStack image)
        {
            if (image == null)
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Same rule for single images: an existing but unallocated output passes. FillImage in the
        /// main class file allocates its output itself when the sizes differ.
        /// </summary>
        [GroupAttribute("Util")]
        public static void CheckOutput(SVRowWiseImage image)
        {
            if (image == null)
                throw new ArgumentNullException();
        }
        #endregion

        #region general image processing
        [GroupAttribute("Image")]
        public unsafe void CopyImage(SVRowWiseImage input,
                                   [ResultAttribute]
                                    SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            // Copying an image onto itself is a no-op. Without this test, the reset below would
            // act on the input itself before the copy reads it.
            if ((object)input != (object)output) // not the same object
            {
                // The output is reset through Module1 before every copy, so the native CopyImage
                // always receives an output that has just been reset.
                Module1.ResetRowWiseImage((IpRowWiseImage*)output.Native.ToPointer());
                if (!processorHandle->CopyImage((IpRowWiseImage*)input.Native.ToPointer(),
                                       (IpRowWiseImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("CopyImage failed");
            }
        }

        /// <summary>
        /// The output is the second parameter here and is followed by xShift, yShift and padValue.
        /// ScrollHorizontal takes its shift before the output instead.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ShiftImage(SVRowWiseImage input,
                                   [ResultAttribute]
                                    SVRowWiseImage output, int xShift, int yShift, int padValue )
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ShiftImage((IpRowWiseImage*)input.Native.ToPointer(), (IpRowWiseImage*)output.Native.ToPointer(), xShift, yShift, padValue ))
                throw new FENDEVOException("ShiftImage failed");
        }

        /// <summary>
        /// A single shift value is passed between the input and output pointers.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ScrollHorizontal(SVRowWiseImage input,
                                                        int shift,
                                                        [ResultAttribute]
                                                        SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ScrollHorizontal((IpRowWiseImage*)input.Native.ToPointer(), shift, (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ScrollHorizontal failed");
        }

        /// <summary>
        /// Calls the static X86ImageProcessor.FitEllipse rather than a member through
        /// processorHandle, so this instance's native processor is not involved. Only input and
        /// output are validated here.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void FitEllipse(SVRowWiseImage input,
                                 [ResultAttribute]
                                    SVRowWiseImage output,
                                 [ResultAttribute]
                                    SVRowWiseImage output_centres,
                                        float maxBGEnclosure,
                                        float maxEccentricity,
                                        int objectSize)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!X86ImageProcessor.FitEllipse((IpRowWiseImage*)input.Native.ToPointer(),
                                 (IpRowWiseImage*)output.Native.ToPointer(),
                                 (IpRowWiseImage*)output_centres.Native.ToPointer(),
                                        maxBGEnclosure,
                                        maxEccentricity,
                                        objectSize) )
                throw new FENDEVOException("FitEllipse failed");
        }

        /// <summary>
        /// The images are cast to RawRowWiseImage* rather than IpRowWiseImage*, as in Rotate,
        /// because those two native members take that type.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void Transpose(SVRowWiseImage input,
                                 [ResultAttribute]
                                    SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Transpose((RawRowWiseImage*)input.Native.ToPointer(),
                                 (RawRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Transpose failed");
        }

        /// <summary>
        /// direction is cast to its int value, so the RotationDirection numbers must match the
        /// native Rotate.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void Rotate(SVRowWiseImage input,
                                 [ResultAttribute]
                                  SVRowWiseImage output, RotationDirection direction)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->Rotate((RawRowWiseImage*)input.Native.ToPointer(),
                                 (RawRowWiseImage*)output.Native.ToPointer(),
                                    (int) direction))
                throw new FENDEVOException("Rotate failed");
        }

        /// <summary>
        /// Two-image crop from input into output. The one-argument overload below works in place.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void CropImage(SVRowWiseImage input,
                         [ResultAttribute]
                                SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->CropImage((IpRowWiseImage*)input.Native.ToPointer(),
                                 (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("CropImage failed");
        }

        /// <summary>
        /// In-place overload: the single image is both source and result. It therefore goes through
        /// CheckInput and must already hold data.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void CropImage(
                         [ResultAttribute]
                                SVRowWiseImage output)
        {
            CheckInput(output);

            if (!processorHandle->CropImage((IpRowWiseImage*)(output.Native.ToPointer())))
                throw new FENDEVOException("CropImage failed");
        }

        /// <summary>
        /// newDepth is an int passed after both pointers. The pointers are taken into locals first,
        /// then handed over unchanged.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ConvertImageDepths(SVRowWiseImage input,
                                 [ResultAttribute]
                                    SVRowWiseImage output,
                                    int newDepth)
        {
            CheckInput(input);
            CheckOutput(output);


            IpRowWiseImage* inImage = (IpRowWiseImage*)(input.Native.ToPointer());
            IpRowWiseImage* outImage = (IpRowWiseImage*)(output.Native.ToPointer());
            if (!processorHandle->ConvertImageDepths(inImage, outImage, newDepth))
                throw new FENDEVOException("Convert image depths failed");
        }

        /// <summary>
        /// The arguments come in the order sourceMin, destMin, sourceMax, destMax, grouped by min
        /// and max rather than by source and destination. They reach native code in that same
        /// order.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ConvertImageDepths(SVRowWiseImage input,
                                int sourceMin,
                                int destMin,
                                int sourceMax,
                                int destMax,
                                 [ResultAttribute]
                                SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ConvertImageDepths((IpRowWiseImage*)input.Native.ToPointer(),
                                sourceMin,
                                destMin,
                                sourceMax,
                                destMax,
                                 (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        /// <summary>
        /// mappingType is cast to int and placed between the two image pointers.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ConvertImageDepths(SVRowWiseImage input,
                        ImageMappingType mappingType,
                        [ResultAttribute]
                        SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ConvertImageDepths((IpRowWiseImage*)input.Native.ToPointer(), (int)mappingType, (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        [GroupAttribute("Image")]
        public unsafe void ConvertRgbToHsi(SVRowWiseImage R,
                 SVRowWiseImage G,
                 SVRowWiseImage B,
                 [ResultAttribute]
                 SVRowWiseImage H,
                 [ResultAttribute]
                 SVRowWiseImage S,
                 [ResultAttribute]
                 SVRowWiseImage I)
        {
            CheckInput(R);
            CheckInput(G);
            CheckInput(B);
            CheckOutput(H);
            CheckOutput(S);
            CheckOutput(I);

            if (!processorHandle->ConvertRgbToHsi((IpRowWiseImage*)R.Native.ToPointer(), (IpRowWiseImage*)G.Native.ToPointer(),
                    (IpRowWiseImage*)B.Native.ToPointer(), (IpRowWiseImage*)H.Native.ToPointer(), (IpRowWiseImage*)S.Native.ToPointer(),
                    (IpRowWiseImage*)I.Native.ToPointer()))
                throw new FENDEVOException("ConvertRgbToHsi failed");
        }

        /// <summary>
        /// CheckInputs requires the mask to be allocated and the same Size as the source.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void MaskImage(SVRowWiseImage srcImage,
                         SVRowWiseImage maskImage,
                         [ResultAttribute]
                         SVRowWiseImage destImage)
        {
            CheckInputs(srcImage, maskImage);
            CheckOutput(destImage);

            if (!processorHandle->MaskImage((IpRowWiseImage*)srcImage.Native.ToPointer(),
                    (IpRowWiseImage*)maskImage.Native.ToPointer(),
                        (IpRowWiseImage*)destImage.Native.ToPointer()))
                throw new FENDEVOException("MaskImage failed");
        }
        #endregion

        #region Region Of Interest Functions
        /// <summary>
        /// Only the input is validated. fillpixel is passed after the output pointer, and the final
        /// native argument is fixed to true.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void GetRoi(SVRowWiseImage input,
                                   SVRoi srcRoi,
                                  [ResultAttribute]
                                    SVRowWiseImage output,
                                        int fillpixel)
        {
            CheckInput(input);

            if (!processorHandle->GetRoi((IpRowWiseImage*)input.Native.ToPointer(), (Roi*)(srcRoi.Native.ToPointer()),
                                       (IpRowWiseImage*)output.Native.ToPointer(),
                            fillpixel, true))
                throw new FENDEVOException("GetRoi failed");
        }

        /// <summary>
        /// Writes into output in place, so output goes through CheckInput and must be allocated. c
        /// is passed after the ROI pointer.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void SetRoi(
                                  [ResultAttribute]
                                  SVRowWiseImage output,
                                  SVRoi roi, int c)
        {
            CheckInput(output);

            if (!processorHandle->SetRoi((IpRowWiseImage*)output.Native.ToPointer(),
                                       (Roi*)(roi.Native.ToPointer()),
                            c))
                throw new FENDEVOException("SetRoi failed");
        }

        /// <summary>
        /// Single-ROI copy: destRoi is passed last, after both image pointers.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void CopyRoi(SVRowWiseImage input,  [ResultAttribute] SVRowWiseImage output, SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->CopyRoi((IpRowWiseImage*)input.Native.ToPointer(),
                                      (IpRowWiseImage*)output.Native.ToPointer(),
                            (Roi*)(destRoi.Native.ToPointer())))
                throw new FENDEVOException("CopyRoi failed");
        }

        /// <summary>
        /// Two-ROI copy. Each ROI pointer follows the image it belongs to.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void CopyRoi(SVRowWiseImage input,
                                    SVRoi srcRoi,
                                  [ResultAttribute]
                                    SVRowWiseImage output,
                                    SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->CopyRoi((IpRowWiseImage*)input.Native.ToPointer(),
                                       (Roi*)(srcRoi.Native.ToPointer()),
                                        (IpRowWiseImage*)output.Native.ToPointer(),
                                        (Roi*)(destRoi.Native.ToPointer())))
                throw new FENDEVOException("CopyRoi failed");
        }
        #endregion

        #region Labeling
        /// <summary>
        /// Gray-level connected-component labeling with limits on size, mean, deviation and pixel
        /// sum. The native result structure is created and destroyed inside this method, so only
        /// the labeling image carries output back to the caller.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CCLabel(int connectType, SVRowWiseImage mask, SVRowWiseImage background,
            [ResultAttribute]
                SVRowWiseImage labeling,
            int labelBpp,
            int maxObjects, int minSize, int maxSize,float minMean, float maxMean, float minStdev,
            float maxStdev,int minPixelSum,int maxPixelSum,
            [MarshalAs(UnmanagedType.U1)]
            bool limitLabelObjects)
        {
            // mask and background are checked separately, with no equal-size test. labeling need
            // only be non-null.
            CheckInput(mask);
            CheckInput(background);
            CheckOutput(labeling);

            // The scratch image receives the mask for the second and later passes. It is
            // constructed natively only if the raw allocation returned a non-null block, and
            // otherwise stays null.
            IpRowWiseImage* bufMemory = (IpRowWiseImage*)Module1.@new(112ul);
            IpRowWiseImage* bufLabeling = bufMemory != null ? Module1.CreateRowWiseImage(bufMemory) : null;

            // pmask starts as the caller's mask and is redirected to the scratch image after the
            // first pass. pbackground stays the same for every pass.
            IpRowWiseImage* pmask = (IpRowWiseImage*)(mask.Native.ToPointer());
            IpRowWiseImage* pbackground = (IpRowWiseImage*)(background.Native.ToPointer());
            IpRowWiseImage* pCCLabeling = (IpRowWiseImage*)(labeling.Native.ToPointer());

            // Run the labeling and label object removal until none are produced
            // This handles the case of a label requiring more components than
            // expected and double labels.
            int loops = 0;
            // Declared before the loop so that it survives the cleanup and decides the exception
            // at the end.
            bool result = false;
            
            // Create an empty results object in unmanaged memory.
            GrayConnComponentsResult* crMemory = (GrayConnComponentsResult*)Module1.@new(192ul);
            // The native result is created the same way. If its allocation fails, cr stays null
            // and the test below ends the loop after one pass.
            GrayConnComponentsResult* cr = crMemory != null ? Module1.CreateGrayConnComponentsResult(crMemory) : null;
            do
            {
                // Here "result" is set when the native call fails; a failed pass ends the loop.
                if (!processorHandle->CCLabelGray(connectType,
                                     pmask, pbackground,
                                     pCCLabeling,
                                     cr,
                                     labelBpp,
                                     maxObjects, minSize, maxSize,
                                     minMean, maxMean,
                                     minStdev, maxStdev,
                                     minPixelSum, maxPixelSum,
                                     limitLabelObjects))
                    result = true;
                // Another pass runs only when object limiting is off, the native call succeeded, a
                // result exists and the first int of the native result equals 1. Any other
                // combination stops after this pass.
                if (limitLabelObjects==true || result || cr == null || *(int*)(cr) != 1)
                    break;
                {
                    // From the second pass on, the scratch image becomes the mask. The caller's
                    // mask is no longer read.
                    pmask = bufLabeling;
                    // The scratch image is refilled from the current labeling with "greater than
                    // 0", so every labelled pixel becomes part of the next pass's mask.
                    processorHandle->GreaterThan(pCCLabeling, 0, bufLabeling);                    
                    // Combined with the loops < 10 condition, this allows at most ten native
                    // labeling passes.
                    loops++;
                }
            } while (loops < 10);
            
            // The scratch image is freed on every path, including after a failed pass, because the
            // exception is only thrown after this cleanup.
            if (bufLabeling != null)
            {
                // The native image is released before its memory block is deleted, mirroring the
                // allocate-then-create order used above.
                Module1.ReleaseRowWiseImage(bufLabeling);
                Module1.delete(bufLabeling);
            }
            // The native result is freed here as well. Its data therefore never reaches the
            // caller.
            if (cr != null)
            {
                Module1.ReleaseGrayConnComponentsResult(cr);
                Module1.delete(cr);
            }
            
            // The throw is deferred to this point so that both native allocations are returned
            // first.
            if (result == true)
                throw new FENDEVOException("CCLabel failed");
        }

        /// <summary>
        /// Binary labeling into a caller-supplied SVConnComponentsResult, whose contents survive
        /// the call. The short CCLabel in the main class file forwards here with labelBpp -1, no
        /// moments, no ellipse features, -1 for maxObjects, minSize, maxSize and both compactness
        /// limits, no limiting, and BoundaryObjectsTreatmentType.RETAIN.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CCLabel(int connectType, SVRowWiseImage input,
            [ResultAttribute]
                SVRowWiseImage labeling,
            [ResultAttribute]
                SVConnComponentsResult result,
            int labelBpp,
            [MarshalAs(UnmanagedType.U1)]
            bool getMoments,
            [MarshalAs(UnmanagedType.U1)]
            bool getBestFitEllipseFeatures,
            int maxObjects, int minSize, int maxSize, float minCompactness, float maxCompactness,
            [MarshalAs(UnmanagedType.U1)]
            bool limitLabelObjects,
            BoundaryObjectsTreatmentType borderTreatment)
        {
            CheckInput(input);
            CheckOutput(labeling);
            // result is checked explicitly because its native pointer is read after every pass to
            // decide whether to loop again.
            if (result == null)
                throw new ArgumentNullException("result");

            // pinput starts as the caller's input and is replaced by the scratch image after the
            // first pass.
            IpRowWiseImage* pinput = (IpRowWiseImage*)(input.Native.ToPointer());
            IpRowWiseImage* pCCLabeling = (IpRowWiseImage*)(labeling.Native.ToPointer());
            // Scratch image for later passes, allocated and constructed like the one in the gray
            // overload, and freed below.
            IpRowWiseImage* bufMemory = (IpRowWiseImage*)Module1.@new(112ul);
            IpRowWiseImage* bufLabeling = bufMemory != null ? Module1.CreateRowWiseImage(bufMemory) : null;
            ConnComponentsResult* pResult = (ConnComponentsResult*)(result.Native.ToPointer());

            // Run the labeling and label object removal until none are produced
            // This handles the case of a label requiring more components than
            // expected and double labels.
            int loops = 0;
            // A failed pass only sets this flag, so the cleanup below still runs before the
            // exception.
            bool failed = false;
            do
            {
                // borderTreatment is cast to its int value, and the flags and limits are passed in
                // the same order as the parameters.
                if (!processorHandle->CCLabel(connectType,
                                     pinput, pCCLabeling,                                     
                                     pResult,
                                     labelBpp, getMoments, getBestFitEllipseFeatures,                                    
                                     maxObjects, minSize, maxSize, minCompactness, maxCompactness,
                                     limitLabelObjects,(int)borderTreatment))
                    failed = true;
                // Stops after this pass when object limiting is on or the first int of the result
                // is not 1. The while condition repeats that status test and adds the ten-pass
                // cap.
                if (limitLabelObjects == true || *(int*)(pResult) != 1)
                    break;
                // From the second pass on, the scratch image is labelled instead of the caller's
                // input.
                pinput = bufLabeling;
                // The scratch image becomes "labeling greater than 0", the mask of every labelled
                // pixel, before the next pass.
                processorHandle->GreaterThan(pCCLabeling, 0, bufLabeling);
                loops++;
            } while (*(int*)(pResult) == 1 && loops < 10);

            // The scratch image is released and deleted whether the passes succeeded or not.
            if (bufLabeling != null)
            {
                Module1.ReleaseRowWiseImage(bufLabeling);
                Module1.delete(bufLabeling);
            }
            // The exception comes only after cleanup, so a failure does not leak the scratch
            // image.
            if (failed)
                throw new FENDEVOException("CCLabel failed");
        }

        /// <summary>
        /// Same steps as the CCLabel overload above, calling the same native CCLabel. Only the
        /// method name differs.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CCLabelXL(int connectType, SVRowWiseImage input,
            [ResultAttribute]
                SVRowWiseImage labeling,
            [ResultAttribute]
                SVConnComponentsResult result,
            int labelBpp,
            [MarshalAs(UnmanagedType.U1)]
            bool getMoments,
            [MarshalAs(UnmanagedType.U1)]
            bool getBestFitEllipseFeatures,
            int maxObjects, int minSize, int maxSize, float minCompactness, float maxCompactness,
            [MarshalAs(UnmanagedType.U1)]
            bool limitLabelObjects,
            BoundaryObjectsTreatmentType borderTreatment)
        {
            CheckInput(input);
            CheckOutput(labeling);
            // result must not be null, because its native pointer is read to decide whether
            // another pass runs.
            if (result == null)
                throw new ArgumentNullException("result");

            IpRowWiseImage* pinput = (IpRowWiseImage*)(input.Native.ToPointer());
            IpRowWiseImage* pCCLabeling = (IpRowWiseImage*)(labeling.Native.ToPointer());
            IpRowWiseImage* bufMemory = (IpRowWiseImage*)Module1.@new(112ul);
            // The scratch image is created here and released after the loop.
            IpRowWiseImage* bufLabeling = bufMemory != null ? Module1.CreateRowWiseImage(bufMemory) : null;
            ConnComponentsResult* pResult = (ConnComponentsResult*)(result.Native.ToPointer());

            // Run the labeling and label object removal until none are produced
            // This handles the case of a label requiring more components than
            // expected and double labels.
            int loops = 0;
            bool failed = false;
            do
            {
                if (!processorHandle->CCLabel(connectType,
                                     pinput, pCCLabeling,
                                     pResult,
                                     labelBpp, getMoments, getBestFitEllipseFeatures,
                                     maxObjects, minSize, maxSize, minCompactness, maxCompactness,
                                     limitLabelObjects, (int)borderTreatment))
                    failed = true;
                // The same stop rule as in CCLabel applies: limiting on, or a status other than 1,
                // ends the passes.
                if (limitLabelObjects == true || *(int*)(pResult) != 1)
                    break;
                pinput = bufLabeling;
                // The scratch image is rebuilt from the labeling with "greater than 0" for the
                // next pass.
                processorHandle->GreaterThan(pCCLabeling, 0, bufLabeling);
                loops++;
            } while (*(int*)(pResult) == 1 && loops < 10);

            // The scratch image is released before any exception is thrown.
            if (bufLabeling != null)
            {
                Module1.ReleaseRowWiseImage(bufLabeling);
                Module1.delete(bufLabeling);
            }
            if (failed)
                throw new FENDEVOException("CCLabel failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void CreateObjectCentroidMask(SVRowWiseImage input,
                                        int connectType,
                                        [ResultAttribute]
                                         SVRowWiseImage output,
                                        int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);

            // The native call takes pixelVal before connectType, the reverse of this method's
            // parameter order. Keep the two in this order when editing.
            if (!processorHandle->CreateObjectCentroidMask((IpRowWiseImage*)input.Native.ToPointer(),
                                    (IpRowWiseImage*)output.Native.ToPointer(),
                                    pixelVal,
                                    connectType))
                throw new FENDEVOException("CreateObjectCentroidMask failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void CreateFieldCentroidMask(SVRowWiseImage input,
                                        int connectType,
                                        [ResultAttribute]
                                         SVRowWiseImage output,
                                        int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);

            // As in CreateObjectCentroidMask, pixelVal is passed before connectType.
            if (!processorHandle->CreateFieldCentroidMask((IpRowWiseImage*)input.Native.ToPointer(),
                                    (IpRowWiseImage*)output.Native.ToPointer(),
                                    pixelVal,
                                    connectType))
                throw new FENDEVOException("CreateFieldCentroidMask failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void GroupObjects(SVRowWiseImage referenceMask,
                              SVRowWiseImage objectMask, [MarshalAs(UnmanagedType.U1)]bool useZoi,
                             [ResultAttribute]
                              SVRowWiseImage output)
        {
            CheckInput(referenceMask);
            CheckInput(objectMask);
            CheckOutput(output);

            // useZoi sits between the two masks and the output pointer. The two masks are checked
            // separately, with no equal-size test.
            if (!processorHandle->GroupObjects((IpRowWiseImage*)referenceMask.Native.ToPointer(), (IpRowWiseImage*)objectMask.Native.ToPointer(), 
                                    useZoi, 
                                    (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GroupObjects failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void RemoveOverlappedObjects(SVRowWiseImage image1, SVRowWiseImage image2,
            int connectType,
            [ResultAttribute]
                          SVRowWiseImage output)
        {
            CheckInput(image1);
            CheckInput(image2);
            CheckOutput(output);

            // image1 and image2 are checked separately, so they need not share a Size here.
            // connectType is passed between the images and the output.
            if (!processorHandle->RemoveOverlappedObjects((IpRowWiseImage*)image1.Native.ToPointer(), (IpRowWiseImage*)image2.Native.ToPointer(),
                                             connectType,
                                        (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RemoveOverlappedObjects failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void RemoveNonOverlappedObj(SVRowWiseImage image1, SVRowWiseImage image2,
            int connectType,
                           [ResultAttribute]
                              SVRowWiseImage output)
        {
            CheckInput(image1);
            CheckInput(image2);
            CheckOutput(output);

            // The argument layout matches RemoveOverlappedObjects: two images, then connectType,
            // then the output.
            if (!processorHandle->RemoveNonOverlappedObj((IpRowWiseImage*)image1.Native.ToPointer(), (IpRowWiseImage*)image2.Native.ToPointer(),
                                            connectType,
                                             (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RemoveNonOverlappedObj failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void PropagateZoi8Labels(SVRowWiseImage input,[ResultAttribute]
                              SVRowWiseImage output, [MarshalAs(UnmanagedType.U1)]bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);

            // bounded is passed after the output pointer.
            if (!processorHandle->PropagateZoi8Labels((IpRowWiseImage*)input.Native.ToPointer(),
                                    (IpRowWiseImage*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("PropagateZoi8Labels failed");
        }
        #endregion

        #region preprocessing & postprocessing
        [GroupAttribute("PreProcessing")]
        public unsafe void RemoveBackground(SVRowWiseImage input,
                             int kernelSize, [MarshalAs(UnmanagedType.U1)]
                                            bool downsample,
                             [ResultAttribute]
                              SVRowWiseImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            // kernelSize and the downsample flag are passed between the input and output pointers.
            if (!processorHandle->RemoveBackground((IpRowWiseImage*)input.Native.ToPointer(),
                                            kernelSize, downsample,
                                             (IpRowWiseImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RemoveBackground failed");
        }
        #endregion
    }
}

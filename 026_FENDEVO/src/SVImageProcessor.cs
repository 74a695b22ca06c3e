using System;
using System.Drawing;
using System.Runtime.InteropServices;

using DravoNia.Utility;

namespace FENDEVO
{
    /// <summary>
    /// This class is a managed layer containing a list of functions that
    /// performs image processing on SV image
    /// </summary>
    public partial class SVImageProcessor
    {
        protected unsafe X86ImageProcessor* NativeProcessor;
        protected LogMessenger Logger;

        /// <summary>
        /// A shared instance created when the type is first used; every caller of Default goes
        /// through the same native processor.
        /// </summary>
        public static SVImageProcessor Default = new SVImageProcessor();

        public unsafe SVImageProcessor()
        {
            // Native storage for the processor is allocated first and then constructed in place;
            // if construction throws, the finally block frees the raw block so it does not leak. A
            // null block leaves NativeProcessor null, and no later method checks for that before
            // calling into the engine.
            X86ImageProcessor* memory = (X86ImageProcessor*)NativeMethods.@new(96);
            X86ImageProcessor* processor;
            bool constructed = false;
            try
            {
                if (memory != null)
                    processor = NativeMethods.CreateX86ImageProcessor(memory);
                else
                    processor = null;
                // This flag is set only after construction returns, so the finally block frees
                // memory only on the exception path and never frees a constructed processor.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    NativeMethods.delete((void*)memory);
            }
            // The field is assigned outside the try block, so it is set only when construction
            // finished or was skipped because the allocation returned null.
            NativeProcessor = processor;
            Logger = new LogMessenger("SVImageProcessor");
        }

        [GroupAttribute("Util")]
        public unsafe void CreateStepTable512()
        {
            NativeMethods.NativeFENDEVO_max_CreateStepTable512(NativeProcessor);
        }

        [GroupAttribute("Util")]
        public unsafe void CreateStepTable1024()
        {
            NativeMethods.NativeFENDEVO_max_CreateStepTable1024(NativeProcessor);
        }

        [GroupAttribute("Util")]
        public unsafe int GetVerbosity()
        {
            // This returns the processor thread count reported by the engine, whatever the method
            // name says.
            return NativeMethods.GetProcessorThreadCount(NativeProcessor);
        }

        [GroupAttribute("Util")]
        public void CheckInput(SVImageStack image)
        {
            // An input must be non-null and hold allocated pixel data; a null reference and an
            // unallocated image raise the same ArgumentException.
            if (image == null || !image.IsAllocated)
                throw new ArgumentException("Missing image data");
        }

        [GroupAttribute("Util")]
        public void CheckInput(SVImage image)
        {
            if (image == null || !image.IsAllocated)
                throw new ArgumentException("Missing image data");
        }

        [GroupAttribute("Util")]
        public void CheckInputs(SVImageStack image1, SVImageStack image2)
        {
            // Both images are checked for allocation before their sizes are read, so a null
            // argument raises ArgumentException and not NullReferenceException.
            CheckInput(image1);
            CheckInput(image2);
            // Only Size is compared; other image properties are left for the native call to
            // reject.
            if (image1.Size != image2.Size)
                throw new ArgumentException("Input images are not same size");
        }

        [GroupAttribute("Util")]
        public void CheckInputs(SVImage image1, SVImage image2)
        {
            CheckInput(image1);
            CheckInput(image2);
            if (image1.Size != image2.Size)
                throw new ArgumentException("Input images are not same size");
        }

        [GroupAttribute("Util")]
        public void CheckOutput(SVImageStack image)
        {
            // Outputs only have to be non-null, because the native operation may fill or resize an
            // image that is not yet allocated.
            if (image == null)
                throw new ArgumentNullException();
        }

        [GroupAttribute("Util")]
        public void CheckOutput(SVImage image)
        {
            if (image == null)
                throw new ArgumentNullException();
        }

        [GroupAttribute("Image")]
        public unsafe void Transpose(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_transposeImage(NativeProcessor, (NativeImage*)input.Native.ToPointer(), (NativeImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Transpose failed");
        }

        [GroupAttribute("Image")]
        public unsafe void ConvertImageDepths(SVImage input, int sourceMin, int destMin, int sourceMax, int destMax, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_convertImageDepths(NativeProcessor, (IpImage*)input.Native.ToPointer(), sourceMin, destMin, sourceMax, destMax, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        [GroupAttribute("Image")]
        public unsafe void 
            ConvertImageDepths(SVImage input, ImageMappingType mappingType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_convertImageDepthsWithMappingType(NativeProcessor, (IpImage*)input.Native.ToPointer(), (int)mappingType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        [GroupAttribute("Image")]
        public unsafe void
            ConvertRgbToHsi(SVImage R, SVImage G, SVImage B, [ResultAttribute] SVImage H, [ResultAttribute] SVImage S, [ResultAttribute] SVImage I)
        {
            CheckInput(R);
            CheckInput(G);
            CheckInput(B);
            CheckOutput(H);
            CheckOutput(S);
            CheckOutput(I);

            if (!NativeMethods.NativeFENDEVO_max_convertRgbToHsi(NativeProcessor,
                (IpImage*)R.Native.ToPointer(),
                (IpImage*)G.Native.ToPointer(),
                (IpImage*)B.Native.ToPointer(),
                (IpImage*)H.Native.ToPointer(),
                (IpImage*)S.Native.ToPointer(),
                (IpImage*)I.Native.ToPointer()))
            {
                throw new FENDEVOException("ConvertRgbToHsi failed");
            }
        }

        [GroupAttribute("ROI")]
        public unsafe void GetRoi(SVImage input, SVRoi srcRoi, [ResultAttribute] SVImage output, int fillpixel)
        {
            // The output and ROI are not checked here, so a null output or srcRoi fails when
            // Native is dereferenced.
            CheckInput(input);

            // The trailing true is a fixed option passed to the engine on every call from this
            // method.
            if (!NativeMethods.NativeFENDEVO_max_getRoi(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)srcRoi.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), fillpixel, true))
                throw new FENDEVOException("GetRoi failed");
        }

        [GroupAttribute("ROI")]
        public unsafe void SetRoi([ResultAttribute] SVImage output, SVRoi roi, int c)
        {
            // The image is both read and written, so it is checked as an input and must already be
            // allocated.
            CheckInput(output);
            if (!NativeMethods.NativeFENDEVO_max_setRoi(NativeProcessor, (IpImage*)output.Native.ToPointer(), (Roi*)roi.Native.ToPointer(), c))
                throw new FENDEVOException("SetRoi failed");
        }

        [GroupAttribute("ROI")]
        public unsafe void
            CopyRoi(SVImage input, [ResultAttribute] SVImage output, SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_copyRoi(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (Roi*)destRoi.Native.ToPointer()))
                throw new FENDEVOException("CopyRoi failed");
        }

        [GroupAttribute("ROI")]
        public unsafe void
            CopyRoi(SVImage input, SVRoi srcRoi, [ResultAttribute] SVImage output, SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_copyRoi(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)srcRoi.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (Roi*)destRoi.Native.ToPointer()))
                throw new FENDEVOException("CopyRoi failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void CCLabel(int connectType, SVImage mask, SVImage background, [ResultAttribute] SVImage labeling, 
                                  int labelBpp, int maxObjects, int minSize, int maxSize, float minMean, float maxMean,
                                  float minStdev, float maxStdev, int minPixelSum, int maxPixelSum, bool limitLabelObjects)
        {
            CheckInput(mask);
            CheckInput(background);
            CheckOutput(labeling);
            // The labeling result object is allocated and constructed in place with the same
            // pattern as the processor: the raw block is freed only if the constructor throws.
            GrayConnComponentsResult* memory = (GrayConnComponentsResult*)NativeMethods.@new(192);
            GrayConnComponentsResult* result;
            bool constructed = false;
            try
            {
                if (memory != null)
                    result = NativeMethods.CreateGrayConnComponentsResult(memory);
                else
                    result = null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    NativeMethods.delete((void*)memory);
            }
            // A null result here means the native allocation failed. The label call needs a result
            // object, so the method stops before calling into the engine.
            if (result == null) {
                throw new ArgumentNullException("result");
            }
            // All filter bounds (size, mean, standard deviation, pixel sum) go to the engine
            // unchanged, and no range or order between the min and max values is checked here.
            if (!NativeMethods.NativeFENDEVO_max_ccLabel(NativeProcessor, connectType,
                (IpImage*)mask.Native.ToPointer(),
                (IpImage*)background.Native.ToPointer(),
                (IpImage*)labeling.Native.ToPointer(),
                result, labelBpp, maxObjects,
                minSize, maxSize, minMean, maxMean, minStdev, maxStdev,
                minPixelSum, maxPixelSum, limitLabelObjects))
                    throw new FENDEVOException("CCLabel failed");
            // Release and delete run only after a successful call. When the call fails, the throw
            // happens first and these two lines are skipped.
            NativeMethods.ReleaseGrayConnComponentsResult(result);
            NativeMethods.delete((void*)result);
        }


        [GroupAttribute("Labeling")]
        public unsafe void CreateObjectCentroidMask(SVImage input, int connectType, [ResultAttribute] SVImage output, int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_createObjectCentroidMask(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), pixelVal, connectType))
                throw new FENDEVOException("CreateObjectCentroidMask failed");
        }
        [GroupAttribute("Labeling")]
        public unsafe void CreateFieldCentroidMask(SVImage input, int connectType, [ResultAttribute] SVImage output, int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_createFieldCentroidMask(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), pixelVal, connectType))
               throw new FENDEVOException("CreateFieldCentroidMask failed");
        }
        [GroupAttribute("Labeling")]
        public unsafe void
            GroupObjects(SVImage referenceMask, SVImage objectMask, bool useZoi, [ResultAttribute] SVImage output)
        {
            CheckInput(referenceMask);
            CheckInput(objectMask);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_groupObjects(NativeProcessor,
                (IpImage*)referenceMask.Native.ToPointer(),
                (IpImage*)objectMask.Native.ToPointer(), useZoi,
                (IpImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("GroupObjects failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void
            RemoveOverlappedObjects(SVImage image1, SVImage image2, int connectType, [ResultAttribute] SVImage output)
        {
            CheckInput(image1);
            CheckInput(image2);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_removeOverlappedObjects(NativeProcessor,
                (IpImage*)image1.Native.ToPointer(),
                (IpImage*)image2.Native.ToPointer(), connectType,
                (IpImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("RemoveOverlappedObjects failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void
            RemoveNonOverlappedObj(SVImage image1, SVImage image2, int connectType , [ResultAttribute] SVImage output)
        {
            CheckInput(image1);
            CheckInput(image2);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_removeNonOverlappedObjects(NativeProcessor,
                (IpImage*)image1.Native.ToPointer(),
                (IpImage*)image2.Native.ToPointer(), connectType,
                (IpImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("RemoveNonOverlappedObj failed");
        }

        [GroupAttribute("Labeling")]
        public unsafe void
            PropagateZoi8Labels(SVImage input, [ResultAttribute] SVImage output, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_propagateZoi8Labels(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("PropagateZoi8Labels failed");
        }

        /// <summary>
        /// When throwException is false, a native failure is reported by the return value;
        /// otherwise it raises FENDEVOException and the method never returns false.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe bool Labeling3D(SVImageStack input, [ResultAttribute] SVImageStack labeling, int type,
                       float Ryx, float Rzx, [ResultAttribute] SVConnComponentsResult3D result, 
                       bool getMoments, bool getBestFitEllipsoidFeatures, int maxObjects,
                       int minSize, int maxSize, bool throwException)
        {
            CheckInput(input);
            CheckOutput(labeling);
            // This call takes no processor pointer, so it does not use this instance's native
            // state.
            if (!NativeMethods.NativeFENDEVO_max_labeling3D(
                (NativeImageStack*)input.Native.ToPointer(),
                (NativeImageStack*)labeling.Native.ToPointer(), type, Ryx, Rzx,
                (ConnComponentsResult3D*)result.Native.ToPointer(), getMoments,
                getBestFitEllipsoidFeatures, maxObjects, minSize,
                maxSize))
            {
                if (throwException)
                    throw new FENDEVOException("labeling3D failed");
                else
                    return false;
            }
            return true;
        }

        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi4(SVImage input, [ResultAttribute] SVImage output, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_computeZoi4(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("ComputeZoi4 failed");
        }

        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi8(SVImage input, [ResultAttribute] SVImage output, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_computeZoi8(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded))
               throw new FENDEVOException("ComputeZoi8 failed");
        }
        
        [GroupAttribute("ZOI")]
        public unsafe void
            ComputeZoiEuclidian(SVImage input, [ResultAttribute] SVImage output, bool bounded, bool doNotLabel)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_computeZoiEuclidian(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded, doNotLabel))
                throw new FENDEVOException("ComputeZoiEuclidian failed");
        }

        [GroupAttribute("ZOI")]
        public unsafe void
            ComputeZoiAdaptive(SVImage input, SVImage background, SVImage distXForm, [ResultAttribute] SVImage output,
                               float minWeight, float maxWeight, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
            // The bounded flag goes to the engine as a float, 1 or 0. The three flags and the null
            // after it are fixed for every call from this overload.
            if (!NativeMethods.NativeFENDEVO_max_computeZoiAdaptive(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)background.Native.ToPointer(), (IpImage*)distXForm.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), minWeight, maxWeight, ((float)((bounded ? 1 : 0))), true, true, false, null))
                throw new FENDEVOException("ComputeZoiAdaptive failed");
        }

        [GroupAttribute("ZOI")]
        public unsafe void 
            ComputeZoiAdaptive(SVImage input, SVImage background, [ResultAttribute] SVImage output, float minWeight, float maxWeight, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
            // This overload works without a distance-transform image and fixes the last flag to
            // true.
            if (!NativeMethods.NativeFENDEVO_max_computeZoiAdaptive(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)background.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), minWeight, maxWeight, bounded, true))
                throw new FENDEVOException("ComputeZoiAdaptive failed");
        }

        [GroupAttribute("ZOI")]
        public unsafe void
            ComputeZoi3D8(SVImageStack input, [ResultAttribute] SVImageStack output, bool bounded)
        {
            // The input is not checked here, so a null or unallocated stack reaches the native
            // call.
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_computeZoi3D8(NativeProcessor, (NativeImageStack*)input.Native.ToPointer(), (NativeImageStack*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("ComputeZoi3D8 failed");
        }

        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXform8(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_distanceXform8(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), true, true))
                throw new FENDEVOException("DistanceXform8 failed");
        }

        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXform3D8(SVImageStack input, [ResultAttribute] SVImageStack output, bool bounded)
        {
            // Neither stack is checked before the native call here.
            if (!NativeMethods.NativeFENDEVO_max_distanceXform3D8(NativeProcessor, (NativeImageStack*)input.Native.ToPointer(), (NativeImageStack*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("DistanceXform3D8 failed");
        }

        [GroupAttribute("Polygon")]
        public unsafe void DrawPolygon(SVPolygon polygon, [ResultAttribute] SVImage output)
        {
            // A null polygon makes the call a no-op and raises no error.
            if (polygon != null)
            {
                // A new image is created only in the local variable, so the caller's reference
                // stays null and never sees the drawn result.
                if (output == null)
                    output = new SVImage();
                if (!NativeMethods.NativeFENDEVO_max_drawPolygon(NativeProcessor, (IpPolygon*)polygon.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), true, -1))
                    throw new FENDEVOException("DrawPolygon failed");
            }
        }

        [GroupAttribute("Geometric")]
        public unsafe void
            RotateBack2Orthogonal(SVImage input, SVRect rect, int xCenter, int yCenter, int OutputWidth, float angleRadians, InterpolationType interpolationType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            // The rectangle is passed by value, copied from the native struct at the moment of the
            // call.
            if (!NativeMethods.NativeFENDEVO_max_rotateBack2Orthogonal(NativeProcessor, (IpImage*)input.Native.ToPointer(), *(IpRect*)rect.Native.ToPointer(), xCenter, yCenter, OutputWidth, angleRadians, (int)interpolationType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RotateBack2Orthogonal failed");
        }

        [GroupAttribute("Geometric")]
        public unsafe void ReSample3D(SVImageStack input, [ResultAttribute] SVImageStack output, float scale)
        {
            CheckOutput(output);
            // An empty input stack returns early and leaves the output unallocated and unchanged.
            if (input.NumImages == 0)
                return;
            // The output is sized to the input's image count before the call, and that same count
            // is passed to the engine.
            output.Allocate(input.NumImages);
            if (!NativeMethods.NativeFENDEVO_max_reSample3D(NativeProcessor, (NativeImageStack*)input.Native.ToPointer(), (NativeImageStack*)output.Native.ToPointer(), input.NumImages, scale))
                throw new FENDEVOException("ReSample3D failed");
        }

        [GroupAttribute("Comparison")]
        public unsafe void
            UpperThreshold(SVImage input, int threshold, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_upperThreshold(NativeProcessor, (IpImage*)input.Native.ToPointer(), threshold, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("UpperThreshold failed");
        }

        [GroupAttribute("Comparison")]
        public unsafe void
            LowerThreshold(SVImage input, int threshold, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_lowerThreshold(NativeProcessor, (IpImage*)input.Native.ToPointer(), threshold, (IpImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("LowerThreshold failed");
        }
        [GroupAttribute("Comparison")]
        public unsafe void
            Equals3D(SVImageStack input, SVImageStack input2, [ResultAttribute] SVImageStack output)
        {
            CheckInputs(input, input2);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_equals3D(NativeProcessor,
                (NativeImageStack*)input.Native.ToPointer(),
                (NativeImageStack*)input2.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Equals failed");
         }
        [GroupAttribute("Comparison")]
        public unsafe void Equals3D(SVImageStack input, int c, [ResultAttribute] SVImageStack output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_equals3D(NativeProcessor,
                (NativeImageStack*)input.Native.ToPointer(), c,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Equals failed");
        }

        [GroupAttribute("Comparison")]
        public unsafe void
            Between(SVImage input1, int lower, int upper, [ResultAttribute] SVImage output)
        {
            CheckInput(input1);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_between(NativeProcessor, (IpImage*)input1.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Between failed");
        }

        [GroupAttribute("Comparison")]
        public unsafe void
            ThresholdProjection(SV1DProjection proj, uint lower, uint upper, [ResultAttribute] SVImage output)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_thresholdProjection(NativeProcessor, (Ip1DProjection*)proj.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ThresholdProjection failed");
        }

        [GroupAttribute("Comparison")]
        public unsafe void
            NormalizedThresholdProjection(SV1DProjection proj, double lower, double upper, [ResultAttribute] SVImage output)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_normalizedThresholdProjection(NativeProcessor, (Ip1DProjection*)proj.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NormalizedThresholdProjection failed");
        }

        [GroupAttribute("Arithmetic")]
        public unsafe void
            Add3D(SVImageStack input1, int c, [ResultAttribute] SVImageStack output, ArithmeticScheme scheme)
        {
            CheckInput(input1);
            CheckOutput(output);
            // The constant is cast to ushort, so values outside 0..65535 wrap; for example, -1
            // becomes 65535 and 70000 becomes 4464.
            if (!NativeMethods.NativeFENDEVO_max_add3D1(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(), ((ushort)(c)),
                (NativeImageStack*)output.Native.ToPointer(), (int)scheme))
                    throw new FENDEVOException("AddImage3D failed");
        }

        [GroupAttribute("Arithmetic")]
        public unsafe void
            Add3D(SVImageStack input1, SVImageStack input2, [ResultAttribute] SVImageStack output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_add3D2(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(),
                (NativeImageStack*)input2.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Add failed");
        }

        [GroupAttribute("Arithmetic")]
        public unsafe void
            Subtract3D(SVImageStack input1, int c, [ResultAttribute] SVImageStack output, ArithmeticScheme scheme)
        {
            CheckInput(input1);
            CheckOutput(output);
            // The same ushort cast as in Add3D applies to the subtracted constant.
            if (!NativeMethods.NativeFENDEVO_max_subtract3D1(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(), ((ushort)(c)),
                (NativeImageStack*)output.Native.ToPointer(), (int)scheme))
                    throw new FENDEVOException("Subtract failed");
        }

        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract3D(SVImageStack input1, SVImageStack input2, [ResultAttribute] SVImageStack output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

           if (!NativeMethods.NativeFENDEVO_max_subtract3D2(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(),
                (NativeImageStack*)input2.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Subtract failed");
        }

        [GroupAttribute("Bitwise")]
        public unsafe void
            PixelAnd3D(SVImageStack input1, int c, [ResultAttribute] SVImageStack output)
        {
            CheckInput(input1);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_pixelAnd3D(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(), c,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("PixelAnd3D failed");
            
        }

        [GroupAttribute("Bitwise")]
        public unsafe void
            PixelAnd3D(SVImageStack input1, SVImageStack input2, [ResultAttribute] SVImageStack output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

           if (!NativeMethods.NativeFENDEVO_max_pixelAnd3D(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(),
                (NativeImageStack*)input2.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("PixelAnd3D failed");
        }

        [GroupAttribute("Logical")]
        public unsafe void
            LogicalAnd3D(SVImageStack input1, int c, [ResultAttribute] SVImageStack output)
        {
            CheckInput(input1);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_logicalAnd3D(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(), c,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("LogicalAnd3D failed");
        }

        [GroupAttribute("Logical")]
        public unsafe void LogicalAnd3D(SVImageStack input1, SVImageStack input2, [ResultAttribute] SVImageStack output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_logicalAnd3D(NativeProcessor,
                (NativeImageStack*)input1.Native.ToPointer(),
                (NativeImageStack*)input2.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("LogicalAnd3D failed");
        }

        [GroupAttribute("Morphological")]
        public void Dilate(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            // The square form passes the same size for both kernel dimensions; for example, a
            // kernelSize of 5 becomes a 5x5 kernel.
            Dilate(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Morphological")]
        public unsafe void
            DilateResidue3D(SVImageStack input, int kernelSize, [ResultAttribute] SVImageStack output)
        {
            CheckInput(input);
            CheckOutput(output);

           // This 3D residue call takes no processor pointer, so it does not use this instance's
           // native state.
           if (!NativeMethods.NativeFENDEVO_max_dilateRes3D(
                (NativeImageStack*)input.Native.ToPointer(),
                (NativeImageStack*)output.Native.ToPointer(), kernelSize))
                    throw new FENDEVOException("Dilate failed");
        }

        [GroupAttribute("Morphological")]
        public void Erode(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Erode(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Morphological")]
        public void Open(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Open(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Morphological")]
        public void Close(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Close(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Filtering")]
        public void AverageFilter(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            AverageFilter(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Filtering")]
        public void BinomialFilter(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            BinomialFilter(input, kernelSize, kernelSize, output);
        }

        [GroupAttribute("Histogram")]
        public unsafe void
            Histogram(SVImage input, SVRoi roi, SVImage mask, [ResultAttribute] SVHistogram result, int minVal,
                      int maxVal, float lower, float upper, bool weighted)
        {
            // The mask has to be allocated and match the input size; the ROI and result are passed
            // without a check.
            CheckInputs(input, mask);
            if (!NativeMethods.NativeFENDEVO_max_histogram(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)roi.Native.ToPointer(), (IpImage*)mask.Native.ToPointer(), (IpHistogram*)result.Native.ToPointer(), minVal, maxVal, lower, upper, weighted))
                throw new FENDEVOException("Histogram failed");
        }

        [GroupAttribute("Histogram")]
        public unsafe void
            Histogram(SVImage input, SVRoi roi, [ResultAttribute] SVHistogram result, int minVal, int maxVal,
                      float lower, float upper)
        {
            CheckInput(input);
            if (!NativeMethods.NativeFENDEVO_max_histogram(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)roi.Native.ToPointer(), (IpHistogram*)result.Native.ToPointer(), minVal, maxVal, lower, upper))
                throw new FENDEVOException("Histogram failed");
        }

        [GroupAttribute("Normalization")]
        public unsafe void
            HistogramEqualize(SVImage input, int numDataPoints, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_histogramEqualize(NativeProcessor, (IpImage*)input.Native.ToPointer(), numDataPoints, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }

        [GroupAttribute("Normalization")]
        public unsafe void HistogramEqualize(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_histogramEqualize(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }
        
        [GroupAttribute("Normalization")]
        public unsafe void
            HistogramNormalization2nd(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_histogramNormalization2nd(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramNormalization2nd failed");
        }

        [GroupAttribute("Normalization")]
        public unsafe void
            BimodalThreshold(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            // The null argument, the 0..255 range and the final -1 are fixed values sent to the
            // engine on every call.
            if (!NativeMethods.NativeFENDEVO_max_bimodalThreshold(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), null, 0, 255, -1))
                throw new FENDEVOException("BimodalThreshold failed");
        }

        [GroupAttribute("Noise")]
        public unsafe void
            AddGaussianNoise(SVImage input, int mean, int stddev, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_addGaussianNoise(NativeProcessor, (IpImage*)input.Native.ToPointer(), mean, stddev, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AddGaussianNoise failed");
        }

        [GroupAttribute("Post Processing")]
        public unsafe void
            MultiDirDecompose(SVImage input, int numSegments, int sizeLength, int sizeWidth, [ResultAttribute] SVImage verticalOutput, [ResultAttribute] SVImage horizontalOutput)
        {
            CheckInput(input);

            // The -1 before the outputs is a fixed argument. The two outputs are not checked and
            // must be non-null.
            if (!NativeMethods.NativeFENDEVO_max_multiDirDecompose(NativeProcessor, (IpImage*)input.Native.ToPointer(), numSegments, sizeLength, sizeWidth, -1, (IpImage*)verticalOutput.Native.ToPointer(), (IpImage*)horizontalOutput.Native.ToPointer()))
                throw new FENDEVOException("MultiDirDecompose failed");
        }

        [GroupAttribute("Post Processing")]
        public unsafe void MultiDirDecomposeSkeleton(SVImage input, int numSegments, int sizeLength, int sizeWidth, [ResultAttribute] SVImage verticalOutput, [ResultAttribute] SVImage horizontalOutput)
        {
            CheckInput(input);

            // The trailing 3 is a fixed argument, and the argument order differs from
            // MultiDirDecompose: here the outputs come before the sizes.
            if (!NativeMethods.NativeFENDEVO_max_multiDirDecomposeSkeleton(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)verticalOutput.Native.ToPointer(), (IpImage*)horizontalOutput.Native.ToPointer(), numSegments, sizeLength, sizeWidth, 3))
                throw new FENDEVOException("MultiDirDecompose failed");
        }

        [GroupAttribute("Post Processing")]
        public unsafe void
            Extract2Major(SVImage horizontalBitPlaneIn, SVImage verticalBitPlaneIn,
                          [ResultAttribute] [OutAttribute] SVImage combinedPlane)
        {
            CheckInput(horizontalBitPlaneIn);
            CheckInput(verticalBitPlaneIn);

            // combinedPlane is not checked, so a null image fails when Native is dereferenced.
            if (!NativeMethods.NativeFENDEVO_max_Extract2Major(NativeProcessor, (IpImage*)horizontalBitPlaneIn.Native.ToPointer(), (IpImage*)verticalBitPlaneIn.Native.ToPointer(), (IpImage*)combinedPlane.Native.ToPointer()))
                throw new FENDEVOException("Extract2Major failed");
        }

        [GroupAttribute("Post Processing")]
        public unsafe void 
            SoftTraceSegments(SVImage segInp, SVImage inp, SVImage maskLL, [ResultAttribute] SVImage output)
        {
            CheckInput(segInp);
            CheckInput(inp);
            CheckInput(maskLL);
            // Only the three inputs are checked. The long list of numeric arguments after the
            // output is fixed tuning passed to the engine on every call, and a failure reports the
            // message shown below.
            if (!NativeMethods.NativeFENDEVO_max_SoftTraceSegments(NativeProcessor,
                (IpImage*)segInp.Native.ToPointer(),
                (IpImage*)inp.Native.ToPointer(),
                (IpImage*)maskLL.Native.ToPointer(),
                (IpImage*)output.Native.ToPointer(), 1, 11, 5, 0, 0.2f, 40, 
                20f, 500, 1f, 15f, 0.9f, 1, 0.39269906f, 11, 1, 10))
                    throw new FENDEVOException("OverlapSeparationDirectional failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void
            CrossPointDetection(SVImage inputMask, SVImage centerImageTrace, int kernelSize,
                                int type, [ResultAttribute] SVImage numCrossPoint)
        {
            // No argument is checked here; a null image fails when Native is dereferenced, before
            // the native call.
            if (!NativeMethods.NativeFENDEVO_max_crossPointDetection(NativeProcessor,
                (IpImage*)inputMask.Native.ToPointer(),
                (IpImage*)centerImageTrace.Native.ToPointer(), kernelSize, type,
                (IpImage*)numCrossPoint.Native.ToPointer(), 1))
                    throw new FENDEVOException("CrossPointDetection failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void
            FindEndPointsFromSkeleton(SVImage skeleton, [ResultAttribute] SVImage endPoints)
        {
            if (!NativeMethods.NativeFENDEVO_max_findEndPointsFromSkeleton(NativeProcessor,
                (IpImage*)skeleton.Native.ToPointer(),
                (IpImage*)endPoints.Native.ToPointer()))
                    throw new FENDEVOException("FindEndPointsFromSkeleton failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void
            DetectSkeleton(SVImage body, [ResultAttribute] SVImage skeleton, int smoothing)
        {
            // The 1000 and false are fixed engine arguments, the same ones used by the fast
            // variant below.
            if (!NativeMethods.NativeFENDEVO_max_detectSkeleton(NativeProcessor,
                (IpImage*)body.Native.ToPointer(),
                (IpImage*)skeleton.Native.ToPointer(), smoothing, 1000, false))
                    throw new FENDEVOException("DetectSkeleton failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void
            DetectSkeletonFast(SVImage body, [ResultAttribute] SVImage skeleton, int smoothing)
        {
            if (!NativeMethods.NativeFENDEVO_max_detectSkeleton_fast(NativeProcessor,
                (IpImage*)body.Native.ToPointer(),
                (IpImage*)skeleton.Native.ToPointer(), smoothing, 1000,
                false))
                    throw new FENDEVOException("DetectSkeletonFast failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void Detect3DSkeleton(SVImageStack body, [ResultAttribute] SVImageStack skeleton, int threshold)
        {
            CheckOutput(skeleton);
            // Only the output is checked; the input stack is passed to the native call as is.
            if (!NativeMethods.NativeFENDEVO_max_detect3DSkeleton(
                (NativeImageStack*)body.Native.ToPointer(),
                (NativeImageStack*)skeleton.Native.ToPointer(),
                threshold))
                    throw new FENDEVOException("Detect3DSkeleton failed");
        }

        [GroupAttribute("Confocal")]
        public unsafe void
            DetectLongest3DSkeleton(SVImageStack body, [ResultAttribute] SVImageStack skeleton, int threshold)
        {
            CheckOutput(skeleton);
            if (!NativeMethods.NativeFENDEVO_max_detectLongest3DSkeleton(
                (NativeImageStack*)body.Native.ToPointer(),
                (NativeImageStack*)skeleton.Native.ToPointer(),
                threshold))
                    throw new FENDEVOException("DetectLongest3DSkeleton failed");
        }

        public unsafe void
            Dilate3D(SVImageStack input, [ResultAttribute] SVImageStack output, int kernelSize)
        {
            CheckOutput(output);
            // The same kernelSize is used on all three axes, giving a cubic kernel; for example, 3
            // becomes 3x3x3.
            if (!NativeMethods.NativeFENDEVO_max_dilate3D(
                (NativeImageStack*)input.Native.ToPointer(),
                kernelSize, kernelSize, kernelSize,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Dilate3D failed");
        }

        public unsafe void
            Erode3D(SVImageStack input, [ResultAttribute] SVImageStack output, int kernelSize)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_erode3D(
                (NativeImageStack*)input.Native.ToPointer(),
                kernelSize, kernelSize, kernelSize,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Erode3D failed");
        }

        public unsafe void
            Open3D(SVImageStack input, [ResultAttribute] SVImageStack output, int kernelSize)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_open3D(
                (NativeImageStack*)input.Native.ToPointer(),
                kernelSize, kernelSize, kernelSize,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Open3D failed");
        }

        public unsafe void
            Close3D(SVImageStack input, [ResultAttribute] SVImageStack output, int kernelSize)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_close3D(
                (NativeImageStack*)input.Native.ToPointer(),
                kernelSize, kernelSize, kernelSize,
                (NativeImageStack*)output.Native.ToPointer()))
                    throw new FENDEVOException("Close3D failed");
        }

        [GroupAttribute("Confocal")]
        public void
            Analyze3DSpines(SVImageStack skeleton, int threshold, [ResultAttribute] out SpineWrapper[] spines)
        {
            // This method returns no spines; it always sets the out array to null.
            spines = null;
        }

        [GroupAttribute("Confocal")]
        public unsafe void DetectIntrinsicStructure(SVImage sourceImage, SVImage destinationImage, int heightThreshold, float iterativeThreshold)
        {
            // Neither image is checked before the native call here.
            if (!NativeMethods.NativeFENDEVO_max_detectIntrinsicStructure(NativeProcessor,
                (IpImage*)sourceImage.Native.ToPointer(),
                (IpImage*)destinationImage.Native.ToPointer(), heightThreshold, iterativeThreshold))
            {
                throw new FENDEVOException("Detect Intrinsic Structure failed");
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed first so the finalizer does not run a second time after
            // being called directly.
            GC.SuppressFinalize(this);
            Finalize();
        }
    }
}

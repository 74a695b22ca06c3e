/*
 * Wraps a native image-processing engine in managed methods that check their image arguments, pass
 * each image's native pointer to the engine and usually turn a false result into FENDEVOException.
 * Each instance owns one native processor built in the constructor; most 2D methods call through
 * it, while several 3D and labelling calls go to static engine functions and never use it. The
 * usual path is CheckInput on each source, CheckOutput on each result, one native call, then a
 * throw on failure; short overloads forward to a fuller overload with fixed arguments. Radial
 * resampling, rod measurements and 1D grey morphology are computed in managed code instead.
 * Dispose or finalization deletes the processor, and after that the pointer is null for every
 * method that uses it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;

using DravoNia.Utility;

namespace FENDEVO
{
    /// <summary>
    /// This class is a managed layer containing a list of functions that
    /// performs image processing on SV image
    /// </summary>
    public partial class SVImageProcessor
    {
        /// <summary>
        /// Every method that works through the processor reads this pointer; it is set once in the
        /// constructor and set to null by the finalizer, so after Dispose the methods that
        /// dereference it with -&gt; fault and the ones that pass it on hand the engine a null
        /// processor.
        /// </summary>
        protected unsafe X86ImageProcessor* NativeProcessor;
        protected LogMessenger Logger;

        /// <summary>
        /// A shared instance created when the type is first used; every caller of Default goes
        /// through the same native processor.
        /// </summary>
        public static SVImageProcessor Default = new SVImageProcessor();

        /// <summary>
        /// Runs once for Default when the type is first used and again for each explicit new, so
        /// every instance owns a separate native processor of a fixed 96-byte block.
        /// </summary>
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

        /// <summary>
        /// Takes no image and checks nothing; the only argument is this instance's processor
        /// pointer, and no result from the call is checked.
        /// </summary>
        [GroupAttribute("Util")]
        public unsafe void CreateStepTable512()
        {
            NativeMethods.NativeFENDEVO_max_CreateStepTable512(NativeProcessor);
        }

        /// <summary>
        /// Same shape as CreateStepTable512 with the 1024 entry point; nothing in this class ties
        /// the two together or requires one before the other.
        /// </summary>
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

        /// <summary>
        /// Shared guard for every source stack: callers run it before reading Native, so a bad
        /// argument surfaces as ArgumentException instead of a fault inside the engine.
        /// </summary>
        [GroupAttribute("Util")]
        public void CheckInput(SVImageStack image)
        {
            // An input must be non-null and hold allocated pixel data; a null reference and an
            // unallocated image raise the same ArgumentException.
            if (image == null || !image.IsAllocated)
                throw new ArgumentException("Missing image data");
        }

        /// <summary>
        /// Same rule for single images as for stacks; null and unallocated both give the same
        /// message, so the message alone does not say which case occurred.
        /// </summary>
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

        /// <summary>
        /// 2D counterpart of the stack pair check: image1 is validated before image2, so when both
        /// are bad the error comes from image1, and equal Size is the only shape rule applied.
        /// </summary>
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

        /// <summary>
        /// Used for every result image; an unallocated image passes this check, and a null one
        /// raises ArgumentNullException with no parameter name.
        /// </summary>
        [GroupAttribute("Util")]
        public void CheckOutput(SVImage image)
        {
            if (image == null)
                throw new ArgumentNullException();
        }

        /// <summary>
        /// The images are cast to NativeImage here, not to the IpImage used by most 2D methods, so
        /// this engine call takes the other image struct type.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void Transpose(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_transposeImage(NativeProcessor, (NativeImage*)input.Native.ToPointer(), (NativeImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Transpose failed");
        }

        /// <summary>
        /// The four range values reach the engine in the order sourceMin, destMin, sourceMax,
        /// destMax; mapping 0..4095 onto 0..255 is written ConvertImageDepths(input, 0, 0, 4095,
        /// 255, output). No order between a min and its max is checked here.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ConvertImageDepths(SVImage input, int sourceMin, int destMin, int sourceMax, int destMax, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_convertImageDepths(NativeProcessor, (IpImage*)input.Native.ToPointer(), sourceMin, destMin, sourceMax, destMax, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        /// <summary>
        /// The mapping type is sent as its integer code, so Auto goes as 1 and Voting as 5; an int
        /// cast to ImageMappingType outside the enum reaches the engine unchanged.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void 
            ConvertImageDepths(SVImage input, ImageMappingType mappingType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!NativeMethods.NativeFENDEVO_max_convertImageDepthsWithMappingType(NativeProcessor, (IpImage*)input.Native.ToPointer(), (int)mappingType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ConvertImageDepths failed");
        }

        /// <summary>
        /// Each channel is checked on its own rather than with CheckInputs, so the sizes of R, G
        /// and B are never compared before the engine gets them.
        /// </summary>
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

        /// <summary>
        /// fillpixel is passed through as given; the ROI overload of Transpose calls this with 0 to
        /// cut its temporary region.
        /// </summary>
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

        /// <summary>
        /// c is handed to the engine together with the ROI and is not range-checked against the
        /// image depth here.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void SetRoi([ResultAttribute] SVImage output, SVRoi roi, int c)
        {
            // The image is both read and written, so it is checked as an input and must already be
            // allocated.
            CheckInput(output);
            if (!NativeMethods.NativeFENDEVO_max_setRoi(NativeProcessor, (IpImage*)output.Native.ToPointer(), (Roi*)roi.Native.ToPointer(), c))
                throw new FENDEVOException("SetRoi failed");
        }

        /// <summary>
        /// Copies into destRoi of output without a source ROI; destRoi itself is unchecked, so a
        /// null ROI throws when its Native is read after the image checks pass.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void
            CopyRoi(SVImage input, [ResultAttribute] SVImage output, SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_copyRoi(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (Roi*)destRoi.Native.ToPointer()))
                throw new FENDEVOException("CopyRoi failed");
        }

        /// <summary>
        /// Same as the three-argument overload plus a source ROI; both ROIs are read unchecked, and
        /// the output only has to be non-null.
        /// </summary>
        [GroupAttribute("ROI")]
        public unsafe void
            CopyRoi(SVImage input, SVRoi srcRoi, [ResultAttribute] SVImage output, SVRoi destRoi)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_copyRoi(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)srcRoi.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (Roi*)destRoi.Native.ToPointer()))
                throw new FENDEVOException("CopyRoi failed");
        }

        /// <summary>
        /// This overload labels with a mask and a background image and limits on size, mean,
        /// standard deviation and pixel sum; its native component result lives only inside the
        /// call, so the caller receives just the labeling image.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CCLabel(int connectType, SVImage mask, SVImage background, [ResultAttribute] SVImage labeling, 
                                  int labelBpp, int maxObjects, int minSize, int maxSize, float minMean, float maxMean,
                                  float minStdev, float maxStdev, int minPixelSum, int maxPixelSum, bool limitLabelObjects)
        {
            // mask and background are checked one by one, not with CheckInputs, so a size mismatch
            // between them is left to the engine.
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


        /// <summary>
        /// connectType is the second parameter here but the last native argument, after pixelVal;
        /// keep both orders in step when changing either side.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CreateObjectCentroidMask(SVImage input, int connectType, [ResultAttribute] SVImage output, int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_createObjectCentroidMask(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), pixelVal, connectType))
                throw new FENDEVOException("CreateObjectCentroidMask failed");
        }
        /// <summary>
        /// Mirrors CreateObjectCentroidMask, including connectType moving to the end of the native
        /// argument list.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CreateFieldCentroidMask(SVImage input, int connectType, [ResultAttribute] SVImage output, int pixelVal)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_createFieldCentroidMask(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), pixelVal, connectType))
               throw new FENDEVOException("CreateFieldCentroidMask failed");
        }
        /// <summary>
        /// Both masks must be allocated but are not compared in size here; useZoi sits between the
        /// masks and the output in the native call.
        /// </summary>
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

        /// <summary>
        /// The two inputs are checked separately, not as a pair, so differing sizes reach the
        /// engine; connectType follows the second image in the native call.
        /// </summary>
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

        /// <summary>
        /// Same argument layout and checks as RemoveOverlappedObjects; only the native function and
        /// the failure message differ.
        /// </summary>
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

        /// <summary>
        /// bounded goes through as a bool, as in ComputeZoi4 and ComputeZoi8, and the output only
        /// has to be non-null.
        /// </summary>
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
            // result is not checked; a null result throws when its Native is read, which happens
            // after input and labeling have passed their guards.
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
                // Only a false return from the engine takes this branch; argument errors from the
                // checks above throw regardless of throwException.
                if (throwException)
                    throw new FENDEVOException("labeling3D failed");
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks and call shape as ComputeZoi8; the two differ only in the native function
        /// and message.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi4(SVImage input, [ResultAttribute] SVImage output, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_computeZoi4(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded))
                throw new FENDEVOException("ComputeZoi4 failed");
        }

        /// <summary>
        /// bounded goes unchanged as a bool here, unlike the five-image ComputeZoiAdaptive, which
        /// turns it into a float.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi8(SVImage input, [ResultAttribute] SVImage output, bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_computeZoi8(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded))
               throw new FENDEVOException("ComputeZoi8 failed");
        }
        
        /// <summary>
        /// doNotLabel follows bounded; both go straight to the engine, and the output only has to
        /// be non-null.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void
            ComputeZoiEuclidian(SVImage input, [ResultAttribute] SVImage output, bool bounded, bool doNotLabel)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_computeZoiEuclidian(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), bounded, doNotLabel))
                throw new FENDEVOException("ComputeZoiEuclidian failed");
        }

        /// <summary>
        /// background and distXForm are not checked, so a null one throws when its Native is read;
        /// only input and output go through the guards.
        /// </summary>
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

        /// <summary>
        /// background is unchecked here too; bounded is passed as a bool, not as the 1 or 0 float
        /// of the five-image overload.
        /// </summary>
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

        /// <summary>
        /// The two trailing true values are fixed on every call; DistanceXform3D8 takes its bounded
        /// flag from the caller instead.
        /// </summary>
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

        /// <summary>
        /// DrawPolygons calls this once per array element, so the null check below is what lets
        /// null entries in that array be skipped.
        /// </summary>
        [GroupAttribute("Polygon")]
        public unsafe void DrawPolygon(SVPolygon polygon, [ResultAttribute] SVImage output)
        {
            // A null polygon makes the call a no-op and raises no error.
            if (polygon != null)
            {
                // A null output is refused: an image created here would never reach the caller.
                CheckOutput(output);
                if (!NativeMethods.NativeFENDEVO_max_drawPolygon(NativeProcessor, (IpPolygon*)polygon.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), true, -1))
                    throw new FENDEVOException("DrawPolygon failed");
            }
        }

        /// <summary>
        /// The rectangle overload of Rotate forwards here with OutputWidth 0; interpolationType
        /// goes as its code, Nearest 0, Linear 1, Cubic 2.
        /// </summary>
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

        /// <summary>
        /// input is read for NumImages before any check of it, so a null input throws
        /// NullReferenceException rather than ArgumentException.
        /// </summary>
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

        /// <summary>
        /// threshold is passed as an int with no range check against the image depth.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void
            UpperThreshold(SVImage input, int threshold, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_upperThreshold(NativeProcessor, (IpImage*)input.Native.ToPointer(), threshold, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("UpperThreshold failed");
        }

        /// <summary>
        /// Mirror of UpperThreshold with the lower-threshold native call and identical checks.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void
            LowerThreshold(SVImage input, int threshold, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
           if (!NativeMethods.NativeFENDEVO_max_lowerThreshold(NativeProcessor, (IpImage*)input.Native.ToPointer(), threshold, (IpImage*)output.Native.ToPointer()))
                    throw new FENDEVOException("LowerThreshold failed");
        }
        /// <summary>
        /// Uses CheckInputs, so the two stacks must have equal Size; the failure text is the same
        /// as the 2D Equals, so the message alone does not tell which overload failed.
        /// </summary>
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
        /// <summary>
        /// The constant form shares the native name with the two-stack form; c goes as an int, with
        /// no ushort cast as in Add3D.
        /// </summary>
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

        /// <summary>
        /// lower and upper are passed as given; nothing here checks that lower is at most upper.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void
            Between(SVImage input1, int lower, int upper, [ResultAttribute] SVImage output)
        {
            CheckInput(input1);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_between(NativeProcessor, (IpImage*)input1.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Between failed");
        }

        /// <summary>
        /// proj is not checked, so a null projection throws when its Native is read; the bounds are
        /// uint, so negative limits cannot be expressed.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void
            ThresholdProjection(SV1DProjection proj, uint lower, uint upper, [ResultAttribute] SVImage output)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_thresholdProjection(NativeProcessor, (Ip1DProjection*)proj.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ThresholdProjection failed");
        }

        /// <summary>
        /// The double bounds go to the engine unchanged; as in ThresholdProjection, only the output
        /// is guarded.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void
            NormalizedThresholdProjection(SV1DProjection proj, double lower, double upper, [ResultAttribute] SVImage output)
        {
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_normalizedThresholdProjection(NativeProcessor, (Ip1DProjection*)proj.Native.ToPointer(), lower, upper, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NormalizedThresholdProjection failed");
        }

        /// <summary>
        /// A failure here reports AddImage3D failed, while the two-stack overload reports Add
        /// failed.
        /// </summary>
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

        /// <summary>
        /// Uses CheckInputs, so the stacks must match in Size; this overload takes no
        /// ArithmeticScheme.
        /// </summary>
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

        /// <summary>
        /// scheme goes as its integer code; Clip and XMinY_0 share code 0, so the engine cannot
        /// tell them apart.
        /// </summary>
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

        /// <summary>
        /// Size equality is checked as for the two-stack Add3D, and again no scheme is passed.
        /// </summary>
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

        /// <summary>
        /// c goes as an int without the ushort cast that Add3D and Subtract3D apply.
        /// </summary>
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

        /// <summary>
        /// Both forms of PixelAnd3D share one native name and differ only in whether the second
        /// operand is a constant or a stack.
        /// </summary>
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

        /// <summary>
        /// Same shape as the constant PixelAnd3D: c passes through uncast.
        /// </summary>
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

        /// <summary>
        /// The stacks are checked as a pair for equal Size before the native call.
        /// </summary>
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

        /// <summary>
        /// A failure reports Dilate failed, the same text as the 2D Dilate, so the message does not
        /// show which of them failed.
        /// </summary>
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

        /// <summary>
        /// Square form: kernelSize is used for both width and height, then the full Erode performs
        /// all checks.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Erode(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Erode(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Forwards to the width-height Open; Open(input, 3, output) reaches the engine with a
        /// kernel of 3 by 3.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Open(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Open(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Forwards with both kernel dimensions equal; all checks happen in the four-argument
        /// Close.
        /// </summary>
        [GroupAttribute("Morphological")]
        public void Close(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            Close(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// kernelSize becomes both kernelWidth and kernelHeight of the full AverageFilter.
        /// </summary>
        [GroupAttribute("Filtering")]
        public void AverageFilter(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            AverageFilter(input, kernelSize, kernelSize, output);
        }

        /// <summary>
        /// Same forwarding as AverageFilter; a kernelSize of 7 reaches the engine as 7 by 7.
        /// </summary>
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

        /// <summary>
        /// Unlike the mask overload, only the input is checked; roi and result are read unchecked.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void
            Histogram(SVImage input, SVRoi roi, [ResultAttribute] SVHistogram result, int minVal, int maxVal,
                      float lower, float upper)
        {
            CheckInput(input);
            if (!NativeMethods.NativeFENDEVO_max_histogram(NativeProcessor, (IpImage*)input.Native.ToPointer(), (Roi*)roi.Native.ToPointer(), (IpHistogram*)result.Native.ToPointer(), minVal, maxVal, lower, upper))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// numDataPoints is passed as given; the two-argument overload omits it and calls a
        /// different native entry.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void
            HistogramEqualize(SVImage input, int numDataPoints, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_histogramEqualize(NativeProcessor, (IpImage*)input.Native.ToPointer(), numDataPoints, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }

        /// <summary>
        /// Takes no numDataPoints, so the engine call gets only the two images.
        /// </summary>
        [GroupAttribute("Normalization")]
        public unsafe void HistogramEqualize(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeMethods.NativeFENDEVO_max_histogramEqualize(NativeProcessor, (IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("HistogramEqualize failed");
        }
        
        /// <summary>
        /// Same guards as HistogramEqualize and no parameters beyond the two images.
        /// </summary>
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

        /// <summary>
        /// mean and stddev are ints passed unchanged; a negative stddev is not rejected here.
        /// </summary>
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

        /// <summary>
        /// No argument is checked; a null skeleton or endPoints throws when its Native is read.
        /// </summary>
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

        /// <summary>
        /// Same fixed 1000 and false as DetectSkeleton, and neither image is checked.
        /// </summary>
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

        /// <summary>
        /// Like Detect3DSkeleton, this is a static engine call without the processor pointer, and
        /// only the output stack is checked.
        /// </summary>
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

        /// <summary>
        /// The four 3D morphology methods carry no GroupAttribute, unlike their 2D counterparts,
        /// and none of them passes the processor pointer.
        /// </summary>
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

        /// <summary>
        /// As in Dilate3D, the input is not checked and kernelSize is used on all three axes.
        /// </summary>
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

        /// <summary>
        /// Follows the same pattern: unchecked input, cubic kernel, static engine call.
        /// </summary>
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

        /// <summary>
        /// Mirrors Open3D; only the native function and message differ.
        /// </summary>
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

        /// <summary>
        /// The out parameter must be assigned before returning, so every caller receives null and
        /// has to handle it.
        /// </summary>
        [GroupAttribute("Confocal")]
        public void
            Analyze3DSpines(SVImageStack skeleton, int threshold, [ResultAttribute] out SpineWrapper[] spines)
        {
            // This method returns no spines; it always sets the out array to null.
            spines = null;
        }

        /// <summary>
        /// destinationImage carries no ResultAttribute, unlike the outputs of the other methods.
        /// </summary>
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

        /// <summary>
        /// Calls a member of the native processor directly; c goes as an int, unlike Add3D, which
        /// casts its constant to ushort.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVImage input, int c, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Add((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Add failed");
        }

        /// <summary>
        /// Two-image Add with a scheme; CheckInputs requires equal Size.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVImage input1, SVImage input2, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Add((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Add failed");
        }

        /// <summary>
        /// Without a scheme argument the two-image Add sends ArithmeticScheme.Clip, code 0.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Add(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Add((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (int)ArithmeticScheme.Clip))
                throw new FENDEVOException("Add failed");
        }

        /// <summary>
        /// Constant form of Subtract; scheme goes as its code, so Wrap is sent as 1 and Normalize
        /// as 3.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract(SVImage input, int c, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Subtract((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Subtract failed");
        }

        /// <summary>
        /// The images must match in Size, and the scheme goes as its integer code.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Subtract(SVImage input1, SVImage input2, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Subtract((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Subtract failed");
        }

        /// <summary>
        /// Overload resolution picks this form only for a float argument: Multiply(img, 2.5f, ...)
        /// lands here, while Multiply(img, 2, ...) binds to the int overload.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVImage input, float c, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Multiply((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Int constant form; the native Multiply has a matching int overload, so no conversion to
        /// float happens here.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVImage input, int c, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Multiply((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Two images of equal Size with a scheme; CheckInputs validates input1 before input2.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Multiply(SVImage input1, SVImage input2, [ResultAttribute] SVImage output, ArithmeticScheme scheme)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Multiply((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), (int)scheme))
                throw new FENDEVOException("Multiply failed");
        }

        /// <summary>
        /// Divide takes no ArithmeticScheme; c is passed as a float.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVImage input, float c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Divide((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// The int constant is converted to float first, so Divide(img, 3, ...) reaches the same
        /// native Divide as Divide(img, 3f, ...); ints above 2^24 in magnitude lose precision.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Divide((IpImage*)input.Native.ToPointer(), (float)c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// Two-image Divide; equal Size is the only shape rule checked.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Divide(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Divide((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Divide failed");
        }

        /// <summary>
        /// c goes to the native Minimum as an int, with no clamp to the image depth.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Minimum(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Minimum((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Minimum failed");
        }

        /// <summary>
        /// CheckInputs validates input1, then input2, then compares their sizes.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Minimum(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Minimum((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Minimum failed");
        }

        /// <summary>
        /// Mirror of the constant Minimum with the native Maximum.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Maximum(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Maximum((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Maximum failed");
        }

        /// <summary>
        /// Mirror of the two-image Minimum with the native Maximum.
        /// </summary>
        [GroupAttribute("Arithmetic")]
        public unsafe void Maximum(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Maximum((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Maximum failed");
        }

        /// <summary>
        /// Single-input call; only input allocation and output presence are checked.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelNot(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->PixelNot((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelNot failed");
        }

        /// <summary>
        /// c is the constant operand as an int, with no masking to the image depth in this method.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelAnd(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->PixelAnd((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelAnd failed");
        }

        /// <summary>
        /// Both operands must be allocated and of equal Size.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelAnd(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->PixelAnd((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelAnd failed");
        }

        /// <summary>
        /// Constant form of PixelOr with the same checks as the constant PixelAnd.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelOr(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->PixelOr((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelOr failed");
        }

        /// <summary>
        /// Two-image PixelOr with the usual CheckInputs pair check.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelOr(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->PixelOr((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelOr failed");
        }

        /// <summary>
        /// c passes through as an int, like the other constant bitwise forms.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelXor(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->PixelXor((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelXor failed");
        }

        /// <summary>
        /// Mismatched sizes raise ArgumentException before the engine is called.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void PixelXor(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->PixelXor((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("PixelXor failed");
        }

        /// <summary>
        /// The shift count c is not range-checked; negative or large counts go to the engine as
        /// given.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void LeftShift(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LeftShift((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LeftShift failed");
        }

        /// <summary>
        /// RightShift shares LeftShift's checks, and c is passed unchanged.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void RightShift(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->RightShift((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RightShift failed");
        }

        /// <summary>
        /// c is passed as given; it is not reduced modulo the pixel width here.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void LeftRotate(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LeftRotate((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LeftRotate failed");
        }

        /// <summary>
        /// Mirrors LeftRotate with the native RightRotate.
        /// </summary>
        [GroupAttribute("Bitwise")]
        public unsafe void RightRotate(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->RightRotate((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("RightRotate failed");
        }

        /// <summary>
        /// Single-input logical call with the standard input and output guards.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalNot(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LogicalNot((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalNot failed");
        }

        /// <summary>
        /// Constant LogicalAnd; c goes as an int.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalAnd(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LogicalAnd((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalAnd failed");
        }

        /// <summary>
        /// Two-image LogicalAnd; sizes must match.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalAnd(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->LogicalAnd((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalAnd failed");
        }

        /// <summary>
        /// Constant LogicalOr with the same guards as the constant LogicalAnd.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalOr(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LogicalOr((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalOr failed");
        }

        /// <summary>
        /// Two-image LogicalOr; CheckInputs rejects differing sizes.
        /// </summary>
        [GroupAttribute("Logical")]
        public unsafe void LogicalOr(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->LogicalOr((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LogicalOr failed");
        }

        /// <summary>
        /// This three-parameter Equals is an overload beside object.Equals(object), not an
        /// override; c is compared as an int.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Equals(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Equals((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Equals failed");
        }

        /// <summary>
        /// Both images must have equal Size; the failure message is the same as Equals3D's.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void Equals(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->Equals((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Equals failed");
        }

        /// <summary>
        /// Constant NotEquals with c as an int.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void NotEquals(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->NotEquals((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NotEquals failed");
        }

        /// <summary>
        /// Two-image NotEquals with the pair size check.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void NotEquals(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->NotEquals((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("NotEquals failed");
        }

        /// <summary>
        /// c is an int, passed without range checks against the pixel depth.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThan(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->GreaterThan((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThan failed");
        }

        /// <summary>
        /// Two-image GreaterThan; input1 is the left operand as passed to the engine.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThan(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->GreaterThan((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThan failed");
        }

        /// <summary>
        /// Constant GreaterThanOrEquals; same guards as GreaterThan.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThanOrEquals(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->GreaterThanOrEquals((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThanOrEquals failed");
        }

        /// <summary>
        /// Two-image GreaterThanOrEquals with the pair size check.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void GreaterThanOrEquals(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->GreaterThanOrEquals((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GreaterThanOrEquals failed");
        }

        /// <summary>
        /// Constant LessThan; c goes as an int.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThan(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LessThan((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThan failed");
        }

        /// <summary>
        /// Two-image LessThan; input1 is passed first.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThan(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->LessThan((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThan failed");
        }

        /// <summary>
        /// Constant LessThanOrEquals with the standard guards.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThanOrEquals(SVImage input, int c, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LessThanOrEquals((IpImage*)input.Native.ToPointer(), c, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThanOrEquals failed");
        }

        /// <summary>
        /// Two-image LessThanOrEquals with the pair size check.
        /// </summary>
        [GroupAttribute("Comparison")]
        public unsafe void LessThanOrEquals(SVImage input1, SVImage input2, [ResultAttribute] SVImage output)
        {
            CheckInputs(input1, input2);
            CheckOutput(output);
            if (!NativeProcessor->LessThanOrEquals((IpImage*)input1.Native.ToPointer(), (IpImage*)input2.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LessThanOrEquals failed");
        }

        /// <summary>
        /// Full form reached by the square Dilate; width and height go to the native member
        /// unchanged.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Dilate((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate failed");
        }

        /// <summary>
        /// Full form reached by the square Erode; the kernel sizes are not validated here.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Erode((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode failed");
        }

        /// <summary>
        /// Full form reached by the square Open.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Open(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Open((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Open failed");
        }

        /// <summary>
        /// Full form reached by the square Close.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Close(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Close((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Close failed");
        }

        /// <summary>
        /// kernel is not checked, so a null SVKernel throws when its Native is read after the image
        /// checks pass.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Dilate((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate failed");
        }

        /// <summary>
        /// Same as the kernel Dilate: images are guarded, the kernel is not.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Erode((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode failed");
        }

        /// <summary>
        /// Kernel form of Open; the kernel is read unchecked.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Open(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Open((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Open failed");
        }

        /// <summary>
        /// Kernel form of Close; the kernel is read unchecked.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Close(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Close((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Close failed");
        }

        /// <summary>
        /// radius goes as an int; no lower bound is checked here.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDisc(SVImage input, int radius, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->DilateDisc((IpImage*)input.Native.ToPointer(), radius, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDisc failed");
        }

        /// <summary>
        /// Disc erosion with the same unchecked radius as DilateDisc.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDisc(SVImage input, int radius, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ErodeDisc((IpImage*)input.Native.ToPointer(), radius, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDisc failed");
        }

        /// <summary>
        /// Disc form of Open; radius passes through.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void OpenDisc(SVImage input, int radius, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->OpenDisc((IpImage*)input.Native.ToPointer(), radius, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("OpenDisc failed");
        }

        /// <summary>
        /// Disc form of Close; radius passes through.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void CloseDisc(SVImage input, int radius, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->CloseDisc((IpImage*)input.Native.ToPointer(), radius, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("CloseDisc failed");
        }

        /// <summary>
        /// No size argument: the 3x3 shape comes from the native call chosen.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Center(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Dilate3x3Center((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Center failed");
        }

        /// <summary>
        /// Fixed-shape call like Dilate3x3Center, differing only in the native member.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Up(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Dilate3x3Up((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Up failed");
        }

        /// <summary>
        /// Fixed-shape call like Dilate3x3Center, differing only in the native member.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Dilate3x3Down(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Dilate3x3Down((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Dilate3x3Down failed");
        }

        /// <summary>
        /// Fixed-shape erosion counterpart of Dilate3x3Center.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Center(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Erode3x3Center((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Center failed");
        }

        /// <summary>
        /// Fixed-shape erosion counterpart of Dilate3x3Up.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Up(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Erode3x3Up((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Up failed");
        }

        /// <summary>
        /// Fixed-shape erosion counterpart of Dilate3x3Down.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void Erode3x3Down(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Erode3x3Down((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Erode3x3Down failed");
        }

        /// <summary>
        /// length is passed unchecked to the diagonal call.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDiagUp(SVImage input, int length, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->DilateDiagUp((IpImage*)input.Native.ToPointer(), length, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDiagUp failed");
        }

        /// <summary>
        /// Same as DilateDiagUp with the other diagonal member.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void DilateDiagDown(SVImage input, int length, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->DilateDiagDown((IpImage*)input.Native.ToPointer(), length, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("DilateDiagDown failed");
        }

        /// <summary>
        /// Erosion counterpart of DilateDiagUp; length is unchecked.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDiagUp(SVImage input, int length, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ErodeDiagUp((IpImage*)input.Native.ToPointer(), length, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDiagUp failed");
        }

        /// <summary>
        /// Erosion counterpart of DilateDiagDown.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ErodeDiagDown(SVImage input, int length, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ErodeDiagDown((IpImage*)input.Native.ToPointer(), length, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ErodeDiagDown failed");
        }

        /// <summary>
        /// The four angular methods share one native AngularMorph call and differ only in the fixed
        /// code placed before the output; this one sends 0.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void AngularDilate(SVImage input, int length, int width, float angle, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->AngularMorph((IpImage*)input.Native.ToPointer(), length, width, angle, 0, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AngularDilate failed");
        }

        /// <summary>
        /// Sends code 1 to AngularMorph; angle, length and width go through unchanged.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void AngularErode(SVImage input, int length, int width, float angle, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->AngularMorph((IpImage*)input.Native.ToPointer(), length, width, angle, 1, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AngularErode failed");
        }

        /// <summary>
        /// Sends code 2 to AngularMorph.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void AngularOpen(SVImage input, int length, int width, float angle, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->AngularMorph((IpImage*)input.Native.ToPointer(), length, width, angle, 2, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AngularOpen failed");
        }

        /// <summary>
        /// Sends code 3 to AngularMorph.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void AngularClose(SVImage input, int length, int width, float angle, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->AngularMorph((IpImage*)input.Native.ToPointer(), length, width, angle, 3, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AngularClose failed");
        }

        /// <summary>
        /// arc is not checked, so a null SVArc throws when its Native is read; angleStep goes as a
        /// float.
        /// </summary>
        [GroupAttribute("Morphological")]
        public unsafe void ArcDilate(SVImage input, SVArc arc, float angleStep, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ArcDilate((IpImage*)input.Native.ToPointer(), (IpArc*)arc.Native.ToPointer(), angleStep, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ArcDilate failed");
        }

        /// <summary>
        /// Full AverageFilter reached by the square form.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void AverageFilter(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->AverageFilter((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("AverageFilter failed");
        }

        /// <summary>
        /// Full BinomialFilter reached by the square form.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void BinomialFilter(SVImage input, int kernelWidth, int kernelHeight, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->BinomialFilter((IpImage*)input.Native.ToPointer(), kernelWidth, kernelHeight, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("BinomialFilter failed");
        }

        /// <summary>
        /// GaussianFilter takes a single size and has no separate width and height form.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void GaussianFilter(SVImage input, int kernelSize, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->GaussianFilter((IpImage*)input.Native.ToPointer(), kernelSize, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("GaussianFilter failed");
        }

        /// <summary>
        /// kernel is read unchecked after the image guards.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void Convolve2D(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Convolve2D((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Convolve2D failed");
        }

        /// <summary>
        /// kernel is read unchecked, as in Convolve2D.
        /// </summary>
        [GroupAttribute("Filtering")]
        public unsafe void LaplacianFilter(SVImage input, SVKernel kernel, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->LaplacianFilter((IpImage*)input.Native.ToPointer(), (IplKernel*)kernel.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("LaplacianFilter failed");
        }

        /// <summary>
        /// The two DistanceXform methods call the same native member and differ only in the third
        /// argument, 4 here and 2 in DistanceXformEuclidian; the last argument is 0 in both.
        /// </summary>
        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXform4(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->DistanceXform((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), 4, 0))
                throw new FENDEVOException("DistanceXform4 failed");
        }

        /// <summary>
        /// Sends 2 where DistanceXform4 sends 4.
        /// </summary>
        [GroupAttribute("Distance Transform")]
        public unsafe void DistanceXformEuclidian(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->DistanceXform((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), 2, 0))
                throw new FENDEVOException("DistanceXformEuclidian failed");
        }

        /// <summary>
        /// output need not be allocated beforehand as far as this method checks.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void CopyImage(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->CopyImage((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("CopyImage failed");
        }

        /// <summary>
        /// Only input allocation and a non-null output are checked before the call.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void CropImage(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->CropImage((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("CropImage failed");
        }

        /// <summary>
        /// Same guards as CopyImage; the output size is left to the engine.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void UpSample(SVImage input, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->UpSample((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("UpSample failed");
        }

        /// <summary>
        /// xShift, yShift and padValue go through unchanged; output comes before the shifts in this
        /// signature.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ShiftImage(SVImage input, [ResultAttribute] SVImage output, int xShift, int yShift, int padValue)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ShiftImage((IpImage*)input.Native.ToPointer(), (IpImage*)output.Native.ToPointer(), xShift, yShift, padValue))
                throw new FENDEVOException("ShiftImage failed");
        }

        /// <summary>
        /// shift comes before output here, unlike ShiftImage's order.
        /// </summary>
        [GroupAttribute("Image")]
        public unsafe void ScrollHorizontal(SVImage input, int shift, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->ScrollHorizontal((IpImage*)input.Native.ToPointer(), shift, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("ScrollHorizontal failed");
        }

        /// <summary>
        /// The angle is in radians; interpolationType goes as its code, Nearest 0, Linear 1, Cubic
        /// 2.
        /// </summary>
        [GroupAttribute("Geometric")]
        public unsafe void Rotate(SVImage input, int xCenter, int yCenter, float angleRadians, InterpolationType interpolationType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->RotateAngle((IpImage*)input.Native.ToPointer(), xCenter, yCenter, angleRadians, (int)interpolationType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Rotate failed");
        }

        /// <summary>
        /// xScale and yScale are separate; zero or negative scales are not rejected here.
        /// </summary>
        [GroupAttribute("Geometric")]
        public unsafe void Scale(SVImage input, float xScale, float yScale, InterpolationType interpolationType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Scale((IpImage*)input.Native.ToPointer(), xScale, yScale, (int)interpolationType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Scale failed");
        }

        /// <summary>
        /// Shear amounts and the interpolation code pass through unchanged.
        /// </summary>
        [GroupAttribute("Geometric")]
        public unsafe void Shear(SVImage input, float xShear, float yShear, InterpolationType interpolationType, [ResultAttribute] SVImage output)
        {
            CheckInput(input);
            CheckOutput(output);
            if (!NativeProcessor->Shear((IpImage*)input.Native.ToPointer(), xShear, yShear, (int)interpolationType, (IpImage*)output.Native.ToPointer()))
                throw new FENDEVOException("Shear failed");
        }


        /// <summary>
        /// Delegates to RotateBack2Orthogonal with OutputWidth 0; all checks happen there.
        /// </summary>
        [GroupAttribute("Geometric")]
        public unsafe void Rotate(SVImage input, SVRect rect, int xCenter, int yCenter, float angleRadians, InterpolationType interpolationType, [ResultAttribute] SVImage output)
        {
            RotateBack2Orthogonal(input, rect, xCenter, yCenter, 0, angleRadians, interpolationType, output);
        }

        /// <summary>
        /// Transposes the region of the input inside the ROI.
        /// </summary>
        [GroupAttribute("Image")]
        public void Transpose(SVImage input, SVRoi roi, [ResultAttribute] SVImage output)
        {
            // The temporary region is disposed when the using block ends, after Transpose has read
            // it.
            using (SVImage region = new SVImage())
            {
                // GetRoi fills region with fillpixel 0 and its fixed engine option; region is
                // never null, so the missing output check there does not matter here.
                GetRoi(input, roi, region, 0);
                // region becomes the input here, so CheckInput requires GetRoi to have left it
                // allocated.
                Transpose(region, output);
            }
        }

        /// <summary>
        /// Shortest form: sets labelBpp to -1 and forwards.
        /// </summary>
        [GroupAttribute("Labeling")]
        public void CCLabel(int connectType, SVImage input, [ResultAttribute] SVImage labeling, [ResultAttribute] SVConnComponentsResult result)
        {
            CCLabel(connectType, input, labeling, result, -1);
        }

        [GroupAttribute("Labeling")]
        public void CCLabel(int connectType, SVImage input, [ResultAttribute] SVImage labeling, [ResultAttribute] SVConnComponentsResult result, int labelBpp)
        {
            // Fills the rest with the off values: no moments or ellipse features, every -1 limit,
            // compactness -1f to -1f, limitLabelObjects false and border objects retained.
            CCLabel(connectType, input, labeling, result, labelBpp, false, false, -1, -1, -1, -1f, -1f, false, BoundaryObjectsTreatmentType.RETAIN);
        }

        /// <summary>
        /// Labels the connected objects of the input; limits of -1 are off, maxObjects applies when
        /// limitLabelObjects is set.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe void CCLabel(int connectType, SVImage input, [ResultAttribute] SVImage labeling, [ResultAttribute] SVConnComponentsResult result,
            int labelBpp, bool getMoments, bool getBestFitEllipseFeatures, int maxObjects, int minSize, int maxSize,
            float minCompactness, float maxCompactness, bool limitLabelObjects, BoundaryObjectsTreatmentType borderTreatment)
        {
            // input and labeling are checked before result, so an unallocated input raises
            // ArgumentException even when result is null.
            CheckInput(input);
            CheckOutput(labeling);
            // Checked explicitly so a null result gives ArgumentNullException naming result
            // instead of a NullReferenceException from Native.
            if (result == null)
                throw new ArgumentNullException("result");
            // borderTreatment goes as its code: RETAIN, LeaveIntact and IncludeBoundaryObjects all
            // send 0, PRIMARY 1 and REMOVE 2.
            if (!NativeProcessor->CCLabel(connectType, (IpImage*)input.Native.ToPointer(), (IpImage*)labeling.Native.ToPointer(),
                (ConnComponentsResult*)result.Native.ToPointer(), labelBpp, getMoments, getBestFitEllipseFeatures, maxObjects,
                minSize, maxSize, minCompactness, maxCompactness, limitLabelObjects, (int)borderTreatment))
                throw new FENDEVOException("CCLabel failed");
        }

        /// <summary>
        /// A static engine call: the processor pointer is not used, and the fixed 26 and three
        /// trailing -1 values are the same on every call.
        /// </summary>
        [GroupAttribute("Labeling")]
        public unsafe bool Labeling3DItk(SVImageStack input, [ResultAttribute] SVImageStack labeling, [ResultAttribute] SVITKConnComponentsResult3D result, bool throwException)
        {
            CheckInput(input);
            CheckOutput(labeling);
            // result is not checked; a null result throws when its Native is read.
            if (!X86ImageProcessor.Label3D((NativeImageStack*)input.Native.ToPointer(), (NativeImageStack*)labeling.Native.ToPointer(), 26,
                (ItkCCResult3D*)result.Native.ToPointer(), -1, -1, -1))
            {
                // With throwException false, a failure only shows as the false return.
                if (throwException)
                    throw new FENDEVOException("Labeling3DItk failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// result is not checked here, and minVal and maxVal go to the engine as given.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVImage input, [ResultAttribute] SVHistogram result, int minVal, int maxVal, float lower, float upper)
        {
            CheckInput(input);
            if (!NativeProcessor->Histogram((IpImage*)input.Native.ToPointer(), (IpHistogram*)result.Native.ToPointer(), minVal, maxVal, lower, upper))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// Uses CheckInputs, so mask must be allocated and the same size as input; this form takes
        /// no ROI.
        /// </summary>
        [GroupAttribute("Histogram")]
        public unsafe void Histogram(SVImage input, SVImage mask, [ResultAttribute] SVHistogram result, int minVal, int maxVal, float lower, float upper, bool weighted)
        {
            CheckInputs(input, mask);
            if (!NativeProcessor->Histogram((IpImage*)input.Native.ToPointer(), (IpImage*)mask.Native.ToPointer(), (IpHistogram*)result.Native.ToPointer(), minVal, maxVal, lower, upper, weighted))
                throw new FENDEVOException("Histogram failed");
        }

        /// <summary>
        /// Otsu threshold of the histogram bins [min, max]; the bright/dark kinds take the upper or
        /// lower half of the range, and None leaves threshold unchanged.
        /// </summary>
        [GroupAttribute("Histogram")]
        public void ComputeBimodalThreshold(SVBimodality type, int min, int max, uint[] histogram, ref int threshold)
        {
            // Checked before the None test, so a null histogram throws even when type is None.
            if (histogram == null)
                throw new ArgumentNullException("histogram");
            if (type == SVBimodality.SV_BIMODALITY_NONE)
                return;
            // Only the upper bound is clamped to the last bin; min is used as given. For min 0,
            // max 300 and 256 bins, hi becomes 255.
            int lo = min, hi = Math.Min(max, histogram.Length - 1);
            // Integer midpoint split: with lo 0 and hi 255 the midpoint is 127, so Bright searches
            // 127..255, Dark 0..127 and General 0..255; the midpoint bin lies in both halves.
            if (type == SVBimodality.SV_BIMODALITY_BRIGHT)
                lo = (lo + hi) / 2;
            else if (type == SVBimodality.SV_BIMODALITY_DARK)
                hi = (lo + hi) / 2;
            threshold = X86ImageProcessor.Otsu(histogram, lo, hi);
        }

        /// <summary>
        /// A null array throws in foreach; null elements are skipped by DrawPolygon, and the
        /// polygons are drawn in array order onto the same output.
        /// </summary>
        [GroupAttribute("Polygon")]
        public void DrawPolygons(SVPolygon[] polygons, [ResultAttribute] SVImage output)
        {
            foreach (SVPolygon polygon in polygons)
                DrawPolygon(polygon, output);
        }

        /// <summary>
        /// Adds one outline polygon per connected object (8-connected) to the list; each polygon's label
        /// is the object's label value when the input is a label image.
        /// </summary>
        [GroupAttribute("Polygon")]
        public unsafe void GetObjectsPolygons(SVImage input, ref System.Collections.ArrayList polygons)
        {
            // The input is checked before the list is touched, so a bad image leaves polygons
            // unchanged.
            CheckInput(input);
            // A null list is replaced with a new one through ref; an existing list is appended to
            // and never cleared.
            if (polygons == null)
                polygons = new System.Collections.ArrayList();
            // Each outline becomes an SVPolygon that allocates its own native polygon, freed only
            // by that polygon's Dispose or finalizer.
            foreach (var outline in X86ImageProcessor.Outlines(input.Native.ToPointer()))
                polygons.Add(new SVPolygon(outline.Value) { Label = outline.Key });
        }

        /// <summary>
        /// Decomposes into the vertical and horizontal parts, written to outputs[0] and outputs[1].
        /// </summary>
        [GroupAttribute("Post Processing")]
        public void MultiDirDecompose(SVImage input, int numSegments, int sizeLength, int sizeWidth, [ResultAttribute] SVImage[] outputs)
        {
            // outputs must hold at least two images; a null or shorter array throws before any
            // engine call.
            MultiDirDecompose(input, numSegments, sizeLength, sizeWidth, outputs[0], outputs[1]);
        }

        /// <summary>
        /// Plain stand-in of the radial resampling: output row r holds the input sampled along the ray at
        /// angle startAngle + r * angleStep (radians) from (xCenter, yCenter), one column per radius step from
        /// minRadius to maxRadius; with normalize set each row is scaled to the row maximum.
        /// </summary>
        [GroupAttribute("Geometric")]
        public void FixedRadialResampleForArc(SVImage input, [ResultAttribute] SVImage output, double angleStep, double startAngle,
            int xCenter, int yCenter, int minRadius, int maxRadius, float radiusStep, float scale, bool normalize)
        {
            CheckInput(input);
            CheckOutput(output);
            // A zero or negative radiusStep falls back to 1, so the width division and the column
            // radii stay defined.
            float step = radiusStep > 0 ? radiusStep : 1f;
            // An allocated output keeps its size; otherwise, for minRadius 10, maxRadius 50 and
            // radiusStep 2, width is 40 / 2 + 1 = 21, and a reversed range clamps to 1 column.
            int width = output.IsAllocated ? output.Width : Math.Max(1, (int)((maxRadius - minRadius) / step) + 1);
            // Rows cover one full turn: angleStep 0.1 gives round(2π / 0.1) = 63 rows, and steps
            // below 0.001 count as 0.001, capping the count at 6283.
            int height = output.IsAllocated ? output.Height : Math.Max(1, (int)Math.Round(2 * Math.PI / Math.Max(angleStep, 1e-3)));
            // Allocated with the input's precision, so the output depth follows the input only
            // when the output starts unallocated.
            if (!output.IsAllocated)
                output.Allocate(width, height, input.Precision);
            for (int r = 0; r < height; r++) {
                // Angles are in radians from the +x direction, with y growing as the sine; with
                // startAngle 0 and angleStep 0.1, row 10 samples along 1.0 radian.
                double angle = startAngle + r * angleStep;
                // A fresh buffer per row holds the raw samples, so normalization can use the row
                // maximum before anything is written.
                int[] row = new int[width];
                // Starting at 0 means a row with no positive sample keeps rowMax 0 and is written
                // unscaled.
                int rowMax = 0;
                for (int c = 0; c < width; c++) {
                    // scale 0 is treated as 1; for minRadius 10, step 2 and scale 1.5, column 3
                    // samples at radius (10 + 6) * 1.5 = 24.
                    double radius = (minRadius + c * step) * (scale != 0 ? scale : 1f);
                    // Nearest-pixel sampling: the coordinates are rounded, not interpolated.
                    int x = (int)Math.Round(xCenter + radius * Math.Cos(angle)), y = (int)Math.Round(yCenter + radius * Math.Sin(angle));
                    // Samples outside the input read as 0, and those zeros still take part in
                    // rowMax.
                    row[c] = x >= 0 && y >= 0 && x < input.Width && y < input.Height ? input.GetPixel(x, y) : 0;
                    rowMax = Math.Max(rowMax, row[c]);
                }
                // With normalize set, rowMax maps to the largest value of the output depth: for
                // precision 8 and rowMax 40, a sample of 10 becomes 10 * 255 / 40 = 63. The long
                // product keeps the multiply from overflowing, and capping the shift at 31 keeps
                // the result within int.
                for (int c = 0; c < width; c++)
                    output.SetPixel(c, r, normalize && rowMax > 0 ? (int)((long)row[c] * ((1L << Math.Min(output.Precision, 31)) - 1) / rowMax) : row[c]);
            }
        }

        /// <summary>
        /// Plain stand-in for rod measurements: for each label 1..objectCount (entry 0 unused), the length is the
        /// object's best-fit ellipse major axis and the width its area divided by that length.
        /// </summary>
        [GroupAttribute("Measurement")]
        public void GetRodLikeMeasurements(SVRowWiseImage mask, int objectCount, out int[] widths, out float[] lengths)
        {
            // Same test and message as CheckInput, applied to the row-wise mask.
            if (mask == null || !mask.IsAllocated)
                throw new ArgumentException("Missing image data");
            // Results are indexed by label, so they get objectCount + 1 entries and index 0 stays
            // 0.
            widths = new int[objectCount + 1];
            lengths = new float[objectCount + 1];
            // Per-label accumulators indexed by label - 1: pixel count and the sums of x, y, x²,
            // y² and xy.
            double[] n = new double[objectCount], sx = new double[objectCount], sy = new double[objectCount], sxx = new double[objectCount], syy = new double[objectCount], sxy = new double[objectCount];
            for (int y = 0; y < mask.Height; y++)
                for (int x = 0; x < mask.Width; x++) {
                    // Pixel value v counts toward label v; 0 and values above objectCount are
                    // ignored.
                    int l = mask.GetPixel(x, y) - 1;
                    if (l < 0 || l >= objectCount) continue;
                    n[l]++; sx[l] += x; sy[l] += y; sxx[l] += (double)x * x; syy[l] += (double)y * y; sxy[l] += (double)x * y;
                }
            for (int l = 0; l < objectCount; l++) {
                // Labels with no pixels keep length 0 and width 0.
                if (n[l] == 0) continue;
                // a and b are the x and y variances and c the covariance, each as the mean of
                // products minus the product of means.
                double cx = sx[l] / n[l], cy = sy[l] / n[l], a = sxx[l] / n[l] - cx * cx, b = syy[l] / n[l] - cy * cy, c = sxy[l] / n[l] - cx * cy;
                // Largest eigenvalue of the covariance matrix; 4 times its square root is the full
                // major axis of an ellipse with these moments. A horizontal run of 10 pixels gives
                // a = 8.25 and b = c = 0, so length = 4 * sqrt(8.25) ≈ 11.49. Max(0, ...) keeps
                // rounding error from producing a negative root.
                lengths[l + 1] = (float)(4 * Math.Sqrt(Math.Max(0, (a + b + Math.Sqrt((a - b) * (a - b) + 4 * c * c)) / 2)));
                // Width is pixel count over length, rounded: the 10-pixel run gives round(10 /
                // 11.49) = 1. A single pixel has length 0, so its width falls back to the pixel
                // count, 1.
                widths[l + 1] = (int)Math.Round(lengths[l + 1] > 0 ? n[l] / lengths[l + 1] : n[l]);
            }
        }

        /// <summary>
        /// Grey dilation of a 1-D signal with a window of kernelSize samples.
        /// </summary>
        public void Dilate1D(float[] input, int kernelSize, ref float[] output)
        {
            // A new array replaces output; the caller's previous array is not written to.
            output = Filter1D(input, kernelSize, true);
        }

        public void Erode1D(float[] input, int kernelSize, ref float[] output)
        {
            // Erosion uses the same window with Min in place of Max.
            output = Filter1D(input, kernelSize, false);
        }

        /// <summary>
        /// Converts to float and back; every ushort fits exactly in a float and the maximum is
        /// always one of the inputs, so no value changes in the round trip.
        /// </summary>
        public void Dilate1D(ushort[] input, int kernelSize, ref ushort[] output)
        {
            float[] result = Filter1D(Array.ConvertAll(input, v => (float)v), kernelSize, true);
            output = Array.ConvertAll(result, v => (ushort)v);
        }

        private static float[] Filter1D(float[] input, int kernelSize, bool dilate)
        {
            float[] result = new float[input.Length];
            for (int i = 0; i < input.Length; i++) {
                // Starting from the centre sample keeps it in the result even when the window is
                // empty, so a kernelSize of 0 or less copies the input.
                float r = input[i];
                // The window starts at i - kernelSize / 2 and spans kernelSize samples: size 5 at
                // i = 10 covers 8..12, while an even size 4 covers 8..11, one more on the left.
                // Indices outside the array are skipped, so the edges use a shorter window.
                for (int k = i - kernelSize / 2; k < i - kernelSize / 2 + kernelSize; k++)
                    if (k >= 0 && k < input.Length)
                        r = dilate ? Math.Max(r, input[k]) : Math.Min(r, input[k]);
                result[i] = r;
            }
            return result;
        }

        /// <summary>
        /// Deletes only the native processor; the managed Logger is left to the garbage collector.
        /// </summary>
        unsafe ~SVImageProcessor()
        {
            // The null test makes any later run, as after Dispose, delete nothing.
            if (NativeProcessor != null)
                NativeMethods.delete(NativeProcessor);
            NativeProcessor = null;
        }

        /// <summary>
        /// Disposing Default affects every caller that shares it, because they all use this one
        /// processor.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed first so the finalizer does not run a second time after
            // being called directly.
            GC.SuppressFinalize(this);
            // Reflection calls the runtime type's Finalize, which runs ~SVImageProcessor and
            // deletes the processor at once; later calls find NativeProcessor null.
            GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }
    }
}

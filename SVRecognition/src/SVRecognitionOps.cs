/*
 * Exposes image-processing operators to an operator framework. Each public instance method with an
 * Operator attribute converts its Image arguments into row-wise or SVImage wrappers through
 * FENDEVOManagedInterface, always at offsets 0 and 0, and passes them to a wrapper or processor
 * routine that writes the output wrapper. Outputs arrive as ref parameters that the operators
 * never reassign, so the caller must supply them, for example after calling the static PrepOutput;
 * no operator here calls CheckImage, PrepOutput or GetOffsets. The group constants link each
 * OpGroup declaration to the Group argument of the operators that use it. A few operators guard
 * against null and absorb exceptions, the others let failures reach the caller, and the three
 * Flatten BG presets forward to ApplyFlattenBGProtect with fixed settings.
 */
using System;
using DravoNia.Imaging;
using DravoNia.Modeling;
using FENDEVO;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using AlgInterface_m;
using AlgSegmentation_m;
using SoftMatching_m;
using AlgPartition_m;

namespace ValbeVio.SVRecognition
{
    /// <summary>
    /// Derives from OperatorBound. Each public method with an Operator attribute is registered by
    /// its own GUID string, display name, category, group and Ignore or SupportOnly flags, so two
    /// C# overloads with the same method name are still separate operators.
    /// </summary>
    public class SVRecognitionOps : OperatorBound
    {
        /// <summary>
        /// These are const because attribute arguments must be compile-time constants. Some
        /// operators below pass a literal page name to Help instead of one of these constants, so
        /// changing a constant does not move those pages.
        /// </summary>
        private const string HelpLocationImageOps = "downsamplingandrestore.html";
        private const string HelpLocationImageConditionOps = "imageconditioningoperations.html";
        private const string HelpLocationImageEnhancementDefinitions = "imageenhancementfunctiondefinitions.html";
        private const string HelpLocationMaskRefinementDefinitions = "maskrefinementfunctiondefinitions.html";

        /// <summary>
        /// The constant's value and the OpGroup Name are the same string, and operators name their
        /// group only through the constant. If the value and the Name fall out of step, operators
        /// end up in a group that differs from the declared one.
        /// </summary>
        [DocumentCategory("ImageConditioning Operations Group", Categories = "Operator Group", Summary = "Operations used to condition images for other operations")]
        [OpGroup(Name = "ImageConditioning", Description = "Image Conditioning")]
        public const string ImageConditioningGroup = "ImageConditioning";

        /// <summary>
        /// Unlike the other two group constants, this one has an OpGroup attribute but no
        /// DocumentCategory attribute.
        /// </summary>
        [OpGroup(Name = "PostProcessing", Description = "Post Processing")]
        public const string PostProcessingGroup = "PostProcessing";

        /// <summary>
        /// Used as the Group of the Mixture-of-Gaussian, Nucleus Segmentation and Cell Red/Blue
        /// Partitioning operators.
        /// </summary>
        [OpGroup(Name = "Segmentation", Description = "Segmentation")]
        [DocumentCategory("Segmentation Operations Group", Categories = "Operator Group", Summary = "Operations used to segment images")]
        public const string SegmentationGroup = "Segmentation";

        /// <summary>
        /// Validates in a fixed order: null, then missing data, then the time range, then the z
        /// range. The first failure throws, so a caller sees only one error.
        /// </summary>
        public static void CheckImage(Image image, int t, int tLen, int z, int zLen)
        {
            if (null == image)
            {
                // The parameterless constructor leaves ParamName unset, so the exception does not
                // say which argument was null.
                throw new ArgumentNullException();
            }

            // IsValid is tested before the range checks, so CoversT and CoversZ are only called on
            // an image that reports data.
            if (!image.IsValid)
            {
                throw new ArgumentException("No image data");
            }

            // tLen and zLen are passed through unchanged, so the Image's CoversT and CoversZ
            // decide what counts as covered, including for zero or negative lengths.
            if (!image.CoversT(t, tLen))
            {
                throw new ArgumentException("Time range outside of image bounds.");
            }

            if (!image.CoversZ(z, zLen))
            {
                throw new ArgumentException("Z range outside of image bounds.");
            }
        }

        /// <summary>
        /// Whether the output is kept, rebuilt or adjusted depends only on reference equality with
        /// the input, on null and on IsValid. The t, tLen, z and zLen arguments do not change the
        /// result. Because output is passed by ref, a rebuilt image replaces the caller's variable.
        /// </summary>
        public static void PrepOutput(Image input, ref Image output, int t, int tLen, int z, int zLen)
        {
            // When input and output are the same image, nothing is reallocated or relabeled,
            // because the operator writes over its own input.
            if (input == output)
            {
                return;
            }

            // A missing or invalid output is rebuilt from the input's field, fixed-axis flags,
            // location, extent, units, precision and type, so it matches the input pixel for
            // pixel.
            if ((null == output) || !output.IsValid)
            {
                // The constructor takes IsFixedZ before IsFixedT. Swapping these two arguments
                // would quietly exchange the two axis flags on every rebuilt output.
                output = new Image(input.Field, input.IsFixedZ, input.IsFixedT, input.Location, input.Extent, input.Units, input.Precision, input.ImageType);
            }
            else
            {
                // An existing valid output keeps its geometry. Only units and image type are taken
                // from the input.
                output.Units = input.Units;
                output.ImageType = input.ImageType;

                // If output's precision is something odd, make it the same as the input's.
                if (output.Precision != PixelPrecision.Precision8Bits && output.Precision != PixelPrecision.Precision16Bits)
                {
                    // Example: an existing valid 8-bit output keeps 8 bits even when the input is
                    // 16-bit, so input and output can end up with different precision. An output
                    // with any other precision takes the input's precision instead.
                    output.Precision = input.Precision;
                }
            }
        }

        /// <summary>
        /// The offsets are the requested t and z values as given. The image and the lengths do not
        /// change them.
        /// </summary>
        public static void GetOffsets(Image image, int t, int tLen, int z, int zLen, out int t0, out int z0)
        {
            // Example: t = 3, z = 5 gives t0 = 3 and z0 = 5 for any image and any lengths. The
            // values are not clamped to the image bounds, and within this class only CheckImage
            // tests them against the image.
            t0 = t;
            z0 = z;
        }

        #region Image Conditioning Operators

        /// <summary>
        /// Unlike the Remove Texture DS and Flatten DS operators, which widen their fraction to
        /// double, this operator passes downsamplePct to the wrapper as a float. The arguments go
        /// to the wrapper in parameter order, with the output last.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("F0425E45-7388-48ad-BF32-FC9B6E117360", Name = "Enhance Texture", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyEnhanceTexture(
            Image inputImage,
            bool useDiscKernel,
            [Input(MinValue = 1, MaxValue = 255)] int discKernelSize,
            [Input(MinValue = 1, MaxValue = 255)] int xKernelSize,
            [Input(MinValue = 1, MaxValue = 255)] int yKernelSize,
            [Input(MinValue = 0, MaxValue = 255)] int enhanceFactor,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0.5f)] float downsamplePct,
            ref Image outputImage)
        {
            // There is no null or precision check here. A null image or a conversion failure
            // propagates to the caller.
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The three kernel sizes and the enhancement factor are passed unchanged. The Input
            // attributes give them a range of 1 to 255 (0 to 255 for the factor), and no check is
            // made in this method.
            InteractiveSegWrapper.applyEnhanceTexture(srcImage, useDiscKernel, discKernelSize, xKernelSize, yKernelSize, enhanceFactor, downsamplePct, desImage);
        }

        /// <summary>
        /// Writes into the caller's confidence image; there is no separately named output. This is
        /// one of the few operators that both guard against null and absorb exceptions.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("76BCBF60-4C24-4374-B67D-2B6703FEFC69", Name = "Enhance Bright Spot", Group = ImageConditioningGroup, Ignore = false)]
        public void EnhanceBrightSpot(
            Image input,
            [Input(MinValue = 1, DefaultValue = 7)] int minObjSize,
            ref Image confidenceImg)
        {
            // A null input or output makes the operator a silent no-op rather than an error.
            if (input == null || confidenceImg == null)
            {
                return;
            }

            // Any exception from the conversion or the native call is absorbed. The operator then
            // returns normally and the confidence image keeps whatever the routine had written
            // before it failed.
            try
            {
                // The conversions are inside the try block, so a failure while fetching either
                // wrapper is absorbed the same way as a failure in the routine itself.
                SVRowWiseImage ip = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
                SVRowWiseImage confImg = FENDEVOManagedInterface.GetSVRowWiseImage(confidenceImg, 0, 0);
                // minObjSize is passed unchanged. Its Input attribute sets only a minimum of 1 and
                // a default of 7, with no upper bound.
                SVCellAlgInterfaceWrapper.EnhanceBrightSpot(ip, confImg, minObjSize);
            }
            catch { }
        }

        /// <summary>
        /// Takes exactly the same parameters as Enhance Bright Spot, so a pipeline can switch
        /// between the two operators without changing its inputs. Each is registered under its own
        /// GUID.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("D898ACB3-7D3F-490B-A119-06BEA0490664", Name = "Enhance Bright Spot Fast", Group = ImageConditioningGroup, Ignore = false)]
        public void EnhanceBrightSpotFast(
            Image input,
            [Input(MinValue = 1, DefaultValue = 7)] int minObjSize,
            ref Image confidenceImg)
        {
            // Same null guard and exception absorption as the non-fast variant. Only the native
            // routine called differs.
            if (input == null || confidenceImg == null)
            {
                return;
            }

            try
            {
                SVRowWiseImage ip = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
                SVRowWiseImage confImg = FENDEVOManagedInterface.GetSVRowWiseImage(confidenceImg, 0, 0);
                // Receives the same two wrappers and size as the non-fast routine, in the same
                // order: input, confidence image, then minObjSize.
                SVCellAlgInterfaceWrapper.EnhanceBrightSpotFast(ip, confImg, minObjSize);
            }
            catch { }
        }

        /// <summary>
        /// Unlike the other guarded operators, this one allocates its own scratch image and writes
        /// a mask. peakRate has a minimum of 0 but no maximum in its Input attribute.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("a93a73cd-207f-4226-bf21-8bc7f5c3b3c2", Name = "Detect Bright Spot", Group = ImageConditioningGroup, Ignore = false)]
        public void DetectBrightSpot(
            Image input,
            [Input(MinValue = 1, DefaultValue = 7)] int minObjSize,
            [Input(MinValue = 1, DefaultValue = 7)] int areaThreshold,
            [Input(MinValue = 0, DefaultValue = 0.6)] float peakRate,
            ref Image oneDotMask)
        {
            // Both the input and the one-dot mask must be non-null, or nothing is allocated.
            if (input == null || oneDotMask == null)
            {
                return;
            }

            // Disposing the scratch image is the reason for the using block. The catch inside it
            // returns without rethrowing, so a native failure still releases the buffer.
            using (var maxima = new SVRowWiseImage(input.Width, input.Height, input.Precision))
            {
                try
                {
                    // The scratch buffer takes its size from the Image's Width, Height and
                    // Precision before the wrapper is fetched. That gives the buffer and the
                    // converted input the same source for their dimensions.
                    SVRowWiseImage ip = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
                    SVRowWiseImage oneDotMaskImg = FENDEVOManagedInterface.GetSVRowWiseImage(oneDotMask, 0, 0);
                    // peakRate is scaled by 0.01 before the native call, so the default of 0.6
                    // reaches the routine as 0.006. The maxima buffer is scratch space sized to
                    // the input's width, height and precision.
                    SVCellAlgInterfaceWrapper.DetectBrightSpot(ip, maxima, oneDotMaskImg, minObjSize, areaThreshold, (float)(peakRate * 0.01));
                }
                catch
                {
                    // The method returns normally either way, so the caller cannot tell a failed
                    // detection from a successful one, apart from the contents of oneDotMask.
                    return;
                }
            }
        }

        [Help(HelpLocationImageConditionOps)]
        [Operator("1A591BB1-E20F-455C-A2AB-E8E5CA5560CA", Name = "Detect Bright Peaks", Group = ImageConditioningGroup, Ignore = false)]
        public void DetectBrightPeaks(
            Image inputImage,
            ConnectType connectType,
            ref Image peakMask)
        {
            // The connectivity enum is passed to the native routine as its integer value, so the
            // enum's numeric values must match what the routine expects.
            if (inputImage == null || peakMask == null)
            {
                // Returning here leaves peakMask exactly as the caller passed it.
                return;
            }
            try
            {
                SVRowWiseImage srcImg = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
                SVRowWiseImage dstPeakMask = FENDEVOManagedInterface.GetSVRowWiseImage(peakMask, 0, 0);
                // The wrapper class is named with its full namespace here, although the using
                // directive for AlgInterface_m would also resolve SVCellAlgInterfaceWrapper.
                AlgInterface_m.SVCellAlgInterfaceWrapper.FindPeaks(srcImg, (int)connectType, dstPeakMask);
            }
            catch { }
        }

        /// <summary>
        /// Builds a seed mask from a mask and a confidence image. The six integer settings reach
        /// the wrapper unchanged, after the three images and in parameter order. Defaults include a
        /// minimum object size of 300 and a maximum of 3000.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("966b5fca-cdb8-49a5-8557-3431ce6218e0", Name = "Create Seeds", Group = ImageConditioningGroup, Ignore = false)]
        public void CreateSeeds(
            Image inputMask,
            Image inputConfidenceImage,
            [Input(MinValue = 1, DefaultValue = 300)] int minObjSize,
            [Input(MinValue = 1, DefaultValue = 3000)] int maxObjSize,
            [Input(MinValue = -255, MaxValue = 255, DefaultValue = 0)] int bimodalThresholdOffset,
            [Input(MinValue = 0, DefaultValue = 13)] int seedContrastThreshold,
            [Input(MinValue = 1, DefaultValue = 9)] int minSeedSize,
            [Input(MinValue = 1, DefaultValue = 1)] int maskShrinkingKernelSize,
            ref Image seedMask)
        {
            // The null check covers the two inputs but not seedMask. A null seedMask reaches the
            // conversion inside the try block, and its exception is absorbed there.
            if (inputMask == null || inputConfidenceImage == null)
            {
                return;
            }

            // Both the precision checks sit outside the try block, so a non-8-bit mask or
            // confidence image throws to the caller instead of being absorbed.
            if (inputMask.Precision != PixelPrecision.Precision8Bits)
            {
                // The mask's precision is tested first, so when both inputs are the wrong
                // precision the caller sees only the mask message.
                throw new ArgumentException("Input mask must be an 8-bit image.");
            }

            if (inputConfidenceImage.Precision != PixelPrecision.Precision8Bits)
            {
                throw new ArgumentException("Input confidence image must be an 8-bit image.");
            }

            try
            {
                SVRowWiseImage inputMskImg = FENDEVOManagedInterface.GetSVRowWiseImage(inputMask, 0, 0);
                SVRowWiseImage inputConfImg = FENDEVOManagedInterface.GetSVRowWiseImage(inputConfidenceImage, 0, 0);
                SVRowWiseImage outputSeedMaskImg = FENDEVOManagedInterface.GetSVRowWiseImage(seedMask, 0, 0);
                // minObjSize and maxObjSize are not compared with each other here.
                // bimodalThresholdOffset may be negative, since its range is -255 to 255.
                InteractiveSegWrapper.CreateSeeds(inputMskImg, inputConfImg, outputSeedMaskImg, minObjSize, maxObjSize, bimodalThresholdOffset, seedContrastThreshold, minSeedSize, maskShrinkingKernelSize);
            }
            catch { }
        }

        /// <summary>
        /// Has no null guard and no try block, so a failure in conversion or in the wrapper reaches
        /// the caller. Unlike most operators, the output is the second parameter rather than the
        /// last.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("B3E43317-2B67-451e-BB24-B483FAA729E7", Name = "Normalize Background", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void applyNormalizeBG(
            Image inputImage,
            ref Image outputImage,         
            [Input(MinValue = -1, MaxValue = 0, Description="#MaxValue=+0:M")] int desiredRange,
            [Input(MinValue = 0, MaxValue = 100)] int ReferencePercentile,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M")] int ImageHeight)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            // Worked example: with desiredRange = -1, ReferencePercentile = 50 and ImageHeight =
            // -1, the wrapper receives the arguments in the order -1, -1, 50u.
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The percentile is cast to UInt32 for the native call. The Input attribute limits it
            // to 0 to 100, so the cast cannot wrap. Note that the argument order here differs from
            // the parameter order: the height comes before the percentile.
            InteractiveSegWrapper.applyNormalizeBG(srcImage, desImage, desiredRange, ImageHeight, (UInt32)ReferencePercentile);
        }

        /// <summary>
        /// Shares the method name ApplyRemoveTexture with the DS operator below. C# tells the two
        /// apart by the extra float parameter. This one has no Help attribute and no Input range on
        /// filterSize.
        /// </summary>
        [Operator("C65D7DA0-CA9F-4582-8A34-09B974A74581", Name = "Remove Texture", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void ApplyRemoveTexture(
            Image inputImage,
            int filterSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // Calls the three-argument wrapper overload. The DS operator calls the four-argument
            // overload, which adds a downsample fraction.
            InteractiveSegWrapper.applyRemoveTexture(srcImage, filterSize, desImage);
        }

        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("A812225F-3509-4a9f-9D2C-647BB4A2DC45", Name = "Remove Texture DS", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyRemoveTexture(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 255)] int filterSize,
            ref Image outputImage,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0.5f)] float percentDS)
        {
            // Apart from the wrapper overload and the downsample fraction, the flow is the same as
            // the overload without downsampling, including the lack of a null guard.
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The downsample fraction is widened to double, because the native overload takes a
            // double.
            InteractiveSegWrapper.applyRemoveTexture(srcImage, filterSize, desImage, (double)percentDS);
        }

        /// <summary>
        /// kernelSize is declared int while its Input attribute uses fractional figures. Whatever
        /// those figures are, the int reaches RemoveBackground unchanged.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("D1B6A7E8-DFB4-4D7E-953E-5301669F8404", Name = "Remove Background", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyRemoveBackground(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 0.67, DefaultValue = 0.05, Description = "#MaxValue=*0:H#DefaultValue=*0:H")] int kernelSize,
            [Input(DefaultValue = 0)] bool downsample,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            // downsample is a bool here, not a fraction as in the DS operators, and it is passed
            // to the processor next to the kernel size.
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // Unlike the other background operators, this one goes through the default FENDEVO
            // row-wise processor rather than the segmentation wrapper.
            FENDEVO.SVRowWiseImageProcessor.Default.RemoveBackground(srcImage, kernelSize, downsample, desImage);
        }

        /// <summary>
        /// Overloads ApplyRemoveBackground without the downsample flag, and calls the segmentation
        /// wrapper rather than the default processor, so the two operators may run different code.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("62DDE7B3-C63B-47bc-862E-676D244ABE14", Name = "Remove Background (Legacy)", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void ApplyRemoveBackground(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 0.67, DefaultValue = 0.05, Description = "#MaxValue=*0:H#DefaultValue=*0:H")] int filterSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            InteractiveSegWrapper.applyRemoveBackground(srcImage, filterSize, desImage);
        }

        /// <summary>
        /// filterSize has no Input range here. The Flatten Background DS overload limits its
        /// filterSize to 0 through 255.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("AD4FE13B-5196-4e0f-BB81-95CE8FE62FAF", Name = "Flatten Background", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyFlattenBackground(
            Image inputImage,
            int filterSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // Calls the three-argument wrapper overload. The DS variant adds the downsample
            // fraction as a double.
            InteractiveSegWrapper.applyFlattenBackground(srcImage, filterSize, desImage);
        }

        /// <summary>
        /// inputImage.MaxPixelValue is read before any other check, so a null input throws
        /// NullReferenceException in this method, before the depth check in ApplyFlattenBGProtect.
        /// The brightValue passed on is the image's own maximum, and darkValue is 0.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("094FC75B-C1F0-40FE-921E-BD065F48A96C", Name = "Flatten BG, Small", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void SmallFlattenBG(
            [Input(Annotation="The image whose background will be flattened.")] Image inputImage,
            [Input(MaxValue = 0, Description="#MaxValue=+0:I", DefaultValue = 100, Annotation="The pixel value to set the backround at, once it's been flattened.")] int bgValue,
            [Input(Annotation="The output image with a flattened background.")] ref Image outputImage
            )

        {
            // Small, Medium and Large differ only in the disc size passed here: 7, 65 or 255. All
            // three turn protection off, use a disc structuring element, leave the width, height
            // and size filters at -1, and use a 0.5 downsample fraction.
            ApplyFlattenBGProtect(false, (int)inputImage.MaxPixelValue, -1, -1, 0, -1, -1, true, inputImage,
                        7, -1, -1, bgValue, ref outputImage, 0.5f); }

        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("6C3AD673-84F8-4DC2-A4D9-A43D68341BAC", Name = "Flatten BG, Medium", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void MediumFlattenBG(
            Image inputImage,
            [Input(MaxValue = 0, Description = "#MaxValue=+0:I", DefaultValue = 100, Annotation = "The pixel value to set the backround at, once it's been flattened.")] int bgValue,
            ref Image outputImage
            )
        {
            // outputImage is forwarded by ref, so the caller's variable is the one
            // ApplyFlattenBGProtect works with. That method never reassigns it, so the caller must
            // already hold an output image.
            ApplyFlattenBGProtect(false, (int)inputImage.MaxPixelValue, -1, -1, 0, -1, -1, true, inputImage,
                        65, -1, -1, bgValue, ref outputImage, 0.5f);
        }

        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("509DCAF6-E336-41F0-8940-BAA35EE3EC31", Name = "Flatten BG, Large", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void LargeFlattenBG(
            Image inputImage,
            [Input(MaxValue = 0, Description = "#MaxValue=+0:I", DefaultValue = 100, Annotation = "The pixel value to set the backround at, once it's been flattened.")] int bgValue,
            ref Image outputImage)    
        {
            // The (int) cast truncates, so a MaxPixelValue of 4095.5 would reach the flatten
            // routine as a brightValue of 4095.
            ApplyFlattenBGProtect(false, (int)inputImage.MaxPixelValue, -1, -1, 0, -1, -1, true, inputImage,
                        255, -1, -1, bgValue, ref outputImage, 0.5f);
        }

        /// <summary>
        /// percentDS defaults to 0.5 here, the same fraction that the three Flatten BG presets pass
        /// as a fixed value.
        /// </summary>
        [Operator("4C323430-E8EB-41e2-B07F-CD25DD25BB75", Name = "Flatten Background DS", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void ApplyFlattenBackground(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 255)] int filterSize,
            ref Image outputImage,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0.5f)] float percentDS)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The fraction is widened to double to select the four-argument wrapper overload.
            InteractiveSegWrapper.applyFlattenBackground(srcImage, filterSize, desImage, (double)percentDS);
        }

        /// <summary>
        /// Remove Dark Spots and Remove Bright Spots have the same parameters and the same
        /// attribute on filterSize. Only the wrapper method they call differs.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("E74F4BCD-B071-4837-AF14-C73D51CAEE49", Name = "Remove Dark Spots", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyRemoveDarkSpots(
            Image inputImage,
            [Input(MinValue=0, MaxValue=0.67, DefaultValue = 0.05, Description = "#MaxValue=*0:H#DefaultValue=*0:H")] int filterSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            InteractiveSegWrapper.applyRemoveDarkSpots(srcImage, filterSize, desImage);
        }

        /// <summary>
        /// Has no guard, like Remove Dark Spots, so a null image goes straight into the conversion
        /// call.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("1D9DA1E8-A964-4edc-A565-D16742AB817E", Name = "Remove Bright Spots", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void ApplyRemoveBrightSpots(
            Image inputImage,
            [Input(MinValue=0, MaxValue=0.67, DefaultValue = 0.05, Description = "#MaxValue=*0:H#DefaultValue=*0:H")] int filterSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            InteractiveSegWrapper.applyRemoveBrightSpots(srcImage, filterSize, desImage);
        }

        /// <summary>
        /// Serves both as its own operator and as the target of the three Flatten BG presets. The
        /// presets fill in protection off, a dark value of 0, -1 size filters and a disc element.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("0AA781FE-2EAD-44d1-B9FA-BF872944AC6A", Name = "8Bit Flatten BG", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void ApplyFlattenBGProtect(
            bool enableProtect,
            [Input(MinValue = 0, MaxValue = 255, DefaultValue = 255)] int brightValue,
            [Input(MinValue = -1, DefaultValue = -1)] int brSizeFilter_upper,
            [Input(MinValue = -1, DefaultValue = -1)] int brSizeFilter_lower,
            [Input(MinValue = 0, MaxValue = 255, DefaultValue = 50)] int darkValue,
            [Input(MinValue = -1, DefaultValue = -1)] int drkSizeFilter_upper,
            [Input(MinValue = -1, DefaultValue = -1)] int drkSizeFilter_lower,
            bool discStrElement,
            Image inputImage,
            int filterDiscSize,
            int filterWidth,
            int filterHeight,
            [Input(MinValue = 0, MaxValue = 255, DefaultValue = 100)] int bgValue,
            ref Image outputImage,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0.5f)] float percentDS)
        {
            // Rejects a depth mismatch before any native image is fetched. The only effect is a
            // log line, and the output image is left as it was.
            if (inputImage.Depth != outputImage.Depth)
            {
                // Depth is read from both images in the check above, so a null input or output
                // throws NullReferenceException there, before this log line is reached.
                LogMessenger.Default.Info("Flatten Background: Input and output image must have the same depth.");
                return;
            }

            // At this point the depths have matched, and both images have already been
            // dereferenced, so neither is null.
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The arguments are in exactly this method's parameter order, and only percentDS is
            // widened to double. Reordering this method's parameters means reordering this call to
            // match.
            InteractiveSegWrapper.ApplyFlattenBGProtect(enableProtect,
                brightValue,
                brSizeFilter_upper,
                brSizeFilter_lower,
                darkValue,
                drkSizeFilter_upper,
                drkSizeFilter_lower,
                discStrElement,
                srcImage,
                filterDiscSize,
                filterWidth,
                filterHeight,
                bgValue,
                desImage,
                (double)percentDS);
        }

        /// <summary>
        /// Reads a confidence image plus a foreground mask and a background mask, and writes one
        /// output. All four are converted before the call, and none is checked for null.
        /// </summary>
        [Operator("D941E9BE-847E-4380-BB55-5271C65B6B10", Name = "Normalize Confidence", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void NormalizeConfidence(
            Image confImage,
            Image foregroundMask,
            Image backgroundMask,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImageConf = FENDEVOManagedInterface.GetSVRowWiseImage(confImage, 0, 0);
            FENDEVO.SVRowWiseImage srcImageFg = FENDEVOManagedInterface.GetSVRowWiseImage(foregroundMask, 0, 0);
            FENDEVO.SVRowWiseImage srcImageBg = FENDEVOManagedInterface.GetSVRowWiseImage(backgroundMask, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // The lower and upper bounds 0.2 and 0.8 are fixed here and are not exposed as
            // operator inputs.
            InteractiveSegWrapper.NormalizeConfidence(srcImageConf, srcImageFg, srcImageBg, 0.2f, 0.8f, desImage);
        }
        #endregion

        #region Post Processing Operators

        /// <summary>
        /// Sits in the post-processing region but registers under PreProcessingCategory and the
        /// ImageConditioning group. The attributes, not the region, decide where the operator is
        /// grouped.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("8E62C6C0-207C-4085-BFE0-913F294FF165", Name = "Peak Based Segmentation", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false)]
        public void PeakBasedSegmentation(
            Image srcImage,
            ref Image desImage,
            [Input(MinValue = 1, MaxValue = 1, DefaultValue = 128, Description = "#MaxValue=*0:I")] int StartingLevel,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:I")] int EndingLevel,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = -1, Description = "#MaxValue=*0:A")] int largestSeed,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 25, Description = "#MaxValue=*0:A")] int smallestSeed,
            [Input(MinValue = 1, MaxValue = 100, DefaultValue = 10)] int step,
            ConnectType connectType)
        {
            FENDEVO.SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            // The source comes first and the output second, then the five integer settings in
            // parameter order, and the connectivity last.
            FENDEVO.SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The connectivity enum is passed through as the enum itself, not cast to int as in
            // DetectBrightPeaks.
            InteractiveSegWrapper.peakBasedSegmentation(src, des, StartingLevel, EndingLevel, largestSeed, smallestSeed, step, connectType);
        }

        /// <summary>
        /// Has the same five integer settings as Peak Based Segmentation, but largestSeed defaults
        /// to 5000 rather than -1, and no connectivity parameter is declared.
        /// </summary>
        [Help(HelpLocationMaskRefinementDefinitions)]
        [Operator("FA16F533-2797-4323-95D9-2C3D42BA4A49", Name = "Peak Based Partition", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false)]
        public void PeakBasedPartition(
            Image srcImage,
            ref Image desImage,
            [Input(MinValue = 1, MaxValue = 1, DefaultValue = 128, Description = "#MaxValue=*0:I")] int StartingLevel,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:I")] int EndingLevel,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 5000, Description = "#MaxValue=*0:A")] int largestSeed,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 25, Description = "#MaxValue=*0:A")] int smallestSeed,
            [Input(MinValue = 1, MaxValue = 100, DefaultValue = 10)] int step)
        {
            SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // Unlike the segmentation variant, no connectivity argument is passed.
            AlgPartitionWrapper.ApplyPeakBasedPartition(src, des, StartingLevel, EndingLevel, largestSeed, smallestSeed, step);
        }

        /// <summary>
        /// Compared with the plain partition, EndingLevel defaults to 0 instead of 1 and
        /// largestSeed to -1 instead of 5000. Help points at a literal page name, not one of the
        /// constants.
        /// </summary>
        [Help("postprocessingoperations.html")]
        [Operator("d0182a4a-4ff7-4f24-ad34-e7229f4e8f31", Name = "Peak Based Partition(Enhanced)", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false, SupportOnly = true)]
        public void PeakBasedPartitionEnhanced(
            Image srcImage,
            ref Image desImage,
            [Input(MinValue = 1, MaxValue = 1, DefaultValue = 128, Description = "#MaxValue=*0:I")] int StartingLevel,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0, Description = "#MaxValue=*0:I")] int EndingLevel,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = -1, Description = "#MaxValue=*0:A")] int largestSeed,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 25, Description = "#MaxValue=*0:A")] int smallestSeed,
            [Input(MinValue = 1, MaxValue = 100, DefaultValue = 10)] int step,
            [Input(MinValue = 1, MaxValue = 50, DefaultValue = 1)] int smoothKernelSize,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0.5)] float sensitivity)
        {
            SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The smoothing kernel size and sensitivity are the only arguments beyond the plain
            // partition's.
            AlgPartitionWrapper.ApplyPeakBasedPartitionEnhanced(src, des, StartingLevel, EndingLevel, largestSeed, smallestSeed, step, smoothKernelSize, sensitivity);
        }

        /// <summary>
        /// Both bools use a 0 to 1 range, with defaults of 1 and 0, so by default the 4-way
        /// transform is on and 4-connected cuts are off. AverageKernelSize defaults to 0.
        /// </summary>
        [Help("postprocessingoperations.html")]
        [Operator("DEDF05BC-40DA-44DE-A2B3-D1C5A0E9C4BF", Name = "Peak Based Partition(Speed)", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false, SupportOnly = true)]
        public void PeakBasedPartitionSpeed(
            [Input(Name="Input Mask")] Image srcImage,
            [Input(Name = "Partitioned Mask")]ref Image desImage,
            [Input(Name = "Use 4-way Distance Transform", MinValue = 0, MaxValue = 1, DefaultValue = 1)] bool UseDistanceTransform_4,
            [Input(Name = "Create 4-connected Partitions", MinValue = 0, MaxValue = 1, DefaultValue = 0)] bool Use4ConnectedCuts,
            [Input(Name = "Averaging Kernel Size", MinValue = 0, MaxValue = 1, DefaultValue = 0, Description = "#MaxValue=*0:I")] int AverageKernelSize)
        {
            SVImage src = FENDEVOManagedInterface.GetSVImage(srcImage, 0, 0);
            SVImage des = FENDEVOManagedInterface.GetSVImage(desImage, 0, 0);
            // This operator works on SVImage rather than SVRowWiseImage, and the output is the
            // last argument in the native call.
            AlgPartitionWrapper.ApplyPeakBasedPartition_Speed(src, UseDistanceTransform_4, Use4ConnectedCuts, AverageKernelSize, des);
        }

        /// <summary>
        /// Takes three source images and writes one partitioned output. The two integer settings
        /// each range from 0 to 10 with a default of 6, and are passed after the output.
        /// </summary>
        [Help("postprocessingoperations.html")]
        [Operator("10e2f5bf-3294-4ff2-a5c2-d12260758168", Name = "Cell Partition", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false, SupportOnly = true)]
        public void IntensityBasedPartition(
            Image srcImage, Image srcEnhance, Image srcMask,
            ref Image desImage,
            [Input(MinValue = 0, MaxValue = 10, DefaultValue = 6)] int SS,
            [Input(MinValue = 0, MaxValue = 10, DefaultValue = 6)] int IS)
        {
            SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            SVRowWiseImage srcE = FENDEVOManagedInterface.GetSVRowWiseImage(srcEnhance, 0, 0);
            SVRowWiseImage srcM = FENDEVOManagedInterface.GetSVRowWiseImage(srcMask, 0, 0);
            SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The sources are passed in parameter order (image, enhanced image, mask), followed by
            // the output. Swapping the enhanced image and the mask would not be caught, because
            // all are plain images.
            AlgPartitionWrapper.ApplyConfluentPartition(src, srcE, srcM, des, SS, IS);
        }

        /// <summary>
        /// Registers under the ImageConditioning group and PreProcessingCategory, although it sits
        /// in the post-processing region. angle is limited to -180 to 180 with a default of 0.
        /// </summary>
        [Help(HelpLocationImageEnhancementDefinitions)]
        [Operator("aee21339-1bd0-448b-8edd-a22b3ff1ae67", Name = "Detect DIC Object", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = false, SupportOnly = true)]
        public void DetectDICObject(Image srcImage, ref Image desImage,
                [Input(MinValue = -180, MaxValue = 180, DefaultValue = 0, DisplayName = "Angle (deg.)")] int angle
                )
        {
            SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The angle in degrees is widened to double for the native call.
            AlgSegmentationWrapper.ApplyPhaseReconstruction(src, des, (double)angle);
        }     

        /// <summary>
        /// Unlike the peak-based operators above, this one takes lower and upper compactness bounds
        /// instead of a largest-seed bound. The wrapper is named with its full SoftMatching_m
        /// namespace.
        /// </summary>
        [Help(HelpLocationImageConditionOps)]
        [Operator("621600D5-EFDD-4549-B71C-B297498B6A3E", Name = "Peak Based Segmentation With Shape", Category = "PreProcessingCategory", Group = ImageConditioningGroup, Ignore = true)]
        public void BoutonDetection(
            Image srcImage,
            ref Image desImage,
            [Input(MinValue = 1, MaxValue = 1, DefaultValue = 128, Description = "#MaxValue=*0:I")] int StartingLevel,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:I")] int EndingLevel,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 0, Description = "#MaxValue=*0:A")] int smallestSeed,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0.1)] float minCompactness,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0.25)] float maxCompactness,
            [Input(MinValue = 1, MaxValue = 100, DefaultValue = 1)] int step)
        {
            FENDEVO.SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            FENDEVO.SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The compactness bounds and step are passed through. smallestSeed is the only size
            // bound this routine receives.
            SoftMatching_m.InteractiveSegWrapper.boutonDetection(src, des, StartingLevel, EndingLevel, smallestSeed, minCompactness, maxCompactness, step);
        }

        /// <summary>
        /// Has the same parameters and defaults as Peak Based Segmentation With Shape. Only the
        /// group, category, help page and wrapper routine differ.
        /// </summary>
        [Help("postprocessingoperations.html")]
        [Operator("2086C471-0355-455D-A152-3FB36D14CDB2", Name = "Peak Based Partition With Shape", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = true)]
        public void PeakBasedPartitionWithShape(
            Image srcImage,
            ref Image desImage,
            [Input(MinValue = 1, MaxValue = 1, DefaultValue = 128, Description = "#MaxValue=*0:I")] int StartingLevel,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 1, Description = "#MaxValue=*0:I")] int EndingLevel,
            [Input(MinValue = -1, MaxValue = 0.25, DefaultValue = 0, Description = "#MaxValue=*0:A")] int smallestSeed,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0.1)] float minCompactness,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0.25)] float maxCompactness,
            [Input(MinValue = 1, MaxValue = 100, DefaultValue = 1)] int step)
        {
            SVRowWiseImage src = FENDEVOManagedInterface.GetSVRowWiseImage(srcImage, 0, 0);
            SVRowWiseImage des = FENDEVOManagedInterface.GetSVRowWiseImage(desImage, 0, 0);
            // The argument order is the same as in BoutonDetection's call, so the two operators
            // pass identical values to their routines.
            SoftMatching_m.InteractiveSegWrapper.peakBasedPartitionWithShape(src, des, StartingLevel, EndingLevel, smallestSeed, minCompactness, maxCompactness, step);
        }

        /// <summary>
        /// Its Operator attribute gives no Category, unlike Fill Holes and Remove Objects, which
        /// name PostProcessingCategory.
        /// </summary>
        [Operator("B9DF5E98-D29F-45b4-96BD-7E7ACAEEF525", Name = "Soft Refine Mask", Group = PostProcessingGroup, Ignore = false)]
        [Help("postprocessingoperations.html")]
        public void SoftRefineMask(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 0.25, DefaultValue = 0.05, Description = "#MaxValue=*0:A#DefaultValue=*0:A")] int sizeValue,
            ref Image outputImage)
        {
            SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // sizeValue is passed twice, so both native size limits always share one value.
            SoftMatching_m.InteractiveSegWrapper.AutoRefineSegmentation(srcImage, sizeValue, sizeValue, desImage);
        }

        [Help(HelpLocationMaskRefinementDefinitions)]
        [Operator("422B569A-9C88-41E2-8C22-3F89C62433DD", Name = "Fill Holes", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false)]
        public void SoftRefineMaskFillHoles(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 0.25, DefaultValue = 0.05, Description = "#MaxValue=*0:A#DefaultValue=*0:A")] int sizeValue,
            ref Image outputImage)
        {
            SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // sizeValue is the only setting, and it is passed once between the input and the
            // output.
            SoftMatching_m.InteractiveSegWrapper.SoftRefineFillHole(srcImage, sizeValue, desImage);
        }

        /// <summary>
        /// This overload takes one size and calls SoftRefineRemoveArea. The overload below, with
        /// the same method name, takes a minimum and a maximum and calls a different routine.
        /// </summary>
        [Help(HelpLocationMaskRefinementDefinitions)]
        [Operator("1C461C62-9544-4814-BCF4-D82A6086FDF4", Name = "Remove Objects", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false)]
        public void SoftRefineMaskRemoveAreas(
            Image inputImage,
            [Input(MinValue = 0, MaxValue = 0.25, DefaultValue = 0.05, Description = "#MaxValue=*0:A#DefaultValue=*0:A")] int sizeValue,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            SoftMatching_m.InteractiveSegWrapper.SoftRefineRemoveArea(srcImage, sizeValue, desImage);
        }

        /// <summary>
        /// Both limits share the same attribute range and the same default of 0.05, so with
        /// defaults the minimum and the maximum are equal.
        /// </summary>
        [Help(HelpLocationMaskRefinementDefinitions)]
        [Operator("13EECCFF-0E73-4012-B991-23E3037509BB", Name = "Filter Objects by Size", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false)]
        public void SoftRefineMaskRemoveAreas(
           Image inputImage, 
           [Input(MinValue = 0, MaxValue = 0.25, DefaultValue = 0.05, Description = "#MaxValue=*0:A#DefaultValue=*0:A")] int minimumSize,
           [Input(MinValue = 0, MaxValue = 0.25, DefaultValue = 0.05, Description = "#MaxValue=*0:A#DefaultValue=*0:A")] int maximumSize,
            ref Image outputImage)
        {
            FENDEVO.SVRowWiseImage srcImage = FENDEVOManagedInterface.GetSVRowWiseImage(inputImage, 0, 0);
            FENDEVO.SVRowWiseImage desImage = FENDEVOManagedInterface.GetSVRowWiseImage(outputImage, 0, 0);
            // Both limits are passed as given. There is no check here that the minimum does not
            // exceed the maximum.
            SoftMatching_m.InteractiveSegWrapper.FilterObjectsBySize(srcImage, minimumSize, maximumSize, desImage);
        }

        #endregion

        #region Gaussian Operator
        /// <summary>
        /// Registers under PostProcessingCategory but the ImageConditioning group. fittingSize
        /// ranges from 1 to 32 with a default of 10. All four images are converted with GetSVImage
        /// rather than the row-wise form.
        /// </summary>
        [Operator("F1368036-89FC-44E3-89EA-ED07E51495E8", Name = "Asym Gaussian Fitting", Category = "PostProcessingCategory", Group = ImageConditioningGroup, Ignore = false, SupportOnly = false)]
        [Help(HelpLocationMaskRefinementDefinitions)]
        public void AsymGaussianFit(Image maskImage,
                                    Image weightImage,
                                    [Input(MinValue = 1, MaxValue = 32, DefaultValue = 10)] int fittingSize,
                                    ref Image confidenceImage,
                                    ref Image fittedImage)
        {
            SVImage maskImg = FENDEVOManagedInterface.GetSVImage(maskImage, 0, 0);
            SVImage weightImg = FENDEVOManagedInterface.GetSVImage(weightImage, 0, 0);
            SVImage confImg = FENDEVOManagedInterface.GetSVImage(confidenceImage, 0, 0);
            SVImage fitImg = FENDEVOManagedInterface.GetSVImage(fittedImage, 0, 0);
            // The mask and weight images are inputs. The confidence and fitted images are both
            // written, in that order.
            AlgInterface_m.SVCellAlgInterfaceWrapper.AsymGaussianFit(maskImg, weightImg, fittingSize, confImg, fitImg);
        }

        #endregion

        #region Segmentation Operators

        /// <summary>
        /// The three Mixture-of-Gaussian operators share EMRuns (minimum 2, default 10) and Gamma
        /// (0 to 0.1, default 0.05). They differ only in the class count they pass and in the
        /// number of ref outputs.
        /// </summary>
        [Operator("EBEA8EF3-A70F-4F07-B8CE-C93BD96607E3", Name = "Mixture-of-Gaussian Segmentation (2)", Category = "SegmentationCategory", Group = SegmentationGroup, Ignore = false, SupportOnly = true)]
        public void MoqSegmentation2Group(Image srcImage,
                                          [Input(MinValue = 2, DefaultValue = 10, Description = "Number of EM iterations.")] int EMRuns,
                                          [Input(MinValue = 0, DefaultValue = 0.05f, MaxValue = 0.1f)] float Gamma,
                                          ref Image desImage)
        {
            SVImage srcImg = FENDEVOManagedInterface.GetSVImage(srcImage, 0, 0);
            SVImage desImg = FENDEVOManagedInterface.GetSVImage(desImage, 0, 0);
            // The class count is fixed at 2, and a single output image receives the result.
            SVCellAlgInterfaceWrapper.MogSegmentation(srcImg, 2, EMRuns, Gamma, desImg);
        }

        /// <summary>
        /// Calls the MogSegmentation overload that takes two output wrappers.
        /// </summary>
        [Operator("89F6FF4C-9C71-49EC-B435-CF9C965BE395", Name = "Mixture-of-Gaussian Segmentation (3)", Category = "SegmentationCategory", Group = SegmentationGroup, Ignore = false, SupportOnly = true)]
        public void MoqSegmentation3Group(Image srcImage,
                                          [Input(MinValue = 2, DefaultValue = 10, Description = "Number of EM iterations.")] int EMRuns,
                                          [Input(MinValue = 0, DefaultValue = 0.05f, MaxValue = 0.1f)] float Gamma,
                                          ref Image desImage1,
                                          ref Image desImage2)
        {
            SVImage srcImg = FENDEVOManagedInterface.GetSVImage(srcImage, 0, 0);
            SVImage desImg = FENDEVOManagedInterface.GetSVImage(desImage1, 0, 0);
            SVImage desImg2 = FENDEVOManagedInterface.GetSVImage(desImage2, 0, 0);
            // Three classes produce two output images, in the order desImage1, then desImage2.
            SVCellAlgInterfaceWrapper.MogSegmentation(srcImg, 3, EMRuns, Gamma, desImg, desImg2);
        }

        /// <summary>
        /// Calls the overload with three outputs. A further class count would need another ref
        /// Image parameter and another converted output in the same order.
        /// </summary>
        [Operator("C754CF09-2B91-4300-94BE-E3A23B56BB7D", Name = "Mixture-of-Gaussian Segmentation (4)", Category = "SegmentationCategory", Group = SegmentationGroup, Ignore = false, SupportOnly = true)]
        public void MoqSegmentation4Group(Image srcImage,
                                          [Input(MinValue = 2, DefaultValue = 10, Description = "Number of EM iterations.")] int EMRuns,
                                          [Input(MinValue = 0, DefaultValue = 0.05f, MaxValue = 0.1f)] float Gamma,
                                          ref Image desImage1,
                                          ref Image desImage2,
                                          ref Image desImage3)
        {
            SVImage srcImg = FENDEVOManagedInterface.GetSVImage(srcImage, 0, 0);
            SVImage desImg = FENDEVOManagedInterface.GetSVImage(desImage1, 0, 0);
            SVImage desImg2 = FENDEVOManagedInterface.GetSVImage(desImage2, 0, 0);
            SVImage desImg3 = FENDEVOManagedInterface.GetSVImage(desImage3, 0, 0);
            // Four classes produce three output images. Across the three MoG operators, the number
            // of outputs is always one less than the class count.
            SVCellAlgInterfaceWrapper.MogSegmentation(srcImg, 4, EMRuns, Gamma, desImg, desImg2, desImg3);
        }

        /// <summary>
        /// Has no numeric settings; apart from the source and the output, only the magnification
        /// reaches the routine.
        /// </summary>
        [Operator("58D61DA6-F8DE-4E08-95EF-A7A1F99228CF", Name = "Nucleus Segmentation", Category = "SegmentationCategory", Group = SegmentationGroup, Ignore = false, SupportOnly = true)]
        public void NucleusSegmentation(Image srcImage,
                                        Magnification_e magnification,
                                        ref Image desImage)
        {
            SVImage srcImg = FENDEVOManagedInterface.GetSVImage(srcImage, 0, 0);
            SVImage desImg = FENDEVOManagedInterface.GetSVImage(desImage, 0, 0);
            // The magnification enum is passed unchanged to the native routine.
            SVCellAlgInterfaceWrapper.NucleusSegmentation(srcImg, magnification, desImg);
        }

        #endregion

        #region Post Processing Refinements

        /// <summary>
        /// Takes the same five arguments as the internal refinement, and each calls a routine with
        /// the matching name. The input mask is read, and the result goes to the separate
        /// outputMask.
        /// </summary>
        [Help(HelpLocationMaskRefinementDefinitions)]
        [Operator("9A5EDEFE-15FD-439E-B5A3-9B264058514C", Name = "External Boundary Refinement", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false, SupportOnly = true)]
        public void ExternalBoundaryRefinement(Image inputImage,
                                               Image inputMask,
                                               AlgCellType_e cellType,
                                               Magnification_e magnification,
                                               ref Image outputMask)
        {
            SVImage srcImage = FENDEVOManagedInterface.GetSVImage(inputImage, 0, 0);
            SVImage srcMask = FENDEVOManagedInterface.GetSVImage(inputMask, 0, 0);
            SVImage outMask = FENDEVOManagedInterface.GetSVImage(outputMask, 0, 0);

            // The cell type and magnification select the native behavior. The output mask is a
            // separate image from the input mask.
            SVCellAlgInterfaceWrapper.ExternalBoundaryRefinement(srcImage, srcMask, cellType, magnification, outMask);
        }

        /// <summary>
        /// Differs from the external refinement only in the routine it calls. Both convert the
        /// three images with GetSVImage before the call.
        /// </summary>
        [Operator("3FF18306-2BB9-46AA-A16F-1F8D438E1BCA", Name = "Internal Boundary Refinement", Category = "PostProcessingCategory", Group = PostProcessingGroup, Ignore = false, SupportOnly = true)]
        [Help(HelpLocationMaskRefinementDefinitions)]
        public void InternalBoundaryRefinement(Image inputImage,
                                               Image inputMask,
                                               AlgCellType_e cellType,
                                               Magnification_e magnification,
                                               ref Image outputMask)
        {
            SVImage srcImage = FENDEVOManagedInterface.GetSVImage(inputImage, 0, 0);
            SVImage srcMask = FENDEVOManagedInterface.GetSVImage(inputMask, 0, 0);
            SVImage outMask = FENDEVOManagedInterface.GetSVImage(outputMask, 0, 0);

            // Same argument order as the external refinement: image, mask, cell type,
            // magnification, then output.
            SVCellAlgInterfaceWrapper.InternalBoundaryRefinement(srcImage, srcMask, cellType, magnification, outMask);
        }

        /// <summary>
        /// Takes nine images: three class probabilities as inputs, and six ref outputs holding blue
        /// and red centres at three detection levels. outputCentroids is the only argument that is
        /// not an image.
        /// </summary>
        [Operator("1E589C87-4FF1-49BB-B19A-BD420F613172", Name = "Cell Red/Blue Partitioning", Category = "SegmentationCategory", Group = SegmentationGroup, Ignore = false, SupportOnly = true)]
        [Help(HelpLocationMaskRefinementDefinitions)]
        public void CalnoLorCellPartitioning(
            [Input(Name = "Class 0 Probability", Description = "Probability image for background class")] Image class_0_prob, 
            [Input(Name = "Class 1 Probability", Description = "Probability image for blue cell class")] Image class_1_prob, 
            [Input(Name = "Class 2 Probability", Description = "Probability image for red cell class")] Image class_2_prob,
            [Input(Name = "Low Detection - Blue Cell Centers", Description = "Blue cell location using low detection settings")] ref Image low_blueCells,
            [Input(Name = "Low Detection - Red Cell Centers", Description = "Red cell location using low detection settings")] ref Image low_redCells,
            [Input(Name = "Medium Detection - Blue Cell Centers", Description = "Blue cell location using medium detection settings")] ref Image medium_blueCells,
            [Input(Name = "Medium Detection - Red Cell Centers", Description = "Red cell location using medium detection settings")] ref Image medium_redCells,
            [Input(Name = "High Detection - Blue Cell Centers", Description = "Blue cell location using high detection settings")] ref Image high_blueCells,
            [Input(Name = "High Detection - Red Cell Centers", Description = "Red cell location using high detection settings")] ref Image high_redCells,
            [Input(Name = "Output Cell Centroids", Description = "Output cell centroids instead of masks")] bool outputCentroids)
        {
            // The arguments are passed in parameter order: the three class probabilities first,
            // then the low, medium and high detection outputs, each blue before red.
            SVImage class0Prob = FENDEVOManagedInterface.GetSVImage(class_0_prob, 0, 0);
            SVImage class1Prob = FENDEVOManagedInterface.GetSVImage(class_1_prob, 0, 0);
            SVImage class2Prob = FENDEVOManagedInterface.GetSVImage(class_2_prob, 0, 0);
            SVImage lowBlueCells = FENDEVOManagedInterface.GetSVImage(low_blueCells, 0, 0);
            SVImage lowRedCells = FENDEVOManagedInterface.GetSVImage(low_redCells, 0, 0);
            SVImage mediumBlueCells = FENDEVOManagedInterface.GetSVImage(medium_blueCells, 0, 0);
            SVImage mediumRedCells = FENDEVOManagedInterface.GetSVImage(medium_redCells, 0, 0);
            SVImage highBlueCells = FENDEVOManagedInterface.GetSVImage(high_blueCells, 0, 0);
            // The conversions run one after another before the call, so if any of them throws, the
            // partitioning routine is never called and no output is written by it.
            SVImage highRedCells= FENDEVOManagedInterface.GetSVImage(high_redCells, 0, 0);
            
            // The argument order must match the parameter order of the native partitioning
            // routine.
            AlgPartitionWrapper.ApplyCalnoLorPartitioning(class0Prob, class1Prob, class2Prob, lowBlueCells, lowRedCells, mediumBlueCells, mediumRedCells, highBlueCells, highRedCells, outputCentroids);
        }

        #endregion
    }
}

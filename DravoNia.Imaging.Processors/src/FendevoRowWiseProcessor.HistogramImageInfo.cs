using System;
using System.Linq;
using System.Drawing;
using System.ComponentModel;

using FENDEVO;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace DravoNia.Imaging.Processors
{
    /// <summary>
    /// Processors that operate on row wise images.
    /// </summary>
    public partial class FendevoRowWiseProcessor : OperatorBound
    {
        #region Histogram Operations

        /// <summary>
        /// Computes the minimum value, maximum value, mean value, 5% percentile value
        /// and 95% percentile value of the input image.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="min">The minimum value in input image.</param>
        /// <param name="max">The maximum value in input image.</param>
        /// <param name="mean">The mean value in input image.</param>
        /// <param name="lowerPercentile">The 5% percentile value in input image.</param>
        /// <param name="upperPercentile">The 95% percentile value in input image.</param>
        [HelpAttribute("histogram_operations.html")]
        [OperatorAttribute("baf54470-43b1-11db-8c03-001111211d25", Group = "Histogram", Name = "Histogram", Ignore = false)]
        public void Histogram(Image input, [InputAttribute(DisplayName = "Minimum intensity")] ref float min, [InputAttribute(DisplayName = "Maximum intensity")] ref float max,
                              [InputAttribute(DisplayName = "Mean intensity")] ref float mean, [InputAttribute(DisplayName = "5% percentile intensity")] ref int lowerPercentile,
                                [InputAttribute(DisplayName = "95% percentile intensity")] ref int upperPercentile)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            // The range 1 to -1 is passed through unchanged to ip.Histogram. The percentiles are
            // fixed at 5% and 95%, which match the output names.
            int minVal = 1, maxVal = -1;
            float lower = 0.05F, upper = 0.95F;
            SVHistogram result = new SVHistogram();
            ip.Histogram(img,result, minVal, maxVal, lower, upper);
            min = result.Minimum;
            max = result.Maximum;
            mean = result.Mean;
            lowerPercentile = result.LowerEnd;
            upperPercentile = result.UpperEnd;
        }
        /// <summary>
        /// Computes the minimum value, maximum value, mean value, 5% percentile value.
        /// and 95% percentile value of the input image.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="result">The output histogram.</param>
        /// <param name="minVal">The minimum intensity value to include in computation. Pixels with intensity value less than 
        /// this number will be ignored in the counting.</param>
        /// <param name="maxVal">The maximum intensity value to include in computation. Pixels with intensity value higher than 
        /// this number will be ignored in the counting.</param>
        /// <param name="lower">The lower bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="upper">The upper bound for computing percentile values. This number should be between 0 and 1.0.</param>
        [OperatorAttribute("bb202500-43b1-11db-b906-001111211d25", Group = "Histogram", Name = "Histogram", Ignore = true)]
        [HelpAttribute("histogram_operations.html")]
        public void Histogram(Image input, ref SVHistogram result, int minVal, int maxVal, float lower, float upper)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            ip.Histogram(img , result, minVal, maxVal, lower, upper);
        }

        /// <summary>
        /// Computes the minimum value, maximum value, mean value, 5% percentile value
        /// and 95% percentile value of the input image using the specified roi and mask regions.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="roi">The region of interest on which the histogram should be computed.</param>
        /// <param name="mask">The mask indicating which region of the image should be used to calculate
        /// histogram.</param>
        /// <param name="result">The output histogram.</param>
        /// <param name="minVal">The minimum intensity value to include in computation. Pixels with intensity value less than 
        /// this number will be ignored in the counting.</param>
        /// <param name="maxVal">The maximum intensity value to include in computation. Pixels with intensity value higher than 
        /// this number will be ignored in the counting.</param>
        /// <param name="lower">The lower bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="upper">The upper bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="weighted">If <b>true</b>, the pixel values will be weighted against the mask values.</param>
        [HelpAttribute("histogram_operations.html")]
        [OperatorAttribute("bb4b058f-43b1-11db-a819-001111211d25", Group = "Histogram", Name = "Histogram", Ignore = true)]
        public void Histogram(Image input, SVRoi roi, Image mask, ref SVHistogram result,
            int minVal, int maxVal, float lower, float upper, bool weighted)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage m = FENDEVOManagedInterface.GetSVRowWiseImage(mask);
            ip.Histogram(img, roi, m , result , minVal, maxVal, lower, upper, weighted);
        }

        /// <summary>
        /// Computes the minimum value, maximum value, mean value, 5% percentile value
        /// and 95% percentile value of the input image using the specified mask regions.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="mask">The mask indicating which region of the image should be used to calculate
        /// histogram.</param>
        /// <param name="minVal">The minimum intensity value to include in computation. Pixels with intensity value less 
        /// than this number will be ignored in the counting.</param>
        /// <param name="maxVal">The maximum intensity value to include in computation. Pixels with intensity value higher 
        /// than this number will be ignored in the counting.</param>
        /// <param name="lower">The lower bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="upper">The upper bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="weighted">If <b>true</b>, the pixel values will be weighted against the mask values.</param>
        /// <param name="min">The minimum value in input image.</param>
        /// <param name="max">The maximum value in input image.</param>
        /// <param name="mean">The mean value in input image.</param>
        /// <param name="lowerPercentile">The 5% percentile value in input image.</param>
        /// <param name="upperPercentile">The 95% percentile value in input image.</param>
        [OperatorAttribute("bb760d30-43b1-11db-a607-001111211d25", Group = "Histogram", Name = "Histogram", Ignore = false, SupportOnly = true)]
        [HelpAttribute("histogram_operations.html")]
        public void Histogram(Image input, Image mask, 
                            [InputAttribute(DefaultValue = 1.0, MaxValue= 0,Description = "#MaxValue=+0:I", 
                            DisplayName = "Minimum value to include")]
                              int minVal, 
                            [InputAttribute(DefaultValue = 0.0, MaxValue = 0, Description = "#MaxValue=+0:I#DefaultValue=+0:I", 
                            DisplayName = "Maximum value to include")]
                                int maxVal, 
                            [InputAttribute(DefaultValue = 0.05, MinValue = 0.0,MaxValue = 1.0,DisplayName = "Lower percentile")]
                              float lower,
                            [InputAttribute(DefaultValue = 0.95, MinValue = 0.0,MaxValue = 1.0,DisplayName = "Upper percentile")]
                                float upper,
                              bool weighted, 
                              [InputAttribute(DisplayName = "Minimum intensity")] ref float min, 
                                [InputAttribute(DisplayName = "Maximum intensity")] ref float max,
                              [InputAttribute(DisplayName = "Mean intensity")] ref float mean, 
                                [InputAttribute(DisplayName = "Lower percentile intensity")] ref int lowerPercentile,
                                  [InputAttribute(DisplayName = "Upper percentile intensity")] ref int upperPercentile)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage m = FENDEVOManagedInterface.GetSVRowWiseImage(mask);
            SVHistogram result = new SVHistogram();
            // The results are copied out of the histogram after the call, because the ref outputs
            // are plain values and not the histogram itself.
            ip.Histogram(img,m,result, minVal, maxVal, lower, upper, weighted);
            min = result.Minimum;
            max = result.Maximum;
            mean = result.Mean;
            lowerPercentile = result.LowerEnd;
            upperPercentile = result.UpperEnd;
        }

        /// <summary>
        /// Computes the histogram for a range of intensity values.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="minVal">The minimum intensity value to include in computation. Pixels with intensity value less 
        /// than this number will be ignored in the counting.</param>
        /// <param name="maxVal">The maximum intensity value to include in computation. Pixels with intensity value higher 
        /// than this number will be ignored in the counting.</param>
        /// <param name="lower">The lower bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="upper">The upper bound for computing percentile values. This number should be between 0 and 1.0.</param>
        /// <param name="min">The minimum value in input image.</param>
        /// <param name="max">The maximum value in input image.</param>
        /// <param name="mean">The mean value in input image.</param>
        /// <param name="lowerPercentile">The 5% percentile value in input image.</param>
        /// <param name="upperPercentile">The 95% percentile value in input image.</param>
        [OperatorAttribute("4FA3CF4F-0565-48EC-ACBE-66251DE9A957", Group = "Histogram", Name = "Histogram", Ignore = false)]
        [HelpAttribute("histogram_operations.html")]
        public void Histogram(Image input,
                                  [InputAttribute(DefaultValue = 1.0,MaxValue = 0, Description = "#MaxValue=+0:I", 
                                  DisplayName = "Minimum value to include")] int minVal, 
                                        [InputAttribute(DefaultValue = 0.0, MinValue = -1.0, MaxValue = 0.0, 
                                  Description = "#MaxValue=+0:I#DefaultValue=+0:I", 
                                  DisplayName = "Maximum value to include")] int maxVal, 
                                        [InputAttribute(DefaultValue = 0.05, MinValue = 0.0, MaxValue = 1.0, 
                                  DisplayName = "Lower percentile")] float lower, 
                                        [InputAttribute(DefaultValue = 0.95, MinValue = 0.0, MaxValue = 1.0, 
                                  DisplayName = "Upper percentile")] float upper, 
                                  [InputAttribute(DisplayName = "Minimum intensity")] ref float min, 
                                        [InputAttribute(DisplayName = "Maximum intensity")] ref float max,
                                  [InputAttribute(DisplayName = "Mean intensity")] ref float mean, 
                                        [InputAttribute(DisplayName = "Lower percentile intensity")] ref int lowerPercentile,
                                        [InputAttribute(DisplayName = "Upper percentile intensity")] ref int upperPercentile)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVHistogram result = new SVHistogram();
            ip.Histogram(img,result, minVal, maxVal, lower, upper);
            min = result.Minimum;
            max = result.Maximum;
            mean = result.Mean;
            lowerPercentile = result.LowerEnd;
            upperPercentile = result.UpperEnd;
        }

        /// <summary>
        /// Computes statistics for image data
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="min">The minimum value in input image.</param>
        /// <param name="max">The maximum value in input image.</param>
        /// <param name="mean">The mean value in input image.</param>
        /// <param name="stdDev">The standardDeviation value in input image.</param>
        [OperatorAttribute("13C4E082-6B1A-454F-AB99-543FA149AB1C", Group = "Histogram", Name = "Histogram", Ignore = false)]
        [HelpAttribute("histogram_operations.html")]
        public void Histogram(Image input,
                                [InputAttribute(DisplayName = "Minimum intensity")] ref float min,
                                [InputAttribute(DisplayName = "Maximum intensity")] ref float max,
                                [InputAttribute(DisplayName = "Mean intensity")] ref float mean,
                                [InputAttribute(DisplayName = "Standard Deviation")] ref float stdDev)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVHistogram result = new SVHistogram();
            // Intensity 0 is left out, since the range starts at 1. The top of the range is the
            // image's MaxPixelValue, truncated to int.
            ip.Histogram(img, result, 1, (int)input.MaxPixelValue, 0.05f, 0.95f);
            min = result.Minimum;
            max = result.Maximum;
            mean = result.Mean;
            stdDev = result.Stddev;
        }
        #endregion Histogram Operations


        #region Normalization Operations

        /// <summary>
        /// Performs histogram equalization of input image.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="output">Histogram equalized image.</param>
        [HelpAttribute("normalizationoperations.html")]
        [OperatorAttribute("bba0edc0-43b1-11db-a229-001111211d25", Group = "Normalization", Name = "Histogram Equalize", Ignore = false)]
        public void HistogramEqualize(Image input, ref Image output)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output);
            ip.HistogramEqualize(img, outImg);
        }

        /// <summary>
        /// Performs histogram equalization of input image
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="numDataPoints">The number of intensity data points used to compute histogram. Only used when 
        /// using histogram method.</param>
        /// <param name="output">Histogram equalized image.</param>
        [OperatorAttribute("bbcbce51-43b1-11db-a922-001111211d25", Group = "Normalization", Name = "Histogram Equalize", Ignore = true)]
        [HelpAttribute("normalizationoperations.html")]
        public void HistogramEqualize(Image input, int numDataPoints, ref Image output)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output);
            ip.HistogramEqualize(img, numDataPoints, outImg);
        }

        /// <summary>
        /// Performs 2nd order histogram normalization of input image.
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="output">Histogram normalized image.</param>
        [OperatorAttribute("bbf6aee1-43b1-11db-9f09-001111211d25", Group = "Normalization", Name = "Histogram Normalization 2nd", Ignore = true)]
        public void HistogramNormalization2nd(Image input, ref Image output)
        {
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output);
            ip.HistogramNormalization2nd(img, outImg);
        }
        #endregion Normalization Operations


        #region Noise Operations

        /// <summary>
        /// Adds Gaussian noise with the specified mean and standard deviation to each row of the input image 
        /// </summary>
        /// <param name="input">The image to operate on.</param>
        /// <param name="mean">The expectation value pixel value to be used as a Gaussian noise.</param>
        /// <param name="stddev">The standard deviation pixel value to be used as a Gaussian noise..</param>
        /// <param name="output">The image with the noise added.</param>
        [OperatorAttribute("bc21b680-43b1-11db-9133-001111211d25", Group = "Noise", Name = "Add Gaussian Noise", Ignore = false)]
        [HelpAttribute("noiseoperations.html")]
        public void AddGaussianNoise(Image input, [InputAttribute(MinValue=0.0, MaxValue= 0, Description = "#MaxValue=+0:I")] int mean, 
            [InputAttribute(MinValue = 0.0, MaxValue = 0, Description = "#MaxValue=+0:I")] int stddev, ref Image output)
        { 
            SVRowWiseImage img = FENDEVOManagedInterface.GetSVRowWiseImage(input);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output);
            ip.AddGaussianNoise(img, mean, stddev, outImg);
        }

        #endregion Noise Operations


        #region PostProcessing Operations

        /// <summary>
        /// Trace the skeleton of masks in the mask
        /// </summary>
        /// <param name="inputImage">an image containing objects to trace, presented as masks</param>
        /// <param name="numSegments">the number of segments to break the lead contour into</param>
        /// <param name="minLength">the minimum length of a segmented contour to be considered a lead, shorter contours will be ignored</param>
        /// <param name="minWidth">the the minimum with of a segmented contour to be considered a lead, narrower contours will be ignored</param>
        /// <param name="outputMask">an image where the output masks will be stored</param>
        [OperatorAttribute("4E6275C9-A632-4102-B3D8-AA95632811E9", Group = "PostProcessing", Name = "Multi-Directional Decompose", Ignore = false, SupportOnly = true)]
        public void MultiDirectionalDecompose(Image inputImage, [InputAttribute(MinValue = 2.0, MaxValue = 16.0)]int numSegments, 
            [InputAttribute(MinValue = 1.0, MaxValue = 1000.0)]int minLength, [InputAttribute(MinValue = 1.0, MaxValue = 1000.0)]int minWidth, ref Image outputMask)
        {
            // Only the input image is thresholded in place, so that every pixel greater than 0
            // becomes set. The output masks are created as new masks on the field.
            int mLength = minLength;
            int mWidth = minWidth;
            
            // One new mask is created per segment, each inserted after the output mask's own
            // position in the field. The mask index is offset by i, so the masks keep their order.
            Image[] maskParts = new Image[numSegments];
            SVImage[] maskPartSV = new SVImage[numSegments];
            Field field = ((FourDimensional)outputMask).Field;
            Image maskChannel = field.GetMaskChannel(outputMask.AliasSource);
            int channelIndex = field.Channels.IndexOf(maskChannel);
            int maskIndex,insertIndex;
            SVImage imageToDecompose = FENDEVOManagedInterface.GetSVImage(inputImage);
            // GreaterThan writes its result back into imageToDecompose. This means the cached SV
            // image of inputImage is changed by this operator.
            SVImageProcessor.Default.GreaterThan(imageToDecompose, 0, imageToDecompose);
            maskIndex = field.Masks.IndexOf(outputMask.AliasSource);
            for (int i = 0; i < maskPartSV.Length; i++)
            {
                insertIndex = maskIndex + i;
                // The true argument is passed so that GetMask can add the mask at insertIndex.
                // GetMask may also change insertIndex.
                maskParts[i] = field.GetMask(channelIndex, ref insertIndex, true);
                maskPartSV[i] = FENDEVOManagedInterface.GetSVImage(maskParts[i]);
            }
            ((SVImageProcessor)ip).MultiDirDecompose(imageToDecompose, numSegments, mLength, mWidth, maskPartSV);
            // The cached SV images of the new masks are cleared after decomposing, so that the
            // decomposed pixels are read back from the masks and not from the cache.
            foreach (Image outputSegment in maskParts)
            {
                FENDEVOManagedInterface.ClearCachedSVImage(outputSegment);
            }

        }

        /// <summary>
        /// Decompose a mask based on angular position. Used to break apart contours.
        /// </summary>
        /// <param name="inputImage">The input image with objects to decompose.</param>
        /// <param name="numSegments">The number of angular segments to decompose into.</param>
        /// <param name="minLength">The minimum length of objects in the image.</param>
        /// <param name="minWidth">The minimum width of objects in the image.</param>
        /// <param name="verticalBitPlane">The output bitplane containing vertical objects.</param>
        /// <param name="horizontalBitPlane">The output bitplane containing horizontal objects.</param>
        [OperatorAttribute("C42D1E80-FC8B-4DC4-BD39-7F53A389FC1D", Group = "PostProcessing", Name = "Multi-Directional Decompose", Ignore = false, SupportOnly = true)]
        public void MultiDirectionalDecompose(Image inputImage, 
            [InputAttribute(MinValue = 2.0, MaxValue = 16.0)]int numSegments, 
            [InputAttribute(MinValue = 1.0, MaxValue = 1000.0)]int minLength, 
            [InputAttribute(MinValue = 1.0, MaxValue = 1000.0)]int minWidth, 
            ref Image verticalBitPlane,
            ref Image horizontalBitPlane)
        {
            int mLength = minLength;
            int mWidth = minWidth;

            SVImage imageToDecompose = FENDEVOManagedInterface.GetSVImage(inputImage);
            SVImage verticalImage = FENDEVOManagedInterface.GetSVImage(verticalBitPlane);
            SVImage horizontalImage = FENDEVOManagedInterface.GetSVImage(horizontalBitPlane);

            ((SVImageProcessor)ip).MultiDirDecompose(imageToDecompose, numSegments, mLength, mWidth, verticalImage, horizontalImage);
        }

        /// <summary>
        /// Decompose a mask based on angular position. Used to break apart contours.
        /// </summary>
        /// <param name="inputImage">The input image with objects to decompose.</param>
        /// <param name="numAngles">The number of angles to decompose into.</param>
        /// <param name="maxLength">The maximimum length of objects in the image.</param>
        /// <param name="maxWidth">The maximimum width of objects in the image.</param>
        /// <param name="verticalBitPlane">The decomposed items that contain angles closer to a vertical line.  Items are encoded in it as a bit plane.</param>
        /// <param name="horizontalBitPlane">The decomposed items that contain angles closer to a horizontal line.  Items are encoded in it as a bit plane.</param>
        [OperatorAttribute("{94F3D378-5AFA-491E-B7EE-2F00AA25745F}", Group = "PostProcessing", Name = "Multi-Directional Decompose Skeleton", 
            Description = "Decomposes an image into a series of pieces at specified angles using a skeletal trace." +
                "These pieces are encoded into two output bit planes", Ignore = false, SupportOnly = true)]
        public void MultiDirectionalDecomposeSkeleton(
            [InputAttribute(Annotation="The input mask to decompose.")]Image inputImage, 
            [InputAttribute(Annotation = "The number of angles to decompose into.", MinValueEquation="2", MaxValueEquation="16", DefaultValueEquation="8")]int numAngles, 
            [InputAttribute(Annotation="The maximimum length of an object in the image.", MinValueEquation = "1", MaxValueEquation = "1000", DefaultValueEquation="40")]int maxLength, 
            [InputAttribute(Annotation = "The maximimum width of an object in the image.", MinValueEquation = "1", MaxValueEquation = "1000", DefaultValueEquation = "40")]int maxWidth, 
            [InputAttribute(Annotation="The decomposed items that contain angles closer to a vertical line.  Items are encoded in it as a bit plane.")]ref Image verticalBitPlane,
            [InputAttribute(Annotation="The decomposed items that contain angles closer to a horizontal line.  Items are encoded in it as a bit plane.")]ref Image horizontalBitPlane)
        {
            SVImage imageToDecompose = FENDEVOManagedInterface.GetSVImage(inputImage);
            SVImage verticalImage = FENDEVOManagedInterface.GetSVImage(verticalBitPlane);
            SVImage horizontalImage = FENDEVOManagedInterface.GetSVImage(horizontalBitPlane);

            ((SVImageProcessor)ip).MultiDirDecomposeSkeleton(imageToDecompose, numAngles, maxLength, maxWidth, verticalImage, horizontalImage);
        }

        /// <summary>
        /// Extract two major features from two images based on connectivity
        /// the features cannot be intersected, otherwise it would be filtered out
        /// mostly used in conjunction with skeleton processing to produce lead1 and lead2 images from hazy connections to lead1 and lead2 ends
        /// </summary>
        /// <param name="horizontalBitPlane">The decomposed items that contain angles closer to a horizontal line.  Items are encoded in it as a bit plane.</param>
        /// <param name="verticalBitPlane">The decomposed items that contain angles closer to a horizontal line.  Items are encoded in it as a bit plane.</param>
        /// <param name="combinedBitPlane">The major features combined from the horizontal and vertical bit planes back into a single image.</param>
        [OperatorAttribute("{E6854962-5A2E-462A-908F-733FD12C7813}", Group = "PostProcessing", Name = "Combine Decomposed Planes", 
            Description="Combines major features from two planes that have been decomposed into a single image." +
                "Input should be generated by Multi-Directional Decompose Skeleton", Ignore = false, SupportOnly = true)]
        public void Extract2Major(
            [InputAttribute(Annotation = "The decomposed items that contain angles closer to a vertical line.  Items are encoded in it as a bit plane.")]Image horizontalBitPlane,
            [InputAttribute(Annotation = "The decomposed items that contain angles closer to a horizontal line.  Items are encoded in it as a bit plane.")]Image verticalBitPlane,
            [InputAttribute(Annotation = "The major features combined from the horizontal and vertical bit planes back into a single image.")]ref Image combinedBitPlane)
        {
            SVImage inputImageHoriz = FENDEVOManagedInterface.GetSVImage(horizontalBitPlane);
            SVImage inputImageVert = FENDEVOManagedInterface.GetSVImage(verticalBitPlane);
            SVImage combinedImage = FENDEVOManagedInterface.GetSVImage(combinedBitPlane);

            ((SVImageProcessor)ip).Extract2Major(inputImageHoriz, inputImageVert, combinedImage);
        }

        #endregion PostProcessing Operations


        /// <summary>
        /// Find contours on the image given a segmented mask that specifies object structure and a background mask that specifies region to trace on
        /// </summary>
        /// <param name="input">Input image for tracing</param>
        /// <param name="segmentedMask">the mask containing the object structure used to perform tracing</param>
        /// <param name="tracingRegionMask">specifies the region for tracing, very useful to confine the tracing to certain region to prevent bleeding and stokes</param>
        /// <param name="output">Output mask containing the tracing result</param>
        [OperatorAttribute("17DEB28B-7BDE-4a27-9947-5F17E2C6CFA0", Group = "PostProcessing", Name = "Contour Tracing", Ignore = false, SupportOnly = true)]
        public void SoftTraceSegments(Image input, Image segmentedMask, Image tracingRegionMask, ref Image output)
        {
            SVImage inputStructure = FENDEVOManagedInterface.GetSVImage(segmentedMask);
            SVImage inputImage = FENDEVOManagedInterface.GetSVImage(input);
            SVImage backgroundMask = FENDEVOManagedInterface.GetSVImage(tracingRegionMask);
            SVImage targetImage = FENDEVOManagedInterface.GetSVImage(output);
            ((SVImageProcessor)ip).SoftTraceSegments(inputStructure, inputImage, backgroundMask, targetImage);
        }

        /// <summary>
        /// Set the pixel values of of the average image from the span axis to the average
        /// pixel values of the input image from a range of frames before and during the pixel.
        /// </summary>
        /// <param name="input">The image to get the average pixels values from.</param>
        /// <param name="lowerRange">The number of frames before the frame being iterated on to average.</param>
        /// <param name="upperRange">The number of frames including the frame being iterated on to average.</param>
        /// <param name="average">The output image to set the average values in.</param>
        [OperatorAttribute("F01707B2-02AE-48C9-B99D-546B2E5675BE", IterateDims = "Z", Group = "ImageConditioning", Description="Gets the average pixel values over a range of time frames.", Name = "Temporal Averaging", SupportOnly=true)]
        [HelpAttribute("imageconditioningoperations.html")]
        public void TemporalAverage(
            [InputAttribute(AliasRestriction = AliasRestriction.Exclude, Annotation = "The image to average.")] Image input, 
            [InputAttribute(MinValueEquation="0", MaxValueEquation = "0:TimeSpan", Annotation="How many frames back to include in the average.")] int lowerRange, 
            [InputAttribute(MinValueEquation = "0", MaxValueEquation = "0:TimeSpan", Annotation= "How many frames forward to include in the average.")] int upperRange, 
            [InputAttribute(AliasRestriction = AliasRestriction.Exclude, Annotation = "The result of the input image averaged over time.")] ref Image average)
        {
            // Only 8-bit frames are handled, because pixel data is read and written as bytes. If
            // either image has another precision, the operator warns and returns without writing
            // to the output.
            if (input.Precision != 8 || average.Precision != 8)
            {
                Msg.WarningWithDialog("Temporal average does not support 16 bit images.");
                return;
            }

            SVImage imageToAdd,imageToFinish;
            int startIndex, endIndex;
            // This holds one running sum per pixel for the current window. An int does not
            // overflow, since each added value is at most 255. For example, 1000 frames sum to at
            // most 255,000 per pixel.
            int[] floatingOutput = new int[input.Width*input.Height];
            
            // Both ranges are clamped to Span-1 so that the window can never reach past the last
            // frame. For example, with Span 10 and lowerRange 50, lowerRange becomes 9.
            lowerRange = Math.Min(lowerRange,input.Span-1);
            upperRange = Math.Min(upperRange, input.Span-1);

            // This seeds the sum with the window for frame 0, which covers frames 0 through
            // upperRange. There are no frames before 0, so the lower side starts out empty.
            for (int i = 0; i <= upperRange; i++)
            {
                imageToAdd = FENDEVOManagedInterface.GetSVImage(input,0,i);
                byte[] pixelData = imageToAdd.GetData();
                for (int j = 0; j < pixelData.Length; j++)
                    floatingOutput[j] += pixelData[j];
            }

            for (int i = 0; i < input.Span; i++)
            {
                // The window is clipped at both ends of the time axis. numFrames is then the real
                // count of summed frames, not lowerRange+upperRange+1. For example, with Span 10,
                // lowerRange 2, upperRange 3 and i 0, the window is frames 0..3, so numFrames is
                // 4.
                startIndex = Math.Max(0, i - lowerRange);
                endIndex = Math.Min(input.Span - 1, i + upperRange);
                imageToFinish = FENDEVOManagedInterface.GetSVImage(average,0,i);
                byte[] byteDataAsInt = imageToFinish.GetData();
                // numFrames is always at least 1, because startIndex <= i <= endIndex, so the
                // division cannot be by zero. Integer division truncates, so an average of 127.75
                // is stored as 127.
                int numFrames = endIndex - startIndex + 1;
                for (int j = 0; j < byteDataAsInt.Length; j++)
                    byteDataAsInt[j] = (byte)(floatingOutput[j] / numFrames);
                imageToFinish.SetData(byteDataAsInt);
                // The cached SV image of this output frame is cleared after SetData, so later
                // reads of the frame go back to the image rather than the cached copy.
                FENDEVOManagedInterface.ClearCachedSVImage(average, 0, i);

                /* start by adding the one upper index ahead of the new start of the loop */
                if (i + upperRange + 1 < input.Span)
                {
                    // This slides the window forward by adding frame i+upperRange+1, which becomes
                    // the upper end of the window for frame i+1. It must run after frame i is
                    // written, or frame i's average would include a frame outside its window.
                    imageToAdd = FENDEVOManagedInterface.GetSVImage(input, 0, i + upperRange + 1);
                    byte[] pixelData = imageToAdd.GetData();
                    for (int j = 0; j < pixelData.Length; j++)
                        floatingOutput[j] += pixelData[j];
                }

                /* now remove the one that falls out of range from the last loop */
                if (i - lowerRange >= 0)
                {
                    // This subtracts frame i-lowerRange, which falls out of the window for frame
                    // i+1. The add and the remove both happen before the next output frame is
                    // written, so the sum always matches the clipped window that frame uses.
                    imageToAdd = FENDEVOManagedInterface.GetSVImage(input, 0, i - lowerRange);
                    byte[] pixelData = imageToAdd.GetData();
                    for (int j = 0; j < pixelData.Length; j++)
                        floatingOutput[j] -= pixelData[j];
                }
            }
        }

        #region Image Stat Operators

        #region Get Image Size

        /// <summary>
        /// Retrieves an image's dimension. Useful for scaling parts of an operator
        /// based on the current image size, configuration. etc
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="width">(Output) The width of the image</param>
        /// <param name="height">(Output) The height of the image</param>
        [OperatorAttribute("A538D5C4-F97F-481B-A1FC-383AAF4B9DAF", Group = "Image Stats", Name = "Get Image Size", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageSize(
            Image input,
            [InputAttribute(DisplayName = "Width")]ref int width,
            [InputAttribute(DisplayName = "Height")]ref int height)
        {
            // A null image reports a size of 0 x 0 instead of throwing.
            width = input != null ? input.Width : 0;
            height = input != null ? input.Height : 0;
        }

        #endregion Get Image Size

        #region Get Image Span

        /// <summary>
        /// Retrieves an image's span. Useful for scaling parts of an operator
        /// based on the current image size, configuration. etc
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="span">(Output) The span of the image</param>
        [OperatorAttribute("45C56FE8-6949-439B-9266-791E7AF9F05D", Group = "Image Stats", Name = "Get Image Span", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageSpan(
            Image input,
            [InputAttribute(DisplayName = "Span")]ref int span)
        {
            // For an alias, the span and depth come from the alias source rather than from the
            // alias itself. A null image gives 0.
            span = input != null ? (input.IsAlias ? input.AliasSource.Span : input.Span) : 0;
        }

        #endregion Get Image Span

        #region Get Image Depth

        /// <summary>
        /// Retrieves an image's depth. Useful for scaling parts of an operator
        /// based on the current image size, configuration. etc
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="depth">(Output) The depth of the image</param>
        [OperatorAttribute("163FA891-5B86-4F1F-9AC0-CBACAAB371EF", Group = "Image Stats", Name = "Get Image Depth", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageDepth(
            Image input,
            [InputAttribute(DisplayName = "Depth")]ref int depth)
        {
            depth =    input != null ? (input.IsAlias ? input.AliasSource.Depth : input.Depth) : 0;
        }

        #endregion Get Image Depth

        #region Get Image Bit Depth

        /// <summary>
        /// Retrieves an image's bit depth. Useful for scaling parts of an operator
        /// based on the current image size, configuration. etc
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="depth">(Output) The bit depth of the image</param>
        [OperatorAttribute("0FB051C8-2F39-4C7D-B5ED-86AF401DDA61", Group = "Image Stats", Name = "Get Image Bit Depth", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageBitDepth(
            Image input,
            [InputAttribute(DisplayName = "Bit Depth")]ref int depth)
        {
            // GetDeviceMax is called on input before the null check on the next line is reached.
            // If the device maximum is not available, the image precision is used as the bit
            // depth.
            if (!ImagingUtility.GetDeviceMax(input, ref depth))
            {
                depth = input != null ? input.Precision : 0;
            }
        }

        #endregion Get Image Bit Depth

        #region Get Image XY Resolution

        /// <summary>
        /// Retrieves an x/y resolution in microns.  Assumes x and y resolutions are the same.
        /// Useful for scaling parts of an operator
        /// based on the current resolution
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="xyResolution">(Output) The xy resolution of the image in microns</param>
        [OperatorAttribute("AE122062-9D07-4E79-8E12-81CA590ECF2D", Group = "Image Stats", Name = "Get Image XY Resolution", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageXYResolution(
            Image input,
            [InputAttribute(DisplayName = "XY Resolution in Microns")]ref float xyResolution)
        {
            // When there is no image, the result is 1 rather than 0, so callers that scale by this
            // value still get a usable number. Only XRes is read, so a different YRes is ignored.
            xyResolution = input != null ? ConvertResToMicrons((float)input.Field.BaseRes.XRes, input.Field.BaseRes.XYUnit) : 1f;
        }

        private float ConvertResToMicrons(float resolution, DistanceUnit unitToConvertFrom)
        {
            double resolutionConversion = 1;
            switch (unitToConvertFrom)
            {
                case DistanceUnit.Micron:
                    // Each case gives a factor that multiplies the resolution value. Undefined,
                    // Mil and any other unit keep the factor of 1, so those resolutions come back
                    // unchanged.
                    resolutionConversion = 1;
                    break;

                case DistanceUnit.NanoMeter:
                    resolutionConversion = 1e-3;
                    break;

                case DistanceUnit.MilliMeter:
                    resolutionConversion = 1e3;
                    break;

                case DistanceUnit.Meter:
                    resolutionConversion = 1e6;
                    break;

                case DistanceUnit.Undefined:
                    break;

                case DistanceUnit.Mil:
                    break;

                default:
                    break;
            }

            return (float)(resolution * resolutionConversion);
        }

        #endregion Get Image XY Resolution

        #region Get Image T Resolution

        /// <summary>
        /// Retrieves an t resolution. Useful for scaling parts of an operator
        /// based on the current resolution
        /// </summary>
        /// <param name="input">The image to retrieve info about.</param>
        /// <param name="tResolution">(Output) The t resolution of the image</param>
        [OperatorAttribute("6A98E6D8-2813-42BB-AAFC-130388B0E4E7", Group = "Image Stats", Name = "Get Image T Resolution", Ignore = false)]
        [HelpAttribute("image_stats.html")]
        public void GetImageTResolution(
            Image input,
            [InputAttribute(DisplayName = "T Resolution")]ref float tResolution)
        {
            // As with the XY resolution, a null image gives 1 rather than 0.
            tResolution = input != null ? (float)input.Field.BaseRes.TRes : 1f;
        }

        #endregion Get Image T Resolution

        #endregion Image Stat Operators


        #region FOV Operators

        #region Add Image

        /// <summary>
        /// Adds a new channel or mask to an existing field
        /// </summary>
        /// <param name="input">The field to add the channel/mask to.</param>
        /// <param name="channelIndex">The channel index if using a new channel, -1 for if using a new mask</param>
        /// <param name="maskIndex">The mask Index of a new mask, -1 if using a new channel</param>
        [OperatorAttribute("{C9EC749D-7E17-4FFC-AFAC-44754B533F14}", IterateDims = "", Name = "Add Image", Group="Fov", SupportOnly = true)]
        public void AddImage([InputAttribute(DisplayName = "Field")] Field input, 
            [InputAttribute(DisplayName = "Channel Index", MinValueEquation="0-1", MaxValueEquation="20")] int channelIndex,
            [InputAttribute(DisplayName = "Mask Index", MinValueEquation = "0-1", MaxValueEquation="20")] int maskIndex)
        {
            // A channelIndex of 0 or less adds no channel. The masks are then added to channel
            // channelIndex. The loop pads the field with default channels until the requested
            // index exists, so asking for index 3 on a field with 1 channel adds 3 channels.
            if (channelIndex > 0)
            {
                while (input.Channels.Count <= channelIndex)
                    input.AddChannel(input.CreateDefaultChannel());
            }
            if (maskIndex >= 0)
            {
                // Default masks are appended until the index exists. If maskIndex is already
                // within range, nothing is added.
                while (input.GetMasks(channelIndex).Length <= maskIndex)
                    input.AddMask(input.CreateDefaultMask(channelIndex), channelIndex);
            }
        }

        #endregion Add Image

        #region Insert Image

        /// <summary>
        /// Inserts a new channel or mask to an existing field
        /// </summary>
        /// <param name="input">The field to insert the new channel/mask in.</param>
        /// <param name="channelIndex">The channel index if using a new channel, -1 for if using a new mask</param>
        /// <param name="maskIndex">The mask Index of a new mask, -1 if using a new channel</param>
        [OperatorAttribute("{BB0650D7-4D41-45B1-8085-C0F3068A96F7}", IterateDims = "", Name = "Insert Image", Group = "Fov", SupportOnly = true)]
        public void Insert([InputAttribute(DisplayName = "Field")] Field input, 
            [InputAttribute(DisplayName = "Channel Index", MinValueEquation="0-1", MaxValueEquation="20")] int channelIndex,
            [InputAttribute(DisplayName = "Mask Index", MinValueEquation = "0-1", MaxValueEquation="20")] int maskIndex)
        {
            if (channelIndex > 0)
            {
                // The loop pads with < instead of <=, so that InsertChannel below has a valid
                // position at channelIndex. This condition stops one item short of the Add loop,
                // which leaves room for the insert.
                while (input.Channels.Count < channelIndex)
                    input.AddChannel(input.CreateDefaultChannel());
            }
            if (maskIndex >= 0)
            {
                while (input.GetMasks(channelIndex).Length < maskIndex)
                    input.AddMask(input.CreateDefaultMask(channelIndex), channelIndex);
                // The padding above lets maskIndex equal the count, which makes the insert an
                // append. A negative maskIndex makes this a channel insert, even when channelIndex
                // is 0 or negative.
                input.InsertMask(input.CreateDefaultMask(channelIndex), channelIndex, maskIndex);
            }
            else
                input.InsertChannel(input.CreateDefaultChannel(), channelIndex, "");
        }

        #endregion Insert Image

        #region Delete Image

        /// <summary>
        /// Deletes a mask or a channel from the input field as specified by the image
        /// </summary>
        /// <param name="input">The field contain the channel/mask</param>
        /// <param name="deleteImage">The channel or mask to delete</param>
        [OperatorAttribute("{8C29A5F3-CE67-4BE7-9207-CA6C4566D5B1}", IterateDims = "", Name = "Delete Image", Group = "Fov", SupportOnly = true)]
        public void Delete([InputAttribute(DisplayName = "Field")] Field input, [InputAttribute(DisplayName = "Delete Image", 
            AliasRestriction = AliasRestriction.Exclude)] Image deleteImage)
        {
            int channelIndex = -1, maskIndex = -1;
            // A maskIndex of 0 or more means the image is a mask of channelIndex. Otherwise the
            // image is treated as a channel, and that whole channel is removed.
            input.LookupChannelMaskIndices(deleteImage, out channelIndex, out maskIndex);
            if (maskIndex >= 0)
                input.RemoveMask(channelIndex, maskIndex);
            else
                input.RemoveChannel(channelIndex);
        }

        #endregion Delete Image

        #region Rename Image

        /// <summary>
        /// Rename a mask or a channel from the input field as specified by the image
        /// </summary>
        /// <param name="input">The field contain the channel/mask</param>
        /// <param name="image">The channel or mask to rename</param>
        /// <param name="imageName">The new name of the specified image</param>
        [OperatorAttribute("{9681AC49-95D5-45B6-867B-2B16AB5E36C2}", IterateDims = "", Name = "Rename Image", Group = "Fov", SupportOnly = true)]
        public void Rename([InputAttribute(DisplayName = "Field")] Field input, [InputAttribute(DisplayName = "Image",
            AliasRestriction = AliasRestriction.Exclude)] Image image, [InputAttribute(DisplayName = "Name")] string imageName)
        {
            int channelIndex = -1, maskIndex = -1;
            input.LookupChannelMaskIndices(image, out channelIndex, out maskIndex);
            Image fovImage;
            // The image is looked up again on the field, so the rename goes to the field's own
            // channel or mask. Surrounding whitespace is trimmed from the new name.
            if (maskIndex >= 0)
                fovImage = input.GetMask(channelIndex, maskIndex);
            else
                fovImage = input.GetChannel(channelIndex);
            if (fovImage != null)
                fovImage.Name = imageName.Trim();
        }

        #endregion Rename Image

        #region Change Image Color

        /// <summary>
        /// Changes the color of an image displayed in the GUI
        /// </summary>
        /// <param name="input">The field the channel/mask is retrieved from</param>
        /// <param name="image">The channel or mask to change color </param>
        /// <param name="red">The color channel specifying how much red is used in the mixing</param>
        /// <param name="green">The color channel specifying how much green is used in the mixing</param>
        /// <param name="blue">The color channel specifying how much blue is used in the mixing</param>
        [OperatorAttribute("{21776BBC-3934-4603-950C-6343B1A05E48}", IterateDims = "", Name = "Change Image Color", Group = "Fov", SupportOnly = true)]
        public void ChangeImageColor([InputAttribute(DisplayName = "Field")] Field input, [InputAttribute(DisplayName = "Image",
            AliasRestriction = AliasRestriction.Exclude)] Image image, 
            [InputAttribute(DisplayName = "Red", MinValueEquation = "0", MaxValueEquation = "255")] int red,
            [InputAttribute(DisplayName = "Green", MinValueEquation = "0", MaxValueEquation = "255")] int green,
            [InputAttribute(DisplayName = "Blue", MinValueEquation = "0", MaxValueEquation = "255")] int blue)
        {
            OverlayImageDrawingSettings displaySettings = image.DisplaySettings;
            // The LUT tag is cleared even if there are no display settings, so that a fixed colour
            // replaces colouring by intensity. The settings are assigned back so that the image
            // sees the change.
            image.Tags["ColorByLUT"] = null;
            if (displaySettings != null)
            {
                // Color.FromArgb throws when a component is outside 0 to 255.
                displaySettings.Color = Color.FromArgb(red, green, blue);
                image.DisplaySettings = displaySettings;
            }
        }

        /// <summary>
        /// Set the specified image to color by its intensity channel in the GUI
        /// </summary>
        /// <param name="input">The field the channel/mask is retrieved from</param>
        /// <param name="image">The channel or mask to change color </param>
        [OperatorAttribute("{0123BFAD-58A0-476B-AE13-D24868820AA3}", IterateDims = "", Name = "Color Image by LUT", Group = "Fov", SupportOnly = true)]
        public void ChangeImageColorByLUT([InputAttribute(DisplayName = "Field")] Field input, [InputAttribute(DisplayName = "Image",
            AliasRestriction = AliasRestriction.Exclude)] Image image)
        {
            // This tag is the same one that ChangeImageColor clears, so the last of the two
            // operators to run decides how the image is coloured.
            image.Tags["ColorByLUT"] = true;
        }

        #endregion Change Image Color

        #region Change Image Opacity

        /// <summary>
        /// Changes the opacity of an image displayed in the GUI. Does not change the pixel data, only the final rendered result.
        /// </summary>
        /// <param name="input">The field the channel/mask is retrieved from</param>
        /// <param name="image">The channel or mask to change the opacity of</param>
        /// <param name="opacity">The opacity with which to display the image (0-1)</param>
        [OperatorAttribute("{616C2EB8-0D07-4B49-BB56-B0B7B414CCC8}", IterateDims = "", Name = "Change Image Opacity", Group = "Fov", SupportOnly = true)]
        public void ChangeImageOpacity([InputAttribute(DisplayName = "Field")] Field input, [InputAttribute(DisplayName = "Image",
            AliasRestriction = AliasRestriction.Exclude)] Image image, 
            [InputAttribute(DisplayName = "Opacity", MinValueEquation = "0", MaxValueEquation = "1")] float opacity)
        {
         
            OverlayImageDrawingSettings displaySettings = image.DisplaySettings;
            if (displaySettings != null)
            {
                // The settings object is assigned back to DisplaySettings so the image picks up
                // the new opacity. When there are no settings, nothing happens.
                displaySettings.Opacity = opacity;
                image.DisplaySettings = displaySettings;
            }
        }

        #endregion Change Image Opacity


        #region Channel/Mask Display Settings

        /// <summary>
        /// Sets a channel to the active channel
        /// </summary>
        /// <param name="input">The field with the channel(s)</param>
        /// <param name="channelIndex">The index of the channel to make the active channel</param>
        [OperatorAttribute("{D25A4D44-CFAA-422E-A157-753120C899DB}", IterateDims = "", Name = "Set Active Channel", Group = "DisplaySettings", SupportOnly = true)]
        public void SetActiveChannel([InputAttribute(DisplayName = "Field")] Field input, 
            [InputAttribute(DisplayName = "Channel Index", MinValueEquation="0-1", MaxValueEquation="20")] int channelIndex)
        {
        }

        /// <summary>
        /// Includes a specified channel in the RGB image or removes it from the RGB image
        /// </summary>
        /// <param name="input">The field with the channel(s)</param>
        /// <param name="channelIndex">The index of the channel to make the active channel</param>
        [OperatorAttribute("{766EF726-C828-46BC-93BF-28ED9EF6952D}", IterateDims = "", Name = "Include Channel in RGB", Group = "DisplaySettings", SupportOnly = true)]
        public void IncludeChannelRGB([InputAttribute(DisplayName = "Field")] Field input, 
            [InputAttribute(DisplayName = "Channel Index", MinValueEquation="0-1", MaxValueEquation="20")] int channelIndex)
        {
        }
        #endregion Channel/Mask Display Settings

        #endregion FOV Operators
    }

}

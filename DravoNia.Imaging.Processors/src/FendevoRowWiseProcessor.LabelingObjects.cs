using System;
using DravoNia.Modeling;
using Documentation = DravoNia.Modeling.Documentation;
using FENDEVO;
using System.ComponentModel;

namespace DravoNia.Imaging.Processors
{
    public partial class FendevoRowWiseProcessor : OperatorBound
    {
        /// <summary>
        /// Labels mask objects and filters them by count, area, and intensity statistics taken from
        /// intensityImg. A limit of -1 disables that limit.
        /// </summary>
        public void CCLabel(int connectType, Image mask, Image intensityImg, ref Image output, int maxObjects, int minSize, int maxSize, float minMean, float maxMean, float minStdev, float maxStdev, int minPixelSum, int maxPixelSum, bool limitLabelObjects, OutputImageDepth outputDepth)
        {
            // Only the plane at depth 0, span 0 of each image is wrapped, so multi-plane inputs
            // are labeled on their first plane only.
            SVRowWiseImage maskImg = FENDEVOManagedInterface.GetSVRowWiseImage(mask, 0, 0);
            SVRowWiseImage intensImg = FENDEVOManagedInterface.GetSVRowWiseImage(intensityImg, 0, 0);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The chosen OutputImageDepth is passed as its integer value. The enum values must
            // therefore match the depth codes the processor expects.
            ip.CCLabel(connectType, maskImg, intensImg, outImg, (int)outputDepth, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev, minPixelSum, maxPixelSum, limitLabelObjects);
        }

        /// <summary>
        /// Labels a mask by shape. Compactness is the minor-to-major axis ratio, so getMoment and
        /// getBestFitEllipseFeatures must be true for the compactness limits to have anything to
        /// test. Objects touching the border are always retained by this overload.
        /// </summary>
        public void CCLabel(int connectType, Image input, ref Image output,
            bool getMoment, bool getBestFitEllipseFeatures, int maxObjects, int minSize, int maxSize,
            float minCompactness, float maxCompactness, bool limitLabelObjects, bool autoSetOutputDepth)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);

            // The result object is only needed for the call and is disposed as soon as the call
            // returns. Moments or ellipse features computed into it are not kept after this
            // method.
            using (SVConnComponentsResult connComponentsResult = new SVConnComponentsResult())
            {
                ip.CCLabel(connectType, inputImg, outputImg, connComponentsResult,
                    autoSetOutputDepth ? -1 : output.Precision, getMoment, getBestFitEllipseFeatures, maxObjects, minSize, maxSize,
                    minCompactness, maxCompactness, limitLabelObjects, BoundaryObjectsTreatmentType.RETAIN);
            }
        }

        public void CCLabel(int connectType, Image mask, Image background, ref Image output, int maxObjects, int minSize, int maxSize, float minMean, float maxMean, float minStdev, float maxStdev, int minPixelSum, int maxPixelSum, bool limitLabelObjects, bool autoSetOutputDepth)
        {
            SVRowWiseImage maskImg = FENDEVOManagedInterface.GetSVRowWiseImage(mask, 0, 0);
            SVRowWiseImage bkgImg = FENDEVOManagedInterface.GetSVRowWiseImage(background, 0, 0);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // Uses the same depth rule as the mask-only overload: -1 means automatic, otherwise
            // the output's precision. The background image supplies the values that the mean,
            // stdev and pixel-sum limits are tested against.
            ip.CCLabel(connectType, maskImg, bkgImg, outImg, autoSetOutputDepth ? -1 : output.Precision, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev, minPixelSum, maxPixelSum, limitLabelObjects);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <param name="autoSetOutputDepth"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Documentation.Help("labelingoperations.html")]
        [Operator("a91acd5e-43b1-11db-aa09-001111211d25",
            Name = "Labeling (4-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
        public void Labeling4(Image input,
            ref Image labeling,
            bool autoSetOutputDepth)
        {
            // With moments and ellipse features off, the 0.0f compactness values cannot filter
            // anything. The -1 values remove the count and size limits.
            CCLabel(4, input, ref labeling, false, false, -1, -1, -1, 0.0f, 0.0f, false, autoSetOutputDepth);
        }

        /// <summary>
        /// This method labels each object in the mask and assigns a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <param name="maxObjects"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <param name="autoSetOutputDepth"></param>
        /// <param name="minCompactness"></param>
        /// <param name="maxCompactness"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Operator("a970b591-43b1-11db-bb18-001111211d25",
            Name = "Labeling (4-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
        [Documentation.Help("labelingoperations.html")]
        public void Labeling4(Image input,
            ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(DisplayName="Min Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1, 
                Annotation="The minimum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float minCompactness,
            [Input(DisplayName="Max Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The maximum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float maxCompactness,                                 
            bool autoSetOutputDepth)
        {
            // Moments and ellipse features are switched on so the compactness limits can be
            // applied. limitLabelObjects is always false from these operators.
            CCLabel(4, input, ref labeling, true, true, maxObjects, minSize, maxSize, minCompactness, maxCompactness, false, autoSetOutputDepth);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("519F81E0-70CC-41c8-87AC-CDACE2C72F74",
            Name = "Labeling (4-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
        public void Labeling4(Image mask, Image background,
            ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float minMean,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float maxMean,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float minStdev,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float maxStdev,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int minPixelSum,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int maxPixelSum,
            bool autoSetOutputDepth)
        {
            // Every limit from the operator inputs is forwarded unchanged. Their -1 defaults mean
            // no limit, and the upper bound of 2147483646 keeps the pixel-sum limits within int
            // range.
            CCLabel(4, mask, background, ref labeling, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev,
                minPixelSum, maxPixelSum, false, autoSetOutputDepth);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <param name="autoSetOutputDepth"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Documentation.Help("labelingoperations.html")]
        [Operator("a9f17e4f-43b1-11db-a928-001111211d25",
            Name = "Labeling (8-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
        public void Labeling8(Image input,
            ref Image labeling,
            bool autoSetOutputDepth)
        {
            // Same as the 4-connected plain labeling, but diagonal neighbours join objects.
            CCLabel(8, input, ref labeling, false, false, -1, -1, -1, 0.0f, 0.0f, false, autoSetOutputDepth);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("aa473f70-43b1-11db-a538-001111211d25",
            Name = "Labeling (8-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
         public void Labeling8(Image input,
            ref Image labeling,
            [Input(MinValue =-1, MaxValue=1000000, DefaultValue = -1)]    int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)]    int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)]  int maxSize,
            [Input(DisplayName = "Min Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The minimum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )] 
                float minCompactness,
            [Input(DisplayName = "Max Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The maximum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )] 
                float maxCompactness,
           bool autoSetOutputDepth)
         {
             // Same as the 4-connected shape-filtered labeling, but with 8-connectivity.
             CCLabel(8, input, ref labeling, true, true, maxObjects, minSize, maxSize, minCompactness, maxCompactness, false, autoSetOutputDepth);
         }

        [Documentation.Help("labelingoperations.html")]
        [Operator("F9FE7440-D937-4d8c-92C1-98E9CE772EC7",
            Name = "Labeling (8-Connected)",
            Group = "Labeling",
            Ignore = true
        )]
        public void Labeling8(Image mask, Image background,
            ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float minMean,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float maxMean,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float minStdev,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float maxStdev,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int minPixelSum,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int maxPixelSum,
            bool autoSetOutputDepth)
        {
            // Same as the 4-connected intensity-filtered labeling, but with 8-connectivity.
            CCLabel(8, mask, background, ref labeling, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev, 
                minPixelSum, maxPixelSum, false, autoSetOutputDepth);
        }

        [Operator("9BEEC6FE-8EA8-4DF8-A229-9D274403B87F", Name = "Scale", Group = "Image", Ignore = false)]
        [Documentation.Help("downsamplingandrestore.html")]
        public void Scale(Image input,
            [Input(MinValue = 0.0d, MaxValue = 10.0d, DefaultValue = 1.0d)] float xScale,
            [Input(MinValue = 0.0d, MaxValue = 10.0d, DefaultValue = 1.0d)] float yScale,
            ref Image output)
        {
            // Uses nearest-neighbour interpolation, which keeps label and mask values unmixed.
            Scale(input, xScale, yScale, InterpolationType.Nearest, ref output);
        }

        [Documentation.Help("downsamplingandrestore.html")]
        [Operator("945DB9BE-2888-4AF0-8323-736A610D7EB5", Name = "Scale", Group = "Image", Ignore = false)]
        public void Scale(Image input, ref Image output)
        {
            // The scale factors come from the sizes the output already has, so the output must be
            // sized before this call. For example, a 512-wide input and a 256-wide output give
            // xScale 0.5. A zero input width or height makes the division give infinity or NaN.
            var xScale = (float)output.Size.Width / (float)input.Size.Width;
            var yScale = (float)output.Size.Height / (float)input.Size.Height;
            // Routes through the fixed-factor overload, which applies its own null and
            // same-instance checks.
            Scale(input, xScale, yScale, ref output);
        }

        [Operator("A91F47C6-A38B-4173-BA8F-59C8FCFBE451", Name = "Scale", Group = "Image", Ignore = false, SupportOnly = true)]
        [Documentation.Help("downsamplingandrestore.html")]
        public void Scale(Image input,
            [Input(MinValue = 0.0d, MaxValue = 10.0d, DefaultValue = 1.0d)] float xScale,
            [Input(MinValue = 0.0d, MaxValue = 10.0d, DefaultValue = 1.0d)] float yScale,
            [Input(DefaultValue = 0.0d)] InterpolationType interpolation, ref Image output)
        {
            // Returns without touching the output when either image is null or both are the same
            // instance. Scaling in place would read planes that are already being overwritten.
            if (ReferenceEquals(input, null) || ReferenceEquals(output, null) || ReferenceEquals(input, output)) return;

            // The original-image info is cleared before the planes are rewritten and saved again
            // from the input's frame set afterwards. The output then describes the input it was
            // scaled from, not whatever it held before.
            output.ClearRSOrigImgInfo();

            int depth = input.Depth;
            int span = input.Span;

            // Every depth and span plane is scaled separately with the same factors. The operators
            // that use GetSVRowWiseImage(…, 0, 0) wrap only the first plane.
            for (int d = 0; d < depth; d++)
            {
                for (int s = 0; s < span; s++)
                {
                    SVImage svInput = FENDEVOManagedInterface.GetSVImage(input, d, s);
                    SVImage svOutput = FENDEVOManagedInterface.GetSVImage(output, d, s);
                    SVRowWiseImageProcessor.Default.Scale(svInput, xScale, yScale, interpolation, svOutput);
                }
            }

            output.SaveRSOrigImgInfo(input.FrameSet);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <param name="outputDepth"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Operator("8DBED2DD-0408-44CB-96BA-C2D81E99D696",
            Name = "Labeling (4-Connected)", SubName = "Simple",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void Labeling4(Image input,
            ref Image labeling, [Input(Name="Output Depth")] OutputImageDepth outputDepth)
        {
            // The depth comes from the operator's OutputImageDepth choice instead of the auto
            // flag. Border objects are retained.
            CCLabel(4, input, ref labeling, false, false, -1, -1, -1, 0.0f, 0.0f, false, 
                outputDepth, BoundaryObjectsTreatmentType.RETAIN);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("3E18979C-9544-4A4F-AB11-B6A6805664F4",
            Name = "Labeling (4-Connected)",
            SubName = "Morphological filter", Group = "Labeling",
            Ignore = false
        )]
        public void Labeling4(
            [Input(Annotation="Input mask image with objects to label.")]Image input,
            [Input(IgnoreDepth = true, Annotation="Output image with labeled objects.")]ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1, 
                Annotation = @"The maximum number of objects to label, or -1 for no limit.")]   
            int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1,
                Annotation = @"The minimum area of objects to get included in the labeled mask, or -1 for no limit.")]                                   
            int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1,
                Annotation = @"The maximum area of objects to get included in the labeled mask, or -1 for no limit.")]                                   
            int maxSize,                                                 
            [Input(DisplayName="Min Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1, 
                Annotation="The minimum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float minCompactness,
            [Input(DisplayName="Max Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The maximum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float maxCompactness,                                                                                            
            [Input(DefaultValue=0, DisplayName = "Border object treatment", 
                Annotation= "The type of treatment to apply to objects that touch the image borders")]           
                BoundaryObjectsTreatmentType borderObjTreatment,
            [Input(Name="Output Depth", Annotation="The depth of the labeled mask.")] 
                OutputImageDepth outputDepth
        )
        {
            // The border-object treatment is chosen by the user here, unlike the older overloads,
            // which always retain border objects.
            CCLabel(4, input, ref labeling, true, true, maxObjects, minSize, maxSize, 
                minCompactness, maxCompactness, false, outputDepth, 
                borderObjTreatment);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("C055E789-A1FA-41F0-8485-DA1A9A295E68",
            Name = "Labeling (4-Connected)", SubName = "Advanced filter",
            Group = "Labeling",
            Ignore = false
        )]
        public void Labeling4(
            [Input(IgnoreDepth = true)]Image mask, 
            [Input(IgnoreDepth = true)]Image background,
            [Input(IgnoreDepth = true, Annotation="Output image with labeled objects")]ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float minMean,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float maxMean,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float minStdev,
            [Input(MinValue = -1, MaxValue = 0, Description = "#MaxValue=+0:M", DefaultValue = -1)] float maxStdev,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int minPixelSum,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int maxPixelSum,
            [Input(Name="Output Depth")] OutputImageDepth outputDepth)
        {
            // The intensity-filtered labeling with an explicit output depth. The mask, background
            // and output all ignore depth in the operator inputs.
            CCLabel(4, mask, background, ref labeling, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev,
                minPixelSum, maxPixelSum, false, outputDepth);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Operator("2AFDCDA3-43A5-483D-ABD7-1BA2EB6EBA99",
            Name = "Labeling (8-Connected)", SubName = "Simple",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void Labeling8(Image input,
            [Input(IgnoreDepth = true, Annotation = "Output image with labeled objects")]ref Image labeling, [Input(Name="Output Depth")] OutputImageDepth outputDepth)
        {
            // Plain 8-connected labeling with an explicit output depth. Border objects are
            // retained.
            CCLabel(8, input, ref labeling, false, false, -1, -1, -1, 0.0f, 0.0f, false, 
                outputDepth, BoundaryObjectsTreatmentType.RETAIN);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. The type of connection can be either
        /// 4 or 8-connected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="labeling"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator
        /// </remarks>
        [Documentation.Help("labelingoperations.html")]
        [Operator("5F73D3A3-0927-43C7-8AF9-E1D137EF4169",
            Name = "Labeling (8-Connected)",
            SubName = "Morphological filter",
            Group = "Labeling",
            Ignore = false
        )]
        public void Labeling8(Image input,
            [Input(IgnoreDepth = true, Annotation = "Output image with labeled objects")]ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(DisplayName="Min Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The minimum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float minCompactness,
            [Input(DisplayName="Max Minor-to-Major Axis Ratio",
                MinValue=-1, MaxValue=1, DefaultValue=-1,
                Annotation="The maximum minor-to-major axis ratio of objects to get included in the labeld mask, or -1 for no limit."
            )]                                 
                float maxCompactness,                                                                                         
            [Input(DefaultValue=0, DisplayName = "Border object treatment", 
                Annotation= "The type of treatment to apply to objects that touch the image borders")]           
                BoundaryObjectsTreatmentType borderObjTreatment,
            [Input(Name="Output Depth")] OutputImageDepth outputDepth)
        {
            // The 8-connected shape filter with a user-chosen border treatment and output depth.
            CCLabel(8, input, ref labeling, true, true, maxObjects, minSize, maxSize, 
                minCompactness,
                maxCompactness, 
                false, outputDepth, borderObjTreatment);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("7EF2F789-3903-4706-90E1-B21C2BB109CD",
            Name = "Labeling (8-Connected)", SubName = "Advanced filter",
            Group = "Labeling",
            Ignore = false
        )]
        public void Labeling8(
            [Input(IgnoreDepth = true)]Image mask,
            [Input(IgnoreDepth = true)]Image background,
            [Input(IgnoreDepth = true, Annotation="Output image with labeled objects")]ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxSize,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float minMean,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float maxMean,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float minStdev,
            [Input(MinValue = -1, MaxValue = 0, DefaultValue = -1, Description = "#MaxValue=+0:M")] float maxStdev,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int minPixelSum,
            [Input(MinValue = -1, MaxValue = 2147483646, DefaultValue = -1)] int maxPixelSum,
            [Input(Name="Output Depth")] OutputImageDepth outputDepth)
        {
            // The 8-connected intensity filter with an explicit output depth.
            CCLabel(8, mask, background, ref labeling, maxObjects, minSize, maxSize, minMean, maxMean, minStdev, maxStdev,
                    minPixelSum, maxPixelSum, false, outputDepth);
        }

        /// <summary>
        /// This method labels each object in the mask and assign a distinct label to the
        /// background. The labeled mask is used in subsequent field and object analysis. Label
        /// '0' is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label. Objects in the mask are name labeled
        /// with the same label. Objects that are not connected are named differently.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="connectType"></param>
        /// <param name="output"></param>
        /// <param name="pixelVal"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator
        /// </remarks>
        [Operator("6E1901B7-7D41-4a75-AD2B-3D18603362C4", Name = "Create Object Centroid Mask",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void ObjectsToPoints(Image input, ConnectType connectType, ref Image output,
            [Input(MaxValue=0, Description="#MaxValue=+0:I", DefaultValue=-1)]int pixelVal)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The connect type is passed as its integer value. The default pixelVal of -1 is
            // forwarded unchanged to the processor.
            ip.CreateObjectCentroidMask(inputImg, (int)connectType, outputImg, pixelVal);
        }

        [Operator("A4C6ECDE-E6E0-4158-931D-8B99A0C2195B", Name = "Create Field Centroid Mask",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void FieldToPoint(Image input, ConnectType connectType, ref Image output,
            [Input(MaxValue = 0, Description="#MaxValue=+0:I", DefaultValue=-1)]int pixelVal)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The field counterpart of ObjectsToPoints. It takes the same arguments, and the
            // processor marks a centroid for the field instead of one per object.
            ip.CreateFieldCentroidMask(inputImg, (int)connectType, outputImg, pixelVal);
        }

        /// <summary>
        /// This method assigns to a set of connected objects the label of the associated
        /// field. The labeled mask is used in subsequent field and object analysis. Label '0'
        /// is reserved for the background mask and objects are numbered from low to high
        /// where fields have the highest associated label.
        /// </summary>
        /// <param name="referenceMask"></param>
        /// <param name="objectMask"></param>
        /// <param name="useZoi"></param>
        /// <param name="output"></param>
        /// <remarks>
        ///  A more informative description is in the help file for this operator.
        /// </remarks>
        [Documentation.Help("labelingoperations.html")]
        [Operator("779BCB28-CF9B-488f-87A5-658D2BB5F223", Name = "Group Objects",
            Group = "Labeling",
            Ignore = false
        )]
        public void GroupObjects(Image referenceMask, Image objectMask, bool useZoi, ref Image output)
        {
            SVRowWiseImage refImg = FENDEVOManagedInterface.GetSVRowWiseImage(referenceMask, 0, 0);
            SVRowWiseImage objImg = FENDEVOManagedInterface.GetSVRowWiseImage(objectMask, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // useZoi is passed straight to the processor, which decides whether objects are
            // assigned to fields through their zones of influence.
            ip.GroupObjects(refImg, objImg, useZoi, outputImg);
        }

        /// <summary>
        /// This method removes from image 2 any objects overlapped by objects in image 1.
        /// </summary>
        /// <param name="image1"></param>
        /// <param name="image2"></param>
        /// <param name="output"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator
        /// </remarks> 
        [Operator("750CF6D2-A5EE-4A3C-B18D-D03E5725484D", Name = "Remove Overlapped Objects",
            Group = "Labeling",
            Category = "CellQuantStandardOp",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void RemoveOverlappedObjects(Image image1, Image image2, ref Image output)
        {
            // Defaults to 8-connectivity, so diagonally touching pixels count as one object when
            // overlap is tested.
            RemoveOverlappedObjects(image1, image2, ConnectType.Connected8, ref output);
        }

        [Documentation.Help("labelingoperations.html")]
        [Operator("9A2BEE8C-D542-4db5-9BB6-6492E56EF65A", Name = "Remove Overlapped Objects",
            Group = "Labeling",
            Ignore = false
        )]
        public void RemoveOverlappedObjects(Image image1, Image image2, ConnectType connectType, ref Image output)
        {
            SVRowWiseImage img1 = FENDEVOManagedInterface.GetSVRowWiseImage(image1, 0, 0);
            SVRowWiseImage img2 = FENDEVOManagedInterface.GetSVRowWiseImage(image2, 0, 0);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // image1 supplies the overlapping objects, and objects are removed from image2, so the
            // argument order matters.
            ip.RemoveOverlappedObjects(img1, img2, (int)connectType, outImg);
        }

        /// <summary>
        /// This method removes from image 2 any objects NOT overlapped by objects in image 1.
        /// </summary>
        /// <param name="image1"></param>
        /// <param name="image2"></param>
        /// <param name="output"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator
        /// </remarks> 
        [Operator("19187AE3-1480-4505-9551-115C614ED4D7", Name = "Remove Non-Overlapped Objects",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void RemoveNonOverlappedObj(Image image1, Image image2, ref Image output)
        {
            // Defaults to 8-connectivity, like RemoveOverlappedObjects.
            RemoveNonOverlappedObj(image1, image2, ConnectType.Connected8, ref output);
        }

        [Operator("8E12003E-114A-4137-B49C-473AA52562BE", Name = "Remove Non-Overlapped Objects",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void RemoveNonOverlappedObj(Image image1, Image image2, ConnectType connectType, ref Image output)
        {
            SVRowWiseImage img1 = FENDEVOManagedInterface.GetSVRowWiseImage(image1, 0, 0);
            SVRowWiseImage img2 = FENDEVOManagedInterface.GetSVRowWiseImage(image2, 0, 0);
            SVRowWiseImage outImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // This keeps only the image2 objects that image1 overlaps, the inverse of
            // RemoveOverlappedObjects. The argument order matters in the same way.
            ip.RemoveNonOverlappedObj(img1, img2, (int)connectType, outImg);
        }

        /// <summary>
        /// Remove small/large objects from the input image.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <param name="connectType"></param>
        /// <param name="output"></param>
        /// <remarks>
        ///  A more informative description is in the help file for this operator.
        /// </remarks>
        [Documentation.Help("postprocessingoperations.html")]
        [Operator("5D1EF379-FCA5-46B6-9142-B2D2091AC4CE", Name = "Remove Objects by Size",
            Group = "Labeling",
            Ignore = true
        )]
        public void RemoveObjectsBySize(Image input, int minSize, int maxSize, FENDEVO.ConnectType connectType, ref Image output)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);

            using (SVConnComponentsResult connComponentsResult = new SVConnComponentsResult())
            {
                // The depth argument is the fixed value 0x10 (16), not the output's precision and
                // not -1 for automatic depth. Only the size limits filter objects here. The other
                // limits are -1, which means no limit.
                ip.CCLabel((int)connectType, inputImg, outputImg, connComponentsResult,
                    0x10, false, false, -1, minSize, maxSize,
                    -1, -1, false, BoundaryObjectsTreatmentType.RETAIN);
            }
        }

        /// <summary>
        /// Propagates the labels of the input image into their 8-connected zones of influence in
        /// the output image.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="bounded"></param>
        /// <remarks>
        /// A more informative description is in the help file for this operator.
        /// </remarks>
        [Operator("474EDDA0-27E9-46cf-B230-D3B86D0D68DA", Name = "Propagate ZOI Labels",
            Group = "Labeling",
            Ignore = false
        )]
        [Documentation.Help("labelingoperations.html")]
        public void PropagateZoi8Labels(Image input, ref Image output, bool bounded)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.PropagateZoi8Labels(inputImg, outputImg, bounded);
        }

        /// <summary>
        /// This method compute the zone of influence (ZOI) for the input image and stores
        /// the resultant ZOI in the output image. The ZOI is computed using 4-connectivity.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="bounded"></param>
        [Documentation.Help("zoioperations.html")]
        [Operator("aac80830-43b1-11db-b832-001111211d25", 
            Name = "Compute ZOI (4-Connected)",
            Group = "ZOI",
            Ignore = true
        )]
        public void ComputeZoi4(Image input, [Input(IgnoreDepth = true)]ref Image output, bool bounded)
        {
            SVRowWiseImage inputImg = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outputImg = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // bounded is forwarded to the processor as given. Only the first plane of each image
            // is used.
            ip.ComputeZoi4(inputImg, outputImg, bounded);
        }

    }
}

/*
 * Collects 3D image operators that share one shape: each converts an Image (and, for some, its
 * output) into a FENDEVO row-wise or stack buffer at time index 0, hands the buffers to an FENDEVO
 * or AlgInterface_m routine, and converts the result buffer back into the output Image. The Z
 * projections, HSEDF projection and plane extraction collapse Z, so they also set IsFixedZ on the
 * output and on its alias source. A few operators check their inputs first: HSEDF throws on images
 * above 8 bits, and ComputeZoi3D8 and DistanceXform3D8 warn and return unless both images are
 * 8-bit. Watershed, anisotropic diffusion and adaptive threshold copy their result back only when
 * the wrapper reports success. Labeling3D, both Equals3D overloads, ComputeZoi3D8 and
 * DistanceXform3D8 all go through one static SVImageProcessor held by the type.
 */
using System;
using System.Runtime.CompilerServices;
using XmlUtil = DravoNia.Utility.XmlUtil;
using DocumentCategoryAttribute = DravoNia.Modeling.Documentation.DocumentCategoryAttribute;
using HelpAttribute = DravoNia.Modeling.Documentation.HelpAttribute;
using LogMessenger = DravoNia.Utility.LogMessenger;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;

namespace DravoNia.Imaging.Processors
{
    /// <summary>
    /// Operator host for the 3D group; each public method tagged with Operator is one operator,
    /// identified by the GUID string in its attribute, and its Input attributes give parameter
    /// names, ranges and defaults.
    /// </summary>
    public class Sv3D : OperatorBound
    {
        private const string HelpLocationLabelingOps = "labelingoperations.html";
        /// <summary>
        /// Help page shared by the HSEDFProjection and Labeling3D operators through their Help
        /// attributes.
        /// </summary>
        private const string HelpLocation3dOps = "3d-operations.html";

        /// <summary>
        /// Every Operator attribute in this class uses this constant as its Group, so changing the
        /// value moves all of them together.
        /// </summary>
        [DocumentCategory("3D Operations Group", Categories = "Operator Group", Summary = "Operations designed for 3D imaging.")]
        [OpGroup(Name = "3D", Description = "3D Image Operations")]
        public const string ThreeDGroup = "3D";

        /// <summary>
        /// Logger used only by ComputeZoi3D8 and DistanceXform3D8 to show a warning dialog when
        /// their 8-bit precondition fails.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("Fendevo3D");

        /// <summary>
        /// Single instance built when the type initializes and exposed through Instance.
        /// </summary>
        private static Sv3D instance = new Sv3D();
        public static Sv3D Instance { get { return instance; } }
        /// <summary>
        /// Static, so one SVImageProcessor serves every call from every Sv3D instance; Labeling3D,
        /// both Equals3D overloads, ComputeZoi3D8 and DistanceXform3D8 all run on it.
        /// </summary>
        protected static FENDEVO.SVImageProcessor ip = new FENDEVO.SVImageProcessor();

        /// <summary>
        /// Maximum Z projection for one chosen time point t; it carries no Operator attribute and,
        /// unlike the operator overload, does not mark the output with IsFixedZ.
        /// </summary>
        public void ProjectionMax(Image input, ref Image output, int t)
        {
            // The whole Z stack of input at time t is the source of the projection.
            FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(input, t);
            // Plane 0 of output at the same time t is the destination, so the result always lands
            // in the first Z plane.
            FENDEVO.SVRowWiseImage projectionMax = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, 0, t);

            FENDEVO.SV3DProjection.Projection(vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MAX, projectionMax);

            // The projection fills projectionMax; this call carries that result into output's Z
            // plane 0 at time t.
            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(projectionMax, output, 0, t);
        }

        /// <summary>
        /// Operator form of the maximum projection; it always reads and writes time index 0 and
        /// marks the output as Z-fixed before projecting.
        /// </summary>
        [Operator("4FB4684B-5EBE-455A-AD65-1998974BD83A",
                Name = "Z Projection Maximum",
                Group = ThreeDGroup,
                NoInPlace = true,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ProjectionMax(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        ref Image output)
        {

            // Both conversions use time 0, while the attribute names T as the iterated dimension.
            FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(input, 0);
            FENDEVO.SVRowWiseImage projectionMax = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, 0, 0);

            // Flags the output as having a fixed Z extent, matching the single plane that the
            // projection writes.
            output.IsFixedZ = true;

            // When output aliases another image, that source gets the same flag; the source is
            // cast to Image, so it has to be one.
            if (output.AliasSource != null)
            {
                ((Image)(output.AliasSource)).IsFixedZ = true;
            }

            // Each output pixel becomes the maximum of the voxels along Z at that X,Y position;
            // for values 3, 9, 4 in one column the result is 9.
            FENDEVO.SV3DProjection.Projection(vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MAX, projectionMax);

            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(projectionMax, output, 0, 0);
        }

        /// <summary>
        /// Same sequence as the maximum operator, with only the projection function changed to the
        /// minimum; the local is still named projectionMax.
        /// </summary>
        [Operator("8F8B38E3-96CE-40AF-AA09-B312FD7AECC7",
                Name = "Z Projection Minimum",
                Group = ThreeDGroup,
                NoInPlace = true,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ProjectionMin(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        ref Image output)
        {
            FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(input, 0);
            FENDEVO.SVRowWiseImage projectionMax = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, 0, 0);

            output.IsFixedZ = true;

            if (output.AliasSource != null)
            {
                ((Image)(output.AliasSource)).IsFixedZ = true;
            }

            // For a Z column holding 3, 9, 4 the minimum projection writes 3.
            FENDEVO.SV3DProjection.Projection(vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MIN, projectionMax);

            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(projectionMax, output, 0, 0);
        }

        /// <summary>
        /// Same sequence as the maximum operator, with the projection function set to the mean.
        /// </summary>
        [Operator("9CBE7552-F5B2-4C37-89F2-4888E4AA98BC",
                Name = "Z Projection Mean",
                Group = ThreeDGroup,
                NoInPlace = true,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ProjectionMean(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        ref Image output)
        {
            FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(input, 0);
            FENDEVO.SVRowWiseImage projectionMax = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, 0, 0);

            output.IsFixedZ = true;

            if (output.AliasSource != null)
            {
                ((Image)(output.AliasSource)).IsFixedZ = true;
            }

            // For a Z column holding 3, 9, 4 the mean is 16 / 3, about 5.33; how that is rounded
            // into the output precision is up to the FENDEVO call.
            FENDEVO.SV3DProjection.Projection(vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MEAN, projectionMax);

            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(projectionMax, output, 0, 0);
        }

        /// <summary>
        /// Same sequence as the maximum operator, with the projection function set to the median.
        /// </summary>
        [Operator("27825496-9C5A-469D-9A9F-70ABD14CA36C",
                Name = "Z Projection Median",
                Group = ThreeDGroup,
                NoInPlace = true,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ProjectionMedian(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        ref Image output)
        {
            FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack(input, 0);
            FENDEVO.SVRowWiseImage projectionMax = FENDEVOManagedInterface.ConvertToSVRowWiseImage(output, 0, 0);

            output.IsFixedZ = true;

            if (output.AliasSource != null)
            {
                ((Image)(output.AliasSource)).IsFixedZ = true;
            }

            // For a Z column holding 3, 9, 4 the median is 4, the middle value after sorting.
            FENDEVO.SV3DProjection.Projection(vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MEDIAN, projectionMax);

            FENDEVOManagedInterface.ConvertFromSVRowWiseImage(projectionMax, output, 0, 0);
        }

        /// <summary>
        /// Builds a single-plane projection for each time point: stacks with fewer than three Z
        /// planes get a plain mean projection, and deeper stacks go through GetHSEDFResult with the
        /// contrast and consistency sizes. Unlike the other projections, it loops over TLen by
        /// itself instead of fixing time at 0.
        /// </summary>
        [Spec(446)]
        [Help(HelpLocation3dOps)]
        [Operator("{6F6B5676-81BC-47E3-B632-F300503C0A42}", Name = "HSEDF Projection",
            IterateDims = "T", Group = ThreeDGroup, NoInPlace = true, SupportOnly = false,
            Description = "Create the best focused frame of the given image.")]
        [Spec(447)]
        public void HSEDFProjection(
        [Input(Name = "Input Image", Annotation = "Input 3d image to get the projection of", AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(Name = "Contrast Kernel Size", Annotation = "The high pass kernel size", MinValue = 1, MaxValue = 100, DefaultValue = 5)]
        int contrastKernalSize,
        [Input(Name = "Consistency Factor", Annotation = "The smoothing kernel size", MinValue = 1, MaxValue = 100, DefaultValue = 5)]
        int consistencyFactor,
        [Input(Name = "Projection", Annotation = "The projection of the 3d image")]
        ref Image output)
        {
            // Null input and any precision above 8 bits are rejected with ArgumentException before
            // the output is touched; a 12- or 16-bit image fails here.
            if( null == input || input.Precision > 8 )
            {
                throw new ArgumentException( "This operation supports only 8-bit images." ) ;
            }
            // The output and its alias source are flagged as Z-fixed before any branch, so the
            // flags are set on the mean path as well as the HSEDF path.
            output.IsFixedZ = true;
            if( null != output.AliasSource )
            {
                ((Image)output.AliasSource).IsFixedZ = true;
            }

            // Use this projection if the input is a 2d image
            if( input.Depth < 3 )
            {
                // A depth of 1 or 2 takes this path; every time point from 0 to TLen - 1 is
                // projected separately.
                for( int t = 0; t < input.TLen; t++ )
                {
                    // A fresh destination image the size and precision of input is made for each
                    // time point.
                    FENDEVO.SVRowWiseImage projected = new FENDEVO.SVRowWiseImage( input.Width, input.Height, input.Precision ) ;
                    // The using block disposes each time point's stack once its projection has
                    // been copied out.
                    using(FENDEVO.SVRowWiseImageStack vol = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( input, t ) )
                    {
                        // The mean projection ignores contrastKernalSize and consistencyFactor;
                        // for a depth of 1 it reproduces the single plane.
                        FENDEVO.SV3DProjection.Projection( vol, FENDEVO.SV3DProjection.SV3DProjectionFunction.SV3DPROJ_MEAN, projected );
                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage( projected, output, 0, t );
                    }
                }
                // Returning here skips the kernel clamping and the HSEDF loop below.
                return ;
            }

            // Sizes 1 and 2 are raised to 3, so the input range of 1 to 100 becomes 3 to 100 here;
            // the default of 5 is left as it is.
            if( contrastKernalSize < 3 )
            {
                contrastKernalSize = 3;
            }

            // Starts as null and is passed by ref on every call, so whatever array GetHSEDFResult
            // leaves here goes into the next time point's call.
            float[] tenengradSums = null;
            // Each time point is handled on its own: get the output plane, compute HSEDF from that
            // time point's Z stack, release cached planes, then copy back.
            for( int t = 0; t < input.TLen; t++ )
            {
                // Output plane 0 at time t is the destination image for the HSEDF result.
                FENDEVO.SVImage image = FENDEVOManagedInterface.GetSVImage( output, 0, t ) ;
                // The input stack for time t is disposed as soon as GetHSEDFResult returns.
                using( FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack( input, t ) )
                {
                    // Runs through the processor's Default instance, not the static ip field.
                    FENDEVO.SVRowWiseImageProcessor.Default.GetHSEDFResult( vol, contrastKernalSize, consistencyFactor,  image, ref tenengradSums );
                }
                // Each Z plane of input at this time point has its cached SVImage cleared before
                // the next time point is converted.
                for( int z = 0; z < input.Depth; z++ )
                {
                    // The last argument is passed as false for every plane.
                    FENDEVOManagedInterface.ClearCachedSVImage( input, z, t, false ) ;
                }
                // Copies the HSEDF result for time t into output's Z plane 0; this runs after the
                // cache clearing.
                FENDEVOManagedInterface.ConvertFromSVImage( image, output, 0, t ) ;
            }
        }

        /// <summary>
        /// Copies one Z plane of input into an output cut down to a single plane and marks it as
        /// Z-fixed; ZPlane picks the input plane.
        /// </summary>
        [Operator("67B1DEEE-2244-44D4-84DE-003CC942914A", Name = "Extract Plane", Group = ThreeDGroup,
            IterateDims="T", NoInPlace = true, SupportOnly = true)]
        public void ExtractZPlane(
            [Input(AliasRestriction = AliasRestriction.Allow)] Image input,
            [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0, Description = "#MaxValue=-0:Z")] int ZPlane,
            [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {
            // An output that already has depth 1 is left as it is.
            if (output.FrameSet.Dimensions.Depth != 1)
            {
                // Called with 1 and Depth - 1; for a depth of 5 that is (1, 4), and afterwards the
                // output is expected to hold a single plane.
                output.FrameSet.RemoveZs(1, output.FrameSet.Dimensions.Depth - 1);
            }
            // Pixels of input plane ZPlane at time index 0 are written to output plane 0 at time
            // 0; the true flag is passed through to GetPixels.
            output.SetPixels(0, 0, input.GetPixels(ZPlane, 0, true));
            // The Z-fixed flags are set after the pixels are written, first on the output and then
            // on any alias source.
            output.IsFixedZ = true;

            if (output.AliasSource != null)
            {
                ((Image)(output.AliasSource)).IsFixedZ = true;
            }
        }

        /// <summary>
        /// Labels the input stack at time 0 through the wrapper's LabelFilter, with useDiagonal
        /// passed straight through as the neighborhood choice.
        /// </summary>
        [Operator("b24cf032-a8e8-42ef-a6ae-d2b7019dfc52",
                Name = "ITK 3D Labeling",
                Group = ThreeDGroup,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ITKLabeling3D(
        [Input(Name = "Input Image", Annotation = "Input 3d image to get the projection of", AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(Name = "Output Image", Annotation = "Output", AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 0, MaxValue = 10, DefaultValue = 0, Description = "Either adjecent or adjecent and diag.", Name = "Consider Diagonal As Neighbors")]
        bool useDiagonal)
        {
            // The output is also turned into a stack so the label filter has a destination buffer.
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack labeled = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // Results go into labeled and reach output only through the conversion that follows.
            AlgInterface_m.SVCellAlgInterfaceWrapper.LabelFilter(vol, labeled, useDiagonal);
            FENDEVOManagedInterface.ConvertFromSVImageStack(labeled, output, 0);
        }

        /// <summary>
        /// Labels the volume through the shared processor, choosing 6- or 26-connectivity, with
        /// optional moment and ellipsoid features and a size window set by minSize and maxSize.
        /// </summary>
        [Operator("64777816-71F5-405C-8352-AEFBD7FAF9A3",
                Name = "3D Labeling",
                Group = ThreeDGroup,
                Ignore = false,
                IterateDims = "T")]
        [Help(HelpLocation3dOps)]
        public void Labeling3D(
        [Input(Name = "Input Image", Annotation = "Input 3d image to get the projection of", AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(Name = "Output Image", Annotation = "Output", AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 0, MaxValue = 10, DefaultValue = 0, Description = "Either adjecent or adjecent and diag.", Name = "Consider Diagonal As Neighbors")]
        bool useDiagonal,
        [Input(MinValue = 0, MaxValue = 1, DefaultValue = 0, Description = "momemts", Name = "Moments")]
        bool getMoments,
        [Input(MinValue = 0, MaxValue = 10, DefaultValue = 0, Description = "fit ellipse", Name = "Best Fit Ellipsoid Features")]
        bool getBestFitEllipsoidFeatures,
        [Input(MinValue = 0, MaxValue = 2147483646, DefaultValue = 0, Description = "min object size", Name = "Minimum Size")]
        int minSize,
        [Input(MinValue = 0, MaxValue = 2147483647, DefaultValue = 2147483647, Description = "max object size", Name = "Maximum Size")]
        int maxSize)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack labeled = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // A fresh result object is made for every call and handed to Labeling3D for its
            // component data.
            FENDEVO.SVConnComponentsResult3D ccRes = new FENDEVO.SVConnComponentsResult3D();
            // 6 neighbors share a face; 26 also count edge and corner contacts, so useDiagonal
            // true joins objects that only touch diagonally. The two 0f values, 999 and false are
            // passed as fixed arguments.
            ip.Labeling3D(vol, labeled, useDiagonal ? 26 : 6, 0f, 0f, ccRes, getMoments, getBestFitEllipsoidFeatures, 999, minSize, maxSize, false);
            FENDEVOManagedInterface.ConvertFromSVImageStack(labeled, output, 0);
        }

        /// <summary>
        /// 3D dilation with separate X, Y and Z radii, each at least 1; it follows the usual
        /// convert, call, copy-back sequence at time 0.
        /// </summary>
        [Operator("{491DAD9B-5D1B-4184-896C-FA1F6260F348}",
                Name = "Dilate 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Dilate3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            // Both input and output become stacks at time 0; the wrapper reads from vol and writes
            // into dilated.
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // The radii are passed unchanged, so xRadius 2, yRadius 2, zRadius 1 gives a
            // neighborhood twice as wide in X and Y as in Z.
            AlgInterface_m.SVCellAlgInterfaceWrapper.Dilate3D(vol, dilated, xRadius, yRadius, zRadius);
            // The copy-back runs whether or not the wrapper call did anything, because its return
            // value is not checked here.
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// Segments dendrites from the input stack through the wrapper, with no tunable parameters;
        /// the result is copied into output.
        /// </summary>
        [Operator("{5e7b43ee-0bd6-4c39-8544-0651f7746477}",
                Name = "Segment Dendrite",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void SegmentDendrite(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dendrite = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.SegmentDendrite(vol, dendrite);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dendrite, output, 0);
        }

        /// <summary>
        /// Applies the wrapper's 3D regional maximum filter to the time-0 stack and copies the
        /// result into output.
        /// </summary>
        [Operator("{e5182a17-30b4-41c1-8724-ff04d2d198f2}", Name = "Regional Maximal Filter 3D", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void RegionMaxFilter3D([Input(AliasRestriction = AliasRestriction.Allow)] Image input,
                       [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {

            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.RegionMaxFilter3D(vol, dilated);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// 3D erosion with per-axis radii of at least 1; same sequence as Dilate3D, with the
        /// wrapper's Erode3D.
        /// </summary>
        [Operator("{A6DC919D-1624-45FC-B87A-71C9B1A9B7A3}",
                Name = "Erode 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Erode3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.Erode3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// 3D opening through the wrapper; unlike Dilate3D and Erode3D, its radii accept 0.
        /// </summary>
        [Operator("{49020FD4-8A50-422E-8AAD-6EF79F8F1D5D}",
                Name = "Open 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Open3D(
    [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
    [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
    [Input(MinValue = 0, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.Open3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// Runs the wrapper's ZeroCrossFilter on the time-0 stack; the operator name says 3D, but
        /// the wrapper method name does not.
        /// </summary>
        [Operator("{b228ea74-da65-4f99-b6aa-57987b2bfe1d}", Name = "Zero Crossing Filter 3D", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void ZeroCrossFilter3D([Input(AliasRestriction = AliasRestriction.Allow)] Image input,
                        [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.ZeroCrossFilter(vol, dilated);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// 3D mean filter with per-axis radii that may be 0; a radius of 0 on an axis is passed
        /// through as it is.
        /// </summary>
        [Operator("{30906985-8fec-43bd-a895-a3d297454486}",
                Name = "Mean Filter 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void MeanFilter3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 0, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.MeanFilter3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// 3D median filter with the same radius rules as MeanFilter3D.
        /// </summary>
        [Operator("{3ff53abb-b0bc-45f3-af5a-2d469905c9a4}",
                Name = "Median Filter 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void MedianFilter3D(
    [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
    [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
    [Input(MinValue = 0, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.MedianFilter3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// Watershed of input seeded by marker; both are read at time 0 and should cover the same
        /// volume as output.
        /// </summary>
        [Operator("{7917cf0f-5e0c-47fe-95f7-f0cd0e941db0}", Name = "Watershed 3D", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void Watershed3D([Input(AliasRestriction = AliasRestriction.Allow)] Image input,
                      [Input(AliasRestriction = AliasRestriction.Allow)] Image marker,
                      [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack mrk = FENDEVOManagedInterface.ConvertToSVImageStack(marker, 0);
            FENDEVO.SVImageStack watershed = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // The result is copied into output only when Watersheds returns true; on false, output
            // keeps whatever this method found in it.
            if (AlgInterface_m.SVCellAlgInterfaceWrapper.Watersheds(vol, mrk, watershed))
            {
                FENDEVOManagedInterface.ConvertFromSVImageStack(watershed, output, 0);
            }
        }

        /// <summary>
        /// Gradient anisotropic diffusion with an iteration count, a time step and a conductance,
        /// passed unchanged to the wrapper.
        /// </summary>
        [Operator("{1ad63053-1409-4be7-9eea-bd6009e9fe8f}", Name = "AnisotropicDiffusionFilter", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void AnisotropicDiffusionFilter(
            [Input(AliasRestriction = AliasRestriction.Allow)] Image input,
            [Input(MinValue = 1, DefaultValue = 5, Description = "Number of iterations")] int numberOfIterations,
            [Input(MinValue = 0, DefaultValue = 0.125, Description = "Time step")] float timeStep,
            [Input(MinValue = 0, DefaultValue = 1, Description = "Conductance Parameter")] float conductanceParameter,
            [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {

            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack filterred = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // As with Watershed3D, a false return skips the copy-back, so a failed diffusion
            // leaves output as it was.
            if (AlgInterface_m.SVCellAlgInterfaceWrapper.ITKGradientAnisotropicDiffusionImageFilter(vol, numberOfIterations, timeStep, conductanceParameter, filterred))
            {
                FENDEVOManagedInterface.ConvertFromSVImageStack(filterred, output, 0);
            }
        }

        /// <summary>
        /// Tube enhancement over a sigma range from minSigma to maxSigma with a gamma value,
        /// defaults 3, 8 and 10; all three are integers and the order is not checked here.
        /// </summary>
        [Operator("{1de15eb1-edbd-43af-88e5-e61d7fe984d3}",
                Name = "Tube Enhancement 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void TubeEnhancement3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(MinValue = 1, DefaultValue = 3)]
        int minSigma, [Input(MinValue = 1, DefaultValue = 8)]
        int maxSigma, [Input(MinValue = 1, DefaultValue = 10)]
        int gamma,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.TubeEnhancementFilter(vol, minSigma, maxSigma, gamma, dilated);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// Binary 3D opening; radii may be 0, the same as Open3D.
        /// </summary>
        [Operator("{7ceadc66-32da-4b30-b49d-5ca7b5356599}",
                Name = "Binary Open 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void BinaryOpen3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 0, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 0, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.BinaryOpen3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// 3D morphological gradient with per-axis radii of at least 1; the result is written into
        /// the contrast buffer and then copied back.
        /// </summary>
        [Operator("{0e15f0ae-064f-4836-b631-529e4773f5ee}",
                Name = "Morphological Gradient 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void MorphologicalGradient3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack contrast = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.MorphologicalGradient3D(vol, contrast, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(contrast, output, 0);
        }

        /// <summary>
        /// Binary 3D closing with radii of at least 1.
        /// </summary>
        [Operator("{ee2275f2-7db4-4c38-a0b0-0c46a14dba28}",
                Name = "Binary Close 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void BinaryClose3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack closed = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.BinaryClose3D(vol, closed, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(closed, output, 0);
        }

        /// <summary>
        /// Binary 3D dilation with radii of at least 1.
        /// </summary>
        [Operator("{3b4aab48-90a1-4149-8f12-3ed1af502a64}",
                Name = "Binary Dilate 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void BinaryDilate3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dilated = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.BinaryDilate3D(vol, dilated, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dilated, output, 0);
        }

        /// <summary>
        /// Binary 3D erosion with radii of at least 1.
        /// </summary>
        [Operator("{c7560b68-cf43-4074-8848-83ac87c32085}",
                Name = "Binary Erode 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void BinaryErode3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack eroded = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.BinaryErode3D(vol, eroded, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(eroded, output, 0);
        }

        /// <summary>
        /// Laplacian sharpening of the time-0 stack through the wrapper, with no parameters.
        /// </summary>
        [Operator("{5157888b-03c1-41f9-a514-bbab48355b5f}", Name = "Laplacian Sharpening 3D", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void LaplacianSharpening3D([Input(AliasRestriction = AliasRestriction.Allow)] Image input,
                            [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {

            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack sharpened = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.ITKLaplacianSharpening3D(vol, sharpened);
            FENDEVOManagedInterface.ConvertFromSVImageStack(sharpened, output, 0);
        }

        /// <summary>
        /// Local thresholding over an X/Y/Z window, with an offset of at least 1; the radii may be
        /// 0.
        /// </summary>
        [Operator("{4e527a00-b3d1-435f-ab8e-64886a4088cf}",
                Name = "Adaptive Threshold 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void AdaptiveThreshold3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(MinValue = 0, DefaultValue = 1, Description = "X Radius.")]
        int xRadius, [Input(MinValue = 0, DefaultValue = 1, Description = "Y Radius.")]
        int yRadius, [Input(MinValue = 0, DefaultValue = 1, Description = "Z Radius.")]
        int zRadius, [Input(MinValue = 1, DefaultValue = 1, Description = "Offset.")]
        int offset,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack thresholded = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // The thresholded stack is copied into output only when AdaptiveThresholding returns
            // true.
            if (AlgInterface_m.SVCellAlgInterfaceWrapper.AdaptiveThresholding(vol, thresholded, xRadius, yRadius, zRadius, offset))
            {
                FENDEVOManagedInterface.ConvertFromSVImageStack(thresholded, output, 0);
            }
        }

        /// <summary>
        /// Global Otsu threshold of the time-0 stack; the result buffer is always copied back.
        /// </summary>
        [Operator("{f8f8e4cf-42be-460e-86fc-54584250d0e4}", Name = "Otsu Threshold 3D", Group = ThreeDGroup, SupportOnly = true, IterateDims = "T")]
        public void OtsuThreshold3D([Input(AliasRestriction = AliasRestriction.Allow)] Image input,
                      [Input(AliasRestriction = AliasRestriction.Allow)] ref Image output)
        {

            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack otasu = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.OtsuThresholdFilter(vol, otasu);
            FENDEVOManagedInterface.ConvertFromSVImageStack(otasu, output, 0);
        }

        /// <summary>
        /// Grayscale 3D closing with radii of at least 1; it mirrors Open3D except that its
        /// minimums are 1 rather than 0.
        /// </summary>
        [Operator("{88662D78-1636-4567-AAAE-B10448993218}",
                Name = "Close 3D",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Close3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output,
        [Input(MinValue = 1, DefaultValue = 1)]
        int xRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int yRadius, [Input(MinValue = 1, DefaultValue = 1)]
        int zRadius)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack closed = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.Close3D(vol, closed, xRadius, yRadius, zRadius);
            FENDEVOManagedInterface.ConvertFromSVImageStack(closed, output, 0);
        }

        /// <summary>
        /// Compares every voxel of input with an integer constant through the shared processor;
        /// overloaded with the image-to-image form below.
        /// </summary>
        [Operator("{E29094B4-171E-4B03-BA33-B52A2350CD3E}",
                Name = "Equals 3D (Constant)",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Equals3D(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        int constant,
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack eqaulled = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            ip.Equals3D(vol, constant, eqaulled);
            FENDEVOManagedInterface.ConvertFromSVImageStack(eqaulled, output, 0);
        }

        /// <summary>
        /// Compares input1 and input2 voxel by voxel through the shared processor; both should
        /// match output's layout at time 0.
        /// </summary>
        [Operator("{EB5E1B40-0EFC-4C2F-9970-6334DEA4DC1F}",
                Name = "Equals 3D (Image)",
                Group = ThreeDGroup,
                SupportOnly = true,
                IterateDims = "T")]
        public void Equals3D(
       [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input1,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input2,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol1 = FENDEVOManagedInterface.ConvertToSVImageStack(input1, 0);
            FENDEVO.SVImageStack vol2 = FENDEVOManagedInterface.ConvertToSVImageStack(input2, 0);
            FENDEVO.SVImageStack eqaulled = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            ip.Equals3D(vol1, vol2, eqaulled);
            FENDEVOManagedInterface.ConvertFromSVImageStack(eqaulled, output, 0);
        }

        /// <summary>
        /// Zone-of-influence computation through the shared processor, with bounded passed through.
        /// </summary>
        [Operator("27816DFD-15F9-49FB-BB63-3BB2A47E3C38",
                Name = "Compute 3D ZOI (8-Connected)",
                Group = ThreeDGroup,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void ComputeZoi3D8(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output, bool bounded)
        {
            // Both images must be exactly 8-bit; otherwise a warning dialog is shown and the
            // method returns without changing output, instead of throwing.
            if (input.Precision != 8 || output.Precision != 8)
            {
                Msg.WarningWithDialog("ComputeZoi3D8 3D Zoi only works with 8 bit images, and wasn't applied.");
                return;
            }
            // Conversion happens only after the precision check, so rejected inputs never produce
            // buffers.
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack zoi = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            ip.ComputeZoi3D8(vol, zoi, bounded);
            FENDEVOManagedInterface.ConvertFromSVImageStack(zoi, output, 0);
        }

        /// <summary>
        /// Distance transform through the shared processor, with the same 8-bit gate as
        /// ComputeZoi3D8.
        /// </summary>
        [Operator("9E3F9A48-1DC0-486B-86D9-15CB1C2DA7F5",
                Name = "Distance Transform 3D (8-Connected)",
                Group = ThreeDGroup,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void DistanceXform3D8(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output, bool bounded)
        {
            // A 16-bit input or output fails this check, and the operator leaves output untouched
            // after the warning.
            if (input.Precision != 8 || output.Precision != 8)
            {
                Msg.WarningWithDialog("DistanceXform3D8 3D Zoi only works with 8 bit images, and wasn't applied.");
                return;
            }
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack dtZoi = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            ip.DistanceXform3D8(vol, dtZoi, bounded);
            FENDEVOManagedInterface.ConvertFromSVImageStack(dtZoi, output, 0);
        }

        /// <summary>
        /// Distance map through the wrapper, scaled in Z by the input's Z/X resolution ratio when
        /// the input has a Field.
        /// </summary>
        [Operator("565e07db-08b4-43bd-87c9-29941e2e4b6b",
                Name = "Danielsson Distance Map",
                Group = ThreeDGroup,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void DistanceMap(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack distmap = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            // Starts as unit spacing on all three axes; the Field branch below either adjusts Z or
            // replaces the array with null.
            float[] voxDimensions = new float[] { 1, 1, 1 };

            // Without a Field there is no resolution to read, so the wrapper gets null in place of
            // spacing.
            if (input.Field != null)
            {
                voxDimensions[0] = 1;
                voxDimensions[1] = 1;
                // Z spacing is ZRes divided by XRes, while X and Y stay at 1; for ZRes 2.0 and
                // XRes 0.5 this gives 4, so one Z step counts as four X steps.
                voxDimensions[2] = (float)(input.Field.BaseRes.ZRes / input.Field.BaseRes.XRes);
            }
            else
            {
                // Null is what the wrapper receives whenever input.Field is missing.
                voxDimensions = null;
            }
            AlgInterface_m.SVCellAlgInterfaceWrapper.DanielssonDistanceMap3D(vol, distmap, voxDimensions);
            FENDEVOManagedInterface.ConvertFromSVImageStack(distmap, output, 0);
        }

        /// <summary>
        /// Gray-weighted distance transform of the time-0 stack through the wrapper, with no
        /// parameters, copied back into output.
        /// </summary>
        [Operator("1cf4e058-bb2a-4bd4-9282-72bcd50daac3",
                Name = "Gray-Weighted Distance Transform",
                Group = ThreeDGroup,
                Ignore = false,
                SupportOnly = true,
                IterateDims = "T")]
        public void GrayWeightedDistanceTransform(
        [Input(AliasRestriction = AliasRestriction.Allow)]
        Image input,
        [Input(AliasRestriction = AliasRestriction.Allow)]
        ref Image output)
        {
            FENDEVO.SVImageStack vol = FENDEVOManagedInterface.ConvertToSVImageStack(input, 0);
            FENDEVO.SVImageStack grayDistmap = FENDEVOManagedInterface.ConvertToSVImageStack(output, 0);
            AlgInterface_m.SVCellAlgInterfaceWrapper.GrayWeightedDT(vol, grayDistmap);
            FENDEVOManagedInterface.ConvertFromSVImageStack(grayDistmap, output, 0);
        }
    }
}

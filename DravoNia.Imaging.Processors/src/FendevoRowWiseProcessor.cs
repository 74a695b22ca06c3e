/*
 * Exposes image operators to the DravoNia operator framework: each operator method carries
 * operator, help and input attributes, turns its Image arguments into row-wise views of plane (0,
 * 0) through FENDEVOManagedInterface.GetSVRowWiseImage, and passes those views with its settings
 * to either ip or SoftMatching_m.InteractiveSegWrapper. No operator method here creates or resizes
 * its output; each wraps the output as the caller passed it, and PrepOutput is the helper that can
 * build or align one from an input. CheckImage and CheckImages validate images and ranges by
 * throwing argument exceptions, GetOffsets hands back start indices, and the operator methods in
 * this file call none of these helpers. The depth conversions are the only operators that refuse
 * in-place use, showing a warning dialog instead. The constants name help pages, operator groups,
 * editing operator IDs and variable keys.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using FENDEVO;
using OpAttribute = DravoNia.Modeling.OperatorAttribute;
using OpGroupAttribute = DravoNia.Modeling.OpGroupAttribute;
using OpInputAttribute = DravoNia.Modeling.InputAttribute;
using SVRowWiseImage = FENDEVO.SVRowWiseImage;

#pragma warning disable 1591

namespace DravoNia.Imaging.Processors
{
    public partial class FendevoRowWiseProcessor : OperatorBound
    {
        #region Attributes

        #region Op Help file locations.

        /// <summary>
        /// Each help constant is a page name given to a Help attribute; every operator method in
        /// this file points at HelpLocationImageOps, whatever group it is registered under.
        /// </summary>
        private const string HelpLocationImageOps = "downsamplingandrestore.html";
        private const string HelpLocationFilteringOps = "filteringoperations.html";
        private const string HelpLocationComparisonOps = "comparisonoperations.html";
        private const string HelpLocationBitwiseOps = "bitwiseoperations.html";
        private const string HelpLocationArithmeticOps = "arithmeticoperations.html";
        private const string HelpLocationLabelingOps = "labelingoperations.html";
        private const string HelpLocationLogicalOps = "logicaloperations.html";
        private const string HelpLocationZOIOps = "zoioperations.html";
        private const string HelpLocationMaskRefinementDefinitions = "maskrefinementfunctiondefinitions.html";
        private const string HelpLocationHistogram = "histogram_operations.html";
        private const string HelpLocationImageStats = "image_stats.html";
        private const string HelpLocationImageConditionOps = "imageconditioningoperations.html";
        private const string HelpLocationDistanceTransform = "distancetransformoperations.html";
        /// <summary>
        /// This one holds a group name rather than a help page, and unlike the public group
        /// constants below it carries no OpGroup attribute.
        /// </summary>
        private const string POST_PROCESSING_GROUP = "PostProcessing";
        private const string HelpLocationMorphologicalOps = "morphologicaloperations.html";
        #endregion Op Help file locations.

        #region String definitions for operator groups.  Brackets next to string names are the group numbers and names as described in Op Design documentation.

        /* Image Processing group (03)*/
        [OpGroup(Name = "Fov", Description = "FOV Operations")] 
        public const string FovGroup = "Fov";

        /// <summary>
        /// Each group constant's value equals the Name in its OpGroup attribute, so code that
        /// refers to the constant and the registered group see the same string.
        /// </summary>
        [OpGroup(Name = "Image Stats", Description = "Image Stats Operations")] 
        public const string IMAGE_STATS_GROUP = "Image Stats"; 

        [OpGroup(Name = "Histogram", Description = "Histogram Operations")] 
        public const string HISTOGRAM_GROUP = "Histogram"; 

        /// <summary>
        /// The group name is a plain string, so code that compares against it must use exactly
        /// "Labeling", including its case.
        /// </summary>
        [OpGroup(Name = "Labeling", Description = "Connected-components Labeling Operations")] 
        public const string LABELING_GROUP = "Labeling";

        // Zone of influence (04_03)
        [OpGroup(Name = "ZOI", Description = "Zone-of-Influence Operations")]
        [DocumentCategory("ZOI Operations Group", Summary = "Operations using Zone of Influence calculations",
            Categories = "Operator Group")]
        public const string ZOI_GROUP = "ZOI";
        #endregion String definitions for operator groups.

        #region String definitions for Image Edit operators

        /* Image Pre-Processing Group (04)  */

        /* Editing Images (01) - Create and display new images.*/
        public const string AddImageID = "{C9EC749D-7E17-4FFC-AFAC-44754B533F14}";
        /// <summary>
        /// The editing operator IDs are braced GUID strings that carry no attributes here; each
        /// must stay distinct, because an ID only has meaning if it names one operator.
        /// </summary>
        public const string InsertImageID = "{BB0650D7-4D41-45B1-8085-C0F3068A96F7}";
        public const string DeleteImageID = "{8C29A5F3-CE67-4BE7-9207-CA6C4566D5B1}";
        public const string RenameImageID = "{9681AC49-95D5-45B6-867B-2B16AB5E36C2}";
        public const string ChangeImageColorID = "{21776BBC-3934-4603-950C-6343B1A05E48}";
        public const string ChangeImageColorByLUTID = "{0123BFAD-58A0-476B-AE13-D24868820AA3}";
        public const string ChangeImageOpacityID = "{616C2EB8-0D07-4B49-BB56-B0B7B414CCC8}";
        /// <summary>
        /// A group constant declared inline among the IDs; as with the others, its value matches
        /// the attribute Name.
        /// </summary>
        [OpGroup(Name = "DisplaySettings", Description = "DisplaySettings")] public const string DisplaySettingsGroup = "DisplaySettings";
        public const string SetActiveChannelID = "{D25A4D44-CFAA-422E-A157-753120C899DB}";
        public const string IncludeChannelRGBID = "{766EF726-C828-46BC-93BF-28ED9EF6952D}";
        public const string ExcludeChannelRGBID = "{4A5D1E54-625E-4CE0-ACCC-2BC2698A2A95}";
        public const string ToggleMaskOnID = "{5E6694D9-6815-421C-BCD1-4DDE8374CE0A}";
        public const string ToggleMaskOffID = "{36BCEF59-78DC-4843-816B-D9037752D94D}";
        public const string ShowMaskLabelsID = "{BDB4809F-BFCD-42E8-8E2D-9C32B943FA03}";
        public const string HideMaskLabelsID = "{28A7F998-41C8-4636-81F1-EA32847C2E1C}";
        public const string MoveMaskToTopID = "{F860C1CB-FDAD-4358-8E12-F64F0936564C}";

        /// <summary>
        /// The variable constants that follow are plain strings: two key names, a display marker
        /// for errors, and two operator names, none of them registered through an attribute here.
        /// </summary>
        [OpGroup(Name = "Variables", Description = "Variables")] public const string VariableManipulationGroup = "Variables";
        public const string VARIABLE_ERROR = "(Error)";
        public const string VARIABLE_NAME_KEY = "variableName";
        public const string VARIABLE_VALUE_KEY = "value";
        public const string Variables_AssignVariable = "Assign Variable";
        public const string Variables_AcquireVariable = "Acquire Variable";
        #endregion String definitions for Image Edit operators.

        #endregion Attributes

        // Data checks

        public static void CheckImage(Image image, int t, int tLen, int z, int zLen)
        {
            // The checks run in order: null, then validity, then T coverage, then Z coverage; the
            // first failing one decides which exception is thrown.
            if (image == null)
            {
                // Thrown without a parameter name; reached through CheckImages, image1 is checked
                // first, so when both images are null the failure comes from the image1 check.
                throw new ArgumentNullException();
            }

            // Check image validity.
            if (!(image.IsValid))
            {
                // An image that exists but reports no data fails here, so CoversT and CoversZ are
                // only asked about images that passed IsValid.
                throw new ArgumentException("No image data");
            }

            // Check T-extents of image.
            if (!image.CoversT(t, tLen))
            {
                // CoversT gets the start and the length, as CoversZ does below; a tLen of zero is
                // passed on unchanged and its meaning is left to CoversT.
                throw new ArgumentException("Time range outside of image bounds.");
            }

            // Check Z-extents of image.
            if (!image.CoversZ(z, zLen))
            {
                // Z is checked after T, so an image outside both ranges reports the time message,
                // not this one.
                throw new ArgumentException("Z range outside of image bounds.");
            }
        }// CheckImage

       /// <summary>
       /// Each image is checked alone first, so a null or out-of-range image fails with its own
       /// message before the plane count and units are compared.
       /// </summary>
       public static void CheckImages(Image image1, Image image2, int t, int tLen, int z,
            int zLen)
        {
            // Check that images are valid and have the same number of z- and t-planes.
            CheckImage(image1, t, tLen, z, zLen);
            // Both images are checked against the same t and z ranges, so each must cover the
            // requested planes on its own before they are compared with each other.
            CheckImage(image2, t, tLen, z, zLen);

            // Check that sizes match.
            if (image1.NumPlanes != image2.NumPlanes)
            {
                // Only NumPlanes is compared; no X or Y extent is compared here, so two images
                // with equal plane counts but different pixel sizes pass this check.
                throw new ArgumentException("Incompatible image extents");
            }

            // Check that resolutions match.
            if (!(image1.Units.Equals(image2.Units)))
            {
                // Units are compared with Equals, so the outcome follows that type's equality; a
                // resolution mismatch is reported only after the plane counts agree.
                throw new ArgumentException("Incompatible image resolutions");
            }
        }


        // Analog to other functions.
        public static void PrepOutput(Image input, ref Image output)
        {
            // If the two images are the same, there's nothing to do.
            if (input == output)
            {
                // This is reference equality: when the caller passes the same object as input and
                // output, nothing is touched, not even units, type or precision.
                return;
            }

            // Check the output image, creating it if necessary.
            if (output == null || !output.IsValid)
            {
                // A missing or invalid output is rebuilt with every geometric and format property
                // of the input, so the row-wise wrappers below see matching extents.
                output = new Image(input.Field, input.IsFixedZ, input.IsFixedT, input.Location,
                    input.Extent, input.Units, input.Precision, input.ImageType);
            }
            else
            {
                // Copy over resolution and metadata from input if it would make sense to.
                output.Units = input.Units;
                // On a reused output, Units and ImageType are overwritten whatever the caller had
                // set, while extent, location and field stay as they were.
                output.ImageType = input.ImageType;
                // An output that already exists keeps an 8- or 16-bit precision the caller chose;
                // any other precision is replaced by the input's, so a depth-changing target
                // survives reuse.
                if (output.Precision != 8 && output.Precision != 16)
                {
                    // With an 8-bit input, a reused 16-bit output stays 16, while a reused 32-bit
                    // output becomes 8; an 8-bit output with a 16-bit input stays 8.
                    output.Precision = input.Precision;
                }
            }
        }

        /// <summary>
        /// For example t = 2, tLen = 3, z = 5, zLen = 1 gives t0 = 2 and z0 = 5; no range is
        /// checked here, so out-of-bounds values come back as given.
        /// </summary>
        public static void GetOffsets(
            Image image, 
            int t, int tLen,
            int z, int zLen,
            out int t0, out int z0)
        {
            // Both offsets are returned unchanged from t and z; the image and the lengths do not
            // affect them.
            t0 = t;
            z0 = z;
        }// GetOffsets

        #region Image Arithmetic Operators

        #region Manipulation

        /// <summary>
        /// Copy Image takes two views and makes one call; nothing here compares input with output,
        /// so the in-place case is passed to the call as two views of the same image.
        /// </summary>
        [OpAttribute("a78a424f-43b1-11db-9d25-001111211d25",
             Name = "Copy Image",
             Group = "Image",
             Ignore = false)]
        [Help(HelpLocationImageOps)]
        public void CopyImage(Image input, ref Image output)
        {
            // Every operator below takes a row-wise view of plane (0, 0) only, so the T, Z and
            // length arguments that some overloads accept do not select which planes are
            // processed.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            // The output view is taken from output as passed, and the ref parameter is never
            // reassigned, so the caller's reference stays the same object.
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);

            ip.CopyImage(inRwImage, outRwImage);

        }// CopyImage

        /// <summary>
        /// padValue has no OpInput attribute, so unlike the two shifts it declares no range or
        /// default; all three values are forwarded unchanged.
        /// </summary>
        [OpAttribute("a7bebfcf-43b1-11db-901e-001111211d25",
            Name = "Shift Image",
            Group = "Image",
            Ignore = false)]
        [Help(HelpLocationImageOps)]
        public void ShiftImage(Image input, ref Image output,
            [OpInput(MinValue = -1, MaxValue = 1, DefaultValue = 0, Description = "#MinValue=*0:W#MaxValue=*0:W")] int xShift,
            [OpInput(MinValue = -1, MaxValue = 1, DefaultValue = 0, Description = "#MinValue=*0:H#MaxValue=*0:H")] int yShift,
            int padValue)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The shifts are passed in x then y order, matching the parameter order of this
            // method.
            ip.ShiftImage(inRwImage, outRwImage, xShift, yShift, padValue);

        }// ShiftImage

        /// <summary>
        /// Marked Ignore = true; its shift parameter sits between input and output, and the call
        /// keeps that order, unlike ShiftImage, which puts output second.
        /// </summary>
        [OpAttribute("a7ee825e-43b1-11db-9318-001111211d25",
             Name = "Scroll Horizontal",
             Group = "Image",
             Ignore = true)]
        [Help(HelpLocationImageOps)]
        public void ScrollHorizontal(Image input,
            [OpInput(MinValue = -1, MaxValue = 1, DefaultValue = 0, Description = "#MinValue=*0:W#MaxValue=*0:W")] int shift,
            ref Image output)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // Only a horizontal shift is taken, with no pad value, so whatever fills the vacated
            // columns is decided by the call.
            ip.ScrollHorizontal(inRwImage,  shift, outRwImage);

        }// ScrollHorizontal

        /// <summary>
        /// Fit Ellipses writes two images: output and ellipseCenters are both taken by ref and
        /// wrapped, giving three views for one call.
        /// </summary>
        [OpAttribute("1BE8B1CB-BEDD-4114-9191-784B0302D3BC",
             Name = "Fit Ellipses",
             Group = "Image",
             Ignore = false)]
        [Help(HelpLocationImageOps)]
        public void FitEllipse(Image input, ref Image output, 
            ref Image ellipseCenters,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 10)] float maxBGEnclosure,
            [OpInput(MinValue = 0, MaxValue = 1, DefaultValue = 0.95)] float maxEccentricity,
            [OpInput(MinValue = 3, MaxValue = 10, DefaultValue = 5)] int objectSize
            )
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            SVRowWiseImage ellipseCenterRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(ellipseCenters, 0, 0);
            // The three floats and the int follow the views in the same order as this method's
            // parameters.
            ip.FitEllipse(inRwImage, outRwImage, ellipseCenterRwImage, maxBGEnclosure, maxEccentricity, objectSize);

        }// FitEllipse

        /// <summary>
        /// NoInPlace = true is declared in the attribute; the method body itself makes no
        /// input-to-output comparison before wrapping both images.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("a81962f0-43b1-11db-a63c-001111211d25",
             Name = "Transpose",
             Group = "Image",
             Ignore = false, NoInPlace = true)]
        public void Transpose(Image input, ref Image output)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.Transpose(inRwImage, outRwImage);

        }// Transpose

        /// <summary>
        /// Rotate is also flagged NoInPlace; its direction is a FENDEVO.RotationDirection value
        /// forwarded without conversion.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("D053A1BB-464F-45F9-B9FF-EE477A5F0341",
             Name = "Rotate",
             Group = "Image",
             Ignore = false, NoInPlace = true)]
        public void Rotate(Image input, ref Image output,
            FENDEVO.RotationDirection direction)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.Rotate(inRwImage, outRwImage, direction);

        }// Rotate

        /// <summary>
        /// Crop Image is marked Ignore = true and takes no crop region; only the two views go to
        /// the call.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("a86f240f-43b1-11db-8738-001111211d25",
             Name = "Crop Image",
             Group = "Image",
             Ignore = true)]
        public void CropImage(Image input, ref Image output)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.CropImage(inRwImage, outRwImage);

        }// CropImage

        #endregion Manipulation

        #region Conversion

        /// <summary>
        /// The first of two ConvertImageDepths overloads, each registered with its own operator
        /// GUID under the same display name; this one selects the mapping by an enum value.
        /// </summary>
        [OpAttribute("f1f75d95-acda-11db-8a71-001111211d25",
             Name = "Convert Image Depths",
             Group = "Image",
             Ignore = false, NoInPlace = true)]
        [Help(HelpLocationImageOps)]
        public void ConvertImageDepths(Image input,
            FENDEVO.ImageMappingType mappingType,
            [OpInput (IgnoreDepth = true)] ref Image output)
        {
            // These conversions write an output with a different bit depth, so running them in
            // place is refused with a dialog and the output is left untouched.
            if(input == output)
            {
                Msg.WarningWithDialog("In-place operation is invalid for this function.");
                // Returning without an exception means the caller sees an unchanged output and no
                // error value, only the dialog.
                return;
            }
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.ConvertImageDepths(inRwImage, mappingType, outRwImage);
        }

        /// <summary>
        /// The second overload maps by explicit bounds; its four integers are forwarded in declared
        /// order, and nothing here requires the minimum to be below the maximum.
        /// </summary>
        [OpAttribute("E621DA26-2517-4afb-B123-5E29F5CE3243",
             Name = "Convert Image Depths",
             Group = "Image",
             Ignore = false, NoInPlace = true)]
        [Help(HelpLocationImageOps)]
        public void ConvertImageDepths(Image input,
            [OpInput(MaxValue = 0, Description="#MaxValue=+0:I")] int sourceMin,
            [OpInput(MaxValue = 0, Description = "#MaxValue=+5:I")] int destMin,
            [OpInput(MaxValue = 0, Description = "#MaxValue=+0:I")] int sourceMax,
            [OpInput(MaxValue = 0, Description = "#MaxValue=+5:I")] int destMax,
            [OpInput(IgnoreDepth = true)] ref Image output)
        {
            if (input == output)
            {
                Msg.WarningWithDialog("In-place operation is invalid for this function.");
                // The same in-place guard as the enum overload, run before any view is made, so no
                // view of the shared image is created.
                return;
            }
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The four bounds sit between the input and output views, in the order sourceMin,
            // destMin, sourceMax, destMax.
            ip.ConvertImageDepths(inRwImage, sourceMin, destMin, sourceMax, destMax, outRwImage);
        }

        /// <summary>
        /// Convert To 16-bit is visible in the operator list, unlike the 32-bit variant below,
        /// which is marked Ignore = true.
        /// </summary>
        [OpAttribute("0D0A26C9-8C67-4171-A0F3-547FE1CADCF5",
                    Name = "Convert To 16-bit",
                    Group = "Image",
                    Ignore = false,
                    NoInPlace = true)]
        [Help(HelpLocationImageOps)]
        public void ConvertTo16Bit(Image input
                           ,[OpInput(IgnoreDepth = true, Annotation = "16-bit output of input image.")] ref Image output)
        {
            if (input == output)
            {
                Msg.WarningWithDialog("In-place operation is invalid for this function.");
                // The guard returns before any view is made, leaving the output exactly as passed
                // in.
                return;
            }
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // Passing 16 selects the fixed-depth overload, with no explicit source or destination
            // range.
            ip.ConvertImageDepths(inRwImage, outRwImage, 16);
        }

       [OpAttribute("156175D3-B9C0-49D5-96C2-DCFFE58E9C66",
                  Name = "Convert To 32-bit",
                  Group = "Image",
                  Ignore = true,
                  NoInPlace = true)]
       [Help(HelpLocationImageOps)]
       public void ConvertTo32Bit(Image input
                           ,[OpInput(IgnoreDepth = true, Annotation = "32-bit output of input image.")] ref Image output)
        {
            // Shares the in-place guard of the other depth conversions, so passing the same image
            // twice shows the dialog and does nothing else.
            if (input == output)
            {
                Msg.WarningWithDialog("In-place operation is invalid for this function.");
                return;
            }
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // Same conversion as the 16-bit operator but with a target depth of 32; the operator
            // is hidden from the list through Ignore.
            ip.ConvertImageDepths(inRwImage, outRwImage, 32);
        }

        [OpAttribute("63C3CB52-0448-4ef0-B59E-4895E0D859B4",
             Name = "Convert RGB To HSI",
             Group = "Image",
             Ignore = false)]
        [Help(HelpLocationImageOps)]
        public void ConvertRgbToHsi(
            DravoNia.Imaging.Image R,
            DravoNia.Imaging.Image G,
            DravoNia.Imaging.Image B,
            ref DravoNia.Imaging.Image H,
            ref DravoNia.Imaging.Image S,
            ref DravoNia.Imaging.Image I
            )
        {
            FENDEVO.SVRowWiseImage Rimage = FENDEVOManagedInterface.GetSVRowWiseImage(R, 0, 0);
            FENDEVO.SVRowWiseImage Gimage = FENDEVOManagedInterface.GetSVRowWiseImage(G, 0, 0);
            FENDEVO.SVRowWiseImage Bimage = FENDEVOManagedInterface.GetSVRowWiseImage(B, 0, 0);
            FENDEVO.SVRowWiseImage Himage = FENDEVOManagedInterface.GetSVRowWiseImage(H, 0, 0);
            FENDEVO.SVRowWiseImage Simage = FENDEVOManagedInterface.GetSVRowWiseImage(S, 0, 0);
            // Each of the six views comes from plane (0, 0) of its own image, so multi-plane
            // images contribute only their first plane.
            FENDEVO.SVRowWiseImage Iimage = FENDEVOManagedInterface.GetSVRowWiseImage(I, 0, 0);

            // No guard compares inputs with outputs here, so any overlap between the six images
            // reaches the call as given.
            ip.ConvertRgbToHsi(Rimage,Gimage,Bimage, Himage, Simage,Iimage);
        }
        #endregion Conversion

        #region Mask Operations

        // FillImage
        [OpAttribute("C8FEAD8E-B403-4e20-B9F6-F7CBF87C85C6",
             Name = "Fill Image",
             Group = "Image",
             Ignore = false)]
        [Help(HelpLocationImageOps)]
        public void FillImage(Image input, 
            FENDEVO.ImageStatistic statistic, 
            bool ignoreZero, 
            ref Image output)
        {
            // Without a null check the full-range arguments would throw; a null input therefore
            // passes a span and depth of zero instead.
            FillImage(input, statistic, ignoreZero, ref output, 0, input != null ? input.Span : 0, 0, input != null ? input.Depth : 0);
        }

        /// <summary>
        /// The t, tLen, z and zLen arguments are accepted but not used; the fill always works on
        /// the first plane of each image.
        /// </summary>
        public void FillImage(Image input, 
            FENDEVO.ImageStatistic statistic, 
            bool ignoreZero, 
            ref Image output, 
            int t, int tLen, 
            int z, int zLen)
        {
            // For example, the short overload with an input of Span 5 and Depth 3 arrives here
            // with t = 0, tLen = 5, z = 0, zLen = 3, yet both views still come from plane (0, 0).
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // statistic and ignoreZero go through unchanged; the output view comes last in the
            // call, unlike many operators here that put it second.
            ip.FillImage(inRwImage, statistic, ignoreZero, outRwImage);
        }// FillImage

        #region ROI Operators

        #region FENDEVO Dependent Required Methods

        /// <summary>
        /// Get ROI is marked Ignore = true; the SVRoi is passed as is, since only Image arguments
        /// need wrapping into views.
        /// </summary>
        [OpAttribute("a89a2bb0-43b1-11db-9220-001111211d25",
             Name = "Get ROI",
             Group = "ROI",
             Ignore = true)]
        [Help(HelpLocationImageOps)]
        public void GetRoi(Image input, SVRoi srcRoi, ref Image output, int fillpixel)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // fillpixel is forwarded unchanged after the output view; its range is not declared or
            // checked here.
            ip.GetRoi(inRwImage, srcRoi, outRwImage, fillpixel);
        }// GetRoi

        /// <summary>
        /// Set ROI works on a single image taken by ref and changed only through its view; the ref
        /// itself is never reassigned.
        /// </summary>
        [OpAttribute("a8c50c40-43b1-11db-9505-001111211d25",
             Name = "Set ROI",
             Group = "ROI",
             Ignore = true)]
        [Help(HelpLocationImageOps)]
        public void SetRoi(ref Image img, SVRoi roi, int c)
        {
            SVRowWiseImage imgRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(img, 0, 0);

            // The value c follows the ROI in the call, as it does in this method's parameter list.
            ip.SetRoi(imgRwImage, roi, c);
        }// SetRoi

        /// <summary>
        /// Copy ROI carries two regions; in the call srcRoi follows the input view and destRoi
        /// follows the output view.
        /// </summary>
        [OpAttribute("a8efeccf-43b1-11db-bc0f-001111211d25",
             Name = "Copy ROI",
             Group = "ROI",
             Ignore = true)]
        [Help(HelpLocationImageOps)]
        public void CopyRoi(Image input, SVRoi srcRoi,
            ref Image output, SVRoi destRoi)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.CopyRoi(inRwImage, srcRoi, outRwImage, destRoi);
        }// CopyRoi
        #endregion FENDEVO Dependent Required Methods
        #endregion ROI Operators

        #endregion Mask Operations
        #region Image Conditioning


        #region Texture Enhancement
        /// <summary>
        /// SupportOnly = true is set on this and the following SoftMatching_m-backed operators,
        /// which call InteractiveSegWrapper rather than ip.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("F19E0DC4-DBA9-4382-A0A4-FAC2DBA3880A",
                     Name = "Texture Enhancement",
                     Group = "Image",
                     Ignore = false,
                     SupportOnly = true)]
        public void GECoMatrixTextureGeneration(Image input, ref Image output,
            SoftMatching_m.GECoTextureType textureType, int quantLevels, int kernelSize)
        {

            // The texture type, quantLevels and kernelSize have no declared ranges and are
            // forwarded as given after the two views.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The output wrapper is passed by reference, so the texture routine may replace it;
            // any replacement does not flow back to the caller's Image.
            SoftMatching_m.InteractiveSegWrapper.GECOMatrixTextureGen(inRwImage, ref outRwImage,
                                                        textureType, quantLevels, kernelSize);
        }


        /// <summary>
        /// The trim variant adds a single trim input, declared from 0 to 1 with a default of 0.01,
        /// passed last.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("D338FB36-6219-46DE-BFA9-8BEB80DEE294",
            Name = "Trim Texture Enhancement",
            Group = "Image",
            Ignore = false,
            SupportOnly = true)]
        public void GECoMatrixTrimTextureGeneration(Image input, ref Image output,
            SoftMatching_m.GECoTextureType textureType, int quantLevels, int kernelSize,
            [OpInput(MinValue = 0, MaxValue = 1, DefaultValue = 0.01)] float trim)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // As in the plain texture operator, outRwImage goes by ref, and a replacement view
            // would not reach the caller's Image.
            SoftMatching_m.InteractiveSegWrapper.GECOMatrixTrimTextureGen(inRwImage, ref outRwImage,
                                                        textureType, quantLevels, kernelSize, trim);
        }
        #endregion

        #region Coherence Enhancing Diffusion

        /// <summary>
        /// Declared ranges: sigma 0 to 10 with 2.5, iterations 1 to 100 with 15, C 0 to 100 with 1.
        /// </summary>
        [OpAttribute("59855171-0E41-44DD-82E6-41577F829A59",
             Name = "Coherence Enhancing Diffusion",
             Group = "ImageConditioning",
             Ignore = false,
             SupportOnly = true)]
        [Help(HelpLocationImageOps)]
        public void ApplyCoherenceEnhancingDiffusion(Image input, ref Image output,
            [OpInput(MinValue = 0, MaxValue = 10, DefaultValue = 2.5)] float sigma,
            [OpInput(MinValue = 1, MaxValue = 100, DefaultValue = 15)] int iterations,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 1)] float C)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The diffusion step size is fixed and not exposed as an input; with the default of 15
            // iterations, this covers a total diffusion time of 0.015.
            double timestep = 0.001;
            // The fixed timestep is inserted between iterations and C, so the call's argument
            // order differs from this method's parameters.
            SoftMatching_m.InteractiveSegWrapper.ApplyCoherenceEnhancingDiffusion(inRwImage, ref outRwImage,
                                                        sigma, iterations, timestep, C);
        }

        /// <summary>
        /// Ridge Enhancement takes a scale range through scale_min, scale_max and scale_step;
        /// nothing here relates them, so each is forwarded as set.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("BB2264D8-B7A8-4506-ABE1-A2225D8361E6",
             Name = "Ridge Enhancement",
             Group = "ImageConditioning",
             Ignore = false,
             SupportOnly = true)]
        public void ApplyRidgeEnhancementFilter(Image input, ref Image output,
            [OpInput(MinValue = 0, MaxValue = 10, DefaultValue = 0.5)] float beta,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 15)] float C,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 1)] float scale_min,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 8)] float scale_max,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 1)] float scale_step,
            bool enhance_dark_ridge)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The dark-ridge flag has no OpInput attribute and is passed last, after the three
            // scale values.
            SoftMatching_m.InteractiveSegWrapper.ApplyRidgeEnhancementFilter(inRwImage, ref outRwImage,
                                                        beta, C, scale_min, scale_max, scale_step, enhance_dark_ridge);
        }
        #endregion
        #region GraphCut

        /// <summary>
        /// Graph Cut declares three float inputs with ranges and two plain flags; all five follow
        /// the views in the order declared.
        /// </summary>
        [Help(HelpLocationImageOps)]
        [OpAttribute("CE868B5C-CA8D-4690-8790-1A82A726A131",
             Name = "Graph Cut",
             Group = "Segmentation",
             Ignore = false,
             SupportOnly = true)]
        public void ApplyGraphCutSegmentation(Image input, ref Image output,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 5)] float flux_radius,
            [OpInput(MinValue = 0, MaxValue = 10, DefaultValue = 0.05)] float boundary_term_weight,
            [OpInput(MinValue = 0, MaxValue = 10, DefaultValue = 0.02)] float boundary_gaussian_sigma,
            bool use_flux,
            bool use_assymetric_boundary_cos)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // As with the other wrapper calls, the output view goes by ref, so any view returned
            // in its place stays local to this method.
            SoftMatching_m.InteractiveSegWrapper.ApplyGraphCutSegmentation(inRwImage, ref outRwImage,
                                                        flux_radius, boundary_term_weight, boundary_gaussian_sigma,
                                                        use_flux, use_assymetric_boundary_cos);
        }
        #endregion Graph Cut
        #endregion image conditioning 

        #region Gabor Operators

        /// <summary>
        /// Gabor Filter is registered under ImageConditioning and differs from the graph cut method
        /// by parameter list only, so the two resolve as separate overloads.
        /// </summary>
        [OpAttribute("7343475D-65DE-4A73-BC6B-7648615F3A8E",
             Name = "Gabor Filter",
            Group = "ImageConditioning",
            Ignore = false,
            SupportOnly = true)]
        [Help(HelpLocationImageOps)]
        public void ApplyGraphCutSegmentation(Image input, ref Image output,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 1.2f)] float Length,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 2.5)] float Sigma,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 7)] float Period,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 1)] float Amplification,
            [OpInput(MinValue = 0, MaxValue = 100, DefaultValue = 20)] int TotalAngles,
            bool useThinStructuringElement)
        {
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            // In the call the literal 0 sits between Period and Amplification, so inputs after
            // Period shift one place relative to this method's list.
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The literal 0 fills an argument of the Gabor routine that this operator does not
            // expose.
            SoftMatching_m.InteractiveSegWrapper.ApplyGaborFilter(inRwImage, ref outRwImage, Length,
                Sigma, Period, 0, Amplification, TotalAngles, useThinStructuringElement);
        }
        #endregion Gabor Operators


        #region ImageFrequency
        /// <summary>
        /// Process an image to retain only a certain frequency range.
        /// </summary>
        /// <param name="input"> Input Image.</param>
        /// <param name="outputType"> Isolates image frequencies between the fast and slow frequency cut-off values specified.</param>
        /// <param name="output"> Output image after pass-filter application.</param>
        [OpAttribute("7DD2E4D3-6424-4A49-A1E2-5E7E73EB8903",
            Name = "Image Frequency Filter",
            Group = "ImageConditioning",
            Ignore = false, SupportOnly = true)]
        [Help(HelpLocationImageOps)]
        public void ImageFrequencyFilter(Image input,
            FENDEVO.bandPassFrequency outputType,
            ref Image output)
        {
            // No in-place guard is made here; input and output are wrapped and passed as given.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            // The band selection is passed to the native routine as its integer value, so the
            // enum's numeric values must match what that routine expects.
            ip.imageFrequencyIsolation(inRwImage, (int)outputType, outRwImage);
        }
        #endregion ImageFrequency

        #region Detect Spot Filtering
        /// <summary>
        /// Detect bright spots
        /// </summary>
        /// <param name="input"></param>
        /// <param name="kernelSize"></param>
        /// <param name="numAngles"></param>
        /// <param name="output"></param>
        [OpAttribute("D6BD532E-1CC4-4256-9AC0-4D723740419B",
                     Name = "Bright Spot Detection",
                     Group = "ImageConditioning",
                     Ignore = false, SupportOnly = true)]
        [Help(HelpLocationImageOps)]
        public void BrightSpotDetection(Image input, int kernelSize, int numAngles, ref Image output)
        {
            // kernelSize and numAngles declare no ranges, so zero or negative values reach the
            // call unchanged.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.brightSpotDetection(inRwImage, kernelSize, numAngles, outRwImage);
        }

        /// <summary>
        /// Detect dark spots
        /// </summary>
        /// <param name="input"></param>
        /// <param name="kernelSize"></param>
        /// <param name="numAngles"></param>
        /// <param name="output"></param>
        [OpAttribute("664EE3B6-719D-418F-BE52-151A917EBD35",
            Name = "Dark Spot Detection",
            Group = "ImageConditioning",
            Ignore = false, SupportOnly = true)]
        [Help(HelpLocationImageOps)]
        public void DarkSpotDetection(Image input, int kernelSize, int numAngles, ref Image output)
        {
            // Mirrors Bright Spot Detection with the same parameters and order, differing only in
            // the routine it calls.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);
            ip.darkSpotDetection(inRwImage, kernelSize, numAngles, outRwImage);
        }
        #endregion Detect Spot Filtering


        #region Overlap Branch Detection
        /// <summary>
        /// Detect overlapping branch
        /// </summary>
        /// <param name="input"></param>
        /// <param name="skel"></param>
        /// <param name="minOverlap"></param>
        /// <param name="output"></param>
        [Help(HelpLocationImageOps)]
        [OpAttribute("7F15105C-BD60-444F-A31E-83AEDB67DD7D",
             Name = "Overlap Branch Detection",
             Group = "Skeleton",
             Ignore = true)]
        public void OverlappedBranchDetection(Image input, Image skel, int minOverlap, ref Image output)
        {

            // Overlap Branch Detection reads two images, the input and the skeleton, each as its
            // own plane (0, 0) view; minOverlap sits between them and the output.
            SVRowWiseImage inRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            SVRowWiseImage skelRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(skel, 0, 0);
            SVRowWiseImage outRwImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);

            // The three views and minOverlap are passed in this method's order; Ignore = true
            // keeps the operator hidden.
            ip.overlappedBranchDetection(inRwImage, skelRwImage, minOverlap, outRwImage);
        }
        #endregion Overlap Branch Detection

        #endregion



        /// <summary>
        /// CCLabel carries no OpAttribute, so it is a public method rather than a registered
        /// operator in this file; its twelve settings are forwarded with the connectivity first.
        /// </summary>
        public void CCLabel(int connectType, Image input, ref Image output,
            bool getMoment, bool getBestFitEllipseFeatures, int maxObjects, int minSize, int maxSize,
            float minCompactness, float maxCompactness,
            bool limitLabelObjects,
            FENDEVO.OutputImageDepth outputDepth,
            FENDEVO.BoundaryObjectsTreatmentType borderTreatment)
        {
            SVRowWiseImage inImage = FENDEVOManagedInterface.GetSVRowWiseImage(input, 0, 0);
            // Both views are made before the result object is created, so an exception here leaves
            // nothing to dispose.
            SVRowWiseImage outImage = FENDEVOManagedInterface.GetSVRowWiseImage(output, 0, 0);

            // The components result is only needed for the duration of the labeling call and is
            // disposed straight afterwards; the per-object moments and ellipse features it gathers
            // are not returned.
            using(FENDEVO.SVConnComponentsResult result = new FENDEVO.SVConnComponentsResult())
            {
                // The output depth enum is passed as an integer, so its numeric values must match
                // the depth codes the labeling routine expects.
                ip.CCLabelXL(connectType, inImage, outImage, result,
                    (int)outputDepth, getMoment, getBestFitEllipseFeatures, maxObjects, minSize, maxSize,
                    minCompactness, maxCompactness, limitLabelObjects, borderTreatment);
            }
        }
    }
}

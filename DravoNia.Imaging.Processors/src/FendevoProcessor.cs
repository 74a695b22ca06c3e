using System;
using System.Drawing;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using System.ComponentModel;

using FENDEVO;

namespace DravoNia.Imaging.Processors
{
    /// <summary>
    /// This class provides the handling for the operators that the user sees when developing
    /// a model.  As such, this class contains the operators that
    /// provide the image test and measurement functionality.
    /// 
    /// The functionality is provided using the processors from the FENDEVO library
    /// (Image Processors).
    /// </summary>
    public partial class FendevoProcessor : OperatorBound
    {
        #region Helper Strings

        private const string HelpLocationImageOps = "downsamplingandrestore.html";
        private const string HelpLocationFilteringOps = "filteringoperations.html";
        private const string HelpLocationComparisonOps = "comparisonoperations.html";
        private const string HelpLocationBitwiseOps = "bitwiseoperations.html";
        private const string HelpLocationArithmeticOps = "arithmeticoperations.html";
        private const string HelpLocationLabelingOps = "labelingoperations.html";
        private const string HelpLocationLogicalOps = "logicaloperations.html";
        private const string HelpLocationZOIOps = "zoioperations.html";
        private const string HelpLocationMaskRefinementDefinitions = "maskrefinementfunctiondefinitions.html";
        private const string HelpLocationDistanceTransform = "distancetransformoperations.html";
        private const string HelpLocationHistogram = @"histogram_operations.html";
        private const string HelpLocationImageConditionOps = @"imageconditioningoperations.html";
        private const string HelpLocationMorphologicalOps = @"morphologicaloperations.html";
        #endregion Helper Strings

        #region General FENDEVO helper functions
        /// <summary>
        /// Checks the image parameter to ensure it is valid and covers the requested time and Z ranges.
        /// If it's not it throws the appropriate exception. Used by most operators.
        /// </summary>
        /// <param name="image">Image to check.</param>
        public static void CheckImage(Image image, int t, int tLen, int z, int zLen)
        {
            // Null is rejected first so the property reads below never run on a null reference.
            if (image == null)
                throw new ArgumentNullException();
            // An image without data cannot answer the range checks that follow, so validity is
            // tested before coverage.
            if (!image.IsValid)
                throw new ArgumentException("No image data");

            // The ranges are checked against the image itself, so every later GetPixels/SetPixels
            // call with index t..t+tLen-1 and z..z+zLen-1 stays inside the stack.
            if (!image.CoversT(t, tLen))
                throw new ArgumentException("Time range outside of image bounds.");
            if (!image.CoversZ(z, zLen))
                throw new ArgumentException("Z range outside of image bounds.");


        }

        /// <summary>
        /// Checks the two image parameters to ensure they are valid. If not, it throws the appropriate exception.
        /// Used by many operators.  Also checks that the input and output image planes (extents) match and that the
        /// images have the same units
        /// </summary>
        /// <param name="image1">First image to check.</param>
        /// <param name="image2">Second image to check.</param>
        public static void CheckImages(Image image1, Image image2, int t, int tLen, int z, int zLen)
        {
            // Both images must cover the same requested time and Z window before their planes can
            // be compared.
            CheckImage(image1, t, tLen, z, zLen);
            CheckImage(image2, t, tLen, z, zLen);

            // Only the plane count is compared here, not width or height.
            if (image1.NumPlanes != image2.NumPlanes)
                throw new ArgumentException("Incompatible image extents");

            // Units must match exactly, because operators combine pixels one for one and mixed
            // resolutions would pair up pixels that are not at the same place.
            if (!image1.Units.Equals(image2.Units))
                throw new ArgumentException("Incompatible image resolutions");

        }

        /// <summary>
        /// This function ensures that the 'output' image is valid.  The output is either created (if not
        /// already valid) or changed to match the 'input' image.
        ///
        /// This function is commonly used in DravoNiaImageProcessor.cs
        /// </summary>
        /// <param name="output">The output image that we are ensuring is valid (necessary for in-place operations as well (input == output)</param>
        /// <param name="input">The image that defines the units for the other operator output parameters.</param>
        public static void PrepOutput(Image input, ref Image output,
            int t, int tLen, int z, int zLen)
        {
            // no-op, in place operation
            if (input == output) return;

            // new output image needed - hmmm, not good...
            if (output == null || !output.IsValid)
            {
                // A fresh output takes every property from the input, including precision, so its
                // planes hold the same number of bytes per pixel as the input's.
                output = new Image(input.Field, input.IsFixedZ, input.IsFixedT, 
                    input.Location, input.Extent, input.Units,
                    input.Precision, input.ImageType);
            }
            else // Copy units from input to output
            {
                // An existing output keeps its own field, extent and location; only units and
                // image type are brought in line with the input.
                output.Units = input.Units;
                output.ImageType = input.ImageType;
                // preserve 8 or 16 precision
                if ((output.Precision != 8) && (output.Precision != 16))
                {
                    // An output already at 8 or 16 bits keeps that depth, so a caller can pick the
                    // output depth beforehand. Only other precisions are overwritten with the
                    // input's.
                    output.Precision = input.Precision;
                }

            }
        }
        /// <summary>
        /// The offsets returned are the requested start indices t and z. Callers add the loop
        /// counters to them, so plane (z + z2, t + t2) is read and written for every image.
        /// </summary>
        public static void GetOffsets(Image image,
            int t, int tLen, int z, int zLen,
            out int t0, out int z0)
        {
            // Example: t = 3 and z = 1 give t0 = 3 and z0 = 1, whatever image is passed.
            t0 = t;
            z0 = z;
        }
        #endregion

        #region Image Processing
        #region Convert Image to Image Operators

        /// <summary>
        /// Copies the pixel values of an image into the ouput image.
        /// The output image is created if it is necessary (i.e. no valid image exists in output)
        /// </summary>
        /// <param name="input">Input Image that will be copied</param>
        /// <param name="output">Output Image that the pixel values of the input image will be copied into</param>
        [Help(HelpLocationImageOps)]
        [Operator("a78a424f-43b1-11db-9d25-001111211d25",
            Name = "Copy Image", Group = "Image")]
        public void CopyImage(Image input, ref Image output)
        {
            // A null input passes zero lengths here, and CheckImage then throws
            // ArgumentNullException instead of a NullReferenceException being raised at this call.
            CopyImage(input, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// Works on the window of planes [z, z + zLen) by [t, t + tLen). With zLen or tLen equal to
        /// 0 the loops do not run and only the output preparation takes effect.
        /// </summary>
        public void CopyImage(Image input, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            // Validation comes before PrepOutput, so a bad input never creates or changes the
            // output.
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
               input.Precision))
            {
                // One native buffer per image is allocated once and reused for every plane. The
                // using blocks release the native memory even if a plane throws.
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                   output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            // Each plane is loaded into the reused buffer, processed by the
                            // library and written back before the next plane, so only one plane is
                            // held natively at a time.
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.CopyImage(inpimage, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function will copy the input image to the output image while shifting the values
        /// horizontally and vertically.  The shift values may be positive or negative.  The degree 
        /// of shifting is determined by the "xShift" and "yShift" parameters. Positive values cause
        /// the image to shift right or down.  Negative values cause the image to shift left or up.
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="output">Output Image (Shifted Version of input parameter)</param>
        /// <param name="xShift"> Positive (Right) and Negative (Left) shift value</param>
        /// <param name="yShift"> Positive (Down) and Negative (Up) shift value</param>
        [Help(HelpLocationImageOps)]
        [Operator("a7bebfcf-43b1-11db-901e-001111211d25",
            Name = "Shift Image", Group = "Image")]
        // I purposely did not define a region of interest for shifting as it would have caused nasty artifacts
        //    w/ the roi'd image copied and pasted into the "shifted" image
        public void ShiftImage(Image input, ref Image output,
            [Input(MinValue = -1024, MaxValue = 1024, DefaultValue = 0)] int xShift,
            [Input(MinValue = -1024, MaxValue = 1024, DefaultValue = 0)] int yShift,
            int padValue)
        {
            ShiftImage(input, ref output, xShift, yShift, padValue,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The pad value is passed unchanged to the library for every plane.
        /// </summary>
        public void ShiftImage(Image input, ref Image output, int xShift, int yShift, int padValue,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {

                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            // Shift and pad are the same for all planes, so a stack moves as a
                            // whole.
                            ip.ShiftImage(inpimage, outimage, xShift, yShift, padValue);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given an input image and a horizontal shift value, this function will copy the
        /// input image to the output image.  As long as the shift value is not zero,
        /// the output image will be the same size as the input image but will be
        /// cropped and scrolled horizontally.  If the shift value is positive, the image
        /// will be scrolled - from right to left - by this distance.
        /// If the shift value is a negative value then the image will be scrolled
        /// from left to right.
        /// </summary>
        /// <param name="input">Input image that will be horizontally scrolled.</param>
        /// <param name="shift">Integer that defines the number of pixels that the image will be scrolled horizontally.</param>
        /// <param name="output">Output image that is a horizontally scrolled copy of the input image.</param>
        [Operator("a7ee825e-43b1-11db-9318-001111211d25",
            Name = "Scroll Horizontal", Group = "Image", Ignore = true)]
        public void ScrollHorizontal(Image input, int shift, ref Image output)
        {
            ScrollHorizontal(input, shift, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The same shift is applied to every plane in the window.
        /// </summary>
        public void ScrollHorizontal(Image input, int shift, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.ScrollHorizontal(inpimage, shift, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  This function will transpose the input image and return it in the output image.
        ///  A transposed image is a rotation of an image by 90 degrees and is also commonly referred
        ///  to as a matrix transpose.  Strictly speaking, transposing an image that is taller than
        ///  it is wide will actually yield an output image that is WIDER than it is tall.
        /// </summary>
        /// <param name="input">Image that will be transposed.</param>
        /// <param name="output">Transosed copy of the input image.</param>
        [Help(HelpLocationImageOps)]
        [Operator("a81962f0-43b1-11db-a63c-001111211d25",
           Name = "Transpose", Group = "Image")]
        public void Transpose(Image input, ref Image output)
        {
            Transpose(input, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The output buffer is sized from output.Width and output.Height. For a new output these
        /// come from the input, so they are not swapped here.
        /// </summary>
        public void Transpose(Image input, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.Transpose(inpimage, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  This function will transpose the input image and return it in the output image.
        ///  A transposed image is a rotation of an image by 90 degrees and is also commonly referred
        ///  to as a matrix transpose.  Strictly speaking, transposing an image that is taller than
        ///  it is wide will actually yield an output image that is WIDER than it is tall.
        ///  
        ///  This function is overloaded for the operator to accept an input ROI - so that you can
        ///  indicate which portion of the image you would like to transpose.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="roi">Define a region of interest within the limits of the input image.  Only the pixels defined by
        /// this region will be transposed.</param>
        /// <param name="output">Transposed image.</param>
        [Help(HelpLocationImageOps)]
        [Operator("a8444380-43b1-11db-8c3d-001111211d25",
            Name = "Transpose", Group = "Image", Ignore = true)]
        public void Transpose(Image input, SVRoi roi, ref Image output)
        {
            Transpose(input, roi, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The same ROI is used for every plane of the window.
        /// </summary>
        public void Transpose(Image input, SVRoi roi, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.Transpose(inpimage, roi, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This operator will crop the input image based upon the 
        /// current Region of Interest (ROI).
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="output">Output image.</param>
        [Operator("a86f240f-43b1-11db-8738-001111211d25", 
        Name = "Crop Image", Group = "Image", Ignore = true)]
        public void CropImage(Image input, ref Image output)
        {
            CropImage(input, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The output buffer size comes from the output image, so its extent sets how much of each
        /// cropped plane can be stored.
        /// </summary>
        public void CropImage(Image input, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.CropImage(inpimage, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function will convert the bit depth of an 8-bit or 16-bit input image
        /// to 8-bit and then exports this converted input image to the output variable.
        /// </summary>
        /// <param name="input">Input image whose bit depth will be converted.</param>
        /// <param name="output">Resampled input image at 8-bit depth.</param>
        /// <param name="mappingType">The function used to convert the bit depth (anchors,
        /// linear, quadratic, cubic, sin, arctan, etc.</param>
        [Operator("f1f75d95-acda-11db-8a71-001111211d25", 
            Name = "Convert Image Depths", Group = "Image", NoInPlace = true)]
        public void ConvertImageDepths(Image input, FENDEVO.ImageMappingType mappingType,
            [Input(IgnoreDepth = true)] ref Image output)
        {
            ConvertImageDepths(input, mappingType, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// Only 8- and 16-bit inputs are converted, and always to 8-bit. Any other precision
        /// returns without writing any planes.
        /// </summary>
        public void ConvertImageDepths(Image input, FENDEVO.ImageMappingType mappingType,
            ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            // PrepOutput runs before the in-place test. It returns early when input == output, so
            // the in-place case below is left unchanged.
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // In place is refused because the output depth is forced to 8 bits, which would change
            // the input it is still reading from.
            if (input == output)
            {
                LogMessenger.Default.WarningWithDialog(
                    "In-place operation is invalid for this function.");
                return;
            }
            else if (input.Precision == Image.ImagePrecision.Prec8bits ||
                 input.Precision == Image.ImagePrecision.Prec16bits)
            {
                // The precision is set before the output native buffer is created, so that buffer
                // is allocated at 8 bits per pixel.
                output.Precision = Image.ImagePrecision.Prec8bits;
            }
            else
            {
                // Other precisions return silently. The output has already been created or retyped
                // by PrepOutput by this point.
                return;
            }

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.ConvertImageDepths(inpimage, mappingType, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function will convert variable precision (value) of maxRange1 and minRange1 to
        /// those of maxRange2 and minRange2.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="sourceMin">Minimum range of input image.</param>
        /// <param name="destMin">Mimimum range of output image.</param>
        /// <param name="sourceMax">Maximum range of input image.</param>
        /// <param name="destMax">Maximum range of output image.</param>
        /// <param name="output">Output image.</param>
        [Operator("E621DA26-2517-4afb-B123-5E29F5CE3243",
            Name = "Convert Image Depths", Group = "Image", NoInPlace = true)]
        public void ConvertImageDepths(Image input,
            int sourceMin, int destMin, int sourceMax, int destMax,
            [Input(IgnoreDepth = true)] ref Image output)
        {
            ConvertImageDepths(input, sourceMin, destMin, sourceMax, destMax, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// Only 16-bit to 8-bit is supported. An 8-bit input throws, unlike the mapping-type
        /// overload, which converts it.
        /// </summary>
        public void ConvertImageDepths(Image input,
            int sourceMin, int destMin, int sourceMax, int destMax,
            ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            if (input == output)
            {
                LogMessenger.Default.WarningWithDialog(
                    "In-place operation is invalid for this function.");
                return;
            }
            else if (input.Precision == Image.ImagePrecision.Prec16bits)
            {
                // Set before the output buffer is created so the buffer is allocated at one byte
                // per pixel.
                output.Precision = Image.ImagePrecision.Prec8bits;
            }
            else
            {
                throw new ArgumentException(
                    "8-to-16 bit conversion currently not supported.");
            }

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            // The range values are passed as given for every plane; their order is
                            // checked by the library, not here.
                            ip.ConvertImageDepths(inpimage,
                                sourceMin, destMin, sourceMax, destMax, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert the Input image to an output image of 16 bit precision.
        /// </summary>
        /// <param name="input">Input Image</param>
        /// <param name="output">Output Image</param>
        [Operator("0D0A26C9-8C67-4171-A0F3-547FE1CADCF5",
            Name = "Convert To 16-bit", Group = "Image", NoInPlace = true)]
        [Help(HelpLocationImageOps)]
        public void ConvertTo16Bit(Image input, ref Image output)
        {
            ConvertTo16Bit(input, ref output,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The in-place test comes before CheckImage. Two null images therefore compare equal and
        /// produce the warning rather than an ArgumentNullException.
        /// </summary>
        public void ConvertTo16Bit(Image input, ref Image output,
            int t, int tLen,
            int z, int zLen)
        {
            if (input == output)
            {
                LogMessenger.Default.WarningWithDialog(
                    "Invalid inplace 16 bit conversion attempted");
                return;
            }
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);
            // The depth is forced after PrepOutput, which would otherwise keep an existing 8-bit
            // output at 8 bits.
            output.Precision = DravoNia.Imaging.Image.ImagePrecision.Prec16bits;

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                   output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            // The widening happens in the copy, because the output buffer was
                            // created at 16 bits while the input buffer has the input's depth.
                            ip.CopyImage(inpimage, outimage);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This operator converts red, green and blue input images into hue, saturation and intensity images.
        /// </summary>
        /// <param name="R">Red input image.</param>
        /// <param name="G">Green input image.</param>
        /// <param name="B">Blue input image.</param>
        /// <param name="H">Hue output image.</param>
        /// <param name="S">Saturation output image.</param>
        /// <param name="I">Intensity output image.</param>
        [Operator("63C3CB52-0448-4ef0-B59E-4895E0D859B4", 
            Name = "Convert RGB To HSI", Group = "Image")]
        public void ConvertRgbToHsi(Image R, Image G, Image B,
            ref Image H, ref Image S, ref Image I)
        {
            ConvertRgbToHsi(R, G, B, ref H, ref S, ref I,
                0, R != null ? R.Span : 0,
                0, R != null ? R.Depth : 0);
        }
        /// <summary>
        /// All three inputs are checked for the same window, but only R sets the output properties
        /// and the default lengths.
        /// </summary>
        public void ConvertRgbToHsi(Image R, Image G, Image B,
            ref Image H, ref Image S, ref Image I,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(R, t, tLen, z, zLen);
            CheckImage(G, t, tLen, z, zLen);
            CheckImage(B, t, tLen, z, zLen);
            // Each output is prepared from R. When an output is the same object as R, PrepOutput
            // leaves it untouched.
            PrepOutput(R, ref H, t, tLen, z, zLen);
            PrepOutput(R, ref S, t, tLen, z, zLen);
            PrepOutput(R, ref I, t, tLen, z, zLen);

            // offsets into input and output images
            int rt, rz;
            GetOffsets(R, t, tLen, z, zLen, out rt, out rz);
            int gt, gz;
            GetOffsets(G, t, tLen, z, zLen, out gt, out gz);
            int bt, bz;
            GetOffsets(B, t, tLen, z, zLen, out bt, out bz);
            int ht, hz;
            GetOffsets(H, t, tLen, z, zLen, out ht, out hz);
            int st, sz;
            GetOffsets(S, t, tLen, z, zLen, out st, out sz);
            int it, iz;
            GetOffsets(I, t, tLen, z, zLen, out it, out iz);

            // move image planes
            using (SVImage rimage = new SVImage(R.Width, R.Height,
                R.Precision))
            {
                using (SVImage gimage = new SVImage(G.Width, G.Height,
                    G.Precision))
                {
                    using (SVImage bimage = new SVImage(B.Width, B.Height,
                        B.Precision))
                    {
                        using (SVImage himage = new SVImage(H.Width, H.Height,
                            H.Precision))
                        {
                            using (SVImage simage = new SVImage(S.Width, S.Height,
                                S.Precision))
                            {
                                using (SVImage iimage = new SVImage(I.Width, I.Height,
                                    I.Precision))
                                {
                                    for (int z2 = 0; z2 < zLen; ++z2)
                                    {
                                        for (int t2 = 0; t2 < tLen; ++t2)
                                        {
                                            rimage.SetData(R.GetPixels(rz + z2, rt + t2, true));
                                            gimage.SetData(G.GetPixels(gz + z2, gt + t2, true));
                                            bimage.SetData(B.GetPixels(bz + z2, bt + t2, true));
                                            // The current output contents are loaded too, so the
                                            // library gets fully set buffers for H, S and I,
                                            // including when an output is the same image as an
                                            // input.
                                            himage.SetData(H.GetPixels(hz + z2, ht + t2, true));
                                            simage.SetData(S.GetPixels(sz + z2, st + t2, true));
                                            iimage.SetData(I.GetPixels(iz + z2, it + t2, true));
                                            ip.ConvertRgbToHsi(rimage, gimage, bimage, himage, simage, iimage);
                                            // The three outputs are written only after the call,
                                            // so an output that is also an input is read before it
                                            // is overwritten.
                                            H.SetPixels(hz + z2, ht + t2, himage.GetData());
                                            S.SetPixels(sz + z2, st + t2, simage.GetData());
                                            I.SetPixels(iz + z2, it + t2, iimage.GetData());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region ROI operations.

        /// <summary>
        /// This operator extract new image for the selected region from input and assigned to output
        /// with the size of the selected region.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="srcRoi">Source ROI.</param>
        /// <param name="output">Output image.</param>
        /// <param name="fillpixel">Fill pixel value.</param>
        [Operator("a89a2bb0-43b1-11db-9220-001111211d25",
            Name = "Get ROI", Group = "ROI", Ignore = true)]
        public void GetRoi(Image input, FENDEVO.SVRoi srcRoi, ref Image output, int fillpixel)
        {
            GetRoi(input, srcRoi, ref output, fillpixel,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The fill pixel value is passed to the library with the ROI for every plane.
        /// </summary>
        public void GetRoi(Image input, FENDEVO.SVRoi srcRoi, ref Image output, int fillpixel,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.GetRoi(inpimage, srcRoi, outimage, fillpixel);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This operator sets intersection of input image with selected region to zero.
        /// And output image is extracted from the selected region.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="roi">Region for extract.</param>
        /// <param name="c">Input color.</param>
        /// <param name="output">Output image.</param>
        [Operator("a8c50c40-43b1-11db-9505-001111211d25",
            Name = "Set ROI", Group = "ROI", Ignore = true)]
        public void SetRoi(Image input, ref Image output, FENDEVO.SVRoi roi, int c)
        {
            SetRoi(input, ref output, roi, c,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The colour value c is passed with the ROI to the library for every plane.
        /// </summary>
        public void SetRoi(Image input, ref Image output, FENDEVO.SVRoi roi, int c,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.CopyImage(inpimage, outimage);
                            ip.SetRoi(outimage, roi, c);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This operator extract new image for the selected region from input and assigned to output
        /// with the size of the selected region.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="destRoi">Destination ROI.</param>
        /// <param name="srcRoi">Source ROI.</param>
        [Operator("a8efeccf-43b1-11db-bc0f-001111211d25", Name = "Copy ROI", Group = "ROI", Ignore = true)]
        public void CopyRoi(Image input, FENDEVO.SVRoi srcRoi, ref Image output, FENDEVO.SVRoi destRoi)
        {
            CopyRoi(input, srcRoi, ref output, destRoi,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        /// <summary>
        /// The source and destination ROIs are the same for every plane of the window.
        /// </summary>
        public void CopyRoi(Image input, FENDEVO.SVRoi srcRoi, ref Image output, FENDEVO.SVRoi destRoi,
            int t, int tLen,
            int z, int zLen)
        {
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref output, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(output, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage inpimage = new SVImage(input.Width, input.Height,
                input.Precision))
            {
                using (SVImage outimage = new SVImage(output.Width, output.Height,
                    output.Precision))
                {
                    for (int z2 = 0; z2 < zLen; ++z2)
                    {
                        for (int t2 = 0; t2 < tLen; ++t2)
                        {
                            inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                            ip.CopyRoi(inpimage, srcRoi, outimage, destRoi);
                            output.SetPixels(oz + z2, ot + t2, outimage.GetData());
                        }
                    }
                }
            }
        }
        #endregion
        #region Image Labeling Operators

        /// <summary>
        /// This function will convert the input mask into splices based upon whether or not pixels are connected.
        /// </summary>
        /// <param name="connectType">The connection type (8 = 8 - connected, 4 = 4 - connected)</param>
        /// <param name="input">Input image.</param>
        /// <param name="labeling">Labeled image.</param>
        /// <param name="getMoment">Store moment features?  Set to true to yes, false for no</param>
        /// <param name="minSize">The minimum feasible size of a labeled region.  This makes the connection calculations more efficient</param>
        /// <param name="maxObjects">The maximum number of objects/labeled regions that can be identified in the image.  This makes the connection calculations more efficient</param>
        /// <param name="getBestFitEllipseFeatures">Enable the collection of the best fit ellipse features?</param>
        /// <param name="maxSize">The maximum feasible size of a labeled region.  This makes the connection calculations more efficient</param>
        /// <param name="maxCompactness">Maximum compacteness for identified regions.  This removes any regions that do not match the minimum and maximum compactness</param>
        /// <param name="minCompactness">Miniumum compacteness for identified regions.  This removes any regions that do not match the minimum and maximum compactness</param>
        /// <param name="limitLabelObjects">Limit the maximum number of object labels?  If yes set to true</param>
        public void CCLabel(int connectType, Image input, ref Image labeling, 
            bool getMoment, bool getBestFitEllipseFeatures, 
            int maxObjects, int minSize, int maxSize, 
            float minCompactness, float maxCompactness, 
            bool limitLabelObjects,
            int t, int tLen,
            int z, int zLen)
        {
            // The labeling is prepared from the input, so it starts with the input's depth unless
            // it was already 8 or 16 bits.
            CheckImage(input, t, tLen, z, zLen);
            PrepOutput(input, ref labeling, t, tLen, z, zLen);

            // offsets into input and output images
            int it, iz;
            GetOffsets(input, t, tLen, z, zLen, out it, out iz);
            int ot, oz;
            GetOffsets(labeling, t, tLen, z, zLen, out ot, out oz);

            // A single result object is shared by all planes, so it holds what the library last
            // wrote into it.
            using (SVConnComponentsResult resPtr =
                new SVConnComponentsResult())
            {
                // move image planes
                using (SVImage inpimage = new SVImage(input.Width, input.Height,
                    input.Precision))
                {
                    using (SVImage outimage = new SVImage(labeling.Width, labeling.Height,
                        labeling.Precision))
                    {
                        // Records whether any plane has come back at 16 bits. From then on every
                        // plane of the labeling must be stored at 16 bits so the whole stack has
                        // one precision.
                        bool changedOutputPrecision = false;
                        for (int z2 = 0; z2 < zLen; ++z2)
                        {
                            for (int t2 = 0; t2 < tLen; ++t2)
                            {
                                inpimage.SetData(input.GetPixels(iz + z2, it + t2, true));
                                // The current labeling precision is passed so the library knows
                                // the depth of the buffer it writes into. The boundary treatment
                                // is left at the enum default.
                                ip.CCLabel(connectType, inpimage, outimage, resPtr, labeling.Precision,
                                   getMoment, getBestFitEllipseFeatures,
                                   maxObjects, minSize, maxSize, minCompactness, maxCompactness,
                                   limitLabelObjects, default(FENDEVO.BoundaryObjectsTreatmentType));
                                byte[] data = outimage.GetData();

                                // Bytes per pixel of the returned plane. Example: a 640 x 480
                                // plane of 614400 bytes gives 2, so it is 16-bit; one of 307200
                                // bytes gives 1.
                                bool imageIs16 = (data.Length / (outimage.Width * outimage.Height) == 2);

                                if (imageIs16)
                                {
                                    // Only the first 16-bit plane triggers the conversion. Planes
                                    // already written at 8 bits are widened up to this plane
                                    // before the precision changes, so earlier and later planes
                                    // match.
                                    if (!changedOutputPrecision)
                                    {
                                        System.Console.WriteLine("CCLabel: Converted {0} to 16-bit", labeling.Name);
                                        Force16UpTo(labeling, z2, t2, oz, ot);
                                        // The precision is changed after the earlier planes are
                                        // widened, so those planes are still read at their old
                                        // depth.
                                        labeling.Precision = DravoNia.Imaging.Image.ImagePrecision.Prec16bits;
                                        changedOutputPrecision = true;
                                    }
                                }
                                // zero-pad from previous 16-bit labeling, as necessary.
                                else if (changedOutputPrecision)
                                    data = ByteUtil.SpliceInNullMsb(data);

                                // Written after any widening, so the data length matches the
                                // labeling precision at this point.
                                labeling.SetPixels(oz + z2, ot + t2, data);
                            }
                        }

                        // If no plane needed 16 bits but the labeling came in at 16 bits, it is
                        // stored as 8-bit, which keeps labelings at the smallest depth that holds
                        // every label.
                        if (!changedOutputPrecision && labeling.Precision == Image.ImagePrecision.Prec16bits)
                            labeling.Precision = Image.ImagePrecision.Prec8bits;
                    }
                }
            }
        }

        /// <summary>
        /// This operator generates stretched binary representations of the input images into image labeling by using connected components labeling algorithm
        /// </summary>
        /// <param name="connectType">The neighborhood connectivity to use to see if pixels are connected</param>
        /// <param name="mask">Mask Input Image</param>
        /// <param name="background">Background Input Image (same size as Mask Image)</param>
        /// <param name="minSize">Minimum size of an identified object or region</param>
        /// <param name="maxSize">Maximum size of an identified object or region</param>
        /// <param name="labeling">Output Image of IDs for the Regions of Interest (the objects)</param>
        /// <param name="maxObjects">Maximum number of objects to find in the Mask</param>
        /// <param name="minMean">Minimum allowable pixel intensity for a pixel to be considered part of a region/object</param>
        /// <param name="maxMean">Maximum allowable pixel intensity for a pixel to be considered part of a region/object</param>
        /// <param name="minStdev">Minimum allowable standard deviation for a pixel to be considered part of a region/object</param>
        /// <param name="maxStdev">Maximum allowable standard deviation for a pixel to be considered part of a region/object</param>
        /// <param name="minPixelSum">Minimum cumulative pixel value sum for a region/object</param>
        /// <param name="maxPixelSum">Maximum cumulative pixel value sum for a region/object</param>
        /// <param name="limitLabelObjects">Limit the total number of object labels in the output?</param>
        public void CCLabel(int connectType,
            Image mask, Image background, ref Image labeling, 
            int maxObjects, int minSize, int maxSize,
            float minMean, float maxMean, float minStdev, float maxStdev,
            int minPixelSum, int maxPixelSum, bool limitLabelObjects,
            int t, int tLen,
            int z, int zLen)
        {
            // Mask and background must both cover the window. The labeling takes its properties
            // from the mask.
            CheckImage(mask, t, tLen, z, zLen);
            CheckImage(background, t, tLen, z, zLen);
            PrepOutput(mask, ref labeling, t, tLen, z, zLen);

            // offsets into input and output images
            int mt, mz;
            GetOffsets(mask, t, tLen, z, zLen, out mt, out mz);
            int bt, bz;
            GetOffsets(background, t, tLen, z, zLen, out bt, out bz);
            int ot, oz;
            GetOffsets(labeling, t, tLen, z, zLen, out ot, out oz);

            // move image planes
            using (SVImage msk = new SVImage(mask.Width, mask.Height,
               mask.Precision))
            {
                using (SVImage bck = new SVImage(background.Width, background.Height,
                   background.Precision))
                {
                    using (SVImage outimage = new SVImage(labeling.Width, labeling.Height,
                       labeling.Precision))
                    {
                        // Same depth rule as the other overload: one 16-bit plane moves the whole
                        // labeling to 16 bits.
                        bool changedOutputPrecision = false;
                        for (int z2 = 0; z2 < zLen; ++z2)
                        {
                            for (int t2 = 0; t2 < tLen; ++t2)
                            {
                                msk.SetData(mask.GetPixels(mz + z2, mt + t2, true));
                                bck.SetData(background.GetPixels(mz + z2, mt + t2, true));
                                ip.CCLabel(connectType, msk, bck, outimage, labeling.Precision,
                                   maxObjects, minSize, maxSize,
                                   minMean, maxMean, minStdev, maxStdev,
                                   minPixelSum, maxPixelSum,
                                   limitLabelObjects);
                                byte[] data = outimage.GetData();

                                // Bytes per pixel is measured against the background buffer's
                                // width and height, so that buffer must have the same pixel count
                                // as the labeling.
                                bool imageIs16 = (data.Length / (bck.Width * bck.Height) == 2);

                                if (imageIs16)
                                {
                                    if (!changedOutputPrecision)
                                    {
                                        // Earlier 8-bit planes are widened before the precision
                                        // changes, so they are still read at 8 bits.
                                        Force16UpTo(labeling, z2, t2, oz, ot);
                                        labeling.Precision = DravoNia.Imaging.Image.ImagePrecision.Prec16bits;
                                        changedOutputPrecision = true;
                                    }
                                }
                                // zero-pad from previous 16-bit labeling, as necessary.
                                else if (changedOutputPrecision)
                                    data = ByteUtil.SpliceInNullMsb(data);

                                labeling.SetPixels(oz + z2, ot + t2, data);
                            }
                        }

                        // Falls back to 8 bits when no plane needed the wider range.
                        if (!changedOutputPrecision && labeling.Precision == Image.ImagePrecision.Prec16bits)
                            labeling.Precision = Image.ImagePrecision.Prec8bits;
                    }
                }
            }
        }

        /// <summary>
        /// Uses logic where connections are determined by the pixel immediately above, below, to the right and to the left
        /// respectively.  The input mask is labeled splices and the function generates stretched binary representations of the
        /// input image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="labeling">Labeled image.</param>
        [Operator("a91acd5e-43b1-11db-aa09-001111211d25", Name = "Labeling (4-Connected)", Group = "Labeling")]
        [Help(HelpLocationLabelingOps)]
        public void Labeling4(Image input, ref Image labeling)
        {
            // The feature collection is off and the size and object limits are passed as -1, so
            // this form labels with the library's defaults for those limits. Compactness bounds
            // are 0 and object limiting is off.
            CCLabel(4, input, ref labeling,
                false, false, -1, -1, -1, 0, 0, false,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }

        /// <summary>
        /// Uses logic where connections are determined by the pixel immediately above, below, to the right and to the left
        /// respectively.  The input mask is labeled splices and the function generates stretched binary representations of the
        /// input image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="labeling">Labeled image.</param>
        /// <param name="maxObjects">The maximum number of objects/labeled regions that can be identified in the image.  This makes the connection calculations more efficient</param>
        /// <param name="minSize">The minimum feasible size of a labeled region.  This makes the connection calculations more efficient</param>
        /// <param name="maxSize">The maximum feasible size of a labeled region.  This makes the connection calculations more efficient</param>
        /// <param name="minCompactness">Miniumum compacteness for identified regions.  This removes any regions that do not match the minimum and maximum compactness</param>
        /// <param name="maxCompactness">Maximum compacteness for identified regions.  This removes any regions that do not match the minimum and maximum compactness</param>
        [Operator("a970b591-43b1-11db-bb18-001111211d25", 
        Name = "Labeling (4-Connected)", Group = "Labeling")]
        [Help(HelpLocationLabelingOps)]
        public void Labeling4(Image input, ref Image labeling,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)] int maxObjects,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)]int minSize,
            [Input(MinValue = -1, MaxValue = 1000000, DefaultValue = -1)]int maxSize,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0)] float minCompactness,
            [Input(MinValue = -1, MaxValue = 1, DefaultValue = 0)] float maxCompactness)
        {
            // Moments and best-fit ellipse features are always collected here. The limits come
            // from the user, within the ranges set by the Input attributes; -1 is both the lowest
            // allowed value and the default.
            CCLabel(4, input, ref labeling,
                true, true, maxObjects, minSize, maxSize,
                minCompactness, maxCompactness, false,
                0, input != null ? input.Span : 0,
                0, input != null ? input.Depth : 0);
        }
        #endregion
        #endregion
    }
}

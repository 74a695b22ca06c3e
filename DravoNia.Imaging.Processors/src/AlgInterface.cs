/*
 * Runs two shading operations plane by plane over a range of z-slices and time points of an image,
 * writing each result plane into an output image. Each operator has a short overload that covers
 * the whole image and delegates to a ranged overload. The ranged overload passes the range to
 * FendevoProcessor for checking, prepares the output and gets start offsets for both images. It
 * then reuses one source and one target SVImage buffer for every plane: copy the plane in, run the
 * wrapper algorithm, copy the result out.
 */
using System;
using System.Drawing;
using DravoNia.Imaging;
using DravoNia.Modeling;
using FENDEVO;
using AlgInterface_m;

namespace DravoNia.Imaging.Processors
{
    public class AlgInterface : OperatorBound
    {
        /// <summary>
        /// Declares the "Misc" group that both operators below name through Group = "Misc".
        /// </summary>
        [OpGroup(Name = "Misc", Description = "Miscellaneous Operations")]
        public string UtilityGroup = "Misc";

        #region Shading Processing
        [OperatorAttribute("F7D7B369-E658-49e7-92AA-BD2716011C1C", Name = "Shading Confidence Image", Group = "Misc", Ignore = true)]
        public void CreateShadingConfidenceImage(Image input, [Input(MinValue = 1, MaxValue = 10000, DefaultValue = 25)] int maxSize, ref Image output)
        {
            // Covers every time point (Span) and every slice (Depth) from index 0; with a null
            // input both lengths become 0, and the input is still passed on to the ranged
            // overload.
            CreateShadingConfidenceImage(input, maxSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth);
        }

        public void CreateShadingConfidenceImage(Image input, [Input(MinValue = 1, MaxValue = 10000, DefaultValue = 25)] int maxSize, ref Image output, int t, int tLen, int z, int zLen)
        {
             // Only maxSize comes from the caller; the grid and maximum-image-size fractions are
             // fixed here.
             float gridPercentage = 0.02f;
             float maxImageSizePercentage = 0.05f;

            FendevoProcessor.CheckImage(input, t, tLen, z, zLen);
            FendevoProcessor.PrepOutput(input, ref output, t, tLen, z, zLen);


            int sourceTOffset, sourceZOffset;
            // Offsets are read separately from input and output, and the loop indices i and j are
            // added to each.
            FendevoProcessor.GetOffsets(input, t, tLen, z, zLen, out sourceTOffset, out sourceZOffset);

            int targetTOffset, targetZOffset;
            FendevoProcessor.GetOffsets(output, t, tLen, z, zLen, out targetTOffset, out targetZOffset);

            // Both buffers are sized to one full plane, reused for every iteration and disposed
            // once the loops finish.
            using (SVImage sourceSVImage = new SVImage(input.Width, input.Height, input.Precision),
                targetSVImage = new SVImage(output.Width, output.Height, output.Precision))
            {
                // Slices are the outer loop and time points the inner one: with zLen 2 and tLen 3
                // the order is (z0,t0), (z0,t1), (z0,t2), (z1,t0), and so on.
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                       sourceSVImage.SetData(input.GetPixels(sourceZOffset + i, sourceTOffset + j, true));

                        SVCellAlgInterfaceWrapper.CreateShadingConfidenceImage(sourceSVImage, 
                            maxSize, 
                            gridPercentage,
                            maxImageSizePercentage,
                            targetSVImage);

                        // The result is copied out before the next iteration overwrites
                        // targetSVImage.
                        output.SetPixels(targetZOffset + i, targetTOffset + j, targetSVImage.GetData());
                    }
                }
            }
        }

        [OperatorAttribute("2BDF98F7-E7AD-44A4-8990-A40BF1344272", Name = "Shading Mask", Group = "Misc", Ignore = true)]
        public void createShadingMask(Image input, [Input(MinValue = 1, MaxValue = 10000, DefaultValue = 25)] int maxSize, ref Image output)
        {
            // Same whole-image delegation as the confidence operator above.
            createShadingMask(input, maxSize, ref output, 0, input == null ? 0 : input.Span, 0, input == null ? 0 : input.Depth);
        }

        public void createShadingMask(Image input, [Input(MinValue = 1, MaxValue = 10000, DefaultValue = 25)] int maxSize, ref Image output, int t, int tLen, int z, int zLen)
        {
            float gridPercentage = 0.02f;
            float maxImageSizePercentage = 0.05f;

            // These filter settings and the subtraction value are fixed and go only to the mask
            // algorithm.
            int halfFilterSize = 15;
            int halfKalmanFilterSize = 27;
            int valueToSubtract = 50;

            FendevoProcessor.CheckImage(input, t, tLen, z, zLen);
            FendevoProcessor.PrepOutput(input, ref output, t, tLen, z, zLen);


            int sourceTOffset, sourceZOffset;
            FendevoProcessor.GetOffsets(input, t, tLen, z, zLen, out sourceTOffset, out sourceZOffset);

            int targetTOffset, targetZOffset;
            FendevoProcessor.GetOffsets(output, t, tLen, z, zLen, out targetTOffset, out targetZOffset);

            using (SVImage sourceSVImage = new SVImage(input.Width, input.Height, input.Precision),
                targetSVImage = new SVImage(output.Width, output.Height, output.Precision))
            {
                for (int i = 0; i < zLen; i++)
                {
                    for (int j = 0; j < tLen; j++)
                    {
                        sourceSVImage.SetData(input.GetPixels(sourceZOffset + i, sourceTOffset + j, true));

                        SVCellAlgInterfaceWrapper.CreateShadingMask(sourceSVImage,
                            maxSize,
                            gridPercentage,
                            maxImageSizePercentage,
                            halfFilterSize,
                            halfKalmanFilterSize,
                            valueToSubtract,
                            targetSVImage);

                        // Each mask plane lands at the output position matching its source plane.
                        output.SetPixels(targetZOffset + i, targetTOffset + j, targetSVImage.GetData());
                    }
                }
            }
        }
        #endregion
    }
}

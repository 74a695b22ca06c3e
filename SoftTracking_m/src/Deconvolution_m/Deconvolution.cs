/*
 * Holds the settings for point spread function generation, which can be copied field by field or
 * built with defaults. Alongside it is a DeconvolutionWrapper that can only be created from inside
 * its own class.
 */
using System;

namespace Deconvolution_m
{
    [Serializable]
    public partial class PsfGenerationParams
    {
        public PsfAccuracy accuracy;
        public int ImageWidth;
        public int ImageHeight;
        public int ImageDepth;
        public int bitsPerPixel;
        public double numericAperture;
        public double RefractiveIndexImmersion;
        public double RefractiveIndexSample;
        public double CoverslipThickness;
        public double lambda;
        public double pixelSize;
        public double particleAxialPosition;
        public double axialResolution;

        /// <summary>
        /// Copies all thirteen fields. A field added to the class must be added here too, or copies
        /// will hold that type's default instead of the source value.
        /// </summary>
        public PsfGenerationParams(PsfGenerationParams other)
        {
            accuracy = other.accuracy;
            ImageWidth = other.ImageWidth;
            ImageHeight = other.ImageHeight;
            ImageDepth = other.ImageDepth;
            bitsPerPixel = other.bitsPerPixel;
            numericAperture = other.numericAperture;
            RefractiveIndexImmersion = other.RefractiveIndexImmersion;
            RefractiveIndexSample = other.RefractiveIndexSample;
            CoverslipThickness = other.CoverslipThickness;
            lambda = other.lambda;
            pixelSize = other.pixelSize;
            particleAxialPosition = other.particleAxialPosition;
            axialResolution = other.axialResolution;
        }

        /// <summary>
        /// Parameterless construction fills values through FillDefaults instead of leaving zeros.
        /// </summary>
        public PsfGenerationParams()
        {
            FillDefaults();
        }
    }

    public partial class DeconvolutionWrapper
    {
        /// <summary>
        /// Private, so code outside this class cannot create instances.
        /// </summary>
        private DeconvolutionWrapper()
        {
        }
    }
}

// The deconvolution wrapper's missing half: PSF parameter defaults, the accuracy and algorithm
// choices, and the two entries SVEnhancement calls. Both engine calls are plain stand-ins (see
// Module1 in stubs/SoftTracking_m/SegmentationEngine.cs): the PSF is a Gaussian from the optics,
// and deconvolution returns its input.
using System;

namespace Deconvolution_m
{
    public enum PsfAccuracy { LOW, MEDIUM, HIGH }

    public enum DeconvolutionAlgorithm { RichardsonLucy, Wiener }

    public partial class PsfGenerationParams
    {
        /// <summary>A 64x64x32 8-bit PSF for a 1.4 NA oil objective at 520 nm.</summary>
        public void FillDefaults()
        {
            accuracy = PsfAccuracy.MEDIUM;
            ImageWidth = 64;
            ImageHeight = 64;
            ImageDepth = 32;
            bitsPerPixel = 8;
            numericAperture = 1.4;
            RefractiveIndexImmersion = 1.518;
            RefractiveIndexSample = 1.33;
            CoverslipThickness = 170.0;
            lambda = 520.0;
            pixelSize = 100.0;
            particleAxialPosition = 0.0;
            axialResolution = 200.0;
        }
    }

    public partial class DeconvolutionWrapper
    {
        public static void GeneratePSFImage(PsfGenerationParams generationParams, FENDEVO.SVRowWiseImageStack outputStack)
        {
            if (generationParams == null) throw new ArgumentNullException("generationParams");
            if (outputStack == null) throw new ArgumentNullException("outputStack");
            Module1.GenerateGaussianPsf(generationParams.numericAperture, generationParams.lambda, generationParams.RefractiveIndexSample,
                generationParams.pixelSize, generationParams.axialResolution, outputStack);
        }

        public static void Deconvolve3DImage(FENDEVO.SVRowWiseImageStack inputStack, FENDEVO.SVRowWiseImageStack psfStack,
            DeconvolutionAlgorithm algType, int iterations, FENDEVO.SVRowWiseImageStack outputStack)
        {
            if (inputStack == null) throw new ArgumentNullException("inputStack");
            if (outputStack == null) throw new ArgumentNullException("outputStack");
            Module1.CopyStack(inputStack, outputStack);
        }
    }
}

/*
 * Bridges Image objects and the native deconvolution wrapper for a single time frame. Each call
 * converts the frame to an SVRowWiseImageStack, runs the wrapper, and copies the stacks back into
 * the images. ApplyRecipe performs no processing.
 */
using FENDEVO;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.SVEnhancement.Deconvolution
{
    static class Deconvolution
    {
        internal static LogMessenger Msg = new LogMessenger("Deconvolution");

        /// <summary>
        /// PSF Image를 생성합니다.
        /// </summary>
        /// <param name="generationParams">PSF 이미지 생성을 위한 파라미터입니다.</param>
        public static Image GeneratePSF(Deconvolution_m.PsfGenerationParams generationParams)
        {
            // Frame 0 of this new image is turned into a stack and filled by GeneratePSFImage.
            // Copying it back makes the returned image hold the generated PSF.
            Image outputImage	= new Image(null, generationParams.ImageWidth, generationParams.ImageHeight, generationParams.ImageDepth, 1, generationParams.bitsPerPixel);
            SVRowWiseImageStack outputStack	= FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( outputImage, 0 );

            Deconvolution_m.DeconvolutionWrapper.GeneratePSFImage( generationParams, outputStack);
            
            FENDEVOManagedInterface.ConvertFromSVRowWiseImageStack(outputStack, outputImage, 0);

            return outputImage;
        }

        /// <summary>
        /// Image를 Deconvolute 합니다.
        /// </summary>
        /// <param name="t">deconvolution을 할 input image의 time frame입니다.</param>
        public static void DeconvolveImage( Image inputImage, Image psfImage, Deconvolution_m.DeconvolutionAlgorithm algType, Image outputImage, int t, int iterations = 10 )
        {
            // Valid frames are 0..Span-1; for example, Span 5 accepts t = 0 to 4 and rejects 5 or
            // -1.
            if( t >= inputImage.Span || t < 0 )
                throw new System.ArgumentException( "DeconluteImage time frame is invalid" );

            SVRowWiseImageStack inputStack  = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( inputImage, t );
            // The PSF is always read from its frame 0, whatever t is.
            SVRowWiseImageStack psfStack    = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( psfImage, 0 );
            SVRowWiseImageStack outputStack = FENDEVOManagedInterface.ConvertToSVRowWiseImageStack( outputImage, t );
                        
            Deconvolution_m.DeconvolutionWrapper.Deconvolve3DImage( inputStack, psfStack, algType, iterations, outputStack );

            // Input and PSF stacks are copied back as well as the output, so anything the wrapper
            // writes into them reaches those images.
            FENDEVOManagedInterface.ConvertFromSVRowWiseImageStack( inputStack, inputImage, t );
            FENDEVOManagedInterface.ConvertFromSVRowWiseImageStack( psfStack, psfImage, 0 );
            FENDEVOManagedInterface.ConvertFromSVRowWiseImageStack( outputStack, outputImage, t );
        }

        /// <summary>
        /// Only logs an error through Msg naming the operation; nothing is done with the recipe or
        /// the fields.
        /// </summary>
        public static void ApplyRecipe( DeconvolutionRecipe recipe, Field[] fields )
        {
            var name = "Deconvolution";
            Msg.Error( "{0} recipe is not supported." , name );
        }
    }
} 

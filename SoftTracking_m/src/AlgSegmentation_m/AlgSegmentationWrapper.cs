using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AlgSegmentation_m
{
    /// <summary>
    /// Contains methods that wrap the native segmentation algorithms.
    /// </summary>
    public partial class AlgSegmentationWrapper
    {
        /// <summary>
        /// Prepares the confidence image and background masks for z-correction.
        /// </summary>
        /// <param name="inputImage">The image.</param>
        /// <param name="backgroundRemovalFactor">The backgroundRemovalFactor.</param>
        /// <param name="noiseFilterSize">The noiseFilterSize.</param>
        /// <param name="backgroundIntensityThreshold">The backgroundIntensityThreshold.</param>
        /// <param name="backgroundMaskEdgeSmoothingFactor">The backgroundMaskEdgeSmoothingFactor.</param>
        /// <param name="confidenceImage">The confidenceImage.</param>
        /// <param name="backgroundMasks">The backgroundMasks.</param>
        /// <returns>The result.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool ZCorrection_Preprocessing(FENDEVO.SVImageStack inputImage, int backgroundRemovalFactor, int noiseFilterSize, int backgroundIntensityThreshold, int backgroundMaskEdgeSmoothingFactor, FENDEVO.SVImageStack confidenceImage, FENDEVO.SVImageStack backgroundMasks)
        {
            // The three pointers are taken up front so the native call only gets raw handles; the
            // stacks must stay alive for the whole call.
            Exception err = null;
            DataBlock* cp;
            DataBlock* bp;
            DataBlock* ip;

            /* Copy native pointers from inputImages. */
            ip = (DataBlock*)(inputImage.Native.ToPointer());
            cp = (DataBlock*)(confidenceImage.Native.ToPointer());
            bp = (DataBlock*)(backgroundMasks.Native.ToPointer());
            /* Apply transformation with error wrapping (rarely occurs unless memory is corrupted). */
            try
            {
                // Returns the native success flag directly; confidenceImage and backgroundMasks
                // are written by the native side.
                return Module1.ZCorrectionPreprocessing(Module1.AlgSegmentationEngine, ip,
                    backgroundRemovalFactor, noiseFilterSize, backgroundIntensityThreshold, 
                    backgroundMaskEdgeSmoothingFactor, cp, bp);
            }
            catch (Exception ex)
            {
                // Any managed exception is logged and turned into false, so false covers both
                // native failure and a thrown error.
                err = ex;
                DravoNia.Utility.LogMessenger.Default.DebugWithData("Error encountered during an enhancement operation.", err);
                return false;
            }
        }

        /// <summary>
        /// Applies the z-correction to the input image and masks.
        /// </summary>
        /// <param name="inputImage">The image.</param>
        /// <param name="confidenceImage">The confidenceImage.</param>
        /// <param name="backgroundMasks">The backgroundMasks.</param>
        /// <param name="zCorrectedInputImage">The zCorrectedInputImage.</param>
        /// <param name="zCorrectedMasks">The zCorrectedMasks.</param>
        /// <returns>The result.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool ZCorrection(FENDEVO.SVImageStack inputImage, FENDEVO.SVImageStack confidenceImage, FENDEVO.SVImageStack backgroundMasks,
            FENDEVO.SVImageStack zCorrectedInputImage, FENDEVO.SVImageStack zCorrectedMasks)
        {
            // Expects confidenceImage and backgroundMasks as produced by
            // ZCorrection_Preprocessing; the corrected image and masks are written into the last
            // two stacks.
            Exception err = null;
            DataBlock* cp;
            DataBlock* bp;
            DataBlock* ip;
            DataBlock* zip;
            DataBlock* zmp;

            /* Copy native pointers from inputImages. */
            ip = (DataBlock*)(inputImage.Native.ToPointer());
            cp = (DataBlock*)(confidenceImage.Native.ToPointer());
            bp = (DataBlock*)(backgroundMasks.Native.ToPointer());
            zip = (DataBlock*)(zCorrectedInputImage.Native.ToPointer());
            zmp = (DataBlock*)(zCorrectedMasks.Native.ToPointer());
            /* Apply transformation with error wrapping (rarely occurs unless memory is corrupted). */
            try
            {
                // The same native handle AlgSegmentationEngine is used as in preprocessing, so both steps run
                // against one native instance.
                return Module1.ZCorrection(Module1.AlgSegmentationEngine, ip, cp, bp, zip, zmp);
            }
            catch (Exception ex)
            {
                // As in preprocessing, errors become false after logging.
                err = ex;
                DravoNia.Utility.LogMessenger.Default.DebugWithData("Error encountered during an enhancement operation.", err);
                return false;
            }
        }
    }
}

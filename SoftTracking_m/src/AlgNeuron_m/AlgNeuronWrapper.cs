/*
 * Passes managed image stacks to the native neuron engine. Each method first sets native log
 * verbosity from LogMessenger's C++ level. It then casts each stack's Native handle to a DataBlock
 * pointer and calls a Module1 entry point on the shared AlgNeuronEngine. Results are written into
 * the output stack's existing native block rather than returned.
 */
using System;
using DravoNia.Utility;
using System.Runtime.CompilerServices;
using FENDEVO;

namespace AlgNeuron_m
{
    /// <summary>
    /// Contains methods that wrap the native neuron algorithms.
    /// </summary>
    public partial class AlgNeuronWrapper
    {
        /// <summary>
        /// Detects dendrites in a 3D image stack.
        /// </summary>
        /// <param name="medianFilteredImg">The median filtered image.</param>
        /// <param name="thresholdImg">The threshold image.</param>
        /// <param name="outputMask">The output mask.</param>
        public unsafe static void ApplyDendriteDetection3D(FENDEVO.SVImageStack medianFilteredImg, FENDEVO.SVImageStack thresholdImg, FENDEVO.SVImageStack outputMask)
        {
            // Set before the native call so that native logging for this run follows the current
            // managed level.
            Module1.setVerbosity(LogMessenger.Default.CppLevel);

            DataBlock* a_ptr, b_ptr, ret_ptr;
            a_ptr = (DataBlock*)(medianFilteredImg.Native.ToPointer());
            ret_ptr = (DataBlock*)(outputMask.Native.ToPointer());
            b_ptr = (DataBlock*)(thresholdImg.Native.ToPointer());
            // There is no exception handling here, unlike SmoothTrace, so a native failure
            // propagates to the caller.
            Module1.ApplyDendriteDetection3D(Module1.AlgNeuronEngine, a_ptr, b_ptr, ret_ptr);
        }

        public unsafe static void SmoothTrace
            (FENDEVO.SVImageStack skeletonImg, FENDEVO.SVImageStack outputMask, float alpha, float beta, float tolerance, int zFactor)
        {
            Exception err = null;

            Module1.setVerbosity(LogMessenger.Default.CppLevel);

            DataBlock* a, ret;
            a = (DataBlock*)(skeletonImg.Native.ToPointer());
            ret = (DataBlock*)(outputMask.Native.ToPointer());

            // Failures are logged at debug level and swallowed, so the method returns normally and
            // callers get no sign of the failure.
            try
            {
                Module1.SmoothTrace(Module1.AlgNeuronEngine, a, ret, alpha, beta, tolerance, zFactor);
            }

            catch (Exception ex)
            {
                err = ex;
                LogMessenger.Default.DebugWithData("Error encountered during an enhancement operation.", err);
            }
        }
    }

    
        
}

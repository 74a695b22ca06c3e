/*
 * Wraps the native ZOI computations on SVRowWiseImage in 4-connected, 8-connected, Euclidean and
 * adaptive variants. Each method checks input and output, calls through processorHandle and raises
 * FENDEVOException on a false return. ComputeZoi chooses the native ComputeZoi4 or ComputeZoi8 by
 * ConnectType and passes the caller's output depth. The ComputeZoi4 and ComputeZoi8 methods
 * instead fix that last argument to true.
 */
using DravoNia.Utility;
using System.Runtime.InteropServices;

namespace FENDEVO
{   
    public partial class SVRowWiseImageProcessor
    {
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi(SVRowWiseImage input, 
            [ResultAttribute]
            SVRowWiseImage output,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded, ConnectType connectStrategy, OutputImageDepth outputDepth)
        {
            CheckInput(input);
            CheckOutput(output);

            // Only Connect4 and Connect8 are handled. Any other ConnectType value, including an
            // undefined integer cast to the enum, falls to the default branch and throws.
            switch (connectStrategy)
            {
                // outputDepth is cast to its int value, so the OutputImageDepth numbers must match
                // the native member.
                case ConnectType.Connect4:
                    if (!processorHandle->ComputeZoi4((IpRowWiseImage*)input.Native.ToPointer(),
                        (IpRowWiseImage*)output.Native.ToPointer(),
                        bounded,
                        (int)(outputDepth)))
                        throw new FENDEVOException("ComputeZoi4 failed");
                    break;
                case ConnectType.Connect8:
                    if (!processorHandle->ComputeZoi8((IpRowWiseImage*)input.Native.ToPointer(),
                        (IpRowWiseImage*)output.Native.ToPointer(),
                        bounded,
                        (int)(outputDepth)))
                        throw new FENDEVOException("ComputeZoi8 failed");
                    break;
                default:
                    throw new FENDEVOException("Compute Zoi failed, invalid connection type specified");
            }
        }

        /// <summary>
        /// doNotLabel is passed after bounded. The overload below takes an output depth and
        /// linesOnly instead.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoiEuclidian(SVRowWiseImage input,
            [ResultAttribute]
            SVRowWiseImage output,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded,
            [MarshalAs(UnmanagedType.U1)]
                 bool doNotLabel)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoiEuclidian((IpRowWiseImage*)input.Native.ToPointer(),
                                (IpRowWiseImage*)output.Native.ToPointer(),
                                bounded, doNotLabel))
                throw new FENDEVOException("ComputeZoiEuclidian failed");
        }

        /// <summary>
        /// outputDepth is cast to int and followed by linesOnly.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoiEuclidian(SVRowWiseImage input,
            [ResultAttribute]
            SVRowWiseImage output,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded,
                 OutputImageDepth outputDepth,
            [MarshalAs(UnmanagedType.U1)]
                 bool linesOnly)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoiEuclidian((IpRowWiseImage*)input.Native.ToPointer(),
                                (IpRowWiseImage*)output.Native.ToPointer(),
                                bounded, (int)(outputDepth), linesOnly))
                throw new FENDEVOException("ComputeZoiEucldianFailed failed");
        }

        /// <summary>
        /// Unlike ComputeZoi, this method takes no output depth from the caller; the last native
        /// argument is fixed to true.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi4(SVRowWiseImage input,
            [ResultAttribute]
            SVRowWiseImage output,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoi4((IpRowWiseImage*)input.Native.ToPointer(),
                                (IpRowWiseImage*)output.Native.ToPointer(),
                                bounded, true))
                throw new FENDEVOException("ComputeZoi4 failed");
        }

        /// <summary>
        /// This is the 8-connected counterpart, with the same fixed true as the last argument.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoi8(SVRowWiseImage input,
            [ResultAttribute]
            SVRowWiseImage output,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoi8((IpRowWiseImage*)input.Native.ToPointer(),
                                (IpRowWiseImage*)output.Native.ToPointer(),
                                bounded, true))
                throw new FENDEVOException("ComputeZoi8 failed");
        }

        /// <summary>
        /// bounded is converted to the float 1 for true and 0 for false, because this native
        /// overload takes it as a float. The trailing true, true, false and 0 are fixed and cannot
        /// be set by callers.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoiAdaptive(SVRowWiseImage input,
            SVRowWiseImage background,
            SVRowWiseImage distXForm,
            [ResultAttribute]
            SVRowWiseImage output,
            float minWeight,
            float maxWeight,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoiAdaptive((IpRowWiseImage*)input.Native.ToPointer(),
                (IpRowWiseImage*)background.Native.ToPointer(),
                (IpRowWiseImage*)distXForm.Native.ToPointer(),
                (IpRowWiseImage*)output.Native.ToPointer(),
                minWeight,
                maxWeight,
                (float)(bounded ? 1 : 0),
                true, 
                true,
                false,
                0))
                throw new FENDEVOException("ComputeZoiAdaptive failed");
        }

        /// <summary>
        /// Shorter overload without a distance transform. bounded is passed as a bool, followed by
        /// a fixed true.
        /// </summary>
        [GroupAttribute("ZOI")]
        public unsafe void ComputeZoiAdaptive(SVRowWiseImage input,
            SVRowWiseImage background,
            [ResultAttribute]
            SVRowWiseImage output,
            float minWeight,
            float maxWeight,
            [MarshalAs(UnmanagedType.U1)]
                 bool bounded)
        {
            CheckInput(input);
            CheckOutput(output);

            if (!processorHandle->ComputeZoiAdaptive((IpRowWiseImage*)input.Native.ToPointer(),
                                (IpRowWiseImage*)background.Native.ToPointer(),
                                (IpRowWiseImage*)output.Native.ToPointer(),
                                minWeight,
                                maxWeight,
                                bounded,
                                true))
                throw new FENDEVOException("ComputeZoiAdaptive failed");
        }
    }
}

// The neuron wrapper entries ZenreRo calls (spine detection in 2-D, 3-D, deconvolved and SIM
// images, dendrite body segmentation). They hand the images to the engine's tracer (stand-in,
// stubs/SoftTracking_m/NeuronEngine.cs) and wrap its traced dendrite.
using System;
using DravoNia.Utility;
using GarraNor;

namespace AlgNeuron_m
{
    public partial class AlgNeuronWrapper
    {
        /// <summary>Traces the dendrite of a 2-D mask; spines longer than spineThreshold are dropped.</summary>
        public static DendriteWrapper4AlgNeuron ApplySpineDetection2D(FENDEVO.SVImage maskImage, int spineThreshold)
        {
            if (maskImage == null) throw new ArgumentNullException("maskImage");
            Module1.setVerbosity(LogMessenger.Default.CppLevel);
            bool[,,] mask = new bool[maskImage.Width, maskImage.Height, 1];
            for (int y = 0; y < maskImage.Height; y++)
                for (int x = 0; x < maskImage.Width; x++)
                    mask[x, y, 0] = maskImage.GetPixel(x, y) > 0;
            Module1.TracedNeuron traced = Module1.TraceNeuron(Module1.ThinSlices(mask), mask);
            traced.Spines.RemoveAll(s => s.Length > spineThreshold);
            return new DendriteWrapper4AlgNeuron(traced);
        }

        /// <summary>Traces the dendrite skeleton image; the spine mask is the segmentation within the skeleton's reach.</summary>
        public unsafe static DendriteWrapper4AlgNeuron ApplySpineDetection3D(FENDEVO.SVImageStack medianFilteredImg, FENDEVO.SVImageStack brightSpotImg,
            FENDEVO.SVImageStack skeletonImg, FENDEVO.SVImageStack segmentationImg, FENDEVO.SVImageStack outputMask, int lambda)
        {
            Module1.setVerbosity(LogMessenger.Default.CppLevel);
            DataBlock* skel = (DataBlock*)skeletonImg.Native.ToPointer();
            DataBlock* seg = (DataBlock*)segmentationImg.Native.ToPointer();
            bool[,,] mask = Module1.ReadMask(seg, v => v > 0);
            Module1.WriteMask((DataBlock*)outputMask.Native.ToPointer(), mask);
            return new DendriteWrapper4AlgNeuron(Module1.TraceNeuron(Module1.ReadMask(skel, v => v > 0), mask));
        }

        /// <summary>As ApplySpineDetection3D; the voxel size does not change the stand-in tracer.</summary>
        public static DendriteWrapper4AlgNeuron ApplySpineDetection3DDeconvolved(FENDEVO.SVImageStack medianFilteredImg, FENDEVO.SVImageStack brightSpotImg,
            FENDEVO.SVImageStack skeletonImg, FENDEVO.SVImageStack segmentationImg, FENDEVO.SVImageStack outputMask, float xRes, float yRes, float zRes, int lambda)
        {
            return ApplySpineDetection3D(medianFilteredImg, brightSpotImg, skeletonImg, segmentationImg, outputMask, lambda);
        }

        /// <summary>Thresholds the SIM image into the mask, thins it slice by slice and traces it.</summary>
        public unsafe static NeuronDendriteWrapper ApplySpineDetection3DSIM(FENDEVO.SVImageStack simImg, FENDEVO.SVImageStack outputMask, int threshold, int lambda,
            float xRes, float yRes, float zRes)
        {
            Module1.setVerbosity(LogMessenger.Default.CppLevel);
            bool[,,] mask = Module1.ReadMask((DataBlock*)simImg.Native.ToPointer(), v => v > threshold);
            Module1.WriteMask((DataBlock*)outputMask.Native.ToPointer(), mask);
            return new NeuronDendriteWrapper(Module1.TraceNeuron(Module1.ThinSlices(mask), mask));
        }

        public unsafe static void ApplyDendriteBodySegmentation(FENDEVO.SVImageStack inputImg, FENDEVO.SVImageStack skeletonImg, FENDEVO.SVImageStack outputMask,
            int zFactor, int maxRadius, float tolerance)
        {
            Module1.setVerbosity(LogMessenger.Default.CppLevel);
            Module1.SegmentDendriteBody((DataBlock*)inputImg.Native.ToPointer(), (DataBlock*)skeletonImg.Native.ToPointer(),
                (DataBlock*)outputMask.Native.ToPointer(), maxRadius);
        }
    }
}

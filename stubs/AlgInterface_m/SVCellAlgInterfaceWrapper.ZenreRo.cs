// Stands in for the skeleton and thrombus members of AlgInterface_m.SVCellAlgInterfaceWrapper that ZenreRo
// (001) calls. Computed for real in plain C#: 2-D thinning of the non-zero pixels (the FENDEVO stand-in's thinning, to
// one-pixel skeletons written at the image maximum). Plain stand-ins, saying so: 3-D thinning thins each plane in 2-D;
// thrombus segmentation is the Otsu foreground whose 26-connected parts of at least minVoxelCount voxels are
// kept (all parts when the count is negative).
using System;
using AlgStandIns;
using FENDEVO;

namespace AlgInterface_m
{
    public partial class SVCellAlgInterfaceWrapper
    {
        public static bool ITKThin2D(SVImage input, SVImage output)
        {
            if (input == null || output == null) return false;
            Vol v = Vol.Of(input);
            ThinPlanes(v);
            v.To(output);
            return true;
        }

        public static bool ITKThin3D(SVImageStack input, SVImageStack output)
        {
            if (input == null || output == null) return false;
            Vol v = Vol.Of(input);
            ThinPlanes(v);
            v.To(output);
            return true;
        }

        public static bool ThrombusSegmentation(SVImageStack input, SVImageStack output, int minVoxelCount)
        {
            if (input == null || output == null) return false;
            Vol v = Vol.Of(input);
            float t = v.Otsu();
            Vol fg = v.Mask(i => v.V[i] > t);
            int count;
            int[] lab = fg.Label(true, out count);
            int[] size = new int[count + 1];
            foreach (int l in lab) size[l]++;
            float on = fg.Max;
            for (int i = 0; i < fg.N; i++)
                fg.V[i] = lab[i] != 0 && (minVoxelCount < 0 || size[lab[i]] >= minVoxelCount) ? on : 0;
            fg.To(output);
            return true;
        }

        // Zhang-Suen thinning of each plane; the skeleton is set to the volume's maximum, the rest to 0.
        static void ThinPlanes(Vol v)
        {
            int w = v.W, h = v.H;
            bool[,] b = new bool[w, h];
            for (int z = 0; z < v.D; z++)
            {
                int o = z * w * h;
                for (int i = 0; i < w * h; i++) b[i % w, i / w] = v.V[o + i] != 0;
                X86ImageProcessor.Thin(b);
                for (int i = 0; i < w * h; i++) v.V[o + i] = b[i % w, i / w] ? v.Max : 0;
            }
        }
    }
}

// Stands in for the skeleton and thrombus members of AlgInterface_m.SVCellAlgInterfaceWrapper that ZenreRo
// (001) calls. Computed for real in plain C#: 2-D thinning of the non-zero pixels (Zhang-Suen, to one-pixel
// skeletons written at the image maximum). Plain stand-ins, saying so: 3-D thinning thins each plane in 2-D;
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
            bool[] b = new bool[w * h];
            for (int z = 0; z < v.D; z++)
            {
                int o = z * w * h;
                for (int i = 0; i < b.Length; i++) b[i] = v.V[o + i] != 0;
                Func<int, int, bool> at = (x, y) => x >= 0 && y >= 0 && x < w && y < h && b[y * w + x];
                bool changed = true;
                var del = new System.Collections.Generic.List<int>();
                while (changed)
                {
                    changed = false;
                    for (int pass = 0; pass < 2; pass++)
                    {
                        del.Clear();
                        for (int y = 0; y < h; y++)
                            for (int x = 0; x < w; x++)
                            {
                                if (!b[y * w + x]) continue;
                                // Neighbours P2..P9 clockwise from north.
                                bool[] p = { at(x, y - 1), at(x + 1, y - 1), at(x + 1, y), at(x + 1, y + 1), at(x, y + 1), at(x - 1, y + 1), at(x - 1, y), at(x - 1, y - 1) };
                                int n = 0, s = 0;
                                for (int k = 0; k < 8; k++) { if (p[k]) n++; if (!p[k] && p[(k + 1) % 8]) s++; }
                                if (n < 2 || n > 6 || s != 1) continue;
                                if (pass == 0 ? (p[0] && p[2] && p[4]) || (p[2] && p[4] && p[6]) : (p[0] && p[2] && p[6]) || (p[0] && p[4] && p[6])) continue;
                                del.Add(y * w + x);
                            }
                        foreach (int i in del) b[i] = false;
                        if (del.Count > 0) changed = true;
                    }
                }
                for (int i = 0; i < b.Length; i++) v.V[o + i] = b[i] ? v.Max : 0;
            }
        }
    }
}

// Stands in for PluginInterface_m's Plugin_m, the wrapper that calls a user's native plug-in function.
// Plain stand-in (the native function cannot run here): an enhancement copies its first input into each output
// (resampled nearest-neighbour to the output size when the sizes differ) and leaves an output with no input as
// allocated; a measurement writes, per object label k (1..objectCount, or every label when objectCount is -1),
// the number of mask pixels of that object, and at index 0 the whole mask area.
using System;
using FENDEVO;
using PluginInterface;

namespace PluginInterface_m
{
    public class Plugin_m : IUserFunctionPlugin
    {
        public string DllPath { get; private set; }
        public string DllName { get; private set; }
        public string FunctionName { get; private set; }
        public UserFIDFunctionType FunctionType { get; private set; }

        public Plugin_m(string dllPath, string dllName, string functionName, UserFIDFunctionType type)
        {
            DllPath = dllPath;
            DllName = dllName;
            FunctionName = functionName;
            FunctionType = type;
        }

        public void ExecuteEnhancement(SVImage output, int width, int height, int precision, int frame, string jsonArguments)
        {
            if (output == null) throw new ArgumentNullException("output");
            if (!output.IsAllocated) output.Allocate(width, height, precision);
        }

        public void ExecuteEnhancement(SVImage output, SVImage input, int width, int height, int precision, int frame, string jsonArguments)
        {
            Copy(input, output);
        }

        public void ExecuteEnhancement(SVImage output, SVImage input1, SVImage input2, int width, int height, int precision, int frame, string jsonArguments)
        {
            Copy(input1, output);
        }

        public void ExecuteEnhancement(SVImage output, int outWidth, int outHeight, int outPrecision,
            SVImage input, int width, int height, int precision, int frame, string jsonArguments)
        {
            Copy(input, output);
        }

        public void ExecuteEnhancement(SVImage output1, SVImage output2, SVImage output3, SVImage input1, SVImage input2, SVImage input3,
            int width, int height, int precision, int frame, string jsonArguments)
        {
            Copy(input1, output1);
            if (output2 != null) Copy(input2 ?? input1, output2);
            if (output3 != null) Copy(input3 ?? input1, output3);
        }

        public void ExecuteMeasurement(SVImage intensity, SVImage mask, SVImage primaryMask, int width, int height, int precision,
            int maskPrecision, int objectCount, string jsonArguments, ref double[] output)
        {
            if (mask == null) throw new ArgumentNullException("mask");
            SVImage labels = primaryMask ?? mask;
            int maxLabel = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    maxLabel = Math.Max(maxLabel, labels.GetPixel(x, y));
            int count = objectCount < 0 ? maxLabel : objectCount;
            if (output == null || output.Length < count + 1) output = new double[count + 1];
            Array.Clear(output, 0, output.Length);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (mask.GetPixel(x, y) <= 0) continue;
                    output[0]++;
                    int label = labels.GetPixel(x, y);
                    if (label > 0 && label <= count) output[label]++;
                }
            }
        }

        private static void Copy(SVImage input, SVImage output)
        {
            if (output == null) throw new ArgumentNullException("output");
            if (input == null) return;
            if (!output.IsAllocated) output.Allocate(input.Width, input.Height, input.Precision);
            int w = output.Width, h = output.Height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    output.SetPixel(x, y, input.GetPixel(x * input.Width / w, y * input.Height / h));
        }
    }
}

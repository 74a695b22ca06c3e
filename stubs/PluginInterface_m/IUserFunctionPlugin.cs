// Stands in for the PluginInterface namespace: the entry points a user plug-in offers (Plugin_m implements them).
using FENDEVO;

namespace PluginInterface
{
    public interface IUserFunctionPlugin
    {
        void ExecuteEnhancement(SVImage output, int width, int height, int precision, int frame, string jsonArguments);
        void ExecuteEnhancement(SVImage output, SVImage input, int width, int height, int precision, int frame, string jsonArguments);
        void ExecuteMeasurement(SVImage intensity, SVImage mask, SVImage primaryMask, int width, int height, int precision,
            int maskPrecision, int objectCount, string jsonArguments, ref double[] output);
    }
}

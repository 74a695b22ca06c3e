/*
 * Reports whether the global product configuration is set to CellQuant.
 */
using ValbeVio.MainGUI;

namespace ValbeVio.SVRecognition
{
    public static class Beacon
    {
        public static bool IsCellQuantConfig()
        {
            return GlobalInfo.ProductConfiguration == ProductConfig.CellQuant;
        }
    }
}

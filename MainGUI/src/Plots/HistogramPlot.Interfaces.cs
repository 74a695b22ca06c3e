/*
 * A histogram plot's bin mode, bin count and last min and max, with a pluggable calculator that
 * turns a jagged data array and a bin count into a bin layout.
 */
using DravoNia.Imaging;
using ValbeVio.Presentation.Support;
using DravoNia.Modeling.StatisticalAnalysis;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Plots
{
    public interface IBinLayoutCalculator
    {
        BinLayout CalculateBins(double[][] data, int bins);
    }

    public interface IHistogramPlot
    {
        BinLayoutMode BinMode { get; set; }
        
        int Bins { get; set; }
        
        double LastMax { get; }
        
        double LastMin { get; }

        IBinLayoutCalculator LayoutCalculator { get; set; }
    }
}

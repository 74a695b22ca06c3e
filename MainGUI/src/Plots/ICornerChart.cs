/*
 * Chart commands for legend, zoom, copy and export, each paired with a Can property that callers
 * can check before making the matching call.
 */
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Plots
{
    public interface ICornerChart
    {
        bool HasLegend { get; }

        bool ShowLegend { get; set; }

        bool CanZoom { get; }

        bool ZoomActive { get; set; }

        bool CanResetZoom { get; }

        void ResetZoom();

        bool CanCopyChart { get; }

        void CopyChart();

        bool CanCopyData { get; }

        void CopyData();

        bool CanExportChart { get; }

        void ExportChart();

        bool CanExportData { get; }

        void ExportData();
    }
}

using System;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Plots;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// The LUT (intensity equaliser) chart shown in a viewer's corner tabs, for one field viewer.
    /// </summary>
    public class TalridorEqControl : Plot, IFrameSynced
    {
        private readonly FieldViewer viewer;

        public TalridorEqControl(FieldViewer viewer) : base()
        {
            this.viewer = viewer;
            UpdateChartTitles();
        }

        public IFrameCursor Guide { get; set; }

        /// <summary>A frame change can change the active channel: the titles follow it.</summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            UpdateChartTitles();
        }

        /// <summary>Whether LUT changes are previewed on the viewer while they are edited.</summary>
        public bool PreviewEnabled { get; set; }

        /// <summary>Names the axes after the viewer's active channel.</summary>
        public void UpdateChartTitles()
        {
            Image channel = viewer == null ? null : viewer.ActiveChannel;
            string name = channel == null ? null : channel.Tags[Image.NameKey] as string;
            XLabel = String.IsNullOrEmpty(name) ? "Intensity" : name + " Intensity";
            YLabel = "Pixels";
        }
    }
}

using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    /// <summary>The rendering tree's node panel for the volume mask: shows or hides it.</summary>
    public class MaskVolumeRenderingSettingsPanel : UserControl
    {
        private readonly DisplayModel model;

        public MaskVolumeRenderingSettingsPanel(DisplayModel model)
        {
            this.model = model;
        }

        public void ToggleVolumeMask(bool on)
        {
            model.VolumeModel.ShowVolumeMask = on;
        }
    }
}

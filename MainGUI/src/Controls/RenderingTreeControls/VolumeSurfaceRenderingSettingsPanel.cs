using System;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    /// <summary>
    /// Volume settings of the surface branch of the rendering tree: the raw volume panel's
    /// controls, bound to one channel, updating the volume renderer's surfaces.
    /// </summary>
    public class VolumeSurfaceRenderingSettingsPanel : RawVolumeRenderingSettingsPanel
    {
        private int tFrame;

        public VolumeSurfaceRenderingSettingsPanel(int channel, int t, RenderSettingsModel set, DisplayModel model)
            : base(channel, t, set, model)
        {
            ChannelIndex = channel;
            tFrame = t;
        }

        public int ChannelIndex { get; private set; }

        /// <summary>Moves to frame t and rebuilds the surfaces of the active frame's volume renderer.</summary>
        public void UpdateVolumeSurface(string channelGuid, int t)
        {
            tFrame = t;
            var frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.Viewer.VolumeRenderer == null)
                return;
            frame.Viewer.VolumeRenderer.UpdateVolume(true);
        }

        /// <summary>Updates the volume of the given channel (-2: this panel's channel) in the active frame.</summary>
        public void UpdateGlobalVolumeSurfaceForCreation(int channel)
        {
            var frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.Viewer.VolumeRenderer == null)
                return;
            frame.Viewer.VolumeRenderer.VolumeGlobalUpdate(channel == -2 ? ChannelIndex : channel);
        }

        /// <summary>Shows or hides the volume surface, changing only the Shown setting.</summary>
        public void ToggleVolumeSurface(bool on)
        {
            Settings.OnlyEditShow = true;
            Settings.Shown = on;
            UpdateGlobalVolumeSurfaceForCreation(ChannelIndex);
            Settings.OnlyEditShow = false;
        }
    }
}

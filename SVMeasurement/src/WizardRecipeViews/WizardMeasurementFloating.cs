using System;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// The floating "Measurement Tool" window: the measurements of a wizard measurement recipe made for
    /// the masks and channels of the active field (UpdateMaskReference), chosen in the wizard's panel,
    /// and a Measure button that applies them to the frame shown.
    /// </summary>
    public class WizardMeasurementFloating : UserControl, ValbeVio.MainGUI.Views.IFloatingEditor
    {
        private readonly WizardMeasurementConfigPanel configPanel = new WizardMeasurementConfigPanel { Dock = DockStyle.Fill };
        private readonly Button measureButton = new Button { Text = "Measure", Dock = DockStyle.Bottom };
        private WizardMeasurementRecipe recipe;
        private Field field;

        public WizardMeasurementFloating()
        {
            Controls.Add(configPanel);
            Controls.Add(measureButton);
            measureButton.Click += HandleMeasureClick;
        }

        /// <summary>The frame measured; the active frame when none is set.</summary>
        public RecognitionFrame DataModel { get; set; }

        private RecognitionFrame Frame
        {
            get { return DataModel ?? MainForm.Instance.ActiveRecognitionFrame; }
        }

        /// <summary>
        /// Each time the window is shown (also from the bar, SVMeasurement.OnMeasurementTool) the recipe is
        /// built for the field shown.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
                UpdateMaskReference();
        }

        /// <summary>Builds the recipe again for the masks and channels of the frame's field.</summary>
        public void UpdateMaskReference()
        {
            RecognitionFrame frame = Frame;
            field = frame == null ? null : frame.ActiveFov;
            recipe = null;
            measureButton.Enabled = field != null && field.Masks.Count > 0 && field.Channels.Count > 0;
            if (!measureButton.Enabled)
                return;

            MaskInfo[] masks = new MaskInfo[field.Masks.Count];
            for (int i = 0; i < masks.Length; i++)
            {
                Image mask = field.Masks[i];
                int channelIndex = 0, maskIndex = 0;
                ImagingUtility.LookupChannelMaskIndices(field, mask, ref channelIndex, ref maskIndex);
                masks[i].Name = mask.Name;
                masks[i].Index = maskIndex;
                masks[i].ChannelInfo.Index = channelIndex;
                masks[i].ChannelInfo.Name = ImagingUtility.GetMaskChannel(field, mask).Name;
            }
            ChannelInfo[] channels = new ChannelInfo[field.Channels.Count];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i].Name = field.Channels[i].Name;
                channels[i].Index = i;
            }
            recipe = new WizardMeasurementRecipe(masks, channels, masks[0]);
            configPanel.Config = recipe.Config;
        }

        private void HandleMeasureClick(object sender, EventArgs e)
        {
            RecognitionFrame frame = Frame;
            if (recipe == null || field == null || frame == null)
                return;
            configPanel.SaveConfig();
            string error = string.Empty;
            ZTRange range = DataManager.GetSingleFrameRange(frame.Gallery.Z, frame.Gallery.T);
            if (!recipe.ApplyMeasurementRecipe(field, new DummyJobController(), range, ref error))
                MessageBox.Show(this, error, "Measurement Tool", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}

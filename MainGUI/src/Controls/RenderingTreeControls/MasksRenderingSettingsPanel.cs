/*
 * Holds the shared controls for the masks of one channel at one T frame and passes opacity changes
 * on to every mask node given through MaskNodeAdded. Before a node is changed, it is refreshed if
 * its panel reports NeedsUpdate for the stored frame. RepopulateMaskNode does this refresh by
 * rebuilding the node's grid from surface objects of the active field of view. The volume display
 * model's SurfacesRecreatedHandler triggers the same refresh for every node.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    [DocumentationAttribute("Masks Rendering Settings Panel",
		Category = "Controls",
		Summary = @"
This control gives a detailed view of the masks being rendered and the ability to edit them.

How to access: [[File:Icon_MasksRenderingSettings.png]]

[[File:MasksRenderingSettings_Example.png]]",
		Actions = @"
*Using this control:
*# Apply to...
*#* This T : Applies the changes from Show/Hide and Opacity to only the masks on the current T and channel
*#* All T : Applies the changes from Show/Hide and Opactity to all masks on all T's of the given channel
*# Opacity sets the transparency of the given masks defaults to 65 with a range from {0..100}
",
		Misc = "\r\n\r\n")]
    public partial class MasksRenderingSettingsPanel : UserControl
    {
		private const string DIALOG_ICON = "[[File:Icon_MasksRenderingSettings.png]]";
		private const string DIALOG_EXAMPLE = "[[File:MasksRenderingSettings_Example.png]]";

        /// <summary>
        /// Both defaults are replaced by the constructor's arguments.
        /// </summary>
        private int channelIndex = -2;
        private int tFrame = -1;
        private RenderSettingsModel settings;
        private List<SettingsNode> maskNodes;
        private VolumeDisplayModel model;

        public MasksRenderingSettingsPanel(int chanIndex, int t, RenderSettingsModel set, VolumeDisplayModel inputModel)
        {
            InitializeComponent();
            this.settings = set;
            // Tags the passed settings model as a mask node.
            settings.Type = NodeTag.NodeTypes.Mask;
            this.channelIndex = chanIndex;
            this.tFrame = t;
            maskNodes = new List<SettingsNode>();
            this.model = inputModel;

            // Subscribes so that node grids are rebuilt whenever the model recreates its surfaces.
            model.SurfacesRecreatedHandler += new EventHandler(this.handleUpdateSurfaces);
        }

        public void handleUpdateSurfaces(Object sender, EventArgs e)
        {
            RecognitionFrame rff = MainForm.Instance.ActiveRecognitionFrame;
            // Without an active recognition frame there is no field of view to read objects from,
            // so nothing is refreshed.
            if (rff == null)
                return;

            foreach (SettingsNode node in maskNodes)
            {
                this.RepopulateMaskNode(rff.ActiveFov, node);
            }
            
        }

        public RenderSettingsModel Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;  
            }
        }

        public void UpdateMasksPanel(int t)
        {
            // Only the frame number is stored. A node is rebuilt for it later, when an opacity
            // change finds NeedsUpdate true or when surfaces are recreated.
            this.tFrame = t;
        }

        private void generateAllT_Click(object sender, EventArgs e)
        {

        }

        public void MaskNodeAdded(SettingsNode node)
        {
            this.maskNodes.Add(node);
        }

        private void opacityScroll_Scroll(object sender, ScrollEventArgs e)
        {
            RecognitionFrame rff = MainForm.Instance.ActiveRecognitionFrame;
            if (rff == null)
                return;


            // The All-T branch hands the value to each node's DoAllTOpacityChange. The other
            // branch sets each node's own opacity scroll bar to the same value and then applies it
            // to the current frame through UpdateOpacity.
            if (applyToAllTRadio.Checked == true)
            {
                // apply the new opacity for all T to all maskNodes regardless of if needupdate or not
                foreach (SettingsNode node in maskNodes)
                {
                    if (((MaskRenderingSettingsPanel)node.Panel).NeedsUpdate(tFrame) == true)
                    {
                        this.RepopulateMaskNode(rff.ActiveFov, node);
                    }

                    ((MaskRenderingSettingsPanel)node.Panel).DoAllTOpacityChange(e.NewValue);
                }
            }
            else
            {
                // apply the new opacity to the current T for all maskNodes if needupdate before
                foreach (SettingsNode node in maskNodes)
                {
                    if (((MaskRenderingSettingsPanel)node.Panel).NeedsUpdate(tFrame) == true)
                    {
                        this.RepopulateMaskNode(rff.ActiveFov, node);
                    }
                    HScrollBar scroll = ((MaskRenderingSettingsPanel)node.Panel).GetOpacityScroll();
                    scroll.Value = e.NewValue;               
                    
                    ((MaskRenderingSettingsPanel)node.Panel).UpdateOpacity(rff, e.NewValue, true);
                }
            }
        }

        /// <summary>
        /// The node's grid is rebuilt from the surface objects at the current frame of every GUID
        /// with a mask image on this channel; GUIDs without a mask image are skipped.
        /// </summary>
        public void RepopulateMaskNode(Field fov, SettingsNode node)
        {
            List<VolumeObject> objectList = new List<VolumeObject>();
            foreach (KeyValuePair<System.Guid, List<VolumeObject>> kv in fov.VolumeObjects)
            {
                // A GUID is kept only if this channel has a mask image for it. Its objects are
                // then filtered to surfaces at the stored frame.
                Image maskImage = ImagingUtility.GetMaskImageByGUID(fov, channelIndex, kv.Key);
                if (maskImage != null)
                {
                    foreach (VolumeObject vo in kv.Value)
                    {
                        // The Contains check keeps an object that appears under more than one GUID
                        // from being listed twice.
                        if (vo.T == tFrame && vo.Type == VolumeDisplayType.Surfaces && objectList.Contains(vo) == false)
                        {
                            objectList.Add(vo);
                        }
                    }
                }
            }
            ((MaskRenderingSettingsPanel)node.Panel).RepopulateGrid(objectList, tFrame);
        }

        public void ToggleMasks(bool on)
        {
            // Sets the Shown flag on the settings model from the given value.
            settings.Shown = on;
        }
    }
}

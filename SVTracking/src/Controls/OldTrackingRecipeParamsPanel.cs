using System;
using System.Windows.Forms;

using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.MotilityTracking_Cell3D;
using ValbeVio.SVTracking.PluginTracking;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.SoftTracking;

namespace ValbeVio.SVTracking.Controls
{
    /// <summary>
    /// Parameters page of the tracking procedure frame: the tracking type of a sub procedure and the
    /// parameters of its tracking recipe. Edits go to a copy (TrackingParamsUpdatedRecipe) and reach the
    /// sub procedure when SaveTrackingParams is called.
    /// </summary>
    public class OldTrackingRecipeParamsPanel : UserControl
    {
        private readonly ComboBox typeBox = new ComboBox();
        private readonly PropertyGrid paramsGrid = new PropertyGrid();
        private TrackingChannelSubRecipe recipe;
        private TrackingChannelSubRecipe updatedRecipe;
        protected bool isWizardMode = false;
        private PluginTrackingParamsPanel pluginPanel;
        private SoftTrackingParamsPanel softTrackingPanel;
        private MotilityTrackingParamsPanel motilityPanel;
        private MotilityTracking_Cell3DParamsPanel motilityCell3DPanel;

        public OldTrackingRecipeParamsPanel()
        {
            typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            typeBox.Dock = DockStyle.Top;
            foreach (object type in Enum.GetValues(typeof(TrackingType))) typeBox.Items.Add(type);
            typeBox.SelectedIndexChanged += (s, e) => { if (typeBox.SelectedItem != null) SetSelectedType((TrackingType)typeBox.SelectedItem); };
            paramsGrid.Dock = DockStyle.Fill;
            Controls.Add(paramsGrid);
            Controls.Add(typeBox);
        }

        /// <summary>The sub procedure shown; setting it starts a new working copy.</summary>
        public TrackingChannelSubRecipe Recipe
        {
            get { return recipe; }
            set
            {
                recipe = value;
                updatedRecipe = value == null ? null : (TrackingChannelSubRecipe)value.Clone();
                ShowRecipe();
            }
        }

        /// <summary>The working copy holding the edited type and parameters.</summary>
        public TrackingChannelSubRecipe TrackingParamsUpdatedRecipe
        {
            get { return updatedRecipe; }
        }

        /// <summary>The wizard pages of each tracking type; each edits the working copy's tracking recipe.</summary>
        public PluginTrackingParamsPanel PluginPanel { get { return Bind(ref pluginPanel); } set { pluginPanel = value; } }
        public SoftTrackingParamsPanel SoftTrackingPanel { get { return Bind(ref softTrackingPanel); } set { softTrackingPanel = value; } }
        public MotilityTrackingParamsPanel MotilityPanel { get { return Bind(ref motilityPanel); } set { motilityPanel = value; } }
        public MotilityTracking_Cell3DParamsPanel MotilityCell3DPanel { get { return Bind(ref motilityCell3DPanel); } set { motilityCell3DPanel = value; } }

        private T Bind<T>(ref T panel) where T : TrackingParamsPanel, new()
        {
            if (panel == null) panel = new T();
            panel.SubRecipe = updatedRecipe == null ? null : updatedRecipe.TrackingRecipe;
            return panel;
        }

        /// <summary>Gives the working copy a new tracking recipe of the type, unless it already has that type.</summary>
        public void SetSelectedType(TrackingType type)
        {
            if (updatedRecipe == null || TypeOf(updatedRecipe.TrackingRecipe) == type) return;
            switch (type)
            {
                case TrackingType.SoftTracking: updatedRecipe.TrackingRecipe = new SoftTrackingSubRecipe(); break;
                case TrackingType.MotilityTracking: updatedRecipe.TrackingRecipe = new MotilityTrackingSubRecipe(); break;
                case TrackingType.Plugin: updatedRecipe.TrackingRecipe = new PluginTrackingSubRecipe(); break;
                case TrackingType.MotilityTracking_3DFluorescent: updatedRecipe.TrackingRecipe = new MotilityTracking_Cell3D_SubRecipe(); break;
            }
            ShowRecipe();
        }

        /// <summary>Writes the working copy's tracking recipe into the sub procedure.</summary>
        public void SaveTrackingParams()
        {
            if (recipe == null || updatedRecipe == null || updatedRecipe.TrackingRecipe == null) return;
            recipe.TrackingRecipe = updatedRecipe.TrackingRecipe.Clone() as ITrackingSubRecipe;
        }

        /// <summary>In a wizard the tracking type is chosen by the wizard, so the type list is hidden.</summary>
        public void SetWizardMode()
        {
            isWizardMode = true;
            typeBox.Visible = false;
        }

        private static TrackingType? TypeOf(ITrackingSubRecipe r)
        {
            if (r is PluginTrackingSubRecipe) return TrackingType.Plugin;
            if (r is MotilityTrackingSubRecipe) return TrackingType.MotilityTracking;
            if (r is SoftTrackingSubRecipe) return TrackingType.SoftTracking;
            if (r is MotilityTracking_Cell3D_SubRecipe) return TrackingType.MotilityTracking_3DFluorescent;
            return null;
        }

        private void ShowRecipe()
        {
            ITrackingSubRecipe r = updatedRecipe == null ? null : updatedRecipe.TrackingRecipe;
            TrackingType? type = TypeOf(r);
            if (type.HasValue && !Equals(typeBox.SelectedItem, type.Value)) typeBox.SelectedItem = type.Value;
            paramsGrid.SelectedObject = r;
        }
    }
}

using System;
using System.Windows.Forms;

using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.Recipes;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// The (obsolete, replaced by the WPF segmentation wizard) segmentation wizard control of
    /// SegmentationWizardForm, written from its callers: it shows the given images for the recipe in
    /// the given mode; Finish and Cancel are passed to the form.
    /// </summary>
    public class SegmentationWizard : TelmeRenUserControl
    {
        private WizardMode mode = WizardMode.AutoMode;

        public SegmentationWizard()
        {
            activeViewer = new FieldViewer();
            activeViewer.Dock = DockStyle.Fill;
            Button finish = new Button { Text = "Finish", Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            finish.Click += (s, e) => OnFinishClick(EventArgs.Empty);
            cancel.Click += (s, e) => OnCancelClick(EventArgs.Empty);
            Controls.Add(activeViewer);
            Controls.Add(finish);
            Controls.Add(cancel);
        }

        public FieldViewer ActiveViewer
        {
            get { return activeViewer; }
        }

        public override FieldViewer Viewer
        {
            get { return activeViewer; }
        }

        public override WizardMode Mode
        {
            get { return mode; }
        }

        public void Init(RecognitionRecipe recipe, FieldList fovs, WizardMode mode)
        {
            this.mode = mode;
            if (fovs != null)
            {
                activeViewer.FList = fovs;
            }
        }

        /// <summary>
        /// The channel sub-recipe an update works on: the first one that holds a segmentation recipe.
        /// </summary>
        public static RecognitionChannelSubRecipe SelectRecipeToUpdate(RecognitionRecipe recipe)
        {
            foreach (RecognitionChannelRecipe channel in recipe.ChannelRecipes)
            {
                if (channel == null || channel.SubRecipes == null)
                    continue;
                foreach (RecognitionChannelSubRecipe sub in channel.SubRecipes)
                {
                    if (sub != null && sub.SegmentationRecipe != null)
                        return sub;
                }
            }
            return null;
        }
    }
}

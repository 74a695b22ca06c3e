/*
 * Hosts a pre-processing panel and a post-processing panel in two tabs. When Recipe is set, each
 * panel gets its half of the sub-recipe. Both panels are created once with the control, and
 * afterwards only their Recipe changes.
 */
using System.Windows.Forms;
using ValbeVio.SVRecognition.PostProcessing;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.Recipes;

namespace ValbeVio.SVRecognition.Controls
{
    /// <summary>
    /// The parameters of one recognition sub-recipe in two tabs: its pre-processing steps and its
    /// post-processing steps.
    /// </summary>
    public class MCPMRecipeParamsPanel : UserControl
    {
        private RecognitionChannelSubRecipe recipe;
        private readonly PreProcessingParamsPanel preProcessingPanel = new PreProcessingParamsPanel();
        private readonly PostProcessingParamsPanel postProcessingPanel = new PostProcessingParamsPanel();

        public MCPMRecipeParamsPanel()
        {
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            TabPage pre = new TabPage("Pre-Processing");
            TabPage post = new TabPage("Post-Processing");
            preProcessingPanel.Dock = DockStyle.Fill;
            postProcessingPanel.Dock = DockStyle.Fill;
            pre.Controls.Add(preProcessingPanel);
            post.Controls.Add(postProcessingPanel);
            tabs.TabPages.Add(pre);
            tabs.TabPages.Add(post);
            Controls.Add(tabs);
        }

        /// <summary>
        /// Shows the sub-recipe's pre-processing and post-processing recipes; either may be null.
        /// </summary>
        public RecognitionChannelSubRecipe Recipe
        {
            get { return recipe; }
            set
            {
                recipe = value;
                // The as casts hand a panel null when the sub-recipe holds a step of some other
                // type, as well as when no sub-recipe is set at all.
                preProcessingPanel.Recipe = value == null ? null : value.PreProcessingRecipe as NewPreProcessingRecipe;
                postProcessingPanel.Recipe = value == null ? null : value.PostProcessingRecipe as PostProcessingRecipe;
            }
        }
    }
}

/*
 * Hosts an enhancement recipe in an image-viewing frame, with the recipe's operations in an
 * EnhancementOpsPanel and a chosen image in the viewer. The Model setter splits its input. An
 * EnhancementRecipe, or null (which becomes a new one), replaces the recipe, creates the
 * operations panel on first use, loads it and reinitialises the frame; any other model goes to the
 * base frame as the image. The constructors therefore assign the recipe first and then pass an
 * image through DisplayImage, which gives the base a clone of the field. UpdateVisibleControls
 * shows or hides the channel, mask and zoom controls depending on whether an image list is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.SVEnhancement.Recipes;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DevComponents.DotNetBar;

namespace ValbeVio.SVEnhancement.Views
{
    public class EnhancementRecipeFrame : RecipeFrame
    {
        /// <summary>
        /// Holds the recipe set through Model; the image shown in the viewer is held as the base
        /// model instead.
        /// </summary>
        protected EnhancementRecipe recipe;
        private EnhancementOpsPanel operationsPanel;

        public EnhancementOpsPanel EnhancementOpsPanel
        {
            get { return operationsPanel; }
            set { operationsPanel = value; }
        }

        /// <summary>
        /// Builds a fresh list on each read, holding only the enhancement tool.
        /// </summary>
        override protected List<CornerControl> defaultCornerControls
        {
            get
            {
                return new List<CornerControl>
                       {
                           CornerControl.EnhancementTool
                       };
            }
        }

        public override IModel Model
        {
            get
            {
                return recipe;
            }
            set
            {
                // Only non-recipe models take this branch; null falls through to the else branch
                // and becomes an empty recipe.
                if (value != null && !(value is EnhancementRecipe))
                {
                    base.Model = value;
                    //if the wizard is calling us, we have an operation panel; simply update the visual controls.
                    if (operationsPanel != null && operationsPanel.LearningSet != null)
                        UpdateVisibleControls();
                }
                else
                {
                    recipe = (EnhancementRecipe) (value ?? new EnhancementRecipe());
                    EnhancementOpsPanel opsPanel = ConfigTabControl as EnhancementOpsPanel;
                    if (opsPanel == null)
                    {
                        // The panel is created only when ConfigTabControl is not already one. Its
                        // folder is hidden when the recipe has no learning set or that set has no
                        // fields.
                        bool hideFolder = recipe.LearningSet == null || recipe.LearningSet.Fields.Count <= 0;
                        opsPanel = SVEnhancement.addEnhancementOpsPanelToFrame(this, hideFolder);
                        operationsPanel = opsPanel;
                    }
                    opsPanel.LoadRecipe(recipe);

                    // These resets and the title update run on every recipe assignment, before
                    // Init.
                    VerticalSplitterExpanded = true;
                    gallery.Clear();
                    Title = recipe.Name;

                    Init();

                }
            }
        }

        public IModel SelectedTabModel
        {
            // Always null in this frame.
            get { return null; }
        }
        #region Constructors
        public EnhancementRecipeFrame()
        {
            // TBar, ZBar and the channel and mask strips are hidden before the placeholder recipe
            // is assigned through Model.
            Msg.Source = "EnhancementRecipeFrame";
            BeginUpdate();
            dataTabItem.Visible = false;
            imagesTabItem.Visible = false;
            viewer.Controls.Remove(viewer.TBar);
            viewer.Controls.Remove(viewer.ZBar);
            chanTabStrip.AllowDrop = false;
            maskTabStrip.AllowDrop = false;
            chanTabStrip.Visible = false;
            maskTabStrip.Visible = false;
            EnhancementRecipe newrecipe = new EnhancementRecipe();
            newrecipe.Name = "EnhancementRecipe";
            Model = newrecipe;
            EndUpdate();
        }

        public EnhancementRecipeFrame(EnhancementRecipe recipe) : this(recipe, false) { }
        public EnhancementRecipeFrame(EnhancementRecipe recipe, bool isInWizard)
        {
            Msg.Source = "EnhancementRecipeFrame";
            BeginUpdate();
            // Model then assigns the recipe again through the setter, which also builds and loads
            // the operations panel.
            this.recipe = recipe;
            Model = recipe;
            
            Size = new Size(550, 550);
            UpdateVisibleControls();
            // The image steps run only when the panel already has a learning set; that set is then
            // shown in the viewer with the panel in Create mode.
            if (operationsPanel != null && operationsPanel.LearningSet != null)
            {
                EnhancementOpsPanel opsPanel = ConfigTabControl as EnhancementOpsPanel;
                if (opsPanel != null)
                {
                    opsPanel.ViewMode = EnhancementOpsPanel.View.Create;
                    opsPanel.UpdateEnabledButtons();
                }
                DisplayImage(opsPanel.LearningSet);
            }

            EndUpdate();
        }

        public EnhancementRecipeFrame(EnhancementRecipe recipe, FieldList selectedImages)
        {
            Msg.Source = "EnhancementRecipeFrame";
            BeginUpdate();
            this.recipe = recipe;
            Model = recipe;
            Size = new Size(550, 550);
            UpdateVisibleControls();
            //because of the way the UI is structured, the following segment is needed to ensure a 
            //blank view of the controls does not get displayed the very first time an image is being selected
            if (operationsPanel != null)
            {
                EnhancementOpsPanel opsPanel = ConfigTabControl as EnhancementOpsPanel;
                if (opsPanel != null)
                {
                    // The first selected field becomes both the panel's learning set and the
                    // displayed image, so selectedImages is expected to hold at least one field.
                    opsPanel.LearningSet = selectedImages.Fields[0];
                    opsPanel.ViewMode = EnhancementOpsPanel.View.Create;
                    opsPanel.UpdateEnabledButtons();
                }
            }
            DisplayImage(selectedImages.Fields[0]);
            EndUpdate();

        }
        #endregion

        /// <summary>
        /// Null is ignored. Otherwise base.Model is set directly, bypassing this class's Model
        /// setter, so the field is never treated as a recipe.
        /// </summary>
        public void DisplayImage(Field learningSet)
        {
            if (learningSet != null)
            {
                base.Model = learningSet.Clone();
                UpdateVisibleControls();
            }
        }

        private Field GetLearningImage()
        {
            DialogResult dialogResult = MessageBox.Show("This recipe doesn't currently have an image.  Would you like to add one?", "Get an image", MessageBoxButtons.YesNo);
            Field learningSet = null;
            if (dialogResult == DialogResult.Yes)
            {
                IModel[] currentObjects =
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.Objects;
                foreach (IModel model in currentObjects)
                {
                    if (model is Field)
                    {
                        learningSet = model as Field;
                        break;
                    }
                }

                while (learningSet == null)
                {
                    dialogResult =
                        MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" + "    Yes: Load images.\n".PadLeft(4) + "    No:  End Wizard.\n".PadLeft(4), "Enhancement Recipe",
                                        MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        if (CommonFileDialog.OpenFiles())
                        {
                            IModel[] toAdd = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                            foreach (IModel model in toAdd)
                            {
                                if (model is FieldList)
                                {
                                    learningSet = (model as FieldList).Fields[0];
                                    break;
                                }
                                if (model is Field)
                                {
                                    learningSet = model as Field;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                return learningSet.Clone();
            }

            return null;
        }

        public void UpdateVisibleControls()
        {
            BeginUpdate();
            dataTabItem.Visible = false;
            imagesTabItem.Visible = false;
            // With no image list the viewer is stripped down; vertSplitter is removed here but not
            // in the default constructor.
            if (FList == null)
            {
                viewer.Controls.Remove(viewer.TBar);
                viewer.Controls.Remove(viewer.ZBar);
                viewer.Controls.Remove(vertSplitter);
                chanTabStrip.AllowDrop = false;
                chanTabStrip.Visible = false;
                maskTabStrip.AllowDrop = false;
                maskTabStrip.Visible = false;
                Bar zoomToolBar = barManager.Bars["zoomToolBar"];
                if (zoomToolBar != null)
                    zoomToolBar.Visible = false;
            }
            else
            {
                // With an image list, SelectedFovs gets the viewer's fields, and drag-and-drop on
                // the channel and mask strips is turned on.
                SelectedFovs = viewer.FList.Fields;
                chanTabStrip.AllowDrop = true;
                chanTabStrip.Visible = true;
                maskTabStrip.AllowDrop = true;
                maskTabStrip.Visible = true;
                Bar zoomToolBar = barManager.Bars["zoomToolBar"];
                if (zoomToolBar != null)
                {
                    zoomToolBar.Visible = true;
                    //only show these two items
                    List<string> visibleTooltips = new List<string> { "Turn on LUT", "Reset LUT", };
                    // Items whose tooltip matches one of the two strings are made visible; the
                    // visibility of every other item is left as it was.
                    foreach (BaseItem item in zoomToolBar.Items)
                    {
                        if (visibleTooltips.Contains(item.Tooltip))
                            item.Visible = true;
                    }                    
                }
            }
            EndUpdate();
        }

        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();
            // Runs again once the bars are loaded so the zoom toolbar settings apply to them, then
            // hides the toolbar view model.
            UpdateVisibleControls();
            ToolBarViewModel.SetVisible(false);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only a changed recipe triggers the panel's close handler, which receives this frame
            // and the same CancelEventArgs.
            if (this.operationsPanel.HasRecipeChanged)
                operationsPanel.closeButton_Click(this, e);
        }

        public override void UpdateTitle()
        {
            // A null recipe yields "Procedure - " with an empty name.
            Text = string.Format("Procedure - {0}", recipe == null ? "" : recipe.Name);
        }
    }
}

/*
 * A form for editing a wizard measurement recipe, built on the base recipe frame. The constructor
 * sets a field list and then the recipe as Model, attaches a config panel bound to the recipe's
 * config, and may import the recipe's field into the object manager. The Model setter moves the
 * ObjectUpdated subscription to the new recipe and reruns Init, and HandleObjectUpdated reruns
 * Init for updates raised on the UI thread. All instances share one static set of visible
 * toolbars, restored when a form starts and saved from the form's current bars. Closing resets the
 * explorer tab, activating selects the recipe in the explorer tree, and disposing drops the recipe
 * subscription.
 */
using System;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Modeling;
using MainGUI = ValbeVio.MainGUI;
using System.ComponentModel;
using System.Drawing;
using ValbeVio.MainGUI.Views.Imaging;
using DevComponents.DotNetBar;
using ValbeVio.SVMeasurement.WizardRecipes;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// A new measurement config GUI for more flexible configuration.
    /// </summary>
    public class WizardMeasurementRecipeForm : RecipeFrame
    {
        #region Fields
        /// <summary>
        /// Shared across all forms; only read and advanced on the createNew path.
        /// </summary>
        private static int recipeCnt = 1;
        /// <summary>
        /// Empty by default, so InitVisibleToolBars keeps the base toolbars until
        /// SaveVisibleToolBars stores a set.
        /// </summary>
        protected static string[] VisibleMeasurementSetupFormToolBars = new string[] { };

        /// <summary>
        /// Null until the constructor sets it; while null, the Model getter returns base.Model
        /// instead.
        /// </summary>
        protected WizardMeasurementRecipe recipe = null;

        /// <summary>
        /// The same object as ConfigTabControl; the constructor gives it the recipe's Config.
        /// </summary>
        protected WizardMeasurementConfigPanel configPanel;

        private System.ComponentModel.IContainer components;
        #endregion

        #region Props
        protected override bool ShowRightSidePanel
        {
            get
            {
                // Overrides the base value so this form has no right side panel.
                return false;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DravoNia.Modeling.IModel Model
        {
            get
            {
                // Returns the recipe when one is set, otherwise whatever base holds, such as the
                // field list set in the constructor.
                if (recipe == null) return base.Model;
                else return recipe;
            }
            // A non-recipe value also goes to base.Model. The handler is moved from the old recipe
            // to the new one so a replaced recipe stops updating this form. Init runs on every
            // set.
            set
            {
                // A null value is not a recipe either, so it is passed to base and also leaves
                // recipe null.
                if (!(value is WizardMeasurementRecipe))
                {
                    base.Model = value;
                }

                if (recipe != null)
                {
                    // A new delegate still unsubscribes, because delegates compare equal when
                    // their target and method match.
                    recipe.ObjectUpdated -= new EventHandler(HandleObjectUpdated);
                }
                recipe = value as WizardMeasurementRecipe;
                if (recipe != null)
                {
                    recipe.ObjectUpdated += new EventHandler(HandleObjectUpdated);
                }

                Init();
            }
        }

        public WizardMeasurementRecipe Recipe
        {
            get
            {
                return recipe;
            }
        }
        #endregion

        /// <summary>
        /// Shows the recipe again when it changes; updates raised on another thread are dropped.
        /// </summary>
        protected virtual void HandleObjectUpdated(object sender, EventArgs e)
        {
            if (InvokeRequired) return;
            // Runs only on the UI thread, after the InvokeRequired check above.
            Init();
        }

        #region Ctor
        /// <summary>
        /// The new recipe has an empty config and no example field, so recipe.Fov becomes null in
        /// the chained constructor.
        /// </summary>
        public WizardMeasurementRecipeForm() : this(new WizardMeasurementRecipe { Config = new WizardMeasurementConfig() }, null as Field) { }

        /// <summary>
        /// theRecipe must not be null: it is dereferenced right away, so the parameterless
        /// constructor passes a new recipe.
        /// </summary>
        public WizardMeasurementRecipeForm(WizardMeasurementRecipe theRecipe, Field example) : base()
        {
            InitializeComponent();
            // UpdateToolBarItems picks individual items from three of these named bars.
            toolBarConfig = new string[] { "RecipeToolBar", "ExaminationToolBar", "MeasurementToolBar", "AnalysisToolBar" };

            this.recipe = theRecipe;

            // Always false, so the naming and import block below never runs.
            bool createNew = false;

            // Fov is overwritten even when example is null, and this is the field the
            // NeedToApplyRecipe branch imports further down.
            this.recipe.Fov = example;
            if (createNew)
            {
                this.recipe.Name = "Measurement recipe " + recipeCnt;
                MainGUI.ObjectManager.Instance.Import(this.recipe);
                recipeCnt++;
            }
            // The field list is set as Model first so the base frame holds the sample field; the
            // recipe set next keeps base.Model, because a recipe is not passed to base.
            FieldList fovList = new FieldList();
            if (example != null) fovList.Add(example);
            this.Model = fovList;

            // Each Model set calls Init, so the constructor runs Init twice, once for the field
            // list and once for the recipe.
            this.Model = theRecipe;
            WizardMeasurementConfigPanel tpc = new WizardMeasurementConfigPanel();
            this.ConfigTabControl = tpc;
            this.configPanel = tpc;
            // Must come after the panel is created and assigned to ConfigTabControl above.
            this.configPanel.Config = theRecipe.Config;

            // The title is built once, from the recipe's name at construction.
            this.Text = "Measurement Recipe - " + this.recipe.Name;
            this.Icon = Properties.Resources.MeasurementRecipe;

            if (this.recipe.NeedToApplyRecipe)
            {
                // The import is bracketed by Begin/EndObjectsRegistered, and finally makes sure
                // the bracket closes even when Import throws.
                MainGUI.ObjectManager.Instance.BeginObjectsRegistered();
                try
                {
                    MainGUI.ObjectManager.Instance.Import(recipe.Fov);
                }
                finally
                {
                    MainGUI.ObjectManager.Instance.EndObjectsRegistered(false);
                }
            }
            // The handler tells the object explorer to reset its control tab for this form.
            this.FormClosed += new FormClosedEventHandler(MeasurementSetupForm_FormClosed);
            // ActiveFov comes from the model state built above, so this must follow the Model
            // assignments.
            this.rdc.SelectedGroups = new object[] { this.ActiveFov };
            // The form opens on the Data tab.
            this.VisibleMainTab = MainTab.Data;

            // Sets to bigger screen
            this.mainTabControl.Size = new Size(this.mainTabControl.Size.Width, 250);
        }
        #endregion

        #region Form events
        protected override void OnBarsLoaded()
        {
            base.OnBarsLoaded();
        }

        protected override void InitVisibleToolBars()
        {
            // The null check also covers a null stored by SaveVisibleToolBars; a null or empty set
            // leaves the base toolbars as they are.
            if (WizardMeasurementRecipeForm.VisibleMeasurementSetupFormToolBars != null &&
                WizardMeasurementRecipeForm.VisibleMeasurementSetupFormToolBars.Length > 0)
            {
                this.VisibleToolBars = WizardMeasurementRecipeForm.VisibleMeasurementSetupFormToolBars;
            }
        }
        protected override void SaveVisibleToolBars()
        {
            // The static field keeps this form's array, so every form opened later starts with
            // these toolbars.
            WizardMeasurementRecipeForm.VisibleMeasurementSetupFormToolBars = this.VisibleToolBars;
        }

        protected override void UpdateToolBarItems()
        {
            // Every RecipeToolBar item is shown except ToggleLearnMode; the next two lines show
            // only the listed items of their bars.
            ShowItemsExcept("RecipeToolBar", "ToggleLearnMode");
            ShowItems("AnalysisToolBar", "ToggleAllObjectBoundary", "ToggleObjectColoring", "Gate");
            ShowItems("MeasurementToolBar", "SetupMeasurementTemplate", "ContrastBoosting", "CalculateContrastBoostingScores", "CreateContrastBoostingFeatures");
        }

        /// <summary>
        /// Empty and without a base call, so no panel layout is done for this form.
        /// </summary>
        protected override void InitPanelLayout()
        {
        }

        protected override void Init()
        {
            // Both the Model setter and HandleObjectUpdated reach the base refresh through here.
            base.Init();
        }

        // convenient method for looking up an image given its name
        private Image GetImageFromFOV(Field fov, string imgName)
        {
            // Channels are searched before masks, so a channel wins when a mask shares its name.
            // Returns null when nothing matches.
            if (fov == null || imgName == null) return null;

            Image result = null;
            bool found = false;

            if (fov.Channels != null && fov.Channels.Count > 0)
                foreach (Image image in fov.Channels)
                {
                    // string.Equals is ordinal and case-sensitive, so "Mask" does not match
                    // "mask"; an image with a null name never matches.
                    if (imgName.Equals(image.Name))
                    {
                        found = true;
                        result = image;
                        break;
                    }
                }
            // found stays true after a channel match, so the mask loop is skipped.
            if (!found && fov.Masks != null && fov.Masks.Count > 0)
                foreach (Image image in fov.Masks)
                {
                    if (imgName.Equals(image.Name))
                    {
                        found = true;
                        result = image;
                        break;
                    }
                }

            return result;
        }
        #endregion
        
        #region ToolBarAndMenu events

        /// <summary>
        /// Overriden to capture Z Ranges for ApplyRecipe Unload
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void barManager_PopupContainerUnload(object sender, EventArgs e)
        {
            ButtonItem clicked = sender as ButtonItem;
            // Popups opened from anything other than a ButtonItem are ignored.
            if (clicked == null) return;
            // The item is matched by the base name the toolbar manager reports, not by
            // clicked.Name.
            string itemName = MainGUI.DotNetBar.ToolBarAndMenuManager.Instance.GetItemBaseName(clicked);
            if (itemName == "ApplyRecipe")
            {
                // Only a ZTRangeControl popup is recorded; any other active control leaves the
                // tags unchanged.
                MainGUI.Controls.ZTRangeControl ztControl = clicked.PopupContainerControl.ActiveControl as MainGUI.Controls.ZTRangeControl;
                if (ztControl != null)
                {
                    // With no selected fields nothing is recorded.
                    foreach (Field fov in this.SelectedFovs)
                    {
                        // Every selected field gets the same Ranges object, which overwrites any
                        // earlier range under this tag.
                        fov.Tags["Recipe Apply Range"] = ztControl.Ranges;
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        private void MeasurementSetupForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            MainGUI.MainForm.Instance.SVCellObjectExplorer.ResetControlTab(this);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Keeps the explorer tree in step with whichever recipe form was activated last,
            // before base raises the Activated event.
            MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = Recipe;
            base.OnActivated(e);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removing the handler stops the recipe from calling HandleObjectUpdated on a disposed
            // form.
            if (disposing && recipe != null)
                recipe.ObjectUpdated -= new EventHandler(HandleObjectUpdated);
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.expandableSplitter2 = new DevComponents.DotNetBar.ExpandableSplitter();
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
            this.mainTabControl.SuspendLayout();
            this.imagesTabControlPanel.SuspendLayout();
            this.dataTabControlPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            // 
            // 
            // 
            this.mainTabControl.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.mainTabControl.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
            this.mainTabControl.ColorScheme.TabBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.mainTabControl.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.mainTabControl.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.mainTabControl.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.mainTabControl.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.mainTabControl.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.mainTabControl.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.mainTabControl.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.mainTabControl.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDarkDark;
            this.mainTabControl.Location = new System.Drawing.Point(0, 184);
            this.mainTabControl.Size = new System.Drawing.Size(325, 152);
            this.mainTabControl.TabsVisible = true;
            this.mainTabControl.Controls.SetChildIndex(this.dataTabControlPanel, 0);
            this.mainTabControl.Controls.SetChildIndex(this.configTabControlPanel, 0);
            this.mainTabControl.Controls.SetChildIndex(this.imagesTabControlPanel, 0);
            // 
            // imagesTabControlPanel
            // 
            this.imagesTabControlPanel.Size = new System.Drawing.Size(325, 126);
            this.imagesTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.imagesTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
            this.imagesTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.imagesTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
            this.imagesTabControlPanel.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right;
            this.imagesTabControlPanel.Style.GradientAngle = -90;
            // 
            // configTabControlPanel
            // 
            this.configTabControlPanel.Size = new System.Drawing.Size(325, 126);
            this.configTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.configTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
            this.configTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.configTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
            this.configTabControlPanel.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right;
            this.configTabControlPanel.Style.GradientAngle = -90;
            // 
            // dataTabControlPanel
            // 
            this.dataTabControlPanel.Size = new System.Drawing.Size(325, 126);
            this.dataTabControlPanel.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.dataTabControlPanel.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLightLight;
            this.dataTabControlPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.dataTabControlPanel.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
            this.dataTabControlPanel.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Top | DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right;
            this.dataTabControlPanel.Style.GradientAngle = -90;
            // 
            // barBottomDockSite
            // 
            this.barBottomDockSite.Location = new System.Drawing.Point(0, 363);
            this.barBottomDockSite.Size = new System.Drawing.Size(390, 19);
            // 
            // barLeftDockSite
            // 
            this.barLeftDockSite.Location = new System.Drawing.Point(0, 27);
            this.barLeftDockSite.Size = new System.Drawing.Size(0, 336);
            // 
            // barRightDockSite
            // 
            this.barRightDockSite.Location = new System.Drawing.Point(390, 27);
            this.barRightDockSite.Size = new System.Drawing.Size(0, 336);
            // 
            // barTopDockSite
            // 
            this.barTopDockSite.Size = new System.Drawing.Size(390, 27);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.expandableSplitter2);
            this.mainPanel.Location = new System.Drawing.Point(0, 27);
            this.mainPanel.Size = new System.Drawing.Size(325, 336);
            // 
            // expandableSplitter2
            // 
            this.expandableSplitter2.Expanded = false;
            this.expandableSplitter2.Location = new System.Drawing.Point(310, 27);
            this.expandableSplitter2.Size = new System.Drawing.Size(5, 336);
            this.expandableSplitter2.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
            this.expandableSplitter2.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter2.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.expandableSplitter2.Dock = System.Windows.Forms.DockStyle.Right;
            this.expandableSplitter2.Expanded = false;
            this.expandableSplitter2.ExpandFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
            this.expandableSplitter2.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter2.ExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter2.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter2.GripDarkColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter2.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter2.GripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(237)))), ((int)(((byte)(254)))));
            this.expandableSplitter2.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.expandableSplitter2.HotBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(142)))), ((int)(((byte)(75)))));
            this.expandableSplitter2.HotBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.expandableSplitter2.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.expandableSplitter2.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.expandableSplitter2.HotExpandFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
            this.expandableSplitter2.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter2.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter2.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter2.HotGripDarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
            this.expandableSplitter2.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter2.HotGripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(237)))), ((int)(((byte)(254)))));
            this.expandableSplitter2.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.expandableSplitter2.Location = new System.Drawing.Point(327, 27);
            this.expandableSplitter2.Name = "expandableSplitter2";
            this.expandableSplitter2.Size = new System.Drawing.Size(5, 420);
            this.expandableSplitter2.TabIndex = 13;
            this.expandableSplitter2.TabStop = false;
            // 
            // MeasurementSetupForm
            // 
            this.ClientSize = new System.Drawing.Size(390, 382);
            this.Name = "MeasurementSetupForm";
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
            this.mainTabControl.ResumeLayout(false);
            this.imagesTabControlPanel.ResumeLayout(false);
            this.dataTabControlPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Created first in InitializeComponent, added to mainPanel, docked right and collapsed.
        /// </summary>
        protected DevComponents.DotNetBar.ExpandableSplitter expandableSplitter2;


        #endregion
    }
}

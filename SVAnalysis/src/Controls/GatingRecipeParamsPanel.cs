/*
 * A WinForms control that lets the user build a gating recipe as an ordered list of rule panels
 * plus output options, and hands it to the host RecognitionFrame. The rulePanels list is the
 * source of rule order: startNewRule and insertNewRule change it, redrawRulePanels rebuilds the
 * table from it, and UpdateRecipe copies the panels' rules and the option controls into a recipe
 * just before gating or saving. Axis checkboxes on the rule panels link one x rule and one y rule
 * to a scatter plot through the frame's gatingRuleLinker, and HandleGatingRangeChanged writes plot
 * limits back into those panels. SuspendRuleUpdate is raised while Initialize loads a recipe, so
 * rule-change, axis and range handlers and UpdateRecipe do nothing during loading. Gating raises
 * GateButtonClicked with a ZTRange: either the frame's current Z/T point or a range picked in the
 * Gate button's popup.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Recipe;
using ValbeVio.SVAnalysis.Recipes;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using DevComponents.DotNetBar;

namespace ValbeVio.SVAnalysis.Controls
{
	/// <summary>
	/// UI panel to provide controls for gathering a GatingRecipe
	/// </summary>
	public class GatingRecipeParamsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Panel currently highlighted; insert and delete act relative to it. RemoveAllRulePanels
		/// clears rulePanels without resetting this field, so it can point at a panel no longer in
		/// the list, which is why insert and delete check Contains first.
		/// </summary>
		protected GatingRuleParamsPanel lastSelectedPanel = null;
        /// <summary>
        /// Recipe under construction
        /// </summary>
        protected GatingRecipe recipe = new GatingRecipe();

		// collection of all gating rule panels
		protected List<GatingRuleParamsPanel> rulePanels = new List<GatingRuleParamsPanel>();

		/// <summary>
		/// Raised by applyGating after the recipe has been refreshed from the controls; the
		/// DataEventArgs carries the ZTRange to gate, and sender is this control.
		/// </summary>
		public event EventHandler GateButtonClicked;

		/// <summary>
		/// Panel whose X-axis checkbox is checked, or null when none is. The axis handlers allow at
		/// most one panel per axis, and delete and remove-all null it when that panel goes away.
		/// </summary>
		protected GatingRuleParamsPanel xAxisRulePanel;
		protected GatingRuleParamsPanel yAxisRulePanel;
        /// <summary>
        /// Determine whether the params of panels changed. 
        /// </summary>
        protected bool SuspendRuleUpdate;
		#region Component Designer created code
        /// <summary>
        /// Measurements gathered from tracker/locator/population recipe.
        /// </summary>
        public string[] Measurements
        {
            // Forwards to the recipe, so assigning a different Recipe also changes the measurement
            // list given to new rule panels and the location and time combo boxes.
            get { return this.recipe.Measurements; }
            set { this.recipe.Measurements = value; }
        }

        /// <summary>
        /// Get the recipe related to the classification
        /// </summary>
        public GatingRecipe Recipe
        {
            // A null value is ignored and the current recipe stays. Otherwise Initialize adds one
            // panel per rule in the recipe through addRule and loads the option controls from it.
            set
            {
                if (value == null)
                {
                    return;
                }

                this.recipe = value;
                Initialize(recipe.GateType);
            }
            get
            {
                return this.recipe;
            }
        }

        /// <summary>
        /// Only the stored recipe changes; labels, enabled states and time-frame texts are set from
        /// the gate type when Initialize or startNewRule run, so they are not refreshed here.
        /// </summary>
        public GatingRecipe.GateRuleType GateType
        {
            set
            {
                if (recipe != null)
                {
                    recipe.GateType = value;
                }
            }
        }

		/// <summary>
		/// Holds the tab items created in InitializeComponent; it is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel rulesPanel;
		private System.Windows.Forms.TableLayoutPanel buttonsPanel;
		private System.Windows.Forms.Panel panel1;
		private DevComponents.DotNetBar.ButtonX addButton;
		private DevComponents.DotNetBar.ButtonX deleteButton;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox createCountCheckBox;
		private System.Windows.Forms.CheckBox createMaskCheckbox;
		private System.Windows.Forms.CheckBox createSubsetCheckbox;
		private DevComponents.DotNetBar.ButtonX gateButton;
		private DevComponents.DotNetBar.ButtonItem applyTRangeButton;
		private DevComponents.DotNetBar.TabControl tabControl1;
		private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
		private DevComponents.DotNetBar.TabItem tabItem1;
		private DevComponents.DotNetBar.TabControlPanel tabControlPanel2;
		private DevComponents.DotNetBar.TabItem tabItem2;
		private DevComponents.DotNetBar.ButtonItem applyTRangeButton2;
		private System.Windows.Forms.CheckBox locMapCheckBox;
		private System.Windows.Forms.Label yLabel;
		private System.Windows.Forms.Label xLabel;
		private System.Windows.Forms.ComboBox yLocComboBox;
		private System.Windows.Forms.ComboBox xLocComboBox;
		private System.Windows.Forms.CheckBox createClassificaitonCheckBox;
		private DevComponents.DotNetBar.ButtonX saveButtonX;
		private System.Windows.Forms.ComboBox timeComboBox;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.CheckBox setGatedTimeCheckBox;
		private System.Windows.Forms.Label gateTypeLabel;
		private DevComponents.DotNetBar.ButtonX showScatterPlotButtonX;
		private System.Windows.Forms.CheckBox deleteAllObjectsCheckBox;
		private System.Windows.Forms.CheckBox CropSubsetCheckBox;
		private System.Windows.Forms.CheckBox SaveCropCheckBox;
		private ButtonX insertButton;
		private System.Windows.Forms.CheckBox removeTrackOnRuleFailCheckBox;


		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GatingRecipeParamsPanel()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

        /// <summary>
        /// Constructor with meausrements
        /// </summary>
        /// <param name="measurements">Measurements available for gating</param>
        /// <param name="theGateType">Tracking, Locator, Population</param>
        public GatingRecipeParamsPanel(string[] measurements, GatingRecipe.GateRuleType theGateType) : this()
        {
            // Measurements must be set before Initialize and startNewRule, because both read them:
            // the combo boxes are filled from the list, and each new rule panel is built with it.
            recipe.Measurements = measurements;
            recipe.GateType = theGateType;

            // Initialize loads the recipe's options; startNewRule then appends one blank rule
            // panel so the user has a rule to edit.
            Initialize(theGateType);

            startNewRule();
        }

        /// <summary>
        /// Constructor with item has already been gated.
        /// </summary>
        /// <param name="gatingRecipe">GatingRecipe</param>
        public GatingRecipeParamsPanel(GatingRecipe gatingRecipe)
            : this()
        {
            // The Recipe setter runs Initialize, which adds a panel for every rule already in the
            // recipe; a blank rule panel is then appended after them.
            Recipe = gatingRecipe;

            startNewRule();
        }

		/// <summary>
		/// performs initialization of GatingRecipeParamsPanel that is common to all
		/// contructors
		/// </summary>
        protected void Initialize(GatingRecipe.GateRuleType gateType)
        {
            // The flag keeps the RuleChanged and axis events raised while panels are created and
            // given rules from reaching the handlers, and it makes UpdateRecipe a no-op until
            // loading ends.
            this.SuspendLayout();
            SuspendRuleUpdate = true;

            // Rows are rebuilt by redrawRulePanels, which each addRule call triggers, so a recipe
            // with three rules redraws the table three times.
            rulesPanel.RowStyles.Clear();

            // loop through each gating rule and add each panel to the rulesPanel
            foreach (GatingRule rule in recipe.GatingRules)
            {
                addRule(rule);
            }

            createSubsetCheckbox.Checked = recipe.GenerateSubset;
            createMaskCheckbox.Checked = recipe.GenerateMask;
            deleteAllObjectsCheckBox.Checked = recipe.DeleteAllObjects;
            createCountCheckBox.Checked = recipe.GenerateCount;
            createClassificaitonCheckBox.Checked = recipe.GenerateClassificationMeas;
            // Location map, gated time and classification options apply only to the two track gate
            // types; every other gate type gets them disabled in the else branch.
            if (gateType == ValbeVio.SVAnalysis.Recipes.GatingRecipe.GateRuleType.GateOnTracks ||
                gateType == ValbeVio.SVAnalysis.Recipes.GatingRecipe.GateRuleType.GateOnTrackPointsByTrack)
            {
                createClassificaitonCheckBox.Enabled = true;
                locMapCheckBox.Enabled = true;
                locMapCheckBox.Checked = recipe.GenerateLocationMap;
                // The dependent controls are set here directly because CheckedChanged fires only
                // when the value changes, so an unchanged checkbox would not run
                // locMapCheckBox_CheckedChanged.
                xLabel.Enabled = locMapCheckBox.Checked;
                yLabel.Enabled = locMapCheckBox.Checked;
                xLocComboBox.Enabled = locMapCheckBox.Checked;
                yLocComboBox.Enabled = locMapCheckBox.Checked;
                setGatedTimeCheckBox.Enabled = true;
                setGatedTimeCheckBox.Checked = recipe.SetTime;
                timeLabel.Enabled = setGatedTimeCheckBox.Checked;
                timeComboBox.Enabled = setGatedTimeCheckBox.Checked;
                // set the location control combo boxes to be filled with measurements
                if (Measurements != null && Measurements.Length > 0)
                {
                    this.xLocComboBox.Items.AddRange(this.Measurements as Object[]);
                    if (string.IsNullOrEmpty(recipe.LocationMapXMeas))
                    {
                        xLocComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        this.xLocComboBox.SelectedItem = recipe.LocationMapXMeas;
                    }

                    this.yLocComboBox.Items.AddRange(this.Measurements as Object[]);
                    if (string.IsNullOrEmpty(recipe.LocationMapYMeas))
                    {
                        yLocComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        this.yLocComboBox.SelectedItem = recipe.LocationMapYMeas;
                    }

                    this.timeComboBox.Items.AddRange(this.Measurements as Object[]);
                    if (string.IsNullOrEmpty(recipe.TimeMeas))
                    {
                        timeComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        this.timeComboBox.SelectedItem = recipe.TimeMeas;
                    }

                    // SaveCrop is set before CropSubset on purpose: setting CropSubset fires its
                    // handler, which disables and unchecks SaveCrop when cropping is off. For
                    // example, a recipe with save-crop true and crop false ends with SaveCrop
                    // unchecked and the recipe's save-crop value written back as false. These
                    // three options load only when measurements exist.
                    this.SaveCropCheckBox.Checked = recipe.SaveCropTrackDuringApply;
                    this.CropSubsetCheckBox.Checked = recipe.CropTrackDuringApply;
                    this.removeTrackOnRuleFailCheckBox.Checked = recipe.DeleteTrackOnRuleFail;
                }
                // GateOnTracks shows "Gate type: Tracks", and GateOnTrackPointsByTrack shows "Gate
                // type: Tracks and Points".
                this.gateTypeLabel.Text = string.Format("Gate type: Tracks{0}", gateType == ValbeVio.SVAnalysis.Recipes.GatingRecipe.GateRuleType.GateOnTrackPointsByTrack ? " and Points" : "");
            }
            else
            {
                // InitializeComponent starts the mask and delete-all checkboxes disabled; only
                // this non-track branch enables them, so they stay disabled for track gate types.
                locMapCheckBox.Enabled = false;
                setGatedTimeCheckBox.Enabled = false;
                xLabel.Enabled = false;
                yLabel.Enabled = false;
                xLocComboBox.Enabled = false;
                yLocComboBox.Enabled = false;
                timeLabel.Enabled = false;
                timeComboBox.Enabled = false;
                createClassificaitonCheckBox.Enabled = false;
                createMaskCheckbox.Enabled = true;
                deleteAllObjectsCheckBox.Enabled = true;

                // GateOnObjects shows "Objects"; any other non-track gate type falls through to
                // "Track points".
                this.gateTypeLabel.Text = gateType == GatingRecipe.GateRuleType.GateOnObjects ? "Gate type: Objects" : "Gate type: Track points";
            }

            // Layout resumes before the flag is cleared, so handlers can act again only after all
            // controls are loaded.
            this.ResumeLayout();
            SuspendRuleUpdate = false;
        }

        /// <summary>
        /// Update recipe for the gating panel.
        /// </summary>
        protected void UpdateRecipe(GatingRecipe recipe)
        {
            // While suspended the passed recipe is left untouched, which keeps a recipe being
            // loaded from being overwritten by half-filled controls.
            if (SuspendRuleUpdate)
            {
                return;
            }

            // The rule list is rebuilt from the panels in rulePanels order, so reordering or
            // deleting panels is reflected only after this runs.
            recipe.GatingRules.Clear();
            foreach (GatingRuleParamsPanel rulePanel in rulePanels)
            {
                recipe.GatingRules.Add(rulePanel.Rule);
            }
            recipe.GenerateSubset = createSubsetCheckbox.Checked;
            recipe.GenerateMask = createMaskCheckbox.Checked;
            recipe.DeleteAllObjects = deleteAllObjectsCheckBox.Checked;
            recipe.GenerateCount = createCountCheckBox.Checked;
            recipe.GenerateClassificationMeas = createClassificaitonCheckBox.Checked;
            recipe.GenerateLocationMap = locMapCheckBox.Checked;
            recipe.SetTime = setGatedTimeCheckBox.Checked;
            // An empty combo Text keeps the recipe's previous measurement name rather than
            // clearing it. Text is read even when the combo is disabled, so a selection is saved
            // while the location map or time option is off.
            if (!string.IsNullOrEmpty(xLocComboBox.Text))
            {
                recipe.LocationMapXMeas = xLocComboBox.Text;
            }
            if (!string.IsNullOrEmpty(yLocComboBox.Text))
            {
                recipe.LocationMapYMeas = yLocComboBox.Text;
            }
            if (!string.IsNullOrEmpty(timeComboBox.Text))
            {
                recipe.TimeMeas = timeComboBox.Text;
            }
        }

		/// <summary>
		/// Add a gating rule panel to the collection
		/// </summary>
		private void addButton_Click(object sender, EventArgs e)
		{
			startNewRule();
		}

        /// <summary>
        /// Insert a new rule panel to the selected rule panel.
        /// </summary>
        private void insertButton_Click(object sender, EventArgs e)
        {
            // With no selection, or a stale one, Insert behaves like Add and appends at the end.
            if (lastSelectedPanel == null || !rulePanels.Contains(lastSelectedPanel))
            {
                startNewRule();
                return;
            }

            // List.Insert at the selected index puts the new panel before the selected one: with
            // [A, B, C] and B selected at index 1, the result is [A, New, B, C].
            insertNewRule(rulePanels.IndexOf(lastSelectedPanel));
        }

		/// <summary>
		/// Delete a gating rule panel
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			// capture the active panel and remove it, then redraw all
            if (lastSelectedPanel == null || !rulePanels.Contains(lastSelectedPanel))
                return;

            // The index is captured before removal so selection can move to the panel that takes
            // the deleted one's place. For example, deleting C from [A, B, C] gives index min(2,
            // 1) = 1, so B is selected.
            int index = rulePanels.IndexOf(lastSelectedPanel);

            // Axis links are dropped first so later scatter-plot notifications stop sending the
            // deleted panel's rule.
            if (xAxisRulePanel == lastSelectedPanel)
                xAxisRulePanel = null;
            if (yAxisRulePanel == lastSelectedPanel)
                yAxisRulePanel = null;

			rulePanels.Remove(lastSelectedPanel);

            if (rulePanels.Count > 0)
            {
                index = Math.Min(index, rulePanels.Count - 1);
                setSelectedRulePanel(rulePanels[index]);
            }
            else
            {
                setSelectedRulePanel(null);
            }
			redrawRulePanels();

            // Gating needs at least one rule, so the Gate button is disabled when the list is
            // empty.
            gateButton.Enabled = rulePanels.Count > 0;

            ResumeLayout();
		}

		/// <summary>
		/// Apply the gating rules to the LifeTime gating on a per track basis or ZT plane basis 
		/// depending on what is active.
		/// </summary>
		private void gateButton_Click(object sender, EventArgs e)
		{
            // The plain Gate click gates only the frame's current Z and T point; outside a
            // RecognitionFrame it does nothing.
            RecognitionFrame frame = this.FindForm() as RecognitionFrame;
            if (frame == null)
            {
                return;
            }

            this.applyGating(ZTRange.GetPointRange(frame.Z, frame.T));
		}

		/// <summary>
		/// UpdateRecipe runs first so GateButtonClicked handlers read the current rules and options
		/// through Recipe. The range may be null when the popup left its ranges unset.
		/// </summary>
		private void applyGating(ZTRange range)
		{
			// set the recipe
			UpdateRecipe(recipe);

			// raise the event
			if (GateButtonClicked != null)
				GateButtonClicked(this, new DataEventArgs(range));
		}

		/// <summary>
		/// Removes all rules from display.
		/// </summary>
		protected void RemoveAllRulePanels()
		{
			// An empty list returns early, leaving the axis fields unchanged.
			if (rulePanels == null || rulePanels.Count == 0)
				return;

			// must remove all panels from the rules panel collection as well
			xAxisRulePanel = null;
			yAxisRulePanel = null;
			// The panels are dropped from the list but not disposed; redrawRulePanels then clears
			// them out of the table.
			rulePanels.Clear();
			redrawRulePanels();
			ResumeLayout();
		}

		/// <summary>
		/// Display popup menu from dot net bar
		/// </summary>
		private void executeButton_PopupContainerLoad(object sender, EventArgs e)
		{
            // don't execute popup if there isn't something to apply
            ButtonItem b = sender as ButtonItem;
            // Builds the popup content each time the Gate button's popup opens. It needs a
            // RecognitionFrame with an active field, because that field supplies the range limits.
            if (b == null)
                return;

            RecognitionFrame frame = this.FindForm() as RecognitionFrame;
            if (frame == null)
            {
                return;
            }
            Field fov = frame.ActiveFov;
            if (fov == null)
            {
                return;
            }
            DialogFactory.DialogFactoryPanel dialogPanel = null;
            ZTRangeControl rangeParamsPanel = new ZTRangeControl();
            rangeParamsPanel.Limits = ZTRange.GetRange(fov);

            // Tag holds the ranges saved when the popup last closed. They are intersected with the
            // current field's limits so a range kept from a larger field is clipped. A null Tag
            // gives null ranges, and a Tag of any other type leaves the control's own default
            // ranges.
            if (b.Tag is ZTRange)
            {
                ZTRange range = b.Tag as ZTRange;
                range = range.GetIntersection(rangeParamsPanel.Limits);
                rangeParamsPanel.Ranges = range;
            }
            else if (b.Tag == null)
            {
                rangeParamsPanel.Ranges = null;
            }
            // The Apply callback gates with whatever ranges the user set in the control, then
            // collapses the popup item.
            dialogPanel = DialogFactory.GetControlPanel(
                () => 
                {
                    this.applyGating(rangeParamsPanel.Ranges);
                    // apply the gating immediately.
                    ToolBarAndMenuManager.Instance.CollapseItem(b);
                }, null , rangeParamsPanel, "Apply");

            // The dialog is placed at the popup's client origin and the popup is sized to fit it
            // exactly.
            PopupContainerControl popup = b.PopupContainerControl;
            popup.Controls.Add(dialogPanel);
            dialogPanel.Location = popup.ClientRectangle.Location;
            popup.ClientSize = dialogPanel.Size;
		}

		private void executeButton_PopupContainerUnload(object sender, EventArgs e)
		{
			// On close, the chosen ranges are stored in the button's Tag so the next open restores
			// them. This happens only when the popup's first child is a DialogFactoryPanel
			// wrapping a ZTRangeControl.
			ButtonItem b = (ButtonItem) sender;

			// don't execute popup if there isn't something to apply
			if (b.PopupContainerControl != null && b.PopupContainerControl.Controls.Count > 0 &&
				b.PopupContainerControl.Controls[0] is DialogFactory.DialogFactoryPanel)
			{
                DialogFactory.DialogFactoryPanel dialogPanel = b.PopupContainerControl.Controls[0] as DialogFactory.DialogFactoryPanel;
				ZTRangeControl rangeParamsPanel = dialogPanel.UserControl as ZTRangeControl;
				if (rangeParamsPanel != null)
				{
					b.Tag = rangeParamsPanel.Ranges;
				}
			}
		}

		/// <summary>
		/// Create and add a new gating rule panel
		/// </summary>
		protected GatingRuleParamsPanel startNewRule()
		{
			// A new panel is compound when others already exist; redrawRulePanels later resets
			// IsCompound by position anyway.
			bool isCompoundRule = (rulePanels.Count > 0);
			GatingRuleParamsPanel panel = new GatingRuleParamsPanel(Measurements, isCompoundRule);
			// Each panel is wired so that rule edits reach HandleGatingRuleChanged, focus selects
			// the panel, and its axis checkboxes drive the scatter-plot links.
			panel.RuleChanged += new GateRuleChangedEventHandler(HandleGatingRuleChanged);
			rulePanels.Add(panel);
			panel.GotFocus += new EventHandler(newRulePanel_GotFocus);
            panel.XAxisCheckChanged += new XAxisCheckedChangedEventHandler(xAxisCheckBox_CheckedChanged);
            panel.YAxisCheckChanged += new YAxisCheckedChangedEventHandler(yAxisCheckBox_CheckedChanged);
            // The specific time-frame option is shown only for the two track gate types. The
            // checkbox label depends on the type and is empty for the others.
            panel.HideShowSpecificTimeFrameOption(recipe.GateType == GatingRecipe.GateRuleType.GateOnTracks || recipe.GateType == GatingRecipe.GateRuleType.GateOnTrackPointsByTrack);
            panel.usingTimeFrameCheckBox.Text = recipe.GateType == GatingRecipe.GateRuleType.GateOnTracks ? "Apply gating to specific time frame (distance from track start):   " :
                                               (recipe.GateType == GatingRecipe.GateRuleType.GateOnTrackPointsByTrack ? "Check rule offset by:" : "");


            // Selecting the new panel deselects the previous one and enables Delete.
            setSelectedRulePanel(panel);

			redrawRulePanels();

			gateButton.Enabled = (rulePanels.Count > 0);

			return panel;
		}

        /// <summary>
        /// Create a new gating rule panel and index
        /// </summary>
        /// <param name="index">The rule panel is added after this index</param>
        protected GatingRuleParamsPanel insertNewRule(int index)
        {
            // The index is clamped to the range 0 to Count, where Count means append. For example,
            // with 3 panels an index of 5 becomes 3.
            index = MathUtil.Clamp(index, 0, rulePanels.Count);

            bool isCompoundRule = (index > 0);
            GatingRuleParamsPanel panel = new GatingRuleParamsPanel(Measurements, isCompoundRule);
            panel.RuleChanged += new GateRuleChangedEventHandler(HandleGatingRuleChanged);
            rulePanels.Insert(index, panel);
            panel.GotFocus += new EventHandler(newRulePanel_GotFocus);
            panel.XAxisCheckChanged += new XAxisCheckedChangedEventHandler(xAxisCheckBox_CheckedChanged);
            panel.YAxisCheckChanged += new YAxisCheckedChangedEventHandler(yAxisCheckBox_CheckedChanged);
            panel.HideShowSpecificTimeFrameOption(recipe.GateType == GatingRecipe.GateRuleType.GateOnTracks || recipe.GateType == GatingRecipe.GateRuleType.GateOnTrackPointsByTrack);
            panel.usingTimeFrameCheckBox.Text = recipe.GateType == GatingRecipe.GateRuleType.GateOnTracks ? "Apply gating to specific time frame (distance from track start):   " :
                                               (recipe.GateType == GatingRecipe.GateRuleType.GateOnTrackPointsByTrack ? "Check rule offset by:" : "");
            
            setSelectedRulePanel(panel);
            redrawRulePanels();

            gateButton.Enabled = (rulePanels.Count > 0);

            return panel;
        }

		/// <summary>
		/// Add a new panel from a gating rule bypassing any deserialization methods
		/// </summary>
		protected GatingRuleParamsPanel addRule(GatingRule rule)
		{
			// startNewRule appends a panel, selects it and redraws; the given rule is assigned
			// afterwards, and the time-frame label is written again with the same choice
			// startNewRule made.
			GatingRuleParamsPanel panel = startNewRule();
			panel.Rule = rule;
            panel.usingTimeFrameCheckBox.Text = recipe.GateType == GatingRecipe.GateRuleType.GateOnTracks ? "Apply gating to specific time frame (distance from track start):   " :
                                              (recipe.GateType == GatingRecipe.GateRuleType.GateOnTrackPointsByTrack ? "Check rule offset by:" : "");

			return panel;
		}

		/// <summary>
		/// Redraw all rule panels. This is called after adding or deleting a rule panel
		/// </summary>
		protected void redrawRulePanels()
		{
			// Rows are rebuilt from scratch: one AutoSize row per panel, then a 100 percent filler
			// row so the panels stack at the top.
			this.SuspendLayout();
			// clear and recreate rows
			rulesPanel.RowStyles.Clear();
			rulesPanel.Controls.Clear();
			for (int i = 0; i < rulePanels.Count; i++)
			{
				// add a row style
				GatingRuleParamsPanel panel = rulePanels[i];
				// logical operator hidden by default
				panel.IsCompound = (i > 0);
				// IsCompound is set from position above, so after deleting the first of [A, B], B
				// moves to row 0 and its logical operator is hidden.
				rulesPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				rulesPanel.Controls.Add(panel, 0, i);
			}
			// add margin row
			rulesPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			this.ResumeLayout();
		}

        /// <summary>
        /// Replace old rules with new rules for the gating process
        /// </summary>
        public void ReplaceGatingRecice(GatingRecipe newRecipe)
        {
            // if measurement names in new recipe are not available for old recipe, return.
            bool tag;
            // Every incoming rule's MeasureName must match one of the current measurements
            // exactly, using case-sensitive string equality. The first mismatch shows an error and
            // returns before any panel or the recipe is changed. For example, a rule on "Area" is
            // rejected when the list holds only "area".
            int i;
            foreach (GatingRule rule in newRecipe.GatingRules)
            {
                tag = false;
                for (i = 0; i < Measurements.Length && !tag; i++)
                {
                    if (rule.MeasureName.Equals(Measurements[i]))
                        tag = true;
                }

                if (!tag)
                {
                    MainForm.Error("Measurement (" + rule.MeasureName + ") is not available for gating.");
                    return;
                }
            }



            // remove all rules.
            RemoveAllRulePanels();

            // Set recipe to new one.
            recipe = newRecipe.Clone() as GatingRecipe;

            // The option controls show the new recipe's outputs, because gating and saving copy
            // them back into it; as in Initialize, a measurement not in a list leaves its selection.
            createSubsetCheckbox.Checked = recipe.GenerateSubset;
            createMaskCheckbox.Checked = recipe.GenerateMask;
            deleteAllObjectsCheckBox.Checked = recipe.DeleteAllObjects;
            createCountCheckBox.Checked = recipe.GenerateCount;
            createClassificaitonCheckBox.Checked = recipe.GenerateClassificationMeas;
            locMapCheckBox.Checked = recipe.GenerateLocationMap;
            setGatedTimeCheckBox.Checked = recipe.SetTime;
            xLocComboBox.SelectedItem = recipe.LocationMapXMeas;
            yLocComboBox.SelectedItem = recipe.LocationMapYMeas;
            timeComboBox.SelectedItem = recipe.TimeMeas;
            // Setting these checkboxes fires their CheckedChanged handlers, which write into the
            // newly cloned recipe. SaveCrop again comes before CropSubset so that crop off also
            // clears save-crop.
            SaveCropCheckBox.Checked = recipe.SaveCropTrackDuringApply;
            CropSubsetCheckBox.Checked = recipe.CropTrackDuringApply;
            removeTrackOnRuleFailCheckBox.Checked = recipe.DeleteTrackOnRuleFail;


            // add new rules.
            foreach (GatingRule rule in recipe.GatingRules)
            {
                // The list was emptied above, so the first added panel is non-compound. Updates
                // are not suspended here, so RuleChanged events raised while rules are assigned do
                // reach HandleGatingRuleChanged.
                addRule(rule);
            }

            // Repeats the layout once more after all rules are added, since each addRule already
            // redrew.
            redrawRulePanels();

            ResumeLayout();
        }

		/// <summary>
		/// Set the selected gating rule panel
		/// </summary>
		/// <param name="selectedPanel">panle to be set as selected </param>
		protected void setSelectedRulePanel(GatingRuleParamsPanel selectedPanel)
		{
			// if we are just clicking the same panel again, do nothing
			if (selectedPanel == lastSelectedPanel)
				return;

            // Choosing the already selected panel returns early. A null argument deselects
            // everything and disables Delete.
            SuspendLayout();
            if (lastSelectedPanel != null)
            {
                lastSelectedPanel.Selected = false;            
            }

            if (selectedPanel != null)
            {
                selectedPanel.Selected = true;
            }

			lastSelectedPanel = selectedPanel;

			deleteButton.Enabled = (lastSelectedPanel != null);
            ResumeLayout();
		}

		/// <summary>
		/// Single-click handler for rule panels
		/// </summary>
		private void newRulePanel_MouseClick(object sender, MouseEventArgs e)
		{
			GatingRuleParamsPanel panel = sender as GatingRuleParamsPanel;
			setSelectedRulePanel(panel);
		}

		private void newRulePanel_GotFocus(object sender, EventArgs e)
		{
			// Focus on a rule panel makes it the selected panel, which keeps insert and delete
			// working on the panel the user last touched.
			GatingRuleParamsPanel panel = sender as GatingRuleParamsPanel;
			setSelectedRulePanel(panel);
		}

		private void locMapCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Mirrors the enabling done in Initialize whenever the location map checkbox changes.
			if (locMapCheckBox.Checked)
			{
				this.xLabel.Enabled = true;
				this.yLabel.Enabled = true;
				this.xLocComboBox.Enabled = true;
				this.yLocComboBox.Enabled = true;
			}
			else
			{
				this.xLabel.Enabled = false;
				this.yLabel.Enabled = false;
				this.xLocComboBox.Enabled = false;
				this.yLocComboBox.Enabled = false;
			}
		}

		private void saveButtonX_Click(object sender, EventArgs e)
		{
			// ObjectManager.Contains decides whether this recipe is already registered. If it is,
			// Yes updates the registered instance in place through UpdateRecipe, and No saves a
			// renamed copy. An unregistered recipe is updated and imported itself, so later saves
			// from this panel take the overwrite path.
			if (ObjectManager.Instance.Contains(recipe))
			{
				if (MainForm.AskYesNo("Overwrite existing gating procedure?", "Overwrite Procedure"))
				{
					// set the recipe
					UpdateRecipe(recipe);
					IRecipe[] recipes = MainForm.GetSelectedRecipes();
					if (recipes.Length == 1 && recipes[0] is GatingRecipe)
					{
						IRecipe exisitingRecipe = recipes[0] as GatingRecipe;
						GatingRecipe clonedRecipe = recipe.Clone() as GatingRecipe;
						exisitingRecipe = clonedRecipe;
					}
				}
				else
				{
					// Cloning before UpdateRecipe keeps the registered recipe as it was; only the
					// copy gets the current controls.
					GatingRecipe copyRecipe = recipe.Clone() as GatingRecipe;
					// set the recipe
					UpdateRecipe(copyRecipe);
					// The name counts existing gating recipes plus one: with two already present,
					// the copy becomes "Gating Procedure 3".
					int count = ObjectManager.Instance.GetObjectCount(typeof(GatingRecipe)) + 1;
					copyRecipe.Name = "Gating Procedure " + count;
					ObjectManager.Instance.Import(copyRecipe);
				}
			}
			else
			{
				// set the recipe
				UpdateRecipe(recipe);
				int count = ObjectManager.Instance.GetObjectCount(typeof(GatingRecipe)) + 1;
				recipe.Name = "Gating Procedure " + count;
				ObjectManager.Instance.Import(recipe);
			}
		}

		private void setGatedTimeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Enables the time label and combo to match the checkbox, as Initialize does when
			// loading.
			this.timeLabel.Enabled = this.setGatedTimeCheckBox.Checked;
			this.timeComboBox.Enabled = this.setGatedTimeCheckBox.Checked;
		}

        /// <summary>
        /// Get gating type based on gating filter criteria.
        /// </summary>
        protected GatingComparisonType GetGatingType(GatingFilterCriteria Criteria)
        {
            // Maps a rule's filter criterion to the comparison type used in scatter-plot events;
            // any criterion not listed maps to None.
            GatingComparisonType type = GatingComparisonType.None;
            switch (Criteria)
            {
                case GatingFilterCriteria.IsEqual:
                    type = GatingComparisonType.Equal;
                    break;
                case GatingFilterCriteria.IsNotEqual:
                    type = GatingComparisonType.NotEqual;
                    break;
                case GatingFilterCriteria.IsLessThan:
                    type = GatingComparisonType.LessThan;
                    break;
                case GatingFilterCriteria.IsGreaterThan:
                    type = GatingComparisonType.GreaterThan;
                    break;
                case GatingFilterCriteria.IsBetween:
                    type = GatingComparisonType.Between;
                    break;
                case GatingFilterCriteria.IsNotBetween:
                    type = GatingComparisonType.NotBetween;
                    break;
                default:
                    type = GatingComparisonType.None;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Handle changes caused by changing any gating rule.
        /// </summary>
        protected void HandleGatingRuleChanged(object sender, EventArgs e)
        {
            // no work if no control
            if (sender == null || SuspendRuleUpdate)
                return;

            // UpdateRecipe fills a fresh recipe, so the panel's own recipe is not changed by rule
            // edits.
            GatingRecipe newRecipe = new GatingRecipe();                  
            UpdateRecipe(newRecipe);

            // update chart if we are updating rule params from the chart
            if (sender is GatingRuleParamsPanel)
            {
                GatingRuleParamsPanel rulePanel = sender as GatingRuleParamsPanel;
                if (rulePanel != null)
                {
                    // unlink to the existed scatter plot, and delete linker, then link to a new scatter plot, and create new linker.
                    NotifyXYAxisRuleUpdated();                
                }
            }
        }

        /// <summary>
        /// Notify x/y axis rule has been changed, then other controls can handle the changes.
        /// </summary>
        protected void NotifyXYAxisRuleUpdated()
        {     
            // Nothing is sent when neither axis is linked. A notification also needs a
            // RecognitionFrame host with a linker.
            if (xAxisRulePanel == null && yAxisRulePanel == null)
                return;

            RecognitionFrame lifeTimeAnalyzer = this.FindForm() as RecognitionFrame;
            if (lifeTimeAnalyzer != null && lifeTimeAnalyzer.gatingRuleLinker != null)
            {
                GatingChangedEventArgs gatingChanged = new GatingChangedEventArgs();

                // An axis entry is filled only when its panel and rule exist; an unlinked axis is
                // left unset in the event arguments.
                if (xAxisRulePanel != null)
                {
                    GatingRule rule = xAxisRulePanel.Rule;
                    if (rule != null)
                    {
                        gatingChanged.XAxisRule = new GatingRuleEventArgs();
                        gatingChanged.XAxisRule.LowerLimit = rule.LowerValue;
                        gatingChanged.XAxisRule.UpperLimit = rule.UpperValue;
                        gatingChanged.XAxisRule.MeasureName = rule.MeasureName;
                        gatingChanged.XAxisRule.GatingType = GetGatingType(rule.Criteria);
                        gatingChanged.XAxisRule.changed = true;
                    }
                }

                if (yAxisRulePanel != null)
                {
                    GatingRule rule = yAxisRulePanel.Rule;
                    if (rule != null)
                    {
                        gatingChanged.YAxisRule = new GatingRuleEventArgs();
                        gatingChanged.YAxisRule.LowerLimit = rule.LowerValue;
                        gatingChanged.YAxisRule.UpperLimit = rule.UpperValue;
                        gatingChanged.YAxisRule.MeasureName = rule.MeasureName;
                        gatingChanged.YAxisRule.GatingType = GetGatingType(rule.Criteria);
                        gatingChanged.YAxisRule.changed = true;
                    }
                }

                // The linker receives this control as sender, with both axes' limits, measurement
                // names and comparison types.
                lifeTimeAnalyzer.gatingRuleLinker.NotifyGatingRuleChanged(this, gatingChanged);
            }
        }

        /// <summary>
        /// Handle changes caused by changing of gating range of scatter plot.
        /// </summary>
        public void HandleGatingRangeChanged(object sender, GatingChangedEventArgs e)
        {
            // no work if updates are suspended
            if (SuspendRuleUpdate)
                return;

            // update UI
            if (xAxisRulePanel != null && e.XAxisRule != null)
            {
                // Limits are written only when they differ, so unchanged values are not assigned
                // again. The upper limit is copied only for Between; for example, a GreaterThan
                // update with lower limit 5 sets only LowerLimit.
                if (xAxisRulePanel.LowerLimit != e.XAxisRule.LowerLimit)
                {
                    xAxisRulePanel.LowerLimit = e.XAxisRule.LowerLimit;
                }
                if (e.XAxisRule.GatingType == GatingComparisonType.Between && xAxisRulePanel.UpperLimit != e.XAxisRule.UpperLimit)
                {
                    xAxisRulePanel.UpperLimit = e.XAxisRule.UpperLimit;
                }
            }

            if (yAxisRulePanel != null && e.YAxisRule != null)
            {
                // Same handling as the x axis, applied to the y-axis panel.
                if (yAxisRulePanel.LowerLimit != e.YAxisRule.LowerLimit)
                {
                    yAxisRulePanel.LowerLimit = e.YAxisRule.LowerLimit;
                }

                if (e.YAxisRule.GatingType == GatingComparisonType.Between && yAxisRulePanel.UpperLimit != e.YAxisRule.UpperLimit)
                {
                    yAxisRulePanel.UpperLimit = e.YAxisRule.UpperLimit;
                }
            }
        }

        /// <summary>
        ///  Handle changes caused by X axis selection.
        /// </summary>
        private void xAxisCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // no work if no control
            if (!(sender is GatingRuleParamsPanel) || SuspendRuleUpdate)
                return;

            // Checking a panel's X box unchecks the previous x panel's box before this panel takes
            // the link, so at most one panel is linked to the x axis. Unchecking a panel clears
            // the link only if that panel held it, but the axis rules are re-sent either way.
            GatingRuleParamsPanel rulePanel = sender as GatingRuleParamsPanel;
            if (rulePanel.XAxisCheckBox.Checked == true)
            {
                if (xAxisRulePanel != null && xAxisRulePanel != rulePanel)
                {
                    xAxisRulePanel.XAxisCheckBox.Checked = false;
                }

                xAxisRulePanel = rulePanel;
            }
            else if (xAxisRulePanel == rulePanel)
            {
                xAxisRulePanel = null;
            }

            NotifyXYAxisRuleUpdated();
        }

        /// <summary>
        /// Handle changes caused by Y axis selection.
        /// </summary>
        private void yAxisCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!(sender is GatingRuleParamsPanel) || SuspendRuleUpdate)
                return;

            GatingRuleParamsPanel rulePanel = sender as GatingRuleParamsPanel;
            // Same one-panel rule as the x axis, applied to the Y checkbox.
            if (rulePanel.YAxisCheckBox.Checked == true)
            {
                if (yAxisRulePanel != null && yAxisRulePanel != rulePanel)
                {
                    yAxisRulePanel.YAxisCheckBox.Checked = false;
                }

                yAxisRulePanel = rulePanel;
            }
            else if (yAxisRulePanel == rulePanel)
            {
                yAxisRulePanel = null;
            }

            NotifyXYAxisRuleUpdated();
        }

        private void showScatterPlotButtonX_Click(object sender, EventArgs e)
        {
            // Switches the host frame's corner area to charts and makes its dot plot the active
            // chart.
            RecognitionFrame lifeTimeAnalyzer = this.FindForm() as RecognitionFrame;
            if (lifeTimeAnalyzer != null)
            {
                lifeTimeAnalyzer.VisibleCornerControl = RecognitionFrame.CornerControl.Charts;
                lifeTimeAnalyzer.ActiveChartControl = lifeTimeAnalyzer.DotPlot;
            }
        }

        /// <summary>
        /// Handle drag and drop events for the whole object.
        /// </summary>
        private void DragDropHandler(object sender, DragEventArgs e)
        {
            // Accepts only data in the "SVCell Objects" format as an IModel array and looks at the
            // first model only. Anything other than a gating recipe is ignored.
            IModel[] models = e.Data.GetData("SVCell Objects") as IModel[];
            if (models == null || models.Length == 0)
                return;

            if (models[0] is GatingRecipe)
            {
                RecognitionFrame analyzer = this.FindForm() as RecognitionFrame;

                if (analyzer != null)
                {
                    // The replacement runs for any answer except No; ReplaceGatingRecice still
                    // rejects recipes whose measurements are not available here.
                    DialogResult             result = MessageBox.Show(analyzer, "Do you want to replace the gating procedure?", "Gating Procedure Replacement", MessageBoxButtons.YesNo, MessageBoxIcon.Question);  

                    if (result != DialogResult.No)
                    {
                        ReplaceGatingRecice(models[0] as GatingRecipe);
                    }
                }
            }
        }


        /// <summary>
        /// Handle drag and drop events of tab control
        /// </summary>
        private void DragEnterHandler(object sender, DragEventArgs e)
        {
            // The drop is allowed whenever the format is present, even if the objects are not
            // gating recipes; the drop handler filters by type.
            if (e.Data.GetDataPresent("SVCell Objects") == true)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// The tab control and both inner panels route drag events to the same two handlers.
        /// </summary>
        private void tabControl1_DragDrop(object sender, DragEventArgs e)
        {
            DragDropHandler(sender, e);
        }

        private void tabControl1_DragEnter(object sender, DragEventArgs e)
        {
            DragEnterHandler(sender, e);        
        }

        private void panel1_DragDrop(object sender, DragEventArgs e)
        {
            DragDropHandler(sender, e);
        }

        private void panel1_DragEnter(object sender, DragEventArgs e)
        {
            DragEnterHandler(sender, e);
        }

        private void panel2_DragDrop(object sender, DragEventArgs e)
        {
            DragDropHandler(sender, e);
        }

        private void panel2_DragEnter(object sender, DragEventArgs e)
        {
            DragEnterHandler(sender, e);
        }

        public void UnlinkToScatterPlot()
        {
            // Sends empty event arguments with no axis rules, which the linker receives as a
            // change carrying no rules.
            RecognitionFrame lifeTimeAnalyzer = this.FindForm() as RecognitionFrame;
            if (lifeTimeAnalyzer != null && lifeTimeAnalyzer.gatingRuleLinker != null)
            {
                GatingChangedEventArgs gatingChanged = new GatingChangedEventArgs();
                lifeTimeAnalyzer.gatingRuleLinker.NotifyGatingRuleChanged(this, gatingChanged);
            }
        }

        public void LinkToScatterPlot()
        {
            // Re-sends the current axis rules; nothing is sent when no axis is linked.
            NotifyXYAxisRuleUpdated();  
        }

        private void CropSubsetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The crop options are written into the recipe immediately because UpdateRecipe does
            // not copy them. Unchecking crop also unchecks save-crop, whose own handler then
            // writes false.
            recipe.CropTrackDuringApply = this.CropSubsetCheckBox.Checked;
            this.SaveCropCheckBox.Enabled = this.CropSubsetCheckBox.Checked;
            if (!this.SaveCropCheckBox.Enabled)
            {
                this.SaveCropCheckBox.Checked = false;
            }
        }

        private void SaveCropSubsetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            recipe.SaveCropTrackDuringApply = this.SaveCropCheckBox.Checked;
        }

        private void removeTrackOnRuleFailCheckBox_Click(object sender, EventArgs e)
        {
            // This is wired to Click rather than CheckedChanged, so setting Checked in code (as
            // Initialize and ReplaceGatingRecice do) does not write to the recipe here; only a
            // user click does.
            recipe.DeleteTrackOnRuleFail = this.removeTrackOnRuleFailCheckBox.Checked;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the components container only for an explicit dispose, then lets the base
			// class release its controls.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.rulesPanel = new System.Windows.Forms.TableLayoutPanel();
			this.buttonsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.insertButton = new DevComponents.DotNetBar.ButtonX();
			this.showScatterPlotButtonX = new DevComponents.DotNetBar.ButtonX();
			this.gateButton = new DevComponents.DotNetBar.ButtonX();
			this.applyTRangeButton = new DevComponents.DotNetBar.ButtonItem();
			this.deleteButton = new DevComponents.DotNetBar.ButtonX();
			this.addButton = new DevComponents.DotNetBar.ButtonX();
			this.saveButtonX = new DevComponents.DotNetBar.ButtonX();
			this.panel2 = new System.Windows.Forms.Panel();
			this.SaveCropCheckBox = new System.Windows.Forms.CheckBox();
			this.CropSubsetCheckBox = new System.Windows.Forms.CheckBox();
			this.deleteAllObjectsCheckBox = new System.Windows.Forms.CheckBox();
			this.gateTypeLabel = new System.Windows.Forms.Label();
			this.timeComboBox = new System.Windows.Forms.ComboBox();
			this.timeLabel = new System.Windows.Forms.Label();
			this.setGatedTimeCheckBox = new System.Windows.Forms.CheckBox();
			this.createClassificaitonCheckBox = new System.Windows.Forms.CheckBox();
			this.yLabel = new System.Windows.Forms.Label();
			this.xLabel = new System.Windows.Forms.Label();
			this.yLocComboBox = new System.Windows.Forms.ComboBox();
			this.xLocComboBox = new System.Windows.Forms.ComboBox();
			this.locMapCheckBox = new System.Windows.Forms.CheckBox();
			this.createCountCheckBox = new System.Windows.Forms.CheckBox();
			this.createMaskCheckbox = new System.Windows.Forms.CheckBox();
			this.createSubsetCheckbox = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl1 = new DevComponents.DotNetBar.TabControl();
			this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
			this.tabItem1 = new DevComponents.DotNetBar.TabItem(this.components);
			this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
			this.tabItem2 = new DevComponents.DotNetBar.TabItem(this.components);
			this.applyTRangeButton2 = new DevComponents.DotNetBar.ButtonItem();
			this.removeTrackOnRuleFailCheckBox = new System.Windows.Forms.CheckBox();
			this.buttonsPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabControlPanel1.SuspendLayout();
			this.tabControlPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// rulesPanel
			// 
			this.rulesPanel.AutoSize = true;
			this.rulesPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
			this.rulesPanel.ColumnCount = 1;
			this.rulesPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.rulesPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.rulesPanel.Location = new System.Drawing.Point(0, 0);
			this.rulesPanel.Name = "rulesPanel";
			this.rulesPanel.RowCount = 1;
			this.rulesPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.rulesPanel.Size = new System.Drawing.Size(569, 2);
			this.rulesPanel.TabIndex = 0;
			// 
			// buttonsPanel
			// 
			this.buttonsPanel.ColumnCount = 7;
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 76F));
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 76F));
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 33F));
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 76F));
			this.buttonsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 166F));
			this.buttonsPanel.Controls.Add(this.insertButton, 0, 0);
			this.buttonsPanel.Controls.Add(this.showScatterPlotButtonX, 3, 0);
			this.buttonsPanel.Controls.Add(this.gateButton, 5, 0);
			this.buttonsPanel.Controls.Add(this.deleteButton, 2, 0);
			this.buttonsPanel.Controls.Add(this.addButton, 0, 0);
			this.buttonsPanel.Controls.Add(this.saveButtonX, 6, 0);
			this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonsPanel.Location = new System.Drawing.Point(1, 273);
			this.buttonsPanel.Name = "buttonsPanel";
			this.buttonsPanel.RowCount = 1;
			this.buttonsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.buttonsPanel.Size = new System.Drawing.Size(571, 32);
			this.buttonsPanel.TabIndex = 1;
			// 
			// insertButton
			// 
			this.insertButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.insertButton.Location = new System.Drawing.Point(79, 3);
			this.insertButton.Name = "insertButton";
			this.insertButton.Size = new System.Drawing.Size(67, 23);
			this.insertButton.TabIndex = 8;
			this.insertButton.Text = "Insert Rule";
			this.insertButton.Click += new System.EventHandler(this.insertButton_Click);
			// 
			// showScatterPlotButtonX
			// 
			this.showScatterPlotButtonX.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.showScatterPlotButtonX.Location = new System.Drawing.Point(265, 3);
			this.showScatterPlotButtonX.Name = "showScatterPlotButtonX";
			this.showScatterPlotButtonX.Size = new System.Drawing.Size(92, 23);
			this.showScatterPlotButtonX.TabIndex = 7;
			this.showScatterPlotButtonX.Text = "Show Scatter Plot";
			this.showScatterPlotButtonX.Click += new System.EventHandler(this.showScatterPlotButtonX_Click);
			// 
			// gateButton
			// 
			this.gateButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.gateButton.Location = new System.Drawing.Point(396, 3);
			this.gateButton.Name = "gateButton";
			this.gateButton.Size = new System.Drawing.Size(57, 23);
			this.gateButton.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
			this.applyTRangeButton});
			this.gateButton.TabIndex = 3;
			this.gateButton.Text = "Gate";
			this.gateButton.PopupContainerLoad += new System.EventHandler(this.executeButton_PopupContainerLoad);
			this.gateButton.PopupContainerUnload += new System.EventHandler(this.executeButton_PopupContainerUnload);
			this.gateButton.Click += new System.EventHandler(this.gateButton_Click);
			// 
			// applyTRangeButton
			// 
			this.applyTRangeButton.Name = "applyTRangeButton";
			this.applyTRangeButton.PopupSide = DevComponents.DotNetBar.ePopupSide.Bottom;
			this.applyTRangeButton.PopupType = DevComponents.DotNetBar.ePopupType.Container;
			this.applyTRangeButton.Text = "Apply ZT range";
			// 
			// deleteButton
			// 
			this.deleteButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.deleteButton.Location = new System.Drawing.Point(155, 3);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(68, 23);
			this.deleteButton.TabIndex = 5;
			this.deleteButton.Text = "Delete Rule";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// addButton
			// 
			this.addButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.addButton.Location = new System.Drawing.Point(3, 3);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(67, 23);
			this.addButton.TabIndex = 4;
			this.addButton.Text = "Add Rule";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// saveButtonX
			// 
			this.saveButtonX.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this.saveButtonX.Location = new System.Drawing.Point(472, 3);
			this.saveButtonX.Name = "saveButtonX";
			this.saveButtonX.Size = new System.Drawing.Size(54, 23);
			this.saveButtonX.TabIndex = 6;
			this.saveButtonX.Text = "Save";
			this.saveButtonX.Click += new System.EventHandler(this.saveButtonX_Click);
			// 
			// panel2
			// 
			this.panel2.AutoScroll = true;
			this.panel2.Controls.Add(this.removeTrackOnRuleFailCheckBox);
			this.panel2.Controls.Add(this.SaveCropCheckBox);
			this.panel2.Controls.Add(this.CropSubsetCheckBox);
			this.panel2.Controls.Add(this.deleteAllObjectsCheckBox);
			this.panel2.Controls.Add(this.gateTypeLabel);
			this.panel2.Controls.Add(this.timeComboBox);
			this.panel2.Controls.Add(this.timeLabel);
			this.panel2.Controls.Add(this.setGatedTimeCheckBox);
			this.panel2.Controls.Add(this.createClassificaitonCheckBox);
			this.panel2.Controls.Add(this.yLabel);
			this.panel2.Controls.Add(this.xLabel);
			this.panel2.Controls.Add(this.yLocComboBox);
			this.panel2.Controls.Add(this.xLocComboBox);
			this.panel2.Controls.Add(this.locMapCheckBox);
			this.panel2.Controls.Add(this.createCountCheckBox);
			this.panel2.Controls.Add(this.createMaskCheckbox);
			this.panel2.Controls.Add(this.createSubsetCheckbox);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(1, 1);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(571, 304);
			this.panel2.TabIndex = 6;
			this.panel2.DragDrop += new System.Windows.Forms.DragEventHandler(this.panel2_DragDrop);
			this.panel2.DragEnter += new System.Windows.Forms.DragEventHandler(this.panel2_DragEnter);
			// 
			// SaveCropCheckBox
			// 
			this.SaveCropCheckBox.AutoSize = true;
			this.SaveCropCheckBox.Enabled = false;
			this.SaveCropCheckBox.Location = new System.Drawing.Point(184, 263);
			this.SaveCropCheckBox.Name = "SaveCropCheckBox";
			this.SaveCropCheckBox.Size = new System.Drawing.Size(75, 17);
			this.SaveCropCheckBox.TabIndex = 19;
			this.SaveCropCheckBox.Text = "Save crop";
			this.SaveCropCheckBox.UseVisualStyleBackColor = true;
			this.SaveCropCheckBox.CheckedChanged += new System.EventHandler(this.SaveCropSubsetCheckBox_CheckedChanged);
			// 
			// CropSubsetCheckBox
			// 
			this.CropSubsetCheckBox.AutoSize = true;
			this.CropSubsetCheckBox.Location = new System.Drawing.Point(13, 263);
			this.CropSubsetCheckBox.Name = "CropSubsetCheckBox";
			this.CropSubsetCheckBox.Size = new System.Drawing.Size(150, 17);
			this.CropSubsetCheckBox.TabIndex = 18;
			this.CropSubsetCheckBox.Text = "Crop specific frame subset";
			this.CropSubsetCheckBox.UseVisualStyleBackColor = true;
			this.CropSubsetCheckBox.CheckedChanged += new System.EventHandler(this.CropSubsetCheckBox_CheckedChanged);
			// 
			// deleteAllObjectsCheckBox
			// 
			this.deleteAllObjectsCheckBox.AutoSize = true;
			this.deleteAllObjectsCheckBox.Enabled = false;
			this.deleteAllObjectsCheckBox.Location = new System.Drawing.Point(13, 116);
			this.deleteAllObjectsCheckBox.Name = "deleteAllObjectsCheckBox";
			this.deleteAllObjectsCheckBox.Size = new System.Drawing.Size(107, 17);
			this.deleteAllObjectsCheckBox.TabIndex = 17;
			this.deleteAllObjectsCheckBox.Text = "Delete all objects";
			this.deleteAllObjectsCheckBox.UseVisualStyleBackColor = true;
			// 
			// gateTypeLabel
			// 
			this.gateTypeLabel.AutoSize = true;
			this.gateTypeLabel.Location = new System.Drawing.Point(4, 5);
			this.gateTypeLabel.Name = "gateTypeLabel";
			this.gateTypeLabel.Size = new System.Drawing.Size(59, 13);
			this.gateTypeLabel.TabIndex = 16;
			this.gateTypeLabel.Text = "Gate type: ";
			// 
			// timeComboBox
			// 
			this.timeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.timeComboBox.FormattingEnabled = true;
			this.timeComboBox.Location = new System.Drawing.Point(46, 236);
			this.timeComboBox.Name = "timeComboBox";
			this.timeComboBox.Size = new System.Drawing.Size(308, 21);
			this.timeComboBox.TabIndex = 15;
			// 
			// timeLabel
			// 
			this.timeLabel.AutoSize = true;
			this.timeLabel.Location = new System.Drawing.Point(14, 236);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(33, 13);
			this.timeLabel.TabIndex = 14;
			this.timeLabel.Text = "Time:";
			// 
			// setGatedTimeCheckBox
			// 
			this.setGatedTimeCheckBox.AutoSize = true;
			this.setGatedTimeCheckBox.Location = new System.Drawing.Point(13, 217);
			this.setGatedTimeCheckBox.Name = "setGatedTimeCheckBox";
			this.setGatedTimeCheckBox.Size = new System.Drawing.Size(97, 17);
			this.setGatedTimeCheckBox.TabIndex = 13;
			this.setGatedTimeCheckBox.Text = "Set gated  time";
			this.setGatedTimeCheckBox.UseVisualStyleBackColor = true;
			this.setGatedTimeCheckBox.CheckedChanged += new System.EventHandler(this.setGatedTimeCheckBox_CheckedChanged);
			// 
			// createClassificaitonCheckBox
			// 
			this.createClassificaitonCheckBox.AutoSize = true;
			this.createClassificaitonCheckBox.Location = new System.Drawing.Point(13, 70);
			this.createClassificaitonCheckBox.Name = "createClassificaitonCheckBox";
			this.createClassificaitonCheckBox.Size = new System.Drawing.Size(186, 17);
			this.createClassificaitonCheckBox.TabIndex = 12;
			this.createClassificaitonCheckBox.Text = "Create classificaiton measurement";
			this.createClassificaitonCheckBox.UseVisualStyleBackColor = true;
			// 
			// yLabel
			// 
			this.yLabel.AutoSize = true;
			this.yLabel.Location = new System.Drawing.Point(23, 189);
			this.yLabel.Name = "yLabel";
			this.yLabel.Size = new System.Drawing.Size(17, 13);
			this.yLabel.TabIndex = 11;
			this.yLabel.Text = "Y:";
			// 
			// xLabel
			// 
			this.xLabel.AutoSize = true;
			this.xLabel.Location = new System.Drawing.Point(23, 166);
			this.xLabel.Name = "xLabel";
			this.xLabel.Size = new System.Drawing.Size(17, 13);
			this.xLabel.TabIndex = 10;
			this.xLabel.Text = "X:";
			// 
			// yLocComboBox
			// 
			this.yLocComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yLocComboBox.FormattingEnabled = true;
			this.yLocComboBox.Location = new System.Drawing.Point(46, 189);
			this.yLocComboBox.Name = "yLocComboBox";
			this.yLocComboBox.Size = new System.Drawing.Size(308, 21);
			this.yLocComboBox.TabIndex = 9;
			// 
			// xLocComboBox
			// 
			this.xLocComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xLocComboBox.DropDownWidth = 400;
			this.xLocComboBox.FormattingEnabled = true;
			this.xLocComboBox.Location = new System.Drawing.Point(46, 162);
			this.xLocComboBox.Name = "xLocComboBox";
			this.xLocComboBox.Size = new System.Drawing.Size(308, 21);
			this.xLocComboBox.TabIndex = 8;
			// 
			// locMapCheckBox
			// 
			this.locMapCheckBox.AutoSize = true;
			this.locMapCheckBox.Location = new System.Drawing.Point(13, 140);
			this.locMapCheckBox.Name = "locMapCheckBox";
			this.locMapCheckBox.Size = new System.Drawing.Size(138, 17);
			this.locMapCheckBox.TabIndex = 1;
			this.locMapCheckBox.Text = "Set gated  location map";
			this.locMapCheckBox.UseVisualStyleBackColor = true;
			this.locMapCheckBox.CheckedChanged += new System.EventHandler(this.locMapCheckBox_CheckedChanged);
			// 
			// createCountCheckBox
			// 
			this.createCountCheckBox.AutoSize = true;
			this.createCountCheckBox.Location = new System.Drawing.Point(13, 47);
			this.createCountCheckBox.Name = "createCountCheckBox";
			this.createCountCheckBox.Size = new System.Drawing.Size(153, 17);
			this.createCountCheckBox.TabIndex = 0;
			this.createCountCheckBox.Text = "Create count measurement";
			this.createCountCheckBox.UseVisualStyleBackColor = true;
			// 
			// createMaskCheckbox
			// 
			this.createMaskCheckbox.AutoSize = true;
			this.createMaskCheckbox.Enabled = false;
			this.createMaskCheckbox.Location = new System.Drawing.Point(13, 93);
			this.createMaskCheckbox.Name = "createMaskCheckbox";
			this.createMaskCheckbox.Size = new System.Drawing.Size(85, 17);
			this.createMaskCheckbox.TabIndex = 0;
			this.createMaskCheckbox.Text = "Create mask";
			this.createMaskCheckbox.UseVisualStyleBackColor = true;
			// 
			// createSubsetCheckbox
			// 
			this.createSubsetCheckbox.AutoSize = true;
			this.createSubsetCheckbox.Location = new System.Drawing.Point(13, 24);
			this.createSubsetCheckbox.Name = "createSubsetCheckbox";
			this.createSubsetCheckbox.Size = new System.Drawing.Size(91, 17);
			this.createSubsetCheckbox.TabIndex = 0;
			this.createSubsetCheckbox.Text = "Create subset";
			this.createSubsetCheckbox.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.AllowDrop = true;
			this.panel1.AutoScroll = true;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.rulesPanel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(1, 1);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(571, 272);
			this.panel1.TabIndex = 2;
			this.panel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.panel1_DragDrop);
			this.panel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.panel1_DragEnter);
			// 
			// tabControl1
			// 
			this.tabControl1.AllowDrop = true;
			this.tabControl1.CanReorderTabs = true;
			this.tabControl1.Controls.Add(this.tabControlPanel2);
			this.tabControl1.Controls.Add(this.tabControlPanel1);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.tabControl1.SelectedTabIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(573, 332);
			this.tabControl1.TabIndex = 7;
			this.tabControl1.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
			this.tabControl1.Tabs.Add(this.tabItem1);
			this.tabControl1.Tabs.Add(this.tabItem2);
			this.tabControl1.Text = "tabControl1";
			this.tabControl1.DragDrop += new System.Windows.Forms.DragEventHandler(this.tabControl1_DragDrop);
			this.tabControl1.DragEnter += new System.Windows.Forms.DragEventHandler(this.tabControl1_DragEnter);
			// 
			// tabControlPanel1
			// 
			this.tabControlPanel1.Controls.Add(this.panel1);
			this.tabControlPanel1.Controls.Add(this.buttonsPanel);
			this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlPanel1.Location = new System.Drawing.Point(0, 26);
			this.tabControlPanel1.Name = "tabControlPanel1";
			this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(1);
			this.tabControlPanel1.Size = new System.Drawing.Size(573, 306);
			this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.Color.FromArgb(163, 209, 255);
			this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.Color.FromArgb(234, 244, 255);
			this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
			this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
			| DevComponents.DotNetBar.eBorderSide.Bottom)));
			this.tabControlPanel1.Style.GradientAngle = 90;
			this.tabControlPanel1.TabIndex = 1;
			this.tabControlPanel1.TabItem = this.tabItem1;
			// 
			// tabItem1
			// 
			this.tabItem1.AttachedControl = this.tabControlPanel1;
			this.tabItem1.Name = "tabItem1";
			this.tabItem1.Text = "Rules";
			// 
			// tabControlPanel2
			// 
			this.tabControlPanel2.AutoScroll = true;
			this.tabControlPanel2.Controls.Add(this.panel2);
			this.tabControlPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlPanel2.Location = new System.Drawing.Point(0, 26);
			this.tabControlPanel2.Name = "tabControlPanel2";
			this.tabControlPanel2.Padding = new System.Windows.Forms.Padding(1);
			this.tabControlPanel2.Size = new System.Drawing.Size(573, 306);
			this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.Color.FromArgb(163, 209, 255);
			this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.Color.FromArgb(234, 244, 255);
			this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDark;
			this.tabControlPanel2.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
			| DevComponents.DotNetBar.eBorderSide.Bottom)));
			this.tabControlPanel2.Style.GradientAngle = 90;
			this.tabControlPanel2.TabIndex = 2;
			this.tabControlPanel2.TabItem = this.tabItem2;
			// 
			// tabItem2
			// 
			this.tabItem2.AttachedControl = this.tabControlPanel2;
			this.tabItem2.Name = "tabItem2";
			this.tabItem2.Text = "Settings";
			// 
			// applyTRangeButton2
			// 
			this.applyTRangeButton2.Name = "applyTRangeButton2";
			this.applyTRangeButton2.PopupSide = DevComponents.DotNetBar.ePopupSide.Bottom;
			this.applyTRangeButton2.PopupType = DevComponents.DotNetBar.ePopupType.Container;
			this.applyTRangeButton2.Text = "Apply ZT range";
			// 
			// removeTrackOnRuleFailCheckBox
			// 
			this.removeTrackOnRuleFailCheckBox.AutoSize = true;
			this.removeTrackOnRuleFailCheckBox.Location = new System.Drawing.Point(13, 284);
			this.removeTrackOnRuleFailCheckBox.Name = "removeTrackOnRuleFailCheckBox";
			this.removeTrackOnRuleFailCheckBox.Size = new System.Drawing.Size(162, 17);
			this.removeTrackOnRuleFailCheckBox.TabIndex = 20;
			this.removeTrackOnRuleFailCheckBox.Text = "Remove track on rule failure.";
			this.removeTrackOnRuleFailCheckBox.UseVisualStyleBackColor = true;
			this.removeTrackOnRuleFailCheckBox.Click += new System.EventHandler(this.removeTrackOnRuleFailCheckBox_Click);
			// 
			// GatingRecipeParamsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl1);
			this.Name = "GatingRecipeParamsPanel";
			this.Size = new System.Drawing.Size(573, 332);
			this.buttonsPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabControlPanel1.ResumeLayout(false);
			this.tabControlPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}

	}
}

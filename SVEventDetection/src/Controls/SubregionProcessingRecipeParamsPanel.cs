/*
 * Edits a subregion-processing recipe in a WinForms control: a filter choice (none, object size,
 * measurement or advanced with a gating recipe), the recipes applied to matched and unmatched
 * objects, image resolution and padding. The caller fills the choice lists through ActionList,
 * ObjectMeasuresList and FieldMeasuresList, then assigns Recipe. That setter pushes each recipe
 * field into the controls through the panel's own properties, and SaveParamsToRecipe reads them
 * back through the same properties. Radio-button handlers attached in the constructor enable only
 * the controls that belong to the checked filter and measure kind. The Save button calls
 * SaveParamsToRecipe and then raises SaveButtonClicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.SVEventDetection.Recipes;

namespace ValbeVio.SVEventDetection.Controls {
	/// <summary>
	/// Edits stay in the controls until SaveParamsToRecipe copies them into the recipe object given
	/// through Recipe; that object is written in place, not copied.
	/// </summary>
	public class SubregionProcessingRecipeParamsPanel : System.Windows.Forms.UserControl {
		/// <summary>
		/// Fired when the [Save] button is clicked.
		/// </summary>
		public event EventHandler SaveButtonClicked;

		/// <summary>
		/// Null until Recipe is first set, and SaveParamsToRecipe does nothing while it is null.
		/// </summary>
		protected SubregionProcessingRecipe recipe;

	public IRecipe[] ActionList
	{
		set
		{
			// Layout is suspended while both lists are rebuilt and resumed once at the end.
			SuspendLayout();
			matchedRecipeComboBox.Items.Clear();
			matchedRecipeComboBox.Items.Add("<none>");
			if (value != null && value.Length > 0)
			{
				foreach (IRecipe r in value)
				{
					matchedRecipeComboBox.Items.Add(r);
				}
			}
			matchedRecipeComboBox.SelectedIndex = 0;

			unmatchedRecipeComboBox.Items.Clear();
			unmatchedRecipeComboBox.Items.Add("<none>");
			if (value != null && value.Length > 0)
			{
				foreach (IRecipe r in value)
				{
					unmatchedRecipeComboBox.Items.Add(r);
				}
			}
			unmatchedRecipeComboBox.SelectedIndex = 0;
			ResumeLayout();
		}
	}
#region ===================Measurement Filter Properties==============
	
		/// <summary>
		/// The getter casts the control's decimal Value to int. The allowed range comes from the
		/// designer settings in InitializeComponent.
		/// </summary>
		public int MinSizeCriteria
		{
			get { return (int) minSizeCriteriaUpDown.Value; }
			// NumericUpDown throws ArgumentOutOfRangeException when the value is outside the
			// control's Minimum..Maximum, so a stored value out of range fails here.
			set { minSizeCriteriaUpDown.Value = value; }
		}

		/// <summary>
		/// Same conversion and range behaviour as MinSizeCriteria.
		/// </summary>
		public int MaxSizeCriteria
		{
			get { return (int) maxSizeCriteriaUpDown.Value; }
			set { maxSizeCriteriaUpDown.Value = value; }
		}

	/// <summary>
	/// The list of object measurements to be displayed when the object measurement radio button is selected.
	/// </summary>
	public string[] ObjectMeasuresList
	{
		set
		{
			objectMeasureComboBox.Items.Clear();
			// Null or empty input leaves the list empty with no selection, and SelectedMeasure
			// then reads as an empty string.
			if (! ArrayUtil.IsNullOrEmpty(value))
			{
				objectMeasureComboBox.Items.AddRange(value);
				// Selecting the first entry gives the combo a selection, so SelectedMeasure
				// returns a name rather than an empty string.
				objectMeasureComboBox.SelectedIndex = 0;
			}
		}
	}

	/// <summary>
	/// The list of field measurements to be displayed when the field measurement radio button is selected.
	/// </summary>
	public string[] FieldMeasuresList
	{
		set
		{
			// Clearing also drops any name that the SelectedMeasure setter appended earlier.
			fieldMeasureComboBox.Items.Clear();
			if (! ArrayUtil.IsNullOrEmpty(value))
			{
				fieldMeasureComboBox.Items.AddRange(value);
				fieldMeasureComboBox.SelectedIndex = 0;
			}
		}
	}

	public string SelectedMeasure
	{
		get
		{
			// Returns an empty string when no measure button is checked or the checked list has no
			// selection.
			return objectMeasureButton.Checked ? (objectMeasureComboBox.SelectedItem == null ? string.Empty : objectMeasureComboBox.SelectedItem.ToString())
				: fieldMeasureButton.Checked ? (fieldMeasureComboBox.SelectedItem == null ? string.Empty : fieldMeasureComboBox.SelectedItem.ToString()) 
				: string.Empty;

		}
		// A name found in neither list is added to the list whose button is checked, so a saved
		// measure is kept even when the current lists no longer offer it. Set both measure lists
		// before this, or a known name is appended to the wrong list.
		set
		{
			// Null leaves the current choice unchanged.
			if (value == null) { return; }
			// The object list is searched first, so a name present in both lists is treated as an
			// object measure.
			if (objectMeasureComboBox.Items.Contains(value))
			{
				// Checking the button fires measureRadioButton_CheckedChanged, which enables this
				// combo and disables the other.
				objectMeasureButton.Checked = true;
				objectMeasureComboBox.SelectedItem = value;
			}
			else if (fieldMeasureComboBox.Items.Contains(value))
			{
				fieldMeasureButton.Checked = true;
				fieldMeasureComboBox.SelectedItem = value;
			}
			else if (objectMeasureButton.Checked)
			{
				objectMeasureComboBox.Items.Add(value);
				objectMeasureComboBox.SelectedItem = value;
			}
			else if (fieldMeasureButton.Checked)
			{
				fieldMeasureComboBox.Items.Add(value);
				fieldMeasureComboBox.SelectedItem = value;
			}
		}
	}

	public double MinCriteria
	{
		get
		{
			return decimal.ToDouble(criteriaMinUpDown.Value);
		}
		set
		{
			// Casting a double to decimal throws OverflowException for NaN, infinity or magnitudes
			// beyond decimal's range. The control then rejects values outside its
			// Minimum..Maximum.
			criteriaMinUpDown.Value = (decimal) value;
		}
	}

	/// <summary>
	/// Same conversion and exceptions as MinCriteria.
	/// </summary>
	public double MaxCriteria
	{
		get
		{
			return decimal.ToDouble(criteriaMaxUpDown.Value);
		}
		set
		{
			criteriaMaxUpDown.Value = (decimal) value;
		}
	}

	//=======================Gating Recipe Properties==============

	public RecipeExecutionEventArgs GatingRecipe
	{
		// Each read builds a new RecipeExecutionEventArgs around the selected IRecipe. It returns
		// null when nothing is selected or the selected item is not an IRecipe.
		get
		{
			return (gatingRecipeComboBox.SelectedItem is IRecipe) ? 
				new RecipeExecutionEventArgs(gatingRecipeComboBox.SelectedItem as IRecipe) : null;
		}
		set
		{
			if (value == null)
			{
				if (gatingRecipeComboBox.Items.Count > 0)
				{
					// With no placeholder first, the gating list has no "none" entry, so the
					// selection is cleared to -1. Otherwise index 0 is treated as the placeholder.
					gatingRecipeComboBox.SelectedIndex = (gatingRecipeComboBox.Items[0] is IRecipe) ? -1 : 0;
				}
			}
			else
			{
				// The cast throws InvalidCastException if LookupRecipe returns an object that is
				// not an IRecipe.
				IRecipe r = (IRecipe) value.LookupRecipe();
				if (r == null) { return; }
				// Contains uses equality, so a recipe found by LookupRecipe that is not equal to a
				// listed one is appended as another entry.
				if (! gatingRecipeComboBox.Items.Contains(r))
				{
					gatingRecipeComboBox.Items.Add(r);
				}
				gatingRecipeComboBox.SelectedItem = r;
			}
		}
	}


	#endregion

	#region ===================Matched/Unmatched Recipe Properties==============
	public RecipeExecutionEventArgs MatchedRecipe
	{
		get
		{
			return (matchedRecipeComboBox.SelectedItem is IRecipe) ? 
				new RecipeExecutionEventArgs(matchedRecipeComboBox.SelectedItem as IRecipe) : null;
		}
		set
		{
			if (value == null)
			{
				if (matchedRecipeComboBox.Items.Count > 0)
				{
					matchedRecipeComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				// If the lookup yields nothing, the previous selection is kept rather than
				// cleared.
				IRecipe r = (IRecipe) value.LookupRecipe();
				if (r == null) { return; }
				if (! matchedRecipeComboBox.Items.Contains(r))
				{
					matchedRecipeComboBox.Items.Add(r);
				}
				matchedRecipeComboBox.SelectedItem = r;
			}
		}
	}

	/// <summary>
	/// Mirrors MatchedRecipe for the unmatched-objects list.
	/// </summary>
	public RecipeExecutionEventArgs UnmatchedRecipe
	{
		get
		{
			return (unmatchedRecipeComboBox.SelectedItem is IRecipe) ? 
				new RecipeExecutionEventArgs(unmatchedRecipeComboBox.SelectedItem as IRecipe) : null;
		}
		set
		{
			if (value == null)
			{
				if (unmatchedRecipeComboBox.Items.Count > 0)
				{
					unmatchedRecipeComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				IRecipe r = (IRecipe) value.LookupRecipe();
				if (r == null) { return; }
				if (! unmatchedRecipeComboBox.Items.Contains(r))
				{
					unmatchedRecipeComboBox.Items.Add(r);
				}
				unmatchedRecipeComboBox.SelectedItem = r;
			}
		}
	}

	#endregion

	public bool UseOriginalResolution
	{
		get
		{
			return useOriginalResCheckbox.Checked;
		}
		set
		{
			useOriginalResCheckbox.Checked = value;
		}
	}

	public int PaddingSize
	{
		get
		{
			// The cast to int truncates any fraction, e.g. 12.9 becomes 12.
			return (int) paddingSizeUpDown.Value;
		}
		set
		{
			// The same out-of-range exception as MinSizeCriteria applies here, with a designer
			// maximum of 1000.
			paddingSizeUpDown.Value = value;
		}
	}


	public SubregionProcessingRecipe Recipe
	{
		get
		{
			return recipe;
		}
		set
		{
			// Null is ignored, so the panel keeps showing and saving to the previous recipe.
			if (value == null) { return; }
			// The field is replaced before the controls are filled. If a later setter throws, for
			// example on an out-of-range value, the panel points at the new recipe while showing
			// partly old values, and a save would write that mix.
			recipe = value;
			SuspendLayout();
			#region Filter type
			// A FilterType not listed here leaves whichever filter button was checked before.
			switch (recipe.FilterType)
				{
				   case SubregionProcessingRecipe.FilterType_e.None:
 					// Checking a filter button fires filterRadioButton_CheckedChanged, which
 					// enables the matching parameter panel.
 					noFilterRadioButton.Checked = true;
					break;

				   case SubregionProcessingRecipe.FilterType_e.Size:
 					sizeFilterRadioButton.Checked = true;
					break;
				   
				   case SubregionProcessingRecipe.FilterType_e.Measurement:
 					measFilterRadioButton.Checked = true;
					break;
				   
				   case SubregionProcessingRecipe.FilterType_e.Advanced:
 					advFilterRadioButton.Checked = true;
					break;
				}
			extractObjectsFromMaskCheckBox.Checked = recipe.ExtractObjectsFromMask;
			#endregion
			MinSizeCriteria = recipe.MinSizeCriteria;
			MaxSizeCriteria = recipe.MaxSizeCriteria;
			// This runs after the measure lists are filled by the caller; see the SelectedMeasure
			// setter for names missing from both lists.
			SelectedMeasure = recipe.SelectedMeasure;
			MinCriteria = recipe.MinCriteria;
			MaxCriteria = recipe.MaxCriteria;
			// These go through the panel's setters, so a recipe not already listed is appended,
			// and a failed lookup keeps the current selection.
			GatingRecipe = recipe.GatingRecipe;
			MatchedRecipe = recipe.MatchedRecipe;
			UnmatchedRecipe = recipe.UnmatchedRecipe;
			UseOriginalResolution = recipe.UseOriginalResolution;
			PaddingSize = recipe.PaddingSize;
			ResumeLayout();
		}
	}

#region Initialization

	public SubregionProcessingRecipeParamsPanel()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
		// Handlers are attached before Checked is set so they run for the initial state and set
		// which combo box is enabled.
		objectMeasureButton.CheckedChanged += new EventHandler(measureRadioButton_CheckedChanged);
		fieldMeasureButton.CheckedChanged  += new EventHandler(measureRadioButton_CheckedChanged);
		// The object kind is the default, so the SelectedMeasure setter appends unknown names to
		// the object list until Field is chosen.
		objectMeasureButton.Checked = true;
		
		noFilterRadioButton.CheckedChanged += new EventHandler(filterRadioButton_CheckedChanged);
		sizeFilterRadioButton.CheckedChanged += new EventHandler(filterRadioButton_CheckedChanged);
		measFilterRadioButton.CheckedChanged += new EventHandler(filterRadioButton_CheckedChanged);
		advFilterRadioButton.CheckedChanged += new EventHandler(filterRadioButton_CheckedChanged);
		// Setting this after attaching the handler enables only the controls for "no filter" at
		// start-up.
		noFilterRadioButton.Checked = true;

	}

	public void SaveParamsToRecipe()
	{
		if (recipe == null) { return; }
		// Falls through to Advanced when none of the first three buttons is checked.
		recipe.FilterType = noFilterRadioButton.Checked ? SubregionProcessingRecipe.FilterType_e.None
							: sizeFilterRadioButton.Checked ? SubregionProcessingRecipe.FilterType_e.Size
							: measFilterRadioButton.Checked ? SubregionProcessingRecipe.FilterType_e.Measurement
							: SubregionProcessingRecipe.FilterType_e.Advanced;
		recipe.ExtractObjectsFromMask = extractObjectsFromMaskCheckBox.Checked;
		recipe.MinSizeCriteria = MinSizeCriteria;
		recipe.MaxSizeCriteria = MaxSizeCriteria;
		recipe.SelectedMeasure = SelectedMeasure;
		recipe.MinCriteria = MinCriteria;
		recipe.MaxCriteria = MaxCriteria;
		recipe.GatingRecipe = GatingRecipe;
		recipe.MatchedRecipe = MatchedRecipe;
		recipe.UnmatchedRecipe = UnmatchedRecipe;
		recipe.UseOriginalResolution = UseOriginalResolution;
		recipe.PaddingSize = PaddingSize;
	}

	/// <summary>
	/// Shared by both measure buttons; the sender identifies which one changed.
	/// </summary>
	private void measureRadioButton_CheckedChanged(object sender, EventArgs e)
	{
		RadioButton checkButton = sender as RadioButton;
		// CheckedChanged fires on the button being cleared as well as on the one being checked;
		// only the newly checked button does the work, once per switch.
		if (checkButton == null || ! checkButton.Checked) { return; }
		SuspendLayout();
		if (checkButton == objectMeasureButton)
		{
			objectMeasureComboBox.Enabled = true;
			fieldMeasureComboBox.Enabled = false;
		}
		else if (checkButton == fieldMeasureButton)
		{
			fieldMeasureComboBox.Enabled = true;
			objectMeasureComboBox.Enabled = false;
		}
		ResumeLayout();
	}

	private void filterRadioButton_CheckedChanged(object sender, EventArgs e)
	{
		RadioButton checkButton = sender as RadioButton;
		// As above, only the newly checked button acts. Exactly one parameter panel is enabled for
		// the chosen filter.
		if (checkButton == null || ! checkButton.Checked) { return; }
		SuspendLayout();
		if (checkButton == noFilterRadioButton)
		{
			// The designer sets this checkbox Visible = false, so enabling it here does not show
			// it.
			extractObjectsFromMaskCheckBox.Enabled = true;
			sizeParamsPanel.Enabled = false;
			simpleParamsPanel.Enabled = false;
			advParamsPanel.Enabled = false;
		}
		else if (checkButton == sizeFilterRadioButton)
		{
			extractObjectsFromMaskCheckBox.Enabled = false;
			sizeParamsPanel.Enabled = true;
			simpleParamsPanel.Enabled = false;
			advParamsPanel.Enabled = false;
		}
		else if (checkButton == measFilterRadioButton)
		{
			extractObjectsFromMaskCheckBox.Enabled = false;
			sizeParamsPanel.Enabled = false;
			simpleParamsPanel.Enabled = true;
			advParamsPanel.Enabled = false;
		}
		else if (checkButton == advFilterRadioButton)
		{
			extractObjectsFromMaskCheckBox.Enabled = false;
			sizeParamsPanel.Enabled = false;
			simpleParamsPanel.Enabled = false;
			advParamsPanel.Enabled = true;
		}
		ResumeLayout();
	}

		private void saveButton_Click(object sender, EventArgs e) {
			// The recipe is saved before listeners are told, so handlers see the updated values.
			// The event is raised with null EventArgs.
			SaveParamsToRecipe();
			if (SaveButtonClicked != null) { SaveButtonClicked(this, null); }
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on the disposing path, and the base disposal
			// runs in both cases.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private IContainer components;
		/// <summary>
		/// Public, so code outside the panel can fill or read this list directly.
		/// </summary>
		public ComboBox objectMeasureComboBox;
		private NumericUpDown criteriaMinUpDown;
		private NumericUpDown criteriaMaxUpDown;
		private Label label3;
		private Label label4;
		private GroupBox groupBox1;
		private Button newGateRecipeButton;
		/// <summary>
		/// Public like the other lists; ActionList does not fill the gating list.
		/// </summary>
		public ComboBox gatingRecipeComboBox;
		private Label label5;
		private RadioButton advFilterRadioButton;
		private RadioButton measFilterRadioButton;
		private RadioButton noFilterRadioButton;
		private GroupBox groupBox3;
		public ComboBox unmatchedRecipeComboBox;
		public ComboBox matchedRecipeComboBox;
		private Label label7;
		private Label label6;
		private Button editGateRecipeButton;
		private CheckBox useOriginalResCheckbox;
		private SplitContainer splitContainer1;
		private NumericUpDown paddingSizeUpDown;
		private Label label2;
		private Panel advParamsPanel;
		private Panel simpleParamsPanel;
		private RadioButton fieldMeasureButton;
		private RadioButton objectMeasureButton;
		public ComboBox fieldMeasureComboBox;
		private Button saveButton;
		private CheckBox extractObjectsFromMaskCheckBox;
		private RadioButton sizeFilterRadioButton;
		private Label label10;
		private NumericUpDown maxSizeCriteriaUpDown;
		private Label label9;
		private NumericUpDown minSizeCriteriaUpDown;
		private Panel sizeParamsPanel;

		/// <summary>
		/// Builds the layout. The left split panel holds the Filter group, and the right one holds
		/// the "Recipe to apply" group and Save. Save's Click is the only handler wired here; the
		/// radio handlers are attached in the constructor after this runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.objectMeasureComboBox = new System.Windows.Forms.ComboBox();
			this.criteriaMinUpDown = new System.Windows.Forms.NumericUpDown();
			this.criteriaMaxUpDown = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.sizeParamsPanel = new System.Windows.Forms.Panel();
			this.label9 = new System.Windows.Forms.Label();
			this.minSizeCriteriaUpDown = new System.Windows.Forms.NumericUpDown();
			this.maxSizeCriteriaUpDown = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.sizeFilterRadioButton = new System.Windows.Forms.RadioButton();
			this.advParamsPanel = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.gatingRecipeComboBox = new System.Windows.Forms.ComboBox();
			this.newGateRecipeButton = new System.Windows.Forms.Button();
			this.editGateRecipeButton = new System.Windows.Forms.Button();
			this.simpleParamsPanel = new System.Windows.Forms.Panel();
			this.fieldMeasureButton = new System.Windows.Forms.RadioButton();
			this.objectMeasureButton = new System.Windows.Forms.RadioButton();
			this.fieldMeasureComboBox = new System.Windows.Forms.ComboBox();
			this.extractObjectsFromMaskCheckBox = new System.Windows.Forms.CheckBox();
			this.advFilterRadioButton = new System.Windows.Forms.RadioButton();
			this.measFilterRadioButton = new System.Windows.Forms.RadioButton();
			this.noFilterRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.paddingSizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.useOriginalResCheckbox = new System.Windows.Forms.CheckBox();
			this.unmatchedRecipeComboBox = new System.Windows.Forms.ComboBox();
			this.matchedRecipeComboBox = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.saveButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.criteriaMinUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.criteriaMaxUpDown)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.sizeParamsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.minSizeCriteriaUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.maxSizeCriteriaUpDown)).BeginInit();
			this.advParamsPanel.SuspendLayout();
			this.simpleParamsPanel.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.paddingSizeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// objectMeasureComboBox
			// 
			this.objectMeasureComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.objectMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.objectMeasureComboBox.FormattingEnabled = true;
			this.objectMeasureComboBox.Location = new System.Drawing.Point(66, 4);
			this.objectMeasureComboBox.Name = "objectMeasureComboBox";
			this.objectMeasureComboBox.Size = new System.Drawing.Size(203, 21);
			this.objectMeasureComboBox.TabIndex = 12;
			// 
			// criteriaMinUpDown
			// 
			this.criteriaMinUpDown.DecimalPlaces = 4;
			this.criteriaMinUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.criteriaMinUpDown.Location = new System.Drawing.Point(27, 61);
			this.criteriaMinUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.criteriaMinUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.criteriaMinUpDown.Name = "criteriaMinUpDown";
			this.criteriaMinUpDown.Size = new System.Drawing.Size(73, 20);
			this.criteriaMinUpDown.TabIndex = 16;
			this.criteriaMinUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// criteriaMaxUpDown
			// 
			this.criteriaMaxUpDown.DecimalPlaces = 4;
			this.criteriaMaxUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.criteriaMaxUpDown.Location = new System.Drawing.Point(152, 61);
			this.criteriaMaxUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.criteriaMaxUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.criteriaMaxUpDown.Name = "criteriaMaxUpDown";
			this.criteriaMaxUpDown.Size = new System.Drawing.Size(73, 20);
			this.criteriaMaxUpDown.TabIndex = 17;
			this.criteriaMaxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 63);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "Min";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(124, 63);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(27, 13);
			this.label4.TabIndex = 15;
			this.label4.Text = "Max";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.sizeParamsPanel);
			this.groupBox1.Controls.Add(this.sizeFilterRadioButton);
			this.groupBox1.Controls.Add(this.advParamsPanel);
			this.groupBox1.Controls.Add(this.simpleParamsPanel);
			this.groupBox1.Controls.Add(this.extractObjectsFromMaskCheckBox);
			this.groupBox1.Controls.Add(this.advFilterRadioButton);
			this.groupBox1.Controls.Add(this.measFilterRadioButton);
			this.groupBox1.Controls.Add(this.noFilterRadioButton);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(5, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 333);
			this.groupBox1.TabIndex = 21;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Filter";
			// 
			// sizeParamsPanel
			// 
			this.sizeParamsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sizeParamsPanel.Controls.Add(this.label9);
			this.sizeParamsPanel.Controls.Add(this.minSizeCriteriaUpDown);
			this.sizeParamsPanel.Controls.Add(this.maxSizeCriteriaUpDown);
			this.sizeParamsPanel.Controls.Add(this.label10);
			this.sizeParamsPanel.Location = new System.Drawing.Point(22, 62);
			this.sizeParamsPanel.Name = "sizeParamsPanel";
			this.sizeParamsPanel.Size = new System.Drawing.Size(271, 33);
			this.sizeParamsPanel.TabIndex = 24;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(3, 5);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(24, 13);
			this.label9.TabIndex = 13;
			this.label9.Text = "Min";
			this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// minSizeCriteriaUpDown
			// 
			this.minSizeCriteriaUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.minSizeCriteriaUpDown.Location = new System.Drawing.Point(27, 3);
			this.minSizeCriteriaUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.minSizeCriteriaUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.minSizeCriteriaUpDown.Name = "minSizeCriteriaUpDown";
			this.minSizeCriteriaUpDown.Size = new System.Drawing.Size(73, 20);
			this.minSizeCriteriaUpDown.TabIndex = 16;
			this.minSizeCriteriaUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// maxSizeCriteriaUpDown
			// 
			this.maxSizeCriteriaUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.maxSizeCriteriaUpDown.Location = new System.Drawing.Point(152, 3);
			this.maxSizeCriteriaUpDown.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.maxSizeCriteriaUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.maxSizeCriteriaUpDown.Name = "maxSizeCriteriaUpDown";
			this.maxSizeCriteriaUpDown.Size = new System.Drawing.Size(73, 20);
			this.maxSizeCriteriaUpDown.TabIndex = 17;
			this.maxSizeCriteriaUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(124, 5);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(27, 13);
			this.label10.TabIndex = 15;
			this.label10.Text = "Max";
			this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// sizeFilterRadioButton
			// 
			this.sizeFilterRadioButton.AutoSize = true;
			this.sizeFilterRadioButton.Location = new System.Drawing.Point(9, 46);
			this.sizeFilterRadioButton.Name = "sizeFilterRadioButton";
			this.sizeFilterRadioButton.Size = new System.Drawing.Size(90, 17);
			this.sizeFilterRadioButton.TabIndex = 21;
			this.sizeFilterRadioButton.TabStop = true;
			this.sizeFilterRadioButton.Text = "By object size";
			this.sizeFilterRadioButton.UseVisualStyleBackColor = true;
			// 
			// advParamsPanel
			// 
			this.advParamsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.advParamsPanel.Controls.Add(this.label5);
			this.advParamsPanel.Controls.Add(this.gatingRecipeComboBox);
			this.advParamsPanel.Controls.Add(this.newGateRecipeButton);
			this.advParamsPanel.Controls.Add(this.editGateRecipeButton);
			this.advParamsPanel.Location = new System.Drawing.Point(22, 240);
			this.advParamsPanel.Name = "advParamsPanel";
			this.advParamsPanel.Size = new System.Drawing.Size(272, 87);
			this.advParamsPanel.TabIndex = 20;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(4, 2);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(75, 13);
			this.label5.TabIndex = 16;
			this.label5.Text = "Gating Recipe";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// gatingRecipeComboBox
			// 
			this.gatingRecipeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gatingRecipeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gatingRecipeComboBox.FormattingEnabled = true;
			this.gatingRecipeComboBox.Location = new System.Drawing.Point(6, 21);
			this.gatingRecipeComboBox.Name = "gatingRecipeComboBox";
			this.gatingRecipeComboBox.Size = new System.Drawing.Size(258, 21);
			this.gatingRecipeComboBox.TabIndex = 15;
			// 
			// newGateRecipeButton
			// 
			this.newGateRecipeButton.Location = new System.Drawing.Point(5, 51);
			this.newGateRecipeButton.Name = "newGateRecipeButton";
			this.newGateRecipeButton.Size = new System.Drawing.Size(43, 23);
			this.newGateRecipeButton.TabIndex = 17;
			this.newGateRecipeButton.Text = "New";
			this.newGateRecipeButton.UseVisualStyleBackColor = true;
			// 
			// editGateRecipeButton
			// 
			this.editGateRecipeButton.Location = new System.Drawing.Point(58, 51);
			this.editGateRecipeButton.Name = "editGateRecipeButton";
			this.editGateRecipeButton.Size = new System.Drawing.Size(43, 23);
			this.editGateRecipeButton.TabIndex = 17;
			this.editGateRecipeButton.Text = "Edit";
			this.editGateRecipeButton.UseVisualStyleBackColor = true;
			// 
			// simpleParamsPanel
			// 
			this.simpleParamsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.simpleParamsPanel.Controls.Add(this.fieldMeasureButton);
			this.simpleParamsPanel.Controls.Add(this.objectMeasureButton);
			this.simpleParamsPanel.Controls.Add(this.fieldMeasureComboBox);
			this.simpleParamsPanel.Controls.Add(this.objectMeasureComboBox);
			this.simpleParamsPanel.Controls.Add(this.label4);
			this.simpleParamsPanel.Controls.Add(this.criteriaMaxUpDown);
			this.simpleParamsPanel.Controls.Add(this.label3);
			this.simpleParamsPanel.Controls.Add(this.criteriaMinUpDown);
			this.simpleParamsPanel.Location = new System.Drawing.Point(22, 119);
			this.simpleParamsPanel.Name = "simpleParamsPanel";
			this.simpleParamsPanel.Size = new System.Drawing.Size(272, 95);
			this.simpleParamsPanel.TabIndex = 19;
			// 
			// fieldMeasureButton
			// 
			this.fieldMeasureButton.AutoSize = true;
			this.fieldMeasureButton.Location = new System.Drawing.Point(7, 30);
			this.fieldMeasureButton.Name = "fieldMeasureButton";
			this.fieldMeasureButton.Size = new System.Drawing.Size(47, 17);
			this.fieldMeasureButton.TabIndex = 21;
			this.fieldMeasureButton.TabStop = true;
			this.fieldMeasureButton.Text = "Field";
			this.fieldMeasureButton.UseVisualStyleBackColor = true;
			// 
			// objectMeasureButton
			// 
			this.objectMeasureButton.AutoSize = true;
			this.objectMeasureButton.Location = new System.Drawing.Point(7, 5);
			this.objectMeasureButton.Name = "objectMeasureButton";
			this.objectMeasureButton.Size = new System.Drawing.Size(56, 17);
			this.objectMeasureButton.TabIndex = 21;
			this.objectMeasureButton.TabStop = true;
			this.objectMeasureButton.Text = "Object";
			this.objectMeasureButton.UseVisualStyleBackColor = true;
			// 
			// fieldMeasureComboBox
			// 
			this.fieldMeasureComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.fieldMeasureComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fieldMeasureComboBox.FormattingEnabled = true;
			this.fieldMeasureComboBox.Location = new System.Drawing.Point(66, 31);
			this.fieldMeasureComboBox.Name = "fieldMeasureComboBox";
			this.fieldMeasureComboBox.Size = new System.Drawing.Size(203, 21);
			this.fieldMeasureComboBox.TabIndex = 12;
			// 
			// extractObjectsFromMaskCheckBox
			// 
			this.extractObjectsFromMaskCheckBox.AutoSize = true;
			this.extractObjectsFromMaskCheckBox.Location = new System.Drawing.Point(87, 19);
			this.extractObjectsFromMaskCheckBox.Name = "extractObjectsFromMaskCheckBox";
			this.extractObjectsFromMaskCheckBox.Size = new System.Drawing.Size(147, 17);
			this.extractObjectsFromMaskCheckBox.TabIndex = 23;
			this.extractObjectsFromMaskCheckBox.Text = "Extract objects from mask";
			this.extractObjectsFromMaskCheckBox.UseVisualStyleBackColor = true;
			this.extractObjectsFromMaskCheckBox.Visible = false;
			// 
			// advFilterRadioButton
			// 
			this.advFilterRadioButton.AutoSize = true;
			this.advFilterRadioButton.Location = new System.Drawing.Point(10, 217);
			this.advFilterRadioButton.Name = "advFilterRadioButton";
			this.advFilterRadioButton.Size = new System.Drawing.Size(74, 17);
			this.advFilterRadioButton.TabIndex = 18;
			this.advFilterRadioButton.TabStop = true;
			this.advFilterRadioButton.Text = "Advanced";
			this.advFilterRadioButton.UseVisualStyleBackColor = true;
			// 
			// measFilterRadioButton
			// 
			this.measFilterRadioButton.AutoSize = true;
			this.measFilterRadioButton.Location = new System.Drawing.Point(9, 101);
			this.measFilterRadioButton.Name = "measFilterRadioButton";
			this.measFilterRadioButton.Size = new System.Drawing.Size(89, 17);
			this.measFilterRadioButton.TabIndex = 18;
			this.measFilterRadioButton.TabStop = true;
			this.measFilterRadioButton.Text = "Measurement";
			this.measFilterRadioButton.UseVisualStyleBackColor = true;
			// 
			// noFilterRadioButton
			// 
			this.noFilterRadioButton.AutoSize = true;
			this.noFilterRadioButton.Location = new System.Drawing.Point(9, 19);
			this.noFilterRadioButton.Name = "noFilterRadioButton";
			this.noFilterRadioButton.Size = new System.Drawing.Size(51, 17);
			this.noFilterRadioButton.TabIndex = 18;
			this.noFilterRadioButton.TabStop = true;
			this.noFilterRadioButton.Text = "None";
			this.noFilterRadioButton.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.AutoSize = true;
			this.groupBox3.Controls.Add(this.paddingSizeUpDown);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.useOriginalResCheckbox);
			this.groupBox3.Controls.Add(this.unmatchedRecipeComboBox);
			this.groupBox3.Controls.Add(this.matchedRecipeComboBox);
			this.groupBox3.Controls.Add(this.label7);
			this.groupBox3.Controls.Add(this.label6);
			this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBox3.Location = new System.Drawing.Point(5, 5);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(394, 147);
			this.groupBox3.TabIndex = 22;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Recipe to apply";
			// 
			// paddingSizeUpDown
			// 
			this.paddingSizeUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.paddingSizeUpDown.Location = new System.Drawing.Point(132, 108);
			this.paddingSizeUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.paddingSizeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.paddingSizeUpDown.Name = "paddingSizeUpDown";
			this.paddingSizeUpDown.Size = new System.Drawing.Size(60, 20);
			this.paddingSizeUpDown.TabIndex = 25;
			this.paddingSizeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 110);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 13);
			this.label2.TabIndex = 24;
			this.label2.Text = "Subregion padding size:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// useOriginalResCheckbox
			// 
			this.useOriginalResCheckbox.AutoSize = true;
			this.useOriginalResCheckbox.Location = new System.Drawing.Point(15, 78);
			this.useOriginalResCheckbox.Name = "useOriginalResCheckbox";
			this.useOriginalResCheckbox.Size = new System.Drawing.Size(160, 17);
			this.useOriginalResCheckbox.TabIndex = 23;
			this.useOriginalResCheckbox.Text = "Use original image resolution";
			this.useOriginalResCheckbox.UseVisualStyleBackColor = true;
			// 
			// unmatchedRecipeComboBox
			// 
			this.unmatchedRecipeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.unmatchedRecipeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.unmatchedRecipeComboBox.FormattingEnabled = true;
			this.unmatchedRecipeComboBox.Location = new System.Drawing.Point(114, 45);
			this.unmatchedRecipeComboBox.Name = "unmatchedRecipeComboBox";
			this.unmatchedRecipeComboBox.Size = new System.Drawing.Size(274, 21);
			this.unmatchedRecipeComboBox.TabIndex = 14;
			// 
			// matchedRecipeComboBox
			// 
			this.matchedRecipeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.matchedRecipeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.matchedRecipeComboBox.FormattingEnabled = true;
			this.matchedRecipeComboBox.Location = new System.Drawing.Point(114, 17);
			this.matchedRecipeComboBox.Name = "matchedRecipeComboBox";
			this.matchedRecipeComboBox.Size = new System.Drawing.Size(274, 21);
			this.matchedRecipeComboBox.TabIndex = 14;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 48);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(99, 13);
			this.label7.TabIndex = 15;
			this.label7.Text = "Unmatched objects";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(13, 20);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(86, 13);
			this.label6.TabIndex = 15;
			this.label6.Text = "Matched objects";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
			this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.saveButton);
			this.splitContainer1.Panel2.Controls.Add(this.groupBox3);
			this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(5);
			this.splitContainer1.Size = new System.Drawing.Size(714, 343);
			this.splitContainer1.SplitterDistance = 306;
			this.splitContainer1.TabIndex = 23;
			// 
			// saveButton
			// 
			this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.saveButton.AutoSize = true;
			this.saveButton.Location = new System.Drawing.Point(318, 309);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 23;
			this.saveButton.Text = "Save";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// SubregionProcessingRecipeParamsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "SubregionProcessingRecipeParamsPanel";
			this.Size = new System.Drawing.Size(714, 343);
			((System.ComponentModel.ISupportInitialize)(this.criteriaMinUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.criteriaMaxUpDown)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.sizeParamsPanel.ResumeLayout(false);
			this.sizeParamsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.minSizeCriteriaUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.maxSizeCriteriaUpDown)).EndInit();
			this.advParamsPanel.ResumeLayout(false);
			this.advParamsPanel.PerformLayout();
			this.simpleParamsPanel.ResumeLayout(false);
			this.simpleParamsPanel.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.paddingSizeUpDown)).EndInit();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
#endregion
	}
}

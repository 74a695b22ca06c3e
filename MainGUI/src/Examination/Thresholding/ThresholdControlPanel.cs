/*
 * A WinForms user control that edits the threshold settings of one IThreshold target. It pairs a
 * two-thumb range bar for the lower and upper bounds with mode, offset, units, kernel, seed and
 * bimodal-protection options. Edits flow out through OnLowerChanged, OnUpperChanged and
 * OnConfigChanged, which raise the public events and then write to the target. UpdateFromTarget
 * flows the other way and reloads every control from the target's parameters. suspendNotify stops
 * outgoing writes while the panel loads or rebuilds itself, updatingTarget stops the target's
 * change echo from reloading the panel during its own writes, and originalParams keeps the
 * thresholds in caller units.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;

using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.GalleryElements;

using ValbeVio.MainGUI.Views.Gallery;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Metro;
using DevComponents.DotNetBar.Metro.ColorTables;
using System.Security.Policy;

namespace ValbeVio.MainGUI.Examination.Thresholding
{
#region Documentation Spec

    [SpecAttribute(497)]
    [SpecAttribute(498)]
    [SpecAttribute(501)]
    [SpecAttribute(495)]
    [SpecAttribute(496)]
    [SpecAttribute(543)]
    [SpecAttribute(494)]
    [SpecAttribute(499)]
    [SpecAttribute(500)]
#endregion
    public class ThresholdControlPanel : UserControl
	{
        /// <summary>
        /// Designer container. Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The two thumbs hold the thresholds in bar units, which are percent under a max-based
        /// scale. The designer sets EnforceLimits, and each thumb's value-changed event leads to
        /// OnLowerChanged or OnUpperChanged.
        /// </summary>
        private ComboRangeBar rangeBar;
        private PanelEx panelEx1;
        /// <summary>
        /// Show/Hide toggle behind the On property. Its CheckedStateChanged event writes
        /// ThresholdOn to the target.
        /// </summary>
        private ToggleButtonEx onButton;
        private TableLayoutPanel tableLayoutPanel3;
        private Label lblUnits;
        private Label label1;
        private ComboBox comboBox1;
        private TableLayoutPanel tableLayoutPanel7;
        private ExpandablePanel optionsPanel;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private CheckBox invertedBox;
        /// <summary>
        /// The box is labelled "Include 0-pixels", so its Checked state is the inverse of
        /// ExcludeZero.
        /// </summary>
        private CheckBox excludeZeroCheckBox;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel6;
        private Label maxThresholdLabel;
        /// <summary>
        /// Its selected index is the ProtectLower flag: index 0 means protect lower.
        /// </summary>
        private ComboBox protectComboBox;
        private Label minThresholdLabel;
        /// <summary>
        /// Whole-number bimodal limits. They are shown only for offset types outside Projection.
        /// </summary>
        private NumericUpDown minThresholdUpdown;
        private NumericUpDown maxThresholdUpdown;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label kernelLabel;
        private Panel panel2;
        /// <summary>
        /// kernelUpDown and homotopicKernelUpDown share panel2. modeBox_SelectedIndexChanged shows
        /// at most one of them for a given mode.
        /// </summary>
        private NumericUpDown kernelUpDown;
        private NumericUpDown homotopicKernelUpDown;
        private Label minimumLabel;
        private NumericUpDown minimumUpDown;
        private TableLayoutPanel unitsLayoutPanel;
        private Label unitsLabel;
        /// <summary>
        /// After the constructor it holds only Levels and Histogram Percentile. Its selected index
        /// is cast straight to ThresholdScale.
        /// </summary>
        private ComboBox unitsBox;
        private TableLayoutPanel offsetLayoutPanel;
        private Label offsetLabel;
        /// <summary>
        /// Holds None and the three bi-modal entries. Its index is cast straight to ThresholdType,
        /// so the entry order must follow that enum.
        /// </summary>
        private ComboBox offsetBox;
        private TableLayoutPanel typeLayoutPanel;
        private Label typeLabel;
        /// <summary>
        /// Its selected index is cast straight to ThresholdMode.
        /// </summary>
        private ComboBox modeBox;
        #region Events
        /// <summary>
        /// Each of the four events is raised only while notifications are not suspended. Where the
        /// matching method writes to the target, the event is raised before that write.
        /// </summary>
        [Category("Action")]
        public event EventHandler LowerChanged;
        [Category("Action")]
        public event EventHandler UpperChanged;
        [Category("Action")]
        public event EventHandler ConfigChanged;
        [Category("Action")]
        public event EventHandler ActiveChanged;

        /// <summary>
        /// Stores the new lower value in originalParams, raises LowerChanged, and then writes the
        /// value straight to the target. updatingTarget stays set during the write, so the target's
        /// ThresholdParamsChanged echo does not reload the panel over the value being typed.
        /// </summary>
        protected void OnLowerChanged()
        {
            // Programmatic thumb moves during a load or a bar rebuild stop here, so they are
            // neither reported nor written back.
            if (this.suspendNotify)
                return;
            // Read through the property, so a max-based scale would turn a bar value of 40 into
            // 0.4 here.
            double thresholdValue = this.LowerThreshold;
            // originalParams is created lazily. The other bound is copied from the bar at that
            // moment, so the stored pair is always complete.
            if (this.originalParams == null)
            {
                this.originalParams = new ThresholdParams();
                this.originalParams.UpperThreshold = this.UpperThreshold;
            }
            this.originalParams.LowerThreshold = thresholdValue;
            // Subscribers run before the target is written, so at that point the target still
            // holds its previous lower value.
            if(this.LowerChanged != null)
            {
                this.LowerChanged(this, EventArgs.Empty);
            }
            if (this.target != null)
            {
                this.updatingTarget = true;
                this.target.LowerThreshold = thresholdValue;
                // If the target's setter throws, this line is not reached and updatingTarget stays
                // true. HandleThresholdableParamsChanged then keeps skipping reloads.
                this.updatingTarget = false;
            }
        }
        /// <summary>
        /// Mirrors OnLowerChanged for the upper bound. It has the same lazy creation of
        /// originalParams and the same updatingTarget guard around the write.
        /// </summary>
        protected void OnUpperChanged()
        {
            if (this.suspendNotify)
                return;
            // Only DeviceMax and ImageMax are scaled. A Percentile bar reading of 90 is passed on
            // as 90.
            double thresholdValue = this.UpperThreshold;
            if (this.originalParams == null)
            {
                this.originalParams = new ThresholdParams();
                this.originalParams.LowerThreshold = this.LowerThreshold;
            }
            this.originalParams.UpperThreshold = thresholdValue;
            if (this.UpperChanged != null)
            {
                this.UpperChanged(this, EventArgs.Empty);
            }
            if (this.target != null)
            {
                this.updatingTarget = true;
                this.target.UpperThreshold = thresholdValue;
                this.updatingTarget = false;
            }
        }
        /// <summary>
        /// Any change to a non-threshold option pushes the full parameter set to the target. This
        /// does nothing while notifications are suspended.
        /// </summary>
        protected void OnConfigChanged()
        {
            // Returning here keeps UpdateTarget from copying a half-loaded set of controls to the
            // target while a load is running.
            if (this.suspendNotify)
                return;
            if (this.ConfigChanged != null)
            {
                this.ConfigChanged(this, EventArgs.Empty);
            }
            // The whole ThresholdParams snapshot is sent, not just the field that changed.
            this.UpdateTarget();
        }
        /// <summary>
        /// When following the active view, activation retargets the panel to the current
        /// recognition frame and reloads its settings.
        /// </summary>
        protected void OnActiveChanged()
        {
            if (this.suspendNotify)
                return;
            if (this.ActiveChanged != null)
            {
                this.ActiveChanged(this, EventArgs.Empty);
            }
            // Without autoTarget, the event is still raised but the target stays as it is.
            if (this.autoTarget)
            {
                // The TargetFrame setter switches Target to the frame's Gallery, or clears it for
                // a null frame.
                this.TargetFrame = MainForm.Instance.ActiveRecognitionFrame;
                // This reload runs even when the frame is unchanged. The Target setter returns
                // early on the same value and never reloads by itself.
                this.UpdateFromTarget();
            }
        }
        #endregion


        #region Public Properties
        public bool ShowOverlayTogglePanel
        {
            // Hides or shows the strip that holds the Show/Hide button.
            get { return this.panelEx1.Visible; }
            set { this.panelEx1.Visible = value; }
        }
        public ExpandablePanel OptionsPanel
        {
            // Hosts can change the expandable options panel directly through this property.
            get { return this.optionsPanel; }
        }
        public bool ShowOptionsPanel
        {
            // A change of expansion also re-docks the panel through optionsPanel_ExpandedChanging.
            get { return this.optionsPanel.Expanded; }
            set { this.optionsPanel.Expanded = value; }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoTarget
		{	get { return this.autoTarget; }
			// All three handlers are always removed first, then re-added only when turning on.
			// This way a handler is never attached twice.
			set
			{
				// An unchanged value returns before MainForm's events are touched at all.
				if(this.autoTarget == value)
					return;

                // Removing a delegate that was never added is a no-op for .NET events, so this is
                // harmless the first time the property is set.
                MainForm.Instance.SVCellObjectExplorer.ControlsPanel.IconClicked -= new EventHandler(this.HandleIconClicked);
                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectionChanged -= new SelectionChangedHandler(this.HandleSelectionChanged);
                MainForm.Instance.MdiChildActivate -= new EventHandler(this.HandleMdiChildActivate);
				this.autoTarget = value;
				if(value)
				{
                    MainForm.Instance.SVCellObjectExplorer.ControlsPanel.IconClicked += new EventHandler(this.HandleIconClicked);
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectionChanged += new SelectionChangedHandler(this.HandleSelectionChanged);
                    MainForm.Instance.MdiChildActivate += new EventHandler(this.HandleMdiChildActivate);
				}
			}
		}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IThreshold Target
        {
            get { return this.target; }
            // A new target gets its ThresholdParamsChanged handler removed and then added. This
            // keeps the subscription to exactly one, even if the same handler was attached
            // elsewhere.
            set
            {
                // Same reference: nothing is unsubscribed and nothing reloads. Setting Target
                // never loads the panel by itself. Callers such as HandleSelectionChanged call
                // UpdateFromTarget afterwards.
                if (this.target == value)
                    return;
                if (this.target != null)
                {
                    // The old target is detached first, so its later changes no longer reload this
                    // panel.
                    this.target.ThresholdParamsChanged -= new EventHandler(this.HandleThresholdableParamsChanged);
                }
                this.target = value;
                if (this.target != null)
                {
                    this.target.ThresholdParamsChanged -= new EventHandler(this.HandleThresholdableParamsChanged);
                    this.target.ThresholdParamsChanged += new EventHandler(this.HandleThresholdableParamsChanged);
                }
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RecognitionFrame TargetFrame
        {
            get
            {
                // The frame is found through the target's form. A target that is not a Control
                // gives null here.
                Control control = this.target as Control;
                if (control == null)
                    return null;
                // FindForm walks up the parent chain. A control that is not yet on a form, or sits
                // on another kind of form, gives null.
                return control.FindForm() as RecognitionFrame;
            }
            // Only an object whose runtime type name is exactly "RecognitionFrame" is taken; a
            // subclass does not match. Any other non-null value leaves the current Target
            // unchanged. Null clears it.
            set
            {
                if (value == null)
                    this.Target = null;
                else if (value.GetType().Name == "RecognitionFrame")
                    this.Target = value.Gallery;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool On
        {
            // The button's checked state is the On value. The constructor leaves it unchecked,
            // showing "Show".
            get { return this.onButton.Checked; }
            set
            {
                // Only a real change is assigned, so CheckedStateChanged and the target write in
                // HandleOnButtonCheckedChanged happen only when the state differs.
                if(value != this.onButton.Checked)
                    this.onButton.Checked = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ThresholdMode ThresholdMode
        {
            // The mode is the combo box index. The item order in modeBox, including the
            // "Projection" entry added under license, must match ThresholdMode.
            get { return (ThresholdMode)this.modeBox.SelectedIndex; }
            set
            {
                int mode = (int)value;
                // When the index does change, modeBox_SelectedIndexChanged re-lays out the panel
                // and rebuilds the bar.
                if(mode != this.modeBox.SelectedIndex)
                    this.modeBox.SelectedIndex = mode;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ThresholdType ThresholdType
        {
            // Types 0 to 3 come from the offset box. Projection types are numbered from 4, by
            // direction. For example, Vertical (index 1) gives type 5.
            get
            {
                if (this.ThresholdMode == ThresholdMode.Projection)
                    return (ThresholdType)(4 + this.directionBox.SelectedIndex);
                return (ThresholdType)this.offsetBox.SelectedIndex;
            }
            set
            {
                int type = (int)value;
                // offsetBox has four entries, so its index is never 4 or more. For a projection
                // type this test always passes and the mode switch runs.
                if (this.offsetBox.SelectedIndex != type)
                {
                    // Setting a projection type (4 or more) also switches the mode to Projection
                    // before picking the direction.
                    if (type >= 4)
                    {
                        this.ThresholdMode = ThresholdMode.Projection;
                        // Example: type 5 minus 4 gives index 1, which is Vertical.
                        this.directionBox.SelectedIndex = (int)value - 4;
                    }
                    else
                        this.offsetBox.SelectedIndex = type;
                }
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ThresholdScale ThresholdScale
        {
            // In Projection mode the scale comes from the projection units box. Index 0 maps to
            // Absolute; anything else maps to NormalizedProjection.
            get
            {
                if(this.ThresholdMode == ThresholdMode.Projection)
                {
                    if(this.projectionUnitsBox.SelectedIndex == 0)
                        return ThresholdScale.Absolute;
                    return ThresholdScale.NormalizedProjection;
                }
                // The cast ties each units entry's position to the enum value with the same
                // number.
                return (ThresholdScale)this.unitsBox.SelectedIndex;
            }
            set
            {
                // DeviceMax and ImageMax are ignored on set. The constructor removes those two
                // entries from unitsBox, so their indices cannot be selected there.
                if (value == ThresholdScale.DeviceMax || value == ThresholdScale.ImageMax)
                {
                    return;
                }
                int scale = (int)value;
                // A changed index runs scaleBox_SelectedIndexChanged, which rebuilds the bar and
                // enables or disables the exclude-zero box.
                if(scale != this.unitsBox.SelectedIndex)
                    this.unitsBox.SelectedIndex = scale;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LowerThreshold
        {
            // For DeviceMax and ImageMax scales, the bar shows percent while the value is a
            // fraction. For example, a bar reading of 25 returns 0.25.
            get 
            {
                if(this.ThresholdScale == ThresholdScale.DeviceMax ||
                    this.ThresholdScale == ThresholdScale.ImageMax)
                {
                    // Both operands are double, so the fraction is kept: 37 becomes 0.37.
                    return this.rangeBar.LowerValue / 100;
                }
                return this.rangeBar.LowerValue; 
            }
            // The value is recorded unscaled in originalParams before any conversion to bar units.
            // For example, 0.25 under DeviceMax puts 25 on the bar.
            set
            {
                if (this.originalParams == null)
                {
                    this.originalParams = new ThresholdParams();
                    this.originalParams.UpperThreshold = this.UpperThreshold;
                }
                // While notifications are suspended, a bar that stores a different value does not
                // overwrite this entry. ThresholdParams then reports the value given here.
                this.originalParams.LowerThreshold = value;

                if (this.ThresholdScale == ThresholdScale.DeviceMax ||
                    this.ThresholdScale == ThresholdScale.ImageMax)
                {
                    value *= 100;
                }
                // An equal value is skipped, so no LowerValueChanged round trip happens.
                if (value != this.rangeBar.LowerValue)
                    this.rangeBar.LowerValue = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double UpperThreshold
        {
            // Same scaling as LowerThreshold. A bar value of 80 under a max-based scale returns
            // 0.8.
            get 
            {
                if (this.ThresholdScale == ThresholdScale.DeviceMax ||
                    this.ThresholdScale == ThresholdScale.ImageMax)
                {
                    // Example: a bar value of 80 divided by 100 gives 0.8.
                    return this.rangeBar.UpperValue / 100;
                }
                return this.rangeBar.UpperValue;
            }
            // Stores the unscaled value first, then converts to bar units, like LowerThreshold.
            set
            {
                if (this.originalParams == null)
                {
                    this.originalParams = new ThresholdParams();
                    this.originalParams.LowerThreshold = this.LowerThreshold;
                }
                this.originalParams.UpperThreshold = value;

                if (this.ThresholdScale == ThresholdScale.DeviceMax ||
                    this.ThresholdScale == ThresholdScale.ImageMax)
                {
                    value *= 100;
                }
                // An equal value is skipped, as for the lower thumb.
                if (value != this.rangeBar.UpperValue)
                    this.rangeBar.UpperValue = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int AdaptiveKernelSize
        {
            // The cast to int drops any fractional part held by the up-down.
            get { return (int)this.kernelUpDown.Value; }
            set
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside its
                // Minimum..Maximum, so a kernel size loaded from the target must fit this
                // control's designer range.
                if((decimal)value != this.kernelUpDown.Value)
                    this.kernelUpDown.Value = (decimal)value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int HomotopicKernelSize
        {
            get { return (int)this.homotopicKernelUpDown.Value; }
            set
            {
                // The same range rule applies to the homotopic kernel up-down.
                if ((decimal)value != this.homotopicKernelUpDown.Value)
                    this.homotopicKernelUpDown.Value = (decimal)value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int HomotopicMinimum
        {
            get { return (int)this.minimumUpDown.Value; }
            set
            {
                // The seed-area up-down also throws on values outside its designer range.
                if ((decimal)value != this.minimumUpDown.Value)
                    this.minimumUpDown.Value = (decimal)value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HomotopicInverted
        {
            get { return this.invertedBox.Checked; }
            set
            {
                // A change runs invertedBox_CheckedChanged, which moves the yellow tint and pushes
                // the config.
                if(value != this.invertedBox.Checked)
                    this.invertedBox.Checked = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ExcludeZero
        {
            // Checked means zero pixels are included, so ExcludeZero is false.
            get { return !this.excludeZeroCheckBox.Checked; }
            set
            {
                // Equal values mean the box shows the opposite of what is wanted, so it is
                // flipped. Example: ExcludeZero = true with the box checked unchecks it.
                if(value == this.excludeZeroCheckBox.Checked)
                    this.excludeZeroCheckBox.Checked = !value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LowerThresholdLimit
        {
            // The limits are whole numbers. The constructor starts both at -1.
            get { return (double)this.minThresholdUpdown.Value; }
            set
            { 
                // Math.Round rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
                int the_value = (int) Math.Round(value);
                // The int is promoted to decimal for the comparison, so 12 equals an up-down value
                // of 12.
                if (the_value != this.minThresholdUpdown.Value)
                    this.minThresholdUpdown.Value = (decimal)the_value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double UpperThresholdLimit
        {
            get { return (double)this.maxThresholdUpdown.Value; }
            set
            {
                // Example: 99.6 rounds to 100, and 100 is written only if the up-down holds
                // something else.
                int the_value = (int)Math.Round(value);
                if (the_value != this.maxThresholdUpdown.Value)
                    this.maxThresholdUpdown.Value = (decimal)the_value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ProtectLower
		{
            // Index 0 of protectComboBox is "Protect lower"; index 1 is "Protect upper".
            get { return this.protectComboBox.SelectedIndex == 0; }
            set
            {
                // Any value outside 0 and 1 cannot be produced here. Each assignment that changes
                // the index raises protectComboBox_SelectedIndexChanged.
                if (value == true)
                    this.protectComboBox.SelectedIndex = 0;
                else
                    this.protectComboBox.SelectedIndex = 1;

            }
        }

        /// <summary>
        /// Number of intensity levels. The bar's top level is range - 1.
        /// </summary>
        private int range = 256;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int IntensityRange 
        {
            get { return this.range; }
            set
            {
                // The range is never below 256 levels. Any change rebuilds the bar limits.
                value = Math.Max(value, 256);
                if(value == this.range)
                    return;
                this.range = value;

                // The rebuild ends with OnConfigChanged, which reaches the target unless
                // notifications are suspended.
                this.UpdateRangeBarConfig();
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ThresholdParams ThresholdParams
        {
            // Thresholds come from originalParams when present, so values set through the
            // properties are kept unscaled. All other fields are read fresh from the controls. A
            // clone is returned, so callers never hold the stored instance.
            get 
            {
                ThresholdParams thresholdParams;
                if (this.originalParams == null)
                {
                    thresholdParams = new ThresholdParams();
                    thresholdParams.LowerThreshold = this.LowerThreshold;
                    thresholdParams.UpperThreshold = this.UpperThreshold;
                }
                else
                {
                    thresholdParams = this.originalParams.Clone();
                }
                // Every other field is read from the controls at call time. A control changed
                // while notifications were suspended still shows up in the snapshot.
                thresholdParams.ThresholdMode = this.ThresholdMode;
                thresholdParams.ThresholdType = this.ThresholdType;
                thresholdParams.ThresholdScale = this.ThresholdScale;
                thresholdParams.AdaptiveKernelSize = this.AdaptiveKernelSize;
                thresholdParams.HomotopicKernelSize = this.HomotopicKernelSize;
                thresholdParams.HomotopicMinimum = this.HomotopicMinimum;
                thresholdParams.HomotopicInverted = this.HomotopicInverted;
                thresholdParams.ExcludeZero = this.ExcludeZero;
                thresholdParams.ThresholdOn = this.On;
                thresholdParams.LowerThresholdLimit = this.LowerThresholdLimit;
                thresholdParams.UpperThresholdLimit = this.UpperThresholdLimit;
                thresholdParams.ProtectLower = this.ProtectLower;
                thresholdParams.IntensityRange = this.IntensityRange;
                return thresholdParams;
            }
            set 
            {
                // Null is ignored. The mode box is set by index; type and scale go through the
                // property setters, and in Projection mode the projection units box is set.
                if(value == null)
                    return;
                // Mode goes first, because the type and scale that follow are read and written
                // through boxes that depend on the mode.
                this.modeBox.SelectedIndex = (int)value.ThresholdMode;
                this.ThresholdType = value.ThresholdType;
                if (value.ThresholdMode == ThresholdMode.Projection)
                    this.projectionUnitsBox.SelectedIndex = value.ThresholdScale == ThresholdScale.Absolute ? 0 : 1;
                else
                    this.ThresholdScale = value.ThresholdScale;
                // The range must be set before SetRange, so that the bar limits already fit the
                // incoming thresholds.
                this.IntensityRange = value.IntensityRange;
                // The thumbs are set in bar units here. This skips the percent scaling that the
                // LowerThreshold and UpperThreshold setters apply.
                this.rangeBar.SetRange(value.LowerThreshold, value.UpperThreshold);
                this.AdaptiveKernelSize = value.AdaptiveKernelSize;                
                this.HomotopicKernelSize = value.HomotopicKernelSize;
                this.HomotopicMinimum = value.HomotopicMinimum;
                this.HomotopicInverted = value.HomotopicInverted;
                this.ExcludeZero = value.ExcludeZero;
                this.LowerThresholdLimit = value.LowerThresholdLimit;
                this.UpperThresholdLimit = value.UpperThresholdLimit;
                this.ProtectLower = value.ProtectLower;
                // On is set last. Any HandleOnButtonCheckedChanged write to the target therefore
                // happens after the other controls already hold the new values.
                this.On = value.ThresholdOn;
                // A clone is kept, so later edits to the caller's object do not change the panel's
                // stored thresholds.
                this.originalParams = value.Clone();
            }
        }
        #endregion


		/// <summary>
		/// With the support license, "Projection" is added as the third mode, and the direction and
		/// projection units boxes are built. These boxes are only swapped into the layout when
		/// Projection is chosen.
		/// </summary>
		public ThresholdControlPanel()
		{
            // Builds the designer controls and wires their events before any of the steps below
            // run.
            InitializeComponent();

            // Without the support license, directionBox and projectionUnitsBox stay null.
            if (Settings.IsSupportLicensed)
            {
                this.modeBox.Items.Add("Projection");

                // Init directionBox.
                this.directionBox = new System.Windows.Forms.ComboBox();
                this.directionBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.directionBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.directionBox.FormattingEnabled = true;
                this.directionBox.Items.AddRange(new object[] { "Horizontal", "Vertical" });
                // Same position and size as the box it replaces, because it takes over the same
                // layout cell.
                this.directionBox.Location = new System.Drawing.Point(48, 3);
                this.directionBox.Name = "directionBox";
                this.directionBox.Size = new System.Drawing.Size(315, 21);
                this.directionBox.TabIndex = 16;
                this.directionBox.SelectedIndexChanged += new System.EventHandler(this.directionBox_SelectedIndexChanged);
                // Selecting index 0 here already fires the handler, so the range bar is configured
                // during construction.
                this.directionBox.SelectedIndex = 0;

                // Init projectionUnitsBox.
                this.projectionUnitsBox = new System.Windows.Forms.ComboBox();
                this.projectionUnitsBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.projectionUnitsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                this.projectionUnitsBox.FormattingEnabled = true;
                this.projectionUnitsBox.Items.AddRange(new object[] { "Absolute", "Normalized"});
                this.projectionUnitsBox.Location = new System.Drawing.Point(48, 3);
                this.projectionUnitsBox.Name = "projectionUnitsBox";
                this.projectionUnitsBox.Size = new System.Drawing.Size(315, 21);
                this.projectionUnitsBox.TabIndex = 16;
                this.projectionUnitsBox.SelectedIndexChanged += new System.EventHandler(this.projectionUnitsBox_SelectedIndexChanged);
                // Like directionBox, moving from no selection to index 0 runs
                // UpdateRangeBarConfig.
                this.projectionUnitsBox.SelectedIndex = 0;
            }
            // Index 3 is removed before index 2, so the second index still points at the intended
            // item. This leaves only Levels and Histogram Percentile.
            this.unitsBox.Items.RemoveAt(3);
            this.unitsBox.Items.RemoveAt(2);
			this.optionsPanel.Expanded = false;
            this.rangeBar.rangeBar.TickOffset = 0;
            // Mode is set first because its handler rebuilds the bar. The type and scale that
            // follow trigger further rebuilds before the default thresholds 0..255 are applied.
            this.modeBox.SelectedIndex = 0;
			// Index 1 selects the "Bi-modal" entry of the offset box, and that change also
			// rebuilds the bar.
			this.offsetBox.SelectedIndex = 1;
			this.unitsBox.SelectedIndex = 0;
            // Set after the mode, type and scale, so the thumbs land within the final bar limits.
            this.rangeBar.LowerValue = 0;
            this.rangeBar.UpperValue = 255;
            // Must lie within kernelUpDown's designer Minimum..Maximum, or NumericUpDown throws
            // during construction.
            this.kernelUpDown.Value = 101;
            this.homotopicKernelUpDown.Value = 1;
            this.minimumUpDown.Value = 1;
			this.minThresholdUpdown.Value = -1;
			this.maxThresholdUpdown.Value = -1;
			// Goes through the property, so index 0, "Protect lower", is selected.
			this.ProtectLower = true;
        }
		protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, not from a finalizer.
			if(disposing)
			{
				if(this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Reconfigures the range bar's limits, ticks and step, and shows or hides the
		/// bimodal-limit controls for the current type, mode and scale. Notifications are held back
		/// while the bar is rebuilt, and the caller's suspend state is put back afterwards, so a
		/// nested call keeps an outer suspension. Then one OnConfigChanged runs for the whole
		/// change.
		/// </summary>
		protected void UpdateRangeBarConfig()
		{
			// The caller's flag is saved rather than cleared at the end, because this method also
			// runs from inside modeBox_SelectedIndexChanged and UpdateFromTarget while
			// notifications are already suspended.
			bool suspendNotify = this.suspendNotify;
			this.suspendNotify = true;
			// The top level is range - 1. With the default range of 256, Levels runs 0..255; with
			// a range of 4096, it runs 0..4095, and an offset bar runs -4095..4095.
			int maxValue = this.range - 1;
            // Absolute type means no offset. The bar holds plain levels or percent, so it never
            // goes below zero.
            if (this.ThresholdType == ThresholdType.Range)
			{
				// The scale decides the limits. Levels uses the intensity range, and percent
				// scales use 0..100.
				switch(this.ThresholdScale)
				{
                    case ThresholdScale.Absolute:
                        {
                            this.rangeBar.Minimum = 0;
                            this.rangeBar.Maximum = maxValue;
                            break;
                        }
                    case ThresholdScale.Percentile:
                        {
                            this.rangeBar.Minimum = 0;
                            this.rangeBar.Maximum = 100;
                            break;
                        }
                    // Any other scale, including the max-based ones, also gets 0..100, which
                    // matches the percent shown on the bar.
                    default:
                        {
                            this.rangeBar.Minimum = 0;
                            this.rangeBar.Maximum = 100;
                            break;
                        }
				}
                // The same tick spacing and whole-level steps are used for every scale in this
                // branch.
                this.rangeBar.TickMarkIntervals = 5;
                this.rangeBar.StepSize = 1;
                // Limits and protection apply only to offset types, so all six of their controls
                // are hidden.
                this.minThresholdLabel.Visible = false;
                this.minThresholdUpdown.Visible = false;
                this.maxThresholdLabel.Visible = false;
                this.maxThresholdUpdown.Visible = false;
                this.groupBox1.Visible = false;
                this.protectComboBox.Visible = false;
			}
			else if(this.ThresholdMode == ThresholdMode.Projection)
			{
				// Only Absolute and NormalizedProjection have cases. Any other scale leaves the
				// limits, step and thumbs as they were.
				switch(this.ThresholdScale)
				{
                    case ThresholdScale.Absolute:
                        {
                            this.rangeBar.Minimum = 0;
                            // Absolute projection values are unbounded sums, so the limit is the
                            // int maximum. The thumbs are reset to 0..100000 on every reconfigure
                            // in this mode.
                            this.rangeBar.Maximum = Int32.MaxValue;
                            this.rangeBar.LowerValue = 0;
                            this.rangeBar.UpperValue = 100000;
                            this.rangeBar.StepSize = 1;
                            break;
                        }
                    case ThresholdScale.NormalizedProjection:
                        {
                            // A normalized projection is shown on a fixed -5..5 scale in steps of
                            // 0.01, starting at -1..1.
                            this.rangeBar.Minimum = -5;
                            this.rangeBar.Maximum = 5;
                            this.rangeBar.LowerValue = -1;
                            this.rangeBar.UpperValue = 1;
                            this.rangeBar.StepSize = 0.01;
                            break;
                        }
				}
                // Bimodal limits and protection are hidden in Projection, as for the no-offset
                // type.
                this.minThresholdLabel.Visible = false;
                this.minThresholdUpdown.Visible = false;
                this.maxThresholdLabel.Visible = false;
                this.maxThresholdUpdown.Visible = false;
                this.groupBox1.Visible = false;
                this.protectComboBox.Visible = false;
			}
			else
			{
				// Offset types add a signed offset to a computed level, so the bar is symmetric
				// around zero. For example, Levels with range 256 gives -255..255, and percent
				// gives -100..100.
				switch(this.ThresholdScale)
				{
                    case ThresholdScale.Absolute:
                        {
                            this.rangeBar.Minimum = -maxValue;
                            this.rangeBar.Maximum = maxValue;
                            break;
                        }
                    case ThresholdScale.Percentile:
                        {
                            this.rangeBar.Minimum = -100;
                            this.rangeBar.Maximum = 100;
                            break;
                        }
                    default:
                        {
                            this.rangeBar.Minimum = -100;
                            this.rangeBar.Maximum = 100;
                            break;
                        }
				}
				this.rangeBar.TickMarkIntervals = 2;
                this.rangeBar.StepSize = 1;
                // Offset types show the Threshold Min and Max up-downs and the protect box.
                this.minThresholdLabel.Visible = true;
                this.minThresholdUpdown.Visible = true;
                this.maxThresholdLabel.Visible = true;
                this.maxThresholdUpdown.Visible = true;
                // The bimodal protection group appears only with the support license, even though
                // its individual controls are made visible here.
                this.groupBox1.Visible = Settings.IsSupportLicensed;
                this.protectComboBox.Visible = true;
			}
			this.Refresh();
			// This must run after the new Minimum and Maximum are set, so the old thumb values are
			// re-applied against the new limits.
			this.calibrateRangeBar();
			// The flag is restored before OnConfigChanged, so an outer suspension also suppresses
			// this call's notification and target write.
			this.suspendNotify = suspendNotify;
			// One notification covers all of the bar changes above.
			this.OnConfigChanged();
                        
        }
		/// <summary>
		/// Re-applies the current thumb values against the bar's present limits. Both thumbs are
		/// first pushed to the outer edges. Then upper is restored before lower, so lower never
		/// passes upper part-way through while EnforceLimits is on. Example: with limits 0..100 and
		/// thumbs 20..80, the thumbs go to 0..100, then 0..80, then 20..80.
		/// </summary>
		private void calibrateRangeBar()
		{
			double upperRange = this.rangeBar.UpperValue;
			double lowerRange = this.rangeBar.LowerValue;
			// Each assignment can raise a thumb event. suspendNotify is still set when
			// UpdateRangeBarConfig calls this method, so those events go no further.
			this.rangeBar.LowerValue = this.rangeBar.Minimum;
			this.rangeBar.UpperValue = this.rangeBar.Maximum;
			this.rangeBar.UpperValue = upperRange;
			this.rangeBar.LowerValue = lowerRange;
		}

        private void rangeBar_LowerRangeChanged(object sender, EventArgs e)
        {
            // Every thumb move, including those made by calibrateRangeBar and
            // UpdateRangeBarConfig, arrives here. suspendNotify filters the programmatic ones.
            this.OnLowerChanged();
        }
        private void rangeBar_UpperRangeChanged(object sender, EventArgs e)
        {
            this.OnUpperChanged();
        }
        private void optionsPanel_ExpandedChanging(object sender, ExpandedChangeEventArgs e)
        {
            // When expanded, the options fill the space; when collapsed, they dock to the bottom.
            this.optionsPanel.Dock = e.NewExpandedValue ? DockStyle.Fill : DockStyle.Bottom;
        }
        private void directionBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each direction change reruns the full rebuild. In Projection that also puts the
            // thumbs back to the scale's default values.
            this.UpdateRangeBarConfig();
        }
        private void projectionUnitsBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching between Absolute and Normalized changes both the limits and the default
            // thumb values.
            this.UpdateRangeBarConfig();
        }
        /// <summary>
        /// Shows the kernel and seed controls that fit the mode and tints the range bar. For
        /// Projection, it swaps the offset and units boxes for the direction and projection units
        /// boxes. The layout changes run with notifications suspended, and a single reconfigure at
        /// the end raises the change.
        /// </summary>
        private void modeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saved rather than cleared later, so a mode change made during UpdateFromTarget stays
            // suppressed.
            bool suspendNotify = this.suspendNotify;
            this.suspendNotify = true;
            switch (this.ThresholdMode)
            {
                case ThresholdMode.Adaptive:
                    {
                        this.flowLayoutPanel2.Visible = true;
                        this.kernelLabel.Visible = true;
                        this.kernelUpDown.Visible = true;
                        this.homotopicKernelUpDown.Visible = false;
                        this.minimumLabel.Visible = false;
                        this.minimumUpDown.Visible = false;
                        this.invertedBox.Visible = false;
                        // Color.Empty clears any yellow tint that Homotopic mode left on either
                        // side.
                        this.rangeBar.rangeBar.LowerColor = Color.Empty;
                        this.rangeBar.rangeBar.UpperColor = Color.Empty;
                        this.minThresholdLabel.Visible = false;
                        this.minThresholdUpdown.Visible = false;
                        this.maxThresholdLabel.Visible = false;
                        this.maxThresholdUpdown.Visible = false;
                        break;
                    }
                case ThresholdMode.Homotopic:
                    {
                        this.flowLayoutPanel2.Visible = true;
                        this.kernelLabel.Visible = true;
                        // Homotopic uses its own kernel up-down in the same panel slot as the
                        // adaptive one.
                        this.kernelUpDown.Visible = false;
                        this.homotopicKernelUpDown.Visible = true;
                        this.minimumLabel.Visible = true;
                        this.minimumUpDown.Visible = true;
                        this.invertedBox.Visible = true;
                        // In Homotopic mode, the yellow side follows the inverted flag: lower when
                        // inverted, otherwise upper.
                        if (this.HomotopicInverted)
                            this.rangeBar.rangeBar.LowerColor = Color.Yellow;
                        else
                            this.rangeBar.rangeBar.UpperColor = Color.Yellow;
                        this.minThresholdLabel.Visible = false;
                        this.minThresholdUpdown.Visible = false;
                        this.maxThresholdLabel.Visible = false;
                        this.maxThresholdUpdown.Visible = false;
                        break;
                    }
                // Direct, Projection and any other mode hide every kernel, seed and inverted
                // control.
                default:
                    {
                        this.flowLayoutPanel2.Visible = false;
                        this.kernelLabel.Visible = false;
                        this.kernelUpDown.Visible = false;
                        this.homotopicKernelUpDown.Visible = false;
                        this.minimumLabel.Visible = false;
                        this.minimumUpDown.Visible = false;
                        this.invertedBox.Visible = false;
                        this.rangeBar.rangeBar.LowerColor = Color.Empty;
                        this.rangeBar.rangeBar.UpperColor = Color.Empty;
                        this.minThresholdLabel.Visible = false;
                        this.minThresholdUpdown.Visible = false;
                        this.maxThresholdLabel.Visible = false;
                        this.maxThresholdUpdown.Visible = false;
                        break;
                    }
            }
            if (this.ThresholdMode == ThresholdMode.Projection)
            {
                // wasProjection records the swap, so the reverse swap below runs only once when
                // Projection is left.
                this.wasProjection = true;
                this.offsetLabel.Text = "Direction";

                // Switch controls for projection
                this.offsetLayoutPanel.Controls.Remove(offsetBox);
                // Column 1, row 0 is the cell the offset box held.
                this.offsetLayoutPanel.Controls.Add(this.directionBox, 1, 0);

                unitsLayoutPanel.Controls.Remove(unitsBox);
                // The units cell gets the same swap as the offset cell.
                unitsLayoutPanel.Controls.Add(this.projectionUnitsBox, 1, 0);
            }
            else if (this.wasProjection)
            {
                wasProjection = false;
                // The label goes back to "Offset" before the original boxes return to their cells.
                this.offsetLabel.Text = "Offset";

                // Switch controls for non-projection
                offsetLayoutPanel.Controls.Remove(directionBox);
                offsetLayoutPanel.Controls.Add(this.offsetBox, 1, 0);

                unitsLayoutPanel.Controls.Remove(projectionUnitsBox);
                unitsLayoutPanel.Controls.Add(this.unitsBox, 1, 0);
            }
            // The flag is restored before the rebuild, so the rebuild's closing OnConfigChanged
            // can reach the target exactly once.
            this.suspendNotify = suspendNotify;
            this.UpdateRangeBarConfig();
        }
        private void typeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Moving between None and an offset type switches the bar between zero-based and
            // symmetric limits.
            this.UpdateRangeBarConfig();
        }
        private void scaleBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateRangeBarConfig();
            // Exclude-zero only applies to percentile units, so it is disabled for all others.
            this.excludeZeroCheckBox.Enabled = this.ThresholdScale == ThresholdScale.Percentile;
        }
        /// <summary>
        /// Pushes the on state to the target and mirrors it on the "ToggleThreshold" toolbar item.
        /// The guard keeps the target's change event from reloading the panel.
        /// </summary>
        private void HandleOnButtonCheckedChanged(object sender, EventArgs e)
        {
            // This handler is not gated by suspendNotify. A load through UpdateFromTarget that
            // changes On writes ThresholdOn back to the target under the updatingTarget guard.
            if (this.target != null)
            {
                this.updatingTarget = true;
                this.target.ThresholdOn = this.On;
                // The item is cast with as, so a missing or non-button item reaches
                // SetItemCheckedState as null.
                ToolBarAndMenuManager.Instance.SetItemCheckedState(ToolBarAndMenuManager.Instance.GetBarItem(this.TargetFrame, "ToggleThreshold") as ButtonItem, this.On, false);
                this.updatingTarget = false;
            }
        }
        private void invertedBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike modeBox_SelectedIndexChanged, this sets both colors in every mode, so the
            // other side's tint is cleared.
            if (this.HomotopicInverted)
            {
                this.rangeBar.rangeBar.LowerColor = Color.Yellow;
                this.rangeBar.rangeBar.UpperColor = Color.Empty;
            }
            else
            {
                this.rangeBar.rangeBar.LowerColor = Color.Empty;
                this.rangeBar.rangeBar.UpperColor = Color.Yellow;
            }
            this.OnConfigChanged();
        }
        private void excludeZeroCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // This handler and the ones below only forward to OnConfigChanged, which ignores them
            // during loads and rebuilds.
            this.OnConfigChanged();
        }
        private void kernelUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.OnConfigChanged();
        }
        private void homotopicKernelUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.OnConfigChanged();
        }
        private void minimumUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.OnConfigChanged();
        }
        private void minThresholdUpdown_ValueChanged(object sender, EventArgs e)
        {
            // A change to either bimodal limit sends the full parameter set, not only that limit.
            this.OnConfigChanged();
        }
        private void maxThresholdUpdown_ValueChanged(object sender, EventArgs e)
        {
            this.OnConfigChanged();
        }
        private void protectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing which side is protected also pushes the whole configuration.
            this.OnConfigChanged();
        }
        /// <summary>
        /// This skips reloads caused by the panel's own writes to the target.
        /// </summary>
        private void HandleThresholdableParamsChanged(object sender, EventArgs e)
        {
            if (this.updatingTarget)
                return;
            // Any external change to the target reloads every control, not only the field that
            // changed.
            this.UpdateFromTarget();
        }

        #region TargetFrame management

        /// <summary>
        /// The toolbar toggle is clicked only when this panel is the explorer's active control.
        /// </summary>
        private void HandleIconClicked(object sender, EventArgs e)
        {
            // The cast to object makes this a reference comparison with this panel.
            if ((object)MainForm.Instance.SVCellObjectExplorer.ControlsPanel.TheActiveControl == this)
                ToolBarAndMenuManager.Instance.Click("ToggleThreshold", false);
        }
        /// <summary>
        /// Uses the first selected model's top view. Empty or null selections are ignored.
        /// </summary>
        private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selection, IModel[] deselection)
        {
            if (!this.autoTarget || DravoNia.Utility.ArrayUtil.IsNullOrEmpty(selection))
                return;
            // A top view that is not a RecognitionFrame becomes null through as, and the setter
            // then clears Target.
            this.TargetFrame = ViewManager.Instance.GetTopView(selection[0]) as RecognitionFrame;

            // UpdateFromTarget returns at once when the new target is null, so the panel keeps
            // showing the previous values.
            this.UpdateFromTarget();
        }
        private void HandleMdiChildActivate(object sender, EventArgs e)
        {
            if (!this.autoTarget)
                return;
            // A null active frame clears Target, and the following reload then does nothing.
            this.TargetFrame = MainForm.Instance.ActiveRecognitionFrame;
            this.UpdateFromTarget();
        }
        #endregion


        /// <summary>
        /// Thresholds in caller units. It is null until first set, and the ThresholdParams getter
        /// takes both bounds from it when present.
        /// </summary>
        private ThresholdParams originalParams;
        /// <summary>
        /// suspendNotify blocks outgoing events and target writes. updatingTarget is set while this
        /// panel writes to the target, so the target's echoes are ignored.
        /// </summary>
        private bool suspendNotify, updatingTarget;
        /// <summary>
        /// The panel subscribes to this target's ThresholdParamsChanged as long as it is assigned.
        /// </summary>
        private IThreshold target;
        /// <summary>
        /// When true, the panel follows the active frame and the explorer selection through the
        /// three handlers attached in AutoTarget.
        /// </summary>
        private bool autoTarget;

        /// <summary>
        /// Both boxes are created in the constructor only under the support license.
        /// </summary>
        private ComboBox directionBox;
        private ComboBox projectionUnitsBox;
        /// <summary>
        /// True while the projection boxes occupy the offset and units cells.
        /// </summary>
        private bool wasProjection = false;

        /// <summary>
        /// Loads every setting from the target with notifications suspended, so loading does not
        /// write back. A target that disallows thresholds disables the panel and turns the overlay
        /// off.
        /// </summary>
        public void UpdateFromTarget()
        {
            if (this.target == null)
                return;
            // The previous flag is not saved. Any outer suspension is cleared when this method
            // sets it back to false.
            this.suspendNotify = true;
            // A fresh ThresholdParams is built from the target, and the setter then applies its
            // fields to the controls in a fixed order.
            this.ThresholdParams = new ThresholdParams(this.target);
            this.suspendNotify = false;
            if (!this.target.AllowThreshold)
            {
                // The panel is disabled first. Setting On afterwards still reaches the target
                // through HandleOnButtonCheckedChanged.
                this.Enabled = false;
                this.On = false;
            }
            else
                this.Enabled = true;
            this.Refresh();
        }
        /// <summary>
        /// Copies the full parameter set to the target. It does nothing with no target or while
        /// suspended. updatingTarget stops the resulting change event from reloading the panel.
        /// </summary>
        public void UpdateTarget()
        {
            if (this.target == null || this.suspendNotify)
                return;
            this.updatingTarget = true;
            // The panel's current snapshot is the source and the target is the destination.
            ThresholdParams.CopyThresholdParams(this.ThresholdParams, this.target);
            this.updatingTarget = false;
        }

		#region Component Designer generated code
		/// <summary>
		/// Builds the designer layout. The range bar, an expandable options panel and the Show/Hide
		/// strip are stacked in one three-row table. The options panel holds the mode, offset,
		/// units, kernel and checkbox rows and the bimodal protection group. Each control's change
		/// event is wired to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.onButton = new ValbeVio.MainGUI.DotNetBar.ToggleButtonEx();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.lblUnits = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.rangeBar = new ValbeVio.MainGUI.Utility.ComboRangeBar();
            this.optionsPanel = new DevComponents.DotNetBar.ExpandablePanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.invertedBox = new System.Windows.Forms.CheckBox();
            this.excludeZeroCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.kernelLabel = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.kernelUpDown = new System.Windows.Forms.NumericUpDown();
            this.homotopicKernelUpDown = new System.Windows.Forms.NumericUpDown();
            this.minimumLabel = new System.Windows.Forms.Label();
            this.minimumUpDown = new System.Windows.Forms.NumericUpDown();
            this.unitsLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.unitsLabel = new System.Windows.Forms.Label();
            this.unitsBox = new System.Windows.Forms.ComboBox();
            this.offsetLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.offsetLabel = new System.Windows.Forms.Label();
            this.offsetBox = new System.Windows.Forms.ComboBox();
            this.typeLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.typeLabel = new System.Windows.Forms.Label();
            this.modeBox = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.maxThresholdLabel = new System.Windows.Forms.Label();
            this.protectComboBox = new System.Windows.Forms.ComboBox();
            this.minThresholdLabel = new System.Windows.Forms.Label();
            this.minThresholdUpdown = new System.Windows.Forms.NumericUpDown();
            this.maxThresholdUpdown = new System.Windows.Forms.NumericUpDown();
            this.panelEx1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.optionsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kernelUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.homotopicKernelUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minimumUpDown)).BeginInit();
            this.unitsLayoutPanel.SuspendLayout();
            this.offsetLayoutPanel.SuspendLayout();
            this.typeLayoutPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minThresholdUpdown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxThresholdUpdown)).BeginInit();
            this.SuspendLayout();
            // 
            // panelEx1
            // 
            this.panelEx1.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx1.Controls.Add(this.onButton);
            this.panelEx1.Location = new System.Drawing.Point(3, 262);
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Padding = new System.Windows.Forms.Padding(5);
            this.panelEx1.Size = new System.Drawing.Size(366, 24);
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.panelEx1.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.panelEx1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            this.panelEx1.TabIndex = 3;
            this.panelEx1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Bottom) | AnchorStyles.Right; 
            // 
            // onButton
            // 
            this.onButton.CanvasColor = System.Drawing.SystemColors.Control;
            this.onButton.ChangeCheckedStateAppearance = false;
            this.onButton.Checked = false;
            this.onButton.CheckedText = "Hide";
            this.onButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.onButton.Location = new System.Drawing.Point(301, 5);
            this.onButton.Name = "onButton";
            this.onButton.Size = new System.Drawing.Size(60, 14);
            this.onButton.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.onButton.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.onButton.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.onButton.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Center;
            this.onButton.Style.Border = DevComponents.DotNetBar.eBorderType.RoundCorner;
            this.onButton.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.onButton.Style.GradientAngle = 90;
            this.onButton.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
            this.onButton.StyleMouseDown.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.onButton.StyleMouseDown.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.onButton.StyleMouseDown.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBorder;
            this.onButton.StyleMouseDown.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedText;
            this.onButton.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
            this.onButton.StyleMouseOver.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground;
            this.onButton.StyleMouseOver.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground2;
            this.onButton.StyleMouseOver.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBorder;
            this.onButton.StyleMouseOver.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotText;
            this.onButton.TabIndex = 2;
            this.onButton.Text = "Show";
            this.onButton.UncheckedText = "Show";
            this.onButton.CheckedStateChanged += new System.EventHandler(this.HandleOnButtonCheckedChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 41F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            this.tableLayoutPanel3.Controls.Add(this.lblUnits, 0, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(200, 100);
            this.tableLayoutPanel3.TabIndex = 0;
            this.tableLayoutPanel3.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Bottom) | AnchorStyles.Right;
            // 
            // lblUnits
            // 
            this.lblUnits.AutoSize = true;
            this.lblUnits.Location = new System.Drawing.Point(3, 0);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(31, 13);
            this.lblUnits.TabIndex = 21;
            this.lblUnits.Text = "Units";
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Levels",
            "Histogram Percentile",
            "Device Maximum",
            "Image Maximum"});
            this.comboBox1.Location = new System.Drawing.Point(44, 3);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(153, 21);
            this.comboBox1.TabIndex = 18;
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.ColumnCount = 1;
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel7.Controls.Add(this.rangeBar, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.panelEx1, 0, 2);
            this.tableLayoutPanel7.Controls.Add(this.optionsPanel, 0, 1);
            this.tableLayoutPanel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel7.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 3;
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel7.Size = new System.Drawing.Size(372, 386);
            this.tableLayoutPanel7.TabIndex = 5;
            // 
            // rangeBar
            // 
            this.rangeBar.Anchor = ((AnchorStyles.Left | AnchorStyles.Right) | AnchorStyles.Top) | AnchorStyles.Bottom;
            this.rangeBar.BackColor = System.Drawing.Color.Transparent;
            this.rangeBar.EnforceLimits = true;
            this.rangeBar.Location = new System.Drawing.Point(0, 0);
            this.rangeBar.LowerValue = 0D;
            this.rangeBar.Margin = new System.Windows.Forms.Padding(0);
            this.rangeBar.Maximum = 100D;
            this.rangeBar.Minimum = 0D;
            this.rangeBar.Name = "rangeBar";
            this.rangeBar.RangeColor = System.Drawing.Color.Red;
            this.rangeBar.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Both;
            this.rangeBar.Size = new System.Drawing.Size(372, 27);
            this.rangeBar.StepSize = 1D;
            this.rangeBar.TabIndex = 2;
            this.rangeBar.TickMarkIntervals = 5;
            this.rangeBar.UpperValue = 100D;
            this.rangeBar.LowerValueChanged += new System.EventHandler(this.rangeBar_LowerRangeChanged);
            this.rangeBar.UpperValueChanged += new System.EventHandler(this.rangeBar_UpperRangeChanged);
            // 
            // optionsPanel
            // 
            this.optionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.optionsPanel.CanvasColor = System.Drawing.SystemColors.Control;
            this.optionsPanel.Controls.Add(this.tableLayoutPanel1);
            this.optionsPanel.Location = new System.Drawing.Point(3, 30);
            this.optionsPanel.Name = "optionsPanel";
            this.optionsPanel.Size = new System.Drawing.Size(366, 300);
            this.optionsPanel.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.optionsPanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.optionsPanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.optionsPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.optionsPanel.Style.GradientAngle = 90;
            this.optionsPanel.TabIndex = 3;
            this.optionsPanel.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.optionsPanel.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.optionsPanel.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.optionsPanel.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.optionsPanel.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.optionsPanel.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.optionsPanel.TitleStyle.GradientAngle = 90;
            this.optionsPanel.TitleText = "Advanced Options";
            this.optionsPanel.ExpandedChanging += new DevComponents.DotNetBar.ExpandChangeEventHandler(this.optionsPanel_ExpandedChanging);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.unitsLayoutPanel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.offsetLayoutPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.typeLayoutPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 26);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(366, 274);
            this.tableLayoutPanel1.TabIndex = 34;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Controls.Add(this.invertedBox);
            this.flowLayoutPanel1.Controls.Add(this.excludeZeroCheckBox);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 106);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(366, 23);
            this.flowLayoutPanel1.TabIndex = 35;
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(29, 20);
            this.panel1.TabIndex = 29;
            // 
            // invertedBox
            // 
            this.invertedBox.AutoSize = true;
            this.invertedBox.Location = new System.Drawing.Point(38, 3);
            this.invertedBox.Name = "invertedBox";
            this.invertedBox.Size = new System.Drawing.Size(65, 17);
            this.invertedBox.TabIndex = 24;
            this.invertedBox.Text = "Inverted";
            this.invertedBox.UseVisualStyleBackColor = true;
            this.invertedBox.Visible = false;
            this.invertedBox.CheckedChanged += new System.EventHandler(this.invertedBox_CheckedChanged);
            // 
            // excludeZeroCheckBox
            // 
            this.excludeZeroCheckBox.AutoSize = true;
            this.excludeZeroCheckBox.Enabled = false;
            this.excludeZeroCheckBox.Location = new System.Drawing.Point(109, 3);
            this.excludeZeroCheckBox.Name = "excludeZeroCheckBox";
            this.excludeZeroCheckBox.Size = new System.Drawing.Size(99, 17);
            this.excludeZeroCheckBox.TabIndex = 28;
            this.excludeZeroCheckBox.Text = "Include 0-pixels";
            this.excludeZeroCheckBox.UseVisualStyleBackColor = true;
            this.excludeZeroCheckBox.CheckedChanged += new System.EventHandler(this.excludeZeroCheckBox_CheckedChanged);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.Controls.Add(this.kernelLabel);
            this.flowLayoutPanel2.Controls.Add(this.panel2);
            this.flowLayoutPanel2.Controls.Add(this.minimumLabel);
            this.flowLayoutPanel2.Controls.Add(this.minimumUpDown);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 81);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(366, 25);
            this.flowLayoutPanel2.TabIndex = 36;
            // 
            // kernelLabel
            // 
            this.kernelLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.kernelLabel.AutoSize = true;
            this.kernelLabel.Location = new System.Drawing.Point(3, 0);
            this.kernelLabel.MinimumSize = new System.Drawing.Size(37, 0);
            this.kernelLabel.Name = "kernelLabel";
            this.kernelLabel.Size = new System.Drawing.Size(37, 26);
            this.kernelLabel.TabIndex = 23;
            this.kernelLabel.Text = "Size";
            this.kernelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.kernelLabel.Visible = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.kernelUpDown);
            this.panel2.Controls.Add(this.homotopicKernelUpDown);
            this.panel2.Location = new System.Drawing.Point(43, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(54, 24);
            this.panel2.TabIndex = 24;
            // 
            // kernelUpDown
            // 
            this.kernelUpDown.Location = new System.Drawing.Point(2, 3);
            this.kernelUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.kernelUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.kernelUpDown.Name = "kernelUpDown";
            this.kernelUpDown.Size = new System.Drawing.Size(44, 20);
            this.kernelUpDown.TabIndex = 22;
            this.kernelUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.kernelUpDown.Visible = false;
            this.kernelUpDown.ValueChanged += new System.EventHandler(this.kernelUpDown_ValueChanged);
            // 
            // homotopicKernelUpDown
            // 
            this.homotopicKernelUpDown.Location = new System.Drawing.Point(0, 5);
            this.homotopicKernelUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.homotopicKernelUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.homotopicKernelUpDown.Name = "homotopicKernelUpDown";
            this.homotopicKernelUpDown.Size = new System.Drawing.Size(44, 20);
            this.homotopicKernelUpDown.TabIndex = 27;
            this.homotopicKernelUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.homotopicKernelUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.homotopicKernelUpDown.Visible = false;
            this.homotopicKernelUpDown.ValueChanged += new System.EventHandler(this.homotopicKernelUpDown_ValueChanged);
            // 
            // minimumLabel
            // 
            this.minimumLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.minimumLabel.AutoSize = true;
            this.minimumLabel.Location = new System.Drawing.Point(100, 0);
            this.minimumLabel.Name = "minimumLabel";
            this.minimumLabel.Size = new System.Drawing.Size(74, 26);
            this.minimumLabel.TabIndex = 26;
            this.minimumLabel.Text = "Min seed area";
            this.minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.minimumLabel.Visible = false;
            // 
            // minimumUpDown
            // 
            this.minimumUpDown.Location = new System.Drawing.Point(180, 3);
            this.minimumUpDown.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.minimumUpDown.Name = "minimumUpDown";
            this.minimumUpDown.Size = new System.Drawing.Size(52, 20);
            this.minimumUpDown.TabIndex = 25;
            this.minimumUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.minimumUpDown.Visible = false;
            this.minimumUpDown.ValueChanged += new System.EventHandler(this.minimumUpDown_ValueChanged);
            // 
            // unitsLayoutPanel
            // 
            this.unitsLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.unitsLayoutPanel.AutoSize = true;
            this.unitsLayoutPanel.ColumnCount = 2;
            this.unitsLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.unitsLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.unitsLayoutPanel.Controls.Add(this.unitsLabel, 0, 0);
            this.unitsLayoutPanel.Controls.Add(this.unitsBox, 1, 0);
            this.unitsLayoutPanel.Location = new System.Drawing.Point(0, 54);
            this.unitsLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.unitsLayoutPanel.Name = "unitsLayoutPanel";
            this.unitsLayoutPanel.RowCount = 1;
            this.unitsLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.unitsLayoutPanel.Size = new System.Drawing.Size(366, 27);
            this.unitsLayoutPanel.TabIndex = 37;
            // 
            // unitsLabel
            // 
            this.unitsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.unitsLabel.AutoSize = true;
            this.unitsLabel.Location = new System.Drawing.Point(3, 0);
            this.unitsLabel.Name = "unitsLabel";
            this.unitsLabel.Size = new System.Drawing.Size(31, 27);
            this.unitsLabel.TabIndex = 21;
            this.unitsLabel.Text = "Units";
            this.unitsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // unitsBox
            // 
            this.unitsBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.unitsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.unitsBox.FormattingEnabled = true;
            this.unitsBox.Items.AddRange(new object[] {
            "Levels",
            "Histogram Percentile",
            "Device Maximum",
            "Image Maximum"});
            this.unitsBox.Location = new System.Drawing.Point(58, 3);
            this.unitsBox.Name = "unitsBox";
            this.unitsBox.Size = new System.Drawing.Size(305, 21);
            this.unitsBox.TabIndex = 18;
            this.unitsBox.SelectedIndexChanged += new System.EventHandler(this.scaleBox_SelectedIndexChanged);
            // 
            // offsetLayoutPanel
            // 
            this.offsetLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.offsetLayoutPanel.AutoSize = true;
            this.offsetLayoutPanel.ColumnCount = 2;
            this.offsetLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.offsetLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 9F));
            this.offsetLayoutPanel.Controls.Add(this.offsetLabel, 0, 0);
            this.offsetLayoutPanel.Controls.Add(this.offsetBox, 1, 0);
            this.offsetLayoutPanel.Location = new System.Drawing.Point(0, 27);
            this.offsetLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.offsetLayoutPanel.Name = "offsetLayoutPanel";
            this.offsetLayoutPanel.RowCount = 1;
            this.offsetLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.offsetLayoutPanel.Size = new System.Drawing.Size(366, 27);
            this.offsetLayoutPanel.TabIndex = 38;
            // 
            // offsetLabel
            // 
            this.offsetLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.offsetLabel.AutoSize = true;
            this.offsetLabel.Location = new System.Drawing.Point(3, 0);
            this.offsetLabel.Name = "offsetLabel";
            this.offsetLabel.Size = new System.Drawing.Size(35, 27);
            this.offsetLabel.TabIndex = 20;
            this.offsetLabel.Text = "Offset";
            this.offsetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // offsetBox
            // 
            this.offsetBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.offsetBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.offsetBox.FormattingEnabled = true;
            this.offsetBox.Items.AddRange(new object[] {
            "None",
            "Bi-modal",
            "Dark bi-modal",
            "Bright bi-modal"});
            this.offsetBox.Location = new System.Drawing.Point(58, 3);
            this.offsetBox.Name = "offsetBox";
            this.offsetBox.Size = new System.Drawing.Size(305, 21);
            this.offsetBox.TabIndex = 17;
            this.offsetBox.SelectedIndexChanged += new System.EventHandler(this.typeBox_SelectedIndexChanged);
            // 
            // typeLayoutPanel
            // 
            this.typeLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.typeLayoutPanel.AutoSize = true;
            this.typeLayoutPanel.ColumnCount = 2;
            this.typeLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.typeLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 9F));
            this.typeLayoutPanel.Controls.Add(this.typeLabel, 0, 0);
            this.typeLayoutPanel.Controls.Add(this.modeBox, 1, 0);
            this.typeLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.typeLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.typeLayoutPanel.Name = "typeLayoutPanel";
            this.typeLayoutPanel.RowCount = 1;
            this.typeLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.typeLayoutPanel.Size = new System.Drawing.Size(366, 27);
            this.typeLayoutPanel.TabIndex = 39;
            // 
            // typeLabel
            // 
            this.typeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.typeLabel.AutoSize = true;
            this.typeLabel.Location = new System.Drawing.Point(3, 0);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(31, 27);
            this.typeLabel.TabIndex = 19;
            this.typeLabel.Text = "Type";
            this.typeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // modeBox
            // 
            this.modeBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.modeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modeBox.FormattingEnabled = true;
            this.modeBox.Items.AddRange(new object[] {
            "Direct",
            "Adaptive"});
            this.modeBox.Location = new System.Drawing.Point(58, 3);
            this.modeBox.Name = "modeBox";
            this.modeBox.Size = new System.Drawing.Size(305, 21);
            this.modeBox.TabIndex = 16;
            this.modeBox.SelectedIndexChanged += new System.EventHandler(this.modeBox_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel6);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 129);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(366, 92);
            this.groupBox1.TabIndex = 34;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Bimodal Protection";
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.ColumnCount = 3;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 56F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.Controls.Add(this.maxThresholdLabel, 0, 1);
            this.tableLayoutPanel6.Controls.Add(this.protectComboBox, 2, 0);
            this.tableLayoutPanel6.Controls.Add(this.minThresholdLabel, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.minThresholdUpdown, 1, 0);
            this.tableLayoutPanel6.Controls.Add(this.maxThresholdUpdown, 1, 1);
            this.tableLayoutPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel6.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 3;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.Size = new System.Drawing.Size(360, 73);
            this.tableLayoutPanel6.TabIndex = 34;
            // 
            // maxThresholdLabel
            // 
            this.maxThresholdLabel.AutoSize = true;
            this.maxThresholdLabel.Location = new System.Drawing.Point(3, 27);
            this.maxThresholdLabel.Name = "maxThresholdLabel";
            this.maxThresholdLabel.Size = new System.Drawing.Size(77, 13);
            this.maxThresholdLabel.TabIndex = 31;
            this.maxThresholdLabel.Text = "Threshold Max";
            this.maxThresholdLabel.Visible = false;
            // 
            // protectComboBox
            // 
            this.protectComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.protectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.protectComboBox.FormattingEnabled = true;
            this.protectComboBox.Items.AddRange(new object[] {
            "Protect lower",
            "Protect upper"});
            this.protectComboBox.Location = new System.Drawing.Point(145, 3);
            this.protectComboBox.Name = "protectComboBox";
            this.protectComboBox.Size = new System.Drawing.Size(212, 21);
            this.protectComboBox.TabIndex = 33;
            this.protectComboBox.SelectedIndexChanged += new System.EventHandler(this.protectComboBox_SelectedIndexChanged);
            // 
            // minThresholdLabel
            // 
            this.minThresholdLabel.AutoSize = true;
            this.minThresholdLabel.Location = new System.Drawing.Point(3, 0);
            this.minThresholdLabel.Name = "minThresholdLabel";
            this.minThresholdLabel.Size = new System.Drawing.Size(74, 13);
            this.minThresholdLabel.TabIndex = 29;
            this.minThresholdLabel.Text = "Threshold Min";
            this.minThresholdLabel.Visible = false;
            // 
            // minThresholdUpdown
            // 
            this.minThresholdUpdown.Location = new System.Drawing.Point(89, 3);
            this.minThresholdUpdown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.minThresholdUpdown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.minThresholdUpdown.Name = "minThresholdUpdown";
            this.minThresholdUpdown.Size = new System.Drawing.Size(50, 20);
            this.minThresholdUpdown.TabIndex = 30;
            this.minThresholdUpdown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.minThresholdUpdown.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.minThresholdUpdown.Visible = false;
            this.minThresholdUpdown.ValueChanged += new System.EventHandler(this.minThresholdUpdown_ValueChanged);
            // 
            // maxThresholdUpdown
            // 
            this.maxThresholdUpdown.Location = new System.Drawing.Point(89, 30);
            this.maxThresholdUpdown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.maxThresholdUpdown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.maxThresholdUpdown.Name = "maxThresholdUpdown";
            this.maxThresholdUpdown.Size = new System.Drawing.Size(50, 20);
            this.maxThresholdUpdown.TabIndex = 32;
            this.maxThresholdUpdown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.maxThresholdUpdown.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.maxThresholdUpdown.Visible = false;
            this.maxThresholdUpdown.ValueChanged += new System.EventHandler(this.maxThresholdUpdown_ValueChanged);
            // 
            // ThresholdControlPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tableLayoutPanel7);
            this.Name = "ThresholdControlPanel";
            this.Size = new System.Drawing.Size(372, 386);
            this.panelEx1.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.optionsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kernelUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.homotopicKernelUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minimumUpDown)).EndInit();
            this.unitsLayoutPanel.ResumeLayout(false);
            this.unitsLayoutPanel.PerformLayout();
            this.offsetLayoutPanel.ResumeLayout(false);
            this.offsetLayoutPanel.PerformLayout();
            this.typeLayoutPanel.ResumeLayout(false);
            this.typeLayoutPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minThresholdUpdown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxThresholdUpdown)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion
	}
}

/*
 * A WinForms panel that edits the ellipse regions of a linked ScatterPlot3D. A combo box picks an
 * ellipse, six float sliders set its position and scale, and a label manager picks the label whose
 * color it takes. Slider edits go out through plot.SetEllipse, and the plot's EllipseModified and
 * EllipseListModified events come back to rebuild the combo items and refresh the sliders.
 * selectedLabels is a per-ellipse list kept parallel to the combo items. isUpdating stops the
 * sliders from echoing values that the panel itself is writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views
{
    public class MeasurementClassification3DPanel : UserControl
    {
        /// <summary>
        /// Color given to ellipses whose stored label is null.
        /// </summary>
        static readonly Color UNLABELED_COLOR = Color.FromArgb(0, 0, 255);
        /// <summary>
        /// Divisor for slider step size: a range of -10 to 10 gives a step of 1.
        /// </summary>
        const float TRACK_BAR_INCREMENTS = 20f;
        /// <summary>
        /// Rows 0 and 1 hold the combo and the Add/Remove buttons, so the six sliders fill rows 2
        /// to 7.
        /// </summary>
        const int SLIDER_ROW_START = 2;

        #region Private Data

        ScatterPlot3D plot;
        FloatComboTrackBar xPosBar;
        FloatComboTrackBar yPosBar;
        FloatComboTrackBar zPosBar;
        FloatComboTrackBar xScaleBar;
        FloatComboTrackBar yScaleBar;
        FloatComboTrackBar zScaleBar;

        MiningLabelMgr labelMgr;
        LabelTemplate labelTmplt;

        Range xRange;
        Range yRange;
        Range zRange;

        /// <summary>
        /// True when the plot has at least one ellipse; it keeps Remove from acting on the
        /// placeholder combo item.
        /// </summary>
        bool hasItems;
        /// <summary>
        /// One label per ellipse, indexed like the combo items and the plot's ellipse list; null
        /// means unlabeled.
        /// </summary>
        List<ObjectLabel> selectedLabels = new List<ObjectLabel>();
        /// <summary>
        /// Set while the panel writes slider values itself, so BarValueChanged does not push them
        /// back into the plot.
        /// </summary>
        bool isUpdating;       

        IContainer components;
        TableLayoutPanel tableLayoutPanel;
        TableLayoutPanel tableLayoutPanel2;
        Button addButton;
        Button removeButton;
        ComboBox ellipsesDropDown;

        #endregion

        /// <summary>
        /// Maps the range onto the position slider's min and max but only the scale slider's max,
        /// since scale keeps its minimum of 0. It then recomputes both step sizes; an equal range
        /// is ignored.
        /// </summary>
        public Range XRange
        {
            get { return xRange; }

            set
            {
                if (xRange != value)
                {
                    xRange = value;
                    xPosBar.Minimum = xRange.Min;
                    xPosBar.Maximum = xRange.Max;
                    xScaleBar.Maximum = xRange.Max;
                    UpdateIncrement(xPosBar);
                    UpdateIncrement(xScaleBar);
                }
            }
        }

        public Range YRange
        {
            get { return yRange; }

            set
            {
                if (yRange != value)
                {
                    yRange = value;
                    yPosBar.Minimum = yRange.Min;
                    yPosBar.Maximum = yRange.Max;
                    yScaleBar.Maximum = yRange.Max;
                    UpdateIncrement(yPosBar);
                    UpdateIncrement(yScaleBar);
                }
            }
        }

        public Range ZRange
        {
            get { return zRange; }

            set
            {
                if (zRange != value)
                {
                    zRange = value;
                    zPosBar.Minimum = zRange.Min;
                    zPosBar.Maximum = zRange.Max;
                    zScaleBar.Maximum = zRange.Max;
                    UpdateIncrement(zPosBar);
                    UpdateIncrement(zScaleBar);
                }
            }
        }

        /// <summary>
        /// Detaches the old plot's events before attaching the new one; setting null just unlinks.
        /// </summary>
        public ScatterPlot3D LinkedPlot
        {
            get { return plot; }

            set
            {
                if (plot != value)
                {
                    UnhookCurrentPlot();
                    plot = value;
                    if (plot != null)
                        HookupCurrentPlot();
                }
            }
        }

        #region Construction

        public MeasurementClassification3DPanel()
        {
            InitializeComponent();

            PostInit();
        }

        /// <summary>
        /// Runs after InitializeComponent because the sliders and label manager are placed into
        /// rows that the designer layout creates. Position sliders start at -1..1 with step 0.1 and
        /// value 0; scale sliders start at 0..1 with step 0.05 and value 1.
        /// </summary>
        void PostInit()
        {
            // Selected before the handler is attached, so choosing the placeholder does not run
            // it.
            ellipsesDropDown.SelectedIndex = 0;
            ellipsesDropDown.SelectedIndexChanged += ellipsesDropDown_SelectedIndexChanged;

            xPosBar = new FloatComboTrackBar(-1, 1, 0.1f, 0);
            tableLayoutPanel.Controls.Add(xPosBar, 0, SLIDER_ROW_START);
            xPosBar.ValueChanged += BarValueChanged;

            yPosBar = new FloatComboTrackBar(-1, 1, 0.1f, 0);
            tableLayoutPanel.Controls.Add(yPosBar, 0, SLIDER_ROW_START + 1);
            yPosBar.ValueChanged += BarValueChanged;

            zPosBar = new FloatComboTrackBar(-1, 1, 0.1f, 0);
            tableLayoutPanel.Controls.Add(zPosBar, 0, SLIDER_ROW_START + 2);
            zPosBar.ValueChanged += BarValueChanged;

            xScaleBar = new FloatComboTrackBar(0, 1, 0.05f, 1.0f);
            tableLayoutPanel.Controls.Add(xScaleBar, 0, SLIDER_ROW_START + 3);
            xScaleBar.ValueChanged += BarValueChanged;

            yScaleBar = new FloatComboTrackBar(0, 1, 0.05f, 1.0f);
            tableLayoutPanel.Controls.Add(yScaleBar, 0, SLIDER_ROW_START + 4);
            yScaleBar.ValueChanged += BarValueChanged;

            zScaleBar = new FloatComboTrackBar(0, 1, 0.05f, 1.0f);
            tableLayoutPanel.Controls.Add(zScaleBar, 0, SLIDER_ROW_START + 5);
            zScaleBar.ValueChanged += BarValueChanged;

            labelTmplt = new LabelTemplate();
            labelMgr = new MiningLabelMgr(true);
            labelMgr.Dock = DockStyle.Fill;
            labelMgr.Template = labelTmplt;
            labelMgr.ShowMode = MiningLabelMgr.ShowMode_e.CREATE;

            // The last row has the 100% style, so the label manager takes the remaining height.
            tableLayoutPanel.Controls.Add(labelMgr, 0, tableLayoutPanel.RowCount - 1);
            labelMgr.SelectionChanged += labelMgr_SelectionChanged;
        }

        void labelMgr_SelectionChanged(object sender, EventArgs e)
        {
            UpdateEllipseForLabelSelection();
        }

        /// <summary>
        /// Any slider change rebuilds the whole ellipse from all six sliders plus the current label
        /// color and replaces the selected ellipse in the plot.
        /// </summary>
        void BarValueChanged(object sender, EventArgs e)
        {
            if (!isUpdating && IsValidEllipseSelected())
                plot.SetEllipse(ellipsesDropDown.SelectedIndex, CreateEllipseFromBarValues());
        }

        void ellipsesDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsValidEllipseSelected())
                UpdateForSelectedEllipse();
        }

        /// <summary>
        /// Plot events may arrive off the UI thread, so the call is re-posted with BeginInvoke
        /// before any control is touched.
        /// </summary>
        void HandleEllipseModified(EllipseModifiedEvent args)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Proc<EllipseModifiedEvent>(HandleEllipseModified), args);
                return;
            }

            if (args.Type == EllipseModifiedEvent.ModType.Added)
            {
                ReadOnlyCollection<Ellipse3DPlotRegion> list = plot.GetReadOnlyEllipseList();

                // A count of 1 means this is the first ellipse and the combo holds only the
                // placeholder. For example, items are cleared, "Ellipse 0" is added and index 0 is
                // selected.
                if (list.Count == 1)
                {
                    ellipsesDropDown.Items.Clear();
                }

                ellipsesDropDown.Items.Add("Ellipse " + (list.Count - 1));
                if (labelMgr.Labels.Count == 0)
                {
                    selectedLabels.Add(null);
                }
                else
                {
                    selectedLabels.Add(labelMgr.Labels[0] as ObjectLabel);
                }

                // Changing SelectedIndex raises SelectedIndexChanged, which loads the new ellipse
                // into the sliders.
                ellipsesDropDown.SelectedIndex = list.Count - 1;
            }
            else if (args.Type == EllipseModifiedEvent.ModType.Removed)
            {
                selectedLabels.RemoveAt(args.Index);
                ellipsesDropDown.Items.RemoveAt(args.Index);
                if (ellipsesDropDown.Items.Count == 0)
                {
                    ellipsesDropDown.Items.Add("<No Regions>");
                }
                // The selection moves to the next ellipse, or to the last one when the removed
                // ellipse was at the end; with none left the placeholder is selected.
                ellipsesDropDown.SelectedIndex = Math.Min(args.Index, ellipsesDropDown.Items.Count - 1);
            }

            hasItems = plot.GetReadOnlyEllipseList().Count > 0;

            // Refreshes the sliders when the changed index is now selected. For example, removing
            // index 1 of 3 leaves index 1 selected, now holding the former third ellipse.
            if (args.Index == ellipsesDropDown.SelectedIndex && IsValidEllipseSelected())
            {
                isUpdating = true;
                UpdateForSelectedEllipse();
                isUpdating = false;
            }
        }

        /// <summary>
        /// Rebuilds all combo items and labels from the plot's full list. Every ellipse gets the
        /// label manager's currently selected label. An empty list leaves only a placeholder item
        /// and hasItems false.
        /// </summary>
        void HandleEllipseListModified(object sender, EllipseListModifiedEventArgs args)
        {
            // selectedLabels is rebuilt together with the combo items so its indices match the combo.
            selectedLabels.Clear();
            ellipsesDropDown.Items.Clear();

            int count = 0;
            foreach (Ellipse3DPlotRegion region in args.List)
            {
                ellipsesDropDown.Items.Add("Ellipse " + count++);
                selectedLabels.Add(labelMgr.SelectedLabel);
            }

            if (args.List.Count > 0)
            {
                hasItems = true;
                ellipsesDropDown.SelectedIndex = 0;
            }
            else
            {
                hasItems = false;
                ellipsesDropDown.Items.Add("<No >");
            }
        }

        /// <summary>
        /// The new ellipse fills the chart. With a range from (0,0,0) to (10,20,4), the center is
        /// (5,10,2) and the half-extent scale is (5,10,2). It starts red and is then recolored from
        /// the current label selection.
        /// </summary>
        void addButton_Click(object sender, EventArgs e)
        {
            Ellipse3DPlotRegion region;

            if (plot != null)
            {
                Point3F center = (plot.ChartRangeEnd + plot.ChartRangeStart) / 2;
                Point3F scale = (plot.ChartRangeEnd - plot.ChartRangeStart) / 2;
                region = new Ellipse3DPlotRegion(center, scale, Color.Red);
            }
            else
            {
                region = new Ellipse3DPlotRegion();
            }

            AddEllipse(region);

            UpdateEllipseForLabelSelection();
        }

        /// <summary>
        /// Only asks the plot to remove; the combo item and label entry are dropped later by the
        /// Removed branch of HandleEllipseModified.
        /// </summary>
        void removeButton_Click(object sender, EventArgs e)
        {
            if (hasItems)
            {
                int index = ellipsesDropDown.SelectedIndex;
                RemoveEllipse(index);
            }
        }

        #endregion

        void UpdateIncrement(FloatComboTrackBar trackBar)
        {
            // For example, a range of 0 to 1 gives a step of 0.05.
            trackBar.Increment = (trackBar.Maximum - trackBar.Minimum) / TRACK_BAR_INCREMENTS;
        }

        /// <summary>
        /// Enables the plot's ellipse controls and subscribes to its events; UnhookCurrentPlot
        /// reverses both.
        /// </summary>
        void HookupCurrentPlot()
        {
            plot.EllipseControlsEnabled = true;
            plot.EllipseModified += HandleEllipseModified;
            plot.EllipseListModified += HandleEllipseListModified;
        }

        void UnhookCurrentPlot()
        {
            if (plot != null)
            {
                plot.EllipseControlsEnabled = false;
                plot.EllipseModified -= HandleEllipseModified;
                plot.EllipseListModified -= HandleEllipseListModified;
            }
        }

        /// <summary>
        /// Stores the label manager's selection for the selected ellipse. It then replaces that
        /// ellipse with one of the same geometry in the label's color, or in UNLABELED_COLOR when
        /// the selection is null.
        /// </summary>
        void UpdateEllipseForLabelSelection()
        {
            if (IsValidEllipseSelected())
            {
                selectedLabels[ellipsesDropDown.SelectedIndex] = labelMgr.SelectedLabel;
                Color color = (selectedLabels[ellipsesDropDown.SelectedIndex] == null)
                    ? UNLABELED_COLOR
                    : selectedLabels[ellipsesDropDown.SelectedIndex].Color;
                Ellipse3DPlotRegion region = new Ellipse3DPlotRegion(GetCurrentlySelectedEllipse().Ellipse, color);
                plot.SetEllipse(ellipsesDropDown.SelectedIndex, region);
            }
        }

        /// <summary>
        /// Tells the plot which ellipse is selected and copies its geometry into the sliders under
        /// isUpdating. It then syncs labels: a stored label still in the manager is reselected;
        /// otherwise the first label is stored and selected; with no labels null is stored.
        /// </summary>
        void UpdateForSelectedEllipse()
        {
            Ellipse3DPlotRegion region = GetCurrentlySelectedEllipse();

            isUpdating = true;
            if (plot != null)
            {
                plot.SelectedEllipseIndex = ellipsesDropDown.SelectedIndex;
            }
            xPosBar.Value = region.Ellipse.Position.X;
            yPosBar.Value = region.Ellipse.Position.Y;
            zPosBar.Value = region.Ellipse.Position.Z;
            xScaleBar.Value = region.Ellipse.Scale.X;
            yScaleBar.Value = region.Ellipse.Scale.Y;
            zScaleBar.Value = region.Ellipse.Scale.Z;

            if (labelMgr.Labels.Contains(selectedLabels[ellipsesDropDown.SelectedIndex]))
            {
                labelMgr.SelectedLabel = selectedLabels[ellipsesDropDown.SelectedIndex];
            }
            else if (labelMgr.Labels.Count > 0)
            {
                selectedLabels[ellipsesDropDown.SelectedIndex] = (ObjectLabel)labelMgr.Labels[0];
                labelMgr.SelectedLabel = (ObjectLabel)labelMgr.Labels[0];
            }
            else
            {
                selectedLabels[ellipsesDropDown.SelectedIndex] = null;
            }

            isUpdating = false;
        }

        /// <summary>
        /// Color follows the label manager's current selection, not the stored per-ellipse label.
        /// </summary>
        Ellipse3DPlotRegion CreateEllipseFromBarValues()
        {
            Point3F position = new Point3F(xPosBar.Value, yPosBar.Value, zPosBar.Value);
            Point3F scale = new Point3F(xScaleBar.Value, yScaleBar.Value, zScaleBar.Value);
            Color color = (labelMgr.SelectedLabel != null) ? labelMgr.SelectedLabel.Color : UNLABELED_COLOR;
            return new Ellipse3DPlotRegion(position, scale, color);
        }

        /// <summary>
        /// Does nothing without a linked plot, so the region built by the Add button is then
        /// discarded.
        /// </summary>
        void AddEllipse(Ellipse3DPlotRegion region)
        {
            if (plot == null)
                return;
            plot.AddEllipse(region);
            // selectedLabels gets one entry per added ellipse, the first label or null, unless the
            // Added handler already gave it one, so it stays the same length as the plot's list.
            if (selectedLabels.Count >= plot.GetReadOnlyEllipseList().Count)
                return;
            if (labelMgr.Labels.Count == 0)
            {
                selectedLabels.Add(null);
            }
            else
            {
                selectedLabels.Add(labelMgr.Labels[0] as ObjectLabel);
            }
        }

        void RemoveEllipse(int index)
        {
            if (plot != null)
                plot.RemoveEllipse(index);
        }

        /// <summary>
        /// True only when a plot is linked and the combo index lies inside the plot's list. For
        /// example, the placeholder at index 0 with an empty list fails.
        /// </summary>
        bool IsValidEllipseSelected()
        {
            return plot != null && ellipsesDropDown.SelectedIndex >= 0 && ellipsesDropDown.SelectedIndex < plot.GetReadOnlyEllipseList().Count;
        }

        /// <summary>
        /// With no combo items, returns a default region. Otherwise it indexes the plot's list
        /// directly, so callers check IsValidEllipseSelected first.
        /// </summary>
        Ellipse3DPlotRegion GetCurrentlySelectedEllipse()
        {
            if (ellipsesDropDown.Items.Count == 0)
                return new Ellipse3DPlotRegion();

            ReadOnlyCollection<Ellipse3DPlotRegion> ellipses = plot.GetReadOnlyEllipseList();

            return ellipses[ellipsesDropDown.SelectedIndex];
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: row 0 holds the combo (27px) and row 1 the buttons (32px). Rows 2 to 7
        /// are 35px slider rows and row 8 takes the rest. The combo starts with only the
        /// placeholder item.
        /// </summary>
        void InitializeComponent()
        {
            tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            addButton = new Button();
            removeButton = new Button();
            ellipsesDropDown = new ComboBox();
            tableLayoutPanel.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(tableLayoutPanel2, 0, 1);
            tableLayoutPanel.Controls.Add(ellipsesDropDown, 0, 0);
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Location = new Point(0, 0);
            tableLayoutPanel.Margin = new Padding(0);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 9;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel.Size = new Size(207, 329);
            tableLayoutPanel.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.Controls.Add(addButton, 0, 0);
            tableLayoutPanel2.Controls.Add(removeButton, 1, 0);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new Point(0, 27);
            tableLayoutPanel2.Margin = new Padding(0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.Size = new Size(207, 32);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // addButton
            // 
            addButton.Anchor = AnchorStyles.Top;
            addButton.Location = new Point(18, 3);
            addButton.Name = "addButton";
            addButton.Size = new Size(66, 23);
            addButton.TabIndex = 0;
            addButton.Text = "Add";
            addButton.UseVisualStyleBackColor = true;
            addButton.Click += addButton_Click;
            // 
            // removeButton
            // 
            removeButton.Anchor = AnchorStyles.Top;
            removeButton.Location = new Point(122, 3);
            removeButton.Name = "removeButton";
            removeButton.Size = new Size(66, 23);
            removeButton.TabIndex = 1;
            removeButton.Text = "Remove";
            removeButton.UseVisualStyleBackColor = true;
            removeButton.Click += removeButton_Click;
            // 
            // ellipsesDropDown
            // 
            ellipsesDropDown.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ellipsesDropDown.DropDownStyle = ComboBoxStyle.DropDownList;
            ellipsesDropDown.FormattingEnabled = true;
            ellipsesDropDown.Items.AddRange(new object[] { "<No Regions>" });
            ellipsesDropDown.Location = new Point(3, 3);
            ellipsesDropDown.Name = "ellipsesDropDown";
            ellipsesDropDown.Size = new Size(201, 21);
            ellipsesDropDown.TabIndex = 1;
            // 
            // MeasurementClassification3DPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(tableLayoutPanel);
            this.Name = "MeasurementClassification3DPanel";
            this.Size = new Size(207, 329);
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

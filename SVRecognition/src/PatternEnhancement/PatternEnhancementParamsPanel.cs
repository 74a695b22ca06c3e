/*
 * Builds and runs a side panel for pattern enhancement parameters. Init binds it to a source
 * image, an output image and a field viewer, then rebuilds a table layout row by row: a preview
 * checkbox, an operation drop-down, a source thumbnail, a filter size track bar with its label,
 * and the execute button. Each control gets a new row style just before it is added. reset tears
 * that layout down and runs at the start of Init, so a repeated Init rebuilds the rows instead of
 * appending to the old ones. Z/T frame syncs redraw the thumbnails, and dragging the input
 * thumbnail offers the source image to drop targets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;

// ReSharper disable once CheckNamespace
namespace ValbeVio.SVRecognition.PatternEnhancement {
    class PatternEnhancementParamsPanel : FendevoOpParamsPanel {
        
        /// <summary>
        /// Key under which this panel takes and releases the controls panel lock on the object
        /// explorer.
        /// </summary>
        private const string CPLS = "Pattern Enhancement...";
        // common UI widgets
        protected ComboBox opComboBox;
        protected PanelEx toggleImageButton;

        /// <summary>
        /// Either the viewer passed to Init or, when none is passed, the viewer of the parent
        /// RecognitionFrame.
        /// </summary>
        protected FieldViewer viewer;
        /// <summary>
        /// Set only when Init has to look up the parent RecognitionFrame; toggleImageButton_Click
        /// does nothing while it is null.
        /// </summary>
        protected RecognitionFrame frame;

        /// <summary>
        /// ExecuteOp returns false while either this or output is null.
        /// </summary>
        protected DravoNia.Imaging.Image source;
        protected DravoNia.Imaging.Image output;
        protected PictureBox inputPanel;
        protected PictureBox outputPanel;
        protected FloatComboTrackBar filterSizeTrackBar;
        /// <summary>
        /// True once Init has found a viewer and started building rows; reset does nothing until
        /// then.
        /// </summary>
        protected bool initialized;
        /// <summary>
        /// Raised with null event args from the track bar handler; Init sets the starting value
        /// before attaching that handler, so the initial value does not raise it.
        /// </summary>
        public event EventHandler FilterSizeValueChanged;

        public DravoNia.Imaging.Image InputImage {
            get { return source; }
        }

        public DravoNia.Imaging.Image OutputImage {
            get { return output; }
        }

        public PictureBox InputPanel {
            get { return inputPanel; }
        }

        public PictureBox OutputPanel {
            get { return outputPanel; }
        }

        /// <summary>
        /// Reads and writes the track bar directly, so it throws a NullReferenceException if used
        /// before Init has created the track bar.
        /// </summary>
        public float FilterSize {
            get { return filterSizeTrackBar.Value; }
            set {  filterSizeTrackBar.Value = value; }
        }
        /// <summary>
        /// The getter parses the combo box text back to the enum by name, while the setter uses the
        /// enum's integer value as an index, which relies on the values being numbered 0, 1, 2 and
        /// so on in the order Init lists them.
        /// </summary>
        public PatternEnhancementOperation SelectedOperation {
            get {
                PatternEnhancementOperation op =
                    (PatternEnhancementOperation)
                    Enum.Parse(typeof(PatternEnhancementOperation), opComboBox.SelectedItem.ToString());
                return op;

            }
            set {
                // Captured before the assignment, because afterwards the comparison would always
                // be true.
                bool wasIndexSelected = (opComboBox.SelectedIndex == (int)value);
                opComboBox.SelectedIndex = (int)value;
                // if same item, then force event handler
                if (wasIndexSelected) {
                    opComboBox_SelectedValueChanged(opComboBox, null);
                }
            }
        }
        // clean up UI state after ROI creation
        protected void reset() {
            // do nothing if not initialized
            if (!initialized) {
                return;
            }

            if (MainForm.Instance.ActiveMdiChild is IViewerForm) {
                ((IViewerForm)MainForm.Instance.ActiveMdiChild).Viewer.ActiveOverlay = null;
            }
            // Drops the current operation and its operands, then empties the table including its
            // row styles, so the next Init numbers rows from zero again.
            fendevoOp = null;
            operandsSource.Clear();
            panel.Controls.Clear();
            panel.RowStyles.Clear();
            initialized = false;
        }

        protected override void InitializeComponent() {
            Title = "Pattern Enhancement";
            base.InitializeComponent();
        }

        /// <summary>
        /// Passing no viewer makes Init look it up through the parent RecognitionFrame.
        /// </summary>
        public void Init(DravoNia.Imaging.Image source, DravoNia.Imaging.Image dest) {
            Init(source, dest, null);
        }

        /// <summary>
        /// source and output are stored before reset and before any viewer check, so they change
        /// even when Init stops early.
        /// </summary>
        public void Init(DravoNia.Imaging.Image source, DravoNia.Imaging.Image dest, FieldViewer viewer) {
            this.source = source;
            this.output = dest;

            SuspendLayout();

            // Runs before initialized is set, so it clears the controls of an earlier Init and
            // leaves a first call untouched.
            reset();
         
            this.viewer = viewer;
            // Without an explicit viewer the panel must sit inside a RecognitionFrame; otherwise
            // layout is resumed and Init stops with no controls built and initialized still false.
            if (viewer == null) {
                this.frame = MainForm.GetParentForm(this) as RecognitionFrame;
                if (frame == null) {
                    ResumeLayout();
                    return;
                }
                this.viewer = frame.Viewer;
            }

            // Clears any image substitution on the viewer and registers the panel with the
            // viewer's guide at status priority.
            this.viewer.ImageSubstitutionTag = null;
            this.viewer.Guide.Add(this, DravoNia.Imaging.SyncPriority.Status);


            initialized = true;

            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new System.Drawing.Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;
            // Detaching before attaching keeps a single handler even when Init runs more than
            // once.
            previewCheckbox.CheckedChanged -= previewCheckbox_CheckedChanged;
            previewCheckbox.CheckedChanged += previewCheckbox_CheckedChanged;
            previewCheckbox.Visible = true;
            previewCheckbox.Enabled = true;
            // The preview flag starts from whatever state the checkbox already has rather than
            // from a fixed default.
            preview = previewCheckbox.Checked;

            // operation type selection
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Because each row style is added just before its control, RowStyles.Count - 1 is that
            // control's row; on a fresh layout the checkbox lands in row 0 and the combo box in
            // row 1.
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);
            opComboBox = new ComboBox();
            opComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            opComboBox.Sorted = false;
            // One item per enum value, stored as its name, which is the text SelectedOperation
            // parses back.
            Array ops = Enum.GetValues(typeof(PatternEnhancementOperation));
            for (int x = 0; x < ops.Length; ++x) {
                opComboBox.Items.Add(ops.GetValue(x).ToString());
            }
            // Index 0 is chosen before the handler is attached, so this assignment does not run
            // the handler; Init runs it explicitly further down.
            opComboBox.SelectedIndex = 0;
            opComboBox.SelectedValueChanged += new EventHandler(opComboBox_SelectedValueChanged);
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(opComboBox, 0, panel.RowStyles.Count - 1);

            //Input image display
            inputPanel = AddImage(source, "Original Image");

            //Filter Size Track bar
            filterSizeTrackBar = new FloatComboTrackBar();
            // The range is 1.0 to 5.0 in 0.1 steps, which gives 41 possible sizes, and the bar
            // starts at the minimum.
            filterSizeTrackBar.Value = 1.0f;
            filterSizeTrackBar.Minimum = 1.0f;
            filterSizeTrackBar.Maximum = 5.0f;
            filterSizeTrackBar.Increment = 0.1f;
            filterSizeTrackBar.Dock = DockStyle.Bottom; 
            filterSizeTrackBar.Anchor = AnchorStyles.None;
            filterSizeTrackBar.ValueChanged += new EventHandler(filterSizeTrackBar_ValueChanged);
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(filterSizeTrackBar, 0, panel.RowStyles.Count - 1);
            // The label row is added after the track bar row, so it sits below the bar.
            PanelEx filterSizeLabel = new PanelEx();
            filterSizeLabel.ApplyLabelStyle();
            filterSizeLabel.Height = 24;
            filterSizeLabel.Dock = DockStyle.Top;
            filterSizeLabel.Anchor = AnchorStyles.None;
            filterSizeLabel.Text = "Filter Size";
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(filterSizeLabel, 0, panel.RowStyles.Count - 1);

            // Runs the selection handler once for the initial item, since the handler was attached
            // only after index 0 was selected.
            opComboBox_SelectedValueChanged(opComboBox, null);

            // create execute button
            if (executeButton == null) {
                executeButton = new ButtonX();
                executeButton.Size = new System.Drawing.Size(60, 25);
                executeButton.Click += executeButton_Click;
            }
            executeButton.Tag = null;

            // create cancel button
            if (cancelButton == null) {
                cancelButton = new PanelEx();
                cancelButton.Text = "Cancel";
                cancelButton.ApplyButtonStyle();
                cancelButton.Size = new System.Drawing.Size(60, 25);
            }
            // To maintain consistency with the behavior of other tools, the cancel button only applies to modifying historical calculations.
            cancelButton.Enabled = (ViewMode != OpViewMode.PINNED);

            // The buttons panel takes the last row with a 100 percent style, so it fills the
            // height left below the auto-sized rows.
            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            buttonsPanel.Controls.Add(executeButton, 0, 0);
            buttonsPanel.Dock = DockStyle.Top;
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.Controls.Add(buttonsPanel, 0, panel.RowStyles.Count - 1);

            // refresh
            ViewMode = opViewMode;

            ResumeLayout();
        }

        /// <summary>
        /// Forwards track bar changes to FilterSizeValueChanged with this panel as sender; nothing
        /// happens when there are no subscribers.
        /// </summary>
        private void filterSizeTrackBar_ValueChanged(object sender, EventArgs e) {
            if (FilterSizeValueChanged != null) {
                FilterSizeValueChanged(this, null);
            }
        }

        /// <summary>
        /// Returns early when no item is selected or when the active MDI child is not a viewer
        /// form; it reads the viewer from the active window, not from the viewer field set by Init.
        /// </summary>
        private void opComboBox_SelectedValueChanged(object sender, EventArgs e) {
            if (opComboBox.SelectedItem == null) {
                return;
            }

            if (!(MainForm.Instance.ActiveMdiChild is IViewerForm)) {
                return;
            }
            FieldViewer viewer = ((IViewerForm) MainForm.Instance.ActiveMdiChild).Viewer;

            Size dsize = viewer.ActiveFov.BaseGrid;
            int width = dsize.Width;
            int height = viewer.ActiveFov.BaseGrid.Height;

            PatternEnhancementOperation op =
                (PatternEnhancementOperation) Enum.Parse(typeof (PatternEnhancementOperation), opComboBox.SelectedItem.ToString());

        }

        /// <summary>
        /// Base handling always runs first; the thumbnails are redrawn only for ZT seek contexts
        /// and only when both picture boxes exist, using the guide's current Z and T.
        /// </summary>
        protected override void OnFrameSync(DravoNia.Imaging.FrameDims dims, DravoNia.Imaging.SeekContext context) {
            base.OnFrameSync(dims, context);

            // only sync on spatial updates
            if (context != DravoNia.Imaging.SeekContext.ZT || inputPanel == null || outputPanel == null) {
                return;
            }

            // display source image 
            inputPanel.Image = ImageVis.ToBitmap(source, Guide.Z, Guide.T, OnMissing.ReturnNull);
            outputPanel.Image = ImageVis.ToBitmap(output, Guide.Z, Guide.T, OnMissing.ReturnNull);
        }

        // deactivate panel if field viewer changes
        void HandleFrameDeactivate(Object sender, EventArgs e) {
            SuspendLayout();

            // release the controls panel lock
            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);

            // if controls panel is locked and tab does not exist, just disable panel
            if (!MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab()) {

                Disable();
                ResumeLayout();
                return;
            }

            // cleanup other controls
            reset();

            ResumeLayout();
        }

        /// <summary>
        /// Releases the lock and tries to reset the control tab without checking whether that
        /// worked, then disables the panel and turns preview off.
        /// </summary>
        public void Disable() {

            // release the controls panel lock
            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);

            // force closure if possible          
            MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab();

            Enabled = false;
            Preview = false;
        }

        /// <summary>
        /// Only re-enables the panel; it does not take the lock again or rebuild any controls.
        /// </summary>
        public void Enable() {
            if (!Enabled) {
                Enabled = true;
            }
        }
        
        // add a PictureBox containing the given image
        private PictureBox AddImage(DravoNia.Imaging.Image image, string text) {
            // add image
            PictureBox debugImage = new PictureBox();
            // Each image uses three rows: an auto row for the picture, an auto row for its title
            // below it, and a 10-pixel absolute spacer row with no control in it.
            debugImage.SizeMode = PictureBoxSizeMode.Zoom;
            debugImage.Size = new System.Drawing.Size(75, 75);
            debugImage.AllowDrop = true;
            // The drag and drop handlers come from the base class; the MouseMove override below
            // starts a drag only for inputPanel.
            debugImage.DragEnter += fieldPanel_DragEnter;
            debugImage.DragDrop += fieldPanel_DragDrop;
            debugImage.MouseDown += fieldPanel_MouseDown;
            debugImage.MouseMove += fieldPanel_MouseMove;
            debugImage.Dock = DockStyle.Bottom;
            debugImage.Anchor = AnchorStyles.None;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(debugImage, 0, panel.RowStyles.Count - 1);

            // Rendered once at the viewer's current Z and T and scaled to the 75 by 75 box; this
            // uses the viewer field, so Init must set it before calling AddImage.
            debugImage.Image = ImageVis.ToBitmap(image, viewer.Z, viewer.T, debugImage.Size, null, OnMissing.ReturnNull);
            Magnifier.AddMagnifiedControl(debugImage);

            // add label
            PanelEx debugImageTitle = new PanelEx();
            debugImageTitle.ApplyLabelStyle();
            debugImageTitle.Text = text;
            debugImageTitle.Height = 24;
            debugImageTitle.Dock = DockStyle.Top;
            debugImageTitle.Anchor = AnchorStyles.None;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(debugImageTitle, 0, panel.RowStyles.Count - 1);

            //add spacer
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10.0f));

            return debugImage;
        }

        /// <summary>
        /// Returns false when source or output is null; an exception is logged through Msg.Debug
        /// and also yields false.
        /// </summary>
        public override bool ExecuteOp(bool finalOutput) {
            if (source == null || output == null) {
                return false;
            }
            try {
                return true;
            }
            catch (Exception e) {
                Msg.Debug(e);
                return false;
            }
          
        }

        /// <summary>
        /// A drag starts only when the pointer leaves a DragSize rectangle centred on the
        /// mouse-down point; with a 4 by 4 drag size and mouse-down at (20, 20), the rectangle
        /// covers 18 up to but not including 22 on both axes, so a move to (23, 20) starts the
        /// drag.
        /// </summary>
        protected override void fieldPanel_MouseMove(object sender, MouseEventArgs e) {
            // check for drag
            if (e.Button == MouseButtons.Left && sender == inputPanel) {
                // ignore if drag moves less than drag size
                Size size = SystemInformation.DragSize;
                Rectangle dragBoundary = new Rectangle(new Point(mouseDownLocation.X - (size.Width / 2), mouseDownLocation.Y - (size.Height / 2)), size);

                if (!dragBoundary.Contains(e.X, e.Y)) {
                    try {
                        // The source image is offered under the "image" format with the copy
                        // effect, and any failure is reported through Msg instead of being thrown.
                        DoDragDrop(new DataObject("image", source), DragDropEffects.Copy);
                    } catch (Exception ex) {
                        Msg.ErrorWithData("Exception encountered during drag-drop operation.", ex);
                    }

                }
            }
        }

        /// <summary>
        /// Works only when Init found the viewer through a RecognitionFrame; each click flips
        /// between no substitution (null tag) and the pattern enhancement output tag.
        /// </summary>
        private void toggleImageButton_Click(object sender, EventArgs e) {
            if (frame == null) {
                return;
            }

            // toggle viewer substitution
            if (viewer.ImageSubstitutionTag != null) {
                viewer.ImageSubstitutionTag = null;
                return;
            }


            viewer.ImageSubstitutionTag = PatternEnhancement.PatternEnhancementOutputTag;
        }
    }
}

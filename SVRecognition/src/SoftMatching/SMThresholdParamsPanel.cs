/*
 * Thresholds a source image into a destination mask and previews the result live on a field
 * viewer. Init or InitAtLocation clears earlier state, binds the viewer, rebuilds the layout and
 * wires a ThresholdControlPanel whose change events call previewOp. previewOp copies the current
 * parameters into recentParams and signals one background worker through an AutoResetEvent. The
 * worker marshals ProcessExecuteOp onto the UI thread, which renders into output and installs a
 * red overlay bitmap on the viewer. Preview follows the control panel only after a successful
 * Init, and Dispose interrupts and joins the worker before closing the event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.RalnoTec;
using DravoNia.Imaging;
using System.Threading;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.SoftMatching
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
        "CA1303:Do not pass literals as localized parameters")]
    [Obsolete("This class contains code that is not suitable for all audiences.")]
    public class SMThresholdParamsPanel : FendevoOpParamsPanel, IDisposable
    {
        /// <summary>
        /// Upper limit on width times height for GetOutputBitmap; a 3000 by 3000 output (exactly
        /// 9,000,000) is still drawn, while 3001 by 3000 gets null.
        /// </summary>
        const int MAX_IMAGE_SIZE = 9000000;

        /// <summary>
        /// Auto-reset, so each Set wakes the worker at most once; several Sets made before the
        /// worker wakes collapse into one render that uses the latest recentParams.
        /// </summary>
        AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Created by the first previewOp call made while Preview is on, then reused; Dispose
        /// interrupts and joins it.
        /// </summary>
        Thread thresholdThread;

        /// <summary>
        /// Makes Dispose run its body once, even if both the finalizer and an explicit call reach
        /// it.
        /// </summary>
        bool isDisposed;

        /// <summary>
        /// Copy of Params taken in previewOp just before signalling the worker; ExecuteOp renders
        /// with this rather than reading the control panel.
        /// </summary>
        ThresholdParams recentParams;

        protected PanelEx showEnhancedButton;

        #region Constructor

        protected FieldViewer viewer;
        protected RecognitionFrame frame;

        protected Image source = null;
        protected Image output = null;

        protected PictureBox inputPanel;
        protected PictureBox outputPanel;

        protected ThresholdControlPanel controlPanel;

        /// <summary>
        /// Set to true only after an Init method finds a viewer, an active field and both images;
        /// reset sets it back to false, and the Preview property reads it.
        /// </summary>
        protected bool initialized = false;
        /// <summary>
        /// When false, ExecuteOp still renders into output but leaves the outputPanel thumbnail as
        /// it was.
        /// </summary>
        protected bool updateOutputPanel = true;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ThresholdParams Params
        {
            // Before an Init method creates controlPanel the getter returns null and the setter
            // discards the value, so starting parameters belong in the Init argument instead.
            get
            {
                if (controlPanel == null)
                    return null;
                else
                    return controlPanel.ThresholdParams;
            }
            set
            {
                if (controlPanel == null)
                    return;
                else
                    controlPanel.ThresholdParams = value;
            }
        }

        public Image InputImage
        {
            get { return source; }
        }

        public Image OutputImage
        {
            get { return output; }
        }

        public Bitmap GetOutputBitmap()
        {
            // Zero area or more than MAX_IMAGE_SIZE pixels yields null; otherwise the current Z
            // and T plane is drawn at full size, with translucent red (alpha 180 of 255) passed as
            // the colour.
            int size = output.Width * output.Height;
            if (size < 1 || size > MAX_IMAGE_SIZE)
                return null;
            Rectangle toDraw = new Rectangle(0, 0, output.Width, output.Height);

            if (viewer != null)
                return
                    ImageVis.ToBitmap(
                    output,
                    viewer.Z, viewer.T,
                    toDraw, toDraw.Size,
                    Color.FromArgb(180, 255, 0, 0),
                    OnMissing.ReturnBlank);
            else
                return null;
        }

        public PictureBox InputPanel
        {
            get { return this.inputPanel; }
        }

        public PictureBox OutputPanel
        {
            get { return this.outputPanel; }
        }

        #endregion

        #region Overrides

        public override bool Preview
        {
            get
            {
                // Once initialized, the control panel's On switch decides; before that, the base
                // value is reported.
                if (initialized)
                    return controlPanel.On;
                else
                    return base.Preview;
            }
            set
            {
                // The setter writes both the control panel and the base, so the two agree after
                // initialization.
                if (initialized)
                    controlPanel.On = value;

                base.Preview = value;
            }
        }

        public bool UpdateOutputPanel
        {
            get { return updateOutputPanel; }
            set { updateOutputPanel = value; }
        }

        #endregion

        #region Optional stuff, like crappy functionality

        /// <summary>
        /// C's the label used for the DotNetBar panel used when displaying the control panel.
        /// </summary>
        protected string CPLS = "Confidence mapping...";

        /// <summary>
        /// Initializes a new instance of the <see cref="SMThresholdParamsPanel"/> class.
        /// </summary>
        public SMThresholdParamsPanel()
            : base()
        {
            this.CPLS = "Confidence mapping...";
        }

        /// <summary>
        /// Indicates whether the output image substitution is enabled in the current viewer.
        /// </summary>
        public bool ShowEnhancedImage
        {
            // Needs viewer to be set; any non-null substitution tag counts as on, not only this
            // module's tag.
            get { return (viewer.ImageSubstitutionTag != null); }
            set
            {
                if (value)
                {
                    // Turning on leaves an existing tag in place rather than overwriting it.
                    if (viewer.ImageSubstitutionTag == null)
                        viewer.ImageSubstitutionTag = SoftMatching.ModuleTag;
                }
                else
                    viewer.ImageSubstitutionTag = null;
            }
        }

        #endregion

        #region Setup and Initialization

        protected void reset()
        {
            // Does nothing unless initialized. Otherwise it clears the overlay of the form found
            // through FindForm, drops the op and its operands, and empties the layout. Both Init
            // methods depend on RowStyles starting empty, because they place each control in the
            // row they just added.
            if (!initialized)
                return;

            RecognitionFrame frame = this.FindForm() as RecognitionFrame;
            if (frame != null)
                frame.Viewer.ActiveOverlay = null;
            fendevoOp = null;
            operandsSource.Clear();

            panel.Controls.Clear();
            panel.RowStyles.Clear();
            initialized = false;

        }

        protected override void InitializeComponent()
        {
            this.Title = "Confidence Map";
            base.InitializeComponent();
        }

        public virtual void InitAtLocation(Image source, Image dest, int initialLower, FieldViewer viewer, Panel thPanel)
        {
            // -1 means keep whatever parameters the control panel already holds; any other value
            // builds a luminance, raw-scale range from that value to 255, so 40 gives 40 to 255.
            ThresholdParams thp = initialLower == -1
                ? null
                : new ThresholdParams(ThresholdMode.Luminance, ThresholdType.ArbitraryRange, ThresholdScale.Raw, initialLower, 255, true);
            this.InitAtLocation(source, dest, thp, viewer, thPanel);
        }
        public virtual void InitAtLocation(Image source, Image dest, ThresholdParams initialParams, FieldViewer fViewer, Panel thPanel)
        {
            // The images are stored before the early return, so InputImage and OutputImage report
            // them even when initialization stops at the check below.
            this.source = source;
            this.output = dest;
            this.SuspendLayout();
            reset();
            this.viewer = fViewer;
            // With no viewer, no active field or either image missing, the panel stays
            // uninitialized and the layout is resumed.
            if ((viewer == null) || (viewer.ActiveFov == null) || (source == null) || (dest == null))
            {
                this.ResumeLayout();
                return;
            }

            initialized = true;
            // Registers this panel with the viewer's guide, whose Z and T OnFrameSync reads.
            viewer.Guide.Add(this);

            #region Setup Controls

            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;

            previewCheckbox.Checked = true;
            // Removing the handler before adding it keeps a single subscription however often
            // InitAtLocation runs.
            previewCheckbox.CheckedChanged -= new EventHandler(previewCheckbox_CheckedChanged);
            previewCheckbox.CheckedChanged += new EventHandler(previewCheckbox_CheckedChanged);
            preview = previewCheckbox.Checked;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // RowStyles.Count - 1 is the index of the row added on the line above, so controls
            // stack in the order they are added.
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);

            // Created once, and its Click handler attached once, then reused by later Init calls.
            if (showEnhancedButton == null)
            {
                showEnhancedButton = new PanelEx();
                showEnhancedButton.Text = "Confidence Map";
                showEnhancedButton.ApplyButtonStyle();
                showEnhancedButton.Size = new Size(100, 25);
                showEnhancedButton.Dock = DockStyle.Top;
                showEnhancedButton.Click += new EventHandler(showEnhancedButton_Click);
            }

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(showEnhancedButton, 0, panel.RowStyles.Count - 1);


            // Each AddImage call appends three rows: picture, caption and spacer.
            inputPanel = AddImage(source, "Enhanced Image");
            outputPanel = AddImage(dest, "Mask");

            if (executeButton == null)
            {
                executeButton = new ButtonX();
                executeButton.Size = new Size(60, 25);
                executeButton.Click += new EventHandler(executeButton_Click);
            }
            executeButton.Tag = null;

            if (cancelButton == null)
            {
                cancelButton = new PanelEx();
                cancelButton.Text = "Cancel";
                cancelButton.ApplyButtonStyle();
                cancelButton.Size = new Size(60, 25);
            }


            cancelButton.Enabled = (ViewMode != OpViewMode.Bit);

            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            buttonsPanel.Controls.Add(executeButton, 0, 0);
            buttonsPanel.Dock = DockStyle.Top;
            // The last row takes the remaining height, so the buttons sit below the thumbnails.
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.Controls.Add(buttonsPanel, 0, panel.RowStyles.Count - 1);

            #endregion

            this.ViewMode = this.opViewMode;

            // Created once; its three events all lead to previewOp, directly or through the
            // preview checkbox.
            if (controlPanel == null)
            {
                controlPanel = new ThresholdControlPanel();
                controlPanel.LowerChanged += HandleLowerChanged;
                controlPanel.UpperChanged += HandleUpperChanged;
                controlPanel.ConfigChanged += HandleConfigChanged;
            }

            // A null argument keeps the parameters from an earlier session.
            if (initialParams != null)
                this.controlPanel.ThresholdParams = initialParams;

            // ShowThresholdControl(thPanel) ends by requesting a preview.
            ShowThresholdControl(thPanel);

            this.ResumeLayout();
        }

        public virtual void Init(Image source, Image dest, int initialLower)
        {
            ThresholdParams thp = initialLower == -1
                ? null
                : new ThresholdParams(ThresholdMode.Luminance, ThresholdType.ArbitraryRange, ThresholdScale.Raw, initialLower, 255, true);
            this.Init(source, dest, thp);
        }

        /// <summary>
        /// Same steps as InitAtLocation, but the viewer comes from the parent RecognitionFrame, the
        /// frame's Deactivate event is hooked, and the control panel is shown only in one
        /// side-panel state.
        /// </summary>
        public virtual void Init(Image source, Image dest, ThresholdParams initialParams)
        {
            this.source = source;
            this.output = dest;
            this.SuspendLayout();
            reset();
            this.frame = MainForm.GetParentForm(this) as RecognitionFrame;
            if ((this.frame == null) || (this.frame.ActiveFov == null) || (source == null) || (dest == null))
            {
                this.ResumeLayout();
                return;
            }

            viewer = frame.Viewer;

            initialized = true;
            // Detaching before attaching keeps a single Deactivate subscription across repeated
            // Init calls.
            frame.Deactivate -= new EventHandler(HandleFrameDeactivate);
            frame.Deactivate += new EventHandler(HandleFrameDeactivate);
            this.frame.Guide.Add(this);

            #region Setup Controls

            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;
            previewCheckbox.CheckedChanged -= new EventHandler(previewCheckbox_CheckedChanged);
            previewCheckbox.CheckedChanged += new EventHandler(previewCheckbox_CheckedChanged);
            // Unlike InitAtLocation, the checkbox is not forced on, so the previous preview state
            // carries over.
            preview = previewCheckbox.Checked;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);

            if (showEnhancedButton == null)
            {
                showEnhancedButton = new PanelEx();
                showEnhancedButton.Text = "Confidence Map";
                showEnhancedButton.ApplyButtonStyle();
                showEnhancedButton.Size = new Size(100, 25);
                showEnhancedButton.Dock = DockStyle.Top;
                showEnhancedButton.Click += new EventHandler(showEnhancedButton_Click);
            }

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(showEnhancedButton, 0, panel.RowStyles.Count - 1);


            inputPanel = AddImage(source, "Enhanced Image");
            outputPanel = AddImage(dest, "Mask");

            if (executeButton == null)
            {
                executeButton = new ButtonX();
                executeButton.Size = new Size(60, 25);
                executeButton.Click += new EventHandler(executeButton_Click);
            }
            executeButton.Tag = null;

            if (cancelButton == null)
            {
                cancelButton = new PanelEx();
                cancelButton.Text = "Cancel";
                cancelButton.ApplyButtonStyle();
                cancelButton.Size = new Size(60, 25);
            }


            cancelButton.Enabled = (ViewMode != OpViewMode.Bit);

            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            buttonsPanel.Controls.Add(executeButton, 0, 0);
            buttonsPanel.Dock = DockStyle.Top;
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panel.Controls.Add(buttonsPanel, 0, panel.RowStyles.Count - 1);

            #endregion

            this.ViewMode = this.opViewMode;

            if (controlPanel == null)
            {
                controlPanel = new ThresholdControlPanel();
                controlPanel.LowerChanged += HandleLowerChanged;
                controlPanel.UpperChanged += HandleUpperChanged;
                controlPanel.ConfigChanged += HandleConfigChanged;
            }

            if (initialParams != null)
                this.controlPanel.ThresholdParams = initialParams;

            // The control appears only when the right side panel is expanded and showing the
            // soft-matching tab; otherwise it waits for an explicit ShowThresholdControl call.
            if (frame.RightSidePanelExpanded
                && frame.RightSidePanel.SelectedTabName == SoftMatching.softMatchingTag)
            {
                ShowThresholdControl();
            }

            this.ResumeLayout();
        }

        public void ShowThresholdControl(Panel thPanel)
        {
            // A null host disables the panel, which also turns preview off.
            if (thPanel == null)
            {
                this.Disable();
                this.ResumeLayout();
                return;
            }

            // The host's existing controls are replaced, so only one control panel is hosted at a
            // time.
            thPanel.Controls.Clear();
            thPanel.Controls.Add(controlPanel);
            controlPanel.Dock = DockStyle.Fill;
            this.previewOp();

        }

        public void ShowThresholdControl()
        {
            // The tab labelled CPLS is unlocked so it can be replaced. It is locked again under
            // the same label only after ForceResetControlTab and DisplayControl both succeed; if
            // either fails, the panel is disabled instead.
            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);

            if (!MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab()
                || !MainForm.Instance.SVCellObjectExplorer.DisplayControl(this, controlPanel, "Segmentation Thresholding", RalnoTec.RalnoTec.ThresholdIcon))
            {
                this.Disable();
                this.ResumeLayout();
                return;
            }
            this.Enable();

            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, true);
            this.previewOp();
        }

        public void HideThresholdControl()
        {
            // Gives the controls tab back, switches the bottom tabs to Properties, then turns
            // preview off and disables the panel.
            MainForm.Instance.SVCellObjectExplorer.ResetControlTab(this);
            MainForm.Instance.SVCellObjectExplorer.SwitchBottomTabControl("Properties");

            this.Preview = false;
            this.Disable();
        }

        #endregion

        #region Image-Displaying Functions

        protected override void OnFrameSync(FrameDims dims, SeekContext context)
        {
            base.OnFrameSync(dims, context);
            // Acts only for context 0, and only once AddImage has created both thumbnails; both
            // are then redrawn at the guide's Z and T.
            if (context != 0 || inputPanel == null || outputPanel == null)
                return;
            inputPanel.Image = ImageVis.ToBitmap(source, Guide.Z, Guide.T, OnMissing.ReturnBlank);
            outputPanel.Image = ImageVis.ToBitmap(output, Guide.Z, Guide.T, OnMissing.ReturnBlank);
        }

        /// <summary>
        /// Hides this instance of SMThreshold if the Recognition Frame is closed or deactivated.
        /// </summary>
        private void HandleFrameDeactivate(object sender, EventArgs e)
        {
            this.SuspendLayout();

            // If the controls tab cannot be unlocked, the method stops here and nothing is reset.
            if (!MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false))
                return;

            // The tab is reset only when it currently shows this panel's controlPanel, so another
            // module's controls are left alone.
            if (MainForm.Instance.SVCellObjectExplorer.ControlsPanel.TheActiveControl == this.controlPanel)
            {
                MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab();
            }

            this.reset();
            this.ResumeLayout();
        }

        /// <summary>
        /// Removes the SMThresholdPanel from the ControlsPanel object explorer and turns the preview off.
        /// </summary>
        public void Disable()
        {
            // When unlocking fails, Disable does nothing, so preview and image substitution stay
            // as they were.
            if (!MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false))
                return;

            if (MainForm.Instance.SVCellObjectExplorer.ControlsPanel.TheActiveControl == this.controlPanel)
            {
                MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab();
            }

            // Clearing the tag turns off the substituted image, the same state ShowEnhancedImage =
            // false gives.
            if (viewer != null)
                viewer.ImageSubstitutionTag = null;

            this.Preview = false;
        }

        /// <summary>
        /// Re-enables the SMThreshold tab specified.
        /// </summary>
        public void Enable()
        {
            if (!this.Enabled) this.Enabled = true;
        }

        protected virtual void SetImage(PictureBox pbox, Image image)
        {
            if (pbox == null)
                return;
            // A missing image or viewer clears the picture; otherwise the current Z and T plane is
            // scaled to the box size.
            if (image != null && viewer != null)
            {
                pbox.Image = ImageVis.ToBitmap(
                    image, viewer.Z, viewer.T, pbox.Size, null,
                    OnMissing.ReturnBlank);
                // The caption is found through Tag, which AddImage sets, and takes the image's
                // name.
                PanelEx label = pbox.Tag as PanelEx;
                if (label != null)
                    label.Text = image.Name;
            }
            else
                pbox.Image = null;
        }

        protected virtual PictureBox AddImage(Image image, String text)
        {
            PictureBox pbox = new PictureBox();

            pbox.SizeMode = PictureBoxSizeMode.Zoom;
            pbox.Size = new Size(75, 75);
            pbox.AllowDrop = true;
            // The drag handlers let either thumbnail be dragged out as an image or receive one by
            // drop.
            pbox.DragEnter += new DragEventHandler(fieldPanel_DragEnter);
            pbox.DragDrop += new DragEventHandler(fieldPanel_DragDrop);
            pbox.MouseDown += new MouseEventHandler(fieldPanel_MouseDown);
            pbox.MouseMove += new MouseEventHandler(fieldPanel_MouseMove);
            pbox.Dock = DockStyle.Bottom;
            pbox.Anchor = AnchorStyles.None;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(pbox, 0, panel.RowStyles.Count - 1);

            // Runs before Tag is set below, so the first draw leaves the caption text given here
            // in place.
            this.SetImage(pbox, image);

            Magnifier.AddMagnifiedControl(pbox);

            PanelEx label = new PanelEx();
            label.ApplyLabelStyle();
            label.Text = text;
            label.Height = 24;
            label.Dock = DockStyle.Top;
            label.Anchor = AnchorStyles.None;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(label, 0, panel.RowStyles.Count - 1);

            // Links the picture to its caption for later SetImage calls.
            pbox.Tag = label;

            // A fixed 10-pixel spacer row after each picture and caption pair.
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));

            return pbox;
        }

        #endregion

        #region Thresholding Operation

        public override bool ExecuteOp(bool finalOutput)
        {
            // With either image missing, nothing is rendered and false is returned.
            if (source == null || output == null)
                return false;

            try
            {
                // Renders with recentParams, the snapshot taken in previewOp, not the live Params.
                // When requested by the worker this is marshalled to the UI thread.
                Thresholding.Render(recentParams, source, viewer.Z, viewer.T, null, output, false);

                if (UpdateOutputPanel)
                    outputPanel.Image = ImageVis.ToBitmap(output, viewer.Z, viewer.T, OnMissing.ReturnBlank);
            }
            catch (Exception e)
            {
                Msg.Debug(e);
                return false;
            }

            return true;
        }

        private void ProcessExecuteOp()
        {
            // Invoke is synchronous: the worker blocks until the render and overlay update finish
            // on the UI thread, so renders never overlap.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(ProcessExecuteOp));
                return;
            }
            this.ExecuteOp(false);
            if (viewer != null)
            {
                Bitmap bm = this.GetOutputBitmap();
                // Preview is checked again after rendering, so switching preview off during a
                // render installs no overlay.
                if (bm != null && this.Preview)
                    viewer.ActiveOverlay = new OverlayImageDrawing(bm);
            }
        }

        #endregion

        #region Event Handlers


        protected override void fieldPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Any sender other than inputPanel drags the output image.
            Image image = sender == inputPanel ? source : output;
            if (e.Button != MouseButtons.Left || image == null)
                return;

            var dragSize = SystemInformation.DragSize;
            // The drag starts only once the pointer leaves a drag-size box centred on the press
            // point; with a 4 by 4 drag size and a press at (10,10) the box covers x and y from 8
            // to 11, so moving to (12,10) starts the drag.
            var dragBox = new Rectangle(
                new Point(mouseDownLocation.X - (dragSize.Width / 2), mouseDownLocation.Y - (dragSize.Height / 2)),
                dragSize);
            if (!dragBox.Contains(e.X, e.Y))
            {
                try
                {
                    DataObject data = new DataObject("image", image);
                    DoDragDrop(data, DragDropEffects.Copy);
                }
                catch (Exception ex)
                {
                    Msg.ErrorWithData("Exception encountered during drag-drop operation.", ex);
                }
            }
        }


        protected virtual void HandleConfigChanged(object sender, EventArgs e)
        {
            var opsPanel = sender as ThresholdControlPanel;
            if (opsPanel == null)
                return;

            // Turning the control on checks the preview box; the op is re-run here only if preview
            // was already on, because then setting Checked to true is no change and raises no
            // CheckedChanged.
            if (opsPanel.On)
            {
                bool lastPreview = this.preview;
                this.previewCheckbox.Checked = true;
                if (lastPreview)
                    this.previewOp();
            }
            else
            {
                this.previewCheckbox.Checked = false;
            }
        }

        protected override void UpdateDisplayForPreviewState()
        {
            // When an overlay exists its visibility is toggled and the viewer refreshed, with no
            // new render; without an overlay the base handling runs.
            if (this.viewer != null && this.viewer.ActiveOverlay != null)
            {
                this.viewer.ActiveOverlay.Visible = this.preview;
                this.viewer.Refresh();
            }
            else
                base.UpdateDisplayForPreviewState();
        }

        protected virtual void HandleLowerChanged(object sender, EventArgs e)
        {
            this.previewOp();
        }

        protected virtual void HandleUpperChanged(object sender, EventArgs e)
        {
            this.previewOp();
        }

        private void showEnhancedButton_Click(object sender, EventArgs e)
        {
            if (viewer == null)
                return;

            // Toggles between no substitution and this module's tag; an unrelated tag is cleared
            // as well.
            if (viewer.ImageSubstitutionTag != null)
                viewer.ImageSubstitutionTag = null;
            else
                viewer.ImageSubstitutionTag = SoftMatching.ModuleTag;
        }

        protected override void previewOp()
        {
            // The worker is started only the first time preview is on; later calls reuse it.
            if (this.Preview && thresholdThread == null)
            {
                thresholdThread = new Thread(
                    delegate()
                    {
                        try
                        {
                            while(true)
                            {
                                // Blocks until previewOp signals. An interrupt while waiting
                                // throws ThreadInterruptedException, which ends the loop, and
                                // Dispose uses this to stop the worker.
                                resetEvent.WaitOne();
                                Cursor cs = Cursor.Current;
                                Cursor.Current = Cursors.WaitCursor;
                                ProcessExecuteOp();
                                Cursor.Current = cs;
                            }
                        }
                        catch (ThreadInterruptedException) { }
                    });
                // A background thread, so it does not keep the process alive on exit.
                thresholdThread.IsBackground = true;
                thresholdThread.Start();
            }

            // recentParams is copied before Set, so the render that wakes always sees the
            // parameters of this call or a later one.
            if (this.Preview)
            {
                recentParams = this.Params;
                resetEvent.Set();
            }
            else
            { 
                // With preview off the overlay is removed; the worker stays parked on the event.
                if(viewer != null)
                    viewer.ActiveOverlay = null;
            }
        }

        #endregion

        #region Disposal
        /// <summary>
        /// Finalizes an instance of the <see cref="SMThresholdParamsPanel"/> class.
        /// </summary>
        ~SMThresholdParamsPanel()
        {
            // Runs with disposing false when the object was never disposed explicitly.
            Dispose(false);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Dispose of managed and unmanaged resources.
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both
        /// managed and unmanaged resources; <c>false</c> to release
        /// only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {	
			// Repeat calls return at once, so the worker is joined and the event closed only once.
			if (isDisposed) return;
            isDisposed = true;

            base.Dispose(disposing);
            
            if (thresholdThread != null)
            {
                // Interrupt wakes the worker if it is blocked in WaitOne, and Join waits for it to
                // leave before the event it waits on is closed.
                thresholdThread.Interrupt();
                thresholdThread.Join();
            }

            resetEvent.Close();
        }

        #endregion
    }
}

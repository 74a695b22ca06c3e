/*
 * Lets the user preview and apply a background correction whose filter size comes from a track
 * bar. Init clears any earlier layout with reset. When the parent RecognitionFrame has an active
 * field of view and both images are given, Init then builds rows: a preview checkbox, a display
 * toggle, original and output thumbnails, the track bar, a label and the buttons. While preview is
 * on, each track bar change runs ExecuteOp(false), which corrects the source plane at the frame's
 * Z and T into the output image. The initialized flag tells reset whether there is a layout to
 * take down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Examination.Magnifier;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement.Controls;
using FENDEVO;
using Drawing = System.Drawing;
using SoftMatching_m;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Utility;
using Point = System.Drawing.Point;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.PreProcessing
{
    class BackgroundCorrectionParamsPanel : FendevoOpParamsPanel
    {
        /// <summary>
        /// Key passed to SetControlsPanelLock when this panel releases its lock on the explorer's
        /// controls tab.
        /// </summary>
        private const string CPLS = "Background Correction...";

        /// <summary>
        /// Toggle the displayed image between original and enhancement output.
        /// </summary>
        protected PanelEx showEnhancedButton;

        /// <summary>
        /// Set by Init from the parent form. ExecuteOp and the toggle button do nothing while it is
        /// null, and AddImage reads its Z and T.
        /// </summary>
        protected RecognitionFrame frame;
        
        protected Image source;
        protected Image output;
        protected PictureBox inputPanel;
        protected PictureBox outputPanel;
        protected SingleComboTrackBar trackBar;
        /// <summary>
        /// True only between a successful Init and the next reset; reset does nothing while it is
        /// false.
        /// </summary>
        protected bool initialized;

        public Image InputImage { get { return source; } }
        public Image OutputImage { get { return output; } }
        public PictureBox InputPanel { get { return inputPanel; } }
        public PictureBox OutputPanel { get { return outputPanel; } }
        /// <summary>
        /// Filter size handed to the correction, held by the track bar within 1 to 255. The track
        /// bar is created by Init, and a change made here goes through trackBar_ValueChanged just
        /// like a user drag.
        /// </summary>
        public int FilterSize
        {
            get
            {
                return trackBar.Value;
            }
            set
            {
                trackBar.Value = value;
            }
        }

        /// <summary>
        /// Takes the layout down so Init can rebuild it: clears the viewer's active overlay, drops
        /// the operation and its operands, and empties the table's controls and row styles. The
        /// toggle, execute and cancel buttons stay in their fields and are reused, so their Click
        /// handlers are attached only once.
        /// </summary>
        protected void reset()
        {
            if (!initialized) { return; }

            RecognitionFrame match = FindForm() as RecognitionFrame;
            if (match != null) {
                match.Viewer.ActiveOverlay = null;
            }

            fendevoOp = null;
            operandsSource.Clear();

            panel.Controls.Clear();
            panel.RowStyles.Clear();
            initialized = false;
        }

        protected override void InitializeComponent()
        {
            Title = "Background Correction";
            base.InitializeComponent();
        }

        public void Init(Image source, Image dest) {
            this.source = source;
            this.output = dest;

            // Layout is suspended while rows are added, and both return paths below resume it.
            SuspendLayout();

            reset();

            frame = MainForm.GetParentForm(this) as RecognitionFrame;
            // On this early return the panel stays uninitialized, and any layout from an earlier
            // Init has already been removed by reset.
            if (frame == null || frame.ActiveFov == null || source == null || dest == null) {
                ResumeLayout();
                return;
            }

            FieldViewer match = frame.Viewer;
            // Clearing the substitution tag makes the viewer start on the original image; the
            // toggle button switches it afterwards.
            match.ImageSubstitutionTag = null;

            initialized = true;

            frame.Guide.Add(this);

            // show preview checkbox
            previewCheckbox.Text = "Preview";
            previewCheckbox.Size = new Size(60, 25);
            previewCheckbox.Dock = DockStyle.Top;
            // Removing the handler before adding it keeps a single subscription when Init runs
            // again on the same checkbox.
            previewCheckbox.CheckedChanged -= new EventHandler(previewCheckbox_CheckedChanged);
            previewCheckbox.CheckedChanged += new EventHandler(previewCheckbox_CheckedChanged);

            preview = previewCheckbox.Checked;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Each control goes into the row whose style was just added, at index RowStyles.Count
            // - 1, so the rows stack in the order they are added.
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);

            // displayed image toggle button
            if (showEnhancedButton == null) {
                showEnhancedButton = new PanelEx();
                showEnhancedButton.Text = "Toggle Displayed Image";
                showEnhancedButton.ApplyButtonStyle();
                showEnhancedButton.Size = new Size(100, 25);
                showEnhancedButton.Dock = DockStyle.Top;
                showEnhancedButton.Click += showEnhancedButton_Click;
            }

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(showEnhancedButton, 0, panel.RowStyles.Count - 1);

            // AddImage reads frame, which is known to be non-null here. Each call adds three rows:
            // the thumbnail, its caption and a 10-pixel spacer.
            inputPanel = AddImage(source, "Original Image");
            outputPanel = AddImage(dest, "Output Image");

            // A new track bar is built on each Init, so its ValueChanged handler is attached once
            // per instance. Its 1 to 255 range bounds FilterSize.
            trackBar = new SingleComboTrackBar();
            trackBar.Minimum = 1;
            trackBar.Maximum = 255;
            trackBar.ValueChanged += trackBar_ValueChanged;

            trackBar.Dock = DockStyle.Bottom;
            trackBar.Anchor = AnchorStyles.None;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(trackBar, 0, panel.RowStyles.Count - 1);

            PanelEx filterSizeLabel = new PanelEx();
            filterSizeLabel.ApplyLabelStyle();
            filterSizeLabel.Height = 24;
            filterSizeLabel.Dock = DockStyle.Top;
            filterSizeLabel.Anchor = AnchorStyles.None;

            filterSizeLabel.Text = "Filter Size";

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(filterSizeLabel, 0, panel.RowStyles.Count - 1);

            // execute button
            if (executeButton == null)
            {
                executeButton = new ButtonX();
                executeButton.Size = new Size(60, 25);
                executeButton.Click += new EventHandler(executeButton_Click);
            }

            //Add custom tag so it won't pickup anything when execute is pressed
            executeButton.Tag = null;

            // cancel button
            if (cancelButton == null) { 
                cancelButton = new PanelEx();
                cancelButton.Text = "Cancel";
                cancelButton.ApplyButtonStyle();
                cancelButton.Size = new Size(60, 25);
            }

            // Cancel is unavailable in the Analysis view mode.
            cancelButton.Enabled = !(ViewMode == OpViewMode.Analysis);

            buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            buttonsPanel.Controls.Add(executeButton, 0, 0);
            buttonsPanel.Dock = DockStyle.Top;

            // The buttons row is a 100 percent row, so it takes the remaining height below the
            // auto-sized rows.
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            panel.Controls.Add(buttonsPanel, 0, panel.RowStyles.Count - 1);

            ViewMode = opViewMode;

            ResumeLayout();
        }

        protected override void OnFrameSync(FrameDims dims, SeekContext context)
        {
            base.OnFrameSync(dims, context);
            // Only plain frame syncs (SeekContext.None) redraw. Both thumbnails follow the guide's
            // Z and T, and a missing plane is shown blank.
            if (context != SeekContext.None) { return; }

            if (inputPanel != null && outputPanel != null) {
                inputPanel.Image = ImageVis.ToBitmap(source, Guide.Z, Guide.T, OnMissing.ReturnBlank);
                outputPanel.Image = ImageVis.ToBitmap(output, Guide.Z, Guide.T, OnMissing.ReturnBlank);
            }
        }

        /// <summary>
        /// Releases this panel's lock on the controls tab. If the explorer cannot reset that tab,
        /// the panel is disabled and its layout is kept; otherwise the layout is taken down with
        /// reset.
        /// </summary>
        private void HandleFrameDeactivate(object sender, EventArgs e) {
            SuspendLayout();
            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);
            if (!MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab()) {
                Disable();
                ResumeLayout();
                return;
            }

            reset();

            ResumeLayout();
        }

        /// <summary>
        /// Disable control panel.
        /// </summary>
        /// <remarks>
        /// Do not call this deep into a major re-enumerate. This should be a final cleanup step.
        /// </remarks>
        public void Disable() {
            // Releases the lock and resets the tab whatever the reset returns, then disables the
            // panel and switches preview off.
            MainForm.Instance.SVCellObjectExplorer.SetControlsPanelLock(CPLS, false);
            MainForm.Instance.SVCellObjectExplorer.ForceResetControlTab();
            
            Enabled = false;
            Preview = false;
        }

        /// <summary>
        /// Enables the control panel.
        /// </summary>
        public void Enable() {
            if (!Enabled) { Enabled = true; }
        }

        /// <summary>
        /// Adds a 75 by 75 zoomed thumbnail that accepts drops and starts drags, then a caption row
        /// and a 10-pixel spacer row, and returns the thumbnail. The image is drawn at frame's Z
        /// and T, so frame must be set before this is called.
        /// </summary>
        protected virtual PictureBox AddImage(Image image, string text)
        {
            PictureBox pb = new PictureBox();
            pb.SizeMode = PictureBoxSizeMode.Zoom;
            pb.Size = new Size(75, 75);
            
            // so that users can drag images from the project pane
            pb.AllowDrop = true;
            pb.DragEnter += new DragEventHandler(fieldPanel_DragEnter);
            pb.DragDrop += new DragEventHandler(fieldPanel_DragDrop);
            pb.MouseDown += new MouseEventHandler(fieldPanel_MouseDown);
            pb.MouseMove += new MouseEventHandler(fieldPanel_MouseMove);

            pb.Dock = DockStyle.Bottom;
            pb.Anchor = AnchorStyles.None;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(pb, 0, panel.RowStyles.Count - 1);

            pb.Image = ImageVis.ToBitmap(image, frame.Z, frame.T, pb.Size, null, OnMissing.ReturnBlank);
            MainGUI.Examination.Magnifier.Magnifier.AddMagnifiedControl(pb);

            PanelEx lbl = new PanelEx();
            lbl.ApplyLabelStyle();
            lbl.Text = text;
            lbl.Height = 24;
            lbl.Dock = DockStyle.Top;
            lbl.Anchor = AnchorStyles.None;

            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(lbl, 0, panel.RowStyles.Count - 1);
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));

            return pb;
        }

        /// <summary>
        /// Returns false until Init has stored both images and the frame. With finalOutput false,
        /// the result goes into the output image, which is the one shown in the output thumbnail.
        /// </summary>
        public override bool ExecuteOp(bool finalOutput) {
            if (source == null || output == null || frame == null)
                {return false;} 

            try
            {
                Image target = output;
                if (finalOutput)
                {
                    RecognitionFrame activeFrame = MainGUI.MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                    // For the final result, the target is the active channel of the active
                    // window, so the correction is written into that channel instead of the
                    // preview image. activeFrame is not checked for null; a failure there ends up
                    // in the catch below.
                    target = ImagingUtility.GetChannel(activeFrame.ActiveFov, activeFrame.Viewer.ActiveChannelIndex);
                }

                // Read from the track bar at the moment of the run, so the result always uses the
                // current 1 to 255 setting.
                int size = trackBar.Value;

                // The source plane at the frame's Z and T is copied into a row-wise buffer and
                // corrected into a new buffer with the target's width, height and precision. The
                // result is then copied back into the same plane of the target. The using blocks
                // dispose both buffers even if a step throws.
                using (SVRowWiseImage svrwSource = FENDEVOManagedInterface.ConvertToSVRowWiseImage(source, frame.Z, frame.T))
                using (SVRowWiseImage svrwDest = new SVRowWiseImage(target.Width, target.Height, target.Precision))
                {
                    InteractiveSegWrapper.ApplyBackgroundCorrection(svrwSource, size, svrwDest);
                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svrwDest, target, frame.Z, frame.T);
                }

                if (outputPanel != null)
                {
                    // The thumbnail is redrawn from output, so a final run that writes into
                    // another channel leaves it unchanged.
                    outputPanel.Image = ImageVis.ToBitmap(output, frame.Z, frame.T, OnMissing.ReturnBlank);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a missing active window, is logged at debug level and
                // reported to the caller only as false.
                Msg.Debug(e);
                return false;
            }
        }

        protected override void fieldPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button drag from the original-image thumbnail starts a drag. The drag
            // rectangle is the system drag size centred on the press point: with a 4 by 4 size and
            // a press at (10,10), it covers x and y from 8 to 11, so moving to (12,10) starts the
            // drag.
            if (e.Button == MouseButtons.Left &&
                (sender == inputPanel))
            {
                Size dragSize = SystemInformation.DragSize;
                Rectangle dragRect = new Rectangle(mouseDownLocation.X - dragSize.Width / 2,
                    mouseDownLocation.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);

                if (!dragRect.Contains(e.X, e.Y))
                {
                    try
                    {
                        // The source image is carried under the "image" data format and offered as
                        // a copy.
                        DataObject dataObject = new DataObject("image", source);
                        DoDragDrop(dataObject, DragDropEffects.Copy);
                    }
                    catch (Exception ex)
                    {
                        Msg.ErrorWithData("Exception encountered during drag-drop operation.", ex);
                    }
                }
            }
        }

        protected void trackBar_ValueChanged(object sender, EventArgs e)
        {
            // With preview off nothing runs here; ExecuteOp reads the value the next time it is
            // called.
            if (!preview) { return; }

            ExecuteOp(false);
        }

        /// <summary>
        /// Toggle displayed image substitution.
        /// </summary>
        private void showEnhancedButton_Click(object sender, EventArgs e)
        {
            if (frame == null) { return; }

            // Switches the viewer between the original image (null tag) and the pre-processing
            // output tag.
            if (frame.Viewer.ImageSubstitutionTag != null) {
                frame.Viewer.ImageSubstitutionTag = null;
            }
            else {
                frame.Viewer.ImageSubstitutionTag = PreProcessing.PreProcessingOutputTag; 
            }
        }
    }
}

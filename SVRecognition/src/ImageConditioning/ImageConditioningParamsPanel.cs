/*
 * Lays out the image-conditioning settings in the base panel's table, one auto-sized row per
 * control: the preview check box, the operation list, the input and output thumbnails and the
 * filter-size slider. Init must run before the FilterSize setter, MaxFilterSize or
 * SelectedOperation are used, because Init creates the list and the slider. Each Init discards the
 * old controls but carries over the chosen operation and filter size. Changing either the
 * operation or the slider raises FilterSizeValueChanged, so one handler hears both.
 */
using System;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.ImageConditioning
{
    /// <summary>
    /// Settings panel of image conditioning: the operation, the input and output thumbnails and a
    /// filter size slider (whole pixels), built again on each Init.
    /// </summary>
    public class ImageConditioningParamsPanel : FendevoOpParamsPanel
    {
        protected ComboBox opComboBox;
        protected FieldViewer viewer;
        protected DravoNia.Imaging.Image source;
        protected DravoNia.Imaging.Image output;
        protected PictureBox inputPanel;
        protected PictureBox outputPanel;
        protected SingleComboTrackBar filterSizeTrackBar;
        public event EventHandler FilterSizeValueChanged;

        public DravoNia.Imaging.Image InputImage
        {
            get { return source; }
        }

        public DravoNia.Imaging.Image OutputImage
        {
            get { return output; }
        }

        public PictureBox OutputPanel
        {
            get { return outputPanel; }
        }

        public int FilterSize
        {
            // Before the first Init there is no slider, and the size reads as 0.
            get { return filterSizeTrackBar == null ? 0 : filterSizeTrackBar.Value; }
            set { filterSizeTrackBar.Value = value; }
        }

        /// <summary>
        /// The largest filter size the slider offers (for example the shorter side of a region).
        /// </summary>
        public int MaxFilterSize
        {
            get { return filterSizeTrackBar.Maximum; }
            set { filterSizeTrackBar.Maximum = value; }
        }

        public ImageConditioningOperation SelectedOperation
        {
            get { return (ImageConditioningOperation)Enum.Parse(typeof(ImageConditioningOperation), opComboBox.SelectedItem.ToString()); }
            // The getter parses the shown name back into the enum. The setter uses the value's
            // number as the list position, because the list is filled in GetValues order.
            set { opComboBox.SelectedIndex = (int)value; }
        }

        protected override void InitializeComponent()
        {
            Title = "Image Conditioning";
            base.InitializeComponent();
        }

        public void Init(DravoNia.Imaging.Image source, DravoNia.Imaging.Image dest)
        {
            Init(source, dest, null);
        }

        public void Init(DravoNia.Imaging.Image source, DravoNia.Imaging.Image dest, FieldViewer viewer)
        {
            this.source = source;
            this.output = dest;
            SuspendLayout();
            panel.Controls.Clear();
            panel.RowStyles.Clear();

            this.viewer = viewer;
            // Without a viewer, Init uses the viewer of the enclosing RecognitionFrame. Outside
            // such a frame, Init stops after clearing the table, and the panel stays empty.
            if (viewer == null)
            {
                RecognitionFrame frame = MainForm.GetParentForm(this) as RecognitionFrame;
                if (frame == null)
                {
                    ResumeLayout();
                    return;
                }
                this.viewer = frame.Viewer;
            }

            previewCheckbox.Text = "Preview";
            previewCheckbox.Dock = DockStyle.Top;
            // Removing the handler before adding it keeps repeated Init calls from attaching it
            // more than once to the reused check box.
            previewCheckbox.CheckedChanged -= previewCheckbox_CheckedChanged;
            previewCheckbox.CheckedChanged += previewCheckbox_CheckedChanged;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(previewCheckbox, 0, panel.RowStyles.Count - 1);

            // The selection is read from the old list before the list is replaced, so the chosen
            // operation survives. The first Init selects index 0.
            int selected = opComboBox == null || opComboBox.SelectedIndex < 0 ? 0 : opComboBox.SelectedIndex;
            opComboBox = new ComboBox();
            opComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object op in Enum.GetValues(typeof(ImageConditioningOperation)))
            {
                opComboBox.Items.Add(op.ToString());
            }
            opComboBox.SelectedIndex = selected;
            // The operation list shares the slider's handler, so picking a new operation also
            // raises FilterSizeValueChanged.
            opComboBox.SelectedValueChanged += filterSizeTrackBar_ValueChanged;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(opComboBox, 0, panel.RowStyles.Count - 1);

            inputPanel = addImage(source);
            outputPanel = addImage(dest);

            // The old slider's value is kept, or 10 on the first Init. It is capped at the new
            // maximum, which is the shorter side of the source and at least 1. For a 512 by 300
            // source, a kept 400 becomes 300 and a kept 10 stays 10.
            int size = filterSizeTrackBar == null ? 10 : filterSizeTrackBar.Value;
            filterSizeTrackBar = new SingleComboTrackBar();
            filterSizeTrackBar.Minimum = 1;
            filterSizeTrackBar.Maximum = Math.Max(1, Math.Min(source.Width, source.Height));
            filterSizeTrackBar.Value = Math.Min(size, filterSizeTrackBar.Maximum);
            filterSizeTrackBar.ValueChanged += filterSizeTrackBar_ValueChanged;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(filterSizeTrackBar, 0, panel.RowStyles.Count - 1);

            ResumeLayout();
        }

        private void filterSizeTrackBar_ValueChanged(object sender, EventArgs e)
        {
            if (FilterSizeValueChanged != null)
            {
                FilterSizeValueChanged(this, null);
            }
        }

        private PictureBox addImage(DravoNia.Imaging.Image image)
        {
            PictureBox box = new PictureBox();
            box.SizeMode = PictureBoxSizeMode.Zoom;
            box.Size = new System.Drawing.Size(75, 75);
            box.Anchor = AnchorStyles.None;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(box, 0, panel.RowStyles.Count - 1);
            // The thumbnail is drawn at the viewer's current z and t and sized to the 75 by 75
            // box, so the viewer must be set before any thumbnail is added.
            box.Image = ImageVis.ToBitmap(image, viewer.Z, viewer.T, box.Size, null, OnMissing.ReturnNull);
            return box;
        }
    }
}

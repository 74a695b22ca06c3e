/*
 * A WinForms panel that shows volume rendering options for one channel and writes each edit
 * straight into the volume model of a DisplayModel. The constructor copies the current model
 * values into the controls before attaching most change handlers, so loading does not echo back
 * into the model; each handler then converts the control value and assigns the matching model
 * property. While the dynamic sampling box is checked, the sample rate and viewport scale inputs
 * are disabled. A RenderSettingsModel tracks whether the volume is shown, and ToggleVolume changes
 * that flag and asks the active frame's volume renderer to refresh this panel's channel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.Recipes;
namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    /// <summary>
    /// A user control for volume rendering settings.
    /// </summary>
    [Documentation("Volume Rendering Settings Panel",
        Category = "Controls",
        Summary = "\r\n"
            + "This control gives a detailed view of the volume being rendered and the ability to edit them.\r\n"
            + "\r\n"
            + "How to access: " + DIALOG_ICON + "\r\n"
            + "\r\n"
            + DIALOG_EXAMPLE,
        Actions = "\r\n"
            + "*Using this control:\r\n"
            + "*# Sample Rate reflects the amount of pixels 'sampled' or retrieved from the data to be displayed\r\n",

    Misc = "\r\n"
            + "*Developers note\r\n"
            + "*# This control currently affects all channels\r\n")]


    public class RawVolumeRenderingSettingsPanel : System.Windows.Forms.UserControl
    {
        #region Constants
        /// <summary>
        /// Both constants are spliced into the Summary text of the Documentation attribute on this
        /// class.
        /// </summary>
        private const string DIALOG_ICON = "[[File:Icon_VolumeRenderingSettings.png]]";
        private const string DIALOG_EXAMPLE = "[[File:VolumeRenderingSettings_Example.png]]";
        #endregion

        #region UI Components
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numeric_ViewPortDownsample;
        private System.Windows.Forms.Label lbl_RenderViewport;
        private System.Windows.Forms.NumericUpDown numeric_sampleRate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_DynamicSampling;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numeric_SurfaceSampleScale;
        private System.Windows.Forms.ComboBox comboBox_LoadCrop;
        private System.Windows.Forms.Button btn_LoadCrop;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cb_PerTriDrawOrder;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox cb_IncreaseVolumeScaling;
        #endregion

        #region Private variables
        /// <summary>
        /// Time frame index, written by the constructor and by UpdateVolumePanel.
        /// </summary>
        private int tFrame = -1;
        /// <summary>
        /// Channel handed to the renderer's VolumeGlobalUpdate; the constructor overwrites this
        /// initial value.
        /// </summary>
        private int channelIndex = -2;
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            // Designer components are disposed only on an explicit Dispose, not from the finalizer
            // path; the base call then releases the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.numeric_ViewPortDownsample = new System.Windows.Forms.NumericUpDown();
            this.numeric_sampleRate = new System.Windows.Forms.NumericUpDown();
            this.lbl_RenderViewport = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numeric_SurfaceSampleScale = new System.Windows.Forms.NumericUpDown();
            this.comboBox_LoadCrop = new System.Windows.Forms.ComboBox();
            this.btn_LoadCrop = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.cb_PerTriDrawOrder = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox_DynamicSampling = new System.Windows.Forms.CheckBox();
            this.cb_IncreaseVolumeScaling = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_ViewPortDownsample)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_sampleRate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_SurfaceSampleScale)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Location = new System.Drawing.Point(4, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(253, 463);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Volume Rendering Settings";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.numeric_ViewPortDownsample, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.numeric_sampleRate, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbl_RenderViewport, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label3, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.numeric_SurfaceSampleScale, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_LoadCrop, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.btn_LoadCrop, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.cb_PerTriDrawOrder, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.label5, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.checkBox_DynamicSampling, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.cb_IncreaseVolumeScaling, 1, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 286F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(240, 437);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // numeric_ViewPortDownsample
            // 
            this.numeric_ViewPortDownsample.AutoSize = true;
            this.numeric_ViewPortDownsample.DecimalPlaces = 1;
            this.numeric_ViewPortDownsample.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numeric_ViewPortDownsample.Location = new System.Drawing.Point(139, 29);
            this.numeric_ViewPortDownsample.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numeric_ViewPortDownsample.Name = "numeric_ViewPortDownsample";
            this.numeric_ViewPortDownsample.Size = new System.Drawing.Size(38, 20);
            this.numeric_ViewPortDownsample.TabIndex = 6;
            // 
            // numeric_sampleRate
            // 
            this.numeric_sampleRate.AutoSize = true;
            this.numeric_sampleRate.DecimalPlaces = 1;
            this.numeric_sampleRate.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numeric_sampleRate.Location = new System.Drawing.Point(139, 3);
            this.numeric_sampleRate.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numeric_sampleRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numeric_sampleRate.Name = "numeric_sampleRate";
            this.numeric_sampleRate.Size = new System.Drawing.Size(38, 20);
            this.numeric_sampleRate.TabIndex = 7;
            this.numeric_sampleRate.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // lbl_RenderViewport
            // 
            this.lbl_RenderViewport.AutoSize = true;
            this.lbl_RenderViewport.Location = new System.Drawing.Point(3, 26);
            this.lbl_RenderViewport.Name = "lbl_RenderViewport";
            this.lbl_RenderViewport.Padding = new System.Windows.Forms.Padding(3);
            this.lbl_RenderViewport.Size = new System.Drawing.Size(122, 19);
            this.lbl_RenderViewport.TabIndex = 5;
            this.lbl_RenderViewport.Text = "Viewport Moving Scale";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(3);
            this.label2.Size = new System.Drawing.Size(74, 19);
            this.label2.TabIndex = 2;
            this.label2.Text = "Sample Rate";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 100);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(3);
            this.label3.Size = new System.Drawing.Size(118, 19);
            this.label3.TabIndex = 10;
            this.label3.Text = "Surface Sample Scale";
            // 
            // numeric_SurfaceSampleScale
            // 
            this.numeric_SurfaceSampleScale.AutoSize = true;
            this.numeric_SurfaceSampleScale.DecimalPlaces = 1;
            this.numeric_SurfaceSampleScale.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numeric_SurfaceSampleScale.Location = new System.Drawing.Point(139, 103);
            this.numeric_SurfaceSampleScale.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numeric_SurfaceSampleScale.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numeric_SurfaceSampleScale.Name = "numeric_SurfaceSampleScale";
            this.numeric_SurfaceSampleScale.Size = new System.Drawing.Size(38, 20);
            this.numeric_SurfaceSampleScale.TabIndex = 11;
            this.numeric_SurfaceSampleScale.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // comboBox_LoadCrop
            // 
            this.comboBox_LoadCrop.FormattingEnabled = true;
            this.comboBox_LoadCrop.Items.AddRange(new object[] {
            "base_CropRange"});
            this.comboBox_LoadCrop.Location = new System.Drawing.Point(3, 154);
            this.comboBox_LoadCrop.Name = "comboBox_LoadCrop";
            this.comboBox_LoadCrop.Size = new System.Drawing.Size(121, 21);
            this.comboBox_LoadCrop.TabIndex = 12;
            this.comboBox_LoadCrop.Visible = false;
            // 
            // btn_LoadCrop
            // 
            this.btn_LoadCrop.Location = new System.Drawing.Point(139, 154);
            this.btn_LoadCrop.Name = "btn_LoadCrop";
            this.btn_LoadCrop.Size = new System.Drawing.Size(75, 23);
            this.btn_LoadCrop.TabIndex = 13;
            this.btn_LoadCrop.Text = "Load Crop";
            this.btn_LoadCrop.UseVisualStyleBackColor = true;
            this.btn_LoadCrop.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 122);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(3);
            this.label4.Size = new System.Drawing.Size(101, 19);
            this.label4.TabIndex = 14;
            this.label4.Text = "Per Tri Draw Order";
            // 
            // cb_PerTriDrawOrder
            // 
            this.cb_PerTriDrawOrder.AutoSize = true;
            this.cb_PerTriDrawOrder.Location = new System.Drawing.Point(139, 125);
            this.cb_PerTriDrawOrder.Name = "cb_PerTriDrawOrder";
            this.cb_PerTriDrawOrder.Size = new System.Drawing.Size(15, 14);
            this.cb_PerTriDrawOrder.TabIndex = 15;
            this.cb_PerTriDrawOrder.UseVisualStyleBackColor = true;
            this.cb_PerTriDrawOrder.CheckedChanged += new System.EventHandler(this.cb_PerTriDrawOrder_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 76);
            this.label5.Name = "label5";
            this.label5.Padding = new System.Windows.Forms.Padding(3);
            this.label5.Size = new System.Drawing.Size(130, 19);
            this.label5.TabIndex = 16;
            this.label5.Text = "Increase Volume Scaling";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 52);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(3);
            this.label1.Size = new System.Drawing.Size(100, 19);
            this.label1.TabIndex = 8;
            this.label1.Text = "Dynamic Sampling";
            // 
            // checkBox_DynamicSampling
            // 
            this.checkBox_DynamicSampling.AutoSize = true;
            this.checkBox_DynamicSampling.Location = new System.Drawing.Point(139, 55);
            this.checkBox_DynamicSampling.Name = "checkBox_DynamicSampling";
            this.checkBox_DynamicSampling.Size = new System.Drawing.Size(15, 14);
            this.checkBox_DynamicSampling.TabIndex = 9;
            this.checkBox_DynamicSampling.UseVisualStyleBackColor = true;
            // 
            // cb_IncreaseVolumeScaling
            // 
            this.cb_IncreaseVolumeScaling.AutoSize = true;
            this.cb_IncreaseVolumeScaling.Location = new System.Drawing.Point(139, 79);
            this.cb_IncreaseVolumeScaling.Name = "cb_IncreaseVolumeScaling";
            this.cb_IncreaseVolumeScaling.Size = new System.Drawing.Size(15, 14);
            this.cb_IncreaseVolumeScaling.TabIndex = 17;
            this.cb_IncreaseVolumeScaling.UseVisualStyleBackColor = true;
            this.cb_IncreaseVolumeScaling.CheckedChanged += new System.EventHandler(this.cb_IncreaseVolumeScaling_CheckedChanged);
            // 
            // RawVolumeRenderingSettingsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "RawVolumeRenderingSettingsPanel";
            this.Size = new System.Drawing.Size(260, 470);
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_ViewPortDownsample)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_sampleRate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_SurfaceSampleScale)).EndInit();
            this.ResumeLayout(false);

        }
        #region Reference to Settings model
        /// <summary>
        /// settings carries the Shown and OnlyEditShow flags, while displayModel's VolumeModel is
        /// the target of every control edit.
        /// </summary>
        private RenderSettingsModel settings;
        private DisplayModel displayModel;
        public RenderSettingsModel Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// set, model and model.VolumeModel must be non-null because all are dereferenced here, and
        /// each model value must lie within the matching control's Minimum and Maximum, or the
        /// NumericUpDown Value setter throws ArgumentOutOfRangeException.
        /// </summary>
        public RawVolumeRenderingSettingsPanel(int channel, int t, RenderSettingsModel set, DisplayModel model)
        {
            InitializeComponent();


            settings = set;
            // Constructing the panel marks the volume as shown and tags the settings node as
            // volume rendering settings.
            settings.Shown = true;
            settings.Type = NodeTag.NodeTypes.VolumeRenderingSettings;
            displayModel = model;
            channelIndex = channel;
            this.tFrame = t;

            // Each value is assigned before its ValueChanged handler is attached, so the initial
            // load does not write the same value back to the model.
            numeric_ViewPortDownsample.Value = Convert.ToDecimal(displayModel.VolumeModel.ScalableView);
            numeric_ViewPortDownsample.ValueChanged += new EventHandler(numeric_ViewPortDownsample_ValueChanged);
            numeric_sampleRate.Value = Convert.ToDecimal(displayModel.VolumeModel.SampleRate);
            numeric_sampleRate.ValueChanged += new EventHandler(numeric_sampleRate_ValueChanged);
            numeric_SurfaceSampleScale.Value = Convert.ToDecimal(displayModel.VolumeModel.SurfaceSampleScale);
            numeric_SurfaceSampleScale.ValueChanged += new EventHandler(numeric_SurfaceSampleScale_ValueChanged);

            checkBox_DynamicSampling.Checked = displayModel.VolumeModel.DynamicSampling;
            checkBox_DynamicSampling.CheckedChanged += new EventHandler(checkBox_DynamicSampling_CheckedChanged);
            // This handler was already attached in InitializeComponent, so if the model value is
            // true this assignment fires it and writes the same value back to PerTriDrawOrder.
            cb_PerTriDrawOrder.Checked = displayModel.VolumeModel.PerTriDrawOrder;
            // Needed here because the dynamic sampling handler, which normally calls this, was
            // attached only after Checked was set. Example: DynamicSampling true leaves both
            // sample inputs disabled from the start.
            refreshSampleEnableDisable();

        }

        private void numeric_SurfaceSampleScale_ValueChanged(object sender, EventArgs e)
        {
            // The control's decimal is cast to float for the model; the same conversion is used by
            // the other numeric handlers.
            displayModel.VolumeModel.SurfaceSampleScale = (float)numeric_SurfaceSampleScale.Value;
        }

        #endregion
        
        private void refreshSampleEnableDisable()
        {
            // Checked disables both the sample rate and viewport scale inputs, unchecked enables
            // them; the surface sample scale input stays enabled either way.
            numeric_ViewPortDownsample.Enabled = !checkBox_DynamicSampling.Checked;
            numeric_sampleRate.Enabled = !checkBox_DynamicSampling.Checked;
        }
        private void checkBox_DynamicSampling_CheckedChanged(object sender, EventArgs e)
        {
            // The model is updated first, then the dependent inputs are enabled or disabled to
            // match.
            displayModel.VolumeModel.DynamicSampling = checkBox_DynamicSampling.Checked;

            refreshSampleEnableDisable();
        }

        private void numeric_sampleRate_ValueChanged(object sender, EventArgs e)
        {
            displayModel.VolumeModel.SampleRate = (float)numeric_sampleRate.Value;
        }

        private void numeric_ViewPortDownsample_ValueChanged(object sender, EventArgs e)
        {
            displayModel.VolumeModel.ScalableView = (float)numeric_ViewPortDownsample.Value;

        }
        public void UpdateVolumePanel(int t)
        {
            // Only records the frame index; nothing is redrawn here.
            this.tFrame = t;
        }

        public void UpdateGlobalVolume()
        {
            // With no active recognition frame there is nothing to refresh, so the call returns
            // without effect.
            var frame = MainForm.Instance.ActiveRecognitionFrame;
            if(frame == null)
                return;
            frame.Viewer.VolumeRenderer.VolumeGlobalUpdate(channelIndex);
        }
        public void ToggleVolume(bool on)
        {
            // OnlyEditShow is raised before Shown changes and before the renderer update, and
            // cleared afterwards, so it is true only for the span of this call.
            settings.OnlyEditShow = true;
            settings.Shown = on;
            UpdateGlobalVolume();
            settings.OnlyEditShow = false;
        }

        private void cb_PerTriDrawOrder_CheckedChanged(object sender, EventArgs e)
        {
            displayModel.VolumeModel.PerTriDrawOrder = cb_PerTriDrawOrder.Checked;
        }

        private void cb_IncreaseVolumeScaling_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox starts unchecked because the constructor does not read this setting
            // from the model.
            displayModel.VolumeModel.SetVolumeDiagonalScaling(cb_IncreaseVolumeScaling.Checked);
        }
    }
}

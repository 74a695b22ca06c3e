/*
 * Lets the user set orientation, position, size, scale and copy count for printing the active
 * field of view of the main form's gallery, then prints it through a PrintDocument. Each control's
 * handler copies its value into a private field and calls invalidatePreview. When the preview is
 * enabled, invalidatePreview sets drawingPreview and asks the PrintPreviewControl to render again,
 * and that render goes through the same PrintPage path as a real print. BlitCurrentFrameToGraphics
 * takes the size from setDestinationHeightWidth and the position from the centring flags, then
 * draws the gallery bitmap and its overlays. EndPrint clears drawingPreview, so the next job
 * prints at full quality.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.MainGUI.Views.Imaging;


namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A print settings user control, using winforms rather than WPF since
    /// Print to WPF has documented bugs: 
    ///     http://social.msdn.microsoft.com/forums/en-US/wpf/thread/f7a57a73-2414-483e-9580-665fc896eac7
    /// </summary>
    public class FOVPrintSettings : System.Windows.Forms.UserControl
    {
        
        // Constants
        const string PRINT_LABEL = "Printer: ";
        /// <summary>
        /// This limits both the scale spinner and the size spinners, relative to the largest image
        /// dimension.
        /// </summary>
        const int MAX_PRINT_ZOOM = 10;
        const float MAX_RENDERING_RES = 20000;

        // State
        int printHeight = 1;
        /// <summary>
        /// Manual print size in page units. setDestinationHeightWidth reads it only when the aspect
        /// ratio is not kept, and the Width and Height spinners or the aspect-ratio handler write
        /// it.
        /// </summary>
        int printWidth = 1;
        /// <summary>
        /// Multiplier applied to both sides when the aspect ratio is kept and Scale to Fit is off.
        /// It follows numeric_Scale, which allows 0.05 up to MAX_PRINT_ZOOM.
        /// </summary>
        double printScale = 1;
        /// <summary>
        /// When true, this flag forces both axes to be centred, whatever printCenteredTop and
        /// printCenteredLeft hold.
        /// </summary>
        bool printCentered = true;
        /// <summary>
        /// Read by setDestinationHeightWidth only after the aspect check has passed, so it has no
        /// effect while printMaintainAspect is false.
        /// </summary>
        bool printScaleToFit = true;
        /// <summary>
        /// Checked first in setDestinationHeightWidth. When false, the manual width and height win
        /// over every other size option.
        /// </summary>
        bool printMaintainAspect = true;

        #region Constructors

        /// <summary>
        /// The constructor builds the controls, sets the spinner limits, creates the print document
        /// and preview through init, and hooks the LostFocus handlers that refill cleared spinners.
        /// </summary>
        public FOVPrintSettings()
        {
            // This must run first, because every later step reads or writes the controls it
            // creates.
            this.InitializeComponent();
            
            // Init
            this.numeric_Height.Maximum = GlobalInfo.MaxImageDimension * MAX_PRINT_ZOOM;
            // Scale is capped directly at MAX_PRINT_ZOOM, while the size spinners are capped at
            // the largest image dimension times that factor.
            this.numeric_Scale.Maximum = MAX_PRINT_ZOOM;
            // init syncs the check boxes and radio buttons with the state fields, and its writes
            // fire their handlers. It also creates printDoc, settings and the preview control,
            // which later handlers use.
            this.init();

            // init sets only the width spinner's minimum, so setting the maximum after init leaves
            // a 1 to limit range.
            this.numeric_Width.Maximum = GlobalInfo.MaxImageDimension * MAX_PRINT_ZOOM;
            // decimal(5, 0, 0, false, 2) is 5 scaled by 10^-2, so the scale can go no lower than
            // 0.05.
            this.numeric_Scale.Minimum = new decimal(5, 0, 0, false, 2);

            // Add event handler for when the user wants to set the value of the print by typing numbers.
            this.numeric_Width.LostFocus += new EventHandler(numeric_Width_LostFocus);
            // WinForms raises LostFocus when the user leaves the field. Each handler acts only
            // when the text box was left empty.
            this.numeric_Height.LostFocus += new EventHandler(numeric_Height_LostFocus);
            this.numeric_LeftPosition.LostFocus += new EventHandler(numeric_LeftPosition_LostFocus);
            this.numeric_TopPosition.LostFocus += new EventHandler(numeric_TopPosition_LostFocus);
            this.numeric_NumCopies.LostFocus += new EventHandler(numeric_NumCopies_LostFocus);
            this.numeric_Scale.LostFocus += new EventHandler(numeric_Scale_LostFocus);

        }

        #endregion

        #region Members
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox checkBox_centered;
        private System.Windows.Forms.RadioButton radioButton_Portrait;
        private System.Windows.Forms.RadioButton radioButton_Landscape;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lbl_Left;
        private System.Windows.Forms.Label lbl_Top;
        private System.Windows.Forms.Button button_Print;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBox_ScaleToFit;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Panel panel_PrintPreview;
        private System.Windows.Forms.NumericUpDown numeric_Scale;
        private System.Windows.Forms.NumericUpDown numeric_LeftPosition;
        private System.Windows.Forms.NumericUpDown numeric_TopPosition;
        private System.Windows.Forms.NumericUpDown numeric_Width;
        private System.Windows.Forms.NumericUpDown numeric_Height;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkbox_CenterTop;
        private System.Windows.Forms.CheckBox checkBox_CenterLeft;
        private System.Windows.Forms.CheckBox checkBox_MaintainAspectRatio;
        private System.Windows.Forms.Button button_PrinterSetup;

        // Others
        private System.Drawing.Printing.PrintDocument printDoc;  
        private System.Windows.Forms.PrintDialog printDialog;

        private System.Drawing.Printing.PrintController controller;
        /// <summary>
        /// A single PageSettings object shared by the document defaults and by QueryPageSettings.
        /// The orientation radio buttons write Landscape here, and the preview path reads it to
        /// decide whether to swap axes.
        /// </summary>
        private System.Drawing.Printing.PageSettings settings;
        private System.Windows.Forms.Label label_PrinterName;
        private System.Windows.Forms.NumericUpDown numeric_NumCopies;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label_Footer;
        private System.Windows.Forms.CheckBox checkBox_EnablePreview;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;

        // True Print Preview
        private System.Windows.Forms.PrintPreviewControl pPreviewControl;

        /// <summary>
        /// This is true while code writes computed sizes or positions into the spinners. The
        /// ValueChanged handlers then return early, so those writes do not go back into the print
        /// state or start another preview redraw.
        /// </summary>
        private bool settingNumerics = false;
        /// <summary>
        /// Set by invalidatePreview and cleared by printDoc_EndPrint. While true,
        /// BlitCurrentFrameToGraphics takes the preview branch: fast rendering, hard margins added
        /// and computed values written back into the spinners.
        /// </summary>
        private bool drawingPreview = false;
        private bool previewHasPainted = false;

        // State
        private bool updatePreview = false;

        #endregion

        #region Fields

        /// <summary>
        /// A single static logger, shared by every instance of this control.
        /// </summary>
        private static DravoNia.Utility.LogMessenger Msg = new LogMessenger("FOVPrint");

        /// <summary>
        /// Holds the bitmap from the most recent page render. Each PrintPage call replaces it with
        /// a fresh draw from the gallery.
        /// </summary>
        private Bitmap nativeResBitmap = null;

        /// <summary>
        /// User-entered offsets from the position spinners. They are used only when the matching
        /// centring option is off, and the preview's write-back to the spinners leaves them
        /// unchanged because of the settingNumerics guard.
        /// </summary>
        private int printTopLocation;
        private int printLeftLocation;

        /// <summary>
        /// Per-axis centring flags. checkBox_centered sets both at once by ticking their check
        /// boxes.
        /// </summary>
        private bool printCenteredTop;
        private bool printCenteredLeft;
        /// <summary>
        /// Copied into settings.Landscape by the radio handlers and used by init as the starting
        /// orientation.
        /// </summary>
        private bool printLandscape = false;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Standard designer dispose pattern. Components are disposed only on an explicit Dispose
        /// call, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The SuspendLayout and BeginInit calls are paired with ResumeLayout and
        /// EndInit at the end, so layout and spinner initialisation are held back until every
        /// property is set. The CheckedChanged, ValueChanged and Click handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox_centered = new System.Windows.Forms.CheckBox();
            this.radioButton_Portrait = new System.Windows.Forms.RadioButton();
            this.radioButton_Landscape = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBox_CenterLeft = new System.Windows.Forms.CheckBox();
            this.checkbox_CenterTop = new System.Windows.Forms.CheckBox();
            this.numeric_LeftPosition = new System.Windows.Forms.NumericUpDown();
            this.numeric_TopPosition = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.lbl_Top = new System.Windows.Forms.Label();
            this.lbl_Left = new System.Windows.Forms.Label();
            this.button_Print = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBox_ScaleToFit = new System.Windows.Forms.CheckBox();
            this.checkBox_MaintainAspectRatio = new System.Windows.Forms.CheckBox();
            this.numeric_Height = new System.Windows.Forms.NumericUpDown();
            this.numeric_Width = new System.Windows.Forms.NumericUpDown();
            this.numeric_Scale = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.panel_PrintPreview = new System.Windows.Forms.Panel();
            this.button_PrinterSetup = new System.Windows.Forms.Button();
            this.label_PrinterName = new System.Windows.Forms.Label();
            this.numeric_NumCopies = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label_Footer = new System.Windows.Forms.Label();
            this.checkBox_EnablePreview = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_LeftPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_TopPosition)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Height)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Width)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Scale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_NumCopies)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBox_centered
            // 
            this.checkBox_centered.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.checkBox_centered, 3);
            this.checkBox_centered.Location = new System.Drawing.Point(3, 3);
            this.checkBox_centered.Name = "checkBox_centered";
            this.checkBox_centered.Size = new System.Drawing.Size(89, 17);
            this.checkBox_centered.TabIndex = 0;
            this.checkBox_centered.Text = "Center Image";
            this.checkBox_centered.UseVisualStyleBackColor = true;
            this.checkBox_centered.CheckedChanged += new System.EventHandler(this.checkBox_centered_CheckedChanged);
            // 
            // radioButton_Portrait
            // 
            this.radioButton_Portrait.AutoSize = true;
            this.radioButton_Portrait.Location = new System.Drawing.Point(6, 18);
            this.radioButton_Portrait.Name = "radioButton_Portrait";
            this.radioButton_Portrait.Size = new System.Drawing.Size(58, 17);
            this.radioButton_Portrait.TabIndex = 1;
            this.radioButton_Portrait.TabStop = true;
            this.radioButton_Portrait.Text = "Portrait";
            this.radioButton_Portrait.UseVisualStyleBackColor = true;
            this.radioButton_Portrait.CheckedChanged += new System.EventHandler(this.radioButton_Portrait_CheckedChanged);
            // 
            // radioButton_Landscape
            // 
            this.radioButton_Landscape.AutoSize = true;
            this.radioButton_Landscape.Location = new System.Drawing.Point(6, 41);
            this.radioButton_Landscape.Name = "radioButton_Landscape";
            this.radioButton_Landscape.Size = new System.Drawing.Size(78, 17);
            this.radioButton_Landscape.TabIndex = 2;
            this.radioButton_Landscape.TabStop = true;
            this.radioButton_Landscape.Text = "Landscape";
            this.radioButton_Landscape.UseVisualStyleBackColor = true;
            this.radioButton_Landscape.CheckedChanged += new System.EventHandler(this.radioButton_Landscape_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton_Landscape);
            this.groupBox1.Controls.Add(this.radioButton_Portrait);
            this.groupBox1.Location = new System.Drawing.Point(561, 216);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(90, 92);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Orientation";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Location = new System.Drawing.Point(8, 40);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 123);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Position";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 8;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.checkBox_centered, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBox_CenterLeft, 4, 2);
            this.tableLayoutPanel1.Controls.Add(this.checkbox_CenterTop, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.numeric_LeftPosition, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.numeric_TopPosition, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.label4, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbl_Top, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbl_Left, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(188, 98);
            this.tableLayoutPanel1.TabIndex = 108;
            // 
            // checkBox_CenterLeft
            // 
            this.checkBox_CenterLeft.AutoSize = true;
            this.checkBox_CenterLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBox_CenterLeft.Location = new System.Drawing.Point(127, 52);
            this.checkBox_CenterLeft.Name = "checkBox_CenterLeft";
            this.checkBox_CenterLeft.Size = new System.Drawing.Size(18, 20);
            this.checkBox_CenterLeft.TabIndex = 106;
            this.checkBox_CenterLeft.UseVisualStyleBackColor = true;
            this.checkBox_CenterLeft.CheckedChanged += new System.EventHandler(this.checkBox_CenterLeft_CheckedChanged);
            // 
            // checkbox_CenterTop
            // 
            this.checkbox_CenterTop.AutoSize = true;
            this.checkbox_CenterTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkbox_CenterTop.Location = new System.Drawing.Point(127, 26);
            this.checkbox_CenterTop.Name = "checkbox_CenterTop";
            this.checkbox_CenterTop.Size = new System.Drawing.Size(18, 20);
            this.checkbox_CenterTop.TabIndex = 105;
            this.checkbox_CenterTop.UseVisualStyleBackColor = true;
            this.checkbox_CenterTop.CheckedChanged += new System.EventHandler(this.checkbox_CenterTop_CheckedChanged);
            // 
            // numeric_LeftPosition
            // 
            this.numeric_LeftPosition.Location = new System.Drawing.Point(52, 52);
            this.numeric_LeftPosition.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numeric_LeftPosition.Minimum = new decimal(new int[] { 100000, 0, 0, -2147483648 });
            this.numeric_LeftPosition.Name = "numeric_LeftPosition";
            this.numeric_LeftPosition.Size = new System.Drawing.Size(69, 20);
            this.numeric_LeftPosition.TabIndex = 104;
            this.numeric_LeftPosition.ValueChanged += new System.EventHandler(this.numeric_LeftPosition_ValueChanged);
            // 
            // numeric_TopPosition
            // 
            this.numeric_TopPosition.Location = new System.Drawing.Point(52, 26);
            this.numeric_TopPosition.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numeric_TopPosition.Minimum = new decimal(new int[] { 100000, 0, 0, -2147483648 });
            this.numeric_TopPosition.Name = "numeric_TopPosition";
            this.numeric_TopPosition.Size = new System.Drawing.Size(69, 20);
            this.numeric_TopPosition.TabIndex = 103;
            this.numeric_TopPosition.ValueChanged += new System.EventHandler(this.numeric_TopPosition_ValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label4, 3);
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(117, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 23);
            this.label4.TabIndex = 107;
            this.label4.Text = "Center";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_Top
            // 
            this.lbl_Top.AutoSize = true;
            this.lbl_Top.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_Top.Location = new System.Drawing.Point(23, 23);
            this.lbl_Top.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lbl_Top.Name = "lbl_Top";
            this.lbl_Top.Size = new System.Drawing.Size(26, 26);
            this.lbl_Top.TabIndex = 98;
            this.lbl_Top.Text = "Top";
            this.lbl_Top.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbl_Left
            // 
            this.lbl_Left.AutoSize = true;
            this.lbl_Left.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbl_Left.Location = new System.Drawing.Point(23, 49);
            this.lbl_Left.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lbl_Left.Name = "lbl_Left";
            this.lbl_Left.Size = new System.Drawing.Size(26, 26);
            this.lbl_Left.TabIndex = 99;
            this.lbl_Left.Text = "Left";
            this.lbl_Left.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button_Print
            // 
            this.button_Print.Location = new System.Drawing.Point(561, 35);
            this.button_Print.Name = "button_Print";
            this.button_Print.Size = new System.Drawing.Size(90, 23);
            this.button_Print.TabIndex = 6;
            this.button_Print.Text = "OK";
            this.button_Print.UseVisualStyleBackColor = true;
            this.button_Print.Click += new System.EventHandler(this.button_Print_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.AutoSize = true;
            this.groupBox3.Controls.Add(this.tableLayoutPanel2);
            this.groupBox3.Location = new System.Drawing.Point(8, 169);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(200, 171);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Print Size";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.checkBox_ScaleToFit, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBox_MaintainAspectRatio, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.numeric_Height, 2, 3);
            this.tableLayoutPanel2.Controls.Add(this.numeric_Width, 2, 4);
            this.tableLayoutPanel2.Controls.Add(this.numeric_Scale, 2, 1);
            this.tableLayoutPanel2.Controls.Add(this.label2, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label1, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label3, 1, 4);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(6, 19);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 6;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(155, 133);
            this.tableLayoutPanel2.TabIndex = 106;
            // 
            // checkBox_ScaleToFit
            // 
            this.checkBox_ScaleToFit.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.checkBox_ScaleToFit, 3);
            this.checkBox_ScaleToFit.Location = new System.Drawing.Point(3, 3);
            this.checkBox_ScaleToFit.Name = "checkBox_ScaleToFit";
            this.checkBox_ScaleToFit.Size = new System.Drawing.Size(79, 17);
            this.checkBox_ScaleToFit.TabIndex = 0;
            this.checkBox_ScaleToFit.Text = "Scale to Fit";
            this.checkBox_ScaleToFit.UseVisualStyleBackColor = true;
            this.checkBox_ScaleToFit.CheckedChanged += new System.EventHandler(this.checkBox_ScaleToFit_CheckedChanged);
            // 
            // checkBox_MaintainAspectRatio
            // 
            this.checkBox_MaintainAspectRatio.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.checkBox_MaintainAspectRatio, 3);
            this.checkBox_MaintainAspectRatio.Location = new System.Drawing.Point(3, 52);
            this.checkBox_MaintainAspectRatio.Name = "checkBox_MaintainAspectRatio";
            this.checkBox_MaintainAspectRatio.Size = new System.Drawing.Size(130, 17);
            this.checkBox_MaintainAspectRatio.TabIndex = 105;
            this.checkBox_MaintainAspectRatio.Text = "Maintain Aspect Ratio";
            this.checkBox_MaintainAspectRatio.UseVisualStyleBackColor = true;
            this.checkBox_MaintainAspectRatio.CheckedChanged += new System.EventHandler(this.checkBox_MaintainAspectRatio_CheckedChanged);
            // 
            // numeric_Height
            // 
            this.numeric_Height.AutoSize = true;
            this.numeric_Height.Location = new System.Drawing.Point(59, 75);
            this.numeric_Height.Name = "numeric_Height";
            this.numeric_Height.Size = new System.Drawing.Size(41, 20);
            this.numeric_Height.TabIndex = 103;
            this.numeric_Height.ValueChanged += new System.EventHandler(this.numeric_Height_ValueChanged);
            // 
            // numeric_Width
            // 
            this.numeric_Width.AutoSize = true;
            this.numeric_Width.Location = new System.Drawing.Point(59, 101);
            this.numeric_Width.Name = "numeric_Width";
            this.numeric_Width.Size = new System.Drawing.Size(41, 20);
            this.numeric_Width.TabIndex = 104;
            this.numeric_Width.ValueChanged += new System.EventHandler(this.numeric_Width_ValueChanged);
            // 
            // numeric_Scale
            // 
            this.numeric_Scale.AutoSize = true;
            this.numeric_Scale.DecimalPlaces = 2;
            this.numeric_Scale.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numeric_Scale.Location = new System.Drawing.Point(59, 26);
            this.numeric_Scale.Name = "numeric_Scale";
            this.numeric_Scale.Size = new System.Drawing.Size(56, 20);
            this.numeric_Scale.TabIndex = 102;
            this.numeric_Scale.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numeric_Scale.ValueChanged += new System.EventHandler(this.numeric_Scale_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(18, 23);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 26);
            this.label2.TabIndex = 98;
            this.label2.Text = "Scale";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(18, 72);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 26);
            this.label1.TabIndex = 99;
            this.label1.Text = "Height";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(18, 98);
            this.label3.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 26);
            this.label3.TabIndex = 101;
            this.label3.Text = "Width";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(561, 64);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(90, 23);
            this.button_Cancel.TabIndex = 8;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // panel_PrintPreview
            // 
            this.panel_PrintPreview.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel_PrintPreview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel_PrintPreview.Location = new System.Drawing.Point(214, 35);
            this.panel_PrintPreview.Name = "panel_PrintPreview";
            this.panel_PrintPreview.Size = new System.Drawing.Size(341, 273);
            this.panel_PrintPreview.TabIndex = 10;
            // 
            // button_PrinterSetup
            // 
            this.button_PrinterSetup.Location = new System.Drawing.Point(561, 93);
            this.button_PrinterSetup.Name = "button_PrinterSetup";
            this.button_PrinterSetup.Size = new System.Drawing.Size(90, 23);
            this.button_PrinterSetup.TabIndex = 11;
            this.button_PrinterSetup.Text = "Setup...";
            this.button_PrinterSetup.UseVisualStyleBackColor = true;
            this.button_PrinterSetup.Click += new System.EventHandler(this.button_PrinterSetup_Click);
            // 
            // label_PrinterName
            // 
            this.label_PrinterName.AutoSize = true;
            this.label_PrinterName.Location = new System.Drawing.Point(5, 10);
            this.label_PrinterName.Name = "label_PrinterName";
            this.label_PrinterName.Size = new System.Drawing.Size(43, 13);
            this.label_PrinterName.TabIndex = 12;
            this.label_PrinterName.Text = "Printer: ";
            // 
            // numeric_NumCopies
            // 
            this.numeric_NumCopies.Location = new System.Drawing.Point(564, 179);
            this.numeric_NumCopies.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numeric_NumCopies.Name = "numeric_NumCopies";
            this.numeric_NumCopies.Size = new System.Drawing.Size(51, 20);
            this.numeric_NumCopies.TabIndex = 13;
            this.numeric_NumCopies.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numeric_NumCopies.ValueChanged += new System.EventHandler(this.numeric_NumCopies_ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(561, 151);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(82, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Num. of Copies:";
            // 
            // label_Footer
            // 
            this.label_Footer.AutoSize = true;
            this.label_Footer.Location = new System.Drawing.Point(5, 345);
            this.label_Footer.Name = "label_Footer";
            this.label_Footer.Size = new System.Drawing.Size(60, 13);
            this.label_Footer.TabIndex = 15;
            this.label_Footer.Text = "Resolution:";
            // 
            // checkBox_EnablePreview
            // 
            this.checkBox_EnablePreview.AutoSize = true;
            this.checkBox_EnablePreview.Location = new System.Drawing.Point(336, 314);
            this.checkBox_EnablePreview.Name = "checkBox_EnablePreview";
            this.checkBox_EnablePreview.Size = new System.Drawing.Size(64, 17);
            this.checkBox_EnablePreview.TabIndex = 106;
            this.checkBox_EnablePreview.Text = "Preview";
            this.checkBox_EnablePreview.UseVisualStyleBackColor = true;
            this.checkBox_EnablePreview.CheckedChanged += new System.EventHandler(this.checkBox_EnablePreview_CheckedChanged);
            // 
            // FOVPrintSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox_EnablePreview);
            this.Controls.Add(this.label_Footer);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.numeric_NumCopies);
            this.Controls.Add(this.label_PrinterName);
            this.Controls.Add(this.button_PrinterSetup);
            this.Controls.Add(this.panel_PrintPreview);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.button_Print);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "FOVPrintSettings";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(664, 362);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_LeftPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_TopPosition)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Height)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Width)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_Scale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_NumCopies)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Reports and sets whether the preview is enabled, which also decides whether
        /// invalidatePreview redraws.
        /// </summary>
        public bool UpdatePreview
        {
            get { return this.updatePreview; }
            set
            {
                // Setting the check box fires its CheckedChanged handler, which also updates the
                // preview's visibility.
                this.checkBox_EnablePreview.Checked = value;
                // Assigned here as well because the CheckedChanged event fires only when the check
                // state actually changes. If the box already had this value, no handler runs, and
                // this line keeps the field in line with it.
                this.updatePreview = value;
            }
        }

        /// <summary>
        /// Renders one page for both the preview and the real print. It reads the gallery fresh on
        /// every call, takes the size from setDestinationHeightWidth and the position from the
        /// centring flags, then draws the bitmap and its overlays and updates the footer.
        /// </summary>
        public void BlitCurrentFrameToGraphics(PrintPageEventArgs e)
        {
            // If there are no items in the gallery, stop.
            var fg = MainForm.Instance.ActiveRecognitionFrame.Gallery;
            // With an empty gallery the page is left blank and the footer keeps its last text.
            if (fg.Items == null || fg.Items.Count == 0) { return; }

            // Grab the render layers and FOV index in the gallery.
            int fgi = fg.IndexOf(fg.ActiveFov);

            // Native pixel size of the active field's base grid. All scaling below starts from
            // these values.
            int width, height;
            int printwidth = 0, printheight = 0, leftloc = 0, toploc = 0;

            float renderScale;
            float idealOutputPrintScaling;

            // Find the active field.
            width = fg.ActiveFov.BaseGrid.Width;
            height = fg.ActiveFov.BaseGrid.Height;

            toploc = leftloc = printwidth = printheight = 0;

            // The native size is the starting value, but every branch of setDestinationHeightWidth
            // overwrites both outputs.
            printheight = height;
            printwidth = width;

            // Height comes before width in both the input and output pairs, the reverse of the
            // width-first order used elsewhere.
            this.setDestinationHeightWidth(e.Graphics, height, width, ref printheight, ref printwidth);
            // The overall Center option overrides the separate top and left settings.
            if (!this.printCentered && !this.printCenteredTop)
            {
                // The user's top offset is used as given, with no clamping to the page, so it may
                // push the image partly off the page.
                toploc = this.printTopLocation;
            }
            else
            {
                // Centring puts equal space on both sides. Example: page height 850 and print
                // height 400 give top 225. The result is negative when the print is taller than
                // the page.
                toploc = (e.PageBounds.Height - printheight) / 2;
            }

            // Left follows the same rule as top. Example: page width 850 and print width 600 give
            // a left of 125.
            if (!this.printCentered && !this.printCenteredLeft)
            {
                leftloc = this.printLeftLocation;
            }
            else
            {
                leftloc = (e.PageBounds.Width - printwidth) / 2;
            }

            if (this.drawingPreview)
            {
                // Show the layout computed for the preview in the spinners without changing the
                // stored values, which stay as the user set them.
                this.settingNumerics = true;
                // Writing these spinners fires their ValueChanged handlers, which return at once
                // while settingNumerics is true.
                this.numeric_LeftPosition.Value = leftloc;
                this.numeric_TopPosition.Value = toploc;
                this.numeric_Width.Value = printwidth;
                this.numeric_Height.Value = printheight;
                this.settingNumerics = false;

                // The hard margins are added only on the preview path. A real print leaves
                // positions as computed, relative to the page origin.
                leftloc += (int)this.settings.HardMarginX;
                // HardMargin values come from the shared page settings and are truncated to int
                // before they are added.
                toploc += (int)this.settings.HardMarginY;

                // Preview renders are logged at debug level, while real prints log at info level
                // below.
                Msg.Debug(
                    "Printing doc {0}: Dimensions: {1},{2}....{3}x{4}",
                    fg.Name,
                    leftloc,
                    toploc,
                    printwidth,
                    printheight
                );

                // Preview uses fast, low-quality rendering. The printed page uses the high-quality
                // settings below.
                e.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                e.Graphics.InterpolationMode = InterpolationMode.Low;
                e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;

                // With Scale to Fit on, the preview asks the gallery for a bitmap at a reduced
                // scale. Example: page 850x1100 and image 2000x1500 give min(1, 1100/2000) = 0.55.
                // A small image gets 1, never more.
                if (this.checkBox_ScaleToFit.Checked)
                {
                    // Set the render scale to make the preview look crisp and can handle different screen resolutions.  
                    // Factoring the height and width in the 'max' allows for both portrait and landscape DPI to be calculated.
                    renderScale = Math.Min(1.0f, (float)Math.Max(e.PageBounds.Height, e.PageBounds.Width) / (float)Math.Max(width, height));
                    // This branch passes renderScale, while the other branches pass 1. DrawImage
                    // stretches whatever comes back to the computed print rectangle.
                    nativeResBitmap = fg.Draw(fgi, fg.Z, fg.T, renderScale, RenderLayers.All, OnMissing.ReturnBlank);

                    e.Graphics.DrawImage(nativeResBitmap, leftloc, toploc, printwidth, printheight);
                    // In the preview, the current landscape setting becomes the transpose flag, so
                    // the overlay area is swapped to match a landscape page.
                    this.DrawCalibration(fg, fgi, e.Graphics, new Rectangle(leftloc, toploc, printwidth, printheight), settings.Landscape);
                }
                else
                {
                    renderScale = Math.Min(e.PageBounds.Width / (float)printwidth, e.PageBounds.Height / (float)printheight);
                    idealOutputPrintScaling = Math.Min(MAX_RENDERING_RES / width, MAX_RENDERING_RES / height);
                    renderScale = MathUtil.Clamp(renderScale, idealOutputPrintScaling);

                    // This branch renders at native scale and lets DrawImage resize the bitmap to
                    // printwidth by printheight.
                    nativeResBitmap = fg.Draw(fgi, fg.Z, fg.T, 1, RenderLayers.All, OnMissing.ReturnBlank);

                    // When both stored sizes are zero, they are filled with the computed size.
                    // That size then becomes the starting point for manual sizing.
                    if(this.printHeight == 0 && this.printWidth == 0)
                    {
                        this.printHeight = printheight;
                        this.printWidth = printwidth;
                    }

                    // Drawing uses the computed rectangle, with hard margins already added to the
                    // position on this path.
                    e.Graphics.DrawImage(nativeResBitmap, leftloc, toploc, printwidth, printheight);
                    this.DrawCalibration(fg, fgi, e.Graphics, new Rectangle(leftloc, toploc, printwidth, printheight), settings.Landscape);
                }

            }
            else
            {
                // Else if we are not drawing the preview...

                Msg.Log(
                    Level.Info,
                    "Printing doc {0}: Dimensions: {1},{2}....{3}x{4}",
                    fg.Name,
                    leftloc,
                    toploc,
                    printwidth,
                    printheight
                );

                // A real print switches to high-quality compositing, bicubic interpolation and
                // anti-aliased smoothing.
                e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                // Rendered at native scale. The Graphics settings above control how it is
                // resampled to the print size.
                nativeResBitmap = fg.Draw(fgi, fg.Z, fg.T, 1, RenderLayers.All, OnMissing.ReturnBlank);

                if (this.printHeight == 0 && this.printWidth == 0)
                {
                    this.printHeight = printheight;
                    this.printWidth = printwidth;
                }

                // Position here is relative to the margin origin set by OriginAtMargins in init,
                // and no hard margin is added.
                e.Graphics.DrawImage(nativeResBitmap, leftloc, toploc, printwidth, printheight);

                // A real print always passes false, so the overlay area is not transposed there.
                this.DrawCalibration(fg, fgi, e.Graphics, new Rectangle(leftloc, toploc, printwidth, printheight), false);
            }

            // The footer reports the source and target sizes and aspect ratios, so a change in
            // aspect shows up when the ratio is not kept.
            this.label_Footer.Text = String.Format(
                "Base Resolution: {0}x{1}, Target Resolution: {2}x{3}, Base Aspect: {4}, Target Aspect: {5}",
                width,
                height,
                printwidth,
                printheight,
                (float)width / (float)height,
                (float)printwidth / (float)printheight
            );
        }

        /// <summary>
        /// Draw the meta and scale overlays on top of the image.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clip"></param>
        private void DrawCalibration(FieldGallery fg, int view, Graphics g, Rectangle clip, bool transpose)
        {
            // The clip is in page coordinates. The transpose swaps width and height so the overlay
            // area matches a landscape preview before it is limited to the image rectangle.
            Rectangle viewable = DrawUtil.RoundOut(g.VisibleClipBounds);
            // The visible clip comes back as floats and is rounded outward to whole pixels before
            // the optional swap.
            if (transpose)
            {
                viewable = DrawUtil.Transpose(viewable);
            }

            // After the intersection, the overlay is limited to the part of the image rectangle
            // that is visible. If they do not overlap, Rectangle.Intersect leaves an empty
            // rectangle.
            viewable.Intersect(clip);

            // Always display these
            if (fg.MetaOverlayOn)
            {
                // The overlays get the scale at which the image was actually drawn, so overlay
                // size follows the printed image.
                fg.DrawMetaOverlay(view, (float)clip.Width / fg.ActiveFov.BaseGrid.Width, g, viewable);
            }
            // The two overlays are checked separately, so one, both or neither may be drawn.
            if (fg.ScaleOverlayOn)
            {
                // The scale is the drawn width over the native width. Example: an 800-wide
                // rectangle for a 2000-wide image gives 0.4, so the overlays shrink with the
                // image.
                fg.DrawScaleOverlay(view, (float)clip.Width / fg.ActiveFov.BaseGrid.Width, g, viewable);
            }
        }


        /// <summary>
        ///  set the target WIDTH and HEIGHT varialbes in the print document
        /// </summary>
        /// <param name="g"> the graphics being printed to </param>
        private void setDestinationHeightWidth(Graphics g, float inputHeight, float inputWidth, ref int tempHeight, ref int tempWidth)
        {
            // Each branch below sets both outputs and returns. The ratio is computed first, even
            // though only the scale-to-fit branches use it.
            Msg.Debug("Setting Height/Width for print (input): {0}w x {1}h ...Visible: {2}w x {3}h ",
                inputWidth, inputHeight, g.VisibleClipBounds.Width, g.VisibleClipBounds.Height);

            // This is the factor by which the input overshoots the visible area on its worse axis.
            // Example: a 2000w x 1000h image on an 800w x 1000h area gives max(1000/1000,
            // 2000/800) = 2.5, so scale-to-fit yields 800x400.
            double ratio = Math.Max((inputHeight) / g.VisibleClipBounds.Height, (inputWidth) / g.VisibleClipBounds.Width);

            // In a landscape preview the visible bounds are compared with height and width
            // swapped.
            if (this.settings.Landscape && this.drawingPreview)
            {
                // Example: visible bounds 850w x 1100h in a landscape preview with a 2000w x 1000h
                // image give max(1000/850, 2000/1100), about 1.82.
                ratio = Math.Max((inputHeight) / g.VisibleClipBounds.Width, (inputWidth) / g.VisibleClipBounds.Height);
            }
           
            // The checks run in this order. With aspect ratio off, the explicit width and height
            // always win, even if Scale to Fit is still checked.
            if (!printMaintainAspect)
            {
                // The input size is ignored here. Only the stored manual values count, even when
                // they change the image's proportions.
                tempHeight = this.printHeight;
                tempWidth = this.printWidth;

                return;
            }

            // A fixed scale multiplies both sides, truncated to int. Example: 1024x768 at 0.5
            // gives 512x384.
            if (!this.printScaleToFit)
            {
                // Truncation can give zero for a tiny image at a low scale. Example: a 10-pixel
                // side at 0.05 gives 0.
                tempHeight = (int)(inputHeight * this.printScale);
                tempWidth = (int)(inputWidth * this.printScale);
                return;
            }

            // An image that already fits is printed at its native size and never enlarged to fill
            // the page.
            if (ratio < 1 && this.printScaleToFit == true)
                // then it is smaller enough
            {
                // This branch runs only when ratio is below 1. A ratio of exactly 1 goes to the
                // else branch, where dividing by 1 gives the same size.
                tempHeight = (int)(inputHeight);
                tempWidth = (int)(inputWidth);

                return;
            }
            else
            {
                // Dividing both sides by the same ratio keeps the aspect ratio, and the
                // overshooting axis ends up exactly at the visible size.
                tempHeight = (int)(inputHeight / ratio);
                // The size is truncated toward zero, so the fitted axis may come out one unit
                // under the visible size.
                tempWidth = (int)(inputWidth / ratio);
                return;
            }

            
        }
        #region Private Methods

        /// <summary>
        /// Shows and regenerates the preview without the check box and updatePreview tests.
        /// drawingPreview is not set here, so unless it is already true, the render takes the
        /// full-quality print path.
        /// </summary>
        public void ForceRefreshPreview()
        {
            pPreviewControl.Visible = true;
            pPreviewControl.InvalidatePreview();
        }

        public void invalidatePreview()
        {

            // Redraw happens only when the preview box is checked and updatePreview is set.
            // Marking drawingPreview here makes the next PrintPage render as a preview.
            if (this.checkBox_EnablePreview.Checked && pPreviewControl != null && this.updatePreview)
            {
                pPreviewControl.Visible = true;
                this.drawingPreview = true;
                // The preview control regenerates its pages through printDoc, so PrintPage and
                // then EndPrint run for it, and EndPrint clears drawingPreview again.
                pPreviewControl.InvalidatePreview();
            }
        }

        /// <summary>
        /// Public, so callers can rebuild the print setup. Each call creates a new PrintDocument,
        /// attaches the handlers to it and replaces the preview control.
        /// </summary>
        public void init()
        {
            // Init the members, etc that pertain to prtinting
            printDoc = new System.Drawing.Printing.PrintDocument();
            // A StandardPrintController is attached to the document as its print controller.
            controller = new System.Drawing.Printing.StandardPrintController();

            settings = new PageSettings();
            // The page range is fixed to one, since PrintPage never asks for more pages.
            settings.PrinterSettings.ToPage = 1;
            settings.PrinterSettings.FromPage = 1;
            settings.Margins.Top = 0;
            settings.Margins.Bottom = 0;
            settings.Margins.Left = 0;
            settings.Margins.Right = 0;
            // Orientation comes from printLandscape, so a repeat init keeps the last radio-button
            // choice.
            settings.Landscape = printLandscape;

            // Drawing starts at the margin origin. All margins are set to zero, so that origin is
            // the printable page corner.
            this.printDoc.OriginAtMargins = true;
            this.printDoc.DefaultPageSettings = settings;
            this.printDoc.PrintController = controller;
            // The copy count starts at 1 and is mirrored into numeric_NumCopies below under the
            // settingNumerics guard.
            this.printDoc.PrinterSettings.Copies = 1;
            // PrintPage does the drawing, QueryPageSettings swaps in the shared settings, EndPrint
            // resets the preview flag and BeginPrint does nothing.
            this.printDoc.BeginPrint += new PrintEventHandler(printDoc_BeginPrint);
            this.printDoc.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
            this.printDoc.QueryPageSettings += new QueryPageSettingsEventHandler(printDoc_QueryPageSettings);
            this.printDoc.EndPrint += new PrintEventHandler(printDoc_EndPrint);

            // Register mouse wheel over left side to let the user zoom in.
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(FOVPrintSettings_MouseWheel);

            // These writes fire the handlers of any boxes whose state changes, which updates
            // dependent fields and enabled states. settings must already exist by now, because the
            // radio handlers write settings.Landscape.
            checkBox_MaintainAspectRatio.Checked = printMaintainAspect;
            checkBox_ScaleToFit.Checked = printScaleToFit;
            checkBox_centered.Checked = printCentered;
            checkbox_CenterTop.Checked = printCenteredTop;
            checkBox_CenterLeft.Checked = printCenteredLeft;
            // pPreviewControl is still the old one, or null on the first call. invalidatePreview
            // checks for null, so redraw requests from these handlers are safe to skip until
            // initPrintPreview runs.
            checkBox_EnablePreview.Checked = this.updatePreview;
            radioButton_Landscape.Checked = printLandscape;
            radioButton_Portrait.Checked = !printLandscape;
            this.nativeResBitmap = null;

            // Shows the document's current printer. button_PrinterSetup_Click updates it later.
            label_PrinterName.Text = PRINT_LABEL + printDoc.PrinterSettings.PrinterName;

            // Guarded so the NumCopies handler does not write the value straight back to the
            // document.
            this.settingNumerics = true;
            numeric_NumCopies.Value = this.printDoc.PrinterSettings.Copies;
            numeric_Height.Minimum = 1;
            numeric_Width.Minimum = 1;
            this.settingNumerics = false;

            // Continue init
            this.initPrintPreview();
        }

        /// <summary>
        /// Builds the PrintPreviewControl that renders printDoc inside panel_PrintPreview. It
        /// starts hidden until the preview check box or ForceRefreshPreview shows it.
        /// </summary>
        public void initPrintPreview()
        {
            // The old preview control is disposed before a new one replaces it, so init can be
            // called more than once.
            if (pPreviewControl != null)
            { pPreviewControl.Dispose(); }

            // A new control is bound to the current printDoc, which may itself be new after init.
            pPreviewControl = new System.Windows.Forms.PrintPreviewControl();
            pPreviewControl.Document = printDoc;
            pPreviewControl.Dock = DockStyle.Fill;
            pPreviewControl.Visible = false;
            pPreviewControl.BackColor = SystemColors.ControlDark;
            pPreviewControl.Refresh();

            // Docked to fill the panel. Adding it makes it the only child the shown code puts in
            // the panel.
            panel_PrintPreview.Controls.Add(pPreviewControl);
            // Wheel events over the preview go to the zoom handler.
            pPreviewControl.MouseWheel += new MouseEventHandler(pPreviewControl_MouseWheel);
        }

        /// <summary>
        /// EndPrint runs after both real prints and preview renders.
        /// </summary>
        void printDoc_EndPrint(object sender, PrintEventArgs e)
        {
            // Cleared at the end of every print job, preview included. A later Print call
            // therefore renders at full quality unless the preview is invalidated again.
            drawingPreview = false;   
        }

        //Callback method 3 most important method for printing out
        private void printDoc_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            e.PageSettings.PrinterSettings.ToPage = 1;
            e.PageSettings.PrinterSettings.FromPage = 1;
            e.PageSettings.Margins.Top = 0;
            e.PageSettings.Margins.Bottom = 0;
            e.PageSettings.Margins.Left = 0;
            e.PageSettings.Margins.Right = 0;
            // The event's settings are replaced with the shared settings object. That way
            // orientation changes made with the radio buttons reach every page, including preview
            // pages.
            e.PageSettings = settings;

        }

        //Callback method 2
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            /* We always blit the screen/buffer... Since we are "PRINTING" the screen, the print object
             * is usually tied to the screen.
             */
            this.BlitCurrentFrameToGraphics(e);
        }


        //Callback method 1
        private void printDoc_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
        }

        //Handler for clicking the print button
        private void button_Print_Click(object sender, EventArgs e)
        {
            // If Print throws, the catch below logs the message, stack trace, inner exception,
            // target method, data and page settings, then an error naming the printer.
            try
            {
                // Any failure is logged in detail below. The hosting form is closed whether or not
                // printing succeeded.
                printDoc.Print();
            }
            catch (Exception printException)
            {
                // The printer name comes from the shared page settings rather than from
                // printDoc.PrinterSettings.
                Msg.Write(String.Format("Print Failed Exception: {0}...\n{1}\nPrintTo:{2}", printException.Message, printException.StackTrace, this.settings.PrinterSettings.PrinterName), null);
                Msg.Write("PrintException:\n", printException);

                Msg.Write(String.Format(
                    "Print Inner Exception: {0}...\nMethod:{1}\nData: {2}\n",
                    printException.InnerException,
                    printException.TargetSite.ToString(),
                    printException.Data
                ));
                Msg.Write(String.Format("\nPrinterSettings: {0}\n", this.settings));
                Msg.Error("\nUnable to print to {0}", this.settings.PrinterSettings.PrinterName);
            }

            (this.Parent as System.Windows.Forms.Form).Close();
        }

        /// <summary>
        /// Both buttons close the parent, so this control must sit directly on a Form.
        /// </summary>
        private void button_Cancel_Click(object sender, EventArgs e)
        {
            (this.Parent as System.Windows.Forms.Form).Close();
        }

        private void pPreviewControl_Click(object sender, EventArgs e)
        {
            this.invalidatePreview();
        }

        private void pPreviewControl_MouseWheel(object sender, MouseEventArgs e)
        {
            // One standard wheel notch (120) changes zoom by 0.05. At or below 0.1, only zooming
            // in is allowed.
            double delta = e.Delta / 2400f;
            if (this.pPreviewControl.Zoom > 0.1 || delta > 0)
            {
                this.pPreviewControl.Zoom += delta;
            }
        }

        /// <summary>
        /// Same zoom rule as the preview's wheel handler, for wheel events received by the control
        /// itself.
        /// </summary>
        private void FOVPrintSettings_MouseWheel(object sender, MouseEventArgs e)
        {
            double delta = e.Delta / 2400f;
            if (this.pPreviewControl.Zoom > 0.1 || delta > 0)
            {
                this.pPreviewControl.Zoom += delta;
            }
        }

        private void checkBox_ScaleToFit_CheckedChanged(object sender, EventArgs e)
        {
            // Changing this also changes which branch of setDestinationHeightWidth and
            // BlitCurrentFrameToGraphics runs on the next render.
            this.printScaleToFit = this.checkBox_ScaleToFit.Checked;
            // The scale box is enabled only when aspect ratio is kept and Scale to Fit is off, the
            // only case where setDestinationHeightWidth reads printScale.
            this.numeric_Scale.Enabled = !this.printScaleToFit && this.printMaintainAspect;
            this.invalidatePreview();
        }

        private void checkBox_centered_CheckedChanged(object sender, EventArgs e)
        {
            this.printCentered = this.checkBox_centered.Checked;
            // Setting these check boxes fires their own handlers, so the top and left flags follow
            // the overall Center option.
            this.checkBox_CenterLeft.Checked = this.printCentered;
            // While overall centring is on, the per-axis boxes and position spinners are disabled,
            // since their values would be ignored.
            this.checkBox_CenterLeft.Enabled = !this.printCentered;
            this.numeric_LeftPosition.Enabled = !this.printCentered;
            this.checkbox_CenterTop.Checked = this.printCentered;
            this.checkbox_CenterTop.Enabled = !this.printCentered;
            this.numeric_TopPosition.Enabled = !this.printCentered;

            this.invalidatePreview();
        }

        /// <summary>
        /// Sets the top centring flag. This matters only while overall centring is off.
        /// </summary>
        private void checkbox_CenterTop_CheckedChanged(object sender, EventArgs e)
        {
            this.printCenteredTop = this.checkbox_CenterTop.Checked;

            this.invalidatePreview();
        }

        /// <summary>
        /// Sets the left centring flag, the left-axis counterpart of the top handler.
        /// </summary>
        private void checkBox_CenterLeft_CheckedChanged(object sender, EventArgs e)
        {
            this.printCenteredLeft = this.checkBox_CenterLeft.Checked;

            this.invalidatePreview();
        }

        private void checkBox_MaintainAspectRatio_CheckedChanged(object sender, EventArgs e)
        {
            this.printMaintainAspect = this.checkBox_MaintainAspectRatio.Checked;
            // With the aspect ratio off, Scale to Fit and scale are disabled and the width and
            // height spinners are enabled. With it on, the reverse holds.
            this.checkBox_ScaleToFit.Enabled = this.printMaintainAspect;
            this.numeric_Scale.Enabled = !this.printScaleToFit && this.printMaintainAspect;
            this.numeric_Height.Enabled = !this.printMaintainAspect;
            this.numeric_Width.Enabled = !this.printMaintainAspect;

            if (!this.printMaintainAspect)
            {
                var fg = MainForm.Instance.ActiveRecognitionFrame.Gallery;
                // With an empty gallery, the previous manual sizes stay as they are.
                if (fg.Items != null && fg.Items.Count > 0)
                {
                    this.settingNumerics = true;
                    // Manual sizing starts at the native size, capped at 1000 on each side.
                    this.printWidth = Math.Min(1000, fg.ActiveFov.BaseGrid.Width);
                    this.printHeight = Math.Min(1000, fg.ActiveFov.BaseGrid.Height);
                    this.numeric_Height.Value = printHeight;
                    this.numeric_Width.Value = printWidth;
                    this.settingNumerics = false;
                }
            }
            this.invalidatePreview();
        }

        private void radioButton_Portrait_CheckedChanged(object sender, EventArgs e)
        {
            // Switching orientation fires both radio handlers. Only the landscape handler redraws
            // the preview, which covers both directions.
            this.printLandscape = !this.radioButton_Portrait.Checked;
            // Portrait checked means landscape off. The shared settings are updated at once so the
            // next render uses them.
            this.settings.Landscape = this.printLandscape;
        }

        private void radioButton_Landscape_CheckedChanged(object sender, EventArgs e)
        {
            // This also covers a switch to portrait, since this handler fires when its button is
            // unchecked.
            this.printLandscape = this.radioButton_Landscape.Checked;
            this.settings.Landscape = this.printLandscape;
            this.invalidatePreview();
        }

        private void numeric_Scale_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, restore the minimum so the print scale stays valid.
            if (this.numeric_Scale.Text == "")
            {
                // If the field was cleared, the minimum is put back and the text is rewritten, so
                // the box does not stay blank with an old value.
                this.numeric_Scale.Value = this.numeric_Scale.Minimum;
                // The text is rewritten so the box shows the restored minimum rather than staying
                // blank.
                this.numeric_Scale.Text = this.numeric_Scale.Value.ToString();
            }
        }

        private void numeric_TopPosition_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, enter 0.
            if (this.numeric_TopPosition.Text == "")
            {
                // Zero lies inside the spinners' symmetric range.
                this.numeric_TopPosition.Value = 0;
                this.numeric_TopPosition.Text = this.numeric_TopPosition.Value.ToString();
            }
        }

        private void numeric_NumCopies_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, restore the minimum.
            if (this.numeric_NumCopies.Text == "")
            {
                // The minimum is 1, set by the designer.
                this.numeric_NumCopies.Value = this.numeric_NumCopies.Minimum;
                this.numeric_NumCopies.Text = this.numeric_NumCopies.Value.ToString();
            }
        }

        private void numeric_LeftPosition_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, enter 0.
            if (this.numeric_LeftPosition.Text == "")
            {
                this.numeric_LeftPosition.Value = 0;
                this.numeric_LeftPosition.Text = this.numeric_LeftPosition.Value.ToString();
            }
        }

        private void numeric_Height_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, restore the minimum.
            if (this.numeric_Height.Text == "")
            {
                // The minimum is 1, set in init.
                this.numeric_Height.Value = this.numeric_Height.Minimum;
                this.numeric_Height.Text = this.numeric_Height.Value.ToString();
            }
        }

        private void numeric_Width_LostFocus(object sender, EventArgs e)
        {
            // If the user cleared the field, restore the minimum.
            if (this.numeric_Width.Text == "")
            {
                // Same fallback as height: the minimum of 1 from init is restored.
                this.numeric_Width.Value = this.numeric_Width.Minimum;
                this.numeric_Width.Text = this.numeric_Width.Value.ToString();
            }
        }

        private void numeric_TopPosition_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // The position spinners show no decimals, so this conversion yields the whole value.
            this.printTopLocation = decimal.ToInt32(this.numeric_TopPosition.Value);

            this.invalidatePreview();
        }

        private void numeric_LeftPosition_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // Stored as the left offset. It is used only when left centring and overall centring
            // are both off.
            this.printLeftLocation = decimal.ToInt32(this.numeric_LeftPosition.Value);

            this.invalidatePreview();
        }

        private void numeric_Scale_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // Scale is stored as a double and used by setDestinationHeightWidth's fixed-scale
            // branch.
            this.printScale = decimal.ToDouble(this.numeric_Scale.Value);
            this.invalidatePreview();
        }

        private void numeric_Width_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // Width is stored for manual sizing. setDestinationHeightWidth uses it only while the
            // aspect ratio is not kept.
            this.printWidth = decimal.ToInt32(this.numeric_Width.Value);
            this.invalidatePreview();

        }

        private void numeric_Height_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // Height is stored the same way as width, and only the manual-size branch reads it.
            this.printHeight = decimal.ToInt32(this.numeric_Height.Value);
            this.invalidatePreview();

        }

        /// <summary>
        /// The copy count does not affect layout, so this handler does not redraw the preview.
        /// </summary>
        private void numeric_NumCopies_ValueChanged(object sender, EventArgs e)
        {
            if (this.settingNumerics)
            { return; }

            // The copy count is narrowed to Int16, as PrinterSettings.Copies requires.
            this.printDoc.PrinterSettings.Copies = decimal.ToInt16(this.numeric_NumCopies.Value);
        }

        /// <summary>
        /// A new dialog is created on each click and opened on the current document.
        /// </summary>
        private void button_PrinterSetup_Click(object sender, EventArgs e)
        {
            this.printDialog = new PrintDialog();

            this.printDialog.Document = printDoc;

            // If the user cancels, the printer and the label stay as they were.
            if (this.printDialog.ShowDialog() == DialogResult.OK)
            {
                // The printer chosen in the dialog goes to both the document and its default page
                // settings, so printing and preview use the same device.
                this.printDoc.PrinterSettings = this.printDialog.PrinterSettings;
                this.printDoc.DefaultPageSettings.PrinterSettings = this.printDialog.PrinterSettings;

                // The label is refreshed so it names the newly chosen printer.
                label_PrinterName.Text = PRINT_LABEL + printDoc.PrinterSettings.PrinterName;
            }
        }

        private void checkBox_EnablePreview_CheckedChanged(object sender, EventArgs e)
        {
            this.updatePreview = this.checkBox_EnablePreview.Checked;
            // The preview control is shown or hidden directly. invalidatePreview then redraws only
            // if the box is checked.
            this.pPreviewControl.Visible = this.checkBox_EnablePreview.Checked;
            this.invalidatePreview();
        }

        #endregion
    }
}

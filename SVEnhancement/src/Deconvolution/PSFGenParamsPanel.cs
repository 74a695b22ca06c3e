/*
 * A WinForms control that edits the point-spread-function parameters of a DeconvolutionRecipe.
 * Assigning Recipe stores the reference and copies its PSFParams into the inputs through
 * setParams. The inputs hold the user's edits until SaveToRecipe copies them back through
 * getParams into the held recipe's PSFParams. LoadFromRecipe throws those edits away by copying
 * the recipe values in again. The recipe field is the only state that these methods share.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Deconvolution_m;

namespace ValbeVio.SVEnhancement.Deconvolution
{
    public class PSFGenParamsPanel : UserControl
    {
        /// <summary>
        /// Stays null until Recipe is assigned or SaveToRecipe creates one. In the second case the
        /// getter is the only way to reach the new recipe.
        /// </summary>
        protected DeconvolutionRecipe recipe;

        private IContainer components;
        private Label label1;
        private ComboBox accuracyLevelInput;
        private GroupBox groupBox1;
        private NumericUpDown xResolutionInput;
        private Label label2;
        private NumericUpDown zResolutionInput;
        private Label label4;
        private NumericUpDown yResolutionInput;
        private Label label3;
        private Label label5;
        private ComboBox imageDepthInput;
        private NumericUpDown apertureInput;
        private Label label6;
        private NumericUpDown sampleRIInput;
        private Label label8;
        private NumericUpDown substanceRIInput;
        private Label label7;
        private Label label9;
        private NumericUpDown workingDistanceInput;
        private Label label10;
        private NumericUpDown wavelengthInput;
        private Label label11;
        private NumericUpDown pixelSizeInput;
        private Label label12;
        private NumericUpDown particleZPosInput;
        private Label label13;
        private NumericUpDown axialResolutionInput;

        /// <summary>
        /// With no recipe, the inputs show the designer values: X 4, Y 4, Z 3, wavelength 200,
        /// pixel size 1 and axial resolution 1. Both combos have nothing selected, so an immediate
        /// SaveToRecipe writes HIGH accuracy and 16 bits per pixel.
        /// </summary>
        public PSFGenParamsPanel()
        {
            InitializeComponent();
        }

        // getter and setter
        public DeconvolutionRecipe Recipe
        {
            get
            {
                return recipe;
            }
            set
            {
                // A null assignment is ignored, so the panel keeps its previous recipe and inputs.
                if (value == null) return;
                recipe = value;
                // Layout is suspended so that setting the many controls does not relayout after
                // each change.
                SuspendLayout();
                setParams(recipe.PSFParams);
                ResumeLayout();
            }
        }

        // commit changes, set the recipe
        public void SaveToRecipe()
        {
            // With no recipe, a new one is created with default PSF values before the inputs
            // overwrite them.
            if (recipe == null)
            {
                recipe = new DeconvolutionRecipe();
                recipe.PSFParams.FillDefaults();
            }

            // The recipe fields that getParams does not write keep their values from FillDefaults
            // or from the existing recipe.
            getParams(recipe.PSFParams);
        }

        // reload the inputs from the recipe
        public void LoadFromRecipe()
        {
            // Returns silently so the controls keep whatever they currently show.
            if (recipe == null || recipe.PSFParams == null)
                return;

            // Any edits not yet saved are lost here.
            setParams(recipe.PSFParams);
        }

        /// <summary>
        /// Copies the recipe parameters into the controls. Controls set before a failing assignment
        /// keep their new values.
        /// </summary>
        protected void setParams(PsfGenerationParams psfParams)
        {
            // set other parameters
            xResolutionInput.Value = psfParams.ImageWidth;
            // Width and height must lie in 4..1000 and depth in 3..1000. For example, an
            // ImageDepth of 2 throws here.
            yResolutionInput.Value = psfParams.ImageHeight;
            zResolutionInput.Value = psfParams.ImageDepth;
            // Any bitsPerPixel other than 8 selects the 16-bit entry, so saving back with
            // getParams writes 16 for it.
            imageDepthInput.SelectedIndex = psfParams.bitsPerPixel == 8 ? 0 : 1;
            // Maps LOW/MEDIUM to indices 0/1 and anything else to 2 (High). The order must match
            // the Items list "Low", "Medium", "High".
            accuracyLevelInput.SelectedIndex =
                psfParams.accuracy == PsfAccuracy.LOW ? 0 :
                psfParams.accuracy == PsfAccuracy.MEDIUM ? 1 : 2;

            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum. For
            // example, a lambda below 200 or a numericAperture above 3 from a recipe makes this
            // method throw partway through.
            apertureInput.Value = (decimal)psfParams.numericAperture;
            // A NaN or infinite double makes the (decimal) cast itself throw OverflowException
            // before Value is assigned.
            substanceRIInput.Value = (decimal)psfParams.RefractiveIndexImmersion;
            sampleRIInput.Value = (decimal)psfParams.RefractiveIndexSample;
            workingDistanceInput.Value = (decimal)psfParams.CoverslipThickness;
            wavelengthInput.Value = (decimal)psfParams.lambda;
            // Pixel size and axial resolution have a minimum of 1, so a recipe value of 0 throws.
            pixelSizeInput.Value = (decimal)psfParams.pixelSize;
            // This is the only input that accepts negative values, from -9999 to 9999.
            particleZPosInput.Value = (decimal)psfParams.particleAxialPosition;
            axialResolutionInput.Value = (decimal)psfParams.axialResolution;
        }

        /// <summary>
        /// Writes every exposed field and reads nothing else from the recipe. The (int) casts
        /// truncate any fraction toward zero.
        /// </summary>
        protected void getParams(PsfGenerationParams psfParams)
        {
            psfParams.ImageWidth = (int)xResolutionInput.Value;
            psfParams.ImageHeight = (int)yResolutionInput.Value;
            psfParams.ImageDepth = (int)zResolutionInput.Value;
            // Index 0 is the "8-bit" item. An unselected combo (-1) falls through to 16.
            psfParams.bitsPerPixel = imageDepthInput.SelectedIndex == 0 ? 8 : 16;
            // An index of -1 (nothing selected) saves as HIGH, not LOW.
            psfParams.accuracy = accuracyLevelInput.SelectedIndex == 0 ? PsfAccuracy.LOW :
                accuracyLevelInput.SelectedIndex == 1 ? PsfAccuracy.MEDIUM : PsfAccuracy.HIGH;
            psfParams.numericAperture = (double)apertureInput.Value;
            psfParams.RefractiveIndexImmersion = (double)substanceRIInput.Value;
            psfParams.RefractiveIndexSample = (double)sampleRIInput.Value;
            psfParams.CoverslipThickness = (double)workingDistanceInput.Value;
            psfParams.lambda = (double)wavelengthInput.Value;
            psfParams.pixelSize = (double)pixelSizeInput.Value;
            psfParams.particleAxialPosition = (double)particleZPosInput.Value;
            psfParams.axialResolution = (double)axialResolutionInput.Value;
        }

        /// <summary>
        /// Managed components are released only when disposing is true, meaning Dispose() was
        /// called rather than a finalizer.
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
        /// Between BeginInit and EndInit a NumericUpDown defers checking Value against Minimum and
        /// Maximum, so the order of these assignments cannot throw. Each decimal is built from
        /// {low, mid, high, flags}, and the sign bit in flags makes the particle minimum -9999.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            accuracyLevelInput = new System.Windows.Forms.ComboBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            zResolutionInput = new System.Windows.Forms.NumericUpDown();
            label4 = new System.Windows.Forms.Label();
            yResolutionInput = new System.Windows.Forms.NumericUpDown();
            label3 = new System.Windows.Forms.Label();
            xResolutionInput = new System.Windows.Forms.NumericUpDown();
            label2 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            imageDepthInput = new System.Windows.Forms.ComboBox();
            apertureInput = new System.Windows.Forms.NumericUpDown();
            label6 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            substanceRIInput = new System.Windows.Forms.NumericUpDown();
            label8 = new System.Windows.Forms.Label();
            sampleRIInput = new System.Windows.Forms.NumericUpDown();
            label9 = new System.Windows.Forms.Label();
            workingDistanceInput = new System.Windows.Forms.NumericUpDown();
            label10 = new System.Windows.Forms.Label();
            wavelengthInput = new System.Windows.Forms.NumericUpDown();
            label11 = new System.Windows.Forms.Label();
            pixelSizeInput = new System.Windows.Forms.NumericUpDown();
            label12 = new System.Windows.Forms.Label();
            particleZPosInput = new System.Windows.Forms.NumericUpDown();
            label13 = new System.Windows.Forms.Label();
            axialResolutionInput = new System.Windows.Forms.NumericUpDown();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(zResolutionInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(yResolutionInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xResolutionInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(apertureInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(substanceRIInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(sampleRIInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(workingDistanceInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(wavelengthInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pixelSizeInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(particleZPosInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(axialResolutionInput)).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(88, 13);
            label1.TabIndex = 0;
            label1.Text = "Target accuracy:";
            // 
            // accuracyLevelInput
            // 
            accuracyLevelInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            accuracyLevelInput.FormattingEnabled = true;
            accuracyLevelInput.Items.AddRange(new object[] {
            "Low",
            "Medium",
            "High"});
            accuracyLevelInput.Location = new System.Drawing.Point(12, 28);
            accuracyLevelInput.Name = "accuracyLevelInput";
            accuracyLevelInput.Size = new System.Drawing.Size(95, 21);
            accuracyLevelInput.TabIndex = 1;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(zResolutionInput);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(yResolutionInput);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(xResolutionInput);
            groupBox1.Controls.Add(label2);
            groupBox1.Location = new System.Drawing.Point(12, 102);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(95, 102);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Resolution";
            // 
            // zResolutionInput
            // 
            zResolutionInput.AutoSize = true;
            zResolutionInput.Location = new System.Drawing.Point(25, 70);
            zResolutionInput.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            zResolutionInput.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            zResolutionInput.Name = "zResolutionInput";
            zResolutionInput.Size = new System.Drawing.Size(46, 20);
            zResolutionInput.TabIndex = 1;
            zResolutionInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            zResolutionInput.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 72);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(17, 13);
            label4.TabIndex = 0;
            label4.Text = "Z:";
            // 
            // yResolutionInput
            // 
            yResolutionInput.AutoSize = true;
            yResolutionInput.Location = new System.Drawing.Point(25, 44);
            yResolutionInput.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            yResolutionInput.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            yResolutionInput.Name = "yResolutionInput";
            yResolutionInput.Size = new System.Drawing.Size(46, 20);
            yResolutionInput.TabIndex = 1;
            yResolutionInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            yResolutionInput.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 46);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(17, 13);
            label3.TabIndex = 0;
            label3.Text = "Y:";
            // 
            // xResolutionInput
            // 
            xResolutionInput.AutoSize = true;
            xResolutionInput.Location = new System.Drawing.Point(26, 18);
            xResolutionInput.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            xResolutionInput.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            xResolutionInput.Name = "xResolutionInput";
            xResolutionInput.Size = new System.Drawing.Size(46, 20);
            xResolutionInput.TabIndex = 1;
            xResolutionInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            xResolutionInput.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(7, 20);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(17, 13);
            label2.TabIndex = 0;
            label2.Text = "X:";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(9, 55);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(69, 13);
            label5.TabIndex = 0;
            label5.Text = "Image depth:";
            // 
            // imageDepthInput
            // 
            imageDepthInput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            imageDepthInput.FormattingEnabled = true;
            imageDepthInput.Items.AddRange(new object[] {
            "8-bit",
            "16-bit"});
            imageDepthInput.Location = new System.Drawing.Point(12, 71);
            imageDepthInput.Name = "imageDepthInput";
            imageDepthInput.Size = new System.Drawing.Size(95, 21);
            imageDepthInput.TabIndex = 1;
            // 
            // apertureInput
            // 
            apertureInput.AutoSize = true;
            apertureInput.DecimalPlaces = 2;
            apertureInput.Location = new System.Drawing.Point(250, 12);
            apertureInput.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            apertureInput.Name = "apertureInput";
            apertureInput.Size = new System.Drawing.Size(61, 20);
            apertureInput.TabIndex = 3;
            apertureInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(128, 14);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(75, 13);
            label6.TabIndex = 2;
            label6.Text = "Lens aperture:";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(128, 40);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(75, 13);
            label7.TabIndex = 2;
            label7.Text = "Substance RI:";
            // 
            // substanceRIInput
            // 
            substanceRIInput.AutoSize = true;
            substanceRIInput.DecimalPlaces = 2;
            substanceRIInput.Location = new System.Drawing.Point(250, 38);
            substanceRIInput.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            substanceRIInput.Name = "substanceRIInput";
            substanceRIInput.Size = new System.Drawing.Size(61, 20);
            substanceRIInput.TabIndex = 3;
            substanceRIInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(128, 66);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(59, 13);
            label8.TabIndex = 2;
            label8.Text = "Sample RI:";
            // 
            // sampleRIInput
            // 
            sampleRIInput.AutoSize = true;
            sampleRIInput.DecimalPlaces = 2;
            sampleRIInput.Location = new System.Drawing.Point(250, 64);
            sampleRIInput.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            sampleRIInput.Name = "sampleRIInput";
            sampleRIInput.Size = new System.Drawing.Size(61, 20);
            sampleRIInput.TabIndex = 3;
            sampleRIInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(128, 106);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(116, 13);
            label9.TabIndex = 0;
            label9.Text = "Working distance (μm):";
            // 
            // workingDistanceInput
            // 
            workingDistanceInput.AutoSize = true;
            workingDistanceInput.DecimalPlaces = 2;
            workingDistanceInput.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            workingDistanceInput.Location = new System.Drawing.Point(250, 104);
            workingDistanceInput.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            workingDistanceInput.Name = "workingDistanceInput";
            workingDistanceInput.Size = new System.Drawing.Size(62, 20);
            workingDistanceInput.TabIndex = 1;
            workingDistanceInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(128, 158);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(68, 13);
            label10.TabIndex = 0;
            label10.Text = "Wavelength:";
            // 
            // wavelengthInput
            // 
            wavelengthInput.AutoSize = true;
            wavelengthInput.DecimalPlaces = 2;
            wavelengthInput.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            wavelengthInput.Location = new System.Drawing.Point(250, 156);
            wavelengthInput.Maximum = new decimal(new int[] {
            1200,
            0,
            0,
            0});
            wavelengthInput.Minimum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            wavelengthInput.Name = "wavelengthInput";
            wavelengthInput.Size = new System.Drawing.Size(62, 20);
            wavelengthInput.TabIndex = 1;
            wavelengthInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            wavelengthInput.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(128, 132);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(76, 13);
            label11.TabIndex = 0;
            label11.Text = "Pixel size (μm):";
            // 
            // pixelSizeInput
            // 
            pixelSizeInput.AutoSize = true;
            pixelSizeInput.DecimalPlaces = 2;
            pixelSizeInput.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            pixelSizeInput.Location = new System.Drawing.Point(250, 130);
            pixelSizeInput.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            pixelSizeInput.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            pixelSizeInput.Name = "pixelSizeInput";
            pixelSizeInput.Size = new System.Drawing.Size(62, 20);
            pixelSizeInput.TabIndex = 1;
            pixelSizeInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            pixelSizeInput.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new System.Drawing.Point(334, 14);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(94, 13);
            label12.TabIndex = 0;
            label12.Text = "Particle Z-position:";
            // 
            // particleZPosInput
            // 
            particleZPosInput.AutoSize = true;
            particleZPosInput.DecimalPlaces = 2;
            particleZPosInput.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            particleZPosInput.Location = new System.Drawing.Point(440, 12);
            particleZPosInput.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            particleZPosInput.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
            particleZPosInput.Name = "particleZPosInput";
            particleZPosInput.Size = new System.Drawing.Size(62, 20);
            particleZPosInput.TabIndex = 1;
            particleZPosInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new System.Drawing.Point(334, 40);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(103, 13);
            label13.TabIndex = 0;
            label13.Text = "Axial resolution (nm):";
            // 
            // axialResolutionInput
            // 
            axialResolutionInput.AutoSize = true;
            axialResolutionInput.DecimalPlaces = 2;
            axialResolutionInput.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            axialResolutionInput.Location = new System.Drawing.Point(440, 38);
            axialResolutionInput.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            axialResolutionInput.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            axialResolutionInput.Name = "axialResolutionInput";
            axialResolutionInput.Size = new System.Drawing.Size(62, 20);
            axialResolutionInput.TabIndex = 1;
            axialResolutionInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            axialResolutionInput.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // PSFGenParamsPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(sampleRIInput);
            Controls.Add(label8);
            Controls.Add(groupBox1);
            Controls.Add(substanceRIInput);
            Controls.Add(wavelengthInput);
            Controls.Add(label10);
            Controls.Add(particleZPosInput);
            Controls.Add(label12);
            Controls.Add(axialResolutionInput);
            Controls.Add(label13);
            Controls.Add(pixelSizeInput);
            Controls.Add(label11);
            Controls.Add(workingDistanceInput);
            Controls.Add(label9);
            Controls.Add(imageDepthInput);
            Controls.Add(label7);
            Controls.Add(label5);
            Controls.Add(apertureInput);
            Controls.Add(label6);
            Controls.Add(accuracyLevelInput);
            Controls.Add(label1);
            Name = "PSFGenParamsPanel";
            Size = new System.Drawing.Size(517, 218);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(zResolutionInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(yResolutionInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(xResolutionInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(apertureInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(substanceRIInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(sampleRIInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(workingDistanceInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(wavelengthInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pixelSizeInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(particleZPosInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(axialResolutionInput)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

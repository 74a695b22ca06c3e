/*
 * A user control that lets the user pick five tree-building settings on sliders, each paired with
 * a read-only text box that shows its current value. The designer code builds the controls and
 * wires each slider's Scroll event to a handler that rewrites its text box. Callers read the
 * chosen numbers through GetParameters, which takes them from the sliders.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Modeling.Documentation;

namespace SVCell.CyriRex.Views
{
    [SpecAttribute(2654)]
    public class RTreeParameterPanel : UserControl
    {
        #region - Initiailization Codes -

        private IContainer components;
        private Panel parameterPanel;
        private TrackBar maxTreeDpthTrackBar;
        private TrackBar maxNumCategoriesTrackBar;
        private Label maxTreeDepthLabel;
        private Label maxNumCategoriesLabel;
        private TextBox alphaTextBox;
        private Label minNumSamplesLabel;
        private TrackBar alphaTrackBar;
        private TextBox minNumSamplesTextBox;
        private Label alphaLabel;
        private TrackBar minNumSamplesTrackBar;
        private TextBox maxNumCategoriesTextBox;
        private TextBox maxTreeDepthTextBox;
        private TextBox betaTextBox;
        private TrackBar betaTrackBar;
        private Label betaLabel;
        private CheckBox crispyTreeCheckBox;

        protected override void Dispose(bool disposing)
        {
            // When disposing is false the call comes from finalization, so other managed objects
            // are left alone.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each slider stays in BeginInit until EndInit, so its Minimum, Maximum and Value can be
        /// set in any order without range checks on the way.
        /// </summary>
        private void InitializeComponent()
        {
            this.parameterPanel = new System.Windows.Forms.Panel();
            this.crispyTreeCheckBox = new System.Windows.Forms.CheckBox();
            this.betaTextBox = new System.Windows.Forms.TextBox();
            this.betaTrackBar = new System.Windows.Forms.TrackBar();
            this.betaLabel = new System.Windows.Forms.Label();
            this.alphaTextBox = new System.Windows.Forms.TextBox();
            this.minNumSamplesLabel = new System.Windows.Forms.Label();
            this.alphaTrackBar = new System.Windows.Forms.TrackBar();
            this.minNumSamplesTextBox = new System.Windows.Forms.TextBox();
            this.alphaLabel = new System.Windows.Forms.Label();
            this.minNumSamplesTrackBar = new System.Windows.Forms.TrackBar();
            this.maxNumCategoriesTextBox = new System.Windows.Forms.TextBox();
            this.maxTreeDepthTextBox = new System.Windows.Forms.TextBox();
            this.maxNumCategoriesLabel = new System.Windows.Forms.Label();
            this.maxTreeDepthLabel = new System.Windows.Forms.Label();
            this.maxNumCategoriesTrackBar = new System.Windows.Forms.TrackBar();
            this.maxTreeDpthTrackBar = new System.Windows.Forms.TrackBar();
            this.parameterPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.betaTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.alphaTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minNumSamplesTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNumCategoriesTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxTreeDpthTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // parameterPanel
            // 
            this.parameterPanel.BackColor = System.Drawing.SystemColors.Control;
            this.parameterPanel.Controls.Add(this.crispyTreeCheckBox);
            this.parameterPanel.Controls.Add(this.betaTextBox);
            this.parameterPanel.Controls.Add(this.betaTrackBar);
            this.parameterPanel.Controls.Add(this.betaLabel);
            this.parameterPanel.Controls.Add(this.alphaTextBox);
            this.parameterPanel.Controls.Add(this.minNumSamplesLabel);
            this.parameterPanel.Controls.Add(this.alphaTrackBar);
            this.parameterPanel.Controls.Add(this.minNumSamplesTextBox);
            this.parameterPanel.Controls.Add(this.alphaLabel);
            this.parameterPanel.Controls.Add(this.minNumSamplesTrackBar);
            this.parameterPanel.Controls.Add(this.maxNumCategoriesTextBox);
            this.parameterPanel.Controls.Add(this.maxTreeDepthTextBox);
            this.parameterPanel.Controls.Add(this.maxNumCategoriesLabel);
            this.parameterPanel.Controls.Add(this.maxTreeDepthLabel);
            this.parameterPanel.Controls.Add(this.maxNumCategoriesTrackBar);
            this.parameterPanel.Controls.Add(this.maxTreeDpthTrackBar);
            this.parameterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parameterPanel.Location = new System.Drawing.Point(0, 0);
            this.parameterPanel.Name = "parameterPanel";
            this.parameterPanel.Size = new System.Drawing.Size(250, 255);
            this.parameterPanel.TabIndex = 0;
            // 
            // crispyTreeCheckBox
            // 
            this.crispyTreeCheckBox.AutoSize = true;
            this.crispyTreeCheckBox.Location = new System.Drawing.Point(6, 232);
            this.crispyTreeCheckBox.Name = "crispyTreeCheckBox";
            this.crispyTreeCheckBox.Size = new System.Drawing.Size(79, 17);
            this.crispyTreeCheckBox.TabIndex = 17;
            this.crispyTreeCheckBox.Text = "Crispy Tree";
            this.crispyTreeCheckBox.UseVisualStyleBackColor = true;
            // 
            // betaTextBox
            // 
            this.betaTextBox.BackColor = System.Drawing.Color.White;
            this.betaTextBox.Location = new System.Drawing.Point(28, 201);
            this.betaTextBox.Name = "betaTextBox";
            this.betaTextBox.ReadOnly = true;
            this.betaTextBox.Size = new System.Drawing.Size(46, 20);
            this.betaTextBox.TabIndex = 16;
            this.betaTextBox.Text = "0.0";
            this.betaTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // betaTrackBar
            // 
            this.betaTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.betaTrackBar.Location = new System.Drawing.Point(86, 201);
            this.betaTrackBar.Maximum = 100;
            this.betaTrackBar.Name = "betaTrackBar";
            this.betaTrackBar.Size = new System.Drawing.Size(161, 45);
            this.betaTrackBar.TabIndex = 0;
            this.betaTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.betaTrackBar.Scroll += new System.EventHandler(this.betaTrackBar_Scroll);
            // 
            // betaLabel
            // 
            this.betaLabel.AutoSize = true;
            this.betaLabel.Location = new System.Drawing.Point(3, 185);
            this.betaLabel.Name = "betaLabel";
            this.betaLabel.Size = new System.Drawing.Size(83, 13);
            this.betaLabel.TabIndex = 14;
            this.betaLabel.Text = "Beta (0.0 - 1.0) :";
            // 
            // alphaTextBox
            // 
            this.alphaTextBox.BackColor = System.Drawing.Color.White;
            this.alphaTextBox.Location = new System.Drawing.Point(28, 156);
            this.alphaTextBox.Name = "alphaTextBox";
            this.alphaTextBox.ReadOnly = true;
            this.alphaTextBox.Size = new System.Drawing.Size(46, 20);
            this.alphaTextBox.TabIndex = 13;
            this.alphaTextBox.Text = "0.5";
            this.alphaTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // minNumSamplesLabel
            // 
            this.minNumSamplesLabel.AutoSize = true;
            this.minNumSamplesLabel.Location = new System.Drawing.Point(3, 95);
            this.minNumSamplesLabel.Name = "minNumSamplesLabel";
            this.minNumSamplesLabel.Size = new System.Drawing.Size(197, 13);
            this.minNumSamplesLabel.TabIndex = 11;
            this.minNumSamplesLabel.Text = "Minimum Number of Samples Per Node :\r\n";
            // 
            // alphaTrackBar
            // 
            this.alphaTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.alphaTrackBar.Location = new System.Drawing.Point(86, 156);
            this.alphaTrackBar.Maximum = 50;
            this.alphaTrackBar.Name = "alphaTrackBar";
            this.alphaTrackBar.Size = new System.Drawing.Size(161, 45);
            this.alphaTrackBar.TabIndex = 12;
            this.alphaTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.alphaTrackBar.Value = 50;
            this.alphaTrackBar.Scroll += new System.EventHandler(this.alphaTrackBar_Scroll);
            // 
            // minNumSamplesTextBox
            // 
            this.minNumSamplesTextBox.BackColor = System.Drawing.Color.White;
            this.minNumSamplesTextBox.Location = new System.Drawing.Point(28, 111);
            this.minNumSamplesTextBox.Name = "minNumSamplesTextBox";
            this.minNumSamplesTextBox.ReadOnly = true;
            this.minNumSamplesTextBox.Size = new System.Drawing.Size(46, 20);
            this.minNumSamplesTextBox.TabIndex = 10;
            this.minNumSamplesTextBox.Text = "2";
            this.minNumSamplesTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // alphaLabel
            // 
            this.alphaLabel.AutoSize = true;
            this.alphaLabel.Location = new System.Drawing.Point(3, 140);
            this.alphaLabel.Name = "alphaLabel";
            this.alphaLabel.Size = new System.Drawing.Size(88, 13);
            this.alphaLabel.TabIndex = 8;
            this.alphaLabel.Text = "Alpha (0.0 - 0.5) :";
            // 
            // minNumSamplesTrackBar
            // 
            this.minNumSamplesTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.minNumSamplesTrackBar.Location = new System.Drawing.Point(86, 111);
            this.minNumSamplesTrackBar.Maximum = 25;
            this.minNumSamplesTrackBar.Minimum = 1;
            this.minNumSamplesTrackBar.Name = "minNumSamplesTrackBar";
            this.minNumSamplesTrackBar.Size = new System.Drawing.Size(161, 45);
            this.minNumSamplesTrackBar.TabIndex = 9;
            this.minNumSamplesTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.minNumSamplesTrackBar.Value = 2;
            this.minNumSamplesTrackBar.Scroll += new System.EventHandler(this.minNumSamplesTrackBar_Scroll);
            // 
            // maxNumCategoriesTextBox
            // 
            this.maxNumCategoriesTextBox.BackColor = System.Drawing.Color.White;
            this.maxNumCategoriesTextBox.Location = new System.Drawing.Point(28, 66);
            this.maxNumCategoriesTextBox.Name = "maxNumCategoriesTextBox";
            this.maxNumCategoriesTextBox.ReadOnly = true;
            this.maxNumCategoriesTextBox.Size = new System.Drawing.Size(46, 20);
            this.maxNumCategoriesTextBox.TabIndex = 7;
            this.maxNumCategoriesTextBox.Text = "5";
            this.maxNumCategoriesTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // maxTreeDepthTextBox
            // 
            this.maxTreeDepthTextBox.BackColor = System.Drawing.Color.White;
            this.maxTreeDepthTextBox.Location = new System.Drawing.Point(28, 21);
            this.maxTreeDepthTextBox.Name = "maxTreeDepthTextBox";
            this.maxTreeDepthTextBox.ReadOnly = true;
            this.maxTreeDepthTextBox.Size = new System.Drawing.Size(46, 20);
            this.maxTreeDepthTextBox.TabIndex = 6;
            this.maxTreeDepthTextBox.Text = "7";
            this.maxTreeDepthTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // maxNumCategoriesLabel
            // 
            this.maxNumCategoriesLabel.AutoSize = true;
            this.maxNumCategoriesLabel.Location = new System.Drawing.Point(3, 50);
            this.maxNumCategoriesLabel.Name = "maxNumCategoriesLabel";
            this.maxNumCategoriesLabel.Size = new System.Drawing.Size(162, 13);
            this.maxNumCategoriesLabel.TabIndex = 3;
            this.maxNumCategoriesLabel.Text = "Maximum Number of Categories :";
            // 
            // maxTreeDepthLabel
            // 
            this.maxTreeDepthLabel.AutoSize = true;
            this.maxTreeDepthLabel.Location = new System.Drawing.Point(3, 5);
            this.maxTreeDepthLabel.Name = "maxTreeDepthLabel";
            this.maxTreeDepthLabel.Size = new System.Drawing.Size(114, 13);
            this.maxTreeDepthLabel.TabIndex = 2;
            this.maxTreeDepthLabel.Text = "Maximum Tree Depth :";
            // 
            // maxNumCategoriesTrackBar
            // 
            this.maxNumCategoriesTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxNumCategoriesTrackBar.Location = new System.Drawing.Point(86, 66);
            this.maxNumCategoriesTrackBar.Maximum = 25;
            this.maxNumCategoriesTrackBar.Minimum = 2;
            this.maxNumCategoriesTrackBar.Name = "maxNumCategoriesTrackBar";
            this.maxNumCategoriesTrackBar.Size = new System.Drawing.Size(161, 45);
            this.maxNumCategoriesTrackBar.TabIndex = 5;
            this.maxNumCategoriesTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.maxNumCategoriesTrackBar.Value = 5;
            this.maxNumCategoriesTrackBar.Scroll += new System.EventHandler(this.maxNumCategoriesTrackBar_Scroll);
            // 
            // maxTreeDpthTrackBar
            // 
            this.maxTreeDpthTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxTreeDpthTrackBar.Location = new System.Drawing.Point(86, 21);
            this.maxTreeDpthTrackBar.Maximum = 25;
            this.maxTreeDpthTrackBar.Minimum = 2;
            this.maxTreeDpthTrackBar.Name = "maxTreeDpthTrackBar";
            this.maxTreeDpthTrackBar.Size = new System.Drawing.Size(161, 45);
            this.maxTreeDpthTrackBar.TabIndex = 0;
            this.maxTreeDpthTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.maxTreeDpthTrackBar.Value = 7;
            this.maxTreeDpthTrackBar.Scroll += new System.EventHandler(this.maxTreeDpthTrackBar_Scroll);
            // 
            // RTreeParameterPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.parameterPanel);
            this.Name = "RTreeParameterPanel";
            this.Size = new System.Drawing.Size(250, 255);
            this.parameterPanel.ResumeLayout(false);
            this.parameterPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.betaTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.alphaTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minNumSamplesTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNumCategoriesTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxTreeDpthTrackBar)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        public RTreeParameterPanel()
        {
            // Every field stays null until this runs, so no handler or GetParameters call can come
            // earlier.
            this.InitializeComponent();
        }

        /// <summary>
        /// Scroll fires only when the user moves a slider, so code that sets a Value must also
        /// update its text box. The initial designer texts match the initial Values.
        /// </summary>
        private void maxTreeDpthTrackBar_Scroll(object sender, EventArgs e)
        {
            // A slider moved to 12 shows "12".
            this.maxTreeDepthTextBox.Text = (sender as TrackBar).Value.ToString();
        }
        private void maxNumCategoriesTrackBar_Scroll(object sender, EventArgs e)
        {
            this.maxNumCategoriesTextBox.Text = (sender as TrackBar).Value.ToString();
        }
        private void minNumSamplesTrackBar_Scroll(object sender, EventArgs e)
        {
            this.minNumSamplesTextBox.Text = (sender as TrackBar).Value.ToString();
        }
        private void betaTrackBar_Scroll(object sender, EventArgs e)
        {
            // ToString follows the current culture, so 0.5 may show as "0,5".
            this.betaTextBox.Text = (((sender as TrackBar).Value) * 0.01).ToString();
        }
        private void alphaTrackBar_Scroll(object sender, EventArgs e)
        {
            // The alpha slider runs from 0 to 50, so step 37 shows 0.37.
            this.alphaTextBox.Text = (((sender as TrackBar).Value) * 0.01).ToString();
        }

        /// <summary>
        /// Values come from the slider positions, not the read-only text boxes, which are display
        /// only. Alpha and beta are slider steps times 0.01, so alpha 50 gives 0.5 and beta 0 to
        /// 100 gives 0.0 to 1.0.
        /// </summary>
        public void GetParameters(ref int maxTreeDepth, ref int maxNumCategories, 
            ref int minNumSamples, ref double alpha, ref double beta)
        {
            // The integers keep their slider ranges: depth and categories 2 to 25, samples 1 to
            // 25.
            maxTreeDepth = this.maxTreeDpthTrackBar.Value;
            maxNumCategories = this.maxNumCategoriesTrackBar.Value;
            minNumSamples = this.minNumSamplesTrackBar.Value;
            alpha = this.alphaTrackBar.Value * 0.01;
            beta = this.betaTrackBar.Value * 0.01;
        }
    }
}

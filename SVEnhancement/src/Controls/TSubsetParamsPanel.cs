/*
 * A WinForms control for choosing a frame range. Start and stop are each a signed frame count
 * measured from the "first" or "last" frame. An "Apply to all" checkbox disables the whole offset
 * panel while it is checked. The constructor builds the controls and then sets defaults through
 * the public properties, so each combo box always starts with a selection. The offset-base
 * properties translate combo index 0 and 1 to OffsetType.FromFirstIncluding and FromLastIncluding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.SVEnhancement.Controls
{
    public class TSubsetParamsPanel : UserControl
    {
        #region Fields

        private IContainer components;

        #endregion // Fields

        /// <summary>
        /// Stays outside panel1, so the checkbox remains usable while it disables the offset
        /// inputs.
        /// </summary>
        protected CheckBox applyToAllCheckBox;
        protected NumericUpDown startOffsetValue;
        protected Label label2;
        protected ComboBox startOffsetBase;
        protected Label label1;
        protected ComboBox stopOffsetBase;
        protected NumericUpDown stopOffsetValue;
        protected Label label3;
        protected Label label4;
        /// <summary>
        /// Holds both labels, spinners and combo boxes, so enabling or disabling it switches every
        /// offset input at once.
        /// </summary>
        private Panel panel1;

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.applyToAllCheckBox = new System.Windows.Forms.CheckBox();
            this.startOffsetValue = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.startOffsetBase = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.stopOffsetBase = new System.Windows.Forms.ComboBox();
            this.stopOffsetValue = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.startOffsetValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stopOffsetValue)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // applyToAllCheckBox
            // 
            this.applyToAllCheckBox.AutoSize = true;
            this.applyToAllCheckBox.Location = new System.Drawing.Point(6, 5);
            this.applyToAllCheckBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.applyToAllCheckBox.Name = "applyToAllCheckBox";
            this.applyToAllCheckBox.Size = new System.Drawing.Size(77, 17);
            this.applyToAllCheckBox.TabIndex = 0;
            this.applyToAllCheckBox.Text = "Apply to all";
            this.applyToAllCheckBox.UseVisualStyleBackColor = true;
            this.applyToAllCheckBox.CheckedChanged += new System.EventHandler(this.applyToAllCheckBox_CheckedChanged);
            // 
            // startOffsetValue
            // 
            this.startOffsetValue.Location = new System.Drawing.Point(31, 3);
            this.startOffsetValue.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.startOffsetValue.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.startOffsetValue.Minimum = new decimal(new int[] {
            -2147483648,
            0,
            0,
            -2147483648});
            this.startOffsetValue.Name = "startOffsetValue";
            this.startOffsetValue.Size = new System.Drawing.Size(40, 20);
            this.startOffsetValue.TabIndex = 1;
            this.startOffsetValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(70, 5);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "frames from";
            // 
            // startOffsetBase
            // 
            this.startOffsetBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.startOffsetBase.FormattingEnabled = true;
            this.startOffsetBase.Items.AddRange(new object[] {
            "first",
            "last"});
            this.startOffsetBase.Location = new System.Drawing.Point(130, 2);
            this.startOffsetBase.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.startOffsetBase.Name = "startOffsetBase";
            this.startOffsetBase.Size = new System.Drawing.Size(53, 21);
            this.startOffsetBase.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 5);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Start:";
            // 
            // stopOffsetBase
            // 
            this.stopOffsetBase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stopOffsetBase.FormattingEnabled = true;
            this.stopOffsetBase.Items.AddRange(new object[] {
            "first",
            "last"});
            this.stopOffsetBase.Location = new System.Drawing.Point(130, 25);
            this.stopOffsetBase.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.stopOffsetBase.Name = "stopOffsetBase";
            this.stopOffsetBase.Size = new System.Drawing.Size(53, 21);
            this.stopOffsetBase.TabIndex = 8;
            // 
            // stopOffsetValue
            // 
            this.stopOffsetValue.Location = new System.Drawing.Point(31, 26);
            this.stopOffsetValue.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.stopOffsetValue.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.stopOffsetValue.Minimum = new decimal(new int[] {
            -2147483648,
            0,
            0,
            -2147483648});
            this.stopOffsetValue.Name = "stopOffsetValue";
            this.stopOffsetValue.Size = new System.Drawing.Size(40, 20);
            this.stopOffsetValue.TabIndex = 5;
            this.stopOffsetValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(70, 28);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "frames from";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(2, 28);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(32, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Stop:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.stopOffsetBase);
            this.panel1.Controls.Add(this.stopOffsetValue);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.startOffsetValue);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.startOffsetBase);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(0, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(191, 75);
            this.panel1.TabIndex = 9;
            // 
            // TSubsetParamsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.applyToAllCheckBox);
            this.Controls.Add(this.panel1);
            this.Name = "TSubsetParamsPanel";
            this.Size = new System.Drawing.Size(218, 139);
            ((System.ComponentModel.ISupportInitialize)(this.startOffsetValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stopOffsetValue)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Offset values stay readable through the properties while the panel is disabled; only
        /// user editing is blocked.
        /// </summary>
        private void applyToAllCheckBox_CheckedChanged( object sender, EventArgs e )
        {
            this.panel1.Enabled = !this.applyToAllCheckBox.Checked;
        }

        public TSubsetParamsPanel()
        {
            InitializeComponent();

            // The checkbox starts unchecked, so setting true here raises CheckedChanged and
            // disables panel1 from the start. This only works because InitializeComponent has
            // already wired the handler.
            IsApplyToAll = true;
            // The defaults are 0 frames from first to 0 frames from last.
            StartOffsetBase = OffsetType.FromFirstIncluding;
            StartOffsetValue = 0;
            StopOffsetBase = OffsetType.FromLastIncluding;
            StopOffsetValue = 0;
        }

        #region Value Properties

        public bool IsApplyToAll
        {
            get { return this.applyToAllCheckBox.Checked; }
            set { this.applyToAllCheckBox.Checked = value; }
        }

        public int StartOffsetValue
        {
            // The spinner bounds were set to the int range in InitializeComponent, so casting the
            // decimal Value to int cannot overflow, and any int passed to the setter is inside
            // Minimum..Maximum.
            get { return (int)this.startOffsetValue.Value; }
            set { this.startOffsetValue.Value = value; }
        }

        public OffsetType StartOffsetBase
        {
            get
            {
                // SelectedIndex is -1 when nothing is selected, which falls to the default branch
                // and reads as FromFirstIncluding.
                switch( this.startOffsetBase.SelectedIndex )
                {
                    case 0:
                        return OffsetType.FromFirstIncluding;
                    case 1:
                        return OffsetType.FromLastIncluding;
                    default: // limited to first or last
                        return OffsetType.FromFirstIncluding;
                }
            }
            set
            {
                // Any OffsetType other than the two shown ones selects index 0, so a later get
                // returns FromFirstIncluding instead of the value that was set.
                if( value == OffsetType.FromFirstIncluding )
                    this.startOffsetBase.SelectedIndex = 0;
                else if( value == OffsetType.FromLastIncluding )
                    this.startOffsetBase.SelectedIndex = 1;
                else
                    this.startOffsetBase.SelectedIndex = 0; // forced to be first
            }
        }

        public int StopOffsetValue
        {
            get { return (int)this.stopOffsetValue.Value; }
            set { this.stopOffsetValue.Value = value; }
        }

        /// <summary>
        /// Maps values exactly as StartOffsetBase does, including the fallback to "first" for
        /// unknown values and for no selection.
        /// </summary>
        public OffsetType StopOffsetBase
        {
            get
            {
                switch( this.stopOffsetBase.SelectedIndex )
                {
                    case 0:
                        return OffsetType.FromFirstIncluding;
                    case 1:
                        return OffsetType.FromLastIncluding;
                    default: // limited to first or last
                        return OffsetType.FromFirstIncluding;
                }
            }
            set
            {
                if( value == OffsetType.FromFirstIncluding )
                    this.stopOffsetBase.SelectedIndex = 0;
                else if( value == OffsetType.FromLastIncluding )
                    this.stopOffsetBase.SelectedIndex = 1;
                else
                    this.stopOffsetBase.SelectedIndex = 0; // forced to be first
            }
        }
        
        #endregion
    }
}

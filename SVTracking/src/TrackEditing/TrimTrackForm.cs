/*
 * Lets the user pick the first and last frame of a trim on one track. Each bound has a TrackBar
 * and a NumericUpDown, kept in step by their ValueChanged handlers, and the TrackBar handlers also
 * keep From at or below To by moving the other bar. OK records the TrackBar values and closes.
 * Callers read IsOK, FromFrame and ToFrame after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;

namespace ValbeVio.SVTracking.TrackEditing
{
	/// <summary>
	/// Particle tracks trim dialog
	/// </summary>
	public class TrimTrackForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		// form buttons
		private System.Windows.Forms.Label fromFrameLabel;
		private System.Windows.Forms.Label toFrameLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label startLabel;
		private System.Windows.Forms.Label stopLabel;
		private System.Windows.Forms.NumericUpDown fromNumericUpDown;
		private System.Windows.Forms.TrackBar fromTrackBar;
		private System.Windows.Forms.TrackBar toTrackBar;
		private System.Windows.Forms.NumericUpDown toNumericUpDown;

		// state variables
		private bool isOK;
		/// <summary>
		/// Copied from the track bars only in okButton_Click; until then both stay 0.
		/// </summary>
		private int fromFrame;
		private int toFrame;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrimTrackForm));
			this.fromFrameLabel = new System.Windows.Forms.Label();
			this.toFrameLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.startLabel = new System.Windows.Forms.Label();
			this.stopLabel = new System.Windows.Forms.Label();
			this.fromNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.fromTrackBar = new System.Windows.Forms.TrackBar();
			this.toTrackBar = new System.Windows.Forms.TrackBar();
			this.toNumericUpDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.fromNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fromTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.toTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.toNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// fromFrameLabel
			// 
			this.fromFrameLabel.AutoSize = true;
			this.fromFrameLabel.Location = new System.Drawing.Point(5, 24);
			this.fromFrameLabel.Name = "fromFrameLabel";
			this.fromFrameLabel.Size = new System.Drawing.Size(62, 13);
			this.fromFrameLabel.TabIndex = 2;
			this.fromFrameLabel.Text = "From frame:";
			// 
			// toFrameLabel
			// 
			this.toFrameLabel.AutoSize = true;
			this.toFrameLabel.Location = new System.Drawing.Point(15, 65);
			this.toFrameLabel.Name = "toFrameLabel";
			this.toFrameLabel.Size = new System.Drawing.Size(52, 13);
			this.toFrameLabel.TabIndex = 3;
			this.toFrameLabel.Text = "To frame:";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(118, 121);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(208, 121);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// startLabel
			// 
			this.startLabel.AutoSize = true;
			this.startLabel.Location = new System.Drawing.Point(80, 8);
			this.startLabel.Name = "startLabel";
			this.startLabel.Size = new System.Drawing.Size(13, 13);
			this.startLabel.TabIndex = 6;
			this.startLabel.Text = "0";
			// 
			// stopLabel
			// 
			this.stopLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.stopLabel.AutoSize = true;
			this.stopLabel.Location = new System.Drawing.Point(205, 9);
			this.stopLabel.Name = "stopLabel";
			this.stopLabel.Size = new System.Drawing.Size(13, 13);
			this.stopLabel.TabIndex = 7;
			this.stopLabel.Text = "1";
			// 
			// fromNumericUpDown
			// 
			this.fromNumericUpDown.Location = new System.Drawing.Point(238, 24);
			this.fromNumericUpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.fromNumericUpDown.Name = "fromNumericUpDown";
			this.fromNumericUpDown.Size = new System.Drawing.Size(45, 20);
			this.fromNumericUpDown.TabIndex = 8;
			this.fromNumericUpDown.ValueChanged += new System.EventHandler(this.fromNumericUpDown_ValueChanged);
			// 
			// fromTrackBar
			// 
			this.fromTrackBar.Location = new System.Drawing.Point(73, 24);
			this.fromTrackBar.Maximum = 9999999;
			this.fromTrackBar.Name = "fromTrackBar";
			this.fromTrackBar.Size = new System.Drawing.Size(159, 45);
			this.fromTrackBar.TabIndex = 9;
			this.fromTrackBar.ValueChanged += new System.EventHandler(this.fromTrackBar_ValueChanged);
			// 
			// toTrackBar
			// 
			this.toTrackBar.Location = new System.Drawing.Point(73, 65);
			this.toTrackBar.Maximum = 9999999;
			this.toTrackBar.Name = "toTrackBar";
			this.toTrackBar.Size = new System.Drawing.Size(159, 45);
			this.toTrackBar.TabIndex = 10;
			this.toTrackBar.ValueChanged += new System.EventHandler(this.toTrackBar_ValueChanged);
			// 
			// toNumericUpDown
			// 
			this.toNumericUpDown.Location = new System.Drawing.Point(238, 65);
			this.toNumericUpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.toNumericUpDown.Name = "toNumericUpDown";
			this.toNumericUpDown.Size = new System.Drawing.Size(45, 20);
			this.toNumericUpDown.TabIndex = 11;
			this.toNumericUpDown.ValueChanged += new System.EventHandler(this.toNumericUpDown_ValueChanged);
			// 
			// TrimTrackForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(291, 156);
			this.Controls.Add(this.toNumericUpDown);
			this.Controls.Add(this.toTrackBar);
			this.Controls.Add(this.fromTrackBar);
			this.Controls.Add(this.fromNumericUpDown);
			this.Controls.Add(this.stopLabel);
			this.Controls.Add(this.startLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.toFrameLabel);
			this.Controls.Add(this.fromFrameLabel);
			this.Icon = global::ValbeVio.MainGUI.GlobalInfo.FrameIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrimTrackForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Trim Trajectory";
			((System.ComponentModel.ISupportInitialize)(this.fromNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fromTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.toTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.toNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region PROPERTIES

		// ------------------------------------------------------------
		/// <summary>
		/// Gets a boolean indicating whether the user clicked the OK button.
		/// </summary>
		public bool IsOK 
		{
			get 
			{
				return isOK;
			}
		}


		// ------------------------------------------------------------
		/// <summary>
		/// Gets the frame value for the beggining of the trim
		/// </summary>
		public int FromFrame 
		{
			get 
			{
				return fromFrame;
			}
		}


		// ------------------------------------------------------------
		/// <summary>
		/// Gets the frame value for the end of the trim
		/// </summary>
		public int ToFrame 
		{
			get 
			{
				return toFrame;
			}
		}
		#endregion

		/// <summary>
		/// Class constructor
		/// </summary>
		public TrimTrackForm()
		{
			// With this constructor the ranges stay at the designer's 0 to 9999999 and the labels
			// read 0 and 1.
			InitializeComponent();

		}// End of [TrimTrackForm] constructor

		// ------------------------------------------------------------
		/// <summary>
		/// Class constructor
		/// </summary>
		public TrimTrackForm(int startFrame, 
			int endFrame, int currFrame, 
			string trackName)
		{
			InitializeComponent();

			// Raising a TrackBar Minimum also lifts its Value to at least startFrame, which fires
			// ValueChanged and syncs the paired NumericUpDown.
			this.fromNumericUpDown.Minimum = startFrame;
			this.fromNumericUpDown.Maximum = endFrame;
			this.fromTrackBar.Minimum = startFrame;
			this.fromTrackBar.Maximum = endFrame;

			this.toNumericUpDown.Minimum = startFrame;
			this.toNumericUpDown.Maximum = endFrame;
			this.toTrackBar.Minimum = startFrame;
			this.toTrackBar.Maximum = endFrame;

			// currFrame must lie within startFrame..endFrame, or the TrackBar throws
			// ArgumentOutOfRangeException. Example: start 10, end 50, current 30; setting
			// fromTrackBar to 30 pushes toTrackBar from 10 to 30 through
			// fromTrackBar_ValueChanged, so the next line changes nothing.
			this.fromTrackBar.Value = currFrame;
			this.toTrackBar.Value = currFrame;
			this.Text = "Trim (" + trackName + ")";


			// Set start and stop labels
			this.startLabel.Text = startFrame.ToString();
			this.stopLabel.Text = endFrame.ToString();

		}// End of [TrimTrackForm] constructor


		// ------------------------------------------------------------
		/// <summary>
		/// Ok button event
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			this.isOK = true;

			// The bars are read rather than the spin boxes, since the handlers copy every spin box
			// change onto its bar.
			this.fromFrame = this.fromTrackBar.Value;
			this.toFrame = this.toTrackBar.Value;

			this.Close();
		}


		// ------------------------------------------------------------
		/// <summary>
		/// Cancel button event
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.isOK = false;
			this.Close();
		}


		// ------------------------------------------------------------
		/// <summary>
		/// From numeric updown changed event
		/// </summary>
		private void fromNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			// The inequality test stops the paired handlers from feeding each other endlessly; the
			// int cast drops any fraction.
			if(this.fromNumericUpDown.Value != this.fromTrackBar.Value)
			{
				this.fromTrackBar.Value = (int)this.fromNumericUpDown.Value;
			}
		}


		// ------------------------------------------------------------
		/// <summary>
		/// To numeric updown changed event
		/// </summary>
		private void toNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if(this.toNumericUpDown.Value != this.toTrackBar.Value)
			{
				this.toTrackBar.Value = (int)this.toNumericUpDown.Value;
			}
		}



		// ------------------------------------------------------------
		/// <summary>
		/// From trackbar changed event
		/// </summary>
		private void fromTrackBar_ValueChanged(object sender, EventArgs e)
		{
			// Pushes To up so the range never inverts; that assignment fires
			// toTrackBar_ValueChanged, which syncs the To spin box.
			if(fromTrackBar.Value > this.toTrackBar.Value)
			{
				this.toTrackBar.Value = fromTrackBar.Value;
			}

			if(fromNumericUpDown.Value != fromTrackBar.Value)
			{
				fromNumericUpDown.Value = fromTrackBar.Value;
			}
		}


		// ------------------------------------------------------------
		/// <summary>
		/// To trackbar changed event
		/// </summary>
		private void toTrackBar_ValueChanged(object sender, EventArgs e)
		{
			// Mirrors the From handler: moving To below From pulls From down with it.
			if(fromTrackBar.Value > this.toTrackBar.Value)
			{
				fromTrackBar.Value = this.toTrackBar.Value;
			}
            
			if(toNumericUpDown.Value != toTrackBar.Value)
			{
				toNumericUpDown.Value = toTrackBar.Value;
			}
		}
	}// End of class [TrimTrackForm]

}// End of namespace [SVCell.SVTracking.TrackEditing]

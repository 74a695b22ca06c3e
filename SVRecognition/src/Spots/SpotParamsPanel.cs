/*
 * A WinForms panel that edits four settings of a SpotsSegRecipe: two size limits and two flags.
 * Assigning Recipe copies the recipe's values into the controls, and SaveParamsToRecipe copies the
 * control values back, so edits reach the recipe only when that method is called. The panel keeps
 * a reference to the recipe it edits.
 */
using System.Drawing;

using System.Windows.Forms;
using System.ComponentModel;

using ValbeVio.MainGUI;

namespace ValbeVio.SVRecognition.Spots
{
    public class SpotParamsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Shared by the Recipe setter and SaveParamsToRecipe, and null when no recipe is attached.
		/// </summary>
		protected SpotsSegRecipe recipe;
		#region Recipe
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SpotsSegRecipe Recipe
		{
			get { return recipe; }
			set
			{
				recipe = value;

				// With no recipe the controls show zeros and unchecked boxes.
				if (recipe == null)
				{
					wantSizeP1UpDown.Value = 0;
					wantSizeP2UpDown.Value = 0;
					saveCorrectedCheckbox.Checked = false;
					darkSpotCheckbox.Checked = false;
				}
				else
				{
					// NumericUpDown.Value throws ArgumentOutOfRangeException for values outside
					// 0..9999999.
					wantSizeP1UpDown.Value = recipe.WantSizeP1;
					wantSizeP2UpDown.Value = recipe.WantSizeP2;
					saveCorrectedCheckbox.Checked = recipe.SaveCorrectedImage;
					darkSpotCheckbox.Checked = recipe.InvertImage;
				}
			} 
		}
		#endregion Recipe

		#region Editable
		[Category("Behavior")]
		public bool Editable
		{
			get { return wantSizeP2UpDown.Enabled; }
			set
			{
				// Setting Enabled on the panel enables or disables all child controls. The getter
				// reads one child, which follows the panel.
				if (value != Editable)
				{
					Enabled = value;
				}
			}
		}
		#endregion Editable

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown wantSizeP1UpDown;
		/// <summary>
		/// Placed at y=4 beside the Min size label with TabIndex 4, so it comes before
		/// wantSizeP1UpDown (y=32, beside Max size) in the tab order.
		/// </summary>
		private System.Windows.Forms.NumericUpDown wantSizeP2UpDown;
		private System.Windows.Forms.CheckBox saveCorrectedCheckbox;
		private System.Windows.Forms.CheckBox darkSpotCheckbox;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The child controls exist only once InitializeComponent has run, and Recipe and Editable
		/// read or write them.
		/// </summary>
		public SpotParamsPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Updates recipe with form control values.
		/// </summary>
		public void SaveParamsToRecipe()
		{
			// Without a recipe the control values are not written anywhere.
			if (recipe == null)
			{
				return;
			}

			// DecimalPlaces is 0, so the cast to int loses nothing.
			recipe.WantSizeP1 = (int)wantSizeP1UpDown.Value;
			recipe.WantSizeP2 = (int)wantSizeP2UpDown.Value;

			// Each box maps onto the same recipe flag that the Recipe setter loaded into it.
			recipe.SaveCorrectedImage = saveCorrectedCheckbox.Checked;
			recipe.InvertImage = darkSpotCheckbox.Checked;
		}

		/// <summary>
		/// The base call runs whether or not disposing is true and disposes the child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.wantSizeP1UpDown = new System.Windows.Forms.NumericUpDown();
			this.wantSizeP2UpDown = new System.Windows.Forms.NumericUpDown();
			this.saveCorrectedCheckbox = new System.Windows.Forms.CheckBox();
			this.darkSpotCheckbox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.wantSizeP1UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.wantSizeP2UpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(45, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Min size";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Max size";
			// 
			// wantSizeP1UpDown
			// 
			this.wantSizeP1UpDown.Location = new System.Drawing.Point(55, 32);
			this.wantSizeP1UpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.wantSizeP1UpDown.Name = "wantSizeP1UpDown";
			this.wantSizeP1UpDown.Size = new System.Drawing.Size(68, 20);
			this.wantSizeP1UpDown.TabIndex = 5;
			this.wantSizeP1UpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// wantSizeP2UpDown
			// 
			this.wantSizeP2UpDown.Location = new System.Drawing.Point(55, 4);
			this.wantSizeP2UpDown.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.wantSizeP2UpDown.Name = "wantSizeP2UpDown";
			this.wantSizeP2UpDown.Size = new System.Drawing.Size(68, 20);
			this.wantSizeP2UpDown.TabIndex = 4;
			this.wantSizeP2UpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// saveCorrectedCheckbox
			// 
			this.saveCorrectedCheckbox.AutoSize = true;
			this.saveCorrectedCheckbox.Location = new System.Drawing.Point(7, 58);
			this.saveCorrectedCheckbox.Name = "saveCorrectedCheckBox";
			this.saveCorrectedCheckbox.Size = new System.Drawing.Size(130, 17);
			this.saveCorrectedCheckbox.TabIndex = 6;
			this.saveCorrectedCheckbox.Text = "Save corrected image";
			this.saveCorrectedCheckbox.UseVisualStyleBackColor = true;
			// 
			// darkSpotCheckbox
			// 
			this.darkSpotCheckbox.AutoSize = true;
			this.darkSpotCheckbox.Location = new System.Drawing.Point(7, 78);
			this.darkSpotCheckbox.Name = "darkSpotCheckbox";
			this.darkSpotCheckbox.Size = new System.Drawing.Size(130, 17);
			this.darkSpotCheckbox.TabIndex = 6;
			this.darkSpotCheckbox.Text = "Dark-spot";
			this.darkSpotCheckbox.UseVisualStyleBackColor = true;
			// 
			// SpotParamsPanel
			// 
			this.AutoScroll = true;
			this.Controls.Add(this.saveCorrectedCheckbox);
			this.Controls.Add(this.darkSpotCheckbox);
			this.Controls.Add(this.wantSizeP1UpDown);
			this.Controls.Add(this.wantSizeP2UpDown);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "SpotParamsPanel";
			this.Size = new System.Drawing.Size(148, 96);
			((System.ComponentModel.ISupportInitialize)(this.wantSizeP1UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.wantSizeP2UpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

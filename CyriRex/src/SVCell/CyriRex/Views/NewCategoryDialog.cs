/*
 * Dialog that lets the user pick one category name from a combo box. The caller fills the list,
 * shows the form, and reads IsOK and SelectedCategory after it closes. OK stores the chosen index,
 * mapping no selection to 0. Cancel leaves IsOK false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SVCell.CyriRex.Views
{
	/// <summary>
	/// Summary description for NewCategoryDialog.
	/// </summary>
	public class NewCategoryDialog : System.Windows.Forms.Form
	{
	  /// <summary>
	  /// Position in the combo box list, so it matches the index into the categoryNames array last
	  /// passed in.
	  /// </summary>
	  private int selectedCategory;
      private bool isOK = false;
      private System.Windows.Forms.Label selectCategoryLabel;
      private System.Windows.Forms.ComboBox categoryComboBox;
      private System.Windows.Forms.Button cancelButton;
      private System.Windows.Forms.Button okButton;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;

      public int SelectedCategory
      {
        get{ return selectedCategory; }
      }

      public bool IsOK
      {
        get{ return isOK; }
      }

      public NewCategoryDialog()
      {
        InitializeComponent();
      }

      /// <summary>
      /// The array needs at least one name, because setting SelectedIndex to 0 on an empty list
      /// throws ArgumentOutOfRangeException.
      /// </summary>
      public bool initNewCategoryDialog(string[] categoryNames)
      {
        // update category combo box
        categoryComboBox.Items.Clear();
        for(int i=0; i<categoryNames.Length; i++)
        {
          categoryComboBox.Items.Add(categoryNames[i]);
        }
        categoryComboBox.SelectedIndex = 0;

        return true;
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
        if( disposing )
        {
          if(components != null)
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
			this.selectCategoryLabel = new System.Windows.Forms.Label();
			this.categoryComboBox = new System.Windows.Forms.ComboBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// selectCategoryLabel
			//
			this.selectCategoryLabel.Location = new System.Drawing.Point(16, 16);
			this.selectCategoryLabel.Name = "selectCategoryLabel";
			this.selectCategoryLabel.TabIndex = 0;
			this.selectCategoryLabel.Text = "Select a Category:";
			//
			// categoryComboBox
			//
			this.categoryComboBox.Location = new System.Drawing.Point(112, 16);
			this.categoryComboBox.Name = "categoryComboBox";
			this.categoryComboBox.Size = new System.Drawing.Size(121, 21);
			this.categoryComboBox.TabIndex = 1;
			this.categoryComboBox.Text = "0";
			//
			// cancelButton
			//
			this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cancelButton.Location = new System.Drawing.Point(144, 56);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 24);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			//
			// okButton
			//
			this.okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.okButton.Location = new System.Drawing.Point(32, 56);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 24);
			this.okButton.TabIndex = 9;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			//
			// AutoScaleBaseSize
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 90);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.cancelButton, this.okButton, this.categoryComboBox, this.selectCategoryLabel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewCategoryDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "NewCategoryDialog";
			this.ResumeLayout(false);
		}
      #endregion

      /// <summary>
      /// Refills the list like initNewCategoryDialog but leaves nothing selected, so pressing OK
      /// right away reports category 0.
      /// </summary>
      public bool setCategoryComboBox(string[] categoryNames)
      {
        // update category combo box
        categoryComboBox.Items.Clear();
        for(int i=0; i<categoryNames.Length; i++)
        {
          categoryComboBox.Items.Add(categoryNames[i]);
        }

        return true;
      }

    private void cancelButton_Click(object sender, System.EventArgs e)
    {
      isOK = false;
      this.Close();
    }

    private void okButton_Click(object sender, System.EventArgs e)
    {
	  selectedCategory = categoryComboBox.SelectedIndex; // selectedCategory is the index of a category
      // SelectedIndex is -1 when nothing is chosen; falling back to 0 keeps SelectedCategory
      // non-negative.
      if(selectedCategory < 0)
      {
        selectedCategory = 0;
      }

      isOK = true;
      this.Close();
    }
  }
}

using System.Windows.Forms;
namespace ValbeVio.MainGUI.Views
{
  partial class RunSelectionView
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunSelectionView));
      this.tblTopTable = new System.Windows.Forms.TableLayoutPanel();
      this.flpButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnApply = new System.Windows.Forms.Button();
      this.ztRangeControl1 = new ValbeVio.MainGUI.Controls.ZTRangeControl();
      this.cmbChannels = new System.Windows.Forms.ComboBox();
      this.lblChannel = new Label();
      this.tblTopTable.SuspendLayout();
      this.flpButtonPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // tblTopTable
      // 
      this.tblTopTable.AutoSize = true;
      this.tblTopTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tblTopTable.ColumnCount = 2;
      this.tblTopTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tblTopTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tblTopTable.Controls.Add(this.flpButtonPanel, 1, 2);
      this.tblTopTable.Controls.Add(this.ztRangeControl1, 0, 0);
      this.tblTopTable.Controls.Add(this.cmbChannels, 1, 1);
      this.tblTopTable.Controls.Add(this.lblChannel, 0, 1);
      this.tblTopTable.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tblTopTable.Location = new System.Drawing.Point(0, 0);
      this.tblTopTable.Name = "tblTopTable";
      this.tblTopTable.RowCount = 3;
      this.tblTopTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblTopTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblTopTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tblTopTable.Size = new System.Drawing.Size(456, 303);
      this.tblTopTable.TabIndex = 1;
      // 
      // flpButtonPanel
      // 
      this.flpButtonPanel.AutoSize = true;
      this.flpButtonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.flpButtonPanel.Controls.Add(this.btnApply);
      this.flpButtonPanel.Controls.Add(this.btnCancel);
      this.flpButtonPanel.Dock = System.Windows.Forms.DockStyle.Right;
      this.flpButtonPanel.Location = new System.Drawing.Point(291, 271);
      this.flpButtonPanel.Name = "flpButtonPanel";
      this.flpButtonPanel.Size = new System.Drawing.Size(162, 29);
      this.flpButtonPanel.TabIndex = 2;
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(84, 3);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

      // 
      // btnApply
      // 
      this.btnApply.Location = new System.Drawing.Point(3, 3);
      this.btnApply.Name = "btnApply";
      this.btnApply.Size = new System.Drawing.Size(75, 23);
      this.btnApply.TabIndex = 1;
      this.btnApply.Text = "Apply";
      this.btnApply.UseVisualStyleBackColor = true;
      this.btnApply.Click += new System.EventHandler(this.btnApply_Click);

      // 
      // ztRangeControl1
      // 
      this.ztRangeControl1.ApplyAll = false;
      this.ztRangeControl1.AutoScroll = true;
      this.ztRangeControl1.AutoSize = true;
      this.ztRangeControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tblTopTable.SetColumnSpan(this.ztRangeControl1, 2);
      this.ztRangeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ztRangeControl1.Location = new System.Drawing.Point(3, 3);
      this.ztRangeControl1.Name = "ztRangeControl1";
      this.ztRangeControl1.ShowApplyAllOption = false;
      this.ztRangeControl1.Size = new System.Drawing.Size(450, 235);
      this.ztRangeControl1.TabIndex = 0;
      this.ztRangeControl1.TMax = 255;
      this.ztRangeControl1.TMin = 0;
      this.ztRangeControl1.ZMax = 255;
      this.ztRangeControl1.ZMin = 0;
      // 
      // cmbChannels
      // 
      this.cmbChannels.DisplayMember = "Name";
      this.cmbChannels.Dock = System.Windows.Forms.DockStyle.Right;
      this.cmbChannels.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cmbChannels.FormattingEnabled = true;
      this.cmbChannels.Location = new System.Drawing.Point(294, 244);
      this.cmbChannels.Margin = new Padding(30, 3, 8, 3);
      this.cmbChannels.Name = "cmbChannels";
      this.cmbChannels.Size = new System.Drawing.Size(154, 21);
      this.cmbChannels.TabIndex = 3;

      // 
      // lblChannel
      // 
      this.lblChannel.AutoSize = true;
      this.lblChannel.Dock = DockStyle.Fill;
      this.lblChannel.Location = new System.Drawing.Point(3, 247);
      this.lblChannel.Margin = new Padding(3, 6, 3, 0);
      this.lblChannel.Name = "lblChannel";
      this.lblChannel.Size = new System.Drawing.Size(222, 21);
      this.lblChannel.TabIndex = 4;
      this.lblChannel.Text = "Channel";

      // 
      // RunSelectionView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(456, 303);
      this.Controls.Add(this.tblTopTable);
      this.FormBorderStyle = FormBorderStyle.Fixed3D;
      this.Name = "RunSelectionView";
      this.Text = "RunSelectionView";
      this.tblTopTable.ResumeLayout(false);
      this.tblTopTable.PerformLayout();
      this.flpButtonPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private ValbeVio.MainGUI.Controls.ZTRangeControl ztRangeControl1;
    private System.Windows.Forms.TableLayoutPanel tblTopTable;
    private System.Windows.Forms.Button btnApply;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ComboBox cmbChannels;
    private System.Windows.Forms.Label lblChannel;
    private System.Windows.Forms.FlowLayoutPanel flpButtonPanel;

    #endregion
  }
}

/*
 * Centers a row of controls horizontally. A three-column table hosts a FlowLayoutPanel in its
 * middle column, while the two outer 50% columns share the leftover width equally. Add widens the
 * inner panel before adding each control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    public class CenteredFlowPanel : TableLayoutPanel
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private int gap = 10;

        public CenteredFlowPanel()
        {
            InitializeComponent();
        }

        public void Add(Control control)
        {
            // The flow panel starts 0 wide, so each Add grows it by the control's width plus a
            // 10-pixel gap. For example, two 80-wide controls leave it 180 wide.
            flowLayoutPanel1.Width += control.Width + gap;
            flowLayoutPanel1.Controls.Add(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Location = new System.Drawing.Point(43, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(0, 100);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // CenteredFlowPanel
            // 
            this.ColumnCount = 3;
            this.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Location = new System.Drawing.Point(0, 0);
            this.RowCount = 1;
            this.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.Size = new System.Drawing.Size(100, 30);
            this.TabIndex = 0;
            this.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.Name = "CenteredFlowPanel";
            this.Size = new System.Drawing.Size(100, 40);
            this.ResumeLayout(false);

        }
    }
}

using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using DravoNia.Imaging;
using DravoNia.Modeling;
namespace ValbeVio.SVTracking.Views
{
    public class StateLabelMgrForm : System.Windows.Forms.Form, ValbeVio.MainGUI.Views.IView
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public StateLabelMgrForm()
        {
            InitializeComponent();
        }

        public DravoNia.Modeling.IModel Model
        {
            get
            {
                return this.trackingStateLabelMgr1.Template;
            }
            set
            {
                this.trackingStateLabelMgr1.Template = value as LabelTemplate;
                this.trackingStateLabelMgr1.RenderGridView(true);
            }
        }

        bool MainGUI.Views.IView.Selected
        {
            get
            {
                return MainForm.Instance.SVCellObjectExplorer.IsSelected(this.Model);
            }
            set
            {
                MainForm.Instance.SVCellObjectExplorer.SetSelected(this.Model, value);
            }
        }

        public System.Windows.Forms.Form ContainerForm
        {
            get
            {
                return this;
            }
        }

        public void UpdateView()
        {
            this.trackingStateLabelMgr1.RenderGridView(true);
        }

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StateLabelMgrForm));
            this.trackingStateLabelMgr1 = new ValbeVio.MainGUI.Views.Imaging.TrackingStateLabelMgr();
            this.SuspendLayout();
            // 
            // trackingStateLabelMgr1
            // 
            this.trackingStateLabelMgr1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackingStateLabelMgr1.Location = new System.Drawing.Point(0, 0);
            this.trackingStateLabelMgr1.Name = "trackingStateLabelMgr1";
            this.trackingStateLabelMgr1.ShowMode = ValbeVio.MainGUI.Views.Imaging.MiningLabelMgr.ShowMode_e.SHOW_LABEL;
            this.trackingStateLabelMgr1.Size = new System.Drawing.Size(292, 266);
            this.trackingStateLabelMgr1.TabIndex = 0;
            // 
            // StateLabelMgrForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.trackingStateLabelMgr1);
            this.Name = "StateLabelMgrForm";
            this.Text = "StateLabelMgrForm";
            this.ResumeLayout(false);
        }
        void MainGUI.Views.IView.Close()
        {
            this.Close();
        }

        bool MainGUI.Views.IView.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }
        #endregion

        private ValbeVio.MainGUI.Views.Imaging.TrackingStateLabelMgr trackingStateLabelMgr1;

  }
}

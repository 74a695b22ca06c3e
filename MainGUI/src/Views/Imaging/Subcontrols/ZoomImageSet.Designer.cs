using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Views.Imaging.Subcontrols
{
    public class ZoomImageSet : UserControl
    {
        public ZoomImageSet()
        {
            InitializeComponent();
        }

        public Image GetImage(string name)
        {
            foreach (Image img in imageList.Images)
            {
                if (imageList.Images.ContainsKey(name))
                    return imageList.Images[name];
            }
            return null;
        }

        #region Component Designer generated code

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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomImageSet));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "ZoomIn.PNG");
            this.imageList.Images.SetKeyName(1, "ZoomOut.PNG");
            // 
            // ZoomImageSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ZoomImageSet";
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.ImageList imageList;
        #endregion

    }
}

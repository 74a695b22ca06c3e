using ValbeVio.MainGUI;

namespace SVCell.SytaLor.Views
{
    public partial class SpatialTemporalRecipeFrame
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
            if (disposing && recipe != null)
                recipe.ObjectUpdated -= HandleObjectUpdated;
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpatialTemporalRecipeFrame));
            this.viewer.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // SpatialTemporalRecipeFrame
            // 
            this.ClientSize = new System.Drawing.Size(392, 384);
            this.Icon = GlobalInfo.FrameIcon;
            this.Name = "SpatialTemporalRecipeFrame";
            this.Title = "Recipe Viewer";
            this.viewer.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

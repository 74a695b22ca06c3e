/*
 * Wraps a RenderSettingsModel for surface rendering and marks the model's type as Surface when the
 * panel is built; Settings then reads or replaces that same model.
 */
using System;
using System.Windows.Forms;

using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    /// <summary>
    /// Settings panel for surface rendering.
    /// </summary>
    public class SurfaceRenderingSettingsPanel : UserControl
    {
        RenderSettingsModel settings;
        private System.ComponentModel.IContainer components;

        public RenderSettingsModel Settings
        {
            get { return settings; }
            set { settings = value; }
        }
       
        public SurfaceRenderingSettingsPanel(RenderSettingsModel set)
        {
            InitializeComponent();
            settings = set;
            // This changes the caller's own model, and a null model throws here; a model assigned
            // later through Settings keeps whatever type it already has.
            settings.Type = NodeTag.NodeTypes.Surface;
        }

        public void ToggleSurface(bool on)
        {
        
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SurfaceRenderingSettingsPanel";
            this.Size = new System.Drawing.Size(260, 470);
            this.ResumeLayout(false);
        }
    }
}

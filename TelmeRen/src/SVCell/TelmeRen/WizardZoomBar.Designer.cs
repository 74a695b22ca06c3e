using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using DevComponents.DotNetBar;


namespace SVCell.TelmeRen
{
  partial class WizardZoomBar
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardZoomBar));
        this.bar = new DevComponents.DotNetBar.Bar();
        this.toggleLUT = new DevComponents.DotNetBar.ButtonItem();
        this.ZoomIn = new DevComponents.DotNetBar.ButtonItem();
        this.ZoomOut = new DevComponents.DotNetBar.ButtonItem();
        this.ZoomFitToWindow = new DevComponents.DotNetBar.ButtonItem();
        this.ZoomBestFit = new DevComponents.DotNetBar.ButtonItem();
        this.ZoomActualPixels = new DevComponents.DotNetBar.ButtonItem();
        this.toggleMask = new DevComponents.DotNetBar.ButtonItem();
        this.showImage = new DevComponents.DotNetBar.ButtonItem();
        this.standardViewButton = new DevComponents.DotNetBar.ButtonItem();
        this.volumeViewButton = new DevComponents.DotNetBar.ButtonItem();
        this.multiViewButton = new DevComponents.DotNetBar.ButtonItem();
        this.btnConfidence = new DevComponents.DotNetBar.ButtonItem();
        ((System.ComponentModel.ISupportInitialize)(this.bar)).BeginInit();
        this.SuspendLayout();
        // 
        // bar
        // 
        this.bar.Dock = System.Windows.Forms.DockStyle.Top;
        this.bar.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.toggleLUT,
            this.ZoomIn,
            this.ZoomOut,
            this.ZoomFitToWindow,
            this.ZoomBestFit,
            this.ZoomActualPixels,
            this.toggleMask,
            this.showImage,
            this.standardViewButton,
            this.volumeViewButton,
            this.multiViewButton,
            this.btnConfidence});
        this.bar.Location = new System.Drawing.Point(0, 0);
        this.bar.Name = "bar";
        this.bar.Size = new System.Drawing.Size(458, 30);
        this.bar.Stretch = true;
        this.bar.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
        this.bar.TabIndex = 4;
        this.bar.TabStop = false;
        // 
        // toggleLUT
        // 
        this.toggleLUT.Image = ((System.Drawing.Image)(resources.GetObject("toggleLUT.Image")));
        this.toggleLUT.Name = "toggleLUT";
        this.toggleLUT.PressedImage = ((System.Drawing.Image)(resources.GetObject("toggleLUT.PressedImage")));
        this.toggleLUT.Text = "Toggle LUT";
        this.toggleLUT.Tooltip = "Toggle LUT";
        this.toggleLUT.Click += new System.EventHandler(this.HandleToggleLUT_Click);
        // 
        // ZoomIn
        // 
        this.ZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("ZoomIn.Image")));
        this.ZoomIn.Name = "ZoomIn";
        this.ZoomIn.Text = "Zoom In";
        this.ZoomIn.Tooltip = "Zoom In";
        this.ZoomIn.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // ZoomOut
        // 
        this.ZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("ZoomOut.Image")));
        this.ZoomOut.Name = "ZoomOut";
        this.ZoomOut.Text = "Zoom Out";
        this.ZoomOut.Tooltip = "Zoom Out";
        this.ZoomOut.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // ZoomFitToWindow
        // 
        this.ZoomFitToWindow.Image = ((System.Drawing.Image)(resources.GetObject("ZoomFitToWindow.Image")));
        this.ZoomFitToWindow.Name = "ZoomFitToWindow";
        this.ZoomFitToWindow.Text = "Fit To Screen";
        this.ZoomFitToWindow.Tooltip = "Fit To Screen";
        this.ZoomFitToWindow.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // ZoomBestFit
        // 
        this.ZoomBestFit.Image = ((System.Drawing.Image)(resources.GetObject("ZoomBestFit.Image")));
        this.ZoomBestFit.Name = "ZoomBestFit";
        this.ZoomBestFit.Text = "Best Fit";
        this.ZoomBestFit.Tooltip = "Best Fit";
        this.ZoomBestFit.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // ZoomActualPixels
        // 
        this.ZoomActualPixels.Image = ((System.Drawing.Image)(resources.GetObject("ZoomActualPixels.Image")));
        this.ZoomActualPixels.Name = "ZoomActualPixels";
        this.ZoomActualPixels.Text = "Zoom 1:1";
        this.ZoomActualPixels.Tooltip = "Zoom 1:1";
        this.ZoomActualPixels.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // toggleMask
        // 
        this.toggleMask.Image = ((System.Drawing.Image)(resources.GetObject("toggleMask.Image")));
        this.toggleMask.ItemAlignment = DevComponents.DotNetBar.eItemAlignment.Far;
        this.toggleMask.Name = "toggleMask";
        this.toggleMask.Text = "View overlay";
        this.toggleMask.Tooltip = "View overlay";
        this.toggleMask.Click += new System.EventHandler(this.HandleToggleMask);
        // 
        // showImage
        // 
        this.showImage.Image = ((System.Drawing.Image)(resources.GetObject("showImage.Image")));
        this.showImage.ItemAlignment = DevComponents.DotNetBar.eItemAlignment.Far;
        this.showImage.Name = "showImage";
        this.showImage.Text = "Show Image";
        this.showImage.Tooltip = "Show Image";
        this.showImage.Visible = false;
        this.showImage.Click += new System.EventHandler(this.HandleShowImageClick);
        // 
        // standardViewButton
        // 
        this.standardViewButton.Image = ((System.Drawing.Image)(resources.GetObject("standardViewButton.Image")));
        this.standardViewButton.Name = "standardViewButton";
        this.standardViewButton.Text = "Standard View";
        this.standardViewButton.Tooltip = "Standard View";
        this.standardViewButton.Visible = false;
        this.standardViewButton.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // volumeViewButton
        // 
        this.volumeViewButton.Image = ((System.Drawing.Image)(resources.GetObject("volumeViewButton.Image")));
        this.volumeViewButton.Name = "volumeViewButton";
        this.volumeViewButton.Text = "Volume View";
        this.volumeViewButton.Tooltip = "Volume View";
        this.volumeViewButton.Visible = false;
        this.volumeViewButton.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // multiViewButton
        // 
        this.multiViewButton.Image = ((System.Drawing.Image)(resources.GetObject("multiViewButton.Image")));
        this.multiViewButton.Name = "multiViewButton";
        this.multiViewButton.Text = "Multi View";
        this.multiViewButton.Tooltip = "Multi View";
        this.multiViewButton.Visible = false;
        this.multiViewButton.Click += new System.EventHandler(this.HandleZoomBarClick);
        // 
        // btnConfidence
        // 
        this.btnConfidence.Image = ((System.Drawing.Image)(resources.GetObject("Eagle.image")));
        this.btnConfidence.ItemAlignment = DevComponents.DotNetBar.eItemAlignment.Far;
        this.btnConfidence.Name = "btnConfidence";
        this.btnConfidence.Text = "View Confidence Image";
        this.btnConfidence.Tooltip = "View confidence image";
        this.btnConfidence.Click += new System.EventHandler(this.HandleToggleConfidence);
        this.btnConfidence.Visible = false;
        // 
        // WizardZoomBar
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.bar);
        this.Name = "WizardZoomBar";
        this.Size = new System.Drawing.Size(458, 27);
        ((System.ComponentModel.ISupportInitialize)(this.bar)).EndInit();
        this.ResumeLayout(false);

    } 

    #endregion

    private DevComponents.DotNetBar.Bar bar;
    private DevComponents.DotNetBar.ButtonItem ZoomIn;
    private DevComponents.DotNetBar.ButtonItem ZoomOut;
    private DevComponents.DotNetBar.ButtonItem ZoomFitToWindow;
    private DevComponents.DotNetBar.ButtonItem ZoomBestFit;
    private DevComponents.DotNetBar.ButtonItem ZoomActualPixels;
    private DevComponents.DotNetBar.ButtonItem toggleMask;
    private DevComponents.DotNetBar.ButtonItem showImage;
    private DevComponents.DotNetBar.ButtonItem standardViewButton;
    private DevComponents.DotNetBar.ButtonItem volumeViewButton;
    private DevComponents.DotNetBar.ButtonItem multiViewButton;
    private DevComponents.DotNetBar.ButtonItem toggleLUT;
    private DevComponents.DotNetBar.ButtonItem btnConfidence;
    private DevComponents.DotNetBar.ButtonItem toggleConfidence;
  }
}

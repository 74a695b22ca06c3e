/*
 * Shows a chart legend in a borderless, transparent window that hosts a FloatingLegendView bound
 * to its own FloatingLegendViewModel, and turns that window into a GDI+ bitmap on request.
 * CaptureImage renders the window's visual into a bitmap. AppendLegendImage merges that capture
 * with a chart image, overlaying the two where their regions overlap or else placing the legend
 * beside the chart. Both methods read the window's current Left, Top, Width and Height at the time
 * of the call.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using ValbeVio.Presentation.Support;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.MainGUI.Plots
{
    public class FloatingLegendWindow : PinnableWindow
    {
        FloatingLegendViewModel legendModel;
        FloatingLegendView legendView;

        /// <summary>
        /// The setter is private and raises no change notification, so the view receives the model
        /// only through the DataContext assigned in the constructor.
        /// </summary>
        public FloatingLegendViewModel Legend
        {
            get { return legendModel; }
            private set
            {
                if (legendModel != value)
                {
                    legendModel = value;
                }
            }
        }

        /// <summary>
        /// Default constructor for the floating legend window
        /// </summary>
        public FloatingLegendWindow()
        {
            Legend = new FloatingLegendViewModel();
            legendView = new FloatingLegendView();
            legendView.DataContext = this.Legend;
            base.AddChild(legendView);

            ShowInTaskbar = false;
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            WindowStyle = System.Windows.WindowStyle.None; 
            ResizeMode = System.Windows.ResizeMode.NoResize;
            BorderThickness = new Thickness(0);
            BorderBrush = Brushes.Transparent;
            Background = Brushes.Transparent;
            // WPF accepts AllowsTransparency only together with WindowStyle.None, so these two
            // settings have to change together; with the transparent brushes, areas outside the
            // legend view show through.
            AllowsTransparency = true;
            
        }


        /// <summary>
        /// Return the bitmap image of this window
        /// </summary>
        /// <returns>return null if capture is not successful</returns>
        public System.Drawing.Bitmap CaptureImage()
        {
            System.Drawing.Bitmap bmp = null;
            // Any failure while rendering or converting is swallowed and leaves bmp null, which
            // AppendLegendImage treats as having no legend to add.
            try
            {
                // Width and Height are truncated to whole pixels and rendered at 96 DPI, so one
                // device-independent unit becomes one pixel.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)Width, (int)Height, 96d, 96d, PixelFormats.Default);
                rtb.Render(this);
                BitmapSource bmpSource = rtb;
                bmp = WPFUtil.CreateBitmap(bmpSource);
            }
            catch
            { }
            return bmp;
        }

        /// <summary>
        /// Paste legend image onto the original bitmap
        /// </summary>
        /// <param name="chartLocation">Location of the chart image</param>
        /// <param name="chartImage">The chart image</param>
        /// <returns>The merged image</returns>
        public System.Drawing.Bitmap AppendLegendImage(System.Drawing.PointF chartLocation, System.Drawing.Bitmap chartImage)
        {
            System.Drawing.Bitmap legendImage = CaptureImage();
            // If the capture fails, the chart image is returned unchanged; if only chartImage is
            // null, the legend alone is returned.
            System.Drawing.Bitmap mergedImage = legendImage ?? chartImage;
            if (chartImage != null && legendImage != null)
            {
                System.Drawing.Color background = System.Drawing.Color.Transparent;
                System.Drawing.RectangleF chartRegion = new System.Drawing.RectangleF(chartLocation, chartImage.Size);
                // The legend region is built from the window's Left and Top, so chartLocation must
                // be in the same screen coordinates for the overlap test to mean anything.
                System.Drawing.RectangleF legendRegion = new System.Drawing.RectangleF((float)this.Left, (float)this.Top, (float)this.Width, (float)this.Height);
                if (legendRegion.IntersectsWith(chartRegion))
                {
                    legendRegion.Intersect(chartRegion);
                    // Each axis adds both image sizes and subtracts the overlap. Example: a
                    // 400x300 chart at (100,100) and a 100x50 legend at (450,120) overlap by
                    // 50x50, giving 450x300; the chart is then drawn at (0,0) and the legend at
                    // (350,20).
                    System.Drawing.Size newBmpSize = new System.Drawing.Size(chartImage.Width + legendImage.Width - (int)legendRegion.Width, chartImage.Height + legendImage.Height - (int)legendRegion.Height);
                    mergedImage = new System.Drawing.Bitmap(newBmpSize.Width, newBmpSize.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(mergedImage))
                    {
                        // Pixels covered by neither image stay transparent.
                        g.Clear(background);
                        g.DrawImageUnscaled(chartImage, chartLocation.X > this.Left ? (int)(chartLocation.X - this.Left) : 0, chartLocation.Y > this.Top ? (int)(chartLocation.Y - this.Top) : 0);
                        g.DrawImageUnscaled(legendImage, chartLocation.X > this.Left ? 0 : (int)(this.Left - chartLocation.X), chartLocation.Y > this.Top ? 0 : (int)(this.Top - chartLocation.Y));
                    }
                }
                else
                {
                    // Without overlap the legend goes to the right of the chart, top-aligned, on a
                    // canvas as tall as the taller image.
                    System.Drawing.Size newBmpSize = new System.Drawing.Size(chartImage.Width + legendImage.Width, Math.Max(chartImage.Height, legendImage.Height));
                    mergedImage = new System.Drawing.Bitmap(newBmpSize.Width, newBmpSize.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(mergedImage))
                    {
                        g.Clear(background);
                        g.DrawImageUnscaled(chartImage, 0, 0);
                        g.DrawImageUnscaled(legendImage, chartImage.Width, 0);
                    }
                }
            }
            return mergedImage;
        }
    }

        
}

/*
 * Hosts a double-buffered panel whose drawing is handed to a caller-supplied delegate, with a zoom
 * strip docked on top when built with the default constructor. Callers set the drawing delegate
 * through UpdateViewPanel. Each paint of the panel invokes that delegate with the panel's
 * Graphics, its client rectangle and the current ScaleFactor, and a false return disposes the
 * whole control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DravoNia.Recipe;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging.Subcontrols;
using ValbeVio.MainGUI.Interfaces;

namespace ValbeVio.MainGUI.Controls
{
    public class PreviewControl : UserControl, IScaleableControl
    {
        /// <summary>
        /// Invoked late-bound with (Graphics, Rectangle, float) and must return a Boolean; a
        /// different parameter list or return type fails only when the panel paints.
        /// </summary>
        protected Delegate PreviewHandler;

        protected Delegate VisibilityHandler;

        public float ScaleFactor { get; set; }

        public event EventHandler ScaleFactorChanged;

        protected Panel viewPanel;
        ZoomControl Zoomer;

        public PreviewControl()
        {
            viewPanel = new PaintingPanel(PaintOverride);
            Dock = DockStyle.Fill;
            DoubleBuffered = true;
            viewPanel.Dock = DockStyle.Fill;
            ScaleFactor = 3.0f;

            Zoomer = new ZoomControl(this, 2.0f, -1.0f);
            Zoomer.Dock = DockStyle.Top;

            this.Controls.Add(Zoomer);
            this.Controls.Add(viewPanel);
        }

        /// <summary>
        /// Builds the same painting panel as the default constructor but adds no ZoomControl, so
        /// Zoomer stays null for controls made this way.
        /// </summary>
        public PreviewControl(Size controlSize)
        {
            viewPanel = new PaintingPanel(PaintOverride);
            Dock = DockStyle.Fill;
            DoubleBuffered = true;
            viewPanel.Dock = DockStyle.Fill;
            ScaleFactor = 3.0f;

            this.Controls.Add(viewPanel);
        }

        /// <summary>
        /// Repaints the view panel before giving the control focus.
        /// </summary>
        public bool Focus()
        {
            // Invalidating first queues a repaint, so the preview redraws when focus arrives.
            viewPanel.Invalidate();

            return base.Focus();
        }

        /// <summary>
        /// Sets the delegate that draws the preview image into the view panel and repaints it.
        /// </summary>
        public void UpdateViewPanel(Object previewHandler)
        {
            // Arguments that are not delegates are ignored and the previous handler stays in
            // place.
            if (previewHandler is Delegate)
            {
                this.PreviewHandler = previewHandler as Delegate;
                viewPanel.Invalidate();  // forces repaint if possible
            }
        }

        /// <summary>
        /// Same type filter as UpdateViewPanel, but it only stores the delegate and triggers no
        /// repaint.
        /// </summary>
        public void UpdateVisibilityHandler(Object visibilityHandler)
        {
            if (visibilityHandler is Delegate)
            {
                this.VisibilityHandler = visibilityHandler as Delegate;
            }
        }

        protected virtual void PaintOverride(object sender, PaintEventArgs e)
        {
            if (PreviewHandler != null)
            {
                // The cast needs the delegate to return a bool; a false result ends this control's
                // life by disposing it from inside its own paint handler.
                Boolean continueDrawing = (Boolean)PreviewHandler.DynamicInvoke(e.Graphics, viewPanel.ClientRectangle, ScaleFactor);

                if (continueDrawing == false)
                {
                    this.Dispose();
                }
            }
        }
    }
}

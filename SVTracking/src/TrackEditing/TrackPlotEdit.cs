/*
 * Hosts a track-editing grid and its button strip inside a user control. The constructor builds a
 * TrackEditGrid from the given actions and gallery, binds a TrackEditButtons strip to it and
 * places each in its designer panel; update and repaint forward to the grid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Plotting.Tracking;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Tracking;
using ValbeVio.MainGUI.Views.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using Syncfusion.Windows.Forms.Grid;

namespace ValbeVio.SVTracking.TrackEditing
{
    [Spec(1589)]
    public partial class TrackPlotEdit : UserControl
    {
        public Panel TopPanel => panelTopTrackEditTools;
        public TrackEditGrid gridControl { get; set; }
        public GridRangeStyle gridStyle { get; set; }
        public TrackPlotEdit(TrackEditActions inputTrackActions, FieldGallery inputGallery)
        {
            // InitializeComponent must run first, as it creates the panels the grid and buttons
            // are added to.
            this.InitializeComponent();
            gridControl = new TrackEditGrid(inputTrackActions, inputGallery);
            gridControl.Size = Size;
            gridControl.Bounds = Bounds;
            gridControl.Dock = DockStyle.Fill;
            TrackEditButtons buttons = new TrackEditButtons(gridControl);
            // The buttons are built from the grid and the grid keeps a reference back to them,
            // linking the two both ways.
            gridControl.Buttons = buttons;
            TrackEditPanel.Controls.Add(gridControl);
            panel_TrackEditButtons.Controls.Add(buttons);
            this.Disposed += new EventHandler(this.TrackPlotEdit_Disposed);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
        }
        private void TrackPlotEdit_Disposed(object sender, EventArgs e)
        {
            Controls.Clear();
            this.Dispose();
        }
        public void update()
        {
            gridControl.repaintAndUpdate();
        }
        public void repaint()
        {
            gridControl.repaint();
        }
        /// <summary>
        /// Disposes the designer's component container, if any, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * Shows a TreeDiagram in a double-buffered inner panel and turns mouse input into diagram actions.
 * Press-and-move pans the diagram, and a click without movement goes to the diagram's mouse-down
 * handler. Double-clicks are forwarded, and the wheel zooms around the last cursor position.
 * Painting and resizing are handed to the diagram, and its display-changed event repaints the
 * panel at once.
 */
#region Namespaces

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SVCell.ZenreRo.Views
{
	/// <summary> A user control containing just a tree diagram </summary>
	public partial class TreeDiagramPanel : UserControl
	{
		#region Class variables

		private TreeDiagram diagram;
		private Panel diagramPanel;
		#endregion

		#region Mouse state and variables

		private bool mouseDown = false;
		private Point mouseDownLocation = Point.Empty;
		/// <summary>
		/// Last pointer position over the inner panel. It is used both for drag deltas and as the
		/// zoom anchor.
		/// </summary>
		private Point mouseLastMove = Point.Empty;
		/// <summary>
		/// Tells a click that ends a drag apart from a plain click. It is reset on each press.
		/// </summary>
		private bool wasMouseDragged = false;

		#endregion
				
		#region Constants

		/// <summary>
		/// Zoom multiplier applied once per unit of wheel Delta. A standard notch of 120 gives
		/// 1.0005^120 ≈ 1.062, about 6% per notch.
		/// </summary>
		private const float ZOOM_FACTOR = 1.0005f;
		#endregion

		#region Construction

		/// <summary> Initializes a new instance of the <see cref="TreeDiagramPanel" /> class. </summary>
		public TreeDiagramPanel (TreeDiagram displayedDiagram)
		{
			InitializeComponent();
			SuspendLayout();

			diagramPanel = new DoubleBufferPanel();
			diagramPanel.MouseClick += OnDiagramMouseClick;
			diagramPanel.MouseDown += OnTreeDiagramMouseDown;
			diagramPanel.MouseUp += OnTreeDiagramMouseUp;
			diagramPanel.MouseMove += OnTreeDiagramMouseMove;
			this.Controls.Add(diagramPanel);

			diagram = displayedDiagram;
			// The layout is computed before the display-changed subscription and before the first
			// paint.
			diagram.RedoLayout();
			
			diagram.OnDisplayChanged += OnTreeDiagramDisplayChanged;
			
			diagramPanel.Dock = DockStyle.Fill;
			diagramPanel.Paint += OnPaintDiagram;
			diagramPanel.MouseDoubleClick += OnDiagramMouseDoubleClick;
			diagramPanel.Disposed += OnDisposed;
			// Panel resizes go straight to the diagram, so its display area follows the panel.
			diagramPanel.Resize += diagram.HandleDisplayAreaChanged;

			ResumeLayout(false);
			

		}		
		#endregion

		#region Event handlers

		protected void OnDiagramMouseClick (object sender, MouseEventArgs e)
		{
			// MouseClick fires after MouseUp, and the drag flag still holds its value from the
			// drag, so a pan never counts as a click.
			if (!wasMouseDragged) {
				diagram.OnMouseDown(sender, e);				
				if (diagram.NeedsRedraw) {
					diagramPanel.Invalidate();
				}
			}
		}

		protected void OnDiagramMouseDoubleClick (object sender, MouseEventArgs e)
		{
			diagram.OnMouseDoubleClick(sender, e);
		}

		protected void OnDisposed (object sender, EventArgs e)
		{
		}	
				
		protected void OnTreeDiagramDisplayChanged (object sender, EventArgs e)
		{
			// Refresh repaints synchronously, unlike the Invalidate used after clicks.
			diagramPanel.Refresh();
		}

		private void OnPaintDiagram (object sender, PaintEventArgs e)
		{
			diagram.Draw(e.Graphics, e.ClipRectangle);
		}		

		#endregion

		
		#region Event override handlers

		protected override void OnMouseWheel (MouseEventArgs e)
		{
			base.OnMouseWheel(e);

			// Positive Delta multiplies the scale and negative Delta divides it, once per unit.
			// For example, -240 divides by 1.0005 240 times, about ÷1.127.
			float newZoom = diagram.ZoomScale;
			int numClicks = Math.Abs(e.Delta);
			if (e.Delta > 0)
				for (int i = 0; i < numClicks; i++)
					newZoom *= ZOOM_FACTOR;
			else
				for (int i = 0; i < numClicks; i++)
					newZoom /= ZOOM_FACTOR;

			// The anchor comes from the panel's MouseMove, so a wheel turn before any move anchors
			// at (0, 0).
			diagram.ZoomToPoint(mouseLastMove, newZoom);
		}

		#endregion

		#region Double buffer panel class

		private class DoubleBufferPanel : Panel
		{
			public DoubleBufferPanel()
			{
				DoubleBuffered = true;
			}
		}

		#endregion

		#region Dragged tree code

		protected void OnTreeDiagramMouseMove (object sender, MouseEventArgs e)
		{
			if (mouseDown) {
				// The delta is measured from the last move, not from the press point. For example,
				// going from (10, 10) to (13, 8) pans by (3, -2).
				Point delta = e.Location;
				delta.X -= mouseLastMove.X;
				delta.Y -= mouseLastMove.Y;

				diagram.OnDiagramDragged(delta.X, delta.Y);
				wasMouseDragged = true;
			}

			// Updated even with no button held, so the zoom anchor follows the cursor.
			mouseLastMove = e.Location;
		}

		protected void OnTreeDiagramMouseDown (object sender, MouseEventArgs e)
		{
			mouseDown = true;
			wasMouseDragged = false;
			// Reset here so the first drag delta is measured from the press point.
			mouseLastMove = e.Location;
			mouseDownLocation = e.Location;
		}

		protected void OnTreeDiagramMouseUp (object sender, MouseEventArgs e)
		{
			mouseDown = false;
		}

		#endregion
	}
}

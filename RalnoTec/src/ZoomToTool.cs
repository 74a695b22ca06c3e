/*
 * Lets the user left-drag a rectangle inside one gallery view and zooms that view to it on
 * release. A right-drag pans by scrolling instead. Each accepted press records the zoom and scroll
 * that Escape later restores. While a left button is held, DrawLocal dims the pressed view outside
 * the rectangle. Init attaches the gallery event handlers, and Clear or Dispose detach them.
 */
#region

using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

#endregion

namespace ValbeVio.RalnoTec {
	[Documentation("ZoomToTool",
	               Summary = @"Allows the user to draw a rectangle which will be the new zoomed-into area. 
					User holds left click to sketch the rectangle, and unpresses left click to fill the screen with the drawn region.",
	               Actions = @"Zoom in, zoom back to previous",
	               Misc = @"",
	               Category = @"Tools")]
	[Hotkey(ConsoleKey.Escape, (ConsoleModifiers)0, "Zoom to the previous zoom level", "ZoomToTool")]
	class ZoomToTool : GalleryToolUIBase {
		#region Attributes

		// mouse locations
		PointF currentMouseLocation = PointF.Empty; // gets updated every mouse move
		PointF lastValidMouseLocation = PointF.Empty;
		PointF mouseDownPoint = PointF.Empty;
		/// <summary>
		/// Cursor position in gallery client coordinates at the last pan step, used to compute each
		/// scroll delta.
		/// </summary>
		Point downRef = DrawUtil.NaPoint;
		// zoom into rectangle drawing variables
		Pen rectPen = new Pen(Color.Wheat);
		/// <summary>
		/// Position at the last Refresh, used to throttle redraws during a drag.
		/// </summary>
		PointF lastUpdatedLoc = PointF.Empty;
		RectangleF zoomRect;
		/// <summary>
		/// Measures how long a press lasts so that short clicks do not zoom.
		/// </summary>
		Stopwatch mouseDownTimer = new Stopwatch();
		/// <summary>
		/// These three are overwritten on every accepted press, including pans and short clicks, so
		/// Escape returns to the state before the latest press.
		/// </summary>
		float previousZoomLevel;
		int previousScrollX;
		int previousScrollY;
		bool mouseIsDown;
		bool handPanning;
		/// <summary>
		/// Index of the view where the press began; the overlay and the zoom both use this view
		/// only.
		/// </summary>
		int mouseDownLocale;
		#endregion

		public override string Name {
			get { return "ZoomTo"; }
		}

		public override void Init() {
			setupHandlers(true);
		}

		/// <summary>
		/// Adding first removes the handlers, so calling Init twice does not subscribe each handler
		/// twice.
		/// </summary>
		private void setupHandlers(bool add) {
			if (add) {
				setupHandlers(false);
				gallery.MouseDown += HandleMouseDown;
				gallery.MouseUp += HandleMouseUp;
				gallery.MouseMove += HandleMouseMove;
				gallery.KeyDown += HandleKeyDown;
			}
			else {
				gallery.MouseDown -= HandleMouseDown;
				gallery.MouseUp -= HandleMouseUp;
				gallery.MouseMove -= HandleMouseMove;
				gallery.KeyDown -= HandleKeyDown;
			}
		}

		#region Event Handlers

		private void HandleKeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Escape:
					// Layout is suspended so the zoom and both scroll values are applied together.
					gallery.SuspendLayout();
					gallery.ZoomTo(previousZoomLevel);
					gallery.ScrollX = previousScrollX;
					gallery.ScrollY = previousScrollY;
					gallery.ResumeLayout();
					break;
			}
		}

		[Spec(294)]
		[Spec(295)]
		private void HandleMouseDown(object sender, MouseEventArgs e) {
			// Only allow this mode if the mouse is pressed in a Field and the button is not the MButton.
			if (gallery.MousedView == -1 || e.Button == MouseButtons.Middle)
				return;
			// save over current zoom and scroll level
			previousZoomLevel = gallery.ScaleFactor;
			// Presses outside any view and middle-button presses return before reaching this
			// point, so they leave the saved state untouched.
			previousScrollX = gallery.ScrollX;
			previousScrollY = gallery.ScrollY;

			mouseIsDown = true;
			mouseDownPoint = e.Location;
			mouseDownLocale = gallery.MousedView;

			// The right button starts panning, with the reference point read from the current
			// cursor position in client coordinates.
			if (e.Button == MouseButtons.Right) {
				downRef = gallery.PointToClient(Cursor.Position);
				gallery.Cursor = GrabOffCursor;
				handPanning = true;
			}

			mouseDownTimer.Start();
		}

		[Spec(296)]
		[Spec(295)]
		[Spec(297)]
		private void HandleMouseUp(object sender, MouseEventArgs e) {
			// The cursor is reset even when no press was tracked.
			gallery.Cursor = Cursors.Default;
			if (!mouseIsDown)
				return;
			mouseIsDown = false;

			// A pan ends without zooming and without stopping the timer.
			if (handPanning) {
				handPanning = false;
				return;
			}

			mouseDownTimer.Stop();
			// A release within 200 ms counts as a click and does not zoom.
			if (mouseDownTimer.ElapsedMilliseconds < 200) {
				mouseDownTimer.Reset();
				return;
			}
			mouseDownTimer.Reset();
			
			// Uses the last MouseMove position rather than e.Location; a drag under 5 pixels on
			// either axis is ignored, for example one 100 wide and 3 tall.
			if(System.Math.Abs(currentMouseLocation.X - mouseDownPoint.X) < 5 || System.Math.Abs(currentMouseLocation.Y - mouseDownPoint.Y) < 5)
				return;


			Rectangle galleryRectangle = DrawUtil.RoundOut(gallery.Items[mouseDownLocale].GetBounds());
			PointF currentLoc = (gallery.MapToFovClamp(currentMouseLocation, mouseDownLocale));

			PointF downLoc = (gallery.MapToFovClamp(mouseDownPoint, mouseDownLocale));
			SizeF newSizeF = new SizeF(System.Math.Abs(downLoc.X - currentLoc.X), System.Math.Abs(downLoc.Y - currentLoc.Y));
			// If the end point lies past a view edge, the size is measured to that edge; for
			// example, with a width of 200, downLoc.X of 150 and currentLoc.X of 230, the width
			// becomes 50.
			if (currentLoc.X > galleryRectangle.Width) {
				newSizeF.Width = System.Math.Abs(downLoc.X - galleryRectangle.Width);
			} else if (currentLoc.X < 0) {
				newSizeF.Width = System.Math.Abs(downLoc.X);
			}

			if (currentLoc.Y > galleryRectangle.Height) {
				newSizeF.Height = System.Math.Abs(downLoc.Y - galleryRectangle.Height);
			} else if (currentLoc.Y < 0) {
				newSizeF.Height = System.Math.Abs(downLoc.Y);
			}

			RectangleF zoomRect = new RectangleF(new PointF(System.Math.Min(downLoc.X, currentLoc.X), System.Math.Min(downLoc.Y, currentLoc.Y)), newSizeF);

			// Exact-only zoom is turned on just for this call and its refresh, then turned off
			// again.
			gallery.ZoomToExactOnly = true;
			gallery.ZoomToFOVRect(zoomRect, true, mouseDownLocale);
			gallery.RefreshPixels();
			gallery.ZoomToExactOnly = false;

			currentMouseLocation = PointF.Empty;
			mouseDownPoint = PointF.Empty;
		}

		private void HandleMouseMove(object sender, MouseEventArgs e) {
			// A right-drag scrolls by the cursor delta; moving 10 pixels right scrolls by -10 in
			// X, and updating downRef makes each move apply only its own delta.
			if (e.Button == MouseButtons.Right) {
				var newRef = gallery.PointToClient(Cursor.Position);
				gallery.ScrollBy(downRef.X - newRef.X, downRef.Y - newRef.Y);
				downRef = newRef;
			}
			else {
				currentMouseLocation = e.Location;
				// The gallery is repainted only after the mouse moves more than 3 pixels since the
				// last repaint.
				if (DrawUtil.GetDist(currentMouseLocation, lastUpdatedLoc) > 3) {
					gallery.Refresh();
					lastUpdatedLoc = currentMouseLocation;
				}
			}
		}

		private void HandlePreview(object sender, EventArgs e) {}

		#endregion

		#region Overwrite
		/// <summary>
		/// The rectangle is outlined in solid black and then dashed white, excluded from the clip,
		/// and the rest of the clip area is filled with black at alpha 100 to dim it.
		/// </summary>
		[Spec(294)]
		protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale) {
			// don't draw anything if this is not the right time
			// don't draw if the mouse is not down, if this is a different view than the view where mouse is down,
			// or if we are using the right mouse to move the view.
			if (!mouseIsDown || handPanning || mouseDownLocale != locale)
				return false;

			// zoom into region
			RectangleF regionRect = GetZoomRectF();
			Region excludedRect = new Region(regionRect);
			Polygon p = new Polygon(regionRect);
			SolidBrush rectFill = new SolidBrush(Color.FromArgb(100, Color.Black));
			System.Drawing.Drawing2D.DashStyle oldDashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			p.Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			p.Pen.Color = Color.Black;
			p.Draw(g, clip, z, t, scale);
			p.Pen.DashStyle = oldDashStyle;
			p.Pen.Color = Color.White;
			p.Draw(g, clip, z, t, scale);
			g.ExcludeClip(excludedRect); // prevent the rest of the painting from being overwritten
			g.FillRectangle(rectFill, clip);
			return true;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Both endpoints are clamped into the view's 0..width and 0..height range before framing,
		/// and the result is truncated to integers.
		/// </summary>
		private Rectangle GetZoomRect() {
			Rectangle galleryRectangle = DrawUtil.RoundOut(gallery.Items[mouseDownLocale].GetBounds());
			PointF downLoc = gallery.MapToFovClamp(mouseDownPoint, mouseDownLocale);
			PointF currentLoc = gallery.MapToFovClamp(currentMouseLocation, mouseDownLocale);
			downLoc.X = (MathUtil.Clamp(downLoc.X, 0f, (float)galleryRectangle.Width));
			downLoc.Y = (MathUtil.Clamp(downLoc.Y, 0f, (float)galleryRectangle.Height));
			currentLoc.X = (MathUtil.Clamp(currentLoc.X, 0f, (float)galleryRectangle.Width));
			currentLoc.Y = (MathUtil.Clamp(currentLoc.Y, 0f, (float)galleryRectangle.Height));
			RectangleF zoomRect = DrawUtil.Frame(downLoc, currentLoc);
			Rectangle r = new Rectangle((int)zoomRect.X, (int)zoomRect.Y, (int)zoomRect.Width, (int)zoomRect.Height);
			return r;
		}

		/// <summary>
		/// Same clamping as GetZoomRect but keeps float precision; DrawLocal uses this one.
		/// </summary>
		private RectangleF GetZoomRectF() {
			Rectangle galleryRectangle = DrawUtil.RoundOut(gallery.Items[mouseDownLocale].GetBounds());
			PointF downLoc = gallery.MapToFovClamp(mouseDownPoint, mouseDownLocale);
			PointF currentLoc = gallery.MapToFovClamp(currentMouseLocation, mouseDownLocale);
			downLoc.X = (MathUtil.Clamp(downLoc.X, 0f, (float)galleryRectangle.Width));
			downLoc.Y = (MathUtil.Clamp(downLoc.Y, 0f, (float)galleryRectangle.Height));
			currentLoc.X = (MathUtil.Clamp(currentLoc.X, 0f, (float)galleryRectangle.Width));
			currentLoc.Y = (MathUtil.Clamp(currentLoc.Y, 0f, (float)galleryRectangle.Height));
			RectangleF zoomRect = DrawUtil.Frame(downLoc, currentLoc);
			return zoomRect;
		}

		#endregion

		#region IGalleryTool Members

		/// <summary>
		/// Always reports the tool as not visible in any view.
		/// </summary>
		public override bool CheckVisible(int locale) {
			return false;
		}

		/// <summary>
		/// Detaches the handlers, so Init must run again before the tool responds, and invalidates
		/// the gallery to erase any overlay.
		/// </summary>
		public override void Clear() {
			base.Clear();
			mouseDownPoint = PointF.Empty;
			mouseIsDown = false;
			setupHandlers(false);
			gallery.Invalidate();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only detaches the gallery handlers.
		/// </summary>
		public void Dispose() {
			setupHandlers(false);
		}

		#endregion
	}
}

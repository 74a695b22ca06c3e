/*
 * Lets the user drag a line across one gallery view and overlays a plot of pixel intensities
 * sampled along it. Mouse down stores the start point and the view, drag sets the overlay's line,
 * and mouse up either discards a line that is not valid or samples the profiles and raises
 * ProfileCreated. While a start point is held, the tool is composing: Overlay returns null and
 * profile updates are skipped. Aborting or clearing raises ProfileCleared for any live overlay and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Dashboard;
using ValbeVio.MainGUI.Property;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.RalnoTec.IntensityProfiling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Imaging;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.RalnoTec.IntensityProfiling {

	[Spec(451)]
	[Spec(452)]
	public sealed class LineProfileTool : GalleryToolUIBase {
		#region Fields & Properties
		/// <summary>
		/// Owned by this tool and disposed whenever it is replaced or cleared; it is non-null only
		/// while a line is being drawn or has been kept.
		/// </summary>
		private LineProfileDrawing overlay;

		public event EventHandler<DrawingEventArgs> ProfileCreated;

		public event EventHandler<DrawingEventArgs> ProfileCleared;

		public override string Name {
			get { return "LineProfiler"; }
		}

		public LineProfileDrawing Overlay {
			// Hides the half-drawn line from callers until the mouse is released.
			get { return Composing ? null : overlay; }
		}

		public int OverlayField {
			get { return view; }
		}

		private bool Composing {
			// True between mouse down and mouse up, while p1 holds a real point rather than the
			// NaN sentinel.
			get { return !DrawUtil.IsNaPoint(p1); }
		}
		#endregion

		#region Methods
		public override void Init() {
			Clear();
			if (gallery != null)
				gallery.Cursor = gallery.MousedView != -1 ? Cursors.Cross : Cursors.Default;
		}

		protected override void BeginListeningInputs(Control control) {
			if (gallery == null)
				return;

			base.BeginListeningInputs(gallery);
			gallery.MousedFovChanged += HandleMousedFovChanged;
		}

		protected override void StopListeningInputs(Control control) {
			if (gallery == null)
				return;

			base.StopListeningInputs(gallery);
			gallery.MousedFovChanged -= HandleMousedFovChanged;
		}

		public override void Clear() {
			ClearState();
			if (overlay != null) {
				overlay.Dispose();
				overlay = null;
			}
		}

		protected override void ClearState() {
			base.ClearState();
			AbortComposition();
			if (gallery != null)
				gallery.Cursor = Cursors.Default;
		}

		protected override Boolean DrawLocal(Int32 locale, Graphics g, RectangleF clip, Int32 z, Int32 t, Single scale) {
			// Short-circuit order matters: CheckVisible confirms overlay is non-null before Draw
			// is called on it.
			return CheckVisible(locale) && overlay.Draw(g, clip, z, t, scale);
		}

		public override Boolean CheckVisible(Int32 locale) {
			return overlay != null && locale == view;
		}

		#region Interaction
		private void StartComposition() {
			AbortComposition();
			// Returns a NaN point when the press is outside any field of view, which leaves the
			// tool idle.
			p1 = gallery.MapToFov(mouseLocation);
			if (!Composing)
				return;

			view = gallery.MousedView;
			overlay = new LineProfileDrawing();
		}

		public void AbortComposition() {
			if (overlay != null) {
				// Listeners are told before disposal, so they still get a live overlay.
				OnProfileCleared(new DrawingEventArgs(overlay));
				overlay.Dispose();
				overlay = null;
			}
			p1 = DrawUtil.NaPointF;
			view = -1;
			if (gallery != null)
				gallery.Refresh();
		}

		private void FinishComposition() {
			p1 = DrawUtil.NaPointF;

			if (overlay == null)
				return;

			// A line that is not valid, such as a click with no drag, is dropped quietly, with no
			// ProfileCleared event.
			if (!overlay.IsValid) {
				overlay.Dispose();
				overlay = null;
				view = -1;
				gallery.Refresh();
				return;
			}

			UpdateProfiles();
			OnProfileCreated(new DrawingEventArgs(overlay));
		}

		private void OnProfileCreated(DrawingEventArgs e) {
			if (ProfileCreated != null)
				ProfileCreated(this, e);
		}

		private void OnProfileCleared(DrawingEventArgs e) {
			if (ProfileCleared != null)
				ProfileCleared(this, e);
		}

		public void ClearProfiles() {
			UpdateProfiles(null);
		}

		public void UpdateProfile(Image source) {
			UpdateProfiles(source == null ? null : new[] { source });
		}

		public void UpdateProfiles() {
			if (overlay == null || Composing)
				return;

			// The gallery may have lost items since the line was drawn; a stale view index clears
			// the tool instead of indexing out of range.
			if (view >= gallery.ItemCount) {
				Clear();
				return;
			}

			Field field = gallery.Items[view];
			List<Image> sources = new List<Image>();
			// A negative active channel selects the combined view, so every channel that belongs
			// to the combination is profiled.
			if (gallery.ActiveChannel < 0) {
				foreach (Image image in field.Channels) {
					if (ImagingUtility.IsCombinedChannelMember(image))
						sources.Add(image);
				}
			} else {
				if (gallery.ActiveChannel >= field.Channels.Count) {
					Clear();
					return;
				}
				sources.Add((Image)field.Channels[gallery.ActiveChannel]);
			}

			UpdateProfiles(sources);
		}

		[Spec(453)]
		[Spec(454)]
		[Spec(455)]
		public void UpdateProfiles(IList<Image> sources) {
			if (overlay == null || Composing)
				return;

			// An empty or null list keeps the line but removes its plots.
			if (sources == null || sources.Count == 0) {
				overlay.DeleteProfiles();
				gallery.Refresh();
				return;
			}

			Line line = overlay.Line;
			Boolean isHorz = line.IsMoreHorizontal;
			Int32 z = gallery.Z;
			Int32 t = gallery.T;

			PointF[][] m = new PointF[sources.Count][];
			Color[] m_colors = new Color[m.Length];
			for (Int32 i = 0; i < m.Length; i++) {
				Image source = sources[i];
				// Null sources leave a null profile and a default colour in their slots.
				if (source == null)
					continue;

				// Plot height is a fifth of the grid's longer side, capped at 51; for example, a
				// 200x100 grid gives 40, while a 500x300 grid gives 100 and is capped at 51.
				Single plotSize = Math.Min(51, (Single)Math.Max(gallery.ActiveFov.BaseGrid.Width, gallery.ActiveFov.BaseGrid.Height) * 0.2f);
				if (isHorz)
					m[i] = GetHorzProfile(line, source, z, t, plotSize);
				else
					m[i] = GetVertProfile(line, source, z, t, plotSize);
				m_colors[i] = Color.Red;
			}
			overlay.SetProfiles(m, m_colors);
			gallery.Refresh();
		}

		private PointF[] GetHorzProfile(Line line, Image image, Int32 z, Int32 t, Single plotSize) {
			// Maps the full pixel range onto plotSize; with BasePrecision 8 and plotSize 40, scale
			// is 6.4, so a value of 128 plots 20 units above the baseline.
			Single scale = (Single)Math.Pow(2, gallery.ActiveFov.BasePrecision) / plotSize;
			PointF[] profile = line.GetPointsAlongX(1);
			Single xZero = line.MidPoint.Y + plotSize / 2;
			// The baseline sits half a plot below the line's midpoint, but never less than
			// plotSize/2 + 1, so the plot's top stays inside the grid.
			xZero = Math.Max(xZero, ((Single)plotSize) / 2 + 1);
			Single dYOffset = 0;
			// Lines near the top edge push the plot down half a plot, and lines near the bottom
			// edge pull it up.
			if (line.P1.Y - plotSize <= 0 || line.P2.Y  - plotSize <= 0)
				dYOffset = plotSize / 2;
			else if (line.P1.Y + plotSize >= gallery.ActiveFov.BaseGrid.Height || line.P2.Y + plotSize >= gallery.ActiveFov.BaseGrid.Height)
				dYOffset = -plotSize / 2;
			using (Image.BatchRwScope img = new Image.BatchRwScope(image)) {
				for (Int32 i = 0; i < profile.Length; i++) {
					Point p = Point.Round(profile[i]);
					Int32 value = image.GetPixel(p.X, p.Y, z, t);
					// Int divided by float is a float division, so no precision is lost; higher
					// values plot further up.
					Single plotY = xZero - value / scale;
					profile[i] = new PointF(profile[i].X + 0.5f, plotY + dYOffset);
				}
			}
			return profile;
		}

		private PointF[] GetVertProfile(Line line, Image image, Int32 z, Int32 t, Single plotSize) {
			Single scale = (Single)Math.Pow(2, gallery.ActiveFov.BasePrecision) / plotSize;
			PointF[] profile = line.GetPointsAlongY(1);
			// Same scheme as the horizontal profile with the axes swapped; here the baseline is an
			// x position and the offset moves the plot sideways.
			Single xZero = line.MidPoint.X + plotSize / 2;
			xZero = Math.Max(xZero, ((Single)plotSize) / 2 + 1);
			Single dYOffset = 0;
			if (line.P1.X - plotSize <= 0 || line.P2.X  - plotSize <= 0)
				dYOffset = plotSize / 2;
			else if (line.P1.X + plotSize >= gallery.ActiveFov.BaseGrid.Width || line.P2.X + plotSize >= gallery.ActiveFov.BaseGrid.Width)
				dYOffset = -plotSize / 2;
			using (Image.BatchRwScope img = new Image.BatchRwScope(image)) {
				for (Int32 i = 0; i < profile.Length; i++) {
					Point p = Point.Round(profile[i]);
					Int32 value = image.GetPixel(p.X, p.Y, z, t);
					Single plotX = xZero - value / scale;
					profile[i] = new PointF(plotX + dYOffset, profile[i].Y + 0.5f);
				}
			}
			return profile;
		}
		#endregion

		#region Event Handling
		private void HandleMousedFovChanged(object sender, IndexChangedEventArgs e) {
			// The cursor is left alone mid-drag, so leaving the view does not reset it.
			if (!Composing)
				gallery.Cursor = e.Index != -1 ? Cursors.Cross : Cursors.Default;
		}

		protected override void OnMouseDown(PointerEventArgs e) {
			StartComposition();
		}

		protected override void OnMouseDrag(PointerEventArgs e, Single xOffset, Single yOffset) {
			// Drags that wander into another view are ignored, which keeps the line inside the
			// view it started in.
			if (!Composing || gallery.MousedView != view)
				return;

			PointF p2 = gallery.MapToFov(mouseLocation);
			// Movements under one unit from the start are ignored, which avoids a zero-length
			// line.
			if (DrawUtil.IsNaPoint(p2) || DrawUtil.GetDist(p1, p2) < 1)
				return;

			overlay.SetLine(p1, p2);
			gallery.Refresh();
		}

		protected override void OnMouseUp(PointerEventArgs e) {
			FinishComposition();
		}
		#endregion
		#endregion

		/// <summary>
		/// Index of the gallery view holding the line; -1 means none.
		/// </summary>
		private Int32 view = -1;
		private PointF p1 = DrawUtil.NaPointF;
	}
}

/*
 * Keeps a selection of polygons drawn over a field gallery and lets the user move, resize or
 * rotate them with the mouse. Each selected EditPolyDrawing is paired with an EditShapeDrawing
 * overlay at the same index, and the methods rely on that pairing. Mouse down hit-tests the
 * overlays to pick grips. Each drag step then builds copies of every selected polygon, applies one
 * transform type to all of them, and commits only if every copy passes the size and bounds checks.
 * Mouse up clears the grips, raises PolygonEdited and resets the rotation bases. While the mouse
 * is up, the cursor follows what lies under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using DravoNia.Controls.Imaging;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.BlobAnalysis;
using ValbeVio.MainGUI.Utility;
using System.Windows.Forms;
using DravoNia.Modeling;


namespace ValbeVio.MainGUI.Views.Imaging
{
	public class GalleryEditDrawing : IGalleryEditDrawing
	{
		/// <summary>
		/// Kept parallel with overlays: entry i here and overlay i describe the same polygon, and
		/// loops index both lists with the same i.
		/// </summary>
		protected List<EditPolyDrawing> currentlySelectedEditPolys = new List<EditPolyDrawing>();

		public EditPolyDrawing CurrentlySelectedPolyDrawing
		{
			get
			{
				// Returns the first selected drawing, or null when the list is null or empty.
				if (this.currentlySelectedEditPolys == null || this.currentlySelectedEditPolys.Count <= 0)
				{
					return null;
				}
				return this.currentlySelectedEditPolys[0];
			}
			// Replaces the whole selection with this single drawing and gives it one overlay.
			set { this.Set(value); }
		}

		public List<EditPolyDrawing> CurrentlySelectedPolyDrawings
		{
			get { return this.currentlySelectedEditPolys; }
			// Goes through SetEditSelection, which adopts the given list instance as the selection
			// and builds one overlay per entry.
			set { this.SetEditSelection(value); }
		}

		public IDrawing CurrentlySelectedIDrawing
		{
			get { return null != this.CurrentlySelectedPolyDrawing ? this.CurrentlySelectedPolyDrawing.drawing : null; }
		}

		public List<EditPolyDrawing> CurrentlySelectedEditPolys
		{
			get { return currentlySelectedEditPolys; }
			set
			{
				// Unlike CurrentlySelectedPolyDrawings, this setter ignores reassigning the same
				// list, and a null value stores null and drops every overlay. The gallery is
				// refreshed after either change.
				if (value != currentlySelectedEditPolys)
				{
					if (value != null)
					{
						this.SetEditSelection(value);
					}
					else
					{
						currentlySelectedEditPolys = value;
						this.overlays.Clear();
					}
					gallery.Refresh();
				}
			}
		}
		protected int currentlySelectedLocale;
		/// <summary>
		/// Remembers the last locale other than -1, so a drag can still find its field view while
		/// the current locale is -1.
		/// </summary>
		private int lastSelectedLocale;

		public int CurrentlySelectedLocale
		{
			get { return currentlySelectedLocale; }
			set
			{
				if (value != currentlySelectedLocale)
				{
					currentlySelectedLocale = value;
					if (currentlySelectedLocale != -1)
					{
						this.lastSelectedLocale = currentlySelectedLocale;
					}
				}
			}
		}
		/// <summary>
		/// When false, mouse moves and drags leave the selection and the cursor unchanged.
		/// </summary>
		private bool isCurrentPolyEditable = true;
		public bool IsCurrentPolyEditable
		{
			get { return this.isCurrentPolyEditable; }
			set { this.isCurrentPolyEditable = value; }
		}

		protected IDrawing editRectangle;
		private List<EditShapeDrawing> overlays = new List<EditShapeDrawing>();
		public EditShapeDrawing EditOverlay
		{
			get
			{
				if (this.overlays == null || this.overlays.Count <= 0)
				{
					return null;
				}
				return this.overlays[0];
			}
		}
		public List<EditShapeDrawing> EditOverlays { get { return this.overlays; } }

		/// <summary>
		/// True when any overlay reports a selected grip, and false when there are no overlays.
		/// </summary>
		public bool GripIsSelected
		{
			get
			{
				if (this.EditOverlays == null || this.EditOverlays.Count == 0)
				{
					return false;
				}
				for (int i = 0; i < this.EditOverlays.Count; i++)
				{
					if (this.EditOverlays[i].GripIsSelected)
					{
						return true;
					}
				}
				return false;
			}
		}

		private bool allowCursorOverride = true;
		private bool allowRotate = true;

		/// <summary>
		/// Set by OnMouseDown and cleared by OnMouseUp; while it is set, OnMouseMove leaves the
		/// cursor alone.
		/// </summary>
		private bool mouseIsDown;
		private FieldGallery gallery;
		private PolygonEditedHandler polygonEdited;
		/// <summary>
		/// When set, PointWithinPolygon runs its hit test on a closed, filled version of the
		/// polygon.
		/// </summary>
		private bool forceMoveCursorInsidePoly;
		/// <summary>
		/// Per-index snapshot of each polygon at the start of a rotation drag. Each drag step
		/// rotates a fresh copy of this snapshot by the absolute angle, so angles never accumulate
		/// across steps. The list is emptied on mouse up.
		/// </summary>
		private List<Polygon> currentRotateBasePolygons = new List<Polygon>();


		public GalleryEditDrawing(FieldGallery inputGallery)
		{
			this.gallery = inputGallery;
		}

		public PolygonEditedHandler PolygonEdited
		{
			get { return polygonEdited; }
			set { this.polygonEdited = value; }
		}
		public FieldGallery Gallery
		{
			get { return this.gallery; }
			set { this.gallery = value; }
		}

		public bool AllowCursorOverride
		{
			get { return allowCursorOverride; }
			set { this.allowCursorOverride = value; }
		}
		public bool AllowRotate
		{
			get { return allowRotate; }
			set { this.allowRotate = value; }
		}

		public bool ForceMoveCursorInsidePoly
		{
			get { return forceMoveCursorInsidePoly; }
			set { this.forceMoveCursorInsidePoly = value; }
		}

		private bool IsPolySelected
		{
			get { return !ArrayUtil.IsNullOrEmpty(this.currentlySelectedEditPolys); }
		}

		#region Public Methods
		public void ClearEditSelection(bool clear = true)
		{

			// With clear false, only existing overlays trigger the clear, but both lists are still
			// emptied together. The selection list is cleared in place, so a list adopted through
			// SetEditSelection is emptied as well.
			bool somethingToClear = (clear && this.currentlySelectedEditPolys != null && this.currentlySelectedEditPolys.Count > 0) ||
							   (this.EditOverlays != null && this.EditOverlays.Count > 0);
			if (somethingToClear)
			{
				this.overlays.Clear();
				this.CurrentlySelectedEditPolys.Clear();
				this.SetGalleryCursor(Cursors.Cross);
			}
		}

		public void SetEditSelection(Polygon inputPolygon, IDrawing inputDrawing)
		{
			this.ClearEditSelection(false);
			this.AddEditSelection(inputPolygon, inputDrawing);
		}

		public void Set(EditPolyDrawing inputEditDrawing)
		{
			this.ensureListsInit();
			this.ClearEditSelection(false);
			this.currentlySelectedEditPolys.Add(inputEditDrawing);
			this.overlays.Add(new EditShapeDrawing(inputEditDrawing.poly));
		}

		public void SetEditSelection(List<EditPolyDrawing> inputEditDrawings)
		{
			this.ensureListsInit();
			// Swapping in a fresh list first means the clear below empties a throwaway list.
			// Without it, passing the current selection list back in would empty the caller's
			// input before it is adopted.
			this.currentlySelectedEditPolys = new List<EditPolyDrawing>();
			this.ClearEditSelection(false);
			this.currentlySelectedEditPolys = inputEditDrawings;
			foreach (EditPolyDrawing poly in this.currentlySelectedEditPolys)
			{
				this.overlays.Add(new EditShapeDrawing(poly.poly));
			}
		}

		public void SetEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings)
		{
			this.ensureListsInit();
			this.ClearEditSelection(false);
			this.AddEditSelection(inputPolygons, inputDrawings);
		}

		public void AddEditSelection(Polygon inputPolygon, IDrawing inputDrawing)
		{
			this.ensureListsInit();
			this.currentlySelectedEditPolys.Add(new EditPolyDrawing(inputPolygon, inputDrawing));
			this.overlays.Add(new EditShapeDrawing(inputPolygon));
			this.gallery.Refresh();
		}

		public void AddEditSelection(List<Polygon> inputPolygons, List<IDrawing> inputDrawings)
		{
			this.ensureListsInit();
			// Pairs polygon i with drawing i, so inputDrawings needs at least as many items as
			// inputPolygons.
			for (int i = 0; i < inputPolygons.Count; i++)
			{
				this.currentlySelectedEditPolys.Add(new EditPolyDrawing(inputPolygons[i], inputDrawings[i]));
				this.overlays.Add(new EditShapeDrawing(inputPolygons[i]));
			}
			this.gallery.Refresh();
		}

		private void ensureListsInit()
		{
			if (this.currentlySelectedEditPolys == null)
			{
				this.currentlySelectedEditPolys = new List<EditPolyDrawing>();
			}
			if (this.overlays == null)
			{
				this.overlays = new List<EditShapeDrawing>();
			}
		}

		/// <summary>
		/// A drag result whose bounds are narrower or shorter than this is rejected. The field is
		/// static and public, so a change affects every instance.
		/// </summary>
		public static float MIN_HEIGHT_WIDTH = 2f;
		private const int MIN_POLY_SIZE = 1;

		private int minNumberOfPoints = MIN_POLY_SIZE;

		public int MinNumberOfPoints
		{
			get { return this.minNumberOfPoints; }
			set { this.minNumberOfPoints = value; }
		}
		#endregion


		#region mouse methods
		#region Public Methods
		public void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
		{
			if (this.gallery == null)
			{
				return;
			}
			// The cursor is not updated in the middle of a drag.
			if (this.mouseIsDown)
			{
				return;
			}
			if (ArrayUtil.IsNullOrEmpty(this.currentlySelectedEditPolys) ||
				!this.isCurrentPolyEditable ||
				ArrayUtil.IsNullOrEmpty(this.overlays))
			{
				return;
			}
			this.RefreshCursorsForAllPolys(e);
		}

		private void RefreshCursorsForAllPolys(PointerEventArgs e)
		{
			// Checks polygons in order and stops at the first one that claims a cursor. A miss on
			// the body and the grips sets Cross before the next polygon is checked.
			for (int i = 0; i < this.currentlySelectedEditPolys.Count; i++)
			{
				if (this.RefreshCursor(e, this.currentlySelectedEditPolys[i].poly, this.overlays[i]))
				{
					return;
				}
			}
		}

		private bool RefreshCursor(PointerEventArgs e, Polygon polyToCheck, EditShapeDrawing editOverlayForPoly)
		{
			if (polyToCheck.IsDisposed)
			{
				return false;
			}

			#region PolyIsEntirelySelected Test
			// The body test runs before the grip test, so a point that hits the polygon's body
			// shows the move cursor.
			if (this.PointWithinPolygon(e, polyToCheck))
			{
				this.SetGalleryCursor(System.Windows.Forms.Cursors.SizeAll);
				return true;
			}
			#endregion

			#region GripIsSelected Test
			// The grip checks below read the overlay's state as it stands after this hit test.
			if (!editOverlayForPoly.HitTest(e, this.gallery))
			{
				this.SetGalleryCursor(System.Windows.Forms.Cursors.Cross);
				return false;
			}

			if (editOverlayForPoly.RoateGripSelected)
			{
				this.SetGalleryCursor(System.Windows.Forms.Cursors.PanSW);
				return true;
			}

			// Opposite grips share a cursor: top and bottom show vertical, each diagonal pair of
			// corners shows the matching diagonal, and left and right show horizontal.
			switch (editOverlayForPoly.SelectedGrip)
			{
				case RectangleGripLoc.Top:
				case RectangleGripLoc.Bottom:
					this.SetGalleryCursor(System.Windows.Forms.Cursors.SizeNS);
					return true;
				case RectangleGripLoc.TopLeft:
				case RectangleGripLoc.BottomRight:
					this.SetGalleryCursor(System.Windows.Forms.Cursors.SizeNWSE);
					return true;
				case RectangleGripLoc.TopRight:
				case RectangleGripLoc.BottomLeft:
					this.SetGalleryCursor(System.Windows.Forms.Cursors.SizeNESW);
					return true;
				case RectangleGripLoc.Left:
				case RectangleGripLoc.Right:
					this.SetGalleryCursor(System.Windows.Forms.Cursors.SizeWE);
					return true;
				// With no grip selected, the method returns false and leaves the cursor as it is.
				default:
					break;
			}
			#endregion

			return false;
		}

		private bool PointWithinPolygon(PointerEventArgs e, Polygon polyToCheck)
		{
			bool pointWithinPolygon = false;
			if (null == polyToCheck || polyToCheck.IsDisposed)
			{
				return false;
			}
			// The original Closed and Fill are saved so they can be restored after the forced
			// test, whether or not it was applied.
			bool closed = polyToCheck.Closed;
			SolidBrush fill = polyToCheck.Fill;

			if (this.forceMoveCursorInsidePoly)
			{
				polyToCheck.Closed = true;
				polyToCheck.Fill = tempBrush;
			}

			// The pointer is mapped into field coordinates. The tolerance is divided by the world
			// scale so the target stays the same size on screen; for example, a target of 8 at
			// scale 2 gives 4 field units.
			pointWithinPolygon = polyToCheck.HitTest(this.gallery.MapToFov(e.Location), e.Z, e.T, e.WorldScale, Settings.MinimumMouseTarget / e.WorldScale);
			
			polyToCheck.Closed = closed;
			polyToCheck.Fill = fill;
			return pointWithinPolygon;
		}

		public void OnMouseDown(PointerEventArgs e)
		{
			if (this.gallery == null)
			{
				return;
			}
			if (ArrayUtil.IsNullOrEmpty(this.currentlySelectedEditPolys))
			{
				return;
			}
			// Every overlay is hit-tested so that each records its grip state, which
			// GetPrimaryTransformObject reads during the drag.
			for (int i = 0; i < this.overlays.Count; i++)
			{
				overlays[i].HitTest(e, this.gallery);
			}
			this.mouseIsDown = true;
		}

		public void OnMouseUp(PointerEventArgs e)
		{
			if (this.gallery == null)
			{
				return;
			}
			// Grip state is reset on every overlay, so GripIsSelected reports false until the next
			// hit test.
			for (int i = 0; i < this.overlays.Count; i++)
			{
				this.overlays[i].SelectedGrip = RectangleGripLoc.None;
				this.overlays[i].RoateGripSelected = false;
			}

			if (this.IsPolySelected && this.PolygonEdited != null)
			{
				// The event carries the selection list instance itself.
				EditPolyDrawingEventArgs args = new EditPolyDrawingEventArgs(this.CurrentlySelectedPolyDrawings);
				this.PolygonEdited(this, args);
			}

			// Emptying the snapshots makes the next rotation start from the polygons' current
			// shapes.
			this.currentRotateBasePolygons.Clear();
			this.mouseIsDown = false;
			this.RefreshCursorsForAllPolys(e);
		}

		private void SetGalleryCursor(Cursor cursor)
		{
			if (this.allowCursorOverride)
			{
				this.gallery.Cursor = cursor;
			}
		}

		public void OnMouseDrag(PointerEventArgs e, float xOffset, float yOffset)
		{
			if (this.gallery == null)
			{
				return;
			}
			if (!this.IsPolySelected || !this.isCurrentPolyEditable)
			{
				return;
			}

			TransformType type = TransformType.None;
			EditPolyDrawing editPoly = null;
			EditShapeDrawing editShape = null;

			// The transform type comes from the first overlay, by index, that has its rotate grip
			// or a resize grip selected. Otherwise the drag is a move.
			if (!this.GetPrimaryTransformObject(out editPoly, out editShape, out type))
			{
				return; // couldn't find a primary transform object;
			}
			bool allPolysValid = true;

			List<Polygon> newPolygons = new List<Polygon>();
			for (int i = 0; i < this.currentlySelectedEditPolys.Count; i++)
			{
				// The transform works on copies, so a rejected step leaves the real polygons
				// untouched.
				newPolygons.Add(new Polygon(this.currentlySelectedEditPolys[i].poly));

				switch (type)
				{
					case TransformType.Move:
						newPolygons[i].MovePolygon(xOffset, yOffset);
						break;
					case TransformType.Rotate:
						if (this.allowRotate)
						{
							// Every polygon gets the same angle, computed from the primary
							// polygon's bounding-box center and the mouse position.
							newPolygons[i] = this.rotatePolygon(e, editPoly.poly, newPolygons[i], i);
						}
						break;
					case TransformType.Resize:
						// The primary overlay's grip drives the resize, and it is applied to each
						// polygon's own bounds.
						this.resizePolygon(editShape, newPolygons[i], xOffset, yOffset);
						break;
					case TransformType.None:
					default:
						break;
				}

				// The field bounds start at the origin and take the size of the active field of
				// the current locale, or of the last remembered locale when the current one is -1.
				RectangleF fovBounds = new RectangleF(new PointF(0, 0), this.gallery.GetActiveSize(this.gallery.GetFieldView(this.CurrentlySelectedLocale != -1 ? this.CurrentlySelectedLocale : lastSelectedLocale).Fov));

				if (type == TransformType.Resize)
				{
					// Only a resize clamps points into the field. A move or rotation that leaves
					// the field is rejected by the Within check below instead.
					PointF[] newPoints = new PointF[newPolygons[i].Points.Length];
					for (int j = 0; j < newPolygons[i].Points.Length; j++)
					{
						newPoints[j] = DrawUtil.Clamp(newPolygons[i].Points[j], fovBounds);
					}
					newPolygons[i].Points = newPoints;

				}

				newPolygons[i].UpdateFromPoints();
				RectangleF updatedBounds = newPolygons[i].GetBoundsWithoutMargin();

				// A step is rejected if a copy lost points, is under MIN_HEIGHT_WIDTH on either
				// side, leaves the field, or has more than 3 points and zero area. One failing
				// copy rejects the step for every polygon, so the group moves together; a group
				// dragged until one member crosses the edge stays where it was.
				if (newPolygons[i].Points.Length < this.currentlySelectedEditPolys[i].poly.Points.Length ||
					updatedBounds.Width < MIN_HEIGHT_WIDTH ||
					updatedBounds.Height < MIN_HEIGHT_WIDTH ||
					!DrawUtil.Within(updatedBounds, fovBounds) ||
					(newPolygons[i].Points.Length > 3 && newPolygons[i].GetArea() == 0))
				{
					allPolysValid = false;
					break;
				}
			}

			if (allPolysValid)
			{
				// Commits the validated points back into the real polygons.
				for (int i = 0; i < this.currentlySelectedEditPolys.Count; i++)
				{
					this.currentlySelectedEditPolys[i].poly.Points = newPolygons[i].Points;
					this.currentlySelectedEditPolys[i].poly.UpdateFromPoints();
				}
			}
			this.gallery.Refresh();
		}
		#endregion

		private Polygon rotatePolygon(PointerEventArgs e, Polygon baseRotatePoly, Polygon polyToRotate, int indexOfOriginal)
		{
			// On the first rotation step for an index, the unrotated copy becomes that index's
			// base. Insert appends here because the indexes arrive in order starting from 0.
			if (this.currentRotateBasePolygons.Count <= indexOfOriginal)
			{
				this.currentRotateBasePolygons.Insert(indexOfOriginal, polyToRotate);
			}
			Polygon newPoly = new Polygon(this.currentRotateBasePolygons[indexOfOriginal]);


			RectangleF boundingRect = baseRotatePoly.GetBounds();

			// The center is taken from the primary polygon's bounding box.
			PointF center = new PointF(boundingRect.Location.X + (boundingRect.Width) / 2, boundingRect.Location.Y + (boundingRect.Height) / 2);
			PointF mousePosition = this.gallery.MapToFovClamp(e.Location, this.currentlySelectedLocale);
			// The angle is converted from radians to degrees and offset by 90. For example, π/2
			// gives 90 − 90 = 0 degrees.
			double angle = (DrawUtil.GetAngle(center, mousePosition) * 180 / Math.PI) - 90;

			newPoly.Rotate((float)angle);

			return newPoly;
		}

		private void resizePolygon(EditShapeDrawing baseResizedShape, Polygon polyToMove, float xOffset, float yOffset)
		{
			// offsetLoc is the anchor, the edge or corner opposite the dragged grip, which stays
			// fixed. It starts at the top-left corner, which is the right anchor for the
			// BottomRight and Right grips.
			RectangleF boundingRect = polyToMove.GetBoundsWithoutMargin();
			PointF offsetLoc = boundingRect.Location;

			bool adjustHorizontal = true;
			bool adjustVertical = true;

			switch (baseResizedShape.SelectedGrip)
			{
				case RectangleGripLoc.Top:
					adjustHorizontal = false;
					offsetLoc.X = boundingRect.Location.X + boundingRect.Width / 2;
					offsetLoc.Y = boundingRect.Location.Y + boundingRect.Height;
					// Grips on the top or left edge negate their offset, so dragging outward grows
					// the shape. For example, a top grip dragged up by 5 gives yOffset −5, flipped
					// to +5, and the height goes from 20 to 25 with the bottom edge as anchor.
					yOffset *= -1;
					break;

				case RectangleGripLoc.Bottom:
					offsetLoc.X = boundingRect.Location.X + boundingRect.Width / 2;
					offsetLoc.Y = boundingRect.Location.Y;
					adjustHorizontal = false;
					break;

				case RectangleGripLoc.TopLeft:
					offsetLoc.X = boundingRect.Location.X + boundingRect.Width;
					offsetLoc.Y = boundingRect.Location.Y + boundingRect.Height;
					xOffset *= -1;
					yOffset *= -1;
					break;

				case RectangleGripLoc.TopRight:
					offsetLoc.Y = boundingRect.Location.Y + boundingRect.Height;
					yOffset *= -1;
					break;

				case RectangleGripLoc.Left:
					offsetLoc.X = boundingRect.Location.X + boundingRect.Width;
					xOffset *= -1;
					adjustVertical = false;
					break;

				case RectangleGripLoc.Right:
					adjustVertical = false;
					break;

				case RectangleGripLoc.BottomLeft:
					offsetLoc.X = boundingRect.Location.X + boundingRect.Width;
					xOffset *= -1;
					break;

				case RectangleGripLoc.BottomRight:
				case RectangleGripLoc.None:
				default:
					break;
			}

			// Both sides must stay above 1 after the change; otherwise this polygon is left
			// unscaled for this step.
			if (boundingRect.Width + xOffset > 1 && boundingRect.Height + yOffset > 1)
			{
				boundingRect.Width += xOffset;
				boundingRect.Height += yOffset;

				polyToMove.ScalePolygon(boundingRect, offsetLoc, adjustHorizontal, adjustVertical);
			}
		}

		private bool GetPrimaryTransformObject(out EditPolyDrawing editPoly, out EditShapeDrawing editShape, out TransformType type)
		{
			// Overlays are scanned in index order, and within each overlay the rotate grip is
			// checked before a resize grip.
			for (int i = 0; i < this.currentlySelectedEditPolys.Count; i++)
			{
				if (this.overlays[i].RoateGripSelected)
				{
					type = TransformType.Rotate;
					editPoly = this.currentlySelectedEditPolys[i];
					editShape = this.overlays[i];
					return true;
				}
				if (this.overlays[i].SelectedGrip != RectangleGripLoc.None)
				{
					type = TransformType.Resize;
					editPoly = this.currentlySelectedEditPolys[i];
					editShape = this.overlays[i];
					return true;
				}
			}
			// nothing selected out of the grips, so it must be a move!
			if (this.overlays != null && this.overlays.Count > 0)
			{
				// A move is tied to the first selected polygon and its overlay.
				type = TransformType.Move;
				editPoly = this.currentlySelectedEditPolys[0];
				editShape = this.overlays[0];
				return true;
			}
			type = TransformType.None;
			editPoly = null;
			editShape = null;
			return false;
		}
		#endregion


		#region Public Methods
		public bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
		{
			if (this.gallery == null)
			{
				return false;
			}
			// Overlays are drawn only when something is selected and the locale being painted is
			// the currently selected one. The return value tells whether anything was drawn.
			if (!IsPolySelected || this.currentlySelectedLocale != locale)
			{
				return false;
			}
			for (int i = 0; i < this.overlays.Count; i++)
			{
				overlays[i].Draw(g, clip, z, t, scale);
			}
			return true;
		}
		#endregion

		/// <summary>
		/// One static brush shared by all instances, assigned to a polygon only while a forced
		/// inside test runs.
		/// </summary>
		private static SolidBrush tempBrush = new SolidBrush(Color.Red);
	}
}

/*
 * Turns mouse and keyboard input on the gallery into several actions: scrolling by grabbing,
 * rubber-band selection of primary objects and trajectories, field-of-view selection by clicking,
 * context menus that hide or unhide trajectories, and a middle-button gesture that expands or
 * collapses the active frame's splitters. Mouse down stores downPt, and that point gates
 * mouse-move handling, rubber-band drawing and CheckVisible until mouse up or a cancelled drag
 * resets it to the NaPoint sentinel. Object selection is pushed to the object explorer's tree
 * view. Field selection is kept in the selected index set and announced through
 * DoFovSelectionChanged, which moves the active index and raises FovSelectionChanged and
 * ActiveFovChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Design;

using DevComponents.DotNetBar;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Utility;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
	[Spec(531)]
	[Spec(534)]
	[Spec(66)]
	public sealed class PointerTool : GalleryToolUIBase
	{
		/// <summary>
		/// Defines a GalleryTool that implements a pointer.
		/// </summary>
		public PointerTool()
		{
		}

		/// <summary>
		/// Disposes both pens and detaches every subscriber from both events, dropping the
		/// references the tool holds to them. The finally block makes base cleanup run even if a
		/// Dispose call throws.
		/// </summary>
		protected override void Cleanup()
		{
			try
			{
				if (rbPen != null) rbPen.Dispose();
				if (selOutlinePen != null) selOutlinePen.Dispose();

				FovSelectionChanged = null;
				ActiveFovChanged = null;
			}
			finally
			{
				base.Cleanup();
			}
		}

		/// <summary>
		/// Collapses the popup before disposing it and then nulls the field, so repeated calls are
		/// harmless and later code can test contextMenu for null. Each place that builds a new menu
		/// calls this first, so at most one menu is held at a time.
		/// </summary>
		private void CleanupContextMenu()
		{
			if (contextMenu == null)
				return;

			contextMenu.Expanded = false;
			contextMenu.Dispose();
			contextMenu = null;
		}

		#region ### GalleryTool Implementation ###

		public override string Name
		{
			get { return "DefaultPointer"; }
		}

		[Spec(66)]//input enabled: disable mouse/scroll/key handler and fov selections when it is OFF
		public override bool Active
		{
			// Active is simply the base InputEnabled flag. Setting the current value returns early
			// without a refresh. Turning input on also resets the cursor, which may still be the
			// hand or grab cursor.
			get { return base.InputEnabled; }
			set
			{
				if (base.InputEnabled == value)
					return;

				base.InputEnabled = value;

				if (value)
					gallery.Cursor = Cursors.Default;

				gallery.Refresh();
			}
		}

		public override bool EnableMiniMapInput
		{
			get { return true; }
		}

		/// <summary>
		/// Resets the click anchor to index 0. It then asks UpdateActive for -1, which is out of
		/// range and so falls back to the current active field, the last click, the first selected
		/// field or the explorer's selected fields.
		/// </summary>
		public override void Init()
		{
			lastClicked = 0;
			UpdateActive(-1);
			downPt = DrawUtil.NaPoint;
			rbSelBefore = null;
		}

		/// <summary>
		/// Empties the field selection set directly, so no FovSelectionChanged event is raised.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			selected.Clear();
		}

		/// <summary>
		/// Returns every piece of rubber-band state to its sentinel and empties the clip
		/// dictionary, so the next drag starts from nothing.
		/// </summary>
		protected override void ClearState()
		{
			base.ClearState();
			downPt = DrawUtil.NaPoint;
			rbSelBefore = null;
			rbRectPrev = DrawUtil.NaRect;
			rbRect = DrawUtil.NaRect;
			rbInvalidate = DrawUtil.NaRect;
			clips.Clear();
		}

		/// <summary>
		/// map[i] holds the old index of the item now at position i. For example, map {2,0,1} with
		/// selected {0} gives {1}, because map[1] is 0. No selection event is raised.
		/// </summary>
		public override void UpdateForReorder(int[] map)
		{
			ClearState();

			HashSet<int> reordered = new HashSet<int>();
			for (int i = 0; i < map.Length; i++)
			{
				if (selected.Contains(map[i]))
					reordered.Add(i);
			}
			selected = reordered;
		}

		#endregion
		
		/// <summary>
		/// Minimum middle-button drag, in screen pixels along one axis, before OnMouseUp treats it
		/// as a splitter gesture.
		/// </summary>
		private const int GESTURE_DISTANCE = 40;

		/// <summary>
		/// Screen position of the last middle-button press, compared with the cursor position on
		/// release.
		/// </summary>
		private Point middleDownPt = DrawUtil.NaPoint;

		#region ### MouseHandling ###

		/// <summary>
		/// Client point where a grab or rubber-band drag began; NaPoint means no drag is in
		/// progress. While grabbing, it moves along with the cursor.
		/// </summary>
		private Point downPt = DrawUtil.NaPoint;
		/// <summary>
		/// When true, CanRubberband accepts the left or the right button alone rather than only the
		/// left.
		/// </summary>
		private bool grabberEnabled = true;

		/// <summary>
		/// The control argument is not used: the base class is given the gallery itself. Enter,
		/// leave and click events from the objects and tracks controllers all go to the same
		/// handlers.
		/// </summary>
		protected override void BeginListeningInputs(Control control)
		{
			if (gallery == null)
				return;

			base.BeginListeningInputs(gallery);

			FieldObjectsController oc = gallery.ObjectsController;
			FieldTracksController tc = gallery.TracksController;
			oc.DrawingEnter += HandleObjectEnter;
			oc.DrawingLeave += HandleObjectLeave;
			tc.DrawingEnter += HandleObjectEnter;
			tc.DrawingLeave += HandleObjectLeave;
			oc.InnerDrawingClick += HandleObjectClick;
			tc.InnerDrawingClick += HandleObjectClick;
		}

		/// <summary>
		/// Removes exactly the handlers that BeginListeningInputs adds. Keeping the two lists
		/// matched stops handlers from piling up when listening is started again.
		/// </summary>
		protected override void StopListeningInputs(Control control)
		{
			if (gallery == null)
				return;

			base.StopListeningInputs(gallery);

			FieldObjectsController oc = gallery.ObjectsController;
			FieldTracksController tc = gallery.TracksController;
			oc.DrawingEnter -= HandleObjectEnter;
			oc.DrawingLeave -= HandleObjectLeave;
			tc.DrawingEnter -= HandleObjectEnter;
			tc.DrawingLeave -= HandleObjectLeave;
			oc.InnerDrawingClick -= HandleObjectClick;
			tc.InnerDrawingClick -= HandleObjectClick;
		}

		private void HandleObjectEnter(object sender, PointerEventArgs e)
		{
			// The hand cursor is shown only when no drag is running, so hovering an overlay
			// mid-drag does not replace the grab cursor.
			if (DrawUtil.IsNaPoint(downPt))
				gallery.Cursor = Cursors.Hand;
		}

		private void HandleObjectLeave(object sender, PointerEventArgs e)
		{
			if (DrawUtil.IsNaPoint(downPt))
				gallery.Cursor = Cursors.Default;
		}

		protected override void OnMouseDown(PointerEventArgs e)
		{
			// Stored in screen coordinates because OnMouseUp measures the gesture against
			// Cursor.Position.
			if (e.Button == MouseButtons.Middle)
				middleDownPt = Cursor.Position;

			if (grabberEnabled || rbSelEnabled)
			{
				// A second button pressed during a drag keeps the original anchor.
				if (DrawUtil.IsNaPoint(downPt))
				{
					Point clientPt = gallery.PointToClient(Cursor.Position);
					// A drag starts only inside the client area of a non-empty gallery; otherwise
					// downPt stays NaPoint and mouse moves are ignored.
					if (gallery.ClientRectangle.Contains(clientPt) && gallery.ItemCount > 0)
					{
						downPt = clientPt;
						rbSelBefore = null;						
						// rbRect is set to NaRect so that OnMouseUp can tell whether a band was
						// actually drawn.
						rbRect = DrawUtil.NaRect;

						// The grab cursor appears only when scrollbars are shown and the pressed
						// button matches the LeftMouseDrag setting.
						if (gallery.ScrollVisible)
						{
							if ((e.Button == MouseButtons.Left && Settings.LeftMouseDrag) ||     // or left button drag and grabbing is set to Left mouse button.
								(e.Button == MouseButtons.Right && !Settings.LeftMouseDrag))      // or right button drag and grabbing is set to Right mouse button.
								gallery.Cursor = GrabOffCursor;
						}
					}
				}
			}

			//Handle one-time mouse click events for FieldOverlays
			bool handled = false;
			// MousedView is -1 when the cursor is over no field. A field view that implements
			// IMouseListener may set handled, and then the selection logic below is skipped.
			int inView = gallery.MousedView;
			if (inView > -1)
			{
				AFieldView fieldView = gallery.GetFieldView(inView);
				if (fieldView is  IMouseListener)
					((IMouseListener)fieldView).OnMouseDown(e, ref handled);
			}

			//Start selection
			if (e.Button == MouseButtons.Left && !handled)
			{
				//Select object or trajectory
				IView overlay = CurrentOverlay;
				// In stitching mode a left click changes no selection. It only records the
				// examined sample when the clicked overlay is an already selected Feature.
				if (gallery.ViewModel.ViewMode == ViewMode.Stitching)
				{
					if (overlay != null)
					{
						Feature f = overlay.Model as Feature;
						if (f != null && overlay.Selected)
							MainForm.Instance.SVCellObjectExplorer.OthersTreeView.GVExmainedSample = f.SampleID;
					}
				}
				else
				{
					// A click on empty space clears the tree selection and restores trajectory
					// colours only when Ctrl is held. Either way the method returns before the
					// refresh at the end.
					if (overlay == null)
					{
						//Deselect all selections if no object was clicked
						if (MainForm.Instance != null && (Control.ModifierKeys & Keys.Control) != 0)
						{
							MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject = null;

							//Update trajectories back to normal color when release (deselect the series)
							if( gallery.TracksController.CurrentView != null )
								gallery.TracksController.CurrentView.Update( true );
						}
						return;
					}

					//Process input based on a loooooot of cases
					if ((Control.ModifierKeys & Keys.Control) != 0)         // spec 531
					{
						overlay.Selected = !overlay.Selected;
					}
					else if ((Control.ModifierKeys & Keys.Shift) != 0)
					{
						overlay.Selected = true;
					}
					else if (MainForm.Instance != null &&
						(Control.ModifierKeys & Keys.Alt) != 0 &&
						overlay is TrackView &&
						overlay.Model is Feature &&
						((TrackView)overlay).ShowLineage)                 // Spec 534
					{
						// populate selection
						var same = ((Feature)overlay.Model).Root.Descendants;

						MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = same.ToArray();
					}
					else
					{
						// The first pressed key is only logged; it does not change the outcome.
						int keyPressKeyCode = KeyInfo.FirstPressedKey();
						UIEventMonitor.Msg.Debug(string.Format("OnMouseDown key {0} pressed", (Keys)keyPressKeyCode));

						//No modifier keys are allowed for the following actions
						if (MainForm.Instance != null && !overlay.Selected)
						{
							MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject = overlay.Model;
							selectedViews.Clear();
							selectedViews.Add(overlay);

							//Update trajectory colors if selected object is in a series
							if( gallery.TracksController.CurrentView != null )
								gallery.TracksController.CurrentView.Update( true );
						}
					}
				}
				gallery.Refresh();
			}
			else if (e.Button == MouseButtons.Right && gallery.TracksController.SampleIDsToHide.Count > 0)
			{
				// A right click away from a handled view opens a menu that holds only the unhide
				// item. The flag keeps the next OnMouseClick from closing that menu.
				inTrackContextMenu = true;
				CleanupContextMenu();
				contextMenu = new ButtonItem();
				AddShowTracksItem();
				contextMenu.PopupMenu(Control.MousePosition);
			}
		}

		protected override void OnMouseUp(PointerEventArgs e)
		{
			// Each axis is judged on its own, so a diagonal drag can change both splitters. For
			// example, a drag of (+50,-60) collapses the horizontal splitter and expands the
			// vertical one. Moves of 40 pixels or less on an axis change nothing.
			if (e.Button == MouseButtons.Middle && !middleDownPt.IsNaPoint())
			{
				if (MainForm.Instance.ActiveRecognitionFrame != null)
				{
					Point d = Cursor.Position.Subtract(middleDownPt);
					if (d.X > GESTURE_DISTANCE)
					{
						MainForm.Instance.ActiveRecognitionFrame.HorizontalSplitterExpanded = false;
					}
					else if (d.X < -GESTURE_DISTANCE)
					{
						MainForm.Instance.ActiveRecognitionFrame.HorizontalSplitterExpanded = true;
					}

					if (d.Y > GESTURE_DISTANCE)
					{
						MainForm.Instance.ActiveRecognitionFrame.VerticalSplitterExpanded = false;
					}
					else if (d.Y < -GESTURE_DISTANCE)
					{
						MainForm.Instance.ActiveRecognitionFrame.VerticalSplitterExpanded = true;
					}
				}
			}

			// Any button release ends the drag. With no band drawn and no overlay under the
			// cursor, only the cursor is reset.
			downPt = DrawUtil.NaPoint;
			if (rbRect.IsNaRect() && CurrentOverlay == null)
			{
				gallery.Cursor = Cursors.Default;
				return;
			}

			// rubberband selection done
			rbSelBefore = null;

			gallery.Invalidate(Rectangle.Inflate(rbRect, 2, 2));
			gallery.Update();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Delete removes the selected objects. Z and Escape zoom to the selection or to the
			// previous level unless Ctrl is held. Ctrl+A selects all primary objects in the active
			// field.
			switch (e.KeyCode)
			{
				case Keys.Delete:
					DeleteSelectedObjects();
					break;

				case Keys.Z:
					if (!e.Control)
						gallery.ZoomToSelectedObjects();
					break;

                case Keys.Escape:
                    if (!e.Control)
                        gallery.ZoomToPreviousLevel();
                    break;

				case Keys.A:
					if (e.Control)
						SelectAllObjects();
					break;
			}

			// During a rubber-band drag, pressing Ctrl or Alt reruns the selection over the
			// unchanged rectangle, so the new mode applies at once. rbInvalidate is cleared
			// because the band itself has not moved.
			if (downPt.IsNaPoint() || !CanRubberband)
				return;

			if ((e.KeyData & Keys.Control) != 0 ||
				(e.KeyData & Keys.Alt) != 0 ||
				(e.KeyData & Keys.Menu) != 0)                       // Spec 534

			{
				rbInvalidate = DrawUtil.NaRect;
				DoRubberbandSelection();
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Releasing Escape closes any open context menu.
			if ((e.KeyData & Keys.Escape) != 0)
				CleanupContextMenu();

			if (downPt.IsNaPoint() || !CanRubberband)
				return;

			// Releasing Shift, Ctrl or Alt mid-drag likewise reruns the selection with the new
			// modifier state.
			if ((e.KeyData & Keys.Shift) != 0 ||
				(e.KeyData & Keys.Control) != 0 ||
				(e.KeyData & Keys.Alt) != 0 ||
				(e.KeyData & Keys.Menu) != 0)                       // Spec 534
			{
				rbInvalidate = DrawUtil.NaRect;
				DoRubberbandSelection();
			}
		}

		protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset)
		{
			// Mouse moves are ignored unless OnMouseDown started a drag.
			if (downPt.IsNaPoint())
				return;

			bool handled = false;
			int inView = gallery.MousedView;
			if (inView > -1)
			{
				AFieldView fieldView = gallery.GetFieldView(inView);
				if (fieldView is IMouseListener)
					((IMouseListener)fieldView).OnMouseMove(e, xwOffset, ywOffset, ref handled);
			}

			// Detect if we want to drag the selected Objects
			if( e.Button == MouseButtons.Left &&
				(Control.ModifierKeys & Keys.Control) != 0 &&
				inView >= 0 )
			{
				// A Ctrl+left drag starts only once the pointer leaves the system drag box centred
				// on mouseDownLocation. For example, a 4x4 box around (100,100) spans 98 to 102.
				Size dragSize = SystemInformation.DragSize;
				Rectangle b = new Rectangle( new Point( mouseDownLocation.X - dragSize.Width / 2, mouseDownLocation.Y - dragSize.Height / 2 ), dragSize );

				if( !b.Contains(e.X, e.Y) )
				{
					try
					{
						// The selected fields are offered for copy under the "SVCell Objects"
						// format. Exceptions from the drag are only logged.
						Field[] selected = MainForm.GetSelectedFields();
						gallery.DoDragDrop( new DataObject( "SVCell Objects", selected ),
							DragDropEffects.Copy );

                    }
					catch (Exception ex)
					{                     
                        UIEventMonitor.Msg.Debug(ex);
                    }
				}
				// This is set even inside the drag box, so grabbing and rubber-banding stay off
				// while Ctrl+left is held over a field.
				handled = true;
			}

			if (!handled)
			{
				if ((e.Button == MouseButtons.Left && Settings.LeftMouseDrag) || // Grabbing is set to Left mouse button and it is left button down.
					(e.Button == MouseButtons.Right && !Settings.LeftMouseDrag))   // Grabbing is set to Right mouse button and it is right button down.
				{
					// grabbing
					Point pt = gallery.PointToClient(Cursor.Position);
					// Each move scrolls by the change since the last move, then re-anchors. For
					// example, anchor (100,100) with cursor (90,95) scrolls by (10,5).
					gallery.ScrollBy(downPt.X - pt.X, downPt.Y - pt.Y);
					downPt = pt;
				}
				else if (CanRubberband && gallery.ViewModel.ViewMode != ViewMode.Stitching)
				{
					Point cursorPt = gallery.PointToClient(Cursor.Position);
					// The previous band is kept so the invalidated area can be built from the old
					// and the new rectangles.
					rbRectPrev = rbRect;
					rbRect = DrawUtil.Frame(downPt, cursorPt, 1);
					rbInvalidate = DrawUtil.Frame(rbRect, rbRectPrev, 2);

					// update rubberband selection
					DoRubberbandSelection();
				}
				else if (e.Button != MouseButtons.Left)
				{
					// cancel rubber band
					downPt = DrawUtil.NaPoint;
					rbSelBefore = null;
				}            
			}
		}

		protected override void OnMouseLeave(PointerEventArgs e)
		{
			// The menu is closed only when the leave location lies outside the gallery bounds.
			if (!gallery.Bounds.Contains(e.Location))
				CleanupContextMenu();
		}

		#endregion

		#region ### Rubberband Selection ###

		/// <summary>
		/// rbSelEnabled gates both the start of a drag and CanRubberband.
		/// </summary>
		private bool rbSelEnabled = true;
		private Rectangle rbRectPrev = DrawUtil.NaRect;
		/// <summary>
		/// Current band in client coordinates, or NaRect when none has been drawn.
		/// </summary>
		private Rectangle rbRect = DrawUtil.NaRect;		
		private Rectangle rbInvalidate = DrawUtil.NaRect;
		/// <summary>
		/// Filled by gallery.GetClips with field index mapped to the part of the band inside that
		/// field; the dictionary is reused on each pass.
		/// </summary>
		private readonly Dictionary<int, RectangleF> clips = new Dictionary<int, RectangleF>();
		private readonly Pen rbPen = new Pen(Color.Gray, 1.0f) 
		{
			DashStyle = DashStyle.Dash
		};
		/// <summary>
		/// Outline for selected fields; its width also sets the scroll padding in
		/// OnActiveFovChanged.
		/// </summary>
		private Pen selOutlinePen = new Pen(Color.Red, 2.0f);
		private List<IView> selectedViews = new List<IView>();

		/// <summary>
		/// Each feature's selection state at the moment the current band first covered it; null
		/// between bands.
		/// </summary>
		private Dictionary<IModel, bool> rbSelBefore;

		private ButtonItem contextMenu;
		/// <summary>
		/// When true, the next OnMouseClick does not close the open menu; it is reset on every
		/// click.
		/// </summary>
		private bool inTrackContextMenu;
		/// <summary>
		/// Tells whether the next active-field change scrolls to that field. OnMouseClick clears it
		/// so click-driven changes do not scroll, and OnActiveFovChanged sets it again.
		/// </summary>
		public bool ScrollToSelected = false;

		/// <summary>
		/// Gets the current overlay (Object Or Trajectory).
		/// </summary>
		private IView CurrentOverlay
		{
			// Objects take precedence: the tracks controller is asked only when no object overlay
			// is current.
			get
			{
				IView overlay = gallery.ObjectsController.CurrentOverlay;
				if (overlay == null)
					overlay = gallery.TracksController.CurrentOverlay;
				return overlay;
			}
		}

		private bool CanRubberband
		{
			// Reads the live button state, so this turns false once buttons are released, which
			// hides the band in DrawRubberband and CheckVisible. Exact equality means pressing
			// both buttons together never counts.
			get
			{
				if (!rbSelEnabled)
					return false;

				if (grabberEnabled)        // grabbing enabled
				{
					// right btn - rb
					// left btn - grabbing
					return Control.MouseButtons == MouseButtons.Right || Control.MouseButtons == MouseButtons.Left;
				}

				// only left btn - rb
				return Control.MouseButtons == MouseButtons.Left;
			}
		}

		/// <summary>
		/// Gallery item indices of the selected fields; -1 is stripped before any new set is
		/// stored.
		/// </summary>
		private HashSet<int> selected = new HashSet<int>();
		private bool allowDeselectAll;
		private bool  drawSelectionEffect = true;
		private bool selectionEffectWhenOne;
		/// <summary>
		/// Anchor of the last field click, used for Shift ranges and as a fallback in UpdateActive.
		/// </summary>
		private int lastClicked;

		/// <summary>
		/// Works only on the active field. Objects are used if that field's object view is visible,
		/// otherwise its tracks. Only features tagged PrimaryObject are included, and they are
		/// added to the tree selection rather than replacing it. If the active index is beyond both
		/// lists, an empty list is passed.
		/// </summary>
		private void SelectAllObjects()
		{
			FieldObjectsController oc = gallery.ObjectsController;
			FieldTracksController tc = gallery.TracksController;

			List<Feature> ol_selectedObjs = new List<Feature>();

			// Add objects
			if (oc.List.Count > gallery.ActiveFovIndex && oc.List[gallery.ActiveFovIndex].Visible)
			{
				FieldObjectsView fieldObjVIew = oc.List[gallery.ActiveFovIndex];
				foreach (FeatureOverlay2 ol_Fovlay in fieldObjVIew.List)
				{
					Feature feature_obj = ol_Fovlay.Feature;
					if (feature_obj.Tags.Contains("PrimaryObject"))	//Select only primary objects
						ol_selectedObjs.Add(feature_obj);
				}
			}
			// Add primary tracks.
			else if (tc.List.Count > gallery.ActiveFovIndex && tc.List[gallery.ActiveFovIndex].Visible)
			{
				List<TrackView> trackView = new List<TrackView>();

				FieldTracksView fieldTrackVIew = tc.List[gallery.ActiveFovIndex];
				foreach (TrackView t_track in fieldTrackVIew.List)
				{
					Feature feature_track = t_track.Feature;
					if (feature_track.Tags.Contains("PrimaryObject"))	//Select only primary objects
						ol_selectedObjs.Add(feature_track);
				}
			}

			//Selected Objects and TrackPoints located inside current ActiveFOV
			MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SetSelected(ol_selectedObjs, true);
		}		

		private void DoRubberbandSelection()
		{
			// Repaints the band area first. Then, when the band touches no field, it only flushes
			// that repaint and leaves the selection unchanged.
			if (!rbInvalidate.IsNaRect())
				gallery.Invalidate(rbInvalidate);

			gallery.GetClips(rbRect, clips);

			if (clips.Count == 0)
			{
				if (!rbInvalidate.IsNaRect())
					gallery.Update();
				return;
			}

			if (rbSelBefore == null)
				rbSelBefore = new Dictionary<IModel, bool>();

			// Ctrl without Shift means toggle mode. Shift means add mode, and no modifier means
			// replace mode.
			bool retain = (Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) != 0;

			FieldObjectsController oc = gallery.ObjectsController;
			FieldTracksController tc = gallery.TracksController;

			List<Feature> sel = new List<Feature>();
			List<Feature> des = new List<Feature>();
			List<TrackView> tracks = null;

			// Select Objects
			if (oc.List.Count > 0)
			{
				// Trajectories are scanned only when the object list is non-empty.
				if (oc.List.Any(currObjectList => currObjectList.Visible))
				{
					foreach (KeyValuePair<int, RectangleF> kvp in clips)
					{
						FieldObjectsView fieldObjVIew = oc.List[kvp.Key];
						this.selectedViews.Clear();

						foreach (FeatureOverlay2 fov in fieldObjVIew.List)
						{
							Feature feature = fov.Feature;						
							if (feature.Tags.Contains("PrimaryObject"))
							{   
								bool select = fov.Selected;
								bool fovExists = rbSelBefore.ContainsKey(feature);
								// In add or replace mode prev is the current state. In toggle mode
								// it is true only for a recorded feature whose state has changed
								// since recording. prev selects the looser tolerance in
								// Intersects.
								bool prev = retain ? fovExists && (select != rbSelBefore[feature])
											: select;

								if (select == true)
									this.selectedViews.Add(fov);                             

								if (Intersects(fov, kvp.Value, prev))
								{
									// A feature's original state is recorded once, on first
									// coverage. A recorded feature that the band no longer covers
									// goes to des.
									if (!fovExists )
										rbSelBefore[feature] = select;
                                    sel.Add(feature);     
								}
								else if (fovExists)                                
									des.Add(feature);
							}
						}					
					}
				}

				// Select Trajectories
				if (tc.List.Any(ftv => ftv.Visible))
				{
					tracks = new List<TrackView>();

					foreach (KeyValuePair<int, RectangleF> kvp in clips)
					{
						FieldTracksView fieldTrackVIew = tc.List[kvp.Key];
						selectedViews.Clear();

						foreach (TrackView t in fieldTrackVIew.List)
						{
							Feature feature = t.Feature;					
							if (feature.Tags.Contains("PrimaryObject"))
							{                                
								bool select = t.Selected;
								bool fovExists = rbSelBefore.ContainsKey(feature);
								bool prev = retain ? fovExists && (select != rbSelBefore[feature])
											: select;

								if (select == true)
									this.selectedViews.Add(t);
                                    
								if (Intersects(t, kvp.Value, prev))
								{
									if (!fovExists )
										rbSelBefore[feature] = select;
									sel.Add(feature);
									tracks.Add(t);
								}
								else if (fovExists)                                
									des.Add(feature);
							}
						}					
					}
				}
			}

			MainForm mainform = (MainForm.Instance);

			//If we hold down shift key, it will selected
			if (mainform != null && (Control.ModifierKeys & Keys.Shift) != 0)
				MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SetSelected(sel, true);
			else
			{
				if (mainform != null)
				{
					//If we hold down ctrl key, it will toggle selected and deselect item(s) that intersect with dr
					if (retain)
					{
						ObjectTreeView objectTreeView = mainform.SVCellObjectExplorer.OthersTreeView;

						//Remove an item that have been changed the selected state while intersecting with the selection rectangle.
						int count = 0;
						// In toggle mode, features already toggled on an earlier pass are dropped.
						// Recorded features that have left the band are toggled back. Example: A
						// starts unselected, so false is recorded; the first pass toggles it on,
						// later passes skip it, and shrinking the band off A toggles it off again.
						while (count < sel.Count)
						{
							if(objectTreeView.isSelected(sel[count]) != rbSelBefore[sel[count]])
								sel.RemoveAt(count);
							else
								count++;
						}

						//Add an item that have been changed the selected state to the list.
						count = 0;
						while (count < des.Count)
						{
							if (objectTreeView.isSelected(des[count]) != rbSelBefore[des[count]])
								sel.Add(des[count]);
							count++;
						}
						
						objectTreeView.ToggleSelected(sel);

						//Remove an item that is already deselected.
						count = 0;
						while (count < sel.Count)
						{
							if(objectTreeView.isSelected(sel[count]) == false)
								sel.RemoveAt(count);
							else
								count++;
						}
					}
					else if (mainform != null)
						mainform.SVCellObjectExplorer.OthersTreeView.ReplaceSelection(sel);

				}
			}
		}
		#endregion

		/// <summary>
		/// Applies the active label to the features. The label "None" clears their labels; any
		/// other label is assigned and its colour is given to the passed trajectories. The label
		/// manager for all features comes from sel[0].Field. Track views are then updated if tracks
		/// were given, otherwise object views.
		/// </summary>
		private void Label(List<Feature> sel, List<TrackView> tracks)
		{
			if (sel.Count < 1)
				return;

			ObjectLabelManager manager = DataManager.Instance.GetDecisionLabelManager(sel[0].Field);
			if (manager == null || !manager.AllowAdd)
				return;

			ObjectLabel label = gallery.ObjectsController.ActiveLabel;
			if (label == null)
				return;
            
            Color trajColor;
			if (label.Name == "None")
			{
				foreach (Feature f in sel)
					manager.Clear(f);
                trajColor = Color.Empty;
			}
			else
			{
				foreach (Feature f in sel)
					manager.Assign(f, label);
                trajColor = label.Color;
			}

			if (tracks != null)
			{
				foreach (TrackView t in tracks)
					t.SetTrajectoryColor(trajColor);

				FieldTracksController tc = gallery.TracksController;
				if (tc.List.Count > 0)
				{
					for (int i = 0; i < tc.List.Count; i++)
						if (tc.List[i] != null)
							tc.List[i].Update(true);
				}			
			}
			else
			{
				FieldObjectsController oc = gallery.ObjectsController;

				// Update fields color.
				if (oc.List.Count > 0)
				{
					for (int i = 0; i < oc.List.Count; i++)
						if (oc.List[i] != null)
							oc.List[i].Update(true);
				}
			}
		}

		/// <summary>
		/// Redraws every non-null field track view; called after the set of hidden sample IDs
		/// changes.
		/// </summary>
		private void UpdateTracks()
		{
			FieldTracksController tc = gallery.TracksController;
			if (tc.List.Count > 0)
			{
				for (int i = 0; i < tc.List.Count; i++)
					if (tc.List[i] != null)
						tc.List[i].Update(true);
			}	
		}

		/// <summary>
		/// The containment rule requires bounds to exceed the intersection by less than eq in both
		/// width and height. eq is 1, or 5 when prev is set, divided by a scale above 1. At scale
		/// 2, eq is 0.5, so width 10 against an intersection of 9.7 passes, but 9.4 fails.
		/// Trajectories invert the Alt choice, so without Alt they use the outline rule.
		/// </summary>
		private bool Intersects(IDrawing overlay, RectangleF clip, bool prev)
		{
			bool result = false;

			RectangleF bounds = overlay.GetBounds(gallery.Z, gallery.T, gallery.ScaleFactor);
			RectangleF intersection = RectangleF.Intersect(bounds, clip);

			// for trajs, invert rule
			bool intersectRule = (Control.ModifierKeys & Keys.Alt) == 0;
			if (overlay is TrackView)
				intersectRule = !intersectRule;

			if (intersectRule)
			{
				const float EPS = 1f;
				const float EPS_PREVIOUS = 5f;

				// intersect based on how little one exceeds other
				float eq = prev ? EPS_PREVIOUS : EPS;
				if (gallery.ScaleFactor > 1)
					eq /= gallery.ScaleFactor;
				result = bounds.Width - intersection.Width < eq &&
						bounds.Height - intersection.Height < eq;
			}
			else   // intersect based on outline
				result = !intersection.IsEmpty && overlay.GetRegion(gallery.Z, gallery.T, gallery.ScaleFactor).IsVisible(intersection);

			return result;
		}

        

		#region ### MouseClick ###

		/// <summary>
		/// Dispatch mouse click events to FeatureOverlay and/or TrackViews
		/// </summary>
		private void HandleObjectClick(object sender, PointerEventArgs e)
		{
			// Any sender that is not a FeatureOverlay2 takes the track path, which ignores
			// non-TrackView senders.
			if (sender is FeatureOverlay2)
				HandleSingleObjectClick(sender, e);
			else
				HandleTrackPointClick( sender, e );
		}

		private void HandleSingleObjectClick(object sender, PointerEventArgs e)
		{
			FeatureOverlay2 ol = sender as FeatureOverlay2;
			if (ol == null)
				return;

            // Only a right click acts. The menu offers unhide when samples are hidden, plus
            // delete. inTrackContextMenu is not set, so a later click away from objects closes it.
            if (e.Button == MouseButtons.Right)
            {
                CleanupContextMenu();

                contextMenu = new ButtonItem();
                AddShowTracksItem();

                ButtonItem del = new ButtonItem("DeleteSelectedObjects#Enable:a#Handle:e{CoreModule}", "Delete selected objects");
                del.Image = Properties.Resources.deleteSelection;
                del.Click += (s2, e2) => DeleteSelectedObjects();
                contextMenu.SubItems.Add(del);

                contextMenu.PopupMenu(Control.MousePosition);
            }
		}

		private void HandleTrackPointClick( object sender, PointerEventArgs e )
		{
			// The flag is cleared first. The menu appears only for a TrackView and only while an
			// active label exists.
			TrackView traj = sender as TrackView;
			inTrackContextMenu = false;
			if (traj == null)
                return;           

			ObjectLabel label = gallery.ObjectsController.ActiveLabel;
			if (label == null)
				return;

			if (e.Button == MouseButtons.Right)
			{
				inTrackContextMenu = true;

				CleanupContextMenu();
				contextMenu = new ButtonItem();
				AddShowTracksItem();

                ButtonItem hideTrajectory = new ButtonItem("HideTrajectory#Enable:a", "Hide Trajectory");
                hideTrajectory.Icon = Properties.Resources.HideTrackIcon;
                hideTrajectory.Click += (s2, e2) =>
                    {
                        // Hides the sample of every selected Feature in the explorer plus the
                        // clicked trajectory's own sample, then redraws the tracks.
                        if (traj != null && traj.Feature != null)
                        {
                            // add selected sampleIds to list of tracks to hide
                            foreach (IModel model in MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects)
                            {
                                if (model is Feature)
                                {
                                    gallery.TracksController.SampleIDsToHide.Add((model as Feature).SampleID);
                                }
                            }

                            gallery.TracksController.SampleIDsToHide.Add(traj.Feature.SampleID);
                            UpdateTracks();
                        }
                        inTrackContextMenu = false;
                    };

                contextMenu.SubItems.Add(hideTrajectory);

				contextMenu.PopupMenu(Control.MousePosition);
			}
		}

		protected override void OnMouseClick(PointerEventArgs e)
		{
			// An expanded menu that is not flagged as a track menu is closed when the click lands
			// on no object.
			if (contextMenu != null && contextMenu.Expanded && !inTrackContextMenu)
            {
                if(gallery.ObjectsController.CurrentOverlay == null)
				    CleanupContextMenu();
            }
			inTrackContextMenu = false;

			int inView = gallery.MousedView;
			if (inView == -1)
				return;

			ScrollToSelected = false;
			int prevClicked = lastClicked;
			lastClicked = inView;

			HashSet<int> oldSel = new HashSet<int>(selected);
			// If the result is empty and AllowDeselectAll is false, the old set is restored and no
			// event is raised. A Ctrl click on the same index as before is not skipped, because
			// the anchor equals lastClicked.
			if (KeyInfo.IsKeyDown(Keys.ControlKey))
			{                           
				// Ctrl+Shift toggles every index between the previous and the current click,
				// including the current click but not the previous one. Ctrl alone sets
				// prevClicked to inView so the loop toggles only inView.
				int anchor = prevClicked;
				if (KeyInfo.IsKeyDown(Keys.ShiftKey))
					MathUtil.Sort(ref prevClicked, ref inView);
				else
					prevClicked = inView;

				for (int i = prevClicked; i <= inView; i++)
				{
					if (i == anchor && i != lastClicked)
						continue;
					if (selected.Contains(i))
						selected.Remove(i);
					else
						selected.Add(i);
				}

				if (AllowDeselectAll == false && selected.Count == 0)
				{
					selected = oldSel;
					return;
				}
			}
			else if (KeyInfo.IsKeyDown(Keys.ShiftKey))
			{
				// Shift alone never removes anything. If the previous click is selected, the whole
				// range is added, so clicks on 2 then 5 add 2 to 5. Otherwise only the current
				// index is added.
				if (!selected.Contains(prevClicked))
				{
					selected.Add(inView);
				}
				else
				{
					MathUtil.Sort(ref prevClicked, ref inView);
					for (int i = prevClicked; i <= inView; i++)
						selected.Add(i);
				}
			}
			else
			{
				selected.Clear();
				selected.Add(inView);
			}

			// The old and new sets are compared, and the event fires only for a real change. For
			// example, old {1,2} and new {2,3} give sel {3} and des {1}.
			HashSet<int> newSel = new HashSet<int>(selected);
			newSel.Remove(-1);	//Delete invalid FOV index

			//Only proceed when different selection has been made.
			HashSet<int> sel = new HashSet<int>(newSel);		//Selected FOV
			HashSet<int> des = new HashSet<int>(oldSel);		//Deselected FOV

			sel.ExceptWith(oldSel);
			des.ExceptWith(newSel);
			
			if (sel.Count > 0 || des.Count > 0)
			{				
				selected = newSel;
				DoFovSelectionChanged(sel, des);
			}
		}
        
		/// <summary>
		/// Acts only when the gallery's form is a RecognitionFrame: it deletes for the active field
		/// and then reconfigures.
		/// </summary>
		public void DeleteSelectedObjects()
		{
			RecognitionFrame mainForm = (gallery.FindForm() as RecognitionFrame);
			if (mainForm != null)
			{
				mainForm.DataControl.DeleteSelected(gallery.ActiveFov);
				mainForm.DataControl.Reconfigure();
			}   
		}

		/// <summary>
		/// Must be called after contextMenu is created. It adds nothing when no samples are hidden;
		/// clicking the item unhides every sample.
		/// </summary>
		private void AddShowTracksItem()
		{
			if (gallery.TracksController.SampleIDsToHide.Count == 0)
				return;

            ButtonItem btn = new ButtonItem("UnhideTrajectories#Enable:a", "Unhide Trajectories");
            btn.Icon = Properties.Resources.ObjectTracking;
            btn.Click += (sender, e) =>
                {
                    gallery.TracksController.SampleIDsToHide.Clear();
                    UpdateTracks();
                };
            contextMenu.SubItems.Add(btn);
		}
		#endregion

		#region ### Selection ###

		/// <summary>
		/// Occurs when the FovSelection property is about to be manually changed.
		/// </summary>
		public event EventHandler<IndexSelectionEventArgs> FovSelectionChanged;

		/// <summary>
		/// Occurs when the active Field Of View is changed by the user.
		/// </summary>
		public event EventHandler<IndexChangedEventArgs> ActiveFovChanged;

		public bool AllowDeselectAll
		{
			get
			{
				return allowDeselectAll;
			}
			// Each of these setters refreshes the gallery even when the value is unchanged.
			set
			{
				allowDeselectAll = value;
				gallery.Refresh();
			}
		}

		public bool DrawSelectionEffect
		{
			get
			{
				return drawSelectionEffect;
			}
			set
			{
				drawSelectionEffect = value;
				gallery.Refresh();
			}
		}

		public bool SelectionEffectWhenOne
		{
			get
			{
				return selectionEffectWhenOne;
			}
			set
			{
				selectionEffectWhenOne = value;
				gallery.Refresh();
			}
		}

		public bool SelectionEffectVisible
		{
			// For example, a single-item gallery with a selection shows no outline unless
			// SelectionEffectWhenOne is set.
			get
			{
				if (drawSelectionEffect)
					if (selectionEffectWhenOne || gallery.ItemCount > 1)
						return selected.Count > 0;
				return false;
			}
		}

		/// <summary>
		/// Returns the live set, so changes made through it raise no events.
		/// </summary>
		internal HashSet<int> Selected
		{
			get { return selected; }
		}

		public int FirstSelected
		{
			get
			{
				// Smallest selected index, or -1 when the set is empty; for example, {4,1,7} gives
				// 1.
				int min = int.MaxValue;
				foreach (int i in selected)
					min = Math.Min(min, i);
				return min != int.MaxValue ? min : -1;
			}
		}

		public int[] SelectedIndexes
		{
			get
			{
				return selected.ToArray();
			}
			set
			{
				// The early return compares order as well as content. Equal sets in a different
				// order still proceed but produce an empty diff. Null counts as an empty
				// selection.
				if(value != null && value.SequenceEqual(this.selected))
					return;

				HashSet<int> oldSel = this.selected;
				HashSet<int> newSel = new HashSet<int>(value ?? new int[0]);
				newSel.Remove(-1);	//Delete invalid FOV index

				//Only proceed when different selection has been made.
				HashSet<int> sel = new HashSet<int>(newSel);		//Selected FOV
				HashSet<int> des = new HashSet<int>(oldSel);		//Deselected FOV

				sel.ExceptWith(oldSel);
				des.ExceptWith(newSel);

				if( sel.Count > 0 || des.Count > 0 )
				{
					selected = newSel;
					DoFovSelectionChanged( sel, des );
				}
			}
		}

		public Field[] SelectedFovs
		{
			get
			{
				// Maps each index to gallery.Items; the setter converts the fields back through
				// gallery.IndexesOf.
				return Array.ConvertAll(SelectedIndexes, i => gallery.Items[i]);
			}
			set
			{
				SelectedIndexes = gallery.IndexesOf(value);
			}
		}

		public int ActiveIndex
		{
			get
			{
				return activeIndex;
			}
			set
			{
				// Goes through UpdateActive, so the index is checked and selected and the event
				// fires.
				UpdateActive(value);
			}
		}

		private int activeIndex;
		private void UpdateActive(int index)
		{
			if (index == activeIndex)
				return;
			 
			int old = activeIndex;

			// An out-of-range index falls back in order: the old active field, then lastClicked,
			// then the smallest selected index, each used only if selected. With nothing selected,
			// the explorer's selected fields are loaded instead.
			if (index < 0 || index >= gallery.ItemCount)
			{
 				index = old;
				if (!selected.Contains(index))
				{
					index = lastClicked;
					if (!selected.Contains(index))
					{
						index = Math.Max(-1, FirstSelected);
						if (index == -1)
						{
							if (MainForm.Instance != null)
								SelectedFovs = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetSelected<Field>().ToArray();
							return;
						}
					}		
				}		
			}
			
			if (old != index)
			{
				// An unselected target is selected alone. That raises a selection change, which
				// calls UpdateActive again with this index; the index is then selected and becomes
				// active.
				if (!selected.Contains(index))
				{
					SelectedIndexes = new int[] { index };
					return;
				}

				activeIndex = index;
				OnActiveFovChanged(new IndexChangedEventArgs(old, index));
			}	
		}

		private void DoFovSelectionChanged(HashSet<int> sel, HashSet<int> des)
		{
			// Updates are batched between BeginUpdate and EndUpdate. The active field moves to a
			// newly added index only when exactly one was added; otherwise -1 keeps the current
			// field while it stays selected. The explorer's field tree is synced only when the
			// active frame has fields.
			gallery.BeginUpdate();
			try
			{
                UpdateActive((sel != null && sel.Count == 1) ? sel.First() : -1);

                // updates the SElectedObjects property in that is in every OnActiveFovChanged delegate function				
                if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.FList != null && MainForm.Instance.ActiveRecognitionFrame.FList.Fields.Count > 0)
                {
                    MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObjects = SelectedFovs;
                }
                
                OnFovSelectionChanged(new IndexSelectionEventArgs(sel, des));
			}
			finally
			{
				gallery.EndUpdate(true);
			}
		}

		private void OnFovSelectionChanged(IndexSelectionEventArgs e)
		{
			// The handler is copied to a local before the null check. No event is raised when the
			// args are empty.
			EventHandler<IndexSelectionEventArgs> handler = FovSelectionChanged;
			if (!e.IsEmpty && handler != null)
				handler(this, e);
		}

		private void OnActiveFovChanged(IndexChangedEventArgs e)
		{
			// The camera is locked while scrolling, refreshing and running handlers, then released
			// and updated once.
			gallery.LockDownDXCamera = true;
			if (ScrollToSelected)
				gallery.ScrollTo(activeIndex);
			else ScrollToSelected = true;

			// Default pens draw centred on the line, so half the outline lies outside the cell. A
			// width of 2 gives ceil(1)+1 = 2 pixels scrolled back on each axis.
			int pad = (int) Math.Ceiling( selOutlinePen.Width / 2 ) + 1;
			gallery.ScrollBy( -pad, -pad );

			// handle update camera fov at the end of selection
			gallery.Refresh();

			EventHandler<IndexChangedEventArgs> handler = ActiveFovChanged;
			if (handler != null)
				handler(this, e);

			gallery.LockDownDXCamera = false;
			gallery.UpdateDXCamera(true, false);
		}

		#endregion

		#region ### view drawing ###

		/// <summary>
		/// Nothing is painted here; the field outline and the band are drawn through
		/// DrawFieldSelection and DrawRubberband.
		/// </summary>
		public override bool Draw(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
		{
			return false;
		}

		protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
		{
			return false;
		}

		public void DrawFieldSelection(int locale, Graphics g, RectangleF clip)
		{
			// The outline is drawn only for selected fields while SelectionEffectVisible holds.
			if (!selected.Contains(locale) || !SelectionEffectVisible)
				return;

			RectangleF cell = (RectangleF)gallery.GetCellBounds(locale);
			g.DrawRectangle(selOutlinePen, cell.X, cell.Y, cell.Width, cell.Height);
		}
        

		public void DrawRubberband(PaintEventArgs e, int xOffset = 0, int yOffset = 0)
		{
			// The band is drawn only while the tool is active, a drag is running and a qualifying
			// button is still held. The offsets shift it into the caller's coordinate space.
			if (!Active || downPt.IsNaPoint() || !CanRubberband)
				return;

			e.Graphics.DrawRectangle(rbPen,
				rbRect.X + xOffset,
				rbRect.Y + yOffset,
				rbRect.Width,
				rbRect.Height);
		}

		public override bool CheckVisible(int locale)
		{
			// True only during a rubber-band drag; the locale is not consulted.
			return !downPt.IsNaPoint() && CanRubberband;
		}
		
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using DravoNia.Imaging;
using DevComponents.DotNetBar;
using ValbeVio.SVTracking.SoftTracking;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;
using ValbeVio.RalnoTec.Tools.MaskEditTool;
using ValbeVio.SVMeasurement.Recipes;
using Wintellect.PowerCollections;
using ValbeVio.MainGUI.DotNetBar;
using System.IO;
using ValbeVio.SVMeasurement;
using ValbeVio.MainGUI.ObjectExplore;
using FENDEVO;
using SVCell.Recipes.RecipeRelatedTools;
using SVCell.Recipes.RecipeRelatedComponents;
using ValbeVio.SVTracking.TrackingSets;
using System.Transactions;
using System.Threading;
using DravoNia.Mining;
using DravoNia.Analysis;
using SoftTracking_m;
using AlgInterface_m;
using SVCell.ObjectExplore;
using DravoNia.Modeling;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVTracking.TrackEditing {
	/// <summary>
	/// A gallery tool for interactively editing tracks.
	/// </summary>
	[DravoNia.Modeling.Documentation.Documentation("Track Edit Tool", Summary = 
		@"CL-Quant provides a way for the user to create new tracks or modify existing tracks and/or lineage in an image sequence to optimize the result. To launch the track and lineage editing mode, click on Track Editing button on the toolbar (circled).
		
		[[File:TrackEditIcon.png]]
				
Clicking on the Track Editing icon will launch the Track Editing mode.

", 
		Actions = @"Add to mask,  Delete from mask, Undo/Redo, Copy all edits to next timeframe, Copy selected to next timeframe, Change edit drawing tool

== Track Editing on the Image ==

The user can perform many actions to edit tracks, they include:

[[File:editing_tracksb4.PNG|border|Right Click Context Menu]]

{| class=""wikitable""
|+ align=""top"" |''Track Edit Actions''
|-
! scope=""col""| Button Name
! scope=""col""| User Input(s)
! scope=""col""| Effects Areas
! scope=""col""| Action
! scope=""col""| Post conditions
|-
! scope=""row""| Create New Trajectory
| Right click context menu in open space, right click to end when done.
| Global Track object state
| Creates a new trajectory.
| A new track is created by creating a point at the right clicked location and subsequently clicked locations.
|-			  
! scope=""row""| Connect Track
| Left Click track point and drag to another track
| Global Track object state
| Connects the track to the other track moused over.
| The track's length extends to the other.  Does not delete points, reassigns them to the nodes following the connection. Spans not covered are interpolated.
|-
! scope=""row""| Delete Track Points
| Press Delete button
| Global Track object state
| Deletes the selected track points.
| The selected track points are removed, the points in the middle of a trajectory remain, creating new sub trajectories at split points.
|-
! scope=""row""| Delete Trajectory
| Right click context menu on a track.
| Global Track object state
| Deletes the trajectory right clicked on
| The selected track is removed.
|-
! scope=""row""| Extend Track
| Right click context menu on a track.
| Global Track object state
| Extends the track, iterating to the next timeframe after each left click to place the track.
| The Track is extended with the selected positions.
|-
! scope=""row""| Hide Trajectory
| Right click context menu on a track.
| Image view state
| Hides the trajectory from user view.
| Trajectory is hidden until the user selects unhide or re-toggles the tracks on or off.
|-
! scope=""row""| Unhide Trajectory
| Right click context menu
| Image view state
| Shows the tracks that were hidden before.
| Tracks are visible on the image view.
|-
! scope=""row""| Move Track Point
| Click and hold a point until hand is shown, drag to new location.
| Global Track object state
| The track point is moved.
| Track point is at the proper dragged location.
|-
! scope=""row""| Connect Lineage
| Select at the same time: Parent end node, 2 starting tracks at t parent end+1, Right click track.
| Global Track object state
| The three tracks have a parent child lineage.
| The lineage is shown by a white line connecting the nodes up.
|-
! scope=""row""| Disconnect Lineage
| Right click on a track with lineage, Context Menu button.
| Global Track object state
| Disconnects the lineage between the tracks involved in it.
| The tracks no longer have a linage designated by the white line connecting them
|-
|}

[[File:editing_tracksb7.PNG|border|Right Click Context Menu]]



== Track Edit Grid ==

Controls for the Track Editing Grid are shown below:
				
		[[File:Trackandlineageeditingb2.PNG]]

Selected tracks will appear in the track list with track points displayed in the timeline.  The user can select tracks similar to excel, with single click, control click, and shift click.

{| class=""wikitable""
|+ align=""top"" |''Grid Button Actions''
|-
! scope=""col""| Button Name
! scope=""col""| User Input(s)
! scope=""col""| Effects Areas
! scope=""col""| Action
! scope=""col""| Post conditions
|-			  
! scope=""row""| Track editing mode
| Click Button
| Grid state
| Toggles into Track Editing mode, out of Lineage editing. Has no effect if already enabled.
| The Track editing mode icon is colored and the user can connect tracks on the Grid View.
|-
! scope=""row""| Lineage Editing mode
| Click Button
| Grid state
| Toggles into Lineage Editing mode, out of track editing. Has no effect if already enabled.
| Icon is colored. User can connect Lineages on the Grid View. Shows each lineage out of the selected tracks in a grid view.
|-
! scope=""row""| Snap To Peak mode
| Click Button
| Grid, Image state
| Toggles into Snap To Peak mode. Clicking on it will toggle it on/off.
| Icon is enabled/disabled. Connecting/Moving tracks in the grid view/image view snap to local peaks.
|-
! scope=""row""| Undo
| Click Button, Control Z
| Global Track Object State
| Undoes the last track editing action.
| The previous state (move, create, delete, connect) is restored.
|-
! scope=""row""| Redo
| Click Button, Control Y
| Global Track Object State
| Redoes the last undone track editing action.
| The last undone state (move, create, delete, connect) is restored.
|-
! scope=""row""| Pin all tracks
| Click Button
| Grid state
| Toggles mode on/off, icon changes.
| The tracks selected are pinned by default or not. Non pinnned tracks are removed from the grid when not selected.
|-
! scope=""row""| Pin/Unpin a track
| Click Pin on Track area
| Grid state
| Toggles mode pin mode on/off for one track. Pin icon on the track row icon changes.
| If unpinned, Track will be deselected upon next select of a different track. If pinned, the track will stay on the grid.
|-
! scope=""row""| Seek Time
| Click Number on Timeline
| Global timeframe state
| Seeks to the desired timeframe.
| The timeframe moves to the clicked row header timeframe. The newly selected timeframe is highlighted 'Current Frame'.
|-
! scope=""row""| Cut Trajectory Mode
| Click Button
| Grid State
| Toggles into the Cut Trajectory mode which allows the user to cut track point links.
| The mode is switched into/off of cut trajectory mode. A scissors icon should appear inside the mode and return to the previous cursor after.
|-
! scope=""row""| Sync Timeframe To Image
| Click Button
| Grid State
| Moves the grid's beginning frame shown to the image's selected tiemframe.
| Timeframe (green highlighted) is visible in the grid.
|-
|}



The user can click on the grid and commit various operations including split, connection, delete:


{| class=""wikitable""
|+ align=""top"" |''Grid Actions''
|-
! scope=""col""| Button Name
! scope=""col""| Mode(s) Allowed
! scope=""col""| User Input(s)
! scope=""col""| Effects Areas
! scope=""col""| Action
! scope=""col""| Post conditions
|-
! scope=""row""| Select Tracks
| Track Edit Mode, Lineage Edit Mode
| Left click on track nodes, shift click to select a range, control click to add to selection.
| Selection State
| Selects the trajectories/nodes.
| The trajectories are now selected, and are in sync with the Image View.
|-			  
! scope=""row""| Connect Tracks
| Track Edit Mode
| Click a node and drag a node to a future node
| Global Track Object State
| Connects the trajectories if it's a valid connection in the future.
| The trajectories are connected, if necessary, timeframes are interpolated.
|-
! scope=""row""| Split Track
| Track Edit Mode / Cut Trajectory Mode
| Click a node and drag down below it / Click Scissors on the track
| Global Track Object State
| Splits the track at the point at the node specified by the user.
| The original track remains to the length specified, a new track is created for the rest of the length.
|-
! scope=""row""| Show Lineage
| Lineage Edit Mode
| Right click on a parent track with lineage and press ""Show Lineage"".
| Global Track Object State
| If the track has children, they are brought shown and brought into the grid.
| Children of selected track are now in the grid.
|-
! scope=""row""| Connect Lineage
| Lineage Edit Mode
| Click and drag from the base parent node to two child nodes.
| Global Track Object State
| Connects the lineage, connections are shown with light grey lines.
| The lineage is connected, designated by the grey lines.
|-
! scope=""row""| Disconnect Lineage
| Lineage Edit Mode
| Click and drag from the base parent node directly down below it.
| Global Track Object State
| Disconnects the track's lineage at that point.
| The lineage is disconnected, grey connection lines disappear.
|-
! scope=""row""| Delete Track Nodes
| Track Edit Mode, Lineage Edit Mode
| Select tracks to delete, press Delete key.
| Global Track Object State
| Deletes the selected nodes.
| The selected track points are removed, the points in the middle of a trajectory remain, creating new sub trajectories at split points.
|-
|}


[[File:connecting_and_disconnecting_tracksb1.PNG|border|Clicking and dragging to another node to connect]]


[[File:connecting_and_disconnecting_tracksb5.PNG|border|Right Click Context Menu]]


[[File:connecting_and_disconnecting_tracksb7.PNG|border|Example of three track points selected in the grid.]]


== Shared State between grid/Image ==

The grid should share the same 'state', as it is just another visual display of the tracks.  The selection is consistent with what is selected on the image or on the grid.

When commiting actions such as delete, create, connect, the grid should be updated to reflect the same state.


", Misc = "", Category = "Tools")]
    [DravoNia.Modeling.Documentation.Hotkey(ConsoleKey.Z, ConsoleModifiers.Control, "Undo", "")]
    [DravoNia.Modeling.Documentation.Hotkey(ConsoleKey.Y, ConsoleModifiers.Control, "Redo", "")]
    [DravoNia.Modeling.Documentation.Hotkey(ConsoleKey.Delete, ConsoleModifiers.Control, "Delete Selected track points.", "")]
    public sealed class TrackComposeTool : GalleryToolUIBase {
		// Gallery view index of the last click; -1 until a click lands in a view. CheckVisible
		// draws the preview only in this view, and CheckActiveFOV uses it to pick the field being
		// edited, falling back to view 0.
		int gallaryViewIndex = -1;
		// Tiny offset added to the moving end of the preview polygon, so its last segment has
		// non-zero length and polyArrow can take a direction from it; a point at (10, 20) gets a
		// partner at (10.0001, 20.0001).
		const float EDITING_OFFSET_X = 0.0001f;
		const float EDITING_OFFSET_Y = 0.0001f;
        // Height of the sampling window, in FOV pixels, handed to SnapUtil.GetNearbyPeaks around
        // the mouse when looking for snap targets.
        const int SAMPLE_HEIGHT = 25;
        // Width of that same sampling window.
        const int SAMPLE_WIDTH = 25;
		const int MIN_SNAPPING_DISTANCE = 0;
        // Shared state for the edit in progress: current operation, edited trajectory copy,
        // preview polygons, hovered and clicked views, and the frame range touched.
        TrajectoryEditingData trajEditData = new TrajectoryEditingData();
        // Last pointer location mapped into FOV coordinates; updated on mouse down, mouse up and
        // click, and used as the drop or creation point.
        PointF mouseClickLocation = DrawUtil.NaPointF;
		Point mouseScreenLocation = new Point(0,0);
		// Mouse position at which the snap peaks were last computed; OnMouseMove only recomputes
		// once the pointer is more than 12 units away from it.
		PointF lastUpdatedSnapLocation = (PointF)Point.Empty;
		// Candidate peak locations near the mouse; the best-scoring one becomes lastSnapPoint.
		List<SnapPoint> snapToLocations = new List<SnapPoint>();
		// Point.Empty acts as "no snap available"; any other value replaces the raw mouse position
		// when adding or dropping a point, unless Alt is held.
		PointF lastSnapPoint = (PointF)Point.Empty;
		// Logger for this tool, used for creation errors and measurement progress.
		internal static LogMessenger Msg = new LogMessenger("TrackComposeTool");
        // Hit tolerance for track points when thin tracks are drawn.
        const float TRACK_POINT_CLICK_SIZE_THIN = 0.3f;
        // Hit tolerance for track points when thick tracks are drawn.
        const float TRACK_POINT_CLICK_SIZE = 4;
        // Frame this tool is bound to; null means not bound, which lets Init do its one-time setup
        // and makes StopListeningInputs return early.
        RecognitionFrame rFrame;
		public override string Name { get { return "TrackEditor"; } }
        // Field being edited; set lazily by CheckActiveFOV and cleared whenever the frame's model
        // changes.
        Field activeFOV;
        // Channel that holds the edited "Trajectories" tag list; -1 until
        // GetChannelMaskTrajectories resolves it, after which it is reused.
        int trackChannelIndex = -1;
        // Mask paired with trackChannelIndex; -1 both before resolution and as the "no mask" slot.
        int trackMaskIndex = -1;
        // Track point measurement names last chosen by GetSelectedMeasurements.
        string[] trackPtMeasures;
        // Trajectory measurement names last chosen by GetSelectedMeasurements.
        string[] trajectoryMeasures;
        // Main tab that was visible before the grid was shown, restored by StopListeningInputs.
        RecognitionFrame.MainTab originalVisibleBottomTab = RecognitionFrame.MainTab.Images;
        // 148.5 degrees in radians (about 2.592). polyArrow places the two arrowhead barbs at this
        // angle either side of the segment direction, so each barb sweeps back 31.5 degrees from
        // the reversed direction.
        double ARROW_ANGLE = 148.5 * Math.PI / 180;
        // Re-entrancy guard: false while an action is running for a volume-renderer event, so
        // selection events that come back from the renderer during that action are ignored.
        bool syncedWithVolRenderer = true;
        TrackEditButtons trackEditButtons;
        // Owns the selection and the undo/redo history and raises CommitChange and
        // SelectionChange, which Init wires to this tool.
        TrackEditActions trackActions;
        public TrackEditPlotManaging plotRendering;
        // Grid control that replaces the frame's config tab while this tool is active.
        TrackPlotEdit trackPlot;
        // Disposed on mouse up; its tick starts a point move.
        System.Windows.Forms.Timer mouseDownTimer;
        // Config tab control that was in place before the grid was swapped in.
        Control originalConfigControl;
        // Set by trackCommitHandler and reset in BeginListeningInputs; StopListeningInputs offers
        // re-measurement only when it is true.
        public bool trackHasBeenEdited;
        // Non-null while mask edit mode is on (toggled with M); most input handlers then forward
        // to it or return early.
        public ValbeVio.RalnoTec.Tools.MaskEditTool.MaskEditTool maskEditTool;

        // Raised through OnProfileCreated.
        public event System.EventHandler<DrawingEventArgs> TrackCreated;

        /// <summary>
        /// Gets the field of view.
        /// </summary>
        public Field ActiveFOV { get { return this.activeFOV; } }

        // Shared editing state, also read by the grid and other helpers.
        public TrajectoryEditingData TrajEditData {
            get { return this.trajEditData; }
        }

        // First selected overlay when no trajectory is being edited, null while editing; this
        // expects SelectedTrajOverlay to hold at least one view.
        public TrackView Overlay {
            get {
                if (!this.trajEditData.InEditingMode) {
                    return this.trajEditData.SelectedTrajOverlay[0];
                }
                return null;
            }
        }

        // True only when the teaching recipe is a TrackingRecipe whose first channel recipe's
        // first sub-recipe uses a SoftTrackingSubRecipe; each nesting level is length-checked
        // before indexing.
        public static bool InSoftTrackingTeachingMode {
            get {
                bool bInSoftTrackingTeaching = false;
                if (CoreModule.TeachingRecipe is TrackingRecipe) {
                    TrackingRecipe recipe = CoreModule.TeachingRecipe as TrackingRecipe;
                    if (recipe.ChannelRecipes.Length >= 1) {
                        if (recipe.ChannelRecipes[0].SubRecipes.Length >= 1) {
                            if (recipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe is SoftTrackingSubRecipe) {
                                bInSoftTrackingTeaching = true;
                            }
                        }
                    }
                }
                return bInSoftTrackingTeaching;
            }
        }
        // Hit tolerance for picking track points: 1 without a gallery or tracks controller,
        // otherwise 4 for thick and 0.3 for thin tracks.
        public float TrackPointClickSize {
            get {
                if (gallery == null || gallery.TracksController == null) return 1;

                if (!gallery.TracksController.ShowThinTrack) {
                    return TRACK_POINT_CLICK_SIZE;
                } else {
                    return TRACK_POINT_CLICK_SIZE_THIN;
                }
            }
        }
        bool allowEditingRGBChannel = false;
        public bool AllowEditingRGBChannel
        {
            get { return allowEditingRGBChannel; }
            set { allowEditingRGBChannel = value; }
        }
        
        // Editing is allowed on any channel when RGB editing is enabled, otherwise only when the
        // gallery has an active channel (anything but -1).
        public bool ValidMaskToEdit {
            get {
                if (allowEditingRGBChannel)
                {
                    return true;
                }
                else
                {
                    return gallery.ActiveChannel != -1;
                }
            }
        }

		#region ITool Interface
		// Returns early unless the active MDI child is a RecognitionFrame showing this gallery.
		// The overlay lists are reset on every call, but the rest runs only while no frame is
		// bound, so repeated calls don't subscribe handlers twice.
		public override void Init() {
			RecognitionFrame currentframe = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (currentframe == null || currentframe.Gallery != gallery) {
				return;
            }
			this.trajEditData.MouseClickedTrajOverlay = new List<TrackView>();
			this.trajEditData.SelectedTrajOverlay = new List<TrackView>();
			if (this.rFrame == null) {
				ClearState();
				this.trajEditData.ResetAll();
                this.activeFOV = gallery.ActiveFov;
				if (currentframe != null) {
					this.rFrame = currentframe;
					this.rFrame.SetTrackEditingMode(true);
					// Closing the frame ends the editing section through HandleFrameDisposing.
					this.rFrame.Closing += new System.ComponentModel.CancelEventHandler(HandleFrameDisposing);
				}
				// All context menu entries start hidden; UpdateAndShowContextMenu sets their
				// visibility on each right click.
				BaseItem contextMenu = ToolBarAndMenuManager.Instance.GetContextMenu("TrajectoryEditingContextMenu");
				if (contextMenu != null) {
					contextMenu.SubItems["CreateNewTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["EndTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["ExtendTrack#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["DeleteTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["DeletePoint#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["HideTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["ConnectLineage#Enable:i#Handle:e{SoftTracking}"].Visible = false;
					contextMenu.SubItems["DisconnectLineage#Enable:i#Handle:e{SoftTracking}"].Visible = false;
				}
                StartTrackEditingSection();
				RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if (frame == null) {
					return;
				}
				// The config control is remembered before the grid takes its place.
				this.originalConfigControl = frame.ConfigTabControl;
				this.trackActions = new TrackEditActions();
				this.trackPlot = new TrackPlotEdit(this.trackActions,gallery);
				frame.ConfigTabControl = this.trackPlot;
                frame.VisibleMainTab = RecognitionFrame.MainTab.Config;
				// Removing before adding keeps a single subscription even if this block runs again
				// for the same frame.
				frame.ModelChanged -= new System.EventHandler<DravoNia.Utility.DataEventArgs>(frame_ModelChanged);
				frame.ModelChanged += new System.EventHandler<DravoNia.Utility.DataEventArgs>(frame_ModelChanged);
				this.trackActions.CommitChange += new TrackCommitHandler(trackCommitHandler);
				this.trackActions.SelectionChange += new SelectionChangeHandler(selectionChangedHandler);
                if (rFrame != null && rFrame.Guide != null) {
                    // Registers the grid with the frame's guide at low priority so its time
                    // position follows the frame.
                    rFrame.Guide.Add(this.trackPlot.gridControl, SyncPriority.Low);
                }
				if (gallery != null && gallery.Model != null) {
					gallery.Model.TrackPointSelectionChanged += new TrackPointSelectionChangedHandler(Model_TrackPointSelectionChanged);
					// Tells the track model that edit mode is on; StopListeningInputs turns it off
					// again.
					gallery.Model.TrackModel.InTrackEditMode = true;
					gallery.Model.VolumeHotkeyPressed += new VolumeHotkeyHandler(Model_VolumeHotkeyPressed);
					gallery.Model.TrackModel.MoveTrackPointInvoked += new MoveTrackPointHandler(TrackModel_MoveTrackPointInvoked);
				}
			}
		}

		// Handles a point move requested through the track model. The trajectory is copied, the
		// point at args.timeframe past the copy's T is relocated (copy T 5 with timeframe 3 moves
		// the point at frame 8), and a Move commit swaps the copy in for the original feature.
		void TrackModel_MoveTrackPointInvoked(MoveTrackPointArgs args) {
			Feature feature = DataManager.Instance.GetObject(args.sampleID);
			if (feature == null) {
				return;
			}
            TrackAddRemoveArgs action = new TrackAddRemoveArgs();
            action.completeFeatureToRemove.Add(feature);
			Feature fullTrajecotryToModify = TrackEditUtil.CopyFullTrajectory(feature, true, false);
            action.featureHeadsToAdd.Add(fullTrajecotryToModify);
			Feature trackToModify = fullTrajecotryToModify.GetTrajectoryPointAt(args.timeframe + fullTrajecotryToModify.T);
			trackToModify.Location = new FourCoord(args.x, args.y, args.z, trackToModify.T);
			action.Track1Involved = feature;
			// Edit time comes from the original feature, not the copy.
			action.EditTimeframe = (int)feature.Location.T;
            action.type = TrackEditActionType.Move;
            trackActions.OnCommit(action);
		}

		// Runs undo, redo or delete for a hotkey forwarded by the volume view, with the guard
		// cleared so selection events raised during the action aren't fed back.
		void Model_VolumeHotkeyPressed(DravoNia.Imaging.SharedHotkeys key) {
			if (syncedWithVolRenderer) {
				syncedWithVolRenderer = false;
				switch (key) {
					case DravoNia.Imaging.SharedHotkeys.Undo:
						trackActions.Undo();
						break;
					case DravoNia.Imaging.SharedHotkeys.Redo:
						trackActions.Redo();
						break;
					case DravoNia.Imaging.SharedHotkeys.Delete:
						DeleteSelection();
						break;
					default:
						break;
				}
				syncedWithVolRenderer = true;
			}
		}

		// Applies a selection made in the volume view. Only the first sample ID is used, so the
		// array must not be empty, and the timeframe is relative to that feature's own T.
		void Model_TrackPointSelectionChanged(bool clearSampleIDs, int[] sampleIDToSelect, int timeframe, DravoNia.Imaging.TrackEditSource source) {
			if (syncedWithVolRenderer) {
				Feature feature = DataManager.Instance.GetObject<Feature>(sampleIDToSelect[0]);
				if (feature == null) {
					return;
				}
				feature = feature.GetTrajectoryPointAt(timeframe + (int)feature.Location.T);
				if (feature == null) {
					return;
				}
				// The guard is cleared before changing the selection so that the resulting
				// SelectionChange doesn't loop back into this handler.
				syncedWithVolRenderer = false;
				feature.Selected = true;
				// A clearing request replaces the selection; otherwise the feature is added to it.
				if (clearSampleIDs) {
					trackActions.clearSelectedTrajectories(true);
				}
				trackActions.addSelectedTrajectory(feature, true);
				syncedWithVolRenderer = true;
			}
		}

		// A model change invalidates the edited field; CheckActiveFOV takes a new one on the next
		// action.
		void frame_ModelChanged(object sender, DravoNia.Utility.DataEventArgs e) {
			ResetActiveFOV();
		}

		void ResetActiveFOV() {
			activeFOV = null;
		}

        // Starts handling gallery input: resets the edited flag, hooks track-drawing click, hover
        // and leave events, and shows the grid in the config tab.
        protected override void BeginListeningInputs(Control control) {
			trackHasBeenEdited = false;
			if (gallery != null) {
				trackHasBeenEdited = false;
				base.BeginListeningInputs(this.gallery);
				this.gallery.MousedFovChanged += new System.EventHandler<IndexChangedEventArgs>(HandleMousedFovChanged);
				this.gallery.TracksController.InnerDrawingClick += new System.EventHandler<PointerEventArgs>(HandleTrackPointClick);
				this.gallery.TracksController.DrawingHover += new System.EventHandler<PointerEventArgs>(TracksController_DrawingHover);
				this.gallery.TracksController.DrawingLeave += new System.EventHandler<PointerEventArgs>(TracksController_DrawingLeave);
				RecognitionFrame framer = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if (framer == null) {
					return;
				}
				if (this.trackPlot != null) {
					framer.ConfigTabControl = this.trackPlot;
                    // The current tab is saved before switching so StopListeningInputs can restore
                    // it.
                    this.originalVisibleBottomTab = framer.VisibleMainTab;
                    framer.VisibleMainTab = RecognitionFrame.MainTab.Config;
				}
                if (framer.Viewer != null) {
                    // Removing a channel mask deactivates this tool through
                    // Viewer_ChannelMaskRemoved.
                    framer.Viewer.ChannelMaskRemoved += new EventHandler(Viewer_ChannelMaskRemoved);
                }
			}
		}

        [DravoNia.Modeling.Documentation.Spec(1591)]
        [DravoNia.Modeling.Documentation.Spec(1621)]
        protected override void StopListeningInputs(Control control) {
			if (this.gallery == null) {
				return;
			}
			if (this.rFrame == null) {
				return;
			}
			if (this.trackActions != null) {
				this.trackActions.clearSelectedTrajectories(true);
			}
			base.StopListeningInputs(this.gallery);
			this.gallery.MousedFovChanged -= new System.EventHandler<IndexChangedEventArgs>(HandleMousedFovChanged);
			this.gallery.TracksController.InnerDrawingClick -= new System.EventHandler<PointerEventArgs>(HandleTrackPointClick);
			this.gallery.TracksController.DrawingHover -= new System.EventHandler<PointerEventArgs>(TracksController_DrawingHover);
			this.gallery.TracksController.DrawingLeave -= new System.EventHandler<PointerEventArgs>(TracksController_DrawingLeave);
			if (this.rFrame == null) {
				return;
			}
            if (this.rFrame.Viewer != null) {
                this.rFrame.Viewer.ChannelMaskRemoved -= new EventHandler(Viewer_ChannelMaskRemoved);
            }
            // A saved tab of Config (which is what was visible if Init had already switched to
            // Config before this tool started listening) is replaced with Images, so the grid tab
            // doesn't stay up after leaving.
            rFrame.VisibleMainTab = this.originalVisibleBottomTab != RecognitionFrame.MainTab.Config ? this.originalVisibleBottomTab : RecognitionFrame.MainTab.Images;
			// A saved config control that is itself a track grid is dropped rather than kept.
			if (originalConfigControl is TrackPlotEdit) {
				originalConfigControl = null;
            }
            // The re-measure prompt appears only when a commit happened this session and the frame
            // has a tracking procedure.
            if (trackHasBeenEdited && rFrame != null && rFrame.TrackingProcedureGuid != Guid.Empty && PromptForRemeasurement()) {
                TrackEditUtil.RemeasureFromRFrameTrackingRecipe(this.rFrame, false);
            }
            if (gallery != null && gallery.TracksController != null) {
                gallery.Model.TrackModel.InTrackEditMode = false;
                gallery.Model.VolumeHotkeyPressed -= new VolumeHotkeyHandler(Model_VolumeHotkeyPressed);
                gallery.Model.TrackModel.MoveTrackPointInvoked -= new MoveTrackPointHandler(TrackModel_MoveTrackPointInvoked);
                // Leaving edit mode rebuilds the track views of the edited field so they show the
                // committed state.
                RefreshTrackViewsForActiveFOV();
            }

            rFrame.InitDataControls();
            rFrame.DataControl.Refill();
        }

        [DravoNia.Modeling.Documentation.Spec(1591)]
        [DravoNia.Modeling.Documentation.Spec(1621)]
        public static bool PromptForRemeasurement() {
            DialogResult result = MainForm.ShowMessageBox("Do you wish to re-measure the edited tracks? Data will be inconsistent if cancelled.", "Re-Measurement",
               MessageBoxButtons.OKCancel, MessageBoxIcon.Information,
               MessageBoxDefaultButton.Button1);
            return result == DialogResult.OK;
        }
        [DravoNia.Modeling.Documentation.Spec(1592)]
        [DravoNia.Modeling.Documentation.Spec(1593)]
        [DravoNia.Modeling.Documentation.Spec(1594)]
        void HandleTrackPointClick(object sender, PointerEventArgs e) {
            if (maskEditTool != null) {
                return;
            }
			// OnMouseDown resets this flag for each press, so only presses that reach this handler
			// count as track-point clicks.
			this.trajEditData.ValidTrackPointClick = true;
			if (this.trajEditData == null || this.trajEditData.MouseClickedTrajOverlay == null)
				return;
			TrackView clicked = sender as TrackView;
			// A click without Shift or Ctrl, or one whose sender is not a TrackView, starts a
			// fresh selection: previously clicked trajectories are unselected and forgotten.
			if (clicked == null || ((Control.ModifierKeys & Keys.Shift) != Keys.Shift && (Control.ModifierKeys & Keys.Control) != Keys.Control)) {
				foreach (TrackView tview in this.trajEditData.MouseClickedTrajOverlay) {
					TrackEditUtil.UnselectTrajectory(tview.Feature);
                }
				trackActions.clearSelectedTrajectories(true);
				this.trajEditData.MouseClickedTrajOverlay.Clear();
			}
            if (clicked != null) {
				if (this.trajEditData.MouseClickedTrajOverlay == null)
					this.trajEditData.MouseClickedTrajOverlay = new List<TrackView>();
                IModel[] ov = new IModel[this.trajEditData.MouseClickedTrajOverlay.Count + 1];
                Feature result = null;
                RecognitionFrame framep = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (framep == null) {
                    return;
                }
				// A hovered view is required; TracksController_DrawingHover sets it and
				// DrawingLeave clears it.
				if (this.trajEditData.LastHoveredTrackView == null) {
					return;
				}
                // A window size of -1 searches the whole trajectory; 0 uses a window from the
                // frame's T, from gallery.T - T + 1 to gallery.T + T; any other size uses that
                // size, so gallery.T 10 with size 3 searches frames 8 to 13.
                if (framep.TrajectoryWindowSize == -1) {
					result = TrackEditUtil.getClosestTrajPoint(gallery.MapToFov(e.Location), clicked);
                } else if (framep.TrajectoryWindowSize == 0) {
                    result = TrackEditUtil.getClosestTrajPointWindow(gallery.MapToFov(e.Location), clicked, gallery.T - framep.T + 1, gallery.T + framep.T);
                } else {
                    result = TrackEditUtil.getClosestTrajPointWindow(gallery.MapToFov(e.Location), clicked, gallery.T - framep.TrajectoryWindowSize + 1, gallery.T + framep.TrajectoryWindowSize);
                }
                // Points in hidden or filtered-out trajectories are ignored.
                if (result == null || !TrackEditUtil.trajectoryVisibleInFOV(gallery.TracksController,result)) {
                    return;
                }
                // Shift with another selected point on the same trajectory selects every point
                // between the two; the last matching selected point found is used as the other
                // end. With no such point the clicked point is simply added.
                if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift) {
                    Feature feature = null;
                    foreach (DravoNia.Imaging.Feature tr in trackActions.SelectedFeatures) {
                        if (tr.TrajectoryHead == result.TrajectoryHead) {
                            int minT = Math.Abs(tr.T - result.T);
                            feature = tr;
                        }
                    }
                    if (feature != null) {
                        AddSelectionRange(clicked, result, feature);
                    } else {
                        this.trackActions.addSelectedTrajectory(result, true);
                    }
				} else if ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) == System.Windows.Forms.Keys.Control &&
					this.trackActions.SelectedFeatures.Contains(result)) {
					trackActions.removeSelectedTrajectory(result, true);
                } else {
					this.trackActions.addSelectedTrajectory(result, true);
                }
				// The clicked view is remembered for double-click, the context menu and hiding.
				if (!this.trajEditData.MouseClickedTrajOverlay.Contains(clicked)) {
					this.trajEditData.MouseClickedTrajOverlay.Add(clicked);
                }
                for (int k = 0; k < this.trajEditData.MouseClickedTrajOverlay.Count; k++) {
                    ov[k] = this.trajEditData.MouseClickedTrajOverlay[k].Feature;
                }
            }
        }

        // Left presses record the press position in FOV coordinates and clear the track-point flag
        // before base handling; while mask edit mode is on, the press goes to the mask tool
        // instead.
        protected override void OnMouseDown(PointerEventArgs e) {
            if (maskEditTool != null) {
                maskEditTool.OnMouseDownExposed(e);
                return;
            }

            if (!CurrentMaskIsValid()) {
                return;
            }

            if (e.Button != MouseButtons.Left) {
                return;
            }
            this.mouseClickLocation = gallery.MapToFov(e.Location);
			this.trajEditData.ValidTrackPointClick = false;
            base.OnMouseDown(e);
		}
        // Drags go to the mask tool when it is active and always to base handling.
        protected override void OnMouseDrag(PointerEventArgs e, float xwOffset, float ywOffset) {
            if (maskEditTool != null) {
                maskEditTool.OnMouseDragExposed(e, xwOffset, ywOffset);
            }
            base.OnMouseDrag(e, xwOffset, ywOffset);
        }

        // Releasing the button ends a point move. A release outside every view (MousedView -1)
        // abandons the move and clears the preview and edit state instead of committing.
        protected override void OnMouseUp(PointerEventArgs e) {
            if (maskEditTool != null) {
                return;
            }
            if (this.mouseDownTimer != null) {
                this.mouseDownTimer.Dispose();
            }
            this.mouseClickLocation = gallery.MapToFov(e.Location);
            if (trajEditData.CurrOp == TrajectoryEditingOperations.MoveTrackPoint) {
                if (gallery.MousedView == -1) {
                    this.trajEditData.EditPoly = null;
                    this.trajEditData.ResetAll();
                    this.gallery.Cursor = Cursors.Default;
                    return;
                }
                EndMoveTrackPoint();
            }
        }
        // The timer fires once: it is disposed before the move starts.
        void mouseDownTimer_Tick(Object sender, EventArgs e) {
            this.mouseDownTimer.Dispose();
            OnMoveTrackPoint();
        }

        [DravoNia.Modeling.Documentation.Spec(1595)]
		protected override void OnMouseDoubleClick(PointerEventArgs e) {
			if (maskEditTool != null) {
				return;
			}
			if (!CurrentMaskIsValid()) {
				return;
			}
			if (this.trajEditData.MouseClickedTrajOverlay == null || this.trajEditData.MouseClickedTrajOverlay.Count == 0 ||
				!this.trajEditData.ValidTrackPointClick) 
				return;
			TrackView clicked = this.trajEditData.MouseClickedTrajOverlay[this.trajEditData.MouseClickedTrajOverlay.Count - 1];
			Feature head = clicked.Feature.TrajectoryHead;
			this.trackActions.addEntireTrajectory(head, true);
			IModel[] ov = new IModel[this.trajEditData.MouseClickedTrajOverlay.Count + 1];
			for (int k = 0; k < this.trajEditData.MouseClickedTrajOverlay.Count; k++)
				ov[k] = this.trajEditData.MouseClickedTrajOverlay[k].Feature;
			MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = ov;
			clicked.UpdateView();
			if (gallery.TracksController.CurrentFov != null)
				gallery.TracksController.CurrentView.Update(true);
		}

        [DravoNia.Modeling.Documentation.Spec(1597)]
        [DravoNia.Modeling.Documentation.Spec(1600)]
        protected override void OnMouseClick(PointerEventArgs e) {
            if (maskEditTool != null) {
                return;
            }
            if (gallery.MousedView < 0) {
                return;
            }
            if (this.rFrame == null || !CurrentMaskIsValid()) return;
            mouseClickLocation = gallery.MapToFov(e.Location);
            mouseScreenLocation = e.Location;
            gallaryViewIndex = gallery.MousedView;
			if (!this.trajEditData.ValidTrackPointClick) {
				this.trackActions.clearSelectedTrajectories(true);
            }
            // When we click the too-far-away part of a track point, we should also treat it as clicking onto the track point,
            // and bring out the menus and other behaviors.
            CheckEditedTrackSelected(e);
            if (!CheckActiveFOV(true))
                return;
			if (e.Button == MouseButtons.Right) {
				UpdateAndShowContextMenu();
				return;
			}
            // Frames run from 0 to BaseSpan - 1, so with BaseSpan 50 the last frame is 49.
            bool islastFrame = (rFrame.T == activeFOV.BaseSpan - 1);
			// On the last frame, when the edited trajectory already reaches it, no point is added
			// and the menu is shown so the user can end the trajectory.
			if (islastFrame &&
				this.trajEditData.InEditingMode &&
				this.trajEditData.EditTraj.TrajectoryTail.Location.T >= activeFOV.BaseSpan - 1) {
				UpdateAndShowContextMenu();
				return;
			}
			if (e.Button == MouseButtons.Right && (Control.ModifierKeys & Keys.Control) == Keys.Control) {
				OnEndTrajectory();
				return;
			}
			// Ctrl-left clicks add no point.
			if (e.Button != MouseButtons.Left || (Control.ModifierKeys & Keys.Control) != Keys.Control) {
				PointF loc = PointF.Empty;
				// The snap target wins when snapping is on, a snap point exists and Alt is not
				// held; Alt forces the raw mouse position.
				if (this.trackActions.SnapToTrajectories && lastSnapPoint != (PointF)Point.Empty && (Control.ModifierKeys & Keys.Alt) != Keys.Alt) {
					loc = lastSnapPoint;
				} else {
					loc = mouseClickLocation;
				}
				// After a point is added, a copy of the polygon's first vertex is appended as the
				// new moving end, which OnMouseMove pops and replaces as the mouse moves.
				if (AddTrackPtToTrajectory(loc, islastFrame)) {
					if (this.trajEditData.EditPoly != null && this.trajEditData.EditPoly.Points != null) {
						if (this.trajEditData.EditPoly == null)
							this.trajEditData.EditPoly = new Polygon(this.trajEditData.EditPoly);
						this.trajEditData.EditPoly.Add(new PointF(this.trajEditData.EditPoly.Points[0].X, this.trajEditData.EditPoly.Points[0].Y));
					}
				}
			}
		}

        // Updates the cursor and, while a trajectory is being edited, the rubber-band end of the
        // preview polygon. Outside a point move the cursor becomes a hand over a pickable track
        // point; in editing mode the last vertex follows the mouse or the best snap peak and the
        // arrowhead is rebuilt.
        protected override void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset) {
            if (this.maskEditTool != null) {
                return;
            }
            TrackView tracksView = this.trajEditData.LastHoveredTrackView;
			if (this.trajEditData.CurrOp != TrajectoryEditingOperations.MoveTrackPoint) {
                if (tracksView != null && rFrame != null) { //Cursor setter for grid view and image view...but slows down menu...
					// Hit-testing each move is done here so the hand cursor shows on both the grid
					// and the image view.
					Feature feature = TrackEditUtil.getClosestTrajPointWindow(gallery.MapToFov(e.Location), tracksView, this.TrackPointClickSize, gallery, rFrame);
                    if (feature != null) {
						this.gallery.Cursor = Cursors.Hand;
                    } else {
						this.gallery.Cursor = Cursors.Default;
                    }
                }
                if (tracksView == null) {
					this.gallery.Cursor = Cursors.Default;
                }
            }
            if (!this.trajEditData.InEditingMode)
                return;
			if (this.trajEditData.EditPoly != null) {
				PointF currentMouseLocInFov = gallery.MapToFov(e.Location);
                Image img = ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
				PointF lastSnapped = PointF.Empty;
				if (this.trajEditData.EditTraj.GetTrajectoryPointAt(this.trajEditData.OperationTime) != null) {
					lastSnapped = this.trajEditData.EditTraj.GetTrajectoryPointAt(this.trajEditData.OperationTime).XYLocation;
				}
				// Peaks are recomputed only when snapping is on, Alt isn't held, the mouse is more
				// than 12 units from the last recompute and not on the current point, and a
				// channel image exists; this keeps the peak search from running on every small
				// move.
				if (this.trackActions.SnapToTrajectories && 
					(Control.ModifierKeys & Keys.Alt) != Keys.Alt &&
					SnapUtil.Distance(currentMouseLocInFov,lastUpdatedSnapLocation) > 12 && 
					SnapUtil.Distance(currentMouseLocInFov, lastSnapped) > 0 &&
					img != null) {
					// Positions whose coordinates both cast to int.MinValue are skipped.
					if ((int)currentMouseLocInFov.X != int.MinValue || (int)currentMouseLocInFov.Y != int.MinValue) {
						this.snapToLocations = SnapUtil.GetNearbyPeaks(SAMPLE_WIDTH, SAMPLE_HEIGHT, currentMouseLocInFov, img, this.gallery.Z, this.gallery.T);
                        // The point already placed at this time is dropped from the candidates so
                        // the snap moves away from it.
                        TrackEditUtil.RemoveSnapPoint(lastSnapped, this.snapToLocations);
						this.lastUpdatedSnapLocation = currentMouseLocInFov;
					}
				}
				if (this.trackActions.SnapToTrajectories && this.snapToLocations != null && this.snapToLocations.Count > 0 &&
					(Control.ModifierKeys & Keys.Alt) != Keys.Alt) {
                    // The end vertex is replaced with the best-scoring peak, which is also
                    // remembered for the next click or drop.
                    SnapPoint point = SnapUtil.GetBestScoringSnapPoint(currentMouseLocInFov, this.snapToLocations);
                    lastSnapPoint = point.Location;
					trajEditData.EditPoly.Pop();
					trajEditData.EditPoly.Add(lastSnapPoint);
				} else {
					this.trajEditData.EditPoly.Pop();
                    // Without snapping the end vertex follows the mouse, offset slightly to keep
                    // the last segment non-zero.
                    PointF newPt = new PointF(currentMouseLocInFov.X + EDITING_OFFSET_X, currentMouseLocInFov.Y + EDITING_OFFSET_Y);
					this.trajEditData.EditPoly.Add(newPt);
				}
				this.trajEditData.EditPolyArrow = polyArrow(this.trajEditData.EditPoly);
			}
            if (gallery != null) {
                gallery.Refresh();
            }
        }

        // Remembers the hovered track view and its nearest point. During a point move, hovering a
        // visible point of another trajectory that is a valid connection target (and Alt not held)
        // shows a red circle at the mouse as a connection preview; otherwise any existing preview
        // is removed.
        private void TracksController_DrawingHover(object sender, PointerEventArgs e) {
            if (sender != null) {
				this.trajEditData.LastHoveredTrackView = (sender as FieldTracksView).LastHit;
				this.trajEditData.LastFeatureHovered = TrackEditUtil.getClosestTrajPoint(gallery.MapToFov(e.Location), this.trajEditData.LastHoveredTrackView);
				if (trajEditData.CurrOp == TrajectoryEditingOperations.MoveTrackPoint && trajEditData.LastFeatureMoved != null) {
					if (trajEditData.LastHoveredTrackView.Feature.TrajectoryHead != trajEditData.LastFeatureMoved.TrajectoryHead &&
                        TrackEditUtil.trajectoryVisibleInFOV(gallery.TracksController,trajEditData.LastFeatureHovered) &&
                        TrackEditUtil.isValidToConnectTo(trajEditData.LastFeatureMoved, trajEditData.LastFeatureHovered) &&
                        (Control.ModifierKeys & Keys.Alt) != Keys.Alt) {
						// The preview polygon is created once, then only its single vertex is
						// replaced on later hovers.
						if (trajEditData.EditPolyConnection == null) {
							trajEditData.EditPolyConnection = new Polygon();
							trajEditData.EditPolyConnection.Add(gallery.MapToFov(e.Location));
							trajEditData.EditPolyConnection.AnchorsStyle = AnchorStyle.Circle;
							trajEditData.EditPolyConnection.MinimumAnchorCover = 1.5f;
							trajEditData.EditPolyConnection.Vertices[0].FillOpacity = .8f;
							trajEditData.EditPolyConnection.Vertices[0].Color = Color.Red;
							trajEditData.EditPolyConnection.Vertices[0].FillColor = Color.Red;
						} else {
							trajEditData.EditPolyConnection.Pop();
							trajEditData.EditPolyConnection.Add(gallery.MapToFov(e.Location));
							trajEditData.EditPolyConnection.Vertices[0].FillOpacity = .8f;
							trajEditData.EditPolyConnection.Vertices[0].Color = Color.Red;
							trajEditData.EditPolyConnection.Vertices[0].FillColor = Color.Red;
						}
					} else {
						if (trajEditData.EditPolyConnection != null) {
							trajEditData.EditPolyConnection.Pop();
							trajEditData.EditPolyConnection = null;
						}
					}
				}
            }
        }

        // Leaving a track drawing with the left button held means the user is dragging a point, so
        // the move starts here. The hovered view is cleared so later clicks don't target it, and
        // the connection marker loses its vertex.
        private void TracksController_DrawingLeave(object sender, PointerEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                OnMoveTrackPoint();
            }
            this.trajEditData.LastHoveredTrackView = null;
			if (trajEditData.EditPolyConnection != null) {
				trajEditData.EditPolyConnection.Pop();
			}
        }

        private void CheckEditedTrackSelected(PointerEventArgs e) {
            if (trajEditData.MouseClickedTrajOverlay == null && trajEditData.TrackViewsToDisplay.Count > 0) {
                foreach (TrackView trackView in trajEditData.TrackViewsToDisplay) {
                    bool result = trackView.HitTest(mouseClickLocation, e.Z, e.T, e.WorldScale, (float)Settings.MinimumMouseTarget / e.WorldScale);
                    if (result) {
                        trajEditData.MouseClickedTrajOverlay[0] = trackView;
                        return;
                    }
                }
            }
        }
        private void HandleMousedFovChanged(object sender, IndexChangedEventArgs e) {
        }
        // Ends the editing section when the bound frame closes.
        private void HandleFrameDisposing(object sender, EventArgs e) {
			trajEditData.StopTrackEditingSection();
        }
		// The delegate is copied to a local before the null check so it can't become null between
		// the check and the call.
		void OnProfileCreated(DrawingEventArgs e) {
			EventHandler<DrawingEventArgs> profileCreated = TrackCreated;
			if (profileCreated != null) {
				profileCreated(this, e);
			}
		}
        [DravoNia.Modeling.Documentation.Spec(1596)]
        [DravoNia.Modeling.Documentation.Spec(1620)]
        protected override void OnKeyDown(KeyEventArgs e) {
            if (!CurrentMaskIsValid()) {
                return;
            }
            if (e.KeyCode == Keys.M) {
                if (this.maskEditTool == null) {
                    EnableMaskEditMode();
                } else {
                    DisableMaskEditMode();
                }
            }
            if (maskEditTool != null) {
                return;
            }
            switch (e.KeyCode) {
                case Keys.Delete:
                    DeleteSelection();
                    break;
                case Keys.Z:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
                        // The hovered view is dropped before undo and redo, since it may no longer
                        // match a drawn track after the history step.
                        this.trajEditData.LastHoveredTrackView = null;
                        trackActions.Undo();
                    }else if (trackActions.SelectedFeatures.Count > 0 && gallery.TracksController.CurrentView != null) {
                        List<IDrawing> drawingList = new List<IDrawing>();
						// A view matches when its feature's label equals the selected point's
						// trajectory-head label; one match per view is enough.
						foreach (TrackView view in this.gallery.TracksController.CurrentView.List) {
                            foreach (Feature tr in trackActions.SelectedFeatures) {
								if (tr.TrajectoryHead.Label == view.Feature.Label) {
									drawingList.Add(view);
									break; 
                                }
                            } 
                        }
						if (drawingList == null)
							return;
						gallery.ZoomTo(drawingList);
                    }

                    break;
                case Keys.Y:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control) {
                        this.trajEditData.LastHoveredTrackView = null;
                        trackActions.Redo();
                    }
                    break;
            }
        }
        // Builds a delete action from the selected points, commits it and repaints the grid.
        private void DeleteSelection() {
            TrackAddRemoveArgs args = TrackEditUtil.DeleteTrajectories(this.trackActions.SelectedFeatures);
            this.trackActions.OnCommit(args);
			trackPlot.repaint();
        }
        // Routes input to the gallery's MaskEditTool, checks its toolbar button and greys out and
        // disables the grid until DisableMaskEditMode runs.
        private void EnableMaskEditMode() {
            maskEditTool = gallery.GetTool("MaskEditTool") as ValbeVio.RalnoTec.Tools.MaskEditTool.MaskEditTool;
            maskEditTool.SetGallery(gallery);
            maskEditTool.setupHandlers(true);
            maskEditTool.InputEnabled = true;
            ButtonItem item = ToolBarAndMenuManager.Instance.GetToolBarItem("MaskEditTool") as ButtonItem;
            if (item != null) {
                ToolBarAndMenuManager.Instance.SetItemCheckedState(item, true, false);
            }
            this.trackPlot.gridControl.BackColor = Color.FromArgb(218, 214, 198);
            this.trackPlot.gridControl.ForeColor = Color.FromArgb(218, 214, 198);
            this.trackPlot.gridControl.repaint();
            this.trackPlot.gridControl.Enabled = false;
            this.trackPlot.Enabled = false;
        }
        // Clears the mask tool's history and input, then sets the field to null, which lets the
        // track handlers take input again; the grid is re-enabled with a white background.
        private void DisableMaskEditMode() {
            maskEditTool.clearHistory();
            maskEditTool.InputEnabled = false;
            maskEditTool.setupHandlers(false);
            maskEditTool = null;
            ButtonItem item = ToolBarAndMenuManager.Instance.GetToolBarItem("MaskEditTool") as ButtonItem;
            if (item != null) {
                ToolBarAndMenuManager.Instance.SetItemCheckedState(item, false, false);
            }
            this.trackPlot.gridControl.BackColor = Color.White;
            this.trackPlot.gridControl.ForeColor = Color.White;
            this.trackPlot.gridControl.Enabled = true;
            this.trackPlot.Enabled = true;
        }
        // Maps a change of the grid's editing mode to the current operation. Entering Create
        // starts creation; leaving it commits the trajectory in progress; leaving a point move
        // discards the preview and refreshes the views; any other case sets the operation to None.
        public void stateChangedHandler(object sender, EventArgs e) {
            TrackEditMode mode = this.trackActions.EditingMode;
            if (mode == TrackEditMode.Create) {
                this.trajEditData.CurrOp = TrajectoryEditingOperations.CreateNewTrajectory;
            } else if (trajEditData.CurrOp == TrajectoryEditingOperations.CreateNewTrajectory) {
                TerminateEditedTrajectory();
            }else if (trajEditData.CurrOp == TrajectoryEditingOperations.MoveTrackPoint) {
				this.trajEditData.EditPoly = null;
				this.trajEditData.ResetAll();
				RefreshTrackViewsForActiveFOV();
			} else {
                this.trajEditData.CurrOp = TrajectoryEditingOperations.None;
            }
        }
        // Removing a channel mask deactivates the tool.
        void Viewer_ChannelMaskRemoved(object sender, EventArgs e) {
			Active = false;
        }

        // Starts the section in the shared state, activates the tool and forces the tracks to
        // show; it returns true every time.
        public bool StartTrackEditingSection() {
            TrajEditData.StartTrackEditingSection();
            Active = true;
            ShowTracks();
            return true;
        }
        // Shows the trajectory context menu with entries chosen from the click. On empty space
        // while idle, only Create New Trajectory (plus Unhide when tracks are hidden) shows; on a
        // track point while idle, the per-track entries show; while creating or extending, only
        // End Trajectory shows. Disconnect Lineage also needs the head of the right-clicked
        // trajectory to have both children.
        bool UpdateAndShowContextMenu() {
			// The hovered view is captured now so menu commands act on the track under the cursor
			// at the right click, not on whatever is hovered later.
			this.trajEditData.LastRightClickedTrackView = this.trajEditData.LastHoveredTrackView;
			BaseItem contextMenu = ToolBarAndMenuManager.Instance.GetContextMenu("TrajectoryEditingContextMenu");
			if (contextMenu == null) {
				return false;
			}
                bool usingTrackPt = (this.trajEditData.MouseClickedTrajOverlay != null && this.trajEditData.MouseClickedTrajOverlay.Count > 0 && this.trajEditData.ValidTrackPointClick);
				bool isCreatingOrEditing = (this.trajEditData.CurrOp == TrajectoryEditingOperations.CreateNewTrajectory || this.trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory);
				bool isConnectedTrajectory = (this.trajEditData.LastRightClickedTrackView != null && this.trajEditData.LastRightClickedTrackView.Feature.TrajectoryHead.Child1 != null &&
				     this.trajEditData.LastRightClickedTrackView.Feature.TrajectoryHead.Child2 != null);
				contextMenu.SubItems["CreateNewTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = (!usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["EndTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = isCreatingOrEditing;
                contextMenu.SubItems["ExtendTrack#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["DeleteTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["DeletePoint#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["HideTrajectory#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["UnhideTrajectories#Enable:i#Handle:e{SoftTracking}"].Visible = ((!isCreatingOrEditing) && gallery.TracksController.SampleIDsToHide.Count > 0);
                contextMenu.SubItems["ConnectLineage#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing);
                contextMenu.SubItems["DisconnectLineage#Enable:i#Handle:e{SoftTracking}"].Visible = (usingTrackPt && !isCreatingOrEditing) ? isConnectedTrajectory: false;
				ToolBarAndMenuManager.Instance.ShowContextMenu("TrajectoryEditingContextMenu");
			return true;
        }
		// Tags every point of the trajectory being edited as Diffuse and commits it; it does
		// nothing when not editing.
		public void OnSetAsDiffuseState() {
			if (!trajEditData.InEditingMode)
				return;
			SetModelBasedTrackingState(ValbeVio.SVTracking.SoftTracking.ModelBasedTrackingState.Diffuse);
			TerminateEditedTrajectory();
		}
		// Same as OnSetAsDiffuseState but with the Idle state.
		public void OnSetAsIdleState() {
			if (!trajEditData.InEditingMode)
				return;
			SetModelBasedTrackingState(ValbeVio.SVTracking.SoftTracking.ModelBasedTrackingState.Idle);
			TerminateEditedTrajectory();
		}
		// Same as OnSetAsDiffuseState but with the Directional state.
		public void OnSetAsDirectionalState() {
			if (!trajEditData.InEditingMode)
				return;
			SetModelBasedTrackingState(ValbeVio.SVTracking.SoftTracking.ModelBasedTrackingState.Directional);
			TerminateEditedTrajectory();
		}
		// Writes the state into TrackingState of every point, walking from the trajectory head
		// through Successor. For an int-backed enum, GetHashCode returns its numeric value; any
		// value not listed falls back to Idle.
		private void SetModelBasedTrackingState(ModelBasedTrackingState state) {
			if (trajEditData.EditTraj == null) {
				return;
			}
			int theState = 0;
			switch (state) {
				case ModelBasedTrackingState.Idle:
					theState = ModelBasedTrackingState.Idle.GetHashCode();
					break;
				case ModelBasedTrackingState.Diffuse:
					theState = ModelBasedTrackingState.Diffuse.GetHashCode();
					break;
				case ModelBasedTrackingState.Directional:
					theState = ModelBasedTrackingState.Directional.GetHashCode();
					break;
				case ModelBasedTrackingState.Reserved:
					theState = ModelBasedTrackingState.Reserved.GetHashCode();
					break;
				default:
					theState = ModelBasedTrackingState.Idle.GetHashCode();
					break;
			}
			for (Feature currPt = trajEditData.EditTraj.TrajectoryHead; currPt != null; currPt = currPt.Successor) {
				currPt.TrackingState = theState;
			}
		}
        // Setting ShowFeatures to false first makes the final true an actual change, so the tracks
        // are redrawn even if they were already shown.
        void ShowTracks() {
            if (gallery == null) return;
            if (gallery.ShowFeatures) {
                gallery.ShowFeatures = false;
            }
            gallery.ShowFeatures = true;
        }
        // Prunes the tag lists, then re-initialises and redraws only the tracks view of the edited
        // field; other fields' views are untouched.
        void RefreshTrackViewsForActiveFOV() {
            SyncChannelTagsForTrajectories();
            FieldTracksController tracksController = gallery.TracksController;
            foreach (FieldTracksView tracksView in tracksController.List) {
                if (tracksView != null && tracksView.Fov == activeFOV) {
                    tracksView.Init();
                    ShowTracks();
                    tracksView.Update(true);
                    break;
                }
            }
            if (gallery != null) {
                gallery.Refresh();
            }
        }

        // For every channel and mask, including the -1 slots, rewrites the "Trajectories" tag list
        // so it keeps only trajectories still held by ObjectManager, each once. For example, [A,
        // B, A, C] with C no longer held becomes [A, B]. Null or empty lists are left as they are.
        private void SyncChannelTagsForTrajectories() {
            List<DravoNia.Imaging.Feature> trajectories = null;
            if (activeFOV != null) {
                for (int c = -1; c < activeFOV.Channels.Count; c++) {
                    for (int m = -1; m < activeFOV.GetMasks(c).Length; m++) {
                        List<DravoNia.Imaging.Feature> trajs = new List<Feature>();
                        trajectories = ImagingUtility.GetChannelMaskTagObject(activeFOV, c, m, "Trajectories") as List<DravoNia.Imaging.Feature>;
                        if (trajectories != null && trajectories.Count > 0) {
                            foreach (Feature traj in trajectories) {
                                if (ObjectManager.Instance.Contains(traj) && !trajs.Contains(traj)) {
                                    trajs.Add(traj);
                                }
                            }
                            ImagingUtility.SetChannelMaskTagObject(activeFOV, c, m, "Trajectories", trajs);
                        }
                    }
                }
            }
        }
        #region Tool Setup
        protected override void ClearState() {
            base.ClearState();
        }
        #endregion
        // The tool draws only in the view that was last clicked.
        public override bool CheckVisible(int locale) {
            return locale == gallaryViewIndex;
        }
        // Draws the arrowhead, the connection marker, EditPolyTrack, the preview polygon and the
        // extra track views, then the preview polygon again so it lies above those track views;
        // the mask tool draws on top when active. The return value is true if any drawing asked
        // for a refresh.
        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale) {
            bool refresh = false;
            if (CheckVisible(locale)) {
				if (this.trajEditData.EditPolyArrow != null) {
					refresh |= this.trajEditData.EditPolyArrow.Draw(g, clip, gallery.ScaleFactor);
                }
				if (this.trajEditData.EditPolyConnection != null)
					refresh |= this.trajEditData.EditPolyConnection.Draw(g, clip, gallery.ScaleFactor);
				if (this.trajEditData.EditPolyTrack != null)
					refresh |= this.trajEditData.EditPolyTrack.Draw(g, clip, gallery.ScaleFactor);
				if (this.trajEditData.EditPoly != null) {
					refresh |= this.trajEditData.EditPoly.Draw(g, clip, gallery.ScaleFactor);
                }
                if (this.trajEditData.TrackViewsToDisplay.Count > 0) {
					foreach (TrackView trajdrawing in this.trajEditData.TrackViewsToDisplay) {
                        refresh |= trajdrawing.Draw(g, clip, z, t, scale);
                    }
                }
                if (this.trajEditData.EditPoly != null) {
					refresh |= this.trajEditData.EditPoly.Draw(g, clip, gallery.ScaleFactor);
                }
			}
			if (maskEditTool != null) {
				maskEditTool.DrawLocalExposed(locale, g, clip, z, t, scale);
			}
            return refresh;
        }
        // Starts a two-point preview polygon, coloured like the moved feature and styled like the
        // hovered track view when one exists, then builds its arrowhead.
        private void CreateNewEditPolygon(PointF pt1, PointF pt2) {
			this.trajEditData.EditPoly = new Polygon();
			if (this.trajEditData.LastFeatureMoved != null) {
				this.trajEditData.EditPoly.Color = (this.trajEditData.LastFeatureMoved).Color;
			}
			this.trajEditData.EditPoly.Closed = false;
			if (this.trajEditData.LastHoveredTrackView != null) {
				this.trajEditData.EditPoly.MinimumLineCover = (this.trajEditData.LastHoveredTrackView).MinimumLineCover;
				this.trajEditData.EditPoly.VertexStyle.MinimumCover = (this.trajEditData.LastHoveredTrackView).MinimumCover;
				this.trajEditData.EditPoly.Pen.Width = (this.trajEditData.LastHoveredTrackView).LineWidth;
                this.trajEditData.EditPoly.VertexStyle = (gallery.TracksController.ShowThinTrack) ? TrackView.BaseStyleThin : TrackView.BaseStyleThick;
				this.trajEditData.EditPoly.VertexStyle.Visible = true;
				this.trajEditData.EditPoly.VertexStyle.AnchorStyle = AnchorStyle.None;
				this.trajEditData.EditPoly.VertexStyle.MinimumCover = (this.trajEditData.LastHoveredTrackView).MinimumCover;
			    this.trajEditData.EditPoly.VertexStyle.Width = 1;
				this.trajEditData.EditPoly.MinimumLineCover = (this.trajEditData.LastHoveredTrackView).MinimumLineCover;
			}
			this.trajEditData.EditPoly.Add(pt1);
			this.trajEditData.EditPoly.Add(pt2);
            this.trajEditData.EditPolyArrow = polyArrow(trajEditData.EditPoly);
        }
        // Builds a filled triangle arrowhead at the end of the polygon, pointing along its last
        // segment; it returns null for fewer than two points. The barb length is 10 / ScaleFactor,
        // at least 0.5 for thin and 2 for thick tracks: at scale 2 it is 5, and at scale 40 it
        // would be 0.25 and is raised to the floor.
        private Polygon polyArrow(Polygon inputPoly) {
            if (inputPoly == null || inputPoly.Points.Length < 2) {
                return null;
            }

            Polygon arrow = new Polygon();
            arrow.Closed = true;

			double magXY = (10/gallery.ScaleFactor);
            if (gallery.TracksController.ShowThinTrack) {
                magXY = Math.Max(magXY, .5);
            } else {
                magXY = Math.Max(magXY, 2.0);
            }
            // The arrow takes the preview polygon's colour, or red when there is no preview
            // polygon.
            if (this.trajEditData.EditPoly != null) {
                arrow.Closed = true;
				arrow.Color = this.trajEditData.EditPoly.Color;
				arrow.Fill = new SolidBrush(this.trajEditData.EditPoly.Color);
				arrow.FillOpacity = .99999f;
            }else {
                arrow.Closed = true;
                arrow.Color = Color.Red;
                arrow.Fill = new SolidBrush(Color.Red);
                arrow.FillOpacity = .99999f;
            }

            PointF trail = inputPoly.EndPoint;
            PointF previousPt = inputPoly.Points[inputPoly.Points.Length - 2];

            SizeF vec = DrawUtil.GetVector(previousPt, trail);
            float mag = (float)DrawUtil.GetMag(vec);
            double ang = DrawUtil.GetAngle(vec);
            
            // The barbs sit at the segment angle plus and minus ARROW_ANGLE, so they lean back
            // from the tip.
            double ang1 = ARROW_ANGLE + ang;
            double ang2 = -ARROW_ANGLE + ang;


            double x1 = magXY * Math.Cos(ang1);
            double x2 = magXY * Math.Cos(ang2);
            double y1 = magXY * Math.Sin(ang1);
            double y2 = magXY * Math.Sin(ang2);

			PointF x1y1 = new PointF(trail.X + (float)x1, trail.Y + (float)y1);
			PointF x2y2 = new PointF(trail.X + (float)x2, trail.Y + (float)y2);
            // The tip is pushed a quarter of the barb length forward along the segment, so the
            // head extends just past the last point.
            double m1 = magXY/4 * Math.Cos(ang) + trail.X;
            double m2 = magXY/4 * Math.Sin(ang) + trail.Y;
            trail.X = (float)m1;
       		trail.Y = (float)m2;
			arrow.Add(trail);
			arrow.Add(x1y1);
			arrow.Add(x2y2);

            arrow.MinimumAnchorCover = Single.NaN;
            arrow.MinimumLineCover = Single.NaN;
			arrow.Pen = this.trajEditData.EditPoly.Pen;
			arrow.VertexStyle = this.trajEditData.EditPoly.VertexStyle;
            arrow.VertexStyle.Width = 1;
            arrow.VertexStyle.MinimumCover = Single.NaN;
            arrow.VertexStyle.MinimumLineCover = Single.NaN;

            return arrow;
        }
        // Replaces the last two vertices with pt2 and pt2 plus the offset, inside BeginUpdate and
        // EndUpdate so the change is applied as one update, and rebuilds the arrowhead.
        private void UpdateEditPolygon(PointF pt1, PointF pt2) {
			this.trajEditData.EditPoly.BeginUpdate();
			this.trajEditData.EditPoly.Pop();
			this.trajEditData.EditPoly.Pop();
			this.trajEditData.EditPoly.Add(pt2);
            this.trajEditData.EditPoly.Add(new PointF(pt2.X + EDITING_OFFSET_X, pt2.Y + EDITING_OFFSET_Y));
			this.trajEditData.EditPolyArrow = polyArrow(trajEditData.EditPoly);
			this.trajEditData.EditPoly.EndUpdate(true);
        }
		// Returns whether editing is allowed, showing a message box when it is not.
		public bool CurrentMaskIsValid() {
			if (this.ValidMaskToEdit) {
				return true;
            }
			MainForm.ShowMessageBox("Cannot edit tracks on RGB channel Masks.", "Cannot Edit",
				MessageBoxButtons.OK, MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1);
			return false;
		}
		// Selects the points between two points of the same trajectory; different trajectories or
		// a null end do nothing. The walk starts at the earlier point and takes later.T -
		// earlier.T steps through Successor, so with ends at 3 and 7 it selects frames 3, 4, 5 and
		// 6.
		public void AddSelectionRange(TrackView tv, Feature baseFeature, Feature featureToConnectTo) {
			if (baseFeature == null || featureToConnectTo == null ||
				baseFeature.TrajectoryHead != featureToConnectTo.TrajectoryHead) {
					return;
            }
			Feature earlier = (baseFeature.T < featureToConnectTo.T) ? baseFeature : featureToConnectTo;
			Feature later   = (baseFeature.T < featureToConnectTo.T) ? featureToConnectTo : baseFeature;

			Feature currentNode = earlier;
			List<Feature> currentNodeList = new List<Feature>();
			for (int i = 0; i < (later.T - earlier.T); i++) {
				currentNodeList.Add(currentNode);
				currentNode.Selected = true;
				currentNode = currentNode.Successor;
            }
			trackActions.addSelectedTrajList(currentNodeList, true);
		}
        // Unbinds from the frame, only when the active frame is the one bound: collapses the right
        // panel, resets the editing state, leaves track editing mode and forgets the frame, so the
        // next Init binds again.
        public override void Clear() {
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null) {
				return;
			}
			if (this.rFrame != null && this.rFrame == frame) {
				frame.SuspendLayout();
				frame.RightSidePanelExpanded = false;
				frame.ResumeLayout();
				ClearState();
				this.trajEditData.ResetAll();
				this.rFrame.SetTrackEditingMode(false);
				this.rFrame.Disposed -= HandleFrameDisposing;
				if (gallery != null && gallery.Model != null) {
					gallery.Model.TrackPointSelectionChanged -= Model_TrackPointSelectionChanged;
				}
				this.rFrame = null;
			}
        }

        // Adds the next point to the trajectory being created, extended or edited; it returns
        // false when no point to link from exists or another operation is running. The view must
        // be exactly one frame after the link point: with the link at frame 4 the point must go on
        // frame 5, and otherwise the frame jumps there (clamped to the last frame) and nothing is
        // added.
        private bool AddTrackPtToTrajectory(PointF mouseLoc, bool isLastFrame) {
            if (trajEditData.LinkFromTrackPt == null)
                return false;
            if (trajEditData.CurrOp != TrajectoryEditingOperations.CreateNewTrajectory &&
                    trajEditData.CurrOp != TrajectoryEditingOperations.ExtendTrajectory &&
                    trajEditData.CurrOp != TrajectoryEditingOperations.EditTrajectory) {
                return false;
            }
			int nextTimeFrame = (int)trajEditData.LinkFromTrackPt.Location.T + 1;
            if (rFrame.T != nextTimeFrame) {
                MainForm.Error("Must link to a track point at frame " + nextTimeFrame + ".");
				rFrame.T = (nextTimeFrame > activeFOV.BaseSpan - 1) ? activeFOV.BaseSpan - 1 : nextTimeFrame;
                return false;
            }
            bool retVal = false;
            // With no clicked track the point is created at the mouse; with one, the user may be
            // asked to link to it instead.
            if (trajEditData.MouseClickedTrajOverlay == null || trajEditData.MouseClickedTrajOverlay.Count == 0) {
                retVal = LinkToOpenTrackPt(mouseLoc, isLastFrame);
            } else {
                // Linking is offered only with snapping off and when the clicked track starts
                // after the tail of the edited trajectory.
                bool containsVisibleSwitch = TrajEditData.MouseClickedTrajOverlay.Count > 0 &&
                    !trackActions.SnapToTrajectories &&
					trajEditData.EditTraj.TrajectoryTail.T < TrajEditData.MouseClickedTrajOverlay[0].Feature.T;
				string message = "Would you like to link to the track point of (" + TrajEditData.MouseClickedTrajOverlay[0].Feature.Name +
                    ") at frame " + ((int)trajEditData.LinkFromTrackPt.Location.T + 1) + " ?\n\n" +
                    " (If No, a new track point will be created.)";
                if (containsVisibleSwitch && MessageBox.Show(message, "Edit Trajectory",
                        MessageBoxButtons.YesNo) == DialogResult.Yes) {
					// Only an EditTrajectory operation counts as editing an existing trajectory;
					// for create or extend, the new trajectory is first committed so the
					// connection acts on stored tracks.
					bool exisitingTraj = (trajEditData.CurrOp != TrajectoryEditingOperations.ExtendTrajectory &&
						!(trajEditData.CurrOp == TrajectoryEditingOperations.CreateNewTrajectory));
					if (!exisitingTraj) {
						TrackView newTraj = trajEditData.MouseClickedTrajOverlay[0];
                        TrackAddRemoveArgs args = new TrackAddRemoveArgs();
                        args.type = TrackEditActionType.Extend;
                        if (trajEditData.EditTraj != null) {
                            args.featureHeadsToAdd.Add(trajEditData.EditTraj.TrajectoryHead);
                            args.Track1Involved = trajEditData.EditTraj.TrajectoryHead;
                            args.EditTimeframe = (int)trajEditData.LinkFromTrackPt.Location.T + 1;
                        }
                        // Extending replaces the original trajectory, so it is listed for removal.
                        if (trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory && trajEditData.CurrOpTrajsToCut.Count > 0) {
                            args.completeFeatureToRemove.Add(trajEditData.CurrOpTrajsToCut[0].TrajectoryHead);
                        }
                        trackActions.OnCommit(args);
                        trajEditData.MouseClickedTrajOverlay.Add(newTraj);
						
                    }
					Image img = ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
					// Joins the edited tail to the clicked track; the gallery is refreshed when
					// the connection is refused.
					if (!trackActions.connectTrajectories(this.trajEditData.EditTraj.TrajectoryTail,
						trajEditData.MouseClickedTrajOverlay[0].Feature, exisitingTraj, img)) {
						this.gallery.Refresh();
					}
                    trajEditData.ResetAll();
                } else {
                    retVal = LinkToOpenTrackPt(mouseLoc, isLastFrame);
                    trajEditData.MouseClickedTrajOverlay.Clear();
                }
			}
			// Widens the range of frames touched by this edit to include the current frame.
			if (retVal) {
				trajEditData.FirstEditFrame = System.Math.Min(trajEditData.FirstEditFrame, rFrame.T);
                trajEditData.LastEditFrame = System.Math.Max(trajEditData.LastEditFrame, rFrame.T);
            }
            return retVal;
        }
        [DravoNia.Modeling.Documentation.Spec(1599)]
        private bool LinkToOpenTrackPt(PointF mouseLoc, bool isLastFrame) {
            Feature newTrackPt = SoftTracking.SoftTracking.CreateTrackPtAt(this.activeFOV, mouseLoc.X, mouseLoc.Y, this.rFrame.Z, this.rFrame.T);
            trajEditData.LinkFromTrackPt.Successor = newTrackPt;
            newTrackPt.Predecessor = trajEditData.LinkFromTrackPt;
            SoftTracking.SoftTracking.UpdateTrackPointState(false, isLastFrame, newTrackPt);
            trajEditData.LinkFromTrackPt = newTrackPt;
            trajEditData.LinkToTrackPt = null;
			PointF startPt = trajEditData.EditTraj.TrajectoryTail.XYLocation;
            UpdateEditPolygon(startPt, startPt);
            if (activeFOV != null && rFrame.T == activeFOV.BaseSpan - 1) {
                if (InSoftTrackingTeachingMode) {
                    UpdateAndShowContextMenu();
                    return true;
                } else {
                    TrackAddRemoveArgs args = new TrackAddRemoveArgs();
                    args.featureHeadsToAdd.Add(trajEditData.EditTraj.TrajectoryHead);
                    args.Track1Involved = trajEditData.EditTraj.TrajectoryHead;
                    args.type = TrackEditActionType.Create;
                    args.EditTimeframe = trajEditData.EditTraj.TrajectoryHead.T;
                    if (trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory) {
                        args.type = TrackEditActionType.Extend;
                        if (trajEditData.CurrOpTrajsToCut.Count > 0) {
                            args.completeFeatureToRemove.Add(trajEditData.CurrOpTrajsToCut[0].TrajectoryHead);
                        }
                    }
                    trackActions.OnCommit(args);
                    trajEditData.ResetEditing();
                }
            } else {
                AutoAdvance();
                // Start the snapping algorithm afresh to suit the new position
                if (trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory ||
                    trajEditData.CurrOp == TrajectoryEditingOperations.CreateNewTrajectory) {
                        if (this.trackActions.SnapToTrajectories) {
							Image img = ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
							if (img != null) {
								this.snapToLocations = SnapUtil.GetNearbyPeaks(SAMPLE_WIDTH, SAMPLE_HEIGHT, mouseLoc, img, this.gallery.Z, this.gallery.T);
								this.lastUpdatedSnapLocation = mouseLoc;
							}
                        }
                }
            }
            return true;
        }
        // Clears the edit unless no operation is running; it returns true in both cases.
        private bool CancelEditingOperation() {
            if (trajEditData.CurrOp == TrajectoryEditingOperations.None)
                return true;
            trajEditData.ResetEditing();
            return true;
        }
        // Starts a new trajectory at the last click when none is being edited. On the last frame
        // of the first field the one-point trajectory is committed straight away; otherwise the
        // view advances one frame for the next point.
        public void OnCreateNewTrajectory() {
            if (trajEditData.InEditingMode)
                return;
            if (!CheckActiveFOV(true))
                return;
            if (!CreateNewTrajectory(mouseClickLocation))
                return;
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame != null && frame.T == frame.FList.Fields[0].BaseSpan - 1) {
                TerminateEditedTrajectory();
            } else {
                AutoAdvance();
            }
            if (trajEditData.SelectedTrajOverlay != null && trajEditData.SelectedTrajOverlay.Count > 0) {
                trajEditData.SelectedTrajOverlay[0].UpdateView();
            }
            if (gallery != null) {
                gallery.Refresh();
            }
        }
        // Returns the "Trajectories" tag list that edits go to and reports its channel and mask
        // through the ref arguments; null when the field has no trajectories. The pair is cached
        // after the first call. The first search scans channels and masks from -1 upward and takes
        // the first non-empty list; failing that, the field's trajectories are copied into a new
        // list stored at channel 0, mask -1, or an empty list is stored there.
        private List<Feature> GetChannelMaskTrajectories(Field fov, ref int channelIndex, ref int maskIndex) {
            if (fov == null || !fov.HasTrajectories) {
                return null;
            }
            List<Feature> trajectories = null;
            if (trackChannelIndex == -1) {
                bool found = false;
                for (int c = -1; c < activeFOV.Channels.Count && !found; c++) {
                    for (int m = -1; m < fov.GetMasks(c).Length && !found; m++) {
                        trajectories = ImagingUtility.GetChannelMaskTagObject(fov, c, m, "Trajectories") as List<DravoNia.Imaging.Feature>;
                        if (trajectories != null && trajectories.Count > 0) {
                            found = true;
                            trackChannelIndex = c;
                            trackMaskIndex = m;
                        }
                    }
                }
                if (found) {
                    channelIndex = trackChannelIndex;
                    maskIndex = trackMaskIndex;
                    return trajectories;
                } 
                
                HashSet<Feature> hashedT = fov.GetTrajectories();
                if (hashedT != null && hashedT.Count > 0) {
                    trajectories = new List<Feature>(hashedT.Count);
                    foreach (Feature t in hashedT) {
                        trajectories.Add(t);
                    }
                    trackChannelIndex = 0;
                    trackMaskIndex = -1;
                    channelIndex = trackChannelIndex;
                    maskIndex = trackMaskIndex;
                    ImagingUtility.SetChannelMaskTagObject(fov, trackChannelIndex, trackMaskIndex, "Trajectories", trajectories);
                    //FOV tracks have been found, doesn't exist in Channel 0 with a NULL mask, go ahead and add it as so.
                    return trajectories;
                } else { // Create new track at channel 0, mask NULL
                    trajectories = new List<Feature>();
                    trackChannelIndex = 0;
                    trackMaskIndex = -1;
                    channelIndex = trackChannelIndex;
                    maskIndex = trackMaskIndex;
                    ImagingUtility.SetChannelMaskTagObject(fov, trackChannelIndex, trackMaskIndex, "Trajectories", trajectories);
                    return trajectories;
                }
            } else {
                // Once cached, the stored pair is read back without searching again.
                trajectories = ImagingUtility.GetChannelMaskTagObject(fov, trackChannelIndex, trackMaskIndex, "Trajectories") as List<Feature>;
                channelIndex = trackChannelIndex;
                maskIndex = trackMaskIndex;
                return trajectories;
            }
        }
        // Ends the trajectory being edited: marks every point Reserved, selects it in the object
        // explorer, commits it and resets the editing state and grid.
        public void OnEndTrajectory() {
            if (!trajEditData.InEditingMode)
                return;
            if (!CheckActiveFOV(true))
                return;
            SetModelBasedTrackingState(ModelBasedTrackingState.Reserved);
            System.Collections.Generic.List<IModel> objectsToSend = new List<IModel>();
			objectsToSend.Add(trajEditData.EditTraj);
            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = objectsToSend.ToArray();
            TerminateEditedTrajectory();
            this.trajEditData.ResetAll();
            this.trajEditData.SelectedTrajOverlay = null;
			this.trackPlot.update();
        }
        [DravoNia.Modeling.Documentation.Spec(1598)]
        public void OnMoveTrackPoint() {
            if (trajEditData.CurrOp == TrajectoryEditingOperations.MoveTrackPoint ||
                trajEditData.CurrOp == TrajectoryEditingOperations.CreateNewTrajectory ||
                trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory) {
                return;
            }
            if (!CheckActiveFOV(true))
                return;
            RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (frame == null) return;
			if (trajEditData.LastHoveredTrackView == null || !TrackEditUtil.trajectoryVisibleInFOV(gallery.TracksController,trajEditData.LastFeatureHovered)) {
				return;
            }
            trajEditData.LastFeatureMoved = TrackEditUtil.getClosestTrajPointWindow(mouseClickLocation, trajEditData.LastHoveredTrackView, TrackPointClickSize, gallery, frame);
            if(trajEditData.LastFeatureMoved == null || !TrackEditUtil.FeatureExistsInObjectManager(trajEditData.LastFeatureMoved.TrajectoryHead)) {
                return;
            }
            
			Feature toBeSplitTraj = trajEditData.LastFeatureMoved.TrajectoryHead;
			if (toBeSplitTraj == null) {
				return;
			}
			trajEditData.CurrOpTrajsToCut.Clear();
			Feature trajToUse = TrackEditUtil.CopyFullTrajectory(toBeSplitTraj, true, false);
			lastSnapPoint = (PointF)Point.Empty;
			PointF pt2;
            PointF currentPos = trajEditData.LastFeatureMoved.XYLocation;
            pt2 = new PointF(currentPos.X + EDITING_OFFSET_X, trajEditData.LastFeatureMoved.XYLocation.Y + EDITING_OFFSET_Y);
            CreateNewEditPolygon(trajEditData.LastFeatureMoved.XYLocation, pt2);

            trajEditData.CurrOpTrajsToCut.Add(toBeSplitTraj);
            trajEditData.EditTraj = trajToUse;
            // The frame of the moved point is kept so EndMoveTrackPoint can find the same point in
            // the copy and in the original.
            trajEditData.OperationTime = trajEditData.LastFeatureMoved.T;
			trajEditData.CurrOp = TrajectoryEditingOperations.MoveTrackPoint;
        }
        // Finishes a point move at the snap point or mouse position (Alt forces the mouse).
        // Dropping on another visible trajectory, without Alt, connects the original point to that
        // trajectory's nearest point; otherwise the point is relocated in the copy and a Move
        // commit swaps the copy in for the original.
        private void EndMoveTrackPoint() {
			Feature junctionPoint = trajEditData.EditTraj.GetTrajectoryPointAt(trajEditData.OperationTime);
			TrackAddRemoveArgs action = new TrackAddRemoveArgs();
			if (junctionPoint == null) {
				return;
			}
            RecognitionFrame framep = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
            if (framep == null) return;
			PointF toMove = PointF.Empty;
			if(lastSnapPoint != (PointF)Point.Empty && (Control.ModifierKeys & Keys.Alt) != Keys.Alt) {
                toMove = lastSnapPoint;
            } else {
                toMove = mouseClickLocation;
            }
			if (this.trajEditData.LastHoveredTrackView != null && (Control.ModifierKeys & Keys.Alt) != Keys.Alt &&
                        this.trajEditData.LastHoveredTrackView.Feature.TrajectoryHead != trajEditData.LastFeatureMoved.TrajectoryHead &&
                        TrackEditUtil.trajectoryVisibleInFOV(gallery.TracksController,trajEditData.LastFeatureHovered)) {
						Feature currentFeature = null;
						// Connecting uses the original trajectory's point, not the moved copy.
						junctionPoint = trajEditData.CurrOpTrajsToCut[0].GetTrajectoryPointAt(trajEditData.OperationTime);
						if (framep.TrajectoryWindowSize == -1) {
							currentFeature = TrackEditUtil.getClosestTrajPoint(toMove, trajEditData.LastHoveredTrackView);
						} else if (framep.TrajectoryWindowSize == 0) {
							currentFeature = TrackEditUtil.getClosestTrajPointWindow(toMove, trajEditData.LastHoveredTrackView, gallery.T - framep.T + 1, gallery.T + framep.T);
						} else {
							currentFeature = TrackEditUtil.getClosestTrajPointWindow(toMove, trajEditData.LastHoveredTrackView, gallery.T - framep.TrajectoryWindowSize + 1, gallery.T + framep.TrajectoryWindowSize);
						}
						// A connection needs a different trajectory and a later target point: a
						// point at frame 6 can connect to one at frame 9, but a drop on frame 5
						// does nothing.
						if (currentFeature != null && junctionPoint.TrajectoryHead.Name != currentFeature.TrajectoryHead.Name && junctionPoint.T < currentFeature.T) {
                            Image img = ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
							trajEditData.ResetEditing();
							trajEditData.CurrOpTrajsToAdd.Clear();
							trajEditData.CurrOpTrajsToCut.Clear();

							if (!trackActions.connectTrajectories(junctionPoint, currentFeature, true, img)) {
								this.gallery.Refresh();
							}
						}
			} else {
				junctionPoint.Location = FourCoord.FromXY(toMove.X, toMove.Y, junctionPoint.Location);
                SoftTracking.SoftTracking.UpdateTrackPointState(false, false, junctionPoint);
				action.completeFeatureToRemove.Add(trajEditData.CurrOpTrajsToCut[0].TrajectoryHead);
				action.featureHeadsToAdd.Add(trajEditData.EditTraj.TrajectoryHead);
				trajEditData.ResetEditing();
				trajEditData.CurrOpTrajsToAdd.Clear();
				trajEditData.CurrOpTrajsToCut.Clear();
				action.Track1Involved = junctionPoint.TrajectoryHead;
				action.EditTimeframe = (int)junctionPoint.Location.T;
                action.type = TrackEditActionType.Move;
                this.trackActions.OnCommit(action);
            }
			// Snap data and the moved point are cleared in every case, so the next move starts
			// fresh.
			snapToLocations.Clear();
			lastSnapPoint = (PointF)Point.Empty;
			this.trajEditData.LastFeatureMoved = null;
			this.gallery.Cursor = Cursors.Default;
		}
        #region Context Menu Options Click
        // Deletes the whole trajectory of the right-clicked view and resets the editing operation.
        public void OnDeleteTrajectory() {
            if (!CheckActiveFOV(true))
                return;
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame == null) {
                return;
            }

			if (this.trajEditData.LastRightClickedTrackView == null) {
				return;
            }
			TrackAddRemoveArgs args = new TrackAddRemoveArgs();
            args.type = TrackEditActionType.Delete;
			args.EditTimeframe = this.trajEditData.LastRightClickedTrackView.Feature.T;
			args.Track1Involved = this.trajEditData.LastRightClickedTrackView.Feature.TrajectoryHead;
			args.completeFeatureToRemove.Add(this.trajEditData.LastRightClickedTrackView.Feature.TrajectoryHead);
            this.trackActions.OnCommit(args);
            trajEditData.ResetEditing();
            trajEditData.CurrOp = TrajectoryEditingOperations.None;
        }
        // Connects three selected trajectories as parent and two children. There must be exactly
        // three distinct trajectory heads; the one whose tail ends earliest is the parent, the
        // first one found on a tie. The parent must have no children, the first child must start
        // one frame after the parent's tail, and both children must start together: a parent
        // ending at 12 with children starting at 13 passes, while children starting at 14 are
        // rejected.
        public void OnConnectLineage() {
            if (!CheckActiveFOV(true))
                return;
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame == null) {
                return;
            }
			if (trackActions.SelectedFeatures.Count == 0) {
				return;
            }
			List<Feature> selectedTrackHeadList = TrackEditUtil.GetTrajHeadList(this.trackActions.SelectedFeatures);
            if (selectedTrackHeadList.Count != 3) {
				MessageBox.Show("Please select 3 proper tracks to connect a linage.", "Lineage Error");
                return;
            }
            Feature parentCandidate = selectedTrackHeadList[0];
            foreach (Feature tr in selectedTrackHeadList) {
                if (tr.TrajectoryTail.T < parentCandidate.TrajectoryTail.T) {
                    parentCandidate = tr;
                }
            }
			selectedTrackHeadList.Remove(parentCandidate);
            Feature child1Candidate = selectedTrackHeadList[0];
            Feature child2Candidate = selectedTrackHeadList[1];

            if (parentCandidate.Child1 != null || parentCandidate.Child2 != null) {
				MessageBox.Show("Existing lineage connections exist.", "Lineage Error");
                return;
            }
            if (child1Candidate.TrajectoryHead.T - parentCandidate.TrajectoryTail.T != 1 || child1Candidate.TrajectoryHead.T != child2Candidate.TrajectoryHead.T) {
				MessageBox.Show("Ensure that:\nThe parent trajectory ends before the children start.\nThe child trajectories start at the same time.", "Lineage Error");
                return;
            }
			TrackAddRemoveArgs args = TrackEditUtil.connectLineage(parentCandidate, child1Candidate, child2Candidate);
            this.trackActions.OnCommit(args);
			this.trackPlot.update();
        }
        // Removes the lineage of the right-clicked trajectory; it needs a right-clicked view whose
        // feature has both children.
        public void OnDisconnectLineage() {
            if (!CheckActiveFOV(true))
                return;
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame == null) {
                return;
            }

			if (this.trajEditData.LastRightClickedTrackView == null) {
				return;
			}
			if (this.trajEditData.LastRightClickedTrackView == null ||
				this.trajEditData.LastRightClickedTrackView.Feature.Child1 == null ||
				this.trajEditData.LastRightClickedTrackView.Feature.Child2 == null) {
				return;
			}
			TrackAddRemoveArgs args = TrackEditUtil.disconnectLineage(this.trajEditData.LastRightClickedTrackView.Feature);
            this.trackActions.OnCommit(args);
        }
        // Deletes the selected points through TrackEditUtil.DeleteTrajectories, commits the result
        // and resets the editing state.
        public void OnDeletePoint() {
            if (!CheckActiveFOV(true))
                return; 
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame == null) {
                return;
            }
            if (trackActions.SelectedFeatures.Count == 0) {
                return;
            }
            TrackAddRemoveArgs args = TrackEditUtil.DeleteTrajectories(this.trackActions.SelectedFeatures);
            this.trackActions.OnCommit(args);
            trajEditData.ResetEditing();
            trackPlot.repaint();
            trajEditData.CurrOp = TrajectoryEditingOperations.None;
        }
        // Extends the trajectory of the first selected point. Its full trajectory is copied, the
        // view moves to the copy's tail frame, the preview starts from the tail, and the view
        // advances so the next click adds the following frame. The original is recorded for
        // removal so the commit replaces it with the extended copy.
        public void OnExtendTrack() {
            if (trajEditData.InEditingMode)
                return;
            if (!CheckActiveFOV(true))
                return;
			if (this.trackActions.SelectedFeatures == null || this.trackActions.SelectedFeatures.Count == 0) {
				return;
            }
			Feature head = this.trackActions.SelectedFeatures[0].TrajectoryTail;
            trajEditData.CurrOpTrajsToCut.Clear();
            trajEditData.CurrOpTrajsToCut.Add(head.TrajectoryHead);
			Feature tmpTraj = TrackEditUtil.CopyFullTrajectory(head.TrajectoryHead, true, true);
            Feature lastPt = tmpTraj.TrajectoryTail;
			MoveToFrame(lastPt.T);
            PointF pt2;
            PointF currentPos = lastPt.XYLocation;
            pt2 = new PointF(currentPos.X + EDITING_OFFSET_X, lastPt.XYLocation.Y + EDITING_OFFSET_Y);
            CreateNewEditPolygon(lastPt.XYLocation, pt2);
            trajEditData.AddEditedTrajectory(lastPt);
			trajEditData.LinkFromTrackPt = lastPt;
			trajEditData.UpdateTRange(this.rFrame.T);
            if (trajEditData.EditTraj == null) {
				trajEditData.EditTraj = lastPt;
            }
			if (trajEditData.EditPoly != null && trajEditData.EditPoly.Points != null) {
				if (trajEditData.EditPoly == null)
					trajEditData.EditPoly = new Polygon(trajEditData.EditPoly);
				trajEditData.EditPoly.Add(new PointF(trajEditData.EditPoly.Points[0].X, trajEditData.EditPoly.Points[0].Y));
            }
            AutoAdvance();
            trajEditData.CurrOp = TrajectoryEditingOperations.ExtendTrajectory;
            if (trajEditData.SelectedTrajOverlay != null && trajEditData.SelectedTrajOverlay.Count > 0) {
                trajEditData.SelectedTrajOverlay[0].UpdateView();
            }
            if (gallery != null) {
                gallery.Refresh();
            }
        }

        // Hides every clicked trajectory by sample ID, which can include more than the selected
        // points, then clears the selection and redraws.
        public void OnHideTrajectory() {
            if (trajEditData.InEditingMode)
                return;
            if (!CheckActiveFOV(true))
                return;
			if (this.trackActions.SelectedFeatures == null || this.trackActions.SelectedFeatures.Count == 0) {
				return;
            }
            List<TrackView> drawings = this.trajEditData.MouseClickedTrajOverlay;
            foreach (TrackView tracksView in drawings) {
                if (gallery != null && tracksView.Feature != null) {
                    gallery.TracksController.SampleIDsToHide.Add(tracksView.Feature.SampleID);
                }
            }
            this.trackActions.clearSelectedTrajectories(true);
            RefreshTrackViewsForActiveFOV();
        }

        // Clears the hidden-track list and redraws the edited field.
        public void OnUnhideTrajectory() {
            if (gallery != null && gallery.TracksController != null) {
                gallery.TracksController.SampleIDsToHide.Clear();
                RefreshTrackViewsForActiveFOV();
            }
        }
        #endregion

        // Commits the trajectory being edited, as Extend replacing the original when extending and
        // as Create otherwise, then moves back: to the first edited frame in teaching mode, or one
        // frame back (frame 20 becomes 19).
        private void TerminateEditedTrajectory() {
            if (trajEditData.InEditingMode) {
                TrackAddRemoveArgs args = new TrackAddRemoveArgs();
                if (trajEditData.EditTraj != null) {
                    args.featureHeadsToAdd.Add(trajEditData.EditTraj.TrajectoryHead);
                    args.EditTimeframe = trajEditData.EditTraj.TrajectoryHead.T;
                } args.type = TrackEditActionType.Create;
                if (trajEditData.CurrOp == TrajectoryEditingOperations.ExtendTrajectory) {
                    args.type = TrackEditActionType.Extend;
                    if (trajEditData.CurrOpTrajsToCut.Count > 0) {
                        args.completeFeatureToRemove.Add(trajEditData.CurrOpTrajsToCut[0].TrajectoryHead);
                    }
                }
                trackActions.OnCommit(args);
                trajEditData.ResetEditing();
                if (InSoftTrackingTeachingMode) {
                    MoveToFrame(trajEditData.FirstEditFrame);
                } else {
					MoveToFrame(rFrame.T - 1);
				}
			}
		}
		
		// Makes sure the edited field matches the clicked view. With no edited field and setNew,
		// it takes the field at the clicked index (index 0 when nothing was clicked and the
		// gallery has items). With one already set it returns true only if the clicked view still
		// shows it, so a click in a view of another field blocks editing until a model change
		// resets the field.
		private bool CheckActiveFOV(bool setNew) {
            if (activeFOV == null) {
                if (setNew) {
					if (gallaryViewIndex == -1) {
						if (gallery.ItemCount > 0) {
							gallaryViewIndex = 0;
						}
					}
					if (gallaryViewIndex >= 0) {
						Field nextNewFov = gallery.Items[this.gallaryViewIndex];
						if (nextNewFov != null) {
							activeFOV = nextNewFov;
							return true;
						}
					}
				}
            } else {
				if (gallaryViewIndex >= 0) {
					Field tmpFov = gallery.Items[this.gallaryViewIndex];
					if (tmpFov == activeFOV) {
						return true;
                    }
				}
            }
            return false;
        }
        // Starts a trajectory with one point at the mouse on the current frame, refusing while
        // another trajectory is edited or trimmed. The point is created without adding it to the
        // field; the commit adds it later. Its label is unique within the edited tag list, and its
        // name is "Track New" followed by the label.
        private bool CreateNewTrajectory(PointF mouseLoc) {
            if (trajEditData.InEditingMode || trajEditData.CurrOp == TrajectoryEditingOperations.TrimTrajectory) {
                Msg.Error("Failed to create a new trajectory, because a trajectory is being edited.");
                return false;
            }
			if (activeFOV != null && rFrame.T == activeFOV.BaseSpan) {
				Msg.Error("Could not created a new trajectory at the last frame.");
				return false;
			}
            int maskIndex = -1;
            int channelIndex = 0;
            Feature traj = null;
            traj = SoftTracking.SoftTracking.CreateTrackPtWithoutAddingToFOV(this.activeFOV, mouseLoc.X, mouseLoc.Y, this.rFrame.Z, this.rFrame.T);
            traj.TrajectoryHead.Label = TrackEditUtil.GetUniqueNewTrackLabel(GetChannelMaskTrajectories(activeFOV, ref channelIndex, ref maskIndex));
            traj.Name = "Track New " + traj.TrajectoryHead.Label.ToString();
            trajEditData.LinkFromTrackPt = traj;
            trajEditData.LinkToTrackPt = null;
            SoftTracking.SoftTracking.UpdateTrackPointState(true, false, traj);
			trajEditData.AddEditedTrajectory(traj);
			trajEditData.UpdateTRange(this.rFrame.T);
            if (trajEditData.EditTraj == null) {
				trajEditData.EditTraj = traj;
            }
            // The mask and channel images are tagged on the new trajectory; trackCommitHandler
            // later looks up the mask to find which tag list receives it.
            Image theMaskImage = ImagingUtility.GetMask(gallery.ActiveFov, channelIndex, maskIndex);
            Image theChannelImage = ImagingUtility.GetChannel(gallery.ActiveFov, gallery.ActiveChannel);
            if (theMaskImage != null) {
                traj.Tags["Mask"] = theMaskImage;
                traj.Tags["MaskID"] = theMaskImage.ID;
            }
            if (theChannelImage != null) {
                traj.Tags["ChannelImg"] = theChannelImage;
            }
            PointF pt2;
            {
                PointF currentPos = traj.XYLocation;
                pt2 = new PointF(currentPos.X + EDITING_OFFSET_X, traj.XYLocation.Y + EDITING_OFFSET_Y);
                CreateNewEditPolygon(traj.XYLocation, pt2);

                // The extra vertex copying the first point becomes the moving end that OnMouseMove
                // updates.
                if (trajEditData.EditPoly != null && trajEditData.EditPoly.Points != null) {
                    if (trajEditData.EditPoly == null)
                        trajEditData.EditPoly = new Polygon(trajEditData.EditPoly);
                    trajEditData.EditPoly.Add(new PointF(trajEditData.EditPoly.Points[0].X, trajEditData.EditPoly.Points[0].Y));
                }
                trajEditData.CurrOp = TrajectoryEditingOperations.CreateNewTrajectory;
                return true;
            }
        }
        // Moves the view one frame forward unless it is on the last frame of the first field, and
        // widens the edited frame range.
        private void AutoAdvance() {
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
			if (frame != null && frame.T < frame.FList.Fields[0].BaseSpan - 1) {
                frame.T++;
                trajEditData.UpdateTRange(frame.T);
            }
        }
        // Jumps to frame T only when 0 <= T < BaseSpan - 1 of the first field; with BaseSpan 50,
        // frames 0 to 48 are accepted and other values are ignored.
        private void MoveToFrame(int T) {
            RecognitionFrame frame = this.gallery.FindForm() as RecognitionFrame;
            if (frame != null && T >= 0 && T < frame.FList.Fields[0].BaseSpan - 1) {
                frame.T = T;
                trajEditData.UpdateTRange(frame.T);
            }
        }
        private void CalculateEditedTrajsMeasurements() {
            if (trajEditData.EditedTrajs.Count == 0)
                return;
			if (gallaryViewIndex < 0) {
                return;
            }
			Feature[] editedTrajs = trajEditData.EditedTrajs.ToArray();
			int currChannel = this.trackChannelIndex;
        }
        // Chooses the measurement names: the first trajectory that has both series and stat
        // measurements supplies them; otherwise each empty set falls back to the default
        // template's "DEFAULT" selection, with interned strings. The result is stored in the
        // fields and the ref arguments, and the method returns true every time.
        bool GetSelectedMeasurements(Field fov, ref string[] objectMeasures, ref string[] trajectoryMeasures) {
            string[] selectedSeriesMeasurements = null;
            string[] selectedStatMeasurements = null;
            foreach (Feature traj in fov.GetTrajectoriesArray()) {
                selectedStatMeasurements = DataManager.Instance.GetStatMeasures(traj);
                selectedSeriesMeasurements = DataManager.Instance.GetSeriesMeasures(traj);
                if (selectedSeriesMeasurements != null && selectedSeriesMeasurements.Length != 0 &&
                    selectedStatMeasurements != null && selectedStatMeasurements.Length != 0) {
                    break;
                }
            }
            if (selectedSeriesMeasurements == null || selectedSeriesMeasurements.Length == 0) {
                TrackingMeasurementTemplate template = SoftTrackingMeasurementsCalculator.GetDefaultMeasurementConfig();
                Wintellect.PowerCollections.Set<string> templateSet = template.GetSelectedFullNames("Track Point Measurements", new string[] { "DEFAULT" });
                selectedSeriesMeasurements = new string[templateSet.Count];
                int measurementIndex = 0;
                foreach (string item in templateSet) {
                    selectedSeriesMeasurements[measurementIndex] = string.Intern(item);
                    measurementIndex++;
                }
            }
            if (selectedStatMeasurements == null || selectedStatMeasurements.Length == 0) {
                TrackingMeasurementTemplate template = SoftTrackingMeasurementsCalculator.GetDefaultMeasurementConfig();
                Wintellect.PowerCollections.Set<string> templateSet = template.GetSelectedFullNames("Trajectory Measurements", new string[] { "DEFAULT" });
                selectedStatMeasurements = templateSet.ToArray();
                for (int i = 0; i < selectedStatMeasurements.Length; i++) {
                    selectedStatMeasurements[i] = string.Intern(selectedStatMeasurements[i]);
                }
            }
            trackPtMeasures = selectedSeriesMeasurements;
            this.trajectoryMeasures = selectedStatMeasurements;
            objectMeasures = selectedSeriesMeasurements;
            trajectoryMeasures = selectedStatMeasurements;
            return true;
        }

        // Computes measurements for the edited trajectories on channel 0 of the field. Every frame
        // from the earliest head to the latest tail is passed through the algorithm with start and
        // end flags; heads at 5 and 8 with tails at 20 and 15 give frames 5 to 20, a 16-step job.
        // Then each trajectory's per-frame values and its trajectory stats are stored, and the
        // field's trajectory list is written back to the tag.
        public void CalculateEditedTrajsMeasurements(Feature[] editedTrajs, Field theFOV, int channelIndex, int maskIndex,
            int diffusionWinSize, int refDirectionAngle, IJobController controller) {
            SoftTrackingDataWrapper trajs = new SoftTrackingDataWrapper();
            SVCellAlgInterfaceWrapper.CombineTrajectories(editedTrajs, trajs);
            Image channelImage = ImagingUtility.GetChannel(theFOV, 0);
            if (channelImage == null) {
                return;
            }
            int currChannel = 0;
            FENDEVO.SVImage im = null;
            int intervalFrames = 1;
            int windowPrevFrames = 10;
            int windowNextFrames = 10;
            int intAlpha = 0;
            int sampleFrames = theFOV.BaseSpan;
            int countPerStep = 1;
            // A window size tag on the first trajectory sets both the previous- and next-frame
            // windows, replacing the default of 10.
            if (editedTrajs[0].Tags.Contains("windSampleSize")) {
                windowPrevFrames = Convert.ToInt32(editedTrajs[0].Tags["windSampleSize"]);
                windowNextFrames = Convert.ToInt32(editedTrajs[0].Tags["windSampleSize"]);
            }
            int minFrame = Int32.MaxValue;
            int maxFrame = Int32.MinValue;
            foreach (Feature track in editedTrajs) {
                if (minFrame > (int)track.TrajectoryHead.Location.T) {
                    minFrame = (int)track.TrajectoryHead.Location.T;
                }
                if (maxFrame < (int)track.TrajectoryTail.Location.T) {
                    maxFrame = (int)track.TrajectoryTail.Location.T;
                }
            }
            using (IJob job = controller.StartJob(maxFrame - minFrame + 1, "Calculating measurements...")) {
                for (int sampleFrame = minFrame; sampleFrame <= maxFrame; sampleFrame += countPerStep) {
                    Msg.Write("Calculate measurements for frame " + sampleFrame + "\n");
                    byte[] imageData = null;
                    // Pixels are read frame by frame and wrapped in an image that is disposed
                    // after each step, so only one frame's image is held at a time.
                    imageData = channelImage.GetPixels(currChannel, sampleFrame, true);
                    im = new FENDEVO.SVImage(imageData, channelImage.Width, channelImage.Height);
                    bool startFrame = (sampleFrame == minFrame);
                    bool endFrame = (sampleFrame == maxFrame);
                    SVCellAlgInterfaceWrapper.SoftTrackCalTrajMeas(im, trajs, sampleFrame, startFrame, endFrame,
                        intervalFrames, windowPrevFrames, windowNextFrames,
                        3, 5);
                    if (im != null) {
                        im.Dispose();
                    }
                    job.Advance();
                }
            }

            #region Save the measurements for the trajectories, and display them in the UI.
            string[] selectedSeriesMeasurements = null;
            string[] selectedStatMeasurements = null;

            bool result = GetSelectedMeasurements(theFOV, ref selectedSeriesMeasurements, ref selectedStatMeasurements);
            if (!result) {
                return;
            }
            int[] rowIndices = new int[selectedSeriesMeasurements.Length];
            int[] colIndices = new int[selectedStatMeasurements.Length];
            
            for (int i = 0; i < rowIndices.Length; i++) {
                rowIndices[i] = i;
            }
            for (int i = 0; i < colIndices.Length; i++) {
                colIndices[i] = i;
            }

            SoftTrackingTrajectory[] currTrajs = trajs.Trajectories;
            int idx = 0;
            for (int i = 0; i < editedTrajs.Length; i++) {
                Msg.Write("Save measurements for trajectory " + i + "\n");
                Feature currTrajHead = editedTrajs[i];
                Feature currTrajTail = editedTrajs[i].TrajectoryTail;
                int startFrame = (int)currTrajHead.Location.T;
                int endFrame = (int)currTrajTail.Location.T;
                SoftTrackingTrajectory currTraj = currTrajs[i];

                // The row index restarts for each trajectory; with a step of 1 it equals t -
                // startFrame, so row 0 is the head frame.
                idx = 0;
                int trackPointsNum = endFrame - startFrame + 1;
                double[,] valMatrix = new double[trackPointsNum, selectedSeriesMeasurements.Length];

                for (int t = startFrame; t <= endFrame; t += intervalFrames) {
                    double[] tmpVal = SoftTrackingMeasurementsCalculator.CalculateTrackPointMeasurements(currTraj, idx, selectedSeriesMeasurements, diffusionWinSize, refDirectionAngle);
                    Feature trackPoint = currTrajHead.GetTrajectoryPointAt(t);
                    for (int i_row = 0; i_row < rowIndices.Length; i_row++) {
                        int rowIndex = rowIndices[i_row];
                        if (rowIndex >= 0) {
                            // Values missing from the returned array leave that cell at 0.
                            try {
                                valMatrix[idx, rowIndex] = tmpVal[rowIndex];
                            } catch {
                            }
                        }
                    }
                    
                    idx += intervalFrames;
                }
                int objectID = DataManager.Instance.AcquireSampleID(currTrajHead);
                ZTRange range = new ZTRange(startFrame, endFrame);
                DataManager.Instance.AddSeries(selectedSeriesMeasurements, objectID, range, valMatrix);
                
                // Save the trajectory measurements
                double[] trajectoryResults = SoftTrackingMeasurementsCalculator.CalculateTrajectoryMeasurements(currTraj, selectedStatMeasurements, refDirectionAngle);
                DataManager.Instance.AddStats(selectedStatMeasurements, objectID, TrackingMeasurementTemplate.GetSubset(trajectoryResults, selectedStatMeasurements.Length,colIndices));
            }
            rFrame.InitDataControls();
            Feature[] trajectories = theFOV.GetTrajectoriesArray();
            if (trajectories != null && trajectories.Length > 0) {
                List<Feature> trajList = new List<Feature>();
                trajList.AddRange(trajectories);
                ImagingUtility.SetChannelMaskTagObject(theFOV, channelIndex, maskIndex, "Trajectories", trajList);
            }
            #endregion
        }

        // Stores basic measurements for new trajectories: X, Y and Z per point as series, plus
        // Total Time, First Frame and Last Frame as stats. A trajectory from frame 3 to frame 7
        // has 5 rows and stats [5, 3, 7]. The matrix has one row per frame between head and tail
        // while the walk follows Successor, so one point per frame is expected.
        public void AddDefaultTrajsMeasurements(List<Feature> newTrajs) {
            if (newTrajs == null || newTrajs.Count == 0)
                return;
            string[] measurementSeriesNames = { "X", "Y", "Z" };
            string[] measStatNameList = { "Total Time", "First Frame", "Last Frame" };
            int measurementSeriesNameIndX = -1, measurementSeriesNameIndY = -1, measurementSeriesNameIndZ = -1;
            for (int i = 0; i < measurementSeriesNames.Length; i++) {
                if (measurementSeriesNames[i].Equals("X")) { measurementSeriesNameIndX = i; }
                if (measurementSeriesNames[i].Equals("Y")) { measurementSeriesNameIndY = i; }
                if (measurementSeriesNames[i].Equals("Z")) { measurementSeriesNameIndZ = i; }
            }
            //Fill in the Frame measurements stat.
            int measStatNameIndTotalTime = -1, measStatNameIndFirstFrame = -1, measStatNameIndLastFrame = -1;
            for (int i = 0; i < measStatNameList.Length; i++) {
                if (measStatNameList[i].Equals("Total Time")) { measStatNameIndTotalTime = i; }
                if (measStatNameList[i].Equals("First Frame")) { measStatNameIndFirstFrame = i; }
                if (measStatNameList[i].Equals("Last Frame")) { measStatNameIndLastFrame = i; }
            }
            // The stat array is shared, but all three slots are rewritten for each trajectory
            // before being stored.
            double[] trajStatValues = new double[measStatNameList.Length];
            foreach (Feature traj in newTrajs) {
				int startFrame = traj.TrajectoryHead.T;
				int endFrame = traj.TrajectoryTail.T;
                int trajLength = endFrame - startFrame + 1;
                Feature tmpPt = traj.TrajectoryHead;
                double[,] valMatrix = new double[trajLength, measurementSeriesNames.Length];
                int index = 0;

                while (tmpPt != null) {
                    if (measurementSeriesNameIndX >= 0) {
                        valMatrix[index, measurementSeriesNameIndX] = tmpPt.Location.X;
                    }
                    if (measurementSeriesNameIndY >= 0) {
                        valMatrix[index, measurementSeriesNameIndY] = tmpPt.Location.Y;
                    }
                    if (measurementSeriesNameIndZ >= 0) {
                        valMatrix[index, measurementSeriesNameIndZ] = tmpPt.Location.Z;
                    }

                    tmpPt = tmpPt.Successor;
                    index++;
                }
                int objectID = DataManager.Instance.AcquireSampleID(traj);
                ZTRange range = new ZTRange(startFrame, endFrame);
                DataManager.Instance.AddSeries(measurementSeriesNames, objectID, range, valMatrix);
                if (measStatNameIndTotalTime >= 0) {
                    trajStatValues[measStatNameIndTotalTime] = trajLength;
                }
                if (measStatNameIndFirstFrame >= 0) {
                    trajStatValues[measStatNameIndFirstFrame] = startFrame;
                }
                if (measStatNameIndLastFrame >= 0) {
                    trajStatValues[measStatNameIndLastFrame] = endFrame;
                }
                DataManager.Instance.AddStats(measStatNameList, objectID, trajStatValues);
            }
        }
        // Removes a trajectory, from its head on, from the field and from ObjectManager; nothing
        // happens when the field has no trajectory list.
        private void RemoveTrajectory(Feature trajToRemove) {
            if (trajToRemove == null) {
                return;
            }
            Feature root = trajToRemove.TrajectoryHead;
            int channelIndex = 0;
            int maskIndex = -1;
            List<Feature> trajectories = GetChannelMaskTrajectories(activeFOV, ref channelIndex, ref maskIndex);
            if (trajectories == null) {
                return;
            }
            List<Feature> trajsInTheSameSeries = RemoveTrajectoryFromFOV(root);
            ObjectManager.Instance.Remove(trajsInTheSameSeries);
        }

        // Collects the head and every successor, removes them from their field as one batch and
        // returns them; the list is empty when the trajectory has no field.
        private List<Feature> RemoveTrajectoryFromFOV(Feature traj) {
            List<Feature> trajsInTheSameSeries = new List<Feature>();
            if (traj != null && traj.Field != null) {
                Feature tmp = traj;
                while (tmp != null) {
                    trajsInTheSameSeries.Add(tmp);
                    tmp = tmp.Successor;
                }
                traj.Field.RemoveObject(trajsInTheSameSeries.ToArray());
            }
            return trajsInTheSameSeries;
        }
		#region TrackEdit Events
        // Mirrors the grid selection into the object explorer, redraws the last tracks view and
        // updates the 3D view.
        protected void selectionChangedHandler(object sender, TrackSelectionArgs e) {
			MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = TrackEditUtil.TrajListToIModelArray(trackActions.SelectedFeatures);
            List<Feature> featuresTrajHeads = new List<Feature>(TrackEditUtil.GetTrajHeadList(e.newFeaturesSelected));
            featuresTrajHeads.AddRange(TrackEditUtil.GetTrajHeadList(e.featuresDeselected));
			FieldTracksController controller = (gallery != null) ? gallery.TracksController : null;
            if (controller.LastView != null) {
                controller.LastView.Update(true);
            }
            SyncSelectionWithVolumeRenderer();
        }

        // Updates only the track selection in the 3D renderer, and only in 3D view mode.
        private void SyncSelectionWithVolumeRenderer() {
            if (rFrame.CurrentViewMode == ViewMode.ThreeDimensional && rFrame.Viewer.VolumeRenderer != null) {
                rFrame.Viewer.VolumeRenderer.UpdateTrackDataSelection();
            }
        }

        // Refreshes the track data in the 3D renderer, and only in 3D view mode.
        private void SyncWithVolumeRenderer() {
            if (rFrame.CurrentViewMode == ViewMode.ThreeDimensional && rFrame.Viewer.VolumeRenderer != null) {
                rFrame.Viewer.VolumeRenderer.UpdateTrackDataProtected();
            }
        }

        // Applies a committed edit. Lineage chart repainting is paused while removed trajectories
        // leave the field and ObjectManager and new heads are imported into the right tag lists
        // and selected; then views, tags, grid, history and the 3D view are updated. Removal runs
        // before adding, so a replaced trajectory is gone before its copy comes in.
        private void trackCommitHandler(object sender, EventArgs e) {
            if (rFrame != null && rFrame.LineageChart != null) {
                rFrame.LineageChart.RepaintingEnabled = false;
            }
            trackHasBeenEdited = true;
            TrackAddRemoveArgs trackActionArgs = (e as TrackAddRemoveArgs);
			if (trackActionArgs.completeFeatureToRemove != null) {
				foreach (Feature trajT in trackActionArgs.completeFeatureToRemove) {
					RemoveTrajectory(trajT);
				}
				this.trackActions.clearSelectedTrajectories(true);
            }
			if (trackActionArgs.featureHeadsToAdd != null && trackActionArgs.featureHeadsToAdd.Count > 0) {
                int channel = 0;
                int mask = -1;
                // Called for its side effect of resolving and caching the edited tag list, which
                // also supplies the labels used for unnamed new heads.
                List<Feature> selectedFOVTrajs = GetChannelMaskTrajectories(activeFOV, ref channel, ref mask);
				int remChannel = 0;
				int remMask = -1;
                // The first removed trajectory that has a mask gives the default channel and mask,
                // so a replacement goes back to its original list.
                foreach (Feature traj in trackActionArgs.completeFeatureToRemove) {
                    Image m = traj.Tags.Contains("Mask") ? traj.Tags["Mask"] as Image : null;
                    if (m != null) {
                        ImagingUtility.LookupChannelMaskIndices(activeFOV, m.ID, ref remChannel, ref remMask);
                        break;
                    }
                }
                    foreach (Feature traj in trackActionArgs.featureHeadsToAdd) {
						int currChannel = remChannel;
						int currMask = remMask;
					// New heads are tagged as edited.
					if (traj.Tags != null && !traj.Tags.Contains("TrackEdited")) {
                        traj.Tags.Add("TrackEdited", true);
                    }
                    // A head with an empty name is given a unique label, a matching name and a
                    // colour derived from its label.
                    if (traj.TrajectoryHead.Name == "") {
                        traj.TrajectoryHead.Label = TrackEditUtil.GetUniqueNewTrackLabel(selectedFOVTrajs);
                        traj.TrajectoryHead.Name = "Track New " + traj.TrajectoryHead.Label.ToString();
                        traj.TrajectoryHead.Color = DravoNia.Utility.DrawUtil.GetRandomColor(traj.TrajectoryHead.Label);
                    }
                    // A head's own mask tag overrides the default channel and mask taken from the
                    // removed trajectory.
                    Image maskIm = traj.Tags.Contains("Mask") ? traj.Tags["Mask"] as Image : null;
                    if (maskIm != null) {
                        ImagingUtility.LookupChannelMaskIndices(activeFOV, maskIm.ID, ref currChannel, ref currMask);
                    }
                    List<Feature> selectedTracks = ImagingUtility.GetChannelMaskTagObject(activeFOV, currChannel,currMask, "Trajectories") as List<Feature>;
                    // The trajectory is imported only when the target tag list exists.
                    if (selectedTracks != null) {

						ObjectManager.Instance.Import(traj);
                        selectedTracks.Add(traj);
						ImagingUtility.SetChannelMaskTagObject(activeFOV, currChannel, currMask, "Trajectories", selectedTracks);
                    }
                }
                this.trackActions.addSelectedTrajList(trackActionArgs.featureHeadsToAdd, true);
            }

            // Added labels include lineage descendants. Deleted labels leave out any label that is
            // re-added, so a replaced trajectory keeps its view and only gets a new model.
            List<int> labelsAdded = new List<int>();
                labelsAdded = getLabelAddedListWithTreeInvolved(trackActionArgs.featureHeadsToAdd);
            List<int> labelsDeleted = new List<int>();
			foreach (Feature trajT in trackActionArgs.completeFeatureToRemove) {
                    if (!labelsAdded.Contains(trajT.Label)) {
                        labelsDeleted.Add(trajT.Label);
                    }

            }
            UpdateTrackViewLabels(labelsAdded, labelsDeleted);
            SyncChannelTagsForTrajectories();
            trackPlot.update();
            if (rFrame != null && rFrame.LineageChart != null) {
                rFrame.LineageChart.RepaintingEnabled = true;
                if (trackActions.SelectedFeatures.Count > 0) {
                    rFrame.LineageChart.ForceUpdate();
                }
            }
            // When no track was named, the first added head is used for history.
            if (trackActionArgs.Track1Involved == null) {
                if (trackActionArgs.featureHeadsToAdd != null && trackActionArgs.featureHeadsToAdd.Count > 0) {
                    trackActionArgs.Track1Involved = trackActionArgs.featureHeadsToAdd[0].TrajectoryHead;
                }
            }
            TrackEditUtil.FillOutHistory(this.gallery, trackActionArgs);
            TrackEditUtil.addHistory(gallery.ActiveFov, trackActionArgs);
            SyncWithVolumeRenderer();


        }

        // Gathers the labels of every trajectory in the lineage trees of the given heads: each
        // head's Root and all its descendants, each once.
        private List<int> getLabelAddedListWithTreeInvolved(List<Feature> featureHeads) {
            List<int> labelsAdded = new List<int>();
            List<Feature> tracks = new List<Feature>();
            foreach (Feature featInList in featureHeads) {
                addChildren(featInList.Root, tracks);
            }
            foreach (Feature root in tracks) {
                labelsAdded.Add(root.Label);
            }
            return labelsAdded;
        }

        // Pre-order walk over Child1 and Child2; a node already in the list stops the walk, so
        // shared nodes are visited once.
        private void addChildren(Feature root, List<Feature> featureList) {
			if (root == null || featureList.Contains(root)) {
                return;
            }
			featureList.Add(root);
			this.addChildren(root.Child1, featureList);
			this.addChildren(root.Child2, featureList);
        }

        #endregion
        // Syncs the active field's track views with label changes. A view whose label was added
        // gets the current track as its model, and that label is taken off the list, so only
        // labels left over get new views; views of removed labels are detached and disposed. The
        // caller's added list is modified.
        public void UpdateTrackViewLabels(List<int> labelsAdded, List<int> labelsRemoved) {
            if (labelsAdded == null || labelsRemoved == null) {
                return;
            }
            int found = 0;
            FieldTracksController trackController = gallery.TracksController;
            List<TrackView> removedViews = new List<TrackView>();

            foreach (FieldTracksView view in trackController.List) {
                if (view != null && view.Fov == this.activeFOV) {
                    foreach (TrackView drawingTrajectory in view.List) {
                        found++;
                        // A view without a feature gets label 0.
                        int label0 = drawingTrajectory.Feature == null ? 0 : drawingTrajectory.Feature.TrajectoryHead.Label;
                        if (labelsAdded.Contains(label0)) {
                            var track0 = DataManager.Instance.GetTrackByLabel(drawingTrajectory.Feature.TrajectoryHead.Field.ID, label0);
                            drawingTrajectory.Model = track0;
                            drawingTrajectory.UpdateView();
                            labelsAdded.Remove(label0);
                        } else if (labelsRemoved.Contains(label0)) {
                            removedViews.Add(drawingTrajectory);
                        }
                    }
                    foreach (TrackView view0 in removedViews) {
                        found++;
                        view.Remove(view0);
                        view0.Dispose();
                    }
                    foreach (int label1 in labelsAdded) {
                        Feature traj = DataManager.Instance.GetTrackByLabel(this.activeFOV.ID, label1) as Feature;
                        if (traj != null) {
                            TrackView trajView = new TrackView(traj);
                            view.Add(trajView);
                            view.Update(trajView, true);
                            found++;
                        }
                    }
                    // The counter goes up for each view scanned, removed or added, so ShowTracks
                    // runs when exactly one step happened, for example when a field with no views
                    // gains its first track.
                    if (found == 1) {
                        ShowTracks();
                    }
                    break;
                }
            }
            if (gallery != null) {
                gallery.Refresh();
            }
        }

        // Converts views to their trajectory-head labels and forwards them; a null list counts as
        // empty.
        public void UpdateTrackViewLabels(List<TrackView> tracksAdded, List<TrackView> tracksRemoved) {
            List<int> labelsAdded = new List<int>();
            List<int> labelsRemoved = new List<int>();
            if (tracksAdded != null) {
                foreach (TrackView t in tracksAdded) {
                    labelsAdded.Add(t.Feature.TrajectoryHead.Label);
                }
            }
            if (tracksRemoved != null) {
                foreach (TrackView t in tracksRemoved) {
                    labelsRemoved.Add(t.Feature.TrajectoryHead.Label);
                }
            }
            UpdateTrackViewLabels(labelsAdded, labelsRemoved);
        }
	}
	#endregion
}

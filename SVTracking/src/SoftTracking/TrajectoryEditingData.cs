/*
 * Holds the state of one interactive trajectory-editing session: the current and previous
 * operation, the trajectory and polygons being edited, the selection and hover overlays, the link
 * endpoints, de-duplicated lists of edited, removed, added and cut trajectories, and the span of
 * frames touched. Callers read and write most of this through plain properties.
 * StartTrackEditingSection turns editing on and StopTrackEditingSection turns it off after
 * ResetAll. ResetEditing drops only the edit in progress, while ResetAll also clears operations,
 * the selection overlay, the edited and removed lists, the display list and the frame span.
 * UpdateTRange widens that span as frames are edited.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Syncfusion.Windows.Forms.Grid;

using SVCell.SVGraphics;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;

using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Mining.CoreModel;

namespace ValbeVio.SVTracking.SoftTracking
{
	public class TrajectoryEditingData
	{
		protected bool editingEnabled;

		protected TrajectoryEditingOperations currOp;
		protected TrajectoryEditingOperations prvsOp;
		protected TrajectoryEditingOperations undoOp;
		protected TrajectoryEditingOperations redoOp;

		protected Feature editTraj;

		protected Polygon editPoly;
		protected Polygon editPolyArrow;
		protected Polygon editPolyConnection;
		protected Polygon editPolyTrack;

		protected List<TrackView> mouseClickedTrajOverlay;
		protected List<TrackView> selectedTrajOverlay;
		protected List<TrackView> trackViewsToDisplay = new List<TrackView>();

		protected List<Feature> selectedFeatures;


		protected TrackView lastHoveredTrackView;
		protected TrackView lastRightClickedTrackView;
		protected bool validTrackPointClick;

		protected Feature linkFromTrackPt;
		protected Feature linkToTrackPt;

		protected List<Feature> editedTrajs = new List<Feature>();
		protected List<Feature> removedTrajs = new List<Feature>();

		protected List<Feature> currOpTrajsToAdd = new List<Feature>();
		protected List<Feature> currOpTrajsToCut= new List<Feature>();

		/// <summary>
		/// The start sits at MaxValue and the end at MinValue, which marks an empty span, so the
		/// first UpdateTRange call sets both ends. For example, UpdateTRange(7) gives 7..7, and a
		/// later UpdateTRange(3) gives 3..7.
		/// </summary>
		protected int firstEditFrame = Int32.MaxValue;
		protected int lastEditFrame = Int32.MinValue;

		protected bool useModeledBasedTracking = true;

		protected Feature lastFeatureMoved;
		protected Feature lastFeatureHovered;

		protected int operationTime;

		public bool EditingEnabled { get { return editingEnabled; } }
		/// <summary>
		/// The setter copies the old currOp into prvsOp before replacing it, so each assignment
		/// keeps one step of history. Assigning the same value twice leaves prvsOp equal to currOp.
		/// </summary>
		public TrajectoryEditingOperations CurrOp { get { return currOp; } set { prvsOp = currOp; currOp = value; } }
		public TrajectoryEditingOperations PrvsOp { get { return prvsOp; } set { prvsOp = value; } }
		public TrajectoryEditingOperations UndoOp { get { return undoOp; } }
		/// <summary>
		/// Both names come from GetEditingOperationName. Within this class, undoOp and redoOp are
		/// only ever set to None.
		/// </summary>
		public string UndoOpName { get { return GetEditingOperationName(undoOp); } }
		public string RedoOpName { get { return GetEditingOperationName(redoOp); } }

		public Feature EditTraj { get { return editTraj; } set { editTraj = value; } }
		public Polygon EditPoly { get { return editPoly; } set { editPoly = value; } }
		public Polygon EditPolyArrow { get { return editPolyArrow; } set { editPolyArrow = value; } }
		public Polygon EditPolyConnection { get { return editPolyConnection; } set { editPolyConnection = value; } }
		public Polygon EditPolyTrack { get { return editPolyTrack; } set { editPolyTrack = value; } }

		public List<TrackView> MouseClickedTrajOverlay { get { return mouseClickedTrajOverlay; } set { mouseClickedTrajOverlay = value; } }

		public List<Feature> SelectedFeatures { get { return selectedFeatures; } set { selectedFeatures = value; } }
		public List<TrackView> SelectedTrajOverlay { get { return selectedTrajOverlay; } set { selectedTrajOverlay = value; } }

		public List<TrackView> TrackViewsToDisplay { get { return trackViewsToDisplay; } set { trackViewsToDisplay = value; } }

		public TrackView LastHoveredTrackView { get { return lastHoveredTrackView; } set { lastHoveredTrackView = value; } }

		public TrackView LastRightClickedTrackView { get { return lastRightClickedTrackView; } set { lastRightClickedTrackView = value; } }
		public bool ValidTrackPointClick { get { return validTrackPointClick; } set { validTrackPointClick = value; } }
		/// <summary>
		/// Only null is tested, so an empty list still counts as a selection.
		/// </summary>
		public bool TrajectorySelected { get { return selectedTrajOverlay != null; } }
		/// <summary>
		/// Both editTraj and editPoly must be set. ResetEditing nulls both, which ends editing
		/// mode.
		/// </summary>
		public bool InEditingMode { get { return editTraj != null && editPoly != null; } }

		public Feature LinkFromTrackPt { get { return linkFromTrackPt; } set { linkFromTrackPt = value; } }
		public Feature LinkToTrackPt { get { return linkToTrackPt; } set { linkToTrackPt = value; } }

		public List<Feature> EditedTrajs { get { return editedTrajs; } }
		public List<Feature> RemovedTrajs { get { return removedTrajs; } }
		public List<Feature> CurrOpTrajsToAdd { get { return currOpTrajsToAdd; } }
		public List<Feature> CurrOpTrajsToCut { get { return currOpTrajsToCut; } }

		public Feature LastFeatureMoved { get { return lastFeatureMoved; } set { lastFeatureMoved = value; } }
		public Feature LastFeatureHovered { get { return lastFeatureHovered; } set { lastFeatureHovered = value; } }

		public int FirstEditFrame { get { return firstEditFrame; } set { firstEditFrame = value; } }
		public int LastEditFrame { get { return lastEditFrame; } set { lastEditFrame = value; } }

		public bool UseModeledBasedTracking { get { return useModeledBasedTracking; } set { useModeledBasedTracking = value; } }

		public int OperationTime { get { return operationTime; } set { operationTime = value; } }

		public TrajectoryEditingData()
		{
		
		}

		/// <summary>
		/// ExtendTrajectory, MoveTrackPoint and any value without a case fall through to the
		/// trailing empty string, the same result as None.
		/// </summary>
		protected string GetEditingOperationName(TrajectoryEditingOperations op)
		{
			switch (op)
			{
				case TrajectoryEditingOperations.None: return "";
				case TrajectoryEditingOperations.CreateNewTrajectory: return "Create New Trajectory";
				case TrajectoryEditingOperations.EndTrajectory: return "End Trajectory";
				case TrajectoryEditingOperations.DeleteTrajectory: return "Delete Trajectory";
				case TrajectoryEditingOperations.EditTrajectory: return "Edit Trajectory";
				case TrajectoryEditingOperations.TrimTrajectory: return "Trim Trajectory Head";
				case TrajectoryEditingOperations.UndoTrajectoryEditing: return "Undo Trajectory Editing";
				case TrajectoryEditingOperations.RedoTrajectoryEditing: return "Redo Trajectory Editing";
			}

			return "";
		}

		/// <summary>
		/// Returns false and adds nothing when the trajectory is already present. List.Contains
		/// uses Equals and scans the list in order, and the three methods below follow the same
		/// pattern.
		/// </summary>
		public bool AddEditedTrajectory(Feature traj)
		{
			if (editedTrajs.Contains(traj)) return false;

			editedTrajs.Add(traj);

			return true;
		}

		public bool AddRemovedTrajectory(Feature traj)
		{
			if (removedTrajs.Contains(traj)) return false;

			removedTrajs.Add(traj);

			return true;
		}

		public bool AddToCurrOpToAddList(Feature traj)
		{
			if (currOpTrajsToAdd.Contains(traj)) return false;

			currOpTrajsToAdd.Add(traj);

			return true;
		}

		public bool AddToCurrOpToCutList(Feature traj)
		{
			if (currOpTrajsToCut.Contains(traj)) return false;

			currOpTrajsToCut.Add(traj);

			return true;
		}

		/// <summary>
		/// ResetEditing runs first and then the wider state is cleared. currOpTrajsToAdd,
		/// currOpTrajsToCut, selectedFeatures, mouseClickedTrajOverlay and
		/// lastRightClickedTrackView keep their values here.
		/// </summary>
		public void ResetAll()
		{
			ResetEditing();

			currOp = TrajectoryEditingOperations.None;
			prvsOp = TrajectoryEditingOperations.None;

			undoOp = TrajectoryEditingOperations.None;
			redoOp = TrajectoryEditingOperations.None;

			selectedTrajOverlay = null;

			editedTrajs.Clear();
			removedTrajs.Clear();

			trackViewsToDisplay.Clear();

			firstEditFrame = Int32.MaxValue;
			lastEditFrame = Int32.MinValue;

			lastHoveredTrackView = null;
		}

		/// <summary>
		/// editPolyArrow and editPoly are disposed before being dropped. editPolyConnection is only
		/// nulled and editPolyTrack is left as it is. currOp is written to the field directly, so
		/// prvsOp keeps its value.
		/// </summary>
		public void ResetEditing()
		{
			currOp = TrajectoryEditingOperations.None;
			editTraj = null;

			if (editPolyConnection != null) editPolyConnection = null;

			if (editPolyArrow != null) editPolyArrow.Dispose();
			editPolyArrow = null;

			if (editPoly != null) editPoly.Dispose();
			editPoly = null;

			linkFromTrackPt = null;
			linkToTrackPt = null;
		}

		/// <summary>
		/// State is wiped only when a session is already enabled and an edit is in progress.
		/// Otherwise the earlier selection and lists carry into the new session. Always returns
		/// true.
		/// </summary>
		public bool StartTrackEditingSection()
		{
			if (editingEnabled && InEditingMode) ResetAll();

			editingEnabled = true;

			return true;
		}

		/// <summary>
		/// Clears state before disabling editing. Always returns true.
		/// </summary>
		public bool StopTrackEditingSection()
		{
			ResetAll();
			editingEnabled = false;

			return true;
		}

		public void UpdateTRange(int theT)
		{ 
			// Negative frame indices are ignored and leave the span unchanged.
			if(theT < 0)
				return;

			if (theT < firstEditFrame) { firstEditFrame = theT; }
			if (theT > lastEditFrame) { lastEditFrame = theT; }
		}
	}
}

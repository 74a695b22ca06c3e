/*
 * Keeps the track-editing state: the current selection, hidden tracks, a snap option, and undo and
 * redo stacks of TrackAddRemoveArgs. Edits such as connecting or deleting trajectories build a
 * record, push it through OnCommit and raise CommitChange, whose built-in handler registers the
 * added track heads and their successors with their field. Undo replays a record with its add and
 * remove lists swapped and restores painted snap pixels; Redo replays the stored record and
 * repaints them. The selection methods keep each feature's Selected flag in step with
 * selectedFeatures and can raise SelectionChange.
 */
using System;
using System.Collections.Generic;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.RalnoTec.Tools.MaskEditTool;

using UndoRedoStatus = DravoNia.Imaging.History.UndoRedoStatus;

namespace ValbeVio.SVTracking.TrackEditing
{
    [Spec(1603)]
    public class TrackEditActions
    {
        /// <summary>
        /// Raised for each new edit and for each undo or redo replay. The constructor subscribes
        /// CommitChangeHandler, so it runs before any handler added later.
        /// </summary>
        public TrackCommitHandler CommitChange;
        /// <summary>
        /// Called without a null check by the SelectedFeatures setter and whenever createEvent is
        /// true, so a handler must be attached before those calls.
        /// </summary>
        public SelectionChangeHandler SelectionChange;

        private TrackEditMode mode;
        private TrackEditButtons _trackModeButtons;

        List<Feature> selectedFeatures;
        List<TrackView> hiddenTracks;

        /// <summary>
        /// undoStack holds committed records in their original direction. redoStack receives the
        /// records popped by Undo, also unchanged, and Redo commits them again as they are.
        /// </summary>
        Stack<TrackAddRemoveArgs> undoStack;
        Stack<TrackAddRemoveArgs> redoStack;

        bool snapToTrajectories;

        public TrackEditMode EditingMode
        {
            get { return mode; }
        }

        /// <summary>
        /// Replacing the list raises SelectionChange with empty args; the Selected flags on
        /// features are not updated here.
        /// </summary>
        public List<Feature> SelectedFeatures
        {
            get { return selectedFeatures; }
            set
            {
                selectedFeatures = value;
                SelectionChange(this, new TrackSelectionArgs());
            }
        }

        public List<TrackView> HiddenFeatures
        {
            get { return hiddenTracks; }
            set { hiddenTracks = value; }
        }

        public bool SnapToTrajectories
        {
            get { return snapToTrajectories; }
            set { snapToTrajectories = value; }
        }

        void _trackModeButtons_UndoHandler(object sender, EventArgs e)
        {
            Undo();
        }

        void _trackModeButtons_RedoHandler(object sender, EventArgs e)
        {
            Redo();
        }

        public TrackEditActions()
        {
            undoStack = new Stack<TrackAddRemoveArgs>();
            redoStack = new Stack<TrackAddRemoveArgs>();

            selectedFeatures = new List<Feature>();
            hiddenTracks = new List<TrackView>();

            CommitChange += new TrackCommitHandler(CommitChangeHandler);
        }

        /// <summary>
        /// Moves the latest record onto the redo stack and commits its inverse: the new record
        /// swaps completeFeatureToRemove and featureHeadsToAdd, copies everything else and has
        /// status UNDO. For a Connect record, the two original heads come back and the interpolated
        /// tracks are removed. An empty stack does nothing.
        /// </summary>
        [Spec(1620)]
        public void Undo()
        {
            if (undoStack.Count == 0)
            {
                return;
            }
            TrackAddRemoveArgs undoCommand = undoStack.Pop();
            redoStack.Push(undoCommand);

            TrackAddRemoveArgs redoCommand = new TrackAddRemoveArgs();
            redoCommand.completeFeatureToRemove = undoCommand.featureHeadsToAdd;
            redoCommand.featureHeadsToAdd = undoCommand.completeFeatureToRemove;
            redoCommand.snappedLocs = undoCommand.snappedLocs;
            redoCommand.origSnapLocColor = undoCommand.origSnapLocColor;
            redoCommand.type = undoCommand.type;
            redoCommand.Track1Involved = undoCommand.Track1Involved;
            redoCommand.Track2Involved = undoCommand.Track2Involved;
            redoCommand.EditTimeframe = undoCommand.EditTimeframe;
            redoCommand.info = undoCommand.info;
            redoCommand.undoRedoStatus = UndoRedoStatus.UNDO;

            // first check if the feature can be paste back into the image
            bool canPaste = true;
            // Only the first listed feature decides, because the loop breaks on its first pass
            // either way. canPaste is true when that feature is still in ObjectManager or when the
            // list is empty. The record has already moved to the redo stack whether or not the
            // commit follows.
            foreach (Feature feat in redoCommand.completeFeatureToRemove)
            {
                if ((ObjectManager.Instance).Contains(feat))
                {
                    canPaste = true;
                    break;
                }
                else
                {
                    canPaste = false;
                    break;
                }
            }

            if (canPaste)
            {
                #region Remove Snap Point
                // Snap points painted during the edit get back the mask colours saved in
                // origSnapLocColor before they were painted.
                if (redoCommand.snappedLocs.Count > 0)
                {
                    FieldGallery activeGallery = MainForm.Instance.ActiveRecognitionFrame.Gallery;
                    for (int i = 0; i < redoCommand.snappedLocs.Count; i++)
                    {
                        // Index i of origSnapLocColor holds the value read before snappedLocs[i]
                        // was painted.
                        MaskEditUtil.SetOnePixelMask(activeGallery, redoCommand.snappedLocs[i],
                                                                            redoCommand.origSnapLocColor[i], false);
                    }
                }
                #endregion

                CommitChange(this, redoCommand);
            }
        }

        /// <summary>
        /// Commits the popped record unchanged, with status REDO, after repainting its snap points
        /// at 100 as connectTrajectories does. The same first-feature check as in Undo applies, and
        /// only when it passes is the record pushed back onto the undo stack and committed.
        /// </summary>
        [Spec(1620)]
        public void Redo()
        {
            if (redoStack.Count == 0)
            {
                return;
            }
            TrackAddRemoveArgs redoCommand = redoStack.Pop();

            //first check if the feature can be paste back into the image
            bool canPaste = true;
            foreach (Feature feat in (redoCommand.completeFeatureToRemove))
            {
                if ((ObjectManager.Instance).Contains(feat))
                {
                    canPaste = true;
                    break;
                }
                else
                {
                    canPaste = false;
                    break;
                }
            }

            if (canPaste)
            {
                #region Re-add Snap Point
                FieldGallery activeGallery = MainForm.Instance.ActiveRecognitionFrame.Gallery;
                for (int i = 0; i < redoCommand.snappedLocs.Count; i++)
                {
                    MaskEditUtil.SetOnePixelMask(activeGallery, redoCommand.snappedLocs[i],
                                                                        100, true);
                }
                #endregion

                undoStack.Push(redoCommand);
                redoCommand.undoRedoStatus = UndoRedoStatus.REDO;
                CommitChange(this, redoCommand);
            }
        }

        /// <summary>
        /// Entry point for new edits: pushes the record onto the undo stack, then raises
        /// CommitChange.
        /// </summary>
        public virtual void OnCommit(EventArgs e)
        {
            TrackAddRemoveArgs targ = e as TrackAddRemoveArgs;
            undoStack.Push(targ);
            if (CommitChange != null)
            {
                CommitChange(this, e);
            }
        }

        /// <summary>
        /// Joins two tracks. Returns false without any change when either node is null or
        /// isValidConnection rejects the pair. Otherwise the connection is built on full copies of
        /// both tracks, painted snap points are recorded, a Connect record is committed, and the
        /// result is true.
        /// </summary>
        [Spec(1614)]
        public bool connectTrajectories(Feature baseTrajectoryNode, Feature trajectoryToConnectTo,
                                        bool keepUnlinkedTracks, Image baseImage)
        {
            if (baseTrajectoryNode == null || trajectoryToConnectTo == null
                || !isValidConnection(baseTrajectoryNode, trajectoryToConnectTo))
            {
                return false;
            }

            TrackAddRemoveArgs addRemoveComand = new TrackAddRemoveArgs();

            //to make sure that proper uids are put into the history log
            //(since the connect action merges to track ids)
            addRemoveComand.Track1Involved = baseTrajectoryNode.TrajectoryHead;
            addRemoveComand.Track2Involved = trajectoryToConnectTo.TrajectoryHead;
            addRemoveComand.EditTimeframe = trajectoryToConnectTo.T;

            // Both original heads are listed for removal, and the heads built by
            // interpolateConnection are listed for addition further down, so Undo can swap them
            // back.
            addRemoveComand.completeFeatureToRemove.Add(baseTrajectoryNode.TrajectoryHead);
            addRemoveComand.completeFeatureToRemove.Add(trajectoryToConnectTo.TrajectoryHead);

            // make a full copy of the two tracks to operate on.
            Feature trajectory1 = TrackEditUtil.CopyFullTrajectory(baseTrajectoryNode, true, false);
            Feature trajectory2 = TrackEditUtil.CopyFullTrajectory(trajectoryToConnectTo, true, false);

            TrackAddRemoveArgs origAddRemoveComand;
            // interpolateConnection receives the copies' points at the two nodes' time frames. Its
            // returned record supplies the snap locations and the created and removed features.
            origAddRemoveComand = TrackEditUtil.interpolateConnection(trajectory1.GetTrajectoryPointAt(baseTrajectoryNode.T), trajectory2.GetTrajectoryPointAt(trajectoryToConnectTo.T), keepUnlinkedTracks, baseImage, snapToTrajectories);

            #region Paint Snap Point
            if (origAddRemoveComand.snappedLocs != null && origAddRemoveComand.snappedLocs.Count > 0)
            {
                FieldGallery activeGallery = MainForm.Instance.ActiveRecognitionFrame.Gallery;
                // The mask comes from the active gallery's field of view and channel, the same
                // gallery whose pixels are painted below.
                Image mask = ImagingUtility.GetMask(activeGallery.ActiveFov, activeGallery.ActiveChannel, activeGallery.ActiveChannelMask.Mask);
                foreach (FourCoord loc in origAddRemoveComand.snappedLocs)
                {
                    // The prior mask value is read before the pixel is painted at 100, in the same
                    // order as snappedLocs. Loc.T is passed as the fourth argument.
                    origAddRemoveComand.origSnapLocColor.Add(mask.GetPixel((int)loc.X, (int)loc.Y, (int)loc.Z, (int)loc.T));
                    MaskEditUtil.SetOnePixelMask(activeGallery, loc, 100, true);
                }
            }
            addRemoveComand.snappedLocs = origAddRemoveComand.snappedLocs;
            addRemoveComand.origSnapLocColor = origAddRemoveComand.origSnapLocColor;
            #endregion

            // CommitChangeHandler walks successors from each head, so created and removed features
            // are stored as their track heads.
            foreach (var createdFeature in origAddRemoveComand.featureHeadsToAdd)
            {
                addRemoveComand.featureHeadsToAdd.Add(createdFeature.TrajectoryHead);
            }

            foreach (var removedFeature in origAddRemoveComand.completeFeatureToRemove)
            {
                addRemoveComand.completeFeatureToRemove.Add(removedFeature.TrajectoryHead);
            }

            addRemoveComand.type = TrackEditActionType.Connect;
            OnCommit(addRemoveComand);
            return true;
        }

        /// <summary>
        /// Accepts the pair only when the base node's track head and the other node have different
        /// roots, and the base node is not a tail whose track head has Child1 set. Example: a node
        /// that is its own tail, on a track whose head has Child1, is rejected even when the roots
        /// differ.
        /// </summary>
        private bool isValidConnection(Feature baseTrajectoryNode, Feature trajectoryToConnectTo)
        {
            bool selectedIsEndpoint = (baseTrajectoryNode.TrajectoryTail == baseTrajectoryNode)
                                            && baseTrajectoryNode.TrajectoryHead.Child1 != null;

            bool differentRoots = baseTrajectoryNode.TrajectoryHead.Root
                                != trajectoryToConnectTo.Root;

            return differentRoots && !selectedIsEndpoint;
        }

        /// <summary>
        /// The Delete record is committed before the removal, so CommitChange handlers run while
        /// the trajectory is still in its field and in ObjectManager.
        /// </summary>
        public void RemoveCompleteTrajectory(Feature trajToRemove)
        {
            //make proper history entry
            TrackAddRemoveArgs addRemoveComand = new TrackAddRemoveArgs();
            addRemoveComand.completeFeatureToRemove.Add(trajToRemove);
            addRemoveComand.type = TrackEditActionType.Delete;
            addRemoveComand.Track1Involved = trajToRemove;

            OnCommit(addRemoveComand);

            //do the actual removal
            _removeCompleteTrajectory(trajToRemove);
        }

        /// <summary>
        /// Collects the head and each successor and removes them from the head's field when both
        /// exist, then removes the same set from ObjectManager; with no head or no field, that set
        /// is empty. Null input does nothing.
        /// </summary>
        private void _removeCompleteTrajectory(Feature trajToRemove)
        {
            if (trajToRemove == null)
            {
                return;
            }
            Feature head = trajToRemove.TrajectoryHead;
            List<Feature> featureSet = new List<Feature>();
            if ((head != null) && (head.Field != null))
            {
                for (Feature f = head; f != null; f = f.Successor)
                {
                    featureSet.Add(f);
                }
                (head.Field).RemoveObject(featureSet.ToArray());
            }
            (ObjectManager.Instance).Remove(featureSet);
        }

        /// <summary>
        /// For each head in featureHeadsToAdd, links the head to the data manager and adds to the
        /// head's field any successor missing from it. The head itself is not added to the field
        /// here, and completeFeatureToRemove is not handled by this method.
        /// </summary>
        public void CommitChangeHandler(object sender, EventArgs e)
        {
            TrackAddRemoveArgs changeArg = e as TrackAddRemoveArgs;
            foreach (Feature f in changeArg.featureHeadsToAdd)
            {
                f.AddToLinkToDataManager(false);
                //check if all are in field list, add missing
                Field field = f.Field;
                for (Feature c = f.Successor; c != null; c = c.Successor)
                {
                    if (!field.Objects.Contains(c))
                        field.AddObject(c);
                }
            }
        }

        /// <summary>
        /// Selects the whole track from its head onward. Each feature is listed in the event args,
        /// while selectedFeatures gets no duplicates; with createEvent false, the selection changes
        /// without an event.
        /// </summary>
        public void addEntireTrajectory(Feature trajToAdd, bool createEvent)
        {
            Feature headFeature = trajToAdd.TrajectoryHead;
            TrackSelectionArgs tsel = new TrackSelectionArgs();
            for (; headFeature != null; headFeature = headFeature.Successor)
            {
                headFeature.Selected = true;
                tsel.newFeaturesSelected.Add(headFeature);
                if (!selectedFeatures.Contains(headFeature))
                {
                    selectedFeatures.Add(headFeature);
                }
            }
            if (createEvent)
            {
                SelectionChange(this, tsel);
            }
        }

        /// <summary>
        /// Selects only the given feature, not the rest of its track.
        /// </summary>
        public void addSelectedTrajectory(Feature trajToAdd, bool createEvent)
        {
            trajToAdd.Selected = true;
            if (!selectedFeatures.Contains(trajToAdd))
            {
                selectedFeatures.Add(trajToAdd);
            }
            TrackSelectionArgs tsel = new TrackSelectionArgs();
            tsel.newFeaturesSelected.Add(trajToAdd);
            if (createEvent)
            {
                SelectionChange(this, tsel);
            }
        }

        /// <summary>
        /// Deselects only the given feature; the event lists it even when it was not selected.
        /// </summary>
        public void removeSelectedTrajectory(Feature trajToRemove, bool createEvent)
        {
            trajToRemove.Selected = false;
            if (selectedFeatures.Contains(trajToRemove))
            {
                selectedFeatures.Remove(trajToRemove);
            }
            TrackSelectionArgs tsel = new TrackSelectionArgs();
            tsel.featuresDeselected.Add(trajToRemove);
            if (createEvent)
            {
                SelectionChange(this, tsel);
            }
        }


        public void addSelectedTrajList(List<Feature> listToAdd, bool createEvent)
        {
            TrackSelectionArgs tsel = new TrackSelectionArgs();
            foreach (Feature trajToAdd in listToAdd)
            {
                trajToAdd.Selected = true;
                if (!selectedFeatures.Contains(trajToAdd))
                {
                    selectedFeatures.Add(trajToAdd);
                }
                tsel.newFeaturesSelected.Add(trajToAdd);
            }
            
            if (createEvent)
            {
                SelectionChange(this, tsel);
            }
        }

        /// <summary>
        /// Each selected feature is reported as deselected and unselected through
        /// TrackEditUtil.UnselectTrajectory. The list is cleared after the loop because changing it
        /// during foreach would throw.
        /// </summary>
        public void clearSelectedTrajectories(bool createEvent)
        {
            TrackSelectionArgs tsel = new TrackSelectionArgs();
            foreach (Feature f in selectedFeatures)
            {
                tsel.featuresDeselected.Add(f);
                TrackEditUtil.UnselectTrajectory(f);
            }
            selectedFeatures.Clear();
            if (createEvent)
            {
                SelectionChange(this, tsel);
            }
        }
    }
}

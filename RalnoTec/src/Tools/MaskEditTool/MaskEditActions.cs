using System;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using System.Collections.Generic;
using System.Drawing;
using DravoNia.Imaging.Undo;
using System.Windows.Forms;
using ValbeVio.MainGUI.ViewModels;
using System.Linq;
using Image = DravoNia.Imaging.Image;
using ValbeVio.MainGUI.Utility;
using SVCell.MeasurementGUI;
using DravoNia.Imaging.GPU;
using DravoNia.Imaging.History;
using DravoNia.Utility;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    // Event handlers fir giving information about the shapes persisting to the outside world
    public delegate void MaskCommitHandler(object sender, MaskEditUndoRedoArgs e);
    public delegate void MaskPurgeHandler(object sender, MaskEditUndoRedoArgs e);
    public delegate void MaskSelectionHandler(object sender, MaskEditSelectionArgs e);
    public delegate void MaskEditShapesVisibleChangedHandler(object sender, MaskEditVisibleShapeArgs e);

    /// <summary>
    /// The Mask Edit "controller" class
    /// holds Mask Edit info like Undo/Redo lists, and has methods to update the overlays on the display
    /// </summary>
    public class MaskEditActions
    {
        // define the event handlers
        public MaskCommitHandler CommitChange;
        public MaskCommitHandler CommitUndoRedo;

        public MaskSelectionHandler CommitSelection;
        public MaskEditShapesVisibleChangedHandler CommitVisibleChanged;

        // Track the shapes in a Field
        private SevenDimManager<MaskEditOverlay> manager;

        // Info from the parent class in terms of where the gallery is
        FieldGallery gallery;

        // The manager of the 7-dim
        public SevenDimManager<MaskEditOverlay> Manager
        {
            get { return manager; }
            set { manager = value; }
        }


        public MaskEditActions(SevenDimManager<MaskEditOverlay> inputManager, FieldGallery inputGallery)
        {
            manager = inputManager;
            gallery = inputGallery;

            // The commit and undo/redo events are wired to this instance's own handlers when it is
            // constructed. Other subscribers added later run after these.
            CommitChange += new MaskCommitHandler(commitHandler);
            CommitUndoRedo += new MaskCommitHandler(OnUndoRedo);
        }

        public void setGallery(FieldGallery inputGallery)
        {
            gallery = inputGallery;
        }

        internal static readonly LogMessenger Msg = new LogMessenger("MaskEditActions");

        #region > EditedTimeframes
        /// <summary>
        /// The List of Timeframes that are currently edited.
        /// </summary>
        public List<EditedTimeframe> EditedTimeframes
        {
            // The edited-timeframe list belongs to the gallery's view model. After setGallery
            // swaps the gallery, this property refers to the new gallery's list.
            get { return gallery.ViewModel.EditedTimeframes; }
            set { gallery.ViewModel.EditedTimeframes = value; }
        }
        #endregion

        #region Undo/Redo 
        public void Undo(MaskEditUndoRedoArgs lastOperation)
        {
            MaskEditUndoRedoArgs newArgs = new MaskEditUndoRedoArgs();

            newArgs.undoRedoStatus = UndoRedoStatus.UNDO;

            newArgs.type = lastOperation.type;
            // Undo swaps the two lists: shapes that were added are now removed and shapes that
            // were removed are added again. OnUndoRedo then applies the swapped lists the same way
            // it applies a redo.
            newArgs.shapesToRemove = lastOperation.shapesToAdd;
            newArgs.shapesToAdd = lastOperation.shapesToRemove;
            newArgs.maskSaveBefore = lastOperation.maskSaveBefore;
            newArgs.info = lastOperation.info;

            if (true)
            {
                for (int i = 0; i < newArgs.shapesToRemove.Count; i++)
                {
                    MaskEditOverlay o = newArgs.shapesToRemove[i];
                    MaskEditShape shape = o.Shape;
                    if (shape.Operation == EditShapeState.Add || shape.Operation == EditShapeState.Delete)
                    {
                        Image local = MaskEditUtil.GetMaskImageByGUID(GetAssociatedField(o), gallery.ActiveChannel, shape.MaskID);
                        // Only the first shape whose Operation is Add or Delete restores the mask,
                        // because the break below stops the loop. The restore rolls back the whole
                        // mask to the token saved before the commit, so one restore covers every
                        // shape in the operation.
                        bool status = (local != null ? local.FrameSet.RestoreNearestExisting(newArgs.maskSaveBefore.Saved) : false);
                        Field field = GetAssociatedField(newArgs.shapesToRemove[i]);
                        if (local != null)
                        {
                            EditedTimeframe edited = new EditedTimeframe(field, local.ID, gallery.T, gallery.Z);
                            if (!EditedTimeframes.Contains(edited))
                                EditedTimeframes.Add(edited);
                        }
                        Msg.Debug("Undo: Restore token {0}...success:{1}", newArgs.maskSaveBefore, status);
                        break;
                    }
                }
                CommitUndoRedo(this, newArgs);
            }

        }

        public void Redo(MaskEditUndoRedoArgs operationToRedo)
        {
            if (true)
            {
                for (int counter = 0; counter < operationToRedo.shapesToAdd.Count; counter++)
                {
                    MaskEditOverlay o = operationToRedo.shapesToAdd[counter];
                    MaskEditShape shape = o.Shape;
                    if (shape.Operation == EditShapeState.Add || shape.Operation == EditShapeState.Delete)
                    {
                        Image local = MaskEditUtil.GetMaskImageByGUID(GetAssociatedField(o), gallery.ActiveChannel, shape.MaskID);
                        // When the mask image cannot be found, Redo returns before CommitUndoRedo
                        // runs. The overlays, the history and the volume view are then left as
                        // they were.
                        if (local == null)
                            return;
                        // Redo restores the token saved after the commit by commitHandler. If that
                        // commit had no Add or Delete shape, maskSaveAfter stays null.
                        bool status = local.FrameSet.RestoreNearestExisting(operationToRedo.maskSaveAfter.Saved);
                        Field field = GetAssociatedField(operationToRedo.shapesToAdd[counter]);
                        EditedTimeframe edited = new EditedTimeframe(field, local.ID, gallery.T, gallery.Z);
                        if (!EditedTimeframes.Contains(edited))
                            EditedTimeframes.Add(edited);
                        Msg.Debug("Undo: Restore token {0}...success:{1}", operationToRedo.maskSaveBefore, status);
                        break;
                    }
                }
                // Redo reuses the caller's args object and changes its undoRedoStatus in place, so
                // the same instance is marked REDO from here on.
                operationToRedo.undoRedoStatus = UndoRedoStatus.REDO;
                CommitUndoRedo(this, operationToRedo);
            }
        }

        /// <summary>
        /// This one works for Undo and Redo - they are symmetric operations
        /// So the arguments are just swapped around
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnUndoRedo(object sender, MaskEditUndoRedoArgs args)
        {
            // Update the History
            for (int i = 0; i < args.shapesToAdd.Count; i++)
            {
                // Shapes are added to the manager before any are removed. A shape that appears in
                // both lists therefore ends up removed.
                manager.Add(args.shapesToAdd[i]);
            }

            for (int i = 0; i < args.shapesToRemove.Count; i++)
            {
                manager.Remove(args.shapesToRemove[i]);
            }

            // The visibility event is raised only when there are subscribers. It always carries an
            // args object with no shape list.
            if (CommitVisibleChanged != null)
                CommitVisibleChanged(this, new MaskEditVisibleShapeArgs());

            addHistory(args);
            UpdateVolumeMaskData();
        }

        /// <summary>
        /// This method happens when a shape has been commit()-ed
        /// 
        /// Both states of shape operation (Add and Delete) are handled here
        /// 
        /// For the Add shape - this is pretty straightforward, a shape is added to the mask
        /// 
        /// For the Delete shape - SUPER TRICKY
        /// we have to be careful because we have no way of knowing whether the to-be-deleted shapes lies over top of:
        /// a) pixels fully contained in the mask before (which are in itself)
        /// b) pixels in the mask that reached via booleanoperationsimgdata => so we need to clear those pixels 
        /// c) pixels that never existed in the mask but are drawn now to get booleanoperationsimgdata => so shouldn't take all these pixels off
        /// 
        /// </summary>
        /// <param name="args"></param>
        public void OnCommit(EventArgs args)
        {
            MaskEditUndoRedoArgs argsPointer = args as MaskEditUndoRedoArgs;

            MaskEditOverlay last = null;

            foreach (MaskEditOverlay o in argsPointer.shapesToAdd)
            {
                if (o.Shape.Operation == EditShapeState.Add || o.Shape.Operation == EditShapeState.Delete)
                {
                    Image local = MaskEditUtil.GetMaskImageByGUID(GetAssociatedField(o), gallery.ActiveChannel, o.MaskID);
                    // The mask is saved before commitHandler changes it, and Undo restores from
                    // this token. It must therefore be taken before CommitChange runs below. Only
                    // the first Add or Delete shape triggers a save.
                    argsPointer.maskSaveBefore = local.FrameSet.Save(true);
                    Msg.Info("Saved FOV token for commiting: {0}", argsPointer.maskSaveBefore);
                    last = o;
                    break;
                }
                // last ends as the first Add or Delete shape, or else the final shape in the list.
                // When shapesToAdd is empty, last stays null and the shapesToRemove
                // fallback below is used.
                last = o;
            }


            // Both operands are plain bools here, so the non-short-circuit & gives the same result
            // as &&.
            if (last == null & argsPointer.shapesToRemove.Count != 0)
                last = argsPointer.shapesToRemove[0];
            // Size and Location of the shape
            FillOutHistory(argsPointer, last);

            CommitChange(this, argsPointer);

        }

        /// <summary>
        /// Install the proper info on the history object
        /// </summary>
        /// <param name="maskArgs"></param>
        /// <param name="overlay"></param>
        private void FillOutHistory(MaskEditUndoRedoArgs maskArgs, MaskEditOverlay overlay)
        {
            // Special check for an empty 
            if (overlay == null)
            {
                // An empty commit still produces a history record. The info fields are reset so
                // that record points at no Z/T position, channel or mask.
                maskArgs.info.zt = ZTRange.Empty;
                maskArgs.info.nameAppliedTo = "";
                maskArgs.info.channel = 0;
                maskArgs.info.mask = 0;
                return;
            }

            // Set the img
            Image img = MaskEditUtil.GetMaskImageByGUID(GetAssociatedField(overlay), gallery.ActiveChannel, overlay.MaskID);

            maskArgs.info.nameAppliedTo = img.Name;
            maskArgs.info.channel = gallery.ActiveChannel;
            maskArgs.info.mask = (gallery.ActiveChannelMask != null ? gallery.ActiveChannelMask.Mask : 0);
            // Set the ZT
            maskArgs.info.zt = new ZTRange(overlay.Z, overlay.T, overlay.Z, overlay.T,1,1);

        }
        private Field GetAssociatedField(MaskEditOverlay overlay)
        {
            // The overlay stores only a field ID. The field is found through the gallery view that
            // currently shows that ID.
            return gallery.GetFieldView(gallery.GetViewIndex(overlay.Shape.FieldID)).Fov;
        }
        public void OnMaskSelectionChanged(object sender, MaskEditSelectionArgs e)
        {
            // this is empty
        }

        public void OnMaskEditShapesVisibleChanged(object sender, MaskEditVisibleShapeArgs e)
        {
            // this is empty
        }



        /// <summary>
        /// A general routine for commitHandling ADD, DELETE or a mix of the two
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void commitHandler(object sender, MaskEditUndoRedoArgs args)
        {

            // these two lists are of the Mask Shapes
            // We want to get this because we can loop through them, 
            // they are BY DESIGN on the same underlying field

            // the first one holds shapes in need of adding to the mask
            List<MaskEditOverlay> toAddShapes = new List<MaskEditOverlay>();

            // the second holds shapes in need of removing from the mask
            List<MaskEditOverlay> toRemoveShapes = new List<MaskEditOverlay>();
            // The last one to be committed
            MaskEditOverlay last = null;
            // Iterate through the list of shapes to be removed
            // and remove them from the manager.
            // the removal here implies the deletion of the drawn shape
            // this will then later result in possibly the draw-mask-erase issue
            for (int counter = 0; counter < args.shapesToRemove.Count; counter++)
            {
                Field fieldPointer = GetAssociatedField(args.shapesToRemove[counter]);
                manager.Remove(args.shapesToRemove[counter]);
                
                // Each edited timeframe is recorded once per field, mask, T and Z. The Contains
                // check keeps repeated edits from adding duplicates, provided EditedTimeframe
                // compares by value.
                EditedTimeframe edited = new EditedTimeframe(fieldPointer, args.shapesToRemove[counter].MaskID, gallery.T, gallery.Z);
                if (!EditedTimeframes.Contains(edited))
                    EditedTimeframes.Add(edited);
            }

            for (int counter = 0; counter < args.shapesToAdd.Count; counter++)
            {
                // Handle adding to this manager
                manager.Add(args.shapesToAdd[counter]);
                // Handle the add/remove from the masks

                // ADD CASE

                if (args.shapesToAdd[counter].Shape.Operation == EditShapeState.Add)
                {
                    toAddShapes.Add(args.shapesToAdd[counter]);
                    Field fieldPointer = GetAssociatedField(args.shapesToAdd[counter]);

                    last = args.shapesToAdd[counter];



                    EditedTimeframe edited = new EditedTimeframe(fieldPointer, last.MaskID, gallery.T, gallery.Z);
                    if (!EditedTimeframes.Contains(edited))
                        EditedTimeframes.Add(edited);
                }
                // DELETE CASE
                else if (args.shapesToAdd[counter].Shape.Operation == EditShapeState.Delete)
                {
                    toRemoveShapes.Add(args.shapesToAdd[counter]);
                    last = args.shapesToAdd[counter];
                }
            }

            // Handle the ADD to Mask
            CreateMaskFromPolygons(toAddShapes, true);
            // Handle the REMOVE from the Mask
            CreateMaskFromPolygons(toRemoveShapes, false);

            if (last != null)
            {
                Image local = MaskEditUtil.GetMaskImageByGUID(GetAssociatedField(last), gallery.ActiveChannel, last.MaskID);
                // This token, taken after the mask has changed, is what Redo restores. It is saved
                // only when at least one Add or Delete shape was present.
                args.maskSaveAfter = local.FrameSet.Save(true);
            }

            if (CommitVisibleChanged != null)
                CommitVisibleChanged(this, new MaskEditVisibleShapeArgs());

            // The volume is refreshed before the history record is written here, while OnUndoRedo
            // does these two steps in the opposite order.
            UpdateVolumeMaskData();
            addHistory(args);
        }

        /// <summary>
        /// We should update the volume mask anytime we commit an ADD or DELETE operation
        /// </summary>
        private void UpdateVolumeMaskData()
        {
            // The volume rebuild is done only in Volume view mode and only when a recognition
            // frame is active. Otherwise this method does nothing.
            if (gallery.ViewModel.ViewMode == ViewMode.Volume)
            {
                RecognitionFrame recognition = MainForm.Instance.ActiveRecognitionFrame;
                if (recognition != null)
                {
                    // The steps run in this order: rebuild the volume, drop the cached surfaces,
                    // then refresh the renderables, so the view picks up the new mask.
                    recognition.Viewer.VolumeRenderer.UpdateVolume(false);
                    recognition.Viewer.VolumeRenderer.ClearSurfaceCollections();
                    recognition.Viewer.VolumeRenderer.RefreshManagedRenderables();
                }
            }
        }
        #endregion

        protected void addHistory(MaskEditUndoRedoArgs args)
        {
            // Get the position where the mask was drawn
            Field field = gallery.ActiveFov;

            // make checks
            if (field == null)
                return;

            string actionString = "";
            string undoRedoString = "";
            string descriptionString = "";

            actionString = GetActionString(args);
            undoRedoString = GetUndoRedoString(args);

            MaskEditOverlay last = null;

            if (args.shapesToAdd.Count > 0)
                last = args.shapesToAdd[0];
            // When both lists hold shapes, the first removed shape is the one described, because
            // it overwrites the added one.
            if (args.shapesToRemove.Count > 0)
                last = args.shapesToRemove[0];

            if (last != null)
            {
                PointF centroid = last.Shape.Poly.GetCentroid();
                RectangleF bounds = last.Shape.Poly.GetBounds();
                descriptionString = string.Format("Centroid... = ({0},{1}), Bounds Top Left...({2},{3}), {4}x{5}",
                    centroid.X, centroid.Y, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }

            // Generate the string
            string messageString = string.Format("{0}{1}.", undoRedoString, actionString);

            // Apply the history record
            ActionHistoryRecord record = new ActionHistoryRecord(HistorySource.MASK_EDIT, messageString, descriptionString, DateTime.Now, GlobalInfo.ProductVersionText, args.info);
            field.AddActionHistory(record);
        }
        public static string GetUndoRedoString(MaskEditUndoRedoArgs args)
        {
            string typeString = "";

            switch (args.undoRedoStatus)
            {
                case (UndoRedoStatus.UNDO):
                    typeString = "Undo ";
                    break;

                case (UndoRedoStatus.REDO):
                    typeString = "Redo ";
                    break;

                case (UndoRedoStatus.NONE):
                    break;
            }

            return typeString;
        }
        public static string GetActionString(MaskEditUndoRedoArgs args)
        {
            string typeString = "";

            switch (args.type)
            {
                case (MaskEditActionType.MaskDrawnAdd):
                    typeString = "Draw Mask Shape";
                    break;

                case (MaskEditActionType.MaskDrawnRemove):
                    typeString = "Remove Drawn Shape";
                    break;

                case (MaskEditActionType.MaskAdd):
                    typeString = "Add to Mask";
                    break;

                case (MaskEditActionType.MaskRemove):
                    typeString = "Remove from Mask";
                    break;

                case (MaskEditActionType.None):
                    break;
            }

            return typeString;
        }
        public void CreateMaskFromPolygons(List<MaskEditOverlay> overlays, bool addToMask)
        {
            // no polygons
            if (overlays == null || overlays.Count == 0)
                return;

            // First take the fov
            Field fieldPointerRef = gallery.ActiveFov;

            // Case Scenario: Image displayed at a time is a PAIR
            // Then, masks drawed under some odd situations might be drawed out of the bounds of the Image being currently
            // displayed, which means the pointer let the action history record the Image being currently displayed.
            // Thus, a "safe" way is to let it take the first element and simply considering it to be it's proper parent.
            foreach (MaskEditOverlay o in overlays)
            {
                // The mask is written into the field of the first overlay that resolves to a
                // field. The active field is used only when none of them do. All overlays in the
                // list are treated as belonging to that one field.
                Field fieldPointerTargetMask = GetAssociatedField(o);
                if (fieldPointerTargetMask != null)
                {
                    fieldPointerRef = fieldPointerTargetMask;
                    break;
                }
            }
            MaskEditUtil.CreateMaskFromOverlays(overlays, fieldPointerRef, gallery.ActiveChannel, addToMask);
        }

        internal void clearHistory()
        {
            // This clears the application-wide action controller, not only this tool's entries.
            ApplicationStateModel.ActionController.Clear();
        }
    }

    #region EventArgs
    public class MaskEditUndoRedoArgs : EventArgs
    {
        public ISaveToken maskSaveBefore = null;
        public ISaveToken maskSaveAfter = null;
        public HistoryRecordInfo info;

        /// <summary>
        /// Both lists start empty and are never null by default, so handlers read Count on them
        /// without checking for null.
        /// </summary>
        public List<MaskEditOverlay> shapesToRemove = new List<MaskEditOverlay>();
        public List<MaskEditOverlay> shapesToAdd = new List<MaskEditOverlay>();

        public MaskEditActionType type = MaskEditActionType.None;
        public UndoRedoStatus undoRedoStatus = UndoRedoStatus.NONE;

        public MaskEditUndoRedoArgs()
        {
            
        }
    }

    public class MaskEditSelectionArgs : EventArgs
    {
        public List<MaskEditOverlay> selectedShapes = new List<MaskEditOverlay>();

        public MaskEditSelectionArgs()
        {
            
        }

        public MaskEditSelectionArgs(MaskEditOverlay shape)
        {
            selectedShapes.Add(shape);
        }

        public MaskEditSelectionArgs(List<MaskEditOverlay> shapes)
        {
            // The caller's list is stored directly rather than copied, so later changes the caller
            // makes are visible through selectedShapes.
            selectedShapes = shapes;
        }
    }

    public class MaskEditVisibleShapeArgs : EventArgs
    {
        public List<MaskEditOverlay> visibleShapes;

        public MaskEditVisibleShapeArgs()
        {
            
        }

        public MaskEditVisibleShapeArgs(List<MaskEditOverlay> shapes)
        {
            visibleShapes = shapes;
        }
    }
    #endregion
}

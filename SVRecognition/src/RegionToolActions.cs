/*
 * Keeps undo and redo stacks of region edits for a RegionTool, along with a list of selected
 * region drawings. OnCommit pushes each edit onto the undo stack and empties the redo stack. Undo
 * moves the top edit to the redo stack and raises CommitUndoRedo with a copy whose add and remove
 * lists are swapped. Redo moves an edit back and raises it unchanged. OnUndoRedo, subscribed in
 * the constructor, applies an edit to the region list of its field or plane and refreshes the
 * tool. RegionUndoRedoArgs carries the field, plane indices and region lists of one edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using DravoNia.Modeling.Storage;

namespace ValbeVio.SVRecognition
{
    public delegate void RegionCommitHandler(object sender, RegionUndoRedoArgs e);

    public class RegionToolActions : IUndoRedo
    {
        /// <summary>
        /// The tool that is re-initialized and refreshed after each undo or redo, and whose
        /// selection is checked.
        /// </summary>
        private RegionTool tool;

        //Action store
        private Stack<RegionUndoRedoArgs> undoStack = new Stack<RegionUndoRedoArgs>();
        /// <summary>
        /// Filled only by Undo and emptied by OnCommit, so redo is possible only until the next new
        /// edit.
        /// </summary>
        private Stack<RegionUndoRedoArgs> redoStack = new Stack<RegionUndoRedoArgs>();

        /// <summary>
        /// The constructor subscribes OnUndoRedo, so raising this applies the edit; further
        /// subscribers added with += also run.
        /// </summary>
        public RegionCommitHandler CommitUndoRedo = null;

        //Selection Management
        List<RegionDrawing> selectedRegions = new List<RegionDrawing>();

        public EventHandler SelectionChanged = null;
        /// <summary>
        /// Raised by OnCommit only, not by undo or redo.
        /// </summary>
        public RegionCommitHandler RegionCollectionChanged = null; 

        public RegionToolActions(RegionTool inputTool)
        {
            this.CommitUndoRedo += OnUndoRedo;
            this.tool = inputTool;
        }

        public void Undo()
        {
            if (undoStack.Count == 0) return;
            RegionUndoRedoArgs action = undoStack.Pop();
            redoStack.Push(action);
            // Example: an edit that added region A and removed B is undone as adding B and
            // removing A; the stored action keeps its own lists.
            RegionUndoRedoArgs invAction = action.Clone();
            invAction.undoRedoStatus = UndoRedoStatus.Undo;
            invAction.type = action.type;

            //Operational inversion
            invAction.regionsToRemove = action.regionsToAdd;
            invAction.regionsToAdd = action.regionsToRemove;

            CommitUndoRedo(this, invAction);
        }

        public void Redo()
        {
            if (redoStack.Count == 0) return;
            RegionUndoRedoArgs action = redoStack.Pop();
            // The stored edit is replayed as it was, and going back onto the undo stack lets it be
            // undone again.
            action.undoRedoStatus = UndoRedoStatus.Redo;
            undoStack.Push(action);
            CommitUndoRedo(this, action);
        }

        public void OnUndoRedo(object sender, RegionUndoRedoArgs e)
        {
            // Field-wide regions when useFieldGlobalRegions is set, otherwise those of the edit's
            // channel, mask, Z and T.
            ArrayList RegionDrawings = e.useFieldGlobalRegions
                ? ImagingUtility.GetRegions(e.Field, false, true)
                : ImagingUtility.GetRegions(e.Field, e.Chan, e.MaskIndex, e.Z, e.T, false, true);

            ArrayList filteredRegionDrawings = new ArrayList();
			
            // Additions come before removals, so a region named in both lists ends up removed.
            RegionDrawings.AddRange(e.regionsToAdd);

            if(e.regionsToRemove.Count > 0)
            {
                foreach(RegionDrawingBase region in RegionDrawings)
                {
                    if(!e.regionsToRemove.Contains(region))
                    {
                        filteredRegionDrawings.Add(region);
                    }
                }
                
                // The result is written back into the same ArrayList object instead of replacing
                // the variable.
                RegionDrawings.Clear();
                RegionDrawings.AddRange(filteredRegionDrawings);
            }

            // clear selection only if it has been removed by undo/redo
            bool containingSelection = false;
            // The edit selection is cleared only when its drawing is no longer among the resulting
            // regions; when nothing is selected it is always cleared.
            foreach (RegionDrawingBase regionDrawingBase in RegionDrawings)
            {
                if (tool.CurrentlySelectedPolyDrawing != null && regionDrawingBase == tool.CurrentlySelectedPolyDrawing.drawing)
                {
                    containingSelection = true;
                    break;
                }
            }
            if (!containingSelection)
            {
                tool.ClearEditSelection(true);
            }
            // refresh gallery
            tool.Init();
            tool.Refresh();
        }

        public void UpdateSelection(List<RegionDrawing> selectedItems)
        {
            // Keeps the caller's list itself, so the caller's later changes show up here and
            // AddSelection appends to that same list.
            selectedRegions = selectedItems;
            if(SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        public void AddSelection(RegionDrawing selectedItem)
        {
            selectedRegions.Add(selectedItem);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }

        }

        public List<RegionDrawing> GetSelectedRegions()
        {
            // Returns the live list, not a copy.
            return selectedRegions;
        }

        public RegionDrawing GetLastSelected()
        {
            // The last selected region is the last element of the list; null when the list is
            // empty.
            if(selectedRegions.Count > 0)
                return selectedRegions[selectedRegions.Count - 1];

            return null;
        }

        /// <summary>
        /// Every committed edit becomes undoable; the redo stack is cleared.
        /// </summary>
        public void OnCommit(EventArgs e)
        {
            // Callers pass a RegionUndoRedoArgs; any other EventArgs is pushed as null.
            undoStack.Push(e as RegionUndoRedoArgs);
            redoStack.Clear();
            if (RegionCollectionChanged != null)
            {
                RegionCollectionChanged(this, e as RegionUndoRedoArgs);
            }
        }

    }

    /// <summary>
    /// One region edit: the field and plane (Z, T, channel, mask) it applies to, the regions it
    /// adds and removes, and its undo or redo state.
    /// </summary>
    public class RegionUndoRedoArgs : EventArgs, ICloneable 
    {
        public int Z;
        public int T;
        public int Chan;
        public int MaskIndex;
        public Field Field;
        public List<RegionDrawingBase> regionsToRemove = new List<RegionDrawingBase>();
        public List<RegionDrawingBase> regionsToAdd = new List<RegionDrawingBase>();
        public UndoRedoStatus undoRedoStatus = UndoRedoStatus.None;
        public RegionEditType type = RegionEditType.None;
        public bool useFieldGlobalRegions = false;

        /// <summary>
        /// Copies every field, but the two lists and Field are shared with the source rather than
        /// duplicated, so Undo reassigns the lists instead of editing them.
        /// </summary>
        public RegionUndoRedoArgs Clone()
        {
            return new RegionUndoRedoArgs
            {
                Z = this.Z,
                T = this.T,
                Chan = this.Chan,
                MaskIndex = this.MaskIndex,
                Field = this.Field,
                regionsToRemove = this.regionsToRemove,
                regionsToAdd = this.regionsToAdd,
                undoRedoStatus = this.undoRedoStatus,
                type = this.type,
                useFieldGlobalRegions = this.useFieldGlobalRegions
            };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// Undo copies this kind onto the inverted edit unchanged.
    /// </summary>
    public enum RegionEditType
    {
        Add, Delete, None
    }
}

/*
 * Brackets bulk grid edits: the constructor saves the undo and read-only settings, deactivates the
 * current cell, disables undo and makes the grid writable, and Dispose restores both settings. If
 * an ExpDataViewer encloses the grid, painting of the grid and of the viewer's active grid is
 * suspended until Dispose, which also restores the active grid's scroll and can refresh the
 * viewer. A null grid makes both calls do nothing.
 */
using System;
using System.Windows.Forms;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging {
    class GridUpdateScope : IDisposable {
        ExpDataViewer viewer;
        GridControl grid;
        GridControl active;
        bool enableUndo;
        bool readOnly;
        bool refresh;

        public GridUpdateScope(GridControl grid)
            : this(grid, false) {
        }

        public GridUpdateScope(GridControl grid, bool refresh) {
            if (grid == null)
                return;
            viewer = GetRdc(grid);
            this.grid = grid;
            this.refresh = refresh;
            enableUndo = grid.CommandStack.Enabled;
            readOnly = grid.ReadOnly;
            grid.CurrentCell.Deactivate(true);
            grid.ResetVolatileData();
            grid.CommandStack.Enabled = false;
            grid.ReadOnly = false;
            if (viewer != null) {
                active = viewer.ActiveGrid;
                // When the scroll cannot be saved, active is cleared so Dispose neither ends its
                // update nor restores its scroll.
                if (active != null && viewer.SaveScroll(active, false))
                    active.BeginUpdate();
                else
                    active = null;
                grid.BeginUpdate();
            }
        }

        public void Dispose() {
            if (grid == null)
                return;
            try {
                grid.ReadOnly = readOnly;
                grid.CommandStack.Enabled = enableUndo;
                if (viewer != null) {
                    grid.EndUpdate(refresh);
                    if (active != null) {
                        active.EndUpdate();
                        viewer.RestoreScroll(active);
                    }
                    if (refresh)
                        FormsUtil.Refresh(viewer);
                }
            }
            finally {
                // Clearing grid makes a second Dispose return early instead of restoring settings
                // twice.
                grid = null;
            }
        }

        static ExpDataViewer GetRdc(GridControl grid) {
            Control parent = grid;
            try {
                // The walk stops at the first Form, and any exception while walking yields null.
                while (parent != null && !(parent is Form))
                {
                    if (parent is ExpDataViewer)
                        return (ExpDataViewer)parent;
                    parent = parent.Parent;
                }
            }
            catch { }
            return null;
        }
    }
}

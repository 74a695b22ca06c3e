using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DravoNia.Utility.Extensions;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;


namespace ValbeVio.MainGUI.Examination.Magnifier
{
    /// <summary>
    /// Provides 32-bit color channel magnification support for magnification-aware Controls.
    /// </summary>
    public static class Magnifier
    {
        /// <summary>
        /// False if a user preference, true if the magnifier is currently active.
        /// </summary>
        public static bool On
        {
            get { return false; }
            set
            {
                // Setting the same value again returns here, so the handlers below are never
                // attached twice.
                if (on == value)
                    return;

                on = value;

                if (on)
                {
                    // The panel is created once, on the first switch-on, and added to the main
                    // form's controls. Later switch-ons reuse it.
                    if (magnifierPanel == null)
                    {
                        magnifierPanel = new MagnifierPanel();
                        magnifierPanel.Size = new Size(200, 200);
                        magnifierPanel.Visible = false;
                        magnifierPanel.PixelGrid.CellMouseEnter += PixelGrid_CellMouseEnter;
                        magnifierPanel.PixelGrid.CellMouseLeave += PixelGrid_CellMouseLeave;
                        MainForm.Instance.Controls.Add(magnifierPanel);
                    }


                    // The panel's own move and click handlers are attached on every switch-on and
                    // removed on every switch-off. This keeps exactly one subscription of each
                    // while the magnifier is on.
                    magnifierPanel.MouseMove += magnifierPanelMouseMoveHandler;
                    magnifierPanel.MouseClick += magnifierPanelMouseClickHandler;
                    // Switching on always starts unpinned, so the panel follows the cursor again.
                    parked = false;
                    positionMagnifier();
                }
                else
                {
                    if (magnifierPanel != null)
                    {
                        // The panel is hidden before its handlers are detached. It stays in the
                        // form's controls and is reused if the magnifier is switched on again.
                        Visible = false;

                        magnifierPanel.MouseMove -= magnifierPanelMouseMoveHandler;
                        magnifierPanel.MouseClick -= magnifierPanelMouseClickHandler;

                        // The grid cell handlers are attached only when the panel is created, so
                        // switching on again after this does not re-attach them.
                        magnifierPanel.PixelGrid.CellMouseEnter -= PixelGrid_CellMouseEnter;
                        magnifierPanel.PixelGrid.CellMouseLeave -= PixelGrid_CellMouseLeave;
                    }
                }
            }
        }
        static void PixelGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The status bar shows the cell value only while the panel is pinned. While it follows
            // the cursor, the grid would move under the pointer and the text would flicker.
            if (!parked)   //固定窗口才在底部显示信息
                return;

            var dgv = sender as DataGridView;
            if (dgv == null)
                return;

            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            // The value at the entered cell is shown as text; a cell without a value shows empty text.
            MainForm.Instance.RightStatusPanel.Text = Convert.ToString(dgv[e.ColumnIndex, e.RowIndex].Value);
        }
        static void PixelGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (!parked)
                return;

            // Leaving a cell clears the status text, so a stale value is not left behind when the
            // pointer moves off the grid.
            MainForm.Instance.RightStatusPanel.Text = "";
        }

        /// <summary>
        /// False if the magnifier is completely hidden, true if it is showing.
        /// </summary>
        public static bool Visible
        {
            get { return visible; }
            set
            {
                // With no panel yet this does nothing, and setting the current state again is a
                // no-op.
                if (magnifierPanel == null || visible == value)
                    return;

                visible = value;
                if (visible)
                {
                    // Showing the panel always unpins it. A pinned panel that was hidden comes
                    // back following the cursor.
                    parked = false;
                    magnifierPanel.Show();
                    // Brought to the front so it is drawn above the image views inside the main
                    // form.
                    magnifierPanel.BringToFront();
                }
                else
                    magnifierPanel.Hide();
            }
        }

        static void magnifierPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // While pinned, moves over the panel are ignored. A repeat of the last position is
            // also skipped, to avoid redundant repositioning and refreshing.
            if (parked || e.Location == lastMousePosition)
                return;
            lastMousePosition = e.Location;
            positionMagnifier();
        }
        static void magnifierPanel_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click hides the panel only while it follows the cursor. A right click toggles
            // pinning. A left click on a pinned panel does nothing.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && !parked)
            {
                Visible = false;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                parked = !parked;
        }

        /// <summary>
        /// The magnification panel displayed onscreen near the cursor.
        /// </summary>
        public static MagnifierPanel MagnifierPanel
        {
            get { return magnifierPanel; }
        }

        /// <summary>
        /// Adds the specified control to the magnifiable controls collection and
        /// begins monitoring mouse movement of the control.
        /// </summary>
        /// <param name="control"></param>
        public static bool AddMagnifiedControl(Control control)
        {
            // Remove existing handler
            control.MouseEnter -= mouseEnterHandler;

            // Add new handler
            control.MouseEnter += mouseEnterHandler;

            // Remove existing handler
            control.MouseMove -= mouseMoveHandler;
            // Add new handler
            control.MouseMove += mouseMoveHandler;
            // The enter and move handlers are removed before they are added, so adding the same
            // control twice leaves one subscription each. The click handler and the list entry are
            // not guarded this way and can be duplicated.
            control.MouseClick += control_MouseClick;
            magnifiedControls.Add(control);

            // Always returns true.
            return true;
        }

        /// <summary>
        /// Removes the specified control to the magnifiable controls collection
        /// and terminates any magnification events for it.
        /// </summary>
        /// <param name="control"></param>
        public static void RemoveMagnifiedControl(Control control)
        {
            // Removing a handler that was never added is a no-op, so this can be called for a
            // control that was never registered.
            control.MouseEnter -= mouseEnterHandler;
            control.MouseMove -= mouseMoveHandler;
            control.MouseClick -= mouseClickHandler;
            // An ArrayList removes only the first matching entry.
            magnifiedControls.Remove(control);
        }

        private static void handleControlClick()
        {
            if (!On) return;

            positionMagnifier();
            Visible = true;

            // Unless Ctrl is held, the stored position is cleared and a synthetic move is replayed
            // at that position. Without clearing it, the equality check in the move handler would
            // skip the replay.
            if ((Control.ModifierKeys & Keys.Control) == 0)
            {
                Point pos = lastMousePosition;
                lastMousePosition = Point.Empty;
                // The replayed move goes through the same pinned check as a real one.
                magnifierPanel_MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, pos.X, pos.Y, 0));
            }
        }

        /// <summary>
        /// Slightly less automatic, but much faster alternative to the built-
        /// in mechanism for handling IMagnifiable controls that you cannot
        /// otherwise alter, such as DataGridViews.
        /// </summary>
        /// <param name="control"></param>
        public static void MagnifiedControlMouseClick(Control control)
        {
            if (!(control is IMagnifiable))
                return;

            // The parent is passed because the parent is what is registered in the magnified
            // controls list. The event args are unused there, so null is passed.
            control_MouseEnter(control.Parent, null);           // to set currentControl
            handleControlClick();
        }


        /// <summary>
        /// Slightly less automatic, but much faster alternative to the built-
        /// in mechanism for handling IMagnifiable controls that you cannot
        /// otherwise alter, such as DataGridViews.
        /// </summary>
        /// <param name="control"></param>
        public static void MagnifiedControlMouseMove(Control control)
        {
            if (!(control is IMagnifiable))
                return;

            // Repositions only while the magnifier is both on and showing. Moves never make it
            // appear; only a click does.
            if (On && Visible)
                positionMagnifier();
        }


        static void control_MouseClick(object sender, MouseEventArgs e)
        {
            handleControlClick();
        }


        static void control_MouseEnter(object sender, EventArgs e)
        {
            Control control = sender as Control;
            // Only registered controls become current, and only while the magnifier is on.
            if (!On || control == null || !magnifiedControls.Contains(control))
                return;

            // Is sender an IRenderer?  If so, is it the activeRenderer within MainForm?
            if (control is IRenderer)
            {
                // A renderer counts only when its form is the active MDI child. Entering a view in
                // a background window does not steal the magnifier.
                if (control.FindForm() == null || control.FindForm() != MainForm.Instance.ActiveMdiChild)
                    return;
            }

            // The most recently entered qualifying control is the source for later positioning.
            // Leaving a control does not clear it.
            currentControl = control;                           // assume last one we entered is the one
        }


        /// <summary>
        /// If NOT over the rendering windows, just refresh on every move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void control_MouseMove(object sender, MouseEventArgs e)
        {
            Control control = sender as Control;
            if (control == null || !magnifiedControls.Contains(control))
                return;

            // Is sender an IRenderer?  If so, is it the activeRenderer within MainForm?
            if (control is IRenderer)
            {
                if (control.FindForm() == null || control.FindForm() != MainForm.Instance.ActiveMdiChild)
                    return;
            }

            // Mouse moves only reposition a panel that is already showing.
            if (!Visible)
                return;

            positionMagnifier();
        }


        private static Control currentControl = null;
        /// <summary>
        /// Point.Empty doubles as "no previous position", which forces the next move to be handled.
        /// </summary>
        private static Point lastMousePosition = Point.Empty;
        private static bool parked = false;
        private static bool on = false;
        private static bool visible = false;

        static MouseEventHandler magnifierPanelMouseMoveHandler = new MouseEventHandler(magnifierPanel_MouseMove);
        static MouseEventHandler magnifierPanelMouseClickHandler = new MouseEventHandler(magnifierPanel_MouseClick);
        static MagnifierPanel magnifierPanel = null;
        static ArrayList magnifiedControls = new ArrayList();
        static MouseEventHandler mouseClickHandler = new MouseEventHandler(control_MouseClick);
        static EventHandler mouseEnterHandler = new EventHandler(control_MouseEnter);
        static MouseEventHandler mouseMoveHandler = new MouseEventHandler(control_MouseMove);

        /// <summary>
        /// This is the actual workhorse of the magnifier; it handles properly resizing and 
        /// positioning the window and causing it to Refresh itself.
        /// </summary>
        static void positionMagnifier()
        {
            // Nothing can be positioned before the panel has been created by switching on.
            if (magnifierPanel == null)
                return;

            if (!On || magnifierPanel == null)
                return;

            // With no current control, or one whose view is not the active MDI child, the panel is
            // left where it is.
            if (currentControl == null ||
                (currentControl is IRenderer && currentControl.FindForm() != MainForm.Instance.ActiveMdiChild))
                return;

            if (currentControl is IMagnifiable)
            {
                // Leaving the magnify region of an IMagnifiable source hides the panel. A later
                // click is needed to show it again.
                if (!((IMagnifiable)currentControl).PointInMagnifyRegion(Cursor.Position))
                {
                    Visible = false;
                    return;
                }
            }

            MagnifierPanel panel = magnifierPanel;
            IMagnifiable source = null;

            // Is the current control an IMagnifiable?
            if (currentControl is IMagnifiable)
            {
                source = currentControl as IMagnifiable;
            }
            else
            {
                // Try to find an IMagnifiable child under the point
                Point pos = currentControl.PointToClient(Cursor.Position);
                // A non-magnifiable container is searched only one level deep for a magnifiable
                // child under the cursor. Source may stay null and is passed on as is.
                Control c = currentControl.GetChildAtPoint(pos);
                if (c is IMagnifiable)
                {
                    source = c as IMagnifiable;
                }
            }

            panel.MagnifyAtCursor(source);

            Point wndPos = MainForm.Instance.PointToClient(System.Windows.Forms.Cursor.Position);
            // The panel is centred on the cursor. For the 200 by 200 panel, the cursor at client
            // (500, 300) puts the top-left at (400, 200).
            wndPos.Offset(-panel.Width / 2, -panel.Height / 2);
            Point mp = magnifierPanel.Location;
            // Moving and refreshing only when the location actually changes avoids repainting the
            // view on every event.
            if (mp.X != wndPos.X || magnifierPanel.Location.Y != wndPos.Y)
            {
                magnifierPanel.Location = wndPos;

                // The source view is refreshed after the move, so the area the panel previously
                // covered is repainted.
                FormsUtil.Refresh(currentControl);
            }
        }

    }
}

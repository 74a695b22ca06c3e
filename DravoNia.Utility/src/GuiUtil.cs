using System;
using System.Windows.Forms;
using System.Drawing;
using DrawPoint = System.Drawing.Point;
using DrawRect = System.Drawing.Rectangle;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;
using WinWindow = System.Windows.Window;

namespace DravoNia.Utility
{
    /// <summary>
    /// Contains functions for commmon GUI concerns.
    /// </summary>
    public static class GuiUtil
    {
        /// <summary>
        /// Enables the specified controls.
        /// </summary>
        public static void EnableControls(params Control[] controls)
        {
            // A null array or null entry throws; an empty call does nothing. The same applies to
            // the other three helpers.
            foreach (Control c in controls)
            {
                c.Enabled = true;
            }
        }
        /// <summary>
        /// Disables the specified controls.
        /// </summary>
        public static void DisableControls(params Control[] controls)
        {
            foreach (Control c in controls)
            {
                c.Enabled = false;
            }
        }
        /// <summary>
        /// Shows the specified controls.
        /// </summary>
        public static void ShowControls(params Control[] controls)
        {
            foreach (Control c in controls)
            {
                c.Visible = true;
            }
        }
        /// <summary>
        /// Hides the specified controls.
        /// </summary>
        public static void HideControls(params Control[] controls)
        {
            foreach (Control c in controls)
            {
                c.Visible = false;
            }
        }

        /// <param name="toSearch">The control to start the search from. Search is recursive on children controls looking for focus.</param>
        /// <returns>The the child control with current focus</returns>
        public static Control FindFocusedControl(Control toSearch) {
            // A control with no focus inside it yields null rather than itself.
            if (toSearch == null || !toSearch.ContainsFocus)
                return null;
            ContainerControl cont = toSearch as ContainerControl;
            Control focus = toSearch;
            while (cont != null) {
                if (focus.Focused)
                    return focus;
                // Throws if ActiveControl is null while the container still claims to contain
                // focus.
                if (!cont.ActiveControl.ContainsFocus)
                    return null;
                focus = cont.ActiveControl;
                cont = focus as ContainerControl;
            }
            // Descent stops at the first non-container, which is returned as the focused control.
            return focus;
        }

        /// <param name="toPosition">The location and size of object being positioned</param>
        /// <param name="center">Where to center at</param>
        /// <param name="hostingScreen">The screen we want to be on</param>
        /// <param name="padding">The total space to leave around the item to position</param>
        /// <summary>
        /// Get a new placement that is centered at a point on a screen with padding around
        /// the bounding rectangle. The rectangle is also adjusted as much as possible to fit the
        /// available space balanced on each side.
        /// </summary>
        public static Point GetCenteredPosition(Rectangle toPosition, DrawPoint center, Screen hostingScreen, int padding = 40)
        {
            Rectangle screenSize = hostingScreen.WorkingArea;
            // Top-left that centers the rectangle on the point, e.g. width 200 at X 500 gives X
            // 400.
            Point screenoff = new Point(center.X - toPosition.Width / 2, center.Y - toPosition.Height / 2);
            // Right and bottom edges are checked first; an item wider than the screen minus
            // padding ends up past the left margin.
            if (screenoff.X + toPosition.Width + padding > screenSize.Right)
                screenoff.X = screenSize.Right - toPosition.Width - padding;
            else if (screenoff.X < padding + screenSize.Left)
                screenoff.X = padding + screenSize.Left;
            if (screenoff.Y + toPosition.Height + padding > screenSize.Bottom)
                screenoff.Y = screenSize.Bottom - toPosition.Height - padding;
            else if (screenoff.Y < padding + screenSize.Top)
                screenoff.Y = padding + screenSize.Top;
            return screenoff;
        }

        /// <param name="toPosition">The location and size of object being positioned</param>
        /// <param name="center">Where to center at</param>
        /// <param name="hostingScreen">The screen we want to be on</param>
        /// <param name="padding">The total space to leave around the item to position</param>
        /// <summary>
        /// Get a new placement that is centered at a point on a screen with padding around
        /// the bounding rectangle. The rectangle is also adjusted as much as possible to fit the
        /// available space balanced on each side.
        /// </summary>
        public static WinPoint GetCenteredPosition(WinRect toPosition, DrawPoint center, Screen hostingScreen, int padding = 40)
        {
            // Same clamping as the Drawing overload, in WPF units against pixel screen bounds
            // without DPI conversion.
            Rectangle screenSize = hostingScreen.WorkingArea;
            WinPoint screenoff = new WinPoint(center.X - toPosition.Width / 2, center.Y - toPosition.Height / 2);
            if (screenoff.X + toPosition.Width + padding > screenSize.Right)
                screenoff.X = screenSize.Right - toPosition.Width - padding;
            else if (screenoff.X < padding + screenSize.Left)
                screenoff.X = padding + screenSize.Left;
            if (screenoff.Y + toPosition.Height + padding > screenSize.Bottom)
                screenoff.Y = screenSize.Bottom - toPosition.Height - padding;
            else if (screenoff.Y < padding + screenSize.Top)
                screenoff.Y = padding + screenSize.Top;
            return screenoff;
        }

        /// <summary>
        /// If a window is active this determines the position of the center point of the control on the
        /// current screen and then places the WPF window centered on that point.
        /// </summary>
        public static void centerWindow(Control toCenter, WinWindow windowToCenter) {
            // Inactive windows are left where they are.
            if (windowToCenter.IsActive) {
                // The midpoint is taken in the control's own client coordinates before
                // PointToScreen converts it.
                Point clientCenter = toCenter.PointToScreen(new Point(toCenter.Width / 2, toCenter.Height / 2));
                WinPoint screenoff = GetCenteredPosition(windowToCenter.RestoreBounds, clientCenter, Screen.FromPoint(clientCenter));
                windowToCenter.Left = screenoff.X;
                windowToCenter.Top = screenoff.Y;
            }
        }

        /// <summary>
        /// This shifts the window position of the Form based on the offset between the target screen and the current
        /// screen that holds the top left corner of the window. The new location is then adjusted to fit on the new
        /// screen.
        /// </summary>
        public static void ShiftScreen(Screen targetScreen, Form shiftForm) {
            //Capture current position compared to its screen
            Screen currentScreen = Screen.FromHandle(shiftForm.Handle);
            DrawPoint windowPos = shiftForm.DesktopLocation;
            // Keeps the offset from the old screen's working area so the window lands at the same
            // relative spot.
            DrawPoint relative = DrawUtil.Subtract(windowPos, currentScreen.WorkingArea.Location);
            //Obtain a relative target position
            DrawPoint target = DrawUtil.Add(targetScreen.WorkingArea.Location, relative);
            // GetCenteredPosition expects a center point, so the top-left target is moved to the
            // window's middle.
            target.Offset(shiftForm.Width/2, shiftForm.Height/2);
            // Clamps with the client size, which excludes the border and title bar, so the full
            // window may overrun the padding slightly.
            target = GetCenteredPosition(shiftForm.ClientRectangle, target, targetScreen);
            shiftForm.DesktopLocation = target;
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();
        [DllImport("user32.dll")]
        public static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

        /// <summary>
        /// Passed as GetGuiResources flags: 0 counts GDI objects and 1 counts USER objects.
        /// </summary>
        private enum ResourceType {
            Gdi = 0,
            User = 1
        }
        public static int GetWindowHandlesForCurrentProcess(IntPtr processHandle) {
            uint gdiCount = GetGuiResources(processHandle, (uint)ResourceType.Gdi);
            uint userCount = GetGuiResources(processHandle, (uint)ResourceType.User);
            // Returns GDI and USER object counts summed, not only window handles; Convert throws
            // if the sum exceeds int range.
            return Convert.ToInt32(gdiCount + userCount);
        }

        /// <summary>
        /// Declared before the constants it lists, which is fine because const values are compiled
        /// in.
        /// </summary>
        private static readonly ReadOnlyCollection<int> WINDOWS_MESSAGE_MOUSE_BUTTON_EVENTS = new List<int> {
            GuiUtil.WINDOWS_MESSAGE_LEFT_BUTTON_DOWN, GuiUtil.WINDOWS_MESSAGE_LEFT_BUTTON_UP, GuiUtil.WINDOWS_MESSAGE_LEFT_BUTTON_DOUBLE_CLICK, 
            GuiUtil.WINDOWS_MESSAGE_MIDDLE_BUTTON_DOWN, GuiUtil.WINDOWS_MESSAGE_MIDDLE_BUTTON_UP, GuiUtil.WINDOWS_MESSAGE_MIDDLE_BUTTON_DOUBLE_CLICK, 
            GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_DOWN, GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_UP, GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_DOUBLE_CLICK 
        }.AsReadOnly();
        private static readonly ReadOnlyCollection<int> WINDOWS_MESSAGE_MOUSE_DOWN_EVENTS = new List<int> {
            GuiUtil.WINDOWS_MESSAGE_LEFT_BUTTON_DOWN, GuiUtil.WINDOWS_MESSAGE_MIDDLE_BUTTON_DOWN, GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_DOWN
        }.AsReadOnly();
        private static readonly ReadOnlyCollection<int> WINDOWS_MESSAGE_MOUSE_DOUBLE_CLICK_EVENTS = new List<int> {
            GuiUtil.WINDOWS_MESSAGE_LEFT_BUTTON_DOUBLE_CLICK, GuiUtil.WINDOWS_MESSAGE_MIDDLE_BUTTON_DOUBLE_CLICK,
            GuiUtil.WINDOWS_MESSAGE_RIGHT_BUTTON_DOUBLE_CLICK
        }.AsReadOnly();

        public static int GetXCoordinate(Message mouseMessage) {
            // The low 16 bits hold X as unsigned, so positions left of the client area on another
            // monitor come out large rather than negative.
            return (int)mouseMessage.LParam & 65535;
        }

        public static int GetYCoordinate(Message mouseMessage) {
            // The mask keeps only bits 16 to 27 of the high word, so Y above 4095 wraps and
            // negative Y is not sign-extended.
            return ((int)mouseMessage.LParam & 268369920) >> 16;
        }

        public static DrawPoint GetMouseCoordinates(Message mouseMessage) {
            return new DrawPoint(GuiUtil.GetXCoordinate(mouseMessage), GuiUtil.GetYCoordinate(mouseMessage));
        }

        public static bool IsMouseButtonMessage(Message mouseMessage) {
            // Only left, middle and right buttons are recognized; X buttons and wheel messages
            // return false.
            return GuiUtil.WINDOWS_MESSAGE_MOUSE_BUTTON_EVENTS.Contains(mouseMessage.Msg);
        }

        public static bool IsMouseDownMessage(Message mouseMessage) {
            return GuiUtil.WINDOWS_MESSAGE_MOUSE_DOWN_EVENTS.Contains(mouseMessage.Msg);
        }

        public static bool IsMouseDoubleClickMessage(Message mouseMessage) {
            return GuiUtil.WINDOWS_MESSAGE_MOUSE_DOUBLE_CLICK_EVENTS.Contains(mouseMessage.Msg);
        }

        /// <summary>
        /// Standard Win32 mouse message IDs; the middle button ones follow the right button ones
        /// numerically.
        /// </summary>
        public const int WINDOWS_MESSAGE_LEFT_BUTTON_DOWN = 513;
        public const int WINDOWS_MESSAGE_LEFT_BUTTON_UP = 514;
        public const int WINDOWS_MESSAGE_LEFT_BUTTON_DOUBLE_CLICK = 515;
        public const int WINDOWS_MESSAGE_MIDDLE_BUTTON_DOWN = 519;
        public const int WINDOWS_MESSAGE_MIDDLE_BUTTON_UP = 520;
        public const int WINDOWS_MESSAGE_MIDDLE_BUTTON_DOUBLE_CLICK = 521;
        public const int WINDOWS_MESSAGE_RIGHT_BUTTON_DOWN = 516;
        public const int WINDOWS_MESSAGE_RIGHT_BUTTON_UP = 517;
        public const int WINDOWS_MESSAGE_RIGHT_BUTTON_DOUBLE_CLICK = 518;
    }
}

/*
 * Shows an auto-sized light-yellow label that follows the mouse over its parent control. Turning
 * TrackingOn on hooks the parent's MouseMove event, and each move calls UpdateDisplay, which
 * places the label at the cursor plus OffsetFromCursor, kept inside the parent's client area, and
 * sets its text from TextProvider or, without one, from the cursor coordinates. Parent must be set
 * before TrackingOn is changed.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ValbeVio.MainGUI.Utility
{
    public class PopupLabel : Label
    {
        /// <summary>
        /// Created once in the constructor so the same delegate is added to and removed from the
        /// parent's MouseMove.
        /// </summary>
        private System.Windows.Forms.MouseEventHandler mouseMoveHandler;
        private System.Drawing.Size offsetFromCursor;
        private TextProvider textProvider;

        private bool trackingOn;

        public System.Drawing.Size OffsetFromCursor
        {
            get
            {
                return this.offsetFromCursor;
            }
            set
            {
                this.offsetFromCursor = value;
            }
        }

        public TextProvider TextProvider
        {
            get
            {
                return this.textProvider;
            }
            set
            {
                this.textProvider = value;
            }
        }

        public bool TrackingOn
        {
            get
            {
                return this.trackingOn;
            }
            set
            {
                this.trackingOn = value;
                // Enabling positions and fills the label before it becomes visible.
                if (this.trackingOn)
                {
                    this.Parent.MouseMove += mouseMoveHandler;
                    this.UpdateDisplay();
                    this.Visible = true;
                }
                else
                {
                    this.Parent.MouseMove -= mouseMoveHandler;
                    this.Visible = false;
                }
            }
        }

        public PopupLabel()
        {
            this.Visible = false;
            this.AutoSize = true;
            this.BackColor = Color.LightYellow;
            this.offsetFromCursor = new Size(0, 0);
            this.mouseMoveHandler =
                new MouseEventHandler(this.MouseMoved);
        }

        private Point PickDisplayLocation()
        {
            Point cursorInParent = this.Parent.PointToClient(Cursor.Position);
            Point labelOffsetFromCursor =
                new Point(cursorInParent.X,
                    cursorInParent.Y);
            labelOffsetFromCursor.Offset(
                this.offsetFromCursor.Width,
                this.offsetFromCursor.Height);

            // Make sure the popup will stay within the client area
            Rectangle clientArea = this.Parent.ClientRectangle;
            if (labelOffsetFromCursor.X < clientArea.Left)
            {
                labelOffsetFromCursor.X = clientArea.Left;
            }
            if (labelOffsetFromCursor.X + this.Width > clientArea.Right)
            {
                labelOffsetFromCursor.X = clientArea.Right - this.Width;
            }
            // Above the top: if the cursor is inside the area, Y is set from the cursor plus the
            // vertical offset; otherwise the label is pinned to the top edge.
            if (labelOffsetFromCursor.Y < clientArea.Top)
            {
                if (cursorInParent.Y > clientArea.Top)
                {
                    labelOffsetFromCursor.Y = cursorInParent.Y + this.OffsetFromCursor.Height;
                }
                else
                {
                    labelOffsetFromCursor.Y = clientArea.Top;
                }
            }
            // Past the bottom while the cursor is inside, the label moves above the cursor.
            // Example: client 200x150, label 50x15, cursor (190,145), offset (10,10) gives
            // (200,155); X is clamped from 200 to 150, and Y becomes 145-15 = 130.
            if (labelOffsetFromCursor.Y + this.Height > clientArea.Bottom)
            {
                if (cursorInParent.Y < clientArea.Bottom)
                {
                    labelOffsetFromCursor.Y = cursorInParent.Y - this.Height;
                }
                else
                {
                    labelOffsetFromCursor.Y = clientArea.Bottom - this.Height;
                }
            }

            return labelOffsetFromCursor;
        }

        private void UpdateDisplay()
        {
            // Location is set before Text changes, so clamping uses the size AutoSize gave the
            // previous text.
            this.Location = this.PickDisplayLocation();

            if (this.textProvider != null)
            {
                // The provider is called with no arguments on every update, and its result becomes
                // the label text.
                this.Text = this.textProvider();
            }
            else
            {
                this.Text =
                    this.Parent.PointToClient(Cursor.Position).ToString();
            }
        }

        private void MouseMoved(object sender, MouseEventArgs e)
        {
            this.UpdateDisplay();
        }
    }
}

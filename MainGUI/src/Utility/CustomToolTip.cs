/*
 * Borderless tooltip window that shows a bitmap with a block of text to its right. Setting the
 * image or text, or constructing with an image, runs UpdateComponents, which cuts every run of
 * digits after a '.' to three, measures the text label and sizes the form around both parts. That
 * layout needs an image, so text set without one waits until an image arrives. The caller places
 * the window with SetSmartLocation, which keeps it on the working area near the cursor, and shows
 * or hides it with SetVisibleNoActive, which puts it in the topmost band without activation.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    public class CustomToolTip : Form
    {
        /// <summary>
        /// A null image clears the picture without relayout; a non-null one resizes the whole
        /// tooltip.
        /// </summary>
        public Bitmap Image
        {
            set
            {
                this.m_Image.Image = value;
                if (value != null)
                {
                    this.UpdateComponents();
                }
            }
        }
        /// <summary>
        /// Once a layout has run, the getter returns the reformatted text with decimals cut to
        /// three digits, not the string that was set.
        /// </summary>
        public string Info
        {
            get
            {
                return this.m_Text.Text;
            }
            set
            {
                this.m_Text.Text = value;
                // UpdateComponents also needs a non-null image, so the relayout waits until an
                // image is set.
                if (value != null && this.m_Image.Image != null)
                {
                    this.UpdateComponents();
                }
            }
        } //text
        /// <summary>
        /// Values outside 0.0 to 1.0 are ignored and the current opacity stays.
        /// </summary>
        public double ToolTipOpacity
        {
            get
            {
                return toolTipOpacity;
            }
            set
            {
                if (value >= 0.0 && value <= 1.0)
                {
                    this.toolTipOpacity = value;
                    this.Opacity = value;
                }
            }
        }
        /// <summary>
        /// Acts as a frame: the picture box sits inside it at offset 1, so the holder is two pixels
        /// wider and taller than the image.
        /// </summary>
        private Label m_ImageHolder;
        private PictureBox m_Image;
        private Label m_Text;
        private Font m_LabelFont;
        private double toolTipOpacity = 1.0;

        public CustomToolTip() : this(null, null)
        {
        }

        public CustomToolTip(Bitmap image, string text) : this(image, text, 1.0)
        {
        }

        /// <summary>
        /// The child controls are built and nested before Initialize, since Initialize and
        /// UpdateComponents size them.
        /// </summary>
        public CustomToolTip(Bitmap image, string text, double opcity)
        {

            this.m_ImageHolder = new Label();
            this.m_Image = new PictureBox();
            this.m_Text = new Label();
            this.m_LabelFont = new Font("Arial", 9.0f);

            this.m_ImageHolder.Controls.Add(m_Image);
            this.Controls.Add(m_ImageHolder);
            this.Controls.Add(m_Text);

            this.Initialize(image, text, opcity);
            this.toolTipOpacity = opcity;
        }

        private class UtilFuncs
        {
            public const int HWND_TOPMOST = -1;
            public const int SWP_NOSIZE = 0x0001;
            public const int SWP_NOMOVE = 0x0002;
            public const int SWP_NOZORDER = 0x0004;
            public const int SWP_NOACTIVATE = 0x0010;
            public const int SWP_SHOWWINDOW = 0x0040;
            public const int SWP_HIDEWINDOW = 0x0080;
            public const int SWP_DRAWFRAME = 0x0020;

            [DllImport("USER32.dll", CharSet = CharSet.Auto)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

            /// <summary>
            /// HWND_TOPMOST with SWP_NOMOVE, SWP_NOSIZE, SWP_SHOWWINDOW and SWP_NOACTIVATE puts the
            /// window in the topmost band and shows it, keeping its position and size and leaving
            /// focus where it is.
            /// </summary>
            public static void ShowWindowTopMost(System.IntPtr handle)
            {
                UtilFuncs.SetWindowPos(handle, (IntPtr)(-1), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW | SWP_NOACTIVATE);
            }

            public static void SetVisibleNoActivate(Control control, bool visible)
            {
                if (visible)
                {
                    // The window is raised to the topmost band without activation before Visible
                    // is set; hiding only clears Visible.
                    CustomToolTip.UtilFuncs.ShowWindowTopMost(control.Handle);
                    control.Visible = true;
                }
                else
                {
                    control.Visible = false;
                }
            }
        }

        public void SetVisibleNoActive(bool active)
        {
            CustomToolTip.UtilFuncs.SetVisibleNoActivate(this, active);
        }

        /// <summary>
        /// Places the tooltip below the cursor, shifted down by the cursor's height. If it fits on
        /// neither side of the point horizontally, it is pinned 2 pixels inside the left edge;
        /// otherwise the same test applies vertically against the top. After placement, overflow
        /// past the right edge flips it left of the point and overflow past the bottom lifts it
        /// above the cursor. Example: cursor height 32, point (100, 900), height 200, bottom 1040:
        /// Y becomes 932, which overflows, so Top becomes 932 - (200 + 48) = 684.
        /// </summary>
        public void SetSmartLocation(Point mousePos)
        {
            int cursorPadding = Cursor.Current.Size.Height;
            mousePos.Y += cursorPadding;

            Rectangle screenWorkingArea = Screen.GetWorkingArea(this);
            if ((mousePos.X + this.Width) > screenWorkingArea.Right && (mousePos.X - this.Width) < screenWorkingArea.Left)
            {
                mousePos.X = screenWorkingArea.Left + 2;
            }
            else if ((mousePos.Y + this.Height) > screenWorkingArea.Bottom && (mousePos.Y - this.Height) < screenWorkingArea.Top)
            {
                mousePos.Y = screenWorkingArea.Top + 2;
            }

            this.Location = mousePos;

            if ((mousePos.X + this.Width) > screenWorkingArea.Right)
            {
                this.Left -= this.Width;
            }
            if ((mousePos.Y + this.Height) > screenWorkingArea.Bottom)
            {
                this.Top -= (this.Height + (int)(1.5f * cursorPadding));
            }
        }

        /// <summary>
        /// Needs m_Image.Image to be non-null, which every caller checks first.
        /// </summary>
        private void UpdateComponents()
        {
            // Resize Image //

            this.m_ImageHolder.SetBounds(0, 0, this.m_Image.Image.Width + 2, this.m_Image.Image.Height + 2);
            this.m_Image.SetBounds(1, 1, this.m_Image.Image.Width, this.m_Image.Image.Height);

            // Resize Height with multiline //

            int rows = 1;
            // Text is copied character by character; after each '.' at most decimalPointLimit
            // digits are kept and the rest of that digit run is dropped, so "x=12.34567\ny"
            // becomes "x=12.345\ny".
            int decimalPointLimit = 3;
            StringBuilder stringBuilder = new StringBuilder(this.m_Text.Text.Length);

            // Find and format floating point value 
            for (int n = 0; n < this.m_Text.Text.Length; n++)
            {
                // Replace all value after decimal point with a limit of decimalPointlimit value
                if (this.m_Text.Text[n] == '.') // for all the double value
                {
                    // first decimal point 
                    stringBuilder.Append(this.m_Text.Text[n++]);

                    // n count for decimal point
                    int n0 = 0;

                    // A '.' at the very end has already been appended, so copying stops here.
                    if (n >= this.m_Text.Text.Length)
                        break;

                    // run again 
                    while (char.IsDigit(this.m_Text.Text[n]))
                    {
                        if (n0 < decimalPointLimit) // append the number after the decimal point up to decimalPointLimit
                        {
                            stringBuilder.Append(this.m_Text.Text[n]);
                            n0++;
                        }

                        // count character in the list 
                        n++;

                        // buffer overflow
                        if (n >= this.m_Text.Text.Length)
                            goto end;
                    }
                }

                // Resize by \n token 
                if (this.m_Text.Text[n] == '\n')
                {
                    // Each '\n' is counted; the autosized height already covers every line.
                    rows++;
                }

                // Reached with the first non-digit after a decimal run, or any other character, so
                // it is still copied; when the text ends inside a digit run the goto skips this
                // and the loop ends.
                stringBuilder.Append(this.m_Text.Text[n]);
            end:
                { };
            }

            // Writing back the formatted text changes what Info returns; a second run leaves it
            // unchanged since no run exceeds three digits any more.
            this.m_Text.Text = stringBuilder.ToString();

            // To measure size
            this.m_Text.AutoSize = true;
            // AutoSize is on only while the label measures its text, then off again so SetBounds
            // can fix it beside the image holder at that size.
            int width = this.m_Text.Width;
            int height = this.m_Text.ClientSize.Height;

            // Resize accordingly with description
            this.m_Text.AutoSize = false;
            this.m_Text.SetBounds(this.m_ImageHolder.Bounds.X + this.m_ImageHolder.Width, this.m_ImageHolder.Bounds.Y, width, height);

            // Resize Height //

            this.Width = this.m_Image.Width + this.m_Text.Width + 3;
            // The form wraps image and text side by side: width adds 3 pixels, height takes the
            // taller part plus 2.
            this.Height = Math.Max(this.m_ImageHolder.Height, this.m_Text.Height) + 2;

            this.PerformLayout();
        }

        /// <summary>
        /// Can be called again to reset the tooltip; layout runs only when an image is given.
        /// </summary>
        public void Initialize(Bitmap image, string text, double opcity)
        {
            m_Image.Image = image;
            m_Image.BorderStyle = BorderStyle.None;
            m_ImageHolder.Text = "";
            m_ImageHolder.BackColor = Color.LightGoldenrodYellow;
            m_ImageHolder.BorderStyle = BorderStyle.None;

            m_Text.Text = text;
            m_Text.Font = m_LabelFont;
            m_Text.BorderStyle = BorderStyle.None;
            m_Text.BackColor = Color.LightGoldenrodYellow;

            this.Opacity = opcity;
            this.SetStyle(ControlStyles.Selectable, false);
            this.Enabled = true;
            // BackColor equals TransparencyKey, so any part of the form not covered by the image
            // holder or text label is drawn transparent.
            this.BackColor = Color.Red;
            this.TransparencyKey = Color.Red;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;

            if (image != null)
            {
                this.UpdateComponents();
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CustomToolTip
            // 
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "CustomToolTip";
            this.Opacity = 0.5D;
            this.ResumeLayout(false);

        }
    }
}

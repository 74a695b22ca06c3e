/*
 * A borderless, topmost, single-instance form that shows the active recognition frame's gallery
 * filling the screen. Flip moves the gallery control out of the frame's viewer into this form and
 * back. While the gallery is away, its frame is hidden and remembered here so the gallery can be
 * restored to it. Key presses reach OnKeyDown directly or are forwarded from the gallery's KeyDown
 * while it is hosted here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// displays the first control on the control stack in fullscreen size
    /// </summary>
    public class FullscreenViewer : Form
    {
        private static FullscreenViewer instance;
        /// <summary>
        /// Created lazily on first access; Instantiated lets callers test for an instance without
        /// creating one.
        /// </summary>
        public static FullscreenViewer Instance
        {
            get
            {
                if (instance == null)
                    instance = new FullscreenViewer();
                return instance;
            }
        }

        public static bool Instantiated
        {
            get { return instance != null; }
        }

        private int screen = -1;
        public int ScreenPos
        {
            get { return screen; }
            set
            {
                // Values past the last screen are clamped. For example, with 3 screens, 5 becomes
                // 2. Negative values select a span from the origin to the largest right and bottom
                // edge of all screens, so two 1920x1080 screens side by side give 3840x1080.
                value = Math.Min(value, Screen.AllScreens.Length - 1);
                if (value < 0)
                {
                    Location = Point.Empty;
                    Size s = Size.Empty;
                    for (int i = 0; i < Screen.AllScreens.Length; ++i)
                    {
                        s.Width = Math.Max(s.Width, Screen.AllScreens[i].Bounds.Right);
                        s.Height = Math.Max(s.Height, Screen.AllScreens[i].Bounds.Bottom);
                    }
                    ClientSize = s;
                }
                else
                {
                    Location = Screen.AllScreens[value].Bounds.Location;
                    ClientSize = Screen.AllScreens[value].Bounds.Size;
                }

                // Stores the clamped value, so a negative input is kept as given.
                screen = value;
            }
        }


        /// <summary>
        /// initializes the form
        /// </summary>
        public FullscreenViewer()
        {
            Name = "FULLSCREEN FORM";
            Text = "";

            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;

            StartPosition = FormStartPosition.Manual;
            Visible = false;
            // Sizes the form to span all screens before it is first shown.
            ScreenPos = -1;
        }

        private FieldGallery display;
        private RecognitionFrame source;

        /// <summary>
        /// Toggle the state of the viewer, displaying the gallery of the active
        /// recognition frame in fullscreen or returning it to its frame.
        /// </summary>
        public bool Flip()
        {
            if (Visible)
            {
                // The cast relies on the gallery being the only child, as added by the other
                // branch of Flip.
                FieldGallery fg = (FieldGallery)Controls[0];
                fg.BeginUpdate();
                Visible = false;
                Controls.RemoveAt(0);
                source.BeginUpdate();
                source.Viewer.Controls.Add(fg);                                
                fg.BringToFront();
                source.EndUpdate(false);
                fg.EndUpdate(false);
                fg.HideScroll = false;
                // Delegate removal matches by target and method, so this new delegate instance
                // detaches the handler attached when entering fullscreen.
                fg.KeyDown -= new KeyEventHandler(HandleGalleryKeyDown);
                source.Visible = true;
                source = null;
                display = null;
            }
            else
            {
                // Returns false with the form left hidden when there is no active frame.
                RecognitionFrame src = MainForm.Instance.ActiveRecognitionFrame;
                if (src == null)
                    return false;
                src.Visible = false;
                FieldGallery fg = src.Viewer.Gallery;
                // Attached before the move so F11 and Escape pressed inside the gallery reach this
                // form's OnKeyDown.
                fg.KeyDown += new KeyEventHandler(HandleGalleryKeyDown);
                fg.BeginUpdate();
                fg.HideScroll = true;                
                src.Viewer.Controls.Remove(fg);
                Controls.Add(fg);
                Visible = true;
                fg.Focus();
                fg.EndUpdate(true);
                source = src;
                display = fg;
            }
            return true;
        }

        private void HandleGalleryKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }
        /// <summary>
        /// While shown, F11 or Escape flips back. While hidden, only F11 flips, after resetting to
        /// the all-screens span. A handled key does not reach base.OnKeyDown; a key whose Flip
        /// returned false still does.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Visible)
            {
                if ((e.KeyCode == Keys.F11) || (e.KeyCode == Keys.Escape))
                {
                    if (Flip())
                        return;
                }
            }
            else
            {
                if (e.KeyCode == Keys.F11)
                {
                    ScreenPos = -1;
                    if (Flip())
                        return;
                }
            }
            base.OnKeyDown(e);
        }
    }
}

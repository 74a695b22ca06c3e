using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ValbeVio.MainGUI.Examination;
using ValbeVio.MainGUI.Examination.Magnifier;
using static ValbeVio.MainGUI.Examination.Magnifier.MagnifierControlPanel;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.RalnoTec.Properties;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.RalnoTec
{
    /// <summary>
    /// A Magnify glass overlay that zooms in on the area around the mouse.
    /// </summary>
    [DocumentationAttribute("Magnifier",
        Summary = "Zooms in on the region under your mouse [[File:RectangularMagnifier.png|170 px|frame|Magnifier Icon]]",
        Actions = "Mouse Down on Field Viewer - Mouse dissappears, Show zoom region",
        Misc = "Zoom Region parameters are controlled by the drop-down panel accessable through the tool icon.\r\n"
            + "All parameters are visible at all times.\r\n"
            + "===Zoom===\r\n"
            + "{| class=\"wikitable\"\r\n"
            + "|-\r\n"
            + "! Name !! Description\r\n"
            + "|-\r\n"
            + "| 150% || Sets the zoom level of the magnifier to 150%\r\n"
            + "|-\r\n"
            + "| 200% || Sets the zoom level of the magnifier to 200%\r\n"
            + "|-\r\n"
            + "| 250% || Sets the zoom level of the magnifier to 250%\r\n"
            + "|-\r\n"
            + "| 300% || Sets the zoom level of the magnifier to 300%\r\n"
            + "|-\r\n"
            + "| 350% || Sets the zoom level of the magnifier to 350%\r\n"
            + "|-\r\n"
            + "| 400% || Sets the zoom level of the magnifier to 400%\r\n"
            + "|-\r\n"
            + "| 450% || Sets the zoom level of the magnifier to 450%\r\n"
            + "|-\r\n"
            + "| 500% || Sets the zoom level of the magnifier to 500%\r\n"
            + "|}\r\n"
            + "===Size===\r\n"
            + "<gallery caption=\"Magnifier Sizes\" widths=\"160px\" heights=\"170px\" perrow=\"6\" align=\"center\">\r\n"
            + "File:MagnifierSmallEx.jpg|Small size.\r\n"
            + "File:MagnifierMediumEx.jpg|Medium size.\r\n"
            + "File:MagnifierLargeEx.jpg|Large size.\r\n"
            + "File:MagnifierHugeEx.jpg|Huge size.\r\n"
            + "</gallery>\r\n\r\n"
            + "{| class=\"wikitable\"\r\n"
            + "|-\r\n"
            + "! Name !! Description\r\n"
            + "|-\r\n"
            + "| Small || Sets the size of the magnifier to 200x200 px\r\n"
            + "|-\r\n"
            + "| Medium || Sets the size of the magnifier to 300x300 px\r\n"
            + "|-\r\n"
            + "| Big || Sets the size of the magnifier to 400x400 px\r\n"
            + "|-\r\n"
            + "| Huge || Sets the size of the magnifier to 500x500 px\r\n"
            + "|}\r\n"
            + "===Shape===\r\n"
            + "{| class=\"wikitable\"\r\n"
            + "|-\r\n"
            + "! Name !! Description\r\n"
            + "|-\r\n"
            + "| Square || Sets the shape of the magnifier to a square\r\n"
            + "|-\r\n"
            + "| Circle || Sets the shape of the magnifier to a circle\r\n"
            + "|}")]
    [SpecAttribute(289)]
    [SpecAttribute(277)]
    [SpecAttribute(278)]
    [SpecAttribute(280)]
    [SpecAttribute(285)]
    [SpecAttribute(287)]
    public sealed class MagnifierTool : IGalleryTool, IDisposable, IMagnifyableControl
    {
        FieldGallery gallery;
        bool active;
        bool updating;

        AlphaBlendedForm glass;
        private Bitmap composite;
        private Bitmap buffer;
        private Bitmap blank;

        // Set on mouse down; reset on mouse enter unless the gallery has focus.
        bool isMagnifyValid;

        /// <summary>
        /// MagnifierTool's name.
        /// </summary>
        public string Name { get { return "Magnifier"; } }

        #region interface IGalleyTool properties
        /// <summary>
        /// Gets and sets the tool's activeness.
        /// The tool is active when it is displayed visibly.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                // Returning on an unchanged value keeps Init and Clear from running twice and
                // stops repeated ActiveTool assignments from recursing.
                if (active == value)
                    return;
                active = value;
                if (value)
                {
                    gallery.ActiveTool = this;
                    Init();
                    gallery.Cursor = GlassCursor;
                }
                else
                {
                    Clear();
                    // Another tool may already have taken over ActiveTool, so it is only cleared
                    // when it still points to this tool.
                    if (gallery.ActiveTool == this)
                        gallery.ActiveTool = null;
                }
            }
        }
        /// <summary>
        /// Should the tool accept input from the mini map?
        /// True when the tool does not edit anything.
        /// </summary>
        public bool EnableMiniMapInput { get { return false; } }
        #endregion
        #region Knobs
        /// <summary>
        /// Zoom parameter of the MagnifierTool.
        /// </summary>
        public float ScaleFactor
        {
            set { if (value != multiplier) { multiplier = value; UpdateGlass(); } }
            get { return multiplier; }
        }
        float multiplier = 3;

        /// <summary>
        /// Size parameter of the MagnifierTool.
        /// </summary>
        MagnifierSize magSize = MagnifierSize.Medium;
        public MagnifierSize MagSize
        {
            set { if (value != magSize) { magSize = value; UpdateGlass(); } }
            get { return magSize; }
        }

        /// <summary>
        /// Type parameter of the MagnifierTool.
        /// </summary>
        MagnifyingCursorType magShape = MagnifyingCursorType.Circle;
        public MagnifyingCursorType MagType
        {
            set { if (value != magShape) { magShape = value; UpdateGlass(); } }
            get { return magShape; }
        }
        /// <summary>
        /// Magnifier Settings.
        /// </summary>
        public MagnifierSettings Settings
        {
            get
            {
                var set = new MagnifierSettings(magSize, multiplier, magShape);
                return set;
            }
            set
            {
                // All three fields are set before a single UpdateGlass, rather than through the
                // property setters, which would redraw three times.
                multiplier = value.ScaleFactor;
                magSize = value.MagSize;
                magShape = value.CursorType;
                UpdateGlass();
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MagnifierTool()
        {
            glass = AlphaBlendedSplash.MakeSplash<AlphaBlendedForm>(new AlphaBlendedForm());
        }

        #region interface IDispose
        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            if (glass != null)
            {
                glass.Dispose();
                glass = null;
            }
            if (composite != null)
            {
                composite.Dispose();
                composite = null;
            }
            if (buffer != null)
            {
                buffer.Dispose();
                buffer = null;
            }
            if (blank != null)
            {
                blank.Dispose();
                blank = null;
            }
        }
        #endregion

        #region interface ITool
        /// <summary>
        /// Switches the tool from one galley to another.
        /// </summary>
        /// <param name="gallery"></param>
        public void Link(FieldGallery gallery)
        {
            // Unsubscribing first makes Link repeatable on the same gallery without adding the
            // handlers twice; it does not detach from a previously linked gallery.
            UnLink(gallery);

            gallery.MouseUp += HandleMouse;
            gallery.MouseDown += HandleMouseDown;
            gallery.MouseMove += HandleMouse;
            gallery.MousedFovChanged += HandleMousedFov;
            gallery.MouseEnter += HandleMouseEnter;
            this.gallery = gallery;
            // Giving the glass form the gallery's form as owner keeps it above that window and
            // minimizes it along with it.
            this.glass.Owner = this.gallery.FindForm();
        }

        /// <summary>
        /// Unlinks the tool from a gallery.
        /// </summary>
        /// <param name="gallery"></param>
        public void UnLink(FieldGallery gallery)
        {
            if (gallery == null)
                return;
            gallery.MouseUp -= HandleMouse;
            gallery.MouseDown -= HandleMouseDown;
            gallery.MouseMove -= HandleMouse;
            gallery.MouseEnter -= HandleMouseEnter;
            gallery.MousedFovChanged -= HandleMousedFov;
        }
        #endregion

        #region Event Handles
        private void HandleMouse(object sender, MouseEventArgs e)
        {
            if (isMagnifyValid)
                UpdateGlass();
        }

        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            // A press inside the gallery enables tracking, so moves after a press update the
            // glass.
            isMagnifyValid = true;
            UpdateGlass();
        }

        private void HandleMouseEnter(object sender, EventArgs e)
        {
            // isMagnifyValid indicates whether you're freshly entering the mouse from outside the control
            isMagnifyValid = gallery.Focused;
        }

        private void HandleMousedFov(object sender, IndexChangedEventArgs e)
        {
            if (isMagnifyValid)
                UpdateGlass();
        }
        #endregion
        #region Utility 
        /// <summary>
        /// Gets the cursor to use in the gallery.
        /// </summary>
        static Cursor GlassCursor = new Cursor(new System.IO.MemoryStream(Resources.Glass));
        #endregion

        #region IGalleryTool private Methods
        /// <summary>
        /// Things to do once, when the tool is made active.
        /// </summary>
        public void Init()
        {
            UpdateGlass();
        }

        /// <summary>
        /// Things to do once, when the tool is no longer active.
        /// </summary>
        public void Clear()
        {
            UpdateGlass();
        }

        /// <summary>
        /// Deactivates the tool when a reorder event happens.
        /// </summary>
        /// <param name="map"></param>
        public void UpdateForReorder(int[] map)
        {
            // After a reorder, field-of-view indices can point elsewhere, so the tool switches
            // itself off.
            Active = false;
        }

        /// <summary>
        /// Checks if the glass is visible.
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public bool CheckVisible(int locale)
        {
            return glass != null ? glass.Visible : false;
        }

        /// <summary>
        /// Dispatches the frame drawing to UpdateGlass.
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="g"></param>
        /// <param name="clip"></param>
        /// <param name="z"></param>
        /// <param name="t"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public bool Draw(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            UpdateGlass();
            return glass.Visible;
        }
        #endregion

        #region IGalleryTool Helper Methods
        /// <summary>
        /// Positions the glass at the mouse, renders the zoomed view into it and shows or hides it.
        /// </summary>
        [SpecAttribute(279)]
        private void UpdateGlass()
        {
            // UpdateGlass is reached from setters, mouse handlers and Draw; changing the glass
            // size, location or image can raise paint or Draw calls that come back here, so a
            // nested call returns at once.
            if (updating)
                return;

            // Mouse position in screen coordinate
            Point pos = Cursor.Position;

            // Show the glass only while the left button is held over the visible image area
            if (!(active && gallery != null &&
                gallery.ClipArea.Contains(DrawUtil.Add(gallery.PointToClient(pos), gallery.ScrollLoc)) &&
                (!gallery.MinimapDisplayed || !gallery.Minimap.ContainsPoint(gallery.PointToClient(pos))) &&
                Control.MouseButtons == MouseButtons.Left))
            {
                HideGlass();
                return;
            }

            // Set only after the hide test, so a hide never blocks a later update; the finally
            // block always resets it, even if drawing throws.
            updating = true;

            try
            {
                // Size of the screen viewer
                int sz = Sizes[(int)MagSize];

                // Center the glass on the mouse location
                Point loc = new Point(pos.X - sz / 2, pos.Y - sz / 2);
                // ClientSize and Location are only assigned when they differ, which avoids a
                // resize or move, and the repaint it brings, on every mouse move.
                if (glass.ClientSize.Width != sz)
                    glass.ClientSize = new Size(sz, sz);
                if (glass.Location != loc)
                    glass.Location = loc;

                // The composite and buffer are both requested at sz, so their dimensions always
                // match when the buffer is copied into the composite.
                if (DrawFov(GetBuffer(sz), sz))
                {
                    using (Graphics composite_hdc = Graphics.FromImage(GetComposite(sz))) // Compound buffer to combine overlays with image
                    using (var mask = GetClip(sz))
                    {
                        // Set the target clip.
                        composite_hdc.SetClip(mask, CombineMode.Replace);
                        // SourceCopy writes the buffer's alpha as it is, so pixels outside the
                        // mask stay transparent after GetComposite clears them and the lens keeps
                        // its round or square outline.
                        composite_hdc.CompositingMode = CompositingMode.SourceCopy;
                        composite_hdc.DrawImageUnscaled(buffer, 0, 0);
                    }

                    // The BackgroundImage reference only changes when a new composite bitmap is
                    // created; otherwise the same bitmap was redrawn in place and only UpdateAlpha
                    // is called to push its pixels.
                    if (this.glass.BackgroundImage != this.composite)
                        this.glass.BackgroundImage = this.composite;
                    else
                        this.glass.UpdateAlpha();
                }
                else if (this.glass.BackgroundImage != GetBlank(sz))
                {
                    this.glass.BackgroundImage = this.blank;
                }
                ShowGlass();
            }
            finally
            {
                updating = false;
            }
        }

        void ShowGlass()
        {
            if (!glass.Visible)
            {
                glass.Visible = true;
            }
            else
                glass.Refresh();
        }

        void HideGlass()
        {
            if (glass.Visible)
            {
                glass.Visible = false;
            }
        }

        /// <summary>
        /// Function to update the updated image that is inside the magnifier box.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="sz"></param>
        /// <returns></returns>
        bool DrawFov(Bitmap bmp, int sz)
        {
            // A MousedView of -1 means the pointer is over no field of view; the glass then shows
            // the blank bitmap rather than hiding.
            int fovIndex = gallery == null ? -1 : gallery.MousedView;

            // Return false if the mouse cursor is pointing to a field of view which isn't in the gallery
            if (!active || fovIndex == -1)
                return false;

            // Determine Zoom level of the magnifier
            var zm = gallery.ScaleFactor * multiplier;

            // Spit out a rectangle that represents the area that will be shown in the magnifier 
            var size = new SizeF(sz / zm, sz / zm);
            var tx = gallery.MapToFov(gallery.PointToClient(Cursor.Position), fovIndex);
            // Offsets the source rectangle by half its size, which centers it on the field-of-view
            // point under the cursor, matching the centered glass.
            var srcloc = DrawUtil.Add(tx, DrawUtil.ScaleBack(size, -2));

            // Draw the content
            gallery.Draw(
                fovIndex,
                new RectangleF(srcloc, size),
                gallery.Z,
                gallery.T,
                zm,
                RenderLayers.All,
                OnMissing.DrawSpecial,
                bmp
                );
            return true;
        }

        Region GetClip(int sz)
        {
            GraphicsPath path = new GraphicsPath();

            switch (MagType)
            {
                case MagnifyingCursorType.Circle:
                    path.AddEllipse(0, 0, sz, sz);
                    break;
                default:
                    path.AddRectangle(new Rectangle(0, 0, sz, sz));
                    break;
            }
            // The Region is built from the path and returned to the caller, who disposes it; the
            // path itself is not disposed here.
            return new Region(path);
        }

        Bitmap GetBlank(int sz)
        {
            this.blank = UpdateDims(this.blank, sz);
            return this.blank;
        }
        Bitmap GetBuffer(int sz)
        {
            this.buffer = UpdateDims(this.buffer, sz);
            // The buffer is cleared each time so pixels from an earlier frame never show through
            // where gallery.Draw leaves parts empty.
            ImageUtil.ClearBitmap(this.buffer);
            return this.buffer;
        }

        Bitmap GetComposite(int sz)
        {
            this.composite = UpdateDims(this.composite, sz);
            ImageUtil.ClearBitmap(this.composite);
            return this.composite;
        }

        // Returns a new 32bpp ARGB bitmap when the size differs but does not dispose the old one;
        // callers overwrite the field with the result.
        static Bitmap UpdateDims(Bitmap bmp, int sz)
        {
            // A null or mis-sized bitmap is replaced, and a matching one is reused as it is.
            if (bmp == null || bmp.Width != sz || bmp.Height != sz)
            {
                return new Bitmap(sz, sz, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            else
                return bmp;
        }
        #endregion

        /// <summary>
        /// Sizes for different kinds of searchglass magnifier sizes.
        /// </summary>
        static readonly int[] Sizes =
        {
            200, 300, 400, 500
        };
    }
}

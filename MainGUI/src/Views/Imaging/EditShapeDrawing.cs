/*
 * Draws an edit overlay around a polygon, made of its bounding rectangle, eight square grips on
 * the box corners and edge midpoints, and a round rotate grip past the Y edge, and tests a pointer
 * against those grips. Draw rebuilds every overlay shape from the polygon's current bounds through
 * updatePolyBounds on each call. HitTest therefore works against whatever the last Draw built, and
 * it finds nothing before the first successful Draw. Selection state lives in selectedGrip and
 * roateGripSelected, which HitTest sets and callers may read or overwrite through the properties.
 */
using System.Drawing;
using System.Windows;
using System.Xml.Serialization;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.Dialogs.Imaging;
using ValbeVio.MainGUI.ViewModels.FieldWindows;
using ValbeVio.MainGUI.ViewModels.Imaging;
using ValbeVio.MainGUI.Views.Pipeline;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class EditShapeDrawing : ValbeVio.MainGUI.Utility.DrawingBase
    {
        /// <summary>
        /// Grip squares are 1.5 by 1.5 in the polygon's own coordinates, centered on their anchor
        /// point.
        /// </summary>
        private static readonly float GRIP_WIDTH = 1.5f;
        private static readonly float GRIP_HEIGHT = 1.5f;

        /// <summary>
        /// Sizes the grips array and bounds both loops; HitTest casts each index straight to
        /// RectangleGripLoc, so the order grips are assigned in updatePolyBounds decides which
        /// location a hit reports.
        /// </summary>
        private const int NUM_GRIPS = 8;

        public ValbeVio.MainGUI.Utility.Polygon DrawingToEdit { get; set; }

        private RectangleGripLoc selectedGrip = RectangleGripLoc.None;

        private bool roateGripSelected;
        private Polygon polyBounds;
        private Polygon rotateGrip;
        private Polygon[] grips;

        public EditShapeDrawing(ValbeVio.MainGUI.Utility.Polygon inputDrawing)
        {
            DrawingToEdit = inputDrawing;
        }

        public bool GripIsSelected
        {
            get
            {
                return ((selectedGrip != RectangleGripLoc.None) || roateGripSelected);
            }
        }

        public bool RoateGripSelected
        {
            get
            {
                return roateGripSelected;
            }
            set
            {
                roateGripSelected = value;
            }
        }
        
        public Polygon RotateGrip
        {
            get
            {
                return rotateGrip;
            }
            set
            {
                rotateGrip = value;
            }
        }

        public RectangleGripLoc SelectedGrip
        {
            get
            {
                return selectedGrip;
            }
            set
            {
                selectedGrip = value;
            }
        }

        public bool HitTest(PointerEventArgs e, FieldGallery fieldGallery)
        {
            // Cleared before the null check, while selectedGrip is cleared only once grips exist,
            // so with no grips built yet the previous selectedGrip value survives.
            roateGripSelected = false;
            if (grips == null)
            {
                return false;
            }

            selectedGrip = RectangleGripLoc.None;
            // Grips are tested in index order and the first hit wins; the rotate grip is tried
            // only if none of the eight matched.
            for (int i = 0; i < NUM_GRIPS; i++)
            {
                // Tolerance is MinimumMouseTarget divided by WorldScale, so a target of 6 at scale
                // 2 gives 3 world units, keeping the pick area about the same on screen at any
                // zoom.
                if (grips[i].HitTest(fieldGallery.MapToFov(((System.Windows.Forms.MouseEventArgs)e).Location), e.Z, e.T, e.WorldScale, Settings.MinimumMouseTarget / e.WorldScale))
                {
                    selectedGrip = (RectangleGripLoc)i;
                    return true;
                }
            }
            // rotateGrip is assigned in the same pass as grips, so it is non-null whenever grips
            // is.
            if (rotateGrip.HitTest(fieldGallery.MapToFov(((System.Windows.Forms.MouseEventArgs)e).Location), e.Z, e.T, e.WorldScale, Settings.MinimumMouseTarget / e.WorldScale))
            {
                roateGripSelected = true;
                return true;
            }
            return false;
        }

        public override RectangleF GetBounds(int z, int t, float scale)
        {
            // Returns an empty rectangle for every z, t and scale.
            return new RectangleF();
        }
        
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            if (this.DrawingToEdit == null)
            {
                return false;
            }

            // Rebuilt on every draw so the overlay follows the polygon's current bounds.
            updatePolyBounds();
            
            polyBounds.Draw(g, clip, scale);
            // Null here only when the bounds were NaN before any successful rebuild; the empty
            // bounding polygon is still drawn and false is returned.
            if (grips == null || rotateGrip == null)
            {
                return false;
            }
            rotateGrip.Draw(g, clip, scale);
            for (int i = 0; i < NUM_GRIPS; i++)
            {
                grips[i].Draw(g, clip, scale);
            }

            return true;
        }

        private void updatePolyBounds() {
            polyBounds = new Polygon();

            // If any bounds component is NaN, polyBounds stays an empty Polygon and grips and
            // rotateGrip keep whatever the previous call built.
            RectangleF poly = DrawingToEdit.GetBounds();

            bool isNaN = float.IsNaN(poly.X) ||
                float.IsNaN(poly.Y) ||
                float.IsNaN(poly.Width) ||
                float.IsNaN(poly.Height);

            if (isNaN)
            {
                return;
            }

            grips = new Polygon[NUM_GRIPS];
            
            // The rotate grip sits at the horizontal center, built from points 5 units before and
            // 2 units after the Y edge, with 2 as the last argument.
            rotateGrip = new Polygon(DrawUtil.CreateUnitCircle(
                new PointF(poly.X + (poly.Width / 2), poly.Y - 5),
                new PointF(poly.X + (poly.Width / 2), poly.Y + 2),
                2
                )
            );
            
            polyBounds = new Polygon(poly);
            // Indices 0 and 1 are the midpoints of the Y and Y+Height edges, 2 and 3 the corners
            // at Y, 4 and 5 the midpoints of the X and X+Width edges, 6 and 7 the corners at
            // Y+Height; bounds (10, 20, 40, 30) put grip 5 at (50, 35).
            grips[0] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X + (poly.Width / 2), poly.Y, GRIP_WIDTH, GRIP_HEIGHT));
            grips[1] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X + (poly.Width / 2), poly.Y + poly.Height, GRIP_WIDTH, GRIP_HEIGHT));
            grips[2] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X, poly.Y, GRIP_WIDTH, GRIP_HEIGHT));
            grips[3] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X + poly.Width, poly.Y, GRIP_WIDTH, GRIP_HEIGHT));
            grips[4] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X, poly.Y + (poly.Height / 2), GRIP_WIDTH, GRIP_HEIGHT));
            grips[5] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X + poly.Width, poly.Y + (poly.Height / 2), GRIP_WIDTH, GRIP_HEIGHT));
            grips[6] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X, poly.Y + poly.Height, GRIP_WIDTH, GRIP_HEIGHT));
            grips[7] = new Polygon(DrawUtil.CreateRectFromCenterPoint(poly.X + poly.Width, poly.Y + poly.Height, GRIP_WIDTH, GRIP_HEIGHT));
            
            // Each grip gets the same closed outline, border color and light fill, with both
            // minimum cover values set to NaN.
            for (int i = 0; i < NUM_GRIPS; i++) {
                grips[i].Pen = new Pen(Color.FromArgb(33, 113, 245), 1f);
                grips[i].Closed = true;
                grips[i].MinimumLineCover = float.NaN;
                grips[i].MinimumAnchorCover = float.NaN;
                grips[i].Color = Color.FromArgb(33, 113, 245);
                grips[i].Fill = new SolidBrush(Color.FromArgb(220, 230, 244));
            }

            polyBounds.Color = Color.FromArgb(169, 214, 245);

            rotateGrip.Color = Color.FromArgb(33, 113, 245);
            rotateGrip.Fill = new SolidBrush(Color.FromArgb(220, 230, 244));
        }
    }
}

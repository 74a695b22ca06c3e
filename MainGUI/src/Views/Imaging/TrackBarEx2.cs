/*
 * Extends a Syncfusion TrackBarEx so its slider is painted as a rectangle with a vertical gradient
 * and a one-pixel border, with optional per-instance start and border colors. DrawSlider builds
 * the shape twice with GetSliderPath. It fills the full bounds through the shared blend and then
 * outlines an inset copy, all under a clip that Restore undoes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace ValbeVio.MainGUI.Views.Imaging
{
    // This class augments the TrackbarEx component from Syncfusion to complete
    // the rendition of the track bar's slider appearance.
    // Patterned on TrackBarExRenderer.DrawSlider.
    public class TrackBarEx2 : Syncfusion.Windows.Forms.Tools.TrackBarEx
    {
        /// <summary>
        /// Color.Empty means use the base class color. Any other value overrides ButtonStartColor
        /// or ButtonBorderColor, which DrawSlider reads.
        /// </summary>
        public Color ButtonStartColorEx = Color.Empty;
        public Color ButtonBorderColorEx = Color.Empty;

        /// <summary>
        /// One blend shared by all instances: a factor of 0 is the start color and 1 the end color.
        /// The fill stays at the start color up to 15% of the height, reaches the end color at 35%,
        /// and is back at the start color by 80%.
        /// </summary>
        private static Blend _sliderBlend;

        protected override Color ButtonStartColor
        {
            get
            {
                if (!ButtonStartColorEx.IsEmpty)
                    return ButtonStartColorEx;

                return base.ButtonStartColor;
            }
        }

        protected override Color ButtonBorderColor
        {
            get
            {
                if (!ButtonBorderColorEx.IsEmpty)
                    return ButtonBorderColorEx;

                return base.ButtonBorderColor;
            }
        }

        static TrackBarEx2()
        {
            _sliderBlend = new Blend();
            _sliderBlend.Factors = new float[] { 0f, 0f, 1f, 0f, 0f };
            _sliderBlend.Positions = new float[] { 0.0f, 0.15f, 0.35f, 0.8f, 1f };
        }

        /// <summary>
        /// Traces the left edge down, the bottom, and the right edge up; CloseFigure adds the top
        /// edge, so the path is the full rectangle outline.
        /// </summary>
        private GraphicsPath GetSliderPath(Rectangle rect)
        {
            GraphicsPath path = new GraphicsPath();
            int bottom = rect.Bottom;
            Point pt1 = new Point(rect.Left, bottom);
            Point pt2 = new Point(rect.Right, bottom);
            path.AddLine(rect.Location, pt1);
            path.AddLine(pt1, pt2);
            path.AddLine(pt2, new Point(rect.Right, rect.Top));
            path.CloseFigure();
            return path;
        }

        protected override void DrawSlider(Graphics graphics)
        {
            Rectangle sliderBounds = this.SliderBounds;
            var originalState = graphics.Save();
            //Set the slider bound as clip, because the last line will not be drawn properly.
            graphics.SetClip(sliderBounds);
            Color color = Color.Empty;
            // Zero-size bounds draw nothing.
            if (sliderBounds.Width > 0 && sliderBounds.Height > 0)
            {
                using (GraphicsPath path = GetSliderPath(sliderBounds))
                {
                    ItemState sliderState = ItemState.Default;
                    // Pushed takes precedence over hover.
                    if (this.PushedItem == TrackBarEx.TrackBarExArea.Slider)
                        sliderState = ItemState.Pushed;
                    else if (this.CurrentArea == TrackBarEx.TrackBarExArea.Slider)
                        sliderState = ItemState.Highlighted;

                    color = GetButtonEndColor(sliderState);

                    // The brush rectangle is one pixel wide, so only the vertical position sets
                    // the color, and the brush repeats across the width.
                    using (LinearGradientBrush brush = new LinearGradientBrush(
                        new Rectangle(sliderBounds.Location, new Size(1, sliderBounds.Height)), ButtonStartColor, 
                        color, LinearGradientMode.Vertical))
                    {
                        brush.Blend = _sliderBlend;
                        path.FillMode = FillMode.Winding;
                        graphics.FillPath(brush, path);
                    }
                }

                // The outline is inset one pixel on the left and right and shortened one pixel at
                // the bottom so every edge falls inside the clip. Bounds of 10x20 at (0,0) give an
                // outline from x 1 to 9 and y 0 to 19.
                using (GraphicsPath path = GetSliderPath(new Rectangle(
                    new Point(sliderBounds.Left + 1, sliderBounds.Top),
                    new Size(sliderBounds.Width - 2, sliderBounds.Height - 1))))
                {
                    using (Pen pen = new Pen(ButtonBorderColor))
                    {
                        graphics.DrawPath(pen, path);
                    }
                }
            }

            // Restoring the saved state also removes the clip.
            graphics.Restore(originalState);
        }

        private enum ItemState
        {
            Default,
            Highlighted,
            Pushed
        }

        /// <summary>
        /// Reads the base colors directly, since only the start and border colors have overrides
        /// here.
        /// </summary>
        private Color GetButtonEndColor(ItemState state)
        {
            Color empty = Color.Empty;
            switch (state)
            {
                case ItemState.Default:
                    empty = base.ButtonColor;
                    break;

                case ItemState.Highlighted:
                    empty = base.HighlightedButtonColor;
                    break;

                case ItemState.Pushed:
                    empty = base.PushedButtonEndColor;
                    break;
            }
            return empty;
        }

    }
}

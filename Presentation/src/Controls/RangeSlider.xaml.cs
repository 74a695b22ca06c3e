/*
 * Code-behind for a two-thumb range slider that keeps LowerValue and UpperValue ordered inside
 * Minimum..Maximum and draws a bar between them. Dependency property callbacks do the work: coerce
 * callbacks push the other value along when one would cross it, and MinMaxChanged clamps both
 * values when the limits move. Every change ends in updateRangeDisplay, which turns the values
 * into the bar's left margin and width. Dragging the bar with the left mouse button shifts both
 * ends by the same value offset, measured from a snapshot taken at the press and written to the
 * LowerSlider and UpperSlider elements.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ValbeVio.Presentation.Controls
{
    public partial class RangeSlider : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Changing either limit runs MinMaxChanged, which reclamps both values and redraws.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
            "Minimum",
            typeof(double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, MinMaxChanged)
            );

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
            "Maximum",
            typeof(Double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(1.0, MinMaxChanged)
            );

        /// <summary>
        /// Bindings write these values two-way by default; every change is coerced first and then
        /// triggers a redraw through RangeBarChanged.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register(
            "LowerValue",
            typeof(double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, RangeBarChanged, CoerceLower)
            );

        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register(
            "UpperValue",
            typeof(double),
            typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, RangeBarChanged, CoerceUpper)
            );

        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register(
            "ShowLabels",
            typeof(bool),
            typeof(RangeSlider),
            new PropertyMetadata(true)
            );

        #endregion

        public bool ShowLabels
        {
            get
            {
                return (bool)GetValue(ShowLabelsProperty);
            }
            set
            {
                SetValue(ShowLabelsProperty, value);
            }
        }

        /// <summary>Set by XAML that asks for outline dragging; the slider reads nothing from it.</summary>
        public bool OutlineDragging { get; set; }

        #region Properties

        //These are separated from the dependency properties to make outside calls cleaner.
        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public double LowerValue
        {
            get
            {
                return (double)GetValue(LowerValueProperty);
            }
            set
            {
                // Raises values below Minimum; bindings and XAML bypass this setter and go through
                // SetValue, where CoerceLower applies.
                SetValue(LowerValueProperty, Math.Max(value, Minimum));
            }
        }

        public double UpperValue
        {
            get
            {
                return (double)GetValue(UpperValueProperty);
            }
            set
            {
                SetValue(UpperValueProperty, Math.Min(value, Maximum));
            }
        }

        /// <summary>
        /// The width used here matches the 20 pixels subtracted from the track width in
        /// updateRangeDisplay, two margins of MARGIN_WIDTH.
        /// </summary>
        private double ValuePerPixel
        {
            get
            {
                // Value units per pixel of track: with Minimum 0, Maximum 100 and ActualWidth 220,
                // the track is 200 pixels and one pixel is worth 0.5.
                return (Maximum - Minimum) / (this.ActualWidth - 2 * MARGIN_WIDTH);
            }
        }

        #endregion

        public RangeSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates the two visible button that represent 
        /// and allow access to both sliders.
        /// </summary>
        private void updateRangeDisplay()
        {
            // Draws nothing until the control has a width and the values sit in order within the
            // limits; in any other state the bar stays where it last was.
            if ((ActualWidth <= 0.0) ||
                (UpperValue < LowerValue) ||
                (UpperValue > Maximum) ||
                (LowerValue < Minimum))
            {
                return;
            }
            double Range = Maximum - Minimum;
            // A zero or negative range would make the fractions below undefined, so the bar is
            // left unchanged.
            if (Range > 0)
            {
                double Upper = (UpperValue - Minimum) / Range;
                double Lower = (LowerValue - Minimum) / Range;

                rangeButton.Width = 0;
                var rangeMargin = rangeButton.Margin;
                // Values become fractions of the range, then pixels along a track inset
                // MARGIN_WIDTH on each side. With ActualWidth 220, range 0..1, LowerValue 0.25 and
                // UpperValue 0.75, the left margin is 10 + 0.25 * 200 = 60, the right edge 10 +
                // 0.75 * 200 = 160, and the width 100.
                rangeMargin.Left = MARGIN_WIDTH + (Lower * (ActualWidth - 20));
                double width = MARGIN_WIDTH + (Upper * (ActualWidth - 20));
                rangeButton.Margin = rangeMargin;
              

                // Clamped at zero so the width is never negative.
                rangeButton.Width = Math.Max(width - rangeMargin.Left, 0);
            }
        }

        //Fires when the control is resized. Adjust the visible bar and make sure the sliders line up correctly.
        private void RangeSlider_resized(object sender, SizeChangedEventArgs e)
        {
            updateRangeDisplay();
        }

        #region Bound Property Changed Callbacks

        /// <summary>
        /// Called when the value of the Minimum or Maximum properties has changed. 
        /// Ensures the Minimum and Maximum values are kept in line.
        /// </summary>
        /// <param name="d">"this"</param>
        /// <param name="e"></param>
        private static void MinMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = (RangeSlider)d;
            // Goes through the CLR setters, so the coerce callbacks also run and keep the two
            // values ordered.
            slider.LowerValue = Clamp(slider.Minimum, slider.Maximum, slider.LowerValue);
            slider.UpperValue = Clamp(slider.Minimum, slider.Maximum, slider.UpperValue);
            slider.updateRangeDisplay();
        }

        private static double Clamp(double lower, double upper, double value)
        {
            // Raises value to lower, then caps it at upper: Clamp(0, 10, 12) gives 10 and Clamp(0,
            // 10, -3) gives 0. If lower exceeds upper, the result is upper.
            return Math.Min(Math.Max(lower, value), upper);
        }

        private static void RangeBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = (RangeSlider)d;
            slider.updateRangeDisplay();
            BindingExpression sliderBinding = slider.GetBindingExpression(UpperValueProperty);
        }

        /// <summary>
        /// Raises the requested value to Minimum, and if it would pass UpperValue, moves UpperValue
        /// up to it first. With UpperValue 0.5, asking for LowerValue 0.7 sets UpperValue to 0.7
        /// and returns 0.7, so the thumbs meet instead of crossing.
        /// </summary>
        private static object CoerceLower(DependencyObject rangeSlider, Object lowerValue)
        {
            RangeSlider slider = (RangeSlider)rangeSlider;
            double lower = (double)lowerValue;
            lower = Math.Max(slider.Minimum, lower);
            if (lower > slider.UpperValue)
            {
                slider.UpperValue = lower;
            }
            return lower;
        }

        /// <summary>
        /// Mirror of CoerceLower: caps at Maximum and pulls LowerValue down when the new upper
        /// value would fall below it.
        /// </summary>
        private static object CoerceUpper(DependencyObject rangeSlider, Object upperValue)
        {
            RangeSlider slider = (RangeSlider)rangeSlider;
            double upper = (double)upperValue;
            upper = Math.Min(slider.Maximum, upper);
            if (upper < slider.LowerValue)
            {
                slider.LowerValue = upper;
            }
            return upper;
        }

        #endregion

        #region Click and Drag Range Region Event handlers

        private const int MARGIN_WIDTH=10;
        private const int MOUSE_MOVE_EXPANSION_THRESHOLD = 20;

        private bool rangeButtonMouseCaptured;
        private Point originalDown;
        /// <summary>
        /// Values at the moment of the press; each move is measured from this snapshot, so
        /// truncation in one move does not add up over many.
        /// </summary>
        private Range originalRange;

        private void rangeButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rangeButtonMouseCaptured = true;

            originalDown = e.GetPosition(this);
            originalRange = new Range() { LowerValue = LowerValue, UpperValue = UpperValue };

            // Capturing the mouse keeps move and release events coming to the bar even when the
            // pointer leaves it mid-drag.
            Mouse.Capture(rangeButton);
        }

        private void rangeButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            rangeButtonMouseCaptured = false;
            Mouse.Capture(null);
        }

        private void rangeButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (rangeButtonMouseCaptured)
            {
                var currentDown = e.GetPosition(this);
                var offsetDown = Point.Subtract(currentDown, originalDown);

                var perPixel = ValuePerPixel;

                // The pixel offset is turned into value units and truncated toward zero: at 0.5
                // per pixel, a 3-pixel drag gives 1.5 and moves the range by 1, and a 1-pixel drag
                // moves nothing.
                int offset = (int)(offsetDown.X * perPixel);
                int tugThreshold = 0;

                // Both ends shift by the same amount, so the width of the range is kept.
                double newLeft = originalRange.LowerValue + offset + tugThreshold;
                double newRight = originalRange.UpperValue + offset - tugThreshold;

                // If the handles are about to cross
                // instead keep them in the correct width
                if (newLeft > newRight)
                {
                    double middle = (newLeft + newRight) / 2.0;
                    newLeft = middle;
                    newRight = middle;
                }

                LowerSlider.Value = newLeft;
                UpperSlider.Value = newRight;
            }
        }

        #endregion

        /// <summary>
        /// Plain pair of values used only as the drag snapshot.
        /// </summary>
        private struct Range
        {
            public double LowerValue { get; set; }
            public double UpperValue { get; set; }
        }
    }
}

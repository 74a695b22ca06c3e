/*
 * Draws a spinner of nine ellipses arranged on a circle and turns it while it runs. The ellipses
 * are laid out once on load. A dispatcher timer then rotates SpinnerRotate by 36 degrees per tick.
 * The IsRunning property enables the timer, hiding the control disables it, and unloading stops
 * it.
 */
using System.Windows;
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ValbeVio.Presentation.Controls
{
    public partial class CircularProgressBar : UserControl
    {
        public static DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning",
            typeof(bool), typeof(CircularProgressBar),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsRunningPropertyChanged)));

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private static void IsRunningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (CircularProgressBar)d;
            // Enables the timer from IsRunning alone; the visibility check is made only in the
            // visibility handler.
            bar.animationTimer.IsEnabled = bar.IsRunning;
        }

        private readonly DispatcherTimer animationTimer;

        public CircularProgressBar()
        {
            this.InitializeComponent();

            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
            // 75 ms per tick times 10 ticks of 36 degrees gives one full turn every 750 ms.
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            animationTimer.Tick += HandleAnimationTick;
        }

        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // The modulo keeps the angle within 0..324; for example 324 + 36 = 360 wraps to 0.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double offset = Math.PI;
            // Ten slots of 36 degrees each; only nine ellipses are placed, so one slot stays
            // empty.
            const double step = Math.PI * 2 / 10.0;

            SetPosition(C0, offset, 0, step);
            SetPosition(C1, offset, 1, step);
            SetPosition(C2, offset, 2, step);
            SetPosition(C3, offset, 3, step);
            SetPosition(C4, offset, 4, step);
            SetPosition(C5, offset, 5, step);
            SetPosition(C6, offset, 6, step);
            SetPosition(C7, offset, 7, step);
            SetPosition(C8, offset, 8, step);
        }

        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Places the ellipse's corner on a radius-50 circle centred at (50,50); with offset π,
            // index 0 gives sin 0 and cos -1, so (50, 0), and index 1 gives about (20.6, 9.5).
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + (posOffSet * step)) * (50));
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + (posOffSet * step)) * (50));
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            animationTimer.Stop();
        }

        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = (bool)e.NewValue;

            if (visible)
            {
                animationTimer.IsEnabled = IsRunning;
            }
            else
            {
                animationTimer.IsEnabled = false;
            }
        }
    }
}

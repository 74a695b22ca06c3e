/*
 * A progress bar that shows an animation by cycling its bindable Frame property through six
 * bitmaps. The static constructor loads the bitmaps once, and every instance shares them. Each
 * instance owns a DispatcherTimer that advances the frame every 100 ms. The timer is switched on
 * and off by visibility changes, so the frame only advances after the control has become visible.
 */
using System.Windows;
using System;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility.MessageAggregation;
using DravoNia.Utility;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ValbeVio.Presentation.Controls
{
    public partial class NyanCatProgressBar : ProgressBar
    {

        private static readonly BitmapSource[] FRAMES;
        public static DependencyProperty FrameProperty = DependencyProperty.Register("Frame", typeof(BitmapSource), typeof(NyanCatProgressBar));

        private static BitmapSource LoadFrame(int number)
        {
            // Files are numbered 1 to 6 in the pack resource path, so frame number 3 loads "Nyan
            // (3).png".
            string path    = string.Format("pack://application:,,,/Presentation;component/Resources/Icons/Nyan ({0}).png", number);
            var bitmapimage     = new BitmapImage(new Uri(path));
            return bitmapimage;
        }

        static NyanCatProgressBar()
        {
            FRAMES  = new BitmapSource[6];
            // K runs from 1 to 6 to match the file numbers and is stored at K - 1, filling indices
            // 0 to 5.
            for (int K = 1; K < 7; K++)
            {
                FRAMES[K - 1] = LoadFrame(K);
            }
        }

        public BitmapSource Frame
        {
            get { return (BitmapSource)GetValue(FrameProperty); }
            set { SetValue(FrameProperty, value); }
        }

        private int frameIndex;
        private DispatcherTimer timer;

        public NyanCatProgressBar()
        {
            InitializeComponent();
            Frame   = FRAMES[0];
            IsVisibleChanged += NyanCatProgressBar_IsVisibleChanged;
            timer   = new DispatcherTimer();
            timer.Interval  = TimeSpan.FromMilliseconds(100);
            timer.Tick      += timer_Tick;
        }

        private void NyanCatProgressBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Enables the timer when the control becomes visible and stops it when it is hidden,
            // so hidden bars use no ticks.
            timer.IsEnabled = IsVisible;
        }
		
        private void timer_Tick(object sender, EventArgs e)
        {
            // The index wraps with the array length: after index 5 the next tick shows index 0.
            frameIndex  = (frameIndex + 1) % FRAMES.Length;
            Frame       = FRAMES[frameIndex];
        }
    }
}

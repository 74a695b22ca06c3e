using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A borderless, top-most alpha-blended window showing a picture of a control, faded in.
    /// MakeSplash gives any alpha-blended form the same splash window style.
    /// </summary>
    public class AlphaBlendedSplash : AlphaBlendedForm
    {
        private readonly Timer fadeTimer = new Timer();
        private double fadeStep = 1.0;

        /// <summary>
        /// Makes the form a splash-style window: no border, not in the task bar, top-most,
        /// centred on the screen and not activated by clicks.
        /// </summary>
        public static T MakeSplash<T>(T form) where T : AlphaBlendedForm
        {
            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.AllowActive = false;
            return form;
        }

        /// <summary>
        /// A splash showing a picture of the content control at its size.
        /// </summary>
        public AlphaBlendedSplash(Control content)
        {
            MakeSplash(this);
            Bitmap picture = new Bitmap(Math.Max(1, content.Width), Math.Max(1, content.Height), PixelFormat.Format32bppArgb);
            content.DrawToBitmap(picture, new Rectangle(0, 0, picture.Width, picture.Height));
            BackgroundImage = picture;
            fadeTimer.Tick += HandleFadeTick;
        }

        /// <summary>
        /// Shows the splash, raising its opacity by increment every interval ms until opaque;
        /// with no interval it shows fully at once.
        /// </summary>
        public void FadeIn(int interval, double increment)
        {
            Center();
            if (interval <= 0 || increment <= 0 || increment >= 1)
            {
                Opacity = 1.0;
                Show();
                return;
            }
            fadeStep = increment;
            Opacity = 0;
            Show();
            fadeTimer.Interval = interval;
            fadeTimer.Start();
        }

        private void HandleFadeTick(object sender, EventArgs e)
        {
            Opacity = Math.Min(1.0, Opacity + fadeStep);
            if (Opacity >= 1.0)
                fadeTimer.Stop();
        }

        /// <summary>
        /// Centres the splash on the screen it is on.
        /// </summary>
        public void Center()
        {
            Rectangle area = Screen.FromPoint(Location).WorkingArea;
            Location = new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
            UpdateAlpha();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                fadeTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}

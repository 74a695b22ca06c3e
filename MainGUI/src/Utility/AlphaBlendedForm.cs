/*
 * Shows a WinForms form as a layered window whose pixels come from a 32bpp ARGB bitmap instead of
 * normal painting. CreateParams adds the layered style, and UpdateAlpha copies the background
 * bitmap, or a 1x1 bitmap when none is set, to the screen through UpdateLayeredWindow, using a
 * constant alpha taken from Opacity. Setting BackgroundImage or Opacity calls UpdateAlpha each
 * time, and BackgroundImage also resizes the client area to the bitmap. WndProc refuses mouse
 * activation while AllowActive is false. The form disposes the bitmap it holds when the form
 * itself is disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Utility
{
    /*
        //when set to false, window won't be activatable (except by clicking on it)
        AllowActive = true;

        //sets a form's background to a 32 bit ARGB bitmap alpha-blended
        //onto the screen.
        //	the bitmap must be of PixelFormat format 32, or an 
        //	ApplicationException will be thrown

        BackgroundImage = new Bitmap (...);
        //sets the opacity of the form when BackgroundImage specified
        //opacity range: 0.0-1.0

        Opacity = 0.5;//for example
    */
    [Spec(278)]
    public class AlphaBlendedForm : Form
    {
        /// <summary>
        /// Extended style that makes this a layered window, so its content is supplied by
        /// UpdateLayeredWindow.
        /// </summary>
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WM_MOUSEACTIVATE = 0x0021;
        /// <summary>
        /// Return value for WM_MOUSEACTIVATE that refuses activation and also discards the mouse
        /// message.
        /// </summary>
        private const int MA_NOACTIVATEANDEAT = 4;

        public class Win32
        {
            public enum Bool
            {
                False = 0,
                True
            };

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ARGB
            {
                /// <summary>
                /// With Pack = 1, the fields follow the byte order of a 32bpp ARGB pixel in memory:
                /// blue, green, red, alpha.
                /// </summary>
                public byte Blue;
                public byte Green;
                public byte Red;
                public byte Alpha;
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BlendFunction
            {
                /// <summary>
                /// Four bytes in the field order of the native BLENDFUNCTION passed to
                /// UpdateLayeredWindow.
                /// </summary>
                public byte BlendOp;
                public byte BlendFlags;
                public byte SourceConstantAlpha;
                public byte AlphaFormat;
            }

            public const Int32 ULW_COLORKEY = 0x00000001;
            public const Int32 ULW_ALPHA = 0x00000002;
            public const Int32 ULW_OPAQUE = 0x00000004;

            public const byte AC_SRC_OVER = 0x00;
            public const byte AC_SRC_ALPHA = 0x01;

            [StructLayout(LayoutKind.Sequential)]
            public struct Size
            {
                public Size(Int32 cx, Int32 cy)
                {
                    this.cx = cx; this.cy = cy;
                }
                public Int32 cx;
                public Int32 cy;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct Point
            {
                public Point(Int32 x, Int32 y)
                {
                    this.x = x; this.y = y;
                }

                public Int32 x;
                public Int32 y;
            }

            [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
            public static extern Bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst,
              ref Point pptDst, ref Size psize, IntPtr hdcSrc,
              ref Point pprSrc, Int32 crKey, ref BlendFunction pblend,
              Int32 dwFlags);
            [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr GetDC(IntPtr hWnd);
            [DllImport("user32.dll", ExactSpelling = true)]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
            [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
            public static extern Bool DeleteDC(IntPtr hdc);

            [DllImport("gdi32.dll", ExactSpelling = true)]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
            [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
            public static extern Bool DeleteObject(IntPtr hObject);
        }

        //allowed to activate
        public bool AllowActive = true;

        //background
        protected Bitmap bg = null;

        public override System.Drawing.Image BackgroundImage
        {
            get
            {
                // Returns this form's own bitmap field rather than the base class's background
                // image.
                return this.bg;
            }
            set
            {
                if (value != null)
                {
                    // Only a 32bpp ARGB Bitmap is accepted, because UpdateAlpha blends per pixel
                    // using the bitmap's alpha channel. Null passes this check and clears the
                    // background.
                    if (!(value is Bitmap) ||
                      value.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        throw new ApplicationException(
                          "Background image must be a 32bpp ARGB System.Drawing.Bitmap.");
                    }
                }
                // The form now holds this bitmap and disposes it in Dispose, so the caller gives
                // up ownership.
                this.bg = value as Bitmap;
                if (this.bg != null)
                    this.ClientSize = this.bg.Size;
                this.UpdateAlpha();
            }
        }

        //opacity
        protected double opacity = 1.0f;

        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                // Clamped to the range 0 to 1: for example, 1.4 becomes 1 and -0.2 becomes 0.
                this.opacity =
                  value > 1 ? 1 :
                  value < 0 ? 0 : value;
                this.UpdateAlpha();
            }
        }

        //parameters
        protected override CreateParams CreateParams
        {
            get
            {
                var ret = base.CreateParams;
                // Added each time a window handle is created, so a recreated handle is also
                // layered.
                ret.ExStyle |= WS_EX_LAYERED;
                return ret;
            }
        }

        //dispose the background bitmap
        protected override void Dispose(bool disposing)
        {
            // The bitmap is released only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing)
            {
                if (bg != null)
                {
                    bg.Dispose();
                    this.bg = null;
                }
            }
            base.Dispose(disposing);
        }

        //constructor
        public AlphaBlendedForm()
        {
            this.Name = "AlphaBlendedForm";
        }

        public void UpdateAlpha()
        {
            // A device context for the whole screen (null window), plus a compatible memory
            // context to hold the source bitmap.
            IntPtr screenDC = AlphaBlendedForm.Win32.GetDC(IntPtr.Zero);
            IntPtr memDC = AlphaBlendedForm.Win32.CreateCompatibleDC(screenDC);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr oldBitmap = IntPtr.Zero;

            // Without a background, a new 1x1 ARGB bitmap gives UpdateLayeredWindow a valid
            // source.
            Bitmap bitmap = (bg != null ? bg : new Bitmap(1, 1, PixelFormat.Format32bppArgb));

            try
            {
                // GetHbitmap makes a separate GDI bitmap that must be freed with DeleteObject,
                // which the finally block does.
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));

                oldBitmap = AlphaBlendedForm.Win32.SelectObject(memDC, hBitmap);

                AlphaBlendedForm.Win32.Size size = new AlphaBlendedForm.Win32.Size(bitmap.Width, bitmap.Height);
                AlphaBlendedForm.Win32.Point pointSource = new AlphaBlendedForm.Win32.Point(0, 0);
                // The destination is the form's current position, so the window stays in place
                // while its content changes.
                AlphaBlendedForm.Win32.Point topPos = new AlphaBlendedForm.Win32.Point(this.Left, this.Top);

                AlphaBlendedForm.Win32.BlendFunction blend = new AlphaBlendedForm.Win32.BlendFunction();
                blend.BlendOp = AlphaBlendedForm.Win32.AC_SRC_OVER;
                blend.BlendFlags = 0;
                // Scales opacity to 0-255; for example, 0.5 gives 127.5, truncated to 127, and 1.0
                // gives 255. AC_SRC_ALPHA also applies the bitmap's per-pixel alpha.
                blend.SourceConstantAlpha = (byte)(255 * opacity);
                blend.AlphaFormat = AlphaBlendedForm.Win32.AC_SRC_ALPHA;

                // Reading Handle creates the window handle if it does not exist yet, so a setter
                // can trigger handle creation.
                AlphaBlendedForm.Win32.UpdateLayeredWindow(this.Handle, screenDC, ref topPos,
                    ref size, memDC, ref pointSource, 0, ref blend, AlphaBlendedForm.Win32.ULW_ALPHA);//0x00000002
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the BackgroundImage and Opacity setters
                // do not throw on a drawing failure.
                MainGUI.MainForm.Debug("UpdateAlpha failed:", ex);
            }
            finally
            {
                // Cleanup order matters: the old bitmap is reselected before DeleteObject because
                // a bitmap still selected into a DC cannot be deleted, and the memory DC is
                // deleted last.
                AlphaBlendedForm.Win32.ReleaseDC(IntPtr.Zero, screenDC);
                if (hBitmap != IntPtr.Zero)
                {
                    AlphaBlendedForm.Win32.SelectObject(memDC, oldBitmap);
                    AlphaBlendedForm.Win32.DeleteObject(hBitmap);
                }
                AlphaBlendedForm.Win32.DeleteDC(memDC);
            }
        }

        //active?
        protected override void WndProc(ref Message m)
        {
            // While AllowActive is false, clicking the window neither activates it nor delivers
            // the click.
            if (m.Msg == WM_MOUSEACTIVATE && !AllowActive)
            {
                m.Result = (IntPtr)MA_NOACTIVATEANDEAT;
                return;
            }
            base.WndProc(ref m);
        }
    }
}

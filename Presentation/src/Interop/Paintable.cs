/*
 * WinForms panel that fills its parent with double buffering and can run a caller-supplied
 * delegate for painting before the normal Paint event.
 */
using System;
using System.Windows.Forms;


namespace ValbeVio.Presentation.Interop
{
    /// <summary>
    /// General-purpose drawing panel with double-buffering enabled.
    /// </summary>
    public class Paintable : Panel
    {
        private Delegate    paintReplacement;
        
        public Paintable() : base()
        {
            Dock = DockStyle.Fill;
            AutoSize = true;
            DoubleBuffered = true;
            Margin = Padding.Empty;
        }

        public Paintable(Delegate newPaint)
            : this()
        {
            paintReplacement = newPaint;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (paintReplacement != null)
            {
                // DynamicInvoke passes PaintEventArgs as the only argument, so the delegate must
                // take exactly one parameter of that type or painting fails at run time.
                paintReplacement.DynamicInvoke(e);
            }
            // Raises Paint afterwards, so event subscribers draw over whatever the delegate drew.
            base.OnPaint(e);
            return;
        }
    }
}

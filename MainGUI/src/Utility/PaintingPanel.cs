using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A double-buffered panel whose painting is delegated to a supplied handler.
    /// </summary>
    public class PaintingPanel : Panel
    {
        public delegate void PaintOverride(object sender, PaintEventArgs e);

        private PaintOverride paintReplacement;

        public PaintingPanel(PaintOverride over)
        {
            // Double buffering keeps the delegated painting from flickering on redraw.
            this.DoubleBuffered = true;
            this.paintReplacement = over;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The handler runs before base.OnPaint, so Paint event subscribers draw over its
            // output.
            if (this.paintReplacement != null)
                this.paintReplacement(this, e);

            base.OnPaint(e);
        }
    }
}

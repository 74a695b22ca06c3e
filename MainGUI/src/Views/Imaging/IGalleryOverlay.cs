using System.Drawing;
using DravoNia.Imaging;
using System;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Overlay placed in screen space over a gallery view; it owns disposable resources such as its
    /// font.
    /// </summary>
    public interface IGalleryOverlay :  IDisposable
    {
        Font Font { get; set; }
        int Margin { get; set; }
        Point PositionUnscaled { get; set; } // screen space point where overlay is placed
        bool StayVisible { get; set; } // set true to specify overlay to stay visible even if invalidated or z, or t are changed
        ContentAlignment Alignment { get; set; }

        /// <summary>
        /// Refreshes the overlay contents for a field, image and z, t position.
        /// </summary>
        void Update(Field fov, DravoNia.Imaging.Image image, int z, int t);

        /// <summary>
        /// Works out the overlay rectangle for the viewport and zoom; skipExtremeSizes lets very
        /// large or very small results be left out.
        /// </summary>
        Rectangle Layout(Graphics g, Rectangle viewPort, float zoom, bool skipExtremeSizes);
        void Draw(Graphics g);
       /// <summary>
       /// Does layout and drawing in one call, drawing only inside the returned rectangle.
       /// </summary>
       Rectangle LayoutAndDrawClipped(Graphics g, Rectangle viewPort, float zoom, bool skipExtremeSizes);
    }
}

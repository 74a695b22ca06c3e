using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Interface representing Drawing controllers.
    /// Controllers oversee adding and removing of IDrawing objects and thier
    /// placement in the drawing queue, which is then servied iteratively within
    /// the IDrawings.Draw() method.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// The instance providing the logging interface.
        /// </summary>
        LogMessenger Log { get; }

        /// <summary>
        /// Adds a drawing to the list of IDrawings.
        /// </summary>
        /// <param name="drawing">The drawing.</param>
        /// <returns>
        /// True if drawing successfully added. False otherwise.
        /// False if drawing already added.
        /// </returns>
        bool AddDrawing(IDrawing drawing);

        /// <summary>
        /// Removes an IDrawing from the list of IDrawings.
        /// </summary>
        /// <param name="drawing">The drawing to remove.</param>
        /// <returns>
        /// True if drawing successfully removed.
        /// <para>False if drawing was not found.</para>
        /// </returns>
        bool RemoveDrawing(IDrawing drawing);

        /// <summary>
        /// Informs renderer server that the allocated area is to be invalidated.
        /// The renderer server should subsequently cause an Update/Refresh
        /// and the renderer should do a repaint.
        /// </summary>
        /// <param name="area">The invalidated area.</param>
        void Invalidate(RectangleF area);

        /// <summary>
        /// Invalidates the entire area.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Updates the renderer server -- renderer subsequntly paints invalidated area.
        /// </summary>
        void Update();

        /// <summary>
        /// Invalidates then updates entire area.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Finds the renderer host of the implementer.
        /// </summary>
        /// <returns>The renderer host.</returns>
        Control FindHost();

        /// <summary>
        /// Finds the parent form of the implementer.
        /// </summary>
        Form FindForm();
    }
}
